// Extracts a RAR archive with the library, through the unrar stand-in built beside this program,
// and prints each progress event and each state: dotnet run --project example -- <archive.rar> <destination>
using Common.Archiver;
using System;
using System.IO;

ExtractCMDHelper.rar_exec_path = Path.Combine(AppContext.BaseDirectory, "unrar");
var worker = new ExtractWorker(args[0], args[1]);
worker.ExtractProgressUpdated += (s, e) => Console.WriteLine($"{e.current_idx}/{e.total} ({e.percent:0}%) {e.current_file}");
worker.ExtractStateUpdated += (s, e) => Console.WriteLine(e.state);
worker.Execute();

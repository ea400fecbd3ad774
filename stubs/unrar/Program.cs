// Stands in for the unrar program that src/Archiver runs, on machines that have none.
// It takes only the two command lines that ExtractCMDHelper and ExtractWorker send, and does the work through SharpCompress:
//   lb -ed <archive>                 the names of that volume's own files, one a line
//   x -y <archive> <destination>     extracts the archive, following its next volumes, and prints a line a file
using SharpCompress.Archives;
using SharpCompress.Archives.Rar;
using SharpCompress.Common;
using System;
using System.IO;
using System.Linq;

if (args.Length == 3 && args[0] == "lb")
{
    using var stream = File.OpenRead(args[2]);
    using var archive = RarArchive.OpenArchive(stream);
    foreach (var entry in archive.Entries.Where(e => !e.IsDirectory))
        Console.WriteLine(entry.Key);
    return 0;
}
if (args.Length == 4 && args[0] == "x")
{
    Directory.CreateDirectory(args[3]);
    Console.WriteLine($"Extracting from {args[2]}");
    using var archive = RarArchive.OpenArchive(new FileInfo(args[2]));
    foreach (var entry in archive.Entries.Where(e => !e.IsDirectory))
    {
        entry.WriteToDirectory(args[3], new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
        Console.WriteLine($"Extracting  {entry.Key}  OK");
    }
    return 0;
}
Console.Error.WriteLine("usage: unrar lb -ed <archive> | unrar x -y <archive> <destination>");
return 1;

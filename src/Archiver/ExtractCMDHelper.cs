/*
 * Wraps an unrar executable that sits next to this assembly. List runs it in bare-list mode on a
 * .rar archive and returns its standard output split into non-empty lines, and Count returns how
 * many such lines there are. Both check, in order, that the archive exists, that the tool exists
 * and that the path ends in ".rar". A failed check throws an Exception whose message is a short
 * code for that check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Common.Archiver
{
    public class ExtractCMDHelper
    {
        public static string rar_exec_path = Path.GetDirectoryName(
                Assembly.GetExecutingAssembly().CodeBase)
                .Replace(@"file:\", "")
            + @"\unrar.exe";


        public static String[] List(string path)
        {
            if (!File.Exists(path))
                throw new Exception("INVALID_PATH");
            if (!File.Exists(rar_exec_path))
                throw new Exception("NOT_FOUND_SERVICE");
            // EndsWith here is case-sensitive, so a name ending in ".RAR" is rejected.
            if (!path.EndsWith(".rar"))
                throw new Exception("INVALID_RAR");

            using Process process = new Process()
            {
                StartInfo =
                    {
                        FileName = rar_exec_path,
                        Arguments = $"lb -ed \"{path}\"",
                        WindowStyle = ProcessWindowStyle.Hidden,
                        CreateNoWindow = true,
                        RedirectStandardOutput = true,
                        UseShellExecute = false
                    }
            };
          
            process.Start();
            // ReadToEnd returns once the tool closes its output. The exit code is never checked,
            // so a failed listing just yields whatever lines it printed.
            return process.StandardOutput.ReadToEnd().Split(new string[] { "\r\n", "\r", "\n" },StringSplitOptions.RemoveEmptyEntries);
           
        }
        public static int Count(string path)
        {
            if (!File.Exists(path))
                throw new Exception("INVALID_PATH");
            if (!File.Exists(rar_exec_path))
                throw new Exception("NOT_FOUND_SERVICE");
            if (!path.EndsWith(".rar"))
                throw new Exception("INVALID_RAR");

            using Process process = new Process()
            {
                StartInfo =
                {
                    FileName = rar_exec_path,
                    Arguments = $"lb -ed \"{path}\"",
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                }
            };

            process.Start();
            return process.StandardOutput.ReadToEnd().Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries).Length;

        }
    }

    public class RarListResult
    {
        public String[] files { set; get; }  
        public long extracted_size { set; get; }  
        /// <summary>
        /// This reads files.Length, so files must be set before count is used.
        /// </summary>
        public int count { get => files.Length; }
    }
}

/*
 * File helpers that turn I/O failures into return values. The read and write wrappers return
 * false, null or default when anything throws, while DirectoryRemoveFiles prints the error to the
 * console. JSON goes through Newtonsoft.Json. WriteBugLog appends to a bug.log file in the entry
 * assembly's folder, and ProcessBugLog reads that file and then removes it.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Reflection;

namespace Common.Funcs
{
    public class FileFns
    {
        public static bool WriteFileString(String path, String data) {
            try
            {
                File.WriteAllText(path, data);
                return true;
            }
            catch (Exception) 
            {
            }
            return false;
        }
        public static String ReadFileString(String path) {
            try
            {
                return File.ReadAllText(path);
            }
            catch (Exception)
            {

            }
            return null;

        }

        public static bool WriteFileJson(String path, Object obj)
        {
            try
            {
                var data = JsonConvert.SerializeObject(obj);
                File.WriteAllText(path, data);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Returns default for T, such as null or 0, when the file is missing or the JSON does not
        /// parse, so callers cannot tell a failure from a stored default.
        /// </summary>
        public static T ReadFileJson<T>(String path)
        {
            try
            {
                var data = File.ReadAllText(path);
                return JsonConvert.DeserializeObject<T>(data);
            }
            catch (Exception)
            {

            }
            return default;
        }

        // Removes the files in a directory whose names start with the given prefix
        public static void DirectoryRemoveFiles(String dirPath, String filename)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(dirPath);
                // The first file that fails to delete ends the loop, leaving later matching files
                // in place.
                foreach (FileInfo fs in dir.GetFiles())
                {
                    if (fs.Name.StartsWith(filename))
                    {

                        fs.Delete();
                    }
                 } 
            }
            catch (Exception ex)
            {
                Console.WriteLine("Delete " + filename + " failed " + ex.Message);
            }

        }

        public static DirectoryInfo GetExecutingDirectory()
        {
            // Uses the entry assembly, not this one, so the folder is that of the running
            // executable. Uri.LocalPath turns the CodeBase URI into a file path.
            var location = new Uri(Assembly.GetEntryAssembly().GetName().CodeBase);
            return new FileInfo(location.LocalPath).Directory;
        }

        public static void WriteBugLog(string log)
        {
            try
            {
                String path = GetExecutingDirectory().FullName + "\\bug.log";
                // Text is appended exactly as given, with no newline or timestamp added, so
                // callers must add their own separators.
                File.AppendAllText(path, log);
            }
            catch
            { }
        }
        public static String ProcessBugLog()
        {
            String log = "";
            try
            {
                String path = GetExecutingDirectory().FullName + "\\bug.log";
                if (File.Exists(path))
                {
                    log = File.ReadAllText(path);
                    // The log is deleted right after it is read, so each entry is returned once.
                    // The result is empty when no log exists or anything fails.
                    DeleteFile(path);
                }
            }
            catch
            { }
            return log;
        }

        public static bool DeleteFile(string path)
        {
            try
            {
                // Returns false both when the file is absent and when deletion throws.
                if (File.Exists(path))
                {
                    File.Delete(path);
                    return true;
                }
            }
            catch (Exception)
            { }
            return false;
        }

        public static bool CopyFile(string src, string dst)
        {
            try
            {
                // Overwrites dst if it already exists.
                File.Copy(src, dst, true);
                return true;
            }
            catch (Exception)
            { }
            return false;
        }
    }
}

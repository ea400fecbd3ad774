/*
 * Extracts a .rar archive with the unrar tool on a background thread and reports progress and
 * state through two events. Execute starts the thread and then blocks until Run finishes, so both
 * events fire on the worker thread while the caller waits. Run first counts the entries with
 * ExtractCMDHelper.Count, summing every part of a multi-part set. It then runs the extraction and
 * treats each printed line as one finished file. State moves from INIT either straight to ERROR,
 * or to EXTRACTING and then to SUCCESS or ERROR.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Common.Archiver
{
    public class ExtractWorker
    {
        public ExtractWorker()
        {
            this.State = ExtractResult.INIT;
        }

        public enum ExtractResult
        {
            SUCCESS,
            ERROR,
            NOT_ENOUGH_SPACE,
            EXTRACTING,
            CHECKING,
            INIT
        }

        public class ExtractProgressEventArgs : EventArgs
        {
            public ExtractProgressEventArgs(String currentFile, int currentIdx, int total)
            {
                this.current_file = currentFile;
                this.current_idx = currentIdx;
                this.total = total;
            }          
            public string current_file { set; get; }
            public int current_idx { set; get; }
            /// <summary>
            /// Percent of the total reached: 2 of 8 gives 25, and a total of 0 reports 100.
            /// </summary>
            public double percent { get => total > 0 ? (current_idx * 100d) / total : 100d; }
            public int total { set; get; }           
        }
        public class ExtractStateEventArgs : EventArgs
        {
            public ExtractStateEventArgs(ExtractResult r)
            {
                state = r;
            }
            public ExtractResult state { set; get; }
        }

        private readonly string compressedPath;
        private readonly string extractLocation;
        private readonly Thread thread;
        private ExtractResult _state;
        private int currentFileIdx = 0;
        private int fileCount = 0;
        private String currentMsg = "";

        public event EventHandler<ExtractProgressEventArgs> ExtractProgressUpdated;
        public event EventHandler<ExtractStateEventArgs> ExtractStateUpdated;
        public ExtractResult State {
            get => _state;
            set
            {
                // The event fires before _state is stored, so a handler that reads State during
                // the event still sees the previous value. Setting the same value raises nothing.
                if (_state != value) OnStateChanged(value);
                _state = value;
            }
        }
        
        /// <summary>
        /// Only this constructor creates the thread, so Execute needs an instance built through it.
        /// </summary>
        public ExtractWorker(string compressedPath, string extractLocation) : this()
        {
            this.compressedPath = compressedPath;
            this.extractLocation = extractLocation;
            thread = new Thread(Run);
            thread.IsBackground = true;         
        }

        public void Execute()
        {
            thread.Start();
            thread.Join();
        }

        private void OnProgressUpdated(int currentIdx, int total, String currentFile) 
        {
            // Clamps the index so that percent never exceeds 100.
            if (currentIdx > total)
                currentIdx = total;
            if (ExtractProgressUpdated != null) ExtractProgressUpdated(this, 
                new ExtractProgressEventArgs(currentFile, currentIdx, total));
        }
        private void OnStateChanged(ExtractResult s)
        {
            if (ExtractStateUpdated != null)
                ExtractStateUpdated(this, new ExtractStateEventArgs(s));
        }
        private void Run()
        {
            if (!File.Exists(compressedPath))
            {
                this.State = ExtractResult.ERROR;
                return;
            }
            FileInfo file = new FileInfo(compressedPath);
            try
            {
                if (compressedPath.EndsWith(".part1.rar")
                    || compressedPath.EndsWith(".part01.rar")
                    || compressedPath.EndsWith(".part001.rar"))
                {
                    // For game.part01.rar, name becomes game.part01 and the pattern becomes
                    // game.part*.rar, so every part in that folder is counted and the counts are
                    // summed.
                    string name = file.Name.Substring(0, file.Name.Length - file.Extension.Length);
                    string partsPattern = name.Substring(0, name.LastIndexOf(".part")) + ".part*.rar";
                    foreach (string partPath in Directory.GetFiles(file.DirectoryName, partsPattern))
                    {
                        fileCount += ExtractCMDHelper.Count(partPath);
                    }
                }
                else
                {
                    fileCount = ExtractCMDHelper.Count(compressedPath);
                }

                if (!File.Exists(ExtractCMDHelper.rar_exec_path))
                    throw new Exception("NOT_FOUND_SERVICE");
            }
            catch (Exception)
            {
                // Any failure while counting, including a missing tool, ends the run with ERROR
                // before extraction starts.
                this.State = ExtractResult.ERROR;
                return;
            }

            this.State = ExtractResult.EXTRACTING;
            using Process process = new Process();
            process.StartInfo.FileName = ExtractCMDHelper.rar_exec_path;
            process.StartInfo.Arguments = $"x -y \"{compressedPath}\" \"{extractLocation}\"";
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.UseShellExecute = false;
            process.Start();

            while (!process.StandardOutput.EndOfStream)
            {
                string line = process.StandardOutput.ReadLine();
                // Blank lines and the tool's banner lines starting with UNRAR are not counted as
                // files.
                if (string.IsNullOrEmpty(line) || line.StartsWith("UNRAR"))
                    continue;
                
                // Backspaces and the Extracting prefixes are removed, then the text is cut at its
                // first space, so a name containing a space is reported only up to that space.
                currentMsg = line.Replace("\b", "").Replace("Extracting from ", "").Replace("Extracting ", "").Trim();

                int spaceIdx = currentMsg.IndexOf(" ");
                if (spaceIdx > 0)
                {
                    currentMsg = currentMsg.Substring(0, spaceIdx);
                }

                this.currentFileIdx++;

                // Holds the index at fileCount - 1 until the tool exits, so 100 percent is
                // reported only after success. With fileCount 3, the third and every later line
                // report index 2.
                if (this.currentFileIdx >= fileCount)//incase overflow max
                    currentFileIdx = Math.Max(fileCount - 1, 0);

                OnProgressUpdated(this.currentFileIdx, this.fileCount, currentMsg);


            }
            process.WaitForExit();
            // A non-zero exit code sets ERROR without sending a final progress event.
            if (process.ExitCode != 0)
            {
                this.State = ExtractResult.ERROR;
                return;
            }
            // On success the index is set to fileCount, so the last event shows 100 percent with
            // the message OK!.
            this.currentFileIdx = fileCount;
            this.currentMsg = "OK!";
            OnProgressUpdated(this.currentFileIdx, this.fileCount, currentMsg);

            this.State = ExtractResult.SUCCESS; 
        }
    }
}

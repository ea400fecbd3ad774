/*
 * Process helpers: a check for running processes by name, and a fire-and-forget launcher that
 * starts a program without waiting for it.
 */
using System;
using System.Diagnostics;

namespace Common.Funcs
{
    public class ProcessFns
    {
        public static bool isProcessRunning(String processName)
        {
            // Process names are matched without the .exe extension.
            return Process.GetProcessesByName(processName).Length > 0;
        }

        public static void SpawnProcess(String processName, String args, Boolean noWindow = true) 
        {
            using (Process process = new Process())
            {
                process.StartInfo.FileName = processName;
                process.StartInfo.Arguments = args;

                if (noWindow)
                {
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.RedirectStandardOutput = false;
                    process.StartInfo.UseShellExecute = false;
                }
                // Disposing the Process object afterwards releases only its handle; the started
                // program keeps running.
                process.Start();
            }      
        }      
    }
}

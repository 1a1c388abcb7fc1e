/*
 * Starts an executable with its arguments joined by spaces and blocks until it exits; any
 * exception from starting or waiting is printed to the console and swallowed, so callers continue
 * even if the program never ran.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace JPEGEnhancer
{
    public class ExternalExeHelper
    {
        public static void LaunchExecutableFile(string exeName, string[] args)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
                
            startInfo.CreateNoWindow = false;
            startInfo.UseShellExecute = false;
            startInfo.FileName = exeName;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            
            var arguments = new StringBuilder();

            foreach (var s in args)
            {
                // Arguments are not quoted, so one containing spaces reaches the process as
                // several.
                arguments.Append(s + " ");
            }
            
            startInfo.Arguments = arguments.ToString();

            try
            {
                using (Process exeProccess = Process.Start(startInfo))
                {
                    exeProccess.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: " + ex.Message);
            }
        }
        
    }
}

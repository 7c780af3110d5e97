using Serilog;
using System.Diagnostics;

namespace lanbenia.techbase.utils
{
    /// <summary>
    /// Helper class for process operations like executing commands.
    /// </summary>
    public static class ProcessHelper
    {
        /// <summary>
        /// Executes a command in a hidden console and reads all output.
        /// </summary>
        /// <param name="command">The command to be executed.</param>
        /// <param name="arguments">To receive arguments for the executable.</param>
        /// <param name="errorList">List to return errors warnings.</param>
        /// <returns>Output of the command.</returns>
        public static string ExecuteCommand(string command, string arguments, List<string> errorList)
        {
            // Only the command is logged, not its arguments.
            Log.Information(command + Environment.NewLine);

            if (errorList == null)
            {
                // With a null list, stderr lines go to a local list the caller never sees.
                errorList = new List<string>();
            }

            var cmd = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = command,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    Arguments = arguments
                }
            };
            cmd.ErrorDataReceived += (sender, e) =>
            {
                // Runs on a thread-pool thread. The final event carries null Data when the stream
                // closes, so the list can end with a null entry.
                errorList!.Add(e.Data);
            };

            cmd.Start();

            // Stderr is read asynchronously before the blocking stdout read, so neither pipe can
            // fill up and stall the child.
            cmd.BeginErrorReadLine();

            string outputStr = cmd.StandardOutput.ReadToEnd();

            // Called after stdout has ended. The untimed wait also lets pending stderr callbacks
            // finish before returning.
            cmd.WaitForExit();

            return outputStr;
        }

    }
}

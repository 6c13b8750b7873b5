using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace AyaNova.Util
{
    public static class RunProgram
    {
    /// <summary>
    /// Runs the OS specific  shell from the parent project's Run path
    /// </summary>
    /// <param name="cmd">The command to execute EVEN IF POSSIBLE ILLEGAL COMMAND, IT WILL BE OPERATING SYSTEM DEPENDENT!</param>
    /// <param name="arguments">Arguments OPTIONAL</param>
    /// <param name="log">logger OPTIONAL</param>
    /// <param name="waitForExitTimeOut">time out in milliseconds - Default infinite</param>
    /// <returns>Std out and std err</returns>
        public static string Run(string cmd, string arguments, ILogger log = null, int waitForExitTimeOut = int.MaxValue)
        {
            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // The first platform that matches wins; an unmatched OS falls through to
                    // PlatformNotSupportedException outside the try, which is not logged.
                    return RunWindows(cmd, arguments, waitForExitTimeOut);
                }
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    return RunOSX(cmd, arguments, waitForExitTimeOut);
                }
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    return RunLinuxShell(cmd, arguments, waitForExitTimeOut);
                }
            }
            catch (Exception ex)
            {
                if (log != null)
                    log.LogError(ex, "RunProgram error running command:" + cmd + " " + arguments);
                throw;
            }

            throw new System.PlatformNotSupportedException();

        }


        /// <summary>
        /// Run a windows process
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="arguments"></param>
        /// <param name="waitForExitTimeOut"></param>
        /// <returns></returns>
        private static string RunWindows(string cmd, string arguments, int waitForExitTimeOut = int.MaxValue)
        {
            // cmd and arguments are joined into one cmd.exe line, so shell syntax inside them is
            // interpreted.
            string command = "/C " + cmd + " " + arguments;
            using (var process = new System.Diagnostics.Process())
            {
                process.StartInfo = new ProcessStartInfo()
                {
                    FileName = "cmd.exe",
                    Arguments = command,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };
                process.Start();
                //CAREFUL THIS SEEMS TO WORK UNDER WINDOWS AND LINUX BUT I WONDER IF IT WILL FAIL IN OTHER CIRCUMSTANCES
                var stdErrTask = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd() + stdErrTask.Result + " ";
                //It's good to wait for the termination of
                //the application so as to return an accurate result
                if (!process.WaitForExit(waitForExitTimeOut))
                {
                    output += $"\nERROR: TIMED OUT {waitForExitTimeOut}ms BEFORE COMPLETION";
                }
                return output;

            }
        }

        /// <summary>
        /// Run a linux shell cmd that doesn't sit there 
        /// like when starting a web browser and never exits
        /// 
        /// use / in the desktop file path that doesn't need \space!
        /// 
        /// REF: https://stackoverflow.com/questions/41638134/run-chrome-browser-with-system-diagnostics-process-start?noredirect=1&lq=1
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="arguments"></param>
        /// <param name="waitForExitTimeOut"></param>
        /// <returns></returns>
        private static string RunLinuxShell(string cmd, string arguments, int waitForExitTimeOut = int.MaxValue)
        {
            string command = cmd + " " + arguments;
            //handle quote issues
            command = command.Replace("\"", "\\\"");
            using (var process = new System.Diagnostics.Process())
            {
                process.StartInfo = new ProcessStartInfo()
                {
                    FileName = "/bin/sh",
                    Arguments = "-c \"" + command + "\"",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };
                process.Start();
                // Only stdout is captured on Linux and OSX; error text is not part of the returned
                // string.
                string output = process.StandardOutput.ReadToEnd();
                //standard error is not redirected here so it can't be read
                if (!process.WaitForExit(waitForExitTimeOut))
                {
                    output += $"\nERROR: TIMED OUT {waitForExitTimeOut}ms BEFORE COMPLETION";
                }
                return output;

            }

        }


        /// <summary>
        /// Runs cmd directly with no shell, so pipes and redirections in arguments are passed
        /// literally to the program.
        /// </summary>
        private static string RunOSX(string cmd, string arguments, int waitForExitTimeOut = int.MaxValue)
        {
            using (var process = new System.Diagnostics.Process())
            {
                process.StartInfo = new ProcessStartInfo()
                {
                    FileName = cmd,
                    Arguments = arguments,
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };
                process.Start();
                string output = process.StandardOutput.ReadToEnd();

                if (!process.WaitForExit(waitForExitTimeOut))
                {
                    output += $"\nERROR: TIMED OUT {waitForExitTimeOut}ms BEFORE COMPLETION";
                }
                return output;

            }
        }


    }//eoc


}//eons

using System;
using System.Diagnostics;
using System.IO;

namespace AT.Helpers
{
    /// <summary>
    /// Provides functionality for executing system commands.
    /// </summary>
    public static class Command
    {
        /// <summary>
        /// Launches the given command with output directed to a command prompt.
        /// </summary>
        /// <param name="filename">The command.</param>
        /// <param name="arguments">The arguments to the command.</param>
        /// <param name="waitForExit">Whether to wait for the command to return before proceeding to the next instructions.</param>
        /// <param name="workingDirectory">The working directory for the command. If null the working directory is the current directory.</param>
        public static void Launch(string filename, string arguments = null, bool waitForExit = false, string workingDirectory = null, bool useShellExecute = false)
        {
            var startInfo = new ProcessStartInfo();

            // A relative filename with no directory given gets the current directory set
            // explicitly. A rooted filename leaves WorkingDirectory unset.
            if (workingDirectory == null)
            {
                if (!Path.IsPathRooted(filename))
                {
                    startInfo.WorkingDirectory = Environment.CurrentDirectory;
                }
            }
            else
            {
                startInfo.WorkingDirectory = workingDirectory;
            }

            // This only ever turns shell execute on. Passing false keeps the ProcessStartInfo
            // default.
            if (useShellExecute)
            {
                startInfo.UseShellExecute = true;
            }

            startInfo.FileName = filename;
            startInfo.Arguments = arguments;

            // Disposing the Process releases only the handle. When waitForExit is false, the
            // program keeps running after this method returns.
            using var process = new Process { StartInfo = startInfo };
            process.Start();

            if (waitForExit)
            {
                process.WaitForExit();
            }
        }

        /// <summary>
        /// Launches the given command and returns the output directed to standard output.
        /// </summary>
        /// <param name="filename">The command.</param>
        /// <param name="arguments">The arguments to the command.</param>
        /// <param name="workingDirectory">The working directory for the command. If null the working directory is the current directory.</param>
        /// <param name="username">The username to execute the command as.</param>
        /// <param name="password">The password to the user.</param>
        /// <returns>The standard output output of the command.</returns>
        public static string LaunchAndGetOutput(string filename, string arguments = null, string workingDirectory = null, string username = null, string password = null)
        {
            var startInfo = new ProcessStartInfo();

            if (workingDirectory != null)
            {
                startInfo.WorkingDirectory = workingDirectory;
            }
            else if (!Path.IsPathRooted(filename))
            {
                startInfo.WorkingDirectory = Environment.CurrentDirectory;
            }

            // UserName and Password only work with UseShellExecute false, which is set below.
            if (username != null)
            {
                startInfo.UserName = username;
            }

            if (password != null)
            {
                // ProcessStartInfo.Password takes a SecureString, so the plain string is copied in
                // one character at a time.
                startInfo.Password = new System.Security.SecureString();
                foreach (var c in password)
                {
                    startInfo.Password.AppendChar(c);
                }
            }

            startInfo.FileName = filename;
            startInfo.Arguments = arguments;
            startInfo.RedirectStandardOutput = true;
            startInfo.UseShellExecute = false;

            using var process = new Process { StartInfo = startInfo };
            process.Start();
            // All output is read before waiting. Waiting first can hang once the child fills the
            // output pipe and blocks.
            var standardOutput = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return standardOutput;
        }

        /// <summary>
        /// Executes the given command and returns the output directed to standard output.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="workingDirectory">The working directory for the command. If null the working directory is the current directory.</param>
        /// <returns>The standard output output of the command.</returns>
        public static string ExecuteCommandAndGetOutput(string command, string workingDirectory = null)
        {
            var startInfo = new ProcessStartInfo();
            startInfo.FileName = "cmd";
            // cmd /C runs the quoted command and then exits. The command text is inserted between
            // the quotes as given.
            startInfo.Arguments = "/C \"" + command + "\"";
            if (workingDirectory != null)
            {
                startInfo.WorkingDirectory = workingDirectory;
            }
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;

            using var process = new Process { StartInfo = startInfo };
            process.Start();
            var standardOutput = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return standardOutput;
        }

        /// <summary>
        /// Launches the given command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="workingDirectory">The working directory for the command. If null the working directory is the current directory.</param>
        public static void LaunchCommand(string command, string workingDirectory = null)
        {
            var startInfo = new ProcessStartInfo();
            startInfo.FileName = "cmd";
            startInfo.Arguments = "/C \"" + command + "\"";
            if (workingDirectory != null)
            {
                startInfo.WorkingDirectory = workingDirectory;
            }

            // Returns right after starting, without waiting or capturing output.
            using var process = new Process { StartInfo = startInfo };
            process.Start();
        }
    }
}

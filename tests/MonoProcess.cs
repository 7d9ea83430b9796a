/*
 * Gives tests fresh folders under the temp directory, and runs a program from the test base
 * directory under mono with extra environment variables. Run returns the exit code and passes back
 * the trimmed standard output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace WRITEit.Tests
{
    /// <summary>Runs one of the built programs under mono with its own environment.</summary>
    public static class MonoProcess
    {
        public static string NewFolder()
        {
            // A dashless GUID per call keeps folders from different calls apart.
            string dir = Path.Combine(Path.GetTempPath(), "writeit-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static int Run(string program, IDictionary<string, string> environment, out string output, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                Arguments = "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program) + "\"",
            };
            foreach (string arg in args)
            {
                // Each argument is quoted, so an empty or whitespace-only one still arrives as its
                // own argument.
                info.Arguments += " \"" + arg + "\"";
            }
            foreach (KeyValuePair<string, string> pair in environment)
            {
                // These entries are added to, or replace, the variables the child inherits.
                info.EnvironmentVariables[pair.Key] = pair.Value;
            }
            using (Process process = Process.Start(info))
            {
                // The output is read to its end before waiting, so a child that fills the pipe
                // cannot stall WaitForExit. Trimming drops the trailing newline.
                output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}

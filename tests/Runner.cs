using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Tests
{
    static class Runner
    {
        // The test output folder, where the build puts both programs and the schema beside them.
        public static readonly string Here = AppDomain.CurrentDomain.BaseDirectory;

        // Runs a program of the output folder under Mono as the README does, and returns what it printed.
        public static string Mono(string workingDirectory, string program, params string[] args)
        {
            string arguments = string.Join(" ", new[] { Path.Combine(Here, program) }.Concat(args).Select(a => "\"" + a + "\""));
            ProcessStartInfo start = new ProcessStartInfo("mono", arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = workingDirectory,
            };
            start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(workingDirectory, "log");
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}

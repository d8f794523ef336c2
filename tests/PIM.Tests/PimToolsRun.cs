using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace de.BrileTia.PIM.Tests
{
    /// <summary>Runs PIMtools' dispatch in its own Mono process (PimToolsRunner.exe), as a user starts a tool with command=NAME.</summary>
    public static class PimToolsRun
    {
        public static (int ExitCode, string Output) RunWithInput(string input, params string[] args)
        {
            var info = new ProcessStartInfo("mono", "PimToolsRunner.exe " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var p = Process.Start(info))
            {
                p.StandardInput.Write(input ?? string.Empty);
                p.StandardInput.Close();
                var error = p.StandardError.ReadToEndAsync();
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, output + error.Result);
            }
        }

        public static (int ExitCode, string Output) Run(params string[] args) => RunWithInput(null, args);

        /// <summary>A new empty folder for a test's files.</summary>
        public static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "pimtests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace de.BrileTia.PIM.Tests
{
    /// <summary>Runs PIMtools' dispatch in its own Mono process (PimToolsRunner.exe), as a user starts a tool with command=NAME.</summary>
    public static class PimToolsRun
    {
        /// <summary>The tool with its input redirected; at most 300 s. Its text is UTF-8 (LANG), whatever the test's own environment.</summary>
        public static (int ExitCode, string Output) RunWithInput(string input, params string[] args)
        {
            // Each argument is wrapped in double quotes, so a value with spaces reaches the tool
            // as one word. timeout ends a hung tool after 300 s.
            var info = new ProcessStartInfo("timeout", "300 mono PimToolsRunner.exe " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8,
            };
            // Matches the UTF-8 decoding set above.
            info.EnvironmentVariables["LANG"] = "C.UTF-8";
            using (var p = Process.Start(info))
            {
                p.StandardInput.Write(input ?? string.Empty);
                // Closing stdin gives the tool end of input instead of leaving a read waiting.
                p.StandardInput.Close();
                // stderr is drained in parallel; otherwise a full stderr pipe could block the tool
                // while stdout is being read.
                var error = p.StandardError.ReadToEndAsync();
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, output + error.Result);
            }
        }

        public static (int ExitCode, string Output) Run(params string[] args) => RunWithInput(null, args);

        /// <summary>What the user does once a text shows in the output: type keys, or answer a WinForms file dialog (window title) with a path (null: cancel it).</summary>
        public class Step
        {
            public string Prompt, Text, File, Window;
            public bool IsDialog;
            public static Step Keys(string prompt, string keys) => new Step { Prompt = prompt, Text = keys };
            public static Step Dialog(string prompt, string file, string window = "File name:") => new Step { Prompt = prompt, File = file, Window = window, IsDialog = true };
        }

        /// <summary>
        /// The tool as a user runs it at a terminal (script), for prompts that Mono reads only from one (Console.ReadKey, menus), with a screen
        /// (an own Xvfb) where a step answers a file dialog (xdotool): Mono's cursor queries (ESC[6n) get a position, each step is done once its
        /// prompt shows (after the previous one). At most 120 s; timeout stays in the terminal's foreground group
        /// (script may start it from a shell that forks it), or Mono's terminal reads would stop it.
        /// </summary>
        public static (int ExitCode, string Output) RunInTerminal(string[] args, params Step[] steps)
        {
            // Xvfb only starts when a step answers a dialog. -displayfd 1 prints the chosen
            // display number on its stdout, which is read below.
            var xvfb = steps.Any(s => s.IsDialog) ? Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp -screen 0 1024x768x24") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }) : null;
            try
            {
                var display = xvfb == null ? null : ":" + xvfb.StandardOutput.ReadLine();
                // The terminal size is fixed for the tool's console layout; arguments are
                // single-quoted inside the double-quoted script command.
                var line = "stty cols 120 rows 40; TERM=xterm timeout --foreground 120 mono PimToolsRunner.exe " + string.Join(" ", args.Select(a => "'" + a + "'"));
                // script -q runs quietly, -e returns the command's exit code, -c gives the
                // command, and /dev/null discards the typescript.
                var info = new ProcessStartInfo("script", "-qec \"" + line + "\" /dev/null")
                {
                    WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    StandardOutputEncoding = Encoding.UTF8,
                };
                info.EnvironmentVariables["LANG"] = "C.UTF-8";
                if (display != null)
                {
                    info.EnvironmentVariables["DISPLAY"] = display;
                }
                using (var p = Process.Start(info))
                {
                    var output = new StringBuilder();
                    var buffer = new char[4096];
                    int n, queriesAnswered = 0, step = 0, from = 0;
                    // Stops after 100000 characters or at end of output.
                    while (output.Length < 100000 && (n = p.StandardOutput.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Append(buffer, 0, n);
                        var text = output.ToString();
                        // All queries in the whole text are counted, and only those not yet
                        // answered get a reply, reporting row 1, column 1.
                        for (var queries = Regex.Matches(text, @"\x1b\[6n").Count; queriesAnswered < queries; queriesAnswered++)
                        {
                            p.StandardInput.Write("\x1b[1;1R");
                        }
                        p.StandardInput.Flush();
                        int at;
                        // The search starts after the previous prompt, so steps fire in order;
                        // several can fire on one chunk.
                        while (step < steps.Length && (at = text.IndexOf(steps[step].Prompt, from, StringComparison.Ordinal)) >= 0)
                        {
                            from = at + steps[step].Prompt.Length;
                            if (steps[step].IsDialog)
                            {
                                AnswerDialog(display, steps[step]);
                            }
                            else
                            {
                                p.StandardInput.Write(steps[step].Text);
                                p.StandardInput.Flush();
                            }
                            step++;
                        }
                    }
                    // 150 s exceeds the tool's 120 s timeout. A process still running is reported
                    // as -1.
                    p.WaitForExit(150000);
                    return (p.HasExited ? p.ExitCode : -1, output.ToString());
                }
            }
            finally
            {
                // Xvfb is stopped even if the run throws.
                xvfb?.Kill();
            }
        }

        /// <summary>Waits for the file dialog (at most 60 s; a search that fails while other windows close is tried again), then types the path and Enter (or Escape).</summary>
        private static void AnswerDialog(string display, Step step)
        {
            var keys = step.File == null ? "xdotool key Escape" : "xdotool type --delay 20 '" + step.File + "' && xdotool key Return";
            // 120 tries 0.5 s apart. After the window shows, a one-second pause comes before the
            // keys, and exit ends the loop once they are sent.
            var info = new ProcessStartInfo("bash", "-c \"for i in $(seq 120); do xdotool search --onlyvisible --name '" + step.Window + "' >/dev/null 2>&1 && sleep 1 && " + keys + " && exit; sleep 0.5; done\"")
            {
                UseShellExecute = false,
            };
            info.EnvironmentVariables["DISPLAY"] = display;
            using (var p = Process.Start(info))
            {
                p.WaitForExit();
            }
        }

        /// <summary>A new empty folder for a test's files.</summary>
        public static string NewFolder()
        {
            // A new Guid per call; the folder is not removed afterwards.
            var dir = Path.Combine(Path.GetTempPath(), "pimtests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}

/*
 * Runs the PimTools command-line path on Mono by invoking its non-public static methods through
 * reflection, once requests for PresentationFramework are routed to this assembly.
 */
using System;
using System.Reflection;

namespace de.BrileTia.PIM.Tests
{
    /// <summary>
    /// mono PimToolsRunner.exe [command=NAME] key=value ...: PimTools' Main after its init checks: ExecuteCommandLineTool with the tools of
    /// GetTools(true), without command= the menu (SelectTool, then PrepareAndExecuteTool); exit 0 on success.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) => e.Name.StartsWith("PresentationFramework,") ? typeof(Program).Assembly : null;
            return Run(args);
        }

        private static int Run(string[] args)
        {
            var pimTools = typeof(de.BrileTia.PIM.Tools.PimTools);
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
            var tools = pimTools.GetMethod("GetTools", flags, null, new[] { typeof(bool) }, null).Invoke(null, new object[] { true });
            var call = new object[] { args, tools, false };
            try
            {
                var result = (bool?)pimTools.GetMethod("ExecuteCommandLineTool", flags).Invoke(null, call);
                // The menu runs only when ExecuteCommandLineTool gives null; if SelectTool then
                // gives null too, result stays null and the exit code is 1.
                if (result == null && pimTools.GetMethod("SelectTool", flags).Invoke(null, new[] { tools }) is object tool)
                {
                    result = (bool)pimTools.GetMethod("PrepareAndExecuteTool", flags).Invoke(null, new[] { tool, false, args });
                }
                return result == true ? 0 : 1;
            }
            catch (TargetInvocationException ex)
            {
                // An invoked method's exception arrives wrapped in TargetInvocationException; its
                // inner exception is printed and the run exits with 2, apart from a false result
                // or no tool (1).
                Console.WriteLine(ex.InnerException);
                return 2;
            }
        }
    }
}

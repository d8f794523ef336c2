/*
 * Finds every concrete ExportCommand in its assembly and lets the user pick one repeatedly. Each
 * pick's query result is streamed as CSV to a chosen file, or to the console when the "console"
 * argument is given. For a file export it first counts the rows for a progress display. Throughout
 * the read it lifts the command timeout. The loop ends when no command is chosen or Prepare
 * returns false.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.IO;
using de.BrileTia.Core.Threading;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Tools.Export.ExportCommands;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace de.BrileTia.PIM.Tools.Export
{
    class ExportTool : ToolBase
    {
        public override UserRole MinUserRole => UserRole.PIMConfigurator;

        public override string Name => "Export";

        public override bool RequiresDBConnection => true;

        public override bool Execute(bool isCommandLineStart, string[] args)
        {
            List<ExportCommands.ExportCommand> exportCommands = new List<ExportCommands.ExportCommand>();
            // Every non-abstract subclass in this assembly is instantiated here, so a new export
            // only needs a new class in it.
            foreach (var type in typeof(ExportCommand).Assembly.GetTypes())
            {
                if (typeof(ExportCommand).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    exportCommands.Add(type.CreateInstance<ExportCommands.ExportCommand>());
                }
            }

            while (true)
            {
                // A null selection leaves the loop, and Execute returns true.
                var format = CommandLineHelper.Select(exportCommands, i => i.Name, "export");
                if (format == null)
                    break;

                if (!format.Prepare(out string filename))
                    break;

                bool isConsoleExport = CommandLineArgument.ContainsKey("console");

                TextWriter writer = OpenOutput(filename, isConsoleExport);
                // In console mode the using gets null, so Console.Out is not disposed. A file
                // writer is disposed after each export, which flushes the file.
                using (isConsoleExport ? null : writer)
                {
                    using (var progress = GetProgress(format.GetSelectBuilder(), isConsoleExport))
                    {
                        // Null means the save dialog was cancelled. By now the count query has
                        // already run, and the using still disposes the progress.
                        if (writer == null)
                            return false;

                        CommandLineHelper.WriteSeperator(format.Name);

                        try
                        {
                            // The handler is attached only for this read and is removed in finally
                            // even if reading throws, so later commands keep their normal timeout.
                            MySqlHandler.Current.CommandCreation += MySqlHandler_CommandCreation;

                            MySqlHandler.SqlExecuteReader(format.GetSelectBuilder(), reader =>
                            {
                                List<string> line = new List<string>();

                                // The header is built before the first Read, so it can rely only
                                // on column metadata.
                                format.GetHeaderLine(reader, line);
                                CSVUtility.WriteCSVRow(writer, line);

                                while (reader.Read())
                                {
                                    progress?.Increment();

                                    // One list is reused for every row, so it must be cleared
                                    // before each GetDataLine.
                                    line.Clear();
                                    format.GetDataLine(reader, line);
                                    CSVUtility.WriteCSVRow(writer, line);


                                    // In console mode each row is flushed and then waits for a
                                    // key, so rows appear one at a time.
                                    if (isConsoleExport)
                                    {
                                        writer.Flush();

                                        Console.ReadKey();
                                    }
                                }
                            });
                        }
                        finally
                        {
                            MySqlHandler.Current.CommandCreation -= MySqlHandler_CommandCreation;
                        }
                    }
                }

                Console.WriteLine("Fertig!");

                CommandLineHelper.WriteSeperator(this.Name);
            }

            return true;
        }

        /// <summary>
        /// Wraps the export query as a subquery aliased countTable and counts its rows, so the
        /// progress total matches the exported rows. In console mode it returns null, which the
        /// callers' null-conditional calls tolerate.
        /// </summary>
        private static PimConsoleProgress GetProgress(SelectBuilder sb, bool isConsoleExport)
        {
            if (isConsoleExport)
                return null;

            SelectBuilder sbc = new SelectBuilder()
            {
                Fields = Count.All,
                From = new SubqueryField()
                {
                    Alias = "countTable",
                    Select = sb
                }
            };

            long count = MySqlHandler.SqlExecuteScalar<int>(sbc);
            return new PimConsoleProgress(count);
        }

        private void MySqlHandler_CommandCreation(object sender, MySqlHandler.CommandCreationEventArgs e)
        {
            // Applies to every command created while the handler is attached, which lets long
            // exports run without hitting the timeout.
            e.DbCommand.CommandTimeout = int.MaxValue;
        }

        private static TextWriter OpenOutput(string name, bool isConsoleExport)
        {
            if (isConsoleExport)
            {
                return Console.Out;
            }

            // The Windows Forms save dialog needs an STA thread, so it runs on one and the call
            // blocks on Result.
            string filename = TaskHelper.ExecuteInSTAThread(() =>
            {
                SaveFileDialog sfd = new SaveFileDialog()
                {
                    FileName = name + ".csv"
                };

                // A cancelled dialog yields null, which makes OpenOutput return null.
                if (sfd.ShowDialog() != DialogResult.OK)
                    return default;

                Console.WriteLine("Ziel: " + sfd.FileName);

                return sfd.FileName;
            }).Result;

            if (filename == null)
                return null;

            // FileMode.Create overwrites an existing file, and UTF8Encoding(true) writes a byte
            // order mark.
            return new StreamWriter(File.Open(filename, FileMode.Create), new UTF8Encoding(true));
        }
    }
}

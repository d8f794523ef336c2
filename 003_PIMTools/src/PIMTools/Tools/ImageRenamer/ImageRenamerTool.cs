/*
 * Renames product pictures from a CSV mapping and then runs ImageSortingFixerTool. The chosen file
 * is read completely into a dictionary from original name to new name, and one UPDATE per entry
 * then rewrites VariationPicture.Name. The sorter is started with the same arguments, and its
 * result becomes this tool's result.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.Data;
using de.BrileTia.Core.IO;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.Threading;
using de.BrileTia.Data;
using de.BrileTia.Data.Extensions;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Data.Extensions;
using de.BrileTia.PIM.Logic.Extensions;
using de.BrileTia.PIM.Logic.Filter;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Tools.ImageSortingFixer;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace de.BrileTia.PIM.Tools.ImageRenamer
{
	class ImageRenamerTool : ToolBase
	{
		#region Properties (5) 

		public override UserRole MinUserRole => UserRole.Editor;

		public override string Name => "ImageRenamer";

		public override bool RequiresDBConnection => true;

		public override bool RequiresUser => true;

		public override string ShortInfo => "Bennent Bilder anhand einer CSV-Datei um. Originalname Spalte B, neuer Name spalte C.";

		#endregion Properties 

		#region Methods (1) 

		// Public Methods (1) 

		public override bool Execute(bool isCommandLineStart, string[] args)
		{
            // The Windows Forms dialog runs on an STA thread and .Result waits for it; anything
            // other than OK gives null and ends the tool with false.
            string filename = TaskHelper.ExecuteInSTAThread(() =>
            {
                OpenFileDialog ofd = new OpenFileDialog()
                {
                    Filter = "CSV|*.csv"
                };

                if (ofd.ShowDialog() != DialogResult.OK) return null;

                return ofd.FileName;
            }).Result;

            if (filename == null)
                return false;

            Console.WriteLine("Lesen...");

            Dictionary<string, string> renameMapping = new Dictionary<string, string>();

            // Every line is read until ReadNextCSVLine returns null, and the first line is treated
            // like any other.
            using (StreamReader fr = new StreamReader(File.OpenRead(filename)))
            {
                while (true)
                {
                    var lineParts = CSVUtility.ReadNextCSVLine(fr, ';');
                    if (lineParts == null)
                        break;

                    // Index 1 and 2 are columns B and C; lines where either value is missing or
                    // blank are skipped.
                    if (lineParts.TryGet(1, out string origin))
                        if (lineParts.TryGet(2, out string newValue))
                            if (!string.IsNullOrWhiteSpace(origin) && !string.IsNullOrWhiteSpace(newValue))
                            {
                                // When an original name appears more than once, the first line
                                // whose new name survives trimming wins.
                                if (renameMapping.ContainsKey(origin))
                                    continue; // double




                                // remove leading uscore and withe space
                                while (newValue.Length > 0 && (newValue[0] == '_' || char.IsWhiteSpace(newValue[0])))
                                    newValue = newValue.Substring(1);

                                // full remain valid
                                if (!string.IsNullOrWhiteSpace(newValue))
                                {
                                    // Example: ' _ _Bild.jpg' becomes 'Bild.jpg', while '__' trims
                                    // to nothing and its line is dropped.
                                    renameMapping.Add(origin, newValue);
                                }
                            }
                }
            }

            Console.WriteLine("Ändere Namen...");

            using (PimConsoleProgress progress = new PimConsoleProgress(renameMapping.Keys))
            {
                // Each entry updates every VariationPicture row whose Name equals the original
                // name; the progress counter moves before its statement runs.
                ParallelHelper.ExecureParallelOnDebugSerial(renameMapping, item =>
                {
                    progress.Increment();
                    ConnectionHandler.SqlExecuteNonQuery(new UpdateBuilder()
                    {
                        SetList = KeyValuePair.FromMappableObject<VariationPicture>(nameof(VariationPicture.Name), item.Value, true),
                        TableName = TableName.FromMappableObject<VariationPicture>(),
                        Where = FieldValueComparer.FromMappableObject<VariationPicture>(nameof(VariationPicture.Name), Operator.Equals, item.Key, true)
                    });
                });
            }

            Console.WriteLine("Fertig!");

            // The sorter runs whether or not any name changed, with isCommandLineStart set to
            // true.
            ImageSortingFixerTool sorter = new ImageSortingFixerTool();
            CommandLineHelper.WriteSeperator(sorter.Name);
            return sorter.Execute(true, args);
        }

		#endregion Methods 
	}
}

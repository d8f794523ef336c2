/*
 * Turns the header row of a semicolon-separated file into C# property declarations for a file
 * format class. The user picks a file in a dialog, and only its first line is read. An optional
 * existing format from FileFormatInfos.Infos supplies column indexes to leave out. For every
 * remaining header, the tool prints a Description attribute and an int property that maps a name
 * derived from the header to its Excel column.
 */
using de.BrileTia.Core.Data;
using de.BrileTia.Core.IO;
using de.BrileTia.Core.Text;
using de.BrileTia.Core.Threading;
using de.BrileTia.PIM.Objects;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace de.BrileTia.PIM.Tools.ExcelHeaderRowToFileFormat
{
	class ExcelHeaderRowToFileFormatTool : ToolBase
	{
		#region Properties (1) 

		public override string Name => "ExcelHeaderRowToFileFormat";

		#endregion Properties 

		#region Methods (1) 

		// Public Methods (1) 

		public override bool Execute(bool isCommandLineStart, string[] args)
		{
			// File dialogs need a single-threaded apartment, so the dialog runs on an STA thread
			// and .Result blocks until it closes; a null result means the user cancelled.
			string filename = TaskHelper.ExecuteInSTAThread(() =>
			{
				OpenFileDialog ofd = new OpenFileDialog();
				if (!ofd.ShowDialog().GetValueOrDefault())
					return null;

				return ofd.FileName;
			}).Result;

			if (filename == null)
				return false;

			Console.Write("Datei: ");
			Console.WriteLine(filename);

			List<string> fields;
			using (StreamReader sr = new StreamReader(File.OpenRead(filename)))
			{
				// Only the first line is read, and the reader is closed right after; a null result
				// is reported as an empty row.
				fields = CSVUtility.ReadNextCSVLine(sr, ';');
			}

			if (fields == null)
			{
				Console.WriteLine("Zeile leer!");
				return false;
			}

			CommandLineHelper.WriteSeperator("Format");

			var selectedFormat = CommandLineHelper.Select(FileFormatInfos.Infos, i => i.Name);
			var columnsToIgnore = new HashSet<int>();
			if (selectedFormat != null)
			{
				// Every readable public instance property holding an int is taken as a column
				// index, and an MMInfo value contributes both its Kurztext and Langtext columns.
				// Other values, such as the format name, are ignored.
				foreach (var prop in selectedFormat.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
				{
					if (prop.CanRead)
					{
						var value = prop.GetValue(selectedFormat);
						if (value is int i)
						{
							columnsToIgnore.Add(i);
						}
						else if (value is FileFormatInfos.MMInfo mm)
						{
							columnsToIgnore.Add(mm.KurztextColumn);
							columnsToIgnore.Add(mm.LangtextColumn);
						}
					}
				}

				// Properties set to FileFormatInfos.NoColumn would otherwise land in the set as a
				// column index, so that value is removed.
				columnsToIgnore.Remove(FileFormatInfos.NoColumn);

				Console.Write("Ignoriere: ");
				columnsToIgnore.Join(() => Console.Write(", "), i => Console.Write(Excel.ExcelColumnFromArrayIndex(i)));
				Console.WriteLine();
			}

			CommandLineHelper.WriteSeperator("Ausgabe");

			for (int index = 0; index < fields.Count; index++)
			{
				if (columnsToIgnore.Contains(index))
					continue;

				var col = Excel.ExcelColumnFromArrayIndex(index);
				string desc = fields[index];

				// Headers beginning with PIM, in any letter case, produce no output.
				if (desc.ToUpper().StartsWith("PIM"))
					continue;

				Console.WriteLine("[Description(\"" + desc + "\")]");

				// Example: the header 'Größe (cm)' loses its spaces, hyphens, dots and brackets,
				// and its lowercase umlauts and ß are spelled out, giving 'Groessecm' and the
				// property IMGroessecmColumn.
				var name = desc;
				name = name.Replace("-", "");
				name = name.Replace(" ", "");
				name = name.Replace("ä", "ae");
				name = name.Replace("ö", "oe");
				name = name.Replace("ü", "ue");
				name = name.Replace("ß", "ss");
				name = name.Replace("(", "");
				name = name.Replace(")", "");
				name = name.Replace(".", "");

				Console.WriteLine("public int IM" + name + "Column => " + nameof(Excel) + "." + nameof(Excel.ExcelColumnToArrayIndex) + "(\"" + col + "\");");

				Console.WriteLine();
			}

			return true;
		}

		#endregion Methods 
	}
}

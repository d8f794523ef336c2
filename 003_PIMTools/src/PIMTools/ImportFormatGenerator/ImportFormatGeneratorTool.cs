/*
 * For each line format except Invalid and the three UI formats, lists the column index and field
 * name pairs from DataSet.FieldMap. It then prints a semicolon-separated CSV header in column
 * order. The result goes to the console and, through an STA-thread helper, to the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using de.BrileTia.Core.Threading;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Tools.Import;
using Newtonsoft.Json;

namespace de.BrileTia.PIM.Tools.ImportFormatGenerator
{
	internal class ImportFormatGeneratorTool : ToolBase
	{
		public override string Name => "ImportFormatGenerator";

		public override string ShortInfo => "Zeigt das Dateiformat für den Import an.";

		public override bool Execute(bool isCommandLineStart, string[] args)
		{
			StringBuilder sb = new StringBuilder();

			foreach (LineFormat item in Enum.GetValues(typeof(LineFormat)))
			{
				if (item == LineFormat.Invalid || item == LineFormat.ImportUI || item == LineFormat.MerkmalImportUI || item == LineFormat.BeschreibungenImportUi)
				{
					continue;
				}

				sb.AppendLine(item.ToString());

				// The listing is sorted by column index, so pairs print in file order regardless
				// of map order.
				foreach (var field in DataSet.FieldMap[item].OrderBy(i => i.Key))
				{
					sb.AppendLine(string.Format("{0}: {1}", field.Key, field.Value.Name));
				}

				List<string> order = new List<string>();
				// Columns without a field become "XXX": with keys 0, 1 and 3, count is 3, and for
				// i = 2 FirstOrDefault yields a default pair whose Value is null, giving
				// "0;1;XXX;3" names.
				int count = DataSet.FieldMap[item].Max(i => i.Key);
				for (int i = 0; i <= count; i++)
				{
					var field = DataSet.FieldMap[item].Where(e => e.Key == i).FirstOrDefault();
					order.Add(field.Value?.Name ?? "XXX");
				}

				sb.AppendLine();

				sb.AppendLine("CSV-Zeile;");
				sb.AppendLine(string.Join(";", order));
				sb.AppendLine();
			}

			Console.Write(sb.ToString());

			TaskHelper.ExecuteInSTAThread(() => Clipboard.SetText(sb.ToString()));

			Console.WriteLine("Text copied to clipboard");
			Console.WriteLine("Press return to exit...");

			return true;
		}
	}
}

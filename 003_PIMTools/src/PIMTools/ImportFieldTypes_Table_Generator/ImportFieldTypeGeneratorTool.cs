/*
 * Builds a text table of every import-direction field in the DataSet map and shows it in the
 * console. Each line holds the field name padded to a common column, a German label for its type
 * and the type's default value. The table is then copied to the clipboard through an STA-thread
 * helper.
 */
using System;
using System.Linq;
using System.Text;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.Threading;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Tools.Import;
using System.Windows;

namespace de.BrileTia.PIM.Tools.ImportFieldTypes_Generator
{
	internal class ImportFieldTypeGeneratorTool : ToolBase
	{
		public override string Name => "ImportFieldTypeListGenerator";

		public override bool Execute(bool isCommandLineStart, string[] args)
		{
			StringBuilder sb = new StringBuilder();

			// The padding width is the longest name plus one, e.g. longest name 10 gives 11, so
			// "Preis" (5 chars) is followed by a colon and 6 spaces, lining up all labels.
			int spaces = GetMaxNameLength() + 1;

			foreach (FieldInfo field in MappableObject.GetMap(typeof(DataSet)).Fields)
			{
				// Direction is a flag set; a field is listed only when its Import bit is set,
				// whatever other bits it has.
				if ((field.Direction & Direction.Import) == Direction.Import)
				{
					sb.Append(field.Name);
					sb.Append(":");

					sb.Append(' ', spaces - field.Name.Length);

					Type type = field.Property.PropertyType;

					// Unwrapping Nullable lets int? get the same label as int, while isnull is
					// kept to suppress the default value below.
					Type nulltype = Nullable.GetUnderlyingType(type);
					bool isnull = nulltype != null;

					if (isnull)
					{
						type = nulltype;
					}

					if (type == typeof(int) || type == typeof(long))
					{
						sb.Append("Ganzzahl (Zahlen OHNE Komma. Beispiele: 1 2 3 4 100 ...)");
					}
					else if (type == typeof(float) || type == typeof(double))
					{
						sb.Append("Fließkommazahl (Zahlen MIT Komma. Beispiele: 1,2 4,5 100,123 ...)");
					}
					else if (type == typeof(string))
					{
						sb.Append("Zeichenkette");
					}
					else
					{
						// Under a debugger an unlabelled type stops the run at once; otherwise the
						// declared type name is written as is, including any Nullable wrapper.
						if (System.Diagnostics.Debugger.IsAttached)
						{
							throw new Exception();
						}

						sb.Append(field.Property.PropertyType.ToString());
					}
					sb.Append(" Standartwert: '");
					// Value types show what Activator.CreateInstance yields, e.g. 0 for int;
					// nullable fields and strings show empty quotes ''.
					if (!isnull && type != typeof(string))
					{
						sb.Append(Activator.CreateInstance(type));
					}
					sb.Append("'");

					sb.AppendLine();
				}
			}

			Console.WriteLine(sb.ToString());

			// The WPF clipboard must be set from an STA thread, so the call is routed through the
			// helper.
			TaskHelper.ExecuteInSTAThread(() => Clipboard.SetText(sb.ToString()));

			Console.WriteLine("Text copied to clipboard");
			Console.WriteLine("Press return to exit...");

			return true;
		}

		/// <summary>
		/// Scans all mapped fields, not only the import ones, and returns 0 when the map has none.
		/// </summary>
		private static int GetMaxNameLength()
		{
			int maxNameLength = 0;

			foreach (FieldInfo field in MappableObject.GetMap(typeof(DataSet)).Fields)
			{
				if (field.Name.Length > maxNameLength)
				{
					maxNameLength = field.Name.Length;
				}
			}

			return maxNameLength;
		}
	}
}

/*
 * Lists every concrete MappableObject type from CObjectGeneratorDefinitions.Types in a modal,
 * read-only WPF rich text window. Types are sorted by their cleaned PIM name, and each is shown as
 * a heading followed by a JSON-like block. The block lists public instance properties with a type
 * description from TypeToString, any relation target, a read-only mark and the LSName text. Long
 * lines are word-wrapped. Generate builds WPF objects and opens a dialog, so Execute runs it on an
 * STA thread and waits.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.Threading;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Tools.CObjectGenerator;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace de.BrileTia.PIM.Tools.ObjektBeschreibungsGenerator
{
	internal class ObjektBeschreibungsGeneratorTool : ToolBase
	{
		public override string Name => "ObjektBeschreibungsGenerator";

		public override string ShortInfo => "Generiert eine JSON-Beschreibung aller PIM-Objekte";

		public override bool Execute(bool isCommandLineStart, string[] args)
		{
			// Wait blocks until the dialog window is closed.
			TaskHelper.ExecuteInSTAThread(Generate).Wait();
			return true;
		}

		private static void Generate()
		{
			Dictionary<string, Type> types = new Dictionary<string, Type>();

			foreach (Type type in CObjectGeneratorDefinitions.Types)
			{
				if (typeof(MappableObject).IsAssignableFrom(type) && !type.IsAbstract)
				{
					// Dictionary.Add throws if two types map to the same cleaned name.
					types.Add(TypeHelper.GetCleanPimName(type), type);
				}
			}

			FlowDocument doc = new FlowDocument();

			foreach (var item in types.OrderBy(i => i.Key))
			{
				string name = item.Key;

				doc.Blocks.Add(new Paragraph(new Run(name)) { Name = name });

				Paragraph paragraph = new Paragraph();

				paragraph.Inlines.Add(new Run("{"));
				paragraph.Inlines.Add(new LineBreak());

				PropertyInfo[] props = item.Value.GetProperties(BindingFlags.Public | BindingFlags.Instance);

				for (int i = 0; i < props.Length; i++)
				{
					StringBuilder propString = new StringBuilder();

					PropertyInfo prop = props[i];

					RelationAttribute relAttr = Attribute.GetCustomAttribute(prop, typeof(RelationAttribute)) as RelationAttribute;

					// Relations to PIMString are left out of the description entirely.
					if (relAttr != null && relAttr.Type == typeof(PIMString))
					{
						continue;
					}

					propString.Append("\t\"" + prop.Name.ToLower() + "\": ");
					propString.Append(TypeToString(prop.PropertyType));

					if (relAttr != null)
					{
						// The relation is appended in lower case as " <-> type.property", pointing
						// at the related type's property.
						propString.Append((" <-> " + relAttr.Type.Name + "." + relAttr.PropertyName).ToLower());
					}
					if (prop.CanRead && !prop.CanWrite)
					{
						propString.Append(" readonly");
					}


					LSNameAttribute lsname = Attribute.GetCustomAttribute(prop, typeof(LSNameAttribute)) as LSNameAttribute;
					if (lsname != null)
					{
						propString.Append("; Info: " + lsname.Name);
					}

					// A comma is added unless the property is the last entry of props.
					if (props.Length > i + 1)
					{
						propString.Append(',');
					}

					string[] words = propString.ToString().Split(' ');

					const int maxFirstLine = 104;
					const int maxNextLines = 94;

					int max = maxFirstLine;

					propString.Clear();
					for (int j = 0; j < words.Length; j++)
					{
						string word = words[j];

						// Adds one for the space that will follow the word, unless it is the last
						// one.
						int newwordlen = propString.Length + word.Length;
						if (words.Length > j + 1)
						{
							newwordlen++;
						}

						if (newwordlen > max)
						{
							paragraph.Inlines.Add(new Run(propString.ToString()));
							paragraph.Inlines.Add(new LineBreak());

							max = maxNextLines;

							propString.Clear();
							propString.Append("\t\t");
						}

						propString.Append(word);

						if (words.Length > j + 1)
						{
							propString.Append(' ');
						}
					}

					paragraph.Inlines.Add(new Run(propString.ToString()));
					paragraph.Inlines.Add(new LineBreak());
				}

				paragraph.Inlines.Add(new Run("}"));

				doc.Blocks.Add(paragraph);
			}


			RichTextBox richtext = new RichTextBox() { Document = doc, IsDocumentEnabled = true, IsReadOnly = true };

			Window window = new Window();
			window.Content = richtext;
			window.ShowDialog();
		}

		/// <summary>
		/// Maps a CLR type to a readable label; a Nullable wrapper is removed and "null | " is put
		/// in front. An enum lists its members, e.g. "Mode ( A | B )". List&lt;T&gt; recurses into
		/// T, e.g. List&lt;int?&gt; gives "Liste/Array (null | Integer)". Other types from
		/// Artikel's assembly become "PIM-Objekt: name". Unknown types are logged to the console
		/// and shown by their short name.
		/// </summary>
		private static string TypeToString(Type type)
		{
			Type nullableType = Nullable.GetUnderlyingType(type);
			bool isOptional = nullableType != null;
			if (isOptional)
			{
				type = nullableType;
			}

			string value;

			if (type == typeof(int) || type == typeof(long))
			{
				value = "Integer";
			}
			else if (type == typeof(string))
			{
				value = "String";
			}
			else if (type == typeof(bool))
			{
				value = "Boolean ( true | false )";
			}
			else if (type == typeof(DateTime))
			{
				value = "DateTime (ISO 8601)";
			}
			else if (type == typeof(double) || type == typeof(float))
			{
				value = "Double";
			}
			else if (type.IsEnum)
			{
				List<string> list = new List<string>();
				foreach (object item in Enum.GetValues(type))
				{
					list.Add(item.ToString());
				}
				value = type.Name + " ( " + string.Join(" | ", list) + " )";
			}
			else if (type == typeof(Dictionary<string, string>))
			{
				value = "String Table";
			}
			else if (type == typeof(byte[]))
			{
				value = "Binärdaten (Base64)";
			}
			else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>).GetGenericTypeDefinition())
			{
				Type itemType = type.GetGenericArguments().First();
				value = "Liste/Array (" + TypeToString(itemType) + ")";
			}
			else if (type.Assembly == typeof(Artikel).Assembly)
			{
				value = "PIM-Objekt: " + TypeHelper.GetCleanPimName(type);
			}
			else
			{
				Console.WriteLine("Unknown Type " + type.FullName);
				value = type.Name;
			}

			if (isOptional)
			{
				return "null | " + value;
			}
			else
			{
				return value;
			}
		}
	}
}

/*
 * Generates C++ header text for the Anreicherung file formats by reflecting over FileFormatInfos
 * and every type derived from it. The static constructor gathers the public constants of
 * FileFormatInfos into a map from value to name and description, which serves both for emitting
 * #define lines and for printing a constant's name in place of a raw column number.
 * EnumerateAllInfoTypes visits the base type first and then the derived types, handing each
 * callback an instance when the type has a parameterless constructor and null otherwise. Four
 * nested generators each write one header: Formats the enum, Infos the defines and column-position
 * structs, Structs the data structs with CSV row conversion, and Access a lookup class tying enum
 * values, names and structs together.
 */
#pragma warning disable 0612

using de.BrileTia.Core;
using de.BrileTia.Core.Data;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Tools.AnreicherungFormatGenerator;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace de.BrileTia.PIM.Tools.CObjectGenerator
{
	/// <summary>
	/// Static helpers shared by the nested generators; every write goes straight to the
	/// StreamWriter passed in, so output order is the order of the calls.
	/// </summary>
	class AnreicherungGenerators
	{
		/// <summary>
		/// These identifiers are emitted into several headers that reference each other, e.g.
		/// Access and Structs use the enum that Formats declares under this name, so a change here
		/// must stay consistent across all generated files.
		/// </summary>
		public const string FormatTypesEnumName = "PimAnreicherungFormatType";
		public const string InfoStructNamePrefix = "PimAnreicherungFormatInfo";
		public const string StructNamePrefix = "PimAnreicherungFormat";

		/// <summary>
		/// The instance argument is null for types that cannot be constructed without parameters;
		/// callbacks must handle that case.
		/// </summary>
		private delegate void EnumerateAllInfoTypesDelegate(Type formatType, FileFormatInfos instance);

		/// <summary>
		/// Keyed by the boxed constant value, so a lookup only matches a constant of the same CLR
		/// type; WriteIndexOrNoColumnDefine looks up boxed ints, so only int constants are ever
		/// substituted.
		/// </summary>
		private static readonly IReadOnlyDictionary<object, KeyValuePair<string, string>> definedConstants;

		static AnreicherungGenerators()
		{
			var operationIdsToName = new Dictionary<object, KeyValuePair<string, string>>();

			// Public static fields only; instance fields and non-public constants are not
			// considered.
			foreach (var field in typeof(FileFormatInfos).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public))
			{
				// IsLiteral without IsInitOnly selects const fields and leaves out static readonly
				// ones.
				if (field.IsLiteral && !field.IsInitOnly)
				{
					var val = field.GetValue(null);
					// This name becomes the #define identifier; without an LSNameAttribute the C#
					// field name is used.
					var name = LSNameAttribute.GetName(field, false) ?? field.Name;
					var comment = LSDescriptionAttribute.GetDescription(field, false);
					// Dictionary.Add throws on a repeated key, so two constants with the same
					// value make the type initializer fail on first use of this class.
					operationIdsToName.Add(val, new KeyValuePair<string, string>(name, comment));
				}
			}

			definedConstants = new System.Collections.ObjectModel.ReadOnlyDictionary<object, KeyValuePair<string, string>>(operationIdsToName);
		}

		/// <summary>
		/// Drives every per-type emission; because all generators use this one enumeration, the
		/// enum members, switch cases and structs come out in the same type order.
		/// </summary>
		private static void EnumerateAllInfoTypes(EnumerateAllInfoTypesDelegate callback)
		{
			foreach (var type in GetInfoTypes())
			{
				FileFormatInfos instance = null;
				// Types without a parameterless constructor still reach the callback, with a null
				// instance, so their struct definitions are written but they get no enum member or
				// case label.
				if (type.CanBeConstructedWithoutParameters())
				{
					instance = type.CreateInstance<FileFormatInfos>();
				}

				callback(type, instance);
			}
		}

		/// <summary>
		/// Liefert die Basis-Struktur und alle davon abgeleiteten Strukturen zurück
		/// </summary>
		private static IEnumerable<Type> GetInfoTypes()
		{
			// The base type is yielded first so its struct precedes every derived struct in the
			// header; the order among derived types is whatever GetDerivedTypes returns.
			var baseType = typeof(FileFormatInfos);
			yield return baseType;

			foreach (var infoType in baseType.GetDerivedTypes())
			{
				yield return infoType;
			}
		}

		/// <summary>
		/// Yields public instance properties whose name is absent from the direct base type, so
		/// each struct declares only fields its base lacks; overrides are skipped because the base
		/// has the same name. For FileFormatInfos itself the base is object, which has no public
		/// instance properties, so all of its properties are returned.
		/// </summary>
		private static IEnumerable<System.Reflection.PropertyInfo> GetNonDerivedProperties(Type type)
		{
			foreach (var prop in type.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
			{
				if (type.BaseType.GetProperty(prop.Name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public) == null)
				{
					yield return prop;
				}
			}
		}

		/// <summary>
		/// Unlike GetNonDerivedProperties this also yields overrides, since an override's
		/// DeclaringType is the overriding class; used to write values that a type sets or changes
		/// at its own level.
		/// </summary>
		private static IEnumerable<System.Reflection.PropertyInfo> GetOverriddenOrNewProperties(Type formatType)
		{
			foreach (var prop in formatType.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
			{
				if (prop.DeclaringType == formatType)
					yield return prop;
			}
		}

		/// <summary>
		/// Prefers the instance's Name, falling back to the CLR type name; e.g. StructNamePrefix
		/// plus an instance named Foo gives PimAnreicherungFormatFoo.
		/// </summary>
		private static string GetStructName(string namePrefix, Type type, FileFormatInfos instance)
		{
			return namePrefix + (instance?.Name ?? type.Name);
		}

		/// <summary>
		/// Emits a comment line holding the Excel column (or Nicht zugewiesen) plus the description
		/// after "; ", then the declaration "type name;" on the next line, both at one indent.
		/// </summary>
		private static void WriteBaseStructPropertyField(StreamWriter writer, string name, string description, string cppTypeSring, int colIndex)
		{
			writer.WriteIndents(1);

			writer.Write("//");
			WriteExcelColIndex(writer, colIndex);

			if (description != null)
			{
				writer.Write("; ");
				writer.Write(description);
			}

			writer.WriteLine();

			writer.WriteIndents(1);
			writer.Write(cppTypeSring);
			writer.Write(" ");
			writer.Write(name);
			writer.WriteLine(";");
		}

		/// <summary>
		/// Emits "name = value; // &lt;= column" at two indents, where value is a constant's name
		/// if the column equals a defined constant, otherwise the number.
		/// </summary>
		private static void WriteDerivedStructAssignment(StreamWriter writer, string name, int column)
		{
			writer.WriteIndents(2);
			writer.Write(name);
			writer.Write(" = ");

			WriteIndexOrNoColumnDefine(writer, column);

			writer.Write(";");
			WriteExcelColIndexComment(writer, column);
		}

		/// <summary>
		/// NoColumn is printed as text rather than passed to the Excel conversion.
		/// </summary>
		private static void WriteExcelColIndex(StreamWriter writer, int col)
		{
			if (col != FileFormatInfos.NoColumn)
				writer.Write(Excel.ExcelColumnFromArrayIndex(col));
			else
				writer.Write("Nicht zugewiesen");
		}

		private static void WriteExcelColIndexComment(StreamWriter writer, int col)
		{
			// Ends the current line, so callers put this last on a generated statement.
			writer.Write(" // <= ");
			WriteExcelColIndex(writer, col);
			writer.WriteLine();
		}

		/// <summary>
		/// An int property yields one field; an MMInfo property yields two, suffixed KT and LT; any
		/// other property type writes nothing. Without an instance the columns default to NoColumn.
		/// </summary>
		private static void WriteFieldDefinition(StreamWriter writer, System.Reflection.PropertyInfo prop, FileFormatInfos instance, string fieldName, string cppTypeSring)
		{
			// Looked up on the declaring type, so an inherited property gets its declaring class's
			// description.
			string description = FileFormatInfos.GetFieldName(prop.DeclaringType, prop);


			if (prop.PropertyType == typeof(int))
			{
				int col = FileFormatInfos.NoColumn;
				if (instance != null)
					col = (int)prop.GetValue(instance);

				WriteBaseStructPropertyField(writer, fieldName, description, cppTypeSring, col);
			}
			else if (typeof(FileFormatInfos.MMInfo).IsAssignableFrom(prop.PropertyType))
			{
				// Adds a separator before the Kurztext/Langtext suffix; when description is null,
				// string concatenation yields just "Kurztext" or "Langtext".
				if (description != null)
					description += " ";

				FileFormatInfos.MMInfo fi = null;
				if (instance != null)
					fi = (FileFormatInfos.MMInfo)prop.GetValue(instance);

				// A null MMInfo (or null instance) falls back to NoColumn for both columns.
				WriteBaseStructPropertyField(writer, fieldName + "KT", description + "Kurztext", cppTypeSring, fi?.KurztextColumn ?? FileFormatInfos.NoColumn);
				WriteBaseStructPropertyField(writer, fieldName + "LT", description + "Langtext", cppTypeSring, fi?.LangtextColumn ?? FileFormatInfos.NoColumn);
			}
		}

		/// <summary>
		/// Writes the matching constant's name so generated code reads symbolically, otherwise the
		/// plain integer.
		/// </summary>
		private static void WriteIndexOrNoColumnDefine(StreamWriter writer, int index)
		{
			if (definedConstants.TryGetValue(index, out var name))
			{
				writer.Write(name.Key);
			}
			else
			{
				writer.Write(index);
			}
		}

		/// <summary>
		/// Writes "struct Name : public BaseName { ... };" with the body supplied by the caller;
		/// writeBody receives null as base name for the root type.
		/// </summary>
		private static void WriteStruct(StreamWriter writer, string namePrefix, Type type, FileFormatInfos instance, Action<string, string> writeBody)
		{
			string structName = GetStructName(namePrefix, type, instance);
			string baseName = null;
			// The base struct's name is rebuilt from a fresh base instance so it matches the name
			// that struct got when EnumerateAllInfoTypes emitted it, i.e. instance Name when
			// constructible, CLR name otherwise.
			if (type != typeof(FileFormatInfos))
			{
				FileFormatInfos baseTypeInstance = null;
				if (type.BaseType.CanBeConstructedWithoutParameters())
				{
					baseTypeInstance = type.BaseType.CreateInstance<FileFormatInfos>();
				}
				baseName = GetStructName(namePrefix, type.BaseType, baseTypeInstance);
			}

			writer.Write("struct ");
			writer.Write(structName);

			if (baseName != null)
			{
				writer.Write(" : public ");
				writer.Write(baseName);
			}

			writer.WriteLine();
			writer.WriteLine("{");

			writeBody(structName, baseName);

			writer.WriteLine("};");
			writer.WriteLine();
		}

		/// <summary>
		/// Wraps WriteStruct: declares a field for each property new at this level, adds a blank
		/// line if any were written, then calls writeBody.
		/// </summary>
		private static void WriteStructWithNonDerivedFields(StreamWriter writer, string namePrefix, Type type, FileFormatInfos instance, Func<System.Reflection.PropertyInfo, Type> getFieldType, Func<System.Reflection.PropertyInfo, string> getFieldName, Action<string, string> writeBody)
		{
			WriteStruct(writer, namePrefix, type, instance, (structName, baseStructName) =>
			{
				bool wroteField = false;
				foreach (var prop in GetNonDerivedProperties(type))
				{
					string fieldName = getFieldName?.Invoke(prop) ?? prop.Name;

					// A null getFieldType, a null result, or a type missing from CPPTypeMap all
					// end up as the C++ type mapped for string.
					var cppType = getFieldType?.Invoke(prop) ?? typeof(string);
					if (!CObjectGeneratorDefinitions.CPPTypeMap.TryGetValue(cppType, out var cppTypeSring))
						cppTypeSring = CObjectGeneratorDefinitions.CPPTypeMap[typeof(string)];

					WriteFieldDefinition(writer, prop, instance, fieldName, cppTypeSring);
					wroteField = true;
				}

				if (wroteField)
					writer.WriteLine();

				writeBody(structName, baseStructName);
			});
		}
		/// <summary>
		/// Writes class ls::pim::Anreicherung with static functions converting between names, enum
		/// values and struct instances; it includes the other three headers because the generated
		/// code uses their enum and structs.
		/// </summary>
		public class Access : ARFormatGeneratorBase
		{
			public override string FileName => "Anreicherung.hpp";
			public override IEnumerable<string> Includes
			{
				get
				{
					// File names are read from generator instances so the include list follows any
					// change to their naming.
					return base.Includes.Concat(new[] { new Formats().FileName, new Infos().FileName, new Structs().FileName, "INFOLIB/StringUtility.hpp" });
				}
			}
			/// <summary>
			/// The types and cTypeMap arguments are not used; everything comes from reflection over
			/// FileFormatInfos.
			/// </summary>
			public override void Generate(IEnumerable<Type> types, IReadOnlyDictionary<Type, string> cTypeMap, StreamWriter writer)
			{
				writer.WriteLine("namespace ls");
				writer.WriteLine("{");
				writer.WriteIndents(1);
				writer.WriteLine("namespace pim");
				writer.WriteIndents(1);
				writer.WriteLine("{");
				writer.WriteIndents(2);
				writer.WriteLine("class Anreicherung");
				writer.WriteIndents(2);
				writer.WriteLine("{");

				writer.WriteIndents(2);
				writer.WriteLine("public:");

				GenerateGetTypeFromName(writer);

				writer.WriteLine();

				GenerateGetStructureByName(writer);

				writer.WriteLine();

				GenerateGetStructureByType(writer);

				writer.WriteLine();

				GenerateGetNameFromType(writer);

				writer.WriteLine();

				writer.WriteIndents(2);
				writer.WriteLine("};");
				writer.WriteIndents(1);
				writer.WriteLine("}");
				writer.WriteLine("}");
			}

			/// <summary>
			/// Emits a switch returning each format's Name as a string; None and unknown values
			/// return an empty string. Types without an instance are skipped since they have no
			/// enum member.
			/// </summary>
			private void GenerateGetNameFromType(StreamWriter writer)
			{
				writer.WriteIndents(3);
				writer.Write("static std::string  GetNameFromType(const ");
				writer.Write(FormatTypesEnumName);
				writer.WriteLine(" type)");
				writer.WriteIndents(3);
				writer.WriteLine("{");
				writer.WriteIndents(4);
				writer.WriteLine("switch (type)");
				writer.WriteIndents(4);
				writer.WriteLine("{");
				EnumerateAllInfoTypes((type, instance) =>
				{
					if (instance == null)
						return;

					writer.WriteIndents(5);
					writer.Write("case ");
					writer.Write(FormatTypesEnumName);
					writer.Write("::");
					writer.Write(instance.Name);
					writer.WriteLine(":");

					writer.WriteIndents(6);
					writer.Write("return \"");
					writer.Write(instance.Name);
					writer.WriteLine("\";");
					writer.WriteLine();
				});

				writer.WriteIndents(5);
				writer.Write("case ");
				writer.Write(FormatTypesEnumName);
				writer.WriteLine("::None:");

				writer.WriteIndents(5);
				writer.WriteLine("default:");
				writer.WriteIndents(6);
				writer.WriteLine("return std::string();");

				writer.WriteIndents(4);
				writer.WriteLine("}");
				writer.WriteIndents(3);
				writer.WriteLine("}");
			}

			/// <summary>
			/// Emits a function chaining GetTypeFromName into GetStructureByType, so an unknown
			/// name ends as None and therefore nullptr.
			/// </summary>
			private void GenerateGetStructureByName(StreamWriter writer)
			{
				writer.WriteIndents(3);
				writer.Write("static std::unique_ptr<");

				string baseName = GetStructName(StructNamePrefix, typeof(FileFormatInfos), null);
				writer.Write(baseName);

				writer.WriteLine("> GetStructureByName(const std::string& name)");
				writer.WriteIndents(3);
				writer.WriteLine("{");

				writer.WriteIndents(4);
				writer.Write(FormatTypesEnumName);
				writer.WriteLine(" type = GetTypeFromName(name);");

				writer.WriteIndents(4);
				writer.WriteLine("return GetStructureByType(type);");

				writer.WriteIndents(3);
				writer.WriteLine("}");
			}

			/// <summary>
			/// Returns the root struct type as unique_ptr while each case constructs the derived
			/// struct, named exactly as Structs names it through GetStructName.
			/// </summary>
			private void GenerateGetStructureByType(StreamWriter writer)
			{
				writer.WriteIndents(3);
				writer.Write("static std::unique_ptr<");

				string baseName = GetStructName(StructNamePrefix, typeof(FileFormatInfos), null);
				writer.Write(baseName);

				writer.Write("> GetStructureByType(");
				writer.Write(FormatTypesEnumName);
				writer.WriteLine(" format)");
				writer.WriteIndents(3);
				writer.WriteLine("{");

				writer.WriteIndents(4);
				writer.WriteLine("switch (format)");
				writer.WriteIndents(4);
				writer.WriteLine("{");
				EnumerateAllInfoTypes((type, instance) =>
				{
					if (instance == null)
						return;

					writer.WriteIndents(5);
					writer.Write("case ");
					writer.Write(FormatTypesEnumName);
					writer.Write("::");
					writer.Write(instance.Name);
					writer.WriteLine(":");

					writer.WriteIndents(6);
					writer.Write("return std::make_unique<");

					string structName = GetStructName(StructNamePrefix, type, instance);
					writer.Write(structName);

					writer.WriteLine(">();");
					writer.WriteLine();
				});

				writer.WriteIndents(5);
				writer.Write("case ");
				writer.Write(FormatTypesEnumName);
				writer.WriteLine("::None:");

				writer.WriteIndents(5);
				writer.WriteLine("default:");
				writer.WriteIndents(6);
				writer.WriteLine("return nullptr;");

				writer.WriteIndents(4);
				writer.WriteLine("}");
				writer.WriteIndents(3);
				writer.WriteLine("}");
			}

			/// <summary>
			/// Emits an if chain with case-insensitive name comparisons; the first match wins and
			/// anything else falls through to None.
			/// </summary>
			private void GenerateGetTypeFromName(StreamWriter writer)
			{
				writer.WriteIndents(3);
				writer.Write("static ");
				writer.Write(FormatTypesEnumName);
				writer.WriteLine(" GetTypeFromName(const std::string& name)");
				writer.WriteIndents(3);
				writer.WriteLine("{");

				WriteIfList(writer, (type, instance) =>
				{
					writer.Write("ls::StringUtility::AreEqualIgnoreCase(name, \"");
					writer.Write(instance.Name);
					writer.Write("\")");
				},
				(type, instance) =>
				{
					writer.Write(FormatTypesEnumName);
					writer.Write("::");
					writer.Write(instance.Name);
				});

				writer.WriteIndents(4);
				writer.Write("return ");
				writer.Write(FormatTypesEnumName);
				writer.WriteLine("::None;");

				writer.WriteIndents(3);
				writer.WriteLine("}");
			}

			/// <summary>
			/// One if statement per constructible type; both callbacks are only called with a
			/// non-null instance.
			/// </summary>
			private void WriteIfList(StreamWriter writer, Action<Type, FileFormatInfos> writeIfCheck, Action<Type, FileFormatInfos> writeIfReturnValue)
			{
				EnumerateAllInfoTypes((type, instance) =>
				{
					if (instance == null)
						return;

					writer.WriteIndents(4);
					writer.Write("if (");

					writeIfCheck(type, instance);

					writer.WriteLine(")");

					writer.WriteIndents(5);
					writer.Write(" return ");
					writeIfReturnValue(type, instance);
					writer.WriteLine(";");
					writer.WriteLine();
				});
			}
		}

		/// <summary>
		/// Default file name is "Anreicherung" plus the concrete class name, e.g. Formats gives
		/// AnreicherungFormats.hpp; Access overrides it.
		/// </summary>
		public abstract class ARFormatGeneratorBase : IGenerator
		{
			public virtual string FileName => "Anreicherung" + GetType().Name + ".hpp";

			public virtual IEnumerable<string> Includes => new[] { "string", "vector", "memory" };

			public bool IncludeWinSock => false;

			public bool RequiersExternalCBlock => false;

			public abstract void Generate(IEnumerable<Type> types, IReadOnlyDictionary<Type, string> cTypeMap, StreamWriter writer);
		}

		/// <summary>
		/// Writes the format enum with None first, then one member per constructible type named
		/// after its instance Name.
		/// </summary>
		public class Formats : ARFormatGeneratorBase
		{
			public override void Generate(IEnumerable<Type> types, IReadOnlyDictionary<Type, string> cTypeMap, StreamWriter writer)
			{
				writer.WriteLine("//Enum mit allen möglichen Formaten");
				writer.Write("enum ");
				writer.WriteLine(FormatTypesEnumName);
				writer.WriteLine("{");

				writer.WriteIndents(1);
				writer.Write("None");
				EnumerateAllInfoTypes((formatType, instance) =>
				{
					if (instance == null)
						return;

					// The comma is written before each new member, so the list never ends with a
					// trailing comma.
					writer.WriteLine(",");
					writer.WriteIndents(1);
					writer.Write(instance.Name);
				});

				writer.WriteLine();

				writer.WriteLine("};");
			}
		}

		/// <summary>
		/// Writes the #define constants and, for every type, a struct of int fields holding column
		/// positions.
		/// </summary>
		public class Infos : ARFormatGeneratorBase
		{
			public override IEnumerable<string> Includes
			{
				get
				{
					// Returns null instead of the base include list.
					return null;
				}
			}
			public override void Generate(IEnumerable<Type> types, IReadOnlyDictionary<Type, string> cTypeMap, StreamWriter writer)
			{
				GenerateConstantDefines(writer);
				GenerateInfoStructs(writer);
			}

			/// <summary>
			/// For each constant, an optional comment from its description, then "#define Name
			/// value" with the value written through its ToString.
			/// </summary>
			private void GenerateConstantDefines(StreamWriter writer)
			{
				foreach (var kv in definedConstants)
				{
					if (!string.IsNullOrEmpty(kv.Value.Value))
					{
						writer.Write("// ");
						writer.WriteLine(kv.Value.Value);
					}

					writer.Write("#define ");
					writer.Write(kv.Value.Key);
					writer.Write(" ");
					writer.WriteLine(kv.Key);
					writer.WriteLine();
				}
			}

			/// <summary>
			/// The field type is forced to int because these structs hold column positions, not
			/// data.
			/// </summary>
			private void GenerateInfoStructs(StreamWriter writer)
			{
				writer.WriteLine("//Info Strukturen mit den Positionen der Spalten");
				EnumerateAllInfoTypes((formatType, instance) =>
				{
					// Only constructible types get a constructor; it assigns the columns of
					// properties declared or overridden at this level, relying on base
					// constructors for the rest.
					WriteStructWithNonDerivedFields(writer, InfoStructNamePrefix, formatType, instance, p => typeof(int), ConvertPropNameToCStyle, (structName, baseName) =>
					{
						if (instance == null)
							return;

						writer.WriteIndents(1);
						writer.Write(structName);
						writer.WriteLine("()");
						writer.WriteIndents(1);
						writer.WriteLine("{");

						foreach (var prop in GetOverriddenOrNewProperties(formatType))
						{
							var name = ConvertPropNameToCStyle(prop);
							if (prop.PropertyType == typeof(int))
							{
								int col = (int)prop.GetValue(instance);
								WriteDerivedStructAssignment(writer, name, col);
							}
							else if (typeof(FileFormatInfos.MMInfo).IsAssignableFrom(prop.PropertyType))
							{
								FileFormatInfos.MMInfo mm = (FileFormatInfos.MMInfo)prop.GetValue(instance);
								WriteDerivedStructAssignment(writer, name + "KT", mm.KurztextColumn);
								WriteDerivedStructAssignment(writer, name + "LT", mm.LangtextColumn);
							}
						}

						writer.WriteIndents(1);
						writer.WriteLine("}");
					});
				});
			}

			/// <summary>
			/// Unlike Structs.ConvertPropNameToCStyle this keeps "Column" in the name, so
			/// info-struct fields and data-struct fields for the same property can differ by that
			/// word.
			/// </summary>
			internal static string ConvertPropNameToCStyle(System.Reflection.PropertyInfo prop)
			{
				return Helpers.GetCStylePropertyName(prop);
			}
		}

		/// <summary>
		/// Writes the data structs that read and write CSV rows through AnreicherungStructsHelper
		/// functions; includes the Formats header for the enum used by GetType.
		/// </summary>
		public class Structs : ARFormatGeneratorBase
		{
			public override IEnumerable<string> Includes
			{
				get
				{
					return base.Includes.Concat(new[] { "AnreicherungStructsHelper.hpp", new Formats().FileName });
				}
			}
			public override void Generate(IEnumerable<Type> types, IReadOnlyDictionary<Type, string> cTypeMap, StreamWriter writer)
			{
				// Built without an instance, so these are the CLR-type-based root names.
				var baseInfoTypeName = GetStructName(InfoStructNamePrefix, typeof(FileFormatInfos), null);
				var baseTypeName = GetStructName(StructNamePrefix, typeof(FileFormatInfos), null);

				writer.WriteLine("//Strukturen des Formats mit allen Spalten");

				EnumerateAllInfoTypes((formatType, instance) =>
				{

					if (instance != null)
					{
						// The format's textual rendering is split on every newline style and each
						// line prefixed with "// ", so it lands as a comment block above the
						// struct.
						AnreicherungFormatGeneratorTool.WriteFormat(instance, l => {
							var lines = l.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
							for (int i = 0; i < lines.Length; i++)
							{
								writer.Write("// ");
								writer.WriteLine(lines[i]);
							}
						});
					}

					WriteStructWithNonDerivedFields(writer, StructNamePrefix, formatType, instance, CFieldTypeAttribute.GetTypeOrDefaultType, ConvertPropNameToCStyle, (structName, baseName) =>
					{
						//NoFormat
						if (instance != null || baseName == null)
						{
							writer.WriteIndents(1);
							if (baseName == null)
								writer.Write("virtual ");

							writer.Write("std::unique_ptr<");
							writer.Write(baseInfoTypeName);
							writer.Write("> GetFieldInfo() ");
							if (baseName != null)
							{
								writer.WriteLine("override");
								writer.WriteIndents(1);
								writer.WriteLine("{");
								writer.WriteIndents(2);
								writer.Write("return std::make_unique<");

								string infoStructName = GetStructName(InfoStructNamePrefix, formatType, instance);
								writer.Write(infoStructName);

								writer.WriteLine(">();");
								writer.WriteIndents(1);
								writer.WriteLine("}");
							}
							else
							{
								writer.WriteLine("= 0;");
							}

							writer.WriteLine();
						}

						//void SetValuesFromCSVRow(std::vector<std::string>& row) override
						writer.WriteIndents(1);
						if (baseName == null)
							writer.Write("virtual ");

						writer.Write("void SetValuesFromCSVRow(std::vector<std::string>& row) ");
						if (baseName != null)
						{
							writer.Write(" override");
							writer.WriteLine();
							writer.WriteIndents(1);
							writer.WriteLine("{");
							// The root declares SetValuesFromCSVRow pure virtual with no body, so
							// the base call is skipped when the direct base is the root.
							if (baseName != null && baseName != baseTypeName)
							{
								writer.WriteIndents(2);
								writer.Write(baseName);
								writer.WriteLine("::SetValuesFromCSVRow(row);");
							}

							// Only properties declared or overridden here are read; the base call
							// above handles inherited ones, so an overridden column is written
							// again after the base value.
							if (instance != null)
							{
								bool wroteAssignment = false;
								foreach (var prop in GetOverriddenOrNewProperties(formatType))
								{
									if (!wroteAssignment)
									{
										writer.WriteLine();
										wroteAssignment = true;
									}
									var name = ConvertPropNameToCStyle(prop);
									if (prop.PropertyType == typeof(int))
									{
										int col = (int)prop.GetValue(instance);
										WriteSetFieldFromCSVRow(writer, name, col);
									}
									else if (typeof(FileFormatInfos.MMInfo).IsAssignableFrom(prop.PropertyType))
									{
										FileFormatInfos.MMInfo mm = (FileFormatInfos.MMInfo)prop.GetValue(instance);
										// A shared field reads both texts from the single Kurztext
										// column through the split helper; otherwise each text has
										// its own column.
										if (!mm.IsSharedField)
										{
											WriteSetFieldFromCSVRow(writer, name + "KT", mm.KurztextColumn);
											WriteSetFieldFromCSVRow(writer, name + "LT", mm.LangtextColumn);
										}
										else
										{
											WriteSetCombinedMMFieldFromCSVRow(writer, mm.KurztextColumn, name + "KT", name + "LT");
										}
									}
								}
							}
							writer.WriteIndents(1);
							writer.WriteLine("}");
						}
						else
						{
							writer.WriteLine("= 0;");
						}

						writer.WriteLine();

						//std::vector<std::string> GetValuesToCSVRow() override
						writer.WriteIndents(1);
						if (baseName == null)
							writer.Write("virtual ");

						writer.Write("std::vector<std::string> GetValuesToCSVRow() ");
						if (baseName != null)
						{
							writer.Write(" override");
							writer.WriteLine();
							writer.WriteIndents(1);
							writer.WriteLine("{");
							writer.WriteIndents(2);
							// The root's GetValuesToCSVRow has a body returning an empty vector,
							// so this base call always works, even for direct children of the
							// root.
							writer.Write("std::vector<std::string> row = ");
							writer.Write(baseName);
							writer.WriteLine("::GetValuesToCSVRow();");

							if (instance != null)
							{
								bool wroteAssignment = false;
								foreach (var prop in GetOverriddenOrNewProperties(formatType))
								{
									if (!wroteAssignment)
									{
										writer.WriteLine();
										wroteAssignment = true;
									}
									var name = ConvertPropNameToCStyle(prop);
									if (prop.PropertyType == typeof(int))
									{
										int col = (int)prop.GetValue(instance);
										WriteGetFieldToCSVRow(writer, name, col);
									}
									else if (typeof(FileFormatInfos.MMInfo).IsAssignableFrom(prop.PropertyType))
									{
										FileFormatInfos.MMInfo mm = (FileFormatInfos.MMInfo)prop.GetValue(instance);
										if (!mm.IsSharedField)
										{
											WriteGetFieldToCSVRow(writer, name + "KT", mm.KurztextColumn);
											WriteGetFieldToCSVRow(writer, name + "LT", mm.LangtextColumn);
										}
										else
										{
											WriteGetCombinedMMFieldToCSVRow(writer, mm.KurztextColumn, name + "KT", name + "LT");
										}
										
									}
								}
							}

							writer.WriteLine();
							writer.WriteIndents(2);
							writer.WriteLine("return row;");

							writer.WriteIndents(1);
							writer.WriteLine("}");
						}
						else
						{
							// Root version: a virtual body returning an empty vector, which starts
							// the row every derived override builds on.
							writer.WriteLine();
							writer.WriteIndents(1);
							writer.WriteLine("{");
							writer.WriteIndents(2);
							writer.WriteLine("return std::vector<std::string>();");
							writer.WriteIndents(1);
							writer.WriteLine("}");
						}

						//NoFormat
						if (instance != null || baseName == null)
						{
							//FormatTypesEnum GetType() override
							writer.WriteLine();
							writer.WriteIndents(1);

							if (baseName == null)
								writer.Write("virtual ");

							writer.Write(FormatTypesEnumName);
							writer.Write(" GetType() ");
							if (baseName != null)
							{
								writer.WriteLine("override");
								writer.WriteIndents(1);
								writer.WriteLine("{");
								writer.WriteIndents(2);
								writer.Write("return ");
								writer.Write(FormatTypesEnumName);
								writer.Write("::");
								writer.Write(instance.Name);
								writer.WriteLine(";");
								writer.WriteIndents(1);
								writer.WriteLine("}");
							}
							else
							{
								writer.WriteLine("= 0;");
							}
						}
					});
				});
			}

			/// <summary>
			/// Emits a TryGetMMAndGetFieldToRow call passing the single shared column and both the
			/// KT and LT fields.
			/// </summary>
			private void WriteGetCombinedMMFieldToCSVRow(StreamWriter writer, int column, string fieldNameKT, string fieldNameLT)
			{
				WriteSetFieldFunction(writer, "TryGetMMAndGetFieldToRow", () =>
				{
					WriteIndexOrNoColumnDefine(writer, column);
					writer.Write(", ");
					writer.Write(fieldNameKT);
					writer.Write(", ");
					writer.Write(fieldNameLT);
				});

				WriteExcelColIndexComment(writer, column);
			}

			/// <summary>
			/// Emits a TryGetFieldToRow call that stores one field at its column in the row.
			/// </summary>
			private void WriteGetFieldToCSVRow(StreamWriter writer, string fieldName, int index)
			{
				WriteSetFieldFunction(writer, "TryGetFieldToRow", () =>
				{
					WriteIndexOrNoColumnDefine(writer, index);
					writer.Write(", ");
					writer.Write(fieldName);
				});

				WriteExcelColIndexComment(writer, index);
			}

			/// <summary>
			/// Emits the call that splits the one shared column into the KT and LT fields.
			/// </summary>
			private void WriteSetCombinedMMFieldFromCSVRow(StreamWriter writer, int column, string fieldNameKT, string fieldNameLT)
			{
				WriteSetFieldFunction(writer, "TrySplitMMAndSetFieldFromRow", () =>
				{
					WriteIndexOrNoColumnDefine(writer, column);
					writer.Write(", ");
					writer.Write(fieldNameKT);
					writer.Write(", ");
					writer.Write(fieldNameLT);
				});

				WriteExcelColIndexComment(writer, column);

			}

			/// <summary>
			/// Emits a TrySetFieldFromRow call that fills one field from its column.
			/// </summary>
			private void WriteSetFieldFromCSVRow(StreamWriter writer, string fieldName, int index)
			{
				WriteSetFieldFunction(writer, "TrySetFieldFromRow", () =>
				{
					WriteIndexOrNoColumnDefine(writer, index);
					writer.Write(", ");
					writer.Write(fieldName);
				});

				WriteExcelColIndexComment(writer, index);
			}

			/// <summary>
			/// Shared frame "AnreicherungStructsHelper::funcName(row, ...);" with the arguments
			/// written by the callback; the caller ends the line with the column comment.
			/// </summary>
			private void WriteSetFieldFunction(StreamWriter writer, string funcName, Action writeArguments)
			{
				writer.WriteIndents(2);
				writer.Write("AnreicherungStructsHelper::");
				writer.Write(funcName);
				writer.Write("(row, ");
				writeArguments();
				writer.Write(");");
			}

			internal static string ConvertPropNameToCStyle(System.Reflection.PropertyInfo prop)
			{
				// Replace removes every occurrence of "Column", not only a suffix.
				return Helpers.GetCStylePropertyName(prop).Replace("Column", "");
			}
		}
	}
}
#pragma warning restore

/*
 * Generates the C/C++ interface source files. Execute finds each non-abstract IGenerator in this
 * assembly and opens a file, or standard output, for it. It then wraps that generator's own output
 * in a shared prologue and epilogue. WriteFileStart writes the include guard, a header box, the
 * pch, WinSock and Windows includes, the generator's includes and the opening extern "C" block.
 * Execute then calls Generate and closes the extern block and the guard in reverse order.
 * WithEachProperty is shared with the generators so they can visit the properties of the
 * definition types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using de.BrileTia.Core;
using de.BrileTia.Core.Text;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Tools.CObjectGenerator
{
	internal class CObjectGeneratorTool : ToolBase
	{
		/// <summary>
		/// nameof on the namespace yields the plain text CObjectGenerator, which also serves as the
		/// tool name.
		/// </summary>
		public const string ToolName = nameof(CObjectGenerator);

		public override UserRole MinUserRole => UserRole.None;

		public override string Name => ToolName;

		/// <summary>
		/// The tool needs neither a database connection nor a logged-in user, so it can run on its
		/// own.
		/// </summary>
		public override bool RequiresDBConnection => false;

		public override bool RequiresUser => false;

		public override string ShortInfo => "Generator für das automatische Erstellen einer C/C++ Schnittelle";

		public override UserAccessFlags? UserAccess => null;

		/// <summary>
		/// With no directory, the writer wraps standard output and uses the console encoding.
		/// Otherwise the file dir/name is created or truncated (FileMode.Create), locked
		/// exclusively and written as UTF-8.
		/// </summary>
		public static StreamWriter OpenOutputStream(string dir, string name)
		{
			Stream stream;
			Encoding encoding = null;

			if (dir == null)
			{
				stream = Console.OpenStandardOutput();
				encoding = Console.OutputEncoding;

				Console.WriteLine("Konsolenausgabe");
			}
			else
			{
				var path = Path.Combine(dir, name);
				Console.WriteLine("Zieldatei: " + path);

				stream = File.Open(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
			}

			return new StreamWriter(stream, encoding ?? Encoding.UTF8);
		}

		/// <summary>
		/// Calls callback once per distinct property type found among the public instance
		/// properties of types, paired with the first type that declares it. Example: if two types
		/// both have a List&lt;string&gt; property, only the first gets the callback. A generic
		/// filter such as List&lt;object&gt; is matched against generic property types with the
		/// IsGenericType&lt;TypeFilter&gt; extension, because List&lt;string&gt; is not assignable
		/// to List&lt;object&gt;. Non-generic cases use IsAssignableFrom.
		/// </summary>
		public static void WithEachProperty<TypeFilter>(
			IEnumerable<Type> types,
			Action<Type, PropertyInfo> callback)
		{
			var processedTypes = new HashSet<Type>();
			foreach (var type in types)
			{
				foreach (var item in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
				{
					if (processedTypes.Contains(item.PropertyType))
					{
						continue;
					}

					if (item.PropertyType.IsGenericType && typeof(TypeFilter).IsGenericType)
					{
						if (!item.PropertyType.IsGenericType<TypeFilter>())
						{
							continue;
						}
					}
					else if (!typeof(TypeFilter).IsAssignableFrom(item.PropertyType))
					{
						continue;
					}

					callback(type, item);
					// Only types that passed the filter are recorded, so a rejected type is simply
					// tested again on the next property.
					processedTypes.Add(item.PropertyType);
				}
			}
		}

		public override bool Execute(bool isCommandLineStart, string[] args)
		{
			CommandLineHelper.WriteSeperator("Typen");

			var types = CObjectGeneratorDefinitions.Types;
			Console.WriteLine(types.Count().ToString()
				+ " Typen zur Generierung gefunden.");

			CommandLineHelper.WriteSeperator("Zielpfad");

			// A missing out parameter leaves dir null, which sends every generator's output to the
			// console.
			_ = CommandLineHelper.TryGetParam("out", out string dir);
			if (dir == null)
			{
				Console.ForegroundColor = ConsoleColor.Red;
				Console.WriteLine("Ausgabe in Konsole.");
				Console.ResetColor();
			}

			// An optional file parameter restricts the run to the generator whose FileName matches
			// it, ignoring case. All other generators are skipped by returning true, so the loop
			// still continues.
			_ = CommandLineHelper.TryGetParam("file", out string filename, false);
			if (filename != null)
			{
				Console.ForegroundColor = ConsoleColor.Red;
				Console.WriteLine($"Nur Datei '{filename}' ausgeben!");
				Console.ResetColor();
			}

			WithEachGenerator((generator) =>
			{
				if (filename != null && !string.Equals(filename, generator.FileName, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}

				CommandLineHelper.WriteSeperator(generator.FileName);

				using (var writer = OpenOutputStream(dir, generator.FileName))
				{
					WriteFileStart(writer, generator);

					generator.Generate(types, CObjectGeneratorDefinitions.CTypeMap, writer);

					if (generator.RequiersExternalCBlock)
					{
						WriteEndOfExternalCBlock(writer);
					}

					// Only files not ending in .c or .cpp got the include guard in WriteFileStart,
					// so only they get the closing #endif, built from the same name.
					if (!IsCCppFileGenerator(generator))
					{
						writer.WriteLine("#endif //!_INCLUDE_GUARD_HTTP_" + Path.GetFileNameWithoutExtension(generator.FileName).ToUpper());
					}

					// Flushing first makes the FileStream length include the buffered text. For
					// console output no size is reported.
					writer.Flush();
					if (writer.BaseStream is FileStream fs)
					{
						Console.WriteLine($"{fs.Length} bytes geschrieben");
					}
				}

				return true;
			});

			return true;
		}

		private static bool IsCCppFileGenerator(IGenerator generator)
		{
			if (generator.FileName.EndsWith(".cpp", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}

			if (generator.FileName.EndsWith(".c", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}

			return false;
		}

		private static bool IsCHeaderFileGenerator(IGenerator generator)
		{
			return generator.FileName.EndsWith(".h", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// An include is local, and written in quotes, if it is listed in
		/// AdditionalLocalIncludeFiles or is the FileName of a generator in this assembly, both
		/// compared ignoring case. For example, StructFree.h comes from a generator and is written
		/// as #include "StructFree.h"; anything else goes in angle brackets.
		/// </summary>
		private static bool IsLocalIncludeFile(string file)
		{
			foreach (var item in CObjectGeneratorDefinitions.AdditionalLocalIncludeFiles)
			{
				if (item.Equals(file, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}

			var res = false;
			WithEachGenerator((gen) =>
			{
				if (gen.FileName.Equals(file, StringComparison.OrdinalIgnoreCase))
				{
					res = true;
				}

				// Returning false once a match is found stops WithEachGenerator early.
				return !res;
			});

			return res;
		}

		/// <summary>
		/// Instantiates each non-abstract type implementing IGenerator through its parameterless
		/// constructor and passes it to act. Nested private classes are included, since GetTypes
		/// lists them. A false result from act ends the scan.
		/// </summary>
		private static void WithEachGenerator(Func<IGenerator, bool> act)
		{
			var ass = typeof(CObjectGeneratorTool).Assembly;
			foreach (var item in ass.GetTypes())
			{
				if (item.IsAbstract || !typeof(IGenerator).IsAssignableFrom(item))
				{
					continue;
				}

				var generator = (IGenerator)Activator.CreateInstance(item);
				if (!act(generator))
				{
					return;
				}
			}
		}

		/// <summary>
		/// Closes the brace opened by WriteStartOfExternalCBlock. Both halves are guarded by
		/// __cplusplus, so a C compiler sees neither.
		/// </summary>
		private static void WriteEndOfExternalCBlock(StreamWriter writer)
		{
			writer.WriteLine("#if defined(__cplusplus)");
			writer.WriteLine("};");
			writer.WriteLine("#endif");
		}

		private static void WriteFileStart(StreamWriter writer, IGenerator generator)
		{
			var isCOrCppFile = IsCCppFileGenerator(generator);

			// Example: StructFree.h gives _INCLUDE_GUARD_HTTP_STRUCTFREE. Execute rebuilds the
			// same string for the closing #endif.
			var includeGuardName = "_INCLUDE_GUARD_HTTP_" + Path.GetFileNameWithoutExtension(generator.FileName).ToUpper();

			if (!isCOrCppFile)
			{
				writer.WriteLine("#pragma once");
				writer.WriteLine("#ifndef " + includeGuardName);
				writer.WriteLine("#define " + includeGuardName);
			}

			// The namespace is cut off and the + that separates nested type names is spaced out.
			// For example, FreeObjectsGenerator+FreeDeclarationGenerator becomes
			// FreeObjectsGenerator + FreeDeclarationGenerator.
			var genName = generator.GetType().FullName;
			var ind = genName.LastIndexOf('.');
			if (ind > 0)
			{
				genName = genName.Substring(ind + 1);
			}

			var headerText = "Diese Datei wird Automatisch generiert. Alle Änderungen werden überschrieben!"
				+ Environment.NewLine
				+ Environment.NewLine
				+ "Generiert am: " + DateTime.Now.ToString()
				+ Environment.NewLine
				+ Environment.NewLine
				+ "PIM-Tools Generator: " + genName.Replace("+", " + ");

			HeaderBox.WriteHeaderBox(
				writer,
				headerText,
				new BorderCharacters('*', '/', '*', '*', '/'));
			writer.WriteLine();

			// Headers emit a compile-time message unless LSPIM_H_INCLUDE_CHECK is defined,
			// pointing to LSPIM.h instead of direct inclusion.
			if (IsCHeaderFileGenerator(generator))
			{
				writer.WriteLine("#ifndef LSPIM_H_INCLUDE_CHECK");
				writer.WriteLine("#pragma message(\"\")");
				writer.WriteLine("#pragma message(\"============================================================================================================\")");
				writer.WriteLine("#pragma message(\" Die Headerdatei \" __FILE__ \" sollte nicht direkt importiert werden!\")");
				writer.WriteLine("#pragma message(\" Stadtessen #include <LSPIM.NATIVE\\\\LSPIM.h> verwenden!\")");
				writer.WriteLine("#pragma message(\"============================================================================================================\")");
				writer.WriteLine("#pragma message(\"\")");
				writer.WriteLine("#endif");
			}

			if (isCOrCppFile)
			{
				writer.WriteLine("#include \"pch.h\"");
				writer.WriteLine();
			}

			// WinSock2.h must come before Windows.h, which the Windows headers require to avoid
			// clashing with the older winsock definitions.
			if (generator.IncludeWinSock)
			{
				writer.WriteLine("#ifndef _WINSOCK_DEPRECATED_NO_WARNINGS");
				writer.WriteLine("#define _WINSOCK_DEPRECATED_NO_WARNINGS");
				writer.WriteLine("#endif");

				writer.WriteLine("#include <WinSock2.h>");
			}

			writer.WriteLine("#include <Windows.h>");

			writer.WriteLine();
			var includes = generator.Includes;
			if (includes != null && !includes.IsEmpty())
			{
				foreach (var item in includes)
				{
					var isLocal = IsLocalIncludeFile(item);

					writer.Write("#include ");

					if (isLocal)
					{
						writer.Write('"');
					}
					else
					{
						writer.Write('<');
					}
					writer.Write(item);
					if (isLocal)
					{
						writer.Write('"');
					}
					else
					{
						writer.Write('>');
					}

					writer.WriteLine();
				}

				writer.WriteLine();
			}

			// Opened last, after all includes, so that only the generated declarations get C
			// linkage. Execute closes the block after Generate.
			if (generator.RequiersExternalCBlock)
			{
				WriteStartOfExternalCBlock(writer);
			}
		}

		private static void WriteStartOfExternalCBlock(StreamWriter writer)
		{
			writer.WriteLine("#if defined(__cplusplus)");
			writer.WriteLine("extern \"C\"");
			writer.WriteLine("{");
			writer.WriteLine("#endif");
		}
	}
}

/*
 * Produces the memory-release layer for the generated C structs as a matching pair: a header of
 * exported prototypes and a .cpp file with their bodies. Both nested generators walk the same
 * inputs in the same order. First come the dictionary node types and primitive list types found
 * via CObjectGeneratorTool.WithEachProperty. Then each definition type gets a single-object and a
 * list free function, and the image buffer function comes last. The static helpers at the bottom
 * build the FREE_ names and the signature line, so a prototype and its definition differ only in
 * the dllexport tag and the trailing semicolon or body.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core;

namespace de.BrileTia.PIM.Tools.CObjectGenerator
{
	internal class FreeObjectsGenerator
	{
		#region Private Classes

		/// <summary>
		/// Writes StructFree.h. The tool wraps it in an include guard and an extern "C" block, and
		/// it includes PIMStructs.h for the struct and pointer types.
		/// </summary>
		private class FreeDeclarationGenerator : IGenerator
		{
			public string FileName => "StructFree.h";

			public IEnumerable<string> Includes => "PIMStructs.h".ToOneElementArray();

			public bool IncludeWinSock => false;

			public bool RequiersExternalCBlock => true;

			public void Generate(
				IEnumerable<Type> types,
				IReadOnlyDictionary<Type, string> cTypeMap,
				StreamWriter writer)
			{
				WriteDictionaryNodes(writer, types);
				WriteAdditionalListElement(writer, types);

				foreach (var item in types)
				{
					writer.WriteIndented(1, "/// <summary>");
					writer.WriteIndented(1, "///     Diese Funktion gibt alle Unterelemente des Objektes Frei.");
					writer.WriteIndented(1, "/// </summary>");
					writer.WriteIndented(1, "/// <param name=\"obj\">");
					writer.WriteIndented(1, "///     Freizugebende Objekt");
					writer.WriteIndented(1, "/// </param>");
					writer.WriteIndented(1, "/// <param name=\"freeRootObject\">");
					writer.WriteIndented(1, "///     Gibt an, ob das Root-Object (obj) freigegeben werden soll.");
					writer.WriteIndented(1, "///     Ist das Objekt auf dem Stack muss hier FALSE angegeben werden.");
					writer.WriteIndented(1, "///     Wenn das Object auf dem Heap liegt, muss hier TRUE angegeben werden.");
					writer.WriteIndented(1, "/// </param>");
					// Single-object form: the prototype carries BOOL freeRootObject because the
					// object may live on the stack.
					WriteDeclaration(writer, item, true, false, 1);
					writer.WriteLine(";");
					writer.WriteLine();

					writer.WriteIndented(1, "/// <summary>");
					writer.WriteIndented(1, "///     Diese Funktion gibt eine Liste an Elementen frei.");
					writer.WriteIndented(1, "///     Hierbei ist zu beachten, dass immer alle Elemente auf dem Heap liegen.");
					writer.WriteIndented(1, "/// </summary>");
					writer.WriteIndented(1, "/// <param name=\"obj\">");
					writer.WriteIndented(1, "///     Freizugebende Objekt");
					writer.WriteIndented(1, "/// </param>");
					// List form: there is no freeRootObject parameter, since the generated list
					// free releases every node with free.
					WriteDeclaration(writer, item, true, true, 1);
					writer.WriteLine(";");
					writer.WriteLine();
				}

				writer.WriteIndented(1, "/// <summary>");
				writer.WriteIndented(1, "///     Gibt einen Buffer für ein Bild frei.");
				writer.WriteIndented(1, "/// </summary>");
				writer.WriteIndented(1, "/// <param name=\"ptr\">");
				writer.WriteIndented(1, "///     Freizugebende Buffer");
				writer.WriteIndented(1, "/// </param>");
				writer.WriteIndented(1, "VOID __declspec(dllexport) FREE_PIM_IMAGE_BUFFER(PIM_IMAGE_BUFFER ptr);");
			}

			/// <summary>
			/// Only List&lt;T&gt; properties whose element type is in CTypeMap, or is string, get a
			/// declaration here. Each distinct list type is handled once, because WithEachProperty
			/// skips repeated property types.
			/// </summary>
			private static void WriteAdditionalListElement(StreamWriter writer, IEnumerable<Type> types)
			{
				CObjectGeneratorTool.WithEachProperty<List<object>>(types, (t, prop) =>
				{
					var genType = prop.PropertyType.GetGenericArguments()[0];
					var isString = typeof(string) == genType;
					if (!CObjectGeneratorDefinitions.CTypeMap.ContainsKey(genType) && !isString)
					{
						return;
					}

					var typeName = Helpers.GetAsPimListTypeName(genType);
					typeName = Helpers.ToPtrName(typeName);

					// The element type returned here names the free function, while the pointer
					// type in the signature comes from the generic argument read above.
					_ = prop.PropertyType.TryGetListType(out var type);	
					var funcName = GetFunctionName(type, true);

					writer.WriteIndented(1, "/// <summary>");
					writer.WriteIndented(1, "///     Diese Funktion gibt einen Liste Frei.");
					writer.WriteIndented(1, "/// </summary>");
					writer.WriteIndented(1, "/// <param name=\"obj\">");
					writer.WriteIndented(1, "///     Freizugebende Liste");
					writer.WriteIndented(1, "/// </param>");

					WriteDeclaration(writer, funcName, typeName, true, false, 1);

					writer.WriteLine(";");
					writer.WriteLine();
				});
			}

			/// <summary>
			/// Declares one node free function per distinct dictionary property type, with no
			/// freeRootObject parameter.
			/// </summary>
			private static void WriteDictionaryNodes(StreamWriter writer, IEnumerable<Type> types)
			{
				CObjectGeneratorTool.WithEachProperty<Dictionary<object, object>>(types, (t, prop) =>
				{
					var name = Helpers.GetAsDictionaryNodeName(prop.PropertyType);
					name = Helpers.ToPtrName(name);

					var funcName = GetDictionaryFunctionName(prop.PropertyType);

					writer.WriteIndented(1, "/// <summary>");
					writer.WriteIndented(1, "///     Diese Funktion gibt einen Knoten in einem Wörterbuch frei.");
					writer.WriteIndented(1, "/// </summary>");
					writer.WriteIndented(1, "/// <param name=\"obj\">");
					writer.WriteIndented(1, "///     Freizugebende Knoten");
					writer.WriteIndented(1, "/// </param>");

					WriteDeclaration(writer, funcName, name, true, false, 1);

					writer.WriteLine(";");
					writer.WriteLine();
				});
			}
		}

		/// <summary>
		/// Writes StructFree.cpp. It gets no extern "C" block of its own and includes StructFree.h,
		/// where the linkage is declared.
		/// </summary>
		private class FreeFuntionGenerator : IGenerator
		{
			public string FileName => "StructFree.cpp";

			public IEnumerable<string> Includes => "StructFree.h".ToOneElementArray();

			public bool IncludeWinSock => false;

			public bool RequiersExternalCBlock => false;

			public void Generate(
				IEnumerable<Type> types,
				IReadOnlyDictionary<Type, string> cTypeMap,
				StreamWriter writer)
			{
				WriteDictionaryNodes(writer, types);
				WriteAdditionalListElement(writer, types);

				foreach (var item in types)
				{
					WriteObjectFree(writer, item);
					WriteListFree(writer, item);
				}

				writer.WriteLine();
				writer.WriteIndented(0, @"  VOID FREE_PIM_IMAGE_BUFFER(PIM_IMAGE_BUFFER ptr)
                                            {
                                                if(ptr == NULL)
                                                {
                                                    return;
                                                }

                                                free(ptr);
                                            }");
				writer.WriteLine();
			}

			private void WriteAdditionalListElement(StreamWriter writer, IEnumerable<Type> types)
			{
				CObjectGeneratorTool.WithEachProperty<List<object>>(types, (t, prop) =>
				{
					var genType = prop.PropertyType.GetGenericArguments()[0];
					var isString = typeof(string) == genType;
					if (!CObjectGeneratorDefinitions.CTypeMap.ContainsKey(genType) && !isString)
					{
						return;
					}

					var typeName = Helpers.GetAsPimListTypeName(genType);
					typeName = Helpers.ToPtrName(typeName);

					_ = prop.PropertyType.TryGetListType(out var type);
					var funcName = GetFunctionName(type, true);

					// The definition omits __declspec(dllexport); the matching prototype in
					// StructFree.h carries it.
					WriteDeclaration(writer, funcName, typeName, true, false);

					// Nodes of these lists hold a pointer in element, so the body frees that
					// pointer before the node and needs no per-element free function.
					WriteNodeFree(writer, typeName, null, "element", true);
					writer.WriteLine();
				});
			}

			private void WriteDictionaryNodes(StreamWriter writer, IEnumerable<Type> types)
			{
				CObjectGeneratorTool.WithEachProperty<Dictionary<object, object>>(types, (t, prop) =>
				{
					var name = Helpers.GetAsDictionaryNodeName(prop.PropertyType);
					name = Helpers.ToPtrName(name);

					var funcName = GetDictionaryFunctionName(prop.PropertyType);

					WriteDeclaration(writer, funcName, name, false, false);
					// Dictionary nodes are freed through their value field only, and no nested
					// free function is called on it.
					WriteNodeFree(writer, name, null, "value", true);
					writer.WriteLine();
				});
			}

			private void WriteFreeProperties(Type type, StreamWriter writer)
			{
				foreach (var item in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
				{
					WriteFreeProperty(item, type, writer);
				}
			}

			/// <summary>
			/// Emits one free call per property, chosen by the first matching kind. An IMappable
			/// member is freed with TRUE because it is a separate heap object. A list or dictionary
			/// member goes to its node-chain free function. Any other property emits nothing.
			/// </summary>
			private void WriteFreeProperty(PropertyInfo item, Type type, StreamWriter writer)
			{
				if (typeof(IMappable).IsAssignableFrom(item.PropertyType))
				{
					var funcName = FreeObjectsGenerator.GetFunctionName(item.PropertyType, false);
					writer.WriteIndents(1);
					writer.Write(funcName);
					writer.Write("(obj->");
					writer.Write(item.GetCStylePropertyName());
					writer.WriteLine(", TRUE);");
				}
				else if (item.PropertyType.IstList())
				{
					// The list's element type selects which FREE_ list function is called.
					item.PropertyType.TryGetListType(out var lType);
					var funcName = FreeObjectsGenerator.GetFunctionName(lType, true);
					writer.WriteIndents(1);
					writer.Write(funcName);
					writer.Write("(obj->");
					writer.Write(item.GetCStylePropertyName());
					writer.WriteLine(");");
				}
				else if (item.PropertyType.IsDictionary())
				{
					var funcName = FreeObjectsGenerator.GetDictionaryFunctionName(item.PropertyType);
					writer.WriteIndents(1);
					writer.Write(funcName);
					writer.Write("(obj->");
					writer.Write(item.GetCStylePropertyName());
					writer.WriteLine(");");
				}
			}

			/// <summary>
			/// For definition types the element is stored inside the node. Each element is
			/// therefore released with the object free function and FALSE, leaving the node itself
			/// to the loop.
			/// </summary>
			private void WriteListFree(StreamWriter writer, Type item)
			{
				var typeName = Helpers.GetAsPimListTypeName(item);
				typeName = Helpers.ToPtrName(typeName);

				WriteDeclaration(writer, item, false, true);

				var funcName = FreeObjectsGenerator.GetFunctionName(item, false);
				WriteNodeFree(writer, typeName, funcName, "element", false);
			}

			/// <summary>
			/// Emits a body that walks a singly linked chain starting at obj. next is read before
			/// current is freed, because current-&gt;next can no longer be read afterwards. Per
			/// node, the order is: save next, optionally call the element free function on
			/// &amp;current-&gt;valueField with FALSE, optionally free current-&gt;valueField, free
			/// current, then advance to next.
			/// </summary>
			private void WriteNodeFree(StreamWriter writer, string nodeTypeName, string additionalElementFreeFunctionName, string valueFieldName, bool writeFreeOfValue)
			{
				writer.WriteLine();
				writer.WriteLine("{");
				writer.WriteIndents(1);
				writer.Write(nodeTypeName);
				writer.WriteLine(" current = obj;");

				writer.WriteIndents(1);
				writer.WriteLine("while (current != NULL)");
				writer.WriteIndents(1);
				writer.WriteLine("{");
				writer.WriteIndents(2);
				writer.Write(nodeTypeName);
				writer.WriteLine(" next = current->next;");
				writer.WriteLine();

				if (additionalElementFreeFunctionName != null)
				{
					writer.WriteIndents(2);
					writer.Write(additionalElementFreeFunctionName);
					writer.Write("(&current->");
					writer.Write(valueFieldName);
					writer.WriteLine(", FALSE);");
					writer.WriteLine();
				}

				// When requested, the value pointer is freed, and only if it is not NULL.
				if (writeFreeOfValue)
				{
					// Remove Value
					writer.WriteIndents(2);
					writer.Write("if (current->");
					writer.Write(valueFieldName);
					writer.WriteLine(" != NULL)");
					writer.WriteIndents(3);
					writer.Write("free(current->");
					writer.Write(valueFieldName);
					writer.WriteLine(");");
					writer.WriteLine();
				}

				// Remove Current
				writer.WriteIndents(2);
				writer.WriteLine("free(current);");
				writer.WriteLine();

				// Loop
				writer.WriteIndents(2);
				writer.WriteLine("current = next;");
				writer.WriteIndents(1);
				writer.WriteLine("}");
				writer.WriteLine("}");
			}

			/// <summary>
			/// The generated function returns at once on NULL. It frees the members first, while
			/// obj is still valid, and frees obj itself only when freeRootObject is TRUE.
			/// </summary>
			private void WriteObjectFree(StreamWriter writer, Type item)
			{
				WriteDeclaration(writer, item, false, false);
				writer.WriteLine();
				writer.WriteLine("{");
				writer.WriteIndents(1);
				writer.WriteLine("if(obj == NULL)");
				writer.WriteIndents(2);
				writer.WriteLine("return;");
				writer.WriteLine();
				WriteFreeProperties(item, writer);
				writer.WriteLine();
				writer.WriteIndents(1);
				writer.WriteLine("if(freeRootObject)");
				writer.WriteIndents(2);
				writer.WriteLine("free(obj);");
				writer.WriteLine("}");
				writer.WriteLine();
			}
		}

		#endregion Private Classes

		private static string GetDictionaryFunctionName(Type t)
		{
			return "FREE_" + Helpers.GetAsDictionaryNodeName(t);
		}

		/// <summary>
		/// For a list this is FREE_ followed by the list type name from Helpers; otherwise it is
		/// FREE_ followed by the single type name. The same helper names both declarations and
		/// calls, so prototypes, definitions and call sites match.
		/// </summary>
		private static string GetFunctionName(Type t, bool isList)
		{
			var funcName = "FREE_";
			funcName += isList ? Helpers.GetAsPimListTypeName(t) : Helpers.GetAsPimTypeName(t);
			return funcName;
		}

		private static void WriteDeclaration(
			StreamWriter writer,
			Type t,
			bool includeDLLExportTag,
			bool isList,
			int indent = 0)
		{
			// The parameter type is the pointer form of the struct or list name.
			var typeName = isList ? Helpers.GetAsPimListTypeName(t) : Helpers.GetAsPimTypeName(t);
			typeName = Helpers.ToPtrName(typeName);

			var funcName = GetFunctionName(t, isList);

			// includeFreeRootElement is passed as !isList, so only single-object functions take
			// freeRootObject.
			WriteDeclaration(writer, funcName, typeName, includeDLLExportTag, !isList, indent);
		}

		/// <summary>
		/// Writes the signature only, without a semicolon or newline. Callers append ; for a
		/// prototype or a body for a definition.
		/// </summary>
		private static void WriteDeclaration(
			StreamWriter writer,
			string funcname,
			string typename,
			bool includeDLLExportTag,
			bool includeFreeRootElement,
			int indent = 0)
		{
			writer.WriteIndents(indent);
			writer.Write("VOID ");
			if (includeDLLExportTag)
			{
				writer.Write("__declspec(dllexport) ");
			}

			writer.Write(funcname);
			writer.Write("(");
			writer.Write(typename);
			writer.Write(" obj");

			if (includeFreeRootElement)
			{
				writer.Write(", BOOL freeRootObject");
			}

			writer.Write(")");
		}
	}
}

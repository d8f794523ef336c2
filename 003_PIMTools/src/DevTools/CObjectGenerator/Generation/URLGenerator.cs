/*
 * Generates a C++ source file and a matching C header, with one exported function for each entry
 * of UrlGenerators; each function writes a request URL into a caller-supplied buffer.
 * HeaderGenerator emits documented declarations marked __declspec(dllexport), and FileGenerator
 * emits the same signatures with bodies and no export marker. Both go through WriteDeclaration, so
 * every function name and parameter list is identical in the two files. Each controller parameter
 * becomes both a C parameter and a query-string entry under the same lower-cased name.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.Text;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static de.BrileTia.PIM.Tools.CObjectGenerator.CObjectGeneratorDefinitions;

namespace de.BrileTia.PIM.Tools.CObjectGenerator
{
    class URLGenerator
    {
        private class FileGenerator : IGenerator
        {
            public string FileName => "URLGenerator.cpp";
            public IEnumerable<string> Includes => new[] { "URLGenerator.h" , "URLGeneratorHelper.hpp", "string" };
            public bool IncludeWinSock => false;
            public bool RequiersExternalCBlock => false;

            /// <summary>
            /// Each generated body collects query parameters in a std::string through
            /// URLGeneratorHelper::AddParam and prefixes '?' only if something was added. It then
            /// prepends the base address and ci.URL and copies the result into buffer with
            /// strcpy_s, bounded by bufferLength.
            /// </summary>
            public void Generate(IEnumerable<Type> types, IReadOnlyDictionary<Type, string> cTypeMap, StreamWriter writer)
            {
                foreach (var ci in UrlGenerators)
                {
                    WriteDeclaration(writer, ci, false, cTypeMap, 0);
                    writer.WriteLine();
                    writer.WriteLine("{");
                    writer.WriteIndents(1);
                    writer.WriteLine("std::string s;");
                    writer.WriteIndents(1);
                    writer.WriteLine("s.reserve(256);");
                    writer.WriteLine();
                    foreach (var p in ci.Params)
                    {
                        writer.WriteIndents(1);
                        writer.Write("URLGeneratorHelper::AddParam(s, \"");
                        writer.Write(p.Name.ToLower());
                        writer.Write("\", ");
                        writer.Write(p.Name.ToLower());
                        // Strings and bools are passed without a third argument. Other types get
                        // their default value as a third argument, cast to the mapped C type when
                        // one exists, and enums use their underlying type. An int parameter whose
                        // default is 0 and whose type maps to "int" gives "(int)0"; the doc
                        // comment describes this value as the one that leaves the parameter out.
                        if (p.Type != typeof(string) && p.Type != typeof(bool))
                        {
                            Type realType = Nullable.GetUnderlyingType(p.Type) ?? p.Type;
                            if (realType.IsEnum)
                            {
                                realType = realType.GetEnumUnderlyingType();
                            }

                            writer.Write(", ");
                            if (cTypeMap.ContainsKey(realType))
                            {
                                writer.Write("(");
                                writer.Write(cTypeMap[realType]);
                                writer.Write(")");
                            }
                            var defaultValue = realType.GetDefaultValue();
                            writer.Write(defaultValue);
                        }
                        writer.WriteLine(");");
                    }
                    writer.WriteLine();
                    writer.WriteIndents(1);
                    writer.WriteLine("if (s.length() > 0)");
                    writer.WriteIndents(2);
                    writer.WriteLine("s.insert(0, 1, '?');");
                    writer.WriteLine();
                    writer.WriteIndents(1);
                    writer.Write("s.insert(0, \"https://pimserver.example:56443/");
                    writer.Write(ci.URL);
                    writer.WriteLine("\");");
                    writer.WriteIndents(1);
                    writer.WriteLine("strcpy_s(buffer, bufferLength, s.c_str());");
                    writer.WriteLine("}");
                    writer.WriteLine();
                }
            }
        }
        private class HeaderGenerator : IGenerator
        {
            public string FileName => "URLGenerator.h";
            public IEnumerable<string> Includes => null;
            public bool IncludeWinSock => false;
            public bool RequiersExternalCBlock => true;

            public void Generate(IEnumerable<Type> types, IReadOnlyDictionary<Type, string> cTypeMap, StreamWriter writer)
            {
                foreach (var ci in UrlGenerators)
                {
                    WriteDeclaration(writer, ci, true, cTypeMap, 1);
                    writer.WriteLine(";");
                    writer.WriteLine();
                }
            }
        }



        /// <summary>
        /// Writes the doc comment and then the signature "void [__declspec(dllexport)
        /// ]PIM_URL_GENERATOR_&lt;NAME&gt;(char* buffer, int bufferLength, ...)" with no
        /// terminator, so each caller adds a ';' or a body. The controller name is upper-cased with
        /// '/' replaced by '_', so "items/list" becomes PIM_URL_GENERATOR_ITEMS_LIST.
        /// </summary>
        private static void WriteDeclaration(StreamWriter writer, RestApiControllerInfo ci, bool includeDllExport, IReadOnlyDictionary<Type, string> cTypeMap, int indent)
        {
            WriteXmlDocComment(writer, ci, includeDllExport, cTypeMap, indent);

            writer.WriteIndents(indent);
            writer.Write("void ");
            if (includeDllExport)
            {
                writer.Write("__declspec(dllexport) ");
            }
            writer.Write("PIM_URL_GENERATOR_");
            writer.Write(ci.ControllerName.ToUpper().Replace('/', '_'));
            writer.Write("(char* buffer, int bufferLength");
            if (!ci.Params.IsEmpty())
            {
                writer.Write(", ");
                // Join writes the ", " separator only between items, and the ", " written just
                // before it separates the first parameter from bufferLength.
                ci.Params.Join(() => writer.Write(", "), (item) =>
                {
                    // A string parameter becomes const char*, a mapped type becomes its C type,
                    // and an enum becomes the C type of its underlying type. Anything else falls
                    // back to the .NET type name that Type.ToString returns.
                    string cTypeStr;
                    Type realType = Nullable.GetUnderlyingType(item.Type) ?? item.Type;
                    if (realType == typeof(string))
                    {
                        cTypeStr = "const char*";
                    }
                    else if (cTypeMap.ContainsKey(realType))
                    {
                        cTypeStr = cTypeMap[realType];
                    }
                    else if (realType.IsEnum)
                    {
                        cTypeStr = cTypeMap[realType.GetEnumUnderlyingType()];
                    }
                    else
                    {
                        cTypeStr = realType.ToString();
                    }

                    writer.Write(cTypeStr);
                    writer.Write(" ");
                    writer.Write(item.Name.ToLower());
                });
            }
            writer.Write(")");
        }
        /// <summary>
        /// Writes a /// summary holding the controller comment if there is one, the URL, and the
        /// PIM type name when ci.Type is set, then one &lt;param&gt; line for each parameter.
        /// </summary>
        private static void WriteXmlDocComment(StreamWriter writer, RestApiControllerInfo ci, bool includeDllExport, IReadOnlyDictionary<Type, string> cTypeMap, int indent)
        {
            writer.WriteIndents(indent);
            writer.WriteLine("/// <summary>");
            if (ci.Comment != null)
            {
                writer.WriteIndents(indent);
                writer.WriteLine("///     <para>");
                writer.WriteIndents(indent);
                writer.Write("///         ");
                writer.WriteLine(ci.Comment);
                writer.WriteIndents(indent);
                writer.WriteLine("///     </para>");
                writer.WriteIndents(indent);
                writer.WriteLine("///");
            }

            writer.WriteIndents(indent);
            writer.Write("///    <para>URL: ");
            writer.Write(ci.URL);
            writer.WriteLine("</para>");
            if (ci.Type is Type t)
            {
                writer.WriteIndents(indent);
                writer.Write("///    <para>PIM-Typ: ");
                writer.Write(Helpers.GetAsPimTypeName(t));
                writer.WriteLine("</para>");
            }
            writer.WriteIndents(indent);
            writer.WriteLine("/// </summary>");

            if (!ci.IsEmpty())
            {
                var maxParamLength = ci.Params.Max(p => p.Name.Length);
                foreach (var p in ci.Params)
                {
                    writer.WriteIndents(indent);
                    writer.Write("/// <param name=\"");
                    writer.Write(p.Name);
                    writer.Write("\">");
                    // Pads with spaces so the descriptions line up after the longest name. With a
                    // longest name of 8 characters, a 5-character name runs i = 7, 6, 5, which
                    // gives three spaces.
                    for (int i = maxParamLength - 1; i >= p.Name.Length; i--)
                    {
                        writer.Write(' ');
                    }
                    writer.Write(p.Comment);
                    // Parameters that are neither bool nor enum are documented as optional.
                    // Strings are described as unused when NULL or nullptr, and other types when
                    // equal to their default value, which is the same default the generated body
                    // passes to AddParam.
                    if (p.Type != null && p.Type != typeof(bool) && !p.Type.IsEnum)
                    {
                        Type realType = Nullable.GetUnderlyingType(p.Type) ?? p.Type;

                        object defaultValue;
                        if (realType == typeof(string))
                        {
                            defaultValue = null;
                        }
                        else
                        {
                            defaultValue = realType.GetDefaultValue();
                        }

                        if (p.Comment != null)
                        {
                            writer.Write(' ');
                        }
                        writer.Write("Wenn der Wert <c>'");
                        if (defaultValue == null)
                        {
                            writer.Write("NULL'</c> oder <c>'nullptr");
                        }
                        else
                        {
                            writer.Write(defaultValue);
                        }
                        writer.Write("'</c> ist, wird dieser Parameter nicht verwendet. (Optionaler Parameter)");
                    }
                    else if (p.Type != null && p.Type.IsEnum)
                    {
                        if (p.Comment != null)
                        {
                            writer.Write(' ');
                        }
                        writer.Write("Enum-Typ <c>'#define ");
                        writer.Write(p.Type.Name.ToUpper());
                        writer.Write("_*'</c>");
                    }
                    writer.WriteLine("</param>");
                }
            }
        }
    }
}

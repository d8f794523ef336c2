/*
 * Generates the C request layer as two files: Request.h with the exported declarations and
 * Request.cpp with their bodies. Both writers run over the same type list, which is the given
 * types followed by the additional response types from CObjectGeneratorDefinitions, so each
 * declaration has a matching body. Each type gets a BOOL-returning PIM_REQUEST_ function taking
 * url, username, password and a pointer to the type's list pointer. Each body forwards to
 * PimWebReceiver and names a Deserialize_ function by the same rule that
 * SerializerDeserializerGenerator uses to emit it. One image request function follows the per-type
 * functions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using de.BrileTia.Core;


namespace de.BrileTia.PIM.Tools.CObjectGenerator
{
    class GetResponseGenerator
    {
        /// <summary>
        /// Writes the function bodies; each opens with the same signature the header declares.
        /// </summary>
        private class FileWriter : IGenerator
        {
            public string FileName
            {
                get { return "Request.cpp"; }
            }

            public IEnumerable<string> Includes
            {
                get { return new[] { "string", "memory", "Request.h", "PIMSerializer.hpp", "WebReceiver.hpp" }; }
            }

            public bool IncludeWinSock
            {
                get
                {
                    return true;
                }
            }

            public bool RequiersExternalCBlock
            {
                get
                {
                    return false;
                }
            }

            public void Generate(IEnumerable<Type> types, IReadOnlyDictionary<Type, string> cTypeMap, StreamWriter writer)
            {
                foreach (var t in AddAdditionalTypes(types))
                {
                    WriteDeclaration(writer, t, includeDllExport: false, indent: 0);
                    writer.WriteLine();
                    writer.WriteLine("{");
                    // Built-in value types and string take the primitive path; a type whose
                    // BaseType is not ValueType, such as an enum or a class, takes the object
                    // path.
                    bool isPrimitive = (t.IsValueType && t.BaseType == typeof(ValueType)) || t == typeof(string);
                    writer.WriteIndents(1);
                    writer.Write("bool res = PimWebReceiver::");
                    if (isPrimitive)
                    {
                        writer.Write("GetPrimitiveListResponse");
                    }
                    else
                    {
                        writer.Write("GetListResponse");
                    }
                    writer.Write('<');
                    // The primitive call takes only the list type and no deserializer; the object
                    // call also takes the element type and PIMSerializer::Deserialize_ plus the
                    // clean name. For a type whose clean PIM name is Item this gives
                    // GetListResponse<PIM_ITEM, PIM_ITEM_LIST>(..., *listResultPtr,
                    // PIMSerializer::Deserialize_Item).
                    if (!isPrimitive)
                    {
                        writer.Write(t.GetAsPimTypeName());
                        writer.Write(", ");
                    }
                    writer.Write(t.GetAsPimListTypeName());
                    // The C string arguments are wrapped in std::string, and the caller's list
                    // pointer is passed by dereferencing listResultPtr.
                    writer.Write(">(std::string(url), std::string(username), std::string(password), *listResultPtr");
                    if (!isPrimitive)
                    {
                        writer.Write(", PIMSerializer::");
                        writer.Write(SerializerDeserializerGenerator.GetDeserializerFunctionName(t));
                    }
                    writer.WriteLine(");");
                    writer.WriteLine();
                    writer.WriteIndents(1);
                    // Maps the C++ bool result to the Windows BOOL values TRUE and FALSE that the
                    // declaration returns.
                    writer.WriteLine("return res ? TRUE : FALSE;");
                    writer.WriteLine("}");
                    writer.WriteLine();
                }

                // Written once, after all list requests; the raw response goes into the caller's
                // PIM_IMAGE_BUFFER and its size into outBufferSize.
                WriteImageRequestDeclaration(writer, includeDllExport: true, indent: 0, name: "image");
                writer.WriteLine();
                writer.WriteLine("{");
                writer.WriteIndents(1);
                writer.WriteLine("bool res = PimWebReceiver::GetRAWDataResponse(std::string(url), std::string(username), std::string(password), outBufferPtr, *outBufferSize);");
                writer.WriteLine();
                writer.WriteIndents(1);
                writer.WriteLine("return res ? TRUE : FALSE;");
                writer.WriteLine("}");
            }
        }

        /// <summary>
        /// Writes only declarations, each ending in a semicolon, indented one level.
        /// RequiersExternalCBlock returns true for this file only, so the caller sees that these
        /// declarations need an external C block.
        /// </summary>
        private class HeaderWriter : IGenerator
        {
            public string FileName
            {
                get { return "Request.h"; }
            }

            public IEnumerable<string> Includes
            {
                get { return "PIMStructs.h".ToOneElementArray(); }
            }

            public bool IncludeWinSock
            {
                get
                {
                    return false;
                }
            }

            public bool RequiersExternalCBlock
            {
                get
                {
                    return true;
                }
            }

            public void Generate(IEnumerable<Type> types, IReadOnlyDictionary<Type, string> cTypeMap, StreamWriter writer)
            {
                foreach (var t in AddAdditionalTypes(types))
                {
                    WriteDeclaration(writer, t, includeDllExport: true, indent: 1);
                    writer.WriteLine(";");
                    writer.WriteLine();
                }

                WriteImageRequestDeclaration(writer, includeDllExport: true, indent: 1, name: "image");
                writer.WriteLine(";");
                writer.WriteLine();
            }
        }
        /// <summary>
        /// Copies into a new list so the caller's sequence is left unchanged, then appends the
        /// additional types after it. Duplicates are not removed, so a type in both lists is
        /// emitted twice.
        /// </summary>
        private static IEnumerable<Type> AddAdditionalTypes(IEnumerable<Type> ts)
        {
            var list = new List<Type>(ts);
            foreach(var t in CObjectGeneratorDefinitions.GetResponseAdditionalTypesToGenerate)
            {
                list.Add(t);
            }
            return list;
        }

        /// <summary>
        /// For a type with clean PIM name Item this writes BOOL PIM_REQUEST_PIM_ITEM(const char *
        /// url, const char* username, const char *password, LPPIM_ITEM_LIST* listResultPtr), with
        /// __declspec(dllexport) after BOOL when requested.
        /// </summary>
        private static void WriteDeclaration(StreamWriter writer, Type type, bool includeDllExport, int indent)
        {
            writer.WriteIndents(indent);
            writer.Write("BOOL ");
            if (includeDllExport)
            {
                writer.Write("__declspec(dllexport) ");
            }
            writer.Write("PIM_REQUEST_");
            writer.Write(type.GetAsPimTypeName());
            writer.Write("(const char * url, const char* username, const char *password, ");
            writer.Write(type.GetAsPimListTypeName().ToPtrName());
            writer.Write("* listResultPtr)");
        }

        /// <summary>
        /// The function name is PIM_REQUEST_ plus the upper-cased name, so "image" gives
        /// PIM_REQUEST_IMAGE.
        /// </summary>
        private static void WriteImageRequestDeclaration(StreamWriter writer, bool includeDllExport, int indent, string name)
        {
            writer.WriteIndents(indent);
            writer.Write("BOOL ");
            if (includeDllExport)
            {
                writer.Write("__declspec(dllexport) ");
            }
            writer.Write("PIM_REQUEST_");
            writer.Write(name.ToUpper());
            writer.Write("(const char * url, const char* username, const char *password, PIM_IMAGE_BUFFER* outBufferPtr, __int64* outBufferSize)");
        }
    }
}

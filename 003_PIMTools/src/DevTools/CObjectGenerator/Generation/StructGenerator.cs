/*
 * Emits a C header that mirrors the given .NET types as enum #defines, typedefs and structs.
 * Generate writes them in a fixed sequence: enum defines, the image buffer typedef, dictionary
 * node structs, primitive list nodes, forward typedefs for every type and its list type, and then
 * each struct body followed by its linked-list struct. Every field goes through
 * WriteTypeAsProperty, which maps a .NET type to a C declarator and throws on any type it cannot
 * map. String and array fields that have no length are collected in the shared static
 * missingArrayLengths list during the run and reported together at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Tools.CObjectGenerator
{
    internal class StructGenerator : IGenerator
    {
        /// <summary>
        /// Reset at the start of each Generate call and filled by WriteTypeAsProperty; each entry
        /// is the owning type's FullName, a '.', and the field name.
        /// </summary>
        private static List<string> missingArrayLengths;

        public string FileName => "PIMStructs.h";
        public IEnumerable<string> Includes => null;
        public bool IncludeWinSock => false;
        public bool RequiersExternalCBlock => true;


        public void Generate(IEnumerable<Type> types, IReadOnlyDictionary<Type, string> cTypeMap, StreamWriter writer)
        {
            missingArrayLengths = new List<string>();

            writer.WriteLine("/* Enums */");
            WriteEnums(writer, types);

            Helpers.WriteIndented(writer, 1, "/* Types */\r\n                                    typedef char* PIM_IMAGE_BUFFER;");
            writer.WriteLine();

            writer.WriteIndents(1);
            writer.WriteLine("/* Wörterbücher Nodes */");
            WriteDictionaryNodes(writer, types);

            writer.WriteIndents(1);
            writer.WriteLine("/* Primitive Listen */");
            WriteAdditionalListElement(writer, types);

            writer.WriteIndents(1);
            // Every type and its list type get a struct typedef and an LP pointer typedef before
            // any struct body is written, so a field can name the LP type of a struct defined
            // later, including its own type.
            writer.WriteLine("/* Forward Deklarationen */");
            foreach(Type type in types)
                WriteForwardDeclaration(writer, type);

            writer.WriteIndents(1);
            writer.WriteLine("/* Strukturen */");
            foreach (Type type in types)
                WriteStruct(writer, type);

            // Generation runs to the end before failing, so the exception lists every missing
            // length at once, sorted, one " -> Type.Prop" per line, after the partial output has
            // already gone to the stream.
            if (missingArrayLengths.Count > 0)
            {
                throw new Exception("Fehlende Arraylängen:" + Environment.NewLine + string.Join(Environment.NewLine, missingArrayLengths.OrderBy(s => s).Select(s => " -> " + s)));
            }
        }

        /// <summary>
        /// Handles each List property whose item type is a CTypeMap key or string by writing a
        /// typedef pair and a linked-list node for that item type; lists of any other item type are
        /// skipped here.
        /// </summary>
        private static void WriteAdditionalListElement(StreamWriter writer, IEnumerable<Type> types)
        {
            CObjectGeneratorTool.WithEachProperty<List<object>>(types, (t, prop) =>
            {
                var itemType = prop.PropertyType.GetGenericArguments()[0];
                var isStringType = typeof(string) == itemType;
                if (!CObjectGeneratorDefinitions.CTypeMap.ContainsKey(itemType) && !isStringType)
                    return;

                WritePrimitiveListNode(writer, itemType);
            });
        }
        /// <summary>
        /// Emits one singly linked node struct for a dictionary type: a next pointer to the same
        /// struct, then key, value and an int valueLength field, followed by its LP pointer
        /// typedef. The key is written inline with length 256, so a string key becomes "char
        /// key[256]" and a primitive key ignores the length. The value is written in pointer form,
        /// so a string value becomes char* and an object value an LP type.
        /// </summary>
        private static void WriteDictionaryNode(StreamWriter writer, Type type)
        {
            string structName = Helpers.GetAsDictionaryNodeName(type, out var keyType, out var valueType);

            writer.WriteIndents(1);
            writer.Write("typedef struct tag");
            writer.WriteLine(structName);

            writer.WriteIndents(1);
            writer.WriteLine("{");
            writer.WriteIndents(2);
            writer.Write("struct tag");
            writer.Write(structName);
            writer.WriteLine("* next;");
            WriteTypeAsProperty(writer, type, keyType, "key", 256, null, false);
            WriteTypeAsProperty(writer, type, valueType, "value", 0, null, true);
            WriteTypeAsProperty(writer, type, typeof(int), "valueLength", 0, null, false);

            writer.WriteIndents(1);
            writer.Write("} ");
            writer.Write(structName);
            writer.WriteLine(";");

            writer.WriteIndents(1);
            writer.Write("typedef ");
            writer.Write(structName);
            writer.Write("* LP");
            writer.Write(structName);
            writer.WriteLine(";");
        }
        private static void WriteDictionaryNodes(StreamWriter writer, IEnumerable<Type> types)
        {
            CObjectGeneratorTool.WithEachProperty<Dictionary<object, object>>(types, (t, prop) =>
            {
                WriteDictionaryNode(writer, prop.PropertyType);
            });
            writer.WriteLine();
        }
        /// <summary>
        /// Turns each enum property type into one #define per enum value, named ENUMNAME_VALUENAME
        /// in upper case, with the value converted to long. For example, value Red = 2 of enum
        /// Color becomes "#define COLOR_RED 2". Flags enums get an extra note line before their
        /// defines.
        /// </summary>
        private static void WriteEnums(StreamWriter writer, IEnumerable<Type> types)
        {
            CObjectGeneratorTool.WithEachProperty<Enum>(types, (t, prop) =>
            {
                var enumName = prop.PropertyType.Name.ToUpper();

                writer.Write("/* ");
                writer.Write(enumName);
                writer.WriteLine(" */");

                if (Attribute.IsDefined(prop.PropertyType, typeof(FlagsAttribute)))
                {
                    writer.WriteLine("/* Diese Enum-Felder werden als Bitset Flags verwendet. */");
                }

                foreach (var field in Enum.GetValues(prop.PropertyType))
                {
                    writer.Write("#define ");
                    writer.Write(enumName);
                    writer.Write('_');
                    writer.Write(field.ToString().ToUpper());
                    writer.Write(' ');
                    long value = field.ChangeType<long>();
                    writer.WriteLine(value);
                }

                writer.WriteLine();
            });
        }
        /// <summary>
        /// Writes one indented member line, "type name; //comment". When fieldName is null the name
        /// is already part of fieldTypeString, as in an array declarator like "char name[51]", so
        /// only the type string is written.
        /// </summary>
        private static void WriteFieldDefinition(StreamWriter writer, int indentLevel, string fieldTypeString, string fieldName, string comment)
        {
            writer.WriteIndents(indentLevel);
            writer.Write(fieldTypeString);
            if (fieldName != null)
            {
                writer.Write(' ');
                writer.Write(fieldName);
            }
            writer.Write(";");
            if (comment != null)
            {
                writer.Write(" //");
                writer.Write(comment);
            }
            writer.WriteLine();
        }
        /// <summary>
        /// Writes a labelled block with two typedef pairs, one for the type's struct name and one
        /// for its list struct name.
        /// </summary>
        private static void WriteForwardDeclaration(StreamWriter writer, Type type)
        {
            string typeString = Helpers.GetAsPimTypeName(type);

            writer.WriteIndents(1);
            writer.WriteLine("/* " + typeString + " */");
            WriteForwardDeclaration(writer, typeString);

            var listTypeString = Helpers.GetAsPimListTypeName(type);
            WriteForwardDeclaration(writer, listTypeString);

            writer.WriteLine();
        }
        /// <summary>
        /// For a name X this writes "typedef struct tagX X;" and "typedef X* LPX;". The LPX form is
        /// the one WriteTypeAsProperty uses when it writes a field as a pointer.
        /// </summary>
        private static void WriteForwardDeclaration(StreamWriter writer, string typeString)
        {
            writer.WriteIndents(1);
            writer.Write("typedef struct tag");
            writer.Write(typeString);
            writer.Write(" ");
            writer.Write(typeString);
            writer.WriteLine(";");

            writer.WriteIndents(1);
            writer.Write("typedef ");
            writer.Write(typeString);
            writer.Write("* LP");
            writer.Write(typeString);
            writer.WriteLine(";");
        }
        /// <summary>
        /// Writes the body of the list node struct whose typedef came earlier: a next pointer to
        /// the same struct and one element. isPrimitive also serves as writeAsPointer for the
        /// element. A primitive list therefore holds a string as char* plus an int elementLength,
        /// while a list of an object type embeds the element by value.
        /// </summary>
        private static void WriteListStruct(StreamWriter writer, Type type, bool isPrimitive)
        {
            var listStructName = Helpers.GetAsPimListTypeName(type);
            writer.WriteIndents(1);
            writer.Write("struct tag");
            writer.WriteLine(listStructName);

            writer.WriteIndents(1);
            writer.WriteLine("{");
            writer.WriteIndents(2);
            writer.Write("struct tag");
            writer.Write(listStructName);
            writer.WriteLine("* next;");
            WriteTypeAsProperty(writer, type, type, "element", 2048, null, isPrimitive);
            if (isPrimitive)
            {
                // Primitive Liste benötigen ein Flag um die Länge der Daten anzuzeigen
                WriteTypeAsProperty(writer, type, typeof(int), "elementLength", 0, null, false);
            }
            writer.WriteIndents(1);
            writer.WriteLine("};");

            writer.WriteLine();

        }
        private static void WriteMainStruct(StreamWriter writer, Type type, string structName)
        {
            writer.WriteIndents(1);
            writer.Write("struct tag");
            writer.WriteLine(structName);
            writer.WriteIndents(1);
            writer.WriteLine("{");

            WriteStructProperties(writer, type);

            writer.WriteIndents(1);
            writer.WriteLine("};");

            writer.WriteLine();
        }
        private static void WritePrimitiveListNode(StreamWriter writer, Type propertyType)
        {
            var structName = Helpers.GetAsPimListTypeName(propertyType);
            WriteForwardDeclaration(writer, structName);
            WriteListStruct(writer, propertyType, true);
        }
        /// <summary>
        /// Reads a property's array length and comment from its attributes and passes them to
        /// WriteTypeAsProperty. A CArrayLengthAttribute is read after MaxStringLength, so its
        /// Length overrides it. Relation and LSName texts are joined with "; " into one field
        /// comment.
        /// </summary>
        private static void WriterProperty(StreamWriter writer, Type type, PropertyInfo prop)
        {
            var cStylePropName = Helpers.GetCStylePropertyName(prop);
            var arrayLength = 0;
            var comments = new List<string>();

            var mappable = Attribute.GetCustomAttribute(prop, typeof(MappableAttribute));
            if (mappable is MappableAttribute mapping && mapping.MaxStringLength > 0)
            {
                // The extra element leaves room for the C string terminator, so a MaxStringLength
                // of 50 gives a 51-char array.
                arrayLength = mapping.MaxStringLength + 1;
            }

            var arrayLen = Attribute.GetCustomAttribute(prop, typeof(CArrayLengthAttribute));
            if (arrayLen is CArrayLengthAttribute aLen)
            {
                arrayLength = aLen.Length;
            }

            var relation = Attribute.GetCustomAttribute(prop, typeof(RelationAttribute));
            if (relation is RelationAttribute r)
            {
                var relationTypeName = Helpers.GetAsPimTypeName(r.Type);
                comments.Add("Relation zu: " + relationTypeName + "->" + r.PropertyName);
            }

            var lsAttrib = Attribute.GetCustomAttribute(prop, typeof(LSNameAttribute));
            if (lsAttrib is LSNameAttribute lsName)
            {
                comments.Add(lsName.Name);
            }

            // Types that are CTypeMap keys are written inline. Any other declared type, including
            // lists, dictionaries and object types, is requested in pointer form.
            WriteTypeAsProperty(writer, type, prop.PropertyType, cStylePropName, arrayLength, comments.Count == 0 ? null : string.Join("; ", comments), !CObjectGeneratorDefinitions.CTypeMap.ContainsKey(prop.PropertyType));
        }
        private static void WriteStruct(StreamWriter writer, Type type)
        {
            string structName = Helpers.GetAsPimTypeName(type);
            writer.WriteIndents(1);
            writer.WriteLine("/* " + structName + " */");
            // The main struct has to be complete before its list struct, because the list node
            // embeds the element by value rather than through an LP pointer.
            WriteMainStruct(writer, type, structName);
            WriteListStruct(writer, type, false);
        }
        private static void WriteStructProperties(StreamWriter writer, Type type)
        {
            // Only public instance properties become fields; static and non-public properties are
            // left out.
            var props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo prop in props)
            {
                WriterProperty(writer, type, prop);
            }
        }
        /// <summary>
        /// Maps one .NET type to a C member declaration and writes it at indent level 2, after
        /// unwrapping Nullable. writeAsPointer changes only strings and the LP-prefixed kinds
        /// (lists, dictionaries, object types); primitives, arrays and enums come out the same
        /// either way. A type that reaches no branch or yields no C type, such as an array whose
        /// element type is not in CTypeMap, ends in an exception naming the type.
        /// </summary>
        private static void WriteTypeAsProperty(StreamWriter writer, Type parentType, Type type, string propName, int arrayLength, string comment, bool writeAsPointer)
        {
            // Prepend all type names with 'LP' to tell the compiler to write them as pointers.
            // We use pointers for all non-primitive values to minimize the overall memory size.
            // (Structs can recurse infinitly when they have the same types as the parents.)
            string GetAsStringOrPointerString(string s)
            {
                if (writeAsPointer) return "LP" + s;
                else return s;
            }

            string cTypeStr = null;

            Type realType = Nullable.GetUnderlyingType(type) ?? type;

            if (realType == typeof(string))
            {
                if (writeAsPointer)
                {
                    cTypeStr = "char*";
                    comment = (comment == null ? "" : comment + " ") + "String als Pointer verwendet!";
                }
                else
                {
                    if (arrayLength == 0)
                    {
                        // A zero length is only recorded, not rejected, so output goes on with
                        // "char name[0]" until Generate throws at the end.
                        missingArrayLengths.Add(parentType.FullName + "." + propName);
                    }
                    cTypeStr = string.Format("char {0}[{1}]", propName, arrayLength);
                    // The name is already inside the declarator, so it is cleared to stop
                    // WriteFieldDefinition from writing it a second time.
                    propName = null;
                }
            }
            else if (realType.IsArray)
            { // Array Type
                realType = realType.GetElementType();

                if (arrayLength == 0)
                {
                    missingArrayLengths.Add(parentType.FullName + "." + propName);
                }
                // Only arrays of CTypeMap element types produce a declarator; an int[] field with
                // length 4 becomes "<mapped type> name[4]".
                if (CObjectGeneratorDefinitions.CTypeMap.TryGetValue(realType, out var itemCTypeStr))
                {
                    cTypeStr = string.Format("{0} {1}[{2}]", itemCTypeStr, propName, arrayLength);
                }
                if (cTypeStr != null)
                {
                    propName = null;
                }
            }
            else if (CObjectGeneratorDefinitions.CTypeMap.ContainsKey(realType))
            { // Primitive Type
                cTypeStr = CObjectGeneratorDefinitions.CTypeMap[realType];
            }
            else if (realType.IstList())
            { // List Type
                var itemType = realType.GetGenericArguments()[0];

                if (typeof(MappableObject).IsAssignableFrom(itemType))
                { // List of MappableObjects
                    var structName = Helpers.GetAsPimTypeName(itemType);
                    cTypeStr = GetAsStringOrPointerString(Helpers.GetAsPimListTypeName(itemType));
                }
                else if (itemType == typeof(string))
                {
                    cTypeStr = GetAsStringOrPointerString(Helpers.GetAsPimListTypeName(itemType));
                }
                else if (CObjectGeneratorDefinitions.CTypeMap.ContainsKey(itemType))
                { // List of Primitives
                    // Primitive-item lists use the upper-cased .NET type name plus _LIST, so
                    // List<int> gives INT32_LIST, or LPINT32_LIST in pointer form.
                    cTypeStr = GetAsStringOrPointerString(itemType.Name.ToUpper() + "_LIST");
                }
            }
            else if (realType.IsDictionary())
            { // Dictionary
                cTypeStr = GetAsStringOrPointerString(Helpers.GetAsDictionaryNodeName(realType));
            }
            else if (typeof(MappableObject).IsAssignableFrom(realType))
            { // MappableObject Type
                cTypeStr = GetAsStringOrPointerString(Helpers.GetAsPimTypeName(realType));
            }
            else if (realType.IsEnum)
            {
                // An enum field is stored as its underlying integer type, and the comment names
                // the ENUMNAME_ prefix of the defines that WriteEnums produces.
                comment = (comment == null ? "" : comment + " ") + "Enum: " + realType.Name.ToUpper();
                realType = Enum.GetUnderlyingType(realType);
                if (CObjectGeneratorDefinitions.CTypeMap.TryGetValue(realType, out var enumCTypeStr))
                {
                    cTypeStr = enumCTypeStr;
                }
            }

            if (cTypeStr != null)
            {
                WriteFieldDefinition(writer, 2, cTypeStr, propName, comment);
            }
            else
            {
                throw new Exception("Unbehandelter Type! " + type.FullName + " as " + realType.FullName);
            }
        }
    }
}

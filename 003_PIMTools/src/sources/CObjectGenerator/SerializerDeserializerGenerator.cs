/*
 * Generates PIMSerializer.hpp, a C++ class PIMSerializer holding a static Serialize_ and
 * Deserialize_ pair for each given type. Deserializers zero the target struct and then read each
 * public property from a pim_json object with a SerializationHelper or JSONUtility call chosen by
 * the property's kind. Lists, dictionaries and nested objects are handled; list and nested-object
 * calls pass another Deserialize_ function. Serializers build a pim_json initializer list from
 * scalar properties only. Property names map to both the JSON key and the C member through
 * FirstCharToLowerCase.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace de.BrileTia.PIM.Tools.CObjectGenerator
{
    class SerializerDeserializerGenerator : IGenerator
    {
        public const string SerializerFileName = "PIMSerializer.hpp";

        public string FileName
        {
            get
            {
                return SerializerFileName;
            }
        }

        public IEnumerable<string> Includes
        {
            get
            {
                return new[]
                {
                    "SerializationHelper.hpp",
                    "PIMStructs.h",
                    "Json.hpp",
                    "INFOLIB/JSONUtility.hpp",
                    "functional"
                };
            }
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
                return false;
            }
        }

        /// <summary>
        /// Public so that GetResponseGenerator refers to exactly the names emitted here; the clean
        /// name is used without upper-casing, e.g. Deserialize_Item.
        /// </summary>
        public static string GetDeserializerFunctionName(Type type)
        {
            return "Deserialize_" + type.GetCleanPimName();
        }
        /// <summary>
        /// Static member functions may call members defined later in the class body, so a
        /// deserializer can pass &amp;Deserialize_ of a type generated further down. Such a type
        /// must still be among the given types.
        /// </summary>
        public void Generate(IEnumerable<Type> types, IReadOnlyDictionary<Type, string> cTypeMap, StreamWriter writer)
        {
            writer.WriteLine("class PIMSerializer");
            writer.WriteLine("{");
            writer.WriteLine("public: ");
            foreach(var t in types)
            {
                WriteSerializer(writer, t);
                WriteDeserializer(writer, t);
            }
            writer.WriteLine("};");
        }

        private static void WriteDeserializer(StreamWriter writer, Type type)
        {
            //write declaration
            WriteDeserializerDeclaration(writer, type);
            writer.WriteLine();
            writer.WriteIndents(1);
            writer.WriteLine("{");
            writer.WriteIndents(2);
            // The struct is zeroed first, so fields whose JSON key is missing keep zero values.
            writer.WriteLine("SerializationHelper::Zero(obj);");
            writer.WriteLine();
            WriteDeserializerProperties(writer, type);
            writer.WriteIndents(1);
            writer.WriteLine("}");
        }

        private static void WriteDeserializerDeclaration(StreamWriter writer, Type type)
        {
            var functionName = GetDeserializerFunctionName(type);
            var typeName = type.GetAsPimTypeName();
            writer.WriteIndents(1);
            writer.Write("static void ");
            writer.Write(functionName);
            writer.Write("(");
            writer.Write(typeName);
            writer.Write("& obj, pim_json &j)");
        }
        private static void WriteDeserializerProperties(StreamWriter writer, Type type)
        {
            // With no public properties the loop does not run. Otherwise the last entry is
            // recognised by comparing with the final element of the same array.
            var props = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            for (int i = 0; i < props.Length; i++)
            {
                WriteDeserializerProperty(writer, type, props[i], props[props.Length - 1] == props[i]);
            }
        }

        private static void WriteDeserializerProperty(StreamWriter writer, Type type, PropertyInfo prop, bool isLastElement)
        {
            // List properties use the generic element type. Primitive element lists get
            // DeserializePrimitiveList<PIM_X_LIST>; object element lists get
            // DeserializeList<PIM_X, PIM_X_LIST> plus &Deserialize_X.
            if (prop.PropertyType.IstList())
            {
                var listType = prop.PropertyType.GetGenericArguments()[0];
                var functionName = GetDeserializerFunctionName(listType);
                var typeName = listType.GetAsPimTypeName();
                var listTypeName = listType.GetAsPimListTypeName();

                // Primitive here means the element type is a key of CTypeMap, which is a different
                // test from the one GetResponseGenerator uses.
                bool isPrimitive = CObjectGeneratorDefinitions.CTypeMap.ContainsKey(listType);
                writer.WriteIndents(2);
                if (isPrimitive)
                {
                    writer.Write("SerializationHelper::DeserializePrimitiveList");
                }
                else
                {
                    writer.Write("SerializationHelper::DeserializeList");
                }
                writer.Write("<");
                if (!isPrimitive)
                {
                    writer.Write(typeName);
                    writer.Write(", ");
                }
                writer.Write(listTypeName);
                writer.Write(">(j, \"");
                writer.Write(prop.Name.FirstCharToLowerCase());
                writer.Write("\", obj.");
                writer.Write(prop.GetCStylePropertyName());
                if (!isPrimitive)
                {
                    writer.Write(", &");
                    writer.Write(functionName);
                }
                writer.WriteLine(");");
            }
            else if(prop.PropertyType.IsDictionary())
            {
                // Only the node type name is passed; the key and value types given back by
                // GetAsDictionaryNodeName are not used further here.
                var dictionaryNodeName = prop.PropertyType.GetAsDictionaryNodeName(out var keyType, out var valueType);
                writer.WriteIndents(2);
                writer.Write("SerializationHelper::DeserializeDictionary<");
                writer.Write(dictionaryNodeName);
                writer.Write(">(j, \"");
                writer.Write(prop.Name.FirstCharToLowerCase());
                writer.Write("\", obj.");
                writer.Write(prop.GetCStylePropertyName());
                writer.WriteLine(");");
            }
            else if (typeof(IMappable).IsAssignableFrom(prop.PropertyType))
            {
                var functionName = GetDeserializerFunctionName(prop.PropertyType);
                var typeName = prop.PropertyType.GetAsPimTypeName();
                writer.WriteIndents(2);
                writer.Write("SerializationHelper::DezerializeToNew<");
                writer.Write(typeName);
                writer.Write(">(j, \"");
                writer.Write(prop.Name.FirstCharToLowerCase());
                writer.Write("\", obj.");
                writer.Write(prop.GetCStylePropertyName());
                writer.Write(", &");
                writer.Write(functionName);
                writer.WriteLine(");");
            }
            else if(prop.PropertyType == typeof(string) || prop.PropertyType == typeof(DateTime) || prop.PropertyType == typeof(DateTime?))
            {
                writer.WriteIndents(2);
                writer.Write("ls::JSONUtility::TryGetTo(j, \"");
                writer.Write(prop.Name.FirstCharToLowerCase());
                writer.Write("\" , obj.");
                writer.Write(prop.GetCStylePropertyName());
                writer.WriteLine(");");
            }
            else
            {
                // Nullable wrappers and arrays are unwrapped to their underlying or element type
                // before checking it. The property itself is still read as a whole with
                // TryGetIgnoreTo.
                var cType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                if(cType.IsArray)
                {
                    cType = cType.GetElementType();
                }
                // A type that is neither in CTypeMap nor an enum throws InvalidOperationException
                // and stops generation of this file.
                if(!CObjectGeneratorDefinitions.CTypeMap.ContainsKey(cType) && !cType.IsEnum)
                {
                    throw new InvalidOperationException($"Type {cType} is not known!");
                }
                writer.WriteIndents(2);
                writer.Write("ls::JSONUtility::TryGetIgnoreTo(j, \"");
                writer.Write(prop.Name.FirstCharToLowerCase());
                writer.Write("\" , obj.");
                writer.Write(prop.GetCStylePropertyName());
                writer.WriteLine(", true);");
            }
        }

        private static void WriteSerializer(StreamWriter writer, Type type)
        {
            WriteSerializerDeclaration(writer, type);
            writer.WriteLine();
            writer.WriteIndents(1);
            writer.WriteLine("{");
            writer.WriteIndents(2);
            // The body is return pim_json { ... };, with one { "key", value } entry per written
            // property at indent 3.
            writer.WriteLine("return pim_json");
            writer.WriteIndents(2);
            writer.WriteLine("{");
            WriteSerializerProperties(writer, type);
            writer.WriteIndents(2);
            writer.WriteLine("};");
            writer.WriteIndents(1);
            writer.WriteLine("}");
        }

        private static void WriteSerializerDeclaration(StreamWriter writer, Type type)
        {
            var name = "Serialize_" + type.GetCleanPimName();
            var ptrTypeName = type.GetAsPimTypeName().ToPtrName();
            writer.WriteIndents(1);
            writer.Write("static pim_json ");
            writer.Write(name);
            writer.Write("(");
            writer.Write(ptrTypeName);
            writer.Write(" obj)");
        }

        private static void WriteSerializerProperties(StreamWriter writer, Type type)
        {
            var props = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            for (int i = 0; i < props.Length; i++)
            {
                // Dictionary, list and IMappable properties are left out of serialized output.
                // isLastElement still compares against the type's final public property, whether
                // or not that property is written.
                if (!props[i].PropertyType.IsDictionary() && !props[i].PropertyType.IstList() && !(typeof(IMappable).IsAssignableFrom(props[i].PropertyType)))
                {
                    WriteSerializerProperty(writer, type, props[i], props[props.Length - 1] == props[i]);
                }
            }
        }

        private static void WriteSerializerProperty(StreamWriter writer, Type type, PropertyInfo prop, bool isLastElement)
        {
            // Serializers receive a pointer (LPPIM_X obj), so members are accessed with obj->,
            // whereas deserializers take a reference and use obj.
            void WritePropertyAccess()
            {
                writer.Write("obj->");
                writer.Write(prop.GetCStylePropertyName());
            }

            writer.WriteIndents(3);
            writer.Write("{ \"");
            writer.Write(prop.Name.FirstCharToLowerCase());
            writer.Write("\", ");
            var pureType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
            // A bool property, nullable or not, is compared with 1 to produce a JSON boolean.
            if (pureType == typeof(bool))
            {
                WritePropertyAccess();
                writer.Write(" == 1");
            }
            else if(pureType == typeof(DateTime))
            {
                writer.Write("ls::JSONUtility::SystemTimeToJSON(&");
                WritePropertyAccess();
                writer.Write(")");
            }
            else
            {
                WritePropertyAccess();
            }
            writer.Write(" }");
            // Every entry except the one for the type's final public property is followed by a
            // comma.
            if (!isLastElement)
            {
                writer.Write(',');
            }
            writer.WriteLine();
        }
    }
}

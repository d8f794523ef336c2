/*
 * Prints, for each type in CObjectGeneratorDefinitions.Types, an indented console tree of the
 * properties that hold mappable objects or collections of them or of strings. GenerateTree walks
 * the properties by reflection and calls itself with a deeper indent for each printed property,
 * and GetTypeName turns each property type into a short label.
 */
using de.BrileTia.PIM.Tools.CObjectGenerator;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace de.BrileTia.PIM.Tools.JsonResponseTreeGenerator
{
    internal class JsonResponseTreeGeneratorTool : ToolBase
    {

        public override string Name => "JsonResponseTreeGenerator";

        public override bool Execute(bool isCommandLineStart, string[] args)
        {
            foreach (var type in CObjectGeneratorDefinitions.Types)
            {
                var sb = new StringBuilder();
                sb.AppendLine(GetTypeName(type));
                // The root type is passed as both the current and the start type, so the recursion
                // can stop when it reaches the root again.
                GenerateTree(type, type, sb, 0);
                Console.WriteLine(sb);
                Console.WriteLine();
            }
            return true;
        }

        private static string GetTypeName(Type t)
        {
            // A string is IEnumerable but not generic, so a bare string type would be labelled
            // "List/Array"; for that reason string elements are named explicitly, so List<string>
            // gives "List/Array String".
            if (typeof(IEnumerable).IsAssignableFrom(t))
            {
                var tArg = t.IsGenericType ? t.GetGenericArguments()[0] : null;
                if (tArg != null)
                {
                    return "List/Array " + (tArg == typeof(string) ? "String" : GetTypeName(tArg));
                }
                else
                {
                    return "List/Array";
                }

            }
            // Replace removes every occurrence anywhere in the name, so a type named "ArtikelBase"
            // is shown as "Artikel".
            return t.Name.Replace("Base", "").Replace("Server", "");
        }

        private static void WriteIndent(StringBuilder sb, int indent)
        {
            for (int i = 0; i < indent; i++) sb.Append("    ");
        }

        private void GenerateTree(Type item, Type startType, StringBuilder sb, int indent)
        {
            // The check skips indent 0 because the first call is the root type itself.
            if (indent > 0 && item == startType) return;
            foreach (var prop in item.GetProperties())
            {
                var nextIndent = indent;
                // Properties of any other type are skipped and do not appear in the tree.
                if (typeof(Core.Mapper.MappableNotifyBase).IsAssignableFrom(prop.PropertyType)
                    || typeof(IEnumerable<Core.Mapper.MappableNotifyBase>).IsAssignableFrom(prop.PropertyType)
                    || typeof(IEnumerable<string>).IsAssignableFrom(prop.PropertyType))
                {
                    // A collection's indexer named Item adds no line of its own, and its element
                    // type is walked at the same indent.
                    if (prop.Name != "Item")
                    {
                        WriteIndent(sb, indent);
                        sb.Append("╚═> ");
                        sb.Append(prop.Name.ToLower());
                        sb.Append(": ");
                        sb.AppendLine(GetTypeName(prop.PropertyType));
                        nextIndent++;
                    }
                    GenerateTree(prop.PropertyType, startType, sb, nextIndent);
                }
            }
        }
    }
}

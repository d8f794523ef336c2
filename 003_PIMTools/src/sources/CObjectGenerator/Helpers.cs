/*
 * Naming and text helpers shared by the C generators. They derive C type names (PIM_ prefix, _LIST
 * suffix, LP pointer prefix, dictionary node names) and C member and JSON key names from reflected
 * types and properties. They also re-indent brace-structured text.
 */
using System;
using System.IO;
using System.Reflection;
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Tools.CObjectGenerator
{
    static class Helpers
    {
        /// <summary>
        /// Lower-cases the first character and then every upper-case character that directly
        /// follows it, stopping at the first non-upper character. "Name" becomes "name", "ID"
        /// becomes "id", and "URLPath" becomes "urlpath".
        /// </summary>
        public unsafe static string FirstCharToLowerCase(this string str)
        {
            if (String.IsNullOrEmpty(str))
                return str;

            // The characters are changed in place through a pointer, so a copy is made first to
            // leave the caller's string, possibly an interned literal, unchanged.
            string temp = String.Copy(str);
            fixed (char* first = temp)
            {
                char* ptr = first;
                do
                {
                    *ptr = Char.ToLowerInvariant(*ptr);
                    ptr++;
                }
                while (*ptr != '\0' && Char.IsUpper(*ptr));
            }

            return temp;
        }

        public static string GetAsDictionaryNodeName(this Type type)
        {
            return GetAsDictionaryNodeName(type, out _, out _);
        }

        /// <summary>
        /// The type must have at least two generic arguments, key first and value second. Clean
        /// names A and B give DICTIONARY_NODE_A_B, since the whole result is upper-cased.
        /// </summary>
        public static string GetAsDictionaryNodeName(this Type type, out Type keyType, out Type valueType)
        {
            keyType = type.GetGenericArguments()[0];
            valueType = type.GetGenericArguments()[1];

            return ("Dictionary_node_" + keyType.GetCleanPimName() + "_" + valueType.GetCleanPimName()).ToUpper();
        } 

        public static string GetAsPimListTypeName(this Type type)
        {
            return type.GetAsPimTypeName() + "_LIST";
        }

        public static string GetAsPimTypeName(this Type type)
        {
            return "PIM_" + type.GetCleanPimName().ToUpper();
        }
        
        public static string GetCStylePropertyName(this PropertyInfo prop)
        {
            return prop.Name.FirstCharToLowerCase();
        }

        public static string ToPtrName(this string str)
        {
            return "LP" + str;
        }

        /// <summary>
        /// Re-indents each line of str after trimming it. A line containing "}" is written one
        /// level less, and a line containing "{" raises the level for the lines after it. So "{",
        /// "x;", "}" at level 1 come out at levels 1, 2, 1. Only the presence of a brace is
        /// checked, not how many.
        /// </summary>
        public static void WriteIndented(this TextWriter writer, int indents, string str)
        {
            using (MemoryStream s = new MemoryStream(str.Length * 2))
            {
                StreamWriter sw = new StreamWriter(s);
                sw.Write(str);
                sw.Flush();
                s.Position = 0;

                StreamReader sr = new StreamReader(s);

                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    if (line.Contains("}"))
                    {
                        indents--;
                    }
                    line = line.Trim();
                    writer.WriteIndents(indents);
                    writer.WriteLine(line);

                    if(line.Contains("{"))
                    {
                        indents++;
                    }
                }
            }
        }

         
    }
}

// Stand-in for the TextWriter extensions of de.BrileTia.Core (the maker's framework, not available).
using System.IO;

namespace de.BrileTia.Core
{
    public static class TextWriterExtension
    {
        /// <summary>Writes one tab per indent level.</summary>
        public static void WriteIndents(this TextWriter writer, int level)
        {
            for (int i = 0; i < level; i++)
            {
                writer.Write('\t');
            }
        }
    }
}

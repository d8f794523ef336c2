/*
 * Reads CSV lines from one zip entry, decoded as Windows-1252 unless a byte order mark overrides
 * it. The decompressed stream reports no position, so progress is estimated from the lengths of
 * the cells read. That estimate is measured against the entry's uncompressed length.
 */
using de.BrileTia.Core.IO;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace de.BrileTia.PIM.Editor.VerkauferdatenImport.IO
{
    class CSVZipEntryReader : CSVReader
    {
        /// <summary>
        /// Estimated count of characters read so far, reset to zero by Open.
        /// </summary>
        private long currentProgress = 0;
        private StreamReader currentStream = null;



        public CSVZipEntryReader(ZipArchiveEntry entry, string zipFileName)
        {
            Entry = entry;
            // Produces, for example, "data.zip -> sub/file.csv", while FileName returns only the
            // entry's own name.
            DisplayFileName = zipFileName + " -> " + entry.FullName;
        }



        public override string DisplayFileName { get; }
        public ZipArchiveEntry Entry { get; }
        public override string FileName => Entry.Name;



        public override void Dispose()
        {
            currentStream?.Dispose();
        }
        /// <summary>
        /// Can be called again to restart. The previous stream is disposed, a new one is opened at
        /// the start of the entry, and the count goes back to zero.
        /// </summary>
        public override void Open(out long? progressMax)
        {
            progressMax = Entry.Length;
            currentProgress = 0;

            currentStream?.Dispose();
            currentStream = new StreamReader(Entry.Open(), Encoding.GetEncoding(1252), true);
        }
        public override List<string> ReadNextLine(out long? progressValue)
        {
            var line = CSVUtility.ReadNextCSVLine(currentStream, CSVUtility.DefaultSeparator);
            if (line != null)
            {
                // Counts each cell plus one separator, then one more for the line end. Cells "ab"
                // and "c" give 3 + 2 + 1 = 6. Quotes, multibyte characters and a two-character
                // line end are not counted, so the estimate can fall behind the real position.
                foreach (var cell in line)
                    currentProgress += ((cell.Length + 1));
                currentProgress++;
            }
            else
                currentProgress = Entry.Length;

            progressValue = currentProgress;
            return line;
        }
    }
}

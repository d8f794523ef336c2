/*
 * Reads CSV lines from a seekable stream, decoded as Windows-1252 unless a byte order mark says
 * otherwise. Progress is reported as the position in the underlying stream. The reader takes over
 * the stream and disposes it with itself.
 */
using de.BrileTia.Core.IO;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace de.BrileTia.PIM.Editor.VerkauferdatenImport.IO
{
    class CSVStreamReader : CSVReader
    {
        private StreamReader reader = null;



        public CSVStreamReader(Stream stream, string fileName)
        {

            // Passing true lets a UTF-8 or UTF-16 byte order mark override the 1252 default.
            reader = new StreamReader(stream, Encoding.GetEncoding(1252), true);
            // FileName keeps only the name part, so "C:\in\data.csv" gives "data.csv", while
            // DisplayFileName keeps the full string.
            FileName = Path.GetFileName(fileName);
            DisplayFileName = fileName;
        }

        public override string DisplayFileName { get; }
        public override string FileName { get; }

        public override void Dispose()
        {
            reader?.Dispose();
            // After Dispose the reader is null, so Open and ReadNextLine must not be called again.
            reader = null;
        }
        public override void Open(out long? progressMax)
        {

            // Requires a stream that supports Length and Position.
            progressMax = reader.BaseStream.Length;
            reader.BaseStream.Position = 0;
            // Without discarding, characters buffered before the rewind would still be returned
            // first.
            reader.DiscardBufferedData();
        }
        public override List<string> ReadNextLine(out long? progressValue)
        {
            var line = CSVUtility.ReadNextCSVLine(reader, CSVUtility.DefaultSeparator);
            // The position includes data the reader has buffered ahead, so progress grows in
            // buffer-sized steps rather than line by line.
            progressValue = reader.BaseStream.Position;
            return line;
        }
    }
}

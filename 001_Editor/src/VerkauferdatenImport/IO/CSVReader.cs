/*
 * Common contract for reading CSV lines from a source. Open restarts reading and reports a
 * progress maximum. ReadNextLine then returns the cells of one line together with a progress value
 * on the same scale.
 */
using de.BrileTia.Core.IO;
using System;
using System.Collections.Generic;

namespace de.BrileTia.PIM.Editor.VerkauferdatenImport.IO
{
    abstract class CSVReader : IDisposable
    {
        public abstract string DisplayFileName { get; }
        public abstract string FileName { get; }



        public abstract void Dispose();
        /// <summary>
        /// Must be called before ReadNextLine. progressMax uses the same unit as the progress
        /// values returned later.
        /// </summary>
        public abstract void Open(out long? progressMax);
        public abstract List<string> ReadNextLine(out long? progressValue);
    }
}

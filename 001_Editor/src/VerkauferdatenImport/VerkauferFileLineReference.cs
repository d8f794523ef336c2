/*
 * Identifies one line of one imported file, for use as a key or in comparisons. Two references are
 * equal when their files compare equal under VerkauferFileBase.Equals and their line numbers
 * match. The hash code combines the same two values.
 */
using de.BrileTia.PIM.Editor.VerkauferdatenImport.DB;
using System;

namespace de.BrileTia.PIM.Editor.VerkauferdatenImport
{
    class VerkauferFileLineReference
    {
        public VerkauferFileLineReference(VerkauferFileBase file, int lineNumber)
        {
            File = file;
            Line = lineNumber;
        }



        public VerkauferFileBase File { get; }
        public int Line { get; }

        public override bool Equals(object obj)
        {
            if (!(obj is VerkauferFileLineReference other))
                return false;

            // File must be non-null, because it is dereferenced here on the other reference and in
            // GetHashCode on this one.
            if (other.File.Equals(File))
                return other.Line.Equals(Line);

            return false;
        }
        public override int GetHashCode()
        {
            // Overflow in the multiplication wraps in the default unchecked context, and the
            // result stays consistent with Equals.
            return File.GetHashCode() * 7 + Line.GetHashCode();
        }
    }
}

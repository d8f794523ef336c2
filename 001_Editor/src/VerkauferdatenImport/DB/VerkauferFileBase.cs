/*
 * Maps the VerkauferFile table, holding the file name and the row ID stored in the idVerkauferFile
 * column. Two instances are equal only when the base comparison holds and their file names match
 * exactly. The hash code combines the same two parts.
 */
using de.BrileTia.Core.Mapper;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Editor.VerkauferdatenImport.DB
{
    [TableName("VerkauferFile")]
    class VerkauferFileBase : IDObject
    {
        [Mappable("Filename")]
        public string FileName { get; set; }
        [Mappable("idVerkauferFile")]
        public override long ID { get; set; }



        /// <summary>
        /// The other object's FileName must be non-null, because it is dereferenced for the
        /// comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;

            if (!(obj is VerkauferFileBase file))
                return false;

            // String.Equals is ordinal and case-sensitive, so "a.csv" and "A.csv" count as
            // different files.
            return file.FileName.Equals(FileName);
        }
        public override int GetHashCode()
        {
            // Overflow wraps silently in C#'s default unchecked context. A null FileName throws
            // here.
            return base.GetHashCode() * 7 + FileName.GetHashCode();
        }
    }
}

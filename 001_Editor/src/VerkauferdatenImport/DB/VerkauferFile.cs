/*
 * Extends the VerkauferFile mapping with a row count column that is both read and updated.
 */
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Editor.VerkauferdatenImport.DB
{
    class VerkauferFile : VerkauferFileBase
    {
        [Mappable(Direction = MapDirection.SelectAndUpdate)]
        public long? NumberOfRows { get; set; }
    }
}

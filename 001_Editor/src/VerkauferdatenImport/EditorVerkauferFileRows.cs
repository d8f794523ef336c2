using de.BrileTia.Core.Mapper;
using de.BrileTia.PIM.Editor.VerkauferdatenImport.DB;

namespace de.BrileTia.PIM.Editor.VerkauferdatenImport {
    /// <summary>
    /// An extension of <see cref="VerkauferFileRow"/> with additional fields needed for the <see cref="ImportDialogWindow"/>.
    /// </summary>
    class EditorVerkauferFileRows : VerkauferFileRow {
        /// <summary>
        /// The amount of times this value was originally used (summed up, each file has its own calculated) for this set of uniques.
        /// </summary>
        [Mappable(Direction = MapDirection.One)]
        public int TotalUses { get; set; }
        /// <summary>
        /// Describes how many files claim this attribute. Only set it <see cref="TotalUses"/> is more than 0.
        /// </summary>
        [Mappable(Direction = MapDirection.One)]
        public int UsedInFiles { get; set; }
    }
}

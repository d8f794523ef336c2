using de.BrileTia.Core.UI;
using de.BrileTia.PIM.Editor.VerkauferdatenImport.DB;
using System.Collections.Generic;

namespace de.BrileTia.PIM.Editor.VerkauferdatenImport {
    /// <summary>
    /// Collects the line references of one attribute and the distinct files those lines come from.
    /// </summary>
    class FileReferenceCounter : NotifyBase {
        readonly List<VerkauferFileBase> fileReferences = new List<VerkauferFileBase>();
        readonly List<VerkauferFileLineReference> lineReferences = new List<VerkauferFileLineReference>();
        public int CountTotalReferences => lineReferences.Count;
        public int CountUniqueFilesReferences => fileReferences.Count;
        /// <summary>
        /// A list of <see cref="VerkauferFileBase"/>s from which the calculations of this attribute came from.
        /// </summary>
        public IEnumerable<VerkauferFileBase> FileReferences => fileReferences;
        /// <summary>
        /// A list of <see cref="VerkauferFileLineReference"/>s from which the calculations of this attribute came from.
        /// </summary>
        public IEnumerable<VerkauferFileLineReference> LineReferences => lineReferences;
        /// <summary>
        /// Both lists skip entries already present, so adding the same line twice changes no count.
        /// For example, three lines from two files give CountTotalReferences 3 and
        /// CountUniqueFilesReferences 2.
        /// </summary>
        public void AddReference(VerkauferFileLineReference fileRef) {
            if (!fileReferences.Contains(fileRef.File))
                fileReferences.Add(fileRef.File);
            if (!lineReferences.Contains(fileRef))
                lineReferences.Add(fileRef);
        }
        public void Clear() {
            fileReferences.Clear();
            lineReferences.Clear();
        }
    }
}

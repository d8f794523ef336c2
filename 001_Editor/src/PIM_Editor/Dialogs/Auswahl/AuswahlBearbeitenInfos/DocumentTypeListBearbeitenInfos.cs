/*
 * Describes the document-type list for the selection dialog. It wraps a new
 * DocumentTypeListEditViewModel, selects rows by ID, and shows two columns: the ID and the
 * designation text from BezeichnungString.
 */
using de.BrileTia.PIM.Editor.Stammdaten;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using System.Collections.Generic;

namespace de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos
{
    class DocumentTypeListBearbeitenInfos : ListBearbeitenInfos
    {
        public DocumentTypeListBearbeitenInfos() : base(new DocumentTypeListEditViewModel())
        {
        }

        public override string SelectedValuePath => nameof(DocumentType.ID);

        public override IEnumerable<AuswahlBaseColumnInfo> GetColumns() =>
            new[]
            {
                new AuswahlBaseColumnInfo(AppEx.AppFindString("id"), nameof(DocumentType.ID)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("designation"), nameof(DocumentType.BezeichnungString)),
            };
    }
}

/*
 * Offers document types for selection in the AuswahlDialog, centered on its owner, and builds a
 * fresh DocumentTypeListBearbeitenInfos each time AuswahlInfos is read.
 */
using System.Windows;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    /// <summary>Wählt eine Dokumentart (DocumentTypeListBearbeitenInfos).</summary>
    class DocumentTypeAuswahlDialog : AuswahlDialog<DocumentType>
    {
        public DocumentTypeAuswahlDialog() : base(AppEx.AppFindString("selectDocumentType"), false, WindowStartupLocation.CenterOwner, true)
        {
        }

        public override AuswahlInfos AuswahlInfos => new DocumentTypeListBearbeitenInfos();
    }
}

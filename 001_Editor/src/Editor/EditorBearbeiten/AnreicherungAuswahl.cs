/*
 * A selection dialog that yields an AnreicherungResult, is titled "Anreicherung" and opens
 * centered on its owner; each read of AuswahlInfos creates new AnreicherungAuswahlInfos.
 */
using de.BrileTia.Infoman.Helper;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos;
using de.BrileTia.PIM.Objects.Anreicherung;
using de.BrileTia.UI;
using System.Windows;

namespace de.BrileTia.PIM.Editor
{
    class AnreicherungAuswahl : AuswahlDialog<AnreicherungResult>
    {
        public AnreicherungAuswahl() :
        base("Anreicherung", false, WindowStartupLocation.CenterOwner, true)
        { }

        public override AuswahlInfos AuswahlInfos => new AnreicherungAuswahlInfos();
    }
}

/*
 * Offers suppliers for selection in the AuswahlDialog, centered on its owner. The blacklist is
 * kept and handed to a new LieferantListAuswahlInfo each time AuswahlInfos is read, and the
 * parameterless constructor passes null.
 */
using System.Collections.Generic;
using System.Windows;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    /// <summary>Wählt einen Lieferanten (LieferantListAuswahlInfo); die Lieferanten der Blacklist werden nicht angeboten.</summary>
    class LieferantAuswahlDialog : AuswahlDialog<Lieferant>
    {
        private readonly IEnumerable<long> blacklist;

        public LieferantAuswahlDialog() : this(null) { }

        public LieferantAuswahlDialog(IEnumerable<long> blacklist) : base(AppEx.AppFindString("selectSupplier"), false, WindowStartupLocation.CenterOwner, true)
        {
            this.blacklist = blacklist;
        }

        public override AuswahlInfos AuswahlInfos => new LieferantListAuswahlInfo(blacklist);
    }
}

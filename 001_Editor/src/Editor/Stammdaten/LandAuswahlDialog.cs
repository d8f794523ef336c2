/*
 * Offers languages (Land) for selection in the AuswahlDialog, and the stored blacklist goes to a
 * new LandListBearbeitenInfos on each read of AuswahlInfos; the parameterless constructor passes
 * null.
 */
using System.Collections.Generic;
using System.Windows;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    class LandAuswahlDialog : AuswahlDialog<Land>
    {
        private readonly IEnumerable<long> blacklist;

        public LandAuswahlDialog() : this(null) { }

        public LandAuswahlDialog(IEnumerable<long> blacklist) : base(AppEx.AppFindString("selectLanguage"), false, WindowStartupLocation.CenterOwner, true)
        {
            this.blacklist = blacklist;
        }

        public override AuswahlInfos AuswahlInfos => new LandListBearbeitenInfos(blacklist);
    }
}

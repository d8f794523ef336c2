/*
 * Opens a selection dialog for ArtikelVariation objects, titled with the app string "variation"
 * and centered on its owner window. The optional list of IDs is stored and passed to every
 * ArtikelVariationAuswahlInfo the dialog creates.
 */
using System.Collections.Generic;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using System.Windows;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    class ArtikelVariationAuswahlDialog : AuswahlDialog<ArtikelVariation>
    {
        /// <summary>
        /// May be null, which is what the parameterless constructor passes.
        /// </summary>
        private IEnumerable<long> blacklist;



        public ArtikelVariationAuswahlDialog() : this(null) { }
        public ArtikelVariationAuswahlDialog(IEnumerable<long> blacklist) : base(AppEx.AppFindString("variation"), false, WindowStartupLocation.CenterOwner, true)
        {
            this.blacklist = blacklist;
        }



        /// <summary>
        /// Creates a new info object on each read, and all of them share the same blacklist
        /// reference.
        /// </summary>
        public override AuswahlInfos AuswahlInfos => new ArtikelVariationAuswahlInfo(blacklist);
    }
}

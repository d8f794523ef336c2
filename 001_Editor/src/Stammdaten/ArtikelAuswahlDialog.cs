/*
 * Opens a selection dialog for Artikel objects, titled with the app string "selectProduct" and
 * centered on its owner window. The optional list of IDs is stored and handed to every
 * ArtikelListAuswahlInfo the dialog asks for.
 */
using System.Collections.Generic;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using System.Windows;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    class ArtikelAuswahlDialog : AuswahlDialog<Artikel>
    {
        /// <summary>
        /// May be null, which is what the parameterless constructor passes.
        /// </summary>
        private readonly IEnumerable<long> blacklist;



        public ArtikelAuswahlDialog() : this(null) { }
        public ArtikelAuswahlDialog(IEnumerable<long> blacklist) : base(AppEx.AppFindString("selectProduct"), false, WindowStartupLocation.CenterOwner, true)
        {
            this.blacklist = blacklist;
        }



        /// <summary>
        /// Builds a new info object on every read, and each one shares the same blacklist
        /// reference.
        /// </summary>
        public override AuswahlInfos AuswahlInfos => new ArtikelListAuswahlInfo(blacklist);
    }
}

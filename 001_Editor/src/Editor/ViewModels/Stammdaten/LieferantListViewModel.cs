/*
 * Binds the generic supplier list to the Lieferant type and passes the IDs to exclude straight to
 * the base constructor.
 */
using de.BrileTia.PIM.Objects;
using System.Collections.Generic;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    class LieferantListViewModel : LieferantListViewModel<Lieferant>
    {
        #region Constructors

        public LieferantListViewModel(IEnumerable<long> blacklistIDs) : base(blacklistIDs) { }

        #endregion //Constructors
    }
}

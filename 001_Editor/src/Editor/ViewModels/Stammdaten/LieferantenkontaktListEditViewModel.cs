/*
 * Edits the contacts of one supplier. The list is filtered to that supplier and, optionally, to a
 * single category. New contacts are created in a dialog and stamped with the supplier's ID.
 * Editing opens the same dialog on a copy and reports whether the user confirmed it.
 */
using de.BrileTia.Core.Extensions;
using de.BrileTia.Core.UI;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.MySql.SQL.Builder.Extensions;
using de.BrileTia.PIM.Objects;
using MySqlConnector;
using System.Windows;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    class LieferantenkontaktListEditViewModel : ListEditViewModel<Lieferantenkontakt, long>
    {
        #region Fields

        Kontaktkategorie? _KategorieFilter;

        #endregion //Fields

        #region Constructors

        public LieferantenkontaktListEditViewModel(Lieferant lief)
        {
            Lieferant = lief;
        }

        #endregion //Constructors

        #region Properties

        public Kontaktkategorie? KategorieFilter {
            get {
                return _KategorieFilter;
            }
            set {
                _KategorieFilter = value;
                RaisePropertyChanged(nameof(KategorieFilter));
                // Clearing Items drops the list built under the previous filter.
                Items = null;
            }
        }

        public Lieferant Lieferant { get; private set; }

        #endregion //Properties

        #region Methods

        protected override IWhereBuilder GetAdditionalWhere()
        {
            // The supplier filter is combined with whatever condition the base class adds.
            AndWhere aw = new AndWhere() {
                FieldValueComparer.FromMappableObject<Lieferantenkontakt>(nameof(Lieferantenkontakt.LieferantID), Operator.Equals, Lieferant.ID),
                base.GetAdditionalWhere()
            };
            // A null filter adds no condition, so contacts of every category are listed.
            if (KategorieFilter != null) {
                aw.Add(FieldValueComparer.FromMappableObject<Lieferantenkontakt>(nameof(Lieferantenkontakt.Kategorie), Operator.Equals, KategorieFilter));
            }
            return aw;
        }

        /// <summary>
        /// Returns null when the dialog is cancelled. The transaction parameter is not used here.
        /// </summary>
        protected override Lieferantenkontakt GetNewAddItem(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            var mod = new KontaktErstellenBearbeiten();
            if (mod.ShowDialog() == true) {
                // The supplier ID is set after the dialog, so the dialog never has to know the
                // supplier.
                mod.Kontakt.LieferantID = Lieferant.ID;
                return mod.Kontakt;
            }
            return null;
        }

        protected override bool ModifyItem(Lieferantenkontakt copy)
        {
            var mod = new KontaktErstellenBearbeiten(copy);
            // True only when the dialog is confirmed; a cancel or close returns false.
            return mod.ShowDialog() == true;
        }

        #endregion //Methods
    }
}

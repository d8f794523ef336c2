/*
 * Finds article variations sharing an SKU, optionally restricted to one supplier chosen through a
 * selection dialog. Changing the supplier clears the loaded Items, and the next select adds a
 * condition on the article's LieferantID to the base duplicate query.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.UI;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Editor.Info;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    class DuplicatSKUFinderViewModel : DuplicatFinderViewModel
    {
        private RelayICommand _ClearLieferantCommand;
        private Lieferant _Lieferant;
        private RelayICommand _SelectLieferantCommand;

        public ICommand ClearLieferantCommand
        {
            get
            {
                if (this._ClearLieferantCommand == null)
                    this._ClearLieferantCommand = new RelayICommand(p => Lieferant != null, delegate (object p)
                {
                    Lieferant = null;
                }
                    );
                return this._ClearLieferantCommand;
            }
        }

        public Lieferant Lieferant { get => _Lieferant;
            set
            {
                _Lieferant = value;
                this.RaisePropertyChanged();
                // Dropping Items on every change keeps rows for the previous supplier from staying
                // on screen.
                this.Items = null;
            }
        }

        public ICommand SelectLieferantCommand
        {
            get
            {
                if (this._SelectLieferantCommand == null)
                    this._SelectLieferantCommand = new RelayICommand(delegate (object p)
                {
                    LieferantAuswahlDialog lieferantAuswahlDialog = new LieferantAuswahlDialog();
                    // A null or false dialog result keeps the current supplier.
                    if (lieferantAuswahlDialog.ShowDialog().GetValueOrDefault())
                    {
                        Lieferant = lieferantAuswahlDialog.SelectedItem;
                    }
                });
                return this._SelectLieferantCommand;
            }
        }

        internal override string GroupByPropertyName
        {
            get
            {
                return nameof(ArtikelVariation.SKU);
            }
        }

        protected override SelectBuilder GetSelelectBuilder()
        {
            // The base builder already holds the duplicate join, and the supplier condition is
            // combined with its Where through an AndWhere. The duplicate count in the subquery
            // stays across all suppliers. For example, if SKU X has one variation under supplier 1
            // and one under supplier 2, filtering by supplier 1 still lists that supplier's row.
            SelectBuilder sb = base.GetSelelectBuilder();
            if (Lieferant != null)
            {
                sb.Where = new AndWhere() { sb.Where, FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.LieferantID), Operator.Equal, Lieferant.ID, true) };
            }
            return sb;
        }
    }
}

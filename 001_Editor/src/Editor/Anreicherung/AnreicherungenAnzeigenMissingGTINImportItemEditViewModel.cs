/*
 * Backs the editing of one ImportItem, whose Merkmal entries, article and supplier can be cleared,
 * edited or chosen from dialogs. Merkmal commands receive the Merkmal as their command parameter,
 * while the product and supplier commands change Item.Artikel and Item.Lieferant in place.
 * Choosing or clearing an article also drops the supplier. Choosing or editing a supplier is
 * enabled only while Artikel.ID is 0. Each command is created on first access and then reused.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.UI;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Editor.Stammdaten;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI.Dialogs;
using System.Collections.Generic;

namespace de.BrileTia.PIM.Editor.Anreicherung
{
    class AnreicherungenAnzeigenMissingGTINImportItemEditViewModel
    {
        RelayICommand<Merkmal> _ClearMerkmalCommand;
        RelayICommand _ClearProductCommand;
        RelayICommand _ClearSupplierCommand;
        RelayICommand<Merkmal> _EditMerkmalCommand;
        RelayICommand _EditSupplierCommand;
        RelayICommand<Merkmal> _SelectMerkmalCommand;
        RelayICommand _SelectProductCommand;
        RelayICommand _SelectSupplierCommand;

        /// <summary>
        /// Item must be non-null, because the enable checks of the supplier commands dereference it
        /// directly.
        /// </summary>
        public AnreicherungenAnzeigenMissingGTINImportItemEditViewModel(ImportItem item)
        {
            Item = item;
        }



        public System.Windows.Input.ICommand ClearMerkmalCommand
        {
            get
            {
                if (_ClearMerkmalCommand == null)
                {
                    _ClearMerkmalCommand = new RelayICommand<Merkmal>(
                        p => p != null,
                        p =>
                        {
                            // MerkmalTypeID is saved before ClearProperties and restored
                            // afterwards, so the cleared Merkmal keeps its type.
                            // SelectMerkmalCommand requires a nonzero type ID, so it stays usable.
                            var id = p.MerkmalTypeID;
                            p.ClearProperties();
                            p.MerkmalTypeID = id;
                        });
                }
                return _ClearMerkmalCommand;
            }
        }

        public System.Windows.Input.ICommand ClearProductCommand
        {
            get
            {
                if(_ClearProductCommand == null)
                {
                    _ClearProductCommand = new RelayICommand(
                        p =>
                        {
                            // Lieferant is cleared along with the article, matching
                            // SelectProductCommand, which also resets it after a new article is
                            // picked.
                            Item.Artikel = null;
                            Item.Lieferant = null;
                        });
                }
                return _ClearProductCommand;
            }
        }

        public System.Windows.Input.ICommand ClearSupplierCommand
        {
            get
            {
                if(_ClearSupplierCommand == null)
                {
                    _ClearSupplierCommand = new RelayICommand(
                        p => Item.Lieferant.ID != 0,
                        p =>
                        {
                            Item.Lieferant = null;
                        });
                }
                return _ClearSupplierCommand;
            }
        }

        public System.Windows.Input.ICommand EditMerkmalCommand
        {
            get
            {
                if (_EditMerkmalCommand == null)
                {
                    _EditMerkmalCommand = new RelayICommand<Merkmal>(
                        p => p != null && p.ID == 0,
                        p =>
                        {
                            string sname;
                            string name;
                            var res = MerkmalEditDialog.ShowDialog(p.ShortCutIM32, p.LocalizedName, out sname, out name, null);
                            if (res)
                            {
                                p.ShortCutIM32 = sname;
                                p.NonLocalizedName = name;
                            }
                        });
                }
                return _EditMerkmalCommand;
            }
        }

        public System.Windows.Input.ICommand EditSupplierCommand
        {
            get
            {
                if(_EditSupplierCommand == null)
                {
                    _EditSupplierCommand = new RelayICommand(
                        p => Item.Artikel.ID == 0 && Item.Lieferant.ID == 0,
                        p =>
                        {
                            string sname;
                            string name;
                            // The same MerkmalEditDialog edits the supplier's ShortCutIM32 and
                            // Description, and the fields are written back only when it returns
                            // true.
                            var res = MerkmalEditDialog.ShowDialog(Item.Lieferant.ShortCutIM32, Item.Lieferant.Description, out sname, out name, null);
                            if (res)
                            {
                                Item.Lieferant.ShortCutIM32 = sname;
                                Item.Lieferant.Description = name;
                            }
                        });
                }
                return _EditSupplierCommand;
            }
        }


        /// <summary>
        /// The product and supplier commands read and change this instance, while the Merkmal
        /// commands act on their parameter instead.
        /// </summary>
        public ImportItem Item { get; }

        public System.Windows.Input.ICommand SelectMerkmalCommand
        {
            get
            {
                if (_SelectMerkmalCommand == null)
                {
                    _SelectMerkmalCommand = new RelayICommand<Merkmal>(
                        p => p != null && p.MerkmalTypeID != 0,
                        p =>
                        {
                            // The dialog is opened for the Merkmal's type, which is why the
                            // command needs a nonzero MerkmalTypeID.
                            var dlg = new Stammdaten.MerkmalAuswahlDialog(p.MerkmalTypeID);
                            var res = dlg.ShowDialog();
                            if (!res.GetValueOrDefault())
                                return;
                            // The selection is applied to p through UpdateProperties, and p itself
                            // is not replaced.
                            p.UpdateProperties(dlg.SelectedItem);
                        });
                }
                return _SelectMerkmalCommand;
            }
        }

        public System.Windows.Input.ICommand SelectProductCommand
        {
            get
            {
                if(_SelectProductCommand == null)
                {
                    _SelectProductCommand = new RelayICommand(
                        p =>
                        {
                            var dlg = new ArtikelAuswahlDialog();
                            var res = dlg.ShowDialog();
                            if (!res.GetValueOrDefault())
                                return;
                            // A new article invalidates the earlier supplier choice, so Lieferant
                            // is cleared. A cancelled dialog leaves both untouched.
                            Item.Artikel = dlg.SelectedItem;
                            Item.Lieferant = null;
                        });
                }
                return _SelectProductCommand;
            }
        }

        public System.Windows.Input.ICommand SelectSupplierCommand
        {
            get
            {
                if(_SelectSupplierCommand == null)
                {
                    _SelectSupplierCommand = new RelayICommand(
                        p => Item.Artikel.ID == 0,
                        p =>
                        {
                            var dlg = new LieferantAuswahlDialog();
                            var res = dlg.ShowDialog();
                            if (!res.GetValueOrDefault())
                                return;
                            Item.Lieferant = dlg.SelectedItem;
                        });
                }
                return _SelectSupplierCommand;
            }
        }
    }
}

/*
 * Backs a dialog that edits a Document: it listens to the document's property changes to decide
 * whether OK may be pressed, and offers two lazily created commands that set or clear the document
 * type id together with its display name. The constructor subscribes first and then runs the
 * handler once by hand, so OkIsEnabled is correct before any property changes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.UI;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    class DocumentEditViewModel : NotifyBase
    {
        private RelayICommand _ClearTypeCommand;

        private bool _OkIsEnabled;

        private RelayICommand _SelectTypeCommand;

        public DocumentEditViewModel(Document doc)
        {
            Document = doc;
            Document.PropertyChanged += Document_PropertyChanged;
            // The handler ignores its arguments, so null event args are fine here; without this
            // call OkIsEnabled would keep its default false until the document first raises a
            // change.
            Document_PropertyChanged(this, null);
        }

        public ICommand ClearTypeCommand
        {
            get
            {
                // Created on first read and cached, so every binding gets the same instance. It
                // can run only while DokumentType holds a value, and it clears id and name
                // together so they never disagree.
                if (this._ClearTypeCommand == null)
                    this._ClearTypeCommand = new RelayICommand(p => this.Document.DokumentType.HasValue, delegate(object p)
                {
                    this.Document.DokumentType = null;
                    this.Document.TypeNameString = null;
                }
                    );
                return this._ClearTypeCommand;
            }
        }

        public Document Document { get; }

        public bool OkIsEnabled
        {
            get => this._OkIsEnabled;
            set
            {
                // Raises the notification on every set, even when the value is unchanged.
                this._OkIsEnabled = value;
                base.RaisePropertyChanged("OkIsEnabled");
            }
        }

        public ICommand SelectTypeCommand
        {
            get
            {
                if (this._SelectTypeCommand == null)
                    this._SelectTypeCommand = new RelayICommand(delegate(object p)
                {
                    DocumentTypeAuswahlDialog otdAuswahlDialog = new DocumentTypeAuswahlDialog();
                    // GetValueOrDefault treats a null result like false, so cancelling or closing
                    // the dialog leaves the document untouched.
                    if (otdAuswahlDialog.ShowDialog().GetValueOrDefault())
                    {
                        this.Document.DokumentType = otdAuswahlDialog.SelectedItem.ID;
                        this.Document.TypeNameString = otdAuswahlDialog.SelectedItem.BezeichnungString;
                    }
                });
                return this._SelectTypeCommand;
            }
        }

        private void Document_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Recomputed on any document property change, whatever its name: OK is enabled only
            // for a non-empty Bezeichnung, so both null and an empty string disable it.
            this.OkIsEnabled = !string.IsNullOrEmpty(this.Document.Bezeichnung);
        }
    }
}

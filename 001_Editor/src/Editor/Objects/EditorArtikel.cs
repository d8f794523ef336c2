/*
 * Wraps an article for the editor with lazily created view models for descriptions, care notes and
 * characteristics, plus sort proxies and a selection flag. The five characteristic properties are
 * looked up by type in MerkmaleViewModel. Their change notifications are raised when that model
 * finishes loading, when its Items collection changes after that, and when any of the three view
 * models is replaced. GenerateRating extends the base completeness score with one point per filled
 * characteristic.
 */
using de.BrileTia.Controls.Shared;
using de.BrileTia.Core;
using de.BrileTia.Core.Text;
using de.BrileTia.Infoman.DBA;
using de.BrileTia.PIM.Editor.Stammdaten;
using de.BrileTia.PIM.Objects;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;

namespace de.BrileTia.PIM.Editor.Objects
{
    class EditorArtikel : Artikel, ISelectableIDObject
    {
        private StringListEditViewModel _Beschreibungen;

        private bool _IsSelected;

        private ArtikelMerkmalMerkmalListEditViewModel<ArtikelMerkmal, EditorArtikel> _MerkmaleViewModel;

        private StringListEditViewModel _Pfelgehinweise;

        private SelectMerkmalCommand<ArtikelMerkmal, EditorArtikel> _SelectMerkmalCommand;

        private MerkmalSortProxy<ArtikelMerkmal, EditorArtikel> _SortProxy;

        private AdvancedStringComparerProxy _SortProxyAlternativName;

        private AdvancedStringComparerProxy _SortProxyName;

        private AdvancedStringComparerProxy _SortProxyZusatztext;

        public StringListEditViewModel Beschreibungen
        {
            get
            {
                // Created on first read from BeschreibungStringID; when the main description
                // changes in the list, it is written back to BeschreibungString.
                if (_Beschreibungen == null)
                {
                    _Beschreibungen = new StringListEditViewModel(BeschreibungStringID);
                    _Beschreibungen.HauptbeschreibungChangedEvent += (s, e) => BeschreibungString = e;
                }
                return _Beschreibungen;
            }
            // An assigned model is stored as given and gets no main-description handler here.
            set
            {
                _Beschreibungen = value;
                RaiseMerkmaleChanedEvents();
            }
        }

        /// <summary>
        /// Reads the characteristic of type BESONDERHEIT, not a type named after the property.
        /// </summary>
        public Merkmal Hauptgruppe
        {
            get
            {
                return MerkmaleViewModel.FindMerkmalByType(MERKMALTYPE.BESONDERHEIT);
            }
        }

        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                _IsSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        public Merkmal Merkmal3
        {
            get
            {
                return MerkmaleViewModel.FindMerkmalByType(MERKMALTYPE.MERKMAL3);
            }
        }

        public Merkmal Merkmal4
        {
            get
            {
                return MerkmaleViewModel.FindMerkmalByType(MERKMALTYPE.MERKMAL4);
            }
        }

        public Merkmal Merkmal5
        {
            get
            {
                return MerkmaleViewModel.FindMerkmalByType(MERKMALTYPE.MERKMAL5);
            }
        }

        public ArtikelMerkmalMerkmalListEditViewModel<ArtikelMerkmal, EditorArtikel> MerkmaleViewModel
        {
            get
            {
                // The loaded handler is attached only when the model is created here; it raises
                // the characteristic notifications and starts listening for Items changes.
                if (_MerkmaleViewModel == null)
                {
                    _MerkmaleViewModel = new ArtikelMerkmalMerkmalListEditViewModel<ArtikelMerkmal, EditorArtikel>(this);
                    _MerkmaleViewModel.LoadedEvent += MerkmaleViewModel_LoadedEvent;
                }
                return _MerkmaleViewModel;
            }
            set
            {
                _MerkmaleViewModel = value;
                RaisePropertyChanged("MerkmaleViewModel");
                RaiseMerkmaleChanedEvents();
            }
        }

        public StringListEditViewModel Pfelgehinweise
        {
            get
            {
                // Stays null while PflegeStringID has no value, so bindings must handle a missing
                // care-note list.
                if (_Pfelgehinweise == null && PflegeStringID.HasValue)
                {
                    _Pfelgehinweise = new StringListEditViewModel(PflegeStringID.Value);
                }
                return _Pfelgehinweise;
            }
            set
            {
                _Pfelgehinweise = value;
                RaiseMerkmaleChanedEvents();
            }
        }

        public override long? PflegeStringID
        {
            get
            {
                return base.PflegeStringID;
            }
            // Dropping the cached list makes the next read build one for the new ID, or return
            // null if the ID was cleared.
            set
            {
                base.PflegeStringID = value;
                _Pfelgehinweise = null;
                RaisePropertyChanged(nameof(Pfelgehinweise));
            }
        }

        public ICommand SelectMerkmalCommand
        {
            get
            {
                if (_SelectMerkmalCommand == null)
                {
                    // Gets read and write access to MerkmaleViewModel and this article as owner.
                    // Writes go through the setter, so replacing the model raises the
                    // characteristic notifications.
                    _SelectMerkmalCommand = new SelectMerkmalCommand<ArtikelMerkmal, EditorArtikel>(() => MerkmaleViewModel, (o) => MerkmaleViewModel = o, () => this);
                }
                return _SelectMerkmalCommand;
            }
        }

        public MerkmalSortProxy<ArtikelMerkmal, EditorArtikel> SortProxy
        {
            get
            {
                // Reads MerkmaleViewModel through a delegate at each use, so it follows a model
                // that is replaced later.
                return _SortProxy ?? (_SortProxy = new MerkmalSortProxy<ArtikelMerkmal, EditorArtikel>(() => MerkmaleViewModel));
            }
        }

        public AdvancedStringComparerProxy SortProxyAlternativName
        {
            get
            {
                // The delegates read the text only when called, so these proxies reflect edits
                // without being recreated.
                return _SortProxyAlternativName ?? (_SortProxyAlternativName = new AdvancedStringComparerProxy(() => AlternativName));
            }
        }

        public AdvancedStringComparerProxy SortProxyName
        {
            get
            {
                return _SortProxyName ?? (_SortProxyName = new AdvancedStringComparerProxy(() => Name));
            }
        }

        public AdvancedStringComparerProxy SortProxyZusatztext
        {
            get
            {
                return _SortProxyZusatztext ?? (_SortProxyZusatztext = new AdvancedStringComparerProxy(() => Zusatztext));
            }
        }

        public Merkmal Warengruppe
        {
            get
            {
                return MerkmaleViewModel.FindMerkmalByType(MERKMALTYPE.WARENGRUPPENSCHLUESSEL);
            }
        }

        /// <summary>
        /// Adds five slots to max and one point per filled characteristic. For example, if the base
        /// yields 4 of 6 and only Hauptgruppe and Warengruppe are set, the result is 6 of 11.
        /// </summary>
        protected override void GenerateRating(ref int rating, ref int max)
        {
            base.GenerateRating(ref rating, ref max);

            max++;
            if (Hauptgruppe != null && !Hauptgruppe.IsEmpty)
                rating++;
            max++;
            if (Warengruppe != null && !Warengruppe.IsEmpty)
                rating++;
            max++;
            if (Merkmal3 != null && !Merkmal3.IsEmpty)
                rating++;
            max++;
            if (Merkmal4 != null && !Merkmal4.IsEmpty)
                rating++;
            max++;
            if (Merkmal5 != null && !Merkmal5.IsEmpty)
                rating++;
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaiseMerkmaleChanedEvents();
        }

        private void MerkmaleViewModel_LoadedEvent(object sender, EventArgs e)
        {
            RaiseMerkmaleChanedEvents();
            // Subscribed after loading, so later adds and removals refresh the five characteristic
            // properties.
            MerkmaleViewModel.Items.CollectionChanged += Items_CollectionChanged;
        }

        /// <summary>
        /// Only sends notifications; the getters recompute the values when the view reads them.
        /// </summary>
        private void RaiseMerkmaleChanedEvents()
        {
            RaisePropertyChanged(nameof(Hauptgruppe));
            RaisePropertyChanged(nameof(Warengruppe));
            RaisePropertyChanged(nameof(Merkmal3));
            RaisePropertyChanged(nameof(Merkmal4));
            RaisePropertyChanged(nameof(Merkmal5));
        }
    }
}

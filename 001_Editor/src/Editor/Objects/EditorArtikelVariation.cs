/*
 * Wraps an article variation for the editor with a selection flag, a lazily created
 * characteristics model that supplies colour and size, and a picture model. Farbe and Groesse
 * notifications are raised when the characteristics model loads or is replaced. Changing GTIN
 * clears the picture list. GenerateRating adds colour, size and pictures to the base completeness
 * score.
 */
using de.BrileTia.Controls.Shared;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Infoman.DBA;
using de.BrileTia.PIM.Editor.Stammdaten;
using de.BrileTia.PIM.Objects;
using System;
using System.Windows.Input;

namespace de.BrileTia.PIM.Editor.Objects
{
    public class EditorArtikelVariation : ArtikelVariation, ISelectableIDObject
    {
        private bool _IsSelected;

        private ArtikelVariationsMerkmalMerkmalListEditViewModel _MerkmaleViewModel;

        private ArtikelVariationPictureViewModel _PictureViewModel;

        private SelectMerkmalCommand<VariationsMerkmal, EditorArtikelVariation> _SelectMerkmalCommand;

        private MerkmalSortProxy<VariationsMerkmal, EditorArtikelVariation> _SortProxy;

        public Merkmal Farbe
        {
            get
            {
                return MerkmaleViewModel.FindMerkmalByType(MERKMALTYPE.FARBE);
            }
        }

        public Merkmal Groesse
        {
            get
            {
                return MerkmaleViewModel.FindMerkmalByType(MERKMALTYPE.GROESSENSCHLUESSEL);
            }
        }

        public override long? GTIN
        {
            get
            {
                return base.GTIN;
            }
            set
            {
                // Clearing Items drops the pictures found for the old GTIN; reading
                // PictureViewModel here creates it if needed.
                base.GTIN = value;
                PictureViewModel.Items = null;
            }
        }

        public string GTINString
        {
            get
            {
                // Null is treated as 0 and the digits are left-padded to 13. For example, 12345
                // becomes 0000000012345 and null becomes thirteen zeros; longer numbers are not
                // cut.
                return (GTIN ?? 0).ToString().PadLeft(13, '0');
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

        public ArtikelVariationsMerkmalMerkmalListEditViewModel MerkmaleViewModel
        {
            get
            {
                // The loaded handler is attached only to a model created here.
                if (_MerkmaleViewModel == null)
                {
                    _MerkmaleViewModel = new ArtikelVariationsMerkmalMerkmalListEditViewModel(this);
                    _MerkmaleViewModel.LoadedEvent += MerkmaleViewModel_LoadedEvent;
                }
                return _MerkmaleViewModel;
            }
            set
            {
                // Calls the loaded handler directly, so Farbe and Groesse are read again for the
                // new model without waiting for it to load.
                _MerkmaleViewModel = value;
                RaisePropertyChanged("MerkmaleViewModel");
                MerkmaleViewModel_LoadedEvent(this, EventArgs.Empty);
            }
        }

        public ArtikelVariationPictureViewModel PictureViewModel
        {
            get
            {
                if (_PictureViewModel == null)
                {
                    _PictureViewModel = new ArtikelVariationPictureViewModel(this);
                }
                return _PictureViewModel;
            }
            set
            {
                _PictureViewModel = value;
                RaisePropertyChanged("PictureViewModel");
            }
        }

        public ICommand SelectMerkmalCommand
        {
            get
            {
                if (_SelectMerkmalCommand == null)
                {
                    _SelectMerkmalCommand = new SelectMerkmalCommand<VariationsMerkmal, EditorArtikelVariation>(() => MerkmaleViewModel, (o) => MerkmaleViewModel = null, () => this);
                }
                return _SelectMerkmalCommand;
            }
        }

        internal MerkmalSortProxy<VariationsMerkmal, EditorArtikelVariation> SortProxy
        {
            get
            {
                // Reads MerkmaleViewModel through a delegate each time, so it follows a replaced
                // model.
                return _SortProxy ?? (_SortProxy = new MerkmalSortProxy<VariationsMerkmal, EditorArtikelVariation>(() => MerkmaleViewModel));
            }
        }

        /// <summary>
        /// Adds three slots. For example, a base score of 5 of 8, with colour set, no size and two
        /// pictures, gives 7 of 11.
        /// </summary>
        protected override void GenerateRating(ref int rating, ref int maxRating)
        {
            base.GenerateRating(ref rating, ref maxRating);
            maxRating++;
            if (Farbe != null && !Farbe.IsEmpty)
                rating++;
            maxRating++;
            if (Groesse != null && !Groesse.IsEmpty)
                rating++;
            maxRating++;
            // A null Items list counts as no pictures, as it is right after a GTIN change.
            if (PictureViewModel.Items != null && PictureViewModel.Items.Count > 0)
                rating++;
        }

        private void MerkmaleViewModel_LoadedEvent(object sender, EventArgs e)
        {
            RaisePropertyChanged("Farbe");
            RaisePropertyChanged("Groesse");
        }
    }
}

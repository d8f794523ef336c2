/*
 * Wraps one variation for editing, exposing it with a feature-list editor and a picture view model
 * created on first read. A GTIN change on the variation discards the picture view model, so the
 * next read rebuilds it from the current item.
 */
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.UI;
using de.BrileTia.PIM.Editor.Models.Artikel;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.PIM.Editor.Services;
using de.BrileTia.PIM.Objects;
using System.ComponentModel;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
	class ArtikelVariationBearbeitenViewModel : NotifyBase
	{
		private ArtikelVariationPictureViewModel _Pictures;

		public ArtikelVariationBearbeitenViewModel(EditorArtikelVariation var)
		{
			Item = var;
			Merkmale = new ArtikelMerkmalMerkmalListEditViewModel<VariationsMerkmal, ArtikelVariation>(Item);
			Item.PropertyChanged += Item_PropertyChanged;
		}

        public EditorArtikelVariation Item { get; }
		public ArtikelMerkmalMerkmalListEditViewModel<VariationsMerkmal, ArtikelVariation> Merkmale { get; }
		public ArtikelVariationPictureViewModel Pictures
		{
			get
			{
				if (_Pictures == null)
				{
					_Pictures = new ArtikelVariationPictureViewModel(Item);
				}
				return _Pictures;
			}
			private set
			{
				_Pictures = value;
				RaisePropertyChanged(nameof(Pictures));
			}
		}

		private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if(e.PropertyName == nameof(ArtikelVariation.GTIN))
			{
				// Nulling through the setter raises the change notice, and the getter's null check
				// then rebuilds the picture view model from the current item.
				Pictures = null;
			}
		}
	}
}

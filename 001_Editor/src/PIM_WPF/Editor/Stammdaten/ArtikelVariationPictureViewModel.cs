/*
 * Manages the picture list of one article variation, specialising the generic database picture
 * editor. It derives picture names from uploaded file names by stripping the variation's GTIN and
 * SKU codes. Disabled pictures are hidden unless the filter includes them. It also builds download
 * names and server URLs, and toggles a picture's enabled flag in a background transaction.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.UI;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using MySqlConnector;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    public class ArtikelVariationPictureViewModel : DBPictureEditListViewModel<VariationPicture, EditorArtikelVariation>
    {
        public ArtikelVariationPictureViewModel(EditorArtikelVariation var) : base(var) { }

        private bool _FilterIncludeDisabled = false;
        public bool FilterIncludeDisabled
        {
            get => _FilterIncludeDisabled;
            set
            {
                _FilterIncludeDisabled = value;
                RaisePropertyChanged(nameof(FilterIncludeDisabled));
                // Clearing Items discards the loaded list, so the next load uses the where clause
                // from GetAdditionalWhere with the new filter value.
                Items = null;
            }
        }

        protected override string GenerateNameFromFileName(string file, out bool isMainFile)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            // Each code is removed with its trailing underscore first and then on its own. For
            // example, with SKU "X1", the file "X1_front.jpg" yields "front".
            if (!string.IsNullOrWhiteSpace(ParentElement.GTINString)) name = name.Replace(ParentElement.GTINString + "_", "").Replace(ParentElement.GTINString, "");
            if (!string.IsNullOrWhiteSpace(ParentElement.SKU)) name = name.Replace(ParentElement.SKU + "_", "").Replace(ParentElement.SKU, "");
            if (!string.IsNullOrWhiteSpace(ParentElement.SKU2)) name = name.Replace(ParentElement.SKU2 + "_", "").Replace(ParentElement.SKU2, "");
            // An empty remainder means the file was named only by the codes, for example "X1.jpg",
            // and it is flagged as the main picture.
            isMainFile = string.IsNullOrWhiteSpace(name);
            return name;
        }

        protected override IWhereBuilder GetAdditionalWhere()
        {
            // Wraps the base condition so that the enabled check is ANDed onto it rather than
            // replacing it.
            AndWhere filter = new AndWhere(base.GetAdditionalWhere());
            if (!FilterIncludeDisabled) filter.Add(FieldValueComparer.FromMappableObject<VariationPicture>(nameof(VariationPicture.IsEnabled), Operator.Equals, true));
            return filter;
        }

        protected override string GetDownloadName(Container container)
        {
            StringBuilder builder = new StringBuilder();

            // The prefix is taken from GTIN, then SKU, then SKU2; with none of them set, no
            // download name is given. For example, SKU "X1" and picture name "front" give
            // "X1_front", and an unnamed picture gives just "X1".
            if (ParentElement.GTIN.HasValue)
            {
                builder.Append(ParentElement.GTINString);
            }
            else if(!string.IsNullOrWhiteSpace(ParentElement.SKU))
            {
                builder.Append(ParentElement.SKU);
            }
            else if (!string.IsNullOrWhiteSpace(ParentElement.SKU2))
            {
                builder.Append(ParentElement.SKU2);
            }
            else
            {
                return null;
            }

            if (!string.IsNullOrWhiteSpace(container.Picture.Name))
            {
                builder.Append('_');
                builder.Append(container.Picture.Name);
            }

            return builder.ToString();
        }

        protected override string GetURL(string pimServerURL, DBPictureEditListViewModel<VariationPicture, EditorArtikelVariation>.Container pic)
        {
            // The picture is addressed by its image ID as a query parameter on the server's
            // picture API.
            return pimServerURL + "/api/v1/Picture?file="+pic.ImageIDString;
        }

        private RelayICommand<DBPictureEditListViewModel<VariationPicture, EditorArtikelVariation>.Container> _TogglePictureIsEnabledCommand;
        public override ICommand TogglePictureIsEnabledCommand => _TogglePictureIsEnabledCommand ?? (_TogglePictureIsEnabledCommand = new RelayICommand<DBPictureEditListViewModel<VariationPicture, EditorArtikelVariation>.Container>(
            p => p != null,
            p =>
            {
                // IsLoading is raised before the background work and cleared at its end, after
                // either success or failure.
                IsLoading = true;
                Task.Run(() =>
                {
                    // The flag is flipped before saving so UpdateItem stores the new state. If the
                    // transaction fails, the catch flips it back so the item matches what is
                    // stored.
                    p.IsEnabled = !p.IsEnabled;
                    try
                    {
                        Data.MySqlHandler.SqlUseTransaction(ctpair => UpdateItem(null, p, ctpair));
                    }
                    catch (Exception ex)
                    {
                        p.IsEnabled = !p.IsEnabled;
                        MetroMessageBox.Show(ex.ToDetailedString(), AppEx.AppFindString("error"), MetroMessageBoxButton.OK);
                    }
                    IsLoading = false;
                });
            }));
    }

    /// <summary>
    /// An empty, non-generic subclass that gives the nested generic Container type a plain type
    /// name.
    /// </summary>
    public class DBPictureEditListViewModelDesignTimeContainerRelay : DBPictureEditListViewModel<VariationPicture, EditorArtikelVariation>.Container { }
}

/*
 * Decides which variations a feature edit applies to. Without the series feature, only the edited
 * variation is returned. Otherwise the variations related through its series are loaded; if there
 * are several, the user is asked whether to change all of them. The question is raised through the
 * dispatcher when one is given, so it can be shown from a worker thread.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.UI;
using de.BrileTia.Data;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using MySqlConnector;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    public class ArtikelVariationsMerkmalMerkmalListEditViewModel
        : ArtikelMerkmalMerkmalListEditViewModel<VariationsMerkmal, EditorArtikelVariation>
    {
        public ArtikelVariationsMerkmalMerkmalListEditViewModel(EditorArtikelVariation var) : base(var) { }

        protected override IEnumerable<EditorArtikelVariation> GetSelectMerkmalItemsList(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair, Dispatcher dispatcher)
        {
            if (!App.Features.SeriesFeatures) return IDObject.ToOneElementArray();

            List<EditorArtikelVariation> selectedSeriesItems = ArtikelVariationHelper.GetRelatedSeriesItems<EditorArtikelVariation>(IDObject, ctpair);
            // A list of zero or one related items is returned as it is, without asking.
            if (selectedSeriesItems.Count <= 1) return selectedSeriesItems;

            // A true result means the user did not answer Yes, so only the current variation is
            // changed.
            if ((dispatcher == null) ? AskIfAllVariations() : dispatcher.Invoke(() => AskIfAllVariations()))
            {
                //Nur einziger Artikel soll geändert werden
                return IDObject.ToOneElementArray(); 
            }
            else
            {
                //Auch ander Artikel aus der Variation sollen geändert werden
                return selectedSeriesItems;
            }
        }

        /// <summary>
        /// Returns true for No or any result other than Yes, and false only for Yes.
        /// </summary>
        bool AskIfAllVariations()
        {
            return MetroMessageBox.Show(
                AppEx.AppFindString("changeXVariationsOfSeriesQuestion"),
                AppEx.AppFindString("series"),
                MetroMessageBoxButton.YesNo) != MessageBoxResult.Yes;
        }
    }
}

/*
 * Specialises the merge command for Artikel records, whose Merkmal links are kept in
 * ArtikelMerkmal rows.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.UI;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Editor.Stammdaten;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using MySqlConnector;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace de.BrileTia.PIM.Editor
{
    class MergeArtikelCommand<T>
        : MergeCommandBase<T, ArtikelMerkmal>
        where T : Artikel
    {
        #region Constructors

        public MergeArtikelCommand(
            Action<bool> setIsLoading,
            Action<ObservableCollection<T>> setItems,
            Func<ObservableCollection<T>> getItems
            ) : base(setIsLoading, setItems, getItems)
        {
        }

        #endregion

        #region Methods

        protected override void AdditionalMerge(T source, T target, ITransactionCommandExecutor<MySqlConnection,MySqlCommand,MySqlDataReader,MySqlTransaction> ctpair)
        {
            base.AdditionalMerge(source, target, ctpair);
            // Moves every ArtikelVariation row of the source to the target inside the merge
            // transaction, before the base class deletes the source article.
            ctpair.ExecuteNonQuery(new de.BrileTia.Data.SQL.Builder.UpdateBuilder()
            {
                SetList = KeyValuePair.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.IDArtikel), target.ID),
                TableName = TableName.FromMappableObject<ArtikelVariation>(),
                Where = FieldValueComparer.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.IDArtikel), Operator.Equal, source.ID)
            });
        }

        protected override T SelectTarget(T source)
        {
            // The source ID is handed to the dialog; a cancelled or closed dialog returns default,
            // which makes the base abort the merge.
            var dlg = new ArtikelAuswahlDialog(new[] { source.ID });
            if (!dlg.ShowDialog().GetValueOrDefault())
                return default;

            // The chosen item's properties are copied into a fresh instance of T, giving the base
            // an object of the command's own type to clone, merge and update.
            var target = (T)Activator.CreateInstance(typeof(T));
            target.UpdateProperties(dlg.SelectedItem);

            return target;
        }

        #endregion
    }
}

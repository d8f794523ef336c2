/*
 * Specialises the merge command for article variations, whose Merkmal links are kept in
 * VariationsMerkmal rows; with no extra merge step, only the record values and Merkmal links are
 * merged.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.UI;
using de.BrileTia.PIM.Editor.Stammdaten;
using de.BrileTia.PIM.Objects;
using System;
using System.Collections.ObjectModel;

namespace de.BrileTia.PIM.Editor
{
    class MergeArtikelVariationCommand<T>
        : MergeCommandBase<T, VariationsMerkmal>
        where T : ArtikelVariationBase
    {
        #region Constructors

        public MergeArtikelVariationCommand(
            Action<bool> setIsLoading,
            Action<ObservableCollection<T>> setItems,
            Func<ObservableCollection<T>> getItems
            ) : base(setIsLoading, setItems, getItems)
        {
        }

        #endregion

        #region Methods

        protected override T SelectTarget(T source)
        {
            // Same selection pattern as for articles: an unconfirmed dialog returns default, and a
            // confirmed choice is copied into a new T.
            var dlg = new ArtikelVariationAuswahlDialog(new[] { source.ID });
            if (!dlg.ShowDialog().GetValueOrDefault())
                return default;

            var target = (T)Activator.CreateInstance(typeof(T));
            target.UpdateProperties(dlg.SelectedItem);

            return target;
        }

        #endregion
    }
}

using System;
using de.BrileTia.Core.UI;
using de.BrileTia.Infoman.DBA;
using de.BrileTia.PIM.Editor.Stammdaten;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Editor
{
    /// <summary>
    /// Setzt das Merkmal eines Typs (Parameter) für einen Artikel oder eine Variation: wählt es über die Merkmalliste des Datensatzes aus
    /// und gibt die Liste danach neu an den Datensatz.
    /// </summary>
    /// <typeparam name="T">Die Merkmalzuordnung (ArtikelMerkmal, VariationsMerkmal)</typeparam>
    /// <typeparam name="U">Der Datensatz</typeparam>
    class SelectMerkmalCommand<T, U> : CommandBase<MERKMALTYPE?>
        where T : HasMerkmalBase, new()
        where U : IDObject
    {
        private readonly Func<ArtikelMerkmalMerkmalListEditViewModel<T, U>> getMerkmaleViewModel;
        private readonly Action<ArtikelMerkmalMerkmalListEditViewModel<T, U>> setMerkmaleViewModel;
        private readonly Func<U> getItem;

        public SelectMerkmalCommand(Func<ArtikelMerkmalMerkmalListEditViewModel<T, U>> getMerkmaleViewModel, Action<ArtikelMerkmalMerkmalListEditViewModel<T, U>> setMerkmaleViewModel, Func<U> getItem)
        {
            this.getMerkmaleViewModel = getMerkmaleViewModel;
            this.setMerkmaleViewModel = setMerkmaleViewModel;
            this.getItem = getItem;
        }

        public override bool CanExecute(MERKMALTYPE? parameter)
        {
            return parameter.HasValue && getItem() != null && getMerkmaleViewModel().SelectMerkmalCommand.CanExecute(parameter);
        }

        public override void Execute(MERKMALTYPE? parameter)
        {
            var merkmaleViewModel = getMerkmaleViewModel();
            merkmaleViewModel.SelectMerkmalCommand.Execute(parameter);
            setMerkmaleViewModel(merkmaleViewModel);
        }
    }
}

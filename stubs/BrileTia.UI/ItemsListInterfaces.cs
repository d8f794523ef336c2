// Stand-in for the list interfaces of de.BrileTia.UI (IItemsList, ISearchableItemsList, ISearchableItemsEditList, IIsLoading,
// IHaveExportCommand, IReload; the maker's framework, not available): what the selection dialogs read from a list view model.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using de.BrileTia.Core;

namespace de.BrileTia.UI
{
    public interface IItemsList : INotifyPropertyChanged
    {
        IEnumerable Items { get; }

        INotifyPropertyChanged SelectedItem { get; }

        object SelectedValue { get; set; }
    }

    public interface IItemsList<T, TValue> : IItemsList
    {
        new IEnumerable<T> Items { get; }
    }

    public interface ISearchableItemsList
    {
        string SearchText { get; set; }
    }

    public interface ISearchableItemsEditList : ISearchableItemsList
    {
        ICommand AddCommand { get; }

        ICommand ChangeCommand { get; }

        ICommand DeleteCommand { get; }
    }

    public interface IIsLoading
    {
        bool IsLoading { get; set; }

        event LSValueEventHandler<IIsLoading, bool> IsLoadingChanged;
    }

    public interface IHaveExportCommand
    {
        ICommand ExportCommand { get; }
    }

    public interface IReload
    {
        void Reload();
    }
}

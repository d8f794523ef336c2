// Stand-in for de.BrileTia.UI.SearchableItemsList<T, TValue> (the maker's framework, not available): a list view model
// whose items a subclass loads (LoadItems) on a worker thread the first time Items is read, again after Reload or a new
// SearchText; a load error goes to OnLoadError.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using de.BrileTia.Core;
using de.BrileTia.Core.UI;

namespace de.BrileTia.UI
{
    public abstract class SearchableItemsList<T, TValue> : NotifyBase, IItemsList<T, TValue>, ISearchableItemsList, IIsLoading, IReload
        where T : INotifyPropertyChanged
    {
        private CancellationTokenSource cancellation;
        private bool isLoading;
        private ObservableCollection<T> items;
        private string searchText;
        private T selectedItem;
        private TValue selectedValue;
        private long totalItemCount;

        public event LSValueEventHandler<IIsLoading, bool> IsLoadingChanged;

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                isLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
                IsLoadingChanged?.Invoke(this, value);
            }
        }

        public ObservableCollection<T> Items
        {
            get
            {
                if (items == null)
                {
                    StartLoading();
                }
                return items;
            }
            set
            {
                items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }

        public string SearchText
        {
            get => searchText;
            set
            {
                searchText = value;
                RaisePropertyChanged(nameof(SearchText));
                Items = null;
            }
        }

        public T SelectedItem
        {
            get => selectedItem;
            set
            {
                selectedItem = value;
                RaisePropertyChanged(nameof(SelectedItem));
            }
        }

        public TValue SelectedValue
        {
            get => selectedValue;
            set
            {
                selectedValue = value;
                RaisePropertyChanged(nameof(SelectedValue));
            }
        }

        public long TotalItemCount
        {
            get => totalItemCount;
            private set
            {
                totalItemCount = value;
                RaisePropertyChanged(nameof(TotalItemCount));
            }
        }

        IEnumerable<T> IItemsList<T, TValue>.Items => Items;

        IEnumerable IItemsList.Items => Items;

        INotifyPropertyChanged IItemsList.SelectedItem => SelectedItem;

        object IItemsList.SelectedValue
        {
            get => SelectedValue;
            set => SelectedValue = (TValue)value;
        }

        public void Reload()
        {
            Items = null;
        }

        protected abstract ObservableCollection<T> LoadItems(CancellationToken token, out long totalItemsCount);

        protected virtual void OnLoadError(Exception ex)
        {
        }

        private void StartLoading()
        {
            cancellation?.Cancel();
            cancellation = new CancellationTokenSource();
            var token = cancellation.Token;
            items = new ObservableCollection<T>();
            IsLoading = true;
            Task.Run(() =>
            {
                try
                {
                    var loaded = LoadItems(token, out long count);
                    if (!token.IsCancellationRequested)
                    {
                        TotalItemCount = count;
                        Items = loaded;
                    }
                }
                catch (Exception ex)
                {
                    OnLoadError(ex);
                }
                finally
                {
                    if (!token.IsCancellationRequested)
                    {
                        IsLoading = false;
                    }
                }
            }, token);
        }
    }
}

// Stand-in for de.BrileTia.Metro.Dialogs.IEnumerableAuswahlDialog<T, TValue> (the maker's framework, not available):
// an AuswahlDialog over a list in memory; the subclass gives the columns, the search filter and the value path.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using de.BrileTia.UI;

namespace de.BrileTia.Metro.Dialogs
{
    public abstract class IEnumerableAuswahlDialog<T, TValue> : AuswahlDialog<T> where T : class
    {
        private readonly List<T> list;

        protected IEnumerableAuswahlDialog(IEnumerable<T> list, string title)
            : base(title, false, WindowStartupLocation.CenterOwner, false)
        {
            this.list = list.ToList();
        }

        public override AuswahlInfos AuswahlInfos => new Infos(this);

        protected abstract string SelectedValuePath { get; }

        protected abstract bool Filter(T item, string searchText);

        protected abstract IEnumerable<AuswahlBaseColumnInfo> GetColumns();

        private class Infos : AuswahlInfos
        {
            private readonly IEnumerableAuswahlDialog<T, TValue> dialog;

            public Infos(IEnumerableAuswahlDialog<T, TValue> dialog)
                : base(new ListViewModel(dialog))
            {
                this.dialog = dialog;
            }

            public override string SelectedValuePath => dialog.SelectedValuePath;

            public override IEnumerable<AuswahlBaseColumnInfo> GetColumns() => dialog.GetColumns();
        }

        /// <summary>The list, filtered by the search text.</summary>
        private class ListViewModel : IItemsList, ISearchableItemsList
        {
            private readonly IEnumerableAuswahlDialog<T, TValue> dialog;
            private string searchText;

            public ListViewModel(IEnumerableAuswahlDialog<T, TValue> dialog)
            {
                this.dialog = dialog;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public IEnumerable Items => string.IsNullOrEmpty(searchText) ? dialog.list : dialog.list.Where(i => dialog.Filter(i, searchText)).ToList();

            /// <summary>The row the grid selects (settable for its two-way binding).</summary>
            public object SelectedItem { get; set; }

            INotifyPropertyChanged IItemsList.SelectedItem => SelectedItem as INotifyPropertyChanged;

            public object SelectedValue { get; set; }

            public string SearchText
            {
                get => searchText;
                set
                {
                    searchText = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Items)));
                }
            }
        }
    }
}

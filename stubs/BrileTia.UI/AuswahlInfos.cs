// Stand-in for de.BrileTia.UI.AuswahlInfos, ListBearbeitenInfos and AuswahlBaseColumnInfo (the maker's framework, not available):
// what a selection dialog shows of a list view model (columns, extra buttons, filter).
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace de.BrileTia.UI
{
    public class AuswahlBaseColumnInfo
    {
        public AuswahlBaseColumnInfo(string header, string path)
            : this(header, new Binding(path))
        {
        }

        public AuswahlBaseColumnInfo(string header, Binding binding)
        {
            Header = header;
            Binding = binding;
        }

        public AuswahlBaseColumnInfo(string header, DataTemplate cellTemplate)
        {
            Header = header;
            CellTemplate = cellTemplate;
        }

        public Binding Binding { get; }

        public DataTemplate CellTemplate { get; }

        public string Header { get; }

        public DataGridColumn CreateColumn()
        {
            if (CellTemplate != null)
            {
                return new DataGridTemplateColumn { Header = Header, CellTemplate = CellTemplate };
            }
            return new DataGridTextColumn { Header = Header, Binding = Binding };
        }
    }

    public abstract class AuswahlInfos
    {
        protected AuswahlInfos(IItemsList viewModel)
        {
            ViewModel = viewModel;
        }

        public virtual IEnumerable<Button> AdditionnalControls => Enumerable.Empty<Button>();

        /// <summary>Add/change/delete buttons are shown.</summary>
        public virtual bool CanEdit => false;

        public abstract string SelectedValuePath { get; }

        public IItemsList ViewModel { get; }

        public abstract IEnumerable<AuswahlBaseColumnInfo> GetColumns();

        public UIElement GetFilterElement() => GetNewFilterElement();

        protected virtual UIElement GetNewFilterElement() => null;
    }

    /// <summary>Infos over a list view model that can add, change and delete its items.</summary>
    public abstract class ListBearbeitenInfos : AuswahlInfos
    {
        protected ListBearbeitenInfos(IItemsList viewModel)
            : base(viewModel)
        {
        }

        public override bool CanEdit => ViewModel is ISearchableItemsEditList;
    }
}

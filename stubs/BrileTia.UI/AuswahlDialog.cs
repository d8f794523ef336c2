// Stand-in for de.BrileTia.Metro.Dialogs.AuswahlDialog<T> (the maker's framework, not available): a window that lists
// the items of its infos' view model (search box, columns, add/change/delete and extra buttons) and returns the one chosen.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using de.BrileTia.UI;

namespace de.BrileTia.Metro.Dialogs
{
    public abstract class AuswahlDialog<T> : Window where T : class
    {
        private readonly bool multiSelect;
        private readonly bool showEditButtons;
        private DataGrid grid;

        protected AuswahlDialog(string title, bool multiSelect, WindowStartupLocation startupLocation, bool showEditButtons)
        {
            Title = title;
            this.multiSelect = multiSelect;
            this.showEditButtons = showEditButtons;
            WindowStartupLocation = startupLocation;
            Width = 700;
            Height = 500;
            if (Application.Current?.MainWindow != null && Application.Current.MainWindow != this && Application.Current.MainWindow.IsLoaded)
            {
                Owner = Application.Current.MainWindow;
            }
            Loaded += (s, e) => Build();
        }

        public abstract AuswahlInfos AuswahlInfos { get; }

        public T SelectedItem { get; private set; }

        /// <summary>Shows the dialog; the chosen item, or null when it was cancelled.</summary>
        public T ShowAndGetResult() => ShowDialog() == true ? SelectedItem : null;

        private void Build()
        {
            var infos = AuswahlInfos;
            DataContext = infos.ViewModel;

            var root = new DockPanel { Margin = new Thickness(6) };

            var top = new DockPanel { Margin = new Thickness(0, 0, 0, 6) };
            if (infos.ViewModel is ISearchableItemsList)
            {
                var search = new TextBox();
                search.SetBinding(TextBox.TextProperty, new Binding(nameof(ISearchableItemsList.SearchText)) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Delay = 300 });
                top.Children.Add(search);
            }
            var filter = infos.GetFilterElement();
            if (filter != null)
            {
                DockPanel.SetDock(filter, Dock.Bottom);
                top.Children.Insert(0, filter);
            }
            DockPanel.SetDock(top, Dock.Top);
            root.Children.Add(top);

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 6, 0, 0) };
            if (showEditButtons && infos.CanEdit && infos.ViewModel is ISearchableItemsEditList edit)
            {
                buttons.Children.Add(new Button { Content = AppEx.AppFindString("add"), Command = edit.AddCommand, Margin = new Thickness(0, 0, 4, 0) });
                buttons.Children.Add(new Button { Content = AppEx.AppFindString("change"), Command = edit.ChangeCommand, Margin = new Thickness(0, 0, 4, 0) });
                buttons.Children.Add(new Button { Content = AppEx.AppFindString("delete"), Command = edit.DeleteCommand, Margin = new Thickness(0, 0, 4, 0) });
            }
            foreach (var extra in infos.AdditionnalControls ?? Enumerable.Empty<Button>())
            {
                extra.Margin = new Thickness(0, 0, 4, 0);
                buttons.Children.Add(extra);
            }
            var ok = new Button { Content = AppEx.AppFindString("ok"), IsDefault = true, MinWidth = 80, Margin = new Thickness(12, 0, 4, 0) };
            ok.Click += (s, e) => Accept();
            var cancel = new Button { Content = AppEx.AppFindString("cancel"), IsCancel = true, MinWidth = 80 };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            DockPanel.SetDock(buttons, Dock.Bottom);
            root.Children.Add(buttons);

            grid = new DataGrid
            {
                AutoGenerateColumns = false,
                IsReadOnly = true,
                CanUserAddRows = false,
                SelectionMode = multiSelect ? DataGridSelectionMode.Extended : DataGridSelectionMode.Single,
            };
            foreach (var column in infos.GetColumns())
            {
                grid.Columns.Add(column.CreateColumn());
            }
            grid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(IItemsList.Items)));
            grid.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding(nameof(IItemsList.SelectedItem)) { Mode = BindingMode.TwoWay });
            grid.MouseDoubleClick += (s, e) =>
            {
                if (grid.SelectedItem != null)
                {
                    Accept();
                }
            };
            root.Children.Add(grid);

            Content = root;
        }

        private void Accept()
        {
            SelectedItem = grid.SelectedItem as T;
            if (SelectedItem != null)
            {
                DialogResult = true;
            }
        }
    }
}

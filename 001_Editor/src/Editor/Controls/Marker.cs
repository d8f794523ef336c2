/*
 * Provides a tick-style Marker control and a MarkerController that keeps a tri-state summary of a
 * set of selectable items. Each Marker raises a bubbling Changed event when its IsChecked changes.
 * The controller catches that event on the ItemsControl given as ListView, and also watches Items
 * for collection changes. On either signal it recounts IsSelected into the read-only IsChecked and
 * NumberOfSelectedItems. A header checkbox from the template writes one value to every item. Two
 * buttons set a run of items starting at the ListView's selected item. The enableUpdate flag keeps
 * Refresh inert until the template is applied and while the controller is writing to the items
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace de.BrileTia.PIM.Editor.Controls
{
    public class Marker : Control
    {
        /// <summary>
        /// Bubble routing lets a Marker inside an item template reach the ItemsControl on which
        /// MarkerController registers its handler.
        /// </summary>
        public static readonly RoutedEvent ChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(Changed),
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(Marker));

        public event RoutedEventHandler Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        /// <summary>
        /// BindsTwoWayByDefault lets a binding to an item's selection state write back without an
        /// explicit Mode. WPF calls IsCheckedChanged only when the value actually differs, so
        /// setting the same value raises no Changed event.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            nameof(IsChecked),
            typeof(bool),
            typeof(Marker),
            new FrameworkPropertyMetadata(
                false,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                IsCheckedChanged));

        static Marker()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Marker),
                new FrameworkPropertyMetadata(typeof(Marker)));
        }

        [System.ComponentModel.Category(nameof(Marker))]
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// Raised from the Marker itself so the event starts at the marker and bubbles up to the
        /// list.
        /// </summary>
        private static void IsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Marker)d).RaiseEvent(new RoutedEventArgs(ChangedEvent));
        }
    }

    [TemplatePart(Name = nameof(PART_CheckBox), Type = typeof(CheckBox))]
    [TemplatePart(Name = nameof(PART_SelectUp), Type = typeof(Button))]
    [TemplatePart(Name = nameof(PART_SelectDown), Type = typeof(Button))]
    public class MarkerController : Control
    {
        /// <summary>
        /// False until OnApplyTemplate has wired the parts, so Refresh does nothing before then. It
        /// is also cleared while the controller writes IsSelected on items, so the Marker.Changed
        /// events this causes do not trigger a nested recount.
        /// </summary>
        private bool enableUpdate;
        /// <summary>
        /// Kept in a field so ListViewChangedCallback passes the same delegate to both AddHandler
        /// and RemoveHandler.
        /// </summary>
        private readonly RoutedEventHandler markerChangedEventHandler;

        public MarkerController()
        {
            markerChangedEventHandler = Marker_Changed;
        }

        /// <summary>
        /// Assigned in the static constructor from IsCheckedPropertyKey. Static field initializers
        /// run before the static constructor body, so the key already exists there.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty;
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(
            nameof(Items),
            typeof(IEnumerable<ISelectableObject>),
            typeof(MarkerController),
            new PropertyMetadata(null, ItemsChangedCallback));

        public static readonly DependencyProperty ListViewProperty = DependencyProperty.Register(
            nameof(ListView),
            typeof(ItemsControl),
            typeof(MarkerController),
            new PropertyMetadata(null, ListViewChangedCallback));

        public static readonly DependencyProperty NumberOfSelectedItemsProperty;

        public static readonly DependencyProperty ShowSelectUpDownButtonsProperty =
            DependencyProperty.Register(
                nameof(ShowSelectUpDownButtons),
                typeof(bool),
                typeof(MarkerController),
                new PropertyMetadata(true));

        /// <summary>
        /// Nullable bool gives three states: true when all items are selected, false when none are,
        /// and null when the selection is mixed or Items is null.
        /// </summary>
        private static readonly DependencyPropertyKey IsCheckedPropertyKey =
            DependencyProperty.RegisterReadOnly(
                nameof(IsChecked),
                typeof(bool?),
                typeof(MarkerController),
                new PropertyMetadata(null));

        /// <summary>
        /// Null only while Items is null. Otherwise it holds the count of items whose IsSelected is
        /// true.
        /// </summary>
        private static readonly DependencyPropertyKey NumberOfSelectedItemsPropertyKey =
            DependencyProperty.RegisterReadOnly(
                nameof(NumberOfSelectedItems),
                typeof(int?),
                typeof(MarkerController),
                new PropertyMetadata(null));

        private CheckBox PART_CheckBox;
        private Button PART_SelectDown;
        private Button PART_SelectUp;

        static MarkerController()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MarkerController),
                new FrameworkPropertyMetadata(typeof(MarkerController)));

            IsCheckedProperty = IsCheckedPropertyKey.DependencyProperty;
            NumberOfSelectedItemsProperty = NumberOfSelectedItemsPropertyKey.DependencyProperty;
        }

        [System.ComponentModel.Category(nameof(MarkerController))]
        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            private set { SetValue(IsCheckedPropertyKey, value); }
        }

        [System.ComponentModel.Category(nameof(MarkerController))]
        public IEnumerable<ISelectableObject> Items
        {
            get { return (IEnumerable<ISelectableObject>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        [System.ComponentModel.Category(nameof(MarkerController))]
        public ItemsControl ListView
        {
            get { return (ItemsControl)GetValue(ListViewProperty); }
            set { SetValue(ListViewProperty, value); }
        }

        [System.ComponentModel.Category(nameof(MarkerController))]
        public int? NumberOfSelectedItems
        {
            get { return (int?)GetValue(NumberOfSelectedItemsProperty); }
            private set { SetValue(NumberOfSelectedItemsPropertyKey, value); }
        }

        [System.ComponentModel.Category(nameof(MarkerController))]
        public bool ShowSelectUpDownButtons
        {
            get { return (bool)GetValue(ShowSelectUpDownButtonsProperty); }
            set { SetValue(ShowSelectUpDownButtonsProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_CheckBox = (CheckBox)GetTemplateChild(nameof(PART_CheckBox));
            PART_CheckBox.Checked += PART_CheckBox_CheckedChange;
            PART_CheckBox.Unchecked += PART_CheckBox_CheckedChange;

            PART_SelectUp = (Button)GetTemplateChild(nameof(PART_SelectUp));
            PART_SelectUp.Click += PART_SelectUp_Click;

            PART_SelectDown = (Button)GetTemplateChild(nameof(PART_SelectDown));
            PART_SelectDown.Click += PART_SelectDown_Click;

            // Set only after all parts are hooked up. The Refresh call that follows then computes
            // the first IsChecked and NumberOfSelectedItems.
            enableUpdate = true;
            Refresh();
        }

        private static void ItemsChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue == e.NewValue)
            {
                return;
            }

            var c = (MarkerController)d;
            // Unsubscribing from the old collection stops it from sending refreshes to this
            // controller after it has been replaced.
            if (e.OldValue is System.Collections.Specialized.INotifyCollectionChanged oldObsCollection)
            {
                oldObsCollection.CollectionChanged -= c.Items_CollectionChanged;
            }

            if (e.NewValue is System.Collections.Specialized.INotifyCollectionChanged newObsCollection)
            {
                newObsCollection.CollectionChanged += c.Items_CollectionChanged;
            }

            c.Refresh();
        }

        /// <summary>
        /// Moves the Marker.ChangedEvent handler from the old ItemsControl to the new one. No
        /// Refresh happens here, because the counts depend on Items, not on the view.
        /// </summary>
        private static void ListViewChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (MarkerController)d;
            if (e.OldValue != null)
            {
                ((ItemsControl)e.OldValue).RemoveHandler(Marker.ChangedEvent, c.markerChangedEventHandler);
            }

            if (e.NewValue != null)
            {
                ((ItemsControl)e.NewValue).AddHandler(Marker.ChangedEvent, c.markerChangedEventHandler);
            }
        }

        private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        private void Marker_Changed(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        private void PART_CheckBox_CheckedChange(object sender, RoutedEventArgs e)
        {
            // Returns early when the checkbox changes as a result of the controller's own update,
            // such as IsChecked being set inside Refresh. In that case the click is not pushed
            // back to the items.
            if (!enableUpdate || Items == null)
            {
                return;
            }

            enableUpdate = false;
            try
            {
                var count = 0;
                foreach (var item in Items)
                {
                    // Only the Checked and Unchecked events are hooked, so IsChecked is true or
                    // false here. The fallback to false covers null. For example, checking the box
                    // with 5 items sets all 5 to selected and NumberOfSelectedItems to 5.
                    item.IsSelected = PART_CheckBox.IsChecked ?? false;
                    ++count;
                }

                if (PART_CheckBox.IsChecked ?? false)
                {
                    NumberOfSelectedItems = count;
                }
                else
                {
                    NumberOfSelectedItems = 0;
                }
                IsChecked = PART_CheckBox.IsChecked;
            }
            finally
            {
                enableUpdate = true;
            }
        }

        private void PART_SelectDown_Click(object sender, RoutedEventArgs e)
        {
            SelectUpDown(1);
        }

        private void PART_SelectUp_Click(object sender, RoutedEventArgs e)
        {
            SelectUpDown(-1);
        }

        /// <summary>
        /// Recounts Items in one pass. Example: with 3 items of which 1 is selected, countSelected
        /// is 1, countUnSelected is 2 and IsChecked becomes null. For an empty collection both
        /// counts are 0, so countSelected equals countAll and IsChecked becomes true with
        /// NumberOfSelectedItems 0.
        /// </summary>
        private void Refresh()
        {
            if (!enableUpdate)
            {
                return;
            }

            enableUpdate = false;
            try
            {
                if (Items == null)
                {
                    NumberOfSelectedItems = null;
                    IsChecked = null;
                }
                else
                {
                    var countSelected = 0;
                    var countUnSelected = 0;
                    foreach (var item in Items)
                    {
                        if (item.IsSelected)
                        {
                            ++countSelected;
                        }
                        else
                        {
                            ++countUnSelected;
                        }
                    }

                    var countAll = countSelected + countUnSelected;
                    NumberOfSelectedItems = countSelected;

                    if (countSelected == countAll)
                    {
                        IsChecked = true;
                    }
                    else if (countUnSelected == countAll)
                    {
                        IsChecked = false;
                    }
                    else
                    {
                        IsChecked = null;
                    }
                }
            }
            finally
            {
                enableUpdate = true;
            }
        }

        /// <summary>
        /// indexOffset is +1 for the down button and -1 for the up button. Starting at the
        /// ListView's current item and moving in that direction to the end of the list, every item
        /// is set to one shared IsSelected value.
        /// </summary>
        private void SelectUpDown(int indexOffset)
        {
            if (!(ListView is Selector listView)
                || !(listView.SelectedItem is ISelectableObject selectedItem))
            {
                return;
            }

            var list = listView.Items;
            if (list == null || list.Count == 0)
            {
                return;
            }

            // IndexOf gives -1 when the selected item is not among the view's items, and nothing
            // is changed in that case.
            var index = list.IndexOf(selectedItem);
            if (index < 0)
            {
                return;
            }

            // Suppresses the per-item refreshes that Marker.Changed would cause. A single Refresh
            // then runs after the flag is restored.
            enableUpdate = false;
            try
            {
                var i = index;
                var selected = true;
                // Scans from the start item in the chosen direction while items are selected.
                // Example: with 5 items and the start at index 2, if items 2, 3 and 4 are all
                // selected the scan runs off the end with selected still true. If item 3 is
                // unselected, the scan stops there with selected set to false.
                while (0 <= i && i < list.Count)
                {
                    var item = list[i] as ISelectableObject;
                    if (item == null || !item.IsSelected)
                    {
                        selected = false;
                        break;
                    }

                    i += indexOffset;
                }

                // Inverts the scan result. A fully selected run to the end is cleared, and any
                // other run is selected. In the example above, items 2 to 4 become unselected in
                // the first case and selected in the second.
                selected = !selected;

                while (0 <= index && index < list.Count)
                {
                    // Entries that are not ISelectableObject are skipped here but do not stop the
                    // loop. In the scan above, such an entry ends the run as if it were
                    // unselected.
                    var item = list[index] as ISelectableObject;
                    if (item != null)
                    {
                        item.IsSelected = selected;
                    }
                    index += indexOffset;
                }
            }
            finally
            {
                enableUpdate = true;
            }

            // Runs after the finally block has restored enableUpdate. Calling it inside the try
            // would return at once.
            Refresh();
        }
    }
}

/*
 * Selects one AnreicherungResult and exposes its failed and succeeded rows as two child list view
 * models. Both children are created lazily from the current Item. They are reset whenever the item
 * changes, so the next read rebuilds them for the new result. Inserting, updating and deleting
 * throw NotSupportedException, so this view model only selects and shows results.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.Controller;
using de.BrileTia.Core.Logging;
using de.BrileTia.Core.Objects;
using de.BrileTia.Core.UI;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.Metro.Dialogs.ImportExport;
using de.BrileTia.Objects;
using de.BrileTia.PIM.Editor.Confirms;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI.Dialogs;
using de.BrileTia.UI.Dialogs.ImportExport;
using MahApps.Metro.IconPacks;
using MySqlConnector;
using System;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Data.SQL.Controller;
using de.BrileTia.PIM.Editor.Windows;
using de.BrileTia.PIM.Objects.Anreicherung;
using System.Windows;

namespace de.BrileTia.PIM.Editor
{
    class AnreicherungErgebnisseViewModel : ErstellenBearbeitenViewModel<AnreicherungResult>
    {
        AnreicherungErgebnisseFailedViewModel _FailedItems;
        public AnreicherungErgebnisseFailedViewModel FailedItems
        {
            get
            {
                // This returns null while no Item is selected; after that, the child is built for
                // the current Item and cached until it is reset.
                if (_FailedItems == null && Item != null) _FailedItems = new AnreicherungErgebnisseFailedViewModel(Item);
                return _FailedItems;
            }
            set
            {
                _FailedItems = value;
                RaisePropertyChanged(nameof(FailedItems));
            }
        }

        AnreicherungErgebnisseSucceededViewModel _SucceededItems;
        public AnreicherungErgebnisseSucceededViewModel SucceededItems
        {
            get
            {
                if (_SucceededItems == null && Item != null) _SucceededItems = new AnreicherungErgebnisseSucceededViewModel(Item);
                return _SucceededItems;
            }
            set
            {
                _SucceededItems = value;
                RaisePropertyChanged(nameof(SucceededItems));
            }
        }

        protected override void DeleteItem(AnreicherungResult item)
        {
            throw new NotSupportedException();
        }

        protected override void InsertNewItem(AnreicherungResult item)
        {
            throw new NotSupportedException();
        }

        protected override void OnItemChanged(AnreicherungResult value)
        {
            base.OnItemChanged(value);
            // Setting both children to null raises PropertyChanged. Bound views then re-read the
            // getters and get children filtered by the new item's ID rather than the previous
            // one's.
            SucceededItems = null;
            FailedItems = null;
        }

        protected override AnreicherungResult SelectItem()
        {
            var auswahl = new AnreicherungAuswahl();
            // This opens the AnreicherungAuswahl window and returns whatever ShowAndGetResult
            // yields as the item to show.
            return auswahl.ShowAndGetResult();
        }

        protected override void UpdateItem(AnreicherungResult item)
        {
            throw new NotSupportedException();
        }
    }
}

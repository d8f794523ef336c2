/*
 * Lets the user pick one result through AnreicherungAuswahl and exposes its succeeded and
 * missing-GTIN lists as child view models. The children are built lazily from Item and dropped
 * whenever Item changes, so the next read rebuilds them for the new selection. The data is
 * read-only here: insert, update and delete throw NotSupportedException.
 */
using System;
using de.BrileTia.Core.UI;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.PIM.Objects.Anreicherung;

namespace de.BrileTia.PIM.Editor.Anreicherung
{
    class AnreicherungErgebnisseViewModel : ErstellenBearbeitenViewModel<PIM.Objects.Anreicherung.AnreicherungResult>
    {
        AnreicherungErgebnisseMissingGTINsViewModel _FailedItems;
        AnreicherungErgebnisseSucceededViewModel _SucceededItems;

        public AnreicherungErgebnisseMissingGTINsViewModel FailedItems
        {
            get
            {
                // Returns null while no Item is selected; the child is created on the first read
                // after Item is set.
                if (_FailedItems == null && Item != null)
                    _FailedItems = new AnreicherungErgebnisseMissingGTINsViewModel(Item);
                return _FailedItems;
            }
            set
            {
                // Raising the change lets bindings re-read the getter, which recreates the child
                // when null was assigned.
                _FailedItems = value;
                RaisePropertyChanged(nameof(FailedItems));
            }
        }

        public AnreicherungErgebnisseSucceededViewModel SucceededItems
        {
            get
            {
                if (_SucceededItems == null && Item != null)
                    _SucceededItems = new AnreicherungErgebnisseSucceededViewModel(Item);
                return _SucceededItems;
            }
            set
            {
                _SucceededItems = value;
                RaisePropertyChanged(nameof(SucceededItems));
            }
        }



        protected override void DeleteItem(PIM.Objects.Anreicherung.AnreicherungResult item)
        {
            throw new NotSupportedException();
        }

        protected override void InsertNewItem(PIM.Objects.Anreicherung.AnreicherungResult item)
        {
            throw new NotSupportedException();
        }

        protected override void OnItemChanged(PIM.Objects.Anreicherung.AnreicherungResult value)
        {
            base.OnItemChanged(value);
            // Both are reset after the base handler runs, so neither child keeps querying the
            // previous result's ID.
            SucceededItems = null;
            FailedItems = null;
        }

        protected override PIM.Objects.Anreicherung.AnreicherungResult SelectItem()
        {
            AnreicherungAuswahl d = new AnreicherungAuswahl();
            return d.ShowAndGetResult();
        }

        protected override void UpdateItem(PIM.Objects.Anreicherung.AnreicherungResult item)
        {
            throw new NotSupportedException();
        }
    }
}

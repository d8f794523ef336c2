/*
 * A command that sets IsSelected on every item returned by a supplied delegate to the bool
 * parameter, so one command can select or deselect a whole set.
 */
using de.BrileTia.Core.UI;
using System;
using System.Collections.Generic;

namespace de.BrileTia.PIM.Editor {
    public class ToggleISelectableObjectsCommand : CommandBase<bool> {
        readonly Func<IEnumerable<ISelectableObject>> getItems;
        public ToggleISelectableObjectsCommand(Func<IEnumerable<ISelectableObject>> getItems) {
            if (getItems == null)
                throw new ArgumentNullException("getItems");
            this.getItems = getItems;
        }
        /// <summary>
        /// Always executable; an empty or null item set simply does nothing.
        /// </summary>
        public override bool CanExecute(bool parameter) => true;
        public override void Execute(bool parameter) {
            // The delegate runs on each execution, so the current set is used rather than one
            // captured at construction.
            var items = getItems();
            if (items == null)
                return;
            foreach (var obj in items) {
                obj.IsSelected = parameter;
            }
        }
    }
}

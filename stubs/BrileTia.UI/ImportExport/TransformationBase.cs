// Stand-in for de.BrileTia.Metro.Dialogs.ImportExport.TransformationBase (the maker's WPF framework, not available):
// a conversion of a cell's value on its way into an import field, with its settings (edited through EditTemplate).
using System;
using System.Windows;
using de.BrileTia.Core.UI;
using de.BrileTia.Metro.Dialogs.ImportExport.DataSource;

namespace de.BrileTia.Metro.Dialogs.ImportExport
{
    public abstract class TransformationBase : NotifyBase
    {
        /// <summary>Raised when a setting of the transformation changes.</summary>
        public event EventHandler Changed;

        public abstract DataTemplate EditTemplate { get; }

        /// <summary>Called once before the rows of the file are transformed.</summary>
        public virtual void Prepare(IDataSourceReader file, TargetField target)
        {
        }

        public abstract object Transform(object obj, TargetField target);

        protected void RaiseChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}

// Stand-in for de.BrileTia.Core.UI.NotifyBase (the maker's framework, not available).
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace de.BrileTia.Core.UI
{
    [Serializable]
    public abstract class NotifyBase : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

namespace de.BrileTia.Core
{
    public interface ICloneable<T> : ICloneable
    {
        new T Clone();
    }
}

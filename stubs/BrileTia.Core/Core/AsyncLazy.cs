// Stand-in for de.BrileTia.UI.AsyncLazyBase<T> and AsyncLazy<T> (the maker's framework, not available): a value that is
// loaded in the background the first time Value is read; Value is default until then, PropertyChanged tells when it is there.
using System;
using System.Threading.Tasks;
using de.BrileTia.Core.UI;

namespace de.BrileTia.UI
{
    public abstract class AsyncLazyBase<T> : NotifyBase
    {
        private readonly object sync = new object();
        private bool isLoaded;
        private bool isLoading;
        private int loadNumber;
        private T value;

        /// <summary>Clear() is allowed (the value is loaded again on the next read).</summary>
        public virtual bool CanClear => false;

        public Exception Error { get; private set; }

        public bool IsLoaded => isLoaded;

        public bool IsLoading => isLoading;

        public T Value
        {
            get
            {
                StartLoading();
                return value;
            }
        }

        public void Clear()
        {
            if (!CanClear)
            {
                throw new InvalidOperationException("Clear is not allowed");
            }
            lock (sync)
            {
                loadNumber++;
                isLoaded = false;
                isLoading = false;
                value = default;
            }
            RaisePropertyChanged(nameof(Value));
        }

        protected abstract T Load();

        private void StartLoading()
        {
            int number;
            lock (sync)
            {
                if (isLoaded || isLoading)
                {
                    return;
                }
                isLoading = true;
                number = loadNumber;
            }
            RaisePropertyChanged(nameof(IsLoading));
            Task.Run(() =>
            {
                T loaded = default;
                Exception error = null;
                try
                {
                    loaded = Load();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                lock (sync)
                {
                    if (number != loadNumber)
                    {
                        return;
                    }
                    value = loaded;
                    Error = error;
                    isLoaded = true;
                    isLoading = false;
                }
                RaisePropertyChanged(nameof(Value));
                RaisePropertyChanged(nameof(IsLoading));
                RaisePropertyChanged(nameof(IsLoaded));
            });
        }
    }

    public class AsyncLazy<T> : AsyncLazyBase<T>
    {
        private readonly Func<T> load;

        public AsyncLazy(Func<T> load)
        {
            this.load = load;
        }

        protected override T Load() => load();
    }
}

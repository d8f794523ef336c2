// Stand-in for de.BrileTia.Core.Threading.TaskHelper (the maker's framework, not available):
// runs work on a new single-threaded-apartment thread, as dialogs and the clipboard need.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace de.BrileTia.Core.Threading
{
    public static class TaskHelper
    {
        public static Task<T> ExecuteInSTAThread<T>(Func<T> work)
        {
            var source = new TaskCompletionSource<T>();
            var thread = new Thread(() =>
            {
                try
                {
                    source.SetResult(work());
                }
                catch (Exception ex)
                {
                    source.SetException(ex);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return source.Task;
        }

        public static Task ExecuteInSTAThread(Action work) => ExecuteInSTAThread(() =>
        {
            work();
            return true;
        });
    }
}

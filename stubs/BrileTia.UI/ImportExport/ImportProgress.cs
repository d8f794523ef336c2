// Stand-in for the progress display of de.BrileTia.Metro.Dialogs.ImportExport (the maker's WPF framework, not available): shows the import's progress in a TextBlock.
using System.Windows.Controls;
using de.BrileTia.Core;

namespace de.BrileTia.Metro.Dialogs.ImportExport
{
    public class ImportProgress : IProgress
    {
        private readonly TextBlock target;
        private string _Message;

        public ImportProgress(TextBlock target)
        {
            this.target = target;
        }

        public long Maximum { get; set; }

        public long Value { get; set; }

        public string Message
        {
            get => _Message;
            set
            {
                _Message = value;
                target.Dispatcher.Invoke(() => target.Text = value);
            }
        }
    }
}

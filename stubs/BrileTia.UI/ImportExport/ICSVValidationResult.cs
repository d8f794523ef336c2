// Stand-in for de.BrileTia.Metro.Dialogs.ImportExport.ICSVValidationResult (the maker's WPF framework, not available): a message the check of an import's field assignment gives.
using System.Windows.Input;

namespace de.BrileTia.Metro.Dialogs.ImportExport
{
    public interface ICSVValidationResult
    {
        ICommand DoubleClickCommand { get; }
        string ErrorSource { get; }
        string Message { get; }
        ErrorType Type { get; }
    }
}

// Stand-in for de.BrileTia.Metro.Dialogs.MetroMessageBoxButton (the maker's framework, not available): the buttons of a message box.
namespace de.BrileTia.Metro.Dialogs
{
    public enum MetroMessageBoxButton
    {
        OK = 0,
        OKCancel = 1,
        YesNoCancel = 3, JustYesNoCancel = YesNoCancel,
        YesNo = 4,
    }
}

// Stand-in for the DataTemplate of the custom settings of de.BrileTia.Metro.Dialogs.ImportExport.CSVImportDialogIMappable (the maker's WPF framework,
// not available): the visual tree of the settings view, made into a DataTemplate when the window is shown. Its field is no WPF type, so that the
// class loads under Mono (where WPF is missing) as long as VisualTree is not used.
using System.Windows;

namespace de.BrileTia.Metro.Dialogs.ImportExport
{
    public class CustomSettingsTemplate
    {
        private object visualTree;

        public FrameworkElementFactory VisualTree
        {
            get { return (FrameworkElementFactory)visualTree; }
            set { visualTree = value; }
        }

        public DataTemplate ToDataTemplate()
        {
            return new DataTemplate { VisualTree = VisualTree };
        }
    }
}

// Stand-in for de.BrileTia.UI's IsInDesignMode extension (the maker's framework, not available): true inside the XAML designer.
using System.ComponentModel;
using System.Windows;

namespace de.BrileTia.UI
{
    public static class DesignModeExtension
    {
        public static bool IsInDesignMode(this object obj)
        {
            return DesignerProperties.GetIsInDesignMode(obj as DependencyObject ?? new DependencyObject());
        }
    }
}

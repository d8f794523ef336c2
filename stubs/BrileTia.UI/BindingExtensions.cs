// Stand-in for the binding helpers of de.BrileTia.Metro (BindTooltipString, Bindingp; the maker's framework, not available).
using System.Windows;
using System.Windows.Data;

namespace de.BrileTia.Metro
{
    public static class BindingExtensions
    {
        /// <summary>The tooltip is the application's string resource of the key.</summary>
        public static T BindTooltipString<T>(this T element, string key) where T : FrameworkElement
        {
            element.SetResourceReference(FrameworkElement.ToolTipProperty, key);
            return element;
        }

        /// <summary>Binds the property to the path of the element's DataContext.</summary>
        public static T Bindingp<T>(this T element, DependencyProperty property, string path) where T : FrameworkElement
        {
            element.SetBinding(property, new Binding(path));
            return element;
        }
    }
}

// Stand-in for ControlzEx.KeyboardNavigationEx: gives an element the logical and keyboard focus.
using System.Windows;
using System.Windows.Input;

namespace ControlzEx
{
    public static class KeyboardNavigationEx
    {
        public static void Focus(UIElement element)
        {
            if (element == null)
            {
                return;
            }
            element.Focus();
            Keyboard.Focus(element);
        }
    }
}

// Stand-in for MahApps.Metro.Controls.FlyoutsControl: holds a window's flyouts, laid over its content.
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class FlyoutsControl : ItemsControl
    {
        public FlyoutsControl()
        {
            ItemsPanel = new ItemsPanelTemplate(new System.Windows.FrameworkElementFactory(typeof(Grid)));
        }

        protected override bool IsItemItsOwnContainerOverride(object item) => item is Flyout;
    }
}

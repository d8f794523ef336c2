/*
 * WPF user control whose whole behaviour lies in its XAML, which the constructor loads via
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos.Filter
{
   public partial class FTPImageTrackingListBearbeitenInfoFilter : UserControl
   {
      public FTPImageTrackingListBearbeitenInfoFilter()
      {
         InitializeComponent();
      }
   }
}

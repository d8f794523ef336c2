/*
 * WPF user control that only loads its XAML layout; without InitializeComponent it would render
 * empty.
 */
using System.Windows.Controls;

namespace de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos.Filter
{
   public partial class LieferantListAuswahlInfoFilter : UserControl
   {
      public LieferantListAuswahlInfoFilter()
      {
         InitializeComponent();
      }
   }
}

/*
 * WPF user control with no code of its own; InitializeComponent builds its content from the paired
 * XAML.
 */
using System.Windows.Controls;

namespace de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos.Filter
{
   public partial class ArtikelVariationAuswahlInfoFilter : UserControl
   {
      public ArtikelVariationAuswahlInfoFilter()
      {
         InitializeComponent();
      }
   }
}

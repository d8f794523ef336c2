/*
 * WPF user control whose constructor loads its XAML markup; it holds no logic of its own.
 */
using System.Windows.Controls;

namespace de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos.Filter
{
   public partial class ArtikelListAuswahlInfoFilter : UserControl
   {
      public ArtikelListAuswahlInfoFilter()
      {
         InitializeComponent();
      }
   }
}

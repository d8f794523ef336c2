/*
 * WPF user control with no members beyond a constructor that builds its content from XAML.
 */
using System.Windows.Controls;

namespace de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos.Filter
{
   public partial class MerkmalListBearbeitenInfosFilter : UserControl
   {
      public MerkmalListBearbeitenInfosFilter()
      {
         InitializeComponent();
      }
   }
}

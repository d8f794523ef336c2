/*
 * WPF user control whose constructor loads its XAML; it adds no properties or handlers.
 */
using System.Windows.Controls;

namespace de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos.Filter
{
   public partial class StringsFilterElement : UserControl
   {
      public StringsFilterElement()
      {
         InitializeComponent();
      }
   }
}

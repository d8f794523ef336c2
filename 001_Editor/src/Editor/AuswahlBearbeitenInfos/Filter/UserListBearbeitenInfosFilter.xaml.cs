/*
 * WPF user control, internal to its assembly, whose constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos.Filter
{
   internal partial class UserListBearbeitenInfosFilter : UserControl
   {
      public UserListBearbeitenInfosFilter()
      {
         InitializeComponent();
      }
   }
}

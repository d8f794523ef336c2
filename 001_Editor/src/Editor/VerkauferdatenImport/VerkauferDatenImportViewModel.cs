/*
 * Creates the file list first and passes it to the row list, so both view models work on the same
 * file list.
 */
using de.BrileTia.Core.UI;
using Microsoft.Win32;

namespace de.BrileTia.PIM.Editor.VerkauferdatenImport
{
	internal class VerkauferDatenImportViewModel : NotifyBase
	{
		public VerkauferDatenFileListEditViewModel Files
		{
			get;
		}

		public VerkauferDatenRowListViewModel Rows
		{
			get;
		}

		public VerkauferDatenImportViewModel()
		{
			Files = new VerkauferDatenFileListEditViewModel();
			Rows = new VerkauferDatenRowListViewModel(Files);
		}
	}
}

/*
 * Keeps the selection of imported files across sessions. When window states are saved, the names
 * of the selected files go into the state's Additional object. They are reapplied both when states
 * load and when the file list finishes loading, so the order in which those two events arrive does
 * not matter.
 */
using de.BrileTia.Core;
using de.BrileTia.Metro.Window;
using de.BrileTia.UI;
using de.BrileTia.UI.SaveWindowState;
using de.BrileTia.UI.Validation;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace de.BrileTia.PIM.Editor.VerkauferdatenImport
{
	public partial class VerkauferDatenImportWindow : MetroWindow
	{
		private IEnumerable<string> lastSelectedFiles;

		public VerkauferDatenImportWindow()
		{
			InitializeComponent();
			// The file list can finish loading after the saved state was read, so the selection is
			// applied again at that point.
			vModel.Files.LoadedEvent += Files_LoadedEvent;
		}

		private void Files_LoadedEvent(object sender, EventArgs e)
		{
			RestoreFileSelection();
		}

		private void MetroWindow_StatesLoaded(object sender, StatesLoadedSavingEventArgs e)
		{
			lastSelectedFiles = e.StateObject.Additional as IEnumerable<string>;
			RestoreFileSelection();
		}

		private void MetroWindow_StatesSaving(object sender, StatesLoadedSavingEventArgs e)
		{
			ObservableCollection<SelectableVerkauferFile> items = vModel.Files.Items;
			// An empty list leaves any previously stored selection untouched.
			if (!items.IsEmpty())
			{
				e.StateObject.Additional = items.Where((SelectableVerkauferFile f) => f.IsSelected).Select((SelectableVerkauferFile f) => f.FileName).ToList();
			}
		}

		private void RestoreFileSelection()
		{
			// May be called from a non-UI thread; it re-invokes itself on the window's dispatcher
			// before touching items.
			if (!base.Dispatcher.CheckAccess())
			{
				base.Dispatcher.Invoke(RestoreFileSelection);
				return;
			}
			ObservableCollection<SelectableVerkauferFile> items = vModel.Files.Items;
			if (!(lastSelectedFiles.IsEmpty() || items.IsEmpty()))
			{
				foreach (SelectableVerkauferFile item in items)
				{
					// Every item is set explicitly, so a file whose name is not in the stored list
					// becomes deselected.
					item.IsSelected = lastSelectedFiles.Contains(item.FileName);
				}
			}
		}
	}
}

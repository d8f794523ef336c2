using de.BrileTia.Core;
using de.BrileTia.Core.UI;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Editor.VerkauferdatenImport.DB;
using de.BrileTia.PIM.Editor.VerkauferdatenImport.IO;
using de.BrileTia.UI;
using Microsoft.Win32;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using SqlHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Editor.VerkauferdatenImport
{
	internal class VerkauferDatenFileListEditViewModel : ListEditViewModel<SelectableVerkauferFile, int>
	{
		private RelayICommand _LoadDirectoryCommand;

		private RelayICommand _LoadFilesCommand;

		public event EventHandler FileAddedOrRemoved;

		public ICommand LoadDirectoryCommand
		{
			get
			{
				if (object.ReferenceEquals(_LoadDirectoryCommand, null))
				{
					_LoadDirectoryCommand = new RelayICommand(delegate(object p)
					{
						FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
						if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
						{
							LoadFiles(Directory.GetFiles(folderBrowserDialog.SelectedPath, "*", SearchOption.AllDirectories));
						}
					});
				}
				return _LoadDirectoryCommand;
			}
		}

		public ICommand LoadFilesCommand
		{
			get
			{
				if (object.ReferenceEquals(_LoadFilesCommand, null))
				{
					_LoadFilesCommand = new RelayICommand(delegate(object p)
					{
						Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog
						{
							Filter = "CSV Files (*.csv;*.zip)|*.csv;*.zip|All Files (*.*)|*.*",
							Multiselect = true
						};
						if (openFileDialog.ShowDialog() == true)
						{
							LoadFiles(openFileDialog.FileNames);
						}
					});
				}
				return _LoadFilesCommand;
			}
		}

		protected sealed override SelectableVerkauferFile GetNewAddItem(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
		{
			throw new NotSupportedException();
		}

		protected override SelectBuilder GetSelelectBuilder()
		{
			return new SelectBuilder
			{
				Fields = new FieldCollection
				{
					TableName.FromMappableObject<VerkauferFileBase>(),
					new SubqueryField
					{
						Alias = new MappableFieldReference<VerkauferFile>("NumberOfRows", useMemberAlias: false),
						Select = new SelectBuilder
						{
							Fields = Count.All,
							From = TableName.FromMappableObject<VerkauferFileRow>(),
							Where = FieldComparer.FromMappableObject<VerkauferFileRow, VerkauferFile>("FileID", Operator.EqualTo, "ID")
						}
					}
				},
				From = TableName.FromMappableObject<VerkauferFileBase>(),
				OrderBy = global::de.BrileTia.Data.SQL.Builder.OrderBy.FromMappableObject<VerkauferFileBase>("FileName", SortDirection.Ascending, appendIfAlreadyExists: true)
			};
		}

		protected sealed override bool ModifyItem(SelectableVerkauferFile copy)
		{
			throw new NotSupportedException();
		}

		protected override void PostDelete(IEnumerable<SelectableVerkauferFile> removedItems)
		{
			base.PostDelete(removedItems);
			RaiseFileAddedOrRemoved();
		}

		protected void RaiseFileAddedOrRemoved()
		{
			this.FileAddedOrRemoved?.Invoke(this, EventArgs.Empty);
		}

		private void DisposeEnumeralbeItems(IEnumerable<IDisposable> items)
		{
			foreach (IDisposable item in items)
			{
				item?.Dispose();
			}
		}

		private VerkauferFileBase GetOrCreateVerkauferFileEntry(string filename)
		{
			VerkauferFileBase verkauferFileBase = SqlHandler.SqlExecuteMapSingle<VerkauferFileBase>((Command)new SelectBuilder
			{
				Fields = Field.All,
				From = TableName.FromMappableObject<VerkauferFileBase>(),
				Where = FieldValueComparer.FromMappableObject<VerkauferFileBase>("FileName", Operator.EqualTo, filename, true)
			});
			if (verkauferFileBase != null)
			{
				return verkauferFileBase;
			}
			verkauferFileBase = new VerkauferFile
			{
				FileName = filename
			};
			verkauferFileBase.ID = SqlHandler.SqlExecuteNonQuery((Command)verkauferFileBase.ToInsertBuilder(false));
			return verkauferFileBase;
		}

		private void LoadFiles(IEnumerable<string> files, ProgressDialog dlg)
		{
			dlg.CanCancel = true;
			dlg.IsIndeterminate = true;
			dlg.Message = AppEx.AppFindString("openingFiles");
			(List<CSVReader> list, List<IDisposable> disposablesToClose) = OpenCSVFiles(files);
			VerkauferDatenProgressDialogStepCounter verkauferDatenProgressDialogStepCounter = new VerkauferDatenProgressDialogStepCounter(dlg, list.Count, resourceKeyDescriptionStepXOfYStepNameZ: "sellerDataImportProgressDialogFileXOfYDescriptionZ");
			try
			{
				dlg.IsIndeterminate = false;
				foreach (CSVReader item2 in list)
				{
					dlg.IsIndeterminate = true;
					verkauferDatenProgressDialogStepCounter.BeginStep(item2.DisplayFileName);
					VerkauferFileBase orCreateVerkauferFileEntry = GetOrCreateVerkauferFileEntry(item2.FileName);
					dlg.Message = AppEx.AppFindString("deletingPreviousData");
					RemoveAllDataFromFile(orCreateVerkauferFileEntry, false);
					List<VerkauferFileRow> list2 = new List<VerkauferFileRow>();
					list2.Capacity = 10000;
					if (dlg.IsCanceled)
					{
						return;
					}
					dlg.Message = AppEx.AppFindString("readingFile");
					item2.Open(out long? length);
					if (length.HasValue)
					{
						dlg.IsIndeterminate = false;
						dlg.Max = length.Value;
					}
					int lineNumber = 0;
					while (!dlg.IsCanceled)
					{
						List<string> list3 = item2.ReadNextLine(out long? position);
						if (list3 == null)
						{
							break;
						}
						if (position.HasValue)
						{
							dlg.Value = position.Value;
						}
						if (list3.TryGet(ColumnIndex.GTIN, out string element) && long.TryParse(element, out long result))
						{
							VerkauferFileRow item3 = new VerkauferFileRow
							{
								FileID = orCreateVerkauferFileEntry.ID,
								LineNumber = lineNumber,
								GTIN = result,
								ArtikelName = list3[ColumnIndex.ArtikelName],
								MM1KT = list3[ColumnIndex.MM1HauptgruppeKT],
								MM1LT = list3[ColumnIndex.MM1HauptgruppeLT],
								MM2KT = list3[ColumnIndex.MM2WarengruppeKT],
								MM2LT = list3[ColumnIndex.MM2WarengruppeLT],
								MM3KT = list3[ColumnIndex.MM3KT],
								MM3LT = list3[ColumnIndex.MM3LT],
								MM4KT = list3[ColumnIndex.MM4KT],
								MM4LT = list3[ColumnIndex.MM4LT],
								MM5KT = list3[ColumnIndex.MM5KT],
								MM5LT = list3[ColumnIndex.MM5LT],
								MM6KT = list3[ColumnIndex.MM6FarbeKT],
								MM6LT = list3[ColumnIndex.MM6FarbeLT],
								MM7KT = list3[ColumnIndex.MM7GroesseKT],
								MM7LT = list3[ColumnIndex.MM7GroesseLT],
								MM8KT = list3[ColumnIndex.MM8LieferantKT],
								MM8LT = list3[ColumnIndex.MM8LieferantLT],
								MM9KT = list3[ColumnIndex.MM9SaisonKT],
								MM9LT = list3[ColumnIndex.MM9SaisonLT],
								Lieferantenfarbe = list3[ColumnIndex.LieferantenFarbe],
								Zusatztext = list3[ColumnIndex.Zusatztext]
							};
							list2.Add(item3);
							if (list2.Count >= 10000)
							{
								dlg.Message = AppEx.AppFindString("insertingXRows", list2.Count);
								SqlHandler.SqlExecuteNonQuery((Command)list2.ToInsertBuilder(isMultipleInsert: true));
								list2.Clear();
								dlg.Message = AppEx.AppFindString("readingFile");
							}
							lineNumber++;
						}
					}
					if (dlg.IsCanceled)
					{
						return;
					}
					if (list2.Count > 0)
					{
						dlg.Message = AppEx.AppFindString("insertingXRows", list2.Count);
						SqlHandler.SqlExecuteNonQuery((Command)list2.ToInsertBuilder(isMultipleInsert: true));
					}
					if (!dlg.IsIndeterminate)
					{
						dlg.Value = dlg.Max;
					}
				}
			}
			finally
			{
				DisposeEnumeralbeItems(list);
				DisposeEnumeralbeItems(disposablesToClose);
				Items = null;
				RaiseFileAddedOrRemoved();
			}
		}

		private void LoadFiles(IEnumerable<string> files)
		{
			ProgressDialog.Show(delegate(ProgressDialog dlg)
			{
				LoadFiles(files, dlg);
			}, true, null);
		}

		private (List<CSVReader>, List<IDisposable>) OpenCSVFiles(IEnumerable<string> files)
		{
			List<CSVReader> list = new List<CSVReader>();
			List<IDisposable> list2 = new List<IDisposable>();
			try
			{
				foreach (string file in files)
				{
					if (file.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
					{
						list.Add(new CSVStreamReader(File.OpenRead(file), file));
					}
					if (file.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
					{
						ZipArchive zip = ZipFile.OpenRead(file);
						list2.Add(zip);
						foreach (ZipArchiveEntry zipEntry in zip.Entries)
						{
							if (zipEntry.FullName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
							{
								list.Add(new CSVZipEntryReader(zipEntry, file));
							}
						}
					}
				}
			}
			catch
			{
				DisposeEnumeralbeItems(list);
				DisposeEnumeralbeItems(list2);
				throw;
			}
			return (list, list2);
		}

		private void RemoveAllDataFromFile(VerkauferFileBase file, bool deleteVerkauferFileEntry)
		{
			if (deleteVerkauferFileEntry)
			{
				SqlHandler.SqlExecuteNonQuery((Command)file.ToDeleteBuilder());
				return;
			}
			SqlHandler.SqlExecuteNonQuery((Command)new DeleteBuilder
			{
				TableName = TableName.FromMappableObject<VerkauferFileRow>(),
				Where = FieldValueComparer.FromMappableObject<VerkauferFileRow>("FileID", Operator.EqualTo, file.ID, true)
			});
		}
	}
}

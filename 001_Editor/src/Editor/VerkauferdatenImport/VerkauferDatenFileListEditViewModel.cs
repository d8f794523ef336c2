/*
 * Imports seller CSV data into the database and keeps the list of imported files. The two load
 * commands collect paths from a folder or a file dialog and pass them to LoadFiles, which runs the
 * import inside a progress dialog. OpenCSVFiles opens readers for plain CSV files and for CSV
 * entries inside ZIP archives. Each reader then gets a file entry, found by name or inserted; the
 * entry's old rows are deleted and its parsed lines are inserted in batches. Afterwards Items is
 * reset and FileAddedOrRemoved is raised, as it also is after list deletes.
 */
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

		/// <summary>
		/// Raised when an import run ends, including after a cancel or an exception, and after
		/// items are deleted from the list.
		/// </summary>
		public event EventHandler FileAddedOrRemoved;

		public ICommand LoadDirectoryCommand
		{
			get
			{
				if (_LoadDirectoryCommand == null)
				{
					// Created on first access and reused afterwards. It scans the chosen folder
					// and all its subfolders and passes every path on, but OpenCSVFiles keeps only
					// names ending in .csv or .zip.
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
				if (_LoadFilesCommand == null)
				{
					_LoadFilesCommand = new RelayICommand(delegate(object p)
					{
						// Multiple selection is allowed. Choosing All Files still imports only
						// .csv and .zip paths, because other paths are skipped when the files are
						// opened.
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

		/// <summary>
		/// Adding items through the list editor is not supported; files enter the list only through
		/// the load commands.
		/// </summary>
		protected sealed override SelectableVerkauferFile GetNewAddItem(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
		{
			throw new NotSupportedException();
		}

		protected override SelectBuilder GetSelelectBuilder()
		{
			// Loads every file column plus NumberOfRows, a subquery that counts the row records
			// whose FileID equals the file's ID. Results are sorted by file name, ascending.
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
				OrderBy = OrderBy.FromMappableObject<VerkauferFileBase>("FileName", SortDirection.Ascending, appendIfAlreadyExists: true)
			};
		}

		/// <summary>
		/// Editing an item through the list editor is not supported either.
		/// </summary>
		protected sealed override bool ModifyItem(SelectableVerkauferFile copy)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// The base class does the deletion; afterwards listeners are told that the set of files
		/// changed.
		/// </summary>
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

		/// <summary>
		/// Looks up the file record by exact file name, so importing the same path again reuses its
		/// ID instead of adding a second entry. When no record exists, a new VerkauferFile is
		/// inserted. The value returned from executing the insert is stored as its ID, which the
		/// rows later reference as FileID.
		/// </summary>
		private VerkauferFileBase GetOrCreateVerkauferFileEntry(string filename)
		{
			VerkauferFileBase verkauferFileBase = SqlHandler.SqlExecuteMapSingle<VerkauferFileBase>(new SelectBuilder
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
			verkauferFileBase.ID = SqlHandler.SqlExecuteNonQuery(verkauferFileBase.ToInsertBuilder(false));
			return verkauferFileBase;
		}

		/// <summary>
		/// Runs the import for all given paths. dlg must be the active progress dialog, because its
		/// cancel flag is checked before each file's data is read and before every line.
		/// </summary>
		private void LoadFiles(IEnumerable<string> files, ProgressDialog dlg)
		{
			dlg.CanCancel = true;
			dlg.IsIndeterminate = true;
			dlg.Message = AppEx.AppFindString("openingFiles");
			(List<CSVReader> readers, List<IDisposable> disposablesToClose) = OpenCSVFiles(files);
			// Counts one step per opened reader, so a ZIP archive with three CSV entries counts as
			// three steps.
			VerkauferDatenProgressDialogStepCounter stepCounter = new VerkauferDatenProgressDialogStepCounter(dlg, readers.Count, resourceKeyDescriptionStepXOfYStepNameZ: "sellerDataImportProgressDialogFileXOfYDescriptionZ");
			// The finally block also runs on the early returns after a cancel and on exceptions.
			// Every reader and archive is therefore closed, and listeners are notified in every
			// case.
			try
			{
				dlg.IsIndeterminate = false;
				foreach (CSVReader reader in readers)
				{
					dlg.IsIndeterminate = true;
					stepCounter.BeginStep(reader.DisplayFileName);
					VerkauferFileBase fileEntry = GetOrCreateVerkauferFileEntry(reader.FileName);
					dlg.Message = AppEx.AppFindString("deletingPreviousData");
					// Only the rows are deleted here. The entry stays, so its ID remains valid for
					// the rows about to be inserted, and importing a file again replaces its data.
					RemoveAllDataFromFile(fileEntry, false);
					List<VerkauferFileRow> rows = new List<VerkauferFileRow>();
					rows.Capacity = 10000;
					// A cancel at this point leaves the file entry in place with its old rows
					// already deleted.
					if (dlg.IsCanceled)
					{
						return;
					}
					dlg.Message = AppEx.AppFindString("readingFile");
					// When the reader reports a length, the dialog switches to a determinate bar
					// whose value follows the read position.
					reader.Open(out long? length);
					if (length.HasValue)
					{
						dlg.IsIndeterminate = false;
						dlg.Max = length.Value;
					}
					int lineNumber = 0;
					while (!dlg.IsCanceled)
					{
						List<string> values = reader.ReadNextLine(out long? position);
						// A null result marks the end of input.
						if (values == null)
						{
							break;
						}
						if (position.HasValue)
						{
							dlg.Value = position.Value;
						}
						// A line whose GTIN column is missing or is not a whole number is skipped
						// and does not advance lineNumber. LineNumber therefore counts stored
						// rows, not physical lines.
						if (values.TryGet(ColumnIndex.GTIN, out string gtinText) && long.TryParse(gtinText, out long gtin))
						{
							VerkauferFileRow row = new VerkauferFileRow
							{
								FileID = fileEntry.ID,
								LineNumber = lineNumber,
								GTIN = gtin,
								ArtikelName = values[ColumnIndex.ArtikelName],
								MM1KT = values[ColumnIndex.MM1HauptgruppeKT],
								MM1LT = values[ColumnIndex.MM1HauptgruppeLT],
								MM2KT = values[ColumnIndex.MM2WarengruppeKT],
								MM2LT = values[ColumnIndex.MM2WarengruppeLT],
								MM3KT = values[ColumnIndex.MM3KT],
								MM3LT = values[ColumnIndex.MM3LT],
								MM4KT = values[ColumnIndex.MM4KT],
								MM4LT = values[ColumnIndex.MM4LT],
								MM5KT = values[ColumnIndex.MM5KT],
								MM5LT = values[ColumnIndex.MM5LT],
								MM6KT = values[ColumnIndex.MM6FarbeKT],
								MM6LT = values[ColumnIndex.MM6FarbeLT],
								MM7KT = values[ColumnIndex.MM7GroesseKT],
								MM7LT = values[ColumnIndex.MM7GroesseLT],
								MM8KT = values[ColumnIndex.MM8LieferantKT],
								MM8LT = values[ColumnIndex.MM8LieferantLT],
								MM9KT = values[ColumnIndex.MM9SaisonKT],
								MM9LT = values[ColumnIndex.MM9SaisonLT],
								Lieferantenfarbe = values[ColumnIndex.LieferantenFarbe],
								Zusatztext = values[ColumnIndex.Zusatztext]
							};
							rows.Add(row);
							// Flushes every 10,000 rows as one multi-row insert. For 25,000 valid
							// rows that means two inserts here and one insert of 5,000 rows after
							// the loop.
							if (rows.Count >= 10000)
							{
								dlg.Message = AppEx.AppFindString("insertingXRows", rows.Count);
								SqlHandler.SqlExecuteNonQuery(rows.ToInsertBuilder(isMultipleInsert: true));
								rows.Clear();
								dlg.Message = AppEx.AppFindString("readingFile");
							}
							lineNumber++;
						}
					}
					// On a cancel, batches that were already inserted stay in the database, and
					// the rows still buffered are dropped.
					if (dlg.IsCanceled)
					{
						return;
					}
					if (rows.Count > 0)
					{
						dlg.Message = AppEx.AppFindString("insertingXRows", rows.Count);
						SqlHandler.SqlExecuteNonQuery(rows.ToInsertBuilder(isMultipleInsert: true));
					}
					// Fills the bar for a finished file whose length was known.
					if (!dlg.IsIndeterminate)
					{
						dlg.Value = dlg.Max;
					}
				}
			}
			finally
			{
				DisposeEnumeralbeItems(readers);
				DisposeEnumeralbeItems(disposablesToClose);
				// Items is set to null whether the run finished, was canceled or failed.
				Items = null;
				RaiseFileAddedOrRemoved();
			}
		}

		private void LoadFiles(IEnumerable<string> files)
		{
			// Wraps the import in a progress dialog. The dialog object is handed to the worker so
			// that it can report progress and see cancellation.
			ProgressDialog.Show(delegate(ProgressDialog dlg)
			{
				LoadFiles(files, dlg);
			}, true, null);
		}

		/// <summary>
		/// Returns the opened readers together with the ZIP archives that must stay open while
		/// their entries are read; the caller disposes both lists.
		/// </summary>
		private (List<CSVReader>, List<IDisposable>) OpenCSVFiles(IEnumerable<string> files)
		{
			List<CSVReader> readers = new List<CSVReader>();
			List<IDisposable> disposablesToClose = new List<IDisposable>();
			try
			{
				foreach (string file in files)
				{
					// Paths ending in neither .csv nor .zip are ignored.
					if (file.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
					{
						readers.Add(new CSVStreamReader(File.OpenRead(file), file));
					}
					if (file.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
					{
						// The archive is not disposed here, because its entry readers read from it
						// later; it is collected for the caller to close.
						ZipArchive zip = ZipFile.OpenRead(file);
						disposablesToClose.Add(zip);
						foreach (ZipArchiveEntry zipEntry in zip.Entries)
						{
							if (zipEntry.FullName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
							{
								// Only entries whose full name ends in .csv are read from the
								// archive.
								readers.Add(new CSVZipEntryReader(zipEntry, file));
							}
						}
					}
				}
			}
			catch
			{
				// If opening any file fails, everything opened so far is disposed before the
				// exception is rethrown.
				DisposeEnumeralbeItems(readers);
				DisposeEnumeralbeItems(disposablesToClose);
				throw;
			}
			return (readers, disposablesToClose);
		}

		/// <summary>
		/// When deleteVerkauferFileEntry is true, the file record itself is deleted. When it is
		/// false, only the record's rows are deleted by FileID and the record is kept.
		/// </summary>
		private void RemoveAllDataFromFile(VerkauferFileBase file, bool deleteVerkauferFileEntry)
		{
			if (deleteVerkauferFileEntry)
			{
				SqlHandler.SqlExecuteNonQuery(file.ToDeleteBuilder());
				return;
			}
			SqlHandler.SqlExecuteNonQuery(new DeleteBuilder
			{
				TableName = TableName.FromMappableObject<VerkauferFileRow>(),
				Where = FieldValueComparer.FromMappableObject<VerkauferFileRow>("FileID", Operator.EqualTo, file.ID, true)
			});
		}
	}
}

/*
 * Downloads variation pictures from the PIM server, each joined with its variation's GTIN, into a
 * folder tree keyed by that GTIN. The root folder comes from the path parameter or a folder
 * dialog. Execute loads the rows into Item objects, builds a file path for each one and downloads
 * through WebRequestHandler as the current user. Files that already exist and are not older than
 * the picture's change time are skipped.
 */
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.Threading;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;

namespace de.BrileTia.PIM.Tools.PimPicToGTINPic {
	class PimPicToGTINPicTool : ToolBase {
		public override string Name => "PimPicToGTINPic";

		public override UserRole MinUserRole => UserRole.Admin;

		public override bool RequiresDBConnection => true;

		public override bool RequiresUser => true;

		public override bool Execute(bool isCommandLineStart, string[] args) {
			if(!CommandLineHelper.TryGetParam("path", out string path)) {
				// Folder dialogs need an STA thread. A cancelled dialog returns null, which ends
				// the tool with false.
				path = TaskHelper.ExecuteInSTAThread(() => {
					var dialog = new FolderBrowserDialog();
					if (dialog.ShowDialog() == DialogResult.OK) {
						return dialog.SelectedPath;
					}
					return null;
				  }).Result;
				if (path == null)
					return false;
			}
			using (PimConsoleProgress progress = new PimConsoleProgress()) {
				progress.IsIndeterminate = true;
				progress.Message = "Lade Daten...";
				// Progress stays indeterminate while loading; Max is only set once the row count
				// is known.
				List<Item> items = PimTools.CurrentDBConnection.SqlExecuteMapAll<List<Item>, Item>(new SelectBuilder() {
					Fields = new FieldCollection() {
						Field.FromMappableObject<ArtikelVariationBase, Item>(nameof(ArtikelVariationBase.GTIN), nameof(Item.GTIN)),
						TableName.FromMappableObject<VariationPicture>()
					},
					From = JoinBuilder.FromMappableRelation<VariationPicture, ArtikelVariation>(),
					Where = new AndWhere()
					{
						IsNull.FromMappableObject<ArtikelVariationBase>(nameof(ArtikelVariationBase.GTIN), true, true),
						IsNull.FromMappableObject<VariationPicture>(nameof(VariationPicture.Type), true, true)
					},
					OrderBy = OrderBy.FromMappableObject<VariationPicture>("ID", SortDirection.DESC)
				});
				progress.Max = items.Count;
				progress.Value = 0;
				progress.IsIndeterminate = false;
				foreach(Item item in items) {
					progress.Message = "Vorbereiten....";
					progress.Increment();
					// Pads to 13 digits and splits the result into folders. For example, GTIN
					// 12345 gives 0000000012345 and the folder 00/0000000/0000000012345.
					string gtin = Math.Abs(item.GTIN).ToString().PadLeft(13, '0');
					string subTargetFolderPath = System.IO.Path.Combine(path, gtin.Substring(0, 2), gtin.Substring(0, 7), gtin);
					System.IO.Directory.CreateDirectory(subTargetFolderPath);
					string targetFileName = gtin;
					// Main pictures get the bare GTIN as their name. Other pictures append their
					// own name when it is not empty.
					if (!item.IstHauptbild && !string.IsNullOrEmpty(item.Name))
						targetFileName += "_" + item.Name;
					targetFileName += item.Type.Value.GetFileExtension();
					string targetFilePath = System.IO.Path.Combine(subTargetFolderPath, targetFileName);
					System.IO.FileInfo file = new System.IO.FileInfo(targetFilePath);
					// Skips the download when the file exists and either no change time is known
					// or the file was written at or after the change.
					if (file.Exists && (item.ChangedAt == null || file.LastWriteTimeUtc >= item.ChangedAt))
						continue;
					progress.Message = "Download: " + targetFileName;
					try {
						WebRequestHandler.SendRequest(PimTools.CurrentUser, client => {
							// The URL uses Images.SQLIDToID(item.ID) as the file value and always
							// asks for the original size.
							client.DownloadFile(PimTools.CurrentSettings.ConnectionPoint.PimServerAddress + "/api/v1/picture?size=original&file=" + Images.SQLIDToID(item.ID), targetFilePath);
						});
					}
					catch (Exception) {
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Adds the variation's GTIN, mapped from the aliased GTIN column of the join, to the
		/// picture row.
		/// </summary>
		class Item : VariationPicture {
			private Int64 _GTIN;
			[MappableAttribute]
			public Int64 GTIN {
				get {
					return _GTIN;
				}
				set {
					_GTIN = value;
					RaisePropertyChanged("GTIN");
				}
			}
		}
	}
}

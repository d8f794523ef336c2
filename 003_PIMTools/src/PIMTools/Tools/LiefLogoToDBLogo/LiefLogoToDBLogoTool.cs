/*
 * Lets the user choose a folder in a dialog on an STA thread, then handles each .jpg file directly
 * in it. Each file name is split at its first underscore into a supplier shortcut and an optional
 * logo name. The supplier's ID is looked up by ShortCutIM32, a LieferantenLogoPic row is inserted,
 * and the file is uploaded to the server's Logo endpoint, keyed by the new row's ID. Files whose
 * prefix matches no supplier are skipped.
 */
using System;
using System.IO;
using System.Windows.Forms;
using de.BrileTia.Core.Threading;
using de.BrileTia.Core.Web;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Tools.LiefLogoToDBLogo
{
    class LiefLogoToDBLogoTool : ToolBase
	{
		public override string Name
		{
			get { return "LiefLogoToDBLogo"; }
		}

		public override bool RequiresDBConnection
		{
			get
			{
				return true;
			}
		}

		public override bool RequiresUser => true;

		public override bool Execute(bool isCommandLineStart, string[] args)
		{
			Console.WriteLine("Ordner wählen");
			string picPath = TaskHelper.ExecuteInSTAThread(() =>
			{
				var fbd = new FolderBrowserDialog();
				if (fbd.ShowDialog() != DialogResult.OK)
					return null;

				return fbd.SelectedPath;
			}).Result;

			if (picPath == null)
				return false;

			Console.WriteLine("Suche dateien...");
			// Without a SearchOption, only files directly in the folder are found.
			string[] picFiles = Directory.GetFiles(picPath, "*.jpg");

			using (var progress = new PimConsoleProgress(picFiles))
			{
				foreach (var file in picFiles)
				{
					progress.Increment();
					string fileName = Path.GetFileNameWithoutExtension(file);
					string name = null;

					// For example, "1580_gross.jpg" gives shortcut "1580" and name "gross", while
					// "1580.jpg" gives name null.
					int split = fileName.IndexOf('_');
					if (split > 0)
					{
						name = fileName.Substring(split + 1);
						fileName = fileName.Substring(0, split);
					}

					// ExecuteScalar yields null when no supplier has this shortcut, which is what
					// causes the file to be skipped.
					var lieferantID = new SelectBuilder()
					{
						Fields = Field.FromMappableObject<Lieferant>(nameof(Lieferant.ID), true),
						From = TableName.FromMappableObject<Lieferant>(),
						Where = FieldValueComparer.FromMappableObject<Lieferant>(nameof(Lieferant.ShortCutIM32), Operator.Equals, fileName)
					}.ExecuteScalar<long?>();

					if (lieferantID != null)
					{
						var logo = new LieferantenLogoPic()
						{
							LieferantID = lieferantID.Value,
							Name = name,
							Type = file.FindType()
						};
						// The row is inserted before the upload because its new ID names the
						// uploaded file.
						logo.ID = logo.ToInsertBuilder().ExecuteNonQuery();
						// The callback adds the current user's info to the upload request.
						Upload.UploadMultipartFormData(PimTools.CurrentSettings.ConnectionPoint.PimServerAddress + "/api/v1/Logo?file=" + logo.ID.SQLIDToID(),
							(client) => WebRequestHandler.AddUserInfo(client, PimTools.CurrentUser),
							null,
							new FileUploadInfo(file, File.OpenRead(file)));
					}
				}
			}

			return true;
		}
	}
}

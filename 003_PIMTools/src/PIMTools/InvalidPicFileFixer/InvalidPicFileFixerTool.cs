/*
 * Asks for a folder, defaulting to the picture path, and walks all its files and subfolders in
 * parallel. A file is renamed when its name repeats the prefix before the first underscore or ends
 * in a doubled ".jpg". When the new name already exists, the file is deleted instead.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace de.BrileTia.PIM.Tools.InvalidPicFileFixer
{
	internal class InvalidPicFileFixerTool : ToolBase
	{
		public override string Name => "InvalidPicFileFixer";

		public override bool Execute(bool isCommandLineStart, string[] args)
		{
			try
			{
				Console.Write("Ordner (" + Data.Images.PicturePath + "): ");

				string path = Console.ReadLine();

				if (string.IsNullOrWhiteSpace(path))
				{
					path = Data.Images.PicturePath;
				}

				object moveLock = new object();
				Parallel.ForEach(Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories), file =>
				{
					string filename = Path.GetFileName(file);
					string filedir = Path.GetDirectoryName(file);

					int index = filename.IndexOf('_');

					// Names with no underscore, or starting with one, have no prefix and are
					// skipped.
					if (index <= 0)
					{
						return;
					}

					string art = filename.Substring(0, index);

					// The second Replace uses the prefix's numeric form, e.g. "007_7_x.jpg.jpg":
					// the prefix "007" parses to 7, "007_7" becomes "007", and the result is
					// "007_x.jpg".
					string newfilename = filename.Replace(art + "_" + art, art).Replace(art + "_" + (long.TryParse(art, out long nummer) ? nummer.ToString() : art), art).Replace(".jpg.jpg", ".jpg");

					if (newfilename != filename)
					{
						string newfilepath = Path.Combine(filedir, newfilename);

						// Holding the lock around the exists check and the move means two workers
						// that produce the same target cannot both see it as missing.
						lock (moveLock)
						{
							if (File.Exists(newfilepath))
							{
								Console.WriteLine("Duplicate deleting " + filename);
								File.Delete(file);
							}
							else
							{
								Console.WriteLine("Renaming " + filename + " -> " + newfilename);
								File.Move(file, newfilepath);
							}
						}
					}

				});

				Console.WriteLine("Done");
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}

			// Waits for Enter before returning, also after an exception has been printed.
			Console.ReadLine();

			return true;
		}
	}
}

/*
 * Strips embedded metadata from image files by decoding each one and saving a fresh bitmap copy in
 * the same format. All files below a chosen directory are scanned in parallel and filtered by
 * FilerFileName. A file is rewritten only when the re-encoded bytes differ in length from the
 * original, and failures are printed per file without stopping the loop.
 */
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace de.BrileTia.PIM.Tools.ExifRemover
{
	class ExifRemoverTool : ToolBase
	{
		#region Properties (2) 

		public override string Info => "Entfernt die Exif-Daten eines Bildes.";

		public override string Name => "ExifRemover";

		#endregion Properties 

		#region Methods (2) 

		// Public Methods (1) 

		public override bool Execute(bool isCommandLineStart, string[] args)
		{
			string directory = CommandLineHelper.SelectDirectory(Images.PicturePath);
			if (directory == null)
				return false;

			Console.WriteLine("Suche...");

			Parallel.ForEach(Directory.EnumerateFiles(directory, "*", SearchOption.AllDirectories).Where(FilerFileName), (file, state) =>
			{
				var type = ImageTypeExtensions.FindType(file);

				// The whole file is copied into memory and its stream is closed before decoding,
				// so the same path can later be reopened for writing while the image is still
				// held.
				using (MemoryStream ms = new MemoryStream())
				{
					using (FileStream fs = File.OpenRead(file))
					{
						if (fs.Length == 0) // gesperrt
							return;

						ms.Capacity = (int)fs.Length;

						fs.CopyTo(ms);
					}

					ms.Position = 0;

					try
					{
						using (Image img = Image.FromStream(ms))
						{
							// Copying into a new Bitmap keeps the pixels but not the original
							// property items, so the saved result carries no metadata.
							using (Bitmap bmp = new Bitmap(img))
							{

								using (MemoryStream ms2 = new MemoryStream((int)ms.Length))
								{
									bmp.Save(ms2, Images.GetImageFormat(type.Value));

									// Equal length is taken to mean that nothing was removed, so
									// the file is left untouched and marked with X.
									if (ms2.Length == ms.Length)
									{
										Console.WriteLine("X: " + file);
									}
									else
									{
										ms2.Position = 0;

										using (FileStream fs2 = File.Open(file, FileMode.Create, FileAccess.Write, FileShare.None))
										{
											ms2.CopyTo(fs2);

											Console.WriteLine(file);
										}
									}
								}
							}
						}
					}
					catch (Exception ex)
					{
						Console.WriteLine("Error: " + file);
						Console.WriteLine(ex.ToString());
					}
				}
			});

			return true;
		}

		// Private Methods (1) 

		private bool FilerFileName(string arg)
		{
			// The only files accepted are those with a recognised image type that are not cache
			// files and whose path does not contain a \backup\ segment after its first character.
			if (!ImageTypeExtensions.FindType(arg).HasValue)
				return false;

			if (Images.IsCacheName(arg))
				return false;

			if (arg.IndexOf("\\backup\\") > 0)
				return false;

			return true;
		}

		#endregion Methods 
	}
}

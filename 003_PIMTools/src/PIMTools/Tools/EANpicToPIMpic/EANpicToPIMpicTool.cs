/*
 * Imports the files directly in the source folder whose names are a number, optionally followed by
 * an underscore and a picture type. It uploads each one under that number through UploadFile and
 * needs no database.
 */
using System.IO;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Tools.EANpicToPIMpic
{
	internal class EANpicToPIMpicTool : ToPIMpicToolBase
	{
		public override string Name
		{
			get { return "EANpicToPIMpic"; }
		}

		public override bool RequiresDBConnection
		{
			get
			{
				return false;
			}
		}

		protected override void OnImport(string sourceDir)
		{
			ImportDir(sourceDir, SearchOption.TopDirectoryOnly, ImportFile);
		}
		private void ImportFile(string file)
		{

			var fileName = Path.GetFileNameWithoutExtension(file);

			string gtinString = null;
			string picTyp = null;

			// For example, "4012345678901_2" gives GTIN 4012345678901 and type "2". A name with no
			// underscore, or one that starts with "_", is parsed whole, so "_2" fails TryParse and
			// is skipped.
			var split = fileName.IndexOf('_');
			if (split > 0)
			{
				gtinString = fileName.Substring(0, split);
				picTyp = fileName.Substring(split + 1);
			}
			else
			{
				gtinString = fileName;
			}

			if (!long.TryParse(gtinString, out long gtin))
				return;

			UploadFile(gtin, picTyp, file);
		}
	}
}

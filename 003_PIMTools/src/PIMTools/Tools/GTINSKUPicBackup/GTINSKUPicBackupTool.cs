/*
 * Backs up product images. For every row of ImageBackupHelper.BaseSelectBuilder, it builds the
 * stored picture's file path and passes it, with the supplier, variation and picture data, to
 * ImageBackupHelper.Create. It then prints the source, target and result. An artvarid parameter
 * narrows the rows to one article variation.
 */
using de.BrileTia.Data;
using de.BrileTia.Data.Extensions;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Data.Extensions;
using de.BrileTia.PIM.Objects;
using MySqlConnector;
using System;

namespace de.BrileTia.PIM.Tools.GTINSKUPicBackup
{
	class GTINSKUPicBackupTool : ToolBase
	{
		#region Properties (2) 

		public override string Name => "GTINSKUPicBackup";

		public override bool RequiresDBConnection => true;

		#endregion Properties 

		#region Methods (1) 

		// Public Methods (1) 

		public override bool Execute(bool isCommandLineStart, string[] args)
		{
			var select = ImageBackupHelper.BaseSelectBuilder;

			// When artvarid is missing or does not parse as a number, no filter is added and all
			// rows are processed.
			if (CommandLineHelper.TryGetParam("artvarid", out string artvaridString) && long.TryParse(artvaridString, out long artvarid))
			{
				select.GetWhereAsAnd().Add(FieldValueComparer.FromMappableObject<ArtikelVariation>("ID", Operator.Equals, artvarid, true));
			}

			ConnectionHandler.SqlExecuteMap<ImageBackupHelper.DataRow>(select, item =>
			{
				// The path is PicturePath, then the subfolder from Images.GetPath for the picture
				// ID, then the ID followed by the extension of its image type.
				string filepath = System.IO.Path.Combine(
					de.BrileTia.PIM.Data.Images.PicturePath,
					de.BrileTia.PIM.Data.Images.GetPath(item.Picture.ID),
					item.Picture.ID.ToString() + item.Picture.Type.Value.GetFileExtension());

				var result = ImageBackupHelper.Create(
					source: filepath,
					lieferant: item.Lieferant,
					variation: item.Variation,
					picture: item.Picture,
					targetFilePath: out string tempFile);

				// tempFile is the target path handed back by Create through its out parameter.
				Console.WriteLine($"{item.Picture.ID}: {filepath} -> {tempFile} ({result})");

				return true;
			});

			return true;
		}

		#endregion Methods 
	}
}

/*
 * Matches supplier image files named article_color[_type] to article variations in the database
 * and uploads each file under every matching variation's GTIN. OnStart chooses the format from the
 * "type" parameter or a console menu, and OnImport then dispatches on it. In Direct format the
 * chosen folder belongs to one supplier, who is picked interactively. In INFOMAN format each
 * subfolder is named by a supplier's ShortCutIM32. A static set of target file names, shared by
 * all instances and threads under a lock, lets each GTIN/type target be uploaded only once per
 * process, even when several source files match it.
 */
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Tools.IMpicToPIMpic
{
	internal class IMpicToPIMpicTool : ToPIMpicToolBase
	{
		/// <summary>
		/// Both fields are static, so the set of already uploaded targets lives for the whole
		/// process and is never cleared here.
		/// </summary>
		private static readonly object existingFilesLock = new object();
		private static HashSet<string> existingFiles = new HashSet<string>();

		public override string Name
		{
			get { return "IMpicToPIMpic"; }
		}

		public override bool RequiresDBConnection
		{
			get
			{
				return true;
			}
		}

		public PicFormat LineFormat { get; private set; }

		protected override void OnImport(string sourceDir)
		{
			// LineFormat is set by OnStart, which returns false for Undefined, so this switch
			// expects OnStart to have succeeded first.
			switch (LineFormat)
			{
				case PicFormat.INFOMAN:
					ImportInfoman(sourceDir);
					break;
				case PicFormat.Direct:
					ImportDirect(sourceDir);
					break;
				default:
					throw new InvalidOperationException("Unbekanntes Format: " + LineFormat);
			}
		}

		protected override bool OnStart()
		{
			LineFormat = SelectLineFormat();

			if (LineFormat == PicFormat.Undefined)
				return false;

			return true;
		}

		private static PicFormat SelectLineFormat()
		{
			PicFormat result;
			// A "type" parameter parsed as a PicFormat enum name skips the menu entirely.
			if (CommandLineHelper.TryGetEnumParam<PicFormat>("type", out result))
				return result;

			Console.WriteLine("1 - INFOMAN Format");
			Console.WriteLine("    => Ausgewählter Ordner");
			Console.WriteLine("       => 1580                  Kurztext Lieferant");
			Console.WriteLine("          => 15002_01.jpg       Bildname aus Artikelname + '_' + Lieferantenfarbe bis erstes Leerzeichen");
			Console.WriteLine("          => 15002_03.jpg");
			Console.WriteLine("          => 15013_05.jpg");
			Console.WriteLine("          => ...");
			Console.WriteLine("       => 2255                  DutchBag");
			Console.WriteLine("          => 06.0121_16.jpg     Artikel: 06.0121; Lieferantenfarbe: 16 blau ");
			Console.WriteLine("          => ...");
			Console.WriteLine("       => ...");
			Console.WriteLine("2 - Direkt");
			Console.WriteLine("    => Ausgewählter Ordner");
			Console.WriteLine("       => 15002_01.jpg          Bildname aus Artikelname + '_' + Lieferantenfarbe bis erstes Leerzeichen");
			Console.WriteLine("       => 15002_03.jpg          Artikel: 15002; Lieferantenfarbe: 03 rot ");
			Console.WriteLine("       => 15013_05.jpg");
			Console.WriteLine();

			CommandLineHelper.EnterNumberResult numberSelectResult;
			// Repeats until the user enters 1 or 2 or presses Escape, which returns Undefined and
			// makes OnStart fail.
			while (true)
			{
				numberSelectResult = CommandLineHelper.EnterNumber("Eingabe: ", null, 1);
				if (numberSelectResult.Key == ConsoleKey.Escape)
					return PicFormat.Undefined;

				if (numberSelectResult.Number == 1 ||
					numberSelectResult.Number == 2)
					break;
			}

			// The menu number is cast straight to PicFormat, so 1 and 2 must equal the enum values
			// of INFOMAN and Direct.
			return (PicFormat)numberSelectResult.Number.Value;
		}

		private void ImportDirect(string inDir)
		{
			var lief = CommandLineHelper.SelectLieferant();
			if (lief == null)
				return;

			ImportDir(inDir, SearchOption.TopDirectoryOnly, file => ImportFile(file, lief));
		}

		private void ImportFile(string fullSourceFilePath, Lieferant lief)
		{
			var fileName = Path.GetFileNameWithoutExtension(fullSourceFilePath);
			// For example, "15002_03_2" gives article "15002", color "03", type "2" and SKU
			// "15002_03", while "15002_03" has no type. Names without any underscore are ignored.
			var split = fileName.IndexOf('_');
			if (split < 0)
				return;

			var artName = fileName.Substring(0, split);
			var colorName = fileName.Substring(split + 1);
			split = colorName.IndexOf('_');
			string picTyp = null;
			if (split > 0)
			{
				picTyp = colorName.Substring(split + 1);
				colorName = colorName.Substring(0, split);
			}

			var sku = $"{artName}_{colorName}";

			// A variation matches if SKU or SKU2 equals the built SKU, or if the article's Name or
			// AlternativName equals the article part and the supplier color starts with the color
			// part plus a space. Every match must also belong to the chosen supplier. For example,
			// color "03" matches "03 rot" but not "030 grün".
			var query = new SelectBuilder()
			{
				Fields = TableName.FromMappableObject<ArtikelVariation>(),
				From = JoinBuilder.FromMappableRelation<ArtikelVariation, Artikel>(),
				Where = new AndWhere()
				{
					new OrWhere()
					{
						FieldValueComparer.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.SKU), Operator.Equals, sku),
						FieldValueComparer.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.SKU2), Operator.Equals, sku),
						new AndWhere()
						{
							new OrWhere()
							{
								FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.Name), Operator.Equals, artName),
								FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.AlternativName), Operator.Equals, artName),
							},
							Like.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.Lieferantfarbe), colorName + " %"),
						},
					},
					FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.LieferantID), Operator.Equals, lief.ID),
				},

			};

			foreach (var item in query.ExecuteMapAll<ArtikelVariation>())
			{
				// Variations without a GTIN have no target name and are skipped.
				if (item.GTIN == null)
					continue;

				// The GTIN is zero-padded to 13 digits, so 4012345 with type "2" becomes
				// "0000004012345_2.jpg".
				var picName = item.GTIN.ToString().PadLeft(13, '0');
				var fullPicPath = (picTyp != null ? $"{picName}_{picTyp}" : picName) + ".jpg";
				bool execute = false;
				// Checking and adding inside one lock means two threads with the same target
				// cannot both go on to upload it.
				lock (existingFilesLock)
				{
					if (!existingFiles.Contains(fullPicPath))
					{
						existingFiles.Add(fullPicPath);
						execute = true;
					}
				}

				if (execute)
					UploadFile(item.GTIN.Value, picTyp, fullSourceFilePath);
			}
		}

		private void ImportInfoman(string indir)
		{
			// Only immediate subfolders are read, and each folder's last path segment, such as
			// "1580", is looked up as the supplier's ShortCutIM32. Folders with no matching
			// supplier are skipped.
			var dirs = Directory.GetDirectories(indir);
			for (var i = 0; i < dirs.Length; i++)
			{
				Console.WriteLine($"{dirs[i]} ({i + 1}/{dirs.Length})");
				var uri = new Uri(dirs[i]);
				var sname = uri.Segments.Last();
				var query = new SelectBuilder()
				{
					Fields = Field.All,
					From = TableName.FromMappableObject<Lieferant>(),
					Where = FieldValueComparer.FromMappableObject<Lieferant>(nameof(Lieferant.ShortCutIM32), Operator.Equals,
						sname),
				}.AddSupplierLimit<Lieferant>("Lieferant");
				var lief = query.ExecuteMapSingle<Lieferant>();
				if (lief == null)
					continue;

				ImportDir(dirs[i], SearchOption.TopDirectoryOnly, file => ImportFile(file, lief));
			}
		}
	}
}

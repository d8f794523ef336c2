/*
 * Enriches a CSV of merchant article number, supplier and EAN with database counts: pictures and
 * characteristics per article variation, plus pictures linked by GTIN. Input is read in batches of
 * up to 10000 distinct EANs. Each batch runs one correlated-subquery select keyed by GTIN and two
 * grouped selects, and ReadResults writes the counts into the matching row lists in place. Prepare
 * writes the header first, then rows follow in input order. Invalid EANs pass through unqueried,
 * and the EAN set spans all batches, so repeats are dropped across the whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using de.BrileTia.Core;
using de.BrileTia.Core.IO;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;
using MySqlConnector;

namespace de.BrileTia.PIM.Tools.Auswertung
{
	class ArtikelVariationStatistikTool : AnreicherndeAuswertungBase
	{
		/// <summary>
		/// Limits distinct valid EANs per batch and so the size of the IN lists; rows with invalid
		/// EANs do not count toward it.
		/// </summary>
		private const int BatchSize = 10000;
		/// <summary>
		/// Cell positions within each row list, matching columnsOutput: 0 to 2 come from the input,
		/// 3 to 8 are filled from query results.
		/// </summary>
		private const int ColumnIndexDetailbilder = 4;
		private const int ColumnIndexEAN = 2;
		private const int ColumnIndexGtinDetailbilder = 8;
		private const int ColumnIndexGtinHauptbilder = 7;
		private const int ColumnIndexHauptbild = 3;
		private const int ColumnIndexMerkmaleArtikel = 5;
		private const int ColumnIndexMerkmaleVariation = 6;

		private static readonly string[] columnsInput =
			new[] { "Artikel-Nr. Händler", "Lieferant", "EAN" };

		private static readonly string[] columnsOutput = new[]
		{
			"Artikel-Nr. Händler",
			"Lieferant",
			"EAN",
			"Hauptbilder",
			"Detailbilder",
			"Merkmale Artikel",
			"Merkmale Variation",
			"GTIN-Hauptbilder",
			"GTIN-Detailbilder"
		};

		public override string Name { get { return "ArtikelVariationStatistik"; } }

		/// <summary>
		/// Set by the J/N prompt; when true, rows with no nonblank cell beyond the first three are
		/// not written.
		/// </summary>
		public bool RemoveEmptyLines { get; private set; }

		public override bool Execute(bool isCommandLineStart, string[] args)
		{
			Console.WriteLine("Format Eingabedatei:");
			Console.WriteLine(string.Join(", ", columnsInput));
			Console.WriteLine("Zeile 1 (Kopfzeile) wird in der Eingabedatei übersprungen.");
			Console.WriteLine();
			Console.WriteLine("Leere Zeilen entfernen? J/N");
			// J or Y enables the flag and any other key leaves it false; this prompt comes before
			// the base class asks for files.
			var key = Console.ReadKey().Key;
			if (key == ConsoleKey.J || key == ConsoleKey.Y)
				RemoveEmptyLines = true;
			return base.Execute(isCommandLineStart, args);
		}

		protected override void Execute(StreamReader reader, StreamWriter writer, PimConsoleProgress progress, bool isCommandLineStart, string[] args)
		{
			// Kept outside the batch loop so only the first CSV line of the whole file is dropped.
			var headerSkipped = false;
			var eans = new HashSet<long>();
			do
			{
				var lineLookup = new Dictionary<long, List<string>>();
				var linesToWrite = new List<List<string>>();
				while (BatchSize > lineLookup.Count)
				{
					var line = CSVUtility.ReadNextCSVLine(reader);
					if (line == null)
						break;
					if (!headerSkipped)
					{
						headerSkipped = true;
						continue;
					}
					// A row lacking a third cell or with a non-numeric EAN is written unchanged
					// but never queried; "4006381333931" parses, "40-06" does not.
					if (!line.TryGet(ColumnIndexEAN, out var eanStr) || !long.TryParse(eanStr, out var ean))
					{
						progress.AddLineToOutput($"Ungültige EAN '{eanStr}'! Zeile: {string.Join("; ", line)}");
						linesToWrite.Add(line);
						continue;
					}
					// HashSet.Add returns false on a repeat, so a later occurrence of an EAN is
					// logged and not written at all.
					if (!eans.Add(ean))
					{
						progress.AddLineToOutput($"Doppelte EAN '{eanStr}'! Zeile: {string.Join("; ", line)}");
						continue;
					}
					linesToWrite.Add(line);
					lineLookup.Add(ean, line);
				}

				// Stops once the reader is exhausted and nothing was collected; a final partial
				// batch is still processed on the pass before.
				if (lineLookup.Count == 0 && linesToWrite.Count == 0)
					break;

				// Each count subquery is tied to the outer ArtikelVariation row through its mapped
				// relation; picture counts filter on GTINBildGTIN's null check, IstHauptbild and
				// IsEnabled.
				var countMainPicSelect = GetCountPicBuilder(isHauptbild: true);
				var countDetailPicSelect = GetCountPicBuilder(isHauptbild: false);
				var variationMerkmaleSelect = new SelectBuilder
				{
					Fields = Count.All,
					From = TableName.FromMappableObject<VariationsMerkmal>(),
					Where = FieldComparer.FromMappableRelation<ArtikelVariation, VariationsMerkmal>()
				};
				var artikelMerkmalSelect = new SelectBuilder
				{
					Fields = Count.All,
					From = JoinBuilder.FromMappableRelation<Artikel, ArtikelMerkmal>(Join.Inner),
					Where = FieldComparer.FromMappableRelation<ArtikelVariation, Artikel>()
				};

				var sb = new SelectBuilder
				{
					Fields = new FieldCollection
					{
						Field.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.GTIN), nameof(ArtikelVariation.GTIN), true),
						new SubqueryField { Select = countMainPicSelect, Alias = "selecMainPics" },
						new SubqueryField { Select = countDetailPicSelect, Alias = "selectDetailPics" },
						new SubqueryField { Select = variationMerkmaleSelect, Alias = "selectMerkmaleVariation" },
						new SubqueryField { Select = artikelMerkmalSelect, Alias = "selectMerkmaleArtikel" }
					},
					From = TableName.FromMappableObject<ArtikelVariation>(),
					Where = InBuilder<long>.CreateFromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.GTIN), lineLookup.Keys, true)
				};
				// The callback gets the batch row whose EAN equals the returned GTIN and stores
				// each count as text in its column; EANs not found get no values here.
				ReadResults(sb, lineLookup, nameof(ArtikelVariation.GTIN), (ean, line, sqlReader) =>
				{
					line.TrySet(ColumnIndexHauptbild, sqlReader.GetInt32("selecMainPics").ToString(), true);
					line.TrySet(ColumnIndexDetailbilder, sqlReader.GetInt32("selectDetailPics").ToString(), true);
					line.TrySet(ColumnIndexMerkmaleVariation, sqlReader.GetInt32("selectMerkmaleVariation").ToString(), true);
					line.TrySet(ColumnIndexMerkmaleArtikel, sqlReader.GetInt32("selectMerkmaleArtikel").ToString(), true);
				});

				// GTIN picture counts come from separate grouped queries that match
				// VariationPicture.GTINBildGTIN against the batch EANs.
				ReadGtinBilderData(lineLookup, true, ColumnIndexGtinHauptbilder);
				ReadGtinBilderData(lineLookup, false, ColumnIndexGtinDetailbilder);

				foreach (var line in linesToWrite)
				{
					if (RemoveEmptyLines)
					{
						// Trailing blanks are cut first, so an unmatched row like ["1","A","400"]
						// has 3 cells and is skipped, while returned counts such as "0" are
						// nonblank and keep the row.
						TrimEnd(line);
						if (line.Count <= 3)
							continue;
					}
					TrimCells(line);
					writer.WriteCSVRow(line);
					// Flushing after each row under a debugger lets the output file be inspected
					// while stepping.
					if (System.Diagnostics.Debugger.IsAttached)
						writer.Flush();
				}

				// The byte position can run ahead of parsed rows because StreamReader reads the
				// stream in buffered blocks.
				progress.Value = reader.BaseStream.Position;
			} while (true);
		}

		protected override bool Prepare(string inputFile, StreamReader reader, string outFile, StreamWriter writer, bool isCommandLineStart, string[] args)
		{
			// Writes the nine-column header; the input's own header line is skipped, not copied.
			writer.WriteCSVRow(columnsOutput);
			return true;
		}

		private static SelectBuilder GetCountPicBuilder(bool isHauptbild)
		{
			return new SelectBuilder
			{
				Fields = Count.All,
				From = TableName.FromMappableObject<VariationPicture>(),
				Where = new AndWhere
				{
					FieldComparer.FromMappableRelation<VariationPicture, ArtikelVariation>(),
					IsNull.FromMappableObject<VariationPicture>(nameof(VariationPicture.GTINBildGTIN), false, true),
					FieldValueComparer.FromMappableObject<VariationPicture>(nameof(VariationPicture.IstHauptbild), Operator.Equal, isHauptbild, true),
					FieldValueComparer.FromMappableObject<VariationPicture>(nameof(VariationPicture.IsEnabled), Operator.Equal, true, true)
				}
			};
		}

		/// <summary>
		/// Trims whitespace around each cell and leaves null cells as null.
		/// </summary>
		private static void TrimCells(List<string> line)
		{
			for (int i = 0; i < line.Count; i++)
			{
				if (line[i] != null)
					line[i] = line[i].Trim();
			}
		}

		/// <summary>
		/// Removes null or whitespace cells from the end until the first nonblank one, so an
		/// all-blank row becomes empty.
		/// </summary>
		private static void TrimEnd(List<string> line)
		{
			for (int i = line.Count - 1; i >= 0; i--)
			{
				if (!string.IsNullOrWhiteSpace(line[i]))
					break;
				line.RemoveAt(i);
			}
		}

		/// <summary>
		/// Counts enabled pictures of the given main or detail kind per GTINBildGTIN among the
		/// batch EANs, grouped so each EAN yields one result row, and writes that count into
		/// columnIndex.
		/// </summary>
		private void ReadGtinBilderData(Dictionary<long, List<string>> lineLookup, bool istHauptbild, int columnIndex)
		{
			var sb = new SelectBuilder
			{
				Fields = new FieldCollection
				{
					Field.FromMappableObject<VariationPicture>(nameof(VariationPicture.GTINBildGTIN), nameof(VariationPicture.GTINBildGTIN), true),
					new Count((FieldReference)"*").Alias("count")
				},
				From = TableName.FromMappableObject<VariationPicture>(),
				Group = GroupBy.FromMappableObject<VariationPicture>(nameof(VariationPicture.GTINBildGTIN), true),
				Where = new AndWhere
				{
					InBuilder<long>.CreateFromMappableObject<VariationPicture>(nameof(VariationPicture.GTINBildGTIN), lineLookup.Keys, true),
					FieldValueComparer.FromMappableObject<VariationPicture>(nameof(VariationPicture.IstHauptbild), Operator.Equal, istHauptbild, true),
					FieldValueComparer.FromMappableObject<VariationPicture>(nameof(VariationPicture.IsEnabled), Operator.Equal, true, true)
				}
			};
			ReadResults(sb, lineLookup, nameof(VariationPicture.GTINBildGTIN), (ean, line, sqlReader) =>
			{
				line.TrySet(columnIndex, sqlReader.GetInt32("count").ToString(), true);
			});
		}

		/// <summary>
		/// Runs the select and reads the long in eanColumnName from each result row, calling
		/// setValuesCB only when it is a key of lineLookup. When a GTIN appears in several result
		/// rows, later rows overwrite the earlier values.
		/// </summary>
		private void ReadResults(SelectBuilder sb, Dictionary<long, List<string>> lineLookup, string eanColumnName, Action<long, List<string>, MySqlConnector.MySqlDataReader> setValuesCB)
		{
			ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlExecuteReader(sb, sqlReader =>
			{
				while (sqlReader.Read())
				{
					var ean = sqlReader.GetInt64(eanColumnName);
					if (lineLookup.TryGetValue(ean, out var line))
					{
						setValuesCB(ean, line, sqlReader);
					}
				}
			});
		}
	}
}

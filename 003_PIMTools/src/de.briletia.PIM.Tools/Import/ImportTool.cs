/*
 * Imports product data into the PIM database, either from semicolon-separated CSV files on the
 * console or through WPF import dialogs that map columns to fields. Each row becomes a DataSet and
 * passes through ImportDataSet, which resolves supplier, series and characteristic records, finds
 * or creates the article and its variation, writes changed fields, rewrites characteristic links
 * and uploads pictures. Rows run in parallel, so the per-run sets of seen EANs and deleted
 * variation IDs and the per-variation lock table are shared, each guarded by its own lock object.
 * Failed rows, or all rows in verbose mode, go with their messages to a "failed_" file beside the
 * input.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.Collection;
using de.BrileTia.Core.IO;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.Threading;
using de.BrileTia.Core.UI;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Infoman.DBA;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.Metro.Dialogs.ImportExport;
using de.BrileTia.Metro.Dialogs.ImportExport.DataSource;
using de.BrileTia.Metro.Dialogs.ImportExport.Sources;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Tools.Import.VariationSearch;
using de.BrileTia.UI.Dialogs;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;

using FileAccess = System.IO.FileAccess;
using DBObject = de.BrileTia.PIM.Objects.IDAddedChangedObject;
using DbHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Tools.Import;

/// <summary>
/// Console tool entry point. Execute either opens one of the nested dialogs, which call back into
/// ImportDataSet and read CurrentLogLevel, or runs the CSV loop itself.
/// </summary>
public class ImportTool : ToolBase
{
    #region Fields
    /// <summary>
    /// One instance of each loader serves all rows of every import started from this tool,
    /// including rows running in parallel.
    /// </summary>
    internal readonly ArtikelLoader artloader = new ArtikelLoader();
    internal readonly LieferantLoader lloader = new LieferantLoader();
    internal readonly LieferantenserienLoader lsloader = new LieferantenserienLoader();
    internal readonly MerkmalLoader mmloader = new MerkmalLoader();
    /// <summary>
    /// artVarLocksLock guards the per-variation lock dictionary, deletedArtVarsLock the set of
    /// deleted variation IDs, and existingEansLock the set of EANs seen in the current run. Where
    /// two locks are nested, the variation's own lock is taken first and deletedArtVarsLock inside
    /// it.
    /// </summary>
    private readonly object artVarLocksLock = new();
    private readonly object deletedArtVarsLock = new();
    private readonly object existingEansLock = new();
    /// <summary>
    /// Name of the command line parameter that SelectLineFormat reads before it falls back to the
    /// console menu.
    /// </summary>
    public const string FormatParamName = "format";
    /// <summary>
    /// Working folder next to the running executable. Execute creates it before any import, and
    /// UpdateArtikelVariationBilder writes and deletes its temporary picture files there.
    /// </summary>
    public static readonly string TMPDir = Path.Combine(Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName),"TMPImport");
    #endregion
    #region Properties
    public override UserRole MinUserRole { get => UserRole.Import; }
    public override string Name { get => "Import"; }
    public override bool RequiresDBConnection { get => true; }
    public override bool RequiresUser { get => true; }
    /// <summary>
    /// Chosen once in Execute and read by every row and by the dialogs. Verbose makes successful
    /// rows produce a logged line in the error file as well.
    /// </summary>
    private ImportLogDetailLevel CurrentLogLevel { get; set; }
    #endregion
    #region Methods
    /// <summary>
    /// Asks for line format, language key and log level. It then either shows one of three dialogs
    /// on an STA thread and blocks until that dialog closes, or reads one or more CSV files row by
    /// row. Returns false when a choice is cancelled or a file-level error occurs, and true
    /// otherwise, even when single rows failed.
    /// </summary>
    public override bool Execute(bool isCommandLineStart, string[] args)
    {
        FormatInfos.Default.DoFormatting = false;
        Console.WriteLine("Encoding: " + Encoding.Default.HeaderName + " (" +
            Encoding.Default.EncodingName + ")");
        Console.WriteLine();

        // Invalid ends the run before anything else is asked.
        var format = SelectLineFormat();
        if (format == LineFormat.Invalid)
        {
            return false;
        }

        var land = SelectLand();
        if (land == null)
        {
            return false;
        }

        Console.WriteLine();
        // The level applies to the whole run: the CSV loop below and all dialog modes.
        CurrentLogLevel = CommandLineHelper.SelectEnum<ImportLogDetailLevel>("importLogLevel");

        // Created up front because rows imported through ImportDataSet may download pictures into
        // this folder.
        Directory.CreateDirectory(TMPDir);
        Console.WriteLine("TMP Dir: " + TMPDir);

        if (format == LineFormat.ImportUI)
        {
            Console.WriteLine("Öffne Dialog...");
            // WPF windows need a single-threaded apartment. Wait keeps Execute from returning
            // while the dialog is open.
            TaskHelper.ExecuteInSTAThread(() =>
            {
                new ImportDialog(this).ShowDialog();
            }).Wait();
            return true;
        }

        if (format == LineFormat.MerkmalImportUI)
        {
            Console.WriteLine();
            // The characteristic type is chosen before the dialog opens and stays fixed for every
            // row it imports. Cancelling the choice ends the run.
            var mt = CommandLineHelper.SelectMerkmalType();
            if (mt == null)
            {
                return false;
            }

            TaskHelper.ExecuteInSTAThread(() =>
            {
                new MerkmalImportDialog(this, mt.ID).ShowDialog();
            }).Wait();
            return true;
        }

        if (format == LineFormat.BeschreibungenImportUi)
        {
            Console.WriteLine();
            Console.WriteLine("Die Suche kann auf einen Lieferant beschränkt werden. Soll diese nicht eingeschränkt werden, mit 'Enter' bestätigen.");
            Console.WriteLine();
            // When a supplier is returned, BeschreibungenImportDialog restricts its GTIN lookup to
            // that supplier's articles. A null supplier means no restriction.
            var lief = CommandLineHelper.SelectLieferant();

            TaskHelper.ExecuteInSTAThread(() =>
            {
                new BeschreibungenImportDialog(this, lief, land).ShowDialog();
            }).Wait();
            return true;
        }

        Console.WriteLine("Select files(s)");
        // The file dialog also needs the STA thread. Result blocks until a choice is made, and a
        // null result means the dialog was cancelled.
        var filenames = TaskHelper.ExecuteInSTAThread(() =>
        {
            var ofd = new OpenFileDialog
            {
                Title = "Importdatei (Lieferant oder EAN-Workerstool) auswählen",
                Filter = "CSV|*.csv",
                Multiselect = format != LineFormat.ImportUI
            };
            if (ofd.ShowDialog() != DialogResult.OK)
            {
                return null;
            }
            return ofd.FileNames;
        }).Result;

        if (filenames == null)
        {
            return false;
        }

        for (int i = 0; i < filenames.Length; i++)
        {
            var filename = filenames[i];
            // Skips the error files this loop writes itself, so selecting earlier output together
            // with the inputs does not re-import old failures.
            if (Path.GetFileName(filename).StartsWith("failed_"))
            {
                continue;
            }

            Console.WriteLine($"Datei {filename} ({i + 1}/{filenames.Length}");
            try
            {
                ImportStats stats;
                // For C:\data\lief.csv the error file is C:\data\failed_lief.csv. FileMode.Create
                // overwrites an earlier one, and the file is created even when no row fails,
                // holding only the header.
                var failedFile = Path.Combine(Path.GetDirectoryName(filename),
                    "failed_" + Path.GetFileNameWithoutExtension(filename) +
                    Path.GetExtension(filename));

                Console.WriteLine("lesen...");

                // Rows run in parallel, so writes to the shared error file are serialized through
                // this lock.
                var failWriteLock = new object();

                // Run-wide state shared by all rows of this file and passed into ImportDataSet.
                // Each new file starts with empty sets, so a duplicate EAN is only detected within
                // one file.
                var existingEans = new HashSet<long>();
                var deletedArtVars = new HashSet<long>();
                var artVarLocks = new Dictionary<long, object>();

                var settings = new ImportSettings();

                using (var reader = new StreamReader(File.OpenRead(filename), Encoding.Default))
                using (var failedfilestream = File.Open(failedFile, FileMode.Create))
                using (var failedwriter = new StreamWriter(failedfilestream, reader.CurrentEncoding))
                {
                    // The first line is taken as the header and is never imported. The error file
                    // repeats it with two extra column names.
                    var headers = reader.ReadLine();
                    failedwriter.WriteLine(headers + ";fehler;quellzeile");

                    // Each parsed line is paired with its zero-based index, which is used for
                    // progress output and for the row number in the error file.
                    var lines = new CSVLineEnumerable(reader, ';').ToCountEnumerable();
                    stats = new ImportStats();
                    // The handler runs once per line. Its locals are per row, and the shared sets,
                    // lock table and error writer are only reached through locks, here or inside
                    // ImportDataSet.
                    lines.ExecureParallelOnDebugSerial((indexLine) =>
                    {
                        var line = indexLine.Value;

                        var importLogMessages = new List<string>();
                        var exception = (Exception)null;
                        // Each cell is written by column position; how a position maps to a
                        // DataSet field depends on the chosen format.
                        var set = new DataSet();
                        try
                        {
                            for (int i = 0; i < line.Count; i++)
                            {
                                set.SetValue(format, i, line[i]);
                            }
                            // There are no column assignments on the command line, so targetFields
                            // is null; the dialog path passes its TargetFieldCollection instead.
                            ImportDataSet(set, null, existingEans, deletedArtVars, artVarLocks, importLogMessages, settings, stats);
                        }
                        catch (Exception ex)
                        {
                            exception = ex;
                        }

                        // A row is written when it failed, and always in verbose mode. In verbose
                        // mode a successful row gets an empty error column followed by the joined
                        // log.
                        if (exception != null || CurrentLogLevel == ImportLogDetailLevel.Verbose)
                        {
                            if (exception != null)
                            {
                                // A string length violation gets a message naming the field, its
                                // declaring type and the offending value, instead of the exception
                                // text.
                                if (exception is ValidateStringLengthException exstr)
                                {
                                    line.Add(exstr.Field.Name + " zu lang auf Feld " + exstr.Field.Property.DeclaringType.Name + " Wert: " + exstr.String);
                                }
                                else
                                {
                                    line.Add(exception.Message);
                                }
                                // indexLine.Key is zero-based, so the first data row after the
                                // header is reported as Zeile 1.
                                Console.WriteLine($"Fehler in Zeile {indexLine.Key + 1} {line[line.Count - 1]}");
                            }
                            else
                            {
                                line.Add("");
                            }

                            if (CurrentLogLevel == ImportLogDetailLevel.Verbose)
                            {
                                line.Add(String.Join(Environment.NewLine, importLogMessages));
                            }

                            // The written line starts with the same one-based row number, followed
                            // by the original cells, the error text and, in verbose mode, the log.
                            var prefix = (indexLine.Key + 1).ToString();
                            var fullLine = prefix + ";" + line.ToCSVLine(';');

                            lock (failWriteLock)
                            {
                                failedwriter.WriteLine(fullLine);
                            }
                        }

                        // Progress is printed for every thousandth row, including the first, as
                        // the share of bytes read: position 5,000,000 of 20,000,000 prints 25%.
                        // The reader buffers ahead and rows finish out of order, so the figure is
                        // approximate.
                        if (indexLine.Key % 1000 == 0)
                        {
                            Console.WriteLine(((int)Math.Round((double)reader.BaseStream.Position / reader.BaseStream.Length * 100)).ToString() + "%");
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // A file-level failure, such as an input or error file that cannot be opened,
                // stops the whole run and leaves the remaining selected files unprocessed.
                Console.WriteLine(ex);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Builds a correlated COUNT over VariationsMerkmal. It counts rows whose ForeignKey equals the
    /// outer query's ArtikelVariation.ID and whose MerkmalID equals mh.ID, so a non-zero count
    /// means the variation carries that characteristic. mh must not be null here.
    /// </summary>
    internal static SelectBuilder GetMerkmalSelectBuilderForArtVariationSearch(Merkmal mh)
    {
        return new SelectBuilder()
        {
            Fields = Count.All,
            From = TableName.FromMappableObject<VariationsMerkmal>(),
            Where = new AndWhere()
            {
                    FieldComparer.FromMappableObject<ArtikelVariation, VariationsMerkmal>(nameof(ArtikelVariation.ID), Operator.Equals, nameof(VariationsMerkmal.ForeignKey)),
                    FieldValueComparer.FromMappableObject<VariationsMerkmal>(nameof(VariationsMerkmal.MerkmalID), Operator.Equals, mh.ID)
            }
        };
    }

    /// <summary>
    /// Wraps the count as a named subquery column. It returns null when no characteristic is given,
    /// so then no column is built.
    /// </summary>
    internal static SubqueryField GetMerkmalSelectBuilderForArtVariationSearchSubQuery(Merkmal mh, string alias)
    {
        if (mh == null)
        {
            return null;
        }

        return new SubqueryField()
        {
            Alias = alias,
            Select = GetMerkmalSelectBuilderForArtVariationSearch(mh)
        };
    }

    /// <summary>
    /// Filters on the subquery column named fieldname being above zero, which means the variation
    /// has the characteristic. Like the subquery helper, it returns null for a missing
    /// characteristic, so the two stay paired.
    /// </summary>
    internal static FieldValueComparer GetMerkmalSelectBuilderForArtVariationWhere(string fieldname, Merkmal m)
    {
        if (m == null)
        {
            return null;
        }

        return new FieldValueComparer(fieldname, Operator.GreaterThan, 0);
    }

    /// <summary>
    /// Reads the language key from the land parameter or from the console, with DE as default, and
    /// wraps it in a LandHelper.
    /// </summary>
    internal static LandHelper SelectLand()
    {
        var landkey = CommandLineHelper.TryGetOrEnter("land", "Land Key für Sprache", "DE");
        return new LandHelper(landkey);
    }

    /// <summary>
    /// Replaces the characteristic links of table T for record fkID, one characteristic type at a
    /// time. For each mm it deletes the record's existing links of mm's type in one statement and
    /// then writes the new link. Example: a variation linked to colour 3 and imported with colour 5
    /// loses link (fk, 3) and gains (fk, 5). If any linked characteristic of that type is empty,
    /// that type is left untouched: nothing is deleted and mm is not linked.
    /// </summary>
    private static void ImportMerkamle<T>(IEnumerable<MerkmalBase> mms, long fkID)
        where T : HasMerkmalBase, new()
    {
        foreach (var mm in mms)
        {
            // Null entries stand for characteristics the row does not supply and are skipped.
            if (mm == null)
            {
                continue;
            }

            // Joins T to MerkmalBase to find this record's links whose characteristic has the same
            // type as mm.
            var select = new SelectBuilder
            {
                Fields = TableName.FromMappableObject<MerkmalBase>(),
                From = JoinBuilder.FromMappableRelation<T, MerkmalBase>(),
                Where = new AndWhere
                    {
                        FieldValueComparer.FromMappableObject<T>(nameof(HasMerkmalBase.ForeignKey), Operator.Equals, fkID),
                        FieldValueComparer.FromMappableObject<MerkmalBase>(nameof(MerkmalBase.MerkmalTypeID), Operator.Equals, mm.MerkmalTypeID)
                    }
            };

            var all = DbHandler.SqlExecuteMapAll<List<MerkmalBase>, MerkmalBase>(select);
            if (all.Count > 0)
            {
                // Adds one OR branch per existing link, each matching both the record key and the
                // linked characteristic ID, so only links of this type are deleted.
                var orDelete = new OrWhere();
                var deleteStr = new DeleteBuilder
                {
                    TableName = TableName.FromMappableObject<T>(),
                    Where = orDelete
                };

                bool hasEmpty = false;
                foreach (var i in all)
                {
                    if (i.IsEmpty)
                    {
                        hasEmpty = true;
                        break;
                    }
                    else
                    {
                        orDelete.Add(new AndWhere
                            {
                                FieldValueComparer.FromMappableObject<T>(nameof(HasMerkmalBase.ForeignKey), Operator.Equals, fkID),
                                FieldValueComparer.FromMappableObject<T>(nameof(HasMerkmalBase.MerkmalID), Operator.Equals, i.ID)
                            });
                    }
                }
                // An empty existing characteristic leaves the record's links of this type as they
                // are and moves on to the next characteristic.
                if (hasEmpty)
                {
                    continue;
                }

                DbHandler.SqlExecuteNonQuery(deleteStr);
            }

            // Replace-insert, so re-importing the same pair does not fail on an existing row.
            var hasMerkmal = new T { ForeignKey = fkID, MerkmalID = mm.ID };
            DbHandler.SqlExecuteNonQuery(hasMerkmal.ToReplaceInsertBuilder());
        }
    }

    /// <summary>
    /// Looks up a variation by the row's EAN/GTIN, mapped through SqlExecuteMapSingle. Returns null
    /// straight away when the row has no GTIN.
    /// </summary>
    private static ArtikelVariation SearchArtikelVariationViaGTIN(DataSet set)
    {
        if (!set.EANGTIN.HasValue)
        {
            return null;
        }

        var s = new SelectBuilder
        {
            Fields = Field.All,
            From = TableName.FromMappableObject<ArtikelVariation>(),
            Where = FieldValueComparer.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.GTIN), Operator.Equals, set.EANGTIN)
        };
        return DbHandler.SqlExecuteMapSingle<ArtikelVariation>(s);
    }

    /// <summary>
    /// Inserts a new variation under art from the row's GTIN, supplier colour and SKUs, stamped
    /// with the added-by information. Throws FieldEmptyException without an article and
    /// AssignmentException without a supplier colour; the dialogs count both as handled row errors.
    /// The ID returned by the insert is stored on the object so that later steps can link
    /// characteristics and pictures to it.
    /// </summary>
    private ArtikelVariation CreateArtikelVariation(DataSet set, Artikel art, List<string> importLogMessages )
    {
        if (art == null)
        {
            throw new FieldEmptyException("Artikel");
        }
        if (string.IsNullOrWhiteSpace(set.Lieferantenfarbe))
        {
            throw new AssignmentException("Lieferantenfarbe");
        }
        var av = new ArtikelVariation
        {
            IDArtikel = art.ID,
            GTIN = set.EANGTIN,
            Lieferantfarbe = set.Lieferantenfarbe,
            SKU = set.SKU,
            SKU2 = set.SKU2
        };
        ToolHelper.SetAddedInfo(av);

        av.ID = (int)DbHandler.SqlExecuteNonQuery(av.ToVerifiedInsertBuilder());
        return av;
    }

    /// <summary>
    /// Returns the single lock object for a variation ID and creates it on first request. All rows
    /// of a run that touch the same variation lock the same object, so updates, deletions,
    /// characteristic rewrites and picture uploads for one variation never overlap. Entries stay
    /// for the whole run.
    /// </summary>
    private object GetArtVarLock(Dictionary<long, object> artVarLocks, long id)
    {
        lock (artVarLocksLock){
            if (!artVarLocks.TryGetValue(id, out var lo))
            {
                lo = new object();
                artVarLocks.Add(id, lo);
            }
            return lo;
        }
    }

    /// <summary>
    /// Gets or creates the article through the loader and, unless the article is locked (Gesperrt),
    /// updates its fields, description and characteristics. A locked article is still returned so
    /// its variation can be matched. Null means no article could be determined.
    /// </summary>
    private Artikel ImportAtikel(Lieferant lieferant, Merkmal serienMerkmal, DataSet set, TargetFieldCollection targetFields, List<string> importLogMessages, ImportStats stats)
    {
        var art = artloader.GetArtikel(lieferant, set, importLogMessages, stats);
        if (art == null)
        {
            return null;
        }
        if (art.Gesperrt)
        {
            return art;
        }

        UpdateArtikel(art, serienMerkmal, set, targetFields, importLogMessages);

        return art;
    }

    /// <summary>
    /// Imports one row, and the order of steps matters. The EAN duplicate check comes first, so a
    /// repeated EAN fails before any database write. Supplier and series are resolved before the
    /// article because the article update links the series, and colour and size are resolved before
    /// the variation search because the search strategies use them. The variation is then updated,
    /// created or rejected, and finally its characteristics and pictures are written under the
    /// variation's lock.
    /// </summary>
    private void ImportDataSet(DataSet set, TargetFieldCollection targetFields, HashSet<long> existingEans, HashSet<long> deletedArtVars, Dictionary<long, object> artVarLocks, List<string> importLogMessages, ImportSettings settings, ImportStats stats)
    {
        var start = DateTime.Now;

        if (set.EANGTIN != null)
        {
            // The first row to register an EAN wins, and any later row in the same run with that
            // EAN throws DuplicateException. With parallel rows, timing decides which of two
            // duplicates counts as first.
            lock (existingEansLock)
            {
                if (existingEans.Contains(set.EANGTIN.Value))
                {
                    throw DuplicateException.DuplicateField(nameof(DataSet.EANGTIN), set.EANGTIN);
                }
                existingEans.Add(set.EANGTIN.Value);
            }
        }

        // The series characteristic comes from the Merkmal3 columns. An empty long text falls back
        // to the short text, so Kurz "S12" with an empty Lang gives "S12" for both.
        var serienMerkmal = mmloader.GetMerkmal(
            MERKMALTYPE.SerienNr,
            set.Merkmal3Kurz,
            string.IsNullOrWhiteSpace(set.Merkmal3Lang) ? set.Merkmal3Kurz : set.Merkmal3Lang,
            importLogMessages: importLogMessages);

        var lieferant = ImportLieferant(set, importLogMessages);
        if (serienMerkmal != null && lieferant != null)
        {
            // Resolves the supplier–series record; the result is discarded, so only the call's
            // effect matters here.
            lsloader.GetLieferantSerie(lieferant.ID, serienMerkmal.ID);
        }

        Artikel art;
        // Rows without an article name leave the article alone. Their variation can then only be
        // found by a search, never created.
        if (set.Artikelname != null)
        {
            art = ImportAtikel(lieferant, serienMerkmal, set, targetFields, importLogMessages, stats);
        }
        else
        {
            art = null;
        }

        var farbe = mmloader.GetMerkmal(MERKMALTYPE.Farbe, set.FarbeKurz, set.FarbeLang, importLogMessages: importLogMessages);
        var groesse = mmloader.GetMerkmal(MERKMALTYPE.Groesse, set.GroesseKurz, set.GroesseLang, importLogMessages: importLogMessages);

        ArtikelVariation av = null;
        // Search strategies run in the order the settings list them. Disabled ones are logged and
        // skipped, and the first hit ends the search.
        foreach (var item in settings.SearchVariationBySettings)
        {
            if (!item.IsEnabled)
            {
                importLogMessages.Add($"Variation Suche {item.Name}: Übersprungen (deaktiviert)");
                continue;
            }

            av = item.Search(set, art, importLogMessages, farbe, groesse);
            if (av != null)
            {
                importLogMessages.Add($"Variation Suche {item.Name}: gefunden!");
                break;
            }
            else
            {
                importLogMessages.Add($"Variation Suche {item.Name}: nicht gefunden");
            }
        }

        // There are three outcomes. A found variation is updated, a missing one is created under
        // the article, and with neither the row fails with an exception that the dialogs treat as
        // a handled row error.
        if (av != null)
        {
            importLogMessages.Add("Variation aktualisieren...");
            UpdateExistingArtikelVariation(av, set, serienMerkmal, targetFields, lieferant, deletedArtVars, artVarLocks, importLogMessages);
            stats.IncrementArtikelVariationUpdatedCounter();
        }
        else if (art != null)
        {
            importLogMessages.Add("Variation erstellen...");
            av = CreateArtikelVariation(set, art, importLogMessages);
            stats.IncrementArtikelVariationAddedCounter();
        }
        else
        {
            throw new ArtikelVariationCanNotBeCreatedWithoutProductException();
        }

        // Locked variations keep their characteristics and pictures.
        if (!av.Gesperrt)
        {
            // Holding the variation's lock while checking deletedArtVars means no other row can
            // delete it between the check and the writes below.
            lock (GetArtVarLock(artVarLocks, av.ID))
            {
                lock (deletedArtVarsLock)
                {
                    // if we deleted it in another dataset, skip
                    if (deletedArtVars.Contains(av.ID))
                    {
                        return;
                    }
                }

                UpdateArtikelVariationMerkmale(farbe, groesse, set, av, importLogMessages);

                // Pictures are uploaded under the GTIN, so rows without one skip them even when
                // links are given.
                if (!string.IsNullOrWhiteSpace(set.BilderLink) && set.EANGTIN != null)
                {
                    UpdateArtikelVariationBilder(set, av);
                }
            }
        }

        // The elapsed time, in seconds rounded to two decimals, is the last log entry.
        importLogMessages.Add($"Fertig! {Math.Round((DateTime.Now - start).TotalSeconds, 2)} Sekunden");
    }

    /// <summary>
    /// Resolves the supplier from its short and long name and registers up to ten supplier GLNs.
    /// Each GLN column that parses as a long is upserted with the supplier ID, so a GLN already
    /// stored is pointed at this supplier. Empty or non-numeric columns are ignored, and so are all
    /// GLNs when no supplier was found.
    /// </summary>
    private Lieferant ImportLieferant(DataSet set, List<string> importLogMessages)
    {
        var lieferant = lloader.Getlieferant(set.LieferantnameKurz, set.LieferantnameLang, importLogMessages);

        foreach (var gtinStr in new[] { set.LieferantGLN01, set.LieferantGLN02, set.LieferantGLN03, set.LieferantGLN04, set.LieferantGLN05, set.LieferantGLN06, set.LieferantGLN07, set.LieferantGLN08, set.LieferantGLN09, set.LieferantGLN10 })
        {
            if (lieferant != null && !string.IsNullOrWhiteSpace(gtinStr) && long.TryParse(gtinStr, out long gtin))
            {
                var gln = new GLN
                {
                    ID = gtin,
                    LieferantID = lieferant.ID
                };

                DbHandler.SqlExecuteNonQuery(gln.ToInsertIntoOnDuplicateKeyUpdateBuilder());
            }
        }
        return lieferant;
    }

    /// <summary>
    /// Takes the format from the format parameter when it is given and parses; Enum.TryParse
    /// matches names case-insensitively. Otherwise every format is listed with its number and the
    /// user is asked until a defined number is entered. A number no format has prints out of range,
    /// and non-numeric input prints keine zahl!
    /// </summary>
    private LineFormat SelectLineFormat()
    {
        if (CommandLineHelper.TryGetParam(FormatParamName, out var strFormat, true, "Legt das Importformat fest.", true, true) &&
            Enum.TryParse<LineFormat>(strFormat, true, out var format))
        {
            return format;
        }

        Console.WriteLine("Format auswahl");
        foreach (LineFormat item in Enum.GetValues(typeof(LineFormat)))
        {
            Console.WriteLine($"{(int)item} - {item}");
        }
        while (true)
        {
            Console.Write("Eingabe: ");
            if (int.TryParse(Console.ReadLine(), out int typeID))
            {
                foreach (LineFormat item in Enum.GetValues(typeof(LineFormat)))
                {
                    if ((int)item != typeID)
                    {
                        continue;
                    }
                    Console.WriteLine();
                    return item;
                }
                Console.WriteLine("out of range");
            }
            else
            {
                Console.WriteLine("keine zahl!");
            }
        }
    }

    /// <summary>
    /// Updates the article from the row. A field is only set when CSVMetadataHelper decides the
    /// imported value should replace the current one. Accepted values are copied onto art and
    /// collected into one UPDATE, with strings clamped to the column's maximum length. The
    /// description and the article characteristics are written afterwards whether or not any field
    /// changed.
    /// </summary>
    private void UpdateArtikel(Artikel art, Merkmal serienMerkmal, DataSet set, TargetFieldCollection currentMetadata, List<string> importLogMessages)
    {
        if (art.Gesperrt)
        {
            return;
        }

        importLogMessages.Add("Artikel: Update...");
        var insert = new KeyValuePairCollection();
        if (CSVMetadataHelper.CheckIfValueShouldBeSet(currentMetadata, nameof(DataSet.Artikelzusatztext), art.Zusatztext, set.Artikelzusatztext))
        {
            art.Zusatztext = set.Artikelzusatztext;
            insert.Add(KeyValuePair.FromMappableObject<Artikel>(nameof(Artikel.Zusatztext),
                set.Artikelzusatztext.ClampStringLengthToMappableMaxLength(art, nameof(Artikel.Zusatztext)), true));
        }
        // Prices exist as Cent and Euro columns. The field is written when the check for either
        // column passes.
        if (CSVMetadataHelper.CheckIfValueShouldBeSet(currentMetadata, nameof(DataSet.EKCent), art.EK, set.EKCent) ||
            CSVMetadataHelper.CheckIfValueShouldBeSet(currentMetadata, nameof(DataSet.EKEuro), art.EK, set.EKCent))
        {
            art.EK = set.EKCent;
            insert.Add(KeyValuePair.FromMappableObject<Artikel>(nameof(Artikel.EK), set.EKCent, true));
        }
        if (CSVMetadataHelper.CheckIfValueShouldBeSet(currentMetadata, nameof(DataSet.VKCent), art.VK, set.VKCent) ||
            CSVMetadataHelper.CheckIfValueShouldBeSet(currentMetadata, nameof(DataSet.VKEuro), art.VK, set.VKCent))
        {
            art.VK = set.VKCent;
            insert.Add(KeyValuePair.FromMappableObject<Artikel>(nameof(Artikel.VK), set.VKCent, true));
        }
        if (CSVMetadataHelper.CheckIfValueShouldBeSet(currentMetadata, nameof(DataSet.HoeheCM), art.Hoehe, set.HoeheCM))
        {
            art.Hoehe = set.HoeheCM;
            insert.Add(KeyValuePair.FromMappableObject<Artikel>(nameof(Artikel.Hoehe), set.HoeheCM, true));
        }
        if (CSVMetadataHelper.CheckIfValueShouldBeSet(currentMetadata, nameof(DataSet.BreiteCM), art.Breite, set.BreiteCM))
        {
            art.Breite = set.BreiteCM;
            insert.Add(KeyValuePair.FromMappableObject<Artikel>(nameof(Artikel.Breite), set.BreiteCM, true));
        }
        if (CSVMetadataHelper.CheckIfValueShouldBeSet(currentMetadata, nameof(DataSet.LaengeTiefeCM), art.Tiefe, set.LaengeTiefeCM))
        {
            art.Tiefe = set.LaengeTiefeCM;
            insert.Add(KeyValuePair.FromMappableObject<Artikel>(nameof(Artikel.Tiefe), set.LaengeTiefeCM, true));
        }
        if (CSVMetadataHelper.CheckIfValueShouldBeSet(currentMetadata, nameof(DataSet.LaengeTiefe2CM), art.Tiefe2, set.LaengeTiefe2CM))
        {
            art.Tiefe2 = set.LaengeTiefe2CM;
            insert.Add(KeyValuePair.FromMappableObject<Artikel>(nameof(Artikel.Tiefe2), set.LaengeTiefe2CM, true));
        }
        if (CSVMetadataHelper.CheckIfValueShouldBeSet(currentMetadata, nameof(DataSet.GewichtKG), art.Gewicht, set.GewichtKG))
        {
            art.Gewicht = set.GewichtKG;
            insert.Add(KeyValuePair.FromMappableObject<Artikel>(nameof(Artikel.Gewicht), set.GewichtKG, true));
        }
        if (CSVMetadataHelper.CheckIfValueShouldBeSet(currentMetadata, nameof(DataSet.VolumenLiter), art.Volumen, set.VolumenLiter))
        {
            art.Volumen = set.VolumenLiter;
            insert.Add(KeyValuePair.FromMappableObject<Artikel>(nameof(Artikel.Volumen), set.VolumenLiter, true));
        }
        if (CSVMetadataHelper.CheckIfValueShouldBeSet(currentMetadata, nameof(DataSet.Volumen2Liter), art.Volumen2, set.Volumen2Liter))
        {
            art.Volumen2 = set.Volumen2Liter;
            insert.Add(KeyValuePair.FromMappableObject<Artikel>(nameof(Artikel.Volumen2), set.Volumen2Liter, true));
        }
        if (CSVMetadataHelper.CheckIfValueShouldBeSet(currentMetadata, nameof(DataSet.Alternativname), art.AlternativName, set.Alternativname))
        {
            art.AlternativName = set.Alternativname;
            insert.Add(KeyValuePair.FromMappableObject<Artikel>(nameof(Artikel.AlternativName), set.Alternativname, true));
        }
        if (CSVMetadataHelper.CheckIfValueShouldBeSet(currentMetadata, nameof(DataSet.Artikelkennung), art.Artikelkennung, set.Artikelkennung))
        {
            art.Artikelkennung = set.Artikelkennung;
            insert.Add(KeyValuePair.FromMappableObject<Artikel>(nameof(Artikel.Artikelkennung), set.Artikelkennung.ClampStringLengthToMappableMaxLength(art, nameof(Artikel.Artikelkennung)), true));
        }
        if (CSVMetadataHelper.CheckIfValueShouldBeSet(currentMetadata, nameof(DataSet.Abmessungen), art.Abmessungen, set.Abmessungen))
        {
            art.Abmessungen = set.Abmessungen;
            insert.Add(KeyValuePair.FromMappableObject<Artikel>(nameof(Artikel.Abmessungen), set.Abmessungen.ClampStringLengthToMappableMaxLength(art, nameof(Artikel.Abmessungen)), true));
        }
        if (CSVMetadataHelper.CheckIfValueShouldBeSet(currentMetadata, nameof(DataSet.GroesseLaptopfach), art.GroesseLaptopFach, set.GroesseLaptopfach))
        {
            art.GroesseLaptopFach = set.GroesseLaptopfach;
            insert.Add(KeyValuePair.FromMappableObject<Artikel>(nameof(Artikel.GroesseLaptopFach), set.GroesseLaptopfach.ClampStringLengthToMappableMaxLength(art, nameof(Artikel.GroesseLaptopFach)), true));
        }
        if (CSVMetadataHelper.CheckIfValueShouldBeSet(currentMetadata, nameof(DataSet.Zolltarifnummer), art.Zolltarifnummer, set.Zolltarifnummer))
        {
            art.Zolltarifnummer = set.Zolltarifnummer;
            insert.Add(KeyValuePair.FromMappableObject<Artikel>(nameof(Artikel.Zolltarifnummer), set.Zolltarifnummer.ClampStringLengthToMappableMaxLength(art, nameof(Artikel.Zolltarifnummer)), true));
        }
        if (CSVMetadataHelper.CheckIfValueShouldBeSet(currentMetadata, nameof(DataSet.Herstellungsland), art.Herstellungsland, set.Herstellungsland))
        {
            art.Herstellungsland = set.Herstellungsland;
            insert.Add(KeyValuePair.FromMappableObject<Artikel>(nameof(Artikel.Herstellungsland), set.Herstellungsland.ClampStringLengthToMappableMaxLength(art, nameof(Artikel.Herstellungsland)), true));
        }
        if (CSVMetadataHelper.CheckIfValueShouldBeSet(currentMetadata, nameof(DataSet.Materialien), art.Materialien, set.Materialien))
        {
            art.Materialien = set.Materialien;
            insert.Add(KeyValuePair.FromMappableObject<Artikel>(nameof(Artikel.Materialien), set.Materialien.ClampStringLengthToMappableMaxLength(art, nameof(Artikel.Materialien)), true));
        }

        // ChangedAt and ChangedBy are only stamped when at least one field changed, so an
        // unchanged row issues no UPDATE.
        if (insert.Count > 0)
        {
            insert.Add(KeyValuePair.FromMappableObject<Artikel>(nameof(DBObject.ChangedAt), DateTime.Now, true));
            insert.Add(KeyValuePair.FromMappableObject<Artikel>(nameof(DBObject.ChangedBy), PimTools.CurrentUser.ID, true));
            var update = new UpdateBuilder
            {
                SetList = insert,
                TableName = TableName.FromMappableObject<Artikel>()
            };

            // The Gesperrt = false condition repeats the lock check in SQL, so an article locked
            // in the database is not changed even if the loaded object was not marked as locked.
            var where = new AndWhere();
            where.Add(FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.ID), Operator.Equals, art.ID, true));
            where.Add(FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.Gesperrt), Operator.Equals, false, true));
            update.Where = where;

            DbHandler.SqlExecuteNonQuery(update);
        }

        // The description is upserted into the article's description string set for the current
        // language. An empty cell leaves the stored text alone.
        if (!string.IsNullOrWhiteSpace(set.Beschreibung))
        {
            var pimString = new PIMStringBase
            {
                IDLand = LandHelper.Current,
                IDStringSet = art.BeschreibungStringID,
                Value = set.Beschreibung
            };
            DbHandler.SqlExecuteNonQuery(pimString.ToInsertIntoOnDuplicateKeyUpdateBuilder());
        }

        // Article-level characteristics: main group, product group with its classification codes,
        // the series resolved earlier, and Merkmal4 and Merkmal5. Null entries are skipped by
        // ImportMerkamle.
        ImportMerkamle<ArtikelMerkmal>(new[]
        {
            mmloader.GetMerkmal(MERKMALTYPE.Hauptgruppe,set.HauptgruppeKurz,set.HauptgruppeLang, importLogMessages:importLogMessages),
            mmloader.GetMerkmal(MERKMALTYPE.Produktgruppe, set.WarengruppeKurz, set.WarengruppeLang, set.WarengruppeBTECode, set.WarengruppeModeCode, set.WarengruppeEASCode, set.WarengruppeDTBCode, set.WarengruppeFEDASCode, importLogMessages: importLogMessages),
            serienMerkmal,
            mmloader.GetMerkmal(MERKMALTYPE.Merkmal4,set.Merkmal4Kurz,set.Merkmal4Lang, importLogMessages:importLogMessages),
            mmloader.GetMerkmal(MERKMALTYPE.Merkmal5,set.Merkmal5Kurz,set.Merkmal5Lang, importLogMessages:importLogMessages)
            }, art.ID);
    }

    /// <summary>
    /// Downloads each picture link, converts it to JPEG and uploads it for the variation's GTIN.
    /// The links cell holds several URLs separated by semicolons; for variation 42 with two links
    /// the files are 42_0.dat/42_0.jpg and 42_1.dat/42_1.jpg, uploaded with filename 0 and 1. Each
    /// step wraps its failure in an ImageException, which stops the remaining links and leaves that
    /// link's temporary files in place.
    /// </summary>
    private void UpdateArtikelVariationBilder(DataSet set, ArtikelVariation av)
    {
        var urls = set.BilderLink.Split(';');
        for (int i = 0; i < urls.Length; i++)
        {
            var temp = Path.Combine(TMPDir, $"{av.ID}_{i}.dat");
            var filejpg = Path.Combine(TMPDir, $"{av.ID}_{i}.jpg");
            try
            {
                // The WebClient is disposed after each single download.
                using var client = new WebClient();
                client.DownloadFile(urls[i], temp);
            }
            catch (Exception ex)
            {
                throw new ImageException("Fehler beim Download von " + urls[i], ex);
            }
            try
            {
                // Disposing the image releases the file handle Image.FromFile keeps, which
                // File.Delete below needs.
                using var pic = Image.FromFile(temp);
                pic.Save(filejpg, ImageFormat.Jpeg);
            }
            catch (Exception ex)
            {
                throw new ImageException("Kann Bild nicht zu JPEG wandeln! " + temp + " => " + filejpg, ex);
            }
            try
            {
                // Posts the JPEG file to the server's pictures endpoint through WebRequestHandler,
                // on behalf of the current user.
                WebRequestHandler.SendRequest(PimTools.CurrentUser, wrh =>
                {
                    return wrh.UploadFile(PimTools.CurrentSettings.ConnectionPoint.PimServerAddress + "/api/v1/pictures?gtin=" + av.GTIN + "&filename=" + HttpUtility.HtmlEncode(i.ToString()), "POST", filejpg);
                });
            }
            catch (Exception ex)
            {
                throw new ImageException("Kann Bild nicht hochladen!", ex);
            }

            // Temporary files are removed only after a successful upload. Their names are unique
            // per variation and index, and the caller holds the variation's lock, so parallel rows
            // do not share them.
            File.Delete(temp);
            File.Delete(filejpg);
        }
    }

    /// <summary>
    /// Variation-level characteristics: the colour and size resolved in ImportDataSet plus this
    /// row's season. Null entries are skipped.
    /// </summary>
    private void UpdateArtikelVariationMerkmale(Merkmal farbe, Merkmal groesse, DataSet set, ArtikelVariation av, List<string> importLogMessages)
    {
        ImportMerkamle<VariationsMerkmal>(new[] {
            farbe,
            groesse,
            mmloader.GetMerkmal(MERKMALTYPE.Saison,set.SaisonKurz,set.SaisonLang, importLogMessages:importLogMessages)
            }, av.ID);
    }

    /// <summary>
    /// Updates a found variation in two steps. First, when the row has a GTIN and a supplier,
    /// variations with the same GTIN on articles selected by the LieferantID comparison are
    /// deleted, each under its own lock, and recorded in deletedArtVars so rows still to run skip
    /// them. Then, unless the variation is locked or was itself deleted, GTIN, supplier colour and
    /// SKUs are written in one UPDATE.
    /// </summary>
    private void UpdateExistingArtikelVariation(ArtikelVariation av, DataSet set, Merkmal serienMerkmal, TargetFieldCollection currentMetadata, Lieferant lief, HashSet<long> deletedArtVars, Dictionary<long, object> artVarLocks, List<string> importLogMessages)
    {
        if (set.EANGTIN != null && lief != null)
        {
            var search = new SelectBuilder
                {
                    Fields = TableName.FromMappableObject<ArtikelVariation>(),
                    From = JoinBuilder.FromMappableRelation<ArtikelVariation, Artikel>(),
                    Where = new AndWhere()
                    {
                        FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.LieferantID), Operator.Small, lief.ID),
                        FieldValueComparer.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.GTIN), Operator.Equals, set.EANGTIN)
                    }
                };
            var avs = DbHandler.SqlExecuteMapAll<List<ArtikelVariation>, ArtikelVariation>(search);
            if (avs.Count > 0)
            {
                foreach (var i in avs)
                {
                    lock (GetArtVarLock(artVarLocks, i.ID))
                    {
                        try
                        {
                            var d = new DeleteBuilder
                            {
                                TableName = TableName.FromMappableObject<ArtikelVariation>(),
                                Where = FieldValueComparer.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.ID), Operator.Equals, i.ID)
                            };
                            // A failing delete is rethrown as a duplicate-GTIN error naming the
                            // GTIN and SKU of the variation that could not be removed.
                            DbHandler.SqlExecuteNonQuery(d);
                        }
                        catch (Exception ex)
                        {
                            throw DuplicateException.DuplicateGTIN(i.GTIN.Value, i.SKU, ex);
                        }

                        // Recorded after the delete while the variation's lock is still held, so a
                        // row waiting on that lock sees the ID as soon as it gets in.
                        lock (deletedArtVarsLock)
                        {
                            deletedArtVars.Add(i.ID);
                        }
                    }
                }
            }
        }

        if (av.Gesperrt)
        {
            return;
        }

        // Same check as in ImportDataSet: if av was among the variations deleted above, or was
        // deleted by another row, nothing is written.
        lock (GetArtVarLock(artVarLocks, av.ID))
        {
            lock (deletedArtVarsLock)
            {
                if (deletedArtVars.Contains(av.ID))
                {
                    return;
                }
            }

            var insert = new KeyValuePairCollection();

            // An existing GTIN is never replaced. The column is only filled while the variation
            // has none.
            if (av.GTIN == null && CSVMetadataHelper.CheckIfValueShouldBeSet(currentMetadata, nameof(DataSet.EANGTIN), av.GTIN, set.EANGTIN))
            {
                insert.Add(KeyValuePair.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.GTIN), set.EANGTIN, true));
            }
            if (CSVMetadataHelper.CheckIfValueShouldBeSet(currentMetadata, nameof(DataSet.Lieferantenfarbe), av.Lieferantfarbe, set.Lieferantenfarbe))
            {
                insert.Add(KeyValuePair.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.Lieferantfarbe), set.Lieferantenfarbe, true));
            }
            if (CSVMetadataHelper.CheckIfValueShouldBeSet(currentMetadata, nameof(DataSet.SKU), av.SKU, set.SKU))
            {
                insert.Add(KeyValuePair.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.SKU), set.SKU, true));
            }
            if (CSVMetadataHelper.CheckIfValueShouldBeSet(currentMetadata, nameof(DataSet.SKU2), av.SKU2, set.SKU2))
            {
                insert.Add(KeyValuePair.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.SKU2), set.SKU2, true));
            }

            if (insert.Count > 0)
            {
                insert.Add(KeyValuePair.FromMappableObject<ArtikelVariation>(nameof(DBObject.ChangedAt), DateTime.Now, true));
                insert.Add(KeyValuePair.FromMappableObject<ArtikelVariation>(nameof(DBObject.ChangedBy), PimTools.CurrentUser.ID, true));
                var update = new UpdateBuilder
                {
                    SetList = insert,
                    TableName = TableName.FromMappableObject<ArtikelVariation>(),
                    Where = FieldValueComparer.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.ID), Operator.Equals, av.ID, true)
                };
                DbHandler.SqlExecuteNonQuery(update);
            }
        }
    }
    #endregion

    private enum ArtVarSpurce { None, GTIN, SKUSKU2, ArtikelnameLieferantenfarbe, ArtikelFarbeGroesse }
    /// <summary>
    /// Default writes only failed rows. Verbose also writes each row's log, including the logs of
    /// successful rows.
    /// </summary>
    private enum ImportLogDetailLevel { Default, Verbose }

    /// <summary>
    /// Per-column setting shown as the Immer überschreiben checkbox. Raising PropertyChanged keeps
    /// the checkbox binding in sync. BeschreibungenImportDialog reads it to choose between
    /// replacing existing descriptions and keeping them.
    /// </summary>
    public class CSVImportMetadata : NotifyBase
    {
        private bool _AlwaysOverrideField;
        public bool AlwaysOverrideField
        {
            get => _AlwaysOverrideField;
            set
            {
                _AlwaysOverrideField = value;
                RaisePropertyChanged(nameof(AlwaysOverrideField));
            }
        }
    }

    /// <summary>
    /// Dialog for the full product import. Each mapped row goes to ImportDataSet together with this
    /// dialog's own ImportSettings, which are shown through a settings control, and with run-wide
    /// sets created fresh in PrepareImport.
    /// </summary>
    private class ImportDialog : ImportDialogBase<DataSet>
    {
        private readonly ImportSettings settings;

        #region Constructor
        public ImportDialog(ImportTool importTool) : base(importTool)
        {
            settings = new ImportSettings();
            CustomSettings = settings;
            CustomSettingsDataTemplate = new()
            {
                VisualTree = new(typeof(CSVImportDialog.ImportSettingsControl))
            };
        }
        #endregion

        #region Fields
        /// <summary>
        /// Same run-wide state as in the CSV loop. All parallel rows of one import share it, and it
        /// is reset for each import.
        /// </summary>
        private Dictionary<long, object> artVarLocks;
        private HashSet<long> deletedArtVars;
        private HashSet<long> existingEans;
        #endregion

        #region Methods
        /// <summary>
        /// Extends the base summary with the article and variation counts gathered during the run.
        /// </summary>
        protected override string GetImportStatsMessage()
        {
            return $"Befehle ausgeführt: {stats.ExecutedCommands}" + Environment.NewLine +
                $"Artikel angelegt: {stats.ArtikelAdded}" + Environment.NewLine +
                $"Artikel aktualisiert: {stats.ArtikelUpdated}" + Environment.NewLine +
                $"Variationen angelegt: {stats.ArtikelVariationAdded}" + Environment.NewLine +
                $"Variationen aktualisiert: {stats.ArtikelVariationUpdated}";
        }

        /// <summary>
        /// In verbose mode even a successful row is turned into a VerboseLogException carrying its
        /// log. It then reaches the row exception handling and is written to the error file with an
        /// empty error column. The when filter keeps that exception from being caught and wrapped
        /// again. Real failures are wrapped together with the log in verbose mode and rethrown
        /// unchanged otherwise.
        /// </summary>
        protected override void ImportMappableRow(DataSet obj, TargetFieldCollection targetFields)
        {
            var importLogMessages = new List<string>();
            try
            {
                ImportToolInstance.ImportDataSet(obj, targetFields, existingEans, deletedArtVars, artVarLocks, importLogMessages, settings, stats);
                if (ImportToolInstance.CurrentLogLevel != ImportLogDetailLevel.Default)
                {
                    throw new VerboseLogException(ImportToolInstance.CurrentLogLevel, importLogMessages);
                }
            }
            catch (Exception ex) when (ex is not VerboseLogException)
            {
                if (ImportToolInstance.CurrentLogLevel != ImportLogDetailLevel.Default)
                {
                    throw new VerboseLogException(ImportToolInstance.CurrentLogLevel, importLogMessages, ex);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Fresh sets for each import, so EAN duplicates and deletions from an earlier run of the
        /// same dialog do not carry over.
        /// </summary>
        protected override void PrepareImport(IDataSourceReader file, Dispatcher dispatcher, IProgress progress, TargetFieldCollection targetFields)
        {
            base.PrepareImport(file, dispatcher, progress, targetFields);

            existingEans = new();
            deletedArtVars = new();
            artVarLocks = new();
        }

        /// <summary>
        /// Checks the column assignment before import. A variation must be identifiable by EANGTIN,
        /// or by supplier short name, article name, colour, size and supplier colour together;
        /// otherwise it is an error. When that holds, missing optional columns only produce
        /// warnings, but a long text assigned without its short text is an error.
        /// </summary>
        protected override void Validate(IDataSourceReader csvFile, Dictionary<TargetField, FieldSourceBase> assignedSources, List<ICSVValidationResult> errors)
        {
            base.Validate(csvFile, assignedSources, errors);

            var eanGivent = CheckFieldIsSet(assignedSources, nameof(DataSet.EANGTIN));
            var artIdent = CheckFieldIsSet(assignedSources, nameof(DataSet.LieferantnameKurz)) &&
                CheckFieldIsSet(assignedSources, nameof(DataSet.Artikelname)) &&
                CheckFieldIsSet(assignedSources, nameof(DataSet.FarbeKurz)) &&
                CheckFieldIsSet(assignedSources, nameof(DataSet.GroesseKurz)) &&
                CheckFieldIsSet(assignedSources, nameof(DataSet.Lieferantenfarbe));

            if (!eanGivent && !artIdent)
            {
                errors.Add(new PImError(ErrorType.Error, $"Zuweisung der Variation nicht möglich! Es muss das Feld EANGTIN oder die Felder LieferantnameKurz, Artikelname, FarbeKurz, GroesseKurz, Lieferantenfarbe gesetzt werden!"));
            }

            if (eanGivent || artIdent)
            {
                static bool GenerateMissingFieldError(string nameOfProperty, Dictionary<TargetField, FieldSourceBase> assignedSources, List<ICSVValidationResult> errors)
                {
                    if (!CheckFieldIsSet(assignedSources, nameOfProperty))
                    {
                        errors.Add(new PImError(ErrorType.Warning, $"Feld {nameOfProperty} wurde nicht zugewiesen! Das anlegen von Variationen ist so nicht möglich!"));
                        return true;
                    }
                    return false;
                }

                static void CheckNullityOfProperties(string nameofKT, string nameofLT, Dictionary<TargetField, FieldSourceBase> assignedSources, List<ICSVValidationResult> errors)
                {
                    if (!CheckFieldIsSet(assignedSources, nameofKT) && CheckFieldIsSet(assignedSources, nameofLT))
                    {
                        errors.Add(new PImError(ErrorType.Error, $"Das Feld {nameofLT} wurde angegeben. Es muss aber auch das Feld {nameofKT} angegeben werden!"));
                    }
                }

                // The || stops at the first missing column. A missing LieferantnameKurz therefore
                // yields one missing-field warning plus the supplier warning, and
                // LieferantnameLang is not checked here.
                if (GenerateMissingFieldError(nameof(DataSet.LieferantnameKurz), assignedSources, errors) ||
                    GenerateMissingFieldError(nameof(DataSet.LieferantnameLang), assignedSources, errors))
                {
                    errors.Add(new PImError(ErrorType.Warning, $"Der Lieferant wurde nicht angegeben! Es kann nicht geprüft werden, ob der Artikel beim richtigen Lieferanten hinterlegt wurde!"));
                }

                CheckNullityOfProperties(nameof(DataSet.LieferantnameKurz), nameof(DataSet.LieferantnameLang), assignedSources, errors);

                GenerateMissingFieldError(nameof(DataSet.HauptgruppeKurz), assignedSources, errors);
                GenerateMissingFieldError(nameof(DataSet.HauptgruppeLang), assignedSources, errors);
                CheckNullityOfProperties(nameof(DataSet.HauptgruppeKurz), nameof(DataSet.HauptgruppeLang), assignedSources, errors);

                GenerateMissingFieldError(nameof(DataSet.WarengruppeKurz), assignedSources, errors);
                GenerateMissingFieldError(nameof(DataSet.WarengruppeLang), assignedSources, errors);
                CheckNullityOfProperties(nameof(DataSet.WarengruppeKurz), nameof(DataSet.WarengruppeLang), assignedSources, errors);

                GenerateMissingFieldError(nameof(DataSet.Merkmal3Kurz), assignedSources, errors);
                GenerateMissingFieldError(nameof(DataSet.Merkmal3Lang), assignedSources, errors);
                CheckNullityOfProperties(nameof(DataSet.Merkmal3Kurz), nameof(DataSet.Merkmal3Lang), assignedSources, errors);

                GenerateMissingFieldError(nameof(DataSet.Merkmal4Kurz), assignedSources, errors);
                GenerateMissingFieldError(nameof(DataSet.Merkmal4Lang), assignedSources, errors);
                CheckNullityOfProperties(nameof(DataSet.Merkmal4Kurz), nameof(DataSet.Merkmal4Lang), assignedSources, errors);

                GenerateMissingFieldError(nameof(DataSet.Merkmal5Kurz), assignedSources, errors);
                GenerateMissingFieldError(nameof(DataSet.Merkmal5Lang), assignedSources, errors);
                CheckNullityOfProperties(nameof(DataSet.Merkmal5Kurz), nameof(DataSet.Merkmal5Lang), assignedSources, errors);

                GenerateMissingFieldError(nameof(DataSet.FarbeKurz), assignedSources, errors);
                GenerateMissingFieldError(nameof(DataSet.FarbeLang), assignedSources, errors);
                CheckNullityOfProperties(nameof(DataSet.FarbeKurz), nameof(DataSet.FarbeLang), assignedSources, errors);

                GenerateMissingFieldError(nameof(DataSet.GroesseKurz), assignedSources, errors);
                GenerateMissingFieldError(nameof(DataSet.GroesseLang), assignedSources, errors);
                CheckNullityOfProperties(nameof(DataSet.GroesseKurz), nameof(DataSet.GroesseLang), assignedSources, errors);

                GenerateMissingFieldError(nameof(DataSet.Artikelname), assignedSources, errors);
                GenerateMissingFieldError(nameof(DataSet.EANGTIN), assignedSources, errors);
                GenerateMissingFieldError(nameof(DataSet.Lieferantenfarbe), assignedSources, errors);
            }

            // Assigning a Cent price column always warns. Assigning both the Cent and the Euro
            // variant is an error.
            if (CheckFieldIsSet(assignedSources, nameof(DataSet.EKCent)))
            {
                errors.Add(new PImError(ErrorType.Warning, $"EKCent kann keine Komma zahlen laden! Bitte verwenden Sie EKEuro"));
                if (CheckFieldIsSet(assignedSources, nameof(DataSet.EKEuro)))
                {
                    errors.Add(new PImError(ErrorType.Error, $"Es kann nur eins der Felder EKCent und EKEuro verwendet werden!"));
                }
            }
            if (CheckFieldIsSet(assignedSources, nameof(DataSet.VKCent)))
            {
                errors.Add(new PImError(ErrorType.Warning, $"VKCent kann keine Komma zahlen laden! Bitte verwenden Sie VKEuro"));
                if (CheckFieldIsSet(assignedSources, nameof(DataSet.VKEuro)))
                {
                    errors.Add(new PImError(ErrorType.Error, $"Es kann nur eins der Felder VKCent und VKEuro verwendet werden!"));
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Shared base of the three dialogs. It counts database commands, gives each target column an
    /// override checkbox, converts numeric cells, and writes handled row errors and verbose logs to
    /// an error file beside the source. PrepareImport opens that file and resets the counters;
    /// PostImport closes the file, deletes it if nothing was written, and shows a summary.
    /// </summary>
    private abstract class ImportDialogBase<T> : CSVImportDialogIMappable<T>, IDisposable where T : MappableObject, new()
    {
        public ImportTool ImportToolInstance { get; }
        public ImportDialogBase(ImportTool importTool)
        {
            ImportToolInstance = importTool;
            SaveWindowStates = true;
            Title = "LS-PIM Import (" + PimTools.CurrentSettings.ServerEndpointName + ")";
            ((DbHandler)MySqlHandler.Current).CommandCreation += Current_CommandCreation;
            // The handler subscribed just above adds one to stats for each command created through
            // the current connection handler. PrepareImport replaces stats for each import.
            ParallelImport = true;

            // One shared template, a checkbox bound to AlwaysOverrideField, serves every target
            // column. Each column gets its own CSVImportMetadata instance, so the columns'
            // settings stay separate.
            var elementfac = new FrameworkElementFactory(typeof(System.Windows.Controls.CheckBox));
            elementfac.SetValue(System.Windows.Controls.ContentControl.ContentProperty, "Immer überschreiben");
            elementfac.SetBinding(System.Windows.Controls.CheckBox.IsCheckedProperty, new System.Windows.Data.Binding(nameof(ImportTool.CSVImportMetadata.AlwaysOverrideField)));
            additionalSettingsObjectEditTemplate = new DataTemplate()
            {
                VisualTree = elementfac
            };
            foreach (var targetfield in TargetFields)
            {
                targetfield.AdditionalSettingsObject = new CSVImportMetadata();
                targetfield.AdditionalSettingsObjectEditTemplate = additionalSettingsObjectEditTemplate;
            }
        }

        private readonly DataTemplate additionalSettingsObjectEditTemplate;

        #region Fields
        private bool disposedValue;
        protected ImportStats stats;
        private StreamWriter errorFileStream;
        private bool wroteToErrorFile;
        private readonly object writeExceptionRowLock = new();
        #endregion

        #region Properties
        public bool HadExceptions { get; private set; }
        protected override string OpenFileDialogFilter => "Alle|*.*";
        protected override bool ParallelImport { get; }
        #endregion

        #region Methods

        public void Dispose()
        {
            // Ändern Sie diesen Code nicht. Fügen Sie Bereinigungscode in der Methode "Dispose(bool disposing)" ein.
            Dispose(disposing: true);
        }

        /// <summary>
        /// True when the column for the given property has a real source; a FieldSourceNoAssignment
        /// counts as not set. The property name is first translated to its database field, which is
        /// compared with the target field keys.
        /// </summary>
        protected static bool CheckFieldIsSet(Dictionary<TargetField, FieldSourceBase> assignedSources, string nameOfProperty)
        {
            var dbField = MappableObject.GetFieldByPropertyName<T>(nameOfProperty);
            foreach (var item in assignedSources)
            {
                if (item.Key.Key == dbField && item.Value is not FieldSourceNoAssignment)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Numeric target types, nullable or not, are parsed here before the base conversion. A
        /// comma is read as the decimal point, so 12,5 becomes 12.5, which is truncated to 12 for
        /// an int column. An empty cell becomes 0, also for nullable columns. An unparsable value
        /// throws TypeConversionException unless ImportSkipInvalidNumberErrors is set; then val
        /// stays 0 from the failed TryParse and 0 is stored.
        /// </summary>
        protected override object ConvertCellValue(object value, TargetField target)
        {
            var type = target.TargetType;
            var ut = Nullable.GetUnderlyingType(type);
            if (ut != null)
            {
                type = ut;
            }

            if (type == typeof(int) || type == typeof(long) || type == typeof(float) || type == typeof(double))
            {
                var str = value?.ToString();
                if (!string.IsNullOrWhiteSpace(str))
                {
                    str = str.Replace(',', '.');
                    if (!double.TryParse(str, NumberStyles.Any, CultureInfo.InvariantCulture, out var val))
                    {
                        var skipErrors = PimTools.CurrentSettings.ToolSettings.ImportSkipInvalidNumberErrors;
                        // Prüfung, ob Einstellung für Ignorieren nicht gesetzt. Wert wird auf 0 gesetzt
                        if (!skipErrors)
                        {
                            throw new TypeConversionException(value, type);
                        }
                        value = Activator.CreateInstance(target.TargetType);
                    }
                    if (type == typeof(int))
                    {
                        value = (int)val;
                    }
                    else if (type == typeof(long))
                    {
                        value = (long)val;
                    }
                    else if (type == typeof(float))
                    {
                        value = (float)val;
                    }
                    else if (type == typeof(double))
                    {
                        value = val;
                    }
                    else
                    {
                        throw new InvalidOperationException();
                    }
                }
                else
                {
                    value = Activator.CreateInstance(type);
                }
            }
            return base.ConvertCellValue(value, target);
        }

        /// <summary>
        /// Standard dispose pattern; only the error file writer is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    errorFileStream?.Dispose();
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Default summary line. ImportDialog overrides it to add article and variation counts.
        /// </summary>
        protected virtual string GetImportStatsMessage()
        {
            return $"{stats.ExecutedCommands} Befehle ausgeführt";
        }

        /// <summary>
        /// Exception types that ExceptionCanBeHandled accepts are written as an error row and
        /// reported as handled. Any other type returns false and is left to the base class.
        /// </summary>
        protected override bool HandleRowException(Exception ex, List<string> line, TargetField currentTarget, Dictionary<string, object> allValues, TargetFieldCollection targetFields)
        {
            if (ExceptionCanBeHandled(ex))
            {
                //an exception handler can handle the exceptions locally it should
                //set the value for handled to true, when the exception was handled
                WriteExceptionRow(ex, line);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The file name is captured before the writer is disposed, and the file is deleted when no
        /// row was written, only the header. Failures while closing or deleting are ignored, so the
        /// summary still appears.
        /// </summary>
        protected override void PostImport(IDataSourceReader file, Dispatcher dispatcher, IProgress progress, bool success, TargetFieldCollection targetFields)
        {
            try
            {
                var filenameToDelete = (string)null;
                if (!wroteToErrorFile)
                {
                    if (errorFileStream?.BaseStream is FileStream fs)
                    {
                        filenameToDelete = fs.Name;
                    }
                }
                errorFileStream?.Dispose();
                if (filenameToDelete != null)
                {
                    File.Delete(filenameToDelete);
                }
            }
            catch (Exception)
            {

            }

            // The summary names the error file when rows failed, or the same file as log when
            // verbose logging ran, followed by the statistics. It is shown on the dispatcher's
            // thread without waiting for it to close.
            string message;
            if (HadExceptions)
            {
                message = "Der Import wurde mit Fehler beendet! Die Fehler können der Datei '" + GetErrorFileName(file) + "' entnommen werden.";
            }
            else
            {
                message = "Der Import wurde erfolgreich beendet.";
                if (ImportToolInstance.CurrentLogLevel != ImportLogDetailLevel.Default)
                {
                    message += " Der Log wurde in die '" + GetErrorFileName(file) + "' geschrieben.";
                }
            }
            message += Environment.NewLine + Environment.NewLine + GetImportStatsMessage();

            dispatcher.InvokeAsync(() =>
            {
                return MetroMessageBox.Show(message, "Fehler", MessageBoxButton.OK, HadExceptions ? MessageBoxImage.Error : MessageBoxImage.Information, WindowStartupLocation.CenterOwner, true, true);
            });
        }

        /// <summary>
        /// Opens or overwrites the error file and writes the source's column names as its header.
        /// wroteToErrorFile stays false until a row is written, which lets PostImport recognise an
        /// unused file.
        /// </summary>
        protected override void PrepareImport(IDataSourceReader file, Dispatcher dispatcher, IProgress progress, TargetFieldCollection targetFields)
        {
            base.PrepareImport(file, dispatcher, progress, targetFields);

            progress.Message = "Öffne Fehlerdatei...";
            errorFileStream = new(File.Open(GetErrorFileName(file), FileMode.Create, FileAccess.Write), Encoding.Default);
            if (!file.FieldNames.IsEmpty())
            {
                errorFileStream.WriteCSVRow(new List<string>(file.FieldNames), ';', true);
            }
            wroteToErrorFile = false;

            HadExceptions = false;
            stats = new ImportStats();
        }

        /// <summary>
        /// For a CSV source C:\in\a.csv the error file is C:\in\failed_uiimport_a.csv. Other
        /// sources write failed_uiimport.csv next to the executable.
        /// </summary>
        private static string GetErrorFileName(IDataSourceReader file)
        {
            var fileDataSource = file?.DataSource as CSVDataSource;
            if (fileDataSource != null)
            {
                return Path.Combine(Path.GetDirectoryName(fileDataSource.FileName), "failed_uiimport_" + Path.GetFileName(fileDataSource.FileName));
            }
            else
            {
                return Path.Combine(Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName), "failed_uiimport.csv");
            }
        }

        private void Current_CommandCreation(object sender, DbHandler.CommandCreationEventArgs e)
        {
            stats.IncrementCommandCounter();
        }

        /// <summary>
        /// Lists the exception types treated as row errors. A VerboseLogException counts when it
        /// has no inner exception or one that counts; otherwise it matches none of the checks below
        /// and the method returns false. An AggregateException counts only when its inner exception
        /// is a ConnectionHandlerException.
        /// </summary>
        private bool ExceptionCanBeHandled(Exception ex)
        {
            if (ex is VerboseLogException ele)
            {
                if (ele.InnerException == null || ExceptionCanBeHandled(ele.InnerException))
                {
                    return true;
                }
            }
            if (ex is AssignmentException)
            {
                return true;
            }
            if (ex is FieldEmptyException)
            {
                return true;
            }
            if (ex is TypeConversionException)
            {
                return true;
            }
            if (ex is MissingMerkmalKurztextException)
            {
                return true;
            }
            if (ex is MissingMerkmalLangtextException)
            {
                return true;
            }
            if (ex is DuplicateException)
            {
                return true;
            }
            if (ex is AccessException)
            {
                return true;
            }
            if (ex is ArtikelVariationCanNotBeCreatedWithoutProductException)
            {
                return true;
            }
            if (ex is AggregateException aee)
            {
                if (aee.InnerException is ConnectionHandlerException)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Joins the message chain outermost first: A wrapping B gives "A --&gt; B". For a
        /// VerboseLogException the first part is the framework's default message, because it is
        /// created without one.
        /// </summary>
        private string GetInnerMessages(Exception ex)
        {
            if (ex == null)
            {
                return null;
            }

            if (ex.InnerException == null)
            {
                return ex.Message;
            }
            else
            {
                return ex.Message + " --> " + GetInnerMessages(ex.InnerException);
            }
        }

        /// <summary>
        /// Appends an error column, and for verbose logs a log column, to the row and writes it
        /// under a lock because rows run in parallel. A VerboseLogException without an inner
        /// exception is a successful row: its error column stays empty and HadExceptions is not
        /// set.
        /// </summary>
        private void WriteExceptionRow(Exception ex, List<string> lineVals)
        {
            var vex = ex as VerboseLogException;
            if (vex != null)
            {
                if (vex.InnerException != null)
                {
                    lineVals.Add(GetInnerMessages(ex));
                    HadExceptions = true;
                }
                else
                {
                    lineVals.Add("");
                }

                lineVals.Add(string.Join(Environment.NewLine, vex.Log));
            }
            else
            {
                lineVals.Add(GetInnerMessages(ex));
                HadExceptions = true;
            }

            var line = lineVals.ToCSVLine(';');

            lock (writeExceptionRowLock)
            {
                errorFileStream.WriteLine(line);
            }
            // Only ever set to true, so it is set outside the lock.
            wroteToErrorFile = true;
        }
        #endregion
    }

    /// <summary>
    /// Imports characteristics of the type chosen on the console, matched by short code and type. A
    /// new one first gets a fresh string set, whose ID it stores, and is then inserted. An existing
    /// one keeps its ID and string set and is overwritten. A localized name is then written to that
    /// string set for the current language.
    /// </summary>
    private class MerkmalImportDialog : ImportDialogBase<ImportMerkmal>
    {
        #region Constructor
        public MerkmalImportDialog(ImportTool importTool, long typeID) : base(importTool)
        {
            TypeID = typeID;
        }
        #endregion

        #region Properties
        public long TypeID { get; set; }
        #endregion

        #region Methods
        protected override void ImportMappableRow(ImportMerkmal obj, TargetFieldCollection targetFields)
        {
            obj.MerkmalTypeID = TypeID;

            var select = new SelectBuilder
            {
                Fields = TableName.FromMappableObject<MerkmalBase>(),
                From = TableName.FromMappableObject<MerkmalBase>(),
                Where = new AndWhere()
                {
                    FieldValueComparer.FromMappableObject<Merkmal>(nameof(Objects.Merkmal.ShortCutIM32),
                    Operator.Equals, obj.ShortCutIM32),
                    FieldValueComparer.FromMappableObject<Merkmal>(nameof(Objects.Merkmal.MerkmalTypeID),
                    Operator.Equals, TypeID),
                },
            };
            var existing = DbHandler.SqlExecuteMapSingle<MerkmalBase>(select);
            if (existing == null)
            {
                // The string set is inserted first because the characteristic row refers to its
                // ID.
                obj.StringSetID = DbHandler.SqlExecuteNonQuery(new StringSet().ToInsertBuilder());
                obj.ID = DbHandler.SqlExecuteNonQuery(obj.ToInsertBuilder());
            }
            else
            {
                obj.ID = existing.ID;
                obj.StringSetID = existing.StringSetID;
                DbHandler.SqlExecuteNonQuery(obj.ToUpdateBuilder());
            }

            if (!string.IsNullOrWhiteSpace(obj.LokalisierterName))
            {
                var lok = new PIMString()
                {
                    IDLand = LandHelper.Current,
                    IDStringSet = obj.StringSetID,
                    Value = obj.LokalisierterName
                };
                DbHandler.SqlExecuteNonQuery(lok.ToReplaceInsertBuilder());
            }
        }
        #endregion
    }

    /// <summary>
    /// Validation message shown in the import dialog with PIM as its source. It offers no
    /// double-click action.
    /// </summary>
    private class PImError : ICSVValidationResult
    {
        public PImError(ErrorType type, string message)
        {
            Type = type;
            Message = message;
        }

        public System.Windows.Input.ICommand DoubleClickCommand => null;
        public string ErrorSource => "PIM";
        public string Message { get; }
        public ErrorType Type { get; }
    }

    /// <summary>
    /// Imports descriptions by GTIN. Every article that owns a variation with that GTIN, optionally
    /// limited to one supplier, receives the text in its description string set for the chosen
    /// language. With the column's Immer überschreiben checkbox ticked the text replaces existing
    /// ones; without it, existing entries are kept. The affected row counts add up in totalChanged.
    /// </summary>
    private class BeschreibungenImportDialog : ImportDialogBase<BeschreibungenImportItem>
    {
        public Land Land { get; }
        public Lieferant Lieferant { get; }
        #region Constructor
        public BeschreibungenImportDialog(ImportTool it, Lieferant lief, Land land) : base(it)
        {
            Lieferant = lief;
            Land = land;
        }
        #endregion

        #region Methods
        protected override void ImportMappableRow(BeschreibungenImportItem obj, TargetFieldCollection targetFields)
        {
            IWhereBuilder w = FieldValueComparer.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.GTIN), Operator.Equals, obj.GTIN);
            if (Lieferant != null)
            {
                w = new AndWhere
                {
                    w,
                    FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.LieferantID), Operator.Equals, Lieferant.ID)
                };
            }
            var search = new SelectBuilder
            {
                Fields = Field.FromMappableObject<Artikel, StringSet>(nameof(Artikel.BeschreibungStringID), nameof(StringSet.ID)),
                From = JoinBuilder.FromMappableRelation<Artikel, ArtikelVariation>(),
                Where = w
            };
            // Maps the article's description string ID into StringSet.ID. One GTIN can match
            // several articles, and each of them is written.
            var all = DbHandler.SqlExecuteMapAll<List<StringSet>, StringSet>(search);
            foreach (var i in all)
            {
                var pim = new PIMString
                {
                    IDLand = Land.ID,
                    IDStringSet = i.ID,
                    Value = obj.Beschreibung
                };
                string sqlstr;
                // Every target column got a CSVImportMetadata in the base constructor, so this
                // cast holds for the Beschreibung column.
                if (((CSVImportMetadata)targetFields.FindItem(i => i.Key == nameof(BeschreibungenImportItem.Beschreibung)).AdditionalSettingsObject).AlwaysOverrideField)
                {
                    sqlstr = pim.ToReplaceInsertBuilder().ToString();
                }
                else
                {
                    sqlstr = pim.ToInsertIgnoreBuilder().ToString();
                }

                var changes = DbHandler.SqlExecuteNonQuery(sqlstr);
                // Rows run in parallel, so the counter is added atomically.
                System.Threading.Interlocked.Add(ref totalChanged, changes);
            }
        }

        private long totalChanged;

        /// <summary>
        /// Shows the description count after the base summary.
        /// </summary>
        protected override void PostImport(IDataSourceReader file, Dispatcher dispatcher, IProgress progress, bool success, TargetFieldCollection targetFields)
        {
            base.PostImport(file, dispatcher, progress, success, targetFields);

            MetroMessageBox.Show($"{totalChanged} Beschreibungen importiert oder geändert.", "Beschreibungen");
        }

        protected override void PrepareImport(IDataSourceReader file, Dispatcher dispatcher, IProgress progress, TargetFieldCollection targetFields)
        {
            base.PrepareImport(file, dispatcher, progress, targetFields);

            totalChanged = 0;
        }

        /// <summary>
        /// Both GTIN and Beschreibung must be assigned; each missing one is an error.
        /// </summary>
        protected override void Validate(IDataSourceReader csvFile, Dictionary<TargetField, FieldSourceBase> assignedSources, List<ICSVValidationResult> errors)
        {
            base.Validate(csvFile, assignedSources, errors);

            var gtin = CheckFieldIsSet(assignedSources, nameof(BeschreibungenImportItem.GTIN));
            if (!gtin)
            {
                errors.Add(new PImError(ErrorType.Error, $"GTIN nicht zugewiesen!"));
            }

            var beschreibung = CheckFieldIsSet(assignedSources, nameof(BeschreibungenImportItem.Beschreibung));
            if (!beschreibung)
            {
                errors.Add(new PImError(ErrorType.Error, $"Beschreibung nicht zugewiesen!"));
            }
        }
        #endregion
    }

    /// <summary>
    /// Row type for the description import, with its two mappable columns.
    /// </summary>
    private class BeschreibungenImportItem : MappableNotifyBase
    {
        private string _Beschreibung;
        private long _GTIN;
        #region Properties
        [Mappable]
        public string Beschreibung { get => _Beschreibung; set { _Beschreibung = value; RaisePropertyChanged(nameof(Beschreibung)); } }
        [Mappable]
        public long GTIN { get => _GTIN; set { _GTIN = value; RaisePropertyChanged(nameof(GTIN)); } }
        #endregion
    }

    /// <summary>
    /// Carries a row's log through the exception path. Without an inner exception it stands for a
    /// successful row whose log should be written; with one it wraps the real failure.
    /// </summary>
    private class VerboseLogException : Exception
    {
        #region Constructor
        public VerboseLogException(ImportLogDetailLevel level, List<string> log) : this(level, log, null)
        { }

        public VerboseLogException(ImportLogDetailLevel level, List<string> log, Exception innerException) : base(null, innerException)
        {
            Level = level;
            Log = log;
        }
        #endregion

        #region Properties
        public ImportLogDetailLevel Level { get; }
        public List<string> Log { get; }
        #endregion
    }
}

/*
 * Imports JPEG pictures from a chosen folder into the PIM. Each one becomes a picture row linked
 * to an article variation by GTIN, and its file is uploaded to the PIM server. Execute runs the
 * import loop: OnStart runs once, then each pass calls BeforeImport, resolves the source folder
 * and the override flag, resets the counters, and hands the folder to the subclass's OnImport.
 * OnImport is expected to call ImportDir, whose per-file callback uses UploadFile. The four
 * counters are shared across these parallel callbacks and feed the summary printed after each
 * pass.
 */
using Connection = de.BrileTia.Data.MySqlConnector.MySqlHandler;
using de.BrileTia.Core.Threading;
using de.BrileTia.Core.Web;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace de.BrileTia.PIM.Tools
{
    internal abstract class ToPIMpicToolBase : ToolBase
    {
        #region Fields
        /// <summary>
        /// Pictures whose upload returned without throwing; together with the other counters, reset
        /// at the start of every pass.
        /// </summary>
        private int importCount;

        private int insertCount;
        private int totalFileCount;
        private int updateCount;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Decides whether UploadFile re-uploads a file for a picture row that already exists or
        /// skips it; set on every pass before OnImport runs.
        /// </summary>
        public bool OverrideExistingFiles { get; private set; }

        public override bool RequiresDBConnection => true;

        public override bool RequiresUser => true;

        #endregion Properties

        #region Methods

        public override bool Execute(bool isCommandLineStart, string[] args)
        {
            if (!OnStart())
                return false;

            // A "path" parameter switches to non-interactive mode: one pass, no prompts, and the
            // loop ends after the summary.
            bool nonInteractiveMode = false;
            string sourceDir;
            if (CommandLineHelper.TryGetParam("path", out sourceDir))
                nonInteractiveMode = true;

            while (true)
            {
                if (!BeforeImport())
                    return false;

                CommandLineHelper.WriteSeperator(this, "Quellordner");

                // Even in non-interactive mode, a blank "path" value falls back to the folder
                // dialog.
                if (!nonInteractiveMode || string.IsNullOrWhiteSpace(sourceDir))
                {
                    Console.WriteLine("Quellpfad wählen...");
                    sourceDir = SelectSourceDir("Quellpfad", sourceDir ?? "L:\\ENTWICKLUNG_WEB\\PIM\\LIEFERANTEN_NEU\\");

                    // Cancelling the dialog ends the whole tool with false, not just this pass.
                    if (sourceDir == null)
                        return false;

                    Console.WriteLine($"Quelle:´{sourceDir}");
                }
                else if (nonInteractiveMode)
                    Console.WriteLine("Pfad als Parameter übergeben: " + sourceDir);

                // Interactive runs ask the user; otherwise overriding is on unless a "NoOverride"
                // parameter is present.
                if (!nonInteractiveMode)
                    OverrideExistingFiles = CommandLineHelper.EnterBool("Vorhandene Bilder ersetzten/aktualisieren?");
                else
                    OverrideExistingFiles = !CommandLineHelper.HasParam("NoOverride");

                CommandLineHelper.WriteSeperator(this, "Import");

                totalFileCount = 0;
                importCount = 0;
                insertCount = 0;
                updateCount = 0;

                OnImport(sourceDir);

                CommandLineHelper.WriteSeperator(this, "Ergebnis");

                Console.WriteLine($"{importCount} von {totalFileCount} Bildern importiert!");
                Console.WriteLine($"Von {totalFileCount} Bildern, {insertCount} neu angelegt und {updateCount} aktualisiert.");

                if (nonInteractiveMode)
                    break;

                Console.WriteLine();
                Console.WriteLine("Weitere mit importieren mit 'Enter'. Beenden mit beliebiger Taste.");
                if (Console.ReadKey().Key != ConsoleKey.Enter)
                    break;

                Console.WriteLine();
            }

            return true;
        }

        protected abstract void OnImport(string sourceDir);

        protected virtual bool BeforeImport() => true;

        /// <summary>
        /// Counts every *.jpg under dir toward totalFileCount, then runs withEachFile for each path
        /// through ParallelHelper, advancing the console progress first. Interlocked is used
        /// because ImportDir and the callbacks may run concurrently.
        /// </summary>
        protected void ImportDir(string dir, SearchOption options, Action<string> withEachFile)
        {
            string[] files = Directory.GetFiles(dir, "*.jpg", options);
            Interlocked.Add(ref totalFileCount, files.Length);

            using (var progress = new PimConsoleProgress(files))
                ParallelHelper.ExecureParallelOnDebugSerial(files, (file) =>
                {
                    progress.Increment();
                    withEachFile(file);
                });
        }

        protected virtual bool OnStart() => true;

        /// <summary>
        /// Looks up the variation with this GTIN and finds or creates its picture row. Then it
        /// uploads the file under the ID derived from that row. A GTIN with no variation returns
        /// silently and counts toward none of the import, insert or update counters.
        /// </summary>
        protected void UploadFile(long gtin, string name, string filePath)
        {
            {
                var foreignKey = Connection.SqlExecuteScalar<long?>(new SelectBuilder
                {
                    Fields = Field.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.ID)),
                    From = TableName.FromMappableObject<ArtikelVariation>(),
                    Where = FieldValueComparer.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.GTIN), Operator.Equal, gtin)
                });

                if (foreignKey == null)
                    return;

                // A null, empty or whitespace name marks the main image. Example: a null name
                // matches rows with an IsNull check on Name and IstHauptbild true. An empty name
                // is also a main image, but it is matched with Name equal to "".
                bool isMainImage = string.IsNullOrWhiteSpace(name);
                IWhereBuilder nameComparer;
                if (name == null)
                    nameComparer = IsNull.FromMappableObject<VariationPicture>(nameof(VariationPicture.Name), false);
                else
                    nameComparer = FieldValueComparer.FromMappableObject<VariationPicture>(nameof(VariationPicture.Name), Operator.Equal, name);

                var command = new SelectBuilder
                {
                    Fields = Field.All,
                    From = TableName.FromMappableObject<VariationPicture>(),
                    Where = new AndWhere
                    {
                        FieldValueComparer.FromMappableObject<VariationPicture>(nameof(VariationPicture.ForeignKey), Operator.Equal, foreignKey),
                        FieldValueComparer.FromMappableObject<VariationPicture>(nameof(VariationPicture.IstHauptbild), Operator.Equal, isMainImage),
                        nameComparer
                    }
                };

                VariationPicture pic = Connection.SqlExecuteMapSingle<VariationPicture>(command);

                if (pic == null)
                {
                    pic = new VariationPicture
                    {
                        ForeignKey = (long)foreignKey,
                        Name = name,
                        IstHauptbild = isMainImage,
                        IsEnabled = true
                    };

                    // The row's ID is taken from the value SqlExecuteNonQuery returns for the
                    // insert builder. It becomes the file ID used for the upload below.
                    pic.ID = Connection.SqlExecuteNonQuery(pic.ToInsertBuilder());
                    Interlocked.Increment(ref insertCount);
                }
                else
                {
                    // An existing row without override returns before any upload, so neither
                    // importCount nor updateCount changes.
                    if (OverrideExistingFiles)
                        Interlocked.Increment(ref updateCount);
                    else
                        return;
                }

                string id = Images.SQLIDToID(pic.ID);

                // The insert and update counts are taken before this upload, and importCount only
                // after it returns. If an upload throws, importCount stays below the insert and
                // update total.
                try
                {
                    _ = Upload.UploadMultipartFormData(PimTools.CurrentSettings.ConnectionPoint.PimServerAddress + "/api/v1/Picture?file=" + id, req => WebRequestHandler.AddUserInfo(req, PimTools.CurrentUser), null, new FileUploadInfo(Path.GetFileName(filePath), File.OpenRead(filePath)));
                }
                catch (WebException ex)
                {
                    // When the server sent an HTTP response, its body becomes the message of a new
                    // WebException, with the original as the inner exception. This way the caller
                    // sees the server's error text.
                    if (ex.Response is HttpWebResponse resp)
                        using (var reader = new StreamReader(resp.GetResponseStream()))
                        {
                            string res = reader.ReadToEnd();
                            throw new WebException(res, ex);
                        }
                    throw;
                }
                Interlocked.Increment(ref importCount);
            }
        }

        /// <summary>
        /// FolderBrowserDialog needs an STA thread, so the dialog runs on one via TaskHelper, and
        /// the caller blocks on Result. It returns null unless the user confirms with OK.
        /// </summary>
        private static string SelectSourceDir(string title, string debugDefaultDir)
        {
            return TaskHelper.ExecuteInSTAThread(() =>
            {
                var dlg = new FolderBrowserDialog
                {
                    Description = title,
                    SelectedPath = debugDefaultDir
                };

                if (dlg.ShowDialog() != DialogResult.OK)
                    return null;

                return dlg.SelectedPath;
            }).Result;
        }

        #endregion Methods
    }
}

/*
 * Enriches a CSV file through the PIM server. Parameters come from the command line or a
 * configuration dialog. The input is read in blocks of rows, filtered for duplicate EAN/GLN pairs
 * and rows without an EAN, and each block is posted as a multipart upload to the enrichment API.
 * The CSV answer is written to a local file with picture links cut down to file names, unless
 * remote enrichment is used, in which case no output file is opened. Picture URLs collected across
 * all blocks are downloaded afterwards, server task IDs from the response headers can be polled
 * until every task has a result, and a row statistic closes the run.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.IO;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.Threading;
using de.BrileTia.Core.Web;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Objects.Anreicherung;
using de.BrileTia.PIM.Objects.Rest;
using de.BrileTia.PIM.Tools.AnreicherungFormatGenerator;
using de.BrileTia.PIM.Tools.AnreicherungV2;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;


namespace de.BrileTia.PIM.Tools.Anreicherung
{
    class AnreicherungTool : ToolBase
    {
        public const string ToolName = "Anreicherung";

        public override string Info
        {
            get
            {
                return ShortInfo + " Wenn PimTools ohne Argumente gestartet wird, wird ein Dialog zum einstellen der Parameter angezeigt. Nach dem beenden des Dialoges, wird die generierte Kommandozeile in der Konsole angezeigt.";
            }
        }

        public override string Name { get { return ToolName; } }

        public override Type ReplacedBy
        {
            get
            {
                return typeof(AnreicherungV2Tool);
            }
        }

        public override string ShortInfo
        {
            get
            {
                return "Reichert Daten aus einer CSV-Datei an.";
            }
        }

        /// <summary>
        /// Returns false only when ParseParams yields no settings; otherwise every block is
        /// uploaded, then pictures are downloaded, remote tasks are awaited and the statistic is
        /// printed.
        /// </summary>
        public override bool Execute(bool isCommandLineStart, string[] args)
        {
            var settings = ParseParams(isCommandLineStart, args);
            if (settings == null)
            {
                return false;
            }

            AnreicherungFormatGeneratorTool.PrintFormat(settings.Format);

            // Collects picture URLs from all responses in one set, so a picture referenced by many
            // rows is downloaded once.
            HashSet<string> pics = new HashSet<string>();
            // Lives outside the block loop, so duplicates are recognised even when the first
            // occurrence was sent in an earlier block.
            HashSet<ExistingRow> existingRows = new HashSet<ExistingRow>();
            List<long> pimServerTaskIDs = new List<long>();

            Statistic s = new Statistic();
            List<string> header = null;
            // Separates an input with no data rows, which throws, from the normal end of the file
            // after data was read.
            bool firstRow = true;
            CommandLineHelper.WriteSeperator(this, "Anreichern");
            PimTools.GetRegistrationDeviceDataString(true);
            using (StreamReader input = new StreamReader(File.OpenRead(settings.InputFile)))
            using (StreamWriter output = OpenOutputFile(settings))
            using (var progress = new PimConsoleProgress(input.BaseStream.Length))
            {
                // The header is read once; FillHeader overwrites the mapped columns with the
                // format's field names before the header goes to the output file.
                if (settings.InputHasHeader)
                {
                    header = input.ReadNextCSVLine(';');
                    if (header == null)
                    {
                        throw new InvalidOperationException("Die Eingabedatei hat keine Kopfzeile oder sonstige Daten!");
                    }
                    FillHeader(header, settings.Format);
                    if (output != null)
                    {
                        output.WriteCSVRow(header, ';');
                    }
                }
                // These form fields are built once and sent unchanged with every block upload.
                NameValueCollection nv = new NameValueCollection();
                settings.RemoteAnereicherung.AddToNameValueCollection(nv);
                settings.FTPBilder.AddToNameValueCollection(nv);
                settings.SSHBilder.AddToNameValueCollection(nv);
                settings.RemoteSSHAnereicherung.AddToNameValueCollection(nv);
                nv.Add(nameof(settings.InputHasHeader), settings.InputHasHeader.ChangeType<string>());
                nv.Add(nameof(settings.RemoveDuplicateEANs), settings.RemoveDuplicateEANs.ChangeType<string>());
                nv.Add(nameof(settings.RemoveIfNoPicturePresent), settings.RemoveIfNoPicturePresent.ChangeType<string>());
                nv.Add(nameof(settings.InputFile), settings.InputFile);
                nv.Add(nameof(settings.ImageNameFormat), settings.ImageNameFormat);
                nv.Add(nameof(settings.OutputFormat), settings.OutputFormat.ChangeType<string>());
                nv.Add(nameof(settings.InputIsEnriched), settings.InputIsEnriched.ChangeType<string>());
                PimTools.TryAddRegistrationDeviceDataString(nv, "Device", false);

                // Each pass reads, uploads and writes back one block; the loop ends when a block
                // contains no row to send.
                while (true)
                {
                    HttpWebResponse resp;

                    bool nothingToSend = true;

                    // The buffer is sized to the whole input, so a single block, which can be the
                    // entire file, fits; the UTF8Encoding(true) writer emits a byte order mark.
                    using (StreamWriter temp = new StreamWriter(new MemoryStream((int)input.BaseStream.Length), new UTF8Encoding(true)))
                    {
                        // With remote enrichment the header is repeated in every block, so each
                        // uploaded part carries its own column names.
                        if (settings.RemoteAnereicherung.IsUsed || settings.RemoteSSHAnereicherung.IsUsed)
                        {
                            if (settings.InputHasHeader && header != null)
                            {
                                temp.WriteCSVRow(header, ';');
                            }
                        }


                        progress.Value = input.BaseStream.Position;
                        progress.Message = "Lese Block";
                        long done = 0;
                        // A Blocksize of -1 sends the rest of the file as one block. Only rows
                        // actually written count towards done, so with Blocksize 1000 a block
                        // holds 1000 sent rows however many were filtered out.
                        while (settings.Blocksize == -1 || done < settings.Blocksize)
                        {
                            List<string> line = input.ReadNextCSVLine(';');
                            if (line == null)
                            {
                                if (firstRow)
                                {
                                    throw new InvalidOperationException("Es wurden keine Daten in der Eingabedatei gefunden!");
                                }
                                break;
                            }
                            firstRow = false;
                            s.Rows++;
                            if (settings.RemoveDuplicateEANs || settings.RemoveEmptyRows)
                            {
                                if (settings.Format.EANColumn != FileFormatInfos.NoColumn)
                                {
                                    if (line.TryGet(settings.Format.EANColumn, out string eanText) && long.TryParse(eanText, out long ean))
                                    {
                                        long gln;
                                        // A missing or unparsable GLN becomes -1, so rows without
                                        // a GLN are compared by EAN alone. Example: two rows with
                                        // EAN 4001234567890 and no GLN both give (4001234567890,
                                        // -1), and the second counts as a duplicate.
                                        if (settings.Format.StoreGLN == FileFormatInfos.NoColumn || !(line.TryGet(settings.Format.StoreGLN, out string glnText) && long.TryParse(glnText, out gln)))
                                        {
                                            gln = -1;
                                        }
                                        ExistingRow er = new ExistingRow()
                                        {
                                            EAN = ean,
                                            StoreGLN = gln
                                        };
                                        if (settings.RemoveDuplicateEANs)
                                        {
                                            if (existingRows.Contains(er))
                                            {
                                                s.Duplicates++;
                                                continue;
                                            }
                                            else
                                            {
                                                existingRows.Add(er);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (settings.RemoveEmptyRows)
                                        {
                                            s.WithouEAN++;
                                            continue;
                                        }
                                    }
                                }
                            }
                            nothingToSend = false;
                            temp.WriteCSVRow(line, ';');
                            done++;
                        }
                        // Also reached after a block that ended exactly at the end of the file,
                        // because the next pass then reads no row and sends nothing.
                        if (nothingToSend)
                        {
                            //Wenn die komplette Datei durch die ganzen Filter entfernt wird.
                            break;
                        }
                        // The writer is flushed and the stream rewound so that the upload reads
                        // the block from its start.
                        temp.Flush();
                        temp.BaseStream.Position = 0;
                        progress.Message = "Anreichern";
                        // The format name selects the enrichment type on the server. The timeout
                        // setting is in seconds, hence the factor of 1000. Disabling
                        // Expect100Continue sends the body without waiting for an interim server
                        // reply.
                        resp = Upload.UploadMultipartFormData(PimTools.CurrentSettings.ConnectionPoint.PimServerAddress + "/api/v1/Anreicherung?type=" + settings.Format.Name, (HttpWebRequest req) =>
                       {
                           req.PreAuthenticate = true;
                           req.Timeout = settings.Timeout * 1000;
                           req.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(settings.Username + ":" + settings.Password));
                           req.ServicePoint.Expect100Continue = false;
                       }, nv, new FileUploadInfo("input.csv", temp.BaseStream));
                        // Task IDs are taken from the headers of every block response, so the
                        // later wait covers the tasks of all blocks.
                        GetServerTaskIDsFromResponse(pimServerTaskIDs, resp);
                    }

                    progress.Message = "Lese Antwort";

                    // The answer is parsed as CSV only when an output file exists; with remote
                    // enrichment the response stream is just disposed.
                    using (Stream responseStream = resp.GetResponseStream())
                    {
                        if (output != null)
                        {
                            foreach (List<string> line in new CSVLineEnumerable(new StreamReader(responseStream), ';'))
                            {
                                // Rows are dropped for missing pictures only when RemoveEmptyRows
                                // is also set, and HasPictures additionally checks
                                // RemoveIfNoPicturePresent.
                                if (settings.RemoveEmptyRows && !HasPictures(line, settings.RemoveIfNoPicturePresent, settings.Format))
                                {
                                    s.WithouPicture++;
                                    continue;
                                }
                                // Runs before the row is written, so the output holds file names
                                // while the set keeps the full URLs for downloading.
                                ModifyPictureUrls(line, pics, settings.Format);
                                output.WriteCSVRow(line, ';');
                            }
                        }
                        if (output != null)
                        {
                            output.Flush();
                        }
                    }
                }
            }


            CommandLineHelper.WriteSeperator(this, "Bilder");
            int bilderGeladen = 0;
            if (!string.IsNullOrWhiteSpace(settings.PictureDirectory))
            {
                bilderGeladen = DownloadPics(pics, settings.PictureDirectory, settings.Username, settings.Password);
            }
            if (settings.WaitForRemoteServerTasks)
            {
                WaitForRemoteServerTasks(pimServerTaskIDs, settings);
            }

            CommandLineHelper.WriteSeperator(this, "Statistik");
            Console.WriteLine("Reihen gesamt: " + s.Rows.ToString());
            // Example: 100 rows with 5 duplicates, 3 without an EAN and 2 without a picture
            // reports 90 processed. The picture count refers to rows of the server answer, not of
            // the input.
            Console.WriteLine("Reihen verarbeitet: " + (s.Rows - s.Duplicates - s.WithouEAN - s.WithouPicture).ToString());
            Console.WriteLine("Doppelt: " + s.Duplicates.ToString());
            Console.WriteLine("Ohne EAN: " + s.WithouEAN.ToString());
            Console.WriteLine("Ohne Bild: " + s.WithouPicture.ToString());
            Console.WriteLine("Bilder: " + pics.Count.ToString());
            Console.WriteLine("Bilder geladen: " + bilderGeladen.ToString());

            return true;
        }

        /// <summary>
        /// Struktur zum erfassen von Reihendoppletten.
        /// Gibt es diese Kombination von EAN und GLN bereits, so wird der Block ignoriert.
        /// </summary>
        private struct ExistingRow
        {
            public long EAN { get; set; }
            public long StoreGLN { get; set; }
            public override bool Equals(object obj)
            {
                ExistingRow other;
                if (obj is ExistingRow)
                {
                    other = (ExistingRow)obj;
                }
                else
                {
                    return false;
                }
                return other.EAN == EAN && other.StoreGLN == StoreGLN;
            }
            public override int GetHashCode()
            {
                // Multiplication binds tighter than XOR, so this is (EAN hash * 7) ^ GLN hash; the
                // factor keeps swapped EAN and GLN values from always colliding.
                return EAN.GetHashCode() * 7 ^ StoreGLN.GetHashCode();
            }

            public override string ToString()
            {
                return string.Format("EAN: {0}; GLN: {1}", EAN, StoreGLN);
            }
        }

        /// <summary>
        /// Struktur für den Vergleich Anzahl
        /// Zeilen im Input zu Rückgabe.
        /// </summary>
        private struct Statistic
        {
            public int Duplicates;
            public int Rows;
            public int WithouEAN;
            public int WithouPicture;
        }

        /// <summary>
        /// Reflects over the public instance properties of the format. An int property is a column
        /// index and an MMInfo property carries text columns; each mapped column in the header row
        /// gets the field name. An Upload format leaves the header untouched. For properties whose
        /// name starts with IM in any case, an existing header text is kept.
        /// </summary>
        internal static void FillHeader(List<string> line, FileFormatInfos format)
        {
            Type t = format.GetType();
            if (t == typeof(FileFormatInfos.Upload))
            {
                return;
            }
            foreach (PropertyInfo pi in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // ToUpper makes the prefix test case-insensitive, so a name starting with Im also
                // counts.
                bool skipIfSet = pi.Name.ToUpper().StartsWith("IM");
                string name = format.GetFieldName(pi);
                if (pi.PropertyType == typeof(int))
                {
                    int col = (int)pi.GetValue(format);
                    if (col != FileFormatInfos.NoColumn)
                    {
                        SetHeaderField(line, col, name, skipIfSet);
                    }
                }
                //MMText mit Kurztext und Langtext werden einzeln aufgeführt.
                //Da die Worttrennungen sonst nicht korrekt untrscheidbar sind.
                if (pi.PropertyType == typeof(FileFormatInfos.MMInfo))
                {
                    FileFormatInfos.MMInfo mm = (FileFormatInfos.MMInfo)pi.GetValue(format);
                    // Separate short and long text columns get distinct labels; a shared field is
                    // labelled once through its short text column.
                    if (!mm.IsSharedField)
                    {
                        if (mm.KurztextColumn != FileFormatInfos.NoColumn)
                        {
                            SetHeaderField(line, mm.KurztextColumn, name + " (Kurztext)", skipIfSet);
                        }
                        if (mm.LangtextColumn != FileFormatInfos.NoColumn)
                        {
                            SetHeaderField(line, mm.LangtextColumn, name + " (Langtext)", skipIfSet);
                        }
                    }
                    else
                    {
                        if (mm.KurztextColumn != FileFormatInfos.NoColumn)
                        {
                            SetHeaderField(line, mm.KurztextColumn, name + " (Kurztext + Langtext)", skipIfSet);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the target directory if needed, then downloads each URL with one client
        /// authenticated as the given user. URLs without a file parameter and file names resolving
        /// outside the directory are reported and skipped. Returns the number of files downloaded.
        /// </summary>
        private static int DownloadPics(HashSet<string> pics, string pictureDirectory, string username, string password)
        {
            int geladen = 0;
            if (!Directory.Exists(pictureDirectory))
            {
                Directory.CreateDirectory(pictureDirectory);
            }

            WebRequestHandler.SendRequest(new User()
            {
                Username = username,
                Passwort = password
            },
          (WebClient client) =>
          {
              using (var progress = new PimConsoleProgress(pics))
              {
                  foreach (string pic in pics)
                  {
                      progress.Increment();
                      string fileName = GetPictureFileName(pic);
                      if (fileName == null)
                      {
                          ConsoleHelper.ClearCurrentRow();
                          Console.WriteLine("Kann Datei '" + pic + "' nicht finden! Vielleicht handelt es sich um eine Kopfzeile.");
                          continue;
                      }
                      string targetPath = GetPathInDirectory(pictureDirectory, fileName);
                      if (targetPath == null)
                      {
                          ConsoleHelper.ClearCurrentRow();
                          Console.WriteLine("Dateiname '" + fileName + "' liegt außerhalb des Bilderverzeichnisses und wird übersprungen.");
                          continue;
                      }
                      client.DownloadFile(pic, targetPath);
                      geladen++;
                  }
              }
          });
            return geladen;
        }

        /// <summary>
        /// Returns the full path of fileName inside directory, or null when it resolves elsewhere.
        /// The appended separator keeps C:\pics2\a.jpg from passing as inside C:\pics. Example:
        /// ..\x.jpg under C:\pics resolves to C:\x.jpg and yields null.
        /// </summary>
        private static string GetPathInDirectory(string directory, string fileName)
        {
            string baseDir = Path.GetFullPath(directory);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }

        private static string GetPictureFileName(string path)
        {
            // Requires file= after the first character; a match at index 0 or no match returns
            // null. Example: x?file=a%20b.jpg&w=100 gives a b.jpg after URL decoding.
            int fileIDX = path.IndexOf("file=");
            if (fileIDX > 0)
            {
                path = path.Substring(fileIDX + "file=".Length);
                fileIDX = path.IndexOf('&');
                if (fileIDX > 0)
                {
                    path = path.Substring(0, fileIDX);
                }
                return System.Web.HttpUtility.UrlDecode(path);
            }
            return null;
        }

        /// <summary>
        /// Returns true when the check is disabled or the format has no picture column. A row
        /// lacking that cell, or whose cell is blank, returns false.
        /// </summary>
        private static bool HasPictures(List<string> line, bool removeIfNoPicturePresent, FileFormatInfos format)
        {
            if (!removeIfNoPicturePresent)
            {
                return true;
            }

            if (format.PictureLinkColumn == FileFormatInfos.NoColumn)
            {
                return true;
            }

            if (line.TryGet(format.PictureLinkColumn, out string val))
            {
                return !string.IsNullOrWhiteSpace(val);
            }
            return false;
        }

        /// <summary>
        /// With onlySetIfEmpty, a cell that already has text is left alone; otherwise the name is
        /// written at col.
        /// </summary>
        private static void SetHeaderField(List<string> line, int col, string name, bool onlySetIfEmpty)
        {
            if (onlySetIfEmpty && line.TryGet(col, out string val) && !string.IsNullOrEmpty(val))
            {
                return;
            }
            line.TrySet(col, name, true);
        }

        private void GetServerTaskIDsFromResponse(List<long> ids, HttpWebResponse resp)
        {
            // GetValues returns null when the header is absent; entries that do not parse as long
            // are ignored.
            string[] values = resp.Headers.GetValues("PIM-Servertasks");
            if (values == null || values.Length == 0)
            {
                return;
            }
            for (int i = 0; i < values.Length; i++)
            {
                if (long.TryParse(values[i], out long id))
                {
                    ids.Add(id);
                }
            }
        }

        private void ModifyPictureUrls(List<string> line, HashSet<string> picutreUrls, FileFormatInfos info)
        {
            if (info.PictureLinkColumn == FileFormatInfos.NoColumn)
            {
                return;
            }
            if (!line.TryGet(info.PictureLinkColumn, out string val))
            {
                return;
            }
            // One cell can hold several URLs separated by semicolons; empty entries are dropped,
            // so a;;b yields two URLs.
            string[] urls = val.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < urls.Length; i++)
            {
                picutreUrls.Add(urls[i]);
                // Keeps the URL unchanged when it has no file parameter.
                urls[i] = GetPictureFileName(urls[i]) ?? urls[i];
            }
            line[info.PictureLinkColumn] = string.Join(";", urls);
        }


        /// <summary>
        /// Returns null for remote enrichment, which Execute treats as having no local output.
        /// Otherwise FileMode.Create overwrites an existing file, and the writer emits a byte order
        /// mark.
        /// </summary>
        private StreamWriter OpenOutputFile(Settings settings)
        {
            if (settings.RemoteAnereicherung.IsUsed || settings.RemoteSSHAnereicherung.IsUsed)
            {
                return null;
            }
            return new StreamWriter(new FileStream(settings.OutputFile, FileMode.Create), new UTF8Encoding(true));
        }

        /// <summary>
        /// Command-line start: valid settings return at once, and invalid ones print an error and
        /// return null. Otherwise the dialog is shown even for valid settings. After it is
        /// confirmed the settings are validated again, and once valid the equivalent command line
        /// is printed. Cancelling the dialog returns null.
        /// </summary>
        private Settings ParseParams(bool isCommandLineStart, string[] args)
        {
            bool valuesFromCommandLine = false;
            bool firstRun = true;
            CommandLineHelper.WriteSeperator(this, "Parameter lesen");
            Settings settings = CommandLineArgument.MapToObject<Settings>();
            settings.IsCommandLineStart = isCommandLineStart;
            while (true)
            {
                if (firstRun)
                {
                    // Only on the first pass, so values edited in the dialog are not overwritten
                    // on the next validation.
                    settings.LoadUnmappableValues();
                }
                firstRun = false;
                if (settings.Validate())
                {
                    if (valuesFromCommandLine)
                    {
                        CommandLineHelper.WriteSeperator(this, "Argumente");
                        Console.Write("command=" + Name + " ");
                        if (!isCommandLineStart)
                        {
                            Console.Write("editor ");
                        }
                        if (CommandLineArgument.ContainsKey("local"))
                        {
                            Console.Write("local ");
                        }
                        Console.WriteLine(settings.MappableToCommandLineString());
                    }
                    if (isCommandLineStart || !isCommandLineStart && valuesFromCommandLine)
                    {
                        break;
                    }
                }
                else
                {
                    CommandLineHelper.PrintError("Kritischer Fehler bei der Überprüfung der Parameter!", "ParseParams");
                }

                if (isCommandLineStart)
                {
                    Console.WriteLine("Das Programm wurde über eine Kommandozeile gestartet. Der Konfigurator wird nicht angezeigt! Um diesen anzuzeigen, starten Sie das Programm mit dem Parameter 'editor'");
                    return null;
                }

                // The dialog runs on an STA thread, which WPF windows require; a null or false
                // dialog result counts as cancel.
                if (!TaskHelper.ExecuteInSTAThread(() =>
                {
                    UIConfig ui = new UIConfig(settings);
                    return ui.ShowDialog().GetValueOrDefault();
                }).Result)
                {
                    return null;
                }
                valuesFromCommandLine = true;
            }
            return settings;
        }


        /// <summary>
        /// Polls the server every five seconds for the states of the collected task IDs until each
        /// returned state has a result, then prints every state in a colour chosen by its result.
        /// </summary>
        private void WaitForRemoteServerTasks(List<long> pimServerTaskIDs, Settings settings)
        {
            if (pimServerTaskIDs == null || pimServerTaskIDs.Count == 0)
            {
                return;
            }
            Console.WriteLine("Warte auf den Upload der Bilder...");
            Console.WriteLine("Es ist möglich, dass sich die Anzahl der Aufgaben, im Verlauf der Anreicherung bzw. des Uploads, erhöht. Dies ist normal.");
            Console.Out.Flush();
            List<ServerTaskState> taskResults = null;
            WebRequestHandler.SendRequest(new User()
            {
                Username = settings.Username,
                Passwort = settings.Password
            },
            (WebClient client) =>
            {
                using (var progress = new PimConsoleProgress())
                {
                    while (true)
                    {
                        progress.Message = "Rufe Fortschritt ab...";
                        //Fortschritt abrufen
                        var resp = JsonConvert.DeserializeObject<ApiResponse<List<ServerTaskState>>>(client.DownloadString(PimTools.CurrentSettings.ConnectionPoint.PimServerAddress + "/api/v1/ServerTaskStates?ids=" + string.Join(",", pimServerTaskIDs)));

                        int tasks = 0;
                        int done = 0;
                        foreach (ServerTaskState res in resp.Data)
                        {
                            tasks++;
                            if (res.Result != null)
                            {
                                done++;
                            }
                        }
                        //Wenn alle Aufgaben abgeschlossen sind, Schleife verlassen.
                        if (tasks <= done)
                        {
                            taskResults = resp.Data;
                            break;
                        }

                        // Max is set from the reply on every pass because the server may report a
                        // different number of tasks between polls.
                        progress.Max = tasks;
                        progress.Value = done;
                        progress.Message = null;
                        //5 Sekunden Warten
                        Thread.Sleep(5 * 1000);
                    }
                }
            });
            if (!taskResults.IsEmpty())
            {
                foreach (var t in taskResults)
                {
                    switch (t.Result)
                    {
                        case de.BrileTia.PIM.Objects.Anreicherung.TaskResult.Warning:
                            Console.ForegroundColor = ConsoleColor.Yellow;
                            break;
                        case de.BrileTia.PIM.Objects.Anreicherung.TaskResult.Ignored:
                            Console.ForegroundColor = ConsoleColor.Gray;
                            break;
                        case de.BrileTia.PIM.Objects.Anreicherung.TaskResult.Error:
                            Console.ForegroundColor = ConsoleColor.Red;
                            break;
                        case de.BrileTia.PIM.Objects.Anreicherung.TaskResult.Success:
                        case de.BrileTia.PIM.Objects.Anreicherung.TaskResult.Updated:
                            Console.ForegroundColor = ConsoleColor.Blue;
                            break;
                    }
                    Console.WriteLine(string.Format("{0} {1}: {2} {3}", t.TaskID, t.Type, t.Result, t.ProgressInfo));
                    Console.ResetColor();
                }
            }
            Console.WriteLine("Alle Bilder Hochgeladen!");
        }

    }
}

// Stand-in of the PIM web server: its enrichment (Anreicherung). Fills the columns of a CSV file in one of the
// formats of 002_PIMData's FileFormatInfos (Upload, LanravelBestand) from the database, row by row by the EAN (GTIN)
// of the row: supplier, product name, article extra text, guarantee, weight, laptop compartment, dimensions, supplier
// color, SKU, SKU2 and the picture URLs. Descriptions and Merkmale are not filled. A row without a numeric EAN (e.g. a
// header, or the first row of a file with a header) and a row whose EAN is not in the database come back as they were sent.
// The uploads to FTP that a v1 request asks for (the pictures to Server/Path, the enriched CSV to RemoteAnereicherungServer/
// Path) are server tasks; their states are kept in memory for /api/v1/ServerTaskStates.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace PimServer
{
    public class Anreicherung
    {
        // The DB value of each field: its SELECT expression (v = ArtikelVariation, a = Artikel, l = Lieferant).
        private static readonly (string Field, string Sql)[] Fields =
        {
            ("Lieferant", "l.`Description`"), ("Produktname", "a.`Name`"), ("Artikelzusatz", "a.`Zusatztext`"),
            ("Garantie", "a.`Garantie`"), ("Gewicht", "a.`Gewicht`"), ("Laptopfach", "a.`GroesseLaptopFach`"),
            ("Masse", "a.`Abmessungen`"), ("Lieferantenfarbe", "v.`Lieferantfarbe`"), ("SKU", "v.`SKU`"), ("SKU2", "v.`SKU2`"),
        };

        // The Excel columns of the formats, as 002_PIMData/src/PIM/Objects/FileFormatInfos.*.cs sets them.
        private static readonly Dictionary<string, Dictionary<string, string>> Formats = new(StringComparer.OrdinalIgnoreCase)
        {
            ["Upload"] = new()
            {
                ["EAN"] = "A", ["Lieferant"] = "C", ["Produktname"] = "D", ["Artikelzusatz"] = "F", ["Garantie"] = "G", ["Gewicht"] = "H",
                ["Laptopfach"] = "I", ["Masse"] = "J", ["Lieferantenfarbe"] = "Y", ["SKU"] = "Z", ["SKU2"] = "AA", ["PictureLink"] = "AB",
            },
            ["LanravelBestand"] = new()
            {
                ["EAN"] = "M", ["Lieferant"] = "N", ["Produktname"] = "O", ["Artikelzusatz"] = "Q", ["Garantie"] = "R", ["Gewicht"] = "S",
                ["Laptopfach"] = "T", ["Masse"] = "U", ["Lieferantenfarbe"] = "AC", ["SKU"] = "AD", ["SKU2"] = "AE", ["PictureLink"] = "AF",
            },
        };

        private readonly Db db;
        private readonly PictureFiles pictures;
        private readonly ConcurrentDictionary<long, object> tasks = new();
        private long lastTaskId;

        public Anreicherung(Db db, PictureFiles pictures)
        {
            this.db = db;
            this.pictures = pictures;
        }

        public static bool IsFormat(string name) => name != null && Formats.ContainsKey(name);

        /// <summary>The rows of the CSV (';'), each but a header enriched; pictureUrlRoot + file id is a picture's URL.</summary>
        public List<List<string>> Enrich(string format, TextReader csv, string pictureUrlRoot, bool hasHeader = false)
        {
            var columns = Formats[format].ToDictionary(c => c.Key, c => ColumnIndex(c.Value));
            var rows = new List<List<string>>();
            for (var row = ReadRow(csv); row != null; row = ReadRow(csv))
            {
                rows.Add(row);
                if (hasHeader && rows.Count == 1 || !(columns["EAN"] < row.Count && long.TryParse(row[columns["EAN"]].Trim(), out var gtin)))
                    continue;
                var values = db.Row("SELECT " + string.Join(", ", Fields.Select(f => f.Sql)) + ", v.`ID` FROM `ArtikelVariation` v " +
                    "JOIN `Artikel` a ON a.`ID`=v.`IDArtikel` LEFT JOIN `Lieferant` l ON l.`ID`=a.`LieferantID` WHERE v.`GTIN`=@gtin ORDER BY v.`ID` LIMIT 1", ("@gtin", gtin));
                if (values == null)
                    continue;
                for (int i = 0; i < Fields.Length; i++)
                {
                    if (values[i] != null && values[i] != DBNull.Value)
                        Set(row, columns[Fields[i].Field], Convert.ToString(values[i], CultureInfo.InvariantCulture));
                }
                var ids = db.Column<long>("SELECT `ID` FROM `VariationPicture` WHERE `ForeignKey`=@v AND `IsEnabled`=1 AND `Type` IS NOT NULL " +
                    "ORDER BY `IstHauptbild` DESC, `Index`, `ID`", ("@v", Convert.ToInt64(values[Fields.Length])));
                if (ids.Count > 0)
                    Set(row, columns["PictureLink"], string.Join(";", ids.Select(id => pictureUrlRoot + PictureFiles.ToFileId(id) + ".jpg")));
            }
            return rows;
        }

        /// <summary>The picture file names (id.jpg) of the rows' picture column.</summary>
        public static IEnumerable<string> PictureFileNames(string format, IEnumerable<List<string>> rows)
        {
            int column = ColumnIndex(Formats[format]["PictureLink"]);
            foreach (var row in rows.Where(r => column < r.Count))
            {
                foreach (var url in row[column].Split(';', StringSplitOptions.RemoveEmptyEntries))
                {
                    var index = url.IndexOf("file=", StringComparison.Ordinal);
                    if (index >= 0)
                        yield return url.Substring(index + "file=".Length);
                }
            }
        }

        /// <summary>A server task: uploads the stored pictures to ftp://server/path/ now and keeps its state; returns its ID.</summary>
        public long UploadPicturesTask(IEnumerable<string> files, string server, string path, string user, string password)
        {
            return ServerTask("FTPBilder", id =>
            {
                int done = 0, missing = 0;
                foreach (var file in files.Distinct())
                {
                    var source = pictures.Find(PictureFiles.ToSqlId(file));
                    if (source == null)
                    {
                        missing++;
                        continue;
                    }
                    FtpUpload(server, path, user, password, file, File.ReadAllBytes(source));
                    done++;
                }
                return (missing > 0, $"{done} Bilder hochgeladen, {missing} nicht gefunden");
            });
        }

        /// <summary>A server task: puts the enriched CSV of the input file (UTF-8) on ftp://server/path/ as NAME_angereichert_ID.csv.</summary>
        public long UploadCsvTask(string csv, string inputFile, string server, string path, string user, string password)
        {
            return ServerTask("RemoteAnereicherung", id =>
            {
                var file = Path.GetFileNameWithoutExtension(inputFile?.Replace('\\', '/')) + "_angereichert_" + id + ".csv";
                FtpUpload(server, path, user, password, file, Encoding.UTF8.GetBytes("\uFEFF" + csv));
                return (false, file + " hochgeladen");
            });
        }

        /// <summary>Uploads the data as ftp://server/path/file.</summary>
        public static void FtpUpload(string server, string path, string user, string password, string file, byte[] data)
        {
            var ftp = (FtpWebRequest)WebRequest.Create($"ftp://{server}/{(path ?? "").Trim('/')}/{file}");
            ftp.Method = WebRequestMethods.Ftp.UploadFile;
            ftp.Credentials = new NetworkCredential(user, password);
            using (var stream = ftp.GetRequestStream())
                stream.Write(data);
            using (ftp.GetResponse()) { }
        }

        /// <summary>Runs the work (its result: a warning?, the info) now as the task of the type and keeps its state; returns its ID.</summary>
        private long ServerTask(string type, Func<long, (bool Warning, string Info)> work)
        {
            var id = Interlocked.Increment(ref lastTaskId);
            string result = "Error", info;
            try
            {
                var (warning, text) = work(id);
                (result, info) = (warning ? "Warning" : "Success", text);
            }
            catch (Exception ex)
            {
                info = ex.Message;
            }
            tasks[id] = new { TaskID = id, Type = type, Result = result, ProgressInfo = info };
            return id;
        }

        /// <summary>The states of the tasks; an unknown ID is an error.</summary>
        public IEnumerable<object> TaskStates(IEnumerable<long> ids)
        {
            return ids.Select(id => tasks.TryGetValue(id, out var state) ? state : new { TaskID = id, Type = (string)null, Result = "Error", ProgressInfo = "unbekannte Aufgabe" });
        }

        public static string ToCsv(IEnumerable<List<string>> rows)
        {
            var sb = new StringBuilder();
            foreach (var row in rows)
                sb.Append(string.Join(";", row.Select(v => v.IndexOfAny(new[] { ';', '"', '\r', '\n' }) >= 0 ? "\"" + v.Replace("\"", "\"\"") + "\"" : v))).Append("\r\n");
            return sb.ToString();
        }

        private static void Set(List<string> row, int column, string value)
        {
            while (row.Count <= column)
                row.Add("");
            row[column] = value;
        }

        private static int ColumnIndex(string letters) => letters.Aggregate(0, (n, c) => n * 26 + c - 'A' + 1) - 1;

        /// <summary>The next CSV record (';', quotes may hold separators and line breaks); null at the end.</summary>
        private static List<string> ReadRow(TextReader reader)
        {
            if (reader.Peek() < 0)
                return null;
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int c = reader.Read(); c >= 0; c = reader.Read())
            {
                char ch = (char)c;
                if (quoted && ch == '"' && reader.Peek() == '"') { reader.Read(); field.Append('"'); }
                else if (ch == '"') quoted = !quoted;
                else if (!quoted && ch == ';') { fields.Add(field.ToString()); field.Clear(); }
                else if (!quoted && (ch == '\r' || ch == '\n'))
                {
                    if (ch == '\r' && reader.Peek() == '\n')
                        reader.Read();
                    break;
                }
                else field.Append(ch);
            }
            fields.Add(field.ToString());
            return fields;
        }
    }
}

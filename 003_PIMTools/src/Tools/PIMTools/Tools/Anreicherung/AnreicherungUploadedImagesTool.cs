using de.BrileTia.Core;
using de.BrileTia.Core.IO;
using de.BrileTia.Core.Threading;
using de.BrileTia.PIM.Objects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;

namespace de.BrileTia.PIM.Tools.AnreicherungUploadedImages
{
    /// <summary>
    /// Lists image names that an enriched CSV file refers to but that the format's FTP directory
    /// listing lacks.
    /// </summary>
    internal class AnreicherungUploadedImagesTool : ToolBase
    {
        public override UserRole MinUserRole => UserRole.RG_Anreicherung;
        public override string Name => nameof(AnreicherungUploadedImages);

        public override bool RequiresUser => true;
        public override string ShortInfo => "Dieses Tool sicht nach fehlenden Bildern auf einem FTP-Server.";

        public override bool Execute(bool isCommandLineStart, string[] args)
        {
            var format = CommandLineHelper.Select(FileFormatInfos.Infos, i => i.Name);
            if (format == null)
                return false;

            // A format without a picture column has nothing to check.
            if (format.PictureLinkColumn == FileFormatInfos.NoColumn)
            {
                Console.WriteLine($"Das Format hat keine Bilder!");
                return false;
            }

            if (format.GetDefaultFTPInfo() == null)
            {
                Console.WriteLine($"{format.Name} hat keine FTP-Infos!");
                return false;
            }

            Console.WriteLine("Angereicherte Datei wählen");

            // OpenFileDialog needs an STA thread, and Result blocks until the user has chosen a
            // file or cancelled.
            string fileName = TaskHelper.ExecuteInSTAThread(() =>
            {
                var choser = new OpenFileDialog()
                {
                    Filter = "CSV|*.csv"
                };

                if (choser.ShowDialog() == DialogResult.OK)
                {
                    return choser.FileName;
                }
                else
                {
                    return null;
                }
            }).Result;

            if (fileName == null)
                return false;

            try
            {
                var ftp = format.GetDefaultFTPInfo();
                // A set, so an image referenced by several rows is checked and counted once.
                var names = new HashSet<string>();
                using (var reader = new StreamReader(fileName))
                {
                    foreach (var line in new CSVLineEnumerable(reader, ';'))
                    {
                        // Nur Reihen mit EAN: die Kopfzeile hat keine Bilder.
                        if (line.TryGet(format.EANColumn, out string ean) && long.TryParse(ean, out _) && line.TryGet(format.PictureLinkColumn, out string pictures))
                            names.UnionWith(pictures.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                    }
                }
                Console.WriteLine(names.Count + " Bilder in der Datei.");

                CommandLineHelper.WriteSeperator("Abrufen");
                Console.WriteLine("Sende Anfrage an " + ftp.Uri + "...");
                // Lists only the directory at ftp.Uri itself, so images in subfolders are not
                // seen.
                var request = (FtpWebRequest)WebRequest.Create(ftp.Uri);
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                request.Credentials = new NetworkCredential(ftp.User, ftp.Password);
                var present = new HashSet<string>();
                using (var response = request.GetResponse())
                using (var listing = new StreamReader(response.GetResponseStream()))
                {
                    for (string entry; (entry = listing.ReadLine()) != null;)
                        present.Add(entry.Substring(entry.LastIndexOf('/') + 1));
                }

                CommandLineHelper.WriteSeperator("Fehlende Bilder");
                // The default string comparison is exact, so "A.jpg" and "a.jpg" do not match.
                var missing = names.Where(n => !present.Contains(n)).ToList();
                missing.ForEach(Console.WriteLine);
                Console.WriteLine((names.Count - missing.Count) + " Bilder gefunden.");
                Console.WriteLine(missing.Count + " Bilder fehlen.");
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToDetailedString());
                return false;
            }
        }
    }
}

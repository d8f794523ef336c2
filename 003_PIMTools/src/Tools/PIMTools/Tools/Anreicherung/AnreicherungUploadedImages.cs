using de.BrileTia.Core;
using de.BrileTia.Core.Threading;
using de.BrileTia.PIM.Objects;
using System;
using System.Windows.Forms;

namespace de.BrileTia.PIM.Tools.AnreicherungUploadedImages
{
    internal class AnreicherungUploadedImagesTool : ToolBase
    {
        public override UserRole MinUserRole => UserRole.RG_Anreicherung;
        public override string Name => nameof(AnreicherungUploadedImages);

        public override bool RequiresUser => true;
        public override string ShortInfo => "Dieses Tool sicht nach fehlenden Bildern auf einem FTP-Server.";

        public override bool Execute(bool isCommandLineStart, string[] args)
        {
            var format = CommandLineHelper.Select(FileFormatInfos.Infos, i => i.Name);

            if (format.PictureLinkColumn == -1)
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

using de.BrileTia.Core;
using de.BrileTia.PIM.Objects.Anreicherung;

namespace de.BrileTia.PIM.Objects
{
    public abstract partial class FileFormatInfos
    {
        /// <summary>
        /// Der FTP-Zugang, auf den die Bilder dieses Formats hochgeladen werden: wie FTPBilder der Anreicherung aus der Kommandozeile
        /// (server=, path=, ftpuser=, ftppassword=); null, wenn kein Server angegeben ist.
        /// </summary>
        public virtual FTPPictureRemoteInfo GetDefaultFTPInfo()
        {
            var info = CommandLineArgument.MapToObject(new FTPPictureRemoteInfo());
            info.LoadUserParams();
            return string.IsNullOrWhiteSpace(info.Server) ? null : info;
        }
    }
}

using de.BrileTia.PIM.Objects.Anreicherung;

namespace de.BrileTia.PIM.Objects
{
    public abstract partial class FileFormatInfos
    {
        /// <summary>Der FTP-Zugang, auf den die Bilder dieses Formats hochgeladen werden; null, wenn das Format keinen hat.</summary>
        public virtual FTPPictureRemoteInfo GetDefaultFTPInfo()
        {
            return null;
        }
    }
}

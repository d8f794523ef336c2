// Stand-in for de.BrileTia.Core.Web.FileUploadInfo (the maker's framework, not available): a file sent by Upload.UploadMultipartFormData.
using System.IO;

namespace de.BrileTia.Core.Web
{
    public class FileUploadInfo
    {
        public FileUploadInfo(string fileName, Stream stream)
        {
            FileName = fileName;
            Stream = stream;
        }

        public string FileName { get; }

        public Stream Stream { get; }
    }
}

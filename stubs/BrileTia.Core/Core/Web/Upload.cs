// Stand-in for de.BrileTia.Core.Web.Upload (the maker's framework, not available): POSTs form values and files as
// multipart/form-data and returns the response (a failing status throws WebException, as HttpWebRequest does).
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace de.BrileTia.Core.Web
{
    public static class Upload
    {
        public static HttpWebResponse UploadMultipartFormData(string url, Action<HttpWebRequest> prepareRequest, NameValueCollection values, params FileUploadInfo[] files)
        {
            var boundary = "----------" + Guid.NewGuid().ToString("N");
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            prepareRequest?.Invoke(request);
            // Callers that drop the response (picture uploads) must not block the next uploads to that server (2 connections by default).
            request.ServicePoint.ConnectionLimit = Math.Max(request.ServicePoint.ConnectionLimit, 100);

            using (var body = new MemoryStream())
            {
                void Write(string text)
                {
                    var bytes = Encoding.UTF8.GetBytes(text);
                    body.Write(bytes, 0, bytes.Length);
                }

                if (values != null)
                {
                    foreach (string key in values)
                    {
                        Write($"--{boundary}\r\nContent-Disposition: form-data; name=\"{key}\"\r\n\r\n{values[key]}\r\n");
                    }
                }
                for (int i = 0; i < files.Length; i++)
                {
                    Write($"--{boundary}\r\nContent-Disposition: form-data; name=\"file{i}\"; filename=\"{Path.GetFileName(files[i].FileName)}\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                    files[i].Stream.CopyTo(body);
                    Write("\r\n");
                }
                Write($"--{boundary}--\r\n");

                request.ContentLength = body.Length;
                using (var stream = request.GetRequestStream())
                {
                    body.Position = 0;
                    body.CopyTo(stream);
                }
            }
            return (HttpWebResponse)request.GetResponse();
        }
    }
}

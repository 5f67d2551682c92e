/*
 * Builds a multipart/form-data body in memory, part by part, and posts it in one request.
 * AddFormValue and AttachFileData append parts delimited by a boundary fixed per instance.
 * UploadFileEx writes the closing delimiter and sends the whole buffer with its exact length. Text
 * is encoded as UTF-8.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace slinger.Utilities
{
    /// <summary>
    /// A multipart/form-data POST of form values and file data.
    /// </summary>
    public class MultipartFileUpload
    {
        /// <summary>
        /// A fresh GUID as 32 hex digits, so the boundary is unlikely to occur inside the data.
        /// </summary>
        private readonly string boundary = "----slinger" + Guid.NewGuid().ToString("N");
        private readonly MemoryStream body = new MemoryStream();

        public Uri Uri { get; set; }

        public void AddFormValue(string name, string value)
        {
            Write(string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", boundary, name, value));
        }

        public void AttachFileData(string filename, string fieldName, byte[] data)
        {
            Write(string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: application/octet-stream\r\n\r\n",
                                boundary, fieldName, filename));
            body.Write(data, 0, data.Length);
            Write("\r\n");
        }

        /// <summary>
        /// Sends the form; a refused upload throws a WebException.
        /// </summary>
        public void UploadFileEx()
        {
            // Call this once, after all parts have been added: the closing delimiter goes into the
            // buffer before sending.
            Write("--" + boundary + "--\r\n");
            byte[] data = body.ToArray();
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Uri);
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
                stream.Write(data, 0, data.Length);
            // The response is only opened and disposed. GetResponse throws a WebException for an
            // error status, and that is how a refused upload reaches the caller.
            using (request.GetResponse())
            {
            }
        }

        private void Write(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            body.Write(bytes, 0, bytes.Length);
        }
    }
}

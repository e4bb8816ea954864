using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;

namespace DRALEDEX.comm
{
    /// <summary>Builds and posts a multipart/form-data body.</summary>
    public class CreateBytes
    {
        private readonly string _boundary = "----" + DateTime.Now.Ticks.ToString("x");

        public string ContentType { get { return "multipart/form-data; boundary=" + _boundary; } }

        /// <summary>A plain form field.</summary>
        public byte[] CreateFieldData(string name, string value)
        {
            return Encoding.UTF8.GetBytes("--" + _boundary + "\r\nContent-Disposition: form-data; name=\"" + name + "\"\r\n\r\n" + value + "\r\n");
        }

        /// <summary>A file field.</summary>
        public byte[] CreateFieldData(string name, string fileName, string mime, byte[] data)
        {
            byte[] head = Encoding.UTF8.GetBytes("--" + _boundary + "\r\nContent-Disposition: form-data; name=\"" + name + "\"; filename=\"" + Path.GetFileName(fileName) + "\"\r\nContent-Type: " + mime + "\r\n\r\n");
            return JoinBytes(new ArrayList { head, data, Encoding.UTF8.GetBytes("\r\n") }, false);
        }

        /// <summary>The fields one after another, closed by the final boundary.</summary>
        public byte[] JoinBytes(ArrayList fields)
        {
            return JoinBytes(fields, true);
        }

        private byte[] JoinBytes(ArrayList parts, bool close)
        {
            var body = new MemoryStream();
            foreach (byte[] part in parts)
                body.Write(part, 0, part.Length);
            if (close)
            {
                byte[] end = Encoding.UTF8.GetBytes("--" + _boundary + "--\r\n");
                body.Write(end, 0, end.Length);
            }
            return body.ToArray();
        }

        /// <summary>Posts the body; false when the request failed.</summary>
        public bool UploadData(string url, byte[] data, out byte[] response)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = ContentType;
                try
                {
                    response = client.UploadData(url, "POST", data);
                    return true;
                }
                catch (WebException)
                {
                    response = null;
                    return false;
                }
            }
        }
    }
}

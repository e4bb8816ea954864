/*
 * Wraps one HttpWebResponse and exposes its status, headers and body. getResultAsByteArray reads
 * the body and unzips it when the Content-Encoding header says gzip. getResultAsString decodes
 * those bytes with the stored charset, which defaults to UTF-8 and is set by HttpUtils after each
 * request. getStream hands out the raw response stream instead and keeps it, so that close can
 * shut it along with the response. Failures while reading or decoding are written to the console
 * and returned as null rather than thrown.
 */
using System;
using System.IO;
using System.Net;
using ICSharpCode.SharpZipLib.GZip;

namespace com.pridator.LEAP.Base.Utils
{
	public class HttpResult
	{
        private Stream stream;
        private HttpWebResponse response;
        public static int STATUS_SUCCESS = 200;

		private String charSet = "UTF-8";
		
		private bool hasGetStatusCode = false;
		private HttpStatusCode status = HttpStatusCode.OK;

        public HttpResult(HttpWebResponse response)
		{
			this.response = response;
		}

        public String getHeader(String name)
        {
			return response.GetResponseHeader(name);
        }

        public String getCharSet()
        {
			return charSet;
        }

        public void setCharSet(String charSet)
        {
			this.charSet = charSet;
        }

        /// <summary>
        /// Reads StatusCode from the response on the first call only and returns the cached value
        /// on later calls.
        /// </summary>
        public HttpStatusCode getStatus()
        {
			if (!hasGetStatusCode)
			{
				hasGetStatusCode = true;
                status = response.StatusCode;
			}
			return status;
        }
        
        public bool isOK() {
			return getStatus() == HttpStatusCode.OK;
		}

        public Stream getStream()
        {
			if (response == null)
				return null;
			if (stream == null)
				stream = response.GetResponseStream();
			return stream;
        }

        public String getResultAsString()
        {
			return getResultAsString(charSet);
        }

        /// <summary>
        /// Returns null when the body could not be read or when no encoding matches charSet.
        /// </summary>
        public String getResultAsString(String charSet)
        {
			byte[] buf = getResultAsByteArray();
			String ret = null;
			if (buf != null)
			{
				try
				{
					ret = System.Text.Encoding.GetEncoding(charSet).GetString(buf);
				}
				catch (Exception e)
				{
					Console.WriteLine(e.Message);
					ret = null;
				}
			}
			return ret;
        }

        /// <summary>
        /// Uses its own local stream, not the field that getStream fills, and closes it in the
        /// finally block along with the MemoryStream.
        /// </summary>
        public byte[] getResultAsByteArray()
		{
			Stream stream = null;
			MemoryStream data = null;
			try
			{
				data = new MemoryStream();
				
				String encoding = response.GetResponseHeader("Content-Encoding");
				// The header is trimmed and lowercased before the check, so " GZip " also selects
				// the GZipInputStream.
				if (encoding != null && encoding.Trim().ToLower().Equals("gzip"))
					stream = new BufferedStream(new GZipInputStream(response.GetResponseStream()));
				else
					stream = new BufferedStream(response.GetResponseStream());
				
				int DEFAULT_BYTE_LENGTH = 1024;
				byte[] buffer = new byte[DEFAULT_BYTE_LENGTH];
				int readed = - 1;
				int total = 0;
				data.Position = 0;
				// Stream.Read signals the end by returning 0, never -1, so a zero read is
				// confirmed with ReadByte. A returned byte is kept as a one-byte chunk, and -1
				// from ReadByte ends the loop.
				while ((readed = stream.Read(buffer, 0, DEFAULT_BYTE_LENGTH)) > - 1)
				{
					if (readed == 0)
					{
						int next = stream.ReadByte();
						if (next == - 1)
						{
							break;
						}
						readed = 1;
						buffer[0] = (byte) next;
					}
					data.Write(buffer, 0, readed);
					total += readed;
				}
				data.SetLength(total);
				data.Position = 0;
				return data.ToArray();
			}
			catch (Exception ex)
			{
                Console.Out.WriteLine(ex.Message);
            }
			finally
			{
				if (data != null)
				{
					data.Close();
				}
				if (stream != null)
					stream.Close();
			}
			return null;
		}

        public String getContentType()
        {
			return getHeader("Content-Type");
        }
		
		/// <summary>
		/// Fields are set to null after closing, so a second call does nothing. An error while
		/// closing the stream is printed and does not stop the response from being closed.
		/// </summary>
		public void close()
		{
            if (stream != null)
            {
                try
                {
                    stream.Close();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            stream = null;
            if (response != null)
            	response.Close();
            
            response = null;
		}
	}
}

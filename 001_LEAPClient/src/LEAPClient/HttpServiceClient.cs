/*
 * Runs one remote call over HTTP POST. callService creates the request and sets the service,
 * method, cookie and compression headers; getWriter opens the request body for arguments, send
 * finishes the body and fetches the response, getReader decodes the reply and close releases
 * everything. The calls must come in that order, since getWriter needs the request from
 * callService and getReader needs the response from send. When compress is true both bodies are
 * wrapped in SharpZipLib gzip streams and the z header tells the server so.
 */
using System;
using System.Net;
using System.IO;
using gzip = ICSharpCode.SharpZipLib.GZip;

namespace LEAPClient
{
    public  class HttpServiceClient
    {
        /// <summary>
        /// Read by callService for the z header and by getWriter and getReader to choose gzip
        /// wrapping, so it should not change between those calls.
        /// </summary>
        public bool compress=true;
        //costomer cookie
        public com.pridator.LEAP.Base.Service.CookieContainer cookieContainer;

        /// <summary>
        /// Sent in the s header; the method name goes in the m header.
        /// </summary>
        private String service = "leap";
        private String url;

        /// <summary>
        /// Created on demand by getWriter and getReader and reset to null by close.
        /// </summary>
        FixedLengthWriter writer;
        FixedLengthReader reader;
        HttpWebRequest request;
        HttpWebResponse response;
	
        public HttpServiceClient(String url)
        {
            this.url = url;
        }
        public HttpServiceClient(String url,String service)
        {
            this.url = url;
            this.service = service;
        }
        public HttpServiceClient(String url,String service,bool compress)
        {
            this.url = url;
            this.service = service;
            this.compress = compress;
        }

        public void callService(String method)
        {

            callService(method, null);

        }
        /// <summary>
        /// Builds a new request on every call, replacing any earlier one; nothing is sent until
        /// send. Caller headers are added after the fixed ones, with keys and values taken as
        /// strings.
        /// </summary>
        public void callService(String method, System.Collections.Hashtable headers)
        {
            request = (HttpWebRequest)WebRequest.Create(url);
            //设置属性
            request.SendChunked = false;
            // The body is buffered rather than chunked, so its length is known when the request
            // goes out.
            request.AllowWriteStreamBuffering = true;
            request.Method = "POST"; //提交方式
            request.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
            request.Headers.Add("fixrpc", "1");
            request.Headers.Add("s", service);
            request.Headers.Add("m", method);
            // A cookie string saved by an earlier send is sent again, which carries a session
            // across calls that share the container.
            if (cookieContainer != null)
            {
                if (cookieContainer.Cookie != null)
                {
                    request.Headers.Add("Cookie", cookieContainer.Cookie);
                }
            }
            if(compress)request.Headers.Add("z", "1");
            //set headers
            if (headers != null)
            {
                var enu = headers.GetEnumerator();
                while (enu.MoveNext())
                {
                    request.Headers.Add(enu.Key as String, enu.Value as String);
                }
            }
           
        }
        /// <summary>
        /// Closing the writer closes the request stream and completes the body; with no writer,
        /// opening and closing the request stream sends an empty body. Returns true only for status
        /// 200.
        /// </summary>
        public bool send()
        {
            if (writer != null)
            {
                try
                {
                    writer.close();
		
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine(e.Message);
                    throw;
                }
            }
            else
            {
                request.GetRequestStream().Close();
            }
            // A Set-Cookie header on the response replaces the saved cookie for later calls.
            response = (HttpWebResponse)request.GetResponse();
            if (cookieContainer != null)
            {
                if (response != null)
                {
                    if (response.Headers != null)
                    {
                        String cookies = response.Headers.Get("Set-Cookie");
                        if (cookies != null)                        
                            cookieContainer.Cookie = cookies;
                        
                    }
                }
            }
            if (response.StatusCode == HttpStatusCode.OK)
                return true;
            return false;
        }
	
	
        /// <summary>
        /// The reader wraps the response stream once and is reused until close.
        /// </summary>
        public FixedLengthReader getReader()
        {
            if (reader == null)
                if(compress)reader = new FixedLengthReader(new gzip.GZipInputStream(response.GetResponseStream()));
                else reader = new FixedLengthReader(response.GetResponseStream());

            return reader;
        }
	
        public FixedLengthWriter getWriter()
        {
            if (writer == null)
            {
                if (compress)
                {
                    writer = new FixedLengthWriter(new gzip.GZipOutputStream(request.GetRequestStream()));
                }
                else writer = new FixedLengthWriter(request.GetRequestStream());
            }
            return writer;
        }
	
        /// <summary>
        /// Errors while closing the writer or reader are printed and ignored, so close goes on to
        /// clear the remaining state; a new callService is needed before the next call.
        /// </summary>
        public void close(){
            request = null;
            if (response != null) response.Close();
            response = null;
            if(writer!=null){
                try {
                    writer.close();
			
                } catch (Exception e) {
                    Console.Out.WriteLine(e.Message);
                }
		
            }
            if(reader!=null){
                try {
                    reader.close();
                } catch (Exception e) {
                    Console.Out.WriteLine(e.Message);
                }
		
            }

            writer = null;
            reader = null;
        }
 
    }
}

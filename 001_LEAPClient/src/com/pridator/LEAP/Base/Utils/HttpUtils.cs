/*
 * Sends HTTP POST requests and returns the replies either as HttpResult objects or as strings.
 * Every public method passes its work to innerpost or innerpostString. These build the request
 * through setRequestProp, write the body (gzip-compressed when asked), get the response and copy a
 * session cookie from Set-Cookie into the caller's CookieContainer, so that later requests send it
 * back. A CookieContainer therefore carries session state between calls for whoever passes the
 * same instance. A WebException raises the static onConnServerOverEventHandler event with false
 * and the exception and returns null; any other exception is printed and also returns null.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using ICSharpCode.SharpZipLib.GZip;
using CookieContainer = com.pridator.LEAP.Base.Service.CookieContainer;

namespace com.pridator.LEAP.Base.Utils
{
    public class HttpUtils
    {
        private static String USER_AGENT_VALUE =
            "Mozilla/4.0 (compatible; MSIE 6.0; Windows XP)";
        /// <summary>
        /// Fallback charset given to each HttpResult when the caller passes null.
        /// </summary>
        private static String charSet = "UTF-8";

        /// <param name="request">请求对象</param>
        /// <param name="httpHeaders">Http头</param>
        private static void setRequestProp(HttpWebRequest request,
            Hashtable httpHeaders, CookieContainer cookieContainer)
        {
            // Redirects are not followed, so a 3xx reply comes back to the caller as the response.
            // Gzip is offered in Accept-Encoding, and HttpResult unzips bodies that arrive
            // compressed.
            request.SendChunked = false;
            request.AllowAutoRedirect = false;
            request.AllowWriteStreamBuffering = true;
            request.Method = "POST";
            request.Headers.Add("Accept-Language", "zh-cn");
            request.UserAgent = USER_AGENT_VALUE;
            request.Accept = "*/*";
            request.Headers.Add("Accept-Encoding", "gzip");
            // The stored cookie is sent only when the container and its Cookie are both non-null.
            if (cookieContainer != null && cookieContainer.Cookie != null)
            {
                request.Headers.Add("Cookie", cookieContainer.Cookie);
            }
            if (httpHeaders != null && httpHeaders.Count > 0)
            {
                IDictionaryEnumerator enums = httpHeaders.GetEnumerator();
                while (enums.MoveNext())
                {
                    // Extra headers are added after the defaults. A key or value that is not a
                    // string is passed on as null.
                    request.Headers.Add(enums.Key as string,
                        enums.Value as string);
                }
            }
        }
        
        public static HttpResult postString(string url, byte[] postData, CookieContainer cookieContainer)
        {
            return innerpostString(url, postData, cookieContainer, null, null);
        }
        
        /// <summary>
        /// Sends no body, so the request goes out with ContentLength 0.
        /// </summary>
        public static String post2(String url, CookieContainer cookieContainer) {
			return post2(url, null, cookieContainer, null, null, null);
		}
		
		/**
		 * 发送一个Post请求,并返回特定的响应数据.<br>
		 * 
		 * @param url
		 *            请求的URL地址
		 * @param postData
		 *            Post中的数据,可能为NULL
		 * @param cookieContainer
		 *            Cookie信息
		 * @param contentType
		 *            内容类型
		 * @param httpHeaders
		 *            HttpHeaders头信息
		 * @param charSet
		 *            字符集
		 * 
		 * @return 返回响应字符串
		 */
		public static String post2(String url, byte[] postData, CookieContainer cookieContainer, String contentType, Hashtable httpHeaders, String charSet) {
			// The HttpResult is closed in the finally block, read or not, so a non-OK response
			// does not hold its connection.
			HttpResult result = null;
			try {
				result = innerpost(url, postData, cookieContainer, false, contentType, httpHeaders, charSet);
				// Only a 200 status produces a string. Because redirects are not followed, a 3xx
				// reply also ends in null.
				if (result != null && result.isOK()) {
					String ret = result.getResultAsString();
					return ret;
				}
			}
			catch (Exception e) {
				Console.WriteLine(e.Message);
			}
			finally {
				if (result != null)
					result.close();
			}
			return null;
		}
        
        public static HttpResult post(String url, byte[] postData, CookieContainer cookieContainer, String contentType, Hashtable httpHeaders, String charSet) {
            return innerpost(url, postData, cookieContainer, false, contentType, httpHeaders, charSet);
		}
		
		/**
		 * 发送一个Post请求
		 * @param url 请求的URL地址
		 * @param postData Post中的数据,可能为NULL
		 * @return 返回响应数据流
		 */
		public static HttpResult post(String url, byte[] postData, CookieContainer cookieContainer) {
			return innerpost(url, postData, cookieContainer, false, null, null, null);
		}
		
		/**
		 * 发送一个Post请求
		 * @param url 请求的URL地址
		 * @param postData Post中的数据,可能为NULL
		 * @return 返回响应数据流
		 */
		public static HttpResult gzippost(String url, byte[] postData, CookieContainer cookieContainer) {
			return innerpost(url, postData, cookieContainer, true, null, null, null);
		}
		
		/// <summary>
		/// Same as the three-argument overload, with extra headers added to the request.
		/// </summary>
		public static HttpResult gzippost(String url, byte[] postData, CookieContainer cookieContainer, Hashtable httpHeaders) {
			return innerpost(url, postData, cookieContainer, true, null, httpHeaders, null);
		}
		
		/**
		 * 链接服务器事件
		 */
        public delegate void ConnServerOverEventHandler(bool _connflag, Object _msg);
        /// <summary>
        /// Raised only from the WebException handlers, always with false and the WebException as
        /// its second argument.
        /// </summary>
        public static event ConnServerOverEventHandler onConnServerOverEventHandler;

        /// <summary>
        /// Differs from innerpost in three ways: it adds a "Data-Type: 2" header, always sends a
        /// form-urlencoded content type, and writes the body uncompressed with ContentLength set
        /// from postData up front.
        /// </summary>
        private static HttpResult innerpostString(String url, byte[] postData, CookieContainer cookieContainer, Hashtable httpHeaders, String charSet)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Stream stream = null;
            String charSet2 = charSet;
            if (charSet2 == null)
                charSet2 = HttpUtils.charSet;
            
            HttpResult result = null;
            try
            {
                request = (HttpWebRequest)HttpWebRequest.Create(url);
                setRequestProp(request, httpHeaders, cookieContainer);
                request.Headers.Add("Data-Type","2");
                request.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
                request.ContentLength = postData == null ? 0 : postData.Length;
                if (postData != null && postData.Length > 0)
                {
                    stream = request.GetRequestStream();
                    stream.Write(postData, 0, postData.Length);
                    stream.Close();
                }
                response = (HttpWebResponse)request.GetResponse();
                if (cookieContainer != null && response != null
                    && response.Headers != null)
                {
                    // The Set-Cookie value is split on ';' and the first piece containing
                    // "sessionid" in any case is kept, including its leading space. For "a=1;
                    // JSESSIONID=x; Path=/" the stored cookie is " JSESSIONID=x". When no piece
                    // matches, the whole header is stored.
                    String cookie = response.Headers.Get("Set-Cookie");
                    if (cookie != null)
                    {
                        String[] cs = cookie.Split(';');
                        if (cs != null && cs.Length > 0)
                        {
                            for (int i = 0; i < cs.Length; i++)
                            {
                                String s = cs[i];
                                if (s.ToLower().IndexOf("sessionid") > -1)
                                {
                                    cookie = s;
                                    break;
                                }
                            }
                        }
                        cookieContainer.Cookie = cookie;
                    }
                }
                result = new HttpResult(response);
                result.setCharSet(charSet2);
                return result;
            }
            catch (WebException w)
            {
                if (w.Response != null)
                    w.Response.Close();
                if (stream != null)
                    stream.Close();
                if (result != null)
                    result.close();
                if (onConnServerOverEventHandler != null)
                {
                    onConnServerOverEventHandler(false, w);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                if (stream != null)
                    stream.Close();

                if (result != null)
                    result.close();
            }
            finally
            {
            }
            return null;
        }
        
        
		/// <summary>
		/// compress selects gzip for the request body. A caller-supplied contentType overrides the
		/// default in both modes.
		/// </summary>
		private static HttpResult innerpost(String url, byte[] postData, CookieContainer cookieContainer, bool compress, String contentType, Hashtable httpHeaders, String charSet) {
			HttpWebRequest request = null;
			HttpWebResponse response = null;
			Stream stream = null;
			String charSet2 = charSet;
			if (charSet2 == null)
				charSet2 = HttpUtils.charSet;
			
			HttpResult result = null;
			try {
				request = (HttpWebRequest) HttpWebRequest.Create(url);
				setRequestProp(request, httpHeaders, cookieContainer);
				
				// The "Compress: gzip" header is added only when compress is on and no contentType
				// was passed, so a custom content type with compress set sends a gzipped body
				// without that header.
				if (contentType == null) {
					if (!compress) {
						contentType = "application/x-www-form-urlencoded; charset=utf-8";
					}
					else {
						contentType = "text/xml; charset=utf-8";
						
						//兼容1.0.0版本
						request.Headers.Add("Compress", "gzip");
					}
				}				
				
				// With no body, no request stream is opened and stream stays null, which the write
				// step below relies on.
				if (!compress) {
					request.ContentType = contentType;
					
					if (postData != null && postData.Length > 0) {
						stream = new BufferedStream(request.GetRequestStream());
					}
				}
				else {
					request.ContentType = contentType;
					
					if (postData != null && postData.Length > 0) {
						stream = new BufferedStream(new GZipOutputStream(request.GetRequestStream()));
					}
				}
				
				// When a body is written, ContentLength is left unset, since after gzip it would
				// not equal postData.Length. Close on the outer stream also closes the
				// GZipOutputStream, which completes the compressed data before GetResponse.
				if (postData != null && postData.Length > 0) {
				    stream.Write(postData, 0, postData.Length);
				    stream.Flush();
				    stream.Close();
				}
				else {
					request.ContentLength = 0;
				}
				
				response = (HttpWebResponse) request.GetResponse();
				// Cookie handling is the same as in innerpostString: the first Set-Cookie piece
				// containing "sessionid" replaces the container's cookie.
				if (cookieContainer != null && response != null && response.Headers != null) {
					String cookie = response.Headers.Get("Set-Cookie");
					if (cookie != null) {
						String[] cs = cookie.Split(';');
						if (cs != null && cs.Length > 0) {
							for (int i = 0; i < cs.Length; i++) {
								String s = cs[i];
								if (s.ToLower().IndexOf("sessionid") > - 1) {
									cookie = s;
									break;
								}
							}
						}
						cookieContainer.Cookie = cookie;
					}
				}
				result = new HttpResult(response);
				result.setCharSet(charSet2);
				return result;
			}
			catch (WebException w) {
				// The error response is closed to free its connection before listeners are
				// notified. Listeners get only false and the WebException, and the caller receives
				// null.
				if (w.Response != null)
					w.Response.Close();
				if (stream != null)
					stream.Close();
				if (result != null)
					result.close();
				if (onConnServerOverEventHandler != null) {
					onConnServerOverEventHandler(false, w);
				}
			}
			catch (Exception e) {
				Console.WriteLine(e.Message);
				if (stream != null)
					stream.Close();

				if (result != null)
					result.close();
			}
			finally {
			}
			return null;
		}
    }
}

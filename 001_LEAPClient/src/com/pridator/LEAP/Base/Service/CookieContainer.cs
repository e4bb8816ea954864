/*
 * Holds a single cookie string that HttpUtils sends with requests and replaces from replies.
 */
using System;

namespace com.pridator.LEAP.Base.Service
{
	/// <summary>
	/// CookieContainer
	/// </summary>
	public class CookieContainer
	{
        public String Cookie
        {
            get { return cookie; }
            set { cookie = value; } 
        }
        private String cookie;
    }
}

/*
 * WebClient whose GetWebRequest applies a settable timeout in milliseconds, 5000 by default, to
 * each request it creates.
 */
using System;

namespace DRALEDEX.dataPro
{
	public class myWebClient:System.Net.WebClient
	{
		private int _timeout = 5000;

		public int Timeout {
			get { return _timeout; }
			set { _timeout = value; }
		}
		protected override System.Net.WebRequest GetWebRequest(System.Uri address)
		{
			System.Net.WebRequest w = base.GetWebRequest(address);
			w.Timeout = this._timeout;
			return w;
		}
		
	}
}

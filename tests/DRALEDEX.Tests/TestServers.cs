/*
 * Supplies loopback ports and an HTTP listener that keeps serving requests with one handler until
 * closed.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace DRALEDEX.Tests
{
    /// <summary>Free loopback ports and a one-handler HttpListener for the tests.</summary>
    static class TestServers
    {
        public static int FreePort()
        {
            // Port 0 lets the system pick a free port, which is read back and released. It is only
            // known to be free at that moment.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Serves each request with handler on 127.0.0.1 until the listener is closed.</summary>
        public static HttpListener Serve(Action<HttpListenerContext> handler, out string url)
        {
            var listener = new HttpListener();
            url = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(url);
            listener.Start();
            AsyncCallback next = null;
            next = ar =>
            {
                HttpListenerContext c;
                // The next BeginGetContext is queued before the handler runs, so later requests
                // are accepted meanwhile. EndGetContext throws once the listener is closed, which
                // ends the loop.
                try { c = listener.EndGetContext(ar); listener.BeginGetContext(next, null); }
                catch (Exception) { return; }
                // Handler exceptions are dropped so that the response is still closed and the
                // client is not left waiting.
                try { handler(c); } catch (Exception) { }
                c.Response.Close();
            };
            listener.BeginGetContext(next, null);
            return listener;
        }
    }
}

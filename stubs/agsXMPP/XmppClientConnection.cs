// Replacement for the part of agsXMPP (not served by any registry here) that XmppManager uses: a
// client connection doing real XMPP over TCP (RFC 6120): the stream, SASL PLAIN, resource binding
// and session, initial presence, sending stanzas, an event for each incoming <message>, the
// connection state as it changes, whitespace keep-alive and Close. SSL, compression, SSO and
// in-band registration are not implemented; the program turns them all off.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using agsXMPP.protocol.client;

namespace agsXMPP
{
    /// <summary>Ordered: every state after Connected compares greater than it.</summary>
    public enum XmppConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Authenticating,
        Authenticated,
        Binding,
        Binded,
        StartSession,
        SessionStarted
    }

    public delegate void XmppConnectionStateHandler(object sender, XmppConnectionState state);
    public delegate void MessageHandler(object sender, Message msg);
    public delegate void ErrorHandler(object sender, Exception ex);

    public class XmppClientConnection
    {
        private static readonly XNamespace Client = "jabber:client";
        private static readonly XNamespace Stream = "http://etherx.jabber.org/streams";
        private static readonly XNamespace Sasl = "urn:ietf:params:xml:ns:xmpp-sasl";
        private static readonly XNamespace Bind = "urn:ietf:params:xml:ns:xmpp-bind";
        private static readonly XNamespace SessionNs = "urn:ietf:params:xml:ns:xmpp-session";

        private TcpClient _tcp;
        private NetworkStream _stream;
        private XmlReader _reader;
        private Timer _keepAlive;
        private readonly object _sendLock = new object();

        public string Server { get; set; }
        public int Port { get; set; } = 5222;
        public string Username { get; set; }
        public string Password { get; set; }
        public string Resource { get; set; }
        public bool UseCompression { get; set; }
        public bool UseSso { get; set; }
        public bool UseSSL { get; set; }
        /// <summary>Here the connection simply goes to Server.</summary>
        public bool AutoResolveConnectServer { get; set; }
        /// <summary>
        /// When set, the roster request is sent, but the stanza loop reads its answer and drops it,
        /// because it passes on only message stanzas. agsXMPP reports the roster through
        /// OnRosterStart, OnRosterItem and OnRosterEnd, events this stub does not have.
        /// </summary>
        public bool AutoRoster { get; set; }
        public bool AutoPresence { get; set; }
        /// <summary>
        /// EnableCapabilities and ClientVersion are stored here but never read. In agsXMPP, turning
        /// capabilities on adds an entity-capabilities element to the presence it sends.
        /// </summary>
        public bool EnableCapabilities { get; set; }
        public string ClientVersion { get; set; }
        public bool RegisterAccount { get; set; }
        public bool KeepAlive { get; set; }
        /// <summary>
        /// Defaults to 0 here, and the keep-alive timer starts only when KeepAlive is true and the
        /// interval is positive, so nothing is sent until both are set. agsXMPP defaults KeepAlive
        /// to true and the interval to 120 seconds.
        /// </summary>
        public int KeepAliveInterval { get; set; }

        /// <summary>The full jid the server bound, once the session has started.</summary>
        public Jid MyJID { get; private set; }
        public XmppConnectionState XmppConnectionState { get; private set; }

        public event XmppConnectionStateHandler OnXmppConnectionStateChanged;
        public event MessageHandler OnMessage;
        public event ErrorHandler OnError;

        /// <summary>Connects and logs in on a thread of its own; the state events tell how far it got.</summary>
        public void Open()
        {
            new Thread(Run) { IsBackground = true, Name = "xmpp " + Username }.Start();
        }

        public void Close()
        {
            try { SendRaw("</stream:stream>"); } catch (IOException) { }
            Disconnect();
        }

        public void Send(XElement stanza)
        {
            SendRaw(stanza.ToString(SaveOptions.DisableFormatting));
        }

        private void Run()
        {
            try
            {
                SetState(XmppConnectionState.Connecting);
                _tcp = new TcpClient(Server, Port);
                _stream = _tcp.GetStream();
                SetState(XmppConnectionState.Connected);

                XElement features = OpenStream();
                if (features.Element(Sasl + "mechanisms") == null)
                    throw new IOException("the server offers no SASL");
                SetState(XmppConnectionState.Authenticating);
                string plain = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + Username + "\0" + Password));
                Send(new XElement(Sasl + "auth", new XAttribute("mechanism", "PLAIN"), plain));
                XElement answer = ReadStanza();
                if (answer == null || answer.Name != Sasl + "success")
                    throw new UnauthorizedAccessException("authentication failed for " + Username);
                SetState(XmppConnectionState.Authenticated);

                features = OpenStream();
                SetState(XmppConnectionState.Binding);
                XElement bound = Query(new XElement(Bind + "bind", new XElement(Bind + "resource", Resource)));
                MyJID = new Jid((string)bound.Element(Bind + "bind").Element(Bind + "jid"));
                SetState(XmppConnectionState.Binded);
                XElement session = features.Element(SessionNs + "session");
                if (session != null && session.Element(SessionNs + "optional") == null)
                {
                    SetState(XmppConnectionState.StartSession);
                    Query(new XElement(SessionNs + "session"));
                }
                if (AutoRoster)
                    Send(new XElement(Client + "iq", new XAttribute("type", "get"), new XAttribute("id", "roster"), new XElement((XNamespace)"jabber:iq:roster" + "query")));
                if (AutoPresence)
                    Send(new XElement(Client + "presence"));
                if (KeepAlive && KeepAliveInterval > 0)
                    _keepAlive = new Timer(s => { try { SendRaw(" "); } catch (Exception) { } }, null, KeepAliveInterval * 1000, KeepAliveInterval * 1000);
                SetState(XmppConnectionState.SessionStarted);

                XElement stanza;
                while ((stanza = ReadStanza()) != null)
                {
                    if (stanza.Name == Client + "message" && OnMessage != null)
                        OnMessage(this, new Message(stanza));
                }
            }
            catch (Exception ex)
            {
                if (OnError != null && XmppConnectionState != XmppConnectionState.Disconnected)
                    OnError(this, ex);
            }
            Disconnect();
        }

        /// <summary>Sends the stream header and returns the server's stream features.</summary>
        private XElement OpenStream()
        {
            SendRaw("<?xml version='1.0'?><stream:stream to='" + Server + "' version='1.0' xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams'>");
            _reader = XmlReader.Create(_stream, new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment, IgnoreWhitespace = true });
            while (_reader.Read())
            {
                if (_reader.NodeType == XmlNodeType.Element && _reader.LocalName == "stream" && _reader.NamespaceURI == Stream.NamespaceName)
                {
                    XElement features = ReadStanza();
                    if (features == null || features.Name != Stream + "features")
                        throw new IOException("no stream features");
                    return features;
                }
            }
            throw new IOException("the server closed the stream");
        }

        /// <summary>Sends an iq of type set holding payload and waits for its result.</summary>
        private XElement Query(XElement payload)
        {
            string id = Guid.NewGuid().ToString("N");
            Send(new XElement(Client + "iq", new XAttribute("type", "set"), new XAttribute("id", id), payload));
            XElement stanza;
            while ((stanza = ReadStanza()) != null)
            {
                if (stanza.Name == Client + "iq" && (string)stanza.Attribute("id") == id)
                {
                    if ((string)stanza.Attribute("type") != "result")
                        throw new IOException("the server refused " + payload.Name.LocalName);
                    return stanza;
                }
            }
            throw new IOException("the server closed the stream");
        }

        /// <summary>
        /// Reads the next top-level element node by node. It never reads past the element's end,
        /// so after a SASL success it does not wait for data the server only sends once the
        /// stream is restarted. Returns null when the stream ends.
        /// </summary>
        private XElement ReadStanza()
        {
            XElement current = null;
            while (_reader.Read())
            {
                switch (_reader.NodeType)
                {
                    case XmlNodeType.Element:
                        var element = new XElement(XNamespace.Get(_reader.NamespaceURI) + _reader.LocalName);
                        bool empty = _reader.IsEmptyElement;
                        for (bool more = _reader.MoveToFirstAttribute(); more; more = _reader.MoveToNextAttribute())
                            if (_reader.Prefix != "xmlns" && _reader.Name != "xmlns")
                                element.SetAttributeValue(XNamespace.Get(_reader.NamespaceURI) + _reader.LocalName, _reader.Value);
                        if (current != null)
                            current.Add(element);
                        if (!empty)
                            current = element;
                        else if (current == null)
                            return element;
                        break;
                    case XmlNodeType.Text:
                    case XmlNodeType.CDATA:
                        if (current != null)
                            current.Add(new XText(_reader.Value));
                        break;
                    case XmlNodeType.EndElement:
                        if (current == null)
                            return null;
                        if (current.Parent == null)
                            return current;
                        current = current.Parent;
                        break;
                }
            }
            return null;
        }

        private void SendRaw(string xml)
        {
            byte[] data = Encoding.UTF8.GetBytes(xml);
            lock (_sendLock)
            {
                // Like a closed connection, a stanza sent while disconnected goes nowhere.
                if (_stream != null)
                    _stream.Write(data, 0, data.Length);
            }
        }

        private void Disconnect()
        {
            if (_keepAlive != null)
                _keepAlive.Dispose();
            _keepAlive = null;
            lock (_sendLock)
            {
                if (_tcp != null)
                    _tcp.Close();
                _tcp = null;
                _stream = null;
            }
            SetState(XmppConnectionState.Disconnected);
        }

        private void SetState(XmppConnectionState state)
        {
            if (XmppConnectionState == state)
                return;
            XmppConnectionState = state;
            if (OnXmppConnectionStateChanged != null)
                OnXmppConnectionStateChanged(this, state);
        }
    }

    /// <summary>user@server/resource.</summary>
    public class Jid
    {
        public Jid(string jid)
        {
            int at = jid.IndexOf('@');
            int slash = jid.IndexOf('/', at + 1);
            User = at < 0 ? null : jid.Substring(0, at);
            Server = slash < 0 ? jid.Substring(at + 1) : jid.Substring(at + 1, slash - at - 1);
            Resource = slash < 0 ? null : jid.Substring(slash + 1);
        }

        public string User { get; private set; }
        public string Server { get; private set; }
        public string Resource { get; private set; }
        public string Bare { get { return User == null ? Server : User + "@" + Server; } }

        public override string ToString()
        {
            return Resource == null ? Bare : Bare + "/" + Resource;
        }
    }
}

namespace agsXMPP.protocol.client
{
    public enum MessageType
    {
        normal,
        error,
        chat,
        groupchat,
        headline
    }

    /// <summary>An incoming message stanza.</summary>
    public class Message
    {
        private static readonly XNamespace Client = "jabber:client";

        public Message(XElement stanza)
        {
            Xml = stanza;
        }

        public XElement Xml { get; private set; }
        public Jid From { get { return Xml.Attribute("from") == null ? null : new Jid((string)Xml.Attribute("from")); } }
        public string Id { get { return (string)Xml.Attribute("id"); } }
        public string Body { get { return (string)Xml.Element(Client + "body"); } }

        public MessageType Type
        {
            get
            {
                MessageType type;
                return Enum.TryParse((string)Xml.Attribute("type"), out type) ? type : MessageType.normal;
            }
        }
    }
}

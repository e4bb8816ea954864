using System;
using System.Xml.Linq;
using agsXMPP;
using agsXMPP.protocol.client;
using DRALEDEX.dataPro;
using DRALEDEX.imbo;
using Newtonsoft.Json;

namespace DRALEDEX.commcs
{
    /// <summary>
    /// The chat connection. Each Messageobject travels as JSON in the body of a message stanza
    /// and asks for a delivery receipt (XEP-0184); rooms are multi-user chats (XEP-0045) on the
    /// server's conference component. It reports to Global: the connection state, each message
    /// that comes in, and each message that was delivered.
    /// </summary>
    public class XmppManager
    {
        private static readonly XNamespace Client = "jabber:client";
        private static readonly XNamespace Receipts = "urn:xmpp:receipts";
        private static readonly XNamespace Muc = "http://jabber.org/protocol/muc";
        private static readonly XNamespace DataForm = "jabber:x:data";

        public XmppClientConnection XmppCon { get; private set; }

        public XmppManager()
        {
            XmppCon = new XmppClientConnection();
            XmppCon.OnXmppConnectionStateChanged += (sender, state) => Global.getinstance().LoginStateChange(state);
            XmppCon.OnXmppConnectionStateChanged += XmppCon_OnStateChanged;
            XmppCon.OnError += (sender, ex) => LogHelper.log.Error("XMPP: " + ex.Message, ex);
            XmppCon.OnMessage += XmppCon_OnMessage;
        }

        private string MyUserId { get { return Global.getinstance().MyAccount.userId; } }
        private string Conference { get { return "conference." + XmppCon.Server; } }

        /// <summary>A room's jid is longer than 20 characters; a person's is their user id.</summary>
        private string Address(string jid)
        {
            return jid.Length > 20 ? jid + "@" + Conference : jid + "@" + XmppCon.Server;
        }

        public void sendXml(Messageobject msg)
        {
            sendXml(msg, msg.jid);
        }

        /// <summary>Sends the message to the person or room jid, asking for a receipt.</summary>
        public void sendXml(Messageobject msg, string jid)
        {
            XmppCon.Send(new XElement(Client + "message",
                new XAttribute("to", Address(jid)),
                new XAttribute("type", jid.Length > 20 ? "groupchat" : "chat"),
                new XAttribute("id", msg.messageId),
                new XElement(Client + "body", JsonConvert.SerializeObject(msg)),
                new XElement(Receipts + "request")));
        }

        /// <summary>Enters the room under the user's id as nick, without its history.</summary>
        public void joinGroup(string jid, string name)
        {
            XmppCon.Send(new XElement(Client + "presence",
                new XAttribute("to", Address(jid) + "/" + MyUserId),
                new XElement(Muc + "x", new XElement(Muc + "history", new XAttribute("maxstanzas", "0")))));
        }

        /// <summary>A new session enters each of the user's stored rooms, so that their messages come in.</summary>
        private void XmppCon_OnStateChanged(object sender, XmppConnectionState state)
        {
            if (state != XmppConnectionState.SessionStarted) return;
            foreach (Roomfile room in dataInfos.getinstance().getmyroominfo().ToArray())
                if (!string.IsNullOrEmpty(room.jid)) joinGroup(room.jid, room.name);
        }

        /// <summary>Gives the room a new jid, creates it on the server by entering it, and configures it to persist.</summary>
        public void xCreateGroup(Roomfile room)
        {
            room.jid = Guid.NewGuid().ToString("N");
            joinGroup(room.jid, room.name);
            XmppCon.Send(new XElement(Client + "iq",
                new XAttribute("to", Address(room.jid)),
                new XAttribute("type", "set"),
                new XAttribute("id", Guid.NewGuid().ToString("N")),
                new XElement((XNamespace)"http://jabber.org/protocol/muc#owner" + "query",
                    new XElement(DataForm + "x", new XAttribute("type", "submit"),
                        new XElement(DataForm + "field", new XAttribute("var", "FORM_TYPE"), new XElement(DataForm + "value", "http://jabber.org/protocol/muc#roomconfig")),
                        new XElement(DataForm + "field", new XAttribute("var", "muc#roomconfig_persistentroom"), new XElement(DataForm + "value", "1"))))));
        }

        public void CloseAll()
        {
            XmppCon.Close();
        }

        private void XmppCon_OnMessage(object sender, Message msg)
        {
            XElement received = msg.Xml.Element(Receipts + "received");
            if (received != null)
            {
                Global.getinstance().MessageAlterState((string)received.Attribute("id"), MSGSTATE.OVERSEND);
                return;
            }
            if (msg.Body == null || msg.From == null || (msg.Type != MessageType.chat && msg.Type != MessageType.groupchat))
                return;
            bool group = msg.Type == MessageType.groupchat;
            // A room sends each message back to its sender too: that echo shows it was delivered.
            if (group && msg.From.Resource == MyUserId)
            {
                Global.getinstance().MessageAlterState(msg.Id, MSGSTATE.OVERSEND);
                return;
            }
            Messageobject message;
            try
            {
                message = JsonConvert.DeserializeObject<Messageobject>(msg.Body);
            }
            catch (JsonException ex)
            {
                LogHelper.log.Error("XMPP: a message that is not a Messageobject from " + msg.From, ex);
                return;
            }
            message.jid = msg.From.User;
            message.myUserId = MyUserId;
            message.isMySend = 0;
            if (!group && msg.Xml.Element(Receipts + "request") != null)
            {
                XmppCon.Send(new XElement(Client + "message",
                    new XAttribute("to", msg.From.ToString()),
                    new XAttribute("id", Guid.NewGuid().ToString("N")),
                    new XElement(Receipts + "received", new XAttribute("id", msg.Id ?? ""))));
            }
            Global.getinstance().NewMessage(message);
        }
    }
}

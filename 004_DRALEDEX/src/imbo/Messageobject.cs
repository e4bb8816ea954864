using System;
using System.Collections.Generic;
using DRALEDEX.dataPro;
using Newtonsoft.Json;

namespace DRALEDEX.imbo
{
    /// <summary>The message types, as sent and stored.</summary>
    public enum kWCMessageType
    {
        kWCMessageTypeNone = 0,
        kWCMessageTypeText = 1,
        kWCMessageTypeImage = 2,
        kWCMessageTypeVoice = 3,
        kWCMessageTypeLocation = 4,
        kWCMessageTypeGif = 5,
        kWCMessageTypeVideo = 6,
        kWCMessageTypeAudio = 7,
        kWCMessageTypeCard = 8,
        kWCMessageTypeFile = 9,
        kWCMessageTypeRemind = 10,
        kWCMessageTypeSystemImage1 = 11,
        kWCMessageTypeSystemImage2 = 12,
        kWCMessageTypeLink = 13,
        kWCMessageTypeRelay = 14,
        kWCMessageTypeWithdraw = 15,
        kWCMessageTypeRedPacket = 16,
        kWCMessageTypeGroupFileUpload = 17,
        kWCMessageTypeGroupFileDelete = 18,
        kWCMessageTypeGroupFileDownload = 19,
        kWCMessageTypeWeiboPraise = 20,
        kWCMessageTypeWeiboComment = 21,
        kWCMessageTypeRoomExit = 22,
        kWCMessageTypeRoomInvite = 23,
        kWCMessageTypeReqAgree = 24,
        kWCMessageTypeGreetSb = 25,
        kWCMessageTypeDelFri = 26,
        kWCMessageTypeDefriend = 27,
        kWCMessageTypeReqRefuse = 28,
        kWCMessageTypeRoomNameChange = 29,
        kWCMessageTypeRoomNotice = 30,
        kWCMessageTypeRoomDismiss = 31,
        kWCLocalTypeNotice = 32
    }

    /// <summary>One chat message, as sent over XMPP (as JSON) and drawn in a conversation.</summary>
    [Serializable]
    public class Messageobject
    {
        private const string MessageFile = @"\data\{0}\mo{1}.dat";

        public string FromId;
        public string ToId;
        public string fromUserId;
        public string fromUserName;
        public string toUserId;
        public string toUserName;
        /// <summary>The account that owns this copy; it names the data folder.</summary>
        public string myUserId;
        /// <summary>The conversation: the other person's jid, or the room's.</summary>
        public string jid;
        public string objectId;
        public string messageId;
        public string content;
        public string fileName;
        public string filePath;
        public long fileSize;
        public double location_x;
        public double location_y;
        public long timeSend;
        public kWCMessageType type;
        public int isGroup;
        public int isEncrypt;
        public int isMySend;
        public int isSend;
        /// <summary>A MSGSTATE value.</summary>
        public int messageState;

        /// <summary>Stores this message as sent in the conversation's history.</summary>
        public void UpdateIsSent()
        {
            UpdateState(messageId, MSGSTATE.OVERSEND);
        }

        /// <summary>Stores the message with this id as read in the conversation's history.</summary>
        public void UpdateIsRead(string messageId)
        {
            UpdateState(messageId, MSGSTATE.OVERREAD);
        }

        /// <summary>A stored message only moves forward: a read message is not set back to sent.</summary>
        private void UpdateState(string id, MSGSTATE state)
        {
            if (id == messageId && messageState < (int)state)
                messageState = (int)state;
            string file = SaveDataToFile.getInstance().getAppStartPath() + string.Format(MessageFile, myUserId, jid);
            var history = SaveDataToFile.getInstance().GetData(file) as List<MessageobjectFile>;
            MessageobjectFile stored = history == null ? null : history.Find(m => m.messageId == id);
            if (stored == null || stored.messageState >= (int)state)
                return;
            stored.messageState = (int)state;
            SaveDataToFile.getInstance().SaveData2Task(file, history);
        }
    }

    /// <summary>The stored form of a message in a conversation's history file.</summary>
    [Serializable]
    public class MessageobjectFile : Messageobject
    {
        public MessageobjectFile(Messageobject message)
        {
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(message), this);
        }

        /// <summary>A fresh message with the stored values.</summary>
        public Messageobject createResource()
        {
            return JsonConvert.DeserializeObject<Messageobject>(JsonConvert.SerializeObject(this));
        }
    }

    /// <summary>The open conversation: a person's or a room's jid.</summary>
    public class Session
    {
        public string Jid { get; set; }
        public string NickName { get; set; }
        /// <summary>A room's jid is longer than 20 characters.</summary>
        public bool isGroup { get { return Jid != null && Jid.Length > 20; } }
    }
}

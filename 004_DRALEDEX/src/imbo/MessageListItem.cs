using System;
using System.Windows.Media;

namespace DRALEDEX.imbo
{
    /// <summary>The stored form of an entry of the conversation, contact and room lists, without its image.</summary>
    [Serializable]
    public class MessageListItemFile
    {
        public string MessageTitle { get; set; }
        public string Jid { get; set; }
        public string Id { get; set; }
        public ItemType MessageItemType { get; set; }
        public string MessageItemContent { get; set; }
        public int UnReadCount { get; set; }
        public long TimeSend { get; set; }
    }

    /// <summary>An entry of the lists as they are shown (WPF side), with its image.</summary>
    public class MessageListItem : MessageListItemFile
    {
        public ImageBrush Headimage { get; set; }
    }
}

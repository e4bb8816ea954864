using System;
using System.Windows.Media;

namespace DRALEDEX.imbo
{
    /// <summary>An entry of the conversation, contact and room lists (WPF side).</summary>
    public class MessageListItem
    {
        public string MessageTitle { get; set; }
        public string Jid { get; set; }
        public string Id { get; set; }
        public ItemType MessageItemType { get; set; }
        public string MessageItemContent { get; set; }
        public ImageBrush Headimage { get; set; }
        public int UnReadCount { get; set; }
        public long TimeSend { get; set; }
    }

    /// <summary>The stored form of a list entry, without its image.</summary>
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
}

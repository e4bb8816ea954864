/*
 * Keeps the conversation list in an ObservableCollection shown by Lb_MsgList. initData fills it
 * from dataInfos and follows the editor's up and down keys. The addMsgItem overloads find or make
 * the entry for a Jid, update it and hand it to toTop, which moves it to index 0, restores the
 * selection and saves the list. The _arranging flag is shared by toTop and the selection handler,
 * so that moves and redraws made by the list itself do not raise onmsgrequired. Only a real change
 * of selection raises it.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using DRALEDEX.commcs;
using DRALEDEX.dataPro;
using DRALEDEX.imbo;

namespace DRALEDEX.imcontrol
{
    /// <summary>
    /// The conversation list: the latest conversation on top, saved on every change. Picking an
    /// entry raises onmsgrequired.
    /// </summary>
    public partial class msgList : UserControl
    {
        /// <summary>
        /// find returns the first entry with a Jid, and every addMsgItem overload looks there
        /// before inserting, so they add no second entry for a Jid already listed.
        /// </summary>
        private readonly ObservableCollection<MessageListItem> _msgItems = new ObservableCollection<MessageListItem>();
        /// <summary>Set while the list itself moves entries, so that no pick is reported.</summary>
        private bool _arranging = false;

        public msgList()
        {
            InitializeComponent();
            // Making the control its own DataContext lets a binding path such as MsgItems resolve
            // against this instance.
            this.DataContext = this;
        }

        public ObservableCollection<MessageListItem> MsgItems { get { return _msgItems; } }

        public delegate void msgrequired(MessageListItem _muser);
        public event msgrequired onmsgrequired;

        /// <summary>Loads the saved conversations and follows the up and down keys of the chat editor.</summary>
        public void initData()
        {
            // Call this once: it neither clears the list nor removes an earlier subscription to
            // onMessageKeyUps.
            foreach (MessageListItemFile _file in dataInfos.getinstance().getMessageList())
            {
                _msgItems.Add(new MessageListItem()
                {
                    MessageTitle = _file.MessageTitle,
                    Jid = _file.Jid,
                    Id = _file.Id,
                    MessageItemType = _file.MessageItemType,
                    MessageItemContent = _file.MessageItemContent,
                    UnReadCount = _file.UnReadCount,
                    TimeSend = _file.TimeSend,
                    Headimage = dataInfos.getinstance().getUserHeadImage(_file.Jid)
                });
            }
            Global.getinstance().onMessageKeyUps += MsgList_onMessageKeyUps;
        }

        /// <summary>Moves the selection one entry up or down, which opens that conversation.</summary>
        public void MsgList_onMessageKeyUps(bool _isup)
        {
            // Dispatcher.Invoke runs the move on the control's thread, whichever thread raised the
            // key event.
            this.Dispatcher.Invoke(() =>
            {
                // With the first entry selected, up gives -1, which is out of range and ignored.
                // With nothing selected (SelectedIndex -1), down gives 0 and selects the first
                // entry.
                int _index = Lb_MsgList.SelectedIndex + (_isup ? -1 : 1);
                if (_index >= 0 && _index < _msgItems.Count)
                    Lb_MsgList.SelectedIndex = _index;
            });
        }

        /// <summary>A message of the conversation jid: its entry is found or made, updated and brought to the top.</summary>
        public void addMsgItem(string _jid, Messageobject _msg)
        {
            // The entry is looked up in the list first, then through dataInfos.searchList, and
            // only then made new. A Jid longer than 15 characters becomes a Group entry, so a
            // 20-character Jid gives ItemType.Group.
            MessageListItem _item = find(_jid) ?? dataInfos.getinstance().searchList(_jid, _msg.fromUserName) ?? new MessageListItem()
            {
                MessageTitle = _msg.fromUserName,
                Jid = _jid,
                MessageItemType = _jid.Length > 15 ? ItemType.Group : ItemType.User,
                Headimage = dataInfos.getinstance().getUserHeadImage(_jid)
            };
            addMsgItem(_item, _msg);
        }

        public void addMsgItem(MessageListItem _item, Messageobject _msg)
        {
            // An entry already in the list wins over the one passed in, so the passed item is used
            // only for a Jid not listed yet.
            MessageListItem _existing = find(_item.Jid) ?? _item;
            _existing.MessageItemContent = _msg.content;
            _existing.TimeSend = _msg.timeSend;
            // The unread count rises only when isMySend is not 1 and the conversation is not the
            // selected one.
            if (_msg.isMySend != 1 && Lb_MsgList.SelectedItem != _existing)
                _existing.UnReadCount++;
            toTop(_existing);
        }

        /// <summary>A conversation picked elsewhere: its entry comes to the top and is opened.</summary>
        public void addMsgItem(MessageListItem _item)
        {
            MessageListItem _existing = find(_item.Jid) ?? _item;
            toTop(_existing);
            // This runs after toTop has cleared _arranging, so selecting the entry raises
            // onmsgrequired through the selection handler. If the entry was already selected,
            // there is no selection change and no event.
            Lb_MsgList.SelectedItem = _existing;
        }

        public void removeMsgItem(string _jid)
        {
            MessageListItem _item = find(_jid);
            if (_item == null) return;
            _msgItems.Remove(_item);
            dataInfos.getinstance().saveMessageItem(_msgItems);
        }

        public void rename(string _jid, string _name)
        {
            MessageListItem _item = find(_jid);
            if (_item == null) return;
            _item.MessageTitle = _name;
            Lb_MsgList.Items.Refresh();
            dataInfos.getinstance().saveMessageItem(_msgItems);
        }

        public void UpdateHeader(string _jid)
        {
            MessageListItem _item = find(_jid);
            if (_item == null) return;
            // Unlike rename, this change is not saved.
            _item.Headimage = dataInfos.getinstance().getUserHeadImage(_jid);
            Lb_MsgList.Items.Refresh();
        }

        private MessageListItem find(string _jid)
        {
            return _msgItems.FirstOrDefault(i => i.Jid == _jid);
        }

        private void toTop(MessageListItem _item)
        {
            // While the flag is set, the selection changes caused by Move, Insert and Refresh are
            // ignored by Lb_MsgList_SelectionChanged.
            _arranging = true;
            object _selected = Lb_MsgList.SelectedItem;
            // For an entry at index 3, Move puts it at 0 and shifts entries 0 to 2 down by one. An
            // entry already at 0 is left in place, and one not in the list is inserted at the top.
            int _index = _msgItems.IndexOf(_item);
            if (_index < 0)
                _msgItems.Insert(0, _item);
            else if (_index > 0)
                _msgItems.Move(_index, 0);
            Lb_MsgList.Items.Refresh();
            // The selection taken before the move is put back, so the open conversation stays
            // selected.
            Lb_MsgList.SelectedItem = _selected;
            _arranging = false;
            // The list is saved after every toTop, so every addMsgItem overload saves.
            dataInfos.getinstance().saveMessageItem(_msgItems);
        }

        private void Lb_MsgList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MessageListItem _item = Lb_MsgList.SelectedItem as MessageListItem;
            // Selection changes made by the list itself, and a cleared selection, are ignored.
            if (_arranging || _item == null) return;
            if (_item.UnReadCount > 0)
            {
                _item.UnReadCount = 0;
                // The redraw that shows the cleared count may change the selection, so it runs
                // under the flag to avoid re-entering this handler.
                _arranging = true;
                Lb_MsgList.Items.Refresh();
                _arranging = false;
            }
            onmsgrequired?.Invoke(_item);
        }
    }
}

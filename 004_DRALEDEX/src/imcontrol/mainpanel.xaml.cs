/*
 * Hosts the main chat window: a tabbed left side (recent messages, friends, rooms) and a right
 * area holding one msgsend chat panel per jid, with only the current one visible. Events
 * subscribed on Global and dataInfos are run through this.Invoke onto the control's dispatcher.
 * From there they route new messages, delivery-state changes, head-image edits and connection
 * state into those panels and the message list. _dimsgcontrol maps each jid to its panel and is
 * filled lazily, either when a message arrives or when the user opens a conversation. initinfo
 * must run before the panel is used, since it builds the lists and attaches the handlers that
 * existprocess later detaches. A search overlay temporarily replaces the list of the current tab,
 * and the settings button can log out, or shut down or restart Windows by first enabling the
 * shutdown privilege.
 */
using DRALEDEX.commcs;
using DRALEDEX.dataPro;
using DRALEDEX.imbo;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace DRALEDEX.imcontrol
{
    /// <summary>
    /// mainpanel.xaml 的交互逻辑
    /// </summary>
    public partial class mainpanel : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Win32 values: SE_PRIVILEGE_ENABLED and the TOKEN_ access rights are used by DoExitWin
        /// when enabling the shutdown privilege, and the EWX_ values are ExitWindowsEx modes, of
        /// which SHUTDOWN_Computer passes EWX_SHUTDOWN and EWX_REBOOT_Compter passes EWX_REBOOT.
        /// </summary>
        internal const int SE_PRIVILEGE_ENABLED = 0x00000002;
        internal const int TOKEN_QUERY = 0x00000008;
        internal const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
        internal const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";
        internal const int EWX_LOGOFF = 0x00000000;
        internal const int EWX_SHUTDOWN = 0x00000001;
        internal const int EWX_REBOOT = 0x00000002;
        internal const int EWX_FORCE = 0x00000004;
        internal const int EWX_POWEROFF = 0x00000008;
        internal const int EWX_FORCEIFHUNG = 0x00000010;

        /// <summary>
        /// Connection state shown by status_els: -1 before any report arrives, 1 online, 0 offline;
        /// Button_Click only starts a relogin in state 0.
        /// </summary>
        int systemstate = -1;
        /// <summary>
        /// Counts reports below Connected that were ignored while still showing online; it is reset
        /// to 0 whenever the state switches.
        /// </summary>
        int changecount = 0;
        /// <summary>
        /// Number of extra drop reports tolerated before showing offline: going offline needs
        /// changecount &gt; changemax, so with -1 the first drop switches at once (0 &gt; -1),
        /// while a value of 0 would ignore one drop and switch on the second.
        /// </summary>
        int changemax = -1;

        /// <summary>
        /// One chat panel per jid, created on the first message or the first open and never removed
        /// here; Dictionary.Add throws if the same key is added twice, so every creation path
        /// checks ContainsKey first.
        /// </summary>
        Dictionary<String, msgsend> _dimsgcontrol = new Dictionary<string, msgsend>();

        /// <summary>
        /// The panel currently shown in messageinfo; every other panel in _dimsgcontrol is kept
        /// Collapsed. Null until a conversation is opened, which callers check before use.
        /// </summary>
        msgsend _cursend = null;
        msgList _msglist = null;
        userList _userlist = null;
        /// <summary>
        /// Stays null until the group tab is first shown, when ChangePanel case 2 creates it.
        /// </summary>
        roomList _roomlist = null;
        /// <summary>
        /// Created by the first displaysearch call and reused afterwards, being moved between tab
        /// panels as the overlay is shown and hidden.
        /// </summary>
        searchresult _searchlist = null;

        /// <summary>
        /// _showsearch is true while _searchlist sits inside a tab panel; _tabselectedindex is the
        /// last tab handled, which hidesearch uses to find the panel holding the overlay.
        /// </summary>
        bool _showsearch = false;
        int _tabselectedindex = 0;
        /// <summary>
        /// Contents of the right-hand detail drawer, each created on first use and then reused.
        /// </summary>
        groupmembers _gmember = null;
        personinfo _personinfo = null;

        /// <summary>
        /// Tracks whether Mainpanel_onsearchover is attached, so txtsearch_TextChanged attaches it
        /// only once; attaching twice would deliver each result list twice.
        /// </summary>
        bool _registsearchevent = false;

        /// <summary>
        /// P/Invoke declarations used only by DoExitWin to open this process's token, enable the
        /// shutdown privilege and end the Windows session.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool OpenProcessToken(IntPtr h, Int32 acc, ref IntPtr phtok);
        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool LookupPrivilegeValue(string host, string name, ref Int64 pluid);

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool AdjustTokenPrivileges(
            IntPtr htok, bool disall, ref TokPriv1Luid newst, Int32 len, IntPtr prev, IntPtr relen);

        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool ExitWindowsEx(Int32 flg, Int32 rea);
        public mainpanel()
        {
            // Only builds the XAML tree; the lists and event handlers are set up later by
            // initinfo.
            InitializeComponent();
        }
        /// <summary>
        /// 初始化数据
        /// </summary>
        public void initinfo()
        {
            // Each handler attached here is detached again in existprocess; calling initinfo twice
            // would attach them twice and add a second set of lists to the tabs.
            Global.getinstance().onmessageStateAlter += Mainpanel_onmessageStateAlter;
            Global.getinstance().onnewmessage += Mainpanel_onnewmessage;
            Global.getinstance().onuserloginstateChange += Mainpanel_onuserloginstateChange;
            Global.getinstance().onothcontrolmouseenter += Mainpanel_onothcontrolmouseenter;

            dataInfos.getinstance().onheadimagemodify += Mainpanel_onheadimagemodify;

            // Header shows the logged-in user's own avatar and nickname from MyAccount.
            imageheader.Fill = dataInfos.getinstance().getUserHeadImage(Global.getinstance().MyAccount.userId);
            txtUserName.Text = Global.getinstance().MyAccount.nickname;

            Tb_MessageItems.SelectedIndex = 0;

            _tabselectedindex = 0;

            // The friend and message lists are built now, while the room list waits until its tab
            // is opened.
            _userlist = new userList();
            _userlist.onimrequired += _userlist_onimrequired;
            tabfriend.Children.Add(_userlist);

            _msglist = new msgList();
            _msglist.KeyDown += _msglist_KeyDown;
            _msglist.onmsgrequired += _msglist_onmsgrequired;
            tabmsgcontent.Children.Add(_msglist);
            // Loaded after the list is placed in its tab, so the existing conversations appear on
            // the first tab at start-up.
            _msglist.initData();
        }
        /// <summary>
        /// 退出处理
        /// </summary>
        public void existprocess()
        {
            // Must detach the handlers attached in initinfo, and the search handler that
            // txtsearch_TextChanged attaches.
            dataInfos.getinstance().onsearchover -= Mainpanel_onsearchover;
            Global.getinstance().onmessageStateAlter -= Mainpanel_onmessageStateAlter;
            Global.getinstance().onnewmessage -= Mainpanel_onnewmessage;
            Global.getinstance().onuserloginstateChange -= Mainpanel_onuserloginstateChange;
            Global.getinstance().onothcontrolmouseenter -= Mainpanel_onothcontrolmouseenter;
            dataInfos.getinstance().onheadimagemodify -= Mainpanel_onheadimagemodify;
        }
        private void Mainpanel_onothcontrolmouseenter()
        {
            // Another control reporting mouse entry closes the search overlay; hidesearch returns
            // at once when the overlay isn't shown.
            this.Invoke(() =>
            {
                hidesearch();
            });
        }
        /// <summary>
        /// 按键 获取焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _msglist_KeyDown(object sender, KeyEventArgs e)
        {
            // A key pressed inside the message list moves focus to the open chat's editor, so
            // typing continues there; nothing happens before a conversation is opened.
            if (null != _cursend)
            {
                _cursend.setRtfFocus();
            }
        }
        /// <summary>
        /// 修改头像
        /// </summary>
        /// <param name="_jid"></param>
        private void Mainpanel_onheadimagemodify(string _jid)
        {
            this.Invoke(() =>
            {
                // The header avatar is refreshed only when the changed jid is the user's own, but
                // the message list is always asked to refresh that jid's row.
                if (_jid.Equals(Global.getinstance().MyAccount.userId))
                {
                    imageheader.Fill = dataInfos.getinstance().getUserHeadImage(Global.getinstance().MyAccount.userId);
                }

                if (null != _msglist)
                {
                    _msglist.UpdateHeader(_jid);
                }
            });
        }
        /// <summary>
        /// 在线状态
        /// </summary>
        /// <param name="isOnline"></param>
        private void Mainpanel_onuserloginstateChange(agsXMPP.XmppConnectionState isOnline)
        {
            this.Invoke(() =>
            {
                // Any state at or above Connected counts as online: a repeated report is ignored,
                // otherwise the dot turns green and the drop counter restarts.
                if (isOnline >= agsXMPP.XmppConnectionState.Connected)
                {
                    if (systemstate == 1)
                    {
                        return;
                    }
                    systemstate = 1;
                    changecount = 0;
                    status_els.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(144, 238, 144));
                    status_els.ToolTip = "在线";

                }
                // Below Connected: already offline returns early; from online the switch waits for
                // the changemax tolerance; from the initial -1 state it goes grey at once.
                if (isOnline < agsXMPP.XmppConnectionState.Connected)
                {
                    if (systemstate == 0)
                    {
                        return;
                    }
                    if (systemstate == 1)
                    {
                        if (changecount > changemax)
                        {
                            systemstate = 0;
                            changecount = 0;
                            status_els.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(128, 128, 128));
                            status_els.ToolTip = "离线";
                        }
                        else
                        {
                            changecount++;
                        }
                    }
                    else
                    {
                        systemstate = 0;
                        changecount = 0;
                        status_els.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(128, 128, 128));
                        status_els.ToolTip = "离线";
                    }
                }

                // Connecting is painted brown only when the branches above did not return first,
                // so an earlier return leaves the previous colour in place.
                if (isOnline == agsXMPP.XmppConnectionState.Connecting)
                {
                    status_els.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(165, 42, 42));
                    status_els.ToolTip = "正在连接...";
                }
            });
        }
        /// <summary>
        /// 判断
        /// </summary>
        /// <param name="_msg"></param>
        /// <returns></returns>
        private bool checkexist(Messageobject _msg)
        {
            // Returns true, meaning "already have it, drop it", for a null message or an empty
            // jid, so no panel is created for them.
            if (null == _msg)
            {
                return true;
            }
            string _key = _msg.jid;
            if (String.IsNullOrEmpty(_key))
            {
                return true;
            }

            // An existing panel is simply asked whether it already holds this message id.
            if (_dimsgcontrol.ContainsKey(_key))
            {
                return _dimsgcontrol[_key].existMessageid(_msg.messageId);
            }
            else
            {
                // No panel yet: one is created here as a side effect, named from the list item
                // dataInfos finds for the jid, or else from the sender's name, and only then asked
                // about the id.
                MessageListItem _mui = dataInfos.getinstance().searchList(_key, _msg.fromUserName);
                if (null != _mui)
                {
                    msgsend _ms = new msgsend();
                    Session _ses = new Session();
                    _ses.Jid = _mui.Jid;
                    _ses.NickName = _mui.MessageTitle;

                    // Hooking onmessageAdds lets messages the panel adds itself be echoed into the
                    // message list through _msgsend_onmessageAdds.
                    _ms.onmessageAdds += _msgsend_onmessageAdds;
                    _ms.Sess = _ses;
                    _ms.init();
                    // Keyed by the stored item's Jid, not by the message jid.
                    _dimsgcontrol.Add(_mui.Jid, _ms);
                    // Kept Collapsed so an arriving message doesn't replace the chat the user is
                    // currently viewing.
                    _ms.Visibility = System.Windows.Visibility.Collapsed;
                    messageinfo.Children.Add(_ms);

                    return _ms.existMessageid(_msg.messageId);
                }
                else
                {
                    msgsend _ms = new msgsend();
                    Session _ses = new Session();
                    _ses.Jid = _msg.jid;
                    _ses.NickName = _msg.fromUserName;

                    _ms.onmessageAdds += _msgsend_onmessageAdds;

                    _ms.Sess = _ses;
                    _ms.init();
                    _dimsgcontrol.Add(_msg.jid, _ms);
                    _ms.Visibility = System.Windows.Visibility.Collapsed;
                    messageinfo.Children.Add(_ms);

                    return _ms.existMessageid(_msg.messageId);
                }
            }
        }
        /// <summary>
        /// 消息提示
        /// </summary>
        /// <param name="_msg"></param>
        private void Mainpanel_onnewmessage(Messageobject _msg)
        {
            this.Invoke(() =>
            {
                // Same null and empty-jid guard as checkexist; such messages are dropped without
                // any notice.
                if (null == _msg)
                    return;
                string _key = _msg.jid;
                if (String.IsNullOrEmpty(_key))
                    return;
                // A jid of exactly five characters is treated as a room notification and never
                // reaches a chat panel: dismiss or exit removes the room row keyed by objectId, a
                // name change sets its title to content, an invite adds a row, and any other type
                // is ignored.
                if (_key.Length == 5)
                {
                    Room _r = new Room();
                    _r.jid = _msg.objectId;
                    _r.id = _msg.fileName;

                    switch (_msg.type)
                    {
                        case kWCMessageType.kWCMessageTypeRoomDismiss:
                        case kWCMessageType.kWCMessageTypeRoomExit:
                            if (null != _msglist)
                            {
                                _msglist.removeMsgItem(_msg.objectId);
                            }
                            break;
                        case kWCMessageType.kWCMessageTypeRoomNameChange:
                            if (null != _msglist)
                            {
                                _msglist.rename(_msg.objectId, _msg.content);
                            }
                            break;
                        case kWCMessageType.kWCMessageTypeRoomInvite:
                            if (null != _msglist)
                            {
                                _msglist.addMsgItem(_msg.objectId, _msg);
                            }
                            break;
                    }

                }
                else //消息
                {
                    // Duplicate ids are dropped before any notice is raised; checkexist usually
                    // also registers a panel for the jid.
                    if (checkexist(_msg))
                        return;
                    // Raised once for each accepted message, before the panel and list are
                    // updated.
                    Global.getinstance().NoticeNewMessage();

                    // Taken whenever checkexist registered the panel under this same jid, which is
                    // the case unless a matched list item carried a different Jid.
                    if (_dimsgcontrol.ContainsKey(_key))
                    {
                        // The panel stores the message first, and then the list row for the jid is
                        // updated with it.
                        _dimsgcontrol[_key].addMessageObject(_msg, true);
                        _msglist.addMsgItem(_key, _msg);
                    }
                    else
                    {
                        // Fallback when no panel is keyed by the message jid: a hidden panel is
                        // created as in checkexist, and when dataInfos knows no list item a new
                        // one is built from the message.
                        MessageListItem _mui = dataInfos.getinstance().searchList(_key, _msg.fromUserName);
                        if (null != _mui)
                        {
                            msgsend _ms = new msgsend();
                            Session _ses = new Session();
                            _ses.Jid = _mui.Jid;
                            _ses.NickName = _mui.MessageTitle;

                            _ms.onmessageAdds += _msgsend_onmessageAdds;

                            _ms.Sess = _ses;
                            _ms.init();
                            _dimsgcontrol.Add(_mui.Jid, _ms);
                            _ms.Visibility = System.Windows.Visibility.Collapsed;
                            messageinfo.Children.Add(_ms);

                            _ms.addMessageObject(_msg, true);
                        }
                        else
                        {
                            _mui = new MessageListItem();
                            _mui.MessageTitle = _msg.fromUserName;
                            // Jid length picks the item kind: a 16-character jid becomes Group,
                            // while one of 15 or fewer becomes User.
                            _mui.MessageItemType = _msg.jid.Length > 15 ? ItemType.Group : ItemType.User;
                            _mui.MessageItemContent = _msg.content;
                            _mui.Headimage = dataInfos.getinstance().getUserHeadImage(_msg.jid);
                            _mui.Jid = _msg.jid;

                            msgsend _ms = new msgsend();
                            Session _ses = new Session();
                            _ses.Jid = _mui.Jid;
                            _ses.NickName = _mui.MessageTitle;

                            _ms.onmessageAdds += _msgsend_onmessageAdds;

                            _ms.Sess = _ses;
                            _ms.init();
                            _dimsgcontrol.Add(_mui.Jid, _ms);
                            _ms.Visibility = System.Windows.Visibility.Collapsed;
                            messageinfo.Children.Add(_ms);

                            _ms.addMessageObject(_msg, true);
                        }
                        // Unlike the branch above, the row is added from the list item object
                        // rather than from the jid.
                        _msglist.addMsgItem(_mui, _msg);
                    }
                }
            });
        }
        /// <summary>
        /// 添加新内容
        /// </summary>
        /// <param name="msg"></param>
        private void _msgsend_onmessageAdds(Messageobject msg)
        {
            this.Invoke(() =>
            {
                // Messages a panel reports through onmessageAdds, for example ones the user sent,
                // refresh that jid's row in the message list on the UI thread.
                _msglist.addMsgItem(msg.jid, msg);
            });
        }
        /// <summary>
        /// 状态修改
        /// </summary>
        /// <param name="_messageid"></param>
        /// <param name="_state"></param>
        private void Mainpanel_onmessageStateAlter(string _messageid, MSGSTATE _state)
        {
            this.Invoke(() =>
            {
                // Panels are tried in dictionary order and the loop stops at the first one whose
                // alterMessageState returns true, so at most one panel is updated per call.
                foreach (msgsend c in _dimsgcontrol.Values)
                {
                    if (c.alterMessageState(_messageid, _state))
                    {
                        break;
                    }
                }
            });
        }
        #region 管理列表切换
        /// <summary>
        /// 必要操作
        /// </summary>
        /// <param name="_muser"></param>
        private void _msglist_onmsgrequired(MessageListItem _muser)
        {
            // Opening a conversation hides the current panel and shows the one for this jid,
            // keeping exactly one panel visible.
            if (_dimsgcontrol.ContainsKey(_muser.Jid))
            {
                if (null != _cursend)
                {
                    _cursend.Visibility = System.Windows.Visibility.Collapsed;
                }
                _cursend = _dimsgcontrol[_muser.Jid];
                _cursend.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                // First open of this jid: a panel is created, registered and added; it is not
                // collapsed, and it becomes current below after the old one is hidden.
                msgsend _ms = new msgsend();
                Session _ses = new Session();
                _ses.Jid = _muser.Jid;
                _ses.NickName = _muser.MessageTitle;
                _ms.Sess = _ses;
                _ms.onmessageAdds += _msgsend_onmessageAdds;
                _ms.init();
                _dimsgcontrol.Add(_muser.Jid, _ms);
                messageinfo.Children.Add(_ms);


                if (null != _cursend)
                {
                    _cursend.Visibility = System.Windows.Visibility.Collapsed;
                }
                _cursend = _dimsgcontrol[_muser.Jid];
                _cursend.Visibility = System.Windows.Visibility.Visible;
            }
            // The chat title follows the selected session's nickname, and focus goes to its editor
            // so the user can type straight away.
            if (null != _cursend)
            {
                txtChatUserName.Text = _cursend.Sess.NickName;
                _cursend.setRtfFocus();
            }
        }
        private void _userlist_onimrequired(MessageListItem _muser)
        {
            // Choosing a friend adds or refreshes that row in the message list and switches the
            // left side to the message tab.
            _msglist.addMsgItem(_muser);
            Tb_MessageItems.SelectedIndex = 0;

        }
        private void displaysearch()
        {
            // Created once and reused; its onimrequired is subscribed only at creation, so it is
            // never attached twice.
            if (null == _searchlist)
            {
                _searchlist = new searchresult();
                _searchlist.onimrequired += _searchlist_onimrequired;
            }

            try
            {
                // The overlay goes into the selected tab and hides that tab's list. hidesearch
                // later removes it using _tabselectedindex, which points to the same tab because
                // Tb_MessageItems_SelectionChanged calls hidesearch before it updates that field.
                // Any exception thrown while swapping panels is swallowed.
                switch (Tb_MessageItems.SelectedIndex)
                {
                    case 0: _showsearch = true; _msglist.Visibility = System.Windows.Visibility.Hidden; tabmsgcontent.Children.Add(_searchlist); break;
                    case 1: _showsearch = true; _userlist.Visibility = System.Windows.Visibility.Hidden; tabfriend.Children.Add(_searchlist); break;
                    case 2: _showsearch = true; _roomlist.Visibility = System.Windows.Visibility.Hidden; tabgroup.Children.Add(_searchlist); break;
                }
            }
            catch (Exception)
            {

            }
        }

        private void _searchlist_onimrequired(MessageListItem _muser)
        {
            // Choosing a search hit adds it to the message list, closes the overlay and returns to
            // the message tab.
            _msglist.addMsgItem(_muser);
            hidesearch();
            Tb_MessageItems.SelectedIndex = 0;
        }

        private void hidesearch()
        {
            // Safe to call repeatedly: without an open overlay it returns without clearing the
            // search box.
            if (!_showsearch)
                return;

            // The box is cleared before the flag is reset, while the overlay is still attached.
            txtsearch.Text = "";
            _showsearch = false;
            try
            {
                // Removes the overlay from the tab it was put into and shows that tab's own list
                // again; exceptions are swallowed as in displaysearch.
                switch (_tabselectedindex)
                {
                    case 0: tabmsgcontent.Children.Remove(_searchlist); _msglist.Visibility = System.Windows.Visibility.Visible; break;
                    case 1: tabfriend.Children.Remove(_searchlist); _userlist.Visibility = System.Windows.Visibility.Visible; break;
                    case 2: tabgroup.Children.Remove(_searchlist); _roomlist.Visibility = System.Windows.Visibility.Visible; break;
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region 左边通讯切换
        private void ChangePanel(int value)
        {
            // Only the selected tab's icon uses its _press image and the other two use the plain
            // image; the work runs synchronously through the application dispatcher.
            switch (value)
            {
                case 0:
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        Mimg_msg.Source = new BitmapImage(new Uri(@"..\images\msg_press.png", UriKind.Relative));
                        Mimg_friend.Source = new BitmapImage(new Uri(@"..\images\friend.png", UriKind.Relative));
                        Mimg_group.Source = new BitmapImage(new Uri(@"..\images\group.png", UriKind.Relative));
                    }));
                    break;
                case 1:
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        Mimg_msg.Source = new BitmapImage(new Uri(@"..\images\msg.png", UriKind.Relative));
                        Mimg_friend.Source = new BitmapImage(new Uri(@"..\images\friend_press.png", UriKind.Relative));
                        Mimg_group.Source = new BitmapImage(new Uri(@"..\images\group.png", UriKind.Relative));
                    }));
                    break;
                case 2:
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        Mimg_msg.Source = new BitmapImage(new Uri(@"..\images\msg.png", UriKind.Relative));
                        Mimg_friend.Source = new BitmapImage(new Uri(@"..\images\friend.png", UriKind.Relative));
                        Mimg_group.Source = new BitmapImage(new Uri(@"..\images\group_press.png", UriKind.Relative));
                        // The room list is built, loaded and added to its tab only the first time
                        // tab 2 is shown.
                        if (null == _roomlist)
                        {
                            _roomlist = new roomList();
                            _roomlist.onimrequired += _roomlist_onimrequired;
                            _roomlist.initData();
                            tabgroup.Children.Add(_roomlist);
                        }
                    }));
                    break;
            }
        }
        private void _roomlist_onimrequired(MessageListItem _muser)
        {
            // Choosing a room adds it to the message list and switches to the message tab, as
            // friend and search choices do.
            _msglist.addMsgItem(_muser);
            Tb_MessageItems.SelectedIndex = 0;
        }

        private void Tb_MessageItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a real change of tab acts: the search overlay is removed from the old tab
            // first, then the new index is stored and the icons are redrawn.
            if (Tb_MessageItems.SelectedIndex > -1)
            {
                if (_tabselectedindex != Tb_MessageItems.SelectedIndex)
                {
                    hidesearch();
                    _tabselectedindex = Tb_MessageItems.SelectedIndex;
                    ChangePanel(_tabselectedindex);
                }
            }
            else
            {
                // When the selection is cleared (-1), the first tab is selected again and focus
                // returns to the current chat editor.
                Tb_MessageItems.SelectedIndex = 0;
                setRtfFocus();
            }
        }

        private void room_badge_MouseMove(object sender, MouseEventArgs e)
        {
            // Hover highlights the badge's icon; leaving the room badge redraws all icons from
            // _tabselectedindex through ChangePanel.
            Mimg_group.Source = new BitmapImage(new Uri(@"..\images\group_press.png", UriKind.Relative));
        }

        private void room_badge_MouseLeave(object sender, MouseEventArgs e)
        {
            ChangePanel(_tabselectedindex);
        }

        private void friend_badge_MouseMove(object sender, MouseEventArgs e)
        {
            Mimg_friend.Source = new BitmapImage(new Uri(@"..\images\friend_press.png", UriKind.Relative));
        }

        private void bdg_Message_MouseMove(object sender, MouseEventArgs e)
        {
            Mimg_msg.Source = new BitmapImage(new Uri(@"..\images\msg_press.png", UriKind.Relative));
        }
        #endregion

        /// <summary>
        /// 创建群
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnadd_Click(object sender, RoutedEventArgs e)
        {
            // The search handler is detached and the flag reset before the modal group dialog
            // opens, so the next text change attaches it again.
            dataInfos.getinstance().onsearchover -= Mainpanel_onsearchover;
            _registsearchevent = false;
            groupCreateUpdate _gcu = new groupCreateUpdate();
            _gcu.init();
            _gcu.ShowDialog();
        }
        /// <summary>
        /// 初始化数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Each time the control loads, the message tab is selected again.
            Tb_MessageItems.SelectedIndex = 0;
        }
        /// <summary>
        /// 展示详细信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btndetail_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the right-hand drawer: opening it needs a current conversation and shows
            // either group members or person info, while closing it collapses the members'
            // KindsListBox first.
            if (!cdetailinfos.IsRightDrawerOpen)
            {
                if (null == _cursend)
                    return;



                // For a group the drawer opens only when dataInfos returns the room file;
                // otherwise the click does nothing.
                if (_cursend.Sess.isGroup)
                {
                    Roomfile _rf = dataInfos.getinstance().getSingleRoomFile(_cursend.Sess.Jid);
                    if (null != _rf)
                    {
                        if (null == _gmember)
                        {
                            _gmember = new groupmembers();
                            cpanelinfos.Children.Add(_gmember);
                        }
                        // The member view is refilled from the room file on every opening, so it
                        // follows whichever group is current.
                        _gmember.initData(_rf);
                        if (null != _personinfo)
                        {
                            _personinfo.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        _gmember.Visibility = System.Windows.Visibility.Visible;
                        cdetailinfos.IsRightDrawerOpen = true;
                    }
                }
                else
                {
                    // For a one-to-one chat the personinfo view is shown and the members view
                    // hidden; no session data is handed to it here.
                    if (null == _personinfo)
                    {
                        _personinfo = new personinfo();
                        cpanelinfos.Children.Add(_personinfo);
                    }
                    if (null != _gmember)
                    {
                        _gmember.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    _personinfo.Visibility = System.Windows.Visibility.Visible;
                    cdetailinfos.IsRightDrawerOpen = true;
                }
            }
            else
            {
                if (null != _gmember)
                    _gmember.KindsListBox.Visibility = Visibility.Collapsed;
                cdetailinfos.IsRightDrawerOpen = false;
            }
        }

        private void messageinfo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking into the message area closes an open detail drawer.
            if (cdetailinfos.IsRightDrawerOpen)
            {
                cdetailinfos.IsRightDrawerOpen = false;
            }
        }

        /// <summary>
        /// 按键操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtsearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Uses the same wrap-around navigation as the preview handler below, and here a Down
            // press also calls Selected after the move.
            if (e.Key == Key.Up)
            {
                if (_searchlist.Lb_search.SelectedIndex > 0)
                {
                    _searchlist.Lb_search.SelectedIndex--;
                }
                else
                {
                    _searchlist.Lb_search.SelectedIndex = _searchlist.Lb_search.Items.Count - 1;
                }
            }
            if (e.Key == Key.Down)
            {
                if (_searchlist.Lb_search.SelectedIndex > -1 && _searchlist.Lb_search.SelectedIndex + 1 < _searchlist.Lb_search.Items.Count)
                {
                    _searchlist.Lb_search.SelectedIndex++;
                }
                else
                {
                    _searchlist.Lb_search.SelectedIndex = 0;
                }
            }

            if (e.Key == Key.Down)
            {
                _searchlist.Selected();
            }
        }

        private void txtsearch_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void txtsearch_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up and Down wrap around the result list: with 3 items, Up at index 0 goes to 2, Down
            // at index 2 goes to 0, and Down with nothing selected (-1) goes to 0.
            if (e.Key == Key.Up)
            {
                if (_searchlist.Lb_search.SelectedIndex > 0)
                {
                    _searchlist.Lb_search.SelectedIndex--;
                }
                else
                {
                    _searchlist.Lb_search.SelectedIndex = _searchlist.Lb_search.Items.Count - 1;
                }
            }
            if (e.Key == Key.Down)
            {
                if (_searchlist.Lb_search.SelectedIndex > -1 && _searchlist.Lb_search.SelectedIndex + 1 < _searchlist.Lb_search.Items.Count)
                {
                    _searchlist.Lb_search.SelectedIndex++;
                }
                else
                {
                    _searchlist.Lb_search.SelectedIndex = 0;
                }
            }
            // Return opens the highlighted search result.
            if (e.Key == Key.Return)
            {
                _searchlist.Selected();
            }
        }

        private void txtsearch_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focusing the search box shows the overlay in the current tab.
            displaysearch();
        }
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtsearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            string _select = txtsearch.Text;
            // Attaches the results handler once; btnadd_Click resets the flag, so the next text
            // change attaches it again.
            if (!_registsearchevent)
            {
                dataInfos.getinstance().onsearchover += Mainpanel_onsearchover;
                _registsearchevent = true;
            }
            // Non-empty text first makes sure the overlay is shown, then starts a query whose
            // results arrive later through Mainpanel_onsearchover.
            if (!string.IsNullOrEmpty(_select))
            {
                if (_showsearch)
                {
                    dataInfos.getinstance().getSearch(_select);
                }
                else
                {
                    displaysearch();
                    dataInfos.getinstance().getSearch(_select);
                }
            }
            else
            {
                // Empty text clears the overlay's results instead of querying.
                this._searchlist.addSearchData(new ObservableCollection<MessageListItem>());
            }
        }

        private void Mainpanel_onsearchover(List<MessageListItemFile> _lstmsg)
        {
            this.Invoke(() =>
            {
                // Each returned record is copied into a view item with the same title, type,
                // content, Id and Jid, and its head image is looked up by Jid, before the whole
                // list replaces the overlay's data.
                ObservableCollection<MessageListItem> _lstbo = new ObservableCollection<MessageListItem>();
                for (int i = 0; i < _lstmsg.Count; i++)
                {
                    _lstbo.Add(new MessageListItem()
                    {
                        MessageTitle = _lstmsg[i].MessageTitle,
                        MessageItemType = _lstmsg[i].MessageItemType,
                        MessageItemContent = _lstmsg[i].MessageItemContent,
                        Headimage = dataInfos.getinstance().getUserHeadImage(_lstmsg[i].Jid),
                        Id = _lstmsg[i].Id,
                        Jid = _lstmsg[i].Jid
                    });
                }
                _searchlist.addSearchData(_lstbo);
            });
        }

        private void friend_badge_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing the friend badge closes the search overlay.
            hidesearch();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A relogin is started only when offline (state 0), on a new thread rather than the UI
            // thread; the initial -1 state and the online state ignore the click.
            if (systemstate == 0)
            {
                new Thread(Global.getinstance().reLogin).Start();
            }
        }
        /// <summary>
        /// 操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mbtn_Setting_Click(object sender, RoutedEventArgs e)
        {
            // Picks one of four actions at random, each except the last behind a Yes/No prompt: 0
            // shut down, 1 restart, 2 quit the program, 3 a message box.
            RNGCryptoServiceProvider rngCsp = new RNGCryptoServiceProvider();
            Random random = new Random(rngCsp.GetHashCode());
            // For example, NextDouble of 0.5127 gives 512.7, which Convert.ToInt32 rounds to 513,
            // and 513 % 4 = 1 selects the restart prompt.
            int value = Convert.ToInt32(random.NextDouble() * 1000) % 4;
            if (value == 0)
            {
                if (MessageBox.Show("请您确认是否关闭计算机？", "一定要看仔细是关闭电脑", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                {
                    SHUTDOWN_Computer();
                }
            }
            else if (value == 1)
            {
                if (MessageBox.Show("请您确认是否重启计算机？", "请注意保存工作", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                {
                    EWX_REBOOT_Compter();
                }
            }
            else if (value == 2)
            {
                if (MessageBox.Show("请确认是否关闭本程序", "一般不建议你关闭", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                {
                    ExitApp();
                }
            }
            else
            {
                MessageBox.Show("正在建设中");
            }
        }

        /// <summary>
        /// 退出处理
        /// </summary>
        public void ExitApp()
        {
            // Handlers are detached first so no event touches the UI during shutdown; then data is
            // saved and the user logged out before WPF shuts the application down.
            existprocess();
            SaveDataToFile.getInstance().SaveTaskDataNow();
            Global.getinstance().logout();
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// 关闭计算机
        /// </summary>
        public static void SHUTDOWN_Computer()
        {
            try
            {
                // Any exception from the Win32 calls is swallowed, so a failed shutdown leaves the
                // program running without notice.
                DoExitWin(EWX_SHUTDOWN);
            }
            catch { }
        }
        /// <summary>
        /// 重启计算机
        /// </summary>
        public static void EWX_REBOOT_Compter()
        {
            try
            {
                // Same as SHUTDOWN_Computer, but with the restart flag.
                DoExitWin(EWX_REBOOT);
            }
            catch { }
        }
        /// <summary>
        /// Follows the Windows sequence for ending the session: the current process token is opened
        /// with adjust and query rights, the LUID of SeShutdownPrivilege is looked up, that
        /// privilege is enabled in the token, and ExitWindowsEx is called with the given flag and
        /// reason code 0.
        /// </summary>
        private static void DoExitWin(int flg)
        {
            bool ok;
            TokPriv1Luid tp;
            // GetCurrentProcess returns a pseudo-handle for this process, which OpenProcessToken
            // accepts.
            IntPtr hproc = GetCurrentProcess();
            IntPtr htok = IntPtr.Zero;
            ok = OpenProcessToken(hproc, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref htok);
            // The privilege block carries exactly one entry, enabled, whose LUID is filled in by
            // LookupPrivilegeValue.
            tp.Count = 1;
            tp.Luid = 0;
            tp.Attr = SE_PRIVILEGE_ENABLED;
            // Retrieve the LUID for the shutdown privilege. 
            ok = LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref tp.Luid);
            // Enable the shutdown privilege in the access token of this process. 
            ok = AdjustTokenPrivileges(htok, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero);
            ok = ExitWindowsEx(flg, 0);

        }
        /// <summary>
        /// 设置焦点
        /// </summary>
        /// <param name="_up"></param>
        public void setRtfFocus(int _up = 0)
        {
            // 0 focuses the current chat editor, if any; 1 and 2 pass true or false to the message
            // list's key handling, but only while the message tab is selected.
            switch (_up)
            {
                case 0:
                    if (null != _cursend)
                    {
                        _cursend.setRtfFocus();
                    }
                    break;
                case 1:
                    if (_tabselectedindex == 0 && null != _msglist)
                    {
                        _msglist.MsgList_onMessageKeyUps(true);
                    }
                    break;
                case 2:
                    if (_tabselectedindex == 0 && null != _msglist)
                    {
                        _msglist.MsgList_onMessageKeyUps(false);
                    }
                    break;
            }
        }
        /// <summary>
        /// 操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys already aimed at a RichTextBox are left alone, and any other key moves focus to
            // the chat editor; the exact type comparison means a subclass of RichTextBox doesn't
            // match.
            if (e.OriginalSource.GetType().Equals(typeof(RichTextBox)))
                return;
            setRtfFocus();
        }
    }
}

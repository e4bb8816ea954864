/*
 * A WPF user control that shows a chat room's name, description and member list, nine members per
 * page. initData fills the header and uses the room's members if it has any. Otherwise it requests
 * them over HTTP and, when the request completes, reloads the room from the shared data store.
 * Either way it then calls initm, which sizes the page slider and refills the bound members
 * collection, either directly or through the slider's ValueChanged handler. The button joins the
 * current room over XMPP.
 */
using log4net;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Net;
using DRALEDEX.imbo;
using DRALEDEX.commcs;
using DRALEDEX.dataPro;
namespace DRALEDEX.imcontrol
{
    /// <summary>
    /// groupmembers.xaml 的交互逻辑
    /// </summary>
    public partial class groupmembers : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Page size: each page holds up to this many members.
        /// </summary>
        private int _pagecount = 9;
        /// <summary>
        /// Set by initData and read by paging and the join button; the HTTP callback compares its
        /// jid to drop stale results.
        /// </summary>
        private Roomfile roominfo = null;
        public groupmembers()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this control's own properties, such as members.
            this.DataContext = this;
        }


        /// <summary>
        /// Cleared and refilled in place, so the bound list sees each change through the
        /// collection's own notifications.
        /// </summary>
        private ObservableCollection<MessageListItem> _members = new ObservableCollection<MessageListItem>();

        /// <summary>
        /// 初始化对话数据
        /// </summary>
        /// <param name="_roominfo"></param>
        public void initData(Roomfile _roominfo)
        {
            _members.Clear();
            KindsListBox.Visibility = System.Windows.Visibility.Visible;
            roominfo = _roominfo;
            groupname.Text = _roominfo.name;
            groupdesc.Text = "";
            if (!string.IsNullOrEmpty(_roominfo.desc))
            {
                groupdesc.Text = _roominfo.desc;
            }
            if (_roominfo.members == null || _roominfo.members.Count == 0)
            {
                HttpClient web = Global.getinstance().GetRoomMember(_roominfo.id, _roominfo.jid,"");
                web.UploadDataCompleted += delegate(object sen, UploadDataCompletedEventArgs res)
                {
                    // Once the request completes, the room is re-read by jid from the shared data
                    // store and the pages are built from that copy, unless another room is shown by
                    // now.
                    if (roominfo == null || roominfo.jid != _roominfo.jid) return;
                    roominfo = dataInfos.getinstance().getSingleRoomFile(_roominfo.jid);
                    initm();
                };
            }
            else
            {
                initm();
            }
        }
        /// <summary>
        /// 加载分页功能
        /// </summary>
        private void initm()
        {
            // Detaching first keeps repeated initm calls from stacking duplicate handlers; it is
            // reattached only when paging is shown.
            this.pagecontrol.ValueChanged -=new System.Windows.RoutedPropertyChangedEventHandler<double>(Pagecontrol_ValueChanged);
            if (roominfo.members != null && roominfo.members.Count > 0)
            {
                // Maximum is the last zero-based page index: 20 members give 2 + 1 - 1 = 2 (pages
                // 0 to 2), while 9 members give 1 + 0 - 1 = 0.
                pagecontrol.Maximum = (roominfo.members.Count / _pagecount) + ((roominfo.members.Count % _pagecount) == 0 ? 0 : 1) - 1;
                // A maximum of 0 means a single page, so the slider is hidden and at most nine
                // members are loaded without the handler.
                if (pagecontrol.Maximum < 1)
                {
                    pagecontrol.Visibility = System.Windows.Visibility.Collapsed;
                    //首次默认加载
                    _members.Clear();
                    for (int j = 0; j <  _pagecount && j < roominfo.members.Count; j++)
                    {
                        DataOfRoomMemberfile item = roominfo.members[j];
                        _members.Add(new MessageListItem() { Jid = item.userId, MessageTitle = item.nickname, Headimage = dataInfos.getinstance().getUserHeadImage( item.userId) });
                    }
                }
                else
                {
                    pagecontrol.Visibility = System.Windows.Visibility.Visible;
                    this.pagecontrol.ValueChanged+=new System.Windows.RoutedPropertyChangedEventHandler<double>(Pagecontrol_ValueChanged);
                    pagecontrol.Value = 0;
                    // Value may already be 0, which raises no ValueChanged: show the first page here.
                    Pagecontrol_ValueChanged(pagecontrol, null);
                }
            }
            else {
                // No members: only the slider is hidden, and the list stays as initData cleared
                // it.
                pagecontrol.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// 翻页变更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Pagecontrol_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            _members.Clear();
            int v = int.Parse(pagecontrol.Value.ToString());
            // Page v covers indexes v*9 up to v*9+8, capped by the count; with 20 members, page 2
            // yields indexes 18 and 19.
            for (int j = v *  _pagecount; j < (v + 1) *  _pagecount && j < roominfo.members.Count; j++)
            {
                DataOfRoomMemberfile item = roominfo.members[j];
                _members.Add(new MessageListItem() { Jid =item.userId, MessageTitle = item.nickname, Headimage = dataInfos.getinstance().getUserHeadImage(item.userId) });
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ObservableCollection<MessageListItem> members
        {
            get => _members; set => _members = value; }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Uses the room last given to initData, so that call must come first.
            Global.getinstance().Xmpp.joinGroup(roominfo.jid, roominfo.name);
        }
    }
}

/*
 * Lets the user tick people in a department tree, either to create a new group or to replace an
 * existing room's members. init hooks the window to events on Global and dataInfos, moves the
 * shared tree nodes from the groupTreeInfo singleton into the tree view and ticks the room's
 * current members. Typing in the search box asks dataInfos for a search, and the result scrolls to
 * the first matching person. OK collects the ticked people and sends either a create or an update,
 * and the completion event then closes the window or shows the message. groupTreeInfo builds the
 * tree once per process from the friend list: departments nest by Syscode prefix, and people sit
 * under every department listed in their Orgid, with each person's copies registered together
 * under one jid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using DRALEDEX.commcs;
using DRALEDEX.dataPro;
using DRALEDEX.imbo;
using MahApps.Metro.Controls;
using comm = DRALEDEX.comm;
using System.Windows.Threading;
using DRALEDEX.comm;
using System.Collections.ObjectModel;

namespace DRALEDEX.imcontrol
{
    /// <summary>
    /// groupCreateUpdate.xaml 的交互逻辑
    /// </summary>
    public partial class groupCreateUpdate : Window
    {
        /// <summary>
        /// Set this through Roominfo before calling init(). When it is null, OK creates a new
        /// group. Otherwise init() fills the form and ticks the members from it, and OK updates the
        /// room's members.
        /// </summary>
        private Roomfile _roominfo = null;
     
        public groupCreateUpdate()
        {
            InitializeComponent();
        }

        private void Window_Initialized(object sender, EventArgs e)
        {

        }
        public void init()
        {
            // Call once per window, after Roominfo is set. Each call adds another handler, and
            // Window_Closing removes only one.
            Global.getinstance().ongroupCreateOrUpdateOver += GroupCreateUpdate_ongroupCreateOrUpdateOver;
            dataInfos.getinstance().onsearchover += GroupCreateUpdate_onsearchover;
            treeorgs.Items.Clear();
            // These are the singleton's own TreeViewItems, not copies. A WPF element can have only
            // one logical parent, so they must be detached again in Window_Closing before another
            // window can take them.
            List<TreeViewItem> _lsttree = groupTreeInfo.getinstance(this.Resources["grouptreeItems"]).LstTreeNode;
            for (int i = 0; i < _lsttree.Count; i++)
            {
                treeorgs.Items.Add(_lsttree[i]);
            }
            if (_roominfo != null)
            {
                // Member userIds are looked up as jids in Dijid, and any id with no node in the
                // tree is skipped without a message.
                ObservableCollection<DataOfRoomMemberfile> _members = _roominfo.members;
                for (int i = 0; i < _members.Count; i++)
                {
                    groupTreeInfo.getinstance().setChecked(_members[i].userId);
                }
                txtName.Text = _roominfo.name;
                txtContext.Text = _roominfo.desc;
            }
        }
        public Roomfile Roominfo
        {
            get { return _roominfo; }
            set { _roominfo = value; }
        }
        private void GroupCreateUpdate_onsearchover(List<MessageListItemFile> _lstmsg)
        {
            // The MahApps Invoke extension runs the body on this window's dispatcher, so the tree
            // can be touched whichever thread raised the event.
            this.Invoke(() =>
            {
                if (_lstmsg.Count > 0)
                {
                    // This takes the first non-empty Jid. For Jids "", null, "a": the loop reads
                    // index 1 (null), then index 2 ("a"), and stops with _jid = "a".
                    string _jid = _lstmsg[0].Jid;
                    int i = 1;
                    while (string.IsNullOrEmpty(_jid) && i < _lstmsg.Count)
                    {
                        _jid = _lstmsg[i].Jid;
                        i++;
                    }
                    if (!string.IsNullOrEmpty(_jid))
                    {
                        if (groupTreeInfo.getinstance().Dijid.ContainsKey(_jid))
                        {
                            try
                            {
                                // Scrolls to the first node registered for the jid, and any
                                // exception from bringing it into view is ignored.
                                groupTreeInfo.getinstance().Dijid[_jid][0].Node.BringIntoView();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            });
        }


        private void txtsearch_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void txtsearch_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        private void txtsearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            string _search = txtsearch.Text;
            // Clearing the box starts no search, so the tree keeps its last scroll position.
            if (!string.IsNullOrEmpty(_search))
            {
                dataInfos.getinstance().getSearch(_search);
            }
        }

        private void txtsearch_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void btncancel_Click(object sender, RoutedEventArgs e)
        { 
            this.Close();
        }

        private void btnok_Click(object sender, RoutedEventArgs e)
        {
            List<leapuser> _selectUsers = groupTreeInfo.getinstance().getCheckedData();
            string groupName = txtName.Text;
            string groupContext = txtContext.Text;
            // The group needs at least two ticked people plus a non-empty name and description.
            // Otherwise, for example with one person ticked, the click does nothing and shows no
            // message.
            if (_selectUsers.Count >= 2 && !string.IsNullOrEmpty(groupName) && !string.IsNullOrEmpty(groupContext))
            {
                if (_roominfo == null)
                {
                    // The new room is not kept in _roominfo, so OK after a failed create tries again.
                    Roomfile _newroom = new Roomfile();
                    _newroom.name = groupName;
                    _newroom.desc = groupContext;
                    _newroom.members = new ObservableCollection<DataOfRoomMemberfile>();
                    for (int i = 0; i < _selectUsers.Count; i++)
                    {
                        DataOfRoomMemberfile _m = new DataOfRoomMemberfile();
                        // Member userId comes from the person's Jid and nickname from Name, the
                        // same Jid key that init later uses to tick members.
                        _m.userId = _selectUsers[i].Jid;
                        _m.nickname = _selectUsers[i].Name;
                        _newroom.members.Add(_m);
                    }
                    Global.getinstance().CreateGroup(_newroom);
                }
                else
                {
                    // An existing room gets the ticked people as its members.
                    List<string> _members = _selectUsers.Select(u => u.Jid).ToList();
                    // The update sends the room id with the full list of ticked jids, and Global's
                    // UpdateGroupComplete is attached to the returned client.
                    HttpClient _client = Global.getinstance().UpdateCreateGroup(_roominfo.id, _members);
                    _client.UploadDataCompleted += Global.getinstance().UpdateGroupComplete;
                }
            }
        }

        private void GroupCreateUpdate_ongroupCreateOrUpdateOver(bool success, string _msg)
        {
            // Raised on a web client's thread.
            this.Invoke(() =>
            {
                // On success, Close runs Window_Closing, which unhooks the events. On failure, the
                // message box is owned by this window and the form stays filled in for another
                // try.
                if (success) this.Close();
                else MessageBox.Show(this, _msg);
            });
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Without unsubscribing, the long-lived singletons would keep this closed window and
            // keep calling its handlers.
            dataInfos.getinstance().onsearchover -= GroupCreateUpdate_onsearchover;
            Global.getinstance().ongroupCreateOrUpdateOver -= GroupCreateUpdate_ongroupCreateOrUpdateOver;
            // Detaches the shared nodes so the next window's init can add them to its own tree
            // view.
            treeorgs.Items.Clear();
        }
    }

    /// <summary>
    /// Process-wide singleton holding the department tree. It is built once from dataInfos' friend
    /// list. It is shared by every groupCreateUpdate window; each window's init clears the ticks
    /// that an earlier window left.
    /// </summary>
    public class groupTreeInfo
    {
        /// <summary>
        /// Set when the tree is first built, so later init calls only clear ticks and never rebuild
        /// the tree, even if the friend list changes.
        /// </summary>
        private bool _initover = false;
        private object _styleItem = null;
        /// <summary>
        /// Maps each jid to every node of that person, since one person can appear under several
        /// departments.
        /// </summary>
        private Dictionary<string, List<groupTreeViewItem>> _dijid = new Dictionary<string, List<groupTreeViewItem>>();
        /// <summary>
        /// Holds only the top-level department nodes; nested departments and people hang under
        /// them.
        /// </summary>
        private List<TreeViewItem> _lstTreeNode = new List<TreeViewItem>();
        /// <summary>
        /// Creates the instance without building the tree.
        /// </summary>
        public static groupTreeInfo getinstance()
        {
            if (_instance == null)
            {
                _instance = new groupTreeInfo();
            }
            return _instance;
        }
        /// <summary>
        /// The tree is only built when this overload creates the instance; a later call clears the
        /// ticks. If the parameterless getinstance runs first, the instance stays empty and the
        /// style is never set.
        /// </summary>
        public static groupTreeInfo getinstance(object _resourcenode)
        {
            if (_instance == null)
            {
                _instance = new groupTreeInfo();
                _instance.StyleItem = _resourcenode;
                _instance.init();
            }
            else _instance.init();
            return _instance;
        }
        /// <summary>
        /// Builds the tree on the first call and only resets ticks on later calls.
        /// </summary>
        private void init()
        {
            if (_initover)
            {
                for (int i = 0; i < _lstTreeNode.Count; i++)
                {
                    ((groupTreeViewItem)_lstTreeNode[i].Header).IsSelected = true;
                    ((groupTreeViewItem)_lstTreeNode[i].Header).IsSelected = false;
                }
            }
            else
            {
                _initover = true;
                // checkfriend runs before Lstfriend is read.
                dataInfos.getinstance().checkfriend();
                List<leapuser> _lstallinfo = dataInfos.getinstance().Lstfriend;
                List<leapuser> _rootid = new List<leapuser>();
                Dictionary<string, List<leapuser>> _orgidUserid = new Dictionary<string, List<leapuser>>();
                Dictionary<string, string> _userid = new Dictionary<string, string>();
                for (int i = 0; i < _lstallinfo.Count; i++)
                {
                    // An entry with a Syscode but no Userid and no Orgid is treated as a
                    // department.
                    if ((string.IsNullOrEmpty(_lstallinfo[i].Userid) && string.IsNullOrEmpty(_lstallinfo[i].Orgid) && !string.IsNullOrEmpty(_lstallinfo[i].Syscode)))
                        _rootid.Add(_lstallinfo[i]);
                    else
                    {
                        string _orgids = _lstallinfo[i].Orgid;
                        string _userId = _lstallinfo[i].Userid;
                        // A person needs both Orgid and Userid. Only the first entry for a Userid
                        // is kept, and later duplicates are skipped.
                        if (!string.IsNullOrEmpty(_orgids) && !string.IsNullOrEmpty(_userId) && !_userid.ContainsKey(_userId))
                        {
                            _userid.Add(_userId, "");//令部门与人员进行简易关联
                            // Orgid is a comma list with empty parts dropped. "12,,34" gives
                            // ["12","34"], so the person is listed under both departments 12 and
                            // 34.
                            string[] _lstids = _orgids.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                            for (int j = 0; j < _lstids.Length; j++)
                            {
                                if (_orgidUserid.ContainsKey(_lstids[j]))
                                {
                                    _orgidUserid[_lstids[j]].Add(_lstallinfo[i]);
                                }
                                else
                                {
                                    List<leapuser> _newUserlst = new List<leapuser>();
                                    _newUserlst.Add(_lstallinfo[i]);
                                    _orgidUserid.Add(_lstids[j], _newUserlst);
                                }
                            }
                        }
                    }
                }
                // Swap sort of departments in ascending order by Syscode read as a decimal, so a
                // non-numeric code makes decimal.Parse throw. For "001", "001001", "002" the
                // values are 1, 1001 and 2, giving the order "001", "002", "001001".
                for (int i = 0; i < _rootid.Count; i++)
                {
                    for (int j = i + 1; j < _rootid.Count; j++)
                    {
                        if (decimal.Parse(_rootid[i].Syscode) > decimal.Parse(_rootid[j].Syscode))
                        {
                            leapuser _temp = _rootid[i];
                            _rootid[i] = _rootid[j];
                            _rootid[j] = _temp;
                        }
                    }
                }
                _lstTreeNode = new List<TreeViewItem>();
                _dijid = new Dictionary<string, List<groupTreeViewItem>>();
                // A null parent builds the top level, which is made of departments whose Syscode
                // length equals that of the first sorted entry.
                createitem(null, _rootid, _orgidUserid);
                // After building, the top-level departments are sorted again in ascending order by
                // Orderid, read as a decimal.
                for (int i = 0; i < _lstTreeNode.Count; i++)
                {
                    for (int j = i + 1; j < _lstTreeNode.Count; j++)
                    {
                        if (decimal.Parse(((leapuser)_lstTreeNode[i].Tag).Orderid) > decimal.Parse(((leapuser)_lstTreeNode[j].Tag).Orderid))
                        {
                            TreeViewItem _temp = _lstTreeNode[i];
                            _lstTreeNode[i] = _lstTreeNode[j];
                            _lstTreeNode[j] = _temp;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Does nothing for an empty or unknown jid, and ticks only the first copy of the person.
        /// </summary>
        public void setChecked(string _jid)
        {
            if (string.IsNullOrEmpty(_jid) == false && _dijid.ContainsKey(_jid))
            {
                if (_dijid[_jid].Count > 0)
                {
                    _dijid[_jid][0].IsSelected = true;
                }
            }
        }
        /// <summary>
        /// A person counts as chosen if any of their copies is ticked, and appears once, using the
        /// first copy's Tag. The order follows the dictionary's key order, and people with no Jid
        /// are never in _dijid, so they never appear.
        /// </summary>
        public List<leapuser> getCheckedData()
        {
            List<leapuser> _lst = new List<leapuser>();
            foreach (string _sjid in _dijid.Keys)
            {
                List<groupTreeViewItem> _groupitem = _dijid[_sjid];
                bool _issel = false;
                for (int i = 0; i < _groupitem.Count; i++)
                {
                    if (_groupitem[i].IsSelected)
                    {
                        _issel = true;
                        break;
                    }
                }
                if (_issel == true)
                    _lst.Add(_groupitem[0].Node.Tag as leapuser);
            }
            return _lst;
        }
        /// <summary>
        /// 工号对应的节点
        /// </summary>
        public Dictionary<string, List<groupTreeViewItem>> Dijid
        {
            get { return _dijid; }
            set { _dijid = value; }
        }
        public List<TreeViewItem> LstTreeNode
        {
            get { return _lstTreeNode; }
            set { _lstTreeNode = value; }
        }
        public object StyleItem
        {
            get { return _styleItem; }
            set { _styleItem = value; }
        }
        /// <summary>
        /// Nested departments use a Syscode exactly three characters longer than the parent's that
        /// starts with the parent's code. A parent "001" takes "001002" but neither "002003" nor
        /// "001002003".
        /// </summary>
        private void createitem(TreeViewItem _preitem, List<leapuser> _lstall, Dictionary<string, List<leapuser>> _iduser)
        {
            if (_preitem == null)
            {
                if (_lstall == null || _lstall.Count == 0)
                {
                    return;
                }
                // The top-level length comes from the first entry, which is the smallest code
                // after the sort. With "001", "002", "001001" the length is 3, so "001" and "002"
                // become roots.
                int _lstlength = _lstall[0].Syscode.Length;
                for (int j = 0; j < _lstall.Count; j++)
                {
                    if (_lstall[j].Syscode.Length == _lstlength)
                    {
                        TreeViewItem _item = new TreeViewItem();
                        groupTreeViewItem _viewitem = new groupTreeViewItem();
                        // Only top-level department headers have Isuser collapsed.
                        _viewitem.Isuser = System.Windows.Visibility.Collapsed;
                        _viewitem.Titlename = _lstall[j].Cnname;
                        _viewitem.Headimage = dataInfos.getinstance()._commgroupheadimage.ImageSource;
                        _viewitem.Node = _item;
                        _item.Header = _viewitem;
                        _item.Tag = _lstall[j];

                        // People are matched to a department by comparing its Id with the org ids
                        // taken from each person's Orgid.
                        if (_iduser.ContainsKey(_lstall[j].Id))
                        {
                            List<leapuser> _thisgrouplst = _iduser[_lstall[j].Id];
                            for (int k = 0; k < _thisgrouplst.Count; k++)
                            {
                                TreeViewItem _userviewitem = new TreeViewItem();
                                groupTreeViewItem _userviewitemcom = new groupTreeViewItem();
                                _userviewitemcom.Titlename = _thisgrouplst[k].Name;
                                _userviewitemcom.Headimage = dataInfos.getinstance().getUserHeadImage(_thisgrouplst[k].Jid).ImageSource;
                                _userviewitemcom.Node = _userviewitem;
                                _userviewitem.Tag = _thisgrouplst[k];
                                _userviewitem.Header = _userviewitemcom;
                                if (_styleItem != null)
                                {
                                    _userviewitem.SetValue(FrameworkElement.StyleProperty, _styleItem);
                                }
                                _item.Items.Add(_userviewitem);

                                if (!string.IsNullOrEmpty(_thisgrouplst[k].Jid))
                                {
                                    string _userjid = _thisgrouplst[k].Jid;
                                    // A repeated jid links the new copy both ways with every
                                    // earlier copy and then adds it, so each copy's Lstothers
                                    // holds all the others. A third copy links to two earlier
                                    // ones, and each of those gains it.
                                    if (_dijid.ContainsKey(_userjid))
                                    {
                                        for (int i = 0; i < _dijid[_userjid].Count; i++)
                                        {
                                            _dijid[_userjid][i].Lstothers.Add(_userviewitemcom);
                                            _userviewitemcom.Lstothers.Add(_dijid[_userjid][i]);
                                        }
                                        _dijid[_userjid].Add(_userviewitemcom);
                                    }
                                    else
                                    {
                                        List<groupTreeViewItem> _lstg = new List<groupTreeViewItem>();
                                        _lstg.Add(_userviewitemcom);
                                        _dijid.Add(_userjid, _lstg);
                                    }
                                }
                            }
                        }
           


                        // The subtree is filled before the department is added to the top-level
                        // list.
                        createitem(_item, _lstall, _iduser);
                        _lstTreeNode.Add(_item);
                    }
                }
            }
            else
            {
                int _lstlength = ((leapuser)_preitem.Tag).Syscode.Length + 3;
                for (int i = 0; i < _lstall.Count; i++)
                {
                    if (_lstall[i].Syscode.Length == _lstlength && _lstall[i].Syscode.StartsWith(((leapuser)_preitem.Tag).Syscode))
                    {
                        TreeViewItem _item = new TreeViewItem();
                        groupTreeViewItem _viewitem = new groupTreeViewItem();
                        _viewitem.Titlename = _lstall[i].Cnname;
                        _viewitem.Headimage =  dataInfos.getinstance()._commgroupheadimage.ImageSource;
                        _viewitem.Node = _item;
                        _item.Header = _viewitem;
                        _item.Tag = _lstall[i];
                        if (_styleItem != null)
                        {
                            _item.SetValue(FrameworkElement.StyleProperty, _styleItem);
                        }

                        // The people under a nested department are built the same way as at the
                        // top level, and their copies also go through the jid cross-linking below.
                        if (_iduser.ContainsKey(_lstall[i].Id))
                        {
                            List<leapuser> _thisgrouplst = _iduser[_lstall[i].Id];
                            for (int j = 0; j < _thisgrouplst.Count; j++)
                            {
                                TreeViewItem _userviewitem = new TreeViewItem();
                                groupTreeViewItem _userviewitemcom = new groupTreeViewItem();
                                _userviewitemcom.Titlename = _thisgrouplst[j].Name;
                                _userviewitemcom.Headimage = dataInfos.getinstance().getUserHeadImage(_thisgrouplst[j].Jid).ImageSource;
                                _userviewitemcom.Node = _userviewitem;
                                _userviewitem.Tag = _thisgrouplst[j];
                                _userviewitem.Header = _userviewitemcom;
                                if (_styleItem != null)
                                {
                                    _userviewitem.SetValue(FrameworkElement.StyleProperty, _styleItem);
                                }
                                _item.Items.Add(_userviewitem);

                                if (!string.IsNullOrEmpty(_thisgrouplst[j].Jid))
                                {
                                    string _userjid = _thisgrouplst[j].Jid;
                                    if (_dijid.ContainsKey(_userjid))
                                    {
                                        for(int _i=0;_i<_dijid[_userjid].Count;_i++)
                                        {
                                            _dijid[_userjid][_i].Lstothers.Add(_userviewitemcom);
                                            _userviewitemcom.Lstothers.Add(_dijid[_userjid][_i]);
                                        }
                                        _dijid[_userjid].Add(_userviewitemcom);
                                    }
                                    else
                                    {
                                        List<groupTreeViewItem> _lstg = new List<groupTreeViewItem>();
                                        _lstg.Add(_userviewitemcom);
                                        _dijid.Add(_userjid, _lstg);
                                    }
                                }
                            }
                        }

   
                        // Children are built before this department is added to its parent.
                        createitem(_item, _lstall, _iduser);
                        _preitem.Items.Add(_item);
                    }
                }
            }
        }
        /// <summary>
        /// The single shared instance, created by whichever getinstance overload runs first.
        /// </summary>
        private static groupTreeInfo _instance = null;
    }
}

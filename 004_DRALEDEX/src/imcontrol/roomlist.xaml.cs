/*
 * Group (room) list control that exposes two collections of list items: all rooms and the rooms
 * the current user belongs to. initData fills both from the shared dataInfos singleton. For each
 * room it copies the id, name and jid and looks up a head image by jid, and a flag stops repeated
 * calls from adding duplicates. The control is its own data context, so its XAML binds to
 * MyGroupList and AllGroupList. Double-clicking an item in Lb_GroupList raises onimrequired with
 * the selected item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DRALEDEX.imcontrol
{
    /// <summary>
    /// roomList.xaml 的交互逻辑
    /// </summary>
    public partial class roomList : UserControl, INotifyPropertyChanged
    {

        private Boolean _initflag = false;

        ObservableCollection<imbo.MessageListItem> myGroupList = new ObservableCollection<imbo.MessageListItem>();

        ObservableCollection<imbo.MessageListItem> allGroupList = new ObservableCollection<imbo.MessageListItem>();

        public roomList()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        public void initData()
        {
            // Guard against a second call: the collections are never cleared, so running the loops
            // again would append every room a second time.
            if (_initflag) return;
            List<imbo.Roomfile> grouplst = dataPro.dataInfos.getinstance().getroominfo();
            for (var i = 0; i < grouplst.Count; i++)
            {
                imbo.MessageListItem _muser = new imbo.MessageListItem
                {
                    Id = grouplst[i].id,
                    MessageTitle = grouplst[i].name,
                    Jid = grouplst[i].jid,
                    Headimage = dataPro.dataInfos.getinstance().getUserHeadImage(grouplst[i].jid)

                };
                allGroupList.Add(_muser);
            }
            // The user's own rooms are mapped the same way into myGroupList, as item objects
            // separate from those in allGroupList.
            List<imbo.Roomfile> mygrouplist = dataPro.dataInfos.getinstance().getmyroominfo();
            for (var i = 0; i < mygrouplist.Count; i++)
            {
                imbo.MessageListItem _muser = new imbo.MessageListItem
                {
                    Id = mygrouplist[i].id,
                    MessageTitle = mygrouplist[i].name,
                    Jid = mygrouplist[i].jid,
                    Headimage = dataPro.dataInfos.getinstance().getUserHeadImage(mygrouplist[i].jid)

                };
                myGroupList.Add(_muser);
            }
            _initflag = true;
        }

        private void Lb_GroupList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        public ObservableCollection<imbo.MessageListItem> MyGroupList { get => myGroupList; set => myGroupList = value; }
        public ObservableCollection<imbo.MessageListItem> AllGroupList { get => allGroupList; set => allGroupList = value; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName]String propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public delegate void imrequired(imbo.MessageListItem _muser);
        public event imrequired onimrequired;

        private void Lb_GroupList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a selection that is a MessageListItem is handled; with nothing selected the
            // double-click is ignored and subscribers are not notified.
            var cur = Lb_GroupList.SelectedItem as imbo.MessageListItem;
            if (cur != null)
            {
                this.onimrequired?.Invoke(cur);
            }
        }

        private void Lb_AllGroupList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
    }
}

/*
 * Friend list control that builds its items from the friend list held by the dataInfos singleton
 * the first time it is loaded. Each friend with a user id becomes a MessageListItem with name,
 * organisation info, head image, id and jid. These items go into FriendList, which the XAML binds
 * to through the control's self data context. OnListViewItemClick raises onimrequired with the
 * selected item, first registering the user to obtain a jid when the item lacks one.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DRALEDEX.imcontrol
{
    /// <summary>
    /// userList.xaml 的交互逻辑
    /// </summary>
    public partial class userList : UserControl, INotifyPropertyChanged
    {
        ObservableCollection<imbo.MessageListItem> _friendList = new ObservableCollection<imbo.MessageListItem>();
        public userList()
        {
            InitializeComponent();
            this.DataContext = this;

        }

        private bool _initdata = false;
        private void initData()
        {
            // Loaded can fire again when the control is re-added to the visual tree, so this flag
            // stops the friends from being appended twice.
            if (_initdata) return;
            for (var i = 0; i < dataPro.dataInfos.getinstance().Lstfriend.Count; i++)
            {
                imbo.leapuser _tuser = dataPro.dataInfos.getinstance().Lstfriend[i];
                // Friends with a null or empty Userid are skipped and never appear in the list.
                if (!string.IsNullOrEmpty(_tuser.Userid))
                {
                    _friendList.Add(new imbo.MessageListItem
                    {
                        MessageTitle = _tuser.Name,
                        MessageItemType = imbo.ItemType.User,
                        MessageItemContent = dataPro.dataInfos.getinstance().getorginfo(_tuser.Orgid),
                        Headimage = dataPro.dataInfos.getinstance().getUserHeadImage(_tuser.Jid),
                        Id = _tuser.Id,
                        Jid=_tuser.Jid,
                    });
                }
            }
            _initdata = true;

        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            initData();
        }

        public delegate void imrequired(imbo.MessageListItem _muser);
        public event imrequired onimrequired;
        private void OnListViewItemClick(object sender, MouseButtonEventArgs e)
        {
            imbo.MessageListItem cur = Lb_FriendList.SelectedItem as imbo.MessageListItem;
            if (cur !=null)
            {
                // The registration result is written back to the item so later clicks reuse the
                // jid; on failure no event is raised.
                if(string.IsNullOrEmpty(cur.Jid))
                {
                    var pr=dataPro.dataInfos.getinstance().registuser(cur.Id);
                    if(pr.Successflag)
                    {
                        cur.Jid = pr.Result;
                        this.onimrequired?.Invoke(cur);
                    }
                }
                else
                {
                    this.onimrequired?.Invoke(cur);
                }
            }

        }

        public ObservableCollection<imbo.MessageListItem> FriendList { get => _friendList; set => _friendList = value; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

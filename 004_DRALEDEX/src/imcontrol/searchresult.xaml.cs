/*
 * Search result list control whose items are bound from its own searchmessageList property.
 * addSearchData replaces the list's contents with a supplied list. Selected and a double-click on
 * Lb_search both take the selected item and raise onimrequired with it. If the item has no jid, it
 * is first registered through the dataInfos singleton.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Input;

namespace DRALEDEX.imcontrol
{
    public partial class searchresult : UserControl, INotifyPropertyChanged
    {


        ObservableCollection<imbo.MessageListItem> _searchmessageList = new ObservableCollection<imbo.MessageListItem>();

        public searchresult()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        public void addSearchData(ObservableCollection<imbo.MessageListItem> _lst)
        {
            // Clearing and refilling the same collection instance, rather than replacing it, lets
            // existing bindings see the change through collection notifications. The items are the
            // same objects as in the caller's list.
            _searchmessageList.Clear();
            for (var i = 0; i < _lst.Count; i++)
            {
                _searchmessageList.Add(_lst[i]);
            }
        }

        public ObservableCollection<imbo.MessageListItem> searchmessageList { get => _searchmessageList; set => _searchmessageList = value; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Lb_search_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {


        }

        public void Selected()
        {
            imbo.MessageListItem cur = Lb_search.SelectedItem as imbo.MessageListItem;
            if (cur != null)
            {
                // An item without a jid gets one from registuser by its Id. The jid is stored on
                // the item, so a later selection skips registration, and if registration fails no
                // event is raised.
                if (string.IsNullOrEmpty(cur.Jid))
                {

                    var pr = dataPro.dataInfos.getinstance().registuser(cur.Id);
                    if (pr.Successflag)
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

        public delegate void imrequired(imbo.MessageListItem _muser);
        public event imrequired onimrequired;

        private void Lb_search_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Same flow as Selected, triggered by a double-click on the list instead of by a
            // caller.
            imbo.MessageListItem cur = Lb_search.SelectedItem as imbo.MessageListItem;
            if (cur != null)
            {
                if (string.IsNullOrEmpty(cur.Jid))
                {
                    var pr= dataPro.dataInfos.getinstance().registuser(cur.Id);
                    if (pr.Successflag)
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
    }
}

/*
 * Keeps a tree node's header model (image, title, selection, visibility) observable through
 * INotifyPropertyChanged, and keeps check states consistent across a WPF tree. The model sits as
 * the Header of a TreeViewItem, and Node links it back to that item. Each IsSelected assignment
 * raises a change notification, then cascades: linked peers in Lstothers copy the value, child
 * headers follow, and the parent header updates. UpdateCheck is turned off around indirect
 * assignments so a changed node skips its own peer and child cascade. Parent updates still run, so
 * changes keep moving up the tree.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DRALEDEX.comm
{
    /// <summary>
    /// 部门树型视图
    /// </summary>
    public class groupTreeViewItem: INotifyPropertyChanged
    {
        #region
        /// <summary>
        /// Copies the event into a local first, so a handler removed between the null check and the
        /// call cannot cause a null invocation.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        //实现了一个事件
        public event PropertyChangedEventHandler PropertyChanged;
        public virtual ImageSource Headimage
        {
            get => _headimage;
            set
            {
                _headimage = value;
                OnPropertyChanged("Headimage");
            }
        }

        private ImageSource _headimage = null;
        public virtual string Titlename
        {
            get { return _titlename; }
            set
            {
                _titlename = value;
                OnPropertyChanged("Titlename");
            }
        }

        private string _titlename;
        private bool _isSelected = false;
        public virtual bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            // There is no equality check, so assigning the current value still notifies and
            // cascades again.
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
                UpdateChecked();
            }
        }
        private Visibility _isuser = Visibility.Visible;
        public virtual Visibility Isuser
        {
            get
            {
                return _isuser;
            }
            set
            {
                _isuser = value;
                OnPropertyChanged("Isuser");
            }
        }
        /// <summary>
        /// When false, the next IsSelected change skips the peer and child sync but still updates
        /// the parent; callers set it false, assign, then set it back to true.
        /// </summary>
        private bool _updateCheck = true;
        private TreeViewItem _node = null;
        /// <summary>
        /// Peer models that mirror this one's selection.
        /// </summary>
        private List<groupTreeViewItem> _lstothers = new List<groupTreeViewItem>();
        public TreeViewItem Node
        {
            get => _node;
            set => _node = value;
        }
        public bool UpdateCheck
        {
            get => _updateCheck;
            set => _updateCheck = value;
        }
        public List<groupTreeViewItem> Lstothers
        {
            get => _lstothers;
            set => _lstothers = value;
        }

        #endregion

        /// <summary>
        /// 更新状态
        /// </summary>
        private void UpdateChecked()
        {
            // Without a linked TreeViewItem the model changes alone and nothing cascades.
            if (_node != null)
            {
                if (_updateCheck)
                {
                    for (int i = 0; i < _lstothers.Count; i++)
                    {
                        if (_lstothers[i].IsSelected != _isSelected)
                        {
                            // Peers are switched with their own cascade off, so they do not loop
                            // back or push to their children, though each still updates its
                            // parent.
                            _lstothers[i].UpdateCheck = false;
                            _lstothers[i].IsSelected = _isSelected;
                            _lstothers[i].UpdateCheck = true;

                        }
                    }
                    // Each child is cast to TreeViewItem with a groupTreeViewItem Header, so any
                    // other item type throws InvalidCastException.
                    if (_node.Items != null && _node.Items.Count > 0)
                    {
                        //判断选择状态
                        if (_isSelected)
                        {
                            // Children are set with UpdateCheck left on, so selection spreads
                            // recursively through every descendant, even ones already selected.
                            for (int i = 0; i < _node.Items.Count; i++)
                            {
                                ((groupTreeViewItem)((TreeViewItem)_node.Items[i]).Header).IsSelected = true;
                            }
                        }
                        else
                        {
                            // Children are cleared only when every one is selected. Example:
                            // parent P has children A and B, and only A is selected; unchecking P
                            // leaves A checked.
                            bool isok = true;
                            for (int i = 0; i < _node.Items.Count; i++)
                            {
                                //判断当前项是否选择
                                if (!((groupTreeViewItem)((TreeViewItem)_node.Items[i]).Header).IsSelected)
                                {
                                    isok = false;
                                    break;
                                }
                            }
                            if (isok)
                            {
                                for (int i = 0; i < _node.Items.Count; i++)
                                {
                                    ((groupTreeViewItem)((TreeViewItem)_node.Items[i]).Header).IsSelected = false;
                                }
                            }
                        }
                    }


                }
                // This runs even when UpdateCheck is false, which lets a change climb past several
                // ancestors.
                if (_node.Parent != null && _node.Parent is TreeViewItem)
                {
                    TreeViewItem tree = _node.Parent as TreeViewItem;
                    //判断全选
                    if (_isSelected)
                    {
                        bool isok = true;
                        for (int i = 0; i < tree.Items.Count; i++)
                        {
                            if (!((groupTreeViewItem)((TreeViewItem)tree.Items[i]).Header).IsSelected)
                            {
                                isok = false;
                                break;
                            }
                        }
                        // The parent becomes selected only when all its children are. Its cascade
                        // is suppressed, so it does not re-select children, but it does check its
                        // own parent.
                        if (isok && !((groupTreeViewItem)tree.Header).IsSelected)
                        {
                            ((groupTreeViewItem)tree.Header).UpdateCheck = false;
                            ((groupTreeViewItem)tree.Header).IsSelected = true;
                            ((groupTreeViewItem)tree.Header).UpdateCheck = true;

                        }

                    }
                    else
                    {
                        // One unselected child clears the parent. Example: P, A and B are all
                        // selected and A is unchecked; P is cleared without cascade, so B stays
                        // selected.
                        if (((groupTreeViewItem)tree.Header).IsSelected)
                        {
                            ((groupTreeViewItem)tree.Header).UpdateCheck = false;
                            ((groupTreeViewItem)tree.Header).IsSelected = false;
                            ((groupTreeViewItem)tree.Header).UpdateCheck = true;
                        }

                    }

                }
            }

        }
    }
}

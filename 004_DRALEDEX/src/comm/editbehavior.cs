/*
 * Adds an "@" mention picker to a RichTextBox. Typing "@" records the caret position, then builds
 * a popup that holds a styled ListBox and shows it beside the caret. Arrow keys move the list's
 * selection with wraparound. Enter or a double-click replaces the text from the recorded start up
 * to the caret with the chosen entry's title and a trailing space. The IsOpen dependency property
 * links the parts: its change handler builds a popup when set true without one, closes and
 * releases it when set false, and raises IsOpenChanged and PreviewIsOpenChanged. endIntellisense
 * is the shared teardown, reached after an insert, on lost focus, on main window closing and on
 * detach.
 */
using DRALEDEX.commcs;
using DRALEDEX.dataPro;
using DRALEDEX.imbo;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace DRALEDEX.comm
{
    /// <summary>
    /// One picker session exists at a time: startIntellisense sets _Child, _Panel and _container
    /// together, and endIntellisense clears them, with _insertStart marking where the replaced span
    /// begins.
    /// </summary>
    public class EditBehavior : Behavior<RichTextBox>
    {
        #region IsOpen
        /// <summary>
        /// Defaults to false, and every change goes through onIsOpenChanged, so setting it from a
        /// binding opens or closes the popup.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(EditBehavior),
                new UIPropertyMetadata(false, onIsOpenChanged, coerceValue));

        /// <summary>
        /// Passes every value through unchanged, so IsOpen is never adjusted.
        /// </summary>
        private static object coerceValue(DependencyObject element, object value)
        {
            return value;
        }
        private static void onIsOpenChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var instance = (EditBehavior)obj;
            // Repackages the property change as routed-event args tagged with IsOpenChangedEvent,
            // so the virtual handler and both CLR events get typed old and new values.
            var args1 = new RoutedPropertyChangedEventArgs<bool>(
                (bool)args.OldValue, (bool)args.NewValue, EditBehavior.IsOpenChangedEvent);
            instance.OnIsOpenChanged(args1);
        }
        #endregion

        Popup _container = null;
        protected Selector _Child = null;
        protected Panel _Panel = null;

        private TextPointer _insertStart = null;
        private TextPointer _insertEnd = null;
        private ObservableCollection<MessageListItem> _lsttemps = new ObservableCollection<MessageListItem>();
        
        #region Events 事件
        
        public static readonly RoutedEvent IsOpenChangedEvent =
         EventManager.RegisterRoutedEvent("IsOpenChanged", RoutingStrategy.Bubble,
             typeof(RoutedPropertyChangedEventHandler<bool>), typeof(EditBehavior));
        public static readonly RoutedEvent PreviewIsOpenChangedEvent =
            EventManager.RegisterRoutedEvent("PreviewIsOpenChanged", RoutingStrategy.Tunnel,
                typeof(RoutedPropertyChangedEventHandler<bool>), typeof(EditBehavior));
        #endregion
        #region Constructors 构造函数

        public EditBehavior()
        {
            _container =  null;
            _Child = null;
            _insertStart = null;
            _insertEnd = null;
        }
        #endregion
        #region Methods 方法

        /// <summary>
        /// CanOnOpen is true only while closed, so an open request is offered only when no picker
        /// is showing.
        /// </summary>
        protected virtual void OnOpen(object parameter)
        {
            IsOpen = true;
        }
        protected virtual bool CanOnOpen(object parameter)
        {
            return !IsOpen;
        }

        protected virtual void OnIsOpenChanged(RoutedPropertyChangedEventArgs<bool> args)
        {
            System.Diagnostics.Debug.WriteLine("---------------------");
            // The _container check tells apart the two ways IsOpen turns true. startIntellisense
            // creates _container before setting IsOpen, so this branch is skipped for it. An
            // outside set with no popup builds one here and marks the caret as both ends of the
            // span.
            if (args.NewValue && _container == null)
            {
                startIntellisense();
                _insertStart = this.AssociatedObject.CaretPosition;
                _insertEnd = this.AssociatedObject.CaretPosition;
                coreIntellisense();
            }
            // Closing relies on a popup being present: it is hidden first and then released.
            if (!args.NewValue)
            {
                _container.IsOpen = false;
                _container = null;
            }
            if (IsOpenChanged != null)
                IsOpenChanged(this, args);
            if (PreviewIsOpenChanged != null)
                PreviewIsOpenChanged(this, args);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // Preview events let the behavior see keys and typed text before the RichTextBox
            // handles them.
            this.AssociatedObject.PreviewKeyDown += associatedObject_KeyDown;
            this.AssociatedObject.PreviewKeyUp += associatedObject_PreviewKeyUp;
            this.AssociatedObject.LostFocus += associatedObject_LostFocus;
            this.AssociatedObject.PreviewTextInput += AssociatedObject_PreviewTextInput;
        }

        private void AssociatedObject_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // While a span is recorded, logs the run text just behind its start for debugging.
            if (_insertStart != null)
            {
                var t = _insertStart.GetNextContextPosition(LogicalDirection.Backward);
                Global.getinstance().DebuggerInfo(t.GetTextInRun(LogicalDirection.Backward));
            }
            // PreviewTextInput runs before the character enters the document, so the caret saved
            // here sits just before the "@". A further "@" while a list exists does not start a
            // second session.
            if ("@".Equals(e.Text) && _Child == null)
            {
                _insertStart = this.AssociatedObject.CaretPosition;
                Global.getinstance().DebuggerInfo("-------<<<<<<<<<<<<<<<<<<");
                var rec = _insertStart.GetCharacterRect(LogicalDirection.Backward);
                startIntellisense();
            }
        }

        private void topWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            endIntellisense();
        }
        private void associatedObject_LostFocus(object sender, RoutedEventArgs e)
        {
            // With no list, only the flag is reset. With a list, focus moving into the list keeps
            // the session alive, and focus going anywhere else ends it.
            if (_Child == null) { IsOpen = false; }
            else
            {
                if (_Child.IsFocused)
                    return;
                endIntellisense();
            }
        }
        private void associatedObject_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                if (_container != null && _Child != null)
                {
                    // Down wraps forward: from the last item or from no selection (-1) it goes to
                    // index 0. For example, with 3 items, index 1 becomes 2 and index 2 becomes 0.
                    if (_Child.SelectedIndex > -1 && _Child.SelectedIndex + 1 < _Child.Items.Count)
                    {
                        _Child.SelectedIndex++;
                    }
                    else
                    {
                        _Child.SelectedIndex = 0;
                    }
                }
            }


            if (e.Key == Key.Up)
            {
                if (_container != null && _Child != null)
                {

                    // Up wraps backward: from index 0 or from -1 it jumps to Count - 1, so with 3
                    // items and nothing selected the first Up picks index 2.
                    if (_Child.SelectedIndex > 0)
                    {
                        _Child.SelectedIndex--;
                    }
                    else
                    {
                        _Child.SelectedIndex = _Child.Items.Count - 1;
                    }
                }
            }
            if (e.Key == Key.Enter)
            {
                if (_container != null && _Child != null)
                {
                    // This Enter picks a name; the editor's KeyDown, which comes after, does not send.
                    UseEnter = true;
                    insertValue();
                }
            }
        }

        private void associatedObject_PreviewKeyUp(object sender, KeyEventArgs e)
        {

        }
        private void coreIntellisense()
        {
        }

        /// <summary>
        /// Subscribes to the main window's Closing so that shutting the window ends the session;
        /// endIntellisense removes this subscription again.
        /// </summary>
        private void startIntellisense()
        {
            Global.getinstance().mainwindows.Closing += topWindow_Closing;
            _Panel = new StackPanel();
            _Child = new ListBox();
            _Child.Width = _width;
            _Child.Height = _height;
            ResourceDictionary resources = new ResourceDictionary();
            // The ListBox and its items take their styles from the EditSearchListBox and
            // EditSearchListBoxItem entries of this dictionary.
            resources.Source = new Uri("pack://application:,,,/comm/editsearchListitem.xaml");
            _Child.PreviewMouseDoubleClick += (s_child, e_child) =>
            {
                insertValue();
            };

            _Child.Style = (Style)resources["EditSearchListBox"];
            _Child.ItemContainerStyle = (Style)resources["EditSearchListBoxItem"];

            _Panel.Children.Add(_Child);
            _container = new Popup();
            ((System.Windows.Markup.IAddChild)_container).AddChild(_Panel);
            // Custom placement hands positioning to placePopup, measured against the RichTextBox.
            _container.Placement = PlacementMode.Custom;
            _container.CustomPopupPlacementCallback = new CustomPopupPlacementCallback(placePopup);
            _container.PlacementTarget = this.AssociatedObject;

            // Each session starts with this single fixed entry, which has an empty Jid and the
            // common group head image. _lsttemps is cleared first so entries from an earlier
            // session do not remain.
            MessageListItem item = new MessageListItem() { MessageTitle = "所有人", Jid = "", Headimage = dataInfos.getinstance()._commgroupheadimage };
            _lsttemps.Clear();
            _lsttemps.Add(item);
            _Child.ItemsSource = _lsttemps;
            // IsOpen is set only after _container exists, so onIsOpenChanged does not build a
            // second popup. The guard skips the set when the session was opened through IsOpen.
            if (!IsOpen) this.IsOpen = true;
            _container.IsOpen = true;
        }

        /// <summary>
        /// Maps a user to a list entry: Jid and Name carry over, and the head image is looked up by
        /// Jid.
        /// </summary>
        private MessageListItem createItem(leapuser _user)
        {
            MessageListItem s_item = new MessageListItem();
            s_item.Jid = _user.Jid;
            s_item.MessageTitle = _user.Name;
            s_item.Headimage = dataInfos.getinstance().getUserHeadImage(_user.Jid);
            return s_item;
        }

        private void insertValue()
        {
            Global.getinstance().DebuggerInfo("-jkkkk");
            var t = _insertStart.GetNextContextPosition(LogicalDirection.Backward);
            Global.getinstance().DebuggerInfo(t.GetTextInRun(LogicalDirection.Backward));
            _insertEnd = this.AssociatedObject.CaretPosition;
            // The span runs from the recorded start, where the "@" was typed, up to the current
            // caret, and it is cleared before any name goes in.
            this.AssociatedObject.Selection.Select(_insertStart, _insertEnd);
            System.Diagnostics.Debug.WriteLine("this.AssociatedObject.Selection.Text:" + this.AssociatedObject.Selection.Text);

            this.AssociatedObject.Selection.Text = string.Empty;

            if (_Child.SelectedItem != null)
            {
                // When an entry is selected, a new Run holding its title plus a space is placed
                // one symbol forward of _insertStart, and the caret moves to its end. With no
                // selection the span is only cleared.
                Run r = new Run(string.Format("{0} ", ((MessageListItem)_Child.SelectedItem).MessageTitle), _insertStart.GetPositionAtOffset(1, LogicalDirection.Backward));
                this.AssociatedObject.CaretPosition = r.ContentEnd;
            }
            // Focus is returned to the editor, which matters after a double-click in the list, and
            // then the session is torn down.
            this.AssociatedObject.Focus();
            endIntellisense();
        }

        /// <summary>
        /// IsOpen is set false before _container is cleared because the change handler closes the
        /// popup through _container; reversing these steps would leave it nothing to close.
        /// </summary>
        private void endIntellisense()
        {
            _insertEnd = null;
            _insertStart = null;
            IsOpen = false;
            _Child = null;
            _Panel = null;
            _container = null;
            Global.getinstance().mainwindows.Closing -= topWindow_Closing;
        }

        protected override void OnDetaching()
        {
            // Removes the same four handlers OnAttached added, then ends any open session while
            // AssociatedObject is still set.
            this.AssociatedObject.PreviewKeyDown -= associatedObject_KeyDown;
            this.AssociatedObject.LostFocus -= associatedObject_LostFocus;
            this.AssociatedObject.PreviewKeyUp -= associatedObject_PreviewKeyUp;
            this.AssociatedObject.PreviewTextInput -= AssociatedObject_PreviewTextInput;

            endIntellisense();
            base.OnDetaching();
        }

        /// <summary>
        /// _height and _width size the ListBox, and _height also lifts the fallback placement above
        /// the target.
        /// </summary>
        double _height = 150;
        double _width = 150;

        //开始使用@进入集体发送
        private CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset)
        {

            // Both coordinates come from the caret's character rectangle, so the popup follows the
            // caret rather than the start of the span.
            var right = this.AssociatedObject.CaretPosition.GetCharacterRect(LogicalDirection.Forward).Right;
            var height = this.AssociatedObject.CaretPosition.GetCharacterRect(LogicalDirection.Forward).Bottom;

            var v_Left = new CustomPopupPlacement(new Point(right, -_height), PopupPrimaryAxis.Vertical);
            var h_Right = new CustomPopupPlacement(new Point(right, height), PopupPrimaryAxis.Horizontal);
            // WPF tries these in order: first below the caret at its right edge, then, if that
            // does not fit, _height above the target at the same x. For example, Right 40 and
            // Bottom 18 give (40, 18), then (40, -150).
            return new CustomPopupPlacement[] { h_Right, v_Left };
        }
        #endregion

        #region Properties 属性
        /// <summary>Set when an Enter has picked a name from the @ list, so the editor does not send on it.</summary>
        public bool UseEnter { get; set; }

        [CustomPropertyValueEditor(CustomPropertyValueEditor.PropertyBinding)]
        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }
        #endregion

        #region Events 事件

        /// <summary>
        /// Raised directly by OnIsOpenChanged on every IsOpen change, with the old and new values.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<bool> IsOpenChanged;
        public event RoutedPropertyChangedEventHandler<bool> PreviewIsOpenChanged;
        #endregion
    }
}

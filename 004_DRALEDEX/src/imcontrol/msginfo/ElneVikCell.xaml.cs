/*
 * Renders one chat message as a row in a WPF grid (gdchat): an avatar ellipse, a timestamp that is
 * hidden until hover, a bubble Border, and, for the user's own messages, a small badge showing
 * send state. The constructor reads the message to pick the side (sender id against the current
 * account) and group mode (jid longer than 20 characters). It then builds the elements and adds
 * them to gdchat, with the bubble added last. The bubble is left without content here, and
 * drawClip must be called with its size to cut it into a speech-bubble shape whose arrow points at
 * the avatar. Later state changes come through OnMsgRead, SetSended, SetFail and Resend, which
 * swap the badge's child and animate its brush. The bubble's context menu offers forwarding for
 * seven message types and, on the user's own recent messages, a recall item that a one-shot timer
 * removes.
 */
using DRALEDEX.commcs;
using DRALEDEX.dataPro;
using DRALEDEX.imbo;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;
using PathFigure = System.Windows.Media.PathFigure;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Window = System.Windows.Window;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Timers;

namespace DRALEDEX.imcontrol.msginfo
{
    /// <summary>
    /// ElneVikCell.xaml 的交互逻辑
    /// </summary>
    public partial class ElneVikCell : UserControl
    {

        // 自己发送的消息背景色
        private static string mineSendColor = "#8DE9DC";
        // 别人发送的消息背景色
        private static string friendSendColor = "#FFF";

        protected MediaView mediaView;
        protected PhotoView photoView;

        /// <summary>
        /// The message bubble. Its Background is a fresh SolidColorBrush set in the constructor,
        /// which the hover handlers animate. drawClip sets its size, Clip and Padding.
        /// </summary>
        public Border msgBorder;
        /// <summary>
        /// Badge beside the user's own messages. Its Child is swapped between lblMsgState and an
        /// alert icon, and its Background brush is animated to show the state colour.
        /// </summary>
        public Border stateBorder;
        public Ellipse imgHead;
        public GifImage gif;
        /// <summary>
        /// Shared text element for the badge, reused as stateBorder's child by OnMsgRead, SetSended
        /// and Resend.
        /// </summary>
        public Label lblMsgState;

        public Messageobject message;

        /// <summary>
        /// Starts with Width 0, so it is invisible. The hover handlers animate its width to 100 and
        /// back to 0.
        /// </summary>
        Label timeStamp = null;

        /// <summary>
        /// 用于UI显示 消息位于右侧 true 或 左侧 false
        /// </summary>
        public bool isRight
        {
            // Set once in the constructor. It selects colours, margins, the badge, hover handlers,
            // the arrow side in drawClip, and whether a recall item can be offered.
            get; set;
        }

        /// <summary>
        /// 判断是否为群组消息
        /// </summary>
        public bool isGroup
        {
            // Set in the constructor when the jid is longer than 20 characters. It turns on the
            // sender-name label and the avatar context menu.
            get; set;
        }

        /// <summary>
        /// The message must not be null despite the default, because its fields are read right
        /// away. Global's MyAccount must also be set before any cell is built.
        /// </summary>
        public ElneVikCell(Messageobject message = null)
        {
            InitializeComponent();


            // Forwards each mouse entry on the whole cell to Global.MouseEnters.
            MouseEnter += ElneVikCell_MouseEnter;
            // The bubble gets its own ContextMenu here because msgContextMenuQueue, called near
            // the end of the constructor, adds items straight into msgBorder.ContextMenu.
            msgBorder = new Border
            {
                Padding = new System.Windows.Thickness(0),
                ContextMenu = new ContextMenu()
            };
            stateBorder = new Border();
            lblMsgState = new Label();
            imgHead = new Ellipse();
            timeStamp = new Label();

            this.message = message;

            // The cell's own menu starts empty. msgContextMenuQueue sets it to null for message
            // types that get no menu.
            this.ContextMenu = new System.Windows.Controls.ContextMenu();

            // This single comparison decides the whole layout. A match with the current account
            // means right side, mint bubble, state badge and possible recall.
            isRight = (message.fromUserId == Global.getinstance().MyAccount.userId);
            // Example: a jid of 21 or more characters is treated as a group, and one of 20 or
            // fewer is not.
            isGroup = message.jid.Length > 20;

            // Ties the control's Uid to the message id.
            this.Uid = message.messageId;


            //HEADPIC start

            imgHead.Cursor = System.Windows.Input.Cursors.Hand;
            imgHead.Margin = new Thickness(5, 5, 5, 5);
            imgHead.Margin = new Thickness(2, 25, 0, 0);
            imgHead.Name = "imgHead";
            imgHead.Width = 30;
            imgHead.Height = 30;
            // Carries the sender id on the avatar element.
            imgHead.Tag = this.message.fromUserId;

            timeStamp.Height = 15;
            // Zero width keeps the timestamp hidden until a hover handler widens it.
            timeStamp.Width = 0;
            timeStamp.Name = "timeStamp";
            timeStamp.VerticalAlignment = VerticalAlignment.Bottom;
            // timeSend goes through Utils.StampToDatetime and is shown as year-month-day with a
            // 24-hour time to the second.
            timeStamp.Content = Utils.StampToDatetime(message.timeSend).ToString("yyyy-MM-dd HH:mm:ss");
            timeStamp.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CCC"));
            timeStamp.Padding = new Thickness(0);
            timeStamp.FontSize = 10;

            // An avatar lookup failure is logged and swallowed. The ellipse stays unfilled, and
            // construction carries on.
            try
            {
                imgHead.Fill = dataInfos.getinstance().getUserHeadImage(message.fromUserId);
            }
            catch (Exception e)
            {
                LogHelper.log.Error("非群组头像获取失败" + e.Message, e);
                Console.WriteLine("非群组头像获取失败" + e.Message);
            }
            imgHead.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            // Added first to gdchat. Grid children added later draw on top, and the bubble is
            // added last.
            gdchat.Children.Add(imgHead);
            //HEADPIC END

            msgBorder.Child = null;

            // drawClip also clamps to these minimums, so a bubble is never clipped smaller than 10
            // by 20.
            msgBorder.MinHeight = 20;
            msgBorder.MinWidth = 10;

            if (isRight)
            {
                this.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                imgHead.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;

                timeStamp.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                // The negative left margin pushes the timestamp out past the left edge of the
                // right-aligned row.
                timeStamp.Margin = new System.Windows.Thickness(-120, 0, 0, 0);

                msgBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(mineSendColor));
                // The 40-unit right margin clears the 30-wide avatar. The 30-unit top margin
                // leaves room above the bubble.
                msgBorder.Margin = new System.Windows.Thickness(0, 30, 40, 6);
                msgBorder.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                msgBorder.MouseEnter += chatHoverMe;
                msgBorder.MouseLeave += chatLeaveMe;

                stateBorder.Width = 25;
                stateBorder.Height = 15;
                // Only right-side cells get a badge brush. SetSended and OnMsgRead animate its
                // Color from whatever value it currently holds.
                stateBorder.Background = new SolidColorBrush();
                // The negative left margin shifts the badge 30 units outside the grid's left edge,
                // next to the bubble.
                stateBorder.Margin = new System.Windows.Thickness(-30, 25, 0, 0);
                stateBorder.CornerRadius = new System.Windows.CornerRadius(3);
                stateBorder.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                stateBorder.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                stateBorder.Padding = new System.Windows.Thickness(0);

                lblMsgState.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                lblMsgState.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                lblMsgState.Padding = new System.Windows.Thickness(0);
                lblMsgState.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                lblMsgState.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F5F5F5"));
                lblMsgState.FontSize = 10;
                // isSend == 1 takes precedence over messageState. Otherwise 0 means failed, 1
                // delivered and 2 read. Any other value leaves the badge empty. Going through
                // SetSended here also writes the sent flag back through message.UpdateIsSent.
                if (message.isSend == 1)// 已送达
                {
                    SetSended();
                }
                else
                {
                    if (message.messageState == 0)// 发送失败
                    {
                        SetFail();
                    }
                    else if (message.messageState == 1)// 已送达
                    {
                        SetSended();
                    }
                    else if (message.messageState == 2)// 已读
                    {
                        OnMsgRead();
                    }
                }

                gdchat.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                // The badge is added to the grid only for the user's own messages.
                gdchat.Children.Add(stateBorder);
            }
            else
            {
                timeStamp.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                // The negative right margin pushes the timestamp out past the right edge of the
                // left-aligned row.
                timeStamp.Margin = new Thickness(0, 20, -125, 0);

                this.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                imgHead.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

                gdchat.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

                msgBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(friendSendColor));
                // Mirror of the right-side layout: the 40-unit left margin clears the avatar.
                msgBorder.Margin = new System.Windows.Thickness(40, 30, 0, 6);
                msgBorder.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                msgBorder.MouseEnter += chatHoverF;
                msgBorder.MouseLeave += chatLeaveF;
            }

            gdchat.Children.Add(timeStamp);
            //设置名称
            if (isGroup)
            {
                //发送者不是自己的时候才显示昵称
                if (message.fromUserId != Global.getinstance().MyAccount.userId)
                {
                    // In groups, others' messages get the sender's name above the bubble.
                    Label name = new Label();
                    name.FontFamily = new System.Windows.Media.FontFamily("微软雅黑");
                    name.FontSize = 12;
                    name.Padding = new Thickness(0);
                    name.Height = 15;
                    name.Margin = new System.Windows.Thickness(40, 10, 40, 0);
                    name.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    name.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    // Raises the avatar from a top margin of 25 to 10 so it lines up with the name
                    // row.
                    imgHead.Margin = new System.Windows.Thickness(2, 10, 0, 0);
                    name.Content = message.fromUserName;
                    gdchat.Children.Add(name);
                }

                //添加用户头像的右键菜单
                if (!isRight)
                {
                    // The avatar menu exists only for other people's messages in groups. It is
                    // handed a dataOfUser built from the message's sender name and id.
                    imgHead.ContextMenu = new ContextMenu();
                    headContextMenuQueue(new dataOfUser() { nickname = message.fromUserName, userId = message.fromUserId });
                }
                else
                {
                    // The user's own avatar in a group has no menu.
                    imgHead.ContextMenu = null;
                }
            }
            if (isRight)
            {
                // Right-side bubbles get no border thickness, so only the clipped background
                // shows.
                msgBorder.BorderThickness = new System.Windows.Thickness(0);
                imgHead.MouseLeftButtonDown += (object s, MouseButtonEventArgs o) =>
                {
                };
            }
            else
            {
                imgHead.MouseLeftButtonDown += (object s, MouseButtonEventArgs o) =>
                {
                    
                };

            }
            #region  消息右键菜单
            //右键菜单


            msgContextMenuQueue(message.type);
            #endregion

            // Minimum size of the whole cell, whatever the content.
            this.MinWidth = 140;
            this.MinHeight = 50;
            // The bubble is added last, so it draws above the earlier grid children.
            gdchat.Children.Add(msgBorder);
        }
        private void ElneVikCell_MouseEnter(object sender, MouseEventArgs e)
        {
            Global.getinstance().MouseEnters();

        }

        // 自定义聊天框的气泡效果
        internal void drawClip(double height, double width, bool isPadding = false, double r = 8)
        {
            // Clamps to the bubble's minimums and then fixes the Border to exactly that size.
            // Example: drawClip(12, 5) gives a 10 by 20 bubble.
            height = height < msgBorder.MinHeight ? msgBorder.MinHeight : height;
            width = width < msgBorder.MinWidth ? msgBorder.MinWidth : width;
            msgBorder.Height = height;
            msgBorder.Width = width;
            // The arrow is 7 wide and its tip sits at y 13. borderPadding keeps the outline 1 unit
            // inside the Border's edge.
            double arrowWidth = 7;
            double arrowHeight = 13;
            double borderPadding = 1;

            PathGeometry pg = new PathGeometry();
            PathFigure pf = new PathFigure();

            if (isRight)
            {
                // Right-side outline, traced for width 100, height 40, r 8. Start at the arrow tip
                // (99,13), go to (93,9), arc to (85,1), along the top to (9,1), arc to (1,9), down
                // to (1,31), arc to (9,39), along the bottom to (85,39), arc to (93,31), then up
                // to (93,18). The fill closes back to the tip. With the default r, ls1 and ls2
                // both end at (93,9), so ls2 has zero length.
                LineSegment ls1 = new LineSegment(new Point(width - arrowWidth, arrowHeight - 4), true);
                LineSegment ls2 = new LineSegment(new Point(width - arrowWidth, r + borderPadding), true);
                LineSegment ls3 = new LineSegment(new Point(r + borderPadding, borderPadding), true);
                LineSegment ls4 = new LineSegment(new Point(borderPadding, height - r - borderPadding), true);
                LineSegment ls5 = new LineSegment(new Point(width - arrowWidth - r, height - borderPadding), true);
                LineSegment ls6 = new LineSegment(new Point(width - arrowWidth, arrowHeight + 5), true);

                // Each arc is a quarter corner of radius r. The small-arc flag is false, and the
                // sweep direction matches the order of the walk.
                ArcSegment arc1 = new ArcSegment(new Point(width - arrowWidth - r, borderPadding), new Size(r, r), 0, false, SweepDirection.Counterclockwise, true);
                ArcSegment arc2 = new ArcSegment(new Point(borderPadding, r + borderPadding), new Size(r, r), 0, false, SweepDirection.Counterclockwise, true);
                ArcSegment arc3 = new ArcSegment(new Point(r + borderPadding, height - borderPadding), new Size(r, r), 0, false, SweepDirection.Counterclockwise, true);
                ArcSegment arc4 = new ArcSegment(new Point(width - arrowWidth, height - r - borderPadding), new Size(r, r), 0, false, SweepDirection.Counterclockwise, true);
                pf.StartPoint = new Point(width - borderPadding, arrowHeight);
                pf.Segments.Add(ls1);
                pf.Segments.Add(ls2);
                pf.Segments.Add(arc1);
                pf.Segments.Add(ls3);
                pf.Segments.Add(arc2);
                pf.Segments.Add(ls4);
                pf.Segments.Add(arc3);
                pf.Segments.Add(ls5);
                pf.Segments.Add(arc4);
                pf.Segments.Add(ls6);
                // With isPadding, right padding equal to the arrow width keeps the content out of
                // the arrow strip.
                if (isPadding) msgBorder.Padding = new Thickness(0, 0, arrowWidth, 0);
            }
            else
            {
                // Mirror of the right-side path: each x becomes width minus x, the tip starts at
                // (1,13), and the arcs sweep clockwise.
                LineSegment ls1 = new LineSegment(new Point(arrowWidth, arrowHeight - 4), true);
                LineSegment ls2 = new LineSegment(new Point(arrowWidth, r + borderPadding), true);
                LineSegment ls3 = new LineSegment(new Point(width - r - borderPadding, borderPadding), true);
                LineSegment ls4 = new LineSegment(new Point(width - borderPadding, height - r - borderPadding), true);
                LineSegment ls5 = new LineSegment(new Point(arrowWidth + r, height - borderPadding), true);
                LineSegment ls6 = new LineSegment(new Point(arrowWidth, arrowHeight + 5), true);

                ArcSegment arc1 = new ArcSegment(new Point(arrowWidth + r, borderPadding), new Size(r, r), 0, false, SweepDirection.Clockwise, true);
                ArcSegment arc2 = new ArcSegment(new Point(width - borderPadding, r + borderPadding), new Size(r, r), 0, false, SweepDirection.Clockwise, true);
                ArcSegment arc3 = new ArcSegment(new Point(width - r - borderPadding, height - borderPadding), new Size(r, r), 0, false, SweepDirection.Clockwise, true);
                ArcSegment arc4 = new ArcSegment(new Point(arrowWidth, height - r - borderPadding), new Size(r, r), 0, false, SweepDirection.Clockwise, true);
                pf.StartPoint = new Point(borderPadding, arrowHeight);
                pf.Segments.Add(ls1);
                pf.Segments.Add(ls2);
                pf.Segments.Add(arc1);
                pf.Segments.Add(ls3);
                pf.Segments.Add(arc2);
                pf.Segments.Add(ls4);
                pf.Segments.Add(arc3);
                pf.Segments.Add(ls5);
                pf.Segments.Add(arc4);
                pf.Segments.Add(ls6);
                // With isPadding, the matching left padding keeps the content off the arrow strip.
                if (isPadding) msgBorder.Padding = new Thickness(arrowWidth, 0, 0, 0);
            }
            pg.Figures.Add(pf);
            // Anything outside the path, including the rectangular background, is cut off. This is
            // what gives the bubble its shape.
            msgBorder.Clip = pg;
        }
        /// <summary>
        /// 消息已读
        /// </summary>
        /// <param name="msg"></param>
        public void OnMsgRead(Messageobject msg=null)
        {
            // The msg argument is not used. The label text is set, the label goes into the badge,
            // and the badge brush fades to green over 0.3 s from its current colour.
            lblMsgState.Content = "已读";
            stateBorder.Child = lblMsgState;

            ColorAnimation colorAnimation = new ColorAnimation((Color)ColorConverter.ConvertFromString("#66BB6A"), new Duration(TimeSpan.FromSeconds(0.3)));
            // The null check means cells without a badge brush only get the text set.
            if (stateBorder.Background != null)
            {
                stateBorder.Background.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);
            }
        }
        public void SetSended()
        {
            // Logs the id, shows the delivered text, and fades the badge to blue over 0.3 s. It
            // then writes the current account id into the message and calls UpdateIsSent on it.
            LogHelper.log.Info("消息 "+message.messageId+" 为送达");
            lblMsgState.Content = "送达";
            stateBorder.Child = lblMsgState;

            ColorAnimation colorAnimation = new ColorAnimation((Color)ColorConverter.ConvertFromString("#1976D2"), new Duration(TimeSpan.FromSeconds(0.3)));
            stateBorder.Background.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);

            message.myUserId = Global.getinstance().MyAccount.userId;
            message.UpdateIsSent();
        }
        public void SetFail()
        {
            // Replaces the badge content with a red alert icon. Clicking the icon calls Resend.
            stateBorder.Child = null;
            PackIcon refreshIcon = new PackIcon();
            refreshIcon.Cursor = Cursors.Hand;
            refreshIcon.ToolTip = "点击重新发送";
            refreshIcon.Kind = PackIconKind.AlertCircle;
            refreshIcon.Foreground = new SolidColorBrush(Colors.Red);
            refreshIcon.MouseLeftButtonDown += Resend;
            stateBorder.Child = refreshIcon;
        }


        //remove up消息自己
        public void removeFromParent()
        {
            // If Parent is not a Panel, the as cast gives null and Remove throws. That exception,
            // like any other here, is caught and logged.
            try
            {
                var parent = this.Parent as Panel;
                parent.Children.Remove(this);
            }
            catch (Exception e)
            {
                LogHelper.log.Error("将消息从父容器中移除失败" + e.Message);
                Console.WriteLine("将消息从父容器中移除失败" + e.Message);
            }
        }

        private void chatHoverMe(object sender, MouseEventArgs e)
        {
            // Hover on the user's own message darkens the bubble from mint to #7BD9CB over 0.3 s
            // and widens the timestamp to 100 over 0.2 s. The leave handler below reverses both.
            ColorAnimation colorAnimation = new ColorAnimation((Color)ColorConverter.ConvertFromString(mineSendColor), (Color)ColorConverter.ConvertFromString("#7BD9CB"), new Duration(TimeSpan.FromSeconds(0.3)));
            msgBorder.Background.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);

            DoubleAnimation buttonAnimation = new DoubleAnimation(100, new Duration(TimeSpan.FromSeconds(0.2)));
            timeStamp.BeginAnimation(Label.WidthProperty, buttonAnimation);
        }

        private void chatLeaveMe(object sender, MouseEventArgs e)
        {
            ColorAnimation colorAnimation = new ColorAnimation((Color)ColorConverter.ConvertFromString("#7BD9CB"), (Color)ColorConverter.ConvertFromString(mineSendColor), new Duration(TimeSpan.FromSeconds(0.3)));
            msgBorder.Background.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);

            DoubleAnimation buttonAnimation = new DoubleAnimation(0, new Duration(TimeSpan.FromSeconds(0.2)));
            timeStamp.BeginAnimation(Label.WidthProperty, buttonAnimation);
        }

        private void chatHoverF(object sender, InputEventArgs e)
        {
            // Hover on another person's message darkens white to #DDD. The leave handler uses
            // #DDDDDD, which is the same colour written in full.
            ColorAnimation colorAnimation = new ColorAnimation((Color)ColorConverter.ConvertFromString(friendSendColor), (Color)ColorConverter.ConvertFromString("#DDD"), new Duration(TimeSpan.FromSeconds(0.3)));
            msgBorder.Background.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);

            DoubleAnimation buttonAnimation = new DoubleAnimation(100, new Duration(TimeSpan.FromSeconds(0.2)));
            timeStamp.BeginAnimation(Label.WidthProperty, buttonAnimation);

        }

        private void chatLeaveF(object sender, MouseEventArgs e)
        {
            ColorAnimation colorAnimation = new ColorAnimation((Color)ColorConverter.ConvertFromString("#DDDDDD"), (Color)ColorConverter.ConvertFromString(friendSendColor), new Duration(TimeSpan.FromSeconds(0.3)));
            msgBorder.Background.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);

            DoubleAnimation buttonAnimation = new DoubleAnimation(0, new Duration(TimeSpan.FromSeconds(0.2)));
            timeStamp.BeginAnimation(Label.WidthProperty, buttonAnimation);
        }

        private void Recall_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Retweet_Click(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// 消息重新发送
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Resend(object sender, MouseButtonEventArgs e)
        {
            // Sends the message again through Global's Xmpp to its own jid, then shows the sending
            // text in the badge. The badge changes again only when one of the state methods is
            // called.
            Global.getinstance().Xmpp.sendXml(message,message.jid);

            lblMsgState.Content = "发送中..";
            stateBorder.Child = lblMsgState;
        }

        /// <summary>
        /// 消息右键菜单 转发
        /// </summary>
        /// <param name="type"></param>
        private void msgContextMenuQueue(kWCMessageType type)
        {
            // Only text, gif, image, video, location, link and file messages get menu items. Every
            // other type clears the cell's menu and returns before anything is added.
            if (type != kWCMessageType.kWCMessageTypeText && type != kWCMessageType.kWCMessageTypeGif && type != kWCMessageType.kWCMessageTypeImage && type != kWCMessageType.kWCMessageTypeVideo && type != kWCMessageType.kWCMessageTypeLocation && type != kWCMessageType.kWCMessageTypeLink && type != kWCMessageType.kWCMessageTypeFile)
            {
                this.ContextMenu = null;
                return;
            }

           // The forward item is added for every supported type, whoever sent it.
           MenuItem retweetMenu = new MenuItem();
            retweetMenu.Header = "转发";
            retweetMenu.Click += Retweet_Click;
            msgBorder.ContextMenu.Items.Add(retweetMenu);

            if (isRight)//当消息的发送者为自己的时候
            {
                // The recall window is five minutes, with timestamps taken as seconds. Recall is
                // offered only while under 300 seconds have passed since timeSend. A message sent
                // 120 seconds ago gets a timer of (300 - 120) * 1000 = 180000 ms. Since elapsed
                // is below 300, the interval is always at least 1000 ms.
                long elapsed = Utils.DatetimeToStamp(System.DateTime.Now) - message.timeSend;
                if (elapsed < 300)
                {
                    // Recall is added only for the user's own messages that are still inside the
                    // window.
                    MenuItem recallMenu = new MenuItem
                    {
                        Name = "menu_Recall",
                        Header = "撤回"
                    };
                    recallMenu.Click += Recall_Click;
                    msgBorder.ContextMenu.Items.Add(recallMenu);

                    // System.Timers.Timer raises Elapsed on a thread-pool thread, so the menu edit
                    // is marshalled to the UI thread through Dispatcher.Invoke. AutoReset false
                    // makes it fire once, and the timer disposes itself in that callback.
                    System.Timers.Timer tm_DeleteRecall = new System.Timers.Timer();
                    tm_DeleteRecall.Interval = (300 - elapsed) * 1000;
                    tm_DeleteRecall.AutoReset = false;
                    
                    tm_DeleteRecall.Elapsed += (object s, System.Timers.ElapsedEventArgs e) => Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Guards against the menu having been cleared or replaced before the item
                        // is removed.
                        if (msgBorder.ContextMenu != null && msgBorder.ContextMenu.Items.Count != 0)
                            msgBorder.ContextMenu.Items.Remove(recallMenu);
                        tm_DeleteRecall.Dispose();
                    });
                    tm_DeleteRecall.Start();
                }
            }

        }
        private void headContextMenuQueue(dataOfUser userData)
        {
        }

        #region headContextMenu Handler

        private void At_Click(object sender, RoutedEventArgs e)
        {

        }

        #endregion
    }
}

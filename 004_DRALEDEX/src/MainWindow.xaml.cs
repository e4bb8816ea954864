/*
 * Global is the hub: this window subscribes to its login and message events, and those handlers go
 * through Dispatcher.Invoke so they may change controls whatever thread raised the event. Login
 * stays in cc_content until the first successful login report, which replaces it with a single
 * main panel. An update check runs only when checkver has an update URL. The title carries a
 * new-message mark until the window is activated again.
 */
using System.Windows;
using System.Windows.Input;
using alvivio.upgrade.bo;
using alvivio.upgrade.pro;
using DRALEDEX.comm;
using DRALEDEX.commcs;
using DRALEDEX.imbo;
using DRALEDEX.imcontrol;

namespace DRALEDEX
{
    /// <summary>
    /// The program's window: it shows Login, and the main panel once the login succeeds. It also
    /// starts the update check and tells the user of new messages while it is in the background.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly Login _login = new Login();
        private mainpanel _mainpanel = null;

        public MainWindow()
        {
            InitializeComponent();
            // Global keeps this window in mainwindows, and it is set before the event
            // subscriptions below.
            Global.getinstance().mainwindows = this;
            var _operation = new FormOperation(this) { HorizontalAlignment = HorizontalAlignment.Right };
            // The FormOperation control goes into row 0 of the window's grid, aligned right; the
            // cast assumes Content is a Grid.
            System.Windows.Controls.Grid.SetRow(_operation, 0);
            ((System.Windows.Controls.Grid)Content).Children.Add(_operation);
            cc_content.Content = _login;
            Global.getinstance().onleaploginOver += Global_onleaploginOver;
            Global.getinstance().onMessageComeAlter += Global_onMessageComeAlter;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            checkver _checker = checkver.getinstance();
            if (!string.IsNullOrEmpty(_checker.Updateurl))
            {
                // The handler is attached before DownUpdateInfo starts, so the end of the download
                // cannot be raised before anyone listens.
                _checker.onUpdateSysFileOver += Checker_onUpdateSysFileOver;
                _checker.DownUpdateInfo();
            }
        }

        private void Checker_onUpdateSysFileOver(updateinfo _info)
        {
            // The message box is owned by this window and shown on its UI thread, whichever thread
            // reported the update.
            Dispatcher.Invoke(() => MessageBox.Show(this, "新版本 " + _info.Dispverinfo + " 已下载，重新启动程序后生效。", Title));
        }

        /// <summary>Raised on the login thread.</summary>
        private void Global_onleaploginOver(bool _success, string _errorinfo, Rtnuser _user)
        {
            Dispatcher.Invoke(() =>
            {
                if (!_success)
                {
                    // On a failed login only the Login view changes and shows the error; no main
                    // panel is created.
                    _login.logover(_errorinfo);
                    return;
                }
                // A second success report is ignored once the panel exists, so the panel is not
                // rebuilt and its state is not lost.
                if (_mainpanel != null) return;
                _login.logover();
                _mainpanel = new mainpanel();
                cc_content.Content = _mainpanel;
                // initinfo runs after the panel is placed in cc_content, and Global's viewoverinit
                // comes only after that.
                _mainpanel.initinfo();
                Global.getinstance().viewoverinit();
            });
        }

        private void Global_onMessageComeAlter()
        {
            Dispatcher.Invoke(() =>
            {
                // The title is marked only while the window is inactive; Window_Activated restores
                // the plain title.
                if (!IsActive) txtTitle.Text = Title + " - 新消息";
            });
        }

        private void Window_Activated(object sender, System.EventArgs e)
        {
            txtTitle.Text = Title;
        }

        private void bd_title_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>Closing the window after the login exits the way the main panel does: saved and logged out.</summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // While the login view is still shown, closing does nothing extra.
            if (_mainpanel != null)
                _mainpanel.ExitApp();
        }
    }
}

/*
 * Handles the sign-in form: the login click (or an automatic login on load) shows a Progressing
 * overlay, copies the user name, password and save-password flag into the Global singleton, and
 * then runs Global.Login on a background STA thread. The two logover overloads take the overlay
 * away, and one of them also shows an error in the snackbar. On load, the last user from dataInfos
 * fills the form, and a login starts on its own only when that user chose to save the password.
 * WriteValue is a standalone helper that prints property declarations to the debug output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DRALEDEX.commcs;
using DRALEDEX.dataPro;

namespace DRALEDEX.imcontrol
{
    /// <summary>
    /// Login.xaml 的交互逻辑
    /// </summary>
    public partial class Login : UserControl
    {
        /// <summary>
        /// Created lazily and then reused by every attempt; logover only detaches it from the grid
        /// and keeps the instance.
        /// </summary>
        private Progressing tempProgress = null;
        public Login()
        {
            InitializeComponent();
        }
        private void Card_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            LoginPro();
        }

        private void LoginPro()
        {
            if (tempProgress == null)
            {
                tempProgress = new Progressing();
                tempProgress.VerticalAlignment = VerticalAlignment.Center;
                tempProgress.HorizontalAlignment = HorizontalAlignment.Center;
            }
            // The check stops a second attempt from adding the same element again, because adding
            // an element that already has a panel parent throws.
            if (!gd_Login.Children.Contains(tempProgress))
            {

                gd_Login.Children.Insert(0, tempProgress);
            }
            tempProgress.startLoad(3000);
            // Index 0 puts the overlay first in child order, and z-index 1 lifts it above siblings
            // left at the default 0 so it draws on top.
            Panel.SetZIndex(tempProgress, 1);
            string _userid = txtUsername.Text.Trim();
            string _pwd = txtUserpwd.Password;
            // These fields must be filled before Start, since the new thread may begin running
            // right away.
            Global.getinstance().Leapusername = _userid;
            Global.getinstance().Leapuserpass = _pwd;
            Global.getinstance().Savepassword = ckb_pwd.IsChecked.Value ;
            Thread _newt = new Thread(Global.getinstance().Login);
            _newt.SetApartmentState(ApartmentState.STA);
            // As a background thread, it does not keep the process alive if the application exits
            // during login.
            _newt.IsBackground = true;
            _newt.Start();
        }
        /// <summary>
        /// Calling this with no overlay, or with the overlay already removed, does nothing.
        /// </summary>
        public void logover()
        {
            if (tempProgress != null)
            {
                if (gd_Login.Children.Contains(tempProgress))
                {
                    gd_Login.Children.Remove(tempProgress);
                }
            }
        }
        public void logover(string _errorinfo)
        {
            if (tempProgress != null)
            {
                if (gd_Login.Children.Contains(tempProgress))
                {
                    gd_Login.Children.Remove(tempProgress);
                }
            }
            // A new queue replaces the old one only while the snackbar is idle, so a message that
            // arrives during a display joins the current queue.
            if (!snackbar_Notice.IsActive)
                snackbar_Notice.MessageQueue = new MaterialDesignThemes.Wpf.SnackbarMessageQueue();
            snackbar_Notice.MessageQueue.Enqueue(_errorinfo);
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            #region 取出之前登录的参数进行登录
            imbo.dataOfUser _user = dataInfos.getinstance().getlastUser();
            if (_user != null)
            {
                txtUsername.Text = _user.leapusername;
                // Without a saved password, only the user name is filled in and no login starts.
                if (_user.login.checkedsavepassword)
                {
                    ckb_pwd.IsChecked = true;
                    txtUserpwd.Password = _user.leappassword;
                    LoginPro();
                }
            }
            #endregion
        }
        /// <summary>
        /// 添加代码
        /// </summary>
        public static void WriteValue(object source)
        {
            // For each readable property, this writes a backing field and a virtual property. A
            // System.String property Name gives "private System.String _Name;" and "public virtual
            // System.String Name{ get{return _Name;} set{_Name = value;}}".
            System.Reflection.PropertyInfo[] properties = source.GetType().GetProperties();
            for (int i = 0; i < properties.Length; i++)
            {
                if (properties[i].CanRead && properties[i].CanRead)
                {
                    string _name = properties[i].Name;
                    string _typestr = properties[i].PropertyType.ToString();
                    string _prestring = string.Format("private {1} _{0};", _name, _typestr);
                    // The braces are passed in as arguments {2} and {3} so that the format string
                    // itself needs no escaped braces.
                    string _endstring = string.Format("public virtual {1} {0}{2} get{2}return _{0};{3} set{2}_{0} = value;{3}{3}", _name, _typestr, "{", "}");
                    Debug.WriteLine(_prestring);

                    Debug.WriteLine(_endstring);
                }
            }
        }
    }
}

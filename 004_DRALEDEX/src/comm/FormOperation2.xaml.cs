/*
 * Provides close, maximize/restore and minimize buttons as a user control that drives a window
 * handed to its constructor. When the constructor's isMax argument is false, the maximize button
 * starts collapsed. setMaxShow toggles that button afterwards through the application dispatcher.
 * Each button handler checks for a stored window first, so a control built without one ignores
 * clicks.
 */
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DRALEDEX.comm
{
    /// <summary>
    /// FormOperation2.xaml 的交互逻辑
    /// </summary>
    public partial class FormOperation2 : UserControl
    {
        #region 变量  属性 
        /// <summary>
        /// Assigned only in the two-argument constructor; it stays null after the parameterless
        /// constructor, and the handlers then do nothing.
        /// </summary>
        Window window = null;
        public Color fcolor = Colors.White;

        #endregion
        public FormOperation2()
        {
            InitializeComponent();
        }
        public FormOperation2(Window form,bool isMax= true)
        {
            InitializeComponent();
            if (!isMax)
            {
                // Invoke blocks until the dispatcher has collapsed the button, so the control is
                // already in its final state when construction finishes.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(
                () =>
                {
                    btn_max.Visibility = Visibility.Collapsed;

                }
                 ));
               
            }
            window = form;
        }
        /// <summary>
        /// 设置是否显示最大化按钮
        /// </summary>
        /// <param name="_isshow"></param>
        public void setMaxShow(bool _isshow)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(
                () =>
                {
                    // Visible for true and Collapsed for false, so the hidden button takes no
                    // space in the layout.
                    btn_max.Visibility = _isshow ? Visibility.Visible:Visibility.Collapsed;

                }
                 ));

        }
        #region   按钮单击
        /// <summary>
        /// 关闭单击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (window != null)
                window.Close();

        }

        private void btn_max_Click(object sender, RoutedEventArgs e)
        {
            if (window != null)
            {
                // A Maximized window becomes Normal; any other state, Minimized included, becomes
                // Maximized.
                if (window.WindowState == WindowState.Maximized)
                {
                    window.WindowState = WindowState.Normal;
                }
                else
                {
                    window.WindowState = WindowState.Maximized;
                }
            }
        }

        private void btn_min_Click(object sender, RoutedEventArgs e)
        {

            if (window != null)
                window.WindowState = WindowState.Minimized;

        }

        #endregion

        }
}

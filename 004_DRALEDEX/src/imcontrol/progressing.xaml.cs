/*
 * A loading indicator that shows itself on demand and can hide itself after a timeout. It is its
 * own data context, so its XAML binds to Hint, and setting Hint raises PropertyChanged. startLoad
 * makes the control visible and, for a nonzero time in milliseconds, starts a one-shot
 * System.Timers.Timer whose Elapsed handler hides the control again on the UI thread.
 */
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using System.ComponentModel;

namespace DRALEDEX.imcontrol
{
    /// <summary>
    /// progressing.xaml 的交互逻辑
    /// </summary>
    public partial class Progressing : UserControl, INotifyPropertyChanged
    {
        private string hint;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public Progressing()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        public string Hint
        {
            get => hint;
            set
            {
                hint = value;
                OnPropertyChanged("Hint");
            }
        }

        public void startLoad(int loadTime = 0)
        {
            this.Visibility = Visibility.Visible;
            // A loadTime of zero leaves the control visible with no timer. The value is in
            // milliseconds, so 3000 hides the control after three seconds.
            if (loadTime != 0)
            {
                Timer timer = new Timer(loadTime);

                //到达时间的时候执行事件；
                timer.Elapsed += new System.Timers.ElapsedEventHandler(loadTimeout);

                //设置是执行一次（false）还是一直执行(true)；
                timer.AutoReset = false;

                //是否执行System.Timers.Timer.Elapsed事件；
                timer.Enabled = true;
            }

        }

        private void loadTimeout(object sender, ElapsedEventArgs e)
        {
            // Elapsed fires on a thread-pool thread, so the Visibility change has to go through
            // the application dispatcher to run on the UI thread.
            Application.Current.Dispatcher.Invoke(
                 (System.Func<Visibility>)delegate {
                     Visibility visibility = Visibility.Hidden;
                     this.Visibility = Visibility.Hidden;
                     return visibility;
                 }
            );

        }
    }
}

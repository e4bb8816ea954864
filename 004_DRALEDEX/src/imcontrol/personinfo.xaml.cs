/*
 * Code-behind for a WPF user control; its constructor builds the visual tree declared in the
 * matching XAML through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace DRALEDEX.imcontrol
{
    /// <summary>
    /// personinfo.xaml 的交互逻辑
    /// </summary>
    public partial class personinfo : UserControl
    {
        public personinfo()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}

using System.Windows;

namespace DRALEDEX
{
    public partial class App : Application
    {
    }
}

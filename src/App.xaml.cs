/*
 * Application class that passes a fixed startup identifier string to its SingleInstanceApp base
 * constructor.
 */
using System.Windows;

namespace DesktopScreenshot
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Cvte.Windows.SingleInstanceApp
    {
        public App()
            : base("DesktopScreenshot_App_Startup")
        {
        }
    }
}

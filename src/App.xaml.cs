using System.Windows;

namespace RenviRo
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        //双击标签文件启动时, 第一个参数就是标签文件路径
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length > 0)
            {
                Global.lblFilePath = e.Args[0];
            }
        }
    }
}

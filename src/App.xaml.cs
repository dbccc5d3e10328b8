/*
 * Reads a label file path from the command line at startup and offers an update check through a
 * modal dialog. The check sends the running assembly's version to the backstage service. The
 * dialog returns the user's choice through its event: that choice may open the download link, and
 * a forced update also shuts the application down.
 */
using OBMETIAModel;
using RenviRo.Tools;
using System.Diagnostics;
using System.Reflection;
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
            // Only the first argument is used; any others are ignored.
            if (e.Args.Length > 0)
            {
                Global.lblFilePath = e.Args[0];
            }
        }

        /// <summary>
        /// 检查更新: 后台的版本比当前程序新时提示更新; 强制更新时无论是否更新都退出程序
        /// </summary>
        public static void CheckUpdate(Window owner)
        {
            AppInfoModel appInfoModel = new ObmetiaBackstageSelectHelper().GetAppInfo(Assembly.GetExecutingAssembly().GetName().Version.ToString());
            // A null result ends the check without showing any dialog.
            if (appInfoModel == null)
            {
                return;
            }
            UpdateWindow updateWindow = new UpdateWindow(appInfoModel) { Owner = owner, ShowInTaskbar = false };
            updateWindow.TransfEvent += isUpdate =>
            {
                if (isUpdate)
                {
                    Process.Start(appInfoModel.DownloadUrl);
                }
                // Runs whether or not the user chose to update, so a forced update never lets the
                // program continue.
                if (appInfoModel.IsForce)
                {
                    Current.Shutdown();
                }
            };
            updateWindow.ShowDialog();
        }
    }
}

/*
 * Shows the printer's current firmware next to the server's newest version. On confirm it
 * downloads the file and writes it to the printer's serial port. The result goes back to the
 * opener through TransfEvent, and cancel reports false.
 */
using QUINModel;
using RenviRo.Tools;
using System;
using System.Net;
using System.Windows;

namespace RenviRo
{
    /// <summary>
    /// UpdateFirmwareWindow.xaml 的交互逻辑：下载新固件并通过串口写入打印机
    /// </summary>
    public partial class UpdateFirmwareWindow : Window
    {
        // 委托
        public delegate void TransfDelegate(bool isUpdate);

        // 定义一个事件
        public event TransfDelegate TransfEvent;
        private FirmwareVersionModel firmwareVersionModel;

        public UpdateFirmwareWindow(FirmwareVersionModel _firmwareVersionModel)
        {
            InitializeComponent();
            firmwareVersionModel = _firmwareVersionModel;
            // The version is read over serial from the saved COM port, and no reply gives an empty
            // text.
            tb_PrinterVersion.Text = new SerialPortHelper().GetVersion(Global.printerInfoModel.comNumber);
            tb_NewVersion.Text = firmwareVersionModel.Version;
        }

        //去掉窗体对话框左上角的logo
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }

        private void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            bool isUpdate = false;
            try
            {
                byte[] firmware;
                using (WebClient webClient = new WebClient())
                {
                    // The download runs on the UI thread, so the window does not respond until it
                    // finishes.
                    firmware = webClient.DownloadData(firmwareVersionModel.DownloadUrl);
                }
                // A serial failure comes back as false from SendFirmware rather than as an
                // exception, so only download errors are caught here.
                isUpdate = new SerialPortHelper().SendFirmware(Global.printerInfoModel.comNumber, firmware);
            }
            catch (WebException ex)
            {
                ExceptionClass.WriteException(ExceptionClass.GetExceptionMsg(ex, "固件下载失败："));
            }
            MessageBox.Show(isUpdate ? "固件升级成功！" : "固件升级失败！");
            TransfEvent(isUpdate);
            this.Close();
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            TransfEvent(false);
            this.Close();
        }
    }
}

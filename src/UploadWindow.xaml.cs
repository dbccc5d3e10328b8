/*
 * Lets the user pick a cloud printer model and a name, then posts the current label JSON to the
 * back end.
 */
using RenviRo.Tools;
using System;
using System.Windows;

namespace RenviRo
{
    /// <summary>
    /// UploadWindow.xaml 的交互逻辑：把当前标签上传到后台(内部使用版)
    /// </summary>
    public partial class UploadWindow : Window
    {
        private string saveJson;

        public UploadWindow(string _saveJson, string tabHeader)
        {
            InitializeComponent();
            saveJson = _saveJson;
            this.tb_LableName.Text = tabHeader;
            //云端打印机型号
            this.cb_Printer.ItemsSource = new ObmetiaBackstageSelectHelper().GetProductList();
            this.cb_Printer.SelectedValue = Global.printerInfoModel.checkPrinterNum;
        }

        //去掉窗体对话框左上角的logo
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }

        private void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            // Submitting is refused until a model is selected.
            if (cb_Printer.SelectedValue == null)
            {
                MessageBox.Show("请选择打印机型号");
                return;
            }
            string url = new ObmetiaBackstageSelectHelper().UploadLable(saveJson, cb_Printer.SelectedValue.ToString(), tb_LableName.Text);
            // UploadLable gives an empty string on any failure. The window stays open so the user
            // can retry.
            if (string.IsNullOrEmpty(url))
            {
                MessageBox.Show("上传失败，请检查网络后重试");
                return;
            }
            MessageBox.Show("上传成功");
            this.Close();
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

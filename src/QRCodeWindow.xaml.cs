/*
 * Dialog that edits a QRCodeModel. The constructor maps BarType and CheckType to combo box indexes
 * and fills in the content and position. Refresh redraws a 200 by 200 preview through
 * CreateQRCodeHelper. Confirm writes the indexes back as strings, together with the content and
 * position, then raises TransfEvent and closes. The parameterless constructor starts from type 0
 * and check level 1 with the position control disabled.
 */
using QUINModel;
using RenviRo.Tools;
using System;
using System.Windows;

namespace RenviRo
{
    /// <summary>
    /// 二维码：内容、类型("0".."4")、纠错等级("0".."3" 即 L/M/Q/H)
    /// </summary>
    public partial class QRCodeWindow : Window
    {
        // 委托
        public delegate void TransfDelegate(QRCodeModel qRCodeModel);
        // 定义一个事件
        public event TransfDelegate TransfEvent;
        private QRCodeModel qRCodeModel;

        public QRCodeWindow() : this(new QRCodeModel { BarType = "0", CheckType = "1" })
        {
            uc_Position.IsEnabled = false;   //新建时位置由主窗体决定
        }

        public QRCodeWindow(QRCodeModel _qRCodeModel)
        {
            InitializeComponent();
            qRCodeModel = _qRCodeModel;
            // int.Parse needs both values to be digit strings. The indexes round-trip as their
            // ToString forms, so index 2 is stored as "2" and read back as 2.
            cb_BarType.SelectedIndex = int.Parse(qRCodeModel.BarType);
            cb_CheckType.SelectedIndex = int.Parse(qRCodeModel.CheckType);
            txt_Content.Text = qRCodeModel.Content ?? "";
            uc_Position.SetValue(qRCodeModel.Hlength, qRCodeModel.Vlength, qRCodeModel.Wlength, qRCodeModel.Elength, qRCodeModel.Rotate);
        }

        //去掉窗体对话框左上角的logo
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }

        // 预览
        private void Refresh(object sender, RoutedEventArgs e)
        {
            // Does nothing while img_Preview is null. Empty content clears the preview instead of
            // encoding an empty string.
            if (img_Preview != null)
            {
                img_Preview.Source = txt_Content.Text == "" ? null : new CreateQRCodeHelper().Create2DCode(txt_Content.Text,
                    cb_BarType.SelectedIndex.ToString(), cb_CheckType.SelectedIndex.ToString(), 200, 200);
            }
        }

        private void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            if (txt_Content.Text == "")
            {
                MessageBox.Show("请输入二维码内容");
                return;
            }
            // A false result leaves the dialog open and the model unchanged, because no field is
            // written before this check.
            if (!uc_Position.GetValue(out double h, out double v, out double w, out double el, out double rotate))
            {
                return;
            }
            qRCodeModel.Content = txt_Content.Text;
            qRCodeModel.BarType = cb_BarType.SelectedIndex.ToString();
            qRCodeModel.CheckType = cb_CheckType.SelectedIndex.ToString();
            qRCodeModel.Hlength = h;
            qRCodeModel.Vlength = v;
            qRCodeModel.Wlength = w;
            qRCodeModel.Elength = el;
            qRCodeModel.Rotate = rotate;
            TransfEvent(qRCodeModel);
            this.Close();
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

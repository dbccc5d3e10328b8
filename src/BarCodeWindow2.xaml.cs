/*
 * Edits one bar code element in a modal dialog. The constructor copies a BarCodeModel into the
 * controls, and Refresh builds a preview image from the current control values. OK writes those
 * values and the position back into the same model instance, raises TransfEvent and closes the
 * dialog. FillCode is the single mapping from controls to model and is shared by the preview and
 * by submit.
 */
using QUINModel;
using RenviRo.Tools;
using System;
using System.Windows;

namespace RenviRo
{
    /// <summary>
    /// 条形码：内容、类型(0..7)、宽度、文字显示及对齐、NW-7起止字符
    /// </summary>
    public partial class BarCodeWindow2 : Window
    {
        // 委托
        public delegate void TransfDelegate(BarCodeModel barCodeModel);
        // 定义一个事件
        public event TransfDelegate TransfEvent;
        private BarCodeModel barCodeModel;

        /// <summary>
        /// A new bar code starts as type 1 (Code128 in Global's table), width index 1, visible text
        /// and alignment index 1. The position editor is disabled after the chained constructor has
        /// run.
        /// </summary>
        public BarCodeWindow2() : this(new BarCodeModel { BarType = 1, BarWidth = 1, DisplayText = true, textAlign = "1", PreImageName = "" })
        {
            uc_Position.IsEnabled = false;   //新建时位置由主窗体决定
        }

        public BarCodeWindow2(BarCodeModel _barCodeModel)
        {
            InitializeComponent();
            barCodeModel = _barCodeModel;
            cb_BarType.SelectedIndex = barCodeModel.BarType;
            cb_BarWidth.SelectedIndex = barCodeModel.BarWidth;
            ck_DisplayText.IsChecked = barCodeModel.DisplayText;
            // textAlign is stored as a string, so a non-numeric value leaves the combo box at its
            // XAML default.
            if (int.TryParse(barCodeModel.textAlign, out int align))
            {
                cb_TextAlign.SelectedIndex = align;
            }
            if (!string.IsNullOrEmpty(barCodeModel.StarCode))
            {
                cb_StarCode.SelectedItem = barCodeModel.StarCode;
            }
            txt_Content.Text = barCodeModel.Content ?? "";
            uc_Position.SetValue(barCodeModel.Hlength, barCodeModel.Vlength, barCodeModel.Wlength, barCodeModel.Elength, barCodeModel.Rotate);
        }

        //去掉窗体对话框左上角的logo
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }

        // 把界面上的条码参数写入模型
        private void FillCode(BarCodeModel model)
        {
            model.Content = txt_Content.Text;
            model.BarType = cb_BarType.SelectedIndex;
            model.BarWidth = cb_BarWidth.SelectedIndex;
            model.DisplayText = ck_DisplayText.IsChecked == true;
            model.textAlign = cb_TextAlign.SelectedIndex.ToString();
            // 只有NW-7有起止字符
            model.StarCode = model.BarType == 6 ? cb_StarCode.SelectedItem.ToString() : "";
        }

        // 预览
        private void Refresh(object sender, RoutedEventArgs e)
        {
            // Refresh can be raised while InitializeComponent is still loading the XAML, before
            // img_Preview is connected, so it does nothing then.
            if (img_Preview == null)
            {
                return;
            }
            cb_StarCode.IsEnabled = cb_BarType.SelectedIndex == 6;
            // The preview fills a throwaway model, so the edited model changes only on OK.
            BarCodeModel model = new BarCodeModel();
            FillCode(model);
            img_Preview.Source = model.Content == "" ? null : new CreateBarCodeHelper().CreateBarCodeImage(model);
        }

        private void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            if (txt_Content.Text == "")
            {
                MessageBox.Show("请输入条码内容");
                return;
            }
            // If the position editor rejects its input, the dialog stays open and the model is
            // left unchanged.
            if (!uc_Position.GetValue(out double h, out double v, out double w, out double el, out double rotate))
            {
                return;
            }
            FillCode(barCodeModel);
            barCodeModel.Hlength = h;
            barCodeModel.Vlength = v;
            barCodeModel.Wlength = w;
            barCodeModel.Elength = el;
            barCodeModel.Rotate = rotate;
            // TransfEvent is invoked without a null check, so the opener must subscribe before the
            // user can press OK.
            TransfEvent(barCodeModel);
            this.Close();
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

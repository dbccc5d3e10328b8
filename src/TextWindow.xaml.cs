/*
 * Dialog that edits a text element's position and rotation through uc_Position and hands the
 * TextModel back through TransfEvent before closing. The passed model is changed in place, and
 * Cancel closes without touching it.
 */
using QUINModel;
using System;
using System.Windows;

namespace RenviRo
{
    /// <summary>
    /// 文本的位置与旋转
    /// </summary>
    public partial class TextWindow : Window
    {
        // 委托
        public delegate void TransfDelegate(TextModel textModel);
        // 定义一个事件
        public event TransfDelegate TransfEvent;
        private TextModel textModel;

        public TextWindow(TextModel _textModel)
        {
            InitializeComponent();
            textModel = _textModel;
            uc_Position.ShowSize = false;
            uc_Position.SetValue(textModel.Hlength, textModel.Vlength, textModel.Wlength, textModel.Elength, textModel.Rotate);
        }

        //去掉窗体对话框左上角的logo
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }

        private void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            // If the position control rejects its input, the dialog stays open; only the
            // horizontal and vertical offsets and the rotation are written back.
            if (!uc_Position.GetValue(out double h, out double v, out double w, out double el, out double rotate))
            {
                return;
            }
            textModel.Hlength = h;
            textModel.Vlength = v;
            textModel.Rotate = rotate;
            TransfEvent(textModel);
            this.Close();
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

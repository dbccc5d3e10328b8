/*
 * Dialog that picks an image file for the outer frame and sets its position, editing an OuterModel
 * in place. The parameterless constructor starts from an empty model and disables the position
 * control, while the other constructor loads an existing model into the path box, preview and
 * position control. On confirm the checked values are copied into that same model, which is passed
 * to TransfEvent before the window closes. Cancel closes without raising the event, and the model
 * stays unchanged because its fields are written only on confirm.
 */
using Microsoft.Win32;
using QUINModel;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace RenviRo
{
    /// <summary>
    /// 外框(背景)图片：选择图片文件及位置
    /// </summary>
    public partial class OuterWindow : Window
    {
        // 委托
        public delegate void TransfDelegate(OuterModel outerModel);
        // 定义一个事件
        public event TransfDelegate TransfEvent;
        /// <summary>
        /// This is the instance the caller passed in, not a copy, so edits made on confirm change
        /// the caller's object directly.
        /// </summary>
        private OuterModel outerModel;

        public OuterWindow() : this(new OuterModel())
        {
            uc_Position.IsEnabled = false;   //新建时位置由主窗体决定
        }

        public OuterWindow(OuterModel _outerModel)
        {
            InitializeComponent();
            outerModel = _outerModel;
            ShowFile(outerModel.FilePath);
            uc_Position.SetValue(outerModel.Hlength, outerModel.Vlength, outerModel.Wlength, outerModel.Elength, outerModel.Rotate);
        }

        //去掉窗体对话框左上角的logo
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }

        /// <summary>
        /// Always shows the path text, but builds a preview only when the file exists. A null or
        /// stale path therefore leaves the text and shows no image.
        /// </summary>
        private void ShowFile(string path)
        {
            txt_FilePath.Text = path ?? "";
            img_Preview.Source = File.Exists(path) ? new BitmapImage(new Uri(path)) : null;
        }

        private void btn_Open_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog { Filter = "图片文件|*.png;*.jpg;*.jpeg;*.bmp;*.gif" };
            if (ofd.ShowDialog() == true)
            {
                ShowFile(ofd.FileName);
            }
        }

        private void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            if (txt_FilePath.Text == "")
            {
                MessageBox.Show("请选择图片");
                return;
            }
            // When GetValue returns false, the dialog stays open and no model field has been
            // written yet.
            if (!uc_Position.GetValue(out double h, out double v, out double w, out double el, out double rotate))
            {
                return;
            }
            outerModel.FilePath = txt_FilePath.Text;
            outerModel.Hlength = h;
            outerModel.Vlength = v;
            outerModel.Wlength = w;
            outerModel.Elength = el;
            outerModel.Rotate = rotate;
            // Raised without a null check, so a caller must subscribe to TransfEvent before the
            // user can confirm.
            TransfEvent(outerModel);
            this.Close();
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

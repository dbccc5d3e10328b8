/*
 * Edits an inserted picture's brightness, contrast and position in a modal dialog. The original
 * file is reloaded into ImageSource. Each slider change rebuilds ImageBase from ImageSource
 * through AdjustImage and shows the result as the preview. OK stores the slider values and the
 * position in the model, then raises TransfEvent.
 */
using QUINModel;
using RenviRo.Tools;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RenviRo
{
    /// <summary>
    /// 插入图片的亮度、对比度(100 为原样)及位置
    /// </summary>
    public partial class InsertImageWindow : Window
    {
        // 委托
        public delegate void TransfDelegate(InsertImageModel insertImageModel);
        // 定义一个事件
        public event TransfDelegate TransfEvent;
        private InsertImageModel insertImageModel;

        public InsertImageWindow(InsertImageModel _insertImageModel)
        {
            InitializeComponent();
            // 保存时未调整的图片记为 0_0,按原样(100)显示
            slider_Light.Value = _insertImageModel.Light == 0 ? 100 : _insertImageModel.Light;
            slider_Contrast.Value = _insertImageModel.Contrast == 0 ? 100 : _insertImageModel.Contrast;
            // 打开时显示现有图片，拖动滑块后才重新计算
            insertImageModel = _insertImageModel;
            // 调整总是从原图算起,不在已调整过的图上叠加
            if (File.Exists(insertImageModel.ImagePath))
            {
                // If the file no longer exists, ImageSource keeps whatever the model already held.
                insertImageModel.ImageSource = ImageHelper.BytesToBitmapImage(File.ReadAllBytes(insertImageModel.ImagePath), true, false);
            }
            img_Preview.Source = insertImageModel.ImageBase;
            uc_Position.SetValue(insertImageModel.Hlength, insertImageModel.Vlength, insertImageModel.Wlength, insertImageModel.Elength, insertImageModel.Rotate);
        }

        //去掉窗体对话框左上角的logo
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }

        private void Adjust(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (insertImageModel != null && insertImageModel.ImageSource != null)
            {
                // Each move recomputes from ImageSource using both current slider values.
                insertImageModel.ImageBase = AdjustImage(insertImageModel.ImageSource, slider_Light.Value, slider_Contrast.Value);
                img_Preview.Source = insertImageModel.ImageBase;
            }
        }

        /// <summary>
        /// Scales each colour channel by light/100, then spreads it around 128 by contrast/100.
        /// </summary>
        private static BitmapSource AdjustImage(BitmapSource source, double light, double contrast)
        {
            // Converting to Bgra32 gives four bytes per pixel in B, G, R, A order. Stride is
            // therefore width * 4, and every byte at index % 4 == 3 is alpha.
            FormatConvertedBitmap bgra = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
            int stride = bgra.PixelWidth * 4;
            byte[] pixels = new byte[stride * bgra.PixelHeight];
            bgra.CopyPixels(pixels, stride, 0);
            for (int i = 0; i < pixels.Length; i++)
            {
                if (i % 4 != 3)   //透明度不变
                {
                    // For example, value 200 with light 100 and contrast 150 gives (200 - 128) *
                    // 1.5 + 128 = 236. With light 150 and contrast 100 it gives 300, which is
                    // clamped to 255 before the byte cast.
                    double v = (pixels[i] * light / 100 - 128) * contrast / 100 + 128;
                    pixels[i] = (byte)Math.Max(0, Math.Min(255, v));
                }
            }
            // The new bitmap keeps the source's DPI, so its display size matches the original.
            return BitmapSource.Create(bgra.PixelWidth, bgra.PixelHeight, source.DpiX, source.DpiY, PixelFormats.Bgra32, null, pixels, stride);
        }

        private void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            if (!uc_Position.GetValue(out double h, out double v, out double w, out double el, out double rotate))
            {
                return;
            }
            insertImageModel.Light = slider_Light.Value;
            insertImageModel.Contrast = slider_Contrast.Value;
            insertImageModel.Hlength = h;
            insertImageModel.Vlength = v;
            insertImageModel.Wlength = w;
            insertImageModel.Elength = el;
            insertImageModel.Rotate = rotate;
            TransfEvent(insertImageModel);
            this.Close();
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

/*
 * Data bag for an image element. It holds two BitmapSource values (ImageSource and ImageBase), the
 * file path, contrast and light adjustments, control names, and the same layout values (Hlength,
 * Vlength, Wlength, Elength, Rotate, dBlank, paperMargin) as the other element models.
 */
using System.Windows.Media.Imaging;

namespace QUINModel
{
    public class InsertImageModel
    {
        public double Contrast { get; set; }
        public string ControlCName { get; set; }
        public string ControlImageName { get; set; }
        public double dBlank { get; set; }
        public double Elength { get; set; }
        public double Hlength { get; set; }
        public BitmapSource ImageBase { get; set; }
        public string ImagePath { get; set; }
        public BitmapSource ImageSource { get; set; }
        public bool isHorizontal { get; set; }
        public bool IsSaveSize { get; set; }
        public double Light { get; set; }
        public double paperMargin { get; set; }
        public double Rotate { get; set; }
        public double Vlength { get; set; }
        public double Wlength { get; set; }
    }
}

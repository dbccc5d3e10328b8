/*
 * Data bag for an icon element. It holds a WPF Image, its name, two class strings and the target
 * control name, plus the layout values Hlength, Vlength, Wlength, Elength, Rotate, dBlank and
 * paperMargin shared with the other element models.
 */
using System.Windows.Controls;

namespace QUINModel
{
    public class InsertIconModel
    {
        public string ClassA { get; set; }
        public string ClassB { get; set; }
        public string ControlName { get; set; }
        public double dBlank { get; set; }
        public double Elength { get; set; }
        public double Hlength { get; set; }
        public Image ImageBase { get; set; }
        public string ImageName { get; set; }
        public bool isAgin { get; set; }
        public bool isHorizontal { get; set; }
        public bool IsSaveSize { get; set; }
        public double paperMargin { get; set; }
        public double Rotate { get; set; }
        public double Vlength { get; set; }
        public double Wlength { get; set; }
    }
}

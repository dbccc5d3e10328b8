/*
 * Data bag for a text element. It holds the control name, a text type string, the IsAgain flag and
 * the layout values Hlength, Vlength, Wlength, Elength, Rotate, dBlank and paperMargin shared with
 * the other element models.
 */
namespace QUINModel
{
    public class TextModel
    {
        public string ControlName { get; set; }
        public double dBlank { get; set; }
        public double Elength { get; set; }
        public double Hlength { get; set; }
        public bool IsAgain { get; set; }
        public bool isHorizontal { get; set; }
        public bool IsSaveSize { get; set; }
        public double paperMargin { get; set; }
        public double Rotate { get; set; }
        public string TextType { get; set; }
        public double Vlength { get; set; }
        public double Wlength { get; set; }
    }
}

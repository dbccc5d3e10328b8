/*
 * Data bag for a table element. It holds the current Rows and Col alongside OldRows and OldCol, a
 * line style, and the names of a rich text box, a content control and a tab control. It also
 * carries the layout values Hlength, Vlength, Wlength, Elength, Rotate, dBlank and paperMargin
 * shared with the other element models.
 */
namespace QUINModel
{
    public class InsertTableModel
    {
        public int Col { get; set; }
        public string ContentControlName { get; set; }
        public double dBlank { get; set; }
        public double Elength { get; set; }
        public double Hlength { get; set; }
        public bool isAgin { get; set; }
        public bool isHorizontal { get; set; }
        public bool IsSaveSize { get; set; }
        public int LineStyle { get; set; }
        public int OldCol { get; set; }
        public int OldRows { get; set; }
        public double paperMargin { get; set; }
        public string RichTextBoxName { get; set; }
        public double Rotate { get; set; }
        public int Rows { get; set; }
        public string tabControlName { get; set; }
        public double Vlength { get; set; }
        public double Wlength { get; set; }
    }
}

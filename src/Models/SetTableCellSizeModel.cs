/*
 * Holds a cell size in pixels and which dimension to set, for SetTableCellSizeWindow.
 */
namespace QUINModel
{
    public class SetTableCellSizeModel
    {
        public double CellSize { get; set; }
        public string RichTextBoxName { get; set; }
        public string SetCellType { get; set; }
    }
}

/*
 * Holds a start row and column and a focus row and column. The focus values default to -1, while
 * the start values default to 0.
 */
namespace QUINModel
{
    public class SelectByRCModel
    {
        public int focusCol { get; set; } = -1;
        public int focusRow { get; set; } = -1;
        public int starCol { get; set; }
        public int starRow { get; set; }
    }
}

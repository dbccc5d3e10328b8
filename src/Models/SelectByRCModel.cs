namespace QUINModel
{
    public class SelectByRCModel
    {
        public int focusCol { get; set; }
        public int focusRow { get; set; }
        public int starCol { get; set; }
        public int starRow { get; set; }
    }
}

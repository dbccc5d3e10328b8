/*
 * Holds text property values: barcode text, font size as a string, sequence step and count, source
 * text and timestamp format.
 */
namespace QUINModel
{
    public class TextPropertyModel
    {
        public string barCodeText { get; set; }
        public string FontSize { get; set; }
        public int SelfGrowth { get; set; }
        public int SelfGrowthCount { get; set; }
        public string SourceText { get; set; }
        public string TimeStampFormat { get; set; }
    }
}

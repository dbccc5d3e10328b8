/*
 * Holds the settings for creating a new label: creation type, file path, name, width, height and
 * WHeight, paper spacing, print density, direction and speed as strings, and heat-sensitive
 * support.
 */
namespace QUINModel
{
    public class NewLableModel
    {
        public string CreateType { get; set; }
        public string FilePath { get; set; }
        public double LableHeigth { get; set; }
        public string lableName { get; set; }
        public double LableWidth { get; set; }
        public string PaperSpacing { get; set; }
        public string PrintDensity { get; set; }
        public string PrintDirection { get; set; }
        public string PrintSpeed { get; set; }
        public bool SupportHeatSensitive { get; set; }
        public double WHeight { get; set; }
    }
}

/*
 * Describes one table cell in JSON: its Row and Col position, RowSpan and ColSpan, size, text and
 * font settings, with the style flags kept as strings.
 */
using Newtonsoft.Json;

namespace QUINModel
{
    public class JsonTableModel
    {
        public int Col { get; set; }
        public int ColSpan { get; set; }
        /// <summary>
        /// Alignment uses the JSON key fontAli, the same key JsonDemoModel uses for its own
        /// alignment.
        /// </summary>
        [JsonProperty("fontAli")]
        public string FontAlign { get; set; }
        public string FontName { get; set; }
        public double FontSize { get; set; }
        public double Height { get; set; }
        public string IsBold { get; set; }
        public string IsItalic { get; set; }
        public string IsUnderLine { get; set; }
        public int Row { get; set; }
        public int RowSpan { get; set; }
        public string TextContent { get; set; }
        public double Width { get; set; }
    }
}

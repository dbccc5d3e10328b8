/*
 * Describes one label element as exchanged in JSON through Newtonsoft.Json: its type, position,
 * size and rotation, font and style flags, barcode and QR code settings, image data and URLs, the
 * timestamp choice, and, for a table element, its own cell list. Style flags such as IsBold are
 * strings rather than bools, so they hold whatever text the JSON supplies.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace QUINModel
{
    public class JsonDemoModel
    {
        /// <summary>
        /// The JSON key is starOrEndCode, not the property name, so renaming the property keeps the
        /// wire format but changing the attribute breaks existing JSON.
        /// </summary>
        [JsonProperty("starOrEndCode")]
        public string BarCodeStarOrEndCode { get; set; }
        public string BarSize { get; set; }
        public string CheckType { get; set; }
        public string controlName { get; set; }
        [JsonProperty("fontAli")]
        public string FontAlign { get; set; }
        public string FontName { get; set; }
        public double FontSize { get; set; }
        public double Height { get; set; }
        public string ImgCoding { get; set; }
        public string ImgCodingUrl { get; set; }
        public int Index { get; set; }
        public string IsBold { get; set; }
        public string IsItalic { get; set; }
        public string IsShowCharacter { get; set; }
        public string IsUnderLine { get; set; }
        /// <summary>
        /// Left and Top travel as x and y in the JSON.
        /// </summary>
        [JsonProperty("x")]
        public double Left { get; set; }
        public string OriginImg { get; set; }
        public string OriginImgUrl { get; set; }
        /// <summary>
        /// Contrast and lightness are written under the short keys contrast and lightness.
        /// </summary>
        [JsonProperty("contrast")]
        public double PhotoStyleContrast { get; set; }
        [JsonProperty("lightness")]
        public double PhotoStyleLightness { get; set; }
        /// <summary>
        /// The QR code fields are keyed qrCodeTextAlign and qrCodeType in the JSON.
        /// </summary>
        [JsonProperty("qrCodeTextAlign")]
        public string QCodeTextAlign { get; set; }
        [JsonProperty("qrCodeType")]
        public string QCodeType { get; set; }
        public string QrcodeInfo { get; set; }
        public double Rotate { get; set; }
        public string TextContent { get; set; }
        public string TextControl { get; set; }
        public string TimestampSelectIndex { get; set; }
        public string TimestampText { get; set; }
        [JsonProperty("y")]
        public double Top { get; set; }
        public string Type { get; set; }
        public double Width { get; set; }
        public string WireStyle { get; set; }
        /// <summary>
        /// 表格元素自己的单元格(多个表格各归各的)
        /// </summary>
        public List<JsonTableModel> jtList { get; set; }
    }
}

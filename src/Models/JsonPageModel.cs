/*
 * Holds the page-level label settings in JSON: size, padding, font size, paper type, directions,
 * heat-sensitive support as a string, a screenshot and an image URL.
 */
using Newtonsoft.Json;

namespace QUINModel
{
    public class JsonPageModel
    {
        /// <summary>
        /// The background image travels under the JSON key imageCoding.
        /// </summary>
        [JsonProperty("imageCoding")]
        public string BackgroundImage { get; set; }
        public double FontSize { get; set; }
        public double Height { get; set; }
        public string ImgUrl { get; set; }
        public string LableDirection { get; set; }
        public double Padding_right { get; set; }
        public double Padding_top { get; set; }
        public string PaperType { get; set; }
        public string PrintDirection { get; set; }
        public string Screenshot { get; set; }
        public string SupportHeatSensitive { get; set; }
        public double Width { get; set; }
    }
}

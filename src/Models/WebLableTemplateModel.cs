/*
 * Describes one material entry: its name, a thumbnail URL and a URL typed as object.
 */
namespace QUINModel
{
    public class WebLableTemplateModel
    {
        public string MaterialName { get; set; }
        public string MaterialThumbUrl { get; set; }
        public object MaterialUrl { get; set; }
    }
}

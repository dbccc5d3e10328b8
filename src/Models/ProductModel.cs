/*
 * Describes one product entry: icon URL, name, number and heat-sensitive support.
 */
namespace QUINModel
{
    public class ProductModel
    {
        public string productIconUrl { get; set; }
        public string productName { get; set; }
        public string productNum { get; set; }
        public bool supportHeatSensitive { get; set; }
    }
}

/*
 * Describes one label template entry: id, name, spec and path, with a ParentId and a Level that
 * place it in a hierarchy.
 */
namespace OBMETIAModel
{
    public class LableTemplateModel
    {
        public string LableId { get; set; }
        public string LableName { get; set; }
        public string LableSpec { get; set; }
        public int Level { get; set; }
        public string ParentId { get; set; }
        public string Path { get; set; }
    }
}

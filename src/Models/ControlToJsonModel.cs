/*
 * Groups a list of JsonDemoModel elements, one JsonPageModel and a list of JsonTableModel cells.
 */
using System.Collections.Generic;

namespace QUINModel
{
    public class ControlToJsonModel
    {
        public List<JsonDemoModel> jdmList { get; set; }
        public JsonPageModel jsonPageModel { get; set; }
        public List<JsonTableModel> jtList { get; set; }
    }
}

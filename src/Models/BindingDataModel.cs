/*
 * Groups a DataTable source, two string-to-string dictionaries and a JSON string for data binding,
 * with no logic.
 */
using System.Collections.Generic;
using System.Data;

namespace QUINModel
{
    public class BindingDataModel
    {
        public Dictionary<string, string> bindingDic { get; set; }
        public Dictionary<string, string> controlDic { get; set; }
        public DataTable dtSource { get; set; }
        public string json { get; set; }
    }
}

/*
 * Holds the sequence data settings exchanged with SequenceTextWindow: source text, step, count,
 * the generated DataTable, and IsSet once confirmed.
 */
using System.Data;

namespace QUINModel
{
    public class SequenceTextModel
    {
        public string ControlName { get; set; }
        public DataTable DtSource { get; set; }
        public bool IsSet { get; set; }
        public int SelfGrowth { get; set; }
        public int SelfGrowthCount { get; set; }
        public string SourceText { get; set; }
    }
}

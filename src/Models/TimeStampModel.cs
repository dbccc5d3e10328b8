/*
 * Data bag for a timestamp element. It holds the DateTime value, the selected format index and the
 * format string, a TimeStamp string, the current and previous preview strings, and the usual
 * layout values Hlength, Vlength, Wlength, Elength, Rotate, dBlank and paperMargin.
 */
using System;

namespace QUINModel
{
    public class TimeStampModel
    {
        public string ControlName { get; set; }
        public double dBlank { get; set; }
        public DateTime DtDateTime { get; set; }
        public double Elength { get; set; }
        public double Hlength { get; set; }
        public bool IsAgain { get; set; }
        public bool isHorizontal { get; set; }
        public double paperMargin { get; set; }
        public double Rotate { get; set; }
        public int SelectIndex { get; set; }
        public string StrOldPreview { get; set; }
        public string StrPreview { get; set; }
        public string TimeStamp { get; set; }
        public string TimeStampFormat { get; set; }
        public double Vlength { get; set; }
        public double Wlength { get; set; }
    }
}

/*
 * Carries print job options between the print dialogs. PrinterPTWindow reads PrinterName,
 * IsBulkPrint and RowsCount from it and writes back PrinterRange, CopyNumber and AutoPage.
 */
namespace QUINModel
{
    public class PrinterModel
    {
        public bool AutoPage { get; set; }
        public int CopyNumber { get; set; }
        public string ImageLight { get; set; }
        public string ImageTrans { get; set; }
        public bool IsAutoLenth { get; set; }
        public bool IsBulkPrint { get; set; }
        public bool LabelHorizontal { get; set; }
        public double? LableLength { get; set; }
        public string OutputType { get; set; }
        public int? PageMargins { get; set; }
        public string PageSize { get; set; }
        public int PrinterEndRow { get; set; }
        public string PrinterName { get; set; }
        public string PrinterRange { get; set; }
        public int PrinterStarRow { get; set; }
        /// <summary>
        /// For a bulk print, PrinterPTWindow fills the end row with this value and rejects any
        /// range that ends past it.
        /// </summary>
        public int? RowsCount { get; set; }
    }
}

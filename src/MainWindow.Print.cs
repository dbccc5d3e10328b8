/*
 * Prints the label designed on the main window's print grid and carries out its edit commands. A
 * print click gathers the label settings into a PrinterModel, refreshes the chosen printer's
 * serial number, port and MAC in Global.printerInfoModel, and opens a modal printer dialog. That
 * dialog raises PrinterWindow_TransfEventPrint, which scales the grid to the paper width, stores
 * the factor in Global.MatrixTransform and hands the grid to a device helper chosen by the printer
 * name. When a DataTable has been imported, any range other than the current view runs on a worker
 * task: for each row it fills the bound text boxes, barcodes and QR codes on the UI thread, then
 * prints. The remaining handlers cover copy, cut, paste, delete (with undo entries and removal of
 * imported columns) and text alignment.
 */
using Newtonsoft.Json;
using Microsoft.Win32;
using RenviRo.Tools;
using QUINModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Management;
using System.Printing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Path = System.IO.Path;


namespace RenviRo
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Nothing happens unless GetPrintGrid returns a grid. Printing itself is not done here:
        /// this handler only prepares a PrinterModel and opens a modal dialog, and the dialog's
        /// TransfEventPrint event later calls PrinterWindow_TransfEventPrint.
        /// </summary>
        private void btn_Print_Click(object sender, RoutedEventArgs e)
        {
            Grid printGrid = GetPrintGrid();

            if (printGrid != null)
            {
                if (string.IsNullOrWhiteSpace(Global.printerInfoModel.checkPrinterName))
                {
                    MessageBox.Show("没有找到可用打印机");
                }
                else {
                    // Resets the selection and the remembered control and text box names. Edit
                    // commands such as btn_Delete_Click check these names, so they act on nothing
                    // until the user selects something again.
                    ClearSelection(printGrid);
                    checkControlName = "";
                    checkRichTextBoxName = "";

                    // Auto length is the inverse of whether the fixed-length input is enabled.
                    // PrinterWindow_TransfEvent keeps the two in step by disabling LableLenth
                    // whenever IsAutoLenth is true.
                    bool IsAutoL = true;

                    if (LableLenth.IsEnabled)
                    {
                        IsAutoL = false;
                    }
                     // LableLenth.Value and num_Blank.Value are nullable and read through .Value,
                     // so an empty input throws InvalidOperationException. A combo box with no
                     // selected value throws NullReferenceException at ToString.
                     PrinterModel mes = new PrinterModel
                    {
                        PrinterName = Global.printerInfoModel.checkPrinterName,
                        OutputType = "标准",
                        PageSize = cb_lableWidth.SelectedValue.ToString(),
                        LableLength = LableLenth.Value.Value,
                        PageMargins = num_Blank.Value.Value,
                        LabelHorizontal = isHorizontal,
                        IsAutoLenth = IsAutoL
                    };

                    // Bulk mode is decided only by whether an imported table exists. RowsCount
                    // passes the table's row count to the dialog with the model.
                    if (dtSource != null)
                    {
                        mes.IsBulkPrint = true;
                        mes.RowsCount = dtSource.Rows.Count;
                    }
                    else {
                        mes.IsBulkPrint = false;
                    }

                    //获取串口打印机
                    SerialPortHelper serialPort = new SerialPortHelper();
                    // The returned array is read as serial number at index 0 and COM port at index
                    // 1, so it must hold at least two elements.
                    string[] strPrinterSN = serialPort.CheckSerialPort(Global.printerInfoModel.checkPrinterNum);

                    Global.printerInfoModel.checkPrinterSN = strPrinterSN[0];
                    Global.printerInfoModel.comNumber = strPrinterSN[1];

                    // A serial number of 17 characters or more is cut to the 15 characters that
                    // start at index 2; a shorter one is stored whole. For example, a 17-character
                    // reply keeps characters 2 through 16.
                    if (!(strPrinterSN[0].Length < 17))
                    {
                        Global.printerInfoModel.checkPrinterSN = strPrinterSN[0].Substring(2, 15);
                    }

                    if (!string.IsNullOrEmpty(Global.printerInfoModel.comNumber))
                    {
                        string macInfo = serialPort.GetPrinterMac(Global.printerInfoModel.comNumber);

                        // A MAC reply is used only when it has at least 14 characters; the 12
                        // characters from index 2 are kept. A shorter or blank reply leaves
                        // printerMac at its previous value.
                        if (!string.IsNullOrWhiteSpace(macInfo) && !(macInfo.Length < 14))
                        {
                            Global.printerInfoModel.printerMac = macInfo.Substring(2, 12);
                        }
                    }

                    // The heat-sensitive dialog subscribes only the print event. The other dialog
                    // also subscribes TransfEvent, so its page settings are written back to the
                    // designer.
                    if (Global.printerInfoModel.supportHeatSensitive)
                    {
                        PrinterPTWindow printerPTWindow = new PrinterPTWindow(mes);
                        printerPTWindow.Owner = this;
                        printerPTWindow.ShowInTaskbar = false;
                        printerPTWindow.TransfEventPrint += PrinterWindow_TransfEventPrint;
                        printerPTWindow.ShowDialog();
                    }
                    else {
                        PrinterWindow printerWindow = new PrinterWindow(mes);
                        printerWindow.Owner = this;
                        printerWindow.ShowInTaskbar = false;
                        printerWindow.TransfEvent += PrinterWindow_TransfEvent;
                        printerWindow.TransfEventPrint += PrinterWindow_TransfEventPrint;
                        printerWindow.ShowDialog();
                    }
                  
                }
            }

        }

        /// <summary>
        /// Reads the printer's PrinterStatus through WMI and returns it as a raw integer.
        /// Backslashes and single quotes are escaped because the name sits inside a quoted key of
        /// the object path, and a null name becomes an empty key. printer.Get() throws a
        /// ManagementException when no printer matches.
        /// </summary>
        public int getStatus(String printer_name)
        {
            string escapedName = (printer_name ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
            string Query = "win32_printer.DeviceId='" + escapedName + "'";
            System.Management.ManagementObject printer = new System.Management.ManagementObject(Query);
            printer.Get();
            int processingStatus = Convert.ToInt32(printer.Properties["PrinterStatus"].Value);
            return processingStatus; //get Printer status
        }

        /// <summary>
        /// 设置打印区域等比缩放
        /// </summary>
        /// <param name="Multiple"></param>
        private void SetMatrix(double Multiple)
        {
            // Applies a uniform scale of Multiple to the whole print grid through its
            // RenderTransform. The last background image is hidden while the scale is above 1 and
            // shown again otherwise, so SetMatrix(1) both removes the scaling and brings the image
            // back.
            Grid printGrid = GetPrintGrid();

            Image backgroundImage = null;

            // Only direct children of the grid are checked. If several are Images, the last one
            // wins, and images nested inside containers are never picked.
            foreach (UIElement item in printGrid.Children)
            {
                if (item is Image)
                {
                    backgroundImage = item as Image;
                }
            }

            this.Dispatcher.Invoke(new Action(() => {

                if (backgroundImage != null) {
                    
                    if (Multiple > 1) {
                        backgroundImage.Visibility = Visibility.Collapsed;
                    }
                    else {
                        backgroundImage.Visibility = Visibility.Visible;
                    }
                }

                MatrixTransform matrix = new MatrixTransform();

                // Scales both axes by Multiple around the grid's origin with no translation. For
                // example, Multiple 2 maps a point at (10, 5) to (20, 10).
                Matrix m = new Matrix(Multiple, 0, 0, Multiple, 0, 0);
                
                matrix.Matrix = m;

                printGrid.RenderTransform = matrix;
            }));
        }
        /// <summary>
        /// 打印参数指定打印机和大小
        /// </summary>
        /// <param name="printerModel"></param>
        private void PrinterWindow_TransfEventPrint(PrinterModel printerModel)
        {
            // A null model keeps the previous myPrinterModel. Any model passed in replaces it, and
            // PrintLabel and the batch worker read printer settings from that field.
            if (printerModel != null) {
               myPrinterModel = printerModel;
            }

            Grid printGrid = GetPrintGrid();

            if (printGrid != null)
            {
                // The scale factor is the target width in printer units divided by the grid's
                // printed width in pixels. For example, a heat-sensitive printer with PaperWidth
                // 50 gives 400; against a grid 200 pixels wide, the factor is 2.0.
                DPI dpi = new DPI();
                double printWidthPtoM = dpi.GetPxToMm(printGrid.ActualWidth);
                int printWidthPx = Convert.ToInt32(Math.Round(printGrid.ActualWidth, 0));
                double nPaperWidth = 58 * 8;

                if (Global.printerInfoModel.supportHeatSensitive)
                {
                    nPaperWidth = Global.printerInfoModel.PaperWidth * 8;
                }
                else
                {
                    PaperMarginsHelper paperMarginsHelper = new PaperMarginsHelper();

                    // On the other printers, the target width comes from the selected label width.
                    // When the label is horizontal, the grid's height is the dimension that runs
                    // across the paper, so height becomes the divisor.
                    nPaperWidth = paperMarginsHelper.GetByteLength(cb_lableWidth.SelectedValue.ToString());

                    if (isHorizontal)
                    {
                        printWidthPx = Convert.ToInt32(Math.Round(printGrid.ActualHeight, 0));
                    }
                    else
                    {
                        printWidthPx = Convert.ToInt32(Math.Round(printGrid.ActualWidth, 0));
                    }
                }

                double nPrintWidth = printWidthPx;

                // The factor is stored globally because PrintLabel, PrintBatchLabel and the device
                // helpers read it later, and the batch worker reapplies it for every row. A grid
                // of zero size makes this double division yield infinity rather than throw.
                Global.MatrixTransform = nPaperWidth / nPrintWidth;

                SetMatrix(Global.MatrixTransform);
            }
            Thread.Sleep(100);

            PageOrientation pageOrientation = PageOrientation.Landscape;

            if (!isHorizontal)
            {
                pageOrientation = PageOrientation.Portrait;
            }

            // Each device check below that fails undoes the scaling with SetMatrix(1) before
            // returning. Otherwise the grid would stay enlarged on screen.
            string printerName = "";

            if (Global.printerInfoModel.checkPrinterName.Equals("QY-M02"))
            {
                printerName = "POS-58";
            }
            else if (Global.printerInfoModel.checkPrinterName.Equals("QY-M210"))
            {
                printerName = "TSC TTP-245";
            }
            else if (Global.printerInfoModel.checkPrinterName.Equals("QY-M3"))
            {
                // The model served by M3Helper is asked whether it is online before anything is
                // sent. The other named models skip the serial-port check that follows.
                M3Helper m3Helper = new M3Helper();

                bool isOnline = m3Helper.GetCheckOnline();

                if (!isOnline)
                {
                    this.SetMatrix(1);
                    MessageBox.Show("打印机脱机!");
                    return;
                }
            }
            else if (string.IsNullOrWhiteSpace(Global.printerInfoModel.comNumber) && !Global.printerInfoModel.checkPrinterName.Equals("QY-M3"))
            {
                this.SetMatrix(1);
                MessageBox.Show("没有找到打印机，请确认是否正确连接。");
                return;
            }

            // The device is reported busy before printing and idle afterwards. In the batch path
            // the idle report moves into the task continuation, so it comes only after the worker
            // ends.
            QuinBackstageSelectHelper quinBackstageSelectHelper = new QuinBackstageSelectHelper();
            bool upTF = quinBackstageSelectHelper.UploadDeviceInfo("true");

            // Imported rows decide the range. Both "all" and "current" cover every row, while
            // "a_b" is a 1-based inclusive range turned into a 0-based start and an exclusive end.
            // For example, "3_5" gives start 2 and end 5, which prints rows 2, 3 and 4. A value
            // with no underscore leaves the previous start and end, and non-numeric parts make
            // Convert.ToInt32 throw FormatException.
            if (dtSource != null && dtSource.Rows.Count > 0)
            {
                if (printerModel.PrinterRange.Equals("all"))
                {
                    myPrinterModel.PrinterStarRow = 0;
                    myPrinterModel.PrinterEndRow = dtSource.Rows.Count;
                }
                else if (printerModel.PrinterRange.Equals("current"))
                {
                    myPrinterModel.PrinterStarRow = 0;
                    myPrinterModel.PrinterEndRow = dtSource.Rows.Count;
                }
                else
                {
                    if (printerModel.PrinterRange.Contains("_"))
                    {
                        string[] printerRange = printerModel.PrinterRange.Split('_');

                        myPrinterModel.PrinterStarRow = Convert.ToInt32(printerRange[0]) - 1;
                        myPrinterModel.PrinterEndRow = Convert.ToInt32(printerRange[1]);
                    }
                }

                // "current" prints the grid exactly as displayed, synchronously on this thread,
                // without filling it from the rows.
                if (printerModel.PrinterRange.Equals("current"))
                {
                    PrintLabel(printGrid, printerName, pageOrientation, myPrinterModel);
                }
                else
                {
                    // Batch printing runs off the UI thread, so the SetMatrix(1) that follows can
                    // run before the batch has started; the batch sets its own transform for each
                    // row in PrintBatchLabel. The device is reported idle once the batch has ended.
                    Task.Factory.StartNew(SchedulerWork).ContinueWith(t => quinBackstageSelectHelper.UploadDeviceInfo("false"));//开始打印
                    this.SetMatrix(1);
                    return;
                }
            }
            else {
                // Without imported rows, the single label on the grid is printed as it stands.
                PrintLabel(printGrid, printerName, pageOrientation, myPrinterModel);
            }

            // After a synchronous print, the scaling and the background image are restored before
            // the device is reported idle.
            this.SetMatrix(1);

            bool downTF = quinBackstageSelectHelper.UploadDeviceInfo("false");
        }

        /// <summary>
        /// 获取打印方法
        /// </summary>
        /// <param name="printGrid"></param>
        /// <param name="printerName"></param>
        /// <param name="pageOrientation"></param>
        /// <param name="printerModel"></param>
        private void PrintLabel(Grid printGrid, string printerName, PageOrientation pageOrientation, PrinterModel printerModel)
        {
            // Chooses the output path by the selected printer name, and every helper receives
            // Global.MatrixTransform so it knows how far the grid is scaled. Two named models have
            // their own helpers; every other model prints over the serial port found in
            // btn_Print_Click.
            if (Global.printerInfoModel.checkPrinterName.Equals("QY-M3"))
            {
                //m3是独立的一台打印机
                M3Helper m3Helper = new M3Helper();
                m3Helper.PrintByM3(printGrid, myPrinterModel, Global.MatrixTransform);
            }
            else if (Global.printerInfoModel.checkPrinterName.Equals("QY-M210")) {
                M210Helper m210Helper = new M210Helper();
                m210Helper.PrintByM210(printGrid, myPrinterModel, Global.MatrixTransform);
            }
            else
            {
                SerialPortPrintHelper serialPortPrintHelper = new SerialPortPrintHelper();
                // The callback reports print failure. Every call subscribes a new helper instance,
                // so a single print raises the handler at most once.
                serialPortPrintHelper.TransfEventPrintBack += SerialPortPrintHelper_TransfEventPrintBack;

                if (Global.printerInfoModel.supportHeatSensitive)
                {
                    serialPortPrintHelper.ComPrinterByTP(printGrid, Global.printerInfoModel.comNumber, 58, isHorizontal, printerModel, Global.MatrixTransform);
                }
                else {
                    P3100Helper p3100Helper = new P3100Helper();

                    // Non-heat-sensitive serial printing goes through P3100Helper with the
                    // selected label width as a string, and that helper receives no failure
                    // callback.
                    p3100Helper.ComPrinter(printGrid, Global.printerInfoModel.comNumber, cb_lableWidth.SelectedValue.ToString(), isHorizontal, printerModel, Global.MatrixTransform);
                }
            }
        }

        private void SerialPortPrintHelper_TransfEventPrintBack(bool isResult, string message)
        {
            // On failure, the notice is shown on a new thread, so this handler returns without
            // waiting for the message box to close.
            if (!isResult)
            {
                Thread t = new Thread(new ThreadStart(ShowOverheatMessage));//创建线程
                t.Start();
            }
        }

        private void ShowOverheatMessage()
        {
            AutoClosedMsgBox.Show("打印机温度过高，请等待......", "提示", 3000);
        }

        /// <summary>
        /// 循环打印
        /// </summary>
        private void SchedulerWork()
        {
            // Runs on a worker task, so every access to the grid goes through Dispatcher.Invoke.
            // With AutoPage, the whole row range is printed CopyNumber times and the background
            // image is hidden before each pass; a CopyNumber of 0 prints nothing. Without
            // AutoPage, the range is printed once.
            Image backgroundImage = null;

            if (myPrinterModel.AutoPage)
            {
                for (int i = 0; i < myPrinterModel.CopyNumber; i++)
                {
                    Grid printGrid = null;

                    if (printGrid == null)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            printGrid = GetPrintGrid();

                            foreach (UIElement item in printGrid.Children)
                            {
                                if (item is Image)
                                {
                                    backgroundImage = item as Image;
                                }
                            }

                            if (backgroundImage != null)
                            {
                                backgroundImage.Visibility = Visibility.Collapsed;
                            }
                        }));
                    }

                    PrintDataRows(printGrid);
                }
            }
            else
            {
                Grid printGrid = null;

                if (printGrid == null)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        printGrid = GetPrintGrid();
                    }));
                }

                PrintDataRows(printGrid);
            }
        }

        private void PrintDataRows(Grid printGrid)
        {
            // Fills and prints one label per row in [PrinterStarRow, PrinterEndRow). importDic
            // maps control names to column names, so each column is looked up by value to find
            // every control bound to it. An end beyond the copied row count makes Rows[i] throw
            // once i passes the last row.
            Image backgroundImage = null;
            // The rows and bindings are copied on the UI thread, so a delete or import during the
            // batch does not change them under this worker.
            DataTable dtSource = null;
            Dictionary<string, string> importDic = null;
            this.Dispatcher.Invoke(new Action(() => { dtSource = this.dtSource.Copy(); importDic = this.importDic == null ? null : new Dictionary<string, string>(this.importDic); }));

            for (int i = myPrinterModel.PrinterStarRow; i < myPrinterModel.PrinterEndRow; i++)
            {
                for (int j = 0; j < dtSource.Columns.Count; j++)
                {
                    string colName = dtSource.Columns[j].ColumnName;

                    if (importDic != null && importDic.Count > 0)
                    {
                        // Several controls may be bound to one column, and each of them is filled
                        // with the same cell value.
                        var strData = importDic.Where(q => q.Value == colName).Select(q => q.Key).ToList();

                        if (strData != null)
                        {
                            foreach (var item in strData)
                            {
                                if (!string.IsNullOrEmpty(item))
                                {
                                    string strValue = dtSource.Rows[i][j].ToString();

                                    RichTextBox richTextBox = null;
                                    Image image = null;
                                    ContentControl ccImage = null;

                                    double iRotate = 0;


                                    // The control is found through the grid's name scope and
                                    // updated on the UI thread, which owns the WPF elements.
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        // The control type is decided from substrings of its name,
                                        // and the text branch is tested first. A name containing
                                        // both "rtb" and "bar" is therefore treated as text.
                                        if (item.Contains("rtb") || item.Contains("tabMainGrid"))
                                        {
                                            richTextBox = printGrid.FindName(item) as RichTextBox;

                                            UpdateTb(richTextBox, strValue);
                                        }
                                        else if (item.Contains("bar") || item.Contains("qr"))
                                        {
                                            image = printGrid.FindName(item) as Image;
                                            // For a QR code, the image's parent is the
                                            // ContentControl whose size is used later. A barcode
                                            // image sits inside a Grid instead, so ccImage is null
                                            // there and the outer ccBar supplies the size.
                                            ccImage = image.Parent as ContentControl;

                                            // A QR code keeps its rotation on the image, a
                                            // barcode on its gridBar Grid.
                                            RotateTransform containerLayout = (item.Contains("bar") ? ((FrameworkElement)image.Parent).LayoutTransform : image.LayoutTransform) as RotateTransform;

                                            if (containerLayout != null) {
                                                iRotate = containerLayout.Angle;
                                            }

                                            if (item.Contains("bar"))
                                            {
                                                Grid gridBar = image.Parent as Grid;
                                                ContentControl ccBar = gridBar.Parent as ContentControl;
                                                // The barcode container's Tag holds its
                                                // BarCodeModel, as in the row preview.
                                                BarCodeModel bcm = ccBar.Tag as BarCodeModel;

                                                // The regenerated barcode copies type, width, text
                                                // display, alignment and start code from the
                                                // existing model. When the Tag holds no
                                                // BarCodeModel, the defaults are type 0, width 0,
                                                // text shown, alignment "0" and an empty start code.
                                                // Its size is the container's current size, and the
                                                // cell value becomes its content.
                                                BarCodeModel barcodeModel = new BarCodeModel
                                                {
                                                    BarType = (bcm != null ? bcm.BarType : 0),
                                                    BarWidth = (bcm != null ? bcm.BarWidth : 0),
                                                    Content = strValue,
                                                    isColName = false,
                                                    colName = colName,
                                                    IsAgain = true,
                                                    PreImageName = item,
                                                    left = 0,
                                                    top = 0,
                                                    Wlength = ccBar.ActualWidth,
                                                    Elength = ccBar.ActualHeight,
                                                    DisplayText = (bcm != null ? bcm.DisplayText : true),
                                                    textAlign = (bcm != null ? bcm.textAlign : "0"),
                                                    StarCode = (bcm != null ? bcm.StarCode : ""),
                                                    Rotate = iRotate
                                                };

                                                SetImportBarCode(barcodeModel);
                                            }
                                            else if (item.Contains("qr"))
                                            {
                                                SetQRCode(dtSource.Rows[i][colName].ToString(), "0", "0", iRotate, false, colName, true, item, 0, 0, ccImage.ActualWidth, ccImage.ActualHeight);
                                            }
                                        }
                                    }));
                                }
                            }
                        }
                    }
                }

                // Dispatcher.Invoke is synchronous, so all of this row's control updates have
                // already run on the UI thread before the worker pauses.
                Thread.Sleep(500);

                this.Dispatcher.Invoke(new Action(() =>
                {
                    foreach (UIElement item in printGrid.Children)
                    {
                        if (item is Image)
                        {
                            backgroundImage = item as Image;
                        }
                    }

                    if (backgroundImage != null)
                    {
                        backgroundImage.Visibility = Visibility.Collapsed;
                    }
                }));

                // The background image is hidden only while this row prints and is shown again
                // afterwards, so it appears on screen but not on the label.
                this.PrintBatchLabel(printGrid);

                this.Dispatcher.Invoke(new Action(() =>
                {
                    foreach (UIElement item in printGrid.Children)
                    {
                        if (item is Image)
                        {
                            backgroundImage = item as Image;
                        }
                    }

                    if (backgroundImage != null)
                    {
                        backgroundImage.Visibility = Visibility.Visible;
                    }
                }));

                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// 批量打印
        /// </summary>
        private void PrintBatchLabel(Grid printGrid)
        {
            PageOrientation pageOrientation = PageOrientation.Landscape;

            if (!isHorizontal)
            {
                pageOrientation = PageOrientation.Portrait;
            }

            // Scaling, sending to the device and resetting happen in one dispatcher call. No other
            // UI work can run between them, and each row is printed at Global.MatrixTransform even
            // though SetMatrix(1) was already called when the batch started.
            this.Dispatcher.Invoke(new Action(() =>
            {
                MatrixTransform transform = new MatrixTransform();
                Matrix scale = new Matrix(Global.MatrixTransform, 0, 0, Global.MatrixTransform, 0, 0);

                transform.Matrix = scale;
                printGrid.RenderTransform = transform;

                // The device choice matches PrintLabel, but here every branch receives
                // myPrinterModel, which holds the row range set by PrinterWindow_TransfEventPrint.
                if (Global.printerInfoModel.checkPrinterName.Equals("QY-M3"))
                {
                    //m3是独立的一台打印机
                    M3Helper m3Helper = new M3Helper();
                    m3Helper.PrintByM3(printGrid, myPrinterModel, Global.MatrixTransform);
                }
                else if (Global.printerInfoModel.checkPrinterName.Equals("QY-M210"))
                {
                    M210Helper m210Helper = new M210Helper();
                    m210Helper.PrintByM210(printGrid, myPrinterModel, Global.MatrixTransform);
                }
                else
                {

                    SerialPortPrintHelper serialPortPrintHelper = new SerialPortPrintHelper();
                    serialPortPrintHelper.TransfEventPrintBack += SerialPortPrintHelper_TransfEventPrintBack;

                    if (Global.printerInfoModel.supportHeatSensitive)
                    {
                        serialPortPrintHelper.ComPrinterByTP(printGrid, Global.printerInfoModel.comNumber, 58, isHorizontal, myPrinterModel, Global.MatrixTransform);
                    }
                    else {
                        P3100Helper p3100Helper = new P3100Helper();

                        p3100Helper.ComPrinter(printGrid, Global.printerInfoModel.comNumber, cb_lableWidth.SelectedValue.ToString(), isHorizontal, myPrinterModel, Global.MatrixTransform);
                    }
                }

                // Resets the scale to identity after each row, so the next row's text and barcode
                // updates are made at normal size.
                MatrixTransform resetTransform = new MatrixTransform();
                Matrix identity = new Matrix(1, 0, 0, 1, 0, 0);

                resetTransform.Matrix = identity;
                printGrid.RenderTransform = resetTransform;

            }));
        }

        private void UpdateTb(RichTextBox richTextBox, string text)
        {
            // Replaces the box's whole content with text, turning each "<br/>" into a line break.
            // Bold and italic are read over the full selection; GetPropertyValue returns
            // UnsetValue when the formatting is mixed, so they carry over only when uniform. They
            // are set on the box itself, which the new Run inherits, and they are only ever
            // switched on here, never off.
            if (richTextBox != null)
            {
                richTextBox.SelectAll();

                object fontWeight = richTextBox.Selection.GetPropertyValue(TextBlock.FontWeightProperty);

                if (fontWeight != DependencyProperty.UnsetValue && (System.Windows.FontWeight)fontWeight == System.Windows.FontWeights.Bold)
                {
                    richTextBox.FontWeight = System.Windows.FontWeights.Bold;
                }

                object fontStyle = richTextBox.Selection.GetPropertyValue(FontStyleProperty);

                if (fontStyle != DependencyProperty.UnsetValue && (System.Windows.FontStyle)fontStyle == System.Windows.FontStyles.Italic)
                {
                    richTextBox.FontStyle = System.Windows.FontStyles.Italic;
                }

                bool isUnderline = false;
                // Underline is not inherited from the box, so it is noted here and applied again
                // to the new content after the document is replaced.
                if (richTextBox.Selection.GetPropertyValue(Inline.TextDecorationsProperty) == System.Windows.TextDecorations.Underline)
                {
                    //下划线
                    isUnderline = true;
                }

                // A new FlowDocument with one paragraph and one run replaces the old document, so
                // local run formatting other than the three properties restored here is not kept.
                richTextBox.Document = new FlowDocument(new Paragraph(new Run(text.Replace("<br/>", "\r\n"))));

                if (isUnderline)
                {
                    richTextBox.SelectAll();
                    richTextBox.Selection.ApplyPropertyValue(TextBlock.TextDecorationsProperty, System.Windows.TextDecorations.Underline);
                }

            }
        }

        private void PrinterWindow_TransfEvent(PrinterModel printerModel)
        {
            // Writes the dialog's settings back to the designer. A null model is ignored, and an
            // empty PageSize leaves the label width and grid size unchanged. Orientation is
            // applied by calling the orientation button handlers with null arguments.
            if (printerModel != null)
            {
                if (!string.IsNullOrEmpty(printerModel.PageSize))
                {
                    cb_lableWidth.SelectedValue = printerModel.PageSize;
                    SetPrintGridSize(printerModel.PageSize);
                }

                num_Blank.Value = printerModel.PageMargins;
                LableLenth.Value = printerModel.LableLength;

                if (printerModel.IsAutoLenth)
                {
                    LableLenth.IsEnabled = false;
                    cb_Auto.IsChecked = true;
                    cb_FixedLength.IsChecked = false;
                }
                else
                {
                    LableLenth.IsEnabled = true;
                    cb_Auto.IsChecked = false;
                    cb_FixedLength.IsChecked = true;
                }

                if (printerModel.LabelHorizontal)
                {
                    btn_Horizontal_Click(null, null);
                }
                else
                {
                    btn_Vertical_Click(null, null);
                }
            }
        }

        private void btn_Copy_Click(object sender, RoutedEventArgs e)
        {
            PasteNum = 0;
            Grid printGrid = GetPrintGrid();

            if (printGrid != null)
            {
                // The selected control is found by its registered name. Table containers use their
                // own copy routine; any other control is copied with isCut true only when the
                // sender is the button named btn_Cut, so menu items and other callers copy without
                // the cut flag.
                UIElement getControl = printGrid.FindName(checkControlName) as UIElement;

                
                if (getControl != null)
                {
                    if (checkControlName.Contains("cc_table"))
                    {
                        CopyTableToClipboard(getControl);
                    }
                    else
                    {
                        bool isCut = false;

                        if (sender is Button)
                        {
                            Button button = sender as Button;

                            if (button != null)
                            {
                                if (button.Name.Equals("btn_Cut"))
                                    isCut = true;
                            }
                        }

                        CopyToClipboard(getControl, isCut);
                    }
                }
            }
        }

        private void btn_Paste_Click(object sender, RoutedEventArgs e)
        {
            // Pasting is delegated to the context menu's paste handler.
            cm_Paste_Click(sender, e);
        }

        private void btn_Cut_Click(object sender, RoutedEventArgs e)
        {
            PasteNum = 0;
            // A text panel whose box holds selected text has only that text cut; the panel stays.
            DockPanel dockPanel = GetPrintGrid()?.FindName(checkControlName) as DockPanel;
            bool isTextCut = dockPanel != null && dockPanel.Children.OfType<RichTextBox>().Any(o => !String.IsNullOrWhiteSpace(o.Selection.Text));
            // Copying must come before deleting: SetDeleteControl unregisters the control's name
            // and clears checkControlName, so a later lookup by name would find nothing.
            btn_Copy_Click(sender, e);
            if (!isTextCut)
            {
                btn_Delete_Click(sender, e);
            }
        }

        private void btn_Delete_Click(object sender, RoutedEventArgs e)
        {
            Grid printGrid = GetPrintGrid();

            if (printGrid != null)
            {
                // There are two modes. With no multi-selection list, the single control named by
                // checkControlName is removed; otherwise each listed name is removed. A call with
                // null sender and e is ignored while the selected text box has keyboard focus,
                // unless the box's name contains "rtb_date".
                if (checkAllList == null && checkControlName != "")
                {
                    if (checkRichTextBoxName != "" && !checkRichTextBoxName.Contains("rtb_date"))
                    {
                        RichTextBox getRichTextBox = printGrid.FindName(checkRichTextBoxName) as RichTextBox;

                        if (getRichTextBox != null)
                        {
                            if (e == null && sender == null && getRichTextBox.IsFocused)
                            {
                                return;
                            }
                        }
                    }

                    // The undo entry is recorded after removal and holds the removed element, so
                    // undoing can put back that same instance.
                    UIElement getControl = printGrid.FindName(checkControlName) as UIElement;

                    SetDeleteControl(printGrid, getControl);

                    CommandStack.AddUndo(getControl as FrameworkElement, CommandTypes.Delete);
                }
                else if (checkAllList != null)
                {
                    foreach (var item in checkAllList)
                    {
                        UIElement getControl = printGrid.FindName(item) as UIElement;
                        // checkControlName must be set to each item before SetDeleteControl runs,
                        // because that method unregisters and then clears whatever name it holds.
                        checkControlName = item;

                        SetDeleteControl(printGrid, getControl);

                        CommandStack.AddUndo(getControl as FrameworkElement, CommandTypes.Delete);
                    }

                    // Clearing and nulling the list returns the window to single-selection mode
                    // for the next delete.
                    checkAllList.Clear();
                    checkAllList = null;
                }
            }
        }

        /// <summary>
        /// 删除时的重绑定表格数据
        /// </summary>
        /// <param name="printGrid"></param>
        /// <param name="control"></param>
        private void SetDeleteControl(Grid printGrid, UIElement control)
        {
            // Removes the control from the grid and its name scope, and also undoes its data
            // binding. For a table, the imported columns bound to its cells are dropped; for an
            // image, its binding entry is dropped; for a text panel named "dp", both the column
            // named after its box and the linked column are dropped. Undo entries keep snapshots
            // of the table from before and after.
            if (control != null) {
                if (control is ContentControl) {
                    ContentControl ccItem = control as ContentControl;
                    if (ccItem != null && ccItem.Name.Contains("cc_table")) {
                        Grid mainGrid = ccItem.Content as Grid;

                        if (mainGrid != null)
                        {
                            DataTable dtClone = null;

                            if (dtSource != null)
                            {
                                // A copy made before any column is removed, so undo can restore
                                // the imported data as it was.
                                dtClone = dtSource.Copy();
                            }

                            string rtbName = "";
                            string tbName = "";

                            foreach (UIElement item in mainGrid.Children)
                            {
                                if (item is Grid)
                                {
                                    Grid childGrid = item as Grid;

                                    foreach (UIElement cItem in childGrid.Children)
                                    {
                                        if (cItem is RichTextBox)
                                        {
                                            RichTextBox rtb = cItem as RichTextBox;

                                            if (rtb != null)
                                            {
                                                string KeyName = "";

                                                if (importDic != null) {
                                                    if (importDic.ContainsKey(rtb.Name))
                                                    {
                                                        KeyName = importDic[rtb.Name];
                                                        rtbName = rtbName + rtb.Name + ",";
                                                        tbName = tbName + KeyName + ",";
                                                       
                                                    }
                                                }

                                                if (dtSource != null)
                                                {
                                                    // Columns are removed only when no data set is
                                                    // loaded. Once one column or fewer remains, the
                                                    // table is discarded and the data pane collapses,
                                                    // with LayoutRoot spanning all three rows. For
                                                    // example, if a table has 2 columns and one bound
                                                    // cell's column is deleted, 1 column remains, so the
                                                    // data is cleared.
                                                    if (dtSource.Columns.Contains(KeyName) && dsSource == null)
                                                    {
                                                        dtSource.Columns.Remove(KeyName);
                                                        dataGrid1.ItemsSource = null;
                                                        dataGrid1.ItemsSource = dtSource.DefaultView;
                                                    }

                                                    if (dtSource.Columns.Count <= 1 && dsSource == null)
                                                    {
                                                        dtSource.Clear();
                                                        dtSource = null;

                                                        Grid.SetRowSpan(LayoutRoot, 3);
                                                        grid_Table.Visibility = Visibility.Collapsed;
                                                        gs_2.Visibility = Visibility.Collapsed;
                                                    }
                                                }

                                                if (importDic != null && importDic.ContainsKey(rtb.Name))
                                                {
                                                    importDic.Remove(rtb.Name);

                                                    if (!(importDic.Count > 0))
                                                    {
                                                        ClearContextMenu();
                                                    }
                                                }

                                                // Each cell's text box and splitter name is
                                                // unregistered, so a later control can register the
                                                // same name again.
                                                rtb.UnregisterName(rtb.Name);
                                            }
                                        }

                                        if (cItem is GridSplitter)
                                        {
                                            GridSplitter gs = cItem as GridSplitter;

                                            gs.UnregisterName(gs.Name);
                                        }
                                    }
                                }
                            }

                            // Bound cell names and their column names are collected as comma
                            // lists; the trailing comma is trimmed, so "rtb_1,rtb_2," becomes
                            // "rtb_1,rtb_2". A serialized undo entry is added only when at least
                            // one cell was bound.
                            if (!string.IsNullOrWhiteSpace(rtbName))
                            {
                                rtbName = rtbName.Remove(rtbName.Length - 1, 1);
                                tbName = tbName.Remove(tbName.Length - 1, 1);

                                CommandStack.AddSerializeUndo(ccItem, CommandTypes.AddSerialize, dtClone, dtSource, rtbName, tbName);
                            }
                        }
                    }

                    if (ccItem != null)
                    {
                        Image img = ccItem.Content as Image;

                        if (img != null)
                        {
                            //删除二维码输入字段需要检测
                            if (importDic != null && importDic.ContainsKey(img.Name))
                            {
                                importDic.Remove(img.Name);

                                if (!(importDic.Count > 0))
                                {
                                    ClearContextMenu();
                                }
                            }
                        }
                    }
                }
                else if (control is DockPanel && checkControlName.Contains("dp")) {
                    DockPanel dp = control as DockPanel;

                    RichTextBox rtb = dp.Children[0] as RichTextBox;

                    if (rtb != null && dtSource != null) {
                        Point point = Mouse.GetPosition(rtb);

                        string linkName = "";
                        if (importDic != null)
                        {
                            if (importDic.ContainsKey(rtb.Name))
                            {
                                linkName = importDic[rtb.Name];
                            }
                        }

                        // For a text panel, the table is copied before its columns change, and the
                        // undo entry below is recorded whenever a table exists, even when the box
                        // was not bound.
                        DataTable dtClone = dtSource.Copy();

                        if (dtSource.Columns.Contains(rtb.Name))
                        {
                            dtSource.Columns.Remove(rtb.Name);
                            dataGrid1.ItemsSource = null;
                            dataGrid1.ItemsSource = dtSource.DefaultView;
                        }

                        if (dtSource.Columns.Contains(linkName) && dsSource == null)
                        {
                            dtSource.Columns.Remove(linkName);
                            dataGrid1.ItemsSource = null;
                            dataGrid1.ItemsSource = dtSource.DefaultView;
                        }

                        if (dtSource.Columns.Count <= 1 && dsSource == null)
                        {
                            dtSource.Clear();
                            dtSource = null;

                            Grid.SetRowSpan(LayoutRoot, 3);
                            grid_Table.Visibility = Visibility.Collapsed;
                            gs_2.Visibility = Visibility.Collapsed;
                        }

                        string tbName = "";
                        if (importDic != null)
                        {
                            if (importDic.ContainsKey(rtb.Name))
                            {
                                tbName = importDic[rtb.Name];
                            }
                        }

                        if (importDic != null && importDic.ContainsKey(rtb.Name))
                        {
                            importDic.Remove(rtb.Name);

                            if (!(importDic.Count > 0))
                            {
                                ClearContextMenu();
                            }
                        }

                        CommandStack.AddSerializeUndo(rtb, CommandTypes.AddSerialize, dtClone, dtSource, rtb.Name, tbName);
                    }
                }

                // Every branch ends here: the control leaves the grid, its name is freed, and the
                // selection name is cleared.
                printGrid.Children.Remove(control);
                printGrid.UnregisterName(checkControlName);
                checkControlName = "";
            }
        }

        private void btn_LeftAlign_Click(object sender, RoutedEventArgs e)
        {
            // The alignment buttons pass codes "0" to "3", which SetAlignment maps to left, right,
            // center and justify.
            this.SetAlignment("0");
        }

        private void btn_RightAlign_Click(object sender, RoutedEventArgs e)
        {
            this.SetAlignment("1");
        }

        private void btn_CenterAlign_Click(object sender, RoutedEventArgs e)
        {
            this.SetAlignment("2");
        }

        private void btn_JustifyAlign_Click(object sender, RoutedEventArgs e)
        {
            this.SetAlignment("3");
        }

        private void btn_TopAlign_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btn_BottomAlign_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btn_VerticalCenter_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// 设置文本框布局
        /// </summary>
        private void SetAlignment(string type)
        {
            // Acts only on the text box named by checkRichTextBoxName and sets alignment on its
            // whole document. An unknown code leaves the alignment unchanged but still records an
            // undo entry.
            Grid printGrid = GetPrintGrid();

            if (printGrid != null)
            {
                if (!string.IsNullOrEmpty(checkRichTextBoxName))
                {
                    RichTextBox richTextBox = printGrid.FindName(checkRichTextBoxName) as RichTextBox;

                    if (richTextBox != null)
                    {
                        if ("0".Equals(type))
                        {
                            //左
                            richTextBox.Document.TextAlignment = TextAlignment.Left;
                        }
                        else if ("1".Equals(type))
                        {
                            //右
                            richTextBox.Document.TextAlignment = TextAlignment.Right;
                        }
                        else if ("2".Equals(type))
                        {
                            //居中
                            richTextBox.Document.TextAlignment = TextAlignment.Center;
                        }
                        else if ("3".Equals(type))
                        {
                            //平衡
                            richTextBox.Document.TextAlignment = TextAlignment.Justify;
                        }

                        // The undo entry is recorded after the alignment is changed.
                        CommandStack.AddUndo(richTextBox, CommandTypes.RichTextBoxEdit);
                    }
                }
            }
        }
    }
}

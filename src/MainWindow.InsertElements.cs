/*
 * Inserts and re-edits the elements of a label layout: outside images, barcodes, QR codes, time
 * stamps, icons and sequence text bound to a data table. For a new element, a button handler opens
 * a modal dialog owned by the main window and subscribes to its TransfEvent. The matching handler
 * receives the model and either builds a new element on the grid returned by GetPrintGrid, or,
 * when the model's re-edit flag is set, finds the existing element by its registered name and
 * applies the changes. Double-clicking a barcode or QR image packs its current state into a model
 * and reopens the same dialog, so the edit comes back through the same handler. Each handler
 * records its change on CommandStack for undo, and moves and resizes are stored as deltas. The
 * handlers share window state such as checkControlName, checkRichTextBoxName, dtSource and
 * importDic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;
using System.Drawing.Printing;
using System.Data;
using System.Data.SqlClient;
using System.Timers;
using QUINModel;
using Newtonsoft.Json;
using System.Printing;

namespace RenviRo
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Receives the result of the outside-image dialog, and a null model does nothing. With
        /// IsAgain set, the existing image named PreImageName is updated in place and an undo entry
        /// is recorded. Otherwise the file becomes a new element through SetInsertImage with the
        /// source tag "outer". If no image with that name is found, nothing changes and no undo
        /// entry is added.
        /// </summary>
        private void OuterWindow_TransfEvent(OuterModel outerModel)
        {
            if (outerModel != null)
            {
                if (outerModel.IsAgain == true)
                {
                    Grid myGrid = GetPrintGrid();
                    Image image1 = myGrid.FindName(outerModel.PreImageName) as Image;
                    if (image1 != null)
                    {
                        // All deltas start at zero. If the image has no ContentControl parent, the
                        // undo entry therefore records no move or resize, only the rotation
                        // change.
                        double moveLeft = 0, moveTop = 0, moveWidth = 0, moveHeight = 0, oldAngle = 0;

                        // The image is reloaded only when the file path differs from the one kept
                        // in Tag, and Tag then keeps the new path.
                        if (!image1.Tag.ToString().Equals(outerModel.FilePath))
                        {
                            BitmapImage src = new BitmapImage();
                            src.BeginInit();
                            // OnLoad reads the file at once, so it is not kept open while shown.
                            src.CacheOption = BitmapCacheOption.OnLoad;
                            src.UriSource = new Uri(outerModel.FilePath);
                            src.EndInit();
                            image1.Source = src;
                            image1.Tag = outerModel.FilePath;
                        }
                        ContentControl cc = image1.Parent as ContentControl;
                        if (cc != null)
                        {

                            // moveLeft and moveTop are position deltas, and moveWidth and
                            // moveHeight are size deltas, taken before the new values are applied.
                            // The undo entry stores these differences, not absolute values. For
                            // example, moving Left from 10 to 25 gives moveLeft = 15.
                            moveLeft = outerModel.Hlength - cc.Margin.Left;
                            moveTop = outerModel.Vlength - cc.Margin.Top;

                            moveWidth = outerModel.Wlength - cc.Width;
                            moveHeight = outerModel.Elength - cc.Height;

                            cc.Margin = new Thickness(outerModel.Hlength, outerModel.Vlength, cc.Margin.Right, cc.Margin.Bottom);
                            cc.Height = outerModel.Elength;
                            cc.Width = outerModel.Wlength;
                        }

                        // The old angle is read before the new transform replaces it, and it is 0
                        // when the image had no RotateTransform. The undo entry needs both the old
                        // angle and the new one.
                        RotateTransform oldrotate = image1.LayoutTransform as RotateTransform;
                        if (oldrotate != null)
                        {
                            oldAngle = oldrotate.Angle;
                        }
                        RotateTransform rotate = new RotateTransform(outerModel.Rotate);
                        image1.LayoutTransform = rotate;
                        CommandStack.AddUndo(image1, CommandTypes.EditImageProperty, moveLeft, moveTop, moveWidth, moveHeight, oldAngle, outerModel.Rotate);
                    }
                }
                else
                {
                    SetInsertImage(outerModel.FilePath, "outer");
                }
            }
        }



        //添加图形内容
        private void btn_Shape_Click(object sender, RoutedEventArgs e)
        {
            // Only reveals the shape panel. No element is added and no undo entry is recorded
            // here.
            this.grid_Shape.Visibility = System.Windows.Visibility.Visible; //显示图片面板数据
        }

        //添加条形码
        private void btn_BarCode_Click(object sender, RoutedEventArgs e)
        {
            TabControlWithClose.UCTabItemWithClose TabSelectItem = (TabControlWithClose.UCTabItemWithClose)tabControl_1.SelectedItem;
            // With no open tab there is nothing to draw on, so the handler returns before any
            // dialog is created.
            if (TabSelectItem == null) { return; }
            BarCodeWindow2 barCodeWindow = new BarCodeWindow2();
            barCodeWindow.Owner = this;
            barCodeWindow.ShowInTaskbar = false;
            // The dialog's result arrives in BarCodeWindow_TransfEvent. ShowDialog blocks until
            // the dialog closes.
            barCodeWindow.TransfEvent += new BarCodeWindow2.TransfDelegate(BarCodeWindow_TransfEvent);

            barCodeWindow.ShowDialog();
        }

        /// <summary>
        /// Maps a width code to a pixel width by scaling a base size by the horizontal DPI over 72:
        /// "0" uses 50, "1" uses 75 and "2" uses 150. Any other string returns 0. For example, with
        /// Dpi_x 96, code "2" gives 150 * 96 / 72 = 200.
        /// </summary>
        private double GetBarCodeWidth(string strWidth)
        {
            double width = 0;
            DPI mDpi = new DPI();
            float xdpi = mDpi.Dpi_x;
            if (strWidth == "0")
            {
                width = 50 * xdpi / 72;
            }
            else if (strWidth == "1")
            {
                width = 75 * xdpi / 72;
            }
            else if (strWidth == "2")
            {
                width = 150 * xdpi / 72;
            }
            return width;
        }
        #region 添加条码

        //添加条码
        private void BarCodeWindow_TransfEvent(BarCodeModel barCodeModel)
        {
            if (barCodeModel != null)
            {
                // Both the new-barcode and re-edit paths come through here, and each marks the
                // barcode as not bound to a data column before DrawBarCode.
                barCodeModel.isColName = false;
                DrawBarCode(barCodeModel);
            }
        }
        #endregion

        #region 双击编辑条码或二维码所在的控件事件

        /// <summary>
        /// A click on an element's ContentControl makes it the single selection. It marks the
        /// control selected, stores its name in checkControlName, resets the drag flag, and clears
        /// and nulls checkAllList, so any group selection ends.
        /// </summary>
        private void ContentControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Control ctlSender = sender as Control;
            Selector.SetIsSelected(ctlSender, true);
            checkControlName = ctlSender.Name;
            isDragDropInEffect = false;

            if (checkAllList != null)
            {
                checkAllList.Clear();
                checkAllList = null;
            }
        }

        /// <summary>
        /// Only a double click reopens an editor. The image name is split on '_', and its first
        /// part chooses the path: "bar" reopens the barcode dialog and "qr" reopens the QR dialog.
        /// Any other prefix does nothing.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                isDragDropInEffect = false;

                double oldAngle = 0;
                if (sender is Image)
                {
                    Image image1 = (Image)sender;
                    string[] arr = image1.Name.Split('_');
                    if (arr[0] == "bar")
                    {
                        // A barcode image sits inside a Grid that sits inside the ContentControl.
                        // The rotation is read from that inner Grid, not from the image.
                        Grid grid1 = image1.Parent as Grid;
                        if (grid1 != null)
                        {
                            ContentControl cc = grid1.Parent as ContentControl;
                            RotateTransform oldrotate = grid1.LayoutTransform as RotateTransform;
                            if (oldrotate != null)
                            {
                                oldAngle = oldrotate.Angle;
                            }
                            Grid grid2 = GetPrintGrid();
                            // The ContentControl's origin is translated into print-grid
                            // coordinates. Hlength and Vlength are therefore positions relative to
                            // the print grid, not raw margin values.
                            Point point = cc.TranslatePoint(new Point(), grid2);

                            // These defaults are used when the ContentControl's Tag holds no
                            // BarCodeModel.
                            bool isDisplay = true;//是否有可读文字
                            string textAlign = "";//文本位置
                            string starCode = "";//起始字符
                            double pointWidth = 0;//最窄空白宽度
                            int multiple = 1;//条码间的空白宽度

                            BarCodeModel barCode = cc.Tag as BarCodeModel;
                            if (barCode != null)
                            {
                                isDisplay = barCode.DisplayText;
                                textAlign = barCode.textAlign;
                                starCode = barCode.StarCode;
                                pointWidth = barCode.PointWidth;
                                multiple = barCode.Multiple;
                            }

                            string barContent = "";
                            // The barcode content is taken from a TextBlock in the inner grid. If
                            // that TextBlock's Tag is a TextPropertyModel, barCodeText replaces
                            // the displayed text. When several TextBlocks exist, the last one
                            // wins. When there are none, the content stays empty.
                            foreach (UIElement item in grid1.Children)
                            {
                                if (item is TextBlock)
                                {
                                    TextBlock tbk = item as TextBlock;
                                    if (tbk != null)
                                    {
                                        barContent = tbk.Text;
                                        if (tbk.Tag != null)
                                        {
                                            TextPropertyModel bpm = tbk.Tag as TextPropertyModel;
                                            if (bpm != null)
                                            {
                                                barContent = bpm.barCodeText;
                                            }
                                        }
                                    }
                                }
                            }

                            string colName = "";
                            // The inner grid's Tag holds the bound column name. A null Tag leaves
                            // it empty.
                            if (grid1.Tag != null)
                            {
                                colName = grid1.Tag.ToString();
                            }
                            // The second and third name parts are parsed as integers for the type
                            // and the width code. For example, a name starting "bar_3_1" gives
                            // BarType 3 and BarWidth 1. IsAgain and PreImageName let the dialog's
                            // result be applied to this image instead of creating a new one.
                            BarCodeModel barCodeModel = new BarCodeModel()
                            {
                                BarType = Convert.ToInt32(arr[1]),
                                BarWidth = Convert.ToInt32(arr[2]),
                                DisplayText = isDisplay,
                                textAlign = textAlign,
                                StarCode = starCode,
                                Content = barContent,
                                IsAgain = true,        //是否重新编辑
                                PreImageName = image1.Name,//被编辑的Image的name
                                Hlength = point.X,      //被编辑的Image的边距
                                Vlength = point.Y,
                                Wlength = cc.ActualWidth,    //被编辑的Image的宽度高度
                                Elength = cc.ActualHeight,
                                IsSaveSize = true, //保存原来的高度，宽度
                                Rotate = oldAngle,
                                colName = colName,//源数据的列名，用于打印时赋值
                                dBlank = dBlankPX,
                                paperMargin = PaperMargin,
                                isHorizontal = isHorizontal,

                                PointWidth = pointWidth,
                                Multiple = multiple

                            };
                            // The edited model returns through BarCodeWindow_TransfEvent, the same
                            // handler that draws new barcodes.
                            BarCodeWindow2 barCodeWindow = new BarCodeWindow2(barCodeModel);
                            barCodeWindow.Owner = this;
                            barCodeWindow.ShowInTaskbar = false;
                            barCodeWindow.TransfEvent += new BarCodeWindow2.TransfDelegate(BarCodeWindow_TransfEvent);

                            barCodeWindow.ShowDialog();

                        }
                    }
                    else if (arr[0] == "qr")
                    {
                        // A QR image sits directly in a ContentControl, and its rotation is kept
                        // on the image itself.
                        ContentControl cc = image1.Parent as ContentControl;
                        RotateTransform oldrotate = image1.LayoutTransform as RotateTransform;
                        if (oldrotate != null)
                        {
                            oldAngle = oldrotate.Angle;
                        }
                        // The QR image's Tag is split on '_': the first part becomes BarType and
                        // the second CheckType. A third part, when present, is the bound column
                        // name. With fewer parts the column name stays empty.
                        string[] checkInfo = image1.Tag.ToString().Split('_');
                        string colName = "";
                        if (checkInfo.Length >= 3)
                        {
                            colName = checkInfo[2];
                        }
                        Grid grid2 = GetPrintGrid();
                        Point point = cc.TranslatePoint(new Point(), grid2);

                        // Content is taken from the ContentControl's Tag. FilePath receives the
                        // image's whole Tag string, not only one of its parts.
                        QRCodeModel qrcodeModel = new QRCodeModel()
                        {
                            IsAgain = true,        //是否重新编辑
                            PreImageName = image1.Name,//被编辑的Image的name
                            Content = cc.Tag.ToString(),
                            FilePath = image1.Tag.ToString(),
                            Hlength = point.X,      //被编辑的Image的边距
                            Vlength = point.Y,
                            Wlength = cc.ActualWidth,    //被编辑的Image的宽度高度
                            Elength = cc.ActualHeight,
                            IsSaveSize = true,   //保存原来的高度，宽度
                            Rotate = oldAngle,
                            dBlank = dBlankPX,
                            paperMargin = PaperMargin,
                            isHorizontal = isHorizontal,
                            BarType = checkInfo[0],
                            CheckType = checkInfo[1],
                            colName = colName     //源数据的列名，用于打印时赋值
                        };

                        QRCodeWindow qrcodeWindow = new QRCodeWindow(qrcodeModel);
                        qrcodeWindow.Owner = this;
                        qrcodeWindow.ShowInTaskbar = false;
                        qrcodeWindow.TransfEvent += new QRCodeWindow.TransfDelegate(QRCodeWindow_TransfEvent);

                        qrcodeWindow.ShowDialog();
                    }
                }
            }
        }


        #endregion

        //添加二维码
        private void btn_QRcode_Click(object sender, RoutedEventArgs e)
        {
            TabControlWithClose.UCTabItemWithClose TabSelectItem = (TabControlWithClose.UCTabItemWithClose)tabControl_1.SelectedItem;
            // With no open tab the handler returns before the QR dialog is created. Otherwise it
            // mirrors the barcode button and routes the result to QRCodeWindow_TransfEvent.
            if (TabSelectItem == null) { return; }
            QRCodeWindow qrcodeWindow = new QRCodeWindow();
            qrcodeWindow.Owner = this;
            qrcodeWindow.ShowInTaskbar = false;
            qrcodeWindow.TransfEvent += new QRCodeWindow.TransfDelegate(QRCodeWindow_TransfEvent);

            qrcodeWindow.ShowDialog();
        }

        #region 添加二维码

        //添加二维码
        private void QRCodeWindow_TransfEvent(QRCodeModel qRCodeModel)
        {
            // Both new QR codes and re-edited ones arrive here. Each is marked as not bound to a
            // data column before DrawQRCode handles it.
            if (qRCodeModel != null)
            {
                qRCodeModel.isColName = false;
                DrawQRCode(qRCodeModel);
            }
        }

        #endregion

        //添加时间戳
        private void btn_TimeStamp_Click(object sender, RoutedEventArgs e)
        {
            TabControlWithClose.UCTabItemWithClose TabSelectItem = (TabControlWithClose.UCTabItemWithClose)tabControl_1.SelectedItem;
            // With no open tab the time-stamp dialog is not opened.
            if (TabSelectItem == null) { return; }
            TimeStampWindow timeStampWindow = new TimeStampWindow();
            timeStampWindow.Owner = this;
            timeStampWindow.ShowInTaskbar = false;
            timeStampWindow.TransfEvent += new TimeStampWindow.TransfDelegate(TimeWindow_TransfEvent);

            timeStampWindow.ShowDialog();
        }

        #region 添加时间戳
        /// <summary>
        /// Applies the time-stamp dialog's result. Both paths set isNewWord and Global.isEdit. With
        /// IsAgain set, the RichTextBox named ControlName is moved, rotated and possibly re-texted.
        /// Otherwise a new DockPanel holding a read-only RichTextBox is built, registered, selected
        /// and recorded as an Add for undo.
        /// </summary>
        private void TimeWindow_TransfEvent(TimeStampModel timeStampModel)
        {
            if (timeStampModel != null)
            {
                isNewWord = true;

                Global.isEdit = true;
                Grid grid1 = GetPrintGrid();
                if (timeStampModel.IsAgain == true)
                {
                    RichTextBox rtb1 = grid1.FindName(timeStampModel.ControlName) as RichTextBox;
                    // The timestamp control is renamed using the chosen date and format index. The
                    // name is re-registered further down only when the preview text changed. A name
                    // another time stamp holds takes the next free second.
                    DateTime stamp = timeStampModel.DtDateTime;
                    // The loop stops on a name that is free or already held by rtb1 itself, so an
                    // unchanged date keeps the control's current name. For example, if the
                    // "...120000" name belongs to another stamp and "...120001" is free, the new
                    // name ends in 120001 followed by the format index.
                    while (grid1.FindName("rtb_date_" + stamp.ToString("yyyyMMddHHmmss") + "_" + timeStampModel.SelectIndex) is FrameworkElement named && named != rtb1)
                    {
                        stamp = stamp.AddSeconds(1);
                    }
                    string rtbName = "rtb_date_" + stamp.ToString("yyyyMMddHHmmss") + "_" + timeStampModel.SelectIndex;

                    DockPanel dockPanel = rtb1.Parent as DockPanel;
                    double moveTop = 0, moveLeft = 0, oldangle = 0;

                    if (dockPanel != null)
                    {
                        // The 5 subtracted here matches the 5-pixel margin the RichTextBox gets
                        // inside its DockPanel when it is created. For example, Hlength 40 with a
                        // current left margin of 20 sets the left margin to 35 and gives moveLeft
                        // 15.
                        moveLeft = timeStampModel.Hlength - 5 - dockPanel.Margin.Left;
                        moveTop = timeStampModel.Vlength - 5 - dockPanel.Margin.Top;
                        dockPanel.Margin = new Thickness(timeStampModel.Hlength - 5, timeStampModel.Vlength - 5, dockPanel.Margin.Right, dockPanel.Margin.Bottom);
                    }

                    // The old angle is captured before the new transform is set, so the undo entry
                    // can restore it. It is 0 when there was no RotateTransform.
                    RotateTransform oldrotate = rtb1.LayoutTransform as RotateTransform;
                    if (oldrotate != null)
                    {
                        oldangle = oldrotate.Angle;
                    }
                    RotateTransform rotate = new RotateTransform(timeStampModel.Rotate);
                    rtb1.LayoutTransform = rotate;

                    // The last undo argument tells whether the text changed. With false, only the
                    // move and rotation are recorded. With true, the tag, name and document were
                    // also replaced.
                    if (timeStampModel.StrOldPreview.Equals(timeStampModel.StrPreview))    //如果日期没发生变化，则就直接添加撤销
                    {
                        CommandStack.AddUndo(rtb1, CommandTypes.EditRtbProperty, moveLeft, moveTop, oldangle, timeStampModel.Rotate, false);
                    }
                    else   //否则要修改了。
                    {
                        dockPanel.Tag = timeStampModel.TimeStamp;  //修改时间戳参数
                        // The new tag carries only the chosen format and the font size from the
                        // old tag. No other field of the old TextPropertyModel is copied over.
                        TextPropertyModel tpm = new TextPropertyModel()
                        {
                            TimeStampFormat = timeStampModel.TimeStampFormat,
                            FontSize = (rtb1.Tag as TextPropertyModel).FontSize
                        };
                        rtb1.Tag = tpm;  //添加时间戳的类型

                        rtb1.Name = rtbName;

                        // The document is rebuilt with a single paragraph holding the preview
                        // text, which replaces any earlier content.
                        FlowDocument fdTimeStamp = new FlowDocument();//添加 
                        Paragraph pphMain = new Paragraph();          //创建一个段落 
                        Run runMain = new Run(timeStampModel.StrPreview);            //创建文本内容 
                        pphMain.Inlines.Add(runMain);                 //添加内容到段落中 
                        fdTimeStamp.Blocks.Add(pphMain);              //将文本段落加入到FlowDocument流文档中
                        rtb1.Document = fdTimeStamp;

                        // The new name is registered before the old one is unregistered, so
                        // FindName on the grid always resolves the control.
                        // Only a new name is swapped in; an unchanged name stays registered.
                        if (rtbName != timeStampModel.ControlName)
                        {
                            grid1.RegisterName(rtbName, rtb1);
                            grid1.UnregisterName(timeStampModel.ControlName);
                        }
                        CommandStack.AddUndo(rtb1, CommandTypes.EditRtbProperty, moveLeft, moveTop, oldangle, timeStampModel.Rotate, true);
                    }
                }
                else
                {
                    // The selection is cleared first, so only the new stamp ends up selected.
                    ClearSelection(grid1);
                    // The DockPanel name uses the current time down to four fractional-second
                    // digits. The RichTextBox name, built from the chosen date, is checked
                    // separately for clashes below.
                    string newName = System.DateTime.Now.ToString("yyyyMMddHHmmssffff");
                    string dpName = "dp_" + newName;
                    DockPanel dp = new DockPanel()
                    {
                        Margin = new Thickness(0, 0, 0, 0),
                        AllowDrop = true,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        VerticalAlignment = VerticalAlignment.Top,
                        Name = dpName,
                    };
                    dp.Tag = timeStampModel.TimeStamp;
                    dp.Background = GenerateRightObliqueLineBrush();

                    dp.MouseLeftButtonDown += new MouseButtonEventHandler(GridWords_MouseLeftButtonDown);
                    grid1.Children.Add(dp);
                    // The font size is kept as text in the tag. The re-edit path above copies it
                    // from there into its new tag.
                    TextPropertyModel tpm = new TextPropertyModel
                    {
                        TimeStampFormat = timeStampModel.TimeStampFormat,
                        FontSize = cb_FontSize.Text
                    };
                    RichTextBox rtb = new RichTextBox()
                    {
                        Margin = new Thickness(5, 5, 5, 5),
                        AllowDrop = true,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        BorderThickness = new Thickness(1),
                        VerticalAlignment = VerticalAlignment.Top,
                        BorderBrush = System.Windows.Media.Brushes.Transparent,
                        FontSize = Convert.ToInt32(cb_FontSize.Text) * FontSizeScale,
                        FontFamily = new FontFamily(cb_FontFamily.SelectedValue.ToString()),
                        IsReadOnly = true,
                        SelectionBrush = System.Windows.Media.Brushes.Transparent,
                        Tag = tpm
                    };
                    // A name another time stamp holds takes the next free second.
                    DateTime stamp = timeStampModel.DtDateTime;
                    while (grid1.FindName("rtb_date_" + stamp.ToString("yyyyMMddHHmmss") + "_" + timeStampModel.SelectIndex) != null)
                    {
                        stamp = stamp.AddSeconds(1);
                    }
                    string rtbName = "rtb_date_" + stamp.ToString("yyyyMMddHHmmss") + "_" + timeStampModel.SelectIndex;
                    rtb.Name = rtbName;

                    rtb.Document = new FlowDocument()
                    {
                        LineHeight = 1
                    };
                    // Whenever the text changes, the box width is set to the formatted text width
                    // including trailing whitespace plus 16. This keeps the read-only box sized to
                    // its content.
                    rtb.TextChanged += (o, q) => rtb.Width = rtb.Document.GetFormattedText().WidthIncludingTrailingWhitespace + 16;
                    rtb.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    FlowDocument fdTimeStamp = new FlowDocument();//添加
                    Paragraph pphMain = new Paragraph();          //创建一个段落 
                    Run runMain = new Run(timeStampModel.StrPreview);            //创建文本内容 
                    pphMain.Inlines.Add(runMain);                 //添加内容到段落中 
                    fdTimeStamp.Blocks.Add(pphMain);              //将文本段落加入到FlowDocument流文档中
                    rtb.Document = fdTimeStamp;
                    rtb.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(Rtb_PreviewMouseLeftButtonDown);
                    rtb.Loaded += new RoutedEventHandler(Rtb_Loaded);
                    rtb.GotFocus += new RoutedEventHandler(Rtb_GotFocus);

                    DPI mDpi = new DPI();
                    double hMargin = dp.Margin.Left;
                    double vMargin = dp.Margin.Top;
                    // The label width is the part of the selected value before the first 'm'. For
                    // example, "50mm" gives 50, which GetMmToPx converts to pixels.
                    double alableWidth = double.Parse(cb_lableWidth.SelectedValue.ToString().Split('m')[0]);//获取标签的宽度
                    double paperWidth = mDpi.GetMmToPx(alableWidth);

                    // In the horizontal layout the bottom margin is minus half the gap between the
                    // tab height and the paper width, and the right margin depends on the box
                    // width. The vertical layout swaps these two sides. For example, a tab 400
                    // high with a paper width of 300 gives a far margin of -50.
                    if (isHorizontal)
                    {
                        double farMargin = -((tabControl_1.ActualHeight - paperWidth) / 2.0);

                        dp.Margin = new Thickness(hMargin, vMargin, -(hMargin + rtb.Width + 10), farMargin);
                    }
                    else
                    {
                        double farMargin = -((tabControl_1.ActualWidth - paperWidth) / 2.0);
                        dp.Margin = new Thickness(hMargin, vMargin, farMargin, -(hMargin + rtb.Width + 10));
                    }
                    rtb.ContextMenu = this.FindResource("ContextMenu") as ContextMenu;
                    dp.Children.Add(rtb);
                    // Both names are registered after the DockPanel is in the grid, so later
                    // FindName lookups on the print grid, such as the re-edit path above, resolve
                    // them.
                    grid1.RegisterName(dpName, dp);
                    dp.RegisterName(rtbName, rtb);
                    // The new panel and box become the current selection, so later commands that
                    // read checkControlName or checkRichTextBoxName act on them.
                    this.checkControlName = dpName;
                    this.checkRichTextBoxName = rtbName;

                    CommandStack.AddUndo(dp, CommandTypes.Add);
                    SetDrag();
                }
            }
        }

        #endregion

        //添加图标
        private void btn_Icon_Click(object sender, RoutedEventArgs e)
        {
            // With no open tab the icon dialog is not opened.
            TabControlWithClose.UCTabItemWithClose TabSelectItem = (TabControlWithClose.UCTabItemWithClose)tabControl_1.SelectedItem;
            if (TabSelectItem == null) { return; }

            InsertIconWindow insertIconWindow = new InsertIconWindow();
            insertIconWindow.Owner = this;
            insertIconWindow.ShowInTaskbar = false;
            insertIconWindow.TransfEvent += new InsertIconWindow.TransfDelegate(insertIconWindow_TransfEvent);

            insertIconWindow.ShowDialog();
        }
        #region 添加图标
        /// <summary>
        /// Applies the icon dialog's result. Global.isEdit is set even when the model is null. The
        /// selection is cleared on both paths. With isAgin set, the image named ImageName gets the
        /// new source, box, tag and rotation, with deltas recorded for undo. Otherwise a new
        /// ContentControl holding the icon is built, registered and selected.
        /// </summary>
        private void insertIconWindow_TransfEvent(InsertIconModel insertIconModel)
        {
            Global.isEdit = true;
            if (insertIconModel != null)
            {
                BitmapImage imageSource = insertIconModel.ImageBase.Source as BitmapImage;
                Grid myGrid = GetPrintGrid();
                if (myGrid != null)
                {
                    ClearSelection(myGrid);
                    if (insertIconModel.isAgin == true)
                    {
                        Image image1 = myGrid.FindName(insertIconModel.ImageName) as Image;
                        if (image1 != null)
                        {
                            double moveLeft = 0, moveTop = 0, moveWidth = 0, moveHeight = 0, oldAngle = 0;
                            image1.Source = imageSource;
                            ContentControl cc = image1.Parent as ContentControl;
                            if (cc != null)
                            {

                                // Position and size deltas are taken before the new values are
                                // applied, as in the outside-image path. For example, a width
                                // going from 60 to 80 gives moveWidth 20.
                                moveLeft = insertIconModel.Hlength - cc.Margin.Left;
                                moveTop = insertIconModel.Vlength - cc.Margin.Top;

                                moveWidth = insertIconModel.Wlength - cc.Width;
                                moveHeight = insertIconModel.Elength - cc.Height;

                                cc.Margin = new Thickness(insertIconModel.Hlength, insertIconModel.Vlength, cc.Margin.Right, cc.Margin.Bottom);
                                cc.Height = insertIconModel.Elength;
                                cc.Width = insertIconModel.Wlength;
                            }

                            RotateTransform oldrotate = image1.LayoutTransform as RotateTransform;
                            if (oldrotate != null)
                            {
                                oldAngle = oldrotate.Angle;
                            }

                            // The Tag keeps the icon's two class values joined by '_', on both the
                            // edit and the insert paths.
                            image1.Tag = insertIconModel.ClassA + "_" + insertIconModel.ClassB;
                            RotateTransform rotate = new RotateTransform(insertIconModel.Rotate);
                            image1.LayoutTransform = rotate;

                            CommandStack.AddUndo(image1, CommandTypes.EditImageProperty, moveLeft, moveTop, moveWidth, moveHeight, oldAngle, insertIconModel.Rotate);
                        }
                    }
                    else
                    {
                        // A new icon is fitted to the grid's short side: the height in horizontal
                        // layout, the width otherwise. The height becomes shortSide - 4, and the
                        // width keeps the bitmap's aspect ratio. For example, with shortSide 104
                        // and a 200x100 pixel bitmap, the scale is 1.04 and the width is 208.
                        double hCount = 2;
                        double shortSide = 0;

                        if (isHorizontal)
                        {
                            shortSide = myGrid.ActualHeight;
                        }
                        else
                        {
                            shortSide = myGrid.ActualWidth;
                        }
                        double imageWidth = shortSide - 4;

                        if (imageSource != null)
                        {
                            double scale = shortSide / imageSource.PixelHeight;
                            imageWidth = scale * imageSource.PixelWidth;
                        }

                        // The icon name uses a timestamp to the second, so an icon added within
                        // the same second as an earlier one takes the next free second.
                        DateTime stamp = DateTime.Now;
                        while (myGrid.FindName("icon_" + stamp.ToString("yyyyMMddHHmmss")) != null)
                        {
                            stamp = stamp.AddSeconds(1);
                        }
                        string imageName = "icon_" + stamp.ToString("yyyyMMddHHmmss");
                        string ccName = "cc_" + imageName;
                        ContentControl cc = new ContentControl()
                        {
                            Width = imageWidth,
                            Height = shortSide - 4,
                            Name = ccName,
                            Margin = new Thickness(hCount, 2, hCount, 2),
                            HorizontalAlignment = HorizontalAlignment.Left,
                            VerticalAlignment = VerticalAlignment.Top
                        };
                        Style cc_style = this.FindResource("DesignerItemStyle") as Style;
                        cc.Style = cc_style;
                        cc.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(ContentControl_PreviewMouseLeftButtonDown);
                        // For printers with a built-in heat-sensitive element, the fitted size is
                        // replaced by a fixed 60 by 60.
                        if (Global.printerInfoModel.supportHeatSensitive)     //适合自带热敏元件的打印机
                        {
                            cc.Height = 60;
                            cc.Width = 60;
                        }
                        // Right and bottom margins are made negative so the control's layout
                        // extends to maxContrSize. For example, with maxContrSize 500, a left
                        // margin of 2 and a width of 100, the right margin is -398.
                        cc.Margin = new Thickness(cc.Margin.Left, cc.Margin.Top, -(maxContrSize - cc.Margin.Left - cc.Width), -(maxContrSize - cc.Margin.Top - cc.Height));

                        Image image = new Image();
                        image.Name = imageName;
                        image.Stretch = Stretch.Fill;
                        image.Source = imageSource;
                        image.Tag = insertIconModel.ClassA + "_" + insertIconModel.ClassB;
                        image.MouseLeftButtonDown += new MouseButtonEventHandler(Image_MouseLeftButtonDown);
                        image.ContextMenu = this.FindResource("ContextMenu") as ContextMenu;
                        cc.Content = image;
                        myGrid.Children.Add(cc);
                        // The ContentControl name is registered on the grid, and the image name on
                        // the control. The image name is the one the double-click and re-edit
                        // paths look up.
                        myGrid.RegisterName(ccName, cc);
                        cc.RegisterName(imageName, image);
                        checkControlName = cc.Name;
                        Selector.SetIsSelected(cc, true);

                        // The Add undo entry is recorded before SetDrag runs.
                        CommandStack.AddUndo(cc, CommandTypes.Add);

                        SetDrag();
                    }
                }
            }
        }
        #endregion

        //预定义场景
        private void btn_Scene_Click(object sender, RoutedEventArgs e)
        {
        }

        ////添加文本
        private void btn_SetText_Click(object sender, RoutedEventArgs e)
        {
            // Sequence text is refused while batch-imported data is loaded, and the message says
            // the two cannot coexist.
            if (dsSource != null && dsSource.Tables.Count > 0)
            {
                MessageBox.Show("批量导入与设置递变数据不能同时并存");
                return;
            }
            Grid myGrid = GetPrintGrid();
            if (myGrid != null)
            {
                // The target is the RichTextBox named by checkRichTextBoxName. Time stamps, whose
                // names contain "rtb_date", are skipped silently.
                RichTextBox rtb = myGrid.FindName(checkRichTextBoxName) as RichTextBox;
                if (rtb != null)
                {
                    if (rtb.Name.Contains("rtb_date"))
                    {
                        return;
                    }
                    string str = "";
                    TextRange textRange = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
                    str = textRange.Text.ToString();
                    // A text range's text ends with a line break. When the text has at least 3
                    // characters, a trailing "\r\n" is removed. For example, "AB1\r\n" becomes
                    // "AB1".
                    if (str.Length >= 3)
                    {
                        string laststr = str.Substring(str.Length - 2, 2);
                        if ("\r\n".Equals(laststr))     //最后一行默认会多个空格和一个空行，需要处理删去
                        {
                            str = str.Remove(str.Length - 2, 2);
                        }
                    }
                    // The text must contain at least one ASCII letter, digit or underscore, or a
                    // message asks for such text.
                    if (System.Text.RegularExpressions.Regex.Matches(str, "[a-z0-9A-Z_]+").Count > 0)
                    {
                        SequenceTextModel sequenceTextModel = new SequenceTextModel
                        {
                            ControlName = checkRichTextBoxName,
                            SourceText = str,
                            IsSet = true
                        };
                        // A read-only box has already been set up as sequence text, because
                        // SequenceTextWindow_TransfEvent marks it read-only. Its earlier settings
                        // are loaded from the tag so the dialog opens with them.
                        if (rtb.IsReadOnly)
                        {
                            TextPropertyModel tpm = rtb.Tag as TextPropertyModel;
                            if (tpm != null)
                            {
                                sequenceTextModel.SelfGrowth = tpm.SelfGrowth;
                                sequenceTextModel.SelfGrowthCount = tpm.SelfGrowthCount;
                                sequenceTextModel.SourceText = tpm.SourceText;
                            }
                        }
                        SequenceTextWindow sequenceTextWindow = new SequenceTextWindow(sequenceTextModel);
                        sequenceTextWindow.Owner = this;
                        sequenceTextWindow.ShowInTaskbar = false;
                        sequenceTextWindow.TransfEvent += new SequenceTextWindow.TransfDelegate(SequenceTextWindow_TransfEvent);

                        sequenceTextWindow.ShowDialog();
                    }
                    else
                    {
                        MessageBox.Show("请输入带字母或数字的文本");
                    }
                }
            }
        }

        #region 添加文本
        /// <summary>
        /// Binds a text box to a sequence column. importDic maps a control name to the column it is
        /// bound to. A control seen for the first time is mapped to its own name until the
        /// renumbering below gives it a "C" column. The model's DtSource is merged into dtSource,
        /// the columns are renamed C1, C2 and so on, the grid is rebound, and an undo entry holding
        /// the old and new tables is recorded.
        /// </summary>
        private void SequenceTextWindow_TransfEvent(SequenceTextModel sequenceTextModel)
        {
            if (sequenceTextModel != null)
            {
                if (importDic == null)
                {
                    importDic = new Dictionary<string, string>();
                }
                if (!importDic.ContainsKey(sequenceTextModel.ControlName))
                {
                    importDic.Add(sequenceTextModel.ControlName, sequenceTextModel.ControlName);
                }
                Grid myGrid = GetPrintGrid();
                RichTextBox rtbItem = myGrid.FindName(sequenceTextModel.ControlName) as RichTextBox;
                if (rtbItem != null)
                {
                    // Boxes whose name contains "tabMainGrid" keep their context menu. Every other
                    // box switches to ContextMenu2.
                    if (!rtbItem.Name.Contains("tabMainGrid"))
                    {
                        ContextMenu ctm = this.FindResource("ContextMenu2") as ContextMenu;
                        rtbItem.ContextMenu = ctm;
                    }

                    TextPropertyModel tpm = rtbItem.Tag as TextPropertyModel;

                    if (tpm != null)
                    {
                        tpm.SourceText = sequenceTextModel.SourceText;
                        tpm.SelfGrowth = sequenceTextModel.SelfGrowth;
                        tpm.SelfGrowthCount = sequenceTextModel.SelfGrowthCount;
                    }

                    // Marking the box read-only is what btn_SetText_Click checks to prefill the
                    // dialog on the next edit.
                    rtbItem.Tag = tpm;
                    rtbItem.IsReadOnly = true;
                }
                // oldSource keeps a copy of the table as it was before this merge, and the undo
                // entry stores it. It stays null when there was no table before.
                DataTable oldSource = null;
                // The first sequence takes the model's table as it is, so there are no old rows to
                // merge or trim.
                if (dtSource == null)
                {
                    oldSource = null;
                    dtSource = sequenceTextModel.DtSource;
                }
                else
                {
                    DataTable dtNewSource = sequenceTextModel.DtSource.Copy();
                    oldSource = dtSource.Copy();
                    string oldColName = "";
                    // For an already bound box the previous column, such as "C2", is removed
                    // before the new values are added. For a new box the mapped name is the box's
                    // own name, which is not yet a column, so nothing is removed.
                    if (importDic.ContainsKey(checkRichTextBoxName))
                    {
                        oldColName = importDic[checkRichTextBoxName];
                    }

                    if (dtSource.Columns.Contains(oldColName))
                    {
                        dtSource.Columns.Remove(oldColName);
                    }
                    dtSource.Columns.Add(checkRichTextBoxName);
                    if (dtSource.Rows.Count >= dtNewSource.Rows.Count)
                    {
                        for (int i = 0; i < dtNewSource.Rows.Count; i++)
                        {
                            // Values come from column 1 of the new table. When the current table
                            // has as many rows or more, any extra rows keep no value in the new
                            // column.
                            dtSource.Rows[i][checkRichTextBoxName] = dtNewSource.Rows[i][1].ToString();
                        }
                    }
                    else
                    {

                        for (int i = 0; i < dtSource.Rows.Count; i++)
                        {
                            dtSource.Rows[i][checkRichTextBoxName] = dtNewSource.Rows[i][1].ToString();
                        }
                        // Rows beyond the current table's length are appended, with their first
                        // column taken from the new table's column 0.
                        for (int i = dtSource.Rows.Count; i < dtNewSource.Rows.Count; i++)
                        {
                            DataRow dr = dtSource.NewRow();
                            dr[0] = dtNewSource.Rows[i][0];
                            dr[checkRichTextBoxName] = dtNewSource.Rows[i][checkRichTextBoxName];
                            dtSource.Rows.Add(dr.ItemArray);
                        }
                    }

                    // Rows whose every column after the first is blank are collected first and
                    // removed afterwards, so removing them doesn't shift the rows still being
                    // scanned.
                    List<DataRow> lstDr = new List<DataRow>();
                    for (int i = 0; i < dtSource.Rows.Count; i++)
                    {
                        bool isNull = true;
                        for (int j = 1; j < dtSource.Columns.Count; j++)
                        {
                            if (dtSource.Rows[i][j].ToString().Trim() != "")
                            {
                                isNull = false;
                            }
                        }
                        if (isNull)
                        {
                            lstDr.Add(dtSource.Rows[i]);
                        }
                    }
                    for (int i = 0; i < lstDr.Count; i++)
                    {
                        dtSource.Rows.Remove(lstDr[i]);
                    }
                }

                // Columns after the first are renamed C1, C2 and so on, and importDic is remapped
                // to match. For example, with {rtbA: "C1", rtbB: "rtbB"} and the columns C1 and
                // rtbB, C1 stays mapped to rtbA, and rtbB is remapped to "C2" before its column is
                // renamed.
                for (int i = 1; i < dtSource.Columns.Count; i++)
                {
                    string strCheck = "C" + i;
                    if (importDic.ContainsValue(dtSource.Columns[i].ColumnName))
                    {
                        string pKey = importDic.FirstOrDefault(q => q.Value == dtSource.Columns[i].ColumnName).Key;
                        importDic[pKey] = "C" + i;  //保存第几个控件绑定的列名
                    }
                    if (!importDic.ContainsValue(strCheck))
                    {
                        importDic[dtSource.Columns[i].ColumnName] = "C" + i;
                    }

                    dtSource.Columns[i].ColumnName = "C" + i;
                }

                // The grid shows the merged table. The batch-binding controls are hidden because
                // the two data modes cannot be used together.
                SetDataGridBinding(dtSource);

                txt_CheckTab.Visibility = System.Windows.Visibility.Hidden;
                cb_CheckSheet.Visibility = System.Windows.Visibility.Hidden;
                btn_Bind.Visibility = System.Windows.Visibility.Hidden;
                btn_Find.Visibility = System.Windows.Visibility.Hidden;
                string boundColName = "";
                // boundColName is the "C" column name now bound to this control, and it is recorded
                // for undo.
                if (importDic != null)
                {
                    if (importDic.ContainsKey(rtbItem.Name))
                    {
                        boundColName = importDic[rtbItem.Name];
                    }
                }
                // The undo entry stores the copy taken before the merge (null on the first
                // sequence), the current table, the box name and its bound column, so undo can
                // restore the earlier data and binding.
                CommandStack.AddSerializeUndo(rtbItem, CommandTypes.AddSerialize, oldSource, dtSource, rtbItem.Name, boundColName);
            }
        }
        #endregion
    }
}

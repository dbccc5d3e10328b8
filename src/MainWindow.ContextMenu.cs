/*
 * Handles the design surface's context-menu commands: paste, the property editors and fixed-angle
 * rotation. Paste does one of four things: it rebuilds controls from clipboard JSON, pastes into
 * the focused text box, adds a new text panel to the print grid, or inserts a dropped image file.
 * The property command finds the right-clicked element and works out its kind from its type and
 * the '_'-separated parts of its Name. It gathers the element's position, size, rotation and Tag
 * data into a model and opens a modal editor, whose TransfEvent handler applies the result.
 * Changes to the surface are recorded through CommandStack.AddUndo, and the light_contrast image
 * Tag written here is the same form parsed back when the editor reopens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using OBMETIAModel;
using QUINModel;
using System.Windows.Annotations;

using System.Windows.Threading;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml.Serialization;
using RenviRo.Tools;

namespace RenviRo
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Clipboard text is handled first, then a file drop list is checked on its own, so a
        /// clipboard holding both can add a panel and an image. When both sender and e are null, a
        /// focused text box is not pasted into. Any exception anywhere in the sequence is written
        /// to the exception log rather than thrown.
        /// </summary>
        private void cm_Paste_Click(object sender, RoutedEventArgs e) {
            // Counts pastes so each new text panel is offset 5 px further than the last, and
            // repeated pastes step down and right instead of stacking. Example: the third paste
            // places the panel at left 15, top 15.
            PasteNum ++;
            Grid DrawingGrid = GetPrintGrid();
            // Without a print grid nothing is pasted, though the counter has already advanced.
            if (DrawingGrid != null) {
                bool isJson = false;
                try {
                    bool isWord = true;
                    IDataObject iData = System.Windows.Clipboard.GetDataObject();
                    // Presence is tested with the Text format, but the value is read as
                    // UnicodeText; a null result skips all text handling.
                    if (iData.GetDataPresent(DataFormats.Text)) {
                        String text = (String)iData.GetData(DataFormats.UnicodeText);
                        if (text != null) {
                            try {
                                // The text counts as JSON only when it parses to an object. A
                                // parse error, or a top-level array or value whose cast to JObject
                                // throws, lands in the catch. A null result clears the flag as
                                // well.
                                JObject jo = (JObject)JsonConvert.DeserializeObject(text);
                                if (jo == null) {
                                    isWord = false;
                                }
                            } catch (Exception) {
                                isWord = false;
                            }
                            // isWord still true means the clipboard held a JSON object; it is
                            // converted into demo and table models and handed to ShowDemo to
                            // rebuild the controls.
                            if (isWord) {
                                List<JsonTableModel> tableList = new List<JsonTableModel>();
                                List<JsonDemoModel> demoList = ControlToJsonHelper.GetJsonToModel(text, out tableList);
                                ShowDemo(null, demoList, tableList, "", true);
                            } else {
                                // checkRichTextBoxName names the last selected text box. If that
                                // box is still found on the grid and has focus, the text goes into
                                // it through the box's own Paste, and no new panel is made.
                                if (checkRichTextBoxName != "") {
                                    RichTextBox tb = DrawingGrid.FindName(checkRichTextBoxName) as RichTextBox;
                                    if (tb != null) {
                                        if (tb.IsFocused) {
                                            if (!isWord) {
                                                if (e == null && sender == null) {
                                                    return;
                                                }
                                                tb.Paste();
                                                return;
                                            }
                                        }
                                    }
                                }
                                if (!isJson) {
                                    string str = "";
                                    // Line breaks become <br/> markers and one trailing marker is
                                    // dropped. Example: ab, CRLF, cd, CRLF becomes ab<br/>cd<br/>
                                    // and then ab<br/>cd; if several markers end the text, only
                                    // the last is removed.
                                    str = (text.ToString()).Replace("\r\n", "<br/>");

                                    // The length check keeps Substring from failing on text
                                    // shorter than the five-character marker.
                                    if (str.Length >= 5) {
                                        string last = str.Substring(str.Length - 5, 5);
                                        if ("<br/>".Equals(last)) {
                                            str = str.Remove(str.Length - 5, 5);
                                        }
                                    }

                                    // The timestamp, down to ten-thousandths of a second, gives
                                    // the panel and the box their own names with dp_ and rtb_
                                    // prefixes. cm_Property_Click later splits the box name on '_'
                                    // and treats a first part of rtb with a second part other than
                                    // date as plain text, which rtb_<time> satisfies.
                                    String time = System.DateTime.Now.ToString("yyyyMMddHHmmssffff");
                                    String panName = "dp_" + time;

                                    // The panel wraps the text box; its bottom margin here is only
                                    // temporary and is replaced at the end, once the box width is
                                    // known.
                                    DockPanel dp = new DockPanel() {
                                        Margin = new Thickness(0, 0, 0, -100),
                                        AllowDrop = true,
                                        HorizontalAlignment = HorizontalAlignment.Left,
                                        VerticalAlignment = VerticalAlignment.Top,
                                        Name = panName,

                                    };
                                    dp.Background = GenerateRightObliqueLineBrush();

                                    // Preview handlers let the panel react to clicks before the
                                    // inner box does. The shared ContextMenu resource gives the
                                    // panel the same menu whose PlacementTarget the handlers in
                                    // this class read.
                                    dp.PreviewMouseLeftButtonDown += GridWords_MouseLeftButtonDown;
                                    dp.PreviewMouseRightButtonDown += DockPanel_PreviewMouseRightButtonDown;
                                    dp.ContextMenu = (ContextMenu)FindResource("ContextMenu");
                                    DrawingGrid.Children.Add(dp);

                                    //设置文本域的属性
                                    TextPropertyModel tp = new TextPropertyModel();
                                    // The font size text is stored as typed in the tag model,
                                    // while the box's real size is that value times FontSizeScale.
                                    // Convert.ToInt32 throws on a non-integer entry, and the outer
                                    // catch logs it.
                                    tp.FontSize = cb_FontSize.Text;
                                    // The box starts with a transparent border and the family
                                    // chosen in cb_FontFamily. The tag model travels with it in
                                    // Tag, where cm_Property_Click reads TimeStampFormat back.
                                    RichTextBox rtb = new RichTextBox() {
                                        Margin = new Thickness(5),
                                        AllowDrop = true,
                                        HorizontalAlignment = HorizontalAlignment.Left,
                                        BorderThickness = new Thickness(1),
                                        VerticalAlignment = VerticalAlignment.Top,
                                        BorderBrush = Brushes.Transparent,
                                        FontSize = Convert.ToInt32(cb_FontSize.Text) * FontSizeScale,
                                        FontFamily = new System.Windows.Media.FontFamily(cb_FontFamily.SelectedValue.ToString()),
                                        Tag = tp,
                                    };
                                    string rtbName = "rtb_" + time;
                                    rtb.Name = rtbName;
                                    // This empty document with LineHeight 1 is replaced a few
                                    // lines below by the one holding the text; the event handlers
                                    // are wired in between.
                                    rtb.Document = new FlowDocument() { LineHeight = 1 };
                                    rtb.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                                    rtb.PreviewMouseLeftButtonDown += Rtb_PreviewMouseLeftButtonDown;
                                    rtb.Loaded += Rtb_Loaded;
                                    rtb.GotFocus += Rtb_GotFocus;
                                    rtb.PreviewMouseRightButtonDown += Rtb_PreviewMouseRightButtonDown;
                                    rtb.LostFocus += Rtb_LostFocus;
                                    rtb.TextChanged += Rtb_TextChanged;
                                    rtb.Document = new FlowDocument(new Paragraph(new Run(str)));
                                    // The box width follows the formatted text width plus 16 px of
                                    // padding, as on other text boxes; the margin below needs it.
                                    rtb.Width = rtb.Document.GetFormattedText().WidthIncludingTrailingWhitespace + 16;
                                    rtb.ContextMenu = (ContextMenu)FindResource("ContextMenu");
                                    dp.Children.Add(rtb);

                                    // The names are registered so later FindName lookups, such as
                                    // the one above for checkRichTextBoxName, can find the panel
                                    // and the box.
                                    DrawingGrid.RegisterName(panName, dp);
                                    dp.RegisterName(rtbName, rtb);

                                    // The previous selection is cleared before the new panel is
                                    // made the selected control.
                                    ClearSelection(DrawingGrid);

                                    // The panel gets its hatched brush again and the box a white
                                    // background, so the text reads over the hatching.
                                    if (rtb != null) {
                                        dp.Background = GenerateRightObliqueLineBrush();
                                        rtb.Background = Brushes.White;
                                    }
                                    checkControlName = dp.Name;//为了选中新建对象
                                    // Dropping the multi-selection list leaves the new panel as
                                    // the only selected object.
                                    if (checkAllList != null) {
                                        checkAllList.Clear();
                                        checkAllList = null;
                                    }
                                    // Left and top move 5 px per paste; right and bottom are
                                    // derived from the box width and maxContrSize. Example:
                                    // PasteNum 2 and width 116 give left 10, top 10, right 146
                                    // minus maxContrSize and bottom 30 minus maxContrSize.
                                    dp.Margin = new Thickness(PasteNum * 5, PasteNum * 5, rtb.Width + 5 * PasteNum + 20 - maxContrSize, 5 * PasteNum + 20 - maxContrSize);

                                    // The add is recorded for undo only once the panel is fully
                                    // built and placed on the grid; SetDrag is then called with
                                    // the new panel present.
                                    CommandStack.AddUndo(dp, CommandTypes.Add);
                                    SetDrag();
                                }
                                // This is reached only after a panel was created, because a paste
                                // into a focused box returns earlier.
                                isNewWord = false;
                            }

                        }
                    }
                    //当拖放多个图片时，只取其一
                    if (iData.GetDataPresent(DataFormats.FileDrop)) {
                        // Only the first dropped path is used. The type is the text after the last
                        // dot, upper-cased before comparing, so x.png and x.PNG both pass. A path
                        // without a dot yields the whole path as its type and is ignored.
                        string path = ((Array)iData.GetData(DataFormats.FileDrop)).GetValue(0).ToString();
                        if (!string.IsNullOrEmpty(path)) {
                            string[] pathArry = path.Split('.');
                            string type = pathArry[pathArry.Length - 1];

                            if (type.ToUpper().Equals("BMP") || type.ToUpper().Equals("JPG") || type.ToUpper().Equals("TIF") || type.ToUpper().Equals("PNG")) {
                                SetInsertImage(path, "insert");
                            }
                        }
                    }
                } catch (Exception ex) {
                    // Errors from clipboard access, JSON conversion, font parsing or control
                    // creation all end here and are only logged.
                    String str = ExceptionClass.GetExceptionMsg(ex, "数据异常\r\n");
                    ExceptionClass.WriteException(str);
                }
            }
        }
        /// <summary>
        /// Opens the matching editor for the right-clicked element. The target is the
        /// PlacementTarget of the menu holding the clicked item, one Parent step up, whereas the
        /// rotate handlers climb two. Each model is marked IsAgain and receives the position in
        /// DrawingGrid coordinates, the actual size, the current angle, the space width and the
        /// paper settings. Each dialog is modal, owned by this window, and reports back through
        /// TransfEvent.
        /// </summary>
        private void cm_Property_Click(object sender, RoutedEventArgs e)
        {
            // Drag-and-drop is switched off before any modal dialog opens.
            isDragDropInEffect = false;
            // Stays 0 when the element carries no RotateTransform.
            double Rotate = 0;
            UIElement upEle = ((ContextMenu)((MenuItem)e.Source).Parent).PlacementTarget;
            Grid DrawingGrid = GetPrintGrid();
            if (upEle is RichTextBox || upEle is DockPanel)
            {
                RichTextBox rtb = null;
                // A click on either the text box or its panel reaches the same box. A panel is
                // expected to hold the box as its first child, as paste builds it.
                if (upEle is RichTextBox) {
                    rtb = upEle as RichTextBox;//控件自身text属性修改后Text才真正被修改（未设置绑定）
                } else {
                     DockPanel dp = upEle as DockPanel;
                     rtb = dp.Children[0] as RichTextBox;
                }

                if (rtb != null)
                {
                    Point rtbPoint = rtb.TranslatePoint(new Point(), DrawingGrid);

                    DockPanel dockpanel = rtb.Parent as DockPanel;
                    // The reported position is the panel's, translated into grid coordinates, not
                    // the box's.
                    Point dpPoint = dockpanel.TranslatePoint(new Point(), DrawingGrid);
                    TextPropertyModel textProperty = rtb.Tag as TextPropertyModel;

                    // Only a RotateTransform on the box counts, which is where the rotate handlers
                    // below put it for text panels.
                    if (rtb.LayoutTransform is RotateTransform)
                    {
                        RotateTransform rtO = rtb.LayoutTransform as RotateTransform;
                        Rotate = rtO.Angle;
                    }
                    //------------时间回填start
                    string[] tmArray = rtb.Name.Split('_');
                    // Time-stamp boxes are named rtb_date_<time>_<index>. The third part is parsed
                    // with the exact format yyyyMMddHHmmss and the fourth is the selected index,
                    // so a time that does not match the format throws here. The panel Tag supplies
                    // the stamp text and must not be null.
                    if (rtb.Name.Contains("rtb_date") && tmArray[1].Equals("date"))
                    {
                        DateTime thisDate = DateTime.ParseExact(tmArray[2], "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);
                        TimeStampModel tsm = new TimeStampModel()
                        {
                            ControlName = rtb.Name,
                            DtDateTime = thisDate,
                            SelectIndex = Convert.ToInt32(tmArray[3]),
                            IsAgain = true,
                            Hlength = dpPoint.X + 5,//打印画布和页面有5的距离
                            Vlength = dpPoint.Y + 5,
                            Wlength = rtb.ActualWidth,
                            Elength = rtb.ActualHeight,
                            Rotate = Rotate,  //控件表明的旋转度数
                            dBlank = dBlankPX, //新增一个空格大小的准确值
                            paperMargin = PaperMargin,
                            isHorizontal = isHorizontal,
                            TimeStamp = dockpanel.Tag.ToString(),
                            TimeStampFormat = textProperty != null ? textProperty.TimeStampFormat : "" //点击回填，保留上次的时间进制形式
                        };

                        // TimeWindow_TransfEvent applies the edited stamp when the dialog reports
                        // back.
                        TimeStampWindow tsw = new TimeStampWindow(tsm);
                        tsw.Owner = this;
                        tsw.ShowInTaskbar = false;
                        tsw.TransfEvent += TimeWindow_TransfEvent;              //创建时间事件委托starts
                        tsw.ShowDialog();//创建时间事件委托end

                    }
                    //------------时间回填end  

                    if (tmArray[0].Equals("rtb") && !tmArray[1].Equals("date"))//类型为文本类型的获取
                    {  
                        // Any other rtb_ box, a pasted one included, is edited as plain text, and
                        // IsSaveSize keeps its current size in the dialog.
                        TextModel textModel = new TextModel{ 
                            TextType = "文本",
                            ControlName = rtb.Name, 
                            IsAgain = true,  
                            Hlength = dpPoint.X + 5,//打印画布和页面有5的距离
                            Vlength = dpPoint.Y + 5,
                            Wlength = rtb.ActualWidth,  
                            Elength = rtb.ActualHeight,  
                            IsSaveSize = true,  
                            Rotate = Rotate,  //控件表明的旋转度数
                            dBlank = dBlankPX, //新增一个空格大小的准确值
                            paperMargin = PaperMargin,
                            isHorizontal = isHorizontal,
                        };  
                        TextWindow textWindow = new TextWindow(textModel);  
                        textWindow.Owner = this;  
                        textWindow.ShowInTaskbar = false;  
                        textWindow.TransfEvent += TextWindow_TransfEvent;  
                        textWindow.ShowDialog();  
                    }  
                }
            }
            else if (upEle is Image)
            {
                // Images are told apart by the first Name part: bar, qr, insert, icon or outer.
                // Any other prefix opens nothing.
                Image barImage = upEle as Image;
                if (barImage != null)
                {
                    string iName = barImage.Name;
                    string[] typeArray = iName.Split('_');
                    // A barcode image sits in a Grid with its text, inside a ContentControl.
                    // Rotation is read from the Grid, while position and size come from the
                    // ContentControl. The second and third Name parts hold the bar type and width
                    // as integers.
                    if (typeArray[0] == "bar")
                    {
                        Grid parGrid = barImage.Parent as Grid;
                        ContentControl parBox = parGrid.Parent as ContentControl;
                        if (parGrid.LayoutTransform is RotateTransform)
                        {
                            RotateTransform rtO = parGrid.LayoutTransform as RotateTransform;
                            Rotate = rtO.Angle;
                        }
                        Point thisPoint = parBox.TranslatePoint(new Point(), DrawingGrid);
                        bool isShow = true;
                        string textAlign = "";
                        string StarCode = "";
                        double PointWidth = 0;//点的粗度
                        int Multiple = 1;//宽的倍数
                        
                        // Display settings come from the BarCodeModel kept in the box Tag. Without
                        // one, the defaults above stay: text shown, empty alignment and start
                        // code, point width 0 and multiple 1.
                        BarCodeModel bm = parBox.Tag as BarCodeModel;
                        if (bm != null)
                        {
                            isShow = bm.DisplayText;//显示文本
                            textAlign = bm.textAlign;//文本位置
                            StarCode = bm.StarCode;
                            PointWidth = bm.PointWidth;//XML码的点粗度
                            Multiple = bm.Multiple;//XML码的宽倍数
                        }
                        string contentStr = "";
                        // The content is the text of the TextBlock beside the image, replaced by
                        // the barCodeText in its tag model when present. If there are several
                        // TextBlocks, the last one wins.
                        foreach (UIElement ui in parGrid.Children)
                        {
                            if (ui is TextBlock)
                            {
                                TextBlock textBlock = ui as TextBlock;
                                if (textBlock != null)
                                {
                                    contentStr = textBlock.Text;
                                    if (textBlock.Tag != null)
                                    {
                                        TextPropertyModel pModel = textBlock.Tag as TextPropertyModel;
                                        if (pModel != null)
                                        {
                                            contentStr = pModel.barCodeText;//点击之前，已经对qrText复制过一次，这时颠倒也不影响打印
                                        }

                                    }
                                }
                            }
                        }
                        // The grid Tag, when set, carries the column header text kept as colName.
                        string colName = "";
                        if (parGrid.Tag != null)
                        {
                            colName = parGrid.Tag.ToString();
                        }
                        BarCodeModel barModel = new BarCodeModel() { 
                            BarType = Convert.ToInt32(typeArray[1]), 
                            BarWidth = Convert.ToInt32(typeArray[2]), 
                            DisplayText = isShow, 
                            textAlign = textAlign, 
                            StarCode = StarCode, 
                            Content = contentStr, //回填条码对象的内容
                            IsAgain = true, //设置为回填状态
                            PreImageName = iName, 
                            Hlength = thisPoint.X, //上移后的x坐标
                            Vlength = thisPoint.Y, //上移后的y坐标
                            Wlength = parBox.ActualWidth, //宽度
                            Elength = parBox.ActualHeight, //高度
                            IsSaveSize = true, //(保留原始大小)
                            Rotate = Rotate,  //(保存控件上一次的角度)
                            colName = colName, //记录表头文本字符串
                            dBlank = dBlankPX, //新增一个空格大小的准确值
                            paperMargin = PaperMargin,
                            isHorizontal = isHorizontal,
                            PointWidth = PointWidth,
                            Multiple = Multiple
                        };
                        BarCodeWindow2 bcw = new BarCodeWindow2(barModel);
                        bcw.Owner = this;
                        bcw.ShowInTaskbar = false;
                        // BarCodeWindow_TransfEvent applies the result. The TextBlock branch below
                        // opens the same dialog.
                        bcw.TransfEvent += BarCodeWindow_TransfEvent;
                        bcw.ShowDialog();//条形码窗体
                    }
                    else
                    {
                        // For the other image kinds the Image sits directly in a ContentControl,
                        // and the rotation is read from the Image itself.
                        ContentControl parBox = barImage.Parent as ContentControl;
                        if (barImage.LayoutTransform is RotateTransform)
                        {
                            RotateTransform rtO = barImage.LayoutTransform as RotateTransform;
                            Rotate = rtO.Angle;
                        }
                        Point thisPoint = parBox.TranslatePoint(new Point(), DrawingGrid);
                        if (typeArray[0] == "qr")
                        {
                            // The QR image Tag is split on '_': part one is the bar type, part two
                            // the check type, and an optional part three the column name, so the
                            // Tag needs at least two parts. The whole Tag string also goes into
                            // FilePath, and the content comes from the box Tag.
                            string[] qrType = barImage.Tag.ToString().Split('_');
                            string checkTypeS = "";
                            if (qrType.Length >= 3)
                            {
                                checkTypeS = qrType[2];
                            }
                            QRCodeModel qrModel = new QRCodeModel()
                            {
                                IsAgain = true,
                                PreImageName = iName,
                                Content = parBox.Tag.ToString(),//回填二维码对象的内容
                                FilePath = barImage.Tag.ToString(),//二维码图片
                                Hlength = thisPoint.X, //上移后的x坐标
                                Vlength = thisPoint.Y, //上移后的y坐标
                                Wlength = parBox.ActualWidth, //宽度
                                Elength = parBox.ActualHeight, //高度
                                IsSaveSize = true, //(保留原始大小)
                                Rotate = Rotate,  //(保存控件上一次的角度)
                                dBlank = dBlankPX, //新增一个空格大小的准确值
                                paperMargin = PaperMargin,
                                isHorizontal = isHorizontal,
                                BarType = qrType[0],
                                CheckType = qrType[1],
                                colName = checkTypeS
                            };
                            QRCodeWindow qrw = new QRCodeWindow(qrModel);
                            qrw.Owner = this;
                            qrw.ShowInTaskbar = false;
                            qrw.TransfEvent += QRCodeWindow_TransfEvent;
                            qrw.ShowDialog();//二维码窗体
                        }
                        else if (typeArray[0] == "insert")
                        {
                            // Brightness and contrast default to 100 each. A box Tag in the form
                            // light_contrast, as InsertImageWindow_TransfEvent writes it,
                            // overrides them. Example: Tag 120_80 gives Light 120 and Contrast 80.
                            double Light = 100;
                            double Contrast = 100;
                            BitmapSource biMapSource = null;
                            // The current bitmap is passed to the dialog as both the base and the
                            // working source.
                            biMapSource = (BitmapSource)barImage.Source;
                            if (parBox.Tag != null)
                            {
                                string[] tagInsert = parBox.Tag.ToString().Split('_');
                                Light = double.Parse(tagInsert[0]);
                                Contrast = double.Parse(tagInsert[1]);
                            }
                            InsertImageModel imModel = new InsertImageModel()
                            {
                                ControlCName = parBox.Name,
                                ControlImageName = barImage.Name,
                                ImagePath = barImage.Tag.ToString(),//插入的图片
                                Light = Light,
                                ImageBase = biMapSource,
                                ImageSource = biMapSource,
                                Contrast = Contrast,
                                Hlength = thisPoint.X, //上移后的x坐标
                                Vlength = thisPoint.Y, //上移后的y坐标
                                Wlength = parBox.ActualWidth, //宽度
                                Elength = parBox.ActualHeight, //高度
                                IsSaveSize = true, //(保留原始大小)
                                Rotate = Rotate,  //(保存控件上一次的角度)
                                dBlank = dBlankPX, //新增一个空格大小的准确值
                                paperMargin = PaperMargin,
                                isHorizontal = isHorizontal
                            };

                            InsertImageWindow imWindow = new InsertImageWindow(imModel);
                            imWindow.Owner = this;
                            imWindow.ShowInTaskbar = false;
                            imWindow.TransfEvent += InsertImageWindow_TransfEvent;
                            imWindow.ShowDialog();//插入图片窗体
                        }//---------------------以上为插入图片
                        else if (typeArray[0] == "icon")
                        {
                            string classA = "";
                            string classB = "";
                            // Icon tags longer than three characters are split into two class
                            // parts; a shorter or null Tag leaves both empty.
                            if (barImage.Tag != null && barImage.Tag.ToString().Length > 3)
                            {
                                string[] tagInsert = barImage.Tag.ToString().Split('_');
                                classA = tagInsert[0].ToString();
                                classB = tagInsert[1].ToString();
                            }
                            InsertIconModel iconModel = new InsertIconModel()
                            {
                                ControlName = parBox.Name,
                                ImageName = barImage.Name,
                                ImageBase = barImage,
                                ClassA = classA,
                                ClassB = classB,
                                isAgin = true,
                                Hlength = thisPoint.X, //上移后的x坐标
                                Vlength = thisPoint.Y, //上移后的y坐标
                                Wlength = parBox.ActualWidth, //宽度
                                Elength = parBox.ActualHeight, //高度
                                IsSaveSize = true, //(保留原始大小)
                                Rotate = Rotate,  //(保存控件上一次的角度)
                                dBlank = dBlankPX, //新增一个空格大小的准确值
                                paperMargin = PaperMargin,
                                isHorizontal = isHorizontal
                            };

                            InsertIconWindow iconWindow = new InsertIconWindow(iconModel);
                            iconWindow.Owner = this;
                            iconWindow.ShowInTaskbar = false;
                            iconWindow.TransfEvent += insertIconWindow_TransfEvent;
                            iconWindow.ShowDialog();//图标窗体
                        }//---------------------以上为插入图标
                        else if (typeArray[0] == "outer")
                        {
                            // External pictures keep their file path in the image Tag.
                            OuterModel outerModel = new OuterModel()
                            {
                                IsAgain = true,
                                PreImageName = iName,
                                Hlength = thisPoint.X, //上移后的x坐标
                                Vlength = thisPoint.Y, //上移后的y坐标
                                Wlength = parBox.ActualWidth, //宽度
                                Elength = parBox.ActualHeight, //高度
                                IsSaveSize = true, //(保留原始大小)
                                Rotate = Rotate,  //(保存控件上一次的角度)
                                FilePath = barImage.Tag.ToString(),//外部图片
                                dBlank = dBlankPX, //新增一个空格大小的准确值
                                paperMargin = PaperMargin,
                                isHorizontal = isHorizontal
                            };
                            OuterWindow ow = new OuterWindow(outerModel);
                            ow.Owner = this;
                            ow.ShowInTaskbar = false;
                            ow.TransfEvent += OuterWindow_TransfEvent;
                            ow.ShowDialog();//外部图片窗体
                        }
                    }
                }
            }
            else if(upEle is System.Windows.Controls.TextBlock){
                TextBlock textBlock = upEle as TextBlock;
                if (textBlock != null)
                {
                    // Clicking the text under a barcode opens the same editor as clicking its
                    // image. Here the type and width come from the stored BarCodeModel, and are 0
                    // without one, instead of from the Name. PreImageName is taken from the last
                    // Image in the grid.
                    if (textBlock.Name.Contains("txBar"))
                    {
                        Grid parGrid = textBlock.Parent as Grid;
                        ContentControl parBox = parGrid.Parent as ContentControl;
                        if (parGrid.LayoutTransform is RotateTransform)
                        {
                            RotateTransform rtO = parGrid.LayoutTransform as RotateTransform;
                            Rotate = rtO.Angle;
                        }
                        Point thisPoint = parBox.TranslatePoint(new Point(), DrawingGrid);
                        bool isShow = true;
                        string textAlign = "";
                        string StarCode = "";
                        int BarType = 0;
                        int BarWidth = 0;
                        double PointWidth = 0;//点的粗度
                        int Multiple = 1;//宽的倍数
                        BarCodeModel bm = parBox.Tag as BarCodeModel;
                        if (bm != null)
                        {
                            isShow = bm.DisplayText;//显示文本
                            textAlign = bm.textAlign;//文本位置
                            StarCode = bm.StarCode;

                            BarType = bm.BarType;
                            BarWidth = bm.BarWidth;
                            PointWidth = bm.PointWidth;//XML码的点粗度
                            Multiple = bm.Multiple;//XML码的宽倍数
                        }
                       
                        string iName = "";
                        foreach (UIElement ui in parGrid.Children)
                        {
                            if (ui is Image)
                            {
                                Image barImage = ui as Image;
                                if (barImage != null)
                                    iName = barImage.Name;
                            }
                        }
                        string colName = "";
                        if (parGrid.Tag != null)
                        {
                            colName = parGrid.Tag.ToString();
                        }
                        // The shown text is used unless the tag model holds barCodeText.
                        String contentStr = textBlock.Text;
                        if (textBlock.Tag != null)
                        {
                            TextPropertyModel pModel = textBlock.Tag as TextPropertyModel;
                            if (pModel != null)
                            {
                                contentStr = pModel.barCodeText;//点击之前，已经对qrText复制过一次，这时颠倒也不影响打印
                            }

                        }
                        BarCodeModel barModel = new BarCodeModel()
                        {
                            BarType = BarType,
                            BarWidth = BarWidth,
                            DisplayText = isShow,
                            textAlign = textAlign,
                            StarCode = StarCode,
                            Content = contentStr,//回填条码对象的内容
                            IsAgain = true,
                            PreImageName = iName,
                            Hlength = thisPoint.X, //上移后的x坐标
                            Vlength = thisPoint.Y, //上移后的y坐标
                            Wlength = parBox.ActualWidth, //宽度
                            Elength = parBox.ActualHeight, //高度
                            IsSaveSize = true, //(保留原始大小)
                            Rotate = Rotate,  //(保存控件上一次的角度)
                            colName = colName, //记录表头数据字符
                            dBlank = dBlankPX, //新增一个空格大小的准确值
                            paperMargin = PaperMargin,
                            isHorizontal = isHorizontal,
                            PointWidth = PointWidth,
                            Multiple = Multiple
                        };
                        BarCodeWindow2 bcw = new BarCodeWindow2(barModel);
                        bcw.Owner = this;
                        bcw.ShowInTaskbar = false;
                        bcw.TransfEvent += BarCodeWindow_TransfEvent;
                        bcw.ShowDialog();//条形码窗体
                    }
                }
            }
        }


        /// <summary>
        /// Applies the image dialog's result to the named Image and its ContentControl. Each undo
        /// value is the new value minus the old, taken before the new values are written, so the
        /// order of these steps matters. Example: an old left margin of 40 and a new Hlength of 55
        /// record 15. The entry also keeps the old and the new angle.
        /// </summary>
        private void InsertImageWindow_TransfEvent(InsertImageModel insertImageModel) {
            if (insertImageModel != null) {
                Grid drawingGrid = GetPrintGrid();
                // Without a matching Image the result is dropped and nothing is recorded for undo.
                Image imgCtrl = drawingGrid.FindName(insertImageModel.ControlImageName) as Image;
                if (imgCtrl != null) {
                    double orihlength = 0;
                    double orivlength = 0;
                    double oriwlength = 0;
                    double orielength = 0;
                    double orirotate = 0;
                    //====回退功能代码==给出修改前的值
                    imgCtrl.Source = insertImageModel.ImageBase;//设置图片
                    // Position and size live on the ContentControl around the image. If the parent
                    // is anything else, only the picture and the rotation change, and the deltas
                    // stay 0.
                    ContentControl parBox = imgCtrl.Parent as ContentControl;//父元素是ContenControl的
                    if (parBox != null) {
                        orihlength = insertImageModel.Hlength - parBox.Margin.Left;
                        orivlength = insertImageModel.Vlength - parBox.Margin.Top;
                        oriwlength = insertImageModel.Wlength - parBox.Width;
                        orielength = insertImageModel.Elength - parBox.Height;
                        // Stored as light_contrast, the form cm_Property_Click parses when the
                        // editor reopens. Both ToString and double.Parse use the current culture.
                        parBox.Tag = insertImageModel.Light.ToString() + "_" + insertImageModel.Contrast.ToString();

                        // Only left and top move; the right and bottom margins are kept.
                        parBox.Margin = new Thickness(insertImageModel.Hlength, insertImageModel.Vlength, parBox.Margin.Right, parBox.Margin.Bottom);//设置偏移
                        parBox.Height = insertImageModel.Elength;
                        parBox.Width = insertImageModel.Wlength;
                    }
                    //====此步为了得到旋转状态
                    if (imgCtrl.LayoutTransform is RotateTransform) {
                        RotateTransform rtO = imgCtrl.LayoutTransform as RotateTransform;
                        orirotate = rtO.Angle;
                    }
                    //====旋转
                    RotateTransform rtN = new RotateTransform(insertImageModel.Rotate);
                    imgCtrl.LayoutTransform = rtN;
                    CommandStack.AddUndo(imgCtrl, CommandTypes.EditImageProperty, new object[] { orihlength, orivlength, oriwlength, orielength, orirotate, insertImageModel.Rotate });
                    //====回退功能代码
                }
            }
        }

        /// <summary>
        /// Sets the right-clicked element's angle to 0. The item sits in a submenu, so two Parent
        /// steps reach the ContextMenu. If the current angle, truncated to int, already matches,
        /// nothing changes and no undo entry is made. With no RotateTransform the old angle counts
        /// as 0 and the transform is still set and recorded. Each undo entry holds the old and the
        /// new angle.
        /// </summary>
        private void cm_rotate0_Click(object sender, RoutedEventArgs e)
        {
            double ori = 0;
            FrameworkElement objEle = ((ContextMenu)((MenuItem)((MenuItem)e.Source).Parent).Parent).PlacementTarget as FrameworkElement;
            if ((objEle is Image && objEle.Name.Contains("bar")) || (objEle is TextBlock && objEle.Name.Contains("txBar")))//查看是否是条形码图片的旋转
            {
                Grid grImg = objEle.Parent as Grid;
                if (grImg != null)
                {
                    if (grImg.LayoutTransform is RotateTransform)
                    {
                        RotateTransform rtInG = grImg.LayoutTransform as RotateTransform;
                        ori = rtInG.Angle;
                        if ((int)ori == 0) return;
                    }
                    RotateTransform rtNG = new RotateTransform(0);
                    grImg.LayoutTransform = rtNG;//条形码图片旋转
                    ContentControl parBox = grImg.Parent as ContentControl;
                    if (parBox != null)
                    {
                        // Going back to 0 from 90 or 270 makes a vertical barcode horizontal, so
                        // the box width and height swap; from 180 the size stays. Example:
                        // ActualWidth 60 and ActualHeight 200 become Width 200 and Height 60.
                        int interAngle = (int)ori;
                        if (interAngle == 90 || interAngle == 270)
                        {
                            parBox.Height = parBox.ActualWidth;
                            parBox.Width = parBox.ActualHeight;//大小互换
                        }
                    }
                    CommandStack.AddUndo(grImg, CommandTypes.Rotate, new object[] { ori, 0 });
                }
            }
            else if (objEle is DockPanel)
            {
                RichTextBox textEle = null;
                DockPanel dockPane = objEle as DockPanel;
                // The panel's first child, the text box, is what gets rotated; the panel keeps no
                // transform, and no size is swapped.
                textEle = dockPane.Children[0] as RichTextBox;
                if (textEle != null)
                {
                    if (textEle.LayoutTransform is RotateTransform)
                    {
                        RotateTransform rtIn = textEle.LayoutTransform as RotateTransform;
                        ori = rtIn.Angle;
                        if ((int)ori == 0) return;
                    }
                    RotateTransform rtN = new RotateTransform(0);
                    textEle.LayoutTransform = rtN;
                    CommandStack.AddUndo(textEle, CommandTypes.Rotate, new object[] { ori, 0 });
                }
            }
            else
            {
                // Any other element, including images that are not barcodes, rotates itself.
                if (objEle.LayoutTransform is RotateTransform)
                {
                    RotateTransform rtI = objEle.LayoutTransform as RotateTransform;
                    ori = rtI.Angle;
                    if ((int)ori == 0) return;
                }

                RotateTransform rtNobj = new RotateTransform(0);
                objEle.LayoutTransform = rtNobj;
                CommandStack.AddUndo(objEle, CommandTypes.Rotate, new object[] { ori, 0 });

            }

        }

        /// <summary>
        /// Follows cm_rotate0_Click step for step, with 90 degrees as the target angle.
        /// </summary>
        private void cm_rotate90_Click(object sender, RoutedEventArgs e)
        {
            double ori = 0;
            FrameworkElement objEle = ((ContextMenu)((MenuItem)((MenuItem)e.Source).Parent).Parent).PlacementTarget as FrameworkElement;
            if ((objEle is Image && objEle.Name.Contains("bar")) || (objEle is TextBlock && objEle.Name.Contains("txBar")))//查看是否是条形码图片的旋转
            {
                Grid grImg = objEle.Parent as Grid;
                if (grImg != null)
                {
                    if (grImg.LayoutTransform is RotateTransform)
                    {
                        RotateTransform rtInG = grImg.LayoutTransform as RotateTransform;
                        ori = rtInG.Angle;
                        if ((int)ori == 90) return;
                    }
                    RotateTransform rtNG = new RotateTransform(90);
                    grImg.LayoutTransform = rtNG;//条形码图片旋转
                    ContentControl parBox = grImg.Parent as ContentControl;
                    if (parBox != null)
                    {
                        int interAngle = (int)ori;
                        // From 0 or 180 the barcode turns vertical, so width and height swap; from
                        // 270 the size stays. Example: 200 wide by 60 high becomes 60 wide by 200
                        // high.
                        if (interAngle == 0 || interAngle == 180)
                        {
                            parBox.Height = parBox.ActualWidth;
                            parBox.Width = parBox.ActualHeight;//大小互换
                        }
                    }
                    CommandStack.AddUndo(grImg, CommandTypes.Rotate, new object[] { ori, 90 });
                }
            }
            else if (objEle is DockPanel)
            {
                RichTextBox textEle = null;
                DockPanel dockPane = objEle as DockPanel;
                textEle = dockPane.Children[0] as RichTextBox;
                if (textEle != null)
                {
                    if (textEle.LayoutTransform is RotateTransform)
                    {
                        RotateTransform rtIn = textEle.LayoutTransform as RotateTransform;
                        ori = rtIn.Angle;
                        if ((int)ori == 90) return;
                    }
                    RotateTransform rtN = new RotateTransform(90);
                    textEle.LayoutTransform = rtN;
                    CommandStack.AddUndo(textEle, CommandTypes.Rotate, new object[] { ori, 90 });
                }
            }
            else
            {
                if (objEle.LayoutTransform is RotateTransform)
                {
                    RotateTransform rtI = objEle.LayoutTransform as RotateTransform;
                    ori = rtI.Angle;
                    if ((int)ori == 90) return;
                }

                RotateTransform rtNobj = new RotateTransform(90);
                objEle.LayoutTransform = rtNobj;
                CommandStack.AddUndo(objEle, CommandTypes.Rotate, new object[] { ori, 90 });

            }
        }

        /// <summary>
        /// Follows the same steps, with 180 degrees as the target angle.
        /// </summary>
        private void cm_rotate180_Click(object sender, RoutedEventArgs e)
        {
            double ori = 0;
            FrameworkElement objEle = ((ContextMenu)((MenuItem)((MenuItem)e.Source).Parent).Parent).PlacementTarget as FrameworkElement;
            if ((objEle is Image && objEle.Name.Contains("bar")) || (objEle is TextBlock && objEle.Name.Contains("txBar")))//查看是否是条形码图片的旋转
            {
                Grid grImg = objEle.Parent as Grid;
                if (grImg != null)
                {
                    if (grImg.LayoutTransform is RotateTransform)
                    {
                        RotateTransform rtInG = grImg.LayoutTransform as RotateTransform;
                        ori = rtInG.Angle;
                        if ((int)ori == 180) return;
                    }
                    RotateTransform rtNG = new RotateTransform(180);
                    grImg.LayoutTransform = rtNG;//条形码图片旋转
                    ContentControl parBox = grImg.Parent as ContentControl;
                    if (parBox != null)
                    {
                        int interAngle = (int)ori;
                        // From 90 or 270 the barcode returns to horizontal and the box dimensions
                        // swap; from 0 it keeps its size.
                        if (interAngle == 90 || interAngle == 270)
                        {
                            parBox.Height = parBox.ActualWidth;
                            parBox.Width = parBox.ActualHeight;//大小互换
                        }
                    }
                    CommandStack.AddUndo(grImg, CommandTypes.Rotate, new object[] { ori, 180 });
                }
            }
            else if (objEle is DockPanel)
            {
                RichTextBox textEle = null;
                DockPanel dockPane = objEle as DockPanel;
                textEle = dockPane.Children[0] as RichTextBox;
                if (textEle != null)
                {
                    if (textEle.LayoutTransform is RotateTransform)
                    {
                        RotateTransform rtIn = textEle.LayoutTransform as RotateTransform;
                        ori = rtIn.Angle;
                        if ((int)ori == 180) return;
                    }
                    RotateTransform rtN = new RotateTransform(180);
                    textEle.LayoutTransform = rtN;
                    CommandStack.AddUndo(textEle, CommandTypes.Rotate, new object[] { ori, 180 });
                }
            }
            else
            {
                if (objEle.LayoutTransform is RotateTransform)
                {
                    RotateTransform rtI = objEle.LayoutTransform as RotateTransform;
                    ori = rtI.Angle;
                    if ((int)ori == 180) return;
                }

                RotateTransform rtNobj = new RotateTransform(180);
                objEle.LayoutTransform = rtNobj;
                CommandStack.AddUndo(objEle, CommandTypes.Rotate, new object[] { ori, 180 });

            }
        }
    }
}

/* RenviRo.MainWindow
 *
 * 保存json数据 SetControlSaveJson方法
 *
 */

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using RenviRo.Tools;
using OBMETIAModel;
using QUINModel;

namespace RenviRo
{
    /// <summary>
    /// 主窗口
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 获取画布生成字符串json
        /// </summary>
        /// <returns></returns>
        private string GetControlSaveJson()
        {
            Grid grid = GetPrintPreviewGrid();
            // The print grid is the canvas whose children become the JSON. When it is null the
            // method builds nothing and returns an empty string, not an empty JSON object.
            Grid printGrid = GetPrintGrid();
            StringBuilder sb = new StringBuilder();
            if (printGrid != null)
            {
                //用于计算
                DPI dPI = new DPI();
                //返回文件ID与访问路径
                ObmetiaBackstageSelectHelper obmetiaBackstageSelectHelper = new ObmetiaBackstageSelectHelper();

                // The screenshot is taken between SetMatrixKeepBackground(3) and
                // SetMatrixKeepBackground(1). The same factor 3 is also passed to the capture
                // call, so change the two together. The call with 1 must stay after the capture.
                SetMatrixKeepBackground(3);

                // The bitmap may be null. Then the screenshot and its upload are skipped, and
                // "screenshot" still gets the data-URI prefix but with an empty payload.
                System.Drawing.Bitmap bitmap = ControlToImageConverter.CreateNotRenderedElementScreenshot(printGrid, false, 3);

                SetMatrixKeepBackground(1);
                string filePath = System.AppDomain.CurrentDomain.BaseDirectory + printGrid.Name + ".png";
                String strScreenShot = "";
                String strScreenShotUrl = "";

                // The capture must finish before the bitmap is converted. The bytes are taken
                // first so the same array can be base64-encoded here and uploaded below, and the
                // Bitmap is disposed as soon as it is no longer needed.
                if (bitmap != null)
                {
                    byte[] binShotScreen = ControlToImageConverter.Bitmap2Byte(bitmap);
                    strScreenShot = Convert.ToBase64String(binShotScreen);
                    bitmap.Dispose();

                    //获取截图网址
                    strScreenShotUrl = obmetiaBackstageSelectHelper.UploadImage(binShotScreen, printGrid.Name + ".png");
                }

                // The JSON is built by hand, so every nested object and array opened here must be
                // closed by a matching Append later in the method. The "data" object opened on the
                // next line is closed only just before "version".
                sb.Append("{");
                sb.Append("\"data\":{ \"timestamp\":\"\", ");
                // The base64 text needs no escaping. The upload URL is inserted as returned,
                // without JsonText.
                sb.AppendFormat("\"screenshot\":\"{0}\",\"screenshotUrl\":\"{1}\",", "data:image/png;base64," + strScreenShot, strScreenShotUrl);

                sb.Append("\"textInfo\":{");
                // Apart from fontSize this top-level textInfo is fixed text. The font size box
                // must hold an integer string: text like "12.5" or an empty box makes
                // Convert.ToInt32 throw, and the whole save fails.
                sb.AppendFormat("\"textContent\": \"文本内容\",\"textControl\": \"文本内容pc用\",\"fontSize\" : {0},\"fontId\":\"\",\"fontName\": \"\",\"fontUrl\": \"font云端预留\",\"fontAli\": \"center\",\"isBold\": false,\"isItalic\": false,\"isUnderLine\": false,\"fontSpacing\":0.1,\"lineSpacing\":2,\"autoWrap\":true,\"deleteLine\":false", Convert.ToInt32(cb_FontSize.Text.ToString()));
                sb.Append("},");

                // strBgImg and imageArray start empty and are filled from the first Image child
                // only. The ContentControl branch below later reuses and resets both variables, so
                // their background values must be consumed before the content loop.
                string strBgImg = "";
                byte[] imageArray = null;
                // Only the first Image child of the print grid is treated as the background. The
                // break after the encoding stops the scan, so later Image children never reach
                // this block.
                foreach (UIElement element in printGrid.Children)
                {
                    if (element is Image)
                    {
                        Image image = (Image)element;
                        //设置背景图片
                        BitmapImage bitmapImage = image.Source as BitmapImage;
                        // A BitmapImage source goes through ImageHelper.GetJPGFromImageControl.
                        // Any other source is cast to BitmapSource and PNG-encoded, and a source
                        // that is not a BitmapSource makes that cast throw.
                        if (bitmapImage != null)
                        {
                            imageArray = ImageHelper.GetJPGFromImageControl(image.Source as BitmapImage);
                            strBgImg = Convert.ToBase64String(imageArray);
                        }
                        else
                        {

                            //背景或者icon用png
                            var memoryStream = new System.IO.MemoryStream();
                            var pngPictureEncoder = new PngBitmapEncoder();
                            pngPictureEncoder.Frames.Add(BitmapFrame.Create((BitmapSource)image.Source));
                            pngPictureEncoder.Save(memoryStream);
                            imageArray = memoryStream.ToArray();
                            strBgImg = Convert.ToBase64String(imageArray);

                            memoryStream.Close();
                        }
                        // Both encodings get the same "data:image/png;base64," prefix, whichever
                        // encoder produced the bytes.
                        strBgImg = "data:image/png;base64," + strBgImg;
                        break;
                    }
                }

                string strBgImgUrl = "";
                // imageArray is non-null only when an Image child was found, so a canvas without a
                // background sends an empty imgUrl and imageCoding. The upload name is a timestamp
                // down to ten-thousandths of a second plus ".png".
                if (imageArray != null)
                {
                    //背景图用 jpg
                    strBgImgUrl = obmetiaBackstageSelectHelper.UploadImage(imageArray, System.DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".png");
                }

                // The upload URL and the data URI go in unescaped; the id field is always empty.
                sb.Append("\"bgImage\": {\"imgUrl\":\"" + strBgImgUrl + "\",\"imageCoding\":\"" + strBgImg + "\",\"id\":\"\"},");

                sb.Append("\"pageStyle\":{");

                // These four values default to 0. Thermal paper only sets height and width, so its
                // paddings stay 0.
                double hei = 0;
                double wid = 0;
                double padding_Bottom = 0;
                double blank = 0;
                if (Global.printerInfoModel.supportHeatSensitive)//热敏纸
                {
                    hei = Global.printerInfoModel.PaperHeight;//高度
                    wid = Global.printerInfoModel.PaperWidth;//宽度
                }
                else//标签
                {
                    String[] lableSize = cb_lableWidth.SelectedValue.ToString().Split('m');
                    // Horizontal and vertical layouts swap roles. Horizontal takes height from the
                    // label size and width from LableLenth, uses PaperMargin for the vertical
                    // padding and num_Blank for the side padding. Vertical takes width from the
                    // label size and reverses the other three.
                    if (isHorizontal)  //横向
                    {
                        hei = Convert.ToDouble(lableSize[0], CultureInfo.InvariantCulture);//高度
                        wid = (double)LableLenth.Value;//宽度
                        // PaperMargin is in pixels and goes through DPI.GetPxToMm. num_Blank's
                        // value is written as it stands, with no conversion.
                        padding_Bottom = dPI.GetPxToMm(PaperMargin);// 顶点重新赋值
                        blank = num_Blank.Value.Value;
                    }
                    else//纵向
                    {
                        wid = Convert.ToDouble(lableSize[0], CultureInfo.InvariantCulture);//宽度
                        hei = (double)LableLenth.Value;//高度
                        padding_Bottom = num_Blank.Value.Value;//顶点重新赋值
                        blank = dPI.GetPxToMm(PaperMargin);
                    }
                }

                // The placeholders are not in field order. {2} fills both padding_bottom and
                // padding_top, {7} fills both padding_left and padding_right, and paperType
                // receives PaperSpacing. InvariantCulture keeps decimals as points, for example
                // width 30.5 stays "30.5" under a comma-decimal culture.
                sb.AppendFormat(CultureInfo.InvariantCulture, "\"height\": {0},\"width\":{1},\"padding_bottom\":{2},\"padding_top\":{2},\"padding_left\":{7},\"padding_right\":{7},\"printDirection\":\"{5}\",\"supportHeatSensitive\":\"{4}\",\"lableDirection\":\"{3}\",\"paperType\":\"{6}\"", hei, wid, padding_Bottom, isHorizontal ? "horizontal" : "vertical", Global.printerInfoModel.supportHeatSensitive ? "true" : "false", Global.printerInfoModel.PrintDirection, Global.printerInfoModel.PaperSpacing, blank);
                sb.Append("},");

                // Each exported element appends an object followed by a comma. isRtb records that
                // at least one supported element type was met, so the final comma can be cut
                // before the array closes.
                sb.Append("\"content\":[");
                bool isRtb = false;
                //文本类html相关
                foreach (UIElement element in printGrid.Children)
                {
                    // The RichTextBox, DockPanel and ContentControl checks are separate if
                    // statements, not an else chain. Each child is tested against all three, and
                    // each matching branch writes its own entry.
                    if (element is RichTextBox)
                    {
                        isRtb = true;
                        RichTextBox rtbbox = (RichTextBox)element;
                        // TranslatePoint of the origin gives the box's top-left corner in
                        // print-grid coordinates. Unlike the DockPanel and ContentControl
                        // branches, no margin or blank offset is added before the mm conversion.
                        Point textPoint = rtbbox.TranslatePoint(new Point(), printGrid);
                        // Only a RotateTransform in LayoutTransform counts. Any other transform,
                        // or none, exports rotate 0.
                        RotateTransform textRotateTransform = rtbbox.LayoutTransform as RotateTransform;
                        double angle = 0;
                        if (textRotateTransform != null)
                        {
                            angle = textRotateTransform.Angle;
                        }

                        TextRange textRange = new TextRange(rtbbox.Document.ContentStart, rtbbox.Document.ContentEnd);
                        string text = "";
                        // Paragraph breaks become "<br/>", and one trailing "<br/>" is cut because
                        // the document text ends with a line break. For example "ab\r\ncd\r\n"
                        // becomes "ab<br/>cd<br/>" and then "ab<br/>cd"; only one trailing break
                        // is removed.
                        text = textRange.Text.ToString().Replace("\r\n", "<br/>");
                        if (text.Length >= 5)
                        {
                            string temp = text.Substring(text.Length - 5, 5);
                            if ("<br/>".Equals(temp))
                            {
                                text = text.Remove(text.Length - 5, 5);
                            }
                        }

                        TextAlignment textAlignment = rtbbox.Document.TextAlignment;

                        //字体设置
                        FontWeight fontWeight = rtbbox.Document.FontWeight;
                        string isBold = "false";
                        string isItalic = "false";
                        string isUnderLine = "false";

                        // SelectAll is required because the Selection.GetPropertyValue calls below
                        // read formatting only over the current selection. It also leaves the
                        // whole text selected in the visible box.
                        rtbbox.SelectAll();

                        FontFamily fontFamilyProperty = rtbbox.FontFamily;
                        // GetPropertyValue returns DependencyProperty.UnsetValue when the selected
                        // text mixes values. The control's own FontFamily is then kept as the
                        // fallback.
                        var fontFamilyPropertyValue = rtbbox.Selection.GetPropertyValue(Inline.FontFamilyProperty);
                        if (fontFamilyPropertyValue != DependencyProperty.UnsetValue)
                        {
                            fontFamilyProperty = (FontFamily)fontFamilyPropertyValue;
                        }

                        // A mixed or missing weight counts as not bold. Only a value equal to
                        // FontWeights.Bold gives "true", so SemiBold or ExtraBold export as
                        // "false".
                        var fontWeightProperty = rtbbox.Selection.GetPropertyValue(Control.FontWeightProperty);
                        if (fontWeightProperty == DependencyProperty.UnsetValue)
                            isBold = "false";
                        else
                        {
                            if (FontWeights.Bold == (FontWeight)fontWeightProperty)
                                isBold = "true";
                            else isBold = "false";
                        }

                        // The same rule applies to style: only FontStyles.Italic gives "true", and
                        // mixed or oblique text gives "false".
                        var fontStyleProperty = rtbbox.Selection.GetPropertyValue(Control.FontStyleProperty);
                        if (fontStyleProperty == DependencyProperty.UnsetValue)
                            isItalic = "false";
                        else
                        {
                            if ((FontStyle)fontStyleProperty == FontStyles.Italic)
                                isItalic = "true";
                            else isItalic = "false";
                        }

                        // The result is compared with == against TextDecorations.Underline. Any
                        // other value, including UnsetValue for mixed decorations, gives "false".
                        if (rtbbox.Selection.GetPropertyValue(Inline.TextDecorationsProperty) == TextDecorations.Underline)
                            isUnderLine = "true";
                        else
                            isUnderLine = "false";
                        //字体设置

                        //层级设置
                        int zIndex = Panel.GetZIndex(rtbbox);

                        sb.Append("{");
                        sb.Append("\"location\": {");
                        // Argument order follows the placeholders, not the field names: x, height,
                        // then fixed centerY 0, alpha 1, width, fixed scale 0, fixed centerX 0,
                        // rotate, and y last. Positions and sizes are converted from pixels to mm.
                        sb.AppendFormat(CultureInfo.InvariantCulture, "\"x\": {0},\"height\": {1},\"centerY\": {2},\"alpha\": {3},\"width\": {4},\"scale\": {5},\"centerX\": {6},\"rotate\": {7},\"y\": {8}", dPI.GetPxToMm(textPoint.X), dPI.GetPxToMm(rtbbox.ActualHeight), 0, 1, dPI.GetPxToMm(rtbbox.ActualWidth), 0, 0, angle, dPI.GetPxToMm(textPoint.Y));
                        sb.Append("},");
                        sb.Append("\"metaData\": { ");
                        sb.AppendFormat("\"type\":\"{0}\",", "text");
                        sb.Append("\"textInfo\":{");
                        // textContent gets the raw text, with line breaks escaped as JSON \r\n.
                        // textControl gets the "<br/>" form. Both go through JsonText so quotes
                        // and backslashes stay valid JSON, and fontSize is the control's pixel
                        // size.
                        sb.AppendFormat(CultureInfo.InvariantCulture, "\"textContent\": \"{0}\",\"fontSize\" : \"{1}\",\"fontId\":\"{2}\",\"fontName\": \"{3}\",\"fontUrl\": \"{4}\",\"fontAli\": \"{5}\",\"isBold\": {6},\"isItalic\": {7},\"isUnderLine\": {8},\"fontSpacing\":{9},\"lineSpacing\":{10},\"autoWrap\":{11},\"deleteLine\":{12},\"textControl\":\"{13}\"", JsonText(textRange.Text.ToString()), rtbbox.FontSize, "", JsonText(fontFamilyProperty.Source.ToString()), "http://img.labelfonts.example/upload_file/common/typeface/2558473750708288.ttf", textAlignment, isBold, isItalic, isUnderLine, 0, 1, "true", "false", JsonText(text));
                        sb.Append("},");
                        sb.Append("\"imageId\":\"\"");
                        sb.Append("},");

                        // "index" is the last field, so the object closes right after it with the
                        // comma that the final trim relies on.
                        sb.AppendFormat("\"index\":{0}", zIndex);

                        sb.Append("},");
                    }

                    // A DockPanel entry is read from its first child. The entry is written only
                    // when Children[0] is a RichTextBox, and a DockPanel with no children makes
                    // the indexer throw.
                    if (element is DockPanel)
                    {
                        isRtb = true;
                        //文本类dockpanel
                        DockPanel DockPanel = (DockPanel)element;
                        if (DockPanel != null)
                        {
                            RichTextBox rtbbox = DockPanel.Children[0] as RichTextBox;
                            if (rtbbox != null)
                            {
                                string path = AppDomain.CurrentDomain.BaseDirectory + "temp";
                                // The Tag may hold a TextPropertyModel. When it does, the font
                                // size and timestamp format come from it instead of from the
                                // control.
                                TextPropertyModel model = rtbbox.Tag as TextPropertyModel;
                                if (!System.IO.Directory.Exists(path))
                                {
                                    System.IO.Directory.CreateDirectory(path);
                                }
                                // Each save uses a fresh timestamped .rtf name in the temp folder
                                // under the application directory, and the file is deleted once
                                // read.
                                string savepath = path + "//rtb" + System.DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".rtf";
                                // A failed RTF save is logged and swallowed. The existence check
                                // then finds no file, path64 stays empty, and textControl is
                                // written empty while the rest of the entry is still exported.
                                try
                                {
                                    RichTextBoxHelper.SaveFile(savepath, rtbbox);
                                }
                                catch (Exception ex)
                                {
                                    string msg = ExceptionClass.GetExceptionMsg(ex, "数据异常\r\n");
                                    ExceptionClass.WriteException(msg);
                                }

                                string path64 = "";
                                if (System.IO.File.Exists(savepath))//判断文件是否存在
                                {
                                    StringAndBinaryHelper sabHelper = new StringAndBinaryHelper();
                                    byte[] saAByte = sabHelper.File2Bytes(savepath); //调用File2Bytes(),存入数组

                                    // The RTF bytes travel as base64 in textControl, unlike the
                                    // plain RichTextBox branch, which puts the "<br/>" text there.
                                    path64 = Convert.ToBase64String(saAByte);
                                    //删除此文件
                                    System.IO.File.Delete(savepath);
                                }

                                // textPoint is computed but the exported position is taken from
                                // the DockPanel's own corner.
                                Point textPoint = rtbbox.TranslatePoint(new Point(), printGrid);
                                Point dockpoint = DockPanel.TranslatePoint(new Point(), printGrid);

                                RotateTransform textRotateTransform = rtbbox.LayoutTransform as RotateTransform;
                                double angle = 0;
                                if (textRotateTransform != null)
                                {
                                    angle = textRotateTransform.Angle;
                                }

                                double x = 0;
                                double y = 0;
                                double width = 0;
                                double height = 0;
                                // Only rotations of exactly 0, 90, 180 or 270 set the geometry.
                                // Any other angle leaves x, y, width and height at 0. Horizontal
                                // layouts add dBlankPX to X and PaperMargin to Y, and vertical
                                // layouts the reverse, matching the page padding swap above.
                                if (angle == 0)
                                {
                                    // Example: horizontal, angle 0, dockpoint.X 100, dBlankPX 20
                                    // gives x = GetPxToMm(100 + 20 + 5 + 5) = GetPxToMm(130). The
                                    // width is the box width less 10 px.
                                    x = isHorizontal ? dPI.GetPxToMm(dockpoint.X + dBlankPX + 5f + 5f) : dPI.GetPxToMm(dockpoint.X + PaperMargin + 5f + 5f);
                                    y = isHorizontal ? dPI.GetPxToMm(dockpoint.Y + PaperMargin + 5f) : dPI.GetPxToMm(dockpoint.Y + dBlankPX + 5f);
                                    width = dPI.GetPxToMm(rtbbox.ActualWidth - 10f);
                                    height = dPI.GetPxToMm(rtbbox.ActualHeight);
                                }
                                else if (angle == 90)
                                {
                                    x = isHorizontal ? dPI.GetPxToMm(dockpoint.X + dBlankPX + 5f) : dPI.GetPxToMm(dockpoint.X + PaperMargin + 5f);
                                    y = isHorizontal ? dPI.GetPxToMm(dockpoint.Y + PaperMargin + 5f + 5f) : dPI.GetPxToMm(dockpoint.Y + dBlankPX + 5f + 5f);
                                    // At 90 and 270 degrees the box lies on its side, so exported
                                    // width comes from ActualHeight and height from ActualWidth
                                    // less 10 px. The extra pixel offsets also move between x and
                                    // y.
                                    width = dPI.GetPxToMm(rtbbox.ActualHeight);
                                    height = dPI.GetPxToMm(rtbbox.ActualWidth - 10f);
                                }
                                else if (angle == 180)
                                {
                                    // At 180 degrees width and height keep their unrotated roles,
                                    // but the X offset differs: 10 px in horizontal layouts, and 5
                                    // plus 10 px in vertical ones.
                                    x = isHorizontal ? dPI.GetPxToMm(dockpoint.X + dBlankPX + 10f) : dPI.GetPxToMm(dockpoint.X + PaperMargin + 5f + 10f);
                                    y = isHorizontal ? dPI.GetPxToMm(dockpoint.Y + PaperMargin + 5f) : dPI.GetPxToMm(dockpoint.Y + dBlankPX + 5f);
                                    width = dPI.GetPxToMm(rtbbox.ActualWidth - 10f);
                                    height = dPI.GetPxToMm(rtbbox.ActualHeight);
                                }
                                else if (angle == 270)
                                {
                                    x = isHorizontal ? dPI.GetPxToMm(dockpoint.X + dBlankPX + 5f) : dPI.GetPxToMm(dockpoint.X + PaperMargin + 5f);
                                    y = isHorizontal ? dPI.GetPxToMm(dockpoint.Y + PaperMargin + 10f) : dPI.GetPxToMm(dockpoint.Y + dBlankPX + 5f + 10f);
                                    width = dPI.GetPxToMm(rtbbox.ActualHeight);
                                    height = dPI.GetPxToMm(rtbbox.ActualWidth - 10f);
                                }

                                // This text is built the same way as in the plain RichTextBox
                                // branch. Here the "<br/>" form goes to textContent and the RTF
                                // base64 to textControl.
                                TextRange textRange = new TextRange(rtbbox.Document.ContentStart, rtbbox.Document.ContentEnd);

                                string text = "";
                                text = textRange.Text.ToString().Replace("\r\n", "<br/>");
                                if (text.Length >= 5)
                                {
                                    string temp = text.Substring(text.Length - 5, 5);
                                    if ("<br/>".Equals(temp))
                                    {
                                        text = text.Remove(text.Length - 5, 5);
                                    }
                                }

                                TextAlignment textAlignment = rtbbox.Document.TextAlignment;

                                //字体设置
                                FontWeight fontWeight = rtbbox.Document.FontWeight;
                                string isBold = "false";
                                string isItalic = "false";
                                string isUnderLine = "false";

                                // As above, selecting everything is what lets the following
                                // GetPropertyValue calls see the whole document. It moves the
                                // user's selection in this box.
                                rtbbox.SelectAll();

                                FontFamily fontFamilyProperty = rtbbox.FontFamily;
                                var fontFamilyPropertyValue = rtbbox.Selection.GetPropertyValue(Inline.FontFamilyProperty);
                                if (fontFamilyPropertyValue != DependencyProperty.UnsetValue)
                                {
                                    fontFamilyProperty = (FontFamily)fontFamilyPropertyValue;
                                }

                                var fontWeightProperty = rtbbox.Selection.GetPropertyValue(Control.FontWeightProperty);

                                if (fontWeightProperty == DependencyProperty.UnsetValue)
                                    isBold = "false";
                                else
                                {
                                    if (FontWeights.Bold == (FontWeight)fontWeightProperty)
                                        isBold = "true";
                                    else isBold = "false";
                                }

                                var fontStyleProperty = rtbbox.Selection.GetPropertyValue(Control.FontStyleProperty);
                                if (fontStyleProperty == DependencyProperty.UnsetValue)
                                    isItalic = "false";
                                else
                                {
                                    if ((FontStyle)fontStyleProperty == FontStyles.Italic)
                                        isItalic = "true";
                                    else isItalic = "false";
                                }

                                if (rtbbox.Selection.GetPropertyValue(Inline.TextDecorationsProperty) == TextDecorations.Underline)
                                    isUnderLine = "true";
                                else
                                    isUnderLine = "false";
                                //字体设置
                                int zIndex = Panel.GetZIndex(rtbbox);

                                sb.Append("{");
                                sb.Append("\"location\": {");
                                sb.AppendFormat(CultureInfo.InvariantCulture, "\"x\": {0},\"height\": {1},\"centerY\": {2},\"alpha\": {3},\"width\": {4},\"scale\": {5},\"centerX\": {6},\"rotate\": {7},\"y\": {8}", x, height, 0, 1, width, 0, 0, angle, y);
                                sb.Append("},");

                                sb.Append("\"metaData\": { ");
                                string type = "text";

                                string timestampText = "";
                                string timestampSelectIndex = "";
                                string timestampFormat = "";
                                double fontsize = 0;
                                // model.FontSize is parsed with double.Parse under the current
                                // culture, so a non-numeric string throws. Without a model the
                                // control's pixel FontSize is used, and timestampFormat stays
                                // empty.
                                if (model != null)
                                {
                                    fontsize = double.Parse(model.FontSize);
                                    timestampFormat = model.TimeStampFormat;
                                }
                                else
                                {
                                    fontsize = rtbbox.FontSize;
                                    timestampFormat = "";
                                }
                                // A control whose name contains "rtb_date" is exported as a
                                // timestamp. The DockPanel Tag becomes timestampText, and the
                                // fourth underscore-separated part of the name becomes
                                // timestampSelectIndex, so such names need at least four parts or
                                // the index throws.
                                if (rtbbox.Name.Contains("rtb_date"))
                                {
                                    type = "timeStamp";
                                    timestampText = DockPanel.Tag.ToString();
                                    string[] tags = rtbbox.Name.Split('_');
                                    timestampSelectIndex = tags[3];
                                }
                                sb.AppendFormat("\"type\":\"{0}\",", type);
                                sb.Append("\"textInfo\":{");
                                // fontSize carries the model or control size, while fontSizeMm
                                // always converts the control's pixel FontSize. The two can differ
                                // when the model holds another value.
                                sb.AppendFormat(CultureInfo.InvariantCulture, "\"textContent\": \"{0}\",\"fontSize\" : \"{1}\",\"fontId\":\"{2}\",\"fontName\": \"{3}\",\"fontUrl\": \"{4}\",\"fontAli\": \"{5}\",\"isBold\": {6},\"isItalic\": {7},\"isUnderLine\": {8},\"fontSpacing\":{9},\"lineSpacing\":{10},\"autoWrap\":{11},\"deleteLine\":{12},\"textControl\":\"{13}\",\"fontSizeMm\" : \"{14}\"", JsonText(text), fontsize, "", JsonText(fontFamilyProperty.Source.ToString()), "http://img.labelfonts.example/upload_file/common/typeface/2558473750708288.ttf", textAlignment, isBold, isItalic, isUnderLine, 0, 1, "true", "false", path64, dPI.GetPxToMm(rtbbox.FontSize));

                                sb.Append("},");
                                // controlName and the timestamp fields are written without
                                // JsonText, so they go in exactly as stored.
                                sb.AppendFormat("\"imageId\":\"\",\"controlName\":\"{0}\",\"timestampText\":\"{1}\",\"timestampSelectIndex\":\"{2}\",\"timestampFormat\":\"{3}\" ", rtbbox.Name, timestampText, timestampSelectIndex, timestampFormat);
                                sb.Append("},");

                                sb.AppendFormat("\"index\":{0}", zIndex);

                                sb.Append("},");
                            }
                        }
                    }

                    // A ContentControl holds either an Image (QR code, barcode, icon, inserted
                    // picture or photo) or a Grid (barcode with caption, or table). Other content
                    // produces an entry with only location, an empty metaData and index.
                    if (element is ContentControl)
                    {
                        isRtb = true;
                        //二维码
                        ContentControl contentControl = (ContentControl)element;
                        if (contentControl != null)
                        {
                            //层级设置
                            int zIndex = Panel.GetZIndex(contentControl);

                            Point contentPoint = contentControl.TranslatePoint(new Point(), printGrid);

                            // The rotation is read first from the ContentControl and then replaced
                            // by a RotateTransform on the inner Image or Grid when one exists, so
                            // the inner element's angle wins.
                            RotateTransform rectRotateTransform = contentControl.LayoutTransform as RotateTransform;
                            double angle = 0;
                            if (rectRotateTransform != null)
                            {
                                angle = rectRotateTransform.Angle;
                            }
                            if (contentControl.Content is Image)
                            {
                                Image image = (Image)contentControl.Content;
                                if (image != null)
                                {
                                    rectRotateTransform = image.LayoutTransform as RotateTransform;
                                    if (rectRotateTransform != null)
                                    {
                                        angle = rectRotateTransform.Angle;
                                    }
                                }
                            }
                            else if (contentControl.Content is Grid)
                            {
                                Grid contentGrid = (Grid)contentControl.Content;
                                if (contentGrid != null)
                                {
                                    rectRotateTransform = contentGrid.LayoutTransform as RotateTransform;
                                    if (rectRotateTransform != null)
                                    {
                                        angle = rectRotateTransform.Angle;
                                    }
                                }
                            }


                            sb.Append("{");
                            sb.Append("\"location\": {");
                            // The position gets the same layout-dependent offsets as DockPanel
                            // text, dBlankPX on X and PaperMargin on Y when horizontal and the
                            // reverse when vertical, but without the extra pixel offsets. The size
                            // is the control's unrotated ActualWidth and ActualHeight.
                            sb.AppendFormat(CultureInfo.InvariantCulture, "\"x\": {0},\"height\": {1},\"centerY\": {2},\"alpha\": {3},\"width\": {4},\"scale\": {5},\"centerX\": {6},\"rotate\": {7},\"y\": {8}", isHorizontal ? dPI.GetPxToMm((contentPoint.X + dBlankPX)) : dPI.GetPxToMm((contentPoint.X + PaperMargin)), dPI.GetPxToMm(contentControl.ActualHeight), 0, 1, dPI.GetPxToMm(contentControl.ActualWidth), 0, 0, angle, isHorizontal ? dPI.GetPxToMm(contentPoint.Y + PaperMargin) : dPI.GetPxToMm((contentPoint.Y + dBlankPX)));
                            sb.Append("},");
                            sb.Append("\"metaData\": { ");
                            if (contentControl.Content is Image)
                            {
                                Image image = (Image)contentControl.Content;
                                if (image != null)
                                {
                                    BitmapImage bitmapImage = image.Source as BitmapImage;
                                    // The background values are cleared here so a picture never
                                    // carries the background image's bytes or base64 into its
                                    // entry.
                                    strBgImg = "";
                                    imageArray = null;
                                    string strpic = "";
                                    if (bitmapImage != null)
                                    {
                                        //插图 icon 用jpg
                                        imageArray = ImageHelper.GetJPGFromImageControl(image.Source as BitmapImage);
                                        strBgImg = Convert.ToBase64String(imageArray);
                                    }
                                    else
                                    {

                                        //背景或者icon用png
                                        var memoryStream = new System.IO.MemoryStream();
                                        var pngPictureEncoder = new PngBitmapEncoder();
                                        pngPictureEncoder.Frames.Add(BitmapFrame.Create((BitmapSource)image.Source));
                                        pngPictureEncoder.Save(memoryStream);
                                        imageArray = memoryStream.ToArray();
                                        strBgImg = Convert.ToBase64String(imageArray);

                                        memoryStream.Close();
                                    }

                                    // The image name encodes its kind as underscore-separated
                                    // parts: the first picks the branch below, and for QR and
                                    // barcodes the second is a dictionary key and the third a
                                    // further setting.
                                    string[] tags = image.Name.Split('_');

                                    // Only names starting with "insert" or "icon" are uploaded.
                                    // Every other kind keeps strpic empty and carries the image
                                    // only as base64.
                                    if ((tags[0].Equals("insert") || tags[0].Equals("icon")) && imageArray != null)
                                    {
                                        //插图 icon 用jpg
                                        strpic = obmetiaBackstageSelectHelper.UploadImage(imageArray, System.DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".png");
                                    }

                                    if (tags[0].Equals("qr"))
                                    {
                                        // tags[1] must parse as an integer key present in
                                        // Global.qRcodeTypeDic; otherwise Convert.ToInt32 or the
                                        // dictionary lookup throws. tags[2] is written as
                                        // checkType, and the ContentControl Tag, escaped, as
                                        // qrcodeInfo.
                                        string codeType = Global.qRcodeTypeDic[Convert.ToInt32(tags[1])];
                                        sb.AppendFormat("\"type\":\"{0}\",\"imgCoding\":\"{1}\",\"qrcodeInfo\":\"{2}\",\"qrCodeType\":\"{3}\",\"checkType\":\"{4}\",\"controlName\":\"{5}\"", "QRCode", "data:image/png;base64," + strBgImg, JsonText(contentControl.Tag), codeType, tags[2], image.Name);
                                    }
                                    else if (tags[0].Equals("bar"))
                                    {
                                        // A plain barcode image looks up tags[1] in
                                        // Global.barCodeTypeDic and writes tags[2] as barSize.
                                        // isShowCharacter and qrCodeTextAlign stay empty, unlike
                                        // the grid barcode below.
                                        string codeType = Global.barCodeTypeDic[Convert.ToInt32(tags[1])];
                                        sb.AppendFormat("\"type\":\"{0}\",\"imgCoding\":\"{1}\",\"qrcodeInfo\":\"{2}\",\"qrCodeType\":\"{3}\",\"isShowCharacter\":\"{4}\",\"qrCodeTextAlign\":\"{5}\",\"barSize\":\"{6}\",\"controlName\":\"{7}\"", "barCode", "data:image/png;base64," + strBgImg, JsonText(contentControl.Tag), codeType, "", "", tags[2], image.Name);
                                    }
                                    else if (tags[0].Equals("icon"))
                                    {
                                        // Icons keep their base64 in originImg and the uploaded
                                        // URL in facialUrl. imgCoding stays empty and facialId is
                                        // a fixed value.
                                        sb.AppendFormat("\"type\":\"{0}\",\"originImg\":\"{1}\",\"imgCoding\":\"{2}\",\"facialId\":\"{3}\",\"facialUrl\":\"{4}\"", "facial", "data:image/png;base64," + strBgImg, "", "01000", strpic);
                                    }
                                    else
                                    {
                                        //图片的亮度与对比度已经给予图片了
                                        double hc = 0;
                                        double lt = 0;
                                        if (contentControl.Tag != null)
                                        {
                                            // The Tag is split on '_' and its first two parts are
                                            // parsed as numbers. For example "10_20" gives
                                            // lightness 10 and contrast 20. A Tag with one part or
                                            // a non-number throws.
                                            string[] tagstring = contentControl.Tag.ToString().Split('_');
                                            hc = double.Parse(tagstring[0]);
                                            lt = double.Parse(tagstring[1]);
                                        }

                                        // originImgUrl and imgCodingUrl share one placeholder and
                                        // both get strpic, which is empty unless the name starts
                                        // with "insert".
                                        sb.AppendFormat("\"type\":\"{0}\",\"originImg\":\"{1}\",\"imgCoding\":\"{2}\",\"colorMode\":\"1\",\"isTiling\":\"true\",\"originImgUrl\":\"{3}\",\"imgCodingUrl\":\"{3}\",", "photo", "data:image/png;base64," + strBgImg, "", strpic);
                                        sb.Append("\"photoStyle\":{");
                                        sb.AppendFormat(CultureInfo.InvariantCulture, "\"type\":\"{0}\",\"lightness\":{1},\"contrast\":{2}", "素描", hc, lt);
                                        sb.Append("}");
                                    }

                                }
                            }
                            else if (contentControl.Content is Grid)
                            {
                                Grid contentGrid = (Grid)contentControl.Content;
                                Image image = null;
                                TextBlock textBlock = null;
                                if (contentGrid != null)
                                {
                                    //条形码
                                    if (contentGrid.Name.Contains("gridBar"))
                                    {
                                        // The loop overwrites on every match, so the last Image
                                        // and the last TextBlock child are the ones used.
                                        foreach (UIElement element1 in contentGrid.Children)
                                        {
                                            if (element1 is Image)
                                            {
                                                image = element1 as Image;
                                            }
                                            else if (element1 is TextBlock)
                                            {
                                                textBlock = element1 as TextBlock;
                                            }
                                        }
                                        if (image != null)
                                        {
                                            BitmapImage bitmapImage = image.Source as BitmapImage;
                                            strBgImg = "";
                                            if (bitmapImage != null)
                                            {
                                                imageArray = ImageHelper.GetJPGFromImageControl(image.Source as BitmapImage);
                                                strBgImg = Convert.ToBase64String(imageArray);
                                            }
                                            else
                                            {

                                                //背景或者icon用png
                                                var memoryStream = new System.IO.MemoryStream();
                                                var pngPictureEncoder = new PngBitmapEncoder();
                                                pngPictureEncoder.Frames.Add(BitmapFrame.Create((BitmapSource)image.Source));
                                                pngPictureEncoder.Save(memoryStream);
                                                imageArray = memoryStream.ToArray();
                                                strBgImg = Convert.ToBase64String(imageArray);

                                                memoryStream.Close();
                                            }

                                            // The caption text and font size are the defaults. A
                                            // TextPropertyModel in the TextBlock Tag replaces them
                                            // with its barCodeText and its parsed FontSize.
                                            string qrcodeinfo = textBlock.Text;
                                            double textFontSize = textBlock.FontSize;
                                            if (textBlock.Tag != null)
                                            {
                                                TextPropertyModel textPropertyModel = textBlock.Tag as TextPropertyModel;
                                                if (textPropertyModel != null)
                                                {
                                                    qrcodeinfo = textPropertyModel.barCodeText;
                                                    textFontSize = Double.Parse(textPropertyModel.FontSize);
                                                }
                                            }
                                            string[] tags = image.Name.Split('_');
                                            // Only names starting with "bar" produce output in
                                            // this grid. A grid image with any other prefix leaves
                                            // metaData empty.
                                            if (tags[0].Equals("bar"))
                                            {
                                                //条形码会有对齐方式
                                                BarCodeModel barCodeModel = contentControl.Tag as BarCodeModel;
                                                string align = "";
                                                if (barCodeModel != null)
                                                {
                                                    // textAlign codes "0" to "3" map to Left, Center,
                                                    // Right and Justify for fontAli. Any other code, or
                                                    // a missing model, leaves fontAli empty, while
                                                    // qrCodeTextAlign always gets the raw code.
                                                    if (barCodeModel.textAlign == "0")
                                                    {
                                                        align = "Left";
                                                    }
                                                    else if (barCodeModel.textAlign == "1")
                                                    {
                                                        align = "Center";
                                                    }
                                                    else if (barCodeModel.textAlign == "2")
                                                    {
                                                        align = "Right";
                                                    }
                                                    else if (barCodeModel.textAlign == "3")
                                                    {
                                                        align = "Justify";
                                                    }
                                                }
                                                string codeType = Global.barCodeTypeDic[Convert.ToInt32(tags[1])];
                                                // barCodeModel is read here without a null check, so
                                                // a grid barcode is expected to carry a BarCodeModel
                                                // in its ContentControl Tag. DisplayText fills
                                                // isShowCharacter and StarCode fills starOrEndCode.
                                                sb.AppendFormat("\"type\":\"{0}\",\"imgCoding\":\"{1}\",\"qrcodeInfo\":\"{2}\",\"qrCodeType\":\"{3}\",\"isShowCharacter\":\"{4}\",\"qrCodeTextAlign\":\"{5}\",\"barSize\":\"{6}\",\"controlName\":\"{7}\",\"starOrEndCode\":\"{8}\",", "barCode", "data:image/png;base64," + strBgImg, JsonText(qrcodeinfo), codeType, barCodeModel.DisplayText, barCodeModel.textAlign, tags[2], image.Name, barCodeModel.StarCode);
                                                sb.Append("\"textInfo\":{");
                                                // Unlike the text branches, fontName is a fixed
                                                // family and fontSizeMm is always the mm value of 10
                                                // px, whatever the caption's actual size.
                                                sb.AppendFormat(CultureInfo.InvariantCulture, "\"textContent\": \"{0}\",\"textControl\": \"文本内容pc用\",\"fontSize\" : {1},\"fontId\":\"\",\"fontName\": \"{2}\",\"fontUrl\": \"font云端预留\",\"fontAli\": \"{3}\",\"isBold\": false,\"isItalic\": false,\"isUnderLine\": false,\"fontSpacing\":0.1,\"lineSpacing\":1,\"autoWrap\":true,\"deleteLine\":false,\"fontSizeMm\" : \"{4}\"", JsonText(qrcodeinfo), textFontSize, "黑体", align, dPI.GetPxToMm(10));
                                                sb.Append("}");

                                            }
                                        }
                                    }
                                    //表格类
                                    else if (contentGrid.Name.Contains("gridBorder"))
                                    {
                                        // Only the first nested Grid is exported as the table,
                                        // because the break after its style block stops the loop.
                                        foreach (object obj in contentGrid.Children)
                                        {
                                            if (obj is Grid)
                                            {
                                                // The table grid alternates line rows and columns
                                                // with cell rows and columns. The counts are (n + 1)
                                                // / 2; for example, 5 row definitions give 3 rows.
                                                // Cell positions below are halved the same way.
                                                sb.Append("\"type\": \"table\",\"rowCount\": " + (((Grid)obj).RowDefinitions.Count +1) /2 + ",\"colCount\": " + (((Grid)obj).ColumnDefinitions.Count + 1) / 2 + ", \"table\": [");
                                                Grid elementrtbs = (Grid)obj;
                                                if (elementrtbs != null)
                                                {
                                                    foreach (object elementrb in elementrtbs.Children)
                                                    {
                                                        // Only RichTextBox children become cells. The line
                                                        // elements between them are skipped, which is why
                                                        // the halved row and column numbers still index
                                                        // cells.
                                                        if (elementrb is RichTextBox)
                                                        {
                                                            RichTextBox rtbbox = (elementrb as RichTextBox);
                                                            TextRange textRange = new TextRange(rtbbox.Document.ContentStart, rtbbox.Document.ContentEnd);
                                                            string text = "";
                                                            text = textRange.Text.ToString().Replace("\r\n", "<br/>");
                                                            if (text.Length >= 5)
                                                            {
                                                                string temp = text.Substring(text.Length - 5, 5);
                                                                if ("<br/>".Equals(temp))
                                                                {
                                                                    text = text.Remove(text.Length - 5, 5);
                                                                }
                                                            }

                                                            TextAlignment textAlignment = rtbbox.Document.TextAlignment;

                                                            //字体设置
                                                            string isBold = "false";
                                                            string isItalic = "false";
                                                            string isUnderLine = "false";

                                                            rtbbox.SelectAll();

                                                            var fontWeightProperty = rtbbox.Selection.GetPropertyValue(Control.FontWeightProperty);
                                                            if (fontWeightProperty == DependencyProperty.UnsetValue)
                                                                isBold = "false";
                                                            else
                                                            {
                                                                if (FontWeights.Bold == (FontWeight)fontWeightProperty)
                                                                    isBold = "true";
                                                                else isBold = "false";
                                                            }

                                                            var fontStyleProperty = rtbbox.Selection.GetPropertyValue(Control.FontStyleProperty);
                                                            if (fontStyleProperty == DependencyProperty.UnsetValue)
                                                                isItalic = "false";
                                                            else
                                                            {
                                                                if ((FontStyle)fontStyleProperty == FontStyles.Italic)
                                                                    isItalic = "true";
                                                                else isItalic = "false";
                                                            }

                                                            if (rtbbox.Selection.GetPropertyValue(Inline.TextDecorationsProperty) == TextDecorations.Underline)
                                                                isUnderLine = "true";
                                                            else
                                                                isUnderLine = "false";
                                                            //字体设置

                                                            int row = Convert.ToInt32(rtbbox.GetValue(Grid.RowProperty)) / 2;
                                                            int col = Convert.ToInt32(rtbbox.GetValue(Grid.ColumnProperty)) / 2;
                                                            int columnSpan = Grid.GetColumnSpan(rtbbox);
                                                            int rowSpan = Grid.GetRowSpan(rtbbox);
                                                            double fontsize = 1.0;
                                                            TextPropertyModel model = rtbbox.Tag as TextPropertyModel;
                                                            if (model != null)
                                                            {
                                                                fontsize = double.Parse(model.FontSize);
                                                            }
                                                            else
                                                            {
                                                                fontsize = rtbbox.FontSize;
                                                            }
                                                            sb.Append("{");
                                                            // Cell height and width come from the box's rendered
                                                            // size in mm. The cell's own font family name is
                                                            // escaped separately below.
                                                            sb.AppendFormat(CultureInfo.InvariantCulture, "\"row\": {0},\"col\": {1},\"height\": {2},\"width\": {3},\"colSpan\": {4},\"rowSpan\": {5},", row, col, dPI.GetPxToMm(rtbbox.ActualHeight), dPI.GetPxToMm(rtbbox.ActualWidth), columnSpan, rowSpan);

                                                            sb.Append("\"textInfo\":{");
                                                            sb.AppendFormat(CultureInfo.InvariantCulture, "\"textContent\": \"{0}\",\"fontSize\" : \"{1}\",\"fontId\":\"{2}\",\"fontName\": \"{3}\",\"fontUrl\": \"{4}\",\"fontAli\": \"{5}\",\"isBold\": {6},\"isItalic\": {7},\"isUnderLine\": {8},\"fontSpacing\":{9},\"lineSpacing\":{10},\"autoWrap\":{11},\"deleteLine\":{12},\"textControl\":\"{13}\",\"fontSizeMm\" : \"{14}\"", JsonText(text), fontsize, "", JsonText(rtbbox.FontFamily.ToString()), "http://img.labelfonts.example/upload_file/common/typeface/2558473750708288.ttf", textAlignment, isBold, isItalic, isUnderLine, 0, 1, "true", "false", JsonText(text), dPI.GetPxToMm(rtbbox.FontSize));
                                                            sb.Append("}");

                                                            sb.Append("},");
                                                        }
                                                    }
                                                    // This drops the comma written after the last cell
                                                    // object so the table array closes cleanly.
                                                    sb.Remove(sb.Length - 1, 1);
                                                }
                                                sb.Append("],");
                                                // A table without a Tag gets "1" stored on the
                                                // control itself, so the default wire style also
                                                // persists in the canvas after saving.
                                                if (contentControl.Tag == null)
                                                {
                                                    contentControl.Tag = "1";
                                                }
                                                sb.Append("\"style\": {");
                                                // Both thicknesses are a fixed 1 px converted to mm;
                                                // formFrameStyle is always empty.
                                                sb.AppendFormat(CultureInfo.InvariantCulture, "\"wireStyle\": \"{0}\",\"wireThickness\": \"{1}\",\"formFrameStyle\": \"{2}\",\"formFrameThickness\": \"{3}\" ", contentControl.Tag.ToString(), dPI.GetPxToMm(1f), "", dPI.GetPxToMm(1f));
                                                sb.Append("}");
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            // This closes the metaData object for every ContentControl, including
                            // those whose content matched no case.
                            sb.Append("},");

                            sb.AppendFormat("\"index\":{0}", zIndex);

                            sb.Append("},");
                        }
                    }
                }
                // This cuts the comma after the last content entry. When no supported element was
                // met the array stays "[]".
                if (isRtb)
                    sb.Remove(sb.Length - 1, 1);
                sb.Append("]");
                // This brace closes the "data" object opened at the start; "version" sits beside
                // it at the top level.
                sb.Append("},\"version\":\"1.0.0\"");
                sb.Append("}");
                return sb.ToString();
            }
            return "";
        }

        /// <summary>
        /// 转义写入 JSON 字符串的值(引号、反斜杠、换行)
        /// </summary>
        private static string JsonText(object value)
        {
            // JsonConvert.ToString returns a complete JSON string literal with quotes, backslashes
            // and control characters escaped. Cutting the first and last character leaves only the
            // escaped body to drop between quotes already in the template. For example a"b becomes
            // a\"b, and null becomes an empty string through Convert.ToString.
            string quoted = JsonConvert.ToString(Convert.ToString(value));
            return quoted.Substring(1, quoted.Length - 2);
        }
    }
}

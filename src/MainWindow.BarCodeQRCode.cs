/*
 * Builds and edits the barcode and QR code elements placed on the main window's label print grid,
 * and opens the print settings dialog. DrawBarCode and DrawQRCode each render an image through a
 * helper and use a bundled placeholder image when rendering returns null. Each then either
 * rebuilds an existing element found by its previous name, or creates a new resizable container,
 * selects it and pushes an undo entry. All parts of one element share a timestamped name suffix,
 * and the name scopes, the importDic column mapping and the Tags are updated to match that suffix.
 * GetBarShowText and GetTextSize set how wide the caption under a barcode needs to be, and the
 * right-click handler fills a column-mapping submenu from the data source.
 */
using RenviRo.Tools;
using QUINModel;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Size = System.Windows.Size;

namespace RenviRo
{
    /// <summary>
    /// MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Renders barCodeModel as a barcode element on the print grid. When IsAgain is set, it
        /// reuses the element whose image is named PreImageName and records an EditBarCodeProperty
        /// undo entry. Otherwise it creates a container, an inner grid, an image and a caption, and
        /// records an Add undo entry. In both cases the container width is snapped to multiples of
        /// the rendered barcode width so the caption fits.
        /// </summary>
        private void DrawBarCode(BarCodeModel barCodeModel)
        {
            // A null model does nothing, and the edit flag is not set either.
            if (barCodeModel!=null)
            {
                // Marks the label as changed before any drawing happens.
                Global.isEdit = true;
                string path = barCodeModel.FilePath;
                bool isInvalid = false;
                CreateBarCodeHelper cbh = new CreateBarCodeHelper();
                // A null result means the helper could not encode this content; the placeholder
                // branch below handles it.
                BitmapImage imgBar = cbh.CreateBarCodeImage(barCodeModel);
                // The placeholder marks the model as a column header, which stops the new-element
                // path from adding it to importDic. isInvalid makes the edit path keep the old
                // names.
                if (imgBar == null)
                {
                    BitmapImage imgSource = new BitmapImage();
                    imgSource.BeginInit();
                    imgSource.UriSource = new Uri("pack://application:,,,/Image/invalid.png");
                    imgSource.EndInit();
                    imgBar = imgSource;
                    barCodeModel.isColName = true;
                    isInvalid = true;
                }
                DPI dPI = new DPI();
                float dpi = dPI.Dpi_y;
                // Default container height is 30 points converted to pixels at the vertical DPI,
                // e.g. 30 × 96 / 72 = 40 px at 96 dpi.
                double defaultHeight = 30f * dpi / 72;
                Grid grid = GetPrintGrid();
                // Timestamp goes down to ten-thousandths of a second, so two elements drawn in
                // quick succession still get different name suffixes.
                string imageName = barCodeModel.BarType + "_" + barCodeModel.BarWidth + "_" + DateTime.Now.ToString("yyyyMMddHHmmssffff");
                bool isChineseContent = false;

                string barCodeShowText = barCodeModel.Content;
                // Matches any character in the CJK unified ideograph range given here.
                string strRegex = "[\u4e00-\u9fbb]";

                // If any CJK ideograph is present, the caption shows the raw content. Otherwise it
                // shows the formatted text from GetBarShowText, which may add check or start/stop
                // characters.
                if (Regex.IsMatch(barCodeModel.Content, strRegex))
                {
                    isChineseContent = true;
                }
                if (!isChineseContent)
                {
                    barCodeShowText = GetBarShowText(barCodeModel.BarType.ToString(), barCodeModel.Content, barCodeModel.StarCode);
                }

                // Measures the caption at the same font and size used for the caption TextBlock,
                // so the width comparison below matches what is drawn.
                Size txtBarSize = GetTextSize(barCodeShowText, new FontFamily("黑体"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal, 18f * FontSizeScale);//测量文本实际宽度
                double widthTxtBar = txtBarSize.Width;
                double textHeight = 10;

                double maxWidth = 1;
                int minMultiple = 1;
                int multiple = 1;
                // If the caption fits within the scaled barcode width, the container is one
                // barcode width wide.
                if (widthTxtBar <= imgBar.Width * FontSizeScale)
                {
                    //系统默认宽度
                    maxWidth = imgBar.Width * FontSizeScale;
                    minMultiple = multiple = 1;
                }
                else
                {
                    // Otherwise the width is rounded up to the next whole multiple of the barcode
                    // width. E.g. caption 250 px, barcode 100 px at scale 1: Ceiling(2.5) = 3, so
                    // maxWidth = 300.
                    minMultiple = multiple = Convert.ToInt32(Math.Ceiling(widthTxtBar / (imgBar.Width * FontSizeScale)));
                    maxWidth = (imgBar.Width * FontSizeScale) * minMultiple;
                }
                if (barCodeModel.IsAgain)
                {
                    // An empty previous name means there is no element to edit, and nothing
                    // happens.
                    if (barCodeModel.PreImageName != "")
                    {
                        double moveLeft = 0, moveTop = 0;//记录现在的图片与格子间间,以便恢复是使用
                        double moveWidth = 0;
                        double moveHeight = 0;
                        double oldRotate = 0;
                        // The parts of one element are named by replacing "bar" in the image name,
                        // e.g. "bar_S" gives container "cc_bar_S", inner grid "gridBar_S" and
                        // caption "txBar_S".
                        string oldControlName = barCodeModel.PreImageName.Replace("bar", "cc_bar");
                        ContentControl oldCC = grid.FindName(oldControlName) as ContentControl;
                        if (oldCC != null)
                        {
                            // IsDisplay and strTextPosit hold the caption state before the edit.
                            // They go to the undo entry as the old values.
                            Boolean IsDisplay = true;       //字段属性 = true 显示条码文本
                            string strTextPosit = "0";      //条码文本排列
                            string oldGridName = barCodeModel.PreImageName.Replace("bar", "gridBar");
                            Grid oldGrid = grid.FindName(oldGridName) as Grid;
                            Image oldBar = grid.FindName(barCodeModel.PreImageName) as Image;
                            // The rotation is read from the inner grid, because that is where this
                            // method applies it as a LayoutTransform.
                            RotateTransform rt = oldGrid.LayoutTransform as RotateTransform;
                            if (rt != null)
                            {
                                oldRotate = rt.Angle;
                            }
                            // Absolute angle change, e.g. old 90 and new 0 gives 90. Any change
                            // other than 0 or 180 swaps the container's width and height further
                            // down.
                            int newR = (int)Math.Abs(oldRotate - barCodeModel.Rotate);
                            // A valid image moves every part to the new name suffix. A placeholder
                            // keeps the old names and only swaps the image.
                            if (!isInvalid)
                            {
                                if (oldGrid != null)
                                {
                                    // Each new name is registered before or right after the old
                                    // one is removed, so FindName by the new suffix finds the
                                    // grid, container, image and caption. The container and grid
                                    // are registered on the print grid; the image and caption are
                                    // registered on the container.
                                    grid.UnregisterName(oldGridName);
                                    grid.RegisterName("gridBar_" + imageName, oldGrid);//使原Name可以被外部使用
                                }
                                oldCC.Name = "cc_bar_" + imageName;
                                string strBar = "bar_" + imageName;//条码图片名
                                oldBar.Name = "bar_" + imageName;
                                oldBar.Source = imgBar;
                                oldBar.Stretch = Stretch.Fill;
                                grid.RegisterName("cc_bar_" + imageName, oldCC);
                                grid.UnregisterName(oldControlName);
                                oldCC.RegisterName("bar_" + imageName, oldBar);//使其可以显示编辑器中
                                oldCC.UnregisterName(barCodeModel.PreImageName);
                                //获取字段属性相关
                                string oldBarText = barCodeModel.PreImageName.Replace("bar", "txBar");
                                TextBlock oldTextBar = grid.FindName(oldBarText) as TextBlock;
                                if (oldTextBar != null)
                                {
                                    if (oldTextBar.Visibility == Visibility.Visible)
                                    {
                                        IsDisplay = true;
                                    }
                                    else
                                    {
                                        IsDisplay = false;
                                    }
                                    // Alignment is stored as "0" Left, "1" Center, "2" Right, "3"
                                    // Justify; textAlign on the model uses the same codes.
                                    if (oldTextBar.TextAlignment == TextAlignment.Left)
                                    {
                                        strTextPosit = "0";
                                    }
                                    if (oldTextBar.TextAlignment == TextAlignment.Center)
                                    {
                                        strTextPosit = "1";
                                    }
                                    if (oldTextBar.TextAlignment == TextAlignment.Right)
                                    {
                                        strTextPosit = "2";
                                    }
                                    if (oldTextBar.TextAlignment == TextAlignment.Justify)
                                    {
                                        strTextPosit = "3";
                                    }
                                }
                                // When the caption is shown, the image's bottom margin reserves
                                // textHeight pixels for it.
                                if (barCodeModel.DisplayText)
                                {
                                    oldBar.Margin = new Thickness(0, 0, 0, textHeight);
                                    // Uses the same CJK rule as barCodeShowText above, so an
                                    // edited caption matches a newly created one.
                                    string txText = barCodeModel.Content;
                                    if (!isChineseContent)
                                    {
                                        txText = GetBarShowText(barCodeModel.BarType.ToString(), barCodeModel.Content, barCodeModel.StarCode);
                                    }
                                    if (oldTextBar != null)
                                    {
                                        oldTextBar.Text = txText;
                                        // A textAlign value outside "0" to "3" leaves the current
                                        // alignment as it was.
                                        if (barCodeModel.textAlign.Equals("0"))
                                        {
                                            oldTextBar.TextAlignment = TextAlignment.Left;
                                        }
                                        else if (barCodeModel.textAlign.Equals("1"))
                                        {
                                            oldTextBar.TextAlignment = TextAlignment.Center;
                                        }
                                        else if (barCodeModel.textAlign.Equals("2"))
                                        {
                                            oldTextBar.TextAlignment = TextAlignment.Right;
                                        }
                                        else if (barCodeModel.textAlign.Equals("3"))
                                        {
                                            oldTextBar.TextAlignment = TextAlignment.Justify;
                                        }
                                        // The caption is renamed and re-registered on the
                                        // container, so later lookups by the new suffix find it.
                                        oldTextBar.Name = "txBar_" + imageName;
                                        string oldTxName = barCodeModel.PreImageName.Replace("bar", "txBar");
                                        oldCC.UnregisterName(oldTxName);
                                        oldCC.RegisterName(oldTextBar.Name, oldTextBar);
                                        oldTextBar.Visibility = Visibility.Visible;
                                        // The caption's Tag holds its text properties, and
                                        // barCodeText keeps the raw content, not the formatted
                                        // caption text.
                                        TextPropertyModel model = oldTextBar.Tag as TextPropertyModel;
                                        if (model != null)
                                        {
                                            model.barCodeText = barCodeModel.Content;
                                            oldTextBar.Tag = model;
                                        }
                                    }
                                    else
                                    {
                                        // An element saved without a caption gets one here, with
                                        // the same size and alignment rules as the new-element
                                        // path.
                                        TextBlock textcode = new TextBlock()
                                        {
                                            Name = "txBar_" + imageName,
                                            FontSize = 18f * FontSizeScale,
                                            HorizontalAlignment = HorizontalAlignment.Stretch,
                                            VerticalAlignment = VerticalAlignment.Bottom,
                                            Padding = new Thickness(0, 0, 0, 0),
                                            Height = textHeight,
                                            Text = txText,
                                            Foreground = Brushes.Black
                                        };
                                        if (barCodeModel.textAlign.Equals("0"))
                                        {
                                            textcode.TextAlignment = TextAlignment.Left;
                                        }
                                        else if (barCodeModel.textAlign.Equals("1"))
                                        {
                                            textcode.TextAlignment = TextAlignment.Center;
                                        }
                                        else if (barCodeModel.textAlign.Equals("2"))
                                        {
                                            textcode.TextAlignment = TextAlignment.Right;
                                        }
                                        else if (barCodeModel.textAlign.Equals("3"))
                                        {
                                            textcode.TextAlignment = TextAlignment.Justify;
                                        }
                                        TextPropertyModel model = new TextPropertyModel() { FontSize = "18", barCodeText = barCodeModel.Content };
                                        textcode.Tag = model;
                                        oldGrid.Children.Add(textcode);
                                        oldCC.RegisterName(textcode.Name, textcode);
                                    }

                                }
                                else
                                {
                                    // Hiding the caption still renames it, so the next edit can
                                    // find it by the new suffix and show it again.
                                    if (oldTextBar != null)
                                    {
                                        string oldTxName = barCodeModel.PreImageName.Replace("bar", "txBar");
                                        oldTextBar.Visibility = Visibility.Collapsed;
                                        oldTextBar.Name = "txBar_" + imageName;
                                        oldCC.UnregisterName(oldTxName);
                                        oldCC.RegisterName(oldTextBar.Name, oldTextBar);
                                        TextPropertyModel model = oldTextBar.Tag as TextPropertyModel;
                                        if (model != null)
                                        {
                                            model.barCodeText = barCodeModel.Content;
                                            oldTextBar.Tag = model;
                                        }
                                    }
                                    // With no caption, the image fills the inner grid with no
                                    // reserved space at the bottom.
                                    oldBar.Margin = new Thickness(0);
                                }
                                // importDic maps an image name to its data-source column. The
                                // entry is moved from the old name to the new one, and the column
                                // is also stored on the inner grid's Tag.
                                if (importDic != null)
                                {
                                    importDic.Remove(barCodeModel.PreImageName);
                                    importDic.Add(strBar, barCodeModel.colName);
                                    oldGrid.Tag = barCodeModel.colName;
                                }
                                // The rotation is set as a LayoutTransform on the inner grid, so
                                // layout sees the rotated size.
                                RotateTransform grs = new RotateTransform(barCodeModel.Rotate);
                                oldGrid.LayoutTransform = grs;

                            }
                            else
                            {
                                oldBar.Source = imgBar;
                                RotateTransform grs = new RotateTransform(barCodeModel.Rotate);
                                oldGrid.LayoutTransform = grs;
                                // A placeholder image hides every caption in the inner grid and
                                // removes the image's bottom margin.
                                foreach (UIElement ut in oldGrid.Children)
                                {
                                    if (ut is TextBlock)
                                    {
                                        TextBlock tb = ut as TextBlock;
                                        tb.Visibility = Visibility.Collapsed;
                                        oldBar.Margin = new Thickness(0);
                                    }
                                }
                            }
                            // Position deltas are worked out before the margin changes, so undo
                            // can move the element back.
                            moveLeft = barCodeModel.Hlength - oldCC.Margin.Left;
                            moveTop = barCodeModel.Vlength - oldCC.Margin.Top;
                            // In data-source import mode the container is not moved to Hlength and
                            // Vlength; only the deltas are recorded.
                            if (importDic == null)
                            {
                                if (isHorizontal)
                                {
                                    oldCC.Margin = new Thickness(barCodeModel.Hlength, barCodeModel.Vlength, oldCC.Margin.Right, oldCC.Margin.Bottom);
                                }
                                else
                                {
                                    oldCC.Margin = new Thickness(barCodeModel.Hlength, barCodeModel.Vlength, oldCC.Margin.Right, oldCC.Margin.Bottom);
                                }
                            }

                            // At 90 or 270 degrees the barcode's long side is vertical, so the
                            // height is snapped to multiples of one barcode width. The width comes
                            // straight from Wlength.
                            if (barCodeModel.Rotate == 90 || barCodeModel.Rotate == 270)
                            {
                                if (barCodeModel.Elength > maxWidth)
                                {
                                    // Rounds the requested length to the nearest whole barcode
                                    // width. E.g. maxWidth 300 with multiple 3 gives a 100 px
                                    // unit, and Elength 650 gives Round(6.5) = 6 because
                                    // Math.Round rounds halves to even, so the height is 600.
                                    int elen = Convert.ToInt32(Math.Round(barCodeModel.Elength / (maxWidth / multiple)));
                                    moveHeight = elen * (maxWidth / multiple) - oldCC.Height;
                                    oldCC.Height = elen * (maxWidth / multiple);
                                }
                                else
                                {
                                    moveHeight = maxWidth - oldCC.Height;
                                    oldCC.Height = maxWidth;
                                }

                                moveWidth = barCodeModel.Wlength - oldCC.Width;
                                oldCC.Width = barCodeModel.Wlength;
                            }
                            else if (barCodeModel.Rotate == 0 || barCodeModel.Rotate == 180)
                            {
                                // Same snapping as above, applied to the width when the barcode is
                                // upright or upside down.
                                if (barCodeModel.Wlength > maxWidth)
                                {
                                    int wlen = Convert.ToInt32(Math.Round(barCodeModel.Wlength / (maxWidth / multiple)));
                                    moveWidth = wlen * (maxWidth / multiple) - oldCC.Width;
                                    oldCC.Width = wlen * (maxWidth / multiple);
                                }
                                else
                                {
                                    moveWidth = maxWidth - oldCC.Width;
                                    oldCC.Width = maxWidth;
                                }

                                // The unsnapped side is taken as given, and its delta is kept for
                                // undo.
                                moveHeight = barCodeModel.Elength - oldCC.Height;
                                oldCC.Height = barCodeModel.Elength;
                            }
                            // The model stores the snapped unit width and multiple. It then
                            // becomes the container's Tag, so later edits can read the current
                            // settings from the container.
                            barCodeModel.PointWidth = maxWidth;
                            barCodeModel.Multiple = minMultiple;
                            barCodeModel.MinMultiple = minMultiple;
                            oldCC.Tag = barCodeModel;
                            // A quarter-turn change swaps the container's width and height, using
                            // the rendered sizes from the last layout.
                            if (newR != 180 && newR != 0)
                            {
                                oldCC.Height = oldCC.ActualWidth;
                                oldCC.Width = oldCC.ActualHeight;
                            }

                            // Records moves, size changes, old and new rotation, and old and new
                            // caption visibility and alignment, so one undo reverts the whole
                            // property edit.
                            CommandStack.AddUndo(oldGrid, CommandTypes.EditBarCodeProperty, moveLeft, moveTop, moveWidth, moveHeight, oldRotate,
                             barCodeModel.Rotate, IsDisplay, barCodeModel.DisplayText, strTextPosit, barCodeModel.textAlign);
                        }
                    }
                }
                else
                {
                    // A newly drawn element becomes the only selection.
                    ClearSelection(grid);
                    if (isInvalid)
                    {
                        // A placeholder element gets a longer suffix with a second timestamp
                        // added.
                        imageName = barCodeModel.BarType + "_" + barCodeModel.BarWidth + "_" + imageName + DateTime.Now.ToString("yyyyMMddHHmmssffff");
                    }
                    string ccName = "cc_bar_" + imageName;
                    // The new container starts at the model's left and top, one snapped width wide
                    // and the default height tall.
                    ContentControl emptyCC = new ContentControl()
                    {
                        Margin = new Thickness(barCodeModel.left, barCodeModel.top, 0, 0),
                        Width = maxWidth,
                        Height = defaultHeight,
                        Name = ccName,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        VerticalAlignment = VerticalAlignment.Top,
                    };
                    // The designer style gives the container its move and resize decorations. The
                    // mouse-down handler lets it be selected.
                    Style resizingDecoratorStyle = (Style)this.FindResource("DesignerItemStyle");//为barcodecc添加调整位置大小样式
                    emptyCC.Style = resizingDecoratorStyle;
                    emptyCC.PreviewMouseLeftButtonDown += ContentControl_PreviewMouseLeftButtonDown;
                    barCodeModel.PointWidth = maxWidth;
                    barCodeModel.Multiple = minMultiple;
                    barCodeModel.MinMultiple = minMultiple;
                    emptyCC.Tag = barCodeModel;
                    grid.Children.Add(emptyCC);
                    grid.RegisterName(ccName, emptyCC);
                    Grid gridBar = new Grid()
                    {
                        Name = "gridBar_" + imageName,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        VerticalAlignment = VerticalAlignment.Top,
                    };
                    // Tree is container → inner grid → image plus caption. Names are registered on
                    // the print grid, so FindName on that grid can find every part by its suffix.
                    emptyCC.Content = gridBar;
                    grid.RegisterName("gridBar_" + imageName, gridBar);
                    string strBar = "bar_" + imageName;
                    Image bar = new Image();
                    bar.Name = "bar_" + imageName;
                    bar.HorizontalAlignment = HorizontalAlignment.Left;
                    bar.VerticalAlignment = VerticalAlignment.Center;
                    bar.Stretch = Stretch.Fill;
                    bar.Source = imgBar;
                    // The image Tag holds the model's file path.
                    bar.Tag = path;
                    bar.Margin = new Thickness(0, 0, 0, textHeight);
                    bar.MouseLeftButtonDown += Image_MouseLeftButtonDown;
                    bar.PreviewMouseRightButtonDown += Image_PreviewMouseRightButtonDown;
                    bar.ContextMenu = (ContextMenu)this.FindResource("ContextMenu");
                    gridBar.Children.Add(bar);
                    grid.RegisterName("bar_" + imageName, bar);

                    TextBlock textcon = new TextBlock()
                    {
                        Name = "txBar_" + imageName,
                        FontSize = 18f * FontSizeScale,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Bottom,
                        Padding = new Thickness(0, 0, 0, 0),
                        Height = textHeight,
                        Text = barCodeModel.Content,
                        Foreground = Brushes.Black,
                        FontFamily = new FontFamily("黑体"),
                    };
                    // The caption shares the image's context menu, so a right-click on either
                    // opens the same menu.
                    textcon.ContextMenu = (ContextMenu)this.FindResource("ContextMenu");

                    textcon.Text = barCodeShowText;
                    // FontSize is stored as the unscaled value "18", while the TextBlock itself
                    // uses 18 × FontSizeScale.
                    TextPropertyModel model = new TextPropertyModel() { FontSize = "18", barCodeText = barCodeModel.Content };
                    textcon.Tag = model;
                    // A textAlign value outside "0" to "3" leaves the TextBlock default alignment.
                    if (barCodeModel.textAlign.Equals("0"))
                    {
                        textcon.TextAlignment = TextAlignment.Left;
                    }
                    else if (barCodeModel.textAlign.Equals("1"))
                    {
                        textcon.TextAlignment = TextAlignment.Center;
                    }
                    else if (barCodeModel.textAlign.Equals("2"))
                    {
                        textcon.TextAlignment = TextAlignment.Right;
                    }
                    else if (barCodeModel.textAlign.Equals("3"))
                    {
                        textcon.TextAlignment = TextAlignment.Justify;
                    }
                    gridBar.Children.Add(textcon);
                    grid.RegisterName("txBar_" + imageName, textcon);
                    // The caption is always created. When DisplayText is off it is only collapsed,
                    // so a later edit can show it without recreating it.
                    if (barCodeModel.DisplayText)
                    {
                        bar.Margin = new Thickness(0, 0, 0, textHeight);
                        textcon.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        bar.Margin = new Thickness(0);
                        textcon.Visibility = Visibility.Collapsed;
                    }

                    double hLength = emptyCC.Margin.Left;
                    double vHeight = emptyCC.Margin.Top;

                    // The selected label width is read from the text before the first 'm', e.g.
                    // "50mm" gives 50, and then converted from millimetres to pixels.
                    double lableWidth1 = double.Parse(cb_lableWidth.SelectedValue.ToString().Split('m')[0]);

                    double lableWidth = dPI.GetMmToPx(lableWidth1);
                    if (isHorizontal)
                    {

                        double verticalOffset = -((tabControl_1.ActualHeight - lableWidth) / 2);

                        emptyCC.Margin = new Thickness(hLength, vHeight, 0, verticalOffset);
                    }
                    else
                    {

                        double levelOffset = -((tabControl_1.ActualWidth - lableWidth) / 2);

                        emptyCC.Margin = new Thickness(hLength, vHeight, levelOffset, 0);
                    }

                    // Left and top stay the same. Right and bottom become the negative of the
                    // space left up to maxContrSize, e.g. maxContrSize 1000, left 10, width 300
                    // gives a right margin of −690.
                    emptyCC.Margin = new Thickness(emptyCC.Margin.Left, emptyCC.Margin.Top, -(maxContrSize - emptyCC.Margin.Left - emptyCC.Width), -(maxContrSize - emptyCC.Margin.Top - emptyCC.Height));

                    // Placeholders and column-header elements are kept out of importDic. Other
                    // elements are mapped to their column, and the column is also put on the inner
                    // grid's Tag.
                    if (!barCodeModel.isColName)
                    {
                        if (importDic != null)
                        {
                            importDic.Add(strBar, barCodeModel.colName);//添加对应
                            gridBar.Tag = barCodeModel.colName;
                        }
                    }
                    // The new container becomes the current selection. Its Add undo entry is
                    // pushed, then dragging is set up.
                    checkControlName = emptyCC.Name;
                    Selector.SetIsSelected(emptyCC, true);
                    CommandStack.AddUndo(emptyCC, CommandTypes.Add);
                    SetDrag();
                }
            }


        }
        /// <summary>
        /// Returns the width and height of text laid out left to right in the current UI culture
        /// with the given typeface and size. Used to check whether a barcode caption fits under the
        /// image.
        /// </summary>
        public Size GetTextSize(string text, FontFamily fontFamily, FontStyle fontStyle, FontWeight fontWeight, FontStretch fontStretch, double fontSize)
        {
            FormattedText formattedText = new FormattedText(text, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(fontFamily, fontStyle, fontWeight, fontStretch), fontSize, Brushes.Black);
            return new Size(formattedText.Width, formattedText.Height);
        }
        /// <summary>
        /// 获取条码显示文本
        /// </summary>
        /// <param name="barType"></param>
        /// <param name="content"></param>
        /// <param name="starCode"></param>
        /// <returns></returns>
        private string GetBarShowText(string barType, string content, string starCode)
        {

            // Null, empty or whitespace-only content gives an empty caption, and no check
            // character is asked for.
            if (!string.IsNullOrWhiteSpace(content))
            {
                string text = content;
                // These type codes get the check string from GetCheckBit added after the content.
                if (barType.Equals("0") || barType.Equals("1") || barType.Equals("4") || barType.Equals("5"))//国际码39 128 EAN-13 EAN-8
                {
                    string checkBit = GetBarCodeCheckBitHelper.GetCheckBit(content);
                    text += checkBit;
                }
                else if (barType.Equals("6"))//NW-7
                {
                    // This type code wraps the content in starCode on both sides, e.g. starCode
                    // "X" and "123" give "X123X".
                    text = starCode + text + starCode;
                }
                else if (barType.Equals("7"))//interleav 2 of 5
                {
                    string checkBit = GetBarCodeCheckBitHelper.GetCheckBit(content);
                    // Content of even length gets a leading "0" before the check string. E.g.
                    // "1234" gives "0" + "1234" + check, while "123" gives "123" + check. With a
                    // one-character check, both results have even length.
                    if (content.Length % 2 == 0)
                    {
                        text = "0" + content + checkBit;
                    }
                    else
                    {
                        text = content + checkBit;
                    }
                }
                // Any other type code returns the content unchanged.
                return text;
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// In data-source import mode, rebuilds the merge-field submenu before the context menu
        /// opens. It lists a none entry and each column of dtSource, disables columns already
        /// mapped in importDic and ticks the one mapped to this element.
        /// </summary>
        private void Image_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ////数据源导入模式
            if (dsSource != null && dtSource != null)
            {
                Image image = sender as Image;
                string name = "";
                if (image != null)
                {
                    // A right-click on a caption has no Image sender, so the currently selected
                    // control's name is used for the lookup.
                    name = image.Name;
                }
                else
                {
                    name = checkControlName;
                }

                string colName = "";
                //读取当前对应
                if (importDic != null && importDic.ContainsKey(name))
                {
                    colName = importDic[name];
                }

                // This reuses the shared ContextMenu resource, so the submenu is rebuilt on every
                // right-click. The image loaded below is not attached to any item.
                ContextMenu cm = (ContextMenu)this.FindResource("ContextMenu");
                string fileName1 = "pack://application:,,,/Image/C.png";
                var imgSource = new BitmapImage();
                imgSource.BeginInit();
                imgSource.UriSource = new Uri(fileName1);
                imgSource.EndInit();
                foreach (UIElement item in cm.Items)
                {
                    if (item is MenuItem)
                    {
                        MenuItem realItem = item as MenuItem;
                        // Only the item with this exact header is changed; it is made visible and
                        // its old children are cleared.
                        if (realItem.Header.ToString() == "改变合并字段")
                        {
                            realItem.Visibility = Visibility.Visible;
                            realItem.Items.Clear();

                            //添加为空选项
                            MenuItem nullItem = new MenuItem();
                            // The none entry comes first, and its handler is MiNull_Click.
                            nullItem.Header = "（无）";
                            nullItem.Click += MiNull_Click;
                            realItem.Items.Add(nullItem);

                            for (int i = 0; i < dtSource.Columns.Count; i++)
                            {
                                string header = dtSource.Columns[i].ColumnName;
                                bool load = true;
                                // Skips a column whose name already appears as a header. A
                                // repeated column name or one equal to the none entry's header is
                                // added only once.
                                foreach (MenuItem mi in realItem.Items)
                                {
                                    if (mi.Header.Equals(header))
                                    {
                                        load = false;
                                    }
                                }
                                if (load)
                                {
                                    MenuItem miColName = new MenuItem();
                                    miColName.Header = dtSource.Columns[i].ColumnName;
                                    // Column entries are added only when importDic exists. Without
                                    // it, the submenu holds just the none entry.
                                    if (importDic != null)
                                    {
                                        // A column already mapped to any element is disabled, so
                                        // each column can be mapped to at most one element through
                                        // this menu.
                                        if (importDic.ContainsValue(header))
                                        {
                                            miColName.IsEnabled = false;
                                        }
                                        // The element's current column gets a check-mark icon.
                                        if (colName != null && colName.Equals(header))
                                        {
                                            miColName.Icon = "√";
                                        }
                                        miColName.Click += miColName_Click;
                                        realItem.Items.Add(miColName);
                                    }
                                }

                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Copies the given settings into a new QRCodeModel and draws it through DrawQRCode.
        /// Hlength and Vlength are not set here; position comes in only through left and top.
        /// </summary>
        private void SetQRCode(string text, string version, string check, double rotate, bool isColHeader, string colName, bool isAgain, string oldName, double left, double top, double ccWidth, double ccHeight)
        {
            QRCodeModel model = new QRCodeModel();
            model.Content = text;
            model.BarType = version;
            model.CheckType = check;
            model.Rotate = rotate;
            model.isColName = isColHeader;
            model.colName = colName;
            model.left = left;
            model.top = top;
            model.IsAgain = isAgain;
            model.PreImageName = oldName;
            model.Wlength = ccWidth;
            model.Elength = ccHeight;
            DrawQRCode(model);
        }
        /// <summary>
        /// Renders qRCodeModel as a square QR code image. With IsAgain it updates the existing
        /// container found from PreImageName; otherwise it creates and selects a new one. Each path
        /// records its own undo entry.
        /// </summary>
        private void DrawQRCode(QRCodeModel qRCodeModel)
        {
            if (qRCodeModel!=null)
            {
                Global.isEdit = true;
                bool isInvalid = false;
                CreateQRCodeHelper cqh = new CreateQRCodeHelper();
                // The image is requested at 200 × 200; displayed size comes from the container
                // because the image stretches to fill it.
                BitmapImage qrImage = cqh.Create2DCode(qRCodeModel.Content, qRCodeModel.BarType, qRCodeModel.CheckType, 200, 200);
                if (qrImage == null)
                {
                    BitmapImage imgSource = new BitmapImage();
                    imgSource.BeginInit();
                    imgSource.UriSource = new Uri("pack://application:,,,/Image/invalid.png");
                    imgSource.EndInit();
                    qrImage = imgSource;
                    // Marking a placeholder as a column header keeps it out of importDic on the
                    // new-element path.
                    qRCodeModel.isColName = true;
                    isInvalid = true;
                }
                Grid grid = GetPrintGrid();
                string imageName = "";
                if (isInvalid)
                {
                    // A placeholder's name contains "_invalid", and the edit path below checks for
                    // that to decide whether to rename.
                    imageName = qRCodeModel.BarType + "_" + qRCodeModel.CheckType + "_invalid" + DateTime.Now.ToString("yyyyMMddHHmmssffff");
                }
                else
                {
                    imageName = qRCodeModel.BarType + "_" + qRCodeModel.CheckType + "_" + DateTime.Now.ToString("yyyyMMddHHmmssffff");
                }
                if (qRCodeModel.IsAgain)
                {
                    double moveLeft = 0, moveTop = 0;//记录现在的图片与格子间间,以便恢复是使用
                    double moveWidth = 0;
                    double moveHeight = 0;
                    double oldRotate = 0;
                    // Drops the first three characters of the old image name, e.g. "qr_S" gives
                    // "S". The container is then "cc_qrS", with no underscore, matching how new
                    // containers are named.
                    string imageNameOld = qRCodeModel.PreImageName.Substring(3, qRCodeModel.PreImageName.Length - 3);
                    string oldCCName = "cc_qr" + imageNameOld;
                    ContentControl oldCC = grid.FindName(oldCCName) as ContentControl;
                    if (oldCC != null)
                    {

                        Image oldQR = grid.FindName(qRCodeModel.PreImageName) as Image;
                        // QR rotation is read from and applied to the image itself, not to a
                        // wrapper grid as with barcodes.
                        RotateTransform rt = oldQR.LayoutTransform as RotateTransform;
                        if (rt != null)
                        {
                            oldRotate = rt.Angle;
                        }
                        // A valid image renames the container and image to the new suffix and
                        // moves the importDic entry. A placeholder keeps the old names and only
                        // swaps the picture.
                        if (!imageName.Contains("invalid"))
                        {
                            //更改ContentControl名字
                            oldCC.Name = "cc_qr" + imageName;
                            // The container's Tag holds the QR content text, not the model.
                            oldCC.Tag = qRCodeModel.Content;
                            //更改图片
                            string strQR = "qr_" + imageName;//二维码图片名
                            oldQR.Name = "qr_" + imageName;
                            oldQR.Source = qrImage;
                            oldQR.Stretch = Stretch.Fill;
                            //下面更改注册名
                            grid.RegisterName("cc_qr" + imageName, oldCC);//使原Name可以被外部使用
                            grid.UnregisterName(oldCCName);
                            oldCC.RegisterName("qr_" + imageName, oldQR);//使其可以显示编辑器中
                            oldCC.UnregisterName(qRCodeModel.PreImageName);
                            RotateTransform grs = new RotateTransform(qRCodeModel.Rotate);
                            oldQR.LayoutTransform = grs;
                            if (importDic != null)
                            {
                                importDic.Remove(qRCodeModel.PreImageName);
                                importDic.Add(strQR, qRCodeModel.colName);
                            }
                        }
                        else
                        {
                            oldQR.Source = qrImage;
                            RotateTransform grs = new RotateTransform(qRCodeModel.Rotate);
                            oldQR.LayoutTransform = grs;
                        }
                        if (importDic != null)
                        {
                            // The image Tag is "type_check" with an optional "_column" part. In
                            // import mode the first two parts are kept and the third is replaced,
                            // e.g. "A_B_old" becomes "A_B_new". Outside import mode the Tag is
                            // reset to type and check only.
                            string[] oldTag = oldQR.Tag.ToString().Split('_');
                            oldQR.Tag = oldTag[0] + "_" + oldTag[1] + "_" + qRCodeModel.colName;
                        }
                        else
                        {
                            oldQR.Tag = qRCodeModel.BarType + "_" + qRCodeModel.CheckType;
                        }

                        // Position deltas are worked out before the margin changes, so undo can
                        // move the element back. In import mode only the deltas are recorded.
                        moveLeft = qRCodeModel.Hlength - oldCC.Margin.Left;
                        moveTop = qRCodeModel.Vlength - oldCC.Margin.Top;
                        if (importDic == null)
                        {
                            if (isHorizontal)
                            {
                                oldCC.Margin = new Thickness(qRCodeModel.Hlength, qRCodeModel.Vlength, oldCC.Margin.Right, oldCC.Margin.Bottom);
                            }
                            else
                            {
                                oldCC.Margin = new Thickness(qRCodeModel.Hlength, qRCodeModel.Vlength, oldCC.Margin.Right, oldCC.Margin.Bottom);
                            }

                        }
                        // Width and height are taken as given, with no snapping, and their deltas
                        // are kept for undo.
                        moveWidth = qRCodeModel.Wlength - oldCC.Width;
                        moveHeight = qRCodeModel.Elength - oldCC.Height;
                        oldCC.Height = qRCodeModel.Elength;
                        oldCC.Width = qRCodeModel.Wlength;
                        // Records moves, size changes and old and new rotation against the image.
                        CommandStack.AddUndo(oldQR, CommandTypes.EditImageProperty, moveLeft, moveTop, moveWidth, moveHeight, oldRotate, qRCodeModel.Rotate);
                    }
                }
                else
                {
                    ClearSelection(grid);
                    double minWidth = 0;
                    // A new QR code starts as a square as large as the print grid's short side:
                    // ActualHeight in horizontal layout, ActualWidth otherwise. It is inset by 2
                    // px on each side, hence the minus 4.
                    if (isHorizontal)
                    {
                        minWidth = grid.ActualHeight;
                    }
                    else
                    {
                        minWidth = grid.ActualWidth;
                    }
                    string ccName = "cc_qr" + imageName;
                    ContentControl emptyCC = new ContentControl()
                    {
                        Width = minWidth - 4,
                        Height = minWidth - 4,
                        Name = ccName,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        VerticalAlignment = VerticalAlignment.Top,
                        Margin = new Thickness(2),
                    };
                    Style resizingDecoratorStyle = (Style)this.FindResource("DesignerItemStyle");//为barcodecc添加调整位置大小样式
                    emptyCC.Style = resizingDecoratorStyle;
                    emptyCC.PreviewMouseLeftButtonDown += ContentControl_PreviewMouseLeftButtonDown;
                    emptyCC.Tag = qRCodeModel.Content;
                    //限制二维码
                    if (Global.printerInfoModel.supportHeatSensitive)
                    {
                        emptyCC.Width = 60;
                        emptyCC.Height = 60;
                    }

                    // Left and top stay the same. Right and bottom become the negative of the
                    // space left up to maxContrSize, as for barcodes.
                    emptyCC.Margin = new Thickness(emptyCC.Margin.Left, emptyCC.Margin.Top, -(maxContrSize - emptyCC.Margin.Left - emptyCC.Width), -(maxContrSize - emptyCC.Margin.Top - emptyCC.Height));
                    string strQR = "qr_" + imageName;
                    Image qrCode = new Image();
                    qrCode.Name = "qr_" + imageName;
                    qrCode.Stretch = Stretch.Fill;
                    qrCode.Source = qrImage;
                    qrCode.Tag = qRCodeModel.BarType + "_" + qRCodeModel.CheckType;
                    qrCode.MouseLeftButtonDown += Image_MouseLeftButtonDown;
                    qrCode.PreviewMouseRightButtonDown += Image_PreviewMouseRightButtonDown;
                    qrCode.ContextMenu = (ContextMenu)this.FindResource("ContextMenu");

                    // The image is the container's direct content, so there is no inner grid or
                    // caption for QR codes.
                    emptyCC.Content = qrCode;
                    grid.Children.Add(emptyCC);
                    grid.RegisterName(ccName, emptyCC);
                    emptyCC.RegisterName("qr_" + imageName, qrCode);
                    // Placeholders and column-header QR codes are kept out of importDic. Other QR
                    // codes are mapped and have the column added to their Tag.
                    if (!qRCodeModel.isColName)
                    {
                        if (importDic != null)
                        {
                            importDic.Add(strQR, qRCodeModel.colName);
                            qrCode.Tag = qrCode.Tag + "_" + qRCodeModel.colName;
                        }
                    }
                    // The new container becomes the current selection. Its Add undo entry is
                    // pushed, then dragging is set up.
                    checkControlName = emptyCC.Name;
                    Selector.SetIsSelected(emptyCC, true);
                    CommandStack.AddUndo(emptyCC, CommandTypes.Add);
                    SetDrag();

                }
            }


        }
        /// <summary>
        /// Opens the print settings dialog, filled from the window's current printer, label size,
        /// length, margin and orientation. Nothing happens if there is no print grid.
        /// </summary>
        private void MI_PrintSet_Click(object sender, RoutedEventArgs e)
        {
            Grid grid = GetPrintGrid();
            if (grid != null)
            {
                // Label length counts as automatic whenever the length input is disabled.
                bool isAutoLength = true;
                if (LableLenth.IsEnabled)
                {
                    isAutoLength = false;
                }
                PrinterModel printerModel = new PrinterModel() { PrinterName = Global.printerInfoModel.checkPrinterName, OutputType = "标准", PageSize = cb_lableWidth.SelectedValue.ToString(), LableLength = (double)LableLenth.Value, PageMargins = (int)num_Blank.Value, LabelHorizontal = isHorizontal, IsAutoLenth = isAutoLength };
                // The dialog is modal and owned by this window. Its results come back through
                // PrintSetWindow_TransfEvent, which is subscribed before ShowDialog blocks.
                PrintSetWindow printSetWindow = new PrintSetWindow(printerModel);
                printSetWindow.Owner = this;
                printSetWindow.ShowInTaskbar = false;
                printSetWindow.TransfEvent += PrintSetWindow_TransfEvent;
                printSetWindow.ShowDialog();
            }
        }
    }
}

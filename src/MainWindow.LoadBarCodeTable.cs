/*
 * Builds the label designer's elements on the current print grid: barcodes and tables loaded from
 * JSON models, plus handlers for inserting text and tables and for selecting and rotating text
 * boxes. Barcodes and tables are each wrapped in a ContentControl with the DesignerItemStyle. Each
 * gets a name stamped with the time and registered in the grid's name scope so later code can find
 * it with FindName. Each is then pushed onto the undo stack as an Add, after which SetDrag is
 * called. Saved positions include the blank strip and paper margin and are adjusted by
 * isHorizontal, and pasted copies shift by 5 px per PasteNum and become the sole selection. Tables
 * are laid out on a grid where cell tracks and 1 px splitter tracks alternate, and text boxes show
 * selection by painting their parent DockPanel with a hatched brush.
 */
using Newtonsoft.Json;
using QUINModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

using RenviRo.Tools;
using TabControlWithClose;
using System.Windows.Interop;
namespace RenviRo {
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow  {

        #region 解析json
        /// <summary>
        /// 创建条码
        /// </summary>
        /// <param name="model"></param>
        private void SetNewBarCode(JsonDemoModel model, bool isPaste = false, double pageMargins = 0) {
            // GetPrintGrid supplies the canvas, and every part name below is registered in it so
            // FindName can later retrieve the barcode's pieces. sGuid and sImageName stay empty
            // unless model.Type equals "barCode", so all names built from them depend on that
            // branch.
            Grid printGrid = GetPrintGrid();
            string sGuid = "";
            string sImageName = "";
            if (model.Type.Equals("barCode")) {
                // The name carries the barcode type, the size and a timestamp down to
                // ten-thousandths of a second. A barcode of the same type and size created within
                // the same tick takes the next free tenth of a millisecond.
                DateTime stamp = DateTime.Now;
                while (printGrid.FindName("cc_bar_" + model.QCodeType + "_" + model.BarSize + "_" + stamp.ToString("yyyyMMddHHmmssffff")) != null) {
                    stamp = stamp.AddTicks(1000);
                }
                // sGuid joins QCodeType, BarSize and the free 18-digit stamp, e.g. type "1" and
                // size "2" give "1_2_" followed by the stamp; the image name is "bar_" plus sGuid
                // and the control name "cc_bar_" plus sGuid.
                sGuid = model.QCodeType + "_" + model.BarSize + "_" + stamp.ToString("yyyyMMddHHmmssffff");
                sImageName = "bar_" + sGuid;
            }
            string sContentName = "cc_bar_" + sGuid;
            // Width and Height come straight from the model; the Margin set here from the raw Left
            // and Top is replaced below once orientation is known.
            ContentControl contControl = new ContentControl { Width = model.Width, Height = model.Height, Name = sContentName, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(model.Left, model.Top, 0, 0) };
            Style style = (Style)FindResource("DesignerItemStyle");
            contControl.Style = style;
            contControl.PreviewMouseLeftButtonDown += ContentControl_PreviewMouseLeftButtonDown;
            
            CreateBarCodeHelper barHelper = new CreateBarCodeHelper();
            // This first rendering uses only type, content and start/end code; it is used to
            // measure the barcode's width and is the picture shown when the model carries no
            // embedded image.
            BitmapImage bitmap = barHelper.CreateBarCodeImage(new BarCodeModel()
            {
                BarType = Convert.ToInt32(model.QCodeType),
                Content = model.QrcodeInfo,
                StarCode = model.BarCodeStarOrEndCode
            });
            // When the helper returns null, the packaged invalid.png is loaded instead, so the
            // width math and Image.Source below always have a bitmap to work with.
            if (bitmap == null) {
                BitmapImage biImg = new BitmapImage();
                biImg.BeginInit();
                biImg.UriSource = new Uri("pack://application:,,,/Image/invalid.png");
                biImg.EndInit();
                bitmap = biImg;
            }

            string sShowText = GetBarShowText(model.QCodeType, model.QrcodeInfo, model.BarCodeStarOrEndCode);
            // The caption is measured in the same font family and scaled size the caption
            // TextBlock uses, so the comparison with the bitmap's scaled width matches what is
            // drawn.
            System.Windows.Size textSize = GetTextSize(sShowText, new System.Windows.Media.FontFamily("黑体"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal, 18 * FontSizeScale);
            double dTextWidth = textSize.Width;
            double dPointWidth = 1;
            int iMultiple = 1;
            int iMinMultiple = 1;
            // PointWidth is the scaled bitmap width times the smallest whole multiple that fits
            // the caption. Example: bitmap width 100 and FontSizeScale 1.2 give 120; a caption 300
            // wide gives ceil(300 / 120) = 3 and PointWidth 360, while a caption 110 wide keeps
            // multiple 1 and PointWidth 120.
            if (dTextWidth <= bitmap.Width * FontSizeScale) {
                dPointWidth = bitmap.Width * FontSizeScale;
                iMinMultiple = iMultiple = 1;
            } else {
                iMinMultiple = iMultiple = Convert.ToInt32(Math.Ceiling(dTextWidth / (bitmap.Width * FontSizeScale)));
                dPointWidth = bitmap.Width * FontSizeScale * iMultiple;
            }
            
            // This second model, not the first, becomes the control's Tag, carrying the bar width,
            // caption flag, alignment and computed multiples with the control. DisplayText is true
            // when IsShowCharacter is "true" in any letter case.
            BarCodeModel barModel = new BarCodeModel()
            {
                BarType = Convert.ToInt32(model.QCodeType),
                Content = model.QrcodeInfo,
                BarWidth = Convert.ToInt32(model.BarSize),
                DisplayText = (model.IsShowCharacter.ToUpper() == "TRUE" ? true : false),
                textAlign = (model.QCodeTextAlign),
                StarCode = model.BarCodeStarOrEndCode,
                PointWidth = dPointWidth,
                Multiple = iMultiple,
                MinMultiple = iMinMultiple,
            };
            contControl.Tag = barModel;
            // Stacking order comes from model.Index, so overlapping elements keep their saved
            // order.
            System.Windows.Controls.Panel.SetZIndex(contControl, model.Index);
            // The stored position includes the blank strip and the paper margin (swapped in
            // portrait layout), so both are taken off here.
            if (isHorizontal) {
                contControl.Margin = new Thickness(model.Left - dBlankPX, model.Top - PaperMargin, 0, 0);
            }
            else {
                contControl.Margin = new Thickness(model.Left - PaperMargin, model.Top - dBlankPX, 0, 0);
            }
            // gridBar holds the image and the caption together, so the rotation set on it below
            // turns both as one unit.
            Grid gridBar = new Grid { Name = ("gridBar_" + sGuid), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
            contControl.Content = gridBar;
            printGrid.RegisterName("gridBar_" + sGuid, gridBar);
            Image image = new Image();
            image.Name = sImageName;
            image.Stretch = Stretch.Fill;
            // Image source priority: ImgCoding first, then OriginImg, then the freshly generated
            // bitmap. Both embedded forms are base64 strings decoded by base64ToImage, copied into
            // a new GDI bitmap and converted to a WPF source through an HBITMAP.
            if (!String.IsNullOrEmpty(model.ImgCoding)) {
                System.Drawing.Bitmap bitmap1 = base64ToImage(model.ImgCoding);
                System.Drawing.Bitmap bp = new System.Drawing.Bitmap(bitmap1);
                IntPtr ip1 = bp.GetHbitmap();
                image.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ip1, IntPtr.Zero, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions()); //结果放置在Image控件中
            } else if (!String.IsNullOrEmpty(model.OriginImg)) {
                System.Drawing.Bitmap bitmap1 = base64ToImage(model.OriginImg);
                System.Drawing.Bitmap bp = new System.Drawing.Bitmap(bitmap1);
                IntPtr ip1 = bp.GetHbitmap();
                image.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ip1, IntPtr.Zero, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions()); //结果放置在Image控件中
            } else {
                CreateBarCodeHelper help = new CreateBarCodeHelper();
                int iBarWidth = help.GetBarCodeWidth(model.QCodeType, model.QrcodeInfo);
                image.Source = bitmap;
            }
            image.Tag = ("");
            image.MouseLeftButtonDown += Image_MouseLeftButtonDown;
            image.ContextMenu = (System.Windows.Controls.ContextMenu)FindResource("ContextMenu");
            //写入文件条形码角度
            RotateTransform barTransform = new RotateTransform(model.Rotate);
            // A LayoutTransform, unlike a render transform, makes the grid's measured size follow
            // the rotation, so a 90 degree angle swaps its width and height in layout.
            gridBar.LayoutTransform = barTransform;
            gridBar.Children.Add(image);
            printGrid.RegisterName(sImageName, image);
            //判断条码是否显示文本
            TextBlock txtBar = new TextBlock {
                Name = "txBar_" + sGuid,
                FontSize = 18 * FontSizeScale,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Bottom,
                Padding = new Thickness(0, 0, 0, 0),
                Height = 10,
                Text = model.QrcodeInfo,
                Foreground = Brushes.Black,
                FontFamily = new System.Windows.Media.FontFamily("黑体")
            };
            txtBar.ContextMenu = (System.Windows.Controls.ContextMenu)FindResource("ContextMenu");
            // QCodeTextAlign codes "0" to "3" map to left, center, right and justify; any other
            // value keeps the TextBlock's default alignment.
            if (model.QCodeTextAlign.Equals("0")) {
                txtBar.TextAlignment = TextAlignment.Left;
            } else if (model.QCodeTextAlign.Equals("1")) {
                txtBar.TextAlignment = TextAlignment.Center;
            } else if (model.QCodeTextAlign.Equals("2")) {
                txtBar.TextAlignment = TextAlignment.Right;
            } else if (model.QCodeTextAlign.Equals("3")) {
                txtBar.TextAlignment = TextAlignment.Justify;
            }
            // The caption is bottom-aligned with a fixed Height of 10, and the 10 px bottom margin
            // given to the image when the caption shows keeps the two from overlapping.
            gridBar.Children.Add(txtBar);
            printGrid.RegisterName("txBar_" + sGuid, txtBar);
            // A hidden caption is collapsed rather than just hidden, and the image's bottom margin
            // drops to 0 so the picture fills the whole grid.
            if (model.IsShowCharacter.ToUpper() == "TRUE") {
                image.Margin = new Thickness(0, 0, 0, 10);
                txtBar.Visibility = Visibility.Visible;
            } else {
                image.Margin = new Thickness(0, 0, 0, 0);
                txtBar.Visibility = Visibility.Collapsed;
            }
            // The Tag keeps the unscaled font size "18" and the raw content, while the visible
            // Text is replaced by the form GetBarShowText builds from type, content and start/end
            // code.
            TextPropertyModel textModel = new TextPropertyModel { FontSize = "18", barCodeText = model.QrcodeInfo };
            txtBar.Tag = textModel;
            txtBar.Text = GetBarShowText(model.QCodeType, model.QrcodeInfo, model.BarCodeStarOrEndCode);
            printGrid.RegisterName("txBar_" + sGuid, txtBar);
            // The control is added to printGrid and its name registered only after every part
            // inside it has been built and named.
            printGrid.Children.Add(contControl);
            printGrid.RegisterName(sContentName, contControl);
            // A pasted copy starts from the model's raw Left and Top, not the orientation-adjusted
            // margin, offset by 5 px per PasteNum on both axes, with right and bottom set to the
            // negatives of its far edges. Example: Left 40, Width 100 and PasteNum 2 give left 50
            // and right -150. It then becomes the only selected item.
            if (isPaste) {
                contControl.Margin = new Thickness((model.Left + 5 * PasteNum), (model.Top + 5 * PasteNum), -(contControl.Width + model.Left + 5 * PasteNum), -(contControl.Height + model.Top + 5 * PasteNum));
                ClearSelection(printGrid); //取消所有选中状态
                Selector.SetIsSelected(contControl, true); //将新添加的控件置为选中状态
                checkControlName = contControl.Name;
            }
            // The Add entry goes on the undo stack once the control is fully in the grid, and
            // SetDrag is called last, as after each element built in this file.
            CommandStack.AddUndo(contControl, CommandTypes.Add);
            SetDrag();
        }

        /// <summary>
        /// Everything up to and including the first comma is dropped, so a data URL loses its
        /// header; with no comma IndexOf gives -1 and the whole string is decoded. Invalid base64
        /// or image data is logged through ExceptionClass and the method returns null.
        /// </summary>
        private System.Drawing.Bitmap base64ToImage(string dataURL) {
            //截取出base64格式字符串
            string input = dataURL.Substring(dataURL.IndexOf(",") + 1);
            System.Drawing.Bitmap bmp = null;
            try {
                byte[] arr = Convert.FromBase64String(input);
                MemoryStream ms = new MemoryStream(arr);
                System.Drawing.Bitmap bmp1 = new System.Drawing.Bitmap(ms);
                // A bitmap reads its stream as long as it lives, so a copy is kept before closing.
                bmp = new System.Drawing.Bitmap(bmp1);
                bmp1.Dispose();
                ms.Close();
                return bmp;
            } catch (Exception ex) {
                string sError = ExceptionClass.GetExceptionMsg(ex, "数据异常\r\n");
                ExceptionClass.WriteException(sError);
                return null;
            }
        }

        /// <summary>
        /// Bitmap转BitmapImage
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        private System.Windows.Media.Imaging.BitmapImage BitmapToBitmapImage(System.Drawing.Bitmap bitmap) {
            // Round-trips the bitmap through a memory stream in its own RawFormat. With
            // CacheOption OnLoad, EndInit decodes the whole image at once, which lets the using
            // block dispose the stream right after; Freeze then makes the image read-only and
            // usable across threads. A null bitmap returns an empty, uninitialized BitmapImage.
            BitmapImage bitmapImage = new BitmapImage();
            if (bitmap != null) {
                using (MemoryStream memoryStream = new MemoryStream()) {
                    bitmap.Save(memoryStream, bitmap.RawFormat);
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = memoryStream;
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.EndInit();
                    bitmapImage.Freeze();
                }
            }
            return bitmapImage;
        }

        /// <summary>
        /// 生成表格
        /// </summary>
        /// <param name="model"></param>
        /// <param name="jtList"></param>
        private void SetTableByJson(JsonDemoModel model, List<JsonTableModel> jtList, bool isPaste = false, double pageMargins = 0) {
            // Nothing is built when there is no print grid.
            Grid printGrid = GetPrintGrid();
            if (printGrid != null) {
                double dMarges = num_Blank.Value.Value;
                DPI dpi = new DPI();
                double dXStep1 = dpi.GetMmToPx(dMarges);
                // The table's names carry the time to a ten-thousandth of a second; a table loaded
                // in the same tick as one before it takes the next free tenth of a millisecond.
                DateTime stamp = DateTime.Now;
                while (printGrid.FindName("cc_table" + stamp.ToString("yyyyMMddHHmmssffff")) != null || printGrid.FindName("gridBorder" + stamp.ToString("yyyyMMddHHmmssffff")) != null) {
                    stamp = stamp.AddTicks(1000);
                }
                string sContentName = "cc_table" + stamp.ToString("yyyyMMddHHmmssffff");
                // Width and Height come from the model, the AliceBlue background sits behind the
                // white table grid, and the Margin set here is replaced just below.
                ContentControl contControl = new ContentControl { Width = model.Width, Height = model.Height, Name = sContentName, HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top, Background = Brushes.AliceBlue, Margin = new Thickness(model.Left, model.Top, 0, 0) };
                Style style = (Style)FindResource("DesignerItemStyle");
                contControl.Style = style;
                contControl.PreviewMouseLeftButtonDown += ContentControl_PreviewMouseLeftButtonDown;
                // The label width is the selected item's text before its first 'm' (e.g. "60mm"
                // gives 60), parsed with the invariant culture and converted from millimetres to
                // pixels.
                double dTabWidth = double.Parse(cb_lableWidth.SelectedValue.ToString().Split('m')[0], CultureInfo.InvariantCulture);
                double lableWidthPx = dpi.GetMmToPx(dTabWidth);
                // Besides removing the blank strip and paper margin, the far margin is pulled in
                // by half the space the tab control has beyond the label. Example in landscape:
                // ActualHeight 600 and a 200 px label give a bottom margin of -200. pageMargins
                // becomes the right margin in landscape and the bottom margin in portrait.
                if (isHorizontal) {
                    double dHeight = -((tabControl_1.ActualHeight - lableWidthPx) /2);
                    contControl.Margin = new Thickness(model.Left - dBlankPX, model.Top - PaperMargin, pageMargins, dHeight);
                } else {
                    double dIWidth = -((tabControl_1.ActualWidth - lableWidthPx) / 2);
                    contControl.Margin = new Thickness(model.Left - PaperMargin, model.Top - dBlankPX, dIWidth, pageMargins);
                }
                string sOuterGridGuid = stamp.ToString("yyyyMMddHHmmssffff");
                // The table has three layers: gridBorder, which is transparent and carries the
                // TabMenu2 context menu; the white tabMainGrid, which holds the cells; and a 1 px
                // black Rectangle frame. All three share the stamp suffix in their names.
                Grid gridBorder = new Grid {
                    Name = "gridBorder" + sOuterGridGuid,
                    Margin = new Thickness(0),
                    Background = Brushes.Transparent,
                    HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch
                };
                gridBorder.ContextMenu = (System.Windows.Controls.ContextMenu)FindResource("TabMenu2");
                Rectangle rectBorder = new Rectangle {
                    Name = "tabBorder" + sOuterGridGuid,
                    Stroke = Brushes.Black,
                    StrokeThickness = 1,
                    Margin = new Thickness(1)
                };
                Grid tabMainGrid = new Grid {
                    Name = "tabMainGrid" + sOuterGridGuid,
                    Background = Brushes.White,
                    HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch,
                    Margin = new Thickness(1)
                };
                gridBorder.Children.Add(tabMainGrid);
                contControl.Content = gridBorder;
                // The control joins printGrid before any name is registered, and the inner names
                // are registered through their parents, because FrameworkElement.RegisterName
                // resolves the name scope through the element's tree.
                printGrid.Children.Add(contControl);
                printGrid.RegisterName(sContentName, contControl);
                contControl.RegisterName("gridBorder" + sOuterGridGuid, gridBorder);
                gridBorder.RegisterName("tabMainGrid" + sOuterGridGuid, tabMainGrid);
                // rectBorder is added after tabMainGrid, so the frame is drawn on top of the
                // cells' outer edge.
                gridBorder.Children.Add(rectBorder);
                gridBorder.RegisterName("tabBorder" + sOuterGridGuid, rectBorder);
                // The table size comes from the last list entry alone: its Row + 1 and Col + 1
                // become the logical row and column counts, so a last entry at Row 2, Col 3 gives
                // a 3 by 4 table. A null or empty list leaves tabMainGrid without cells.
                if (jtList != null && jtList.Count > 0) {
                    JsonTableModel jsonTableModel = jtList[jtList.Count - 1];
                    CreateTableByJson(tabMainGrid, jtList, jsonTableModel.Row + 1, jsonTableModel.Col + 1);
                }
                // The line style code is applied to the grid and kept as the control's Tag in its
                // string form.
                SetTableLineStyle(tabMainGrid, Convert.ToInt32(model.WireStyle));
                contControl.Tag = (model.WireStyle);
                //写入元素位置
                if (isPaste) {
                    
                    double dTop = 0;
                    double dLeft = 0;
                    if (isHorizontal) {
                        dTop = pageMargins;
                        dLeft = -((tabControl_1.ActualHeight - lableWidthPx) / 2);
                    } else {
                        dTop = -((tabControl_1.ActualWidth - lableWidthPx) / 2);
                        dLeft = pageMargins;
                    }
                    // A pasted table is offset 5 px per PasteNum from its already adjusted margin,
                    // with right and bottom set to the negatives of its new far edges, and is then
                    // made the only selection.
                    contControl.Margin = new Thickness((contControl.Margin.Left + 5 * PasteNum), (contControl.Margin.Top + 5 * PasteNum), -(contControl.Margin.Left + 5 * PasteNum + contControl.Width), -(contControl.Margin.Top + 5 * PasteNum + contControl.Height));
                    ClearSelection(printGrid); //取消所有选中状态
                    Selector.SetIsSelected(contControl, true); //将新添加的控件置为选中状态
                    checkControlName = contControl.Name;
                }
                // Unlike a barcode, whose inner grid rotates, a table rotates the whole
                // ContentControl through its LayoutTransform.
                RotateTransform rotateTransform = new RotateTransform(model.Rotate);
                contControl.LayoutTransform = rotateTransform;
                CommandStack.AddUndo(contControl, CommandTypes.Add);
                SetDrag();
            }
        }

        /// <summary>
        /// 加载表格
        /// </summary>
        /// <param name="tabMainGrid"></param>
        /// <param name="jtList"></param>
        /// <param name="row"></param>
        /// <param name="col"></param>
        private void CreateTableByJson(Grid tabMainGrid, List<JsonTableModel> jtList, int row, int col) {
            // Builds the table on a doubled grid. Odd track numbers hold cells and even track
            // numbers are 1 px tracks that hold the splitter lines. For example, 3 logical rows
            // give 3 + 2 = 5 row tracks: tracks 1, 3 and 5 are rows 0, 1 and 2, and tracks 2 and 4
            // are separators.
            oldRows = 0;
            // oldRows, oldCol, newRow and newCol are fields, so this call leaves the track counts
            // in them; starting both old counters at zero means the whole table is built from
            // scratch.
            oldCol = 0;
            int rowTracks = row + (row - 1);
            newRow = rowTracks;
            int colTracks = col + (col - 1);
            newCol = colTracks;          
            for (int i = oldRows + 1; i <= rowTracks; i++) {
                if (i % 2 != 0) {
                    int jRow = i / 2;
                    // Heights are taken from column 0 only: the cell there that starts at or spans
                    // over this row. RowSpan counts tracks, so it covers RowSpan / 2 further rows.
                    JsonTableModel jtModel = jtList.Find(o => o.Col == 0 && o.Row <= jRow && jRow <= o.Row + o.RowSpan / 2);
                    if (jtModel != null) {
                        int iRowSpan = 1;
                        double douHeight = 0;
                        if (jtModel.RowSpan > 1) {
                            // A spanning cell's height is shared among its rows after taking off 3
                            // for each inner separator. Example: RowSpan 3 covers 2 rows, and
                            // Height 60 gives (60 - 3) / 2 = 28.5 per row. These are star values,
                            // so they set proportions of the grid, not pixels.
                            iRowSpan = jtModel.RowSpan / 2 + 1;
                            douHeight = (jtModel.Height - (iRowSpan - 1) * 3) / iRowSpan;
                        } else
                            douHeight = jtModel.Height;
                        tabMainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(douHeight, GridUnitType.Star) });
                    } else {
                        // A row with no matching column-0 cell gets a default height of one star.
                        tabMainGrid.RowDefinitions.Add(new RowDefinition());
                    }
                } else
                    tabMainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Pixel) });
            }
            for (int i = oldCol + 1; i <= colTracks; i++) {
                if (i % 2 != 0) {
                    int jCol = i / 2;
                    // Column widths are taken from the first row alone: the row-0 cell that starts
                    // at or spans over this column (ColSpan counts tracks, so it covers ColSpan / 2
                    // more columns) gives it its share of the width.
                    JsonTableModel jtModel = jtList.Find(o => o.Row == 0 && o.Col <= jCol && jCol <= o.Col + o.ColSpan / 2);
                    if (jtModel != null) {
                        int iColSpan = 1;
                        double douWidth = 0;
                        if (jtModel.ColSpan > 1) {
                            iColSpan = jtModel.ColSpan / 2 + 1;
                            // The same sharing rule applies to widths: ColSpan 5 covers 3 columns,
                            // and Width 90 gives (90 - 6) / 3 = 28 stars each.
                            douWidth = (jtModel.Width - (iColSpan - 1) * 3) / iColSpan;
                        } else
                            douWidth = jtModel.Width;
                        tabMainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(douWidth, GridUnitType.Star) });
                    }

                } else {
                    tabMainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Pixel) });
                }

            }
            RichTextBox rtb = null;
            // Placement walks zero-based grid indices column by column: even row and even column
            // indices hold cells, and odd indices are the 1 px separator tracks. Each vertical
            // splitter is placed once, in row 0 of an odd column.
            for (int col1 = oldCol; col1 <= colTracks - 1; col1++) {
                for (int row1 = oldRows; row1 <= rowTracks - 1; row1++) {
                    if (row1 == 0 && col1 % 2 != 0) {
                        string gcSPLName = "gs_" + row1 + "_" + col1;
                        GridSplitter gridSpLine = new GridSplitter {
                            Name =  gcSPLName + "_"+ tabMainGrid.Name,
                            Width = 1,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            BorderThickness = new Thickness(0),
                            Background = Brushes.Black
                        };
                        Grid.SetColumn(gridSpLine, col1);
                        Grid.SetRow(gridSpLine, row1);
                        // A span of 500 exceeds any real row count; Grid clamps a span to the rows
                        // that exist, so the line runs the full height of the table.
                        Grid.SetRowSpan(gridSpLine, 500);
                        tabMainGrid.Children.Add(gridSpLine);
                        tabMainGrid.RegisterName(gcSPLName+ "_"+ tabMainGrid.Name, gridSpLine);
                    } else {
                        if (col1 % 2 == 0 && row1 % 2 == 0) {
                            int jRow = row1 / 2;
                            int jCol = col1 / 2;
                            // Only a cell that starts exactly at this row and column gets a
                            // RichTextBox; positions covered by another cell's span are left
                            // empty.
                            JsonTableModel jtModel = jtList.Find(o => o.Col == jCol && o.Row == jRow);
                            if (jtModel != null) {
                                string gRtbName = "a_" + row1 + "_" + col1;
                                // The displayed font size is multiplied by FontSizeScale, while
                                // the Tag keeps the unscaled size as text.
                                rtb = new RichTextBox {
                                    Name = gRtbName + "_" + tabMainGrid.Name,
                                    Margin = new Thickness(0),
                                    HorizontalAlignment = HorizontalAlignment.Stretch,
                                    VerticalAlignment = VerticalAlignment.Stretch,
                                    BorderBrush = Brushes.Transparent,
                                    FontSize = jtModel.FontSize * FontSizeScale,
                                    FontFamily = new System.Windows.Media.FontFamily(jtModel.FontName),
                                    Tag = new TextPropertyModel { FontSize = jtModel.FontSize.ToString() }
                                };
                                // PagePadding 0 removes the flow document's default padding inside
                                // the cell.
                                rtb.Document = new FlowDocument { LineHeight = 1, PagePadding = new Thickness(0) };
                                rtb.Document.MouseLeftButtonDown += TabDocument_MouseLeftButtonDown;
                                rtb.TextChanged += TabRichTextBox_TextChanged;
                                rtb.GotFocus += TabRichTextBox_GotFocus;
                                // Line breaks stored as "<br/>" are turned back into CR LF inside
                                // the single Run of the cell's paragraph.
                                string text1 = jtModel.TextContent.ToString().Replace("<br/>", "\r\n");
                                System.Windows.Documents.Run rt = new System.Windows.Documents.Run(text1);
                                rtb.Document.Blocks.Add(new Paragraph(rt));
                                rtb.Document.FontFamily = new System.Windows.Media.FontFamily(jtModel.FontName);
                                // FontAlign is matched without regard to case; any other value
                                // keeps the document's default alignment.
                                if ("left".Equals(jtModel.FontAlign.ToLower())) {
                                    rtb.Document.TextAlignment = TextAlignment.Left;
                                } else if ("right".Equals(jtModel.FontAlign.ToLower())) {
                                    rtb.Document.TextAlignment = TextAlignment.Right;
                                } else if ("center".Equals(jtModel.FontAlign.ToLower())) {
                                    rtb.Document.TextAlignment = TextAlignment.Center;
                                } else if ("justify".Equals(jtModel.FontAlign.ToLower())) {
                                    rtb.Document.TextAlignment = TextAlignment.Justify;
                                }
                                // Style flags must be the exact lowercase string "true". Bold is
                                // set on the current selection and on the control's FontWeight,
                                // and italic on FontStyle. Underline is applied to the selection,
                                // so SelectAll runs first.
                                if (jtModel.IsBold == "true") {
                                    rtb.Selection.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Bold);
                                    rtb.FontWeight = FontWeights.Bold;
                                }
                                if (jtModel.IsItalic == "true") {
                                    rtb.FontStyle = FontStyles.Italic;
                                }
                                if (jtModel.IsUnderLine == "true") {
                                    rtb.SelectAll();
                                    rtb.Selection.ApplyPropertyValue(TextBlock.TextDecorationsProperty, TextDecorations.Underline);
                                }
                                rtb.GotFocus += TabRichTextBox_GotFocus;
                                rtb.ContextMenu = (System.Windows.Controls.ContextMenu)FindResource("TabMenu");
                                // Spans are in track units, so ColSpan 3 covers cell, separator
                                // and cell. A spanning cell is lifted to ZIndex 100 and given a -1
                                // margin so it covers the splitter lines that cross its area.
                                if (jtModel.ColSpan > 1) {
                                    Grid.SetColumnSpan(rtb, jtModel.ColSpan);
                                    System.Windows.Controls.Panel.SetZIndex(rtb, 100);
                                    rtb.Margin = new Thickness(-1);
                                }
                                if (jtModel.RowSpan > 1) {
                                    Grid.SetRowSpan(rtb, jtModel.RowSpan);
                                    System.Windows.Controls.Panel.SetZIndex(rtb, 100);
                                    rtb.Margin = new Thickness(-1);
                                }
                                // The cell sits at its own even track indices, and its name
                                // carries those indices plus the grid's name, e.g. "a_2_4_" for
                                // logical row 1, column 2.
                                Grid.SetColumn(rtb, col1);
                                Grid.SetRow(rtb, row1);
                                tabMainGrid.Children.Add(rtb);
                                tabMainGrid.RegisterName(gRtbName + "_" + tabMainGrid.Name, rtb);
                            }
                        }
                        // Horizontal splitters are placed in the same pass: one per odd row index,
                        // in column 0, spanning 500 columns, which Grid clamps so the line crosses
                        // the whole width.
                        if (row1 % 2 != 0 && col1 == 0) {
                            string grSPLName = "gs_" + row1 + "_" + col1;
                            GridSplitter gridSpLine = new GridSplitter {
                                Name =  grSPLName+ "_"+ tabMainGrid.Name,
                                Height = 1,
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                BorderThickness = new Thickness(0),
                                Background = Brushes.Black
                            };
                            Grid.SetColumn(gridSpLine, col1);
                            Grid.SetRow(gridSpLine, row1);
                            Grid.SetColumnSpan(gridSpLine, 500);
                            tabMainGrid.Children.Add(gridSpLine);
                            tabMainGrid.RegisterName(grSPLName+ "_"+ tabMainGrid.Name, gridSpLine);
                        }
                    }
                }
            }
        }

        #endregion 解析json

        #region 插入文字

        /// <summary>
        /// Margins for a new text element depend on orientation. In landscape the bottom margin is
        /// -maxContrSize, and the right margin is +maxContrSize when a label length is set. In
        /// portrait the right margin is -maxContrSize, and the bottom margin is -maxContrSize when
        /// a label length is set. SetWord then gets empty strings, zero top and left, and these
        /// margins; nothing happens without a print grid.
        /// </summary>
        private void btn_Words_Click(object sender, RoutedEventArgs e) {
            Grid printGrid = GetPrintGrid();
            if (printGrid != null) {               
                double douLeft = 0;
                double douTop = 0;
                double douRight = 0;
                double douBottom = 0;
                double dTabWidth = double.Parse(cb_lableWidth.SelectedValue.ToString().Split('m')[0]);
                DPI dpi = new DPI();
                double dMaxWidth = dpi.GetMmToPx(dTabWidth);
                if (isHorizontal) {
                    douBottom = -maxContrSize;
                    if (LableLenth.IsEnabled) {
                        douRight = maxContrSize;
                    }
                } else {
                    douRight = -maxContrSize;
                    if (LableLenth.IsEnabled)
                        douBottom = -maxContrSize;
                }
                SetWord("", "", douTop, douLeft, true, douRight, douBottom);
            }
        }

        //获取上一个元素的右下角垂直和水平坐标
        private double[] GetLastElePoint(Grid printGrid) {
            // Returns { left, top } for the next element, based on the last child of printGrid;
            // with no children, or when that child is an Image, both stay 0.
            double left = 0;
            double top = 0;
            if (isHorizontal) {
                if (printGrid.Children != null && printGrid.Children.Count > 0) {
                    //获取最后一个报题的元素
                    FrameworkElement frmEle = printGrid.Children[printGrid.Children.Count - 1] as FrameworkElement;
                    if (!(frmEle is Image)) {
                        // Landscape places the next element 10 px right of the last one's right
                        // edge and 7 px below its top, e.g. Margin.Left 50 and ActualWidth 120
                        // give left 180.
                        left = frmEle.Margin.Left + frmEle.ActualWidth + 10;
                        top = frmEle.Margin.Top + 7;
                    }
                    if (LableLenth.IsEnabled) {
                        DPI dpi = new DPI();
                        double dMaxWidth = dpi.GetMmToPx(LableLenth.Value.Value) - dBlankPX * 2;
                        if (left >= dMaxWidth) {
                            left = 0;
                            top = top + frmEle.ActualHeight + 7;
                        }
                    }
                }
            } else {
                if (printGrid.Children != null && printGrid.Children.Count > 0) {
                    //获取最后一个报题的元素
                    FrameworkElement frmEle = printGrid.Children[printGrid.Children.Count - 1] as FrameworkElement;
                    if (!(frmEle is Image)) {
                        // Portrait mirrors this: 7 px in from the last element's left and 10 px
                        // below its bottom, wrapping to top 0 in a new column to the right once
                        // top reaches the label length minus one blank strip.
                        left = frmEle.Margin.Left + 7;
                        top = frmEle.Margin.Top + frmEle.ActualHeight + 10;
                    }
                    if (LableLenth.IsEnabled) {
                        DPI dpi = new DPI();
                        double dMaxWidth = dpi.GetMmToPx(LableLenth.Value.Value) - dBlankPX;
                        if (top >= dMaxWidth) {
                            top = 0;
                            left = left + frmEle.ActualWidth + 7;
                        }
                    }
                }
            }
            double[] array = new double[] { left, top };
            return array;
        }

        /// <summary>
        /// 修改文字的角度及位置
        /// </summary>
        /// <param name="textModel"></param>
        private void TextWindow_TransfEvent(TextModel textModel) {
            // Applies the rotation and position sent by the text dialog to the named RichTextBox.
            // The old angle, or 0 when there is no RotateTransform, is read before the new
            // transform replaces it, because the undo entry needs both angles.
            if (textModel != null) {
                Grid printGrid = GetPrintGrid();
                if (printGrid != null) {
                    RichTextBox rtb = printGrid.FindName(textModel.ControlName) as RichTextBox;
                    if (rtb != null) {
                        double dAngle = 0;
                        RotateTransform rotate1 = rtb.LayoutTransform as RotateTransform;
                        if (rotate1 != null) {
                            dAngle = rotate1.Angle;
                        }
                        RotateTransform myRotateTransform = new RotateTransform(textModel.Rotate);
                        rtb.LayoutTransform = myRotateTransform;
                        DockPanel dPanel = rtb.Parent as DockPanel;
                        if (dPanel != null) {
                            // The undo entry is recorded before the margin changes, because its
                            // offsets are the new position minus the current margin. Example:
                            // Hlength 105 with Margin.Left 80 records 20 and sets left to 100; the
                            // panel's right and bottom margins are kept. Without a DockPanel
                            // parent only the rotation changes.
                            CommandStack.AddUndo(rtb, CommandTypes.EditRtbProperty, textModel.Hlength - 5 - dPanel.Margin.Left, textModel.Vlength - 5 - dPanel.Margin.Top, dAngle, textModel.Rotate, false);
                            dPanel.Margin = new Thickness(textModel.Hlength - 5, textModel.Vlength - 5, dPanel.Margin.Right, dPanel.Margin.Bottom);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 文字加载时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Rtb_Loaded(object sender, RoutedEventArgs e) {
            // Loading a text box clears isDragDropInEffect and selects all its text; it takes
            // keyboard focus only when isNewWord is set.
            isDragDropInEffect = false;
            RichTextBox rtb = sender as RichTextBox;
            rtb.SelectAll();
            if (isNewWord) {
                rtb.Focus();
            }
        }

        #region 鼠标单击选中

        /// <summary>
        /// 文字鼠标按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Rtb_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Clicking a text box clears isDragDropInEffect and, when it sits in a DockPanel,
            // makes that panel the selected control. It drops any multi-selection by clearing and
            // nulling checkAllList, paints the panel with the hatched brush and sets the box
            // itself to white.
            isDragDropInEffect = false;
            RichTextBox rtb = sender as RichTextBox;
            if (rtb != null) {
                DockPanel dockPanel = rtb.Parent as DockPanel;
                if (dockPanel != null) {
                    checkControlName = dockPanel.Name;
                    if (checkAllList != null) {
                        checkAllList.Clear();
                        checkAllList = null;
                    }
                    dockPanel.Background = GenerateRightObliqueLineBrush();
                    rtb.Background = (Brushes.White);
                }
            }
            // checkRichTextBoxName and the 1 px border are set whether or not the box has a
            // DockPanel parent.
            checkRichTextBoxName = rtb.Name;
            rtb.BorderThickness = new Thickness(1);
        }

        /// <summary>
        /// 文字Gotfoucs
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Rtb_GotFocus(object sender, System.Windows.RoutedEventArgs e) {
            // Focus syncs the toolbar: the size combo gets the unscaled size kept in the Tag, the
            // family combo the box's FontFamily, and a DockPanel parent gets the same hatched look
            // as a click.
            RichTextBox rtb = sender as RichTextBox;
            if (rtb != null) {
                TextPropertyModel tpModel = rtb.Tag as TextPropertyModel;
                if (tpModel != null) {
                    cb_FontSize.Text = tpModel.FontSize;
                }
                cb_FontFamily.Text = rtb.FontFamily.ToString();
                if (rtb.Parent is DockPanel) {
                    DockPanel dp = rtb.Parent as DockPanel;
                    dp.Background = GenerateRightObliqueLineBrush();
                    rtb.Background = (Brushes.White);
                }
            }
        }

        /// <summary>
        /// 边框颜色生成方法
        /// </summary>
        /// <returns> </returns>
        private DrawingBrush GenerateRightObliqueLineBrush() {
            // One 0.8 px line from (0,3) to (5,0) fills a 5 by 3 px tile in absolute units; tiling
            // it without stretching repeats the stroke into a continuous diagonal hatch. A new
            // brush is built on every call.
            Pen pen = new Pen(Brushes.Black, 0.8);
            GeometryGroup ggp = new GeometryGroup();
            System.Windows.Media.LineGeometry linegeometry = new System.Windows.Media.LineGeometry(new System.Windows.Point(0, 3), new System.Windows.Point(5, 0));
            ggp.Children.Add(linegeometry);
            GeometryDrawing geometrydrawing = new GeometryDrawing(null, pen, ggp);
            DrawingBrush drawingbrush = new DrawingBrush(geometrydrawing);
            drawingbrush.ViewportUnits = BrushMappingMode.Absolute;
            //设置两个直线绘制后的区域
            drawingbrush.Viewport = new Rect(0, 0, 5, 3);
            //设置可以重叠
            drawingbrush.TileMode = TileMode.Tile;
            drawingbrush.Stretch = Stretch.None;
            return drawingbrush;
        }

        #endregion 鼠标单击选中

        #region 表格部分

        /// <summary>
        /// 插入表格方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Table_Click(object sender, RoutedEventArgs e) {
            // The insert dialog opens only when a tab is selected; it is modal, owned by this
            // window and kept out of the taskbar, and its result comes back through
            // InsertTableWindow_TransfEvent.
            UCTabItemWithClose utab = (UCTabItemWithClose )tabControl_1.SelectedItem;
            if (utab == null) {
                return;
            } else {
                InsertTableWindow insertWin = new InsertTableWindow();
                insertWin.Owner = this;
                insertWin.ShowInTaskbar = false;
                insertWin.TransfEvent += InsertTableWindow_TransfEvent;
                insertWin.ShowDialog();
            }
        }

        #endregion 表格部分

        #endregion 插入文字
    }
}

/*
 * Rebuilds a label layout from its JSON form in a new tab of the main window, next to three small
 * helpers for rendering an element to PNG, zooming the print grid and reading a file as Base64.
 * SetJsonToControl passes the text to the helper parser and hands the page model and item lists to
 * ShowDemo. ShowDemo first calls SetNew, which opens the tab, builds the nested preview grids and
 * sets the shared fields isHorizontal, PaperMargin and FontSizeScale. It then adds each item
 * through SetWord, SetAllImage, SetNewBarCode or SetTableByJson, which read those fields to turn
 * saved page coordinates back into positions. Most created elements get timestamp-based names
 * registered for FindName lookups, and text and image items are pushed onto the undo stack and
 * made draggable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Media;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json;
using RenviRo.Tools;
using RenviRo.UserControlDemo;
using QUINModel;
using System.Windows.Media.Effects;
using System.Windows.Documents;
using System.Drawing.Imaging;
using System.Management;
using Newtonsoft.Json.Linq;
using TabControlWithClose;
using Image = System.Windows.Controls.Image;
using System.Diagnostics.Eventing.Reader;

namespace RenviRo
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 将ui转换成图片保存
        /// </summary>
        /// <param name="ui"></param>
        /// <param name="fileName"></param>
        private void SaveToImage(FrameworkElement ui, string fileName)
        {
            // The file is created, or overwritten, before anything is drawn. The bitmap is 96 dpi
            // and two pixels larger than the truncated actual size on each axis: an element 300.6
            // by 120 px gives a 302 by 122 bitmap. ActualWidth and ActualHeight are zero until the
            // element has been laid out, so it must be arranged before this call.
            FileStream fileStream = new FileStream(fileName, FileMode.Create);
            RenderTargetBitmap renderBitmap = new RenderTargetBitmap(
             (int)ui.ActualWidth + 2,
             (int)ui.ActualHeight + 2,
             96d,//dpi_x  
             96d,//dpi_y  
             PixelFormats.Pbgra32 //默认为32位位图
             );
            renderBitmap.Render(ui);

            BitmapEncoder pngEncoder = new PngBitmapEncoder();
            // One PNG frame is written into the open stream, and closing the stream afterwards
            // releases the file.
            pngEncoder.Frames.Add(BitmapFrame.Create(renderBitmap));
            pngEncoder.Save(fileStream);
            fileStream.Close();
        }

        /// <summary>
        /// 设置当前图片的缩小扩大
        /// </summary>
        /// <param name="Multiple"></param>
        private void SetMatrixKeepBackground(double Multiple)
        {
            // The grid is fetched on the calling thread. Only the transform assignment is
            // marshalled to the UI thread, and Dispatcher.Invoke waits for it to finish.
            var r_grid = GetPrintGrid();
            this.Dispatcher.Invoke(() =>
            {
                // This is a uniform scale with no translation, anchored at the grid's top-left
                // corner. Multiple 1.5 draws a 200 px wide grid 300 px wide. Because it is a
                // RenderTransform, it is applied after layout, so the grid's layout size and the
                // space around it stay unchanged.
                System.Windows.Media.MatrixTransform Mt = new System.Windows.Media.MatrixTransform();
                System.Windows.Media.Matrix mt = new System.Windows.Media.Matrix(Multiple, 0, 0, Multiple, 0, 0);
                Mt.Matrix = mt;
                r_grid.RenderTransform = Mt;
            });
        }

        /// <summary>
        /// 将PNG图片文件转化为Base64字符串
        /// </summary>
        /// <param name="Imagefilename">图片文件</param>
        protected string ImgToBase64String(string Imagefilename)
        {
            try
            {
                // The file's raw bytes are read using the length FileInfo reports, whatever the
                // file's format. Any failure, such as a missing or locked file, returns null
                // instead of throwing, so callers must check for null.
                BinaryReader br = new BinaryReader(File.Open(Imagefilename, FileMode.Open));
                FileInfo fi = new FileInfo(Imagefilename);
                Byte[] buffer = br.ReadBytes((Int32)fi.Length);
                br.Close();
                return Convert.ToBase64String(buffer);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 获取JSON进行转化为控件
        /// </summary>
        /// <param name="jsonStr"></param>
        /// <param name="filePath"></param>
        private void SetJsonToControl(string jsonStr, string filePath)
        {
            // A null string, or a parse result of null, leaves the window unchanged and opens no
            // tab.
            if (jsonStr != null)
            {
                ControlToJsonModel controlToJsonModel = RenviRo.Tools.ControlToJsonHelper.SetJsonToControl(jsonStr);
                if (controlToJsonModel != null)
                {
                    ShowDemo(controlToJsonModel.jsonPageModel, controlToJsonModel.jdmList, controlToJsonModel.jtList, filePath);
                }
            }

        }

        /// <summary>
        /// 展示控件 如：选择两次相同标签纸时 重新加载JSON
        /// </summary>
        private void ShowDemo(JsonPageModel jsonPageModel, List<JsonDemoModel> jdmList, List<JsonTableModel> jtList, string filePath, bool isPaste = false)
        {

            #region 页面属性
            // pageMargins keeps the margin read from the JSON and is what text items are shifted
            // by later. SetNew below replaces PaperMargin with 0 for thermal paper, or with the
            // helper's value for tape, so the two can differ.
            double pageMargins = 0;
            if (jsonPageModel != null)
            {
                DPI dpi = new DPI();

                // The JSON stores both paddings in pixels. For horizontal labels the top padding
                // is the paper margin and the right padding is the blank; vertical labels swap
                // them. Any direction other than exactly "horizontal" takes the vertical branch.
                if (jsonPageModel.LableDirection.Equals("horizontal"))
                {
                    pageMargins = jsonPageModel.Padding_top;
                    // The blank box shows whole millimetres. Convert.ToInt32 rounds halves to
                    // even, so 2.5 mm shows as 2 and 3.5 mm as 4.
                    num_Blank.Value = Convert.ToInt32(dpi.GetPxToMm(jsonPageModel.Padding_right));
                }
                else
                {
                    pageMargins = jsonPageModel.Padding_right;
                    num_Blank.Value = Convert.ToInt32(dpi.GetPxToMm(jsonPageModel.Padding_top));
                }
                PaperMargin = pageMargins;

                // SetNew must run before any item is added, because it sets isHorizontal,
                // PaperMargin and FontSizeScale, which SetWord and SetAllImage read. With a null
                // page model, items are still added using whatever values those fields already
                // hold.
                SetNew(jsonPageModel, filePath);
            }
            #endregion

            #region 添加标签
            if (jdmList != null)
            {
                if (jdmList.Count > 0)
                {
                    foreach (var demo in jdmList)
                    {
                        // Type is compared case-sensitively and must not be null, since Equals is
                        // called on it. The recognised values are distinct, so each item matches
                        // at most one branch, and items of any other type are skipped.
                        if (demo.Type.Equals("text") || demo.Type.Equals("timeStamp"))
                        {
                            SetWord(demo, demo.Type, isPaste, pageMargins);
                        }
                       
                        if (demo.Type.Equals("QRCode") || demo.Type.Equals("photo") || demo.Type.Equals("facial"))
                        {
                            SetAllImage(demo, isPaste, pageMargins);
                        }
                        if (demo.Type.Equals("barCode"))
                        {
                            SetNewBarCode(demo, isPaste, pageMargins);
                        }
                        if (demo.Type.Equals("table"))
                        {
                            // A table is rebuilt only when the page-level table list is non-empty,
                            // but its cells come from the item's own jtList.
                            if (jtList != null)
                            {
                                if (jtList.Count > 0)
                                {
                                    // Each table gets its own cells, so two tables come back as
                                    // two; this item is not used afterwards.
                                    JsonTableModel itemJson = jtList[jtList.Count - 1];
                                    SetTableByJson(demo, demo.jtList, isPaste);
                                }
                            }
                        }

                    }
                }

            }

            // Loading marks the layout as unedited; a paste leaves the flag as it was.
            if (!isPaste)
            {
                //设到为false
                Global.isEdit = false;
            }

            #endregion
        }


        /// <summary>
        /// Opens a tab for the page and builds its containers in order: a gray background grid, a
        /// white preview grid offset 70 px, a dashed outline and the print grid r_grid, which holds
        /// the label grid myGrid. It also switches the side panels between thermal and tape layout.
        /// The PaperMargin and FontSizeScale values it sets are what later item placement uses.
        /// </summary>
        private void SetNew(JsonPageModel jsonPageModel,string filePath)
        {
            // The layout and the next save follow the file's orientation.
            isHorizontal = jsonPageModel.LableDirection == "horizontal";
            //打印字体默认值
            cb_FontSize.SelectedItem = jsonPageModel.FontSize.ToString();
           
            #region 设置name和header
            UCTabItemWithClose item = new UCTabItemWithClose();
            // A path ending in shop.json gives the header "shop", and the full path stays in Tag.
            // An untitled page is numbered from the tab count, so with two tabs open it becomes
            // "布局3".
            if (!String.IsNullOrEmpty(filePath))
            {
                String headerStr = System.IO.Path.GetFileNameWithoutExtension(filePath);
                item.Header = headerStr;
                item.Tag = filePath;
            }
            else
            {
                item.Header = string.Format("布局{0}", tabControl_1.Items.Count + 1);
            }
            item.Margin = new Thickness(0, 0, 1, 0);
            item.Height = 28;
            item.TransfEvent += Item_TransfEvent;
            
            // aCode is the current time to a ten-thousandth of a second. It suffixes the names of
            // the user control and the grids built here, which are registered so they can be found
            // by name later.
            string aCode= DateTime.Now.ToString("yyyyMMddHHmmssffff");
            UC_AddLable usc = new UC_AddLable()
            {
                Name = "addLable" + aCode,
                Margin = new Thickness(-3),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
            };

            item.Content = usc;//ShowItemContent
            //默认生成完tabItem的内容
            tabControl_1.Items.Add(item);
            //默认选中插入的tabItem
            tabControl_1.SelectedItem = item;
            tabControl_1.RegisterName(usc.Name, usc);
            // This walks a fixed path inside UC_AddLable: its content Grid, that grid's first
            // child Grid, the ScrollViewer that is its first child, and the Grid inside the
            // ScrollViewer. If that control's layout changes, one of these casts yields null and
            // the Add below throws.
            Grid gridA = usc.Content as Grid;
            Grid gridB = gridA.Children[0] as Grid;
            ScrollViewer scrollViewer = gridB.Children[0] as ScrollViewer;
            Grid gridC = scrollViewer.Content as Grid;
            Grid GridContent = new Grid()
            {
                Name = "printP" + aCode,
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#aaaab1")),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
            };
            GridContent.PreviewMouseLeftButtonDown += GridContent_PreviewMouseLeftButtonDown;
            GridContent.MouseWheel += GridP_MouseWheel;
            
            gridC.Children.Add(GridContent);
            gridC.RegisterName(GridContent.Name, GridContent);

            #endregion

            #region  设置 标签尺寸 、支持热敏
            // The width combo's value must read like "24mm". Splitting at the first 'm' leaves
            // "24", which is parsed with the current culture.
            string l_Width = cb_lableWidth.SelectedValue.ToString();
            double L_Width = double.Parse(l_Width.Split('m')[0]);
            double height = double.Parse(LableLenth.Value.ToString());
            DPI dpi = new DPI();
            //热敏
            if (jsonPageModel.SupportHeatSensitive.Equals("true"))
            {
                PaperMargin = 0;
                num_Blank.Value = 0;
                dBlankPX = 0;
                LableLenth.IsEnabled = true;

                g_Left.Visibility = Visibility.Collapsed;//空白高度
                g_Center.Visibility = Visibility.Collapsed;//支持热敏上、下左、右
                
                Grid.SetColumnSpan(g_Right, 3);
                Grid.SetColumn(g_Right, 0);

                Global.printerInfoModel.supportHeatSensitive = true;
                Global.printerInfoModel.PaperWidth = dpi.GetPxToMm(jsonPageModel.Width);
                Global.printerInfoModel.PaperHeight = dpi.GetPxToMm(jsonPageModel.Height);
                Global.printerInfoModel.PrintDirection = Convert.ToInt32(jsonPageModel.PrintDirection);
                Global.printerInfoModel.PaperSpacing = Convert.ToInt32(jsonPageModel.PaperType);
            }
            else
            {
                LableLenth.IsEnabled = false;
                Global.printerInfoModel.supportHeatSensitive = false;

                if (jsonPageModel.LableDirection== "vertical")
                {
                    double getWidth = dpi.GetPxToMm(jsonPageModel.Width);
                    // Math.Round rounds halves to even: 23.8 mm gives 47.6, then 48, then "24mm";
                    // 3.3 mm gives 6.6, then 7, then "3.5mm"; 23.75 mm gives 47.5, then 48, then
                    // "24mm".
                    double width = Math.Round(getWidth * 2) / 2;
                    // For a vertical label the paper width is the page width; for a horizontal one
                    // it is the page height, because the label is laid out rotated. Rounding to
                    // half a mm gives the combo's spelling ("3.5mm", "24mm").
                    cb_lableWidth.SelectedValue = width.ToString(CultureInfo.InvariantCulture) + "mm";
                }
                else if(jsonPageModel.LableDirection == "horizontal")
                {
                    double getWidth = dpi.GetPxToMm(jsonPageModel.Height);
                    double width = Math.Round(getWidth * 2) / 2;
                    cb_lableWidth.SelectedValue = width.ToString(CultureInfo.InvariantCulture) + "mm";
                }

                PaperMarginsHelper paperMargins = new PaperMarginsHelper();
                // On tape, the margin comes from PaperMarginsHelper for the chosen width and
                // dotPitchMm, replacing the JSON value ShowDemo stored. The panels and the right
                // panel's column return to the non-thermal layout.
                PaperMargin = paperMargins.GetPaperMargin(cb_lableWidth.SelectedValue.ToString(), dotPitchMm);

                g_Left.Visibility = Visibility.Visible;//空白高度
                g_Center.Visibility = Visibility.Visible;//支持热敏上、下左、右
                
               
                Grid.SetColumnSpan(g_Right, 1);
                Grid.SetColumn(g_Right, 2);
            }
            #endregion

            #region 设置打印区域

            // maxSizePx, 1000 mm in pixels, caps the dimension that grows with content: height in
            // vertical layout and width in horizontal layout.
            double maxSizePx = dpi.GetMmToPx(1000);
            Grid GridContentPrintPreview = new Grid()
            {
                Name = "printPreview" + aCode,
                Background = System.Windows.Media.Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(70, 70, 0, 0)
            };
            GridContent.Children.Add(GridContentPrintPreview);
            GridContent.RegisterName(GridContentPrintPreview.Name, GridContentPrintPreview);
            //打印纸边距
            System.Windows.Shapes.Rectangle r_rec = new System.Windows.Shapes.Rectangle()
            {
                Name = "rec_" + aCode,
                Margin = new Thickness(dBlankPX - 1, PaperMargin - 1, dBlankPX - 1, PaperMargin - 1),
                Stroke = System.Windows.Media.Brushes.Gray,
                StrokeThickness = 1,
                StrokeDashArray = new DoubleCollection { 2 },
                Width = double.NaN,
                Height = double.NaN
            };

            // The dashed outline sits 1 px outside the print grid. Its margins are one less than
            // r_grid's and its fixed dimension is 2 px larger, so the 1 px stroke frames the
            // printable area without covering it. Thermal pages hide it.
            GridContentPrintPreview.Children.Add(r_rec);
            GridContentPrintPreview.RegisterName(r_rec.Name, r_rec);
            if (Global.printerInfoModel.supportHeatSensitive)
            {
                r_rec.Visibility = Visibility.Collapsed;
            }
            else
            {
                r_rec.Visibility = Visibility.Visible;
            }

            // Thickness runs left, top, right, bottom, so the blank insets the left and right
            // sides and the paper margin insets the top and bottom in both orientations.
            Grid r_grid = new Grid()
            {
                Name = "gridRec_" + aCode,
                Margin = new Thickness(dBlankPX, PaperMargin, dBlankPX, PaperMargin),
                Background = System.Windows.Media.Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
            };
            GridContentPrintPreview.Children.Add(r_grid);
            GridContentPrintPreview.RegisterName(r_grid.Name, r_grid);

            #endregion

            #region  标签区域

            // Unlike aCode, this name carries only whole seconds.
            string ChildrenContentGridName = "grid_" + DateTime.Now.ToString("yyyyMMddHHmmss");
            Grid myGrid = new Grid()
            {
                Name = ChildrenContentGridName,
                Background = System.Windows.Media.Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
            };
            myGrid.SnapsToDevicePixels = false;
            myGrid.PreviewMouseLeftButtonDown += Grid_PreviewMouseLeftButtonDown;
            myGrid.SizeChanged += Grid_SizeChanged;
            myGrid.ContextMenu = (ContextMenu)this.FindResource("ContextMenuGrid");
            r_grid.Children.Add(myGrid);
            r_grid.RegisterName(myGrid.Name, myGrid);

            // Vertical example: a 200 px page width with PaperMargin 10 gives myGrid and r_grid a
            // width of 180 and the outline a width of 182. Height follows content from a minimum
            // of page height minus twice dBlankPX, and thermal paper fixes it to the full page
            // height. Directions other than these two strings leave every size unset.
            if (jsonPageModel.LableDirection == "vertical")
            {
                myGrid.MinWidth = 0;
                myGrid.Width = jsonPageModel.Width-(PaperMargin * 2);
                myGrid.Height = double.NaN;
                myGrid.MinHeight = jsonPageModel.Height- (dBlankPX * 2);
                if (jsonPageModel.SupportHeatSensitive.Equals("true"))
                {
                    myGrid.Height = jsonPageModel.Height;
                }

                GridContentPrintPreview.MinWidth = 0;
                GridContentPrintPreview.Width = jsonPageModel.Width;
                GridContentPrintPreview.Height = double.NaN;
            

                //暂时记录1mm=3.77952755905512
                r_rec.Width = jsonPageModel.Width-(PaperMargin * 2) + 2 ;//虚线背 高亮显示  1/1
                r_rec.Height = double.NaN ;//虚线背 高亮显示  1/1
                r_rec.MaxHeight = maxSizePx;//虚线背 高亮显示  1/1

                r_grid.Width = jsonPageModel.Width-(PaperMargin * 2);
                r_grid.Height = double.NaN;
                r_grid.MaxHeight = maxSizePx;
                if (!Global.printerInfoModel.supportHeatSensitive)
                {
                    FontSizeScale = 1;
                }
            }
            else if (jsonPageModel.LableDirection == "horizontal")
            {
                // This mirrors the vertical case. Height is fixed to the page height minus twice
                // the margin, and width grows from a minimum of page width minus twice the blank,
                // up to maxSizePx. Thermal paper fixes the width to the full page width.
                myGrid.Height = jsonPageModel.Height- (PaperMargin * 2);
                myGrid.Width = double.NaN;
                myGrid.MinWidth = jsonPageModel.Width-(dBlankPX*2);
                myGrid.MaxWidth = maxSizePx;
                GridContentPrintPreview.Height = jsonPageModel.Height;
                GridContentPrintPreview.Width = double.NaN;
                //暂时记录1mm=3.77952755905512
                r_rec.Height = jsonPageModel.Height - (PaperMargin * 2) + 2;//虚线背 高亮显示  1/1
                r_rec.Width = double.NaN;
                r_rec.MaxWidth = maxSizePx;

                r_grid.Height = jsonPageModel.Height - (PaperMargin * 2);
                r_grid.Width = double.NaN;
                r_grid.MaxWidth = maxSizePx;
               
                if (jsonPageModel.SupportHeatSensitive.Equals("true"))
                {
                    myGrid.Width = jsonPageModel.Width;
                }

                // The font scale is the page width in pixels divided by eight times the paper
                // width in mm. For example, a width of 400 px on 50 mm paper gives 400 / 400 =
                // 1.0. This applies only in horizontal layout; vertical thermal layout keeps
                // whatever FontSizeScale was set before. SetWord multiplies it into every font
                // size. Only thermal paper has a paper width; tape keeps 1 in both layouts.
                FontSizeScale = Global.printerInfoModel.supportHeatSensitive ? (double) jsonPageModel.Width/ (Global.printerInfoModel.PaperWidth*8) : 1;
            }
          
            // BackgroundImage takes precedence over ImgUrl. Only the text after the first comma is
            // decoded, so a data-URL prefix is dropped; a string without a comma is decoded whole,
            // because IndexOf gives -1 and adding one gives 0. A decode failure is ignored, and
            // the Image is still added with no source.
            if (!String.IsNullOrEmpty(jsonPageModel.BackgroundImage))
            {
                Image myImage1 = new Image()
                {
                    Stretch = Stretch.Fill,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    IsEnabled = false,
                    Margin=new Thickness(1),
                    SnapsToDevicePixels=false,
                };
                string bg= jsonPageModel.BackgroundImage.Substring(jsonPageModel.BackgroundImage.IndexOf(",") + 1);
                try
                {
                    String base64Str = bg;
                    byte[] bytes = System.Convert.FromBase64String(base64Str);
                    myImage1.Source = RenviRo.Tools.ImageHelper.BytesToBitmapImage(bytes,false,false);
                }
                catch (Exception)
                {
                }
               myGrid.Children.Add(myImage1);
            }
            else if (!String.IsNullOrWhiteSpace(jsonPageModel.ImgUrl))
            {
                Image myImage1 = new Image()
                {
                    Stretch = Stretch.Fill,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    IsEnabled = false,
                };
                try
                {
                    System.Drawing.Bitmap bitmap;
                    // The download runs synchronously on the thread building the page, so the
                    // window waits until the read ends. Failures are logged through
                    // ExceptionClass, and the Image is still added without a source.
                    WebClient webClient = new WebClient();
                    using (Stream stream = webClient.OpenRead(jsonPageModel.ImgUrl))
                    {
                        bitmap = new System.Drawing.Bitmap(stream);
                    }
                    myImage1.Source = RenviRo.Tools.ImageHelper.BitmapToImageSource(bitmap);
                }
                catch (Exception ex)
                {
                    string Msg = ExceptionClass.GetExceptionMsg(ex, "数据异常\r\n");
                    ExceptionClass.WriteException(Msg);
                }
                myGrid.Children.Add(myImage1);
            }

            #endregion
        }

    

        /// <summary>
        /// 添加文本
        /// </summary>
        /// <param name="model"></param>
        /// <param name="isPaste"></param>
        /// <param name="pageMargins">当前容器值</param>
        private void SetWord(JsonDemoModel model, string textType, bool isPaste = false, double pageMargins=0)
        {
            isNewWord = false;
            var r_grid = GetPrintGrid();
            // The short pause before reading the clock spaces out the timestamps that name the
            // panel and the box when items are added in a row.
            Thread.Sleep(1);
            string aCode = DateTime.Now.ToString("yyyyMMddHHmmssffff");
            string dpName = "dp_" + aCode;
            DockPanel parentDockPanel = new DockPanel()
            {
                Margin = new Thickness(model.Left, model.Top, 0, 0),
                AllowDrop = true,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Name = dpName,
            };
            // Example: horizontal layout, dBlankPX 8, pageMargins 12, Left 100, Top 50, rotation 0
            // gives 100 − 8 − 10 = 82 and 50 − 12 − 5 = 33. The common 5 is the box's own margin.
            // The extra amount is 5 on the left at 0°, 5 on top at 90°, 16 on the left at 180° and
            // 16 on top at 270°. Any other angle leaves both at 0, placing the panel at the grid's
            // top-left corner.
            double getLeft = 0d;
            double getTop = 0d;
            // The save adds the blank to x and the margin to y for horizontal labels, and the
            // reverse for vertical ones, so they are taken off the same way.
            double offX = isHorizontal ? dBlankPX : pageMargins;
            double offY = isHorizontal ? pageMargins : dBlankPX;
            if (model.Rotate == 0)
            {
                getLeft = model.Left- offX - 5-5;
                getTop = model.Top - offY - 5;
            }
            else if (model.Rotate == 90)
            {
                getLeft = model.Left - offX - 5 ;
                getTop = model.Top - offY - 5-5;
            }
            else if (model.Rotate == 180)
            {
                getLeft = model.Left - offX - 5-16;
                getTop = model.Top - offY - 5;
            }
            else if (model.Rotate == 270)
            {
                getLeft = model.Left - offX - 5 ;
                getTop = model.Top - offY - 5-16;
            }
            // The negative far margin goes on the bottom for horizontal labels and on the right
            // for vertical ones. It gives the panel room past the grid's edge on that side, and it
            // replaces the margin set in the initializer.
            if (isHorizontal)
            {
                parentDockPanel.Margin = new Thickness(getLeft, getTop, 0, -maxContrSize);
            }
            else
            {
                parentDockPanel.Margin = new Thickness(getLeft, getTop, -maxContrSize, 0);
            }
            parentDockPanel.Background = Brushes.Transparent;
            parentDockPanel.PreviewMouseLeftButtonDown += GridWords_MouseLeftButtonDown;
            parentDockPanel.PreviewMouseRightButtonDown += DockPanel_PreviewMouseRightButtonDown;
            parentDockPanel.ContextMenu = (ContextMenu)this.FindResource("ContextMenu");

            r_grid.Children.Add(parentDockPanel);
            TextPropertyModel textPropertyModel = new TextPropertyModel();
            // Tag keeps the unscaled size as text. The box itself shows FontSize times
            // FontSizeScale, so 12 with a scale of 1.25 is displayed at 15.
            textPropertyModel.FontSize = model.FontSize.ToString();

             RichTextBox rtb = new RichTextBox()
            {
                Margin = new Thickness(5),
                AllowDrop = true,
                HorizontalAlignment = HorizontalAlignment.Left,
                BorderThickness = new Thickness(1),
                VerticalAlignment = VerticalAlignment.Top,
                BorderBrush = (Brushes.Transparent),
                FontSize = model.FontSize * FontSizeScale, //实际值
                FontFamily = new System.Windows.Media.FontFamily(model.FontName),
                Background = Brushes.Transparent,
                Tag = textPropertyModel
            };
            string rtbName = "rtb_" + aCode;
            // Timestamp boxes are named rtb_date_<seconds>_<format index> and are read-only. If
            // the name for 10:15:30 with index 2 is taken, the box takes 10:15:31. The panel's Tag
            // holds the timestamp text, or "" when that text is null.
            if (textType.Equals("timeStamp"))
            {
                // The timestamp name drops the fractional seconds, so a date stamp with the same
                // format as one already loaded in this second takes the next free second.
                DateTime stamp = DateTime.Now;
                while (r_grid.FindName("rtb_date_" + stamp.ToString("yyyyMMddHHmmss") + "_" + model.TimestampSelectIndex) != null)
                {
                    stamp = stamp.AddSeconds(1);
                }
                aCode = stamp.ToString("yyyyMMddHHmmss");
                rtbName = "rtb_date_" + aCode + "_" + model.TimestampSelectIndex;
                rtb.IsReadOnly = true;
                parentDockPanel.Tag = (model.TimestampText == null) ? "" :model.TimestampText ;
            }

            rtb.Name = rtbName;
            rtb.Document = new FlowDocument()
            {
              LineHeight =1
            };
            rtb.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            rtb.PreviewMouseLeftButtonDown += Rtb_PreviewMouseLeftButtonDown;
            rtb.PreviewMouseRightButtonDown += Rtb_PreviewMouseRightButtonDown;
            rtb.Loaded += Rtb_Loaded;
            rtb.GotFocus += Rtb_GotFocus;
            rtb.LostFocus += Rtb_LostFocus;
            rtb.TextChanged += Rtb_TextChanged;
            rtb.ContextMenu = (ContextMenu)this.FindResource("ContextMenu");
            parentDockPanel.Children.Add(rtb);
            r_grid.RegisterName(dpName, parentDockPanel);
            parentDockPanel.RegisterName(rtbName, rtb);

            // A LayoutTransform rotates before layout, so a box turned 90° takes up its height as
            // width. The fixed offsets above are measured against that rotated box.
            RotateTransform transform = new RotateTransform(model.Rotate);
            rtb.LayoutTransform = transform;

            #region 

            string TextContent = "";
            // TextContent must not be null. Each "<br/>" becomes a line break.
            TextContent = model.TextContent.ToString().Replace("<br/>", "\r\n");
            if (TextContent.Length >= 5)
            {
                string subStr = TextContent.Substring(TextContent.Length - 5, 5);
                if ("<br/>".Equals(subStr))
                {
                    TextContent = TextContent.Remove(TextContent.Length - 5, 5);
                }
            }
            // The document becomes one paragraph holding one run. SelectAll makes the underline
            // below cover the whole text, while bold and italic are set on the box itself.
            rtb.Document = new FlowDocument(new Paragraph(new Run(TextContent)));
            rtb.SelectAll();
            if (model.IsBold == "true")
            {
                rtb.FontWeight = FontWeights.Bold;          //加粗
            }
            if (model.IsUnderLine == "true")
            {
                //下划线
                rtb.Selection.ApplyPropertyValue(System.Windows.Controls.TextBlock.TextDecorationsProperty, System.Windows.TextDecorations.Underline);
            }
            if (model.IsItalic == "true")
            {
                //斜体
                rtb.FontStyle = FontStyles.Italic;
            }
            // Alignment names are compared exactly, and any other value keeps the document's
            // default alignment.
            if (model.FontAlign == "Left")
            {
                rtb.Document.TextAlignment = TextAlignment.Left;
            }else if(model.FontAlign == "Center")
            {
                rtb.Document.TextAlignment = TextAlignment.Center;
            }
            else if (model.FontAlign == "Right")
            {
                rtb.Document.TextAlignment = TextAlignment.Right;
            }
            else if (model.FontAlign == "Justify")
            {
                rtb.Document.TextAlignment = TextAlignment.Justify;
            }
            #endregion

            //以下为特别处理 粘贴等
            #region  复制粘贴
            if (isPaste)
            {
               // When pasting, each paste is offset by 5 px times PasteNum so repeated pastes do
               // not sit exactly on top of one another.
               // The box width follows the formatted text width plus 16 px of padding, as on
               // other text boxes; the margin below needs it.
               rtb.Width = rtb.Document.GetFormattedText().WidthIncludingTrailingWhitespace + 16;
               // Pasted coordinates are used without the margin offsets. With PasteNum 2, Left 100
               // and Top 40, the panel lands at 110, 50. Its right and bottom margins subtract
               // maxContrSize, giving it room past the grid's edge.
               parentDockPanel.Margin = new Thickness(model.Left + 5 * PasteNum, model.Top + 5 * PasteNum, rtb.Width+(model.Left + 5 * PasteNum)+ 20- maxContrSize, model.Top + 5 * PasteNum + 20- maxContrSize);
               
                // The earlier selection is cleared first. The pasted panel is then shown as
                // selected with a hatched background and a white box, its name goes into
                // checkControlName, and the multi-selection list is emptied and set to null.
                ClearSelection(r_grid);
                if (rtb != null)
                {
                    parentDockPanel.Background = GenerateRightObliqueLineBrush();
                    rtb.Background = Brushes.White;
                }
                checkControlName = parentDockPanel.Name;
                if (checkAllList != null)
                {
                    checkAllList.Clear();
                    checkAllList = null;
                }
                
            }

            #endregion

            #region 添加撤销管理
            //添加
            CommandStack.AddUndo(parentDockPanel, CommandTypes.Add);
            #endregion

            #region 拖拽

            // Runs after the panel and box are in the tree and registered, and after the undo
            // entry has been recorded.
            SetDrag();
        

            #endregion
        }
        /// <summary>
        /// 添加图片
        /// </summary>
        /// <param name="model"></param>
        /// <param name="isPaste"></param>
        private void SetAllImage(JsonDemoModel model, bool isPaste = false, double pageMargins = 0)
        {
            Grid r_grid = GetPrintGrid();
            string aCode = "";
            string imgCode = "";
            string ccName = "";
            // The names carry the time to a ten-thousandth of a second, so an image loaded in the
            // same tick as one before it takes the next free tenth of a millisecond.
            DateTime stamp = DateTime.Now;
            // The loop advances the stamp by 1000 ticks, one ten-thousandth of a second, until no
            // container with that name is registered. If the name ending 0001 is taken, the next
            // try ends 0002.
            do
            {
                if (model.Type.Equals("QRCode"))
                {
                    // QR names carry the code type and check type, barcode names the type and bar
                    // size. Photos and icons use the time alone, and QR containers take the extra
                    // prefix "cc_qr".
                    aCode = model.QCodeType + "_" + model.CheckType + "_" + stamp.ToString("yyyyMMddHHmmssffff");
                    imgCode = "qr_" + aCode;
                }
                else if (model.Type.Equals("barCode"))
                {
                    aCode = model.QCodeType + "_" + model.BarSize + "_" + stamp.ToString("yyyyMMddHHmmssffff");
                    imgCode = "bar_" + aCode;
                }
                else if (model.Type.Equals("photo"))
                {
                    aCode = stamp.ToString("yyyyMMddHHmmssffff");
                    imgCode = "insert_" + aCode;
                }
                //图标
                else if (model.Type.Equals("facial"))
                {
                    aCode = stamp.ToString("yyyyMMddHHmmssffff");
                    imgCode = "icon_" + aCode;
                }
              
                ccName = "cc_" + aCode;
                if (model.Type.Equals("QRCode"))
                {
                    ccName = "cc_qr" + aCode;
                }
                stamp = stamp.AddTicks(1000);
            }
            while (r_grid.FindName(ccName) != null);
            
            ContentControl cc = new ContentControl
            {
                Width = model.Width,
                Height = model.Height,
                Name = ccName,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(model.Left, model.Top, 0, 0)
            };
          
            // Placement subtracts the fields, not pageMargins. In horizontal layout it takes
            // dBlankPX from the left and PaperMargin from the top; vertical layout swaps them.
            // Vertical example: PaperMargin 10, dBlankPX 8, Left 100, Top 50 gives 90, 42.
            if (isHorizontal)
            {
                cc.Margin = new Thickness(model.Left- dBlankPX, model.Top - PaperMargin, 0, 0);
            }
            else
            {
                cc.Margin = new Thickness(model.Left - PaperMargin, model.Top - dBlankPX, 0, 0);
            }
            Style s1 = (Style)this.FindResource("DesignerItemStyle");
            cc.Style = s1;
            cc.PreviewMouseLeftButtonDown += ContentControl_PreviewMouseLeftButtonDown;
            //编辑TAG值
            cc.Tag = (model.QrcodeInfo == null) ? "" : model.QrcodeInfo;
            if (model.Type.Equals("photo"))
            {
                cc.Tag = $"{model.PhotoStyleLightness}_{model.PhotoStyleContrast}";
                cc.Background = Brushes.White;
            }
            // The saved Index sets the container's stacking order among its siblings.
            Panel.SetZIndex(cc, model.Index);
            Image newImage = new Image();
            newImage.Name = imgCode;
            newImage.Stretch = Stretch.Fill;
            // The source is chosen in order. First the Base64 ImgCoding, or for photos only the
            // ImgCodingUrl download. Then OriginImg, or for photos the OriginImgUrl download,
            // which replaces that source when present. Decode failures are ignored and download
            // failures are logged.
            if (!String.IsNullOrEmpty(model.ImgCoding))
            {
                string imgBase64Str = model.ImgCoding.Substring(model.ImgCoding.IndexOf(",") + 1);
                try
                {
                    String base64Str = imgBase64Str;
                    byte[] bytes = System.Convert.FromBase64String(base64Str);
                    newImage.Source = RenviRo.Tools.ImageHelper.BytesToBitmapImage(bytes, false, false);
                }
                catch (Exception)
                {
                }
            }
            else if (model.ImgCodingUrl != null && model.Type.Equals("photo"))
            {
                try
                {
                    WebClient webClient = new WebClient();
                    byte[] bytes = webClient.DownloadData(new Uri(model.ImgCodingUrl));
                    newImage.Source = RenviRo.Tools.ImageHelper.BytesToBitmapImage(bytes,false,false);
                }
                catch (Exception ex)
                {
                    string Msg = ExceptionClass.GetExceptionMsg(ex, "数据异常\r\n");
                    ExceptionClass.WriteException(Msg);
                }
            }
            if (!String.IsNullOrEmpty(model.OriginImg))
            {
                string originImg = model.OriginImg.Substring(model.OriginImg.IndexOf(",") + 1);
                try
                {
                    String base64Str = originImg;
                    byte[] bytes = System.Convert.FromBase64String(base64Str);
                    newImage.Source = RenviRo.Tools.ImageHelper.BytesToBitmapImage(bytes, false, false);
                }
                catch (Exception)
                {

                }
            }
            else if (model.OriginImgUrl != null && model.Type.Equals("photo"))
            {
                try
                {
                    WebClient webClient = new WebClient();
                    byte[] bytes = webClient.DownloadData(new Uri(model.OriginImgUrl));
                    newImage.Source = RenviRo.Tools.ImageHelper.BytesToBitmapImage(bytes,false,false);
                }
                catch (Exception ex)
                {
                    string Msg = ExceptionClass.GetExceptionMsg(ex, "数据异常\r\n");
                    ExceptionClass.WriteException(Msg);
                }
            }
            newImage.Tag = "";
            // A QR item with no stored image is redrawn at 200 by 200 from its content, type and
            // check type, replacing any OriginImg source. If generation returns null, the bundled
            // invalid.png image is shown instead.
            if (String.IsNullOrEmpty(model.ImgCoding))
            {
                if (model.Type.Equals("QRCode"))
                {
                    CreateQRCodeHelper createQRCodeHelper = new CreateQRCodeHelper();
                    BitmapImage pri = createQRCodeHelper.Create2DCode(model.QrcodeInfo, model.QCodeType, model.CheckType, 200, 200);
                    if (pri == null)
                    {
                        BitmapImage bi3 = new BitmapImage();
                        bi3.BeginInit();
                        bi3.UriSource = new Uri("pack://application:,,,/Image/invalid.png");
                        bi3.EndInit();
                        pri = bi3;
                    }
                    newImage.Source = pri;
                }

            }

            // QR images keep their type and check type in Tag; all other images keep "".
            if (model.Type.Equals("QRCode"))
            {
                newImage.Tag = model.QCodeType + "_" + model.CheckType;
            }

            newImage.MouseLeftButtonDown += Image_MouseLeftButtonDown;
            newImage.ContextMenu = (ContextMenu)this.FindResource("ContextMenu");
            RotateTransform transform = new RotateTransform(model.Rotate);
            newImage.LayoutTransform = transform;
            cc.Content = newImage;
            // The container's name is registered on the grid and the image's name on the
            // container.
            r_grid.Children.Add(cc);
            r_grid.RegisterName(ccName, cc);
            cc.RegisterName(imgCode, newImage);

            //以下为特别处理 粘贴等
            if (isPaste)
            {
                // With PasteNum 1, Left 100 and Width 80, the container lands at left 105 with a
                // right margin of −185. The negative far margins give it room past the grid's
                // edge.
                cc.Margin = new Thickness(model.Left + 5 * PasteNum, model.Top + 5 * PasteNum, -(cc.Width + model.Left + 5 * PasteNum), -(cc.Height + model.Top + 5 * PasteNum));
                ClearSelection(r_grid);
                // Selection is set through the attached Selector.IsSelected property, and
                // checkControlName records the pasted container as the current control.
                System.Windows.Controls.Primitives.Selector.SetIsSelected(cc, true);
                checkControlName = cc.Name;
            }

            //添加--撤销管理
            CommandStack.AddUndo(cc, CommandTypes.Add);

            //拖拽
            SetDrag();


        }
    }
}

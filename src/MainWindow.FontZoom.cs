/*
 * Handles the label designer's toolbar and context-menu actions: rotating and restyling the picked
 * text box, zooming the open label through a slider mapped to fixed scale steps, inserting
 * pictures, switching label orientation, and copying or cutting label elements to the clipboard as
 * JSON. Most actions find their target through GetPrintGrid plus the names kept in
 * checkRichTextBoxName and checkControlName, and record element edits with CommandStack.AddUndo.
 * The zoom handlers turn a slider position into a scale through sliderDic, which setSliderDic must
 * fill first, and pass one ScaleTransform to SetPanelZoom. Cut runs the copy path and then removes
 * the control through DeleteCutControl.
 */
using RenviRo.Tools;
using RenviRo.UserControlDemo;
using QUINModel;
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using System.Windows.Baml2006;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xaml;
using Path = System.IO.Path;

namespace RenviRo
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Puts the picked text box back to horizontal by replacing its rotation with a new 0°
        /// RotateTransform. The angle it had before goes to the undo stack with the new one so the
        /// turn can be reverted. A LayoutTransform that is not a RotateTransform counts as 0° for
        /// undo.
        /// </summary>
        private void MI_Transverse_Click(object sender, RoutedEventArgs e)
        {
            Grid grid = this.GetPrintGrid();
            if (grid != null)
            {
                if (!String.IsNullOrWhiteSpace(checkRichTextBoxName))
                {
                    // checkRichTextBoxName holds the name of the text box last picked on the
                    // label. FindName on the print grid resolves it, and a name that no longer
                    // resolves leaves the handler doing nothing.
                    RichTextBox richText = grid.FindName(checkRichTextBoxName) as RichTextBox;
                    if (richText != null)
                    {
                        double angle = 0;
                        RotateTransform rotateTransform = richText.LayoutTransform as RotateTransform;
                        if (rotateTransform != null)
                        {
                            angle = rotateTransform.Angle;
                        }
                        RotateTransform rotate = new RotateTransform(0);

                        // LayoutTransform, unlike RenderTransform, takes part in layout, so the
                        // space the box takes in the label grid follows its rotation.
                        richText.LayoutTransform = rotate;
                        //加入撤销区
                        CommandStack.AddUndo(richText, CommandTypes.Rotate, angle, 0);
                    }
                }
            }
        }
        /// <summary>
        /// Same flow as MI_Transverse_Click but turns the box to 90°. For example, a box with no
        /// rotation records undo values 0 and 90.
        /// </summary>
        private void MI_Vertical_Click(object sender, RoutedEventArgs e)
        {
            Grid grid = this.GetPrintGrid();
            if (grid != null)
            {
                if (!String.IsNullOrWhiteSpace(checkRichTextBoxName))
                {
                    RichTextBox richText = grid.FindName(checkRichTextBoxName) as RichTextBox;
                    if (richText != null)
                    {
                        double angle = 0;
                        RotateTransform rotateTransform = richText.LayoutTransform as RotateTransform;
                        if (rotateTransform != null)
                        {
                            angle = rotateTransform.Angle;
                        }
                        RotateTransform rotate = new RotateTransform(90);
                        richText.LayoutTransform = rotate;
                        //加入撤销区
                        CommandStack.AddUndo(richText, CommandTypes.Rotate, angle, 90);
                    }
                }
            }
        }
        //选择字体
        private void cb_FontFamily_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cb_FontFamily.SelectedItem != null)
            {
                string fontFamily = cb_FontFamily.SelectedItem.ToString();
                // SetFont dispatches on a string code: "1" family, "2" size, "3" bold, "4" italic,
                // "5" underline. Unused arguments are passed as "" or 0.
                SetFont("1", fontFamily, 0);
            }
        }
        //字体大小
        private void cb_FontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cb_FontSize.SelectedItem != null)
            {
                string fontSize = cb_FontSize.SelectedItem.ToString();
                SetFont("2", "", Convert.ToDouble(fontSize));
            }
        }
        //加粗
        private void btn_Bold_Click(object sender, RoutedEventArgs e)
        {
            SetFont("3", "", 0);
        }
        //斜体
        private void btn_Italic_Click(object sender, RoutedEventArgs e)
        {
            SetFont("4", "", 0);
        }
        //下划线
        private void btn_Underline_Click(object sender, RoutedEventArgs e)
        {
            SetFont("5", "", 0);
        }

        /// <summary>
        /// Applies one formatting change to the whole picked text box and pushes an undo entry for
        /// it. The work happens only when the print grid exists, checkRichTextBoxName is non-empty
        /// and the name resolves to a RichTextBox.
        /// </summary>
        private void SetFont(string type, string fontFamily, double fontsize)
        {
            Grid grid = this.GetPrintGrid();
            if (grid != null)
            {
                if (!String.IsNullOrEmpty(checkRichTextBoxName))
                {
                    RichTextBox richText = grid.FindName(checkRichTextBoxName) as RichTextBox;
                    if (richText != null)
                    {
                        // SelectAll makes every change below cover the whole box instead of the
                        // user's partial selection. The box is left fully selected afterwards.
                        richText.SelectAll();
                        if (type.Equals("1"))
                        {
                            string oldFontFamily = richText.FontFamily.ToString();
                            // Applying to the selection restyles the existing runs. Setting the
                            // box's own FontFamily on the next line as well gives text typed later
                            // the same family.
                            richText.Selection.ApplyPropertyValue(TextElement.FontFamilyProperty, fontFamily);
                            richText.FontFamily = new FontFamily(fontFamily);
                            //加入撤销区
                            CommandStack.AddUndo(richText, CommandTypes.TextFontFamily, oldFontFamily, fontFamily);
                        }
                        if (type.Equals("2"))
                        {
                            // Tag carries a TextPropertyModel whose FontSize string is the
                            // unscaled size. That string, not the drawn size, becomes the undo's
                            // old value.
                            TextPropertyModel textModel = richText.Tag as TextPropertyModel;
                            double oldFontSize = richText.FontSize;
                            if (textModel != null)
                            {
                                oldFontSize = double.Parse(textModel.FontSize);
                                // The drawn size is the chosen size times FontSizeScale, while the
                                // model keeps the chosen size. If FontSizeScale were 2, picking 12
                                // would draw at 24 and store "12".
                                double newFontSize = fontsize * FontSizeScale;
                                richText.Selection.ApplyPropertyValue(TextElement.FontSizeProperty, newFontSize);
                                richText.FontSize = newFontSize;
                                textModel.FontSize = fontsize.ToString();
                                richText.Tag = textModel;
                            }
                            //加入撤销区
                            CommandStack.AddUndo(richText, CommandTypes.TextFontSize, oldFontSize, fontsize);
                        }
                        if (type.Equals("3"))
                        {
                            // When runs have mixed weights, GetPropertyValue returns
                            // DependencyProperty.UnsetValue, and the whole text turns bold.
                            object weight = richText.Selection.GetPropertyValue(RichTextBox.FontWeightProperty);
                            if (weight != DependencyProperty.UnsetValue && FontWeights.Bold == (FontWeight)weight)
                            {
                                richText.Selection.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
                                richText.FontWeight = FontWeights.Normal;
                            }
                            else
                            {
                                richText.Selection.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Bold);
                                richText.FontWeight = FontWeights.Bold;
                            }
                            //加入撤销区
                            CommandStack.AddUndo(richText, CommandTypes.RichTextBoxEdit);
                        }
                        if (type.Equals("4"))
                        {
                            // A mixed selection returns UnsetValue here too, and the whole text
                            // turns italic.
                            object style = richText.Selection.GetPropertyValue(RichTextBox.FontStyleProperty);
                            // Same toggle as bold: a uniform Italic selection goes Normal, and
                            // anything else goes Italic.
                            if (style != DependencyProperty.UnsetValue && (FontStyle)style == FontStyles.Italic)
                            {
                                richText.Selection.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Normal);
                                richText.FontStyle = FontStyles.Normal;
                            }
                            else
                            {
                                richText.Selection.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Italic);
                                richText.FontStyle = FontStyles.Italic;
                            }
                            //加入撤销区
                            CommandStack.AddUndo(richText, CommandTypes.RichTextBoxEdit);
                        }
                        if (type.Equals("5"))
                        {
                            // The value is typed object, so == compares references. Underline
                            // counts as present only when the selection returns the very
                            // TextDecorations.Underline instance; any other result leads to
                            // underlining everything.
                            if (richText.Selection.GetPropertyValue(Inline.TextDecorationsProperty) == TextDecorations.Underline)
                            {
                                // Applying null removes the decorations from the selected runs.
                                richText.Selection.ApplyPropertyValue(TextBlock.TextDecorationsProperty, null);
                            }
                            else
                            {
                                richText.Selection.ApplyPropertyValue(TextBlock.TextDecorationsProperty, TextDecorations.Underline);
                            }
                            //加入撤销区
                            CommandStack.AddUndo(richText, CommandTypes.RichTextBoxEdit);
                        }
                    }
                }
            }
        }
        //加
        private void btn_plus_Click(object sender, RoutedEventArgs e)
        {
            // Slider positions 0 to 7 are the keys of sliderDic, and the < 7 guard keeps newValue
            // at 7 or below. Example: position 3 becomes 4, which maps to 1.5 and shows "150%".
            if (this.slider.Value < 7)
            {
                double newValue = this.slider.Value + 1;
                double scale = sliderDic[Convert.ToInt32(newValue)];//缩放率
                this.slider.Value = newValue;
                if (sliderDic != null)
                {
                    String showText = (sliderDic[Convert.ToInt32(newValue)] * 100) + "%";
                    this.tb_slider.Text = showText;
                }
                // The same factor on both axes keeps the label's proportions.
                var scaleTransform = new ScaleTransform();
                scaleTransform.ScaleX = scale;
                scaleTransform.ScaleY = scale;
                SetPanelZoom(scaleTransform);
            }
        }
        //减
        private void btn_reduce_Click(object sender, RoutedEventArgs e)
        {
            // The > 0 guard keeps newValue at 0 or above. Example: position 1 becomes 0, which
            // maps to 0.25 and shows "25%".
            if (this.slider.Value > 0)
            {
                double newValue = this.slider.Value - 1;
                double scale = sliderDic[Convert.ToInt32(newValue)];//缩放率
                this.slider.Value = newValue;
                if (sliderDic != null)
                {
                    String showText = (sliderDic[Convert.ToInt32(newValue)] * 100) + "%";
                    this.tb_slider.Text = showText;
                }
                var scaleTransform = new ScaleTransform();
                scaleTransform.ScaleX = scale;
                scaleTransform.ScaleY = scale;
                SetPanelZoom(scaleTransform);
            }
        }
        /// <summary>
        /// Zooms the label in the selected tab. It walks a fixed tree: UC_AddLable content Grid,
        /// its first child Grid, that grid's first child ScrollViewer, and the ScrollViewer's
        /// content Grid. Each Grid nested two levels inside that content grid gets the transform.
        /// No selected tab means nothing is scaled.
        /// </summary>
        private void SetPanelZoom(ScaleTransform scaleTransform)
        {
            TabControlWithClose.UCTabItemWithClose item = (TabControlWithClose.UCTabItemWithClose)tabControl_1.SelectedItem;
            if (item != null)
            {
                UC_AddLable ucAdd = (UC_AddLable)item.Content;
                Grid grid = ucAdd.Content as Grid;
                Grid gridChild = grid.Children[0] as Grid;
                ScrollViewer sv = gridChild.Children[0] as ScrollViewer;
                Grid canvasGrid = sv.Content as Grid;
                //遍历所有子元素
                foreach (UIElement element in canvasGrid.Children)
                {
                    if (element is Grid)
                    {
                        Grid gridTemp = (Grid)element;
                        foreach (UIElement elementTemp in gridTemp.Children)
                        {
                            if (elementTemp is Grid)
                            {
                                Grid StaCanvas = (Grid)elementTemp;
                                // All matching grids share the one ScaleTransform instance, so
                                // they always show the same scale. As a RenderTransform it changes
                                // only drawing, not the layout size the grid reports.
                                StaCanvas.RenderTransform = scaleTransform;
                                //控制器放大
                                ucAdd.SetControl(scaleTransform);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Convert.ToInt32 rounds a fractional slider value to the nearest key, with halves going
        /// to the even number. Example: 4.6 rounds to 5, which maps to 2.0 and shows "200%". The
        /// null check keeps the handler idle until setSliderDic has run.
        /// </summary>
        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double newValue = this.slider.Value;
            if (sliderDic != null)
            {
                double scale = sliderDic[Convert.ToInt32(newValue)];//缩放率
                String showText = (sliderDic[Convert.ToInt32(newValue)] * 100) + "%";
                this.tb_slider.Text = showText;
                var scaleTransform = new ScaleTransform();
                scaleTransform.ScaleX = scale;
                scaleTransform.ScaleY = scale;
                SetPanelZoom(scaleTransform);
            }
        }

        /// <summary>
        /// Maps slider positions to zoom factors, with position 3 being 100%. Every zoom handler
        /// looks up keys 0 to 7 only; a position outside that range makes the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        private void setSliderDic()
        {
            sliderDic = new Dictionary<int, double>();
            sliderDic.Add(0, 0.25);
            sliderDic.Add(1, 0.5);
            sliderDic.Add(2, 0.75);
            sliderDic.Add(3, 1.0);
            sliderDic.Add(4, 1.5);
            sliderDic.Add(5, 2);
            sliderDic.Add(6, 3);
            sliderDic.Add(7, 4);
        }
        private void slider_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Right || e.Key == Key.Up)
            {
                this.slider.Value--;
            }
            else if (e.Key == Key.Left || e.Key == Key.Down)
            {
                this.slider.Value++;
            }
        }

        /// <summary>
        /// Repeats the zoom for the current position when the mouse is released on the slider,
        /// using the same rounding and lookup as slider_ValueChanged.
        /// </summary>
        private void slider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            double newValue = this.slider.Value;
            if (sliderDic != null)
            {
                double scale = sliderDic[Convert.ToInt32(newValue)];//缩放率
                String showText = (sliderDic[Convert.ToInt32(newValue)] * 100) + "%";
                this.tb_slider.Text = showText;
                var scaleTransform = new ScaleTransform();
                scaleTransform.ScaleX = scale;
                scaleTransform.ScaleY = scale;
                SetPanelZoom(scaleTransform);
            }
        }

        /// <summary>
        /// Loads a picture file and places it on the label inside a new selectable ContentControl,
        /// then records the add for undo. With nameType "outer" the picture becomes a full-size
        /// background; other types are fitted to the label's short side. An empty path does
        /// nothing, and any failure while loading or placing shows a message and is logged.
        /// </summary>
        private void SetInsertImage(string filePath, string nameType)
        {
            if (!String.IsNullOrEmpty(filePath))
            {
                // The edit flag is raised before loading, so it stays set even when the load then
                // fails.
                Global.isEdit = true;
                BitmapImage bi3 = new BitmapImage();
                try
                {
                    //图片宽度高度需要设置,否则创建的对象背景不显示问题
                    if (nameType == "outer")
                    {
                        bi3.BeginInit();
                        bi3.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                        // OnLoad reads the file at once, so it is not kept open while the image is
                        // alive. The other branch reads bytes first so the file stays free too.
                        bi3.CacheOption = BitmapCacheOption.OnLoad;
                        bi3.UriSource = new Uri(filePath);
                        bi3.EndInit();
                    }
                    else
                    {
                        //防止图片被占用
                        byte[] imageBytes = File.ReadAllBytes(filePath);
                        bi3 = ImageHelper.BytesToBitmapImage(imageBytes, true, false);
                    }
                    Grid grid = this.GetPrintGrid();
                    if (grid != null)
                    {
                        this.ClearSelection(grid);
                        //计算等比缩放的图片宽度
                        double height = 0;
                        // The short side of the label is ActualHeight in landscape and ActualWidth
                        // in portrait. That length is the target height for the picture.
                        if (isHorizontal)
                        {
                            height = grid.ActualHeight;
                        }
                        else
                            height = grid.ActualWidth;
                        double margin = 0;
                        double width = height - 4;
                        double widthScale = 1;
                        if (bi3 != null)
                        {
                            if (isHorizontal)
                            {
                                // Example: short side 120 and a 400×200 px picture give widthScale
                                // 0.6 and width 240. The container then gets width 240 and height
                                // 116, which is the short side less 4.
                                widthScale = height / bi3.PixelHeight;
                                width = widthScale * bi3.PixelWidth;
                            }
                            else
                            {
                                // Portrait keeps the aspect ratio the same way, from the label's
                                // short side.
                                widthScale = height / bi3.PixelHeight;
                                width = widthScale * bi3.PixelWidth;
                            }
                        }
                        else
                        {
                            // A null result from BytesToBitmapImage ends the insert with a message
                            // and adds nothing to the grid.
                            MessageBox.Show("非支持格式或格式不正确！");
                            return;
                        }
                        if (nameType == "outer")
                        {
                            DPI dpi = new DPI();
                            // A background takes the grid's full width. Its size and margin are
                            // set again after it is added.
                            width = grid.ActualWidth;//修改为floatpanel大小
                        }
                        // The name uses seconds only, so an insert of the same type within the
                        // same second as an earlier one takes the next free second.
                        DateTime stamp = DateTime.Now;
                        while (grid.FindName(nameType + "_" + stamp.ToString("yyyyMMddHHmmss")) != null)
                        {
                            stamp = stamp.AddSeconds(1);
                        }
                        // The image gets nameType, "_" and a 14-digit stamp; the container gets
                        // the same name with a "cc_" prefix. The loop above checks the image name.
                        string UCControlName = nameType + "_" + stamp.ToString("yyyyMMddHHmmss");
                        string name = "cc_" + UCControlName;
                        ContentControl cc = new ContentControl()
                        {
                            Width = width,
                            Height = height - 4,
                            Name = name,
                            Margin = new Thickness(margin, 2, margin, 2),
                            HorizontalAlignment = HorizontalAlignment.Left,
                            VerticalAlignment = VerticalAlignment.Top
                        };
                        if (!isHorizontal)
                        {
                            // In portrait the 2 px gaps move from top and bottom to left and
                            // right.
                            cc.Margin = new Thickness(2, margin, 2, margin);
                        }
                        //绑定样式
                        var style = (Style)this.FindResource("DesignerItemStyle");
                        cc.Style = style;
                        cc.PreviewMouseLeftButtonDown += ContentControl_PreviewMouseLeftButtonDown;
                        Image image = new Image();
                        image.Name = UCControlName;
                        image.Stretch = Stretch.Fill;//Stretch图像Fill调整图像的大小以填充目标尺寸
                        image.Source = bi3;
                        // Tag keeps the source path together with the image.
                        image.Tag = filePath;
                        image.MouseLeftButtonDown += Image_MouseLeftButtonDown;

                        image.ContextMenu = (ContextMenu)FindResource("ContextMenu");
                        cc.Content = image;
                        // The container is added before the size overrides below, which then
                        // resize a child already in the grid.
                        grid.Children.Add(cc);
                        //默认最底层
                        if (nameType == "outer")
                        {
                            // ZIndex -1 puts the background behind elements left at the default 0.
                            // It covers the whole grid with no margin.
                            Panel.SetZIndex(cc, -1);
                            cc.Width = grid.ActualWidth;
                            cc.Height = grid.ActualHeight;
                            cc.Margin = new Thickness(0);
                        }
                        else if (nameType == "insert" && Global.printerInfoModel.supportHeatSensitive)
                        {
                            // On a printer that supports heat-sensitive printing, an "insert"
                            // picture is fixed at 60×60.
                            cc.Height = 60;
                            cc.Width = 60;
                        }
                        // Right and bottom margins become negative. Example: with maxContrSize
                        // 1000, left 0, width 240, top 2 and height 116, the right margin is -760
                        // and the bottom margin is -882.
                        cc.Margin = new Thickness(cc.Margin.Left, cc.Margin.Top,
                             -(maxContrSize - cc.Margin.Left - cc.Width),
                            -(maxContrSize - cc.Margin.Top - cc.Height));
                        // Registering both names lets later FindName lookups, such as the
                        // uniqueness loop and checkControlName, resolve the new elements.
                        grid.RegisterName(name, cc);
                        cc.RegisterName(UCControlName, image);
                        // The new container becomes the selected control and is marked selected
                        // before the undo entry and drag setup.
                        this.checkControlName = cc.Name;
                        Selector.SetIsSelected(cc, true);
                        //加入撤销区
                        CommandStack.AddUndo(cc, CommandTypes.Add);
                        SetDrag();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("非支持格式或格式不正确！");
                    string msg = ExceptionClass.GetExceptionMsg(ex, "数据异常\r\n");
                    ExceptionClass.WriteException(msg);
                }
            }
        }
        /// <summary>
        /// Converts a GDI+ bitmap by saving it in its own RawFormat to a memory stream and decoding
        /// that stream into a WPF BitmapImage.
        /// </summary>
        private BitmapImage BitmapToBitmapImageUnchecked(System.Drawing.Bitmap bitmap)
        {
            BitmapImage bitmapImage = new BitmapImage();
            using (MemoryStream ms = new MemoryStream())
            {
                bitmap.Save(ms, bitmap.RawFormat);
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = ms;
                // OnLoad decodes during EndInit, so the image stays valid after the using block
                // disposes the stream.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();

                // A frozen image is immutable and may also be used from threads other than the one
                // that created it.
                bitmapImage.Freeze();//可以加快图片的显示速度
            }
            return bitmapImage;
        }
        //横向
        private void btn_Horizontal_Click(object sender, RoutedEventArgs e)
        {
            // Switches to landscape only when the label is not landscape already. It swaps the two
            // orientation button icons and then calls SetLableOrient.
            if (isHorizontal == true)
            {
                return;
            }
            else
            {
                isHorizontal = true;
                string urlCheck = "pack://application:,,,/Image/NewImage/Label_2.png";
                BitmapImage imageSourceCheck = new BitmapImage();
                imageSourceCheck.BeginInit();
                imageSourceCheck.UriSource = new Uri(urlCheck);
                imageSourceCheck.EndInit();
                img_Vertical.Source = imageSourceCheck;

                string url = "pack://application:,,,/Image/NewImage/Label_1.png";
                BitmapImage imageSource = new BitmapImage();
                imageSource.BeginInit();
                imageSource.UriSource = new Uri(url);
                imageSource.EndInit();
                img_Horizontal.Source = imageSource;
                SetLableOrient();
            }

        }
        //竖向
        private void btn_Vertical_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of btn_Horizontal_Click for portrait, using icons 3 and 4 instead of 1 and 2.
            if (isHorizontal == false)
            {
                return;
            }
            else
            {
                isHorizontal = false;
                string urlCheck = "pack://application:,,,/Image/NewImage/Label_4.png";
                BitmapImage imageSourceCheck = new BitmapImage();
                imageSourceCheck.BeginInit();
                imageSourceCheck.UriSource = new Uri(urlCheck);
                imageSourceCheck.EndInit();
                img_Vertical.Source = imageSourceCheck;

                string url = "pack://application:,,,/Image/NewImage/Label_3.png";
                BitmapImage imageSource = new BitmapImage();
                imageSource.BeginInit();
                imageSource.UriSource = new Uri(url);
                imageSource.EndInit();
                img_Horizontal.Source = imageSource;
                SetLableOrient();
            }

        }

        /// <summary>
        /// Sizes the print grid and its parent from the chosen label width and length in
        /// millimetres, converted to pixels by DPI.GetMmToPx. The label width fixes one side and
        /// the length sets the minimum of the other, which is left to size itself.
        /// </summary>
        private void SetTextOrient(double angle)
        {
            Grid gridPrint = this.GetPrintGrid();
            if (gridPrint != null)
            {
                string selectedValue = cb_lableWidth.SelectedValue.ToString();
                // The width text is cut at the first 'm', so "50mm" gives "50" and then 50.
                // double.Parse uses the current culture and throws on text it cannot read.
                double widthMm = double.Parse(selectedValue.Split('m')[0]);
                double lengthMm = double.Parse(LableLenth.Value.ToString());
                DPI dpi = new DPI();
                double lengthPx = dpi.GetMmToPx(lengthMm);
                double widthPx = dpi.GetMmToPx(widthMm);
                Grid gridParent = gridPrint.Parent as Grid;
                if (!isHorizontal)
                {
                    //竖向
                    gridParent.MinWidth = 0;
                    gridParent.Width = widthPx;
                    gridParent.Height = double.NaN;
                    gridParent.MinHeight = lengthPx;
                    gridPrint.Width = widthPx;
                    gridPrint.MinWidth = 0;
                    gridPrint.Height = double.NaN;
                    gridPrint.MinHeight = lengthPx;
                }
                else
                {
                    //横向
                    gridParent.MinHeight = 0;
                    gridParent.Height = widthPx;
                    gridParent.Width = double.NaN;
                    gridParent.MinWidth = lengthPx;
                    gridPrint.MinHeight = 0;
                    gridPrint.Height = widthPx;
                    gridPrint.Width = double.NaN;
                    gridPrint.MinWidth = lengthPx;
                }
            }
        }

        #region 剪切复制

        /// <summary>
        /// Cut on a text box that is being edited, or on a text panel whose box holds selected
        /// text, only copies here. That text case is handled inside CopyToClipboard, where Cut() removes
        /// the selected characters itself. Other elements are copied and then deleted.
        /// </summary>
        private void cm_Cut_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = e.Source as MenuItem;
            if (menuItem != null)
            {
                ContextMenu root = menuItem.Parent as ContextMenu;
                if (root != null)
                {
                    // PlacementTarget is the element the context menu was opened on, which need
                    // not be the selected control.
                    UIElement element = ((e.Source as MenuItem).Parent as ContextMenu).PlacementTarget;
                    if (element is RichTextBox)
                    {
                        // A box that is not being edited was copied whole, so its panel is deleted
                        // like other elements.
                        RichTextBox richText = element as RichTextBox;
                        // This test matches the editing test inside CopyToClipboard. It is taken
                        // before the copy, and when it holds, Cut() there has already removed the
                        // chosen characters, so the box must stay.
                        bool isEditing = this.checkRichTextBoxName == richText.Name && richText.IsFocused;
                        cm_Copy_Click(sender, e);
                        if (!isEditing)
                        {
                            DeleteCutControl(richText);
                        }
                    }
                    else if (element is DockPanel && (element as DockPanel).Children.OfType<RichTextBox>().Any(o => !String.IsNullOrWhiteSpace(o.Selection.Text)))
                    {
                        cm_Copy_Click(sender, e);
                    }
                    else
                    {
                        cm_Copy_Click(sender, e);
                        DeleteCutControl(element);
                    }
                }
            }
        }
        /// <summary>
        /// Deletes the control on the label that holds the right-clicked element, which need not be
        /// the selected one; the selection of another control stays.
        /// </summary>
        private void DeleteCutControl(UIElement element)
        {
            // Deletes the label-level control that contains the given element. It walks logical
            // parents until it reaches a direct child of the print grid.
            Grid printGrid = GetPrintGrid();
            FrameworkElement control = element as FrameworkElement;
            // If the walk runs out of parents before reaching the print grid, control becomes null
            // and nothing is deleted.
            while (control != null && control.Parent != printGrid)
            {
                control = control.Parent as FrameworkElement;
            }
            if (control != null)
            {
                // SetDeleteControl reads and then clears checkControlName.
                string selectedName = checkControlName;
                checkControlName = control.Name;
                SetDeleteControl(printGrid, control);
                // The undo entry is recorded after the removal.
                CommandStack.AddUndo(control, CommandTypes.Delete);
                // The earlier selection is restored unless it was the control just deleted, in
                // which case the selection is cleared.
                checkControlName = selectedName == control.Name ? "" : selectedName;
                // The name also leaves checkAllList, if that list exists, so it no longer refers
                // to a removed control.
                checkAllList?.Remove(control.Name);
            }
        }
        private void cm_Copy_Click(object sender, RoutedEventArgs e)
        {
            // Resetting PasteNum makes the next paste count from zero for this copy. The drag-drop
            // flag is cleared at the same time.
            this.PasteNum = 0;
            this.isDragDropInEffect = false;
            MenuItem menuItem = e.Source as MenuItem;
            if (menuItem != null)
            {
                ContextMenu root = menuItem.Parent as ContextMenu;
                if (root != null)
                {
                    UIElement element = ((e.Source as MenuItem).Parent as ContextMenu).PlacementTarget;
                    bool isCut = false;
                    // Copy and Cut share this handler, and cut is recognised only by the header
                    // text "剪切". Changing that header text changes what the handler does.
                    if (menuItem.Header.ToString().Equals("剪切"))
                    {
                        isCut = true;
                    }
                    CopyToClipboard(element, isCut);
                }
            }

        }
        /// <summary>
        /// Serialises the element's container to JSON through ControlToJsonHelper, with z-order,
        /// position in the print grid, rotation angle and, for text, bold, italic and underline
        /// flags. It then puts the JSON on the clipboard. Text being edited instead goes through
        /// the text box's own Cut or Copy.
        /// </summary>
        private void CopyToClipboard(UIElement Element, bool isCut)
        {
            this.PasteNum = 0; //先还原粘贴次数
            Grid grid = this.GetPrintGrid();
            if (Element is Image)
            {
                Image image = Element as Image;
                if (image != null)
                {
                    RotateTransform rotateTransform = null;
                    ContentControl cc = null;
                    // Images whose name contains "bar" sit in a Grid inside the ContentControl, so
                    // the container and the rotation come from that grid. Other images sit
                    // directly in the container.
                    if (image.Name.Contains("bar"))
                    {
                        Grid con = image.Parent as Grid;
                        if (con != null)
                        {
                            cc = con.Parent as ContentControl;
                            rotateTransform = con.LayoutTransform as RotateTransform;
                        }
                    }
                    else
                    {
                        cc = image.Parent as ContentControl;
                        rotateTransform = image.LayoutTransform as RotateTransform;
                    }
                    int zIndex = Panel.GetZIndex(cc);
                    // The position is measured relative to the print grid.
                    Point p = cc.TranslatePoint(new Point(), grid);
                    double angle = 0;
                    if (rotateTransform != null)
                    {
                        angle = rotateTransform.Angle;
                    }
                    string json = ControlToJsonHelper.GetControlToJson(cc, zIndex, p, angle, "", "", "");
                    // With copy set to true, the data stays on the clipboard after the application
                    // exits. The call tries up to 5 times, 20 ms apart, if the clipboard is busy.
                    System.Windows.Forms.Clipboard.SetDataObject(json, true, 5, 20);
                }
            }
            else if (Element is RichTextBox)
            {
                RichTextBox richText = Element as RichTextBox;
                if (richText == null) { return; }
                //只是编辑文本
                if (this.checkRichTextBoxName == richText.Name && richText.IsFocused) { 
                    //编辑只剪切编辑框里的一部分字
                    if (isCut)
                    {
                        richText.Cut();
                    }
                    else
                    {
                        richText.Copy();
                    }
                }
                else
                {
                    Point p = richText.TranslatePoint(new Point(), grid);
                    RotateTransform rotateTransform = richText.LayoutTransform as RotateTransform;
                    double angle = 0;
                    if (rotateTransform != null)
                    {
                        angle = rotateTransform.Angle;
                    }
                    // Flags travel as the strings "true" and "false". A mixed selection, which
                    // returns UnsetValue, gives "false".
                    string b = "false"; string i = "false"; string u = "false";
                    // SelectAll replaces the user's selection so the flags describe the whole box.
                    richText.SelectAll();
                    object weight = richText.Selection.GetPropertyValue(RichTextBox.FontWeightProperty);
                    if (weight == DependencyProperty.UnsetValue) b = "false"; else
                    {                        //FontWeights.Black 900
                        if (FontWeights.Bold == (FontWeight)weight) b = "true"; else b = "false";
                    }
                    object style = richText.Selection.GetPropertyValue(RichTextBox.FontStyleProperty);
                    if (style == DependencyProperty.UnsetValue) i = "false"; else
                    {
                        if ((FontStyle)style == FontStyles.Italic) i = "true"; else i = "false";
                    }
                    if (richText.Selection.GetPropertyValue(Inline.TextDecorationsProperty) == TextDecorations.Underline) u = "true"; else u = "false";
                    int zIndex = Panel.GetZIndex(richText);
                    string json = ControlToJsonHelper.GetControlToJson(richText, zIndex, p, angle, b, i, u);
                    System.Windows.Forms.Clipboard.SetDataObject(json, true, 5, 20);
                }
            }
            else if (Element is ContentControl)
            {
                ContentControl cc = Element as ContentControl;
                if (cc != null)
                {
                    RotateTransform rotateTransform = null;
                    if (cc.Content is Grid)
                    {
                        Grid gridcc = cc.Content as Grid;
                        rotateTransform = gridcc.LayoutTransform as RotateTransform;
                    }
                    else if (cc.Content is Image)
                    {
                        Image img = cc.Content as Image;
                        rotateTransform = img.LayoutTransform as RotateTransform;
                    }
                    int zIndex = Panel.GetZIndex(cc);
                    Point p = cc.TranslatePoint(new Point(), grid);
                    // The translated point is overwritten with the margin's left and top, so the
                    // copy stores the container's margin offset.
                    p.X = cc.Margin.Left;
                    p.Y = cc.Margin.Top;
                    double angle = 0;
                    if (rotateTransform != null)
                    {
                        angle = rotateTransform.Angle;
                    }
                    string json = ControlToJsonHelper.GetControlToJson(cc, zIndex, p, angle, "", "", "");
                    System.Windows.Forms.Clipboard.SetDataObject(json, true, 5, 20);
                }
            }
            else if (Element is DockPanel)
            {
                DockPanel dockPanel = Element as DockPanel;
                if (dockPanel != null)
                {
                    Point p = dockPanel.TranslatePoint(new Point(), grid);
                    p.X = dockPanel.Margin.Left;
                    p.Y = dockPanel.Margin.Top;
                    double angle = 0;
                    // The angle is taken from the first child only, and only when that child is a
                    // RichTextBox.
                    RichTextBox richText = dockPanel.Children[0] as RichTextBox;
                    if (richText != null)
                    {
                        RotateTransform rotateTransform = richText.LayoutTransform as RotateTransform;
                        if (rotateTransform != null)
                        {
                            angle = rotateTransform.Angle;
                        }
                    }
                    string b = "false", i = "false", u = "false";
                    foreach (UIElement element in dockPanel.Children)
                    {
                        if (element is RichTextBox)
                        {
                            RichTextBox rich = element as RichTextBox;
                            if (!String.IsNullOrWhiteSpace(rich.Selection.Text))
                            {
                                //选中了
                                if (this.checkRichTextBoxName == rich.Name && this.isKeyboard == true)
                                {
                                    return;
                                }
                                else
                                {
                                    //鼠标点击剪切整个文本框
                                    if (isCut)
                                    {
                                        // When the cut starts from a mouse click, Cut() moves just
                                        // the chosen characters to the clipboard and the panel
                                        // itself is not serialised.
                                        rich.Cut();
                                        return;
                                    }
                                }
                            }
                            // Otherwise each box is fully selected and read for flags. With
                            // several boxes, the last one read decides the flags.
                            rich.SelectAll();
                            object weight = rich.Selection.GetPropertyValue(RichTextBox.FontWeightProperty);
                            if (weight == DependencyProperty.UnsetValue) b = "false"; else
                            {
                                if (FontWeights.Bold == (FontWeight)weight) b = "true"; else b = "false";
                            }
                            object style = rich.Selection.GetPropertyValue(RichTextBox.FontStyleProperty);
                            if (style == DependencyProperty.UnsetValue) i = "false"; else
                            {
                                if ((FontStyle)style == FontStyles.Italic) i = "true"; else i = "false";
                            }
                            if (rich.Selection.GetPropertyValue(Inline.TextDecorationsProperty) == TextDecorations.Underline) u = "true"; else u = "false";
                        }
                    }
                    int zIndex = Panel.GetZIndex(dockPanel);
                    string json = ControlToJsonHelper.GetControlToJson(dockPanel, zIndex, p, angle, b, i, u);
                    // Only this branch clears the clipboard before setting it.
                    System.Windows.Forms.Clipboard.Clear();
                    System.Windows.Forms.Clipboard.SetDataObject(json, true, 5, 20);
                }
            }
            else if (Element is TextBlock)
            {
                TextBlock txBar = Element as TextBlock;
                if (txBar != null)
                {
                    // Only TextBlocks whose name contains "txBar" are copied, through their Grid
                    // and its ContentControl. Any other TextBlock, like any unlisted element type,
                    // leaves the clipboard unchanged.
                    if (txBar.Name.Contains("txBar"))
                    {
                        ContentControl cc = null;
                        Grid gridcc = txBar.Parent as Grid;
                        if (gridcc != null)
                        {
                            cc = gridcc.Parent as ContentControl;
                            int zIndex = Panel.GetZIndex(cc);
                            Point p = cc.TranslatePoint(new Point(), grid);
                            RotateTransform rotateTransform = gridcc.LayoutTransform as RotateTransform;
                            double angle = 0;
                            if (rotateTransform != null)
                            {
                                angle = rotateTransform.Angle;
                            }
                            string json = ControlToJsonHelper.GetControlToJson(cc, zIndex, p, angle, "", "", "");
                            System.Windows.Forms.Clipboard.SetDataObject(json, true, 5, 20);
                        }
                    }
                }
            }

        }
        #endregion
    }
}

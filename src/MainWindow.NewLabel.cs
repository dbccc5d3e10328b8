/*
 * Partial MainWindow logic for the label editor. It applies print-dialog settings, and asks
 * whether to save before exiting or starting a new label. It also selects or clears every element
 * on the print grid, inserts pictures, and lets elements be dragged with undo. The new-label start
 * page (UC_NewLable) reports back through UC_NewLable_TransfEvent, which builds a blank layout tab
 * or loads one from a JSON URL or local file. Dragging relies on a fixed order: mouse-down stores
 * pos, undoLeft and undoTop and raises isDragDropInEffect, mouse-move reads them, and mouse-up
 * records the undo step and clears the flag. Global.isEdit is the shared flag for unsaved changes.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenviRo.Tools;
using RenviRo.UserControlDemo;
using OBMETIAModel;
using QUINModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Printing;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace RenviRo
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Copies a PrinterModel from the print-settings callback into the window controls. A null
        /// model changes nothing. An empty PageSize leaves the width combo and the grid size as
        /// they are. Auto length disables the length box and ticks cb_Auto, and otherwise
        /// cb_FixedLength is ticked. The printer index comes from Global.printerInfoModel, not from
        /// the model passed in.
        /// </summary>
        private void PrintSetWindow_TransfEvent(PrinterModel printerModel)
        {
            if (printerModel != null)
            {
                if (!string.IsNullOrEmpty(printerModel.PageSize))
                {
                    cb_lableWidth.SelectedValue = printerModel.PageSize;
                    this.SetPrintGridSize(printerModel.PageSize);
                }
                this.num_Blank.Value = printerModel.PageMargins;
                this.LableLenth.Value = printerModel.LableLength;
                if (printerModel.IsAutoLenth == true)
                {
                    this.LableLenth.IsEnabled = false;
                    this.cb_Auto.IsChecked = true;
                    this.cb_FixedLength.IsChecked = false;
                }
                else
                {
                    this.LableLenth.IsEnabled = true;
                    this.cb_Auto.IsChecked = false;
                    this.cb_FixedLength.IsChecked = true;
                }
                if (printerModel.LabelHorizontal == true)
                {
                    // Orientation is applied by calling the button click handlers directly with
                    // null sender and args, so those handlers must not use either argument.
                    btn_Horizontal_Click(null, null);
                }
                else
                {
                    btn_Vertical_Click(null, null);
                }
                this.cb_LocalPrint.SelectedIndex = Global.printerInfoModel.checkPrinterIndex;
            }
        }

        /// <summary>
        /// 退出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MI_Exit_Click(object sender, RoutedEventArgs e)
        {
            // Without unsaved edits the app closes at once. With edits the user picks Yes, No or
            // Cancel, and Cancel falls through so nothing happens.
            if (Global.isEdit == true)
            {
                MessageBoxResult messageBoxResult = MessageBox.Show("是否对文件进行保存？", "提示", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (messageBoxResult == MessageBoxResult.Yes)
                {
                    // isClose is raised before SaveAs and lowered again when the save left
                    // Global.isEdit true, so it is only left set when the window really closes.
                    isClose = true;
                    SaveAs();
                    // Nothing was saved (the dialog was cancelled): the window stays open.
                    if (Global.isEdit)
                    {
                        isClose = false;
                        return;
                    }
                    // Temp files are removed before closing, and Application.Current.Shutdown
                    // follows Close so the whole application ends, not just this window.
                    this.DeleteTempFile();
                    Close();
                    Application.Current.Shutdown();
                }
                else if (messageBoxResult == MessageBoxResult.No)
                {
                    isClose = true;
                    this.DeleteTempFile();
                    Close();
                    Application.Current.Shutdown();
                }
            }
            else
            {
                this.DeleteTempFile();
                Close();
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// 点击全选
        /// 全标签控件选中，支持右键菜单操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MI_CheckAll_Click(object sender, RoutedEventArgs e)
        {
            // Marks every DockPanel with the oblique-line brush and selects every ContentControl
            // through Selector.SetIsSelected, collecting their names. Other child types, such as a
            // bare RichTextBox, are neither marked nor listed. When GetPrintGrid returns null,
            // nothing happens.
            Grid g = GetPrintGrid();
            if (g != null)
            {
                // A fresh list replaces any earlier selection. AddLable_TransfEventClearCheck
                // later empties it and sets it back to null.
                checkAllList = new List<string>();
                foreach (UIElement item in g.Children)
                {
                    if (item is DockPanel)
                    {
                        DockPanel d = item as DockPanel;
                        if (d != null)
                        {
                            d.Background = GenerateRightObliqueLineBrush();
                            checkAllList.Add(d.Name);
                        }
                    }
                    else if (item is ContentControl)
                    {
                        ContentControl c = item as ContentControl;
                        if (c != null)
                        {
                            Selector.SetIsSelected(c, true);
                            checkAllList.Add(c.Name);
                        }
                    }
                }
                // The single-control selection is cleared so that only the select-all list
                // describes what is selected.
                checkControlName = "";
            }
        }

        private void MI_Picture_Click(object sender, RoutedEventArgs e)
        {
            // The selected tab item is cast directly, and nothing happens when no tab is open.
            TabControlWithClose.UCTabItemWithClose item = (TabControlWithClose.UCTabItemWithClose)tabControl_1.SelectedItem;
            if (item == null)
            {
            }
            else
            {
                // The edit flag is raised before the dialog opens, so a cancelled pick still
                // counts as an edit.
                Global.isEdit = true;
                //图像设置          
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.Title = "读取图像文件";
                openFileDialog.Filter = "图像文件（*.BMP;*.WMF;*.EMF;*.JPG;*.TIF;*.PNG）|*.BMP;*.WMF;*.EMF;*.JPG;*.TIF;*.PNG|位图(*.BMP)|*.BMP|图元文件(*.WMF;*.EMF)|*.WMF;*.EMF|JPEG(*.JPG)|*.JPG|TIFF(*.TIF)|*.TIF|PNG(*.PNG)|*.PNG";
                openFileDialog.FileName = string.Empty;
                openFileDialog.FilterIndex = 1;
                openFileDialog.RestoreDirectory = true;
                openFileDialog.DefaultExt = "BMP";//设置默认文件类型显示顺序
                System.Windows.Forms.DialogResult result = openFileDialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.Cancel)
                {
                    return;
                }
                string filePath = openFileDialog.FileName;//图片路径
                // The chosen path goes to SetInsertImage in "insert" mode. Only the Cancel result
                // returns early.
                SetInsertImage(filePath, "insert");
            }
        }

        private void MI_SetText_Click(object sender, RoutedEventArgs e)
        {
            btn_SetText_Click(sender, e);
        }

        #region 图标拖拽事件
        /// <summary>
        /// Hooks the drag and focus handlers onto every child of the print grid. Button, TextBox,
        /// RichTextBox and Border get the mouse handlers with handledEventsToo set to true, because
        /// these controls can mark left-button events handled themselves and would otherwise never
        /// reach the drag code. Only that group gets LostFocus. Each call adds another set of
        /// handlers, so calling it again on the same children makes each handler run once more per
        /// event.
        /// </summary>
        private void SetDrag()
        {
            Grid g = GetPrintGrid();
            foreach (UIElement item in g.Children)
            {
                if ((item is Button) || (item is TextBox) || (item is RichTextBox) || (item is Border))
                {
                    item.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(Element_MouseLeftButtonDown), true);
                    item.AddHandler(UIElement.MouseMoveEvent, new MouseEventHandler(Element_MouseMove), true);
                    item.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(Element_MouseLeftButtonUp), true);
                    item.GotFocus += new RoutedEventHandler(Element_GotFocus);
                    item.LostFocus += new RoutedEventHandler(Element_LostFocus);
                }
                else
                {
                    item.MouseMove += new MouseEventHandler(Element_MouseMove);
                    item.MouseLeftButtonDown += new MouseButtonEventHandler(Element_MouseLeftButtonDown);
                    item.MouseLeftButtonUp += new MouseButtonEventHandler(Element_MouseLeftButtonUp);
                    item.GotFocus += new RoutedEventHandler(Element_GotFocus);
                }
            }
        }

        /** 文本框失去焦点事件处理器 **/
        private void Element_LostFocus(object sender, RoutedEventArgs e)
        {
            // SetCurrentValue changes the thickness without replacing a binding or style on it.
            // Border.BorderThicknessProperty is the same property that Control shares as an owner,
            // so it applies to text boxes.
            UIElement box = sender as UIElement;
            if (box is TextBox || box is RichTextBox)
            {
                box.SetCurrentValue(Border.BorderThicknessProperty, new Thickness(1));
            }
        }

        /** 文本框获取焦点事件处理器 **/
        private void Element_GotFocus(object sender, RoutedEventArgs e)
        {
            // Gaining focus also sets a 1-pixel border, so focus does not change the outline. Tags
            // are then reset on all nested rich text boxes before the focused one is marked.
            UIElement box = sender as UIElement;
            if (box is TextBox || box is RichTextBox)
            {
                box.SetCurrentValue(Border.BorderThicknessProperty, new Thickness(1, 1, 1, 1));
                //选中焦点后修改对应对齐方式
                SetAlignmentTag();
                RichTextBox richtext = box as RichTextBox;
                if (richtext != null)
                {
                    // The focused box gets the int 1, while SetAlignmentTag writes the string "0".
                    // Code that reads Tag has to handle both types.
                    richtext.Tag = 1;
                }
            }
        }

        //纠正右侧设置属性下拉框选中为空问题
        private void SetAlignmentTag()
        {
            // Runs only when a tab is selected. The hard casts expect exactly the Grid, Grid,
            // ScrollViewer nesting that UC_NewLable_TransfEvent builds, and any other tree throws
            // InvalidCastException.
            TabControlWithClose.UCTabItemWithClose item = (TabControlWithClose.UCTabItemWithClose)tabControl_1.SelectedItem;
            if (item != null)
            {
                // The tab content is the UC_AddLable (Grid -> Grid -> ScrollViewer holding a grid),
                // as GetPrintGrid walks it. Only rich text boxes one grid level down are reset.
                ScrollViewer sv = (ScrollViewer)((Grid)((Grid)((UC_AddLable)item.Content).Content).Children[0]).Children[0];
                Grid g = (Grid)sv.Content;
                foreach (UIElement g_child in g.Children)
                {
                    if (g_child is Grid)
                    {
                        Grid g1 = (Grid)g_child;
                        foreach (UIElement g1_child in g1.Children)
                        {
                            if (g1_child is RichTextBox)
                            {
                                RichTextBox richTextBox = (RichTextBox)g1_child;
                                richTextBox.Tag = "0";
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While a drag is active, this adds the mouse offset since the last event to the element's
        /// margin. For example, with pos at (100,50), the mouse at (112,47) and Margin.Left at 30,
        /// left becomes 42 and top drops by 3. pos is updated at the end, so each move applies only
        /// its own increment.
        /// </summary>
        private void Element_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDragDropInEffect)
            {
                FrameworkElement element = sender as FrameworkElement;

                double left = e.GetPosition(this).X - pos.X + element.Margin.Left;
                double top = e.GetPosition(this).Y - pos.Y + element.Margin.Top;
                // The label width is the text before the first 'm' of the combo value, so "50mm"
                // gives 50. A value with no number in front would throw FormatException.
                double width = double.Parse(cb_lableWidth.SelectedValue.ToString().Split('m')[0]);
                DPI dpi = new DPI();
                double dx = dpi.GetMmToPx(width);
                // Horizontal labels keep a zero right margin and a negative bottom margin of
                // maxContrSize, and vertical labels swap these two. DockPanels get -5 on the zero
                // side.
                if (isHorizontal)
                {
                    double w = -maxContrSize;
                    element.Margin = new Thickness(left, top, 0, w);
                    if (element is DockPanel)
                    {
                        element.Margin = new Thickness(left, top, -5, w);
                    }
                    #region
                    // When the label length is fixed (length box enabled), both the right and
                    // bottom margins become -maxContrSize, overriding the values just set for the
                    // orientation.
                    if (this.LableLenth.IsEnabled)
                    {
                        double tM = -(tabControl_1.ActualWidth / 2);
                        element.Margin = new Thickness(left, top, -maxContrSize, -maxContrSize);
                    }
                    #endregion
                }
                else
                {
                    double w = -maxContrSize;
                    element.Margin = new Thickness(left, top, w, 0);
                    if (element is DockPanel)
                    {
                        element.Margin = new Thickness(left, top, w, -5);
                    }

                    #region
                    if (this.LableLenth.IsEnabled)
                    {
                        double tM = -(tabControl_1.ActualHeight / 2);
                        element.Margin = new Thickness(left, top, -maxContrSize, -maxContrSize);

                    }
                    #endregion
                }
                pos = e.GetPosition(this);
                // Any completed move step marks the document as edited.
                Global.isEdit = true;
            }
        }

        private void Element_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only single clicks start a drag, so a double-click (ClickCount 2) never moves the
            // element.
            if (e.ClickCount == 1)
            {
                FrameworkElement element = sender as FrameworkElement;
                // The starting margin is kept so that mouse-up can record the total move as one
                // undo delta.
                undoLeft = element.Margin.Left;
                undoTop = element.Margin.Top;
                isDragDropInEffect = true;
                pos = e.GetPosition(this);
                // Capturing the mouse keeps MouseMove and MouseLeftButtonUp coming to this element
                // even when the pointer leaves it. Mouse-up releases the capture.
                element.CaptureMouse();
                element.Cursor = Cursors.Hand;
            }
        }

        //判断移动后横纵坐标都不为0,对其放入回退
        private void Element_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ends a drag started by Element_MouseLeftButtonDown. It snaps barcode-like elements
            // to whole millimetres, records one undo entry for the net move and releases the
            // capture.
            if (isDragDropInEffect)
            {
                FrameworkElement element = sender as FrameworkElement;

                if (element != null)
                {
                    // Elements whose name contains "cc_bar" are snapped. The margin is converted
                    // from pixels to millimetres, rounded to 0 decimals and converted back. For
                    // example, 12.6 mm becomes 13 mm in pixels. The right and bottom margins stay
                    // as they are.
                    if (element.Name.Contains("cc_bar"))
                    {
                        DPI dpi = new DPI();
                        double left = Math.Round(dpi.GetPxToMm(element.Margin.Left), 0);
                        double top = Math.Round(dpi.GetPxToMm(element.Margin.Top), 0);
                        double left_px = dpi.GetMmToPx(left);
                        double top_px = dpi.GetMmToPx(top);
                        element.Margin = new Thickness(left_px, top_px, element.Margin.Right, element.Margin.Bottom);
                    }
                }
                // The undo entry stores the move relative to the mouse-down position, measured
                // after snapping. A drag that ends where it began adds nothing to CommandStack.
                if (element.Margin.Left - undoLeft != 0 || element.Margin.Top - undoTop != 0)
                {
                    CommandStack.AddUndo(element, CommandTypes.Move, element.Margin.Left - undoLeft, element.Margin.Top - undoTop);
                }
                isDragDropInEffect = false;
                element.ReleaseMouseCapture();
            }
        }
        #endregion

        #region 新建标签参数设置
        /// <summary>
        /// Only the first tab is removed, after the save prompt when there are edits. If Yes leaves
        /// Global.isEdit set, or the user picks Cancel, the method returns before anything is
        /// removed.
        /// </summary>
        private void btn_New_Click(object sender, RoutedEventArgs e)
        {
            if (tabControl_1.Items.Count > 0)
            {
                if (Global.isEdit == true)
                {
                    MessageBoxResult messageBoxResult = MessageBox.Show("是否对文件进行保存？", "提示", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    if (messageBoxResult == MessageBoxResult.Yes)
                    {
                        Item_TransfEvent(true);
                        // Nothing was saved (the dialog was cancelled): the label stays.
                        if (Global.isEdit)
                        {
                            return;
                        }
                    }
                    else if (messageBoxResult == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                    else if (messageBoxResult == MessageBoxResult.No)
                    {
                        Item_TransfEvent(false);
                    }
                }
                tabControl_1.Items.RemoveAt(0);
            }

            // The start page is sized to the window height minus 110 pixels.
            double height = this.ActualHeight - 110;
            NewLableModel model = new NewLableModel() { WHeight = height };
            UC_NewLable userControl = new UC_NewLable(model);
            // The previous start page is replaced, not left underneath with its buttons live.
            grid_newLabel.Children.Clear();
            // The start page reports its choice through TransfEvent to UC_NewLable_TransfEvent,
            // and LoadUc is called only after the control is in the tree and visible.
            userControl.TransfEvent += new UC_NewLable.TransfDelegate(UC_NewLable_TransfEvent);
            grid_newLabel.Children.Add(userControl);
            grid_newLabel.Visibility = Visibility.Visible;
            userControl.LoadUc();
            // Zoom is reset to slider step 3, and the label text is set directly rather than
            // looked up from sliderDic as GridP_MouseWheel does.
            this.slider.Value = 3;
            this.tb_slider.Text = "100%";
            GC.Collect();
        }

        //新建标签后打印图片设置
        private void UC_NewLable_TransfEvent(NewLableModel newLableModel)
        {
            // Handles the start-page result by CreateType. "0" only hides the page. "1" builds a
            // blank layout tab. "2" and "4" load a JSON layout from a URL or a local file.
            // Whatever the type, any non-null model then goes through SetPrinter and the printer
            // menu and index updates at the end.
            if (newLableModel != null)
            {
                if (newLableModel.CreateType == "0")
                {
                    grid_newLabel.Visibility = Visibility.Hidden;
                }
                else if (newLableModel.CreateType == "1")
                {
                    this.SetImportLayout();
                    // The default length is looked up in lableDic by the selected width string,
                    // and a width missing from the dictionary throws KeyNotFoundException.
                    this.LableLenth.Value = this.lableDic[this.cb_lableWidth.SelectedValue.ToString()];
                    TabControlWithClose.UCTabItemWithClose item = new TabControlWithClose.UCTabItemWithClose();
                    item.Header = "布局" + (tabControl_1.Items.Count + 1);
                    item.Margin = new Thickness(0, 0, 1, 0);
                    item.Height = 28;
                    item.TransfEvent += new TabControlWithClose.UCTabItemWithClose.TransfDelegate(Item_TransfEvent);
                    // The timestamp, down to 0.1 ms, is added to the element names. RegisterName
                    // throws ArgumentException when a name is already registered in the same name
                    // scope.
                    string time = DateTime.Now.ToString("yyyyMMddHHmmssffff");
                    UC_AddLable uc = new UC_AddLable() { Name = "addLable" + time, Margin = new Thickness(-3), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
                    item.Content = uc;

                    tabControl_1.Items.Add(item);
                    tabControl_1.SelectedItem = item;
                    tabControl_1.RegisterName(uc.Name, uc);
                    //添加容器
                    Grid parentGrid = uc.Content as Grid;
                    Grid grid = parentGrid.Children[0] as Grid;
                    ScrollViewer sv = grid.Children[0] as ScrollViewer;
                    Grid gridP = sv.Content as Grid;
                    // g is the grey backdrop behind the paper. Its preview clicks go to
                    // GridContent_PreviewMouseLeftButtonDown, and the wheel drives Ctrl+wheel
                    // zoom.
                    Grid g = new Grid() { Name = "printP" + time, Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#aaaab1")), HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
                    g.PreviewMouseLeftButtonDown += GridContent_PreviewMouseLeftButtonDown;
                    g.MouseWheel += new MouseWheelEventHandler(GridP_MouseWheel);
                    gridP.Children.Add(g);
                    gridP.RegisterName(g.Name, g);
                    //添加打印纸
                    #region
                    string str = cb_lableWidth.SelectedValue.ToString();
                    // The width in millimetres comes from the width combo and the length from
                    // LableLenth. Both are converted to pixels with the DPI helper.
                    double lableWidth = double.Parse(str.Split('m')[0]);
                    double lengthMm = double.Parse(this.LableLenth.Value.ToString());
                    DPI dpi = new DPI();
                    double lengthPx = dpi.GetMmToPx(lengthMm);
                    double widthPx = dpi.GetMmToPx(lableWidth);
                    // With thermal paper the blank and paper margins are zero, and the sizes come
                    // from the model instead. The length is taken from LableWidth plus 1 pixel and
                    // the width from LableHeigth. The left and centre panels are collapsed so the
                    // right panel spans all three columns.
                    if (newLableModel.SupportHeatSensitive == true)
                    {
                        // The background button is shown only when Global.projUrl contains "test".
                        if (Global.projUrl.Contains("test"))
                        {
                            btn_SetBackground.Visibility = Visibility.Visible;
                        }

                        this.PaperMargin = 0;
                        this.num_Blank.Value = 0;
                        this.dBlankPX = 0;

                        lengthPx = dpi.GetMmToPx(newLableModel.LableWidth) + 1;
                        widthPx = dpi.GetMmToPx(newLableModel.LableHeigth);

                        this.LableLenth.IsEnabled = true;
                        cb_FixedLength.IsChecked = true;

                        cb_FontSize.SelectedItem = "22";
                        g_Left.Visibility = Visibility.Collapsed;
                        g_Center.Visibility = Visibility.Collapsed;
                        Grid.SetColumnSpan(g_Right, 3);
                        Grid.SetColumn(g_Right, 0);
                    }
                    else
                    {
                        btn_SetBackground.Visibility = Visibility.Collapsed;
                        float px = dpi.Dpi_x;
                        this.num_Blank.Value = 2;
                        // The 2 mm blank margin is converted with the horizontal DPI. At 96 dpi
                        // that gives 2 × 96 / 25.4 ≈ 7.56 pixels.
                        this.dBlankPX = (this.num_Blank.Value.Value * px) / 25.4;
                        string lableWidthStr = cb_lableWidth.SelectedValue.ToString();
                        PaperMarginsHelper paperMarginsHelper = new PaperMarginsHelper();
                        // The paper margin depends on the width string and dotPitchMm. The left
                        // and centre panels come back, and the right panel returns to its single
                        // column.
                        this.PaperMargin = paperMarginsHelper.GetPaperMargin(lableWidthStr, dotPitchMm);
                        g_Left.Visibility = Visibility.Visible;
                        g_Center.Visibility = Visibility.Visible;
                        Grid.SetColumnSpan(g_Right, 1);
                        Grid.SetColumn(g_Right, 2);
                    }
                    double maxSizePx = dpi.GetMmToPx(1000);//添加最大高宽
                    // The paper tree is g (backdrop), then g1 (white sheet offset 70 pixels),
                    // which holds the dashed border rectangle and g2 (printable area inside the
                    // margins). g2 holds g3, the design grid where elements are placed. Each is
                    // registered by name in its parent.
                    Grid g1 = new Grid() { Name = "printPreview" + time, Background = Brushes.White, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(70, 70, 0, 0) };
                    g.Children.Add(g1);
                    g.RegisterName(g1.Name, g1);
                    Rectangle border = new Rectangle()
                    {
                        Name = "rec_" + time,
                        Margin = new Thickness(dBlankPX - 1, PaperMargin - 1, dBlankPX - 1, PaperMargin - 1),
                        Stroke = Brushes.Gray,
                        StrokeThickness = 1,
                        StrokeDashArray = new DoubleCollection() { 2 },
                        Width = double.NaN,
                        Height = double.NaN,
                    };
                    g1.Children.Add(border);
                    g1.RegisterName(border.Name, border);
                    // This checks the global printer's thermal flag, not the model's
                    // SupportHeatSensitive. Thermal printers hide the dashed border and force
                    // horizontal layout.
                    if (Global.printerInfoModel.supportHeatSensitive)
                    {
                        border.Visibility = Visibility.Hidden;
                        isHorizontal = true;
                    }
                    else
                    {
                        border.Visibility = Visibility.Visible;
                    }

                    Grid g2 = new Grid()
                    {
                        Name = "gridRec_" + time,
                        Margin = new Thickness(dBlankPX, PaperMargin, dBlankPX, PaperMargin),
                        Background = Brushes.White,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        VerticalAlignment = VerticalAlignment.Top
                    };
                    g1.Children.Add(g2);
                    g1.RegisterName(g2.Name, g2);
                    string gName = "grid_" + DateTime.Now.ToString("yyyyMMddHHmmss");
                    Grid g3 = new Grid() { Name = gName, Background = Brushes.White, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
                    g3.SnapsToDevicePixels = true;
                    // g3 gets the grid click, size-change handlers and the ContextMenuGrid
                    // resource as its right-click menu.
                    g3.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(Grid_PreviewMouseLeftButtonDown);
                    g3.SizeChanged += new SizeChangedEventHandler(Grid_SizeChanged);
                    g3.ContextMenu = (ContextMenu)this.FindResource("ContextMenuGrid");//右键菜单
                    g2.Children.Add(g3);
                    g2.RegisterName(g3.Name, g3);
                    // Vertical layout fixes the width to the paper width minus both paper margins
                    // and lets the height grow from lengthPx up to 1000 mm. For example, a 50 mm
                    // width is about 189 pixels at 96 dpi, so a 5 pixel margin gives g3 a width of
                    // 179 and the border 181. This branch also moves PaperMargin to the left and
                    // right and dBlankPX to the top and bottom.
                    if (!isHorizontal)
                    {
                        g3.Width = widthPx - (PaperMargin * 2);
                        g3.Height = double.NaN;
                        g3.MinHeight = lengthPx;
                        g3.MaxHeight = maxSizePx;
                        border.Margin = new Thickness(PaperMargin - 1, dBlankPX - 1, PaperMargin - 1, dBlankPX - 1);
                        border.Width = widthPx - (PaperMargin * 2) + 2;
                        border.Height = double.NaN;
                        border.MaxHeight = maxSizePx;
                        g2.Margin = new Thickness(PaperMargin, dBlankPX, PaperMargin, dBlankPX);
                        g2.Width = widthPx - (PaperMargin * 2);
                        g2.Height = double.NaN;
                        g2.MaxHeight = maxSizePx;
                        g1.Width = widthPx;
                        g1.Height = double.NaN;
                        // The font scale is the label length in pixels divided by eight times the
                        // printer paper width; only thermal paper has a paper width, tape keeps 1.
                        FontSizeScale = Global.printerInfoModel.supportHeatSensitive ? lengthPx / (Global.printerInfoModel.PaperWidth * 8.0) : 1;
                    }
                    else
                    {
                        // Horizontal layout swaps the axes: the height is fixed from the width and
                        // the width grows from lengthPx. The margins keep their initial layout,
                        // with dBlankPX on the left and right and PaperMargin on the top and
                        // bottom.
                        g3.Height = widthPx - (PaperMargin * 2);
                        g3.Width = double.NaN;
                        g3.MinWidth = lengthPx;
                        g3.MaxWidth = maxSizePx;
                        border.Height = widthPx - (PaperMargin * 2) + 2;
                        border.Width = double.NaN;
                        border.MaxWidth = maxSizePx;
                        g2.Height = widthPx - (PaperMargin * 2);
                        g2.Width = double.NaN;
                        g2.MaxWidth = maxSizePx;
                        g1.Height = widthPx;
                        g1.Width = double.NaN;
                        FontSizeScale = Global.printerInfoModel.supportHeatSensitive ? lengthPx / (Global.printerInfoModel.PaperWidth * 8.0) : 1;
                    }
                    #endregion
                    grid_newLabel.Visibility = Visibility.Hidden;
                }
                else if (newLableModel.CreateType == "2" || newLableModel.CreateType == "4")
                {
                    try
                    {
                        string url = newLableModel.FilePath;//URL
                        // A path whose last five characters are exactly ".json" (case-sensitive)
                        // is downloaded. Anything else is read as a local file. A path shorter
                        // than five characters throws ArgumentOutOfRangeException, which is shown
                        // and logged below.
                        if (url.Substring(url.Length - 5, 5).Equals(".json"))
                        {
                            string fileName = "123.json";
                            if (!string.IsNullOrWhiteSpace(newLableModel.lableName))
                            {
                                fileName = newLableModel.lableName;
                            }
                            // The download goes to the Template folder under the application base
                            // directory, named after lableName or a default. It is read back as
                            // UTF-8 and deleted after the layout is applied.
                            string json = AppDomain.CurrentDomain.BaseDirectory + "Template\\" + fileName;
                            DownloadWebJsonFile(url, json);
                            string stm = File.ReadAllText(json, Encoding.UTF8);
                            if (!string.IsNullOrEmpty(stm))
                            {
                                this.SetJsonToControl(stm, "");
                            }
                            // If SetJsonToControl throws, this delete is skipped and the
                            // downloaded file stays in the folder.
                            File.Delete(json);
                        }
                        else
                        {
                            // A local file is read as bytes, turned into Base64 and passed to
                            // helper.Decode to get the JSON text.
                            StringAndBinaryHelper helper = new StringAndBinaryHelper();
                            byte[] b = helper.File2Bytes(url);
                            string Base64Code = Convert.ToBase64String(b);
                            //解码字符串
                            string jsonStr = helper.Decode(Base64Code);

                            GC.Collect();
                            if (!string.IsNullOrEmpty(jsonStr))
                            {
                                // Only type "2" passes the file path on to SetJsonToControl, and
                                // type "4" passes an empty string.
                                if (newLableModel.CreateType == "4")
                                {
                                    this.SetJsonToControl(jsonStr, "");
                                }
                                else
                                {
                                    this.SetJsonToControl(jsonStr, url);
                                }

                                GC.Collect();
                            }
                        }
                        // The start page is hidden and the import panel reset only when loading
                        // succeeds. On an error the message is shown, logged, and the start page
                        // stays visible.
                        grid_newLabel.Visibility = Visibility.Hidden;
                        this.SetImportLayout();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        string msgEx = ExceptionClass.GetExceptionMsg(ex, "数据异常" + "\r\n");
                        ExceptionClass.WriteException(msgEx);
                    }
                }
                // This also runs for CreateType "0" and after a failed load. The printer-setup
                // menu is hidden for thermal printers.
                this.SetPrinter();
                if (Global.printerInfoModel.supportHeatSensitive)
                {
                    this.MI_PrintSet.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.MI_PrintSet.Visibility = Visibility.Visible;
                }
                this.cb_LocalPrint.SelectedIndex = Global.printerInfoModel.checkPrinterIndex;
                GC.Collect();
            }
        }

        private void SetImportLayout()
        {
            // Drops the imported data table, dataset and dictionary and sets each field to null.
            // The context menu is cleared only when an import dictionary existed. The table panel
            // and splitter are then collapsed, and the layout root spans all three rows.
            if (dtSource != null)
            {
                dtSource.Clear();
                dtSource = null;
            }
            if (dsSource != null)
            {
                dsSource.Tables.Clear();
                dsSource = null;
            }
            if (this.importDic != null)
            {
                this.importDic.Clear();
                this.importDic = null;
                this.ClearContextMenu();
            }
            Grid.SetRowSpan(this.LayoutRoot, 3);
            this.grid_Table.Visibility = Visibility.Collapsed;
            this.gs_2.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 添加标签或者文本右键拖出 
        /// 未选中全标签控件和绘制标识
        /// 关闭右键菜单
        /// </summary>
        private void AddLable_TransfEventClearCheck()
        {
            // Undoes the select-all marking. Every child is deselected, rich text boxes go back to
            // a 1-pixel border, and DockPanels and a rich text box as their first child lose their
            // hatch background. checkRichTextBoxName survives only when the grid holds a
            // "cc_table" control and the name contains "tab".
            Grid g = this.GetPrintGrid();
            if (g != null)
            {
                #region 取消全选
                bool isAllTable = false;
                foreach (UIElement item in g.Children)
                {
                    if (item != null)
                    {
                        Selector.SetIsSelected(item, false);
                        if (item is RichTextBox)
                        {
                            RichTextBox richTextBox = item as RichTextBox;
                            richTextBox.BorderThickness = new Thickness(1);
                        }
                        else if (item is DockPanel)
                        {
                            DockPanel d = item as DockPanel;
                            if (d != null)
                            {
                                RichTextBox richTextBox = d.Children[0] as RichTextBox;
                                if (richTextBox != null)
                                {
                                    richTextBox.Background = Brushes.Transparent;
                                }
                                d.Background = Brushes.Transparent;
                            }
                        }
                        else if (item is ContentControl)
                        {
                            ContentControl c = item as ContentControl;
                            if (c.Name.Contains("cc_table") && checkRichTextBoxName != null && checkRichTextBoxName.Contains("tab"))
                            {
                                isAllTable = true;
                            }
                        }
                    }
                }
                if (isAllTable == false)
                {
                    checkRichTextBoxName = "";
                }
                #endregion
                checkControlName = "";
                // Setting the list to null, not just emptying it, matches what MI_CheckAll_Click
                // expects, since it always creates a new list.
                if (checkAllList != null)
                {
                    checkAllList.Clear();
                    checkAllList = null;
                }
            }
        }

        /// <summary>
        /// ctrl+滚轮缩放操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridP_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Zooms only while either Ctrl key is held. A slider value outside 0 to 7 ignores the
            // wheel.
            if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl)) //判断Ctrl键
            {
                return;
            }
            if (slider.Value < 0 || slider.Value > 7)
            {
                return;
            }
            else
            {
                if (e.Delta == 0) return;
                // Delta is an int, so this integer division gives exactly +1 or -1. For example,
                // Delta -120 steps from 3 to 2.
                double zoom = e.Delta / Math.Abs(e.Delta);
                slider.Value = slider.Value + zoom;
                // The slider value is read back after assignment so that any clamping by the
                // Slider is used as the sliderDic key.
                zoom = slider.Value;
                double zoomScale = sliderDic[Convert.ToInt32(zoom)];
                this.slider.Value = zoom;
                if (this.sliderDic != null)
                {
                    // The label shows the scale as a percentage, so a sliderDic value of 1.5
                    // displays as "150%".
                    string tb_text = sliderDic[Convert.ToInt32(zoom)] * 100 + "%";
                    this.tb_slider.Text = tb_text;
                }
                ScaleTransform scale = new ScaleTransform();
                scale.ScaleX = zoomScale;
                scale.ScaleY = zoomScale;
                this.SetPanelZoom(scale);

            }
        }
        /// <summary>
        /// Downloads the URL with the default credentials for both the proxy and the server, a
        /// no-cache policy and a random query suffix, then writes the text to filePath.
        /// StreamWriter writes UTF-8 by default, which matches the UTF-8 read in the caller. Only
        /// WebException is caught here.
        /// </summary>
        private void DownloadWebJsonFile(string url, string filePath)
        {
            try
            {
                using (WebClient web = new WebClient())
                {
                    web.Proxy.Credentials = CredentialCache.DefaultCredentials;
                    web.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                    web.Credentials = CredentialCache.DefaultCredentials;
                    string randomUrl = GetRandomUri(url, "?");
                    byte[] datas = web.DownloadData(randomUrl);
                    string data = Encoding.UTF8.GetString(datas);
                    //写入文件
                    using (StreamWriter sw = new StreamWriter(filePath))
                    {
                        sw.Write(data);
                        sw.Dispose();
                        sw.Close();
                    }
                }
            }
            catch (WebException ex)
            {
                string msgEx = ExceptionClass.GetExceptionMsg(ex, "数据异常" + "\r\n");
                ExceptionClass.WriteException(msgEx);
                // The caller reads the file next, so the failure goes on to it rather than a
                // file that was never written.
                throw;
            }
        }

        /// <summary>
        /// 随机参数
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="ch"></param>
        /// <returns></returns>
        public string GetRandomUri(string uri, string ch)
        {
            // The suffix is three random digits from 000 to 999, so "a.json" with "?" becomes
            // "a.json?random=407".
            Random r = new Random();
            string ran = r.Next(10).ToString() + r.Next(10).ToString() + r.Next(10).ToString();
            return uri + ch + "random=" + ran;
        }

        /// <summary>
        /// Grid右键菜单是否可使用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Before the grid menu opens, only items whose header contains the paste word are
            // enabled, and only when the clipboard holds text or a file list. Every other item is
            // disabled.
            bool canPaste = false;
            ContextMenu c = (ContextMenu)FindResource("ContextMenu");
            //3. 从剪切板上获取数据
            try
            {
                // Clipboard access can throw, for example when another process holds the
                // clipboard. Any exception is swallowed and canPaste stays false.
                IDataObject ido = Clipboard.GetDataObject();
                if (ido.GetDataPresent(DataFormats.Text))
                {
                    // Presence is tested with Text but read as UnicodeText. A null read leaves
                    // pasting disabled.
                    string clipText = (String)ido.GetData(DataFormats.UnicodeText);
                    if (clipText != null)
                    {
                        canPaste = true;
                    }
                }
                else
                {
                    if (ido.GetDataPresent(DataFormats.FileDrop))
                    {
                        string firstFile = ((Array)ido.GetData(DataFormats.FileDrop)).GetValue(0).ToString();
                        canPaste = true;
                    }
                }
            }
            catch (Exception)
            {

            }
            foreach (MenuItem item in c.Items)
            {
                if (canPaste && item.Header.ToString().Contains("粘贴"))
                {
                    item.IsEnabled = true;
                }
                else
                    item.IsEnabled = false;
            }
        }

        /// <summary>
        /// 右侧菜单属性全部可使用
        /// </summary>
        private void SetContextMenuIsEnable()
        {
            // Re-enables every item of the ContextMenu resource, undoing the disabling done in
            // Grid_MouseRightButtonDown.
            ContextMenu c = (ContextMenu)FindResource("ContextMenu");
            if (c != null)
            {
                foreach (MenuItem item in c.Items)
                {
                    item.IsEnabled = true;
                }
            }
        }

        #endregion
    }
}

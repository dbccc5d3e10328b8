/*
 * Drives the data side of the label designer and its undo. A DataTable is bound to dataGrid1 as an
 * all-string copy, and selecting a row pushes that row's values into the rich text boxes, barcode
 * images and QR images on the print grid that importDic maps to each column. Deleting rows removes
 * them from both dtSource and the grid copy, and SetLableOrient sizes the label's nested grids to
 * the chosen width in either orientation. Undo pops a CommandInfo from CommandStack, reverses the
 * move, resize, rotation, add, delete or edit it describes, and pushes a matching redo entry. The
 * JSON text from GetControlSaveJson can also be saved to a file named after the selected tab.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Xml;
using System.Drawing.Imaging;
using System.Windows.Threading;
using QUINModel;
using System.Data;
using System.Windows.Xps.Packaging;
using System.Windows.Xps;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Windows.Markup;
using System.Windows.Interop;

namespace RenviRo
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Runs whenever the grid selection changes, for example when SetDataGridBinding selects
        /// the first row. It reads values from the field dtSource by the grid's row index, so it
        /// relies on the grid showing dtSource's rows in the same order, which GetStringTable and
        /// dg_delete_Click keep.
        /// </summary>
        private void dataGrid1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The flag and index are set before the early return, so after a cleared selection
            // dgSelectIndex holds -1.
            isDataGrid = true;
            dgSelectIndex = dataGrid1.SelectedIndex;
            // SelectedIndex is -1 when nothing is selected, for instance once ItemsSource has been
            // set to null; there is no row to show then.
            if (dgSelectIndex < 0)
            {
                return;
            }
            SetRowBtnEnabled(dgSelectIndex);
            if (dtSource != null)
            {
                // Shows a 1-based position: index 2 in a 10-row table gives "3/10".
                tb_Row.Text = (dgSelectIndex + 1) + "/" + dtSource.Rows.Count;
                var prtGrid = GetPrintGrid();
                if (prtGrid != null)
                {
                    try
                    {
                        // Each column of the selected row is handled on its own, and its value is
                        // taken as text, so a DBNull cell becomes an empty string.
                        for (int i = 0; i < dtSource.Columns.Count; i++)
                        {
                            string txt = dtSource.Rows[dgSelectIndex][i].ToString();
                            string colName = dtSource.Columns[i].ColumnName;
                            // importDic maps control names (keys) to column names (values). One
                            // column can feed several controls, so every key whose value is this
                            // column is collected. With no mapping at all, nothing on the label
                            // changes.
                            if (importDic != null && importDic.Count > 0)
                            {
                                List<string> nameList = importDic.Where(q => q.Value == colName).Select(q => q.Key).ToList();
                                if (nameList != null)
                                {
                                    foreach (var controlName in nameList)
                                    {                                        
                                        RichTextBox rtb=null;
                                        Image image =null;
                                        if (!string.IsNullOrEmpty(controlName))
                                        {                                            
                                            // The kind of control is chosen from its name: a name
                                            // containing "rtb" or "tabMainGrid" is looked up as a
                                            // RichTextBox, one containing "bar" or "qr" as an
                                            // Image. The RichTextBox test comes first, so a name
                                            // holding both "rtb" and "qr" is treated as text. A
                                            // name matching neither leaves both null and is
                                            // skipped.
                                            if (controlName.Contains("rtb") || controlName.Contains("tabMainGrid"))
                                            {                                                
                                                // FindName resolves the name through the name scope
                                                // reached from prtGrid, so a control whose name was
                                                // never registered is not found and the value is
                                                // skipped.
                                                rtb = prtGrid.FindName(controlName) as RichTextBox;                                               
                                            }else if( controlName.Contains("bar") || controlName.Contains("qr"))
                                            {                                                
                                                image = prtGrid.FindName(controlName) as Image;                                               
                                            }
                                        }
                                        else
                                        {                                            
                                            // An empty key falls back to a RichTextBox named
                                            // exactly like the column.
                                            rtb = prtGrid.FindName(colName) as RichTextBox;                                            
                                        }
                                        if (rtb != null)
                                        {
                                            // The control's own Name is passed on; UpdateControl
                                            // uses it to tell barcode images from QR images.
                                            UpdateControl(rtb, rtb.Name, colName, txt);
                                        }
                                        if (image != null)
                                        {                                            
                                            UpdateControl(image, image.Name, colName, txt);
                                        }

                                    }
                                }

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while filling controls is written to the exception log instead
                        // of interrupting the selection; controls filled before the failing column
                        // keep their new values.
                        string msg = ExceptionClass.GetExceptionMsg(ex, "数据异常\r\n");
                        ExceptionClass.WriteException(msg);
                    }
                }                
            }
        }
        /// <summary>
        /// Binds a table to dataGrid1 and shows the table area, or clears the grid when the table
        /// is null or has no rows. The parameter hides the field of the same name.
        /// </summary>
        private void SetDataGridBinding(DataTable dtSource)
        {
            if (dtSource != null && dtSource.Rows.Count > 0)
            {
                System.Windows.Controls.Grid.SetRowSpan(this.LayoutRoot, 1);
                // Only a table with rows reveals grid_Table and gs_2; the empty case below does
                // not hide them again.
                this.grid_Table.Visibility = System.Windows.Visibility.Visible;
                this.gs_2.Visibility = System.Windows.Visibility.Visible;
                // Old columns and source are cleared first so AutoGenerateColumns builds the
                // columns afresh from the new table's schema.
                dataGrid1.Columns.Clear();
                dataGrid1.ItemsSource = null;
                // The grid shows a string-typed copy, so the table passed in keeps its own column
                // types.
                DataTable dt = GetStringTable(dtSource);
                dataGrid1.ItemsSource = dt.DefaultView;

                dataGrid1.AutoGenerateColumns = true;
                dataGrid1.CanUserSortColumns = false;
                dataGrid1.ColumnHeaderHeight = 30;
                dataGrid1.CanUserReorderColumns = false;
                dataGrid1.CanUserAddRows = false;
                dataGrid1.CanUserDeleteRows = false;
                dataGrid1.SelectionUnit = DataGridSelectionUnit.FullRow;
                dataGrid1.RowHeaderWidth = 20;
                dataGrid1.MinColumnWidth = 85;

                // Selecting row 0 raises SelectionChanged, which fills the label from the first
                // row and updates tb_Row.
                dataGrid1.SelectedIndex = 0;
                dataGrid1.Focus();

                if (dsSource == null)
                {
                    dataGridMenu1.Visibility = Visibility.Visible;
                }
                else
                {
                    dataGridMenu1.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // A null or empty table only clears the grid; the table area and the menu stay as
                // they were.
                dataGrid1.Columns.Clear();
                dataGrid1.ItemsSource = null;
            }
        }
        /// <summary>
        /// Builds a table with the same column names but every column typed string, then adds each
        /// row's values in order. Rows.Add converts each value to the string column, so numbers and
        /// dates show as text and row i of the result matches row i of the input. The input must
        /// not be null; a table with no rows gives a table with columns but no rows.
        /// </summary>
        private DataTable GetStringTable(DataTable dtSource)
        {
            DataTable dtNew = new DataTable();

            for (int i = 0; i < dtSource.Columns.Count; i++)
            {
                dtNew.Columns.Add(dtSource.Columns[i].ColumnName, System.Type.GetType("System.String"));
            }
            DataTable dtCopy = dtSource.Copy();
            for (int i = 0; i < dtCopy.Rows.Count; i++)
            {
                DataRow dr = dtCopy.Rows[i];
                dtNew.Rows.Add(dr.ItemArray);

            }
            return dtNew;
        }
        /// <summary>
        /// 删除记录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dg_delete_Click(object sender, RoutedEventArgs e)
        {

            // The loop goes from the last selected item to the first, so removing an item never
            // shifts the positions still to be visited.
            for (int i = dataGrid1.SelectedItems.Count - 1; i >= 0; i--)
            {
                // The grid's copy holds the rows in dtSource's order, so each selected row and
                // its own DataRow in dtSource are removed together and the two stay in step.
                if (dataGrid1.SelectedItems != null && dataGrid1.SelectedItems.Count > 0)
                {
                    DataRowView rowView = dataGrid1.SelectedItems[i] as DataRowView;
                    // The index must be taken before rowView.Delete: the grid copy's rows were
                    // added and never accepted, so Delete removes the row from that table at once
                    // and IndexOf would no longer find it.
                    dtSource.Rows.RemoveAt(rowView.Row.Table.Rows.IndexOf(rowView.Row));
                    rowView.Delete();
                }
            }
            // The counter resets to the first row: deleting 2 of 5 rows shows "1/3", and the first
            // remaining row is selected.
            tb_Row.Text = "1" + "/" + dtSource.Rows.Count;
            dataGrid1.SelectedIndex = 0;
        }

        private void gridDelete_Click(object sender, EventArgs e)
        {
            // Only shows a fixed message box.
            System.Windows.MessageBox.Show("ssss");
        }
        /// <summary>
        /// Adds an "操作" template column at most 50 wide whose cells each show a 30 by 30 button
        /// with a 20 by 20 image. The button markup is parsed twice: once by XamlReader.Load into
        /// button1, which gets the Click handler, and once wrapped in a DataTemplate for the cells.
        /// </summary>
        public void createbutton()
        {
            // The root declares the WPF presentation namespace because XamlReader needs it to
            // resolve Button, StackPanel and Image.
            string XamlButton = @"<Button xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' HorizontalAlignment='Center' Margin='0,0,0,0' VerticalAlignment='Center' Width='30' Height='30'>
                                <StackPanel Height='30' Width='30'>
                                    <Image Margin='5,5,5,5' Height='20' Width='20' Source='Image/close.png' HorizontalAlignment='Left'/>
                                </StackPanel></Button>";
            StringReader stringReader = new StringReader(XamlButton);
            XmlReader xmlReader = XmlReader.Create(stringReader);
            Button button1 = (Button)XamlReader.Load(xmlReader);
            // 添加事件
            button1.Click += new System.Windows.RoutedEventHandler(button1_Click);
            DataGridTemplateColumn dcc = new DataGridTemplateColumn();
            dcc.Header = "操作";
            // Wrapping the markup in a DataTemplate lets the grid build a fresh button for each
            // row, since one element instance can sit in only one place in the visual tree.
            String strXaml = @"<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>" + XamlButton + "</DataTemplate>";
            DataTemplate dt = XamlReader.Parse(strXaml) as DataTemplate;
            dcc.CellTemplate = dt;
            dcc.MaxWidth = 50;
            dataGrid1.Columns.Add(dcc);
        }

        private void button1_Click(Object sender, RoutedEventArgs e)
        {
            // Only shows a fixed message box.
            System.Windows.MessageBox.Show("Dynamic Button Loaded From XAML String");
        }
        /// <summary>
        /// Writes one data value into a label control. For a RichTextBox the text replaces the
        /// whole document while whole-text bold, italic and underline are carried over; for an
        /// Image a new barcode or QR picture is generated from the text at the holder's current
        /// size and rotation. Null and other element types are ignored.
        /// </summary>
        private void UpdateControl(UIElement uIElement, string controlName, string colName, string text)
        {
            if (uIElement != null)
            {
                if (uIElement is RichTextBox)
                {
                    RichTextBox selectRtb = uIElement as RichTextBox;
                    if (selectRtb != null)
                    {
                        // SelectAll makes the following GetPropertyValue calls report formatting
                        // across all of the text; mixed formatting comes back as UnsetValue and is
                        // not carried over.
                        selectRtb.SelectAll();
                        var fontWeight = selectRtb.Selection.GetPropertyValue(Control.FontWeightProperty); if (fontWeight != System.Windows.DependencyProperty.UnsetValue
                                       && System.Windows.FontWeights.Bold == (System.Windows.FontWeight)fontWeight)
                        {
                            // Bold and italic are moved onto the RichTextBox itself because the
                            // new FlowDocument built below inherits them from the control, while
                            // the old inline formatting is dropped with the old document.
                            selectRtb.FontWeight = System.Windows.FontWeights.Bold;
                        }
                        var italicstate = selectRtb.Selection.GetPropertyValue(Control.FontStyleProperty);
                        if (italicstate != System.Windows.DependencyProperty.UnsetValue && (System.Windows.FontStyle)italicstate == System.Windows.FontStyles.Italic)
                        {
                            selectRtb.FontStyle = System.Windows.FontStyles.Italic;
                        }
                        // Text decorations are not inherited from the control, so underline is
                        // only remembered here and applied again to the new text after the
                        // document is replaced.
                        bool isUnderLine = false;
                        if (selectRtb.Selection.GetPropertyValue(Inline.TextDecorationsProperty) == TextDecorations.Underline)
                        {
                            isUnderLine = true;
                        }
                        // Each "<br/>" in the data becomes a CR LF pair, all inside a single Run
                        // and Paragraph.
                        selectRtb.Document = new FlowDocument(new Paragraph(new Run(text.Replace("<br/>", "\r\n"))));
                        if (isUnderLine)
                        {
                            // Selecting all again covers the new run, so the underline spans the
                            // whole replacement text.
                            selectRtb.SelectAll();
                            selectRtb.Selection.ApplyPropertyValue(TextBlock.TextDecorationsProperty, TextDecorations.Underline);
                        }
                    }
                }
                else if (uIElement is Image)
                {
                    Image image = uIElement as Image;
                    if (image != null)
                    {
                        // The rotation comes from the LayoutTransform where each kind keeps it:
                        // a QR code on the image, a barcode on its gridBar Grid. Without a
                        // RotateTransform it stays 0.
                        double rotate = 0;
                        ContentControl imageContentControl = image.Parent as ContentControl;
                        RotateTransform rotateTransform = (controlName.Contains("bar") ? ((FrameworkElement)image.Parent).LayoutTransform : image.LayoutTransform) as RotateTransform;
                        if (rotateTransform != null)
                        {
                            rotate = rotateTransform.Angle;
                        }
                        if (controlName.Contains("bar"))
                        {
                            // A barcode image sits in a Grid inside a ContentControl whose Tag
                            // holds the BarCodeModel. Its settings are copied into the new model;
                            // when the Tag holds none, the defaults are type 0, width 0, text
                            // shown, alignment "0" and an empty start code.
                            Grid BarCodeGrid = image.Parent as Grid;
                            ContentControl parent = BarCodeGrid.Parent as ContentControl;
                            BarCodeModel bcm = parent.Tag as BarCodeModel;
                            // The new model carries the data text, the column name and the old
                            // image's name, with position 0,0 and the holder's actual width and
                            // height, and SetImportBarCode then draws it.
                            BarCodeModel bcmNew = new BarCodeModel()
                            {
                                BarType = (bcm != null ? bcm.BarType : 0),
                                BarWidth = (bcm != null ? bcm.BarWidth : 0),
                                Content = text,
                                isColName = false,
                                colName = colName,
                                IsAgain = true,
                                PreImageName = controlName,
                                left = 0,
                                top = 0,
                                Wlength = parent.ActualWidth,
                                Elength = parent.ActualHeight,
                                DisplayText = (bcm != null ? bcm.DisplayText : true),
                                textAlign = (bcm != null ? bcm.textAlign : "0"),
                                StarCode = (bcm != null ? bcm.StarCode : ""),
                                Rotate = rotate
                            };
                            SetImportBarCode(bcmNew);
                        }
                        else if (controlName.Contains("qr"))
                        {
                            // A QR image's direct parent is its ContentControl, whose actual size
                            // is passed so the new code fills the same box with the same rotation.
                            SetQRCode(text, "0", "0", rotate, false, colName, true, controlName, 0, 0,imageContentControl.ActualWidth,imageContentControl.ActualHeight);
                        }
                    }
                }

            }
        }
        private void btn_SaveJson_Click(object sender, RoutedEventArgs e)
        {
            // Returns early when no tab is selected; SaveJson checks this again itself.
            TabControlWithClose.UCTabItemWithClose tab = (TabControlWithClose.UCTabItemWithClose)tabControl_1.SelectedItem;
            if (tab == null)
            {
                return;
            }
            SaveJson();
        }
        /// <summary>
        /// Asks for a file name, defaulting to the selected tab's header and the Desktop folder,
        /// and writes the JSON text from GetControlSaveJson there. Cancelling the dialog writes
        /// nothing.
        /// </summary>
        private void SaveJson()
        {
            var tab = (TabControlWithClose.UCTabItemWithClose)tabControl_1.SelectedItem;
            string name = "";
            if (tab != null)
            {
                name = tab.Header.ToString();
            }
            else
            {
                return;
            }
            // The JSON is built before the dialog opens, so it reflects the label at the moment
            // the save was requested.
            string str = GetControlSaveJson();
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = name;
            saveFileDialog.DefaultExt = ".json";
            saveFileDialog.Filter = "RenviRo File (.json)|*.json";
            //桌面路径   
            string s = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            saveFileDialog.InitialDirectory = s;
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    // FileMode.Create creates the file, or empties an existing one, before
                    // anything is written.
                    FileStream file = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.ReadWrite);
                    file.Close();
                    // The text is parsed into a JObject and serialized again, so the file gets
                    // Newtonsoft's compact, unindented form. Text that is not a JSON object makes
                    // the cast throw and ends in the catch, where it is only logged.
                    JObject jsonObject = (JObject)JsonConvert.DeserializeObject(str);
                    File.WriteAllText(saveFileDialog.FileName, JsonConvert.SerializeObject(jsonObject));
                    System.Windows.MessageBox.Show("文件保存成功");
                }
                catch (Exception ex)
                {
                    string msg = ExceptionClass.GetExceptionMsg(ex, "数据异常\r\n");
                    ExceptionClass.WriteException(msg);
                }

            }
        }
        private void dataGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Looks for the grid's inner ScrollViewer in the visual tree and scrolls it to the
            // top; before the grid's template is applied there is no ScrollViewer and nothing
            // happens.
            ScrollViewer svDataGrid = GetVisualChild<ScrollViewer>(dataGrid1);
            if (svDataGrid != null)
            {
                svDataGrid.ScrollToTop();
            }
        }
        private void GridView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            //保存偏移更改量  控制滚动条只在翻页的时候变化；不加此代码滚动条会随着鼠标位置上下变化
            offsetValue = e.VerticalOffset;
            DataGridAutomationPeer dataGridAutomationPeer = new DataGridAutomationPeer(dataGrid1);        //获取dataGridAutomationPeer
            ScrollViewerAutomationPeer svAutomation = dataGridAutomationPeer.GetPattern(PatternInterface.Scroll) as ScrollViewerAutomationPeer;
            // The Scroll pattern's owner is the ScrollViewer hosting the grid's rows; its offset
            // is set back to the value just reported.
            ScrollViewer scrollHost = svAutomation.Owner as ScrollViewer;

            scrollHost.ScrollToVerticalOffset(offsetValue);//重新定义滚动条的位置
        }
        /// <summary>
        /// Sizes the label's three nested grids and its background rectangle to the width chosen in
        /// cb_lableWidth, fixing one side to that width and letting the other grow with content up
        /// to maxContrSize. Does nothing when no print grid is found.
        /// </summary>
        private void SetLableOrient()
        {
            Grid PrintGrid = GetPrintGrid();
            if (PrintGrid != null)
            {
                // The selected value is text such as "60mm"; the part before the first 'm' is
                // parsed, giving 60, and GetMmToPx turns it into the pixel length llength.
                string strText = cb_lableWidth.SelectedValue.ToString();
                double lableValue = double.Parse(strText.Split('m')[0]);
                DPI dpi = new DPI();
                double llength = dpi.GetMmToPx(lableValue);//换算宽度
                // The print grid sits in tabMainGrid, which sits in tabMainGridC; both parents are
                // expected to be Grids.
                Grid tabMainGrid = PrintGrid.Parent as Grid;
                Grid tabMainGridC = tabMainGrid.Parent as Grid;
                Rectangle rectBackGround = null;
                // When tabMainGridC holds several rectangles, the last one found is used as the
                // background.
                foreach (UIElement ui in tabMainGridC.Children)
                {
                    if (ui is Rectangle)
                    {
                        rectBackGround = ui as Rectangle;
                    }
                }
                // In this branch the width is fixed and heights are set to NaN so they follow
                // content. With llength 300 and PaperMargin 10, PrintGrid and tabMainGrid get
                // width 280 and the background 282 placed at 9, so it frames them by one pixel on
                // each side.
                if (!isHorizontal)
                {
                    tabMainGridC.MinWidth = 0;
                    tabMainGridC.Width = llength;
                    tabMainGridC.Height = double.NaN;
                    tabMainGridC.MaxWidth = llength;
                    tabMainGridC.MaxHeight = maxContrSize;

                    PrintGrid.Width = llength - PaperMargin * 2;
                    PrintGrid.MinWidth = 0;
                    PrintGrid.Height = double.NaN;
                    // MinHeight takes the current rendered height, so freeing Height does not
                    // shrink the label below what it shows now.
                    PrintGrid.MinHeight = PrintGrid.ActualHeight;
                    PrintGrid.MaxWidth = llength - PaperMargin * 2;
                    PrintGrid.MaxHeight = maxContrSize;
                    if (rectBackGround != null)
                    {
                        rectBackGround.Margin = new Thickness(PaperMargin - 1, dBlankPX - 1, PaperMargin - 1, dBlankPX - 1);
                        rectBackGround.Width = llength - PaperMargin * 2 + 2;
                        rectBackGround.Height = double.NaN;
                        rectBackGround.MaxHeight = maxContrSize;
                    }
                    tabMainGrid.Margin = new Thickness(PaperMargin, dBlankPX, PaperMargin, dBlankPX);
                    tabMainGrid.Width = llength - PaperMargin * 2;
                    tabMainGrid.MinWidth = 0;
                    tabMainGrid.Height = double.NaN;
                    tabMainGrid.MaxWidth = llength - PaperMargin * 2;
                    tabMainGrid.MaxHeight = maxContrSize;
                    // When the label length control is enabled, the print grid's height comes from
                    // its millimetre value less dBlankPX at top and bottom, instead of following
                    // content.
                    if (LableLenth.IsEnabled == true)
                    {
                        PrintGrid.Height = dpi.GetMmToPx((double)LableLenth.Value) - dBlankPX * 2;
                    }
                    // rbhCenter is minus half the space the tab control has beyond the label: a
                    // tab 800 wide and a label 300 wide give -250. It becomes each child's right
                    // margin while left and top are kept, so positions still count from the
                    // top-left corner.
                    double rbhCenter = -((tabControl_1.ActualWidth - llength) / 2);
                    foreach (FrameworkElement fe in PrintGrid.Children)
                    {
                        double feLeft = fe.Margin.Left;
                        double feTop = fe.Margin.Top;
                        fe.Margin = new Thickness(feLeft, feTop, rbhCenter, 0);
                    }
                }
                else
                {
                    // Mirrors the branch above with width and height swapped: height is fixed to
                    // llength, width follows content up to maxContrSize, PaperMargin goes top and
                    // bottom and dBlankPX left and right, and the negative offset becomes each
                    // child's bottom margin.
                    tabMainGridC.MinHeight = 0;
                    tabMainGridC.Height = llength;
                    tabMainGridC.Width = double.NaN;
                    tabMainGridC.MaxHeight = llength;
                    tabMainGridC.MaxWidth = maxContrSize;

                    PrintGrid.MinHeight = 0;
                    PrintGrid.Height = llength - PaperMargin * 2;
                    PrintGrid.Width = double.NaN;
                    PrintGrid.MaxHeight = llength - PaperMargin * 2;
                    PrintGrid.MinWidth = PrintGrid.ActualWidth;
                    PrintGrid.MaxWidth = maxContrSize;

                    if (rectBackGround != null)
                    {
                        rectBackGround.Margin = new Thickness(dBlankPX - 1, PaperMargin - 1, dBlankPX - 1, PaperMargin - 1);
                        rectBackGround.MinHeight = 0;
                        rectBackGround.Height = llength - PaperMargin * 2 + 2;
                        rectBackGround.Width = double.NaN;
                        rectBackGround.MaxWidth = maxContrSize;
                    }
                    tabMainGrid.Margin = new Thickness(dBlankPX, PaperMargin, dBlankPX, PaperMargin);
                    tabMainGrid.MinHeight = 0;
                    tabMainGrid.Height = llength - PaperMargin * 2;
                    tabMainGrid.Width = double.NaN;
                    tabMainGrid.MaxHeight = llength - PaperMargin * 2;
                    tabMainGrid.MaxWidth = maxContrSize;
                    if (LableLenth.IsEnabled == true)
                    {
                        PrintGrid.Width = dpi.GetMmToPx((double)LableLenth.Value) - dBlankPX * 2;
                    }
                    double rbhCenter = -((tabControl_1.ActualHeight - llength) / 2);
                    foreach (FrameworkElement fe in PrintGrid.Children)
                    {
                        double feLeft = fe.Margin.Left;
                        double feTop = fe.Margin.Top;
                        fe.Margin = new Thickness(feLeft, feTop, 0, rbhCenter);
                    }
                }
            }
        }
        private void btn_Undo_Click(object sender, RoutedEventArgs e)
        {
            // A null sender marks a call from the keyboard path rather than the button. The field
            // isUndo is true only while UndoCommand runs.
            bool isKeyboard = false;
            if (sender == null)
            {
                isKeyboard = true;
            }
            isUndo = true;
            UndoCommand(isKeyboard); isUndo = false;
        }

        /// <summary>
        /// Reverses the newest entry on CommandStack.UndoStack. Each handler reads the values
        /// stored with the entry, applies the reverse change and pushes a redo entry, so the same
        /// step can be redone.
        /// </summary>
        public void UndoCommand(bool isKeyboard)
        {
            if (CommandStack.UndoStack.Count == 0)
            {
                System.Windows.MessageBox.Show("无法再往前撤销了！");
                return;
            }

            CommandInfo commandInfo = CommandStack.UndoStack.Pop() as CommandInfo;
            FrameworkElement frameworkElement = commandInfo.Felement;

            // When the undo comes from the keyboard and names the RichTextBox held in
            // checkRichTextBoxName, the popped entry is not applied; only a RichTextBoxEdit redo
            // entry for that box is pushed.
            if (checkRichTextBoxName != "" && frameworkElement.Name.Equals(checkRichTextBoxName) && isKeyboard)
            {
                CommandStack.AddRedo(frameworkElement, CommandTypes.RichTextBoxEdit);
            }
            else
            {
                switch (commandInfo.CommandType)
                {
                    case CommandTypes.Move:
                        // Object holds the stored values as objects; they are turned back into
                        // doubles through their text.
                        double x = double.Parse(commandInfo.Object[0].ToString());
                        double y = double.Parse(commandInfo.Object[1].ToString());
                        UndoMove(frameworkElement, x, y);
                        break;
                    case CommandTypes.Zoom:
                        double a = double.Parse(commandInfo.Object[0].ToString());
                        double b = double.Parse(commandInfo.Object[1].ToString());
                        UndoZoom(frameworkElement, a, b);
                        break;
                    case CommandTypes.Rotate:
                        double a1 = double.Parse(commandInfo.Object[0].ToString());
                        double b1 = double.Parse(commandInfo.Object[1].ToString());
                        UndoRotate(frameworkElement, a1, b1);
                        break;
                    // Transparency, Brightness and PanelIndex entries are popped and dropped:
                    // nothing is reversed and no redo entry is pushed.
                    case CommandTypes.Transparency:
                        break;
                    case CommandTypes.Brightness:
                        break;
                    case CommandTypes.PanelIndex:
                        break;
                    // Add and Delete are crossed: undoing an add removes the element, undoing a
                    // delete puts it back.
                    case CommandTypes.Add:
                        UndoDelete(frameworkElement);
                        break;
                    case CommandTypes.Delete:
                        UndoAdd(frameworkElement);
                        break;
                    case CommandTypes.RichTextBoxEdit:
                        UndoRtbEdit(frameworkElement);

                        break;
                    case CommandTypes.EditRtbProperty:
                        UndoEditRtbProperty(frameworkElement, commandInfo);

                        break;
                    case CommandTypes.EditImageProperty:
                        UndoEditImageProperty(frameworkElement, commandInfo);

                        break;
                    case CommandTypes.EditTableProperty:
                        // Table edits also carry the inner table Grid, stored separately in
                        // gridTable.
                        FrameworkElement gridTable = commandInfo.gridTable;
                        UndoEditTableProperty(frameworkElement, gridTable, commandInfo);
                        break;
                    case CommandTypes.EditBarCodeProperty:
                        UndoEditBarCodeProperty(frameworkElement, commandInfo);
                        break;
                    case CommandTypes.TextFontFamily:
                        UndoTextFontFamilyProperty(frameworkElement, commandInfo);
                        break;
                    case CommandTypes.TextFontSize:
                        UndoTextFontSizeProperty(frameworkElement, commandInfo);
                        break;                    
                    case CommandTypes.AddSerialize:
                        UndoAddSerialize(frameworkElement, commandInfo);
                        break;
                }
            }           
        }
        /// <summary>
        /// Puts a removed element back on the print grid and registers its name there so FindName
        /// finds it again, for example when a data row is selected. The name must not already be
        /// registered in that scope, since RegisterName throws on a duplicate. Table holders, whose
        /// names contain "cc_table", also get their inner names registered.
        /// </summary>
        private void UndoAdd(FrameworkElement frameworkElement)
        {
            var PrintGrid = GetPrintGrid();
            if (frameworkElement != null)
            {
                PrintGrid.Children.Add(frameworkElement);
                PrintGrid.RegisterName(frameworkElement.Name, frameworkElement);
                if (frameworkElement.Name.Contains("cc_table"))
                {
                    ContentControl cc = frameworkElement as ContentControl;
                    if (cc != null)
                    {                        
                        RegisterCcTable(cc);
                    }
                }
                CommandStack.AddRedo(frameworkElement, CommandTypes.Add);
            }
        }
        /// <summary>
        /// Registers the names inside a table holder: the table Grid through its ContentControl,
        /// each cell Grid through the table, and each child of a cell through that cell. Only
        /// direct children that are Grids count as cells, and only one level inside each cell is
        /// registered.
        /// </summary>
        private void RegisterCcTable(ContentControl contentControl)
        {
            Grid gridTable = contentControl.Content as Grid;
            if (gridTable != null)
            {
                contentControl.RegisterName(gridTable.Name, gridTable);
                foreach (FrameworkElement fe in gridTable.Children)
                {
                    if (fe != null)
                    {
                        Grid cellGrid = fe as Grid;
                        if (cellGrid != null)
                        {
                            gridTable.RegisterName(cellGrid.Name, cellGrid);                            
                            foreach (FrameworkElement fe2 in cellGrid.Children)
                            {
                                cellGrid.RegisterName(fe2.Name, fe2);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Takes the element off the print grid and records a Delete redo entry so it can be
        /// removed again.
        /// </summary>
        private void UndoDelete(FrameworkElement frameworkElement)
        {
            var PrintGrid = GetPrintGrid();
            if (frameworkElement != null)
            {
                PrintGrid.Children.Remove(frameworkElement);

                CommandStack.AddRedo(frameworkElement, CommandTypes.Delete);
            }
        }
        /// <summary>
        /// Subtracts the stored translation from the left and top margins: an element moved by 15,
        /// -4 from margins 100, 50 sits at 115, 46 and goes back to 100, 50. The redo entry keeps
        /// the same translation.
        /// </summary>
        private void UndoMove(FrameworkElement frameworkElement, double translationX, double translationY)
        {
            frameworkElement.Margin = new Thickness(
                                  frameworkElement.Margin.Left - translationX,
                                  frameworkElement.Margin.Top - translationY,
                                  frameworkElement.Margin.Right,
                                  frameworkElement.Margin.Bottom);
            CommandStack.AddRedo(frameworkElement, CommandTypes.Move, translationX, translationY);
        }
        /// <summary>
        /// Subtracts the stored size change: an element enlarged by 20 by 10 to 120 by 60 returns
        /// to 100 by 50. A Width or Height of NaN stays NaN.
        /// </summary>
        private void UndoZoom(FrameworkElement frameworkElement, double translationX, double translationY)
        {
            frameworkElement.Width = frameworkElement.Width - translationX;
            frameworkElement.Height = frameworkElement.Height - translationY;
            CommandStack.AddRedo(frameworkElement, CommandTypes.Zoom, translationX, translationY);
        }
        /// <summary>
        /// Restores the earlier angle by replacing LayoutTransform with a new rotation of
        /// rotateOld. The redo entry stores the two angles in swapped order, so redo restores the
        /// later angle the same way.
        /// </summary>
        private void UndoRotate(FrameworkElement frameworkElement, double rotateOld, double rotate)
        {
            RotateTransform rotateTransform = new RotateTransform(rotateOld);
            frameworkElement.LayoutTransform = rotateTransform;
            if (frameworkElement.Name.Contains("gridBar"))
            {
                ContentControl cc = frameworkElement.Parent as ContentControl;
                if (cc != null)
                {
                    // A barcode grid's holder swaps width and height unless the angles differ by
                    // exactly 180, because a quarter turn trades the two sides: 0 to 90 swaps, 0
                    // to 180 does not. The difference is cut to an integer first, so 89.6 counts
                    // as 89.
                    int angleDiff = (int)Math.Abs(rotateOld - rotate);
                    if (angleDiff != 180)
                    {
                        cc.Height = cc.ActualWidth;
                        cc.Width = cc.ActualHeight;
                    }
                }
            }
            CommandStack.AddRedo(frameworkElement, CommandTypes.Rotate, rotate, rotateOld);
        }
        private void UndoRtbEdit(FrameworkElement frameworkElement)
        {
            // Uses the RichTextBox's own undo for a text edit and records a RichTextBoxEdit redo
            // entry; other element types do nothing.
            if (frameworkElement is RichTextBox)
            {
                RichTextBox rtb = frameworkElement as RichTextBox;
                if (rtb != null)
                {
                    rtb.Undo();
                    CommandStack.AddRedo(frameworkElement, CommandTypes.RichTextBoxEdit);
                }
            }
        }
        private void UndoEditRtbProperty(FrameworkElement frameworkElement, CommandInfo commandInfo)
        {
            // Object holds horizontal and vertical move, previous angle, new angle and a flag for
            // also undoing the text, in that order. The DockPanel around the box is moved back,
            // the previous angle restored, and the redo entry stores the two angles swapped. The
            // local isUndo hides the field of the same name.
            double translationX = double.Parse(commandInfo.Object[0].ToString());
            double translationY = double.Parse(commandInfo.Object[1].ToString());
            double rotateOld = double.Parse(commandInfo.Object[2].ToString());
            double rotate = double.Parse(commandInfo.Object[3].ToString());
            bool isUndo = (bool)commandInfo.Object[4];
            if (frameworkElement is RichTextBox)
            {
                RichTextBox rtb = frameworkElement as RichTextBox;
                if (rtb != null)
                {
                    DockPanel rtbDock = rtb.Parent as DockPanel;
                    if (rtbDock != null)
                    {
                        rtbDock.Margin = new Thickness(
                                  rtbDock.Margin.Left - translationX,
                                  rtbDock.Margin.Top - translationY,
                                  rtbDock.Margin.Right,
                                  rtbDock.Margin.Bottom);
                    }                   
                    RotateTransform rotateTransform = new RotateTransform(rotateOld);
                    rtb.LayoutTransform = rotateTransform;
                    if (isUndo)
                    {
                        rtb.Undo();
                    }
                    CommandStack.AddRedo(frameworkElement, CommandTypes.EditRtbProperty, translationX, translationY, rotate, rotateOld, isUndo);
                }
            }
        }
        private void UndoEditImageProperty(FrameworkElement frameworkElement, CommandInfo commandInfo)
        {
            // Object holds move X and Y, width and height change, previous angle and new angle.
            // The ContentControl holding the image is moved and resized back by subtracting the
            // changes, while the rotation goes on the image itself; the redo entry swaps the two
            // angles.
            double translationX = double.Parse(commandInfo.Object[0].ToString());
            double translationY = double.Parse(commandInfo.Object[1].ToString());
            double imageWidthOld = double.Parse(commandInfo.Object[2].ToString());
            double imageHeightOld = double.Parse(commandInfo.Object[3].ToString());
            double angleOld = double.Parse(commandInfo.Object[4].ToString());
            double angle = double.Parse(commandInfo.Object[5].ToString());
            if (frameworkElement is Image)
            {
                Image image = frameworkElement as Image;
                if (image != null)
                {
                    ContentControl imageContentControl = image.Parent as ContentControl;
                    if (imageContentControl != null)
                    {
                        imageContentControl.Margin = new Thickness(
                                 imageContentControl.Margin.Left - translationX,
                                 imageContentControl.Margin.Top - translationY,
                                 imageContentControl.Margin.Right,
                                 imageContentControl.Margin.Bottom);
                        imageContentControl.Width = imageContentControl.Width - imageWidthOld;
                        imageContentControl.Height = imageContentControl.Height - imageHeightOld;
                    }
                    RotateTransform rotateTransform = new RotateTransform(angleOld);
                    image.LayoutTransform = rotateTransform;
                    CommandStack.AddRedo(frameworkElement, CommandTypes.EditImageProperty, translationX, translationY, imageWidthOld, imageHeightOld, angle, angleOld);

                }
            }
        }
        private void UndoEditTableProperty(FrameworkElement frameworkElement, FrameworkElement gridTable,CommandInfo commandInfo)
        {
            // Object holds 14 values: move X and Y, width and height change, two angles, the row
            // action with tableRow and tableRowOld, the column action with tableCol and
            // tableColOld, and tableStyle and tableStyleOld.
            double translationX = double.Parse(commandInfo.Object[0].ToString());
            double translationY = double.Parse(commandInfo.Object[1].ToString());
            double imageWidthOld = double.Parse(commandInfo.Object[2].ToString());
            double imageHeightOld = double.Parse(commandInfo.Object[3].ToString());
            double angle = double.Parse(commandInfo.Object[4].ToString());
            double angleOld = double.Parse(commandInfo.Object[5].ToString());
            
            string WhichCommand = commandInfo.Object[6].ToString();
            int tableRow = Convert.ToInt32(commandInfo.Object[7]);
            int tableRowOld = Convert.ToInt32(commandInfo.Object[8]);
            string WhichCommandOld = commandInfo.Object[9].ToString();
            int tableCol = Convert.ToInt32(commandInfo.Object[10]);
            int tableColOld = Convert.ToInt32(commandInfo.Object[11]);
            int tableStyle = Convert.ToInt32(commandInfo.Object[12]);
            int tableStyleOld = Convert.ToInt32(commandInfo.Object[13]);

            if (frameworkElement is ContentControl)
            {
                ContentControl image = frameworkElement as ContentControl;
                if (image != null)
                {
                    image.Margin = new Thickness(
                                image.Margin.Left - translationX,
                                image.Margin.Top - translationY,
                                image.Margin.Right,
                                image.Margin.Bottom);
                    image.Width = image.Width - imageWidthOld;
                    image.Height = image.Height - imageHeightOld;
                }
                // The angle in slot 4 is applied, and the redo entry puts slot 5's angle first, so
                // each undo or redo applies the other of the two.
                RotateTransform rotateTransform = new RotateTransform(angle);
                image.LayoutTransform = rotateTransform;

                if (!string.IsNullOrEmpty(WhichCommand))
                {
                    Grid tableGrid = gridTable as Grid;
                    // An "addRow" is undone by deleting rows and a "deleteRow" by adding them
                    // back; the action is flipped so the redo entry performs the opposite. Columns
                    // follow the same pattern with WhichCommandOld, and an empty action leaves
                    // rows or columns as they are.
                    if (WhichCommand.Equals("addRow"))
                    {
                        SetDeleteTableRow(tableGrid, tableRow, tableRowOld);
                        WhichCommand = "deleteRow";
                    }
                    else if (WhichCommand.Equals("deleteRow"))
                    {
                        SetAddTableRow(tableGrid, tableRowOld, tableRow, 1);
                        // newRow and newCol are set after re-adding, to the counts of the table
                        // last changed.
                        newRow = tableRow;
                        WhichCommand = "addRow";
                    }
                }
                if (!string.IsNullOrEmpty(WhichCommandOld))
                {                    
                    Grid tableGrid = gridTable as Grid;
                    if (WhichCommandOld.Equals("addCol"))
                    {
                        SetDeleteTableCol(tableGrid, tableCol, tableColOld);
                        WhichCommandOld = "deleteCol";
                    }
                    else if (WhichCommandOld.Equals("deleteCol"))
                    {
                        SetAddTableCol(tableGrid, tableColOld, tableCol, 1);
                        newCol = tableCol;
                        WhichCommandOld = "addCol";
                    }
                }
                // The line style is set only when slots 12 and 13 differ, and the value from slot
                // 12 is the one applied.
                if (tableStyle != tableStyleOld)
                {
                    Grid tableGrid = gridTable as Grid;
                    SetTableLineStyle(tableGrid, tableStyle);
                }
                
                // The redo entry reuses the same values with the two angles swapped and the row
                // and column actions flipped.
                CommandStack.AddRedoTable(frameworkElement, gridTable, CommandTypes.EditTableProperty, translationX, translationY, imageWidthOld, imageHeightOld, angleOld, angle, WhichCommand, tableRow, tableRowOld, WhichCommandOld, tableCol, tableColOld, tableStyle, tableStyleOld);
            }
        }
        
    }
}

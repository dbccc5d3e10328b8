/*
 * Searches the bound data grid for cells containing a text and highlights each match in turn, and
 * binds data-table columns to elements on the print grid: text boxes, one-dimensional barcodes and
 * QR codes. The search keeps its cursor in selectByRCModel between calls, scrolls and paints cells
 * through the grid's row and cell containers, and wraps to the top once no match is left after the
 * cursor. Binding starts in btn_Bind_Click, which opens a dialog whose TransfEvent reaches
 * BindingDataWindow_TransfEvent; that handler builds elements from row 0 of dtSource through
 * SetWord, SetImportBarCode and SetQRCode. importDic, shared by all these methods, maps a
 * generated control name to its bound column name. Right-click handlers rebuild the "改变合并字段"
 * submenu from dtSource's columns before the menu opens, and its items rebind or unbind the
 * right-clicked control.
 */
using Newtonsoft.Json;
using QUINModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RenviRo
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Each call advances to the next cell, in row-major order, whose text contains strSelect
        /// and lies after the cell focused by the previous call. A null selectByRCModel means a
        /// fresh pass that starts at the top of the grid.
        /// </summary>
        public void FindNext(string strSelect)
        {
            // Records whether this call began a fresh pass from row 0. The wrap-around below
            // recurses only when this is false, so a full pass that finds nothing ends instead of
            // recursing again.
            bool isFullPass = selectByRCModel == null;
            if (selectByRCModel == null)
            {
                selectByRCModel = new SelectByRCModel();
                selectByRCModel.starRow = 0;
                selectByRCModel.starCol = 0;
                // A fresh pass shows the grid from the top before any match is scrolled to.
                SetScrollOffset(0);
            }

            // Scanning resumes at the row of the last match, but columns always restart at 0. The
            // focus test below skips the cells at or before the previous match in that row.
            int starRow = selectByRCModel.starRow;
            for (int i = starRow; i < dataGrid1.Items.Count; i++)
            {  //行循环
                bool isCheck = false;
                DataRowView drv = dataGrid1.Items[i] as DataRowView;
                DataRow dr = drv.Row;

                for (int j = 0; j < dr.ItemArray.Length; j++)
                {  //列循环
                    // ToString is applied to every field, so a DBNull field compares as an empty
                    // string.
                    string content = dr.ItemArray[j].ToString();

                    // Contains is a case-sensitive ordinal substring test. An empty strSelect
                    // matches every cell, so each call then moves on by exactly one cell.
                    if (content.Contains(strSelect))
                    {
                        // A match is accepted only if it lies strictly after the focused cell. For
                        // example, with focus at row 2, column 3, cell (2,4) qualifies, cells
                        // (2,3) and (2,1) do not, and every cell in row 3 or later does.
                        if ((i == selectByRCModel.focusRow && j > selectByRCModel.focusCol) || i > selectByRCModel.focusRow)
                        {
                            // starRow makes the next call start scanning from this row instead of
                            // from row 0.
                            selectByRCModel.starRow = i;
                            selectByRCModel.starCol = j;
                            isCheck = true;

                            // There is no container before the first match, or when the previously
                            // focused row is virtualized off screen. In that case the old highlight is not cleared, and only
                            // the new cell is painted.
                            DataGridRow rowFocus = selectByRCModel.focusRow < 0 ? null : (DataGridRow)dataGrid1.ItemContainerGenerator.ContainerFromIndex(selectByRCModel.focusRow);
                            if (rowFocus != null)
                            {
                                // Deselects the row of the previous match before the new one is
                                // selected in SetFocusCellBackground.
                                rowFocus.IsSelected = false;

                                DataGridCellsPresenter presFocus = GetVisualChild<DataGridCellsPresenter>(rowFocus);
                                DataGridCell cellFocus = (DataGridCell)presFocus.ItemContainerGenerator.ContainerFromIndex(selectByRCModel.focusCol);

                                // Undoes the red background that SetFocusCellBackground painted on
                                // the previous match.
                                cellFocus.Background = new SolidColorBrush(Colors.White);
                                cellFocus.Focus();
                            }

                            selectByRCModel.focusRow = i;
                            selectByRCModel.focusCol = j;

                            // Estimates how many rows fit on screen, assuming a 30-pixel header
                            // and 26-pixel rows. For example, an ActualHeight of 290 gives (290 -
                            // 30) / 26 = 10 rows.
                            int showRowAll = (int)((dataGrid1.ActualHeight - 30) / 26);
                            if (selectByRCModel.focusRow > showRowAll)
                            {
                                // The vertical offset passed is the match row minus the visible
                                // row count. For example, a match in row 25 with 10 visible rows
                                // passes 15.
                                int offsetValue = selectByRCModel.focusRow - showRowAll;
                                SetScrollOffset(offsetValue);

                            }

                            // Paints the new match only after focusRow and focusCol hold it. The
                            // break leaves the column loop, and isCheck then leaves the row loop,
                            // so one call highlights at most one cell.
                            SetFocusCellBackground();
                            break;
                        }
                    }

                    // This point is reached only when no accepted match broke out of the loops
                    // first. A match in the very last cell therefore ends the call without
                    // wrapping.
                    if (i == dataGrid1.Items.Count - 1 && j == dr.ItemArray.Length - 1)
                    {
                        // Clearing the state makes the recursive call, or the next user call,
                        // start a fresh pass from row 0 with no focused cell.
                        selectByRCModel = null;
                        SetDataGridBinding(dtSource);
                        // When the scan reaches the last cell of the last row with no new match,
                        // the search wraps: state is reset, the grid is rebound and the search
                        // restarts from row 0, unless this pass already started at row 0.
                        if (!isFullPass)
                        {
                            // The recursion goes at most one level deep, because the inner call
                            // starts with isFullPass set to true.
                            FindNext(strSelect);
                        }
                    }
                }

                if (isCheck == true)
                {
                    break;
                }
            }
        }


        /// <summary>
        /// Reaches the grid's ScrollViewer through its automation peer. The scroll pattern provider
        /// is cast to ScrollViewerAutomationPeer, and its Owner is the viewer whose vertical offset
        /// is set.
        /// </summary>
        private void SetScrollOffset(double offsetValue)
        {
            DataGridAutomationPeer dataGridAutomationPeer = new DataGridAutomationPeer(dataGrid1);

            var scrollInterface = dataGridAutomationPeer.GetPattern(PatternInterface.Scroll) as ScrollViewerAutomationPeer;
            var scrollOwner = scrollInterface.Owner as ScrollViewer;
            scrollOwner.ScrollToVerticalOffset(offsetValue);
        }

        /// <summary>
        /// 设置DataGrid单元格获取焦点后的背景色
        /// </summary>
        private void SetFocusCellBackground()
        {
            // Rows outside the viewport may have no generated container, and ContainerFromIndex
            // returns null for them. So the layout is updated and the row is scrolled into view
            // first; only then do the row and cell containers exist to be selected, focused and
            // painted.
            System.Windows.Controls.DataGridRow dr=null;

            // Forces pending layout work, such as the offset just set by SetScrollOffset, to
            // finish before containers are looked up.
            dataGrid1.UpdateLayout();
            dataGrid1.ScrollIntoView(dataGrid1.Items[selectByRCModel.focusRow]);

            dr = (DataGridRow)dataGrid1.ItemContainerGenerator.ContainerFromIndex(selectByRCModel.focusRow);
            dr.IsSelected = true;
            dr.Focus();

            // Cell containers live inside the row's DataGridCellsPresenter. The presenter is found
            // by a depth-first visual-tree search, and focusCol indexes the cells within it.
            DataGridCellsPresenter pres = GetVisualChild<DataGridCellsPresenter>(dr);
            DataGridCell cell = (DataGridCell)pres.ItemContainerGenerator.ContainerFromIndex(selectByRCModel.focusCol);
            // Red marks the current match. FindNext later sets it back to white when the search
            // moves on.
            cell.Background = new SolidColorBrush(Colors.Red);
            cell.Focus();

            // Keeps SelectedIndex on the match row. miColName_Click reads bound values from the
            // row at SelectedIndex.
            dataGrid1.SelectedIndex = selectByRCModel.focusRow;
        }

        /// <summary>
        /// Returns the first descendant of type T in depth-first order. Each child is tested and
        /// then searched in full before its next sibling is tried. The parent itself is never
        /// tested, and default(T), which is null, comes back when nothing matches.
        /// </summary>
        public static T GetVisualChild<T>(System.Windows.Media.Visual parent) where T : System.Windows.Media.Visual
        {
            T child = default(T);

            int numVisuals = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                System.Windows.Media.Visual v = (System.Windows.Media.Visual)System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    // Descends into a child that is not a T before the loop moves on to the next
                    // sibling.
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// 绑定显示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Bind_Click(object sender, RoutedEventArgs e)
        {
            // The dialog opens only when dtSource has at least one column and one row, because the
            // handler for its answer reads values from row 0.
            if (dtSource != null && dtSource.Columns.Count > 0 && dtSource.Rows.Count > 0)
            {
                // Joins the column names into one comma-separated list; for example, columns Name
                // and Code give "Name,Code,".
                string colNames = "";
                for (int i = 0; i < dtSource.Columns.Count; i++)
                {
                    colNames += dtSource.Columns[i].ColumnName.ToString() + ",";
                }

                // Drops the trailing comma. At least one column exists, so at least one comma was
                // appended.
                colNames = colNames.Remove(colNames.Length - 1, 1);
                BindingDataWindow bindingWindow = new BindingDataWindow(colNames, false);
                bindingWindow.Owner = this;
                bindingWindow.ShowInTaskbar = false;
                // The dialog reports the chosen columns, the caption flag and the element kind
                // through this event before ShowDialog returns.
                bindingWindow.TransfEvent += BindingDataWindow_TransfEvent;
                bindingWindow.ShowDialog();
            }
        }

        /// <summary>
        /// (文档、条码、二维码）子窗口传值事件
        /// </summary>
        /// <param name="colNames"></param>
        /// <param name="isText"></param>
        /// <param name="type"></param>
        private void BindingDataWindow_TransfEvent(string colNames, bool isText, string type)
        {
            // colNames is a comma-separated list of columns, and one element is built per column.
            // type picks the kind: "文本" for text, "一维码" for a one-dimensional barcode, "二维码" for a
            // QR code. Every element shows the column's value from row 0 of dtSource, and an empty
            // list builds nothing.
            if (!string.IsNullOrEmpty(colNames))
            {
                // Creates importDic on first use, so the null checks in the branches below always
                // pass within this method.
                if (importDic == null)
                {
                    importDic = new Dictionary<string, string>();
                }
                Grid printGrid = GetPrintGrid();
                string[] arry = colNames.Split(',');
                for (int i = 0; i < arry.Length; i++)
                {
                    string colName = arry[i];
                    if (type == "文本")
                    {
                        if (importDic != null)
                        {
                            int top = 0;
                            double left = 0;
                            double bottom = 0;
                            double right = 0;

                            // SetWord reads its font size from cb_FontSize, so selecting "20" here
                            // fixes the size of every text box built in this branch.
                            cb_FontSize.SelectedItem = "20";

                            // Takes the text before the first 'm' of the selected label width as
                            // millimetres; for example, "50mm" gives 50.
                            double lableWidthMm = Double.Parse(cb_lableWidth.SelectedValue.ToString().Split('m')[0]);
                            DPI dpi = new DPI();

                            double lableWidthPx = dpi.GetMmToPx(lableWidthMm);

                            // Horizontal labels get a negative bottom margin of half the spare
                            // height, and vertical ones a negative right margin of half the spare
                            // width. For example, a tab height of 500 with a label of 300 px gives
                            // a bottom of -100. SetWord applies these values only when LableLenth
                            // is enabled.
                            if (isHorizontal)
                            {
                                bottom = -(tabControl_1.ActualHeight - lableWidthPx) / 2;
                            }
                            else
                            {
                                right = -(tabControl_1.ActualWidth - lableWidthPx) / 2;
                            }

                            // Each bound RichTextBox that printGrid can still resolve by name
                            // moves the new text down 30 px; two bound text boxes give a top of
                            // 60.
                            foreach (string key in importDic.Keys)
                            {
                                RichTextBox currRtb = printGrid.FindName(key) as RichTextBox;
                                if (currRtb != null)
                                {
                                    top += 30;
                                    left = left + currRtb.Width + 10;
                                }
                            }

                            // With isText set, a caption box holding the column name comes first.
                            // It is passed isColName true, so importDic does not record it. The
                            // value box then starts where GetLastTextEndPoint reports the caption
                            // ends, on the same top.
                            if (isText)
                            {
                                SetWord(colName, "", top, 0, true, right, bottom);

                                double[] lastPoint = GetLastTextEndPoint(printGrid);

                                // The value box is passed isColName false, so SetWord records it
                                // in importDic under the column name.
                                SetWord(dtSource.Rows[0][colName].ToString(), colName, top, lastPoint[0], false, right, bottom);
                            }
                            else
                            {
                                // Without a caption, the value box starts at the left edge.
                                SetWord(dtSource.Rows[0][colName].ToString(), colName, top, 0, false, right, bottom);
                            }
                        }
                    }

                    // The barcode branch counts both bound RichTextBoxes and bound Images. Each
                    // adds 30 to top and its width plus 10 to left; for example, a 100-px text box
                    // and a 150-px barcode image give a top of 60 and a left of 270.
                    if (type == "一维码")
                    {
                        if (importDic != null)
                        {
                            int top = 0;
                            double left = 0;

                            foreach (string key in importDic.Keys)
                            {
                                RichTextBox currRtb = printGrid.FindName(key) as RichTextBox;
                                if (currRtb != null)
                                {
                                    top += 30;
                                    left = left + currRtb.Width + 10;
                                }

                                Image currBarCodeImage = printGrid.FindName(key) as Image;
                                if (currBarCodeImage != null)
                                {
                                    top += 30;
                                    left = left + currBarCodeImage.Width + 10;
                                }
                            }

                            if (isText)
                            {
                                // The caption box sits at the left edge. The barcode goes at the
                                // accumulated left with IsAgain true, while the branch without a
                                // caption places it at left 0 with IsAgain false. Both carry the
                                // row-0 value as Content and the column name.
                                SetWord(colName, "", top, 0, true);
                                BarCodeModel currBarCode = new BarCodeModel()
                                {
                                    BarType = 2,
                                    BarWidth = 2,
                                    Content = dtSource.Rows[0][colName].ToString(),
                                    isColName = false,
                                    colName = colName,
                                    IsAgain = true,
                                    PreImageName = "",
                                    left = left,
                                    top = top,
                                    Wlength = 0,
                                    Elength = 0,
                                    DisplayText = true,
                                    textAlign = "0",
                                    StarCode = "",
                                    Rotate = 0,
                                };
                                // SetImportBarCode passes the model straight on to DrawBarCode.
                                SetImportBarCode(currBarCode);
                            }
                            else
                            {
                                BarCodeModel currBarCode = new BarCodeModel()
                                {
                                    BarType = 2,
                                    BarWidth = 2,
                                    Content = dtSource.Rows[0][colName].ToString(),
                                    isColName = false,
                                    colName = colName,
                                    IsAgain = false,
                                    PreImageName = "",
                                    left = 0,
                                    top = top,
                                    Wlength = 0,
                                    Elength = 0,
                                    DisplayText = true,
                                    textAlign = "0",
                                    StarCode = "",
                                    Rotate = 0,
                                };
                                SetImportBarCode(currBarCode);
                            }
                        }
                    }

                    // The QR-code branch stacks exactly as the barcode branch does. Both of its
                    // paths pass the same arguments to SetQRCode, with the row-0 value, the column
                    // name and the accumulated left and top; isText only adds the caption box.
                    if (type == "二维码")
                    {
                        if (importDic != null)
                        {
                            int top = 0;
                            double left = 0;

                            foreach (string key in importDic.Keys)
                            {
                                RichTextBox currRtb = printGrid.FindName(key) as RichTextBox;
                                if (currRtb != null)
                                {
                                    top += 30;
                                    left = left + currRtb.Width + 10;
                                }

                                Image currBarCodeImage = printGrid.FindName(key) as Image;
                                if (currBarCodeImage != null)
                                {
                                    top += 30;
                                    left = left + currBarCodeImage.Width + 10;
                                }
                            }

                            if (isText)
                            {
                                SetWord(colName, "", top, 0, true);//生成文本框
                                SetQRCode(dtSource.Rows[0][colName].ToString(),
                                 "0",
                                 "0",
                                 0,
                                 false,
                                 colName,
                                 false,
                                 "",
                                 left,
                                 top,
                                 0,
                                 0);
                            }
                            else
                            {
                                SetQRCode(dtSource.Rows[0][colName].ToString(),
                                "0",
                                "0",
                                0,
                                false,
                                colName,
                                false,
                                "",
                                left,
                                top,
                                0,
                                0);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取报姓后Grid最后一个元素
        /// </summary>
        /// <param name="printGrid"></param>
        /// <returns></returns>
        private double[] GetLastTextEndPoint(Grid printGrid)
        {
            // Returns { left, top } for where the next element should start, measured from the
            // last child of printGrid. An empty grid gives { 0, 0 }. If the last child is not a
            // DockPanel holding a RichTextBox, the position along the text direction stays 0,
            // while the cross position still comes from the child's margin.
            double left = 0;
            double top = 0;
            if (isHorizontal)
            {

                if (printGrid.Children != null && printGrid.Children.Count > 0)
                {
                    // Only the last entry of Children counts. After SetWord this is the DockPanel
                    // it just added.
                    FrameworkElement fe = printGrid.Children[printGrid.Children.Count - 1] as FrameworkElement;

                    if (fe is DockPanel)
                    {
                        DockPanel parentCurrent = fe as DockPanel;

                        RichTextBox currRtb = parentCurrent.Children[0] as RichTextBox;
                        if (currRtb != null)
                        {
                            // For example, a dock with a left margin of 10 holding a 120-px box
                            // gives a left of 130.
                            left = fe.Margin.Left + currRtb.Width;
                        }
                    }

                    top = fe.Margin.Top;

                    if (LableLenth.IsEnabled)
                    {
                        DPI dpi = new DPI();
                        // The usable length is the label length in pixels minus dBlankPX. With a
                        // usable length of 120, a left of 130 is at or past the end, so the
                        // position wraps to the start of the next line, one dock height lower.
                        double width = dpi.GetMmToPx(LableLenth.Value.Value) - dBlankPX;

                        if (left >= width)
                        {
                            left = 0;
                            top = top + fe.ActualHeight;
                        }
                    }
                }
            }
            else
            {
                // The vertical layout mirrors the horizontal one. The text advances along top by
                // the box height and wraps along left by the dock's actual width.
                if (printGrid.Children != null && printGrid.Children.Count > 0)
                {
                    FrameworkElement fe = printGrid.Children[printGrid.Children.Count - 1] as FrameworkElement;
                    if (fe is DockPanel)
                    {
                        DockPanel parentCurrent = fe as DockPanel;
                        
                        RichTextBox currRtb = parentCurrent.Children[0] as RichTextBox;
                        if (currRtb != null)
                        {
                            top = fe.Margin.Top + currRtb.Height;
                        }
                    }

                    left = fe.Margin.Left;

                    if (LableLenth.IsEnabled)
                    {
                        DPI dpi = new DPI();
                        double width = dpi.GetMmToPx(LableLenth.Value.Value) - dBlankPX;
                        if (top >= width)
                        {
                            top = 0;
                            left = left + fe.ActualWidth;
                        }
                    }
                }
            }
            double[] position = new double[] { left, top };
            return position;
        }

        /// <summary>
        /// 生成一个文本框
        /// </summary>
        /// <param name="colText"></param>
        /// <param name="colName"></param>
        /// <param name="top"></param>
        /// <param name="left"></param>
        /// <param name="isColName"></param>
        /// <param name="right"></param>
        /// <param name="bottom"></param>
        private void SetWord(string colText, string colName, double top, double left, bool isColName, double right = 0, double bottom = 0)
        {
            // Builds one DockPanel holding one RichTextBox, both named from the current timestamp,
            // and adds it to the print grid. It marks the new element as the checked control and
            // records it for undo. Only value boxes (isColName false) are added to importDic.
            // Returns early, with no element added, when there is no print grid.
            Global.isEdit = true;

            isNewWord = true;

            Grid printGrid = GetPrintGrid();
            if (printGrid == null)
                return;

            ClearSelection(printGrid);

            // Pauses briefly before the timestamp is read. The timestamp forms both control names
            // below, and RegisterName rejects a name that is already registered.
            Thread.Sleep(1);

            // The format runs from the year down to ten-thousandths of a second, with digits only.
            string timesTamp = DateTime.Now.ToString("yyyyMMddHHmmssffff");

            string dp_Name = "dp_" + timesTamp;

            DockPanel dock = new DockPanel
            {
                Margin = new Thickness(left, top, 0, 0),
                AllowDrop = true,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,

                Name = dp_Name,
                UseLayoutRounding = true,
                SnapsToDevicePixels = true,
            };

            // The hatched background marks the element as selected. GridWords_MouseLeftButtonDown
            // sets it again, and Rtb_LostFocus clears it.
            dock.Background = GenerateRightObliqueLineBrush();
            dock.MouseLeftButtonDown += GridWords_MouseLeftButtonDown;
            dock.PreviewMouseRightButtonDown += DockPanel_PreviewMouseRightButtonDown;
            // The context menu is a shared resource. The right-click handlers rebuild its
            // merge-field submenu for whichever element is clicked.
            dock.ContextMenu = (ContextMenu)FindResource("ContextMenu");

            // The dock joins the grid with the initial margin, and the layout branches below
            // replace that margin.
            printGrid.Children.Add(dock); //将div控件加入Canvas

            TextPropertyModel tag = new TextPropertyModel();
            tag.FontSize = cb_FontSize.Text;

            // The size from cb_FontSize must parse as an integer for Convert.ToInt32, and it is
            // multiplied by FontSizeScale. The unscaled text is kept in the Tag model.
            RichTextBox rtbSetContent = new RichTextBox
            {
                Margin = new Thickness(5),
                AllowDrop = true,
                HorizontalAlignment = HorizontalAlignment.Left,
                BorderThickness = new Thickness(1),
                VerticalAlignment = VerticalAlignment.Top,
                BorderBrush = Brushes.Transparent,
                FontSize = Convert.ToInt32(cb_FontSize.Text) * FontSizeScale,
                FontFamily = new FontFamily(cb_FontFamily.SelectedValue.ToString()),
                Background = Brushes.Transparent,
                Tag = tag,

            };

            string rtbName = "rtb_" + timesTamp;
            rtbSetContent.Name = rtbName;
            rtbSetContent.Document = new FlowDocument();
            rtbSetContent.Document.LineHeight = 1d;
            rtbSetContent.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            rtbSetContent.PreviewMouseLeftButtonDown += Rtb_PreviewMouseLeftButtonDown;
            rtbSetContent.Loaded += Rtb_Loaded;
            rtbSetContent.GotFocus += Rtb_GotFocus;
            rtbSetContent.PreviewMouseRightButtonDown += Rtb_PreviewMouseRightButtonDown;
            rtbSetContent.TextChanged += Rtb_TextChanged;
            rtbSetContent.LostFocus += Rtb_LostFocus;

            if (!string.IsNullOrEmpty(colText))
            {
                // Turns "<br/>" markers in the value into CRLF line breaks inside a single run.
                rtbSetContent.Document = new FlowDocument(new Paragraph(new Run(colText.Replace("<br/>", "\r\n"))));
            }
            rtbSetContent.ContextMenu = (ContextMenu)FindResource("ContextMenu");

            // Vertical labels rotate the box by 90 degrees through LayoutTransform, so layout
            // measures the rotated size. The margin is shifted left by PaperMargin.
            if (!isHorizontal)
            {
                RotateTransform currtageTransform = new RotateTransform(90);
                rtbSetContent.LayoutTransform = currtageTransform;

                dock.Margin = new Thickness(left - PaperMargin, top - 5, right, -5);

                // An empty box gets a fixed 20-pixel height here, or a 20-pixel width in the
                // horizontal branch. Rtb_TextChanged resets the dock to automatic size on the
                // first text change.
                if (string.IsNullOrEmpty(colText))
                {
                    dock.Height = 20;
                }

                // With a label length set, the margin is replaced by one that uses the right and
                // bottom values from the caller, such as the centering offsets computed in the
                // text branch.
                if (LableLenth.IsEnabled)
                {
                    dock.Margin = new Thickness(left - PaperMargin, top, right, bottom);
                }
            }
            else
            {
                dock.Margin = new Thickness(left - 5, top - PaperMargin, -5, bottom);

                if (string.IsNullOrEmpty(colText))
                    dock.Width = 20;

                if (LableLenth.IsEnabled)
                {
                    dock.Margin = new Thickness(left, top - PaperMargin, 0, bottom);
                }
            }
            dock.Children.Add(rtbSetContent);  //将单行文本框控件加入div

            /*注册控件名称 控件才可以动态添加删除 */
            printGrid.RegisterName(dp_Name, dock);
            // Both names are registered so that FindName on printGrid can resolve them later, as
            // the stacking loops in BindingDataWindow_TransfEvent do with importDic keys.
            dock.RegisterName(rtbName, rtbSetContent);

            // checkControlName and checkRichTextBoxName mark the new element as the current one.
            // Rtb_LostFocus compares against checkControlName, and the right-click handlers fall
            // back to checkRichTextBoxName when the sender has no name.
            checkRichTextBoxName = rtbName;

            // Only value boxes are bound: the key is the RichTextBox name and the value is the
            // column name. Caption boxes stay out of importDic, so they do not count when later
            // elements are stacked.
            if (isColName == false)
            {
                if (importDic != null)
                {
                    importDic.Add(rtbName, colName);
                }
            }

            checkControlName = dp_Name;
            checkRichTextBoxName = rtbName;

            // The whole dock is recorded as one added element for undo.
            CommandStack.AddUndo(dock, CommandTypes.Add);

            SetDrag();
        }

        /// <summary>
        /// A single click selects the dock: it sets the hatched background and a white text box,
        /// makes the dock the checked control, and discards any multi-selection list. Every click,
        /// including a double click, resets isDragDropInEffect.
        /// </summary>
        private void GridWords_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isDragDropInEffect = false;

            if (e.ClickCount == 1)
            {
                DockPanel dp = sender as DockPanel;
                if (dp != null)
                {
                    RichTextBox rtb = dp.Children[0] as RichTextBox;
                    if (rtb != null)
                    {
                        bool isFocus = rtb.IsStylusOver;
                        dp.Background = GenerateRightObliqueLineBrush();
                        rtb.Background = Brushes.White;
                    }
                    checkControlName = dp.Name;

                    if (checkAllList != null)
                    {
                        checkAllList.Clear();
                        checkAllList = null;
                    }
                }
            }
        }

        /// <summary>
        /// 富文本框失去焦点后取消背景色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Rtb_LostFocus(object sender, RoutedEventArgs e)
        {
            // The background is cleared only when the dock is not the checked control. The element
            // picked last therefore keeps its highlight after focus moves elsewhere.
            RichTextBox currRtb = sender as RichTextBox;
            if (currRtb != null)
            {
                if (currRtb.Parent is DockPanel)
                {
                    DockPanel currDP = currRtb.Parent as DockPanel;
                    if (currDP.Name != checkControlName)
                    {
                        currDP.Background = Brushes.Transparent;
                        currRtb.Background = Brushes.Transparent;
                    }
                }
            }
        }

        /// <summary>
        /// 文本框内容改变事件，动态设置文本框大小
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Rtb_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Resizes the box to fit its text on every change, records an undo step when the text
            // really changed, and shifts the dock when the text runs past the label length.
            RichTextBox currRtb = sender as RichTextBox;

            if (currRtb != null)
            {
                DockPanel currentDock = currRtb.Parent as DockPanel;
                if (currentDock != null)
                {

                    // NaN compares unequal to every value, itself included, so both assignments
                    // run on every change. The dock always returns to automatic sizing, which
                    // drops the fixed 20-pixel size set by SetWord.
                    if (currentDock.Width != Double.NaN)
                    {
                        currentDock.Width = Double.NaN;
                    }

                    if (currentDock.Height != Double.NaN)
                    {
                        currentDock.Height = Double.NaN;
                    }
                }


                // Windows version 6.1, which is Windows 7, gets 18 px of padding and other
                // versions 16. For example, text 100 px wide gives a box 116 px wide outside
                // Windows 7.
                if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1)
                {
                    currRtb.Width = currRtb.Document.GetFormattedText().WidthIncludingTrailingWhitespace + 18;
                }
                else
                {
                    currRtb.Width = currRtb.Document.GetFormattedText().WidthIncludingTrailingWhitespace + 16;
                }

                currRtb.Document.LineHeight = 1d;

                TextRange texts = new TextRange(currRtb.Document.ContentStart, currRtb.Document.ContentEnd);
                // rtbLastText holds the text last recorded from any box. A step is recorded only
                // when the text differs from it and the change does not come from an undo (isUndo)
                // or from the grid (isDataGrid).
                if (rtbLastText != texts.Text.ToString() && isUndo == false && isDataGrid == false)
                {
                    rtbLastText = texts.Text.ToString();
                    CommandStack.AddUndo(currRtb, CommandTypes.RichTextBoxEdit);
                }

                // isDataGrid is cleared after one change, so only the change right after a
                // grid-driven update skips the undo record.
                isDataGrid = false;

                if (LableLenth.IsEnabled)
                {
                    DPI dpi = new DPI();
                    float dpiX = dpi.Dpi_x;
                    double lengthMm = LableLenth.Value.Value; 
                    // Converts millimetres to pixels at 25.4 mm per inch and removes dBlankPX from
                    // both ends. For example, 50 mm at 96 dpi gives about 189 px before that
                    // deduction.
                    double pxW = lengthMm * dpiX / 25.4 - dBlankPX * 2;

                    if (currentDock != null)
                    {
                        // Once the box's right edge comes within 20 px of the usable length, the
                        // dock gets a negative right margin of the box width plus that length. Its
                        // bottom margin also drops by 50 on every change that meets this test.
                        if (currRtb.Width + currentDock.Margin.Left >= pxW -20)
                        {
                            currentDock.Margin = new Thickness(currentDock.Margin.Left, currentDock.Margin.Top, -currRtb.Width - pxW, currentDock.Margin.Bottom - 50);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Rebuilds the "改变合并字段" submenu before the context menu opens. The first entry is the none
        /// item, wired to MiNull_Click, followed by one item per dtSource column. Nothing changes
        /// unless dsSource and dtSource are both set, so otherwise the submenu keeps its last
        /// content.
        /// </summary>
        private void Rtb_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (dsSource != null && dtSource != null)
            {
                RichTextBox currRtb = sender as RichTextBox;
                string currName = "";
                if (currRtb != null)
                {
                    currName = currRtb.Name;
                }
                else
                {
                    currName = checkRichTextBoxName;
                }

                string currColName = "";
                // The column currently bound to the clicked box is found by the box's name. An
                // unbound box leaves it empty, so no item gets the check mark.
                if (importDic != null && importDic.ContainsKey(currName))
                {
                    currColName = importDic[currName];
                }

                ContextMenu cm = (ContextMenu)FindResource("ContextMenu");
                string path = @"pack://application:,,,/Image/C.png";
                BitmapImage _selectImage = new BitmapImage();

                _selectImage.BeginInit();
                _selectImage.UriSource = new Uri(path);
                _selectImage.EndInit();

                foreach (var currMenu in cm.Items)
                {
                    MenuItem sourceMenuItem = null;
                    if (currMenu is MenuItem)
                    {
                        sourceMenuItem = currMenu as MenuItem;
                        if (sourceMenuItem.Header.ToString() == "改变合并字段")
                        {
                            sourceMenuItem.Visibility = Visibility.Visible;
                            sourceMenuItem.Items.Clear();
                            MenuItem miNull = new MenuItem();
                            miNull.Header = "（无）";

                            miNull.Click += MiNull_Click;
                            sourceMenuItem.Items.Add(miNull);
                            for (int i = 0; i < dtSource.Columns.Count; i++)
                            {
                                string colName = dtSource.Columns[i].ColumnName;
                                bool isContinue = true;
                                // A column whose name equals a header already in the submenu,
                                // including the none entry, is not added a second time.
                                foreach (MenuItem mi in sourceMenuItem.Items)
                                {
                                    if (mi.Header.Equals(colName))
                                    {
                                        isContinue = false;
                                    }
                                }

                                if (isContinue)
                                {
                                    MenuItem currMi = new MenuItem();
                                    currMi.Header = dtSource.Columns[i].ColumnName;

                                    // A column already bound to any control appears disabled, so
                                    // it cannot be chosen again from this menu. The clicked
                                    // control's own column is disabled too, but it carries the
                                    // check mark.
                                    if (importDic.ContainsValue(colName))
                                    {
                                        currMi.IsEnabled = false;
                                    }

                                    if (currColName == colName)
                                    {
                                        currMi.Icon = "√";
                                    }
                                    currMi.Click += miColName_Click;
                                    sourceMenuItem.Items.Add(currMi);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does the same as Rtb_PreviewMouseRightButtonDown, but looks up importDic by the dock
        /// panel's own name rather than by its text box's name.
        /// </summary>
        private void DockPanel_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (dsSource != null && dtSource != null)
            {
                DockPanel currDockpanel = sender as DockPanel;
                string currName = "";
                if (currDockpanel != null)
                {
                    currName = currDockpanel.Name;
                }
                else
                {
                    currName = checkRichTextBoxName;
                }

                string currColName = "";
                if (importDic != null && importDic.ContainsKey(currName))
                {
                    currColName = importDic[currName];
                }

                ContextMenu cm = (ContextMenu)FindResource("ContextMenu");
                string path = @"pack://application:,,,/Image/C.png";
                BitmapImage _selectImage = new BitmapImage();

                _selectImage.BeginInit();
                _selectImage.UriSource = new Uri(path);
                _selectImage.EndInit();

                foreach (var currMenu in cm.Items)
                {
                    MenuItem sourceMenuItem = null;
                    if (currMenu is MenuItem)
                    {
                        sourceMenuItem = currMenu as MenuItem;
                        if (sourceMenuItem.Header.ToString() == "改变合并字段")
                        {
                            sourceMenuItem.Visibility = Visibility.Visible;
                            sourceMenuItem.Items.Clear();
                            MenuItem miNull = new MenuItem();
                            miNull.Header = "（无）";

                            miNull.Click += MiNull_Click;
                            sourceMenuItem.Items.Add(miNull);
                            for (int i = 0; i < dtSource.Columns.Count; i++)
                            {
                                string colName = dtSource.Columns[i].ColumnName;
                                bool isContinue = true;
                                foreach (MenuItem mi in sourceMenuItem.Items)
                                {
                                    if (mi.Header.Equals(colName))
                                    {
                                        isContinue = false;
                                    }
                                }

                                if (isContinue)
                                {
                                    MenuItem currMi = new MenuItem();
                                    currMi.Header = dtSource.Columns[i].ColumnName;

                                    if (importDic.ContainsValue(colName))
                                    {
                                        currMi.IsEnabled = false;
                                    }

                                    if (currColName == colName)
                                    {
                                        currMi.Icon = "√";
                                    }
                                    currMi.Click += miColName_Click;
                                    sourceMenuItem.Items.Add(currMi);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 菜单项列名未选中
        /// </summary>
        private void ClearContextMenu()
        {
            // Hides and empties the merge-field submenu. The right-click handlers make it visible
            // again when they rebuild it.
            ContextMenu cm = (ContextMenu)FindResource("ContextMenu");
            foreach (var currMenu in cm.Items)
            {
                MenuItem sourceMenuItem = null;
                if (currMenu is MenuItem)
                {
                    sourceMenuItem = currMenu as MenuItem;
                }

                if (sourceMenuItem != null)
                {
                    if (sourceMenuItem.Header.ToString() == "改变合并字段")
                    {
                        sourceMenuItem.Visibility = Visibility.Collapsed;
                        sourceMenuItem.Items.Clear();
                    }
                }
            }
        }

        private void MiNull_Click(object sender, RoutedEventArgs e)
        {
            // Walks up from the clicked item to the submenu and then to the ContextMenu.
            // PlacementTarget is the control that was right-clicked.
            var menu = ((MenuItem)(e.Source as MenuItem).Parent).Parent as ContextMenu;
            var target = menu.PlacementTarget;
            if (target is RichTextBox)
            {
                RichTextBox currRtb = target as RichTextBox;
                if (currRtb != null)
                {
                    // Removes the binding, so the control keeps its current content but no longer
                    // maps to a column. A DockPanel target leaves importDic unchanged here.
                    if (importDic != null && importDic.ContainsKey(currRtb.Name))
                    {
                        importDic.Remove(currRtb.Name);
                    }
                }
            }
            else if (target is Image)
            {
                Image currImage = target as Image;
                if (currImage != null)
                {
                    if (importDic != null && importDic.ContainsKey(currImage.Name))
                    {
                        importDic.Remove(currImage.Name);
                    }

                    // An image whose name contains "bar" gets an empty Tag on its parent Grid. One
                    // whose name contains "qr" keeps only the first two '_' fields of its Tag; for
                    // example, "a_b_c" becomes "a_b".
                    if (currImage.Name.Contains("bar"))
                    {
                        Grid parent = currImage.Parent as Grid;
                        if (parent != null && parent.Tag != null)
                        {
                            parent.Tag = "";
                        }
                    }
                    else if (currImage.Name.Contains("qr"))
                    {
                        if (currImage.Tag != null)
                        {
                            string[] qrPropetry = currImage.Tag.ToString().Split('_');
                            if (qrPropetry.Length >= 2)
                            {
                                currImage.Tag = qrPropetry[0] + "_" + qrPropetry[1];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 菜单项选择列名，改变文本
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void miColName_Click(object sender, RoutedEventArgs e)
        {
            // Binds the right-clicked control to the chosen column. It takes the value from the
            // selected grid row, inserts or overwrites the control's importDic entry, and calls
            // UpdateControl. A DockPanel target binds its first child RichTextBox.
            MenuItem mn = sender as MenuItem;
            string miHeader = "";
            if (mn != null)
            {
                miHeader = mn.Header.ToString();
            }

            // Without a selected grid row, the value comes from row 0. A table without rows gives
            // an empty text.
            int currRowIndex = dataGrid1.SelectedIndex;
            if (currRowIndex < 0)
            {
                currRowIndex = 0;
            }

            string colText = "";
            if (dtSource != null && dtSource.Rows.Count > 0)
            {
                // miHeader is the header of a column item built by the right-click handlers, so it
                // names a dtSource column.
                colText = dtSource.Rows[currRowIndex][miHeader].ToString();
            }

            // Assumes the clicked item sits in the submenu and that submenu sits directly in the
            // ContextMenu.
            var menu = ((MenuItem)(e.Source as MenuItem).Parent).Parent as ContextMenu;
            var target = menu.PlacementTarget;
            if (target is RichTextBox)
            {
                RichTextBox currRtb = target as RichTextBox;
                if (currRtb != null)
                {
                    if (importDic != null)
                    {
                        // Overwriting an existing key rebinds the control, while a new key binds
                        // it for the first time. Either way the control keeps a single entry.
                        if (importDic.ContainsKey(currRtb.Name))
                        {
                            importDic[currRtb.Name] = miHeader;
                        }
                        else
                        {
                            importDic.Add(currRtb.Name, miHeader);
                        }
                    }

                    UpdateControl(currRtb, currRtb.Name, miHeader, colText);
                }
            }
            else if (target is Image)
            {
                Image currImage = target as Image;
                if (currImage != null)
                {
                    if (importDic != null)
                    {
                        if (importDic.ContainsKey(currImage.Name))
                        {
                            importDic[currImage.Name] = miHeader;
                        }
                        else
                        {
                            importDic.Add(currImage.Name, miHeader);
                        }
                    }

                    UpdateControl(currImage, currImage.Name, miHeader, colText);
                }
            }
            else if (target is DockPanel)
            {
                DockPanel currDockPanel = target as DockPanel;
                if (currDockPanel != null)
                {
                    RichTextBox currRtb = currDockPanel.Children[0] as RichTextBox;
                    if (currRtb != null)
                    {
                        if (importDic != null)
                        {
                            if (importDic.ContainsKey(currRtb.Name))
                            {
                                importDic[currRtb.Name] = miHeader;
                            }
                            else
                            {
                                importDic.Add(currRtb.Name, miHeader);
                            }
                        }

                        UpdateControl(currRtb, currRtb.Name, miHeader, colText);
                    }
                }
            }
        }

        /// <summary>
        /// 导入数据库生成条码、二维码
        /// </summary>
        /// <param name="_barCodeModel"></param>
        private void SetImportBarCode(BarCodeModel _barCodeModel)
        {
            // The model is built fully by the caller, with content, column name and position, and
            // DrawBarCode draws the element from it.
            DrawBarCode(_barCodeModel);
        }
    }
}

/*
 * Builds and edits table elements on the label canvas and handles the cell-level interaction
 * inside them. A table is a ContentControl holding a border Grid, which holds the table Grid and
 * an outline Rectangle. The table Grid and the Rectangle share one timestamp suffix in their
 * registered names, so one can be found from the other. The table Grid interleaves star-sized cell
 * tracks with 1-pixel divider tracks; cells are RichTextBoxes named by row index, column index and
 * table name, and GridSplitters sit in the divider tracks. SetTable either creates a table through
 * CreateTableCells or resizes an existing one through the add and delete helpers, then restyles
 * dividers with SetTableLineStyle and pushes an undo record. The fields oldRows, newRow, oldCol
 * and newCol are shared by these methods and hold definition counts, not cell counts.
 */
using QUINModel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using RenviRo;

namespace RenviRo
{
    /// <summary>
    ///插入表格
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 插入表格
        /// </summary>
        /// <param name="insertTableModel"></param>
        void InsertTableWindow_TransfEvent(InsertTableModel insertTableModel)
        {
            // A null model leaves everything untouched; only a real model marks the document as
            // edited and reaches SetTable.
            if (insertTableModel != null)
            {
                Global.isEdit = true;
                SetTable(insertTableModel);
            }
        }
        /// <summary>
        /// 插入表格
        /// </summary>
        /// <param name="insertTableModel"></param>
        void SetTable(InsertTableModel insertTableModel)
        {
            // All later lookups go through this grid's name scope, so a null print grid ends the
            // method with no change.
            Grid labelGrid = GetPrintGrid();
            if (labelGrid != null)
            {
                if (insertTableModel != null)
                {
                    //修改表格
                    if (insertTableModel.isAgin)
                    {

                        // isAgin selects editing an existing table, found by the ContentControl
                        // name stored in the model; if no control of that name is registered,
                        // nothing is changed.
                        ContentControl cc = labelGrid.FindName(insertTableModel.ContentControlName) as ContentControl;
                        if (cc != null)
                        {
                            double HBefore = 0;
                            double VBefore = 0;
                            double WBefore = 0;
                            double EBefore = 0;
                            double RotateBefore = 0;

                            // Each Before value is the change from the current layout to the new
                            // one (new minus current), not the old value itself; for example an
                            // Hlength of 30 against a left margin of 10 gives 20. All of them go
                            // to the undo record at the end.
                            HBefore = (insertTableModel.Hlength - cc.Margin.Left);
                            VBefore = (insertTableModel.Vlength - cc.Margin.Top);
                            WBefore = (insertTableModel.Wlength - cc.Width);
                            EBefore = (insertTableModel.Elength - cc.Height);
                            // Only a RotateTransform yields a previous angle; any other or missing
                            // layout transform leaves RotateBefore at 0.
                            if (cc.LayoutTransform is RotateTransform)
                            {
                                RotateTransform rotate = cc.LayoutTransform as RotateTransform;
                                if (rotate != null)
                                {
                                    RotateBefore = rotate.Angle;
                                }
                            }





                            // The new rotation replaces the whole layout transform, which is why
                            // the previous angle is read first.
                            RotateTransform rt = new RotateTransform(insertTableModel.Rotate);
                            cc.LayoutTransform = rt;


                            DPI dPI = new DPI();
                            // The label width is the combo box text before the first 'm', so a
                            // value like "40mm" gives 40, which DPI converts to pixels.
                            double lableWidth = double.Parse(cb_lableWidth.SelectedValue.ToString().Split(new char[] { 'm' })[0]);
                            double outsideSize = dPI.GetMmToPx(lableWidth);
                            if (isHorizontal)
                            {
                                // In horizontal layout the bottom margin is made negative by half
                                // the gap between the tab control and the label size; an
                                // ActualHeight of 500 and an outsideSize of 300 give -100. The
                                // vertical layout applies the same rule to the right margin with
                                // ActualWidth.
                                double bottomMargin = -((tabControl_1.ActualHeight - outsideSize) / 2);
                                cc.Margin = new Thickness(insertTableModel.Hlength, insertTableModel.Vlength, 0, bottomMargin);
                            }
                            else
                            {
                                double rightMargin = -((tabControl_1.ActualWidth - outsideSize) / 2);
                                cc.Margin = new Thickness(insertTableModel.Hlength, insertTableModel.Vlength, rightMargin, 0);
                            }

                            cc.Height = insertTableModel.Elength;
                            cc.Width = insertTableModel.Wlength;

                            ///记录表格修改前行列

                            int oldRow = 1;

                            // A table's Tag holds its integer line style, set in both branches of
                            // this method, so the previous value is read before being overwritten;
                            // a missing Tag defaults to 1. It goes to the undo record in the
                            // oldRow slot.
                            if (cc.Tag != null)
                            {
                                oldRow = Convert.ToInt32(cc.Tag.ToString());
                            }
                            cc.Tag = insertTableModel.LineStyle;


                            // addrow and addcol end up as "addRow", "deleteRow" or empty (and the
                            // column equivalents), and the insert counts record definition counts
                            // before and after; all of them go to the undo record.
                            string addrow = "";
                            string addcol = "";
                            int oldInsertRow = 0;
                            int NewInsertRow = 0;
                            int oldInsertCol = 0;
                            int newInsertCol = 0;
                            // The table Grid is looked up by the model's tabControlName;
                            // SetAddTableRow, SetAddTableCol and SetTableLineStyle do nothing when
                            // it is null.
                            Grid tabMainGrid = labelGrid.FindName(insertTableModel.tabControlName) as Grid;

                            #region 修改表格行

                            // OldRows is a definition count, so (OldRows + 1) / 2 is the current
                            // number of cell rows; with OldRows 5 that is 3. Asking for 4 rows
                            // passes the test and newRow becomes 7, so definitions 5 and 6 are
                            // added. For an odd OldRows this test and the delete test below cannot
                            // both hold, because more cells means 2 × Rows - 1 exceeds OldRows.
                            if (insertTableModel.Rows > (insertTableModel.OldRows + 1) / 2)
                            {
                                addrow = "addRow";
                                // The shared fields are set here because SetAddTableRow receives
                                // them as its range; oldRows ends up equal to OldRows.
                                newRow = insertTableModel.OldRows;
                                oldRows = newRow;
                                newRow = insertTableModel.Rows + (insertTableModel.Rows - 1);
                                oldInsertRow = insertTableModel.OldRows;
                                NewInsertRow = newRow;

                                // Line style 1 only styles the new horizontal splitters for the
                                // moment; SetTableLineStyle below restyles every splitter to the
                                // model's style.
                                SetAddTableRow(tabMainGrid, oldRows, newRow, 1);

                            }

                            #endregion

                            #region 修改表格列

                            // Same rule for columns: with OldCol 5 (3 cell columns) and Col 5,
                            // newCol becomes 9 and the grid grows from 5 to 9 column definitions.
                            if (insertTableModel.Col > (insertTableModel.OldCol + 1) / 2)
                            {
                                addcol = "addCol";
                                newCol = insertTableModel.OldCol;
                                oldCol = newCol;
                                newCol = insertTableModel.Col + (insertTableModel.Col - 1);
                                oldInsertCol = insertTableModel.OldCol;
                                newInsertCol = newCol;

                                // As with rows, style 1 is replaced by SetTableLineStyle below.
                                SetAddTableCol(tabMainGrid, oldCol, newCol, 1);

                            }

                            #endregion

                            #region Xml导入表格修改行
                            // NewRow recomputes the target definition count apart from the shared
                            // newRow field; with OldRows 7 and Rows 2 it is 3, so
                            // SetDeleteTableRow gets the range from 3 to 7. When Rows equals the
                            // current cell count, neither adding nor deleting runs and addrow
                            // stays empty.
                            int NewRow = insertTableModel.Rows + (insertTableModel.Rows - 1);

                            if (insertTableModel.OldRows > NewRow)
                            {
                                addrow = "deleteRow";
                                NewInsertRow = NewRow;
                                oldInsertRow = insertTableModel.OldRows;
                                SetDeleteTableRow(tabMainGrid, NewRow, insertTableModel.OldRows);
                            }
                            #endregion
                            #region Xml导入表格修改列

                            // Columns follow the same rule; OldCol 9 and Col 3 give 5, so
                            // SetDeleteTableCol gets the range from 5 to 9.
                            int NewCol = insertTableModel.Col + (insertTableModel.Col - 1);

                            if (insertTableModel.OldCol > NewCol)
                            {
                                addcol = "deleteCol";
                                newInsertCol = NewCol;
                                oldInsertCol = insertTableModel.OldCol;
                                SetDeleteTableCol(tabMainGrid, NewCol, insertTableModel.OldCol);
                            }

                            #endregion 
                            // Runs after any additions, so newly added splitters also take the
                            // chosen style, and the outline Rectangle is updated to match.
                            SetTableLineStyle(tabMainGrid, insertTableModel.LineStyle);



                            // One EditTableProperty entry holds the layout deltas, the previous
                            // and new angle, the row and column changes and the old and new Tag
                            // values.
                            CommandStack.AddUndoTable(cc, tabMainGrid, CommandTypes.EditTableProperty, HBefore, VBefore, WBefore, EBefore, RotateBefore, insertTableModel.Rotate, addrow, oldInsertRow, NewInsertRow, addcol, oldInsertCol, newInsertCol, oldRow, insertTableModel.LineStyle);

                        }

                    }
                    else
                    {
                        ////清空选中项
                        ClearSelection(labelGrid);

                        // Reset so that CreateTableCells builds every row and column of the new
                        // table from index 0.
                        oldRows = 0;
                        oldCol = 0;
                        // The table's name is a fixed prefix plus the current time to the second.
                        string name = "cc_table" + DateTime.Now.ToString("yyyyMMddHHmmss");
                        // The control starts 4 pixels larger than the label grid, and the -2
                        // margins set below shift it so it overhangs the label's left and top
                        // edges by 2 pixels.
                        ContentControl contentControl = new ContentControl()
                        {
                            Width = labelGrid.ActualWidth + 4,
                            Height = labelGrid.ActualHeight + 4,
                            Name = name,
                            HorizontalAlignment = HorizontalAlignment.Left,
                            VerticalAlignment = VerticalAlignment.Top,
                            Margin = new Thickness(0)
                        };
                        DPI dPI = new DPI();
                        double lableWidth = double.Parse(cb_lableWidth.SelectedValue.ToString().Split(new char[] { 'm' })[0]);
                        double outsideSize = dPI.GetMmToPx(lableWidth);
                        // Same orientation rule as the edit branch: the tab-control gap sets a
                        // negative bottom margin in horizontal layout and a negative right margin
                        // otherwise.
                        if (isHorizontal)
                        {
                            double bottomMargin = -((tabControl_1.ActualHeight - outsideSize) / 2);
                            contentControl.Margin = new Thickness(-2, -2, -2, bottomMargin);
                        }
                        else
                        {
                            double rightMargin = -((tabControl_1.ActualWidth - outsideSize) / 2);
                            contentControl.Margin = new Thickness(-2, -2, rightMargin, -2);
                        }


                        // The control gets the DesignerItemStyle resource and the preview mouse
                        // handler, and its Tag stores the line style as the integer that the edit
                        // branch and the insert row and column handlers read back.
                        Style _DesignerItemStyle = (Style)this.FindResource("DesignerItemStyle");
                        contentControl.Style = _DesignerItemStyle;
                        contentControl.PreviewMouseLeftButtonDown += ContentControl_PreviewMouseLeftButtonDown;
                        contentControl.Tag = insertTableModel.LineStyle;


                        // A second timestamp names the inner elements; SetTableLineStyle relies on
                        // the tabMainGrid and tabBorder names sharing it, since it derives one
                        // name from the other by swapping the prefix.
                        string stamp = DateTime.Now.ToString("yyyyMMddHHmmss");

                        // gridBorder is the transparent container for the table Grid and its
                        // outline, and it carries the TabMenu2 context menu.
                        Grid gridBorder = new Grid()
                        {
                            Name = "gridBorder" + stamp,
                            Margin = new Thickness(0),
                            Background = Brushes.Transparent,
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                            VerticalAlignment = System.Windows.VerticalAlignment.Stretch,

                        };
                        //添加右键事件
                        gridBorder.ContextMenu = (ContextMenu)this.FindResource("TabMenu2");

                        // The outline Rectangle draws the table's outer border; SetTableLineStyle
                        // later sets its stroke colour and dash pattern.
                        Rectangle rectangle = new Rectangle()
                        {
                            Name = "tabBorder" + stamp,
                            Stroke = Brushes.Black,
                            StrokeThickness = 1,
                            Margin = new Thickness(1)

                        };

                        // tabMainGrid is the Grid that receives the row and column definitions,
                        // the cells and the splitters.
                        Grid tabMainGrid = new Grid()
                        {
                            Name = "tabMainGrid" + stamp,
                            Background = Brushes.White,
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                            VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                            Margin = new Thickness(1)

                        };

                        //如果启用移动传感器模式，那么表格上下左右各隔5个像素
                        if (Global.printerInfoModel.supportHeatSensitive)
                        {
                            // When the printer supports heat-sensitive mode, size and margin are
                            // replaced so the table sits 5 pixels inside each edge of the label
                            // grid, overriding the orientation margins set above.
                            contentControl.Width = labelGrid.ActualWidth - 10;
                            contentControl.Height = labelGrid.ActualHeight - 10;
                            contentControl.Margin = new Thickness(5, 5, 5, 5);
                        }
                        // The right margin is then recomputed as Left + Width - maxContrSize, and
                        // the bottom margin the same way from Top and Height, replacing whatever
                        // right or bottom margin was set above; Left -2, Width 404 and
                        // maxContrSize 1000 give a right margin of -598.
                        contentControl.Margin = new Thickness(contentControl.Margin.Left, contentControl.Margin.Top, -(maxContrSize - contentControl.Margin.Left - contentControl.Width), -(maxContrSize - contentControl.Margin.Top - contentControl.Height));
                        gridBorder.Children.Add(tabMainGrid);
                        contentControl.Content = gridBorder;
                        // The control is added to labelGrid before its name is registered, so that
                        // labelGrid.FindName in the edit branch can find it later.
                        labelGrid.Children.Add(contentControl);

                        labelGrid.RegisterName(name, contentControl);

                        contentControl.RegisterName("gridBorder" + stamp, gridBorder);
                        gridBorder.RegisterName("tabMainGrid" + stamp, tabMainGrid);
                        // The Rectangle is added after the table Grid, so it is drawn on top of
                        // the table's white background.
                        gridBorder.Children.Add(rectangle);
                        gridBorder.RegisterName("tabBorder" + stamp, rectangle);


                        // Cells are built only after the table Grid is in place and named, because
                        // CreateTableCells builds cell names from tabMainGrid.Name and registers
                        // them on it.
                        CreateTableCells(tabMainGrid, insertTableModel.Rows, insertTableModel.Col);
                        SetTableLineStyle(tabMainGrid, insertTableModel.LineStyle);
                        checkControlName = contentControl.Name;//记录选中的ContentControl名称，为后续图层判断使用。


                        Selector.SetIsSelected(contentControl, true);//设置为选中状态，方便显示用户刚创建的控件

                        //撤销和恢复
                        CommandStack.AddUndo(contentControl, CommandTypes.Add);

                        //设置拖拽
                        SetDrag();
                    }
                }
            }
        }
        /// <summary>
        /// 设置表格分割线样式
        /// </summary>
        /// <param name="tabMainGrid"></param>
        /// <param name="LineStyle"></param>
        void SetTableLineStyle(Grid tabMainGrid, int LineStyle)
        {
            if (tabMainGrid != null)
            {
                Style gridSplitterStyle = null;
                // Line styles 0, 1 and 2 map to the three splitter style resources; any other
                // value leaves the style null, so the loop below removes the explicit style from
                // every splitter.
                if (LineStyle == 0)
                {
                    gridSplitterStyle = (Style)this.FindResource("myGridSplitter0");
                }
                else if (LineStyle == 1)
                {
                    gridSplitterStyle = (Style)this.FindResource("myGridSplitter1");
                }
                else if (LineStyle == 2)
                {
                    gridSplitterStyle = (Style)this.FindResource("myGridSplitter2");
                }
                // The outline is found by name: the table Grid's name with its tabMainGrid prefix
                // replaced by tabBorder, which matches the pair created in SetTable. The border
                // Grid is taken to be the table Grid's parent.
                string tabBorderStr = tabMainGrid.Name.Replace("tabMainGrid", "tabBorder");
                Grid gridBorder = tabMainGrid.Parent as Grid;
                Rectangle rectangle = gridBorder.FindName(tabBorderStr) as Rectangle;
                if (rectangle != null)
                {
                    // Style 0 draws a light gray solid outline, 1 a black solid one and 2 a black
                    // outline dashed 5 on, 5 off; other values leave the outline unchanged.
                    if (LineStyle == 0)
                    {
                        rectangle.Stroke = Brushes.LightGray;
                        rectangle.StrokeDashArray = null;
                    }
                    else if (LineStyle == 2)
                    {
                        rectangle.Stroke = Brushes.Black;
                        rectangle.StrokeDashArray = new DoubleCollection() { 5, 5 };
                    }
                    else if (LineStyle == 1)
                    {
                        rectangle.Stroke = Brushes.Black;
                        rectangle.StrokeDashArray = null;
                    }
                }
                // Every GridSplitter in the table gets the style, both vertical and horizontal;
                // cells are left alone.
                for (int i = 0; i < tabMainGrid.Children.Count; i++)
                {
                    if (tabMainGrid.Children[i] is GridSplitter)
                    {
                        GridSplitter gridSplitter = tabMainGrid.Children[i] as GridSplitter;
                        gridSplitter.Style = gridSplitterStyle;
                    }
                }
            }
        }
        /// <summary>
        /// 生成RichTextBox控件
        /// </summary>
        /// <param name="tabMainGrid"></param>
        /// <param name="row"></param>
        /// <param name="col"></param>
        void CreateTableCells(Grid tabMainGrid, int row, int col)
        {
            // Row and column definitions interleave content tracks with 1-pixel divider tracks, so
            // n cells need 2n-1 definitions. For example, 3 rows give 5 definitions, with cells at
            // indices 0, 2 and 4 and dividers at 1 and 3. newRow and newCol keep these counts.
            newRow = row + (row - 1);
            newCol = col + (col - 1);
            #region 创建行
            // The counter is one-based, so odd i adds a star-sized cell track at an even index and
            // even i adds a 1-pixel divider. Starting at oldRows + 1 appends only beyond the
            // existing definitions; with oldRows 0 and row 3, i runs from 1 to 5 and adds star,
            // pixel, star, pixel, star.
            for (int i = oldRows + 1; i <= newRow; i++)
            {
                if (i % 2 != 0)
                {
                    tabMainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                }
                else
                {
                    tabMainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Pixel) });
                }
            }
            #endregion

            #region 创建列
            // Columns follow the same parity and append-only rule.
            for (int i = oldCol + 1; i <= newCol; i++)
            {
                if (i % 2 != 0)
                {
                    tabMainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                }
                else
                {
                    tabMainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Pixel) });
                }
            }
            #endregion

            TextPropertyModel textPropertyModel;
            #region 
            // Visits every row and column index from the old counts up to the last new index.
            // Cells go where both indices are even, vertical splitters go in row 0 at odd columns,
            // and horizontal splitters go in column 0 at odd rows; divider crossings get nothing.
            for (int j = oldCol; j <= newCol - 1; j++)
            {
                for (int y = oldRows; y <= newRow - 1; y++)
                {
                    //创建分割线
                    if (y == 0 && j % 2 != 0)
                    {
                        // Splitter names follow the cell scheme with a gs_ prefix, row then
                        // column, and end in the table name so they stay distinct across tables.
                        string GridSplitterName = "gs_" + y + "_" + j + "_" + tabMainGrid.Name;

                        //分割（垂直）
                        GridSplitter gridSplitter = new GridSplitter()
                        {
                            Name = GridSplitterName,
                            Width = 2,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            BorderThickness = new Thickness(0),

                            Background = Brushes.Black
                        };
                        Grid.SetRow(gridSplitter, y);
                        Grid.SetColumn(gridSplitter, j);
                        // A row span of 500 lets the single splitter placed in row 0 reach every
                        // row, including rows added later; Grid limits the span to the rows that
                        // exist.
                        Grid.SetRowSpan(gridSplitter, 500);
                        tabMainGrid.Children.Add(gridSplitter);
                        tabMainGrid.RegisterName(GridSplitterName, gridSplitter);
                    }
                    else
                    {
                        // The outer test only catches row 0 at an odd column, so this test still
                        // sees every position where both indices are even; for a 3 × 3 table those
                        // are rows and columns 0, 2 and 4.
                        if (j % 2 == 0 && y % 2 == 0)
                        {
                            //创建文本编辑框
                            textPropertyModel = new TextPropertyModel() { FontSize = "18" };
                            // Cell names carry the row index then the column index, both as
                            // definition indices, so the cell in the second row and first column
                            // is a_2_0_ followed by the table name.
                            // TabDocument_MouseLeftButtonDown parses them back in that order.
                            string RichTextName = "a_" + y + "_" + j + "_" + tabMainGrid.Name;
                            // The on-screen font size is 18 scaled by FontSizeScale, while the
                            // model keeps the unscaled "18" for the font size box.
                            RichTextBox richTextBox = new RichTextBox()
                            {
                                Name = RichTextName,
                                Margin = new Thickness(0),
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                BorderBrush = Brushes.Transparent,
                                FontSize = 18 * FontSizeScale,
                                FontFamily = new FontFamily(cb_FontFamily.SelectedValue.ToString()),
                                Tag = textPropertyModel,
                                VerticalContentAlignment = VerticalAlignment.Center,

                            };
                            // The document-level mouse handler drives Shift-click block selection,
                            // the focus handler fills the font boxes, and the text handler feeds
                            // undo.
                            richTextBox.Document = new FlowDocument() { LineHeight = 1, PagePadding = new Thickness(0) };
                            richTextBox.Document.MouseLeftButtonDown += TabDocument_MouseLeftButtonDown;
                            richTextBox.GotFocus += TabRichTextBox_GotFocus;
                            richTextBox.TextChanged += TabRichTextBox_TextChanged;
                            richTextBox.ContextMenu = (ContextMenu)this.FindResource("TabMenu");

                            Grid.SetColumn(richTextBox, j);
                            Grid.SetRow(richTextBox, y);

                            tabMainGrid.Children.Add(richTextBox);
                            tabMainGrid.RegisterName(RichTextName, richTextBox);
                        }
                        //横向
                        if (y % 2 != 0 && j == 0)
                        {

                            // Horizontal splitters are placed once per divider row in column 0 and
                            // span 500 columns, so they cross the whole table, including columns
                            // added later.
                            string GridSplitterName = "gs_" + y + "_" + j + "_" + tabMainGrid.Name;
                            //分割（水平）
                            GridSplitter gridSplitter = new GridSplitter()
                            {
                                Name = GridSplitterName,
                                Height = 2,
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                BorderThickness = new Thickness(0),
                                Background = Brushes.Black
                            };
                            Grid.SetRow(gridSplitter, y);
                            Grid.SetColumn(gridSplitter, j);
                            Grid.SetColumnSpan(gridSplitter, 500);

                            tabMainGrid.Children.Add(gridSplitter);
                            tabMainGrid.RegisterName(GridSplitterName, gridSplitter);
                        }
                    }
                }
            }
            #endregion
        }
        /// <summary>
        /// 表格里面的文本框修改文本事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TabRichTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any text change marks the document as edited, even when no undo entry is pushed.
            Global.isEdit = true;
            RichTextBox richtext = sender as RichTextBox;
            if (richtext != null)
            {
                TextRange txtRange = new TextRange(richtext.Document.ContentStart, richtext.Document.ContentEnd);
                // An undo entry is pushed only when the full text differs from the last recorded
                // text and neither an undo nor a data-grid update is running; the recorded text is
                // then updated.
                if (rtbLastText != txtRange.Text.ToString() && !isUndo &&!isDataGrid)
                {
                    this.rtbLastText = txtRange.Text.ToString();
                    CommandStack.AddUndo(richtext, CommandTypes.RichTextBoxEdit);

                }
                // isDataGrid is cleared after every text change, so setting it suppresses the undo
                // entry for the next change only.
                isDataGrid = false;
            }
        }


        /// <summary>
        /// 表格里面的文本框获取焦点事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TabRichTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            RichTextBox richtext = sender as RichTextBox;
            if (richtext != null)
            {

                ////获取TabMainGrid
                Grid parentGrid = richtext.Parent as Grid;
                if (parentGrid != null)
                {
                    Grid gridBorder = parentGrid.Parent as Grid;
                    if (gridBorder != null)
                    {
                        ContentControl cc = gridBorder.Parent as ContentControl;
                        if (cc != null)
                        {
                            ////取消选中整个表格控件状态
                            Selector.SetIsSelected(cc, false);
                        }

                    }
                }
                checkRichTextBoxName = richtext.Name;//记录表格中最后选中的RichTextBox控件，为后续样式设置使用。

                TextRange textRange = new TextRange(richtext.Document.ContentStart, richtext.Document.ContentEnd);

                TextPropertyModel textPropertyModel = richtext.Tag as TextPropertyModel;
                // An empty cell with no selection gets a font sized to its height: ActualHeight in
                // device-independent pixels times 72/96 gives points, floored, so a 40-pixel cell
                // gives 30. The model stores that size divided by FontSizeScale, the unscaled
                // value shown in the size box.
                if (string.IsNullOrWhiteSpace(richtext.Selection.Text) && string.IsNullOrWhiteSpace(textRange.Text))
                {
                    double size = Math.Floor(richtext.ActualHeight / 96 * 72);
                    richtext.FontSize = size;
                    textPropertyModel.FontSize = (Math.Floor(richtext.ActualHeight / 96 * 72 / FontSizeScale)).ToString();
                    richtext.Tag = textPropertyModel;
                }

                if (textPropertyModel != null)
                {
                    // The font boxes are refreshed from the focused cell: size from its model and
                    // family from the control.
                    cb_FontSize.Text = textPropertyModel.FontSize;
                }


                cb_FontFamily.Text = richtext.FontFamily.ToString();
            }
        }

        /// <summary>
        /// 表格里文本框单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TabDocument_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The sender is the cell's FlowDocument; its parent RichTextBox and that box's table
            // Grid are used to reach the other cells.
            FlowDocument flowDocument = sender as FlowDocument;
            RichTextBox richTextBox = flowDocument.Parent as RichTextBox;
            Grid gridParent = richTextBox.Parent as Grid;
            // isShift decides the mode: with Shift held the click extends a block selection,
            // without it the selection is cleared.
            if (isShift)
            {

                // The first Shift click fixes the anchor cell. Later Shift clicks do not clear
                // anchorCellName, so each one redraws the block from the same anchor.
                if (string.IsNullOrEmpty(anchorCellName))
                {
                    anchorCellName = richTextBox.Name;
                    // The name splits on '_' into prefix, row index, column index and table name,
                    // so x holds the row and y the column, both as definition indices.
                    string[] point1 = richTextBox.Name.Split(new char[] { '_' });
                    x1 = Convert.ToInt32(point1[1]);
                    y1 = Convert.ToInt32(point1[2]);
                    px1 = x1;
                    py1 = y1;
                    // Until a second cell is picked the block is the anchor cell alone.
                    px2 = px1;
                    py2 = py1;
                }
                else
                {
                    string[] point2 = richTextBox.Name.Split(new char[] { '_' });
                    x2 = Convert.ToInt32(point2[1]);
                    y2 = Convert.ToInt32(point2[2]);
                    int cx1;
                    int cx2;
                    int cy1;
                    int cy2 = 0;
                    // The two corners are ordered so that cx1 ≤ cx2 and cy1 ≤ cy2 whatever the
                    // click direction; anchor a_4_2 and a click on a_0_0 give rows 0 to 4 and
                    // columns 0 to 2.
                    if (x2 < x1)
                    {
                        cx2 = x1;
                        cx1 = x2;
                    }
                    else
                    {
                        cx2 = x2;
                        cx1 = x1;
                    }

                    if (y2 < y1)
                    {
                        cy2 = y1;
                        cy1 = y2;
                    }
                    else
                    {
                        cy2 = y2;
                        cy1 = y1;
                    }

                    // px1, px2, py1 and py2 keep the current block as ordered row and column
                    // bounds.
                    px1 = cx1;
                    px2 = cx2;
                    py1 = cy1;
                    py2 = cy2;

                    // Every cell is reset to white before the block is painted, so shrinking the
                    // block clears the cells that left it.
                    foreach (UIElement ui in gridParent.Children)
                    {
                        if (ui is RichTextBox)
                        {
                            RichTextBox ri = ui as RichTextBox;
                            ri.Background = Brushes.White;

                        }
                    }
                    // The loop walks every index in the block, odd divider indices included; no
                    // cell has an odd index in its name, so FindName returns null for those and
                    // they are skipped.
                    for (int i = cx1; i <= cx2; i++)
                    {

                        for (int j = cy1; j <= cy2; j++)
                        {
                            string richtextBoxName = "a_" + i + "_" + j + "_" + gridParent.Name;
                            RichTextBox rBox = gridParent.FindName(richtextBoxName) as RichTextBox;
                            if (rBox != null)
                            {
                                rBox.Background = Brushes.Black;
                            }
                        }
                    }

                }
                // The clicked cell is painted black on both Shift paths, which covers the anchor
                // click before any block exists.
                richTextBox.Background = Brushes.Black;

            }
            else
            {
                // A plain click ends block selection: the anchor and both corners are cleared and
                // every cell in this table goes back to white.
                anchorCellName = "";
                y2 = y1 = x2 = x1 = 0;

                foreach (UIElement ui in gridParent.Children)
                {
                    if (ui is RichTextBox)
                    {
                        RichTextBox ri = ui as RichTextBox;
                        ri.Background = Brushes.White;
                    }
                }
            }
        }
        /// <summary>
        /// 获取表格分割线样式
        /// </summary>
        /// <returns></returns>
        private Style GetTableLineStyle(int LineStyle)
        {
            // Same mapping as SetTableLineStyle, but it returns the style for a single splitter;
            // values other than 0, 1 or 2 give null.
            Style gridSplitterStyle = null;
            if (LineStyle == 0)
            {
                gridSplitterStyle = (Style)this.FindResource("myGridSplitter0");
            }
            else if (LineStyle == 1)
            {
                gridSplitterStyle = (Style)this.FindResource("myGridSplitter1");
            }
            else if (LineStyle == 2)
            {
                gridSplitterStyle = (Style)this.FindResource("myGridSplitter2");
            }
            return gridSplitterStyle;
        }
        /// <summary>
        /// 表格右键插入行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void tab_insert_row_Click(object sender, RoutedEventArgs e)
        {
            // The click comes from a sub-item of a menu item in the cell's context menu;
            // PlacementTarget is the element the menu was opened on, and only a cell leads to any
            // change.
            UIElement rt = ((((e.Source as MenuItem).Parent as MenuItem).Parent as ContextMenu).PlacementTarget);
            if (rt is RichTextBox)
            {
                RichTextBox tab = rt as RichTextBox;
                if (tab != null)
                {
                    Grid tabMainGrid = tab.Parent as Grid;
                    if (tabMainGrid != null)
                    {
                        // Each insert adds one divider definition and one cell row to this table, so
                        // its count grows by 2, for example from 5 to 7.
                        oldRows = tabMainGrid.RowDefinitions.Count;
                        newRow = oldRows + 2;
                        // The table's line style is read from the ContentControl's Tag, two
                        // parents up, so the new horizontal splitter matches the existing ones.
                        Grid gridBorder = tabMainGrid.Parent as Grid;
                        ContentControl cc = gridBorder.Parent as ContentControl;
                        SetAddTableRow(tabMainGrid, oldRows, newRow, Convert.ToInt32(cc.Tag.ToString()));

                        // The undo entry carries no position, size or rotation change, only the
                        // row definition counts before and after.
                        CommandStack.AddUndoTable(cc, tabMainGrid, CommandTypes.EditTableProperty, 0, 0, 0, 0, 0, 0, "addRow", oldRows, newRow, "", 0, 0, 1,1);

                    }
                }
            }

        }
        /// <summary>
        /// 插入行
        /// </summary>
        /// <param name="tabMainGrid"></param>
        /// <param name="oldRows"></param>
        /// <param name="newRow"></param>
        void SetAddTableRow(Grid tabMainGrid, int oldRows, int newRow, int LineStyle)
        {
            if (tabMainGrid != null)
            {
                // anchorCellName is set while a Shift block selection is under way; that selection
                // is cleared before rows are added.
                if (!string.IsNullOrEmpty(anchorCellName))
                {
                    ClearCheck(tabMainGrid);
                }
                double lineHeight = 0;
                // Before rows are added, each cell row's height becomes a star weight equal to its
                // current actual height, so existing rows keep their proportions when a new star
                // row joins; heights of 40, 40 and 60 become weights 40, 40 and 60. lineHeight
                // ends as the last cell row's height and becomes the new row's weight, so the new
                // row matches the bottom row.
                for (int i = 0; i < tabMainGrid.RowDefinitions.Count; i++)
                {
                    RowDefinition rowDefinition = tabMainGrid.RowDefinitions[i];
                    if (i % 2 == 0)
                    {
                        rowDefinition.Height = new GridLength(tabMainGrid.RowDefinitions[i].ActualHeight, GridUnitType.Star);
                        lineHeight = tabMainGrid.RowDefinitions[i].ActualHeight;
                    }

                }


                // Follows the same parity rule as CreateTableCells. With an odd oldRows such as 5, i
                // = 6 adds a 1-pixel divider and i = 7 adds a cell row.
                for (int i = oldRows + 1; i <= newRow; i++)
                {
                    if (i % 2 != 0)
                        tabMainGrid.RowDefinitions.Add(
                            new RowDefinition() { Height = new GridLength(lineHeight, GridUnitType.Star) });
                    else
                        tabMainGrid.RowDefinitions.Add(
                            new RowDefinition() { Height = new GridLength(1, GridUnitType.Pixel) });
                }

                TextPropertyModel textPropertyModel;
                RichTextBox richTextBoxTab = null;
                // Builds only the new rows, from the bottom up, across this table's columns.
                for (int y = newRow - 1; y > oldRows - 1; y--)
                {
                    // j covers every current column definition, so a cell is made at each even
                    // column index. No vertical splitters are made here: those from
                    // CreateTableCells span 500 rows and already reach the new rows.
                    for (int j = 0; j < tabMainGrid.ColumnDefinitions.Count; j++)
                    {
                        if (j % 2 == 0 && y % 2 == 0)
                        {
                            textPropertyModel = new TextPropertyModel() { FontSize = "18" };
                            string RichTextName = "a_" + y + "_" + j + "_" + tabMainGrid.Name;
                            // New cells get the same naming, handlers and context menu as in
                            // CreateTableCells, so selection, focus and undo work on them too.
                            richTextBoxTab = new RichTextBox()
                            {
                                Name = RichTextName,
                                Margin = new Thickness(0),
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                BorderBrush = Brushes.Transparent,
                                FontFamily = new FontFamily(cb_FontFamily.SelectedValue.ToString()),
                                Tag = textPropertyModel,
                            };
                            richTextBoxTab.Document = new FlowDocument() { LineHeight = 1, PagePadding = new Thickness(0) };
                            richTextBoxTab.Document.MouseLeftButtonDown += TabDocument_MouseLeftButtonDown;

                            richTextBoxTab.ContextMenu = (ContextMenu)this.FindResource("TabMenu");
                            richTextBoxTab.GotFocus += TabRichTextBox_GotFocus;
                            richTextBoxTab.TextChanged += TabRichTextBox_TextChanged;
                            Grid.SetColumn(richTextBoxTab, j);
                            Grid.SetRow(richTextBoxTab, y);
                            tabMainGrid.Children.Add(richTextBoxTab);
                            tabMainGrid.RegisterName(RichTextName, richTextBoxTab);
                        }

                        //横向
                        if (y % 2 != 0 && j == 0)
                        {
                            string GridSplitterName = "gs_" + y + "_" + j + "_" + tabMainGrid.Name;
                            //分割（水平）
                            GridSplitter gridSplitter = new GridSplitter()
                            {
                                Name = GridSplitterName,
                                Height = 2,
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                BorderThickness = new Thickness(0),
                                Background = Brushes.Black
                            };

                            // The splitter is styled here directly from the given line style,
                            // because the insert handlers do not call SetTableLineStyle
                            // afterwards.
                            gridSplitter.Style = GetTableLineStyle(LineStyle);
                            Grid.SetRow(gridSplitter, y);
                            Grid.SetColumn(gridSplitter, j);
                            Grid.SetColumnSpan(gridSplitter, 500);

                            tabMainGrid.Children.Add(gridSplitter);
                            tabMainGrid.RegisterName(GridSplitterName, gridSplitter);
                        }

                    }
                }
                // When there is more than one row definition, the table context menu is updated
                // with the new row and column definition counts.
                if (tabMainGrid.RowDefinitions.Count > 1)
                {
                    SetTableContextMenu(tabMainGrid.RowDefinitions.Count, tabMainGrid.ColumnDefinitions.Count);
                }
            }

        }
        /// <summary>
        /// 表格右键插入列
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void tab_insert_col_Click(object sender, RoutedEventArgs e)
        {
            // The target cell is found as in the row handler, from the element the context menu
            // was opened on.
            UIElement rt = ((((e.Source as MenuItem).Parent as MenuItem).Parent as ContextMenu).PlacementTarget);
            if (rt is RichTextBox)
            {
                RichTextBox tab = rt as RichTextBox;
                if (tab != null)
                {
                    Grid tabMainGrid = tab.Parent as Grid;
                    if (tabMainGrid != null)
                    {
                        // As with rows, one divider column and one cell column are added to this
                        // table, so its count grows by 2.
                        oldCol = tabMainGrid.ColumnDefinitions.Count;
                        newCol = oldCol + 2;
                        Grid gridBorder = tabMainGrid.Parent as Grid;
                        ContentControl cc = gridBorder.Parent as ContentControl;
                        // SetAddTableCol gets the line style from the table's Tag, as with rows.
                        SetAddTableCol(tabMainGrid, oldCol, newCol, Convert.ToInt32(cc.Tag.ToString()));

                        // The undo entry records only the column definition counts before and
                        // after, with no layout change.
                        CommandStack.AddUndoTable(cc, tabMainGrid, CommandTypes.EditTableProperty, 0, 0, 0, 0, 0, 0, "", 0, 0, "addCol", oldCol, newCol, 1,1);
                    }
                }
            }

        }
    }
}

/*
 * Edits tables held in a WPF Grid: even-indexed rows and columns hold RichTextBox cells, and
 * odd-indexed ones hold GridSplitter lines. Every child is named prefix_row_col_gridName and
 * registered, so FindName and the handlers here can find it by position. Adding columns builds new
 * cells and splitters. The context-menu handlers delete a row or column, merge or split the cell
 * at the selection corners px1/py1/px2/py2, or open a dialog whose TransfEvent resizes a row or
 * column and caps font sizes. All handlers share anchorCellName, newRow, newCol and importDic,
 * clear highlights before changing the layout, and rename and re-register every child that moves.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using QUINModel;
using TabControlWithClose;

namespace RenviRo
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 表格

        #region 添加列
        /// <summary>
        /// 数量变化 加减
        /// </summary>
        /// <param name="tabMainGrid"></param>
        /// <param name="oldCol"></param>
        /// <param name="newCol"></param>
        private void SetAddTableCol(System.Windows.Controls.Grid tabMainGrid, int oldCol, int newCol, int LineStyle)
        {
            if (tabMainGrid != null)
            {
                // A non-empty anchorCellName means cells may still carry a highlight. It is cleared
                // before the layout changes.
                if (!string.IsNullOrEmpty(anchorCellName))
                {
                    ClearCheck(tabMainGrid);
                }

                //最新列宽
                double maxW = 0;

                //设置列宽比率
                for (int i = 0; i < tabMainGrid.ColumnDefinitions.Count; i++)
                {
                    // Each even (cell) column is switched from its current size to a star width
                    // equal to its rendered width, so the existing widths keep their proportions
                    // after columns are added. Odd line columns keep whatever size they had.
                    var C = tabMainGrid.ColumnDefinitions[i];

                    if (i % 2 == 0)
                    {
                        C.Width = new GridLength(tabMainGrid.ColumnDefinitions[i].ActualWidth, GridUnitType.Star);
                        // This is overwritten on each even column, so after the loop it holds the
                        // last cell column's width. For example, rendered widths 120, 1, 80 give
                        // maxW 80, with the two cell columns at 120* and 80*.
                        maxW = tabMainGrid.ColumnDefinitions[i].ActualWidth;
                    }
                }

                // oldCol and newCol are ColumnDefinition counts. When the grid holds oldCol
                // definitions on entry, the definition added for loop value i lands at index i-1.
                // So odd i adds an even-indexed cell column of maxW stars, and even i adds a
                // 1-pixel line column. For oldCol 1 and newCol 3: i=2 adds index 1 (the line), and
                // i=3 adds index 2 (the cell).
                for (int i = oldCol + 1; i <= newCol; i++)
                {
                    if (i % 2 != 0)
                    {
                        System.Windows.Controls.ColumnDefinition colDef = new System.Windows.Controls.ColumnDefinition();
                        colDef.Width = new GridLength(maxW, GridUnitType.Star);
                        tabMainGrid.ColumnDefinitions.Add(colDef);
                    }
                    else
                    {
                        System.Windows.Controls.ColumnDefinition colDef = new System.Windows.Controls.ColumnDefinition();
                        colDef.Width = new GridLength(1, GridUnitType.Pixel);
                        tabMainGrid.ColumnDefinitions.Add(colDef);
                    }
                }
                System.Windows.Controls.RichTextBox rtb = null;

                // Walks the new column indices from newCol-1 down to oldCol, and within each
                // column every existing row. An odd column gets one splitter, in row 0 only; an
                // even column gets a cell in every even row. Continuing the example, column 2 gets
                // cells in rows 0, 2 and 4, and column 1 gets one splitter.
                for (int cols = newCol - 1; cols > oldCol - 1; cols--)
                {
                    for (int rows = 0; rows < tabMainGrid.RowDefinitions.Count; rows++)
                    {
                        if (rows == 0 && cols % 2 != 0)
                        {
                            // The delete and resize handlers split this name on '_' and read part
                            // 1 as the row and part 2 as the column. Both names and grid positions
                            // must therefore follow this pattern.
                            string name = "gs_" + rows + "_" + cols + "_" + tabMainGrid.Name;
                            System.Windows.Controls.GridSplitter gridsplitter1 = new System.Windows.Controls.GridSplitter()
                            {
                                Name = name,
                                Width = 2,
                                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                                BorderThickness = new Thickness(0) ,
                                Background = System.Windows.Media.Brushes.Black,
                            };
                            // The style is applied after the initializer. Local values set above,
                            // such as Width and Background, still take precedence over setters in
                            // that style; only properties left unset locally come from it.
                            gridsplitter1.Style = GetTableLineStyle(LineStyle);

                            Grid.SetColumn(gridsplitter1, cols);
                            Grid.SetRow(gridsplitter1, rows);

                            // One splitter in row 0 with a span of 500 covers the whole column
                            // height. Grid limits a span to the rows it actually has, so rows
                            // added later are covered too, as long as the table stays under 500
                            // rows.
                            Grid.SetRowSpan(gridsplitter1, 500);

                            tabMainGrid.Children.Add(gridsplitter1);

                            // Registering the splitter in the table's name scope lets FindName
                            // resolve it later. RegisterName throws if the name is already in use,
                            // so this column must not already have a splitter registered under
                            // this name.
                            tabMainGrid.RegisterName(name, gridsplitter1);
                        }
                        else if (rows % 2 == 0 && cols % 2 == 0)
                        {
                            // Each cell carries its own TextPropertyModel in Tag. The font size is
                            // stored there as a string, starting at 18, and SetTableRowHeight may
                            // later rewrite it.
                            TextPropertyModel textmode = new TextPropertyModel();

                            textmode.FontSize = "18";

                            string name = "a_" + rows + "_" + cols + "_" + tabMainGrid.Name;
                            // The font family comes from the font combo box's current selection,
                            // so that box must have a selected value whenever columns are added.
                            rtb = new System.Windows.Controls.RichTextBox()
                            {
                                Name = name,
                                Margin = new Thickness(0),
                                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                                VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                                BorderBrush = System.Windows.Media.Brushes.Transparent,
                                FontFamily = new System.Windows.Media.FontFamily(cb_FontFamily.SelectedValue.ToString()),
                                Tag = textmode,
                            };

                            rtb.Document = new FlowDocument();

                            // With the default line stacking strategy, a LineHeight of 1 lets each
                            // line take the height of its tallest content. Zero page padding
                            // removes the document's default inner margin, so the text sits tight
                            // against the cell edges.
                            rtb.Document.LineHeight = 1;
                            rtb.Document.PagePadding = new Thickness(0);
                            // Every cell gets the same handlers and the shared TabMenu context
                            // menu. The menu handlers below find the right-clicked cell again
                            // through ContextMenu.PlacementTarget.
                            rtb.Document.MouseLeftButtonDown += TabDocument_MouseLeftButtonDown;
                            rtb.ContextMenu = (System.Windows.Controls.ContextMenu)(this.FindResource("TabMenu"));
                            rtb.GotFocus += TabRichTextBox_GotFocus;
                            rtb.TextChanged += TabRichTextBox_TextChanged;

                            Grid.SetColumn(rtb, cols);
                            Grid.SetRow(rtb, rows);

                            tabMainGrid.Children.Add(rtb);

                            // Cells are registered like splitters, so the resize handler and
                            // SetTableRowHeight can look them up by name with FindName.
                            tabMainGrid.RegisterName(name, rtb);
                        }
                    }
                }
                // SetTableContextMenu receives definition counts, not cell counts. With more than
                // one column definition it enables merge, split and delete column, and it sets
                // delete row from the row count.
                if (tabMainGrid.ColumnDefinitions.Count > 1)
                {
                    SetTableContextMenu(tabMainGrid.RowDefinitions.Count, tabMainGrid.ColumnDefinitions.Count);
                }
            }
        }
        #endregion

        #region 添加行

        /// <summary>
        /// RTB 菜单 删除行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tab_delete_row_Click(object sender, RoutedEventArgs e)
        {
            // The delete items sit in a submenu: the clicked MenuItem's parent is the submenu
            // item, and that item's parent is the ContextMenu. PlacementTarget is then the cell
            // that was right-clicked.
            UIElement src = ((System.Windows.Controls.ContextMenu)((System.Windows.Controls.MenuItem)((System.Windows.Controls.MenuItem)e.Source).Parent).Parent).PlacementTarget;
            if (src is System.Windows.Controls.RichTextBox)
            {
                System.Windows.Controls.RichTextBox rtb_r = (System.Windows.Controls.RichTextBox)src;
                if (rtb_r != null)
                {
                    // Only a cell placed directly in a table Grid is handled; for any other
                    // placement target the click does nothing.
                    System.Windows.Controls.Grid printGrid = rtb_r.Parent as System.Windows.Controls.Grid;
                    if (printGrid != null)
                    {
                        //行数大于1行才删除
                        if (printGrid.RowDefinitions.Count > 1)
                        {
                            if (!string.IsNullOrEmpty(anchorCellName))
                            {
                                ClearCheck(printGrid);
                            }
                            // Part 1 of the name is the cell's row definition index, which is even
                            // for every cell.
                            string[] rowColArr = rtb_r.Name.Split('_');
                            int rowIndex = Convert.ToInt32(rowColArr[1]);
                            int colIndex = Convert.ToInt32(rowColArr[2]);
                            // Removes two row definitions: the cell row and the line row below it,
                            // or, for the last row, the line row above it. With rows 0-4 and
                            // rowIndex 2: at i=2 index 2 goes (4 left), then at i=3 index 2 goes
                            // again, which was old line row 3, leaving old rows 0, 1 and 4. With
                            // rowIndex 4: index 4 goes, rowIndex now equals Count, so index 3 goes
                            // too, and the loop ends as i passes Count.
                            for (int i = 0; i <= printGrid.RowDefinitions.Count; i++)
                            {
                                if (i == rowIndex)
                                {
                                    printGrid.RowDefinitions.RemoveAt(rowIndex);
                                    if (rowIndex == printGrid.RowDefinitions.Count)
                                    {
                                        printGrid.RowDefinitions.RemoveAt(rowIndex - 1);
                                    }
                                }
                                if (i == rowIndex + 1)
                                {
                                    printGrid.RowDefinitions.RemoveAt(rowIndex);
                                }
                            }
                            // newRow now holds the reduced definition count. The old count was
                            // newRow+2, so rowIndex < newRow+1 means the deleted row was not the
                            // last one.
                            newRow = printGrid.RowDefinitions.Count;
                            for (int i = 0; i < printGrid.Children.Count; i++)
                            {
                                int row = Grid.GetRow(printGrid.Children[i]);
                                // For any row but the last, cells in the deleted row and splitters
                                // in the line row below it are removed. Only RichTextBoxes are
                                // taken from rowIndex itself, so the column splitters anchored in
                                // row 0 survive when the first row is deleted.
                                if (rowIndex >= 0 && rowIndex < newRow + 2 - 1)
                                {
                                    if (row == rowIndex)
                                    {
                                        if (printGrid.Children[i] is System.Windows.Controls.RichTextBox)
                                        {
                                            System.Windows.Controls.RichTextBox rtb_l = printGrid.Children[i] as System.Windows.Controls.RichTextBox;
                                            if (rtb_l != null)
                                            {
                                                // RemoveBoundColumn runs on each removed cell while
                                                // the cell still holds its name and is still in the
                                                // grid.
                                                RemoveBoundColumn(rtb_l);
                                                rtb_l.UnregisterName(rtb_l.Name);
                                            }
                                            printGrid.Children.Remove(printGrid.Children[i]);
                                            // Stepping back keeps the child that slides into index
                                            // i from being skipped. Every removal in these loops
                                            // does the same.
                                            i--;
                                        }
                                    }
                                    else if (row == rowIndex + 1)
                                    {
                                        if (printGrid.Children[i] is System.Windows.Controls.GridSplitter)
                                        {
                                            System.Windows.Controls.GridSplitter gp = printGrid.Children[i] as System.Windows.Controls.GridSplitter;
                                            if (gp != null)
                                            {
                                                gp.UnregisterName(gp.Name);
                                            }
                                            printGrid.Children.Remove(printGrid.Children[i]);
                                            i--;
                                        }
                                    }
                                }
                                else if (rowIndex >= newRow + 2 - 1)
                                {
                                    // rowIndex >= newRow+1 means the last row was deleted. With 5
                                    // old rows, newRow is 3 and rowIndex 4 lands here, so the line
                                    // splitters in row 3, above the deleted row, are removed
                                    // instead.
                                    if (row == rowIndex)
                                    {
                                        if (printGrid.Children[i] is System.Windows.Controls.RichTextBox)
                                        {
                                            System.Windows.Controls.RichTextBox rtb_l = printGrid.Children[i] as System.Windows.Controls.RichTextBox;
                                            if (rtb_l != null)
                                            {
                                                RemoveBoundColumn(rtb_l);
                                                rtb_l.UnregisterName(rtb_l.Name);
                                            }
                                            printGrid.Children.Remove(printGrid.Children[i]);
                                            i--;
                                        }
                                    }
                                    else if (row == rowIndex - 1)
                                    {
                                        if (printGrid.Children[i] is System.Windows.Controls.GridSplitter)
                                        {
                                            System.Windows.Controls.GridSplitter gp = printGrid.Children[i] as System.Windows.Controls.GridSplitter;
                                            if (gp != null)
                                            {
                                                gp.UnregisterName(gp.Name);
                                            }
                                            printGrid.Children.Remove(printGrid.Children[i]);
                                            i--;
                                        }
                                    }
                                }
                            }
                            // Every child below the deleted row moves up two grid rows (one cell
                            // row plus one line row), and its name is rebuilt with the new row so
                            // name and position stay equal. For example, after deleting row 2,
                            // a_4_0_T becomes a_2_0_T.
                            for (int i = 0; i < printGrid.Children.Count; i++)
                            {
                                int rowNum = Grid.GetRow(printGrid.Children[i]);
                                if (rowNum > rowIndex)
                                {
                                    int shiftedRow = rowNum - 2;
                                    if (printGrid.Children[i] is System.Windows.Controls.RichTextBox)
                                    {
                                        System.Windows.Controls.RichTextBox rtb_l = printGrid.Children[i] as System.Windows.Controls.RichTextBox;
                                        string rtbName = rtb_l.Name;
                                        rtb_l.UnregisterName(rtbName);
                                        string[] arr = rtbName.Split('_');
                                        // Only part 1 changes. Parts 0, 2 and 3 are copied back,
                                        // so the prefix, the column and the table name are kept.
                                        string newRtbName = arr[0] + "_" + shiftedRow + "_" + arr[2] + "_" + arr[3];
                                        Grid.SetRow(rtb_l, shiftedRow);
                                        rtb_l.Name = newRtbName;
                                        // The old name was unregistered first, because
                                        // RegisterName throws on a name that is still in use, for
                                        // instance when two rows swap names during a shift.
                                        printGrid.RegisterName(newRtbName, rtb_l);

                                        //更新修改字段的表格坐标
                                        if (importDic != null && importDic.ContainsKey(rtbName))
                                        {
                                            // importDic is keyed by cell name. ToDictionary builds
                                            // a new dictionary with only the matching key renamed,
                                            // so the entry follows the moved cell.
                                            importDic = importDic.ToDictionary(k => k.Key == rtbName ? newRtbName : k.Key, k => k.Value);
                                        }
                                    }
                                    // A child is either a cell or a splitter, so at most one of
                                    // the two renaming branches applies to it.
                                    if (printGrid.Children[i] is System.Windows.Controls.GridSplitter)
                                    {
                                        System.Windows.Controls.GridSplitter gp = printGrid.Children[i] as System.Windows.Controls.GridSplitter;
                                        string rtbName = gp.Name;
                                        gp.UnregisterName(rtbName);
                                        string[] arr = rtbName.Split('_');
                                        string newRtbName = arr[0] + "_" + shiftedRow + "_" + arr[2] + "_" + arr[3];
                                        Grid.SetRow(gp, shiftedRow);
                                        gp.Name = newRtbName;
                                        printGrid.RegisterName(newRtbName, gp);
                                    }
                                }
                            }
                            // Here the menu is updated only when the table falls to a single row
                            // definition, which disables delete row.
                            if (printGrid.RowDefinitions.Count == 1)
                            {
                                SetTableContextMenu(printGrid.RowDefinitions.Count, printGrid.ColumnDefinitions.Count);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 设置 新行数 与 旧行数 变化 行数加减
        /// </summary>
        /// <param name="tabMainGrid"></param>
        /// <param name="newRows"></param>
        /// <param name="oldRows"></param>
        private void SetDeleteTableRow(System.Windows.Controls.Grid tabMainGrid, int newRows, int oldRows)
        {
            if (tabMainGrid != null)
            {
                newRow = newRows;
                // newRows is a definition count. RemoveAt(i) followed by i-- keeps removing index
                // newRows until Count equals newRows; with 7 definitions and newRows 3, indices 3
                // to 6 go.
                for (int i = newRows; i < tabMainGrid.RowDefinitions.Count; i++)
                {
                    tabMainGrid.RowDefinitions.RemoveAt(i);
                    i--;
                }
                // Removes every splitter or cell whose name gives a row at or past newRows. Column
                // splitters are named with row 0, so they stay unless newRows is 0.
                for (int i = 0; i < tabMainGrid.Children.Count; i++)
                {
                    if (tabMainGrid.Children[i] is System.Windows.Controls.GridSplitter)
                    {
                        System.Windows.Controls.GridSplitter gp = tabMainGrid.Children[i] as System.Windows.Controls.GridSplitter;
                        string[] curr = gp.Name.Split('_');
                        // The row is read from the name, not from Grid.GetRow, so this relies on
                        // names matching positions, which the delete handlers maintain.
                        if (Convert.ToInt32(curr[1]) >= newRows)
                        {
                            // The name is unregistered before removal. Otherwise the name scope
                            // would still hold it, and registering the same name when the row is
                            // added again would throw.
                            tabMainGrid.UnregisterName(gp.Name);
                            tabMainGrid.Children.Remove(tabMainGrid.Children[i]);

                            i--;
                        }
                    }
                    else if (tabMainGrid.Children[i] is System.Windows.Controls.RichTextBox)
                    {
                        System.Windows.Controls.RichTextBox rtb = tabMainGrid.Children[i] as System.Windows.Controls.RichTextBox;
                        string[] curr = rtb.Name.Split('_');
                        if (Convert.ToInt32(curr[1]) >= newRows)
                        {
                            tabMainGrid.UnregisterName(rtb.Name);
                            tabMainGrid.Children.Remove(tabMainGrid.Children[i]);

                            i--;
                        }
                    }
                }
            }
        }
        #endregion

        #region 删除列

        /// <summary>
        /// 右键菜单 删除列
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tab_delete_col_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same route as delete row: from the submenu item to the ContextMenu, whose
            // PlacementTarget is the clicked cell.
            UIElement src = ((System.Windows.Controls.ContextMenu)((System.Windows.Controls.MenuItem)((System.Windows.Controls.MenuItem)e.Source).Parent).Parent).PlacementTarget;
            if (src is System.Windows.Controls.RichTextBox)
            {
                System.Windows.Controls.RichTextBox rtb_r = (System.Windows.Controls.RichTextBox)src;
                if (rtb_r != null)
                {
                    System.Windows.Controls.Grid printGrid = rtb_r.Parent as System.Windows.Controls.Grid;
                    if (printGrid != null)
                    {
                        //列数大于1列才删除
                        if (printGrid.ColumnDefinitions.Count > 1)
                        {
                            if (!string.IsNullOrEmpty(anchorCellName))
                            {
                                ClearCheck(printGrid);
                            }
                            // Part 2 of the name is the cell's column definition index.
                            string[] rowColArr = rtb_r.Name.Split('_');
                            int rowIndex = Convert.ToInt32(rowColArr[1]);
                            int colIndex = Convert.ToInt32(rowColArr[2]);
                            // Takes out the cell column and the line column to its right, or, for
                            // the last column, the line column to its left. With columns 0-4 and
                            // colIndex 0: i=0 removes index 0, then i=1 removes index 0 again (old
                            // line column 1), leaving old columns 2, 3 and 4.
                            for (int i = 0; i <= printGrid.ColumnDefinitions.Count; i++)
                            {
                                if (i == colIndex)
                                {
                                    printGrid.ColumnDefinitions.RemoveAt(colIndex);
                                    if (colIndex == printGrid.ColumnDefinitions.Count)
                                    {
                                        printGrid.ColumnDefinitions.RemoveAt(colIndex - 1);
                                    }
                                }
                                if (i == colIndex + 1)
                                {
                                    printGrid.ColumnDefinitions.RemoveAt(colIndex);
                                }
                            }
                            // newCol, which SetTableRowHeight also reads, becomes the reduced
                            // count. The old count was newCol+2, so colIndex >= newCol+1 marks the
                            // last column.
                            newCol = printGrid.ColumnDefinitions.Count;
                            for (int i = 0; i < printGrid.Children.Count; i++)
                            {
                                int col = Grid.GetColumn(printGrid.Children[i]);
                                // All cells in the deleted column are removed, plus the splitters
                                // in the neighbouring line column. Splitters are sought in column
                                // colIndex+1, or in colIndex-1 when the last column is deleted.
                                if (colIndex >= 0 && colIndex < newCol + 2 - 1)
                                {
                                    if (col == colIndex)
                                    {
                                        if (printGrid.Children[i] is System.Windows.Controls.RichTextBox)
                                        {
                                            System.Windows.Controls.RichTextBox rtb_l = printGrid.Children[i] as System.Windows.Controls.RichTextBox;
                                            if (rtb_l != null)
                                            {
                                                RemoveBoundColumn(rtb_l);
                                                rtb_l.UnregisterName(rtb_l.Name);
                                            }
                                            printGrid.Children.Remove(printGrid.Children[i]);
                                            i--;
                                        }

                                    }
                                    else if (col == colIndex + 1)
                                    {
                                        if (printGrid.Children[i] is System.Windows.Controls.GridSplitter)
                                        {
                                            System.Windows.Controls.GridSplitter gp = printGrid.Children[i] as System.Windows.Controls.GridSplitter;
                                            if (gp != null)
                                            {
                                                gp.UnregisterName(gp.Name);
                                            }
                                            printGrid.Children.Remove(printGrid.Children[i]);
                                            i--;
                                        }
                                    }
                                }
                                else if (colIndex >= newCol + 2 - 1)
                                {
                                    if (col == colIndex)
                                    {
                                        if (printGrid.Children[i] is System.Windows.Controls.RichTextBox)
                                        {
                                            System.Windows.Controls.RichTextBox rtb_l = printGrid.Children[i] as System.Windows.Controls.RichTextBox;
                                            if (rtb_l != null)
                                            {
                                                RemoveBoundColumn(rtb_l);
                                                rtb_l.UnregisterName(rtb_l.Name);
                                            }
                                            printGrid.Children.Remove(printGrid.Children[i]);
                                            i--;
                                        }
                                    }
                                    else if (col == colIndex - 1)
                                    {
                                        if (printGrid.Children[i] is System.Windows.Controls.GridSplitter)
                                        {
                                            System.Windows.Controls.GridSplitter gp = printGrid.Children[i] as System.Windows.Controls.GridSplitter;
                                            if (gp != null)
                                            {
                                                gp.UnregisterName(gp.Name);
                                            }
                                            printGrid.Children.Remove(printGrid.Children[i]);
                                            i--;
                                        }
                                    }
                                }
                            }
                            // Children to the right of the deleted column shift left by two and
                            // are renamed and re-registered with their new column. For example,
                            // gs_0_3_T becomes gs_0_1_T after column 0 is deleted.
                            for (int i = 0; i < printGrid.Children.Count; i++)
                            {
                                int colNum = Grid.GetColumn(printGrid.Children[i]);
                                if (colNum > colIndex)
                                {
                                    int shiftedCol = colNum - 2;
                                    if (printGrid.Children[i] is System.Windows.Controls.RichTextBox)
                                    {
                                        System.Windows.Controls.RichTextBox rtb_l = printGrid.Children[i] as System.Windows.Controls.RichTextBox;
                                        string rtbName = rtb_l.Name;
                                        rtb_l.UnregisterName(rtbName);
                                        string[] arr = rtbName.Split('_');
                                        // Only part 2 changes, so the row, the prefix and the
                                        // table name are kept.
                                        string newRtbName = arr[0] + "_" + arr[1] + "_" + shiftedCol + "_" + arr[3];
                                        Grid.SetColumn(rtb_l, shiftedCol);
                                        rtb_l.Name = newRtbName;
                                        printGrid.RegisterName(newRtbName, rtb_l);

                                        //更新修改字段的表格坐标
                                        if (importDic != null && importDic.ContainsKey(rtbName))
                                        {
                                            // Keeps the importDic entry keyed by the moved cell's
                                            // new name.
                                            importDic = importDic.ToDictionary(k => k.Key == rtbName ? newRtbName : k.Key, k => k.Value);
                                        }
                                    }
                                    if (printGrid.Children[i] is System.Windows.Controls.GridSplitter)
                                    {
                                        System.Windows.Controls.GridSplitter gp = printGrid.Children[i] as System.Windows.Controls.GridSplitter;
                                        string rtbName = gp.Name;
                                        gp.UnregisterName(rtbName);
                                        string[] arr = rtbName.Split('_');
                                        string newRtbName = arr[0] + "_" + arr[1] + "_" + shiftedCol + "_" + arr[3];
                                        Grid.SetColumn(gp, shiftedCol);
                                        gp.Name = newRtbName;
                                        printGrid.RegisterName(newRtbName, gp);
                                    }
                                }
                            }
                            // Reaching a single column disables delete column, and, if there is
                            // also a single row, merge and split.
                            if (printGrid.ColumnDefinitions.Count == 1)
                            {
                                SetTableContextMenu(printGrid.RowDefinitions.Count, printGrid.ColumnDefinitions.Count);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 设置 新列数 与 旧列数 变化 列数加减
        /// </summary>
        /// <param name="tabMainGrid"></param>
        /// <param name="newCols"></param>
        /// <param name="oldCols"></param>
        private void SetDeleteTableCol(System.Windows.Controls.Grid tabMainGrid, int newCols, int oldCols)
        {
            if (tabMainGrid != null)
            {
                newCol = newCols;
                // Mirrors SetDeleteTableRow for columns: definitions from newCols upward are
                // dropped one at a time at index newCols.
                for (int i = newCols; i < tabMainGrid.ColumnDefinitions.Count; i++)
                {
                    tabMainGrid.ColumnDefinitions.RemoveAt(i);
                    i--;
                }
                // Children are removed by the column in part 2 of their name. For example, newCols
                // 3 drops cell a_0_4_T and splitter gs_0_3_T.
                for (int i = 0; i < tabMainGrid.Children.Count; i++)
                {
                    if (tabMainGrid.Children[i] is System.Windows.Controls.GridSplitter)
                    {
                        System.Windows.Controls.GridSplitter gp = tabMainGrid.Children[i] as System.Windows.Controls.GridSplitter;
                        string[] curr = gp.Name.Split('_');
                        if (Convert.ToInt32(curr[2]) >= newCols)
                        {
                            tabMainGrid.UnregisterName(gp.Name);
                            tabMainGrid.Children.Remove(tabMainGrid.Children[i]);

                            i--;
                        }
                    }
                    else if (tabMainGrid.Children[i] is System.Windows.Controls.RichTextBox)
                    {
                        System.Windows.Controls.RichTextBox rtb = tabMainGrid.Children[i] as System.Windows.Controls.RichTextBox;
                        string[] curr = rtb.Name.Split('_');
                        if (Convert.ToInt32(curr[2]) >= newCols)
                        {
                            tabMainGrid.UnregisterName(rtb.Name);
                            tabMainGrid.Children.Remove(tabMainGrid.Children[i]);

                            i--;
                        }
                    }
                }
            }
        }
        #endregion

        #region 合并单元格

        /// <summary>
        /// Merges by widening one cell over the selected block. Nothing else is removed, so the
        /// covered cells stay underneath it.
        /// </summary>
        private void tab_mergr_Click(object sender, RoutedEventArgs e)
        {
            // Merge and split are items directly in the ContextMenu, so a single Parent step
            // reaches it, unlike the nested delete items.
            UIElement src = ((System.Windows.Controls.ContextMenu)((System.Windows.Controls.MenuItem)e.Source).Parent).PlacementTarget;
            if (src is System.Windows.Controls.RichTextBox)
            {
                System.Windows.Controls.RichTextBox rtb_r = (System.Windows.Controls.RichTextBox)src;
                if (rtb_r != null)
                {
                    System.Windows.Controls.Grid printGrid = rtb_r.Parent as System.Windows.Controls.Grid;
                    if (printGrid != null)
                    {
                        // The cell to merge is the one at the first selection corner, px1 as row
                        // and py1 as column, taken from the shared fields rather than from the
                        // clicked cell.
                        string rtbName = "a_" + px1 + "_" + py1 + "_" + printGrid.Name;
                        if (!string.IsNullOrEmpty(anchorCellName))
                        {
                            ClearCheck(printGrid);
                        }
                        foreach (var item in printGrid.Children)
                        {
                            if (item is System.Windows.Controls.RichTextBox)
                            {
                                System.Windows.Controls.RichTextBox rt = item as System.Windows.Controls.RichTextBox;
                                if (rt.Name == rtbName)
                                {
                                    // Spans count grid rows and columns, line rows and columns
                                    // included. With px1=0, py1=0, px2=2 and py2=4: rowSpan 3 and
                                    // colSpan 5, covering two cell rows and three cell columns.
                                    // The -1 margin and ZIndex 100 draw this cell over the covered
                                    // cells and the lines.
                                    rt.Margin = new Thickness(-1);
                                    int colSpan = py2 - py1 + 1;
                                    int rowSpan = px2 - px1 + 1;
                                    Grid.SetRowSpan(rt, rowSpan);
                                    Grid.SetColumnSpan(rt, colSpan);
                                    Panel.SetZIndex(rt, 100);
                                }
                            }
                        }
                        // The selection is reset to zero, so a further merge or split without a
                        // new selection acts on cell a_0_0.
                        isShift = false;
                        py2 = py1 = px2 = px1 = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Undoes a merge on the cell at px1/py1 only, using the same selection fields and the same
        /// reset as merge.
        /// </summary>
        private void tab_split_Click(object sender, RoutedEventArgs e)
        {
            UIElement src = ((System.Windows.Controls.ContextMenu)((System.Windows.Controls.MenuItem)e.Source).Parent).PlacementTarget;
            if (src is System.Windows.Controls.RichTextBox)
            {
                System.Windows.Controls.RichTextBox rtb_r = (System.Windows.Controls.RichTextBox)src;
                if (rtb_r != null)
                {
                    System.Windows.Controls.Grid printGrid = rtb_r.Parent as System.Windows.Controls.Grid;
                    if (printGrid != null)
                    {
                        string rtbName = "a_" + px1 + "_" + py1 + "_" + printGrid.Name;
                        if (!string.IsNullOrEmpty(anchorCellName))
                        {
                            ClearCheck(printGrid);
                        }
                        foreach (var item in printGrid.Children)
                        {
                            if (item is System.Windows.Controls.RichTextBox)
                            {
                                System.Windows.Controls.RichTextBox rt = item as System.Windows.Controls.RichTextBox;
                                if (rt.Name == rtbName)
                                {
                                    // Span 1, zero margin and ZIndex 1 put the cell back in its
                                    // own slot, so the cells it covered are visible again.
                                    rt.Margin = new Thickness(0);
                                    Grid.SetRowSpan(rt, 1);
                                    Grid.SetColumnSpan(rt, 1);
                                    Panel.SetZIndex(rt, 1);
                                }
                            }
                        }
                        isShift = false;
                        py2 = py1 = px2 = px1 = 0;
                    }
                }
            }
        }

        #endregion

        #region 设置宽高

        /// <summary>
        /// 设置相对高度 总数量不变随之改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tab_setHeight_Click(object sender, RoutedEventArgs e)
        {
            UIElement src = ((System.Windows.Controls.ContextMenu)((System.Windows.Controls.MenuItem)e.Source).Parent).PlacementTarget;
            if (src is System.Windows.Controls.RichTextBox)
            {
                System.Windows.Controls.RichTextBox rtb_r = (System.Windows.Controls.RichTextBox)src;
                if (rtb_r != null)
                {
                    System.Windows.Controls.Grid printGrid = rtb_r.Parent as System.Windows.Controls.Grid;
                    if (printGrid != null)
                    {
                        // The dialog starts from the cell's rendered height. The type string is
                        // the one SetTableCellSizeWindow_TransfEvent compares against to choose
                        // the row branch.
                        SetTableCellSizeModel setTableCellSizeModel = new SetTableCellSizeModel();

                        setTableCellSizeModel.SetCellType = "高度";
                        setTableCellSizeModel.CellSize = rtb_r.ActualHeight;
                        setTableCellSizeModel.RichTextBoxName = rtb_r.Name;

                        var SetPage = new SetTableCellSizeWindow(setTableCellSizeModel);
                        SetPage.Owner = this;
                        SetPage.ShowInTaskbar = false;
                        // ShowDialog blocks until the dialog closes, so the handler must be
                        // attached before it is called.
                        SetPage.TransfEvent += SetTableCellSizeWindow_TransfEvent;
                        SetPage.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// 右键 手动输入宽高的接收事件
        /// </summary>
        /// <param name="setTableCellSizeModel"></param>
        private void SetTableCellSizeWindow_TransfEvent(SetTableCellSizeModel setTableCellSizeModel)
        {
            // The cell is looked up by name in the grid returned by GetPrintGrid. If the name does
            // not resolve there, nothing changes.
            System.Windows.Controls.Grid nowPrintGrid = GetPrintGrid();
            if (nowPrintGrid != null)
            {
                System.Windows.Controls.RichTextBox nowRtb = nowPrintGrid.FindName(setTableCellSizeModel.RichTextBoxName) as System.Windows.Controls.RichTextBox;
                if (nowRtb != null)
                {
                    // The row and column indices come from parts 1 and 2 of the name stored in the
                    // model. rowIndex is used only by the height branch and colIndex only by the
                    // width branch.
                    string[] arr = setTableCellSizeModel.RichTextBoxName.Split('_');
                    int rowIndex = Convert.ToInt32(arr[1]);
                    int colIndex = Convert.ToInt32(arr[2]);
                    System.Windows.Controls.Grid printGrid = nowRtb.Parent as System.Windows.Controls.Grid;
                    if (printGrid != null)
                    {
                        // SetTableRowHeight walks the columns of this cell's table.
                        newCol = printGrid.ColumnDefinitions.Count;
                        // The table Grid sits in another Grid whose parent ContentControl sets the
                        // table's outer size. That control is resized by the same difference, so
                        // the other rows or columns keep their pixel size.
                        var parentGrid = printGrid.Parent as Grid;
                        System.Windows.Controls.ContentControl relativeControl = parentGrid.Parent as System.Windows.Controls.ContentControl;//父容器
                        if (setTableCellSizeModel.SetCellType.Equals("高度"))
                        {
                            // Every cell row is first fixed at a star value equal to its rendered
                            // height, so only the chosen row's share changes. Line rows keep their
                            // current sizes.
                            for (int i = 0; i < printGrid.RowDefinitions.Count; i++)
                            {
                                var R = printGrid.RowDefinitions[i];
                                if (i % 2 == 0)
                                    R.Height = new GridLength(printGrid.RowDefinitions[i].ActualHeight, GridUnitType.Star);
                            }
                            var temRow = printGrid.RowDefinitions[rowIndex];
                            temRow.Height = new GridLength(setTableCellSizeModel.CellSize, GridUnitType.Star);
                            // ActualHeight still holds the old height because layout has not run
                            // yet. Example: three cell rows at 40 each; asking 60 for the middle
                            // row sets stars 40, 60, 40 and grows the container by 20, so the rows
                            // render at 40, 60 and 40.
                            relativeControl.Height += setTableCellSizeModel.CellSize - printGrid.RowDefinitions[rowIndex].ActualHeight;
                        }
                        else if (setTableCellSizeModel.SetCellType.Equals("宽度"))
                        {
                            // The same steps for widths: cell columns are fixed at their rendered
                            // width, the chosen column is set to CellSize stars, and the container
                            // is widened by the difference.
                            for (int i = 0; i < printGrid.ColumnDefinitions.Count; i++)
                            {
                                var C = printGrid.ColumnDefinitions[i];
                                if (i % 2 == 0)
                                {
                                    C.Width = new GridLength(printGrid.ColumnDefinitions[i].ActualWidth, GridUnitType.Star);
                                }
                            }
                            var temCol = printGrid.ColumnDefinitions[colIndex];
                            temCol.Width = new GridLength(setTableCellSizeModel.CellSize, GridUnitType.Star);
                            relativeControl.Width += setTableCellSizeModel.CellSize - printGrid.ColumnDefinitions[colIndex].ActualWidth;
                        }
                        // This runs for both types, so after a width change the fonts in this row
                        // are capped using the new width value.
                        SetTableRowHeight(nowPrintGrid, setTableCellSizeModel);
                    }
                }
            }
        }

        /// <summary>
        /// 手动输入高度 设置最大字体并与表格同比例
        /// </summary>
        private void SetTableRowHeight(Grid printGrid, SetTableCellSizeModel setTableCellSizeModel)
        {
            // Visits the cells of the edited cell's row, using the newCol set by the caller as the
            // column count. Each name is built from the edited cell's name with only the column
            // replaced.
            var rtbs = setTableCellSizeModel.RichTextBoxName.Split('_');
            for (int i = 0; i < newCol; i++)
            {
                // i & 1 is 0 for even i, so only cell columns are looked up.
                if (!Convert.ToBoolean(i & 1))
                {
                    // Example: for edited cell a_2_0_T with newCol 5, the names a_2_0_T, a_2_2_T
                    // and a_2_4_T are looked up. Any column whose name does not resolve is
                    // skipped.
                    string rtbName = rtbs[0] + "_" + rtbs[1] + "_" + i + "_" + rtbs[3];
                    RichTextBox rtb = printGrid.FindName(rtbName) as RichTextBox;
                    if (rtb != null)
                    {
                        TextPropertyModel nowTextmodel = rtb.Tag as TextPropertyModel;
                        // Example: CellSize 60 gives 60/96*72 = 45, rounded to a whole number.
                        double height = Math.Round(setTableCellSizeModel.CellSize / 96 * 72, 0);
                        //ActualHeight在1920分辨率下为相对原值的1/96，文字大小原值为px，需要设置为pt为转换比例96/72
                        if (rtb.FontSize > height)
                        {
                            // Fonts at or below the cap are left alone; only larger fonts are
                            // lowered, so a bigger cell never enlarges the text.
                            rtb.FontSize = height;
                            // The model keeps its font size as a string, divided by FontSizeScale
                            // and rounded down, from the font size just set (ActualHeight is not
                            // laid out yet).
                            nowTextmodel.FontSize = Math.Floor(height / FontSizeScale).ToString();
                            rtb.Tag = nowTextmodel;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 设置相对宽度 总数量不变随之改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tab_setWidth_Click(object sender, RoutedEventArgs e)
        {
            UIElement src = ((System.Windows.Controls.ContextMenu)((System.Windows.Controls.MenuItem)e.Source).Parent).PlacementTarget;
            if (src is System.Windows.Controls.RichTextBox)
            {
                System.Windows.Controls.RichTextBox rtb_r = (System.Windows.Controls.RichTextBox)src;
                if (rtb_r != null)
                {
                    // Opens the same dialog, starting from the cell's rendered width. The parent
                    // Grid is checked by the handler when the value comes back.
                    SetTableCellSizeModel setTableCellSizeModel = new SetTableCellSizeModel();

                    setTableCellSizeModel.SetCellType = "宽度";
                    setTableCellSizeModel.CellSize = rtb_r.ActualWidth;
                    setTableCellSizeModel.RichTextBoxName = rtb_r.Name;

                    SetTableCellSizeWindow cellSizeWindow = new SetTableCellSizeWindow(setTableCellSizeModel);
                    cellSizeWindow.Owner = this;
                    cellSizeWindow.ShowInTaskbar = false;
                    cellSizeWindow.TransfEvent += SetTableCellSizeWindow_TransfEvent;
                    cellSizeWindow.ShowDialog();
                }
            }
        }
        #endregion

        #region 其他

        /// <summary>
        /// Resets every cell's background to white and empties anchorCellName. Callers only call this
        /// when anchorCellName is non-empty.
        /// </summary>
        private void ClearCheck(System.Windows.Controls.Grid tabMainGrid)
        {
            if (tabMainGrid != null)
            {
                foreach (UIElement obj in tabMainGrid.Children)
                {
                    if (obj is System.Windows.Controls.RichTextBox)
                    {
                        System.Windows.Controls.RichTextBox rtb_l = obj as System.Windows.Controls.RichTextBox;
                        rtb_l.Background = System.Windows.Media.Brushes.White;
                    }
                }
                // Emptying the name makes the callers' IsNullOrEmpty checks skip the reset until
                // an anchor cell is set again.
                anchorCellName = "";
            }
        }

        /// <summary>
        /// 编辑状态右键菜单 删除列控制，根据列数 删除选项 状态变化
        /// </summary>
        /// <param name="rowCount"></param>
        /// <param name="colCount"></param>
        private void SetTableContextMenu(int rowCount, int colCount)
        {
            // With default resource sharing, this is the same TabMenu object each cell's
            // ContextMenu came from, so the enabled states apply to whichever cell opens the menu
            // next.
            System.Windows.Controls.ContextMenu contextMenu = (System.Windows.Controls.ContextMenu)(this.FindResource("TabMenu"));
            foreach (var m in contextMenu.Items)
            {
                if (m is System.Windows.Controls.MenuItem)
                {
                    System.Windows.Controls.MenuItem menu = m as System.Windows.Controls.MenuItem;
                    // The delete items are found first by the submenu's header text, then by each
                    // item's Name.
                    if (menu.Header.ToString() == "删除")
                    {
                        foreach (System.Windows.Controls.MenuItem deleteItem in menu.Items)
                        {
                            if (deleteItem.Name == "tab_delete_row")
                            {
                                // rowCount and colCount are definition counts, so 1 means a single
                                // cell row or column. For example, 3 rows and 1 column disable
                                // delete column but leave delete row, merge and split enabled.
                                if (rowCount == 1)
                                {
                                    deleteItem.IsEnabled = false;
                                }
                                else
                                {
                                    deleteItem.IsEnabled = true;
                                }
                            }
                            if (deleteItem.Name == "tab_delete_col")
                            {
                                if (colCount == 1)
                                {
                                    deleteItem.IsEnabled = false;
                                }
                                else
                                {
                                    deleteItem.IsEnabled = true;
                                }
                            }
                        }
                    }
                    if (menu.Name.ToString() == "tab_mergr" || menu.Name.ToString() == "tab_split")
                    {
                        // Merge and split are disabled only when the table is a single cell.
                        if (rowCount == 1 && colCount == 1)
                        {
                            menu.IsEnabled = false;
                        }
                        else
                        {
                            menu.IsEnabled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 点击设置外包
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Outer_Click(object sender, RoutedEventArgs e)
        {
            // Returns without opening a dialog when no tab is selected.
            UCTabItemWithClose printItem = (UCTabItemWithClose)tabControl_1.SelectedItem;//取出当前选中tab

            if (printItem == null)
            {
                return;
            }

            OuterWindow outerWindow = new OuterWindow();
            outerWindow.Owner = this;
            outerWindow.ShowInTaskbar = false;
            // OuterWindow_TransfEvent receives whatever the modal dialog sends back; the selected
            // tab item itself is not passed to the dialog.
            outerWindow.TransfEvent += OuterWindow_TransfEvent;
            outerWindow.ShowDialog();
        }

        #endregion

        #endregion
    }
}

/*
 * Context-menu handlers for the main window that rotate, copy, cut, paste and edit tables and
 * other elements on the selected tab's canvas, plus the logic that runs when the window closes.
 * Each handler finds the right-clicked element through ContextMenu.PlacementTarget. It climbs one
 * MenuItem level for direct items and two for rotation submenu items, then walks up the parent
 * chain to the ContentControl that wraps a table. Rotations replace the LayoutTransform with a
 * RotateTransform and record the old and new angle through CommandStack.AddUndo. Copying turns a
 * table's position, cells, text formatting and border style into a JSON string on the clipboard,
 * while the property handler packs the same layout into an InsertTableModel for a modal
 * InsertTableWindow. The handlers share the window fields isDragDropInEffect, isClose, newRow,
 * newCol and PasteNum.
 */
using RenviRo.Tools;
using RenviRo.UserControlDemo;
using QUINModel;
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace RenviRo
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 等比缩放图片或控件    

        /// <summary>
        /// Sets a 270-degree LayoutTransform on the element the rotation submenu was opened on,
        /// choosing what to rotate by element type. Every branch returns early when the current
        /// angle already truncates to 270; otherwise it records the old and new angle for undo.
        /// </summary>
        private void cm_rotate270_Click(object sender, RoutedEventArgs e)
        {
            double angle = 0;
            // The clicked item sits in a submenu, so the ContextMenu is two Parent steps up, and
            // its PlacementTarget is the element that was right-clicked.
            var targetObject = (((e.Source as MenuItem).Parent as MenuItem).Parent as ContextMenu).PlacementTarget as FrameworkElement;

            // Barcode case: an Image whose Name contains "bar" or a TextBlock whose Name contains
            // "txBar". Because && binds tighter than ||, each name test applies only to its own
            // type. The whole parent Grid is rotated, not just the clicked child.
            if ((targetObject is Image && targetObject.Name.Contains("bar") || (targetObject is TextBlock && targetObject.Name.Contains("txBar"))))
            {
                //条形码旋转
                Grid findBox = targetObject.Parent as Grid;
                if (findBox != null)
                {
                    // Only a RotateTransform counts as an existing rotation; any other transform,
                    // or none, leaves angle at 0.
                    RotateTransform currentRotate = findBox.LayoutTransform as RotateTransform;
                    if (currentRotate != null)
                    {
                        angle = currentRotate.Angle;
                        // The int cast truncates, so 270.4 also counts as already rotated, and
                        // nothing is changed or recorded.
                        if ((int)angle == 270) return;
                    }
                    RotateTransform newRotate = new RotateTransform(270);
                    findBox.LayoutTransform = newRotate;
                    // findItem is the Grid's parent ContentControl. When the Grid is not inside
                    // one, the rotation still applies but no size is swapped.
                    ContentControl findItem = findBox.Parent as ContentControl;
                    if (findItem != null)
                    {
                        // Going from 0 or 180 to 270 turns a wide box upright, so the wrapping
                        // ContentControl's width and height are swapped from their rendered sizes:
                        // 200 x 50 becomes 50 x 200. From 90 the box is already upright and keeps
                        // its size.
                        if ((int)angle == 0 || (int)angle == 180)
                        {
                            findItem.Height = findItem.ActualWidth;
                            findItem.Width = findItem.ActualHeight;
                        }
                    }
                    // The undo entry targets the Grid that was rotated and stores the angle read
                    // before the change, which is 0 when there was none.
                    CommandStack.AddUndo(findBox, CommandTypes.Rotate, angle, 270);
                }
            }
            else if (targetObject is DockPanel)
            {
                // DockPanel case: only the panel's first child is considered, and only when it is
                // a RichTextBox; otherwise nothing happens.
                RichTextBox editable = null;
                DockPanel dPanel = targetObject as DockPanel;
                // The RichTextBox itself gets the transform, not the DockPanel around it.
                editable = dPanel.Children[0] as RichTextBox;
                if (editable != null)
                {
                    RotateTransform currentRotate = editable.LayoutTransform as RotateTransform;
                    if (currentRotate != null)
                    {
                        angle = currentRotate.Angle;
                        if ((int)angle == 270) return;
                    }
                    RotateTransform newRotate = new RotateTransform(270);
                    editable.LayoutTransform = newRotate;
                    CommandStack.AddUndo(editable, CommandTypes.Rotate, angle, 270);
                }
            }
            else//文字的情况
            {
                // Any other target, such as plain text, gets the transform on itself and the undo
                // entry refers to that element.
                RotateTransform currentRotate = targetObject.LayoutTransform as RotateTransform;
                if (currentRotate != null)
                {
                    angle = currentRotate.Angle;
                    if ((int)angle == 270) return;
                }
                RotateTransform newRotate = new RotateTransform(270);
                targetObject.LayoutTransform = newRotate;
                CommandStack.AddUndo(targetObject, CommandTypes.Rotate, angle, 270);
            }
        }


        #endregion

        #region 获得当前打印打图

        /// <summary>
        /// Finds the print canvas of the selected tab by walking a fixed tree: the UC_AddLable
        /// content Grid, its first child Grid, that Grid's first child ScrollViewer, and the
        /// ScrollViewer's content Grid. From there it searches Grid children, their children and
        /// those children's Grid children in order, and returns the first Grid one level further
        /// down. Returns null when tabControl_1 is null, no tab is selected or no such Grid exists.
        /// </summary>
        private Grid GetPrintGrid()
        {
            if (tabControl_1 != null)
            {
                //设置选中tabItem
                TabControlWithClose.UCTabItemWithClose UCTabItemWithClose = (TabControlWithClose.UCTabItemWithClose)tabControl_1.SelectedItem;
                if (UCTabItemWithClose != null)
                {
                    UC_AddLable ucAl = (UC_AddLable)UCTabItemWithClose.Content;
                    Grid grid = ucAl.Content as Grid;
                    // Children[0] is taken by position, so the UC_AddLable layout must keep the
                    // container Grid and then the ScrollViewer as first children for this walk to
                    // reach the canvas.
                    Grid gridChild = grid.Children[0] as Grid;
                    ScrollViewer sv = gridChild.Children[0] as ScrollViewer;
                    Grid sGrid = sv.Content as Grid;
                    foreach (var item in sGrid.Children)
                    {
                        if (item is Grid)
                        {
                            Grid t = (Grid)item;
                            foreach (var sg in t.Children)
                            {
                                // This level uses a direct cast rather than a type test, so every
                                // child at this depth must be a Grid.
                                Grid g = (Grid)sg;
                                if (g != null)
                                {
                                    foreach (var subGrid in g.Children)
                                    {
                                        if (subGrid != null)
                                        {
                                            if (subGrid is Grid)
                                            {
                                               
                                                Grid eGrid = (Grid)subGrid;
                                                foreach (var tabGrid in eGrid.Children)
                                                {
                                                    if (tabGrid != null)
                                                    {
                                                        if (tabGrid is Grid)
                                                        {
                                                            // The first match wins, and later grids at the same
                                                            // level are not searched.
                                                            return (Grid)tabGrid;
                                                        }
                                                    }
                                                }

                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }
            return null;
        }

        #endregion

        #region 获得当前打印预览打图

        /// <summary>
        /// Walks the same tree as GetPrintGrid down to the ScrollViewer's content Grid, but stops
        /// sooner. It returns the first child of the first Grid child, which is where GetPrintGrid
        /// continues its search. Returns null under the same conditions.
        /// </summary>
        private Grid GetPrintPreviewGrid()
        {
            if (tabControl_1 != null)
            {
                //设置选中tabItem
                TabControlWithClose.UCTabItemWithClose UCTabItemWithClose = (TabControlWithClose.UCTabItemWithClose)tabControl_1.SelectedItem;
                if (UCTabItemWithClose != null)
                {
                    UC_AddLable ucAl = (UC_AddLable)UCTabItemWithClose.Content;
                    Grid grid = ucAl.Content as Grid;
                    Grid gridChild = grid.Children[0] as Grid;
                    ScrollViewer sv = gridChild.Children[0] as ScrollViewer;
                    Grid sGrid = sv.Content as Grid;
                    foreach (var item in sGrid.Children)
                    {
                        if (item is Grid)
                        {
                            Grid t = (Grid)item;
                            foreach (var sg in t.Children)
                            {
                                Grid g = (Grid)sg;
                                if (g != null)
                                {
                                    return g;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Cut forwards to the copy handler, which tells cut from copy by the clicked item's
        /// header. For a table both give the same clipboard JSON, and the table is left in place.
        /// </summary>
        private void tab_Cut_Click(object sender, RoutedEventArgs e)
        {
            tab_Copy_Click(sender, e);
        }

        #region tab 复制文本，复制表格功能

        /// <summary>
        /// Copies from the element the table context menu was opened on. A focused RichTextBox cuts
        /// or copies its own selection, and a Grid has its wrapping ContentControl written as JSON
        /// to the clipboard.
        /// </summary>
        private void tab_Copy_Click(object sender, RoutedEventArgs e)
        {
            Grid printGrid = GetPrintGrid();
            isDragDropInEffect = false;
            //获取右键菜单元素。
            var targetObject = ((e.Source as MenuItem).Parent as ContextMenu).PlacementTarget;

            if (targetObject is RichTextBox) //文本复制不管了
            {

                RichTextBox editable = targetObject as RichTextBox;
                if (editable != null)
                {
                    bool isCut = false;
                    MenuItem item = e.Source as MenuItem;
                    if (item != null)
                    {
                        ContextMenu menu = item.Parent as ContextMenu;
                        if (menu != null)
                        {
                            // The header text decides the mode. The header compared here selects
                            // Cut; any other header selects Copy and also clears isClose, the flag
                            // Window_Closing checks to close without prompting.
                            if (item.Header.ToString().Equals("剪切"))
                            {
                                isCut = true;
                            }
                            else
                            {
                                isClose = false;
                            }
                        }
                    }
                    // Text is only touched when this box's name matches checkRichTextBoxName and
                    // the box still has keyboard focus; otherwise the menu does nothing.
                    if (checkRichTextBoxName == editable.Name && editable.IsFocused)
                    {
                        if (isCut)
                        {
                            editable.Cut();
                        }
                        else
                        {
                            editable.Copy();
                        }
                    }
                }
            }
            else if (targetObject is Grid) //判断是否为表格，
            {
                Grid findBox = targetObject as Grid;
                if (findBox != null)
                {
                    // The table Grid's parent ContentControl holds the position, size, rotation,
                    // z-order and border style, so that is what gets serialized.
                    ContentControl findItem = findBox.Parent as ContentControl;
                    if (findItem != null)
                    {
                        CopyTableToClipboard(findItem);
                    }
                }
            }

        }

        /// <summary>
        /// Serializes a table's ContentControl, with its z-index, margin-based position and
        /// rotation, into JSON and puts it on the clipboard. Null elements and elements that are
        /// not ContentControls are ignored.
        /// </summary>
        private void CopyTableToClipboard(UIElement Element)
        {
            if (Element != null)
            {
                // PasteNum is reset to 0 on every new table copy.
                PasteNum = 0;//复制表格
                // printGrid is only used as the reference element for TranslatePoint below.
                Grid printGrid = GetPrintGrid();
                ContentControl findItem = Element as ContentControl;
                if (findItem != null)
                {
                    int zIndex = Panel.GetZIndex(findItem);
                    Point itemPoint = findItem.TranslatePoint(new Point(), printGrid);
                    // The point from TranslatePoint is replaced: the stored x and y are the
                    // control's left and top Margin, so Margin 30,40 gives x 30 and y 40.
                    itemPoint.X = findItem.Margin.Left;//自定义复制是取出文本框到左边距离
                    itemPoint.Y = findItem.Margin.Top;//自定义复制是取出文本框到顶部距离
                    RotateTransform currentRotate = findItem.LayoutTransform as RotateTransform;
                    double angle = 0;
                    // The angle stays 0 when the LayoutTransform is not a RotateTransform.
                    if (currentRotate != null)
                    {
                        angle = currentRotate.Angle;
                    }
                    string clipJson = GetTableControlToJson(findItem, zIndex, itemPoint, angle);
                    // The string is placed with copy set to true, so it stays on the clipboard
                    // after the program exits. The call retries up to 5 times, 20 ms apart, when
                    // the clipboard is busy.
                    System.Windows.Forms.Clipboard.SetDataObject(clipJson, true, 5, 20);
                }
            }
        } /// <summary>

          /// 生成表格控件Json

          /// </summary>

          /// <param name="item">当前表格元素</param>

          /// <param name="zIndex">当前表格控件zindex</param>

          /// <param name="point">当前表格控件坐标点</param>

          /// <param name="rotate">当前表格控件旋转角度</param>

          /// <returns></returns>

        public string GetTableControlToJson(UIElement item, int zIndex, Point point, double rotate)
        {
            // Builds JSON by hand; text content and font name are escaped with JsonText.
            StringBuilder tableControl = new StringBuilder();
            // Output shape: {"location": {...},"metaData": { "type": "table", "table":
            // [cells],"style": {...}},"index":3}. An item that is not a ContentControl yields an
            // empty string.
            if (item is ContentControl)
            {
                ContentControl findItem = (ContentControl)item;
                if (findItem != null)
                {
                    double height = 0;
                    double width = 0;
                    
                    // Size uses the rendered size when positive and falls back to the set Height
                    // or Width. An unset (NaN) or zero value fails the > 0 test, so 0 is written.
                    if (findItem.ActualHeight > 0)
                    {
                        height = findItem.ActualHeight;
                    }
                    else if (findItem.Height > 0)
                    {
                        height = findItem.Height;
                    }
                    if (findItem.ActualWidth > 0)
                    {
                        width = findItem.ActualWidth;
                    }
                    else if (findItem.Width > 0)
                    {
                        width = findItem.Width;
                    }
                    // In the location block, centerY, centerX and scale are always 0 and alpha is
                    // always 1; only x, y, height, width and rotate vary.
                    tableControl.Append("{");
                    //里面为位置
                    tableControl.Append("\"location\": {");
                    // Numbers are written in the invariant culture, so 12.5 stays 12.5 where the
                    // decimal separator is a comma.
                    tableControl.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "\"x\": {0},\"height\": {1},\"centerY\": {2},\"alpha\": {3},\"width\": {4},\"scale\": {5},\"centerX\": {6},\"rotate\": {7},\"y\": {8}",
                        point.X,
                        height,
                        0,
                        1,
                        width,
                        0,
                        0,
                        rotate,
                        point.Y
                    );
                    tableControl.Append("},");
                    tableControl.Append("\"metaData\": { ");
                    // The ContentControl's Content is cast directly to Grid. Only its first Grid
                    // child is serialized; with no Grid child, metaData is written as an empty
                    // object.
                    Grid tabGrid = (Grid)(findItem).Content;
                    if (tabGrid != null)
                    {
                        foreach (var tgc in tabGrid.Children)
                        {
                            if (tgc is Grid)
                            {
                                tableControl.Append("\"type\": \"table\", \"table\": [");
                                Grid eGrid = (Grid)tgc;
                                if (eGrid != null)
                                {
                                    foreach (var tabConGrid in eGrid.Children)
                                    {
                                        // Each RichTextBox in the table grid becomes one cell
                                        // object, and other children are skipped.
                                        if (tabConGrid is RichTextBox)
                                        {
                                            RichTextBox rt = tabConGrid as RichTextBox;

                                            // A TextRange over the whole document gives its plain
                                            // text with all formatting dropped.
                                            TextRange richTextRange = new TextRange(rt.Document.ContentStart, rt.Document.ContentEnd);
                                            string richContent = "";//富文本框内容
                                            // Line breaks become <br/>, and a single trailing one
                                            // is dropped, so "A\r\nB\r\n" becomes "A<br/>B".
                                            richContent = richTextRange.Text.ToString().Replace("\r\n", "<br/>");
                                            if (richContent.Length >= 5)
                                            {
                                                string searchText = richContent.Substring(richContent.Length - 5, 5);
                                                if ("<br/>".Equals(searchText))
                                                {
                                                    richContent = richContent.Remove(richContent.Length - 5, 5);
                                                }
                                            }

                                            TextAlignment textAlignment = rt.Document.TextAlignment;
                                            string isBold = "false";
                                            string isItalic = "false";
                                            string isUnderLine = "false";
                                            // SelectAll changes the cell's live selection so the
                                            // formatting reads below cover all its text. A
                                            // property that differs across the text comes back as
                                            // DependencyProperty.UnsetValue and is written as
                                            // false.
                                            rt.SelectAll();
                                            //粗体
                                            object isbold = rt.Selection.GetPropertyValue(RichTextBox.FontWeightProperty);
                                            // A uniform weight is compared with Bold only, so
                                            // SemiBold or Black write false.
                                            if (isbold == DependencyProperty.UnsetValue)
                                                isBold = "false"; 
                                            else
                                            {
                                                if (FontWeights.Bold == (FontWeight)isbold)
                                                    isBold = "true"; 
                                                else
                                                    isBold = "false";
                                            }
                                            //斜体
                                            object isitalic = rt.Selection.GetPropertyValue(RichTextBox.FontStyleProperty);
                                            if (isitalic == DependencyProperty.UnsetValue)
                                                isItalic = "false"; 
                                            else
                                            {
                                                // Only Italic writes true; Oblique and Normal write
                                                // false.
                                                if (FontStyles.Italic == (FontStyle)isitalic)
                                                    isItalic = "true";
                                                else
                                                    isItalic = "false";
                                            }
                                            //下划线
                                            if (rt.Selection.GetPropertyValue(Inline.TextDecorationsProperty) == TextDecorations.Underline)
                                                isUnderLine = "true"; 
                                            else
                                                isUnderLine = "false";

                                            //行列
                                            var row = Convert.ToInt32(rt.GetValue(Grid.RowProperty)) / 2;
                                            // Grid indices are halved to table indices, so a cell
                                            // at grid row 4, column 2 is written as row 2, col 1.
                                            // The spans are written as set on the Grid, without
                                            // halving.
                                            var col = Convert.ToInt32(rt.GetValue(Grid.ColumnProperty)) / 2;
                                            var Colspan = Grid.GetColumnSpan(rt);//colspan="2"
                                            int RowSpan = Grid.GetRowSpan(rt);
                                            double bPointSize = 1;
                                            // Font size comes from a TextPropertyModel in the
                                            // cell's Tag when present, parsed from its string with
                                            // the current culture; otherwise the control's
                                            // FontSize is used.
                                            QUINModel.TextPropertyModel tpm = rt.Tag as QUINModel.TextPropertyModel;

                                            if (tpm != null)
                                            {
                                                bPointSize = double.Parse(tpm.FontSize);
                                            }
                                            else
                                            {
                                                bPointSize = rt.FontSize;
                                            }
                                            tableControl.Append("{");
                                            // Writes the cell's row, column, rendered height and
                                            // width, and spans, with numbers in the invariant
                                            // culture like the location block.
                                            tableControl.AppendFormat(System.Globalization.CultureInfo.InvariantCulture,
                                                "\"row\": {0},\"col\": {1},\"height\": {2},\"width\": {3},\"colSpan\": {4},\"rowSpan\": {5},",
                                                row,
                                                col,
                                                rt.ActualHeight,
                                                rt.ActualWidth,
                                                Colspan,
                                                RowSpan
                                                );
                                            tableControl.Append("\"textInfo\":{");
                                            // fontSize is written as a quoted string, while the
                                            // three style flags are bare true or false. fontAli is
                                            // the TextAlignment name, such as Left or Center, and
                                            // fontId, fontSpacing, lineSpacing and autoWrap are
                                            // fixed values.
                                            tableControl.AppendFormat(System.Globalization.CultureInfo.InvariantCulture,
                                                "\"textContent\": \"{0}\",\"fontSize\" : \"{1}\",\"fontId\":\"{2}\",\"fontName\": \"{3}\",\"fontUrl\": \"{4}\",\"fontAli\": \"{5}\",\"isBold\": {6},\"isItalic\": {7},\"isUnderLine\": {8},\"fontSpacing\":{9},\"lineSpacing\":{10},\"autoWrap\":{11}",
                                                    JsonText(richContent),
                                                    bPointSize,
                                                    "",
                                                    JsonText(rt.FontFamily.ToString()),
                                                    "http://img.example/upload_file/common/typeface/2558473750708288.ttf",
                                                    textAlignment,
                                                    isBold,
                                                    isItalic,
                                                    isUnderLine,
                                                    0,
                                                    1,
                                                    "true"
                                                );
                                            tableControl.Append("}");
                                            // Each cell object ends with a comma so the next cell
                                            // can follow directly.
                                            tableControl.Append("},");
                                        }
                                    }
                                    // Removes the last character appended, which after at least
                                    // one cell is the comma after the final cell object.
                                    tableControl.Remove(tableControl.Length - 1, 1);
                                }
                                tableControl.Append("],");
                                // A table with no Tag is given "1", so the border style below and
                                // the LineStyle that tab_Property_Click reads from Tag have a
                                // value. This changes the live control, not just the output.
                                if (findItem.Tag == null)
                                {
                                    findItem.Tag = "1";
                                }
                                //边框样式
                                tableControl.Append("\"style\": {");
                                // wireStyle is the Tag text; both thicknesses are fixed at "1",
                                // and formFrameStyle is empty.
                                tableControl.AppendFormat("\"wireStyle\": \"{0}\",\"wireThickness\": \"{1}\",\"formFrameStyle\": \"{2}\",\"formFrameThickness\": \"{3}\" ",
                                        findItem.Tag.ToString(),//变 wireStyle
                                        "1",//wireThickness =1,
                                        "",//formFrameStyle
                                        "1"//formFrameThickness =1
                                    );
                                tableControl.Append("}");
                                // Stops after the first Grid child so only one table array is
                                // written into metaData.
                                break;
                            }
                        }
                    }

                    // Closes metaData whether or not a table grid was found.
                    tableControl.Append("},");
                    // The z-index passed by the caller is the last member of the object.
                    tableControl.AppendFormat("\"index\":{0}", zIndex);
                    tableControl.Append("}");
                }
            }
            return tableControl.ToString();
        }
        #endregion


        #region 粘贴功能
        /// <summary>
        /// Pasting from the table menu uses the same handler as the main context menu.
        /// </summary>
        private void tab_Paste_Click(object sender, RoutedEventArgs e)
        {
            cm_Paste_Click(sender, e);
        }

        #endregion

        #region 添加属性，修改表格属性
        /// <summary>

        /// 修改表格属性

        /// </summary>

        /// <param name="sender"></param>

        /// <param name="e"></param>

        private void tab_Property_Click(object sender, RoutedEventArgs e)
        {
            // Opens the modal table-properties dialog for the table under the menu, reached from
            // one of its cell RichTextBoxes or from its outer Grid. Both branches fill an
            // InsertTableModel with the table's current rows, columns, position, size, rotation,
            // border style and names. The dialog reports back through
            // InsertTableWindow_TransfEvent.
            isDragDropInEffect = false;
            double rotate = 0;
            //获取右键菜单元素。
            var targetObject = ((e.Source as MenuItem).Parent as ContextMenu).PlacementTarget;

            if (targetObject is RichTextBox) //文本编辑
            {
                RichTextBox editable = targetObject as RichTextBox;
                if (editable != null)
                {
                    // From a cell, the chain is cell, then table Grid, then outer Grid, then
                    // ContentControl: the same three Parent steps the tab_rotate handlers use.
                    Grid tableGrid = editable.Parent as Grid;
                    if (tableGrid != null)
                    {
                        // The counts are taken from this table's grid.
                        newRow = tableGrid.RowDefinitions.Count;
                        // newRow and newCol are window fields holding the raw definition counts.
                        // They also go into OldRows and OldCol, so the dialog gets the values from
                        // before editing.
                        newCol = tableGrid.ColumnDefinitions.Count;
                        Grid findBox = tableGrid.Parent as Grid;
                        if (findBox != null)
                        {
                            ContentControl findItem = findBox.Parent as ContentControl;
                            if (findItem != null)
                            {
                                // Rotation is read from the ContentControl, where the tab_rotate
                                // handlers put it; with no RotateTransform, 0 is passed.
                                RotateTransform currentRotate = findItem.LayoutTransform as RotateTransform;
                                //获取当前打印打图
                                if (currentRotate != null) rotate = currentRotate.Angle;
                            }
                            var printGrid = GetPrintGrid();
                            // As in CopyTableToClipboard, x and y end up as the ContentControl's
                            // left and top Margin.
                            Point itemPoint = findItem.TranslatePoint(new Point(), printGrid);
                            itemPoint.X = findItem.Margin.Left;//自定义复制是取出文本框到左边距离
                            itemPoint.Y = findItem.Margin.Top;////自定义复制是取出文本框到顶部距离
                            // Rows and Col turn definition counts back into table size: 5 row
                            // definitions give (5 + 1) / 2 = 3 rows, and 1 gives 1. LineStyle
                            // converts the Tag string, and a null Tag converts to 0.
                            InsertTableModel ipm = new InsertTableModel()
                            {
                                Rows = (newRow + 1) / 2,//表格的行数
                                Col = (newCol + 1) / 2,//列数
                                LineStyle = Convert.ToInt32(findItem.Tag),//边框样式（默认实线）
                                Hlength = itemPoint.X,//水平位置
                                Vlength = itemPoint.Y,//垂直位置
                                Wlength = findItem.ActualWidth,//宽度
                                Elength = findItem.ActualHeight,//高度
                                IsSaveSize = true,//是否内容已经定义，确保父级Grid RowDefinition和ColumnDefinition.
                                Rotate = rotate,//旋转角度.
                                isAgin = true,//true为保存，false是添加
                                ContentControlName = findItem.Name,//控件容器名称
                                tabControlName = tableGrid.Name,//所在哪个TabControl
                                OldRows = newRow,//原值
                                OldCol = newCol,//原值
                                RichTextBoxName = editable.Name,
                                dBlank = dBlankPX,//回调参数包含像素/厘米，开始进行的时候，会将参数回置为当0，
                                paperMargin = PaperMargin,
                                isHorizontal = isHorizontal
                            };
                            //进行模式对话
                            InsertTableWindow lwindow = new InsertTableWindow(ipm);
                            //设置父窗口
                            lwindow.Owner = this;
                            lwindow.ShowInTaskbar = false;
                            // The handler is attached before ShowDialog so it is in place while
                            // the modal dialog runs. ShowDialog blocks until the dialog closes.
                            lwindow.TransfEvent += new InsertTableWindow.TransfDelegate(InsertTableWindow_TransfEvent);
                            lwindow.ShowDialog();

                        }
                    }
                }
            }
            else if (targetObject is Grid) //表格编辑
            {
                Grid findBox = targetObject as Grid;
                if (findBox != null)
                {
                    string tabControlName = "";
                    string richTextBoxName = "";
                    // From the outer Grid, the first child is taken as the table grid. Its Name
                    // becomes tabControlName, its definition counts set newRow and newCol, and its
                    // first RichTextBox child supplies RichTextBoxName, which stays empty when
                    // there is none.
                    Grid firstGrid = findBox.Children[0] as Grid;
                    if (firstGrid != null)
                    {
                        tabControlName = firstGrid.Name;
                        newRow = firstGrid.RowDefinitions.Count;
                        newCol = firstGrid.ColumnDefinitions.Count;
                        foreach (var item in firstGrid.Children)
                        {
                            if (item is RichTextBox)
                            {
                                RichTextBox richTextBox = item as RichTextBox;
                                if (richTextBox != null)
                                {
                                    richTextBoxName = richTextBox.Name;
                                    break;
                                }
                            }
                        }
                    }
                    // findItem is the outer Grid's parent ContentControl; its rotation, margin,
                    // rendered size, Tag and Name fill the model below.
                    ContentControl findItem = findBox.Parent as ContentControl;
                    if (findItem != null)
                    {
                        RotateTransform currentRotate = findItem.LayoutTransform as RotateTransform;
                        //获取当前打印打图
                        if (currentRotate != null) rotate = currentRotate.Angle;
                    }
                    var printGrid = GetPrintGrid();
                    Point itemPoint = findItem.TranslatePoint(new Point(), printGrid);
                    itemPoint.X = findItem.Margin.Left;//自定义复制是取出文本框到左边距离
                    itemPoint.Y = findItem.Margin.Top;////自定义复制是取出文本框到顶部距离
                    InsertTableModel ipm = new InsertTableModel()
                    {
                        Rows = (newRow + 1) / 2,//表格的行数
                        Col = (newCol + 1) / 2,//列数
                        LineStyle = Convert.ToInt32(findItem.Tag),//边框样式（默认实线）
                        Hlength = itemPoint.X,//水平位置
                        Vlength = itemPoint.Y,//垂直位置
                        Wlength = findItem.ActualWidth,//宽度
                        Elength = findItem.ActualHeight,//高度
                        IsSaveSize = true,//是否内容已经定义，确保父级Grid RowDefinition和ColumnDefinition.
                        Rotate = rotate,//旋转角度.
                        isAgin = true,//true为保存，false是添加
                        ContentControlName = findItem.Name,//控件容器名称
                        tabControlName = tabControlName,//所在哪个TabControl
                        OldRows = newRow,//原值
                        OldCol = newCol,//原值
                        RichTextBoxName = richTextBoxName,
                        dBlank = dBlankPX,//回调参数包含像素/厘米，开始进行的时候，会将参数回置为当0，
                        paperMargin = PaperMargin,
                        isHorizontal = isHorizontal
                    };
                    //进行模式对话
                    InsertTableWindow lwindow = new InsertTableWindow(ipm);
                    //设置父窗口
                    lwindow.Owner = this;
                    lwindow.ShowInTaskbar = false;
                    lwindow.TransfEvent += new InsertTableWindow.TransfDelegate(InsertTableWindow_TransfEvent);
                    lwindow.ShowDialog();
                }

            }

        }
        #endregion

        #region 右键菜单 等比缩放 0
        /// <summary>

        /// 0 度

        /// </summary>

        /// <param name="sender"></param>

        /// <param name="e"></param>

        private void tab_rotate0_Click(object sender, RoutedEventArgs e)
        {
            // Sets a 0-degree rotation on the ContentControl of the table under the submenu. That
            // control is reached from a cell RichTextBox by three Parent steps or from the outer
            // Grid by one. The angle read beforehand goes to the undo stack as the old value, and
            // other target types are ignored.
            double angle = 0;
            // One RotateTransform is created up front and used by whichever branch applies.
            RotateTransform newRotate = new RotateTransform(0);
            //获取右键菜单元素。
            var targetObject = (((e.Source as MenuItem).Parent as MenuItem).Parent as ContextMenu).PlacementTarget;

            if (targetObject is RichTextBox) //旋转文本
            {
                RichTextBox editable = targetObject as RichTextBox;
                if (editable != null)
                {
                    Grid tableGrid = editable.Parent as Grid;
                    if (tableGrid != null)
                    {
                        Grid findBox = tableGrid.Parent as Grid;
                        if (findBox != null)
                        {
                            ContentControl findItem = findBox.Parent as ContentControl;
                            if (findItem != null)
                            {
                                RotateTransform currentRotate = findItem.LayoutTransform as RotateTransform;
                                if (currentRotate != null)
                                {
                                    angle = currentRotate.Angle;
                                    // The int cast truncates. When there is no RotateTransform,
                                    // angle stays 0 but this return is skipped, so the 0-degree
                                    // transform is still applied and recorded as 0 to 0.
                                    if ((int)angle == 0) return;
                                }
                                findItem.LayoutTransform = newRotate;
                                //Bug 178 撤销功能 执行顺序 后有
                                CommandStack.AddUndo(findItem, CommandTypes.Rotate, angle, 0);

                            }
                        }
                    }
                }
            }
            else if (targetObject is Grid) //旋转表格
            {
                Grid findBox = targetObject as Grid;
                if (findBox != null)
                {
                    ContentControl findItem = findBox.Parent as ContentControl;
                    if (findItem != null)
                    {
                        //设置表格类型标识，表格旋转角度
                        RotateTransform currentRotate = findItem.LayoutTransform as RotateTransform;
                        if (currentRotate != null)
                        {
                            angle = currentRotate.Angle;
                            // Same already-at-target check as the cell branch, applied to the
                            // ContentControl above the outer Grid.
                            if ((int)angle == 0) return;
                        }
                        findItem.LayoutTransform = newRotate;
                        CommandStack.AddUndo(findItem, CommandTypes.Rotate, angle, 0);
                    }
                }
            }
        }

        /// <summary>

        /// 90 度

        /// </summary>

        /// <param name="sender"></param>

        /// <param name="e"></param>

        private void tab_rotate90_Click(object sender, RoutedEventArgs e)
        {
            // Same lookup and undo recording as tab_rotate0_Click, with a 90-degree target. With
            // no existing RotateTransform, the old angle recorded is 0.
            double angle = 0;
            RotateTransform newRotate = new RotateTransform(90);
            //获取右键菜单元素。
            var targetObject = (((e.Source as MenuItem).Parent as MenuItem).Parent as ContextMenu).PlacementTarget;

            if (targetObject is RichTextBox) //旋转文本
            {
                RichTextBox editable = targetObject as RichTextBox;
                if (editable != null)
                {
                    Grid tableGrid = editable.Parent as Grid;
                    if (tableGrid != null)
                    {
                        Grid findBox = tableGrid.Parent as Grid;
                        if (findBox != null)
                        {
                            ContentControl findItem = findBox.Parent as ContentControl;
                            if (findItem != null)
                            {
                                RotateTransform currentRotate = findItem.LayoutTransform as RotateTransform;
                                if (currentRotate != null)
                                {
                                    angle = currentRotate.Angle;
                                    if ((int)angle == 90) return;
                                }
                                // Unlike cm_rotate270_Click, no width or height is swapped here;
                                // the layout pass sizes the control from its rotated bounds
                                // because the rotation is a LayoutTransform.
                                findItem.LayoutTransform = newRotate;
                                //Bug 178 撤销功能 执行顺序 后有
                                CommandStack.AddUndo(findItem, CommandTypes.Rotate, angle, 90);

                            }
                        }
                    }
                }
            }
            else if (targetObject is Grid) //旋转表格
            {
                Grid findBox = targetObject as Grid;
                if (findBox != null)
                {
                    ContentControl findItem = findBox.Parent as ContentControl;
                    if (findItem != null)
                    {
                        //设置表格类型标识，表格旋转角度
                        RotateTransform currentRotate = findItem.LayoutTransform as RotateTransform;
                        if (currentRotate != null)
                        {
                            angle = currentRotate.Angle;
                            if ((int)angle == 90) return;
                        }
                        findItem.LayoutTransform = newRotate;
                        CommandStack.AddUndo(findItem, CommandTypes.Rotate, angle, 90);
                    }
                }
            }
        }

        /// <summary>

        /// 180 度

        /// </summary>

        /// <param name="sender"></param>

        /// <param name="e"></param>

        private void tab_rotate180_Click(object sender, RoutedEventArgs e)
        {
            // 180-degree variant of the same lookup. A half turn leaves the bounding box
            // unchanged, so only the transform and the undo entry change.
            double angle = 0;
            RotateTransform newRotate = new RotateTransform(180);
            var targetObject = (((e.Source as MenuItem).Parent as MenuItem).Parent as ContextMenu).PlacementTarget;

            if (targetObject is RichTextBox) //旋转文本
            {
                RichTextBox editable = targetObject as RichTextBox;
                if (editable != null)
                {
                    Grid tableGrid = editable.Parent as Grid;
                    if (tableGrid != null)
                    {
                        Grid findBox = tableGrid.Parent as Grid;
                        if (findBox != null)
                        {
                            ContentControl findItem = findBox.Parent as ContentControl;
                            if (findItem != null)
                            {
                                RotateTransform currentRotate = findItem.LayoutTransform as RotateTransform;
                                if (currentRotate != null)
                                {
                                    angle = currentRotate.Angle;
                                    if ((int)angle == 180) return;
                                }
                                findItem.LayoutTransform = newRotate;
                                //Bug 178 撤销功能 执行顺序 后有
                                CommandStack.AddUndo(findItem, CommandTypes.Rotate, angle, 180);

                            }
                        }
                    }
                }
            }
            else if (targetObject is Grid) //旋转表格
            {
                Grid findBox = targetObject as Grid;

                if (findBox != null)
                {
                    ContentControl findItem = findBox.Parent as ContentControl;
                    if (findItem != null)
                    {
                        //设置表格类型标识，表格旋转角度
                        RotateTransform currentRotate = findItem.LayoutTransform as RotateTransform;
                        if (currentRotate != null)
                        {
                            angle = currentRotate.Angle;
                            if ((int)angle == 180) return;
                        }
                        findItem.LayoutTransform = newRotate;
                        CommandStack.AddUndo(findItem, CommandTypes.Rotate, angle, 180);
                    }
                }
            }
        }

        /// <summary>

        /// 270 度

        /// </summary>

        /// <param name="sender"></param>

        /// <param name="e"></param>

        private void tab_rotate270_Click(object sender, RoutedEventArgs e)
        {
            // 270-degree variant for tables and their cells. Barcode, DockPanel and plain-text
            // targets go through cm_rotate270_Click instead, which also swaps box sizes.
            double angle = 0;
            RotateTransform newRotate = new RotateTransform(270);
            var targetObject = (((e.Source as MenuItem).Parent as MenuItem).Parent as ContextMenu).PlacementTarget;

            if (targetObject is RichTextBox) //旋转文本
            {
                RichTextBox editable = targetObject as RichTextBox;
                if (editable != null)
                {
                    Grid tableGrid = editable.Parent as Grid;
                    if (tableGrid != null)
                    {
                        Grid findBox = tableGrid.Parent as Grid;
                        if (findBox != null)
                        {
                            ContentControl findItem = findBox.Parent as ContentControl;
                            if (findItem != null)
                            {
                                RotateTransform currentRotate = findItem.LayoutTransform as RotateTransform;
                                if (currentRotate != null)
                                {
                                    angle = currentRotate.Angle;
                                    if ((int)angle == 270) return;
                                }
                                findItem.LayoutTransform = newRotate;
                                //Bug 178 撤销功能 执行顺序 后有
                                CommandStack.AddUndo(findItem, CommandTypes.Rotate, angle, 270);

                            }
                        }
                    }
                }
            }
            else if (targetObject is Grid) //旋转表格
            {
                Grid findBox = targetObject as Grid;
                if (findBox != null)
                {
                    ContentControl findItem = findBox.Parent as ContentControl;

                    if (findItem != null)
                    {
                        //设置表格类型标识，表格旋转角度
                        RotateTransform currentRotate = findItem.LayoutTransform as RotateTransform;
                        if (currentRotate != null)
                        {
                            angle = currentRotate.Angle;
                            if ((int)angle == 270) return;
                        }
                        findItem.LayoutTransform = newRotate;
                        CommandStack.AddUndo(findItem, CommandTypes.Rotate, angle, 270);
                    }

                }
            }
        }

        #endregion

        #region 删除文件夹中的文件

        /// <summary>
        /// Decides whether the window may close. isClose skips every prompt; unsaved edits
        /// (Global.isEdit) bring up a Yes/No/Cancel prompt naming the selected tab. Every path that
        /// lets the window close first removes the temporary barcode and QR code folders.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (isClose)
            {
                e.Cancel = false;
                DeleteTempFile();
                return;
            }

            if (Global.isEdit)
            {
                string showMsg = "";
                // The selected tab's Header text goes into the prompt; without a selected tab, a
                // generic question is shown instead.
                TabControlWithClose.UCTabItemWithClose UCTabItemWithClose = (TabControlWithClose.UCTabItemWithClose)tabControl_1.SelectedItem;
                if (UCTabItemWithClose != null)
                {
                    showMsg = "是否保存对 " + UCTabItemWithClose.Header.ToString() + " 进行的更改？";
                }
                else
                {
                    showMsg = "是否对文件进行保存？";
                }
                MessageBoxResult mbr = MessageBox.Show(showMsg, "提示", MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Question);
                if (mbr == MessageBoxResult.Yes)
                {
                    // SaveAs runs before the window closes; if nothing was saved (the dialog was
                    // cancelled) the window stays open.
                    SaveAs();
                    if (Global.isEdit)
                    {
                        e.Cancel = true;
                        return;
                    }
                    e.Cancel = false;
                    DeleteTempFile();
                }
                else if (mbr == MessageBoxResult.No)
                {
                    // No closes without saving, so the unsaved changes are discarded.
                    e.Cancel = false;
                    DeleteTempFile();
                }
                else if (mbr == MessageBoxResult.Cancel)
                {
                    // Cancel, which is also the result when the message box is closed, keeps the
                    // window open and leaves the temporary folders in place.
                    e.Cancel = true;
                }
            }
            else
            {
                // With no unsaved edits, the window closes without any prompt.
                DeleteTempFile();
            }
        }

        /// <summary>
        /// Removes the BarCode and QRCode folders under the application's base directory, each only
        /// if it exists, through DirectoryHelper.DeleteFolder.
        /// </summary>
        private void DeleteTempFile()
        {
            //删除条形码图片，二维码图片，（temp1，temp2）

            string barPath = System.AppDomain.CurrentDomain.BaseDirectory + "BarCode";
            // The folder names are appended directly to BaseDirectory, which normally ends with a
            // path separator, so both paths point inside the application folder.
            string qrCodePath = System.AppDomain.CurrentDomain.BaseDirectory + "QRCode";

            if (Directory.Exists(barPath))
            {
                DirectoryHelper.DeleteFolder(barPath);
            }
            if (Directory.Exists(qrCodePath))
            {
                DirectoryHelper.DeleteFolder(qrCodePath);
            }
        }
        #endregion
    }
}

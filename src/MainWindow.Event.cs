/*
 * Event handlers and save routines for the main window's label editor. To save, the editor's
 * controls are turned into JSON by GetControlSaveJson, encoded with StringAndBinaryHelper and
 * written by SaveFile. btn_Save_Click reuses the path kept in the selected tab's Tag, while SaveAs
 * asks for a path and stores it in that Tag. Global.isEdit is the shared unsaved-changes flag; it
 * is cleared after a successful write or after a layout import. The mouse handlers reset selection
 * state held in checkRichTextBoxName, checkControlName and checkAllList, and the size handler
 * shows the edit area's length in millimetres and scrolls to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Printing;
using System.IO;
using Newtonsoft.Json;
using Microsoft.Win32;
using RenviRo.Tools;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media.TextFormatting;
using System.Windows.Ink;
using System.Windows.Xps.Packaging;
using System.Windows.Documents.Serialization;
using System.Windows.Xps;
using System.Windows.Threading;
using System.Windows.Xps.Serialization;


namespace RenviRo
{
    public partial class MainWindow : Window
    {

        /// <summary>
        /// 控件选择后的事件执行
        /// </summary>
        /// <param name="isSave">传入保存变量</param>
        void Item_TransfEvent(bool isSave)
        {
            // Undo and redo history is cleared in both branches, so it is lost even when the save
            // dialog that follows is cancelled.
            CommandStack.UndoStack.Clear();
            CommandStack.RedoStack.Clear();
            if (isSave)
            {
                SaveAs();
            }
            else
            {
                // When not saving, the import layout is applied and the label counts as unchanged,
                // so isEdit is cleared without writing anything.
                SetImportLayout();
                Global.isEdit = false;
            }
            // A save whose dialog was cancelled leaves isEdit set, so the caller keeps the label.
        }

        /// <summary>
        /// 另存为: 选择路径保存 .lbl, 并记在标签页的 Tag 中
        /// </summary>
        private void SaveAs()
        {
                // A direct cast, so a null selection gives null and the name stays empty. The tab
                // header becomes the suggested file name.
                TabControlWithClose.UCTabItemWithClose tabItem = (TabControlWithClose.UCTabItemWithClose)tabControl_1.SelectedItem;
                string name = "";
                if (tabItem != null)
                {
                    name = tabItem.Header.ToString();
                }
                // The JSON is built and encoded before the dialog opens, so this work is done even
                // if the user cancels.
                string controlStr = GetControlSaveJson();
                StringAndBinaryHelper helper = new StringAndBinaryHelper();
                string encoded = helper.Encoded(controlStr);
                GC.Collect();
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.FileName = name;
                sfd.DefaultExt = ".lbl";
                sfd.Filter = "RenviRo File (.lbl)|*.lbl";
                string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                sfd.InitialDirectory = desktopPath;
                bool? nullable = sfd.ShowDialog();
                // This is true only when ShowDialog returned true; a cancelled or closed dialog
                // returns false or null and nothing is written.
                if ((nullable.GetValueOrDefault() == true) && nullable.HasValue)
                {
                    try
                    {
                        // isEdit and Tag are set after SaveFile, so if it throws they stay
                        // unchanged. The error is logged through ExceptionClass and shown to the
                        // user.
                        SaveFile(encoded, sfd.FileName);
                        Global.isEdit = false;
                        if (tabItem != null)
                        {
                            // This stored path is what btn_Save_Click later overwrites without
                            // asking again.
                            tabItem.Tag = sfd.FileName;
                        }
                        MessageBox.Show("文件保存成功");
                    }
                    catch (Exception exception)
                    {
                        string messageContent = ExceptionClass.GetExceptionMsg(exception, "数据异常\r\n");
                        ExceptionClass.WriteException(messageContent);
                        MessageBox.Show("文件保存失败\r\n" + exception.Message);
                    }
                }
        }


        /// <summary>
        /// 对Grid中所有元素失去焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridContent_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Every child of the print grid has its Selector.IsSelected flag cleared, and each
            // kind of child is then reset in its own way.
            Grid gridPrint = GetPrintGrid();
            if (gridPrint != null)
            {
                bool haveTable = false;
                foreach (UIElement selectItem in gridPrint.Children)
                {
                    if (selectItem != null)
                    {
                        Selector.SetIsSelected(selectItem, false);

                        if (selectItem is RichTextBox)
                        {
                            RichTextBox rtb = selectItem as RichTextBox;
                            // A loose RichTextBox gets back a 1-pixel border.
                            rtb.BorderThickness = new Thickness(1);
                        }
                        else if (selectItem is DockPanel)
                        {
                            DockPanel item = selectItem as DockPanel;
                            if (item != null)
                            {
                                // Only the DockPanel's first child is checked. If it is a
                                // RichTextBox, its background is cleared and focus moves to
                                // btn_Print, which takes keyboard focus away from the text.
                                RichTextBox rtb = item.Children[0] as RichTextBox;
                                if (rtb != null)
                                {
                                    rtb.Background = Brushes.Transparent;
                                    btn_Print.Focus();
                                }
                                item.Background = Brushes.Transparent;
                            }


                        }
                        else if (selectItem is ContentControl)
                        {
                            ContentControl item = selectItem as ContentControl;
                            // A table whose cell is being edited ("tab" in checkRichTextBoxName)
                            // keeps that name unless it is the main table. Setting haveTable stops the
                            // reset below from clearing it.
                            if (item.Name.Contains("cc_table") && checkRichTextBoxName != null && checkRichTextBoxName.Contains("tab"))
                            {
                                // A main-table name is cleared here, but haveTable is still set,
                                // so the other table names survive the reset below.
                                if (!string.IsNullOrEmpty(checkRichTextBoxName) && checkRichTextBoxName.Contains("tabMain"))
                                {
                                    checkRichTextBoxName = "";
                                }
                                haveTable = true;
                                btn_Print.Focus();
                            }
                        }
                    }
                }
                if (!haveTable)
                {
                    checkRichTextBoxName = "";
                }
                // The control name and the multi-selection list are reset on every click. The list
                // is set to null, not just emptied, so code that reads it must handle null.
                checkControlName = "";
                if (checkAllList != null)
                {
                    checkAllList.Clear();
                    checkAllList = null;
                }
            }
        }

        /// <summary>
        /// 编辑区大小变化时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Grid grid = sender as Grid;
            double value = 0;
            // isHorizontal picks which dimension is the label length: width when horizontal,
            // height otherwise.
            if (isHorizontal)
            {
                value = grid.ActualWidth;
            }
            else
            {
               value= grid.ActualHeight;
            }

            DPI dpi = new DPI();
            float dpiResult = dpi.Dpi_x;
            double lablelenth = value / dpiResult * 25.4;

            // The code walks up a fixed chain of parent Grids. The length shown comes from gridsp,
            // two levels up, converted by GetPxToMm; the value worked out above is replaced here.
            Grid gridPrintbak = grid.Parent as Grid;
            Grid gridsp = gridPrintbak.Parent as Grid;
            if (isHorizontal)
            {
                value = dpi.GetPxToMm(gridsp.ActualWidth);
            }
            else {
                value = dpi.GetPxToMm(gridsp.ActualHeight);
            }
            LableLenth.Value = value;
            Grid grid_b = gridsp.Parent as Grid;
            Grid grid_c = grid_b.Parent as Grid;
            // Three more parent levels lead to the ScrollViewer that holds the whole edit area.
            ScrollViewer sv = grid_c.Parent as ScrollViewer;
            // The offset is the grid size minus the tab control size, plus 100. For example, a
            // width of 1200 with a tab control 900 wide gives an offset of 400.
            sv.ScrollToHorizontalOffset(grid.ActualWidth - tabControl_1.ActualWidth + 100);
            sv.ScrollToVerticalOffset(grid.ActualHeight - tabControl_1.ActualHeight + 100);

        }

        /// <summary>
        /// 打印单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Grid gridPrint = GetPrintGrid();
            if (gridPrint != null)
            {
                // Clicking the print area hands the deselection of its children to ClearSelection.
                ClearSelection(gridPrint);
            }
        }

        /// <summary>
        /// 保存按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Save_Click(object sender, RoutedEventArgs e)
        {
            // With no selected tab the handler returns without saving. With a path in Tag, the
            // file is overwritten there without a dialog.
            TabControlWithClose.UCTabItemWithClose tabItem = (TabControlWithClose.UCTabItemWithClose)tabControl_1.SelectedItem;
            bool isHave = false;
            if (tabItem != null)
            {
                if (tabItem.Tag != null) isHave = true;
            }
            else return;
            if (isHave)
            {
                try
                {
                    string controlStr = GetControlSaveJson();
                    StringAndBinaryHelper helper = new StringAndBinaryHelper();
                    string encoded = helper.Encoded(controlStr);
                    GC.Collect();
                    SaveFile(encoded, tabItem.Tag.ToString());
                    Global.isEdit = false;

                    //文件保存成功
                    MessageBox.Show("文件保存成功");
                }
                catch (Exception ex)
                {
                    //数据异常
                    string messageContent = ExceptionClass.GetExceptionMsg(ex, "数据异常\r\n");
                    ExceptionClass.WriteException(messageContent);
                    MessageBox.Show("文件保存失败\r\n" + ex.Message);
                }
            }
            else
            {
                // A tab that has never been saved has no Tag, so the user is asked for a path.
                SaveAs();
            }
            // isEdit is cleared only by a save that wrote the file; a failed or cancelled one
            // keeps the changes marked unsaved.
        }

        /// <summary>
        /// 保存UI
        /// </summary>
        private void SaveUIConfig()
        {
            // The cast assumes the tab's content is a ScrollViewer whose content is a Grid; any
            // other layout throws InvalidCastException.
            TabControlWithClose.UCTabItemWithClose tabItem = (TabControlWithClose.UCTabItemWithClose)tabControl_1.SelectedItem;
            if (tabItem != null)
            {
                ScrollViewer whole = (ScrollViewer)tabItem.Content;
                Grid contentGrid = (Grid)whole.Content;
                # region 直接保存UI
                // 必须为Grid
                using (FileStream fs = new FileStream("UI.xml", FileMode.Create))
                {
                    // XamlWriter serializes the grid's element tree to UI.xml. The path is
                    // relative to the current working directory, and FileMode.Create overwrites
                    // any existing file.
                    XamlWriter.Save(contentGrid, fs);
                    MessageBox.Show("数据已保存");
                }
                # endregion
            }
        }
    }
}

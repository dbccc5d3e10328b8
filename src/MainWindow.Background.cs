/*
 * Handles editing actions for the selected tab's print grid. It loads an image file as a
 * background placed behind the grid's other children, and enables or disables the grid menu's
 * paste item depending on whether the clipboard holds text. It also resets selection visuals and
 * the shared selection fields (checkRichTextBoxName, checkControlName, checkAllList). Finally, it
 * removes a rich text box's imported column from dtSource, hiding the data table area once one
 * column or fewer remains.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RenviRo.Tools;
using System.Windows.Controls.Primitives;
using TabControlWithClose;
using Media = System.Windows.Media;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using DialogResult = System.Windows.Forms.DialogResult;
namespace RenviRo
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {

        #region 添加背景图
        /// <summary>
        /// Puts a user-chosen image behind the print grid's content, replacing an existing
        /// background image rather than adding a second one.
        /// </summary>
        private void btn_SetBackground_Click(object sender, RoutedEventArgs e)
        {
            var currenttabItem = (UCTabItemWithClose)tabControl_1.SelectedItem;
            // With no selected tab nothing happens, and the edit flag is not set.
            if (currenttabItem == null)
                return;
            // The edit flag is set before the dialog opens, so it stays set even if the user
            // cancels.
            Global.isEdit = true;
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = "读取图像文件";//对话框标题  

            dialog.Filter = "图像文件（*.BMP;*.WMF;*.EMF;*.JPG;*.TIF;*.PNG）|*.BMP;*.WMF;*.EMF;*.JPG;*.TIF;*.PNG|"
                + "位图(*.BMP)|*.BMP|图元文件(*.WMF;*.EMF)|*.WMF;*.EMF|JPEG(*.JPG)|*.JPG|TIFF(*.TIF)|*.TIF|PNG(*.PNG)|*.PNG";//文件格式
            dialog.FileName = string.Empty;
            // WinForms filter indexes start at 1, so this selects the combined image filter.
            dialog.FilterIndex = 1;//默认选择第1个过滤器（图像文件）
            dialog.RestoreDirectory = true;//对话框恢复到以前目录  
            dialog.DefaultExt = "BMP";
            DialogResult result = dialog.ShowDialog();
            // Only Cancel aborts; any other result goes on to read the chosen file.
            if (result == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }
            string fileName = dialog.FileName;
            try
            {
                BitmapImage bp = null;
                using (BinaryReader br = new BinaryReader(File.Open(fileName, FileMode.Open, FileAccess.Read)))
                {
                    try
                    {
                        FileInfo fileLength = new FileInfo(fileName);
                        // The whole file is read into memory using the length reported by
                        // FileInfo, and then decoded into a BitmapImage.
                        Byte[] newBytes = br.ReadBytes((Int32)fileLength.Length);
                        bp = ImageHelper.BytesToBitmapImage(newBytes, false, true);
                    }
                    catch (Exception ex)
                    {
                        // A decode or read failure is logged and the method returns before the
                        // grid is touched, so the current background is kept.
                        var msg = ExceptionClass.GetExceptionMsg(ex, "数据异常\r\n");
                        ExceptionClass.WriteException(msg);
                        return;
                    }

                    finally
                    {
                        br.Close();
                    }
                }
                Grid printGrid = GetPrintGrid();
                Image backImg = null;
                // If several Image children exist, the last one found becomes the background to
                // update.
                foreach (UIElement item in printGrid.Children)
                {
                    if (item is Image)
                    {
                        backImg = item as Image;
                    }
                }
                // Reusing the existing image means repeated loads swap the picture instead of
                // stacking images.
                if (backImg != null)
                {
                    backImg.Source = bp;
                }
                else
                {
                    backImg = new Image
                    {
                        Stretch = Media.Stretch.Fill,
                        Source = bp,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                        VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                        Margin = new Thickness(1),
                        SnapsToDevicePixels = false
                    };
                    // Disabled so the background does not respond to input meant for the controls
                    // above it.
                    backImg.IsEnabled = false;
                    printGrid.Children.Add(backImg);
                    // A z-index of -100 keeps the image beneath siblings left at the default
                    // z-index of 0.
                    Panel.SetZIndex(backImg, -100);
                }

            }
            catch (Exception e1)
            {
                var msg = ExceptionClass.GetExceptionMsg(e1, "数据异常\r\n");
                ExceptionClass.WriteException(msg);
            }

        }
        #endregion

        #region 是否允许粘贴文本
        /// <summary>
        /// Runs each time the grid context menu opens, so the paste item's state follows the
        /// current clipboard contents.
        /// </summary>
        private void ContextMenu_Grid_Opened(object sender, RoutedEventArgs e)
        {
            IDataObject data = Clipboard.GetDataObject();
            // Only the Text format is checked; other clipboard content such as images counts as
            // nothing to paste.
            if (!data.GetDataPresent(System.Windows.DataFormats.Text))
            {
                // The menu is fetched from resources by key, and only the item named
                // MI_ContextMenuGrid_Parse is changed; the other branch does the same but enables
                // it.
                var parentContextMenu = (ContextMenu)this.FindResource("ContextMenuGrid");

                foreach (var itemx in parentContextMenu.Items)
                {
                    if (itemx is MenuItem)
                    {
                        MenuItem menuItemx = itemx as MenuItem;

                        if (menuItemx.Name.ToString() == "MI_ContextMenuGrid_Parse")
                        {
                            menuItemx.IsEnabled = false;
                        }
                    }
                }
            }
            else
            {
                var parentContextMenu = (ContextMenu)this.FindResource("ContextMenuGrid");

                foreach (var itemx in parentContextMenu.Items)
                {
                    if (itemx is MenuItem)
                    {
                        MenuItem menuItemx = itemx as MenuItem;

                        if (menuItemx.Name.ToString() == "MI_ContextMenuGrid_Parse")
                        {
                            menuItemx.IsEnabled = true;
                        }
                    }
                }
            }
        }
        #endregion

        #region 清除所有已选定的控件
        /// <summary>
        /// 清除所有已选定的控件
        /// </summary>
        /// <param name="printGrid"></param>
        private void ClearSelection(Grid printGrid)
        {
            // A null grid leaves all shared selection fields unchanged.
            if (printGrid != null)
            {
                bool haveTable = false;
                foreach (var item in printGrid.Children)
                {
                    if (item != null)
                    {

                        //隐藏红色边框
                        Selector.SetIsSelected((UIElement)item, false);
                        //隐藏客户填写的文本的虚线边框
                        #region 隐藏客户填写的文本的虚线边框
                        if (item is RichTextBox)
                        {
                            RichTextBox rtb = item as RichTextBox;
                            // Returns a standalone rich text box to a 1-unit border, undoing its
                            // selected look.
                            rtb.BorderThickness = new Thickness(1);
                        }
                        else if (item is DockPanel)
                        {
                            var dockPanel = item as DockPanel;
                            if (dockPanel != null)
                            {
                                // Only the DockPanel's first child is inspected; if it is not a
                                // RichTextBox, just the panel background is reset.
                                RichTextBox rtb = dockPanel.Children[0] as RichTextBox;
                                if (rtb != null)
                                {
                                    rtb.Background = Brushes.Transparent;
                                    // Moves keyboard focus to the print button, away from the text
                                    // being deselected.
                                    btn_Print.Focus();
                                }

                                dockPanel.Background = Brushes.Transparent;
                            }
                        }
                        else if (item is ContentControl)
                        {
                            ContentControl cc = item as ContentControl;
                            // For a table content control, checkRichTextBoxName survives only if
                            // it contains "tab" but not "tabMain". For example, "tab2" is kept
                            // while "tabMain_1" is cleared.
                            if (cc.Name.Contains("cc_table") && checkRichTextBoxName != null && checkRichTextBoxName.Contains("tab"))
                            {
                                if (checkRichTextBoxName != "" && checkRichTextBoxName.Contains("tabMain"))
                                    checkRichTextBoxName = "";
                                haveTable = true;
                                btn_Print.Focus();
                            }
                        }
                        #endregion

                    }
                }
                // When no table matched above, the remembered rich text box name is always
                // cleared.
                if (!haveTable)//没表清除checkname
                {
                    checkRichTextBoxName = "";
                }
                checkControlName = "";
                if (checkAllList != null)
                {
                    // The list is emptied and then dropped, so later code must handle checkAllList
                    // being null.
                    checkAllList.Clear();
                    checkAllList = null;
                }
            }
        }
        #endregion

        #region 删除绑定的数据列
        /// <summary>
        ///  删除绑定的数据列
        /// </summary>
        /// <param name="rtb"></param>
        private void RemoveBoundColumn(RichTextBox rtb)
        {
            // If the box has no mapping, name stays empty and no column is removed.
            string name = "";
            if (importDic != null)
            {
                if (importDic.ContainsKey(rtb.Name))
                {
                    name = importDic[rtb.Name];
                }
            }
            if (dtSource != null)
            {
                // Columns are removed only when dsSource is null. Resetting ItemsSource to null
                // before reassigning it makes the grid rebuild its columns.
                if (dtSource.Columns.Contains(name) && dsSource == null)
                {
                    dtSource.Columns.Remove(name);
                    dataGrid1.ItemsSource = null;
                    dataGrid1.ItemsSource = dtSource.DefaultView;
                }

                // With one or fewer columns left, the table is discarded. LayoutRoot is stretched
                // over three rows so the collapsed table area and its splitter take no space.
                if (dtSource.Columns.Count <= 1 && dsSource == null)
                {
                    dtSource.Clear();
                    dtSource = null;
                    Grid.SetRowSpan(LayoutRoot, 3);
                    grid_Table.Visibility = Visibility.Collapsed;
                    gs_2.Visibility = Visibility.Collapsed;
                }

                // The mapping is dropped only inside the dtSource check, and once no mappings
                // remain the related context menu is cleared.
                if (importDic != null && importDic.ContainsKey(rtb.Name))
                {
                    importDic.Remove(rtb.Name);
                    if (importDic.Count <= 0)
                    {
                        ClearContextMenu();
                    }
                }
            }

        }
        #endregion
    }
}

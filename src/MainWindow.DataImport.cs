/*
 * Handles writing label files, stepping through imported data rows, keyboard shortcuts and batch
 * import from Excel or text files. Import reads a DataSet and may let the user bind its columns to
 * the text, bar code and QR code elements on the print grid. It then fills the sheet selector,
 * whose selection handler picks the data table and binds it to the grid. dsSource, dtSource and
 * importDic are shared with the rest of the window.
 */
using Microsoft.Win32;
using QUINModel;
using RenviRo.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace RenviRo
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 写入标签文件(.lbl): 内容为 StringAndBinaryHelper.Encoded 的结果(Base64), 按字节写入
        /// </summary>
        private void SaveFile(string encoded, string path)
        {
            // Convert.FromBase64String throws FormatException on text that is not valid Base64,
            // and in that case the file is not written.
            File.WriteAllBytes(path, Convert.FromBase64String(encoded));
        }

        /// <summary>
        /// 导入数据行切换按钮: 第一行不能上一条, 最后一行不能下一条
        /// </summary>
        private void SetRowBtnEnabled(int selectIndex)
        {
            btn_PreRow.IsEnabled = selectIndex > 0;
            // With three rows, index 0 disables only Previous and index 2 disables only Next. With
            // one row, both are off.
            btn_NextRow.IsEnabled = selectIndex < dataGrid1.Items.Count - 1;
        }

        //上一条
        private void btn_PreRow_Click(object sender, RoutedEventArgs e)
        {
            dataGrid1.SelectedIndex--;
            // ScrollIntoView keeps the new row visible in a long table.
            dataGrid1.ScrollIntoView(dataGrid1.SelectedItem);
        }

        //下一条
        private void btn_NextRow_Click(object sender, RoutedEventArgs e)
        {
            dataGrid1.SelectedIndex++;
            dataGrid1.ScrollIntoView(dataGrid1.SelectedItem);
        }

        /// <summary>
        /// 快捷键: Delete 删除, Ctrl+V 粘贴, Ctrl+Z 撤销, Ctrl+Y 重做; 按住 Shift 时多选表格单元格
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                // isShift stays true until the matching key-up below.
                isShift = true;
            }
            // 在输入框(查找、字号等)里按键不作用于标签元素
            else if (e.OriginalSource is TextBox)
            {
                // RichTextBox is not a TextBox, so keys typed in label text boxes still reach the
                // branches below.
                return;
            }
            else if (e.Key == Key.Delete)
            {
                btn_Delete_Click(null, null);
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.V)
            {
                // Paste runs first. After that, e.Handled is true outside a RichTextBox, and
                // inside one only when the clipboard holds element JSON starting with '{', so a
                // plain-text paste also goes into the box.
                cm_Paste_Click(null, null);
                // 文本框自己只粘贴普通文字; 元素(json)已由上面粘贴
                e.Handled = !(e.OriginalSource is RichTextBox) || Clipboard.GetText().TrimStart().StartsWith("{");
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.Z)
            {
                // Modifiers is compared for equality, so Ctrl+Z with Shift also held does not
                // undo.
                btn_Undo_Click(null, null);
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.Y)
            {
                btn_Redo_Click(null, null);
            }
        }

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                isShift = false;
            }
        }

        //查找导入数据
        private void btn_Find_Click(object sender, RoutedEventArgs e)
        {
            FindNext(txt_CheckTab.Text);
        }

        /// <summary>
        /// 批量导入: Excel(.xls/.xlsx) 每个工作表一个数据表, TXT 一个数据表, 首行为列名;
        /// 标签上已有文本、条码、二维码时先绑定列
        /// </summary>
        private void btn_Import_Click(object sender, RoutedEventArgs e)
        {
            // A data table without a data set means other data is already loaded, and the two
            // kinds may not coexist.
            if (dtSource != null && dsSource == null)
            {
                MessageBox.Show("批量导入与设置递变数据不能同时并存");
                return;
            }
            OpenFileDialog ofd = new OpenFileDialog() { Filter = "数据文件|*.xls;*.xlsx;*.txt" };
            if (ofd.ShowDialog() != true)
            {
                return;
            }
            DataSet ds;
            try
            {
                // Any read error is shown, logged with a prefix, and leaves the current import
                // untouched.
                ds = ImportDataHelper.ReadFile(ofd.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                ExceptionClass.WriteException(ExceptionClass.GetExceptionMsg(ex, "数据导入异常\r\n"));
                return;
            }
            // From here the old data set is replaced. importDic starts empty, so bindings from a
            // previous import are dropped.
            SetImportLayout();
            dsSource = ds;
            dtSource = dsSource.Tables[0];
            importDic = new Dictionary<string, string>();
            Dictionary<string, string> controlDic = GetControlDic();
            // Binding is offered only when the label has bindable elements and the first sheet has
            // at least one row.
            if (controlDic.Count > 0 && dtSource.Rows.Count > 0)
            {
                BindingDataOpenWindow bindingWindow = new BindingDataOpenWindow(new BindingDataModel() { json = GetControlSaveJson(), controlDic = controlDic, dtSource = dtSource });
                bindingWindow.Owner = this;
                bindingWindow.ShowInTaskbar = false;
                // A null bindingDic keeps the empty dictionary, so importDic is never null after
                // an import.
                bindingWindow.TransfEvent += model => importDic = model.bindingDic ?? importDic;
                bindingWindow.ShowDialog();
            }
            txt_CheckTab.Visibility = Visibility.Visible;
            cb_CheckSheet.Visibility = Visibility.Visible;
            btn_Bind.Visibility = Visibility.Visible;
            btn_Find.Visibility = Visibility.Visible;
            // 选中第一个工作表时显示数据, 并用第一行填充绑定的元素
            cb_CheckSheet.ItemsSource = dsSource.Tables.Cast<DataTable>().Select(t => t.TableName).ToList();
            cb_CheckSheet.SelectedIndex = 0;
        }

        //切换工作表
        private void cb_CheckSheet_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 while the item list is being replaced.
            if (dsSource != null && cb_CheckSheet.SelectedIndex >= 0)
            {
                dtSource = dsSource.Tables[cb_CheckSheet.SelectedIndex];
                SetDataGridBinding(dtSource);
            }
        }

        /// <summary>
        /// 标签上可绑定的元素: 文本框、条码、二维码的名字 → 当前内容
        /// </summary>
        private Dictionary<string, string> GetControlDic()
        {
            // Keys are element names, so a later element with the same name overwrites the earlier
            // entry. An empty dictionary is returned when there is no print grid.
            Dictionary<string, string> controlDic = new Dictionary<string, string>();
            Grid printGrid = GetPrintGrid();
            if (printGrid == null)
            {
                return controlDic;
            }
            foreach (UIElement child in printGrid.Children)
            {
                if (child is DockPanel)
                {
                    foreach (RichTextBox rtb in ((DockPanel)child).Children.OfType<RichTextBox>().Where(r => !r.Name.Contains("rtb_date")))
                    {
                        // TextRange text ends with a paragraph break, which Trim removes along
                        // with any leading or trailing spaces.
                        controlDic[rtb.Name] = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd).Text.Trim();
                    }
                }
                else if (child is ContentControl)
                {
                    ContentControl cc = child as ContentControl;
                    if (cc.Name.StartsWith("cc_bar_") && cc.Content is Grid)
                    {
                        // The key is the name of the first Image inside the Grid and the value is
                        // the content of the BarCodeModel in the Tag. If either is missing, the
                        // element is skipped.
                        Image bar = ((Grid)cc.Content).Children.OfType<Image>().FirstOrDefault();
                        BarCodeModel barCodeModel = cc.Tag as BarCodeModel;
                        if (bar != null && barCodeModel != null)
                        {
                            controlDic[bar.Name] = barCodeModel.Content;
                        }
                    }
                    else if (cc.Name.StartsWith("cc_qr") && cc.Content is Image)
                    {
                        // Convert.ToString gives an empty string for a null Tag.
                        controlDic[((Image)cc.Content).Name] = Convert.ToString(cc.Tag);
                    }
                }
            }
            return controlDic;
        }
    }
}

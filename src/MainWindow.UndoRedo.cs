/*
 * Replays label-designer edits in both directions and also sets up printer selection and label
 * upload. The Undo* handlers read a CommandInfo's Object array, apply the stored values and push
 * the inverse entry onto CommandStack's redo stack. RedoCommand pops that stack, dispatches on
 * CommandType to a Redo* handler, and each handler re-applies the values and pushes an undo entry
 * with its old/new pairs swapped. The batch-import handlers share dtSource, importDic and the
 * table area with the rest of MainWindow. RedoCommand reads checkRichTextBoxName, which the upload
 * handler clears. SetPrinter fills cb_LocalPrint, and its SelectionChanged handler records the
 * chosen model in Global.printerInfoModel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Ink;
using System.Windows.Documents;
using System.Drawing;
using System.Windows.Interop;
using System.Windows.Input;
using System.Linq;
using System.Security.Policy;

using System.Windows.Markup;
using Xceed.Wpf.Toolkit;

using RenviRo.Tools;
using Microsoft.Win32;
using QUINModel;
using Newtonsoft.Json;
using System.IO.Ports;
using System.Timers;
using System.Windows.Threading;
using System.Printing;
using System.Management;
using System.Windows.Input.StylusPlugIns;

namespace RenviRo
{
    public partial class MainWindow : Window
    {

        #region 撤销操作方法
        /// <summary>
        /// 撤销 打印机标签属性
        /// </summary>
        /// <param name="frameworkElement"></param>
        /// <param name="commandInfo"></param>
        private void UndoEditBarCodeProperty(FrameworkElement frameworkElement, CommandInfo commandInfo)
        {
            // Object layout for a bar code edit: indexes 0–3 are the X, Y, width and height
            // deltas, 4 is the rotation to apply now and 5 the other rotation. Indexes 6 and 7 are
            // the display-text pair, and 8 and 9 the text-position pair. Numbers go through
            // ToString and double.Parse with the current culture, so any stored type whose text
            // parses is accepted.
            double translationX = double.Parse(commandInfo.Object[0].ToString());
            double translationY = double.Parse(commandInfo.Object[1].ToString());
            double translationW = double.Parse(commandInfo.Object[2].ToString());
            double translationH = double.Parse(commandInfo.Object[3].ToString());
            double rotate = double.Parse(commandInfo.Object[4].ToString());
            double rotateOld = double.Parse(commandInfo.Object[5].ToString());
            // These are unboxing casts, so entries 6 and 7 must be boxed bool values or the cast
            // throws InvalidCastException.
            bool displayText = (bool)commandInfo.Object[6];
            bool displayTextOld = (bool)commandInfo.Object[7];
            string textPosition = commandInfo.Object[8].ToString();
            string textPositionOld = commandInfo.Object[9].ToString();
            if (frameworkElement is Grid)
            {
                Grid gridVal = frameworkElement as Grid;
                if (gridVal != null)
                {
                    ContentControl parent = gridVal.Parent as ContentControl;
                    if (parent != null)
                    {
                        // Undo subtracts the deltas that RedoEditBarCodeProperty adds. Example:
                        // Left 120 with translationX 15 becomes 105. Right and Bottom margins are
                        // never touched.
                        parent.Margin = new Thickness(parent.Margin.Left - translationX, parent.Margin.Top - translationY, parent.Margin.Right, parent.Margin.Bottom);
                        parent.Width = parent.Width - translationW;
                        parent.Height = parent.Height - translationH;
                        // The angle difference is truncated to int before comparing. A quarter
                        // turn swaps the container's Height and Width, e.g. rotate 90 with
                        // rotateOld 0, or a difference of 270. Differences of 0 and 180 keep the
                        // orientation and skip the swap. The swap reads ActualWidth and
                        // ActualHeight, which are the sizes from the last layout pass.
                        if ((int)Math.Abs(rotate - rotateOld) != 180 && (int)Math.Abs(rotate - rotateOld) != 0)
                        {
                            parent.Height = parent.ActualWidth;
                            parent.Width = parent.ActualHeight;
                        }
                    }
                    // The rotation is set as the inner grid's LayoutTransform, so layout sees the
                    // turned size, not just rendering. It replaces any earlier transform rather
                    // than adding to it.
                    RotateTransform rotateCode = new RotateTransform(rotate);
                    gridVal.LayoutTransform = rotateCode;

                    // The container's Tag carries the BarCodeModel. If the Tag holds another type,
                    // the as-cast yields null and the model updates below are skipped.
                    BarCodeModel barCodeModel = null;
                    if (parent.Tag != null)
                    {
                        barCodeModel = parent.Tag as BarCodeModel;
                    }
                    // Four cases for text visibility. Turning text on (old false) shows every
                    // TextBlock and gives each Image a bottom margin of 10. Turning it off (old
                    // true) hides the TextBlocks and sets the margin back to 0. When old and new
                    // agree, the children keep their current state.
                    if (displayText)
                    {
                        if (!displayTextOld)
                        {
                            foreach (FrameworkElement fe in gridVal.Children)
                            {
                                if (fe is System.Windows.Controls.Image)
                                {
                                    fe.Margin = new Thickness(0, 0, 0, 10);
                                }
                                if (fe is TextBlock)
                                {
                                    fe.Visibility = Visibility.Visible;
                                }
                            }
                        }
                        // Alignment is rewritten only when the position changed: "0" is left, "1"
                        // center, "2" right and "3" justify. Any other string leaves the alignment
                        // unchanged but still makes the TextBlocks visible.
                        if (!textPosition.Equals(textPositionOld))
                        {
                            foreach (FrameworkElement fe in gridVal.Children)
                            {
                                if (fe is TextBlock)
                                {
                                    fe.Visibility = Visibility.Visible;
                                    TextBlock tbkVal = fe as TextBlock;

                                    if (textPosition.Equals("0"))
                                    {
                                        tbkVal.TextAlignment = TextAlignment.Left;
                                    }
                                    else if (textPosition.Equals("1"))
                                    {
                                        tbkVal.TextAlignment = TextAlignment.Center;
                                    }
                                    else if (textPosition.Equals("2"))
                                    {
                                        tbkVal.TextAlignment = TextAlignment.Right;
                                    }
                                    else if (textPosition.Equals("3"))
                                    {
                                        tbkVal.TextAlignment = TextAlignment.Justify;
                                    }
                                }
                            }
                        }
                        // The model is written to match what is now shown, so later reads of the
                        // Tag see the restored text settings. Reassigning Tag stores the same
                        // object back.
                        if (barCodeModel != null)
                        {
                            barCodeModel.DisplayText = true;
                            barCodeModel.textAlign = textPosition;
                            parent.Tag = barCodeModel;
                        }
                    }
                    else
                    {
                        if (displayTextOld)
                        {
                            foreach (FrameworkElement fe in gridVal.Children)
                            {
                                if (fe is System.Windows.Controls.Image)
                                {
                                    fe.Margin = new Thickness(0, 0, 0, 0);
                                }
                                if (fe is TextBlock)
                                {
                                    // Hidden, unlike Collapsed, keeps the TextBlock's layout space
                                    // inside the grid.
                                    fe.Visibility = Visibility.Hidden;
                                }
                            }
                        }
                        if (barCodeModel != null)
                        {
                            barCodeModel.DisplayText = false;
                            parent.Tag = barCodeModel;
                        }
                    }

                    // The redo entry keeps the deltas as they are but swaps each old/new pair.
                    // Index 4 of the redo entry is therefore the rotation that was in place before
                    // this undo, and the same holds for display text and position.
                    // RedoEditBarCodeProperty reads exactly this layout.
                    CommandStack.AddRedo(frameworkElement, CommandTypes.EditBarCodeProperty,
                        new object[] { translationX, translationY, translationW, translationH, rotateOld, rotate, displayTextOld, displayText, textPositionOld, textPosition });
                }
            }
        }

        /// <summary>
        /// 撤销 富文本框字体属性选中
        /// </summary>
        /// <param name="frameworkElement"></param>
        /// <param name="commandInfo"></param>
        private void UndoTextFontFamilyProperty(FrameworkElement frameworkElement, CommandInfo commandInfo)
        {
            // Object[0] is the family to apply and Object[1] the other one. They are swapped when
            // the redo entry is pushed.
            string fontFamily = commandInfo.Object[0].ToString();
            string fontFamilyOld = commandInfo.Object[1].ToString();
            if (frameworkElement is System.Windows.Controls.RichTextBox)
            {
                System.Windows.Controls.RichTextBox richtextBox = frameworkElement as System.Windows.Controls.RichTextBox;
                if (richtextBox != null)
                {
                    // Selecting the whole document before ApplyPropertyValue sets the family on
                    // every run, including runs that had their own family. The whole content stays
                    // selected afterwards. The control-level FontFamily set next covers text that
                    // has no family of its own.
                    richtextBox.SelectAll();
                    richtextBox.Selection.ApplyPropertyValue(TextElement.FontFamilyProperty, fontFamily);
                    richtextBox.FontFamily = new System.Windows.Media.FontFamily(fontFamily);
                    CommandStack.AddRedo(frameworkElement, CommandTypes.TextFontFamily, new object[] { fontFamilyOld, fontFamily });
                }
            }
        }
        /// <summary>
        /// 撤销 富文本框字号属性选中
        /// </summary>
        /// <param name="frameworkElement"></param>
        /// <param name="commandInfo"></param>
        private void UndoTextFontSizeProperty(FrameworkElement frameworkElement, CommandInfo commandInfo)
        {
            // Sizes in the entry are unscaled. The box shows fontSize * FontSizeScale, while the
            // TextPropertyModel keeps the unscaled value as a string. Example: with a scale of 1.5
            // and a stored size of 12, the runs get 18 and the model records "12".
            double fontSize = double.Parse(commandInfo.Object[0].ToString());
            double fontSizeOld = double.Parse(commandInfo.Object[1].ToString());
            if (frameworkElement is System.Windows.Controls.RichTextBox)
            {
                System.Windows.Controls.RichTextBox richtextBox = frameworkElement as System.Windows.Controls.RichTextBox;
                if (richtextBox != null)
                {
                    richtextBox.SelectAll();
                    richtextBox.Selection.ApplyPropertyValue(TextElement.FontSizeProperty, fontSize * FontSizeScale);
                    richtextBox.FontSize = fontSize * FontSizeScale;
                    // Precondition: the box's Tag holds a TextPropertyModel. The unscaled size is
                    // written into it.
                    TextPropertyModel textProperty = richtextBox.Tag as TextPropertyModel;
                    textProperty.FontSize = fontSize.ToString();
                    richtextBox.Tag = textProperty;
                    CommandStack.AddRedo(frameworkElement, CommandTypes.TextFontSize, new object[] { fontSizeOld, fontSize });
                }
            }
        }

        /// <summary>
        /// 撤销 批量读入
        /// </summary>
        /// <param name="frameworkElement"></param>
        /// <param name="commandInfo"></param>
        private void UndoAddSerialize(FrameworkElement frameworkElement, CommandInfo commandInfo)
        {
            // oldDt and newDt are the data-table snapshots recorded with the import entry. This
            // method applies oldDt.
            DataTable dtSourceoldDt = commandInfo.oldDt;
            DataTable dtSourcenewDt = commandInfo.newDt;

            // Object[0] and Object[1] are comma-separated source names and ids, paired by
            // position. Example: "Name,Code" with "3,7" gives Name→3 and Code→7. Names already in
            // importDic keep their existing id, and importDic is created on first use.
            string sourcename = commandInfo.Object[0].ToString();
            string sourceid = commandInfo.Object[1].ToString();
            string[] sourcenameArray = sourcename.Split(',');
            string[] sourceidArray = sourceid.Split(',');
            for (int i = 0; i < sourcenameArray.Length; i++)
            {
                if (importDic != null)
                {
                    if (!importDic.ContainsKey(sourcenameArray[i]))
                    {
                        importDic.Add(sourcenameArray[i], sourceidArray[i]);
                    }
                }
                else
                {
                    importDic = new System.Collections.Generic.Dictionary<string, string>();
                    importDic.Add(sourcenameArray[i], sourceidArray[i]);
                }
            }

            if (dtSource == null)
            {
                dtSource = new System.Data.DataTable();
            } 
            // A copy is bound rather than the snapshot itself, so edits made through the grid
            // binding do not alter the table object held by the command entry.
            if (dtSourceoldDt != null)
            { 
                dtSource = dtSourceoldDt.Copy();
            }
            else
            {
                // Without an earlier table the import area is torn down. dtSource and the grid's
                // ItemsSource are cleared, LayoutRoot spans 3 rows, and grid_Table and gs_2 are
                // hidden.
                dtSource = null;
                dataGrid1.ItemsSource = null;
                Grid.SetRowSpan(LayoutRoot, 3);
                grid_Table.Visibility = Visibility.Hidden;
                gs_2.Visibility = Visibility.Hidden;
            }

            if (dtSource != null)
            {
                // A restored table with at most one column, while dsSource is null, is treated
                // like no table: it is cleared, set to null and the area is hidden. Otherwise it
                // is bound through SetDataGridBinding. RedoAddSerialize has no such check.
                if(dtSource.Columns.Count <= 1 && dsSource == null)
                {
                    dtSource.Clear();
                    dtSource = null;
                    Grid.SetRowSpan(LayoutRoot, 3);
                    grid_Table.Visibility = Visibility.Hidden;
                    gs_2.Visibility = Visibility.Hidden;
                }
                else
                {
                    SetDataGridBinding(dtSource);
                }
                
            }
            // Undoing the import makes the text box editable again. RedoAddSerialize sets it back
            // to read-only.
            if (frameworkElement is System.Windows.Controls.RichTextBox)
            {
                System.Windows.Controls.RichTextBox richtextBox = frameworkElement as System.Windows.Controls.RichTextBox;
                richtextBox.IsReadOnly = false;

            }
            // The entry is recorded as DeleteSerialize, which RedoCommand routes to
            // RedoAddSerialize. Both snapshots and the original name/id strings travel with it.
            CommandStack.AddSerializeRedo(frameworkElement, CommandTypes.DeleteSerialize, dtSourcenewDt, dtSourceoldDt, new object[] { sourcename, sourceid });
        }
        #endregion

        #region 重做操作方法
        private void btn_Redo_Click(object sender, RoutedEventArgs e)
        {
            // A null sender marks a call that did not come from the button. That call takes the
            // keyboard path in RedoCommand.
            bool isKeyboard = false;
            if (sender == null)
            {
                isKeyboard = true;
            } 
            // isUndo is held true only while RedoCommand runs and is reset right after.
            this.isUndo = true;
            RedoCommand(isKeyboard);
            this.isUndo = false;
        }
        public void RedoCommand(bool isKeyboard)
        {
            // An empty redo stack shows a message box and changes nothing.
            if (CommandStack.RedoStack.Count == 0)
            {
                System.Windows.MessageBox.Show("无法再往前恢复了！");
            }
            else
            {
                CommandInfo commandInfo = CommandStack.RedoStack.Pop() as CommandInfo;
                FrameworkElement frameworkElement = commandInfo.Felement;
                // On the keyboard path, if the popped entry targets the rich text box named by
                // checkRichTextBoxName, the entry is not replayed. A RichTextBoxEdit entry for
                // that element is pushed onto the redo stack in its place and the method returns.
                // An empty checkRichTextBoxName skips this test.
                if(checkRichTextBoxName != "" && frameworkElement.Name.Equals(checkRichTextBoxName) && isKeyboard)
                {
                    CommandStack.AddRedo(frameworkElement, CommandTypes.RichTextBoxEdit);
                    return;
                }
                // A redo entry's type names the action the undo performed, so Add dispatches to
                // RedoDelete, Delete to RedoAdd and DeleteSerialize to RedoAddSerialize. The
                // property types go to the handler of the same name. Each reads the Object layout
                // that the matching undo pushed.
                switch (commandInfo.CommandType)
                {
                    case CommandTypes.Move:
                        double translationX = double.Parse(commandInfo.Object[0].ToString());
                        double translationY = double.Parse(commandInfo.Object[1].ToString());
                        RedoMove(frameworkElement, translationX, translationY);
                        break;
                    case CommandTypes.Zoom:
                        double translationW = double.Parse(commandInfo.Object[0].ToString());
                        double translationH = double.Parse(commandInfo.Object[1].ToString());
                        RedoZoom(frameworkElement, translationW, translationH);
                        break;
                    case CommandTypes.Rotate:
                        // Object[0] is the angle to apply. RedoRotate receives it through its
                        // first parameter, which is named rotateOld.
                        double rotate = double.Parse(commandInfo.Object[0].ToString());
                        double rotateold = double.Parse(commandInfo.Object[1].ToString());
                        RedoRotate(frameworkElement, rotate, rotateold);
                        break;
                    case CommandTypes.Transparency:

                        break;
                    case CommandTypes.Brightness:

                        break;
                    case CommandTypes.PanelIndex:

                        break;
                    case CommandTypes.Add:
                        RedoDelete(frameworkElement);
                        break;
                    case CommandTypes.Delete:
                        RedoAdd(frameworkElement);
                        break;
                    case CommandTypes.RichTextBoxEdit:
                        RedoRtbEdit(frameworkElement);
                        break;
                    case CommandTypes.EditRtbProperty:
                        RedoEditRtbProperty(frameworkElement,commandInfo);
                        break;
                    case CommandTypes.EditImageProperty:
                        RedoEditImageProperty(frameworkElement, commandInfo);
                        break;
                    case CommandTypes.EditTableProperty:
                        // Table edits carry the inner table grid in gridTable, separate from the
                        // container element held in Felement.
                        FrameworkElement gridTable = commandInfo.gridTable;
                        RedoEditTableProperty(frameworkElement, gridTable, commandInfo);
                        break;
                    case CommandTypes.EditBarCodeProperty:
                        RedoEditBarCodeProperty(frameworkElement, commandInfo);
                        break;
                    case CommandTypes.TextFontFamily:
                        RedoTextFontFamilyProperty(frameworkElement, commandInfo);
                        break;
                    case CommandTypes.TextFontSize:
                        RedoTextFontSizeProperty(frameworkElement, commandInfo);
                        break;
                    case CommandTypes.DeleteSerialize:
                        RedoAddSerialize(frameworkElement, commandInfo);
                        break;
                    default:
                        break;
                }

            }
        }
        /// <summary>
        /// 重做 添加
        /// </summary>
        private void RedoAdd(FrameworkElement frameworkElement)
        {
            // The element is appended at the end of the print grid's Children, not at its earlier
            // index. With equal ZIndex it therefore draws above the other children.
            Grid gridPrinter = GetPrintGrid();
            FrameworkElement fe = frameworkElement;
            if (fe != null)
            {
                gridPrinter.Children.Add(fe);
                // The undo entry is typed Add, the action just performed. RedoDelete pushes Delete
                // in the same way.
                CommandStack.AddUndo(fe, CommandTypes.Add);
            }
        }
        /// <summary>
        /// 重做 删除
        /// </summary>
        private void RedoDelete(FrameworkElement frameworkElement)
        {
            Grid gridPrinter = GetPrintGrid();
            FrameworkElement fe = frameworkElement;
            if (fe != null)
            {
                gridPrinter.Children.Remove(fe);
                CommandStack.AddUndo(fe, CommandTypes.Delete);
            }
        }
        /// <summary>
        /// 重做 移动
        /// </summary>
        /// <param name="frameworkElement"></param>
        /// <param name="translationX"></param>
        /// <param name="translationY"></param>
        private void RedoMove(FrameworkElement frameworkElement, double translationX, double translationY)
        {
            // Only Left and Top move. Example: a margin of 40,30 with deltas 5,-10 becomes 45,20.
            // The same deltas are stored in the undo entry.
            frameworkElement.Margin = new Thickness(frameworkElement.Margin.Left + translationX, frameworkElement.Margin.Top + translationY, frameworkElement.Margin.Right, frameworkElement.Margin.Bottom);
            CommandStack.AddUndo(frameworkElement, CommandTypes.Move, new object[] { translationX, translationY });
        }
        /// <summary>
        /// 重做 缩放
        /// </summary>
        /// <param name="frameworkElement"></param>
        /// <param name="translationX"></param>
        /// <param name="translationY"></param>
        private void RedoZoom(FrameworkElement frameworkElement, double translationX, double translationY)
        {
            // Despite the parameter names, these are width and height deltas: positive values grow
            // the element and negative values shrink it.
            frameworkElement.Width = frameworkElement.Width + translationX;
            frameworkElement.Height = frameworkElement.Height + translationY;
            CommandStack.AddUndo(frameworkElement, CommandTypes.Zoom, new object[] { translationX, translationY });
        }
        /// <summary>
        /// 重做 旋转
        /// </summary>
        /// <param name="frameworkElement"></param>
        /// <param name="rotate"></param>
        private void RedoRotate(FrameworkElement frameworkElement, double rotateOld, double rotate)
        {
            // The first parameter (rotateOld) is applied as an absolute angle, replacing any
            // previous LayoutTransform.
            RotateTransform newRotateTransform = new RotateTransform(rotateOld);
            frameworkElement.LayoutTransform = newRotateTransform;

            // Only elements whose Name contains "gridBar" get their ContentControl container
            // resized. A difference that truncates to 180 keeps the size; any other value,
            // including 0, swaps Height and Width using the last layout's ActualWidth and
            // ActualHeight. Example: 90 against 0 swaps, 270 against 90 does not.
            if (frameworkElement.Name.Contains("gridBar"))
            {
                ContentControl parent = frameworkElement.Parent as ContentControl;
                if (parent != null)
                {
                    if ((int)Math.Abs(rotateOld - rotate) != 180)
                    {
                        parent.Height = parent.ActualWidth;
                        parent.Width = parent.ActualHeight;
                    }
                }
            }
            // Stored as {rotate, rotateOld}, so the angle that was there before this redo goes at
            // index 0 and the one just applied at index 1.
            CommandStack.AddUndo(frameworkElement, CommandTypes.Rotate, new object[] { rotate,rotateOld });
        }
        /// <summary>
        /// 重做 富文本框编辑
        /// </summary>
        /// <param name="frameworkElement"></param>
        private void RedoRtbEdit(FrameworkElement frameworkElement)
        {
            if (frameworkElement is System.Windows.Controls.RichTextBox)
            {
                System.Windows.Controls.RichTextBox richtextBox = frameworkElement as System.Windows.Controls.RichTextBox;
                if (richtextBox != null)
                {
                    // The text content is not stored in the entry. The RichTextBox's own undo
                    // history performs the redo, and the pushed entry only marks the step.
                    richtextBox.Redo();
                    CommandStack.AddUndo(frameworkElement, CommandTypes.RichTextBoxEdit);
                }
            }
        }
        /// <summary>
        /// 重做 富文本框说明区编辑属性
        /// </summary>
        /// <param name="frameworkElement"></param>
        /// <param name="commandInfo"></param>
        private void RedoEditRtbProperty(FrameworkElement frameworkElement, CommandInfo commandInfo)
        {
            // Object layout: 0 and 1 are the deltas for the DockPanel container, 2 is the rotation
            // to apply, 3 the other, and 4 says whether to also call the box's built-in Redo.
            double translationX = double.Parse(commandInfo.Object[0].ToString());
            double translationY = double.Parse(commandInfo.Object[1].ToString());
            double rotate = double.Parse(commandInfo.Object[2].ToString());
            double rotateOld = double.Parse(commandInfo.Object[3].ToString());
            bool isRedo = (bool)commandInfo.Object[4];
            if (frameworkElement is System.Windows.Controls.RichTextBox)
            {
                System.Windows.Controls.RichTextBox richtextBox = frameworkElement as System.Windows.Controls.RichTextBox;
                if (richtextBox != null)
                {
                    DockPanel parent = richtextBox.Parent as DockPanel;
                    if (parent != null)
                    {
                        parent.Margin = new Thickness(parent.Margin.Left + translationX, parent.Margin.Top + translationY, parent.Margin.Right, parent.Margin.Bottom);
                    }
                    RotateTransform rotateTransform = new RotateTransform(rotate);
                    richtextBox.LayoutTransform = rotateTransform;
                    // When the flag is true, a text change tied to the same step is replayed
                    // through the built-in Redo, after the transform is set.
                    if(isRedo)
                        richtextBox.Redo();

                    // The rotation pair is swapped. The deltas and the flag are stored unchanged.
                    CommandStack.AddUndo(frameworkElement, CommandTypes.EditRtbProperty, new object[] { translationX, translationY, rotateOld, rotate,isRedo});
                }
            }
        }
        /// <summary>
        /// 重做 图片编辑属性
        /// </summary>
        /// <param name="frameworkElement"></param>
        /// <param name="commandInfo"></param>
        private void RedoEditImageProperty(FrameworkElement frameworkElement, CommandInfo commandInfo)
        {
            // Same 0–5 layout as the bar code entry: four deltas, the rotation to apply, then the
            // other rotation. The move and resize go to the parent ContentControl, while the
            // rotation goes to the image itself.
            double translationX = double.Parse(commandInfo.Object[0].ToString());
            double translationY = double.Parse(commandInfo.Object[1].ToString());
            double translationW = double.Parse(commandInfo.Object[2].ToString());
            double translationH = double.Parse(commandInfo.Object[3].ToString());
            double rotate = double.Parse(commandInfo.Object[4].ToString());
            double rotateOld = double.Parse(commandInfo.Object[5].ToString());

            if (frameworkElement is System.Windows.Controls.Image)
            {
                System.Windows.Controls.Image imageVal = frameworkElement as System.Windows.Controls.Image;
                if (imageVal != null)
                {
                    ContentControl parent = imageVal.Parent as ContentControl;
                    if (parent != null)
                    {
                        parent.Margin = new Thickness(parent.Margin.Left + translationX, parent.Margin.Top + translationY, parent.Margin.Right, parent.Margin.Bottom);
                        parent.Width = parent.Width + translationW;
                        parent.Height = parent.Height + translationH;
                    }
                    RotateTransform rotateTransform = new RotateTransform(rotate);
                    imageVal.LayoutTransform = rotateTransform;
                    CommandStack.AddUndo(frameworkElement, CommandTypes.EditImageProperty, new object[] { translationX, translationY, translationW, translationH, rotateOld, rotate });
                }
            }
        }
        /// <summary>
        /// 重做 表格编辑属性
        /// </summary>
        /// <param name="frameworkElement"></param>
        /// <param name="commandInfo"></param>
        private void RedoEditTableProperty(FrameworkElement frameworkElement, FrameworkElement gridTable, CommandInfo commandInfo)
        {
            // Fourteen values. Indexes 0–3 are deltas, and 4 and 5 are the rotation to apply and
            // the other one. Indexes 6–8 are the row split type ("addRow", "deleteRow" or empty)
            // with tableSplitRowStart and tableSplitRow. Indexes 9–11 are the column counterparts,
            // and 12 and 13 are the line-style pair.
            double translationX = double.Parse(commandInfo.Object[0].ToString());
            double translationY = double.Parse(commandInfo.Object[1].ToString());
            double translationW = double.Parse(commandInfo.Object[2].ToString());
            double translationH = double.Parse(commandInfo.Object[3].ToString());
            double rotate = double.Parse(commandInfo.Object[4].ToString());
            double rotateOld = double.Parse(commandInfo.Object[5].ToString());
            string tableSplitType = commandInfo.Object[6].ToString();
            int tableSplitRowStart = Convert.ToInt32(commandInfo.Object[7]);
            int tableSplitRow = Convert.ToInt32(commandInfo.Object[8]);
            string tableSplitTypeCol = commandInfo.Object[9].ToString();
            int tableSplitColStart = Convert.ToInt32(commandInfo.Object[10]);
            int tablesplitCol = Convert.ToInt32(commandInfo.Object[11]);
            int tableLine = Convert.ToInt32(commandInfo.Object[12]);
            int tablelineOld = Convert.ToInt32(commandInfo.Object[13]);
            if (frameworkElement is System.Windows.Controls.ContentControl)
            {
                ContentControl contentControl = frameworkElement as System.Windows.Controls.ContentControl;
                if (contentControl != null)
                {
                    contentControl.Margin = new Thickness(contentControl.Margin.Left + translationX, contentControl.Margin.Top + translationY, contentControl.Margin.Right, contentControl.Margin.Bottom);
                    contentControl.Width = contentControl.Width + translationW;
                    contentControl.Height = contentControl.Height + translationH;
                }
                // The rotation is applied to the container ContentControl, not to the inner table
                // grid.
                RotateTransform newRotateTransform = new RotateTransform(rotate);
                contentControl.LayoutTransform = newRotateTransform;

                // The split type names the action last performed, and this handler does the
                // reverse. "addRow" deletes the rows and turns the type into "deleteRow".
                // "deleteRow" adds the rows back, sets newRow to tableSplitRow and turns the type
                // into "addRow". The flipped type goes into the undo entry, and a null or empty
                // type skips this step.
                if (!string.IsNullOrEmpty(tableSplitType))
                {
                    Grid tableGrid = gridTable as Grid;
                    if (tableSplitType.Equals("addRow"))
                    {
                        SetDeleteTableRow(tableGrid,tableSplitRow, tableSplitRowStart);
                        tableSplitType = "deleteRow";
                    }
                    else if (tableSplitType.Equals("deleteRow")){
                        SetAddTableRow(tableGrid,tableSplitRowStart, tableSplitRow, 1);
                        newRow = tableSplitRow;
                        tableSplitType = "addRow";
                    }
                }

                // Columns follow the same flip rule with "addCol" and "deleteCol", and newCol is
                // set when columns are added back.
                if (!string.IsNullOrEmpty(tableSplitTypeCol))
                {
                    Grid tableGrid = gridTable as Grid;
                    if (tableSplitTypeCol.Equals("addCol"))
                    {
                        SetDeleteTableCol(tableGrid, tablesplitCol, tableSplitColStart);
                        tableSplitTypeCol = "deleteCol";
                    }
                    else if(tableSplitTypeCol.Equals("deleteCol"))
                    {
                        SetAddTableCol(tableGrid, tableSplitColStart, tablesplitCol, 1);
                        newCol = tablesplitCol;
                        tableSplitTypeCol = "addCol";
                    }
                }

                // When the pair differs, the style at index 13 (tablelineOld) is applied through
                // SetTableLineStyle. Unlike the rotation pair, the line pair is pushed back in the
                // same order.
                if(tableLine != tablelineOld)
                {
                    Grid tableGrid = gridTable as Grid;
                    SetTableLineStyle(tableGrid, tablelineOld);
                }
                // Table entries go through AddUndoTable, so the inner grid is stored alongside the
                // container.
                CommandStack.AddUndoTable(frameworkElement, gridTable, CommandTypes.EditTableProperty, new object[] { translationX, translationY, translationW, translationH, rotateOld, rotate, tableSplitType, tableSplitRowStart, tableSplitRow, tableSplitTypeCol, tableSplitColStart, tablesplitCol, tableLine, tablelineOld });
            }
        }
        /// <summary>
        /// 重做 打印机标签属性
        /// </summary>
        /// <param name="frameworkElement"></param>
        /// <param name="commandInfo"></param>
        private void RedoEditBarCodeProperty(FrameworkElement frameworkElement, CommandInfo commandInfo)
        {
            // Same layout as UndoEditBarCodeProperty, which this method mirrors, except that it
            // adds the deltas and pushes onto the undo stack.
            double translationX = double.Parse(commandInfo.Object[0].ToString());
            double translationY = double.Parse(commandInfo.Object[1].ToString());
            double translationW = double.Parse(commandInfo.Object[2].ToString());
            double translationH = double.Parse(commandInfo.Object[3].ToString());
            double rotate = double.Parse(commandInfo.Object[4].ToString());
            double rotateOld = double.Parse(commandInfo.Object[5].ToString());
            bool displayText = (bool)commandInfo.Object[6];
            bool displayTextOld = (bool)commandInfo.Object[7];
            string textPosition = commandInfo.Object[8].ToString();
            string textPositionOld = commandInfo.Object[9].ToString();
            if (frameworkElement is Grid)
            {
                Grid gridVal = frameworkElement as Grid;
                if (gridVal != null)
                {
                    ContentControl parent = gridVal.Parent as ContentControl;
                    if (parent != null)
                    {
                        // Deltas are added here. Example: Top 50 with translationY 20 becomes 70.
                        parent.Margin = new Thickness(parent.Margin.Left + translationX, parent.Margin.Top + translationY, parent.Margin.Right, parent.Margin.Bottom);
                        parent.Width = parent.Width + translationW;
                        parent.Height = parent.Height + translationH;
                        // Same quarter-turn rule as the undo side: a truncated difference of 90 or
                        // 270 swaps Height and Width, while 0 and 180 do not.
                        if((int)Math.Abs(rotate - rotateOld) != 180 && (int)Math.Abs(rotate - rotateOld) != 0)
                        {
                            parent.Height = parent.ActualWidth;
                            parent.Width = parent.ActualHeight;
                        }
                    }
                    RotateTransform rotateCode = new RotateTransform(rotate);
                    gridVal.LayoutTransform = rotateCode;
                    BarCodeModel barCodeModel = null;
                    if (parent.Tag != null)
                    {
                        barCodeModel = parent.Tag as BarCodeModel;
                    }
                    // Same four visibility cases as the undo side: show with a bottom margin of
                    // 10, hide with margin 0, or leave the children alone when old and new agree.
                    if (displayText)
                    {
                        if (!displayTextOld)
                        {
                            foreach (FrameworkElement fe in gridVal.Children)
                            {
                                if (fe is System.Windows.Controls.Image)
                                {
                                    fe.Margin = new Thickness(0, 0, 0, 10);
                                }
                                if (fe is TextBlock)
                                {
                                    fe.Visibility = Visibility.Visible;
                                }
                            }
                        }
                        if (!textPosition.Equals(textPositionOld))
                        {
                            foreach (FrameworkElement fe in gridVal.Children)
                            {
                                if (fe is TextBlock)
                                {
                                    fe.Visibility = Visibility.Visible;
                                    TextBlock tbkVal = fe as TextBlock;
                                    if (textPosition.Equals("0"))
                                    {
                                        tbkVal.TextAlignment = TextAlignment.Left;
                                    }
                                    else if (textPosition.Equals("1"))
                                    {
                                        tbkVal.TextAlignment = TextAlignment.Center;
                                    }
                                    else if (textPosition.Equals("2"))
                                    {
                                        tbkVal.TextAlignment = TextAlignment.Right;
                                    }
                                    else if (textPosition.Equals("3"))
                                    {
                                        tbkVal.TextAlignment = TextAlignment.Justify;
                                    }
                                }
                            }
                        }
                        if (barCodeModel != null)
                        {
                            barCodeModel.textAlign = textPosition;
                            barCodeModel.DisplayText = true;
                            parent.Tag = barCodeModel;
                        }
                    }
                    else
                    {
                        if (displayTextOld)
                        {
                            foreach (FrameworkElement fe in gridVal.Children)
                            {
                                if (fe is System.Windows.Controls.Image)
                                {
                                    fe.Margin = new Thickness(0, 0, 0, 0);
                                }
                                if (fe is TextBlock)
                                {
                                    fe.Visibility = Visibility.Hidden;
                                }
                            }
                        }
                        if (barCodeModel != null)
                        {
                            barCodeModel.DisplayText = false;
                            parent.Tag = barCodeModel;
                        }
                    }

                    // Old/new pairs are swapped and the deltas kept, the same layout that
                    // UndoEditBarCodeProperty reads.
                    CommandStack.AddUndo(frameworkElement, CommandTypes.EditBarCodeProperty,
                        new object[] { translationX, translationY, translationW, translationH, rotateOld, rotate, displayTextOld, displayText,textPositionOld,textPosition });
                }
            }
        }
        /// <summary>
        /// 重做 富文本框字体属性选中
        /// </summary>
        /// <param name="frameworkElement"></param>
        /// <param name="commandInfo"></param>
        private void RedoTextFontFamilyProperty(FrameworkElement frameworkElement, CommandInfo commandInfo)
        {
            // Mirror of the undo font-family handler. The whole document is selected and restyled,
            // and the entry is pushed onto the undo stack with the pair swapped.
            string fontFamily = commandInfo.Object[0].ToString();
            string fontFamilyOld = commandInfo.Object[1].ToString();
            if (frameworkElement is System.Windows.Controls.RichTextBox)
            {
                System.Windows.Controls.RichTextBox richtextBox = frameworkElement as System.Windows.Controls.RichTextBox;
                if (richtextBox != null)
                {
                    richtextBox.SelectAll();
                    richtextBox.Selection.ApplyPropertyValue(TextElement.FontFamilyProperty, fontFamily);
                    richtextBox.FontFamily = new System.Windows.Media.FontFamily(fontFamily);
                    CommandStack.AddUndo(frameworkElement, CommandTypes.TextFontFamily, new object[] { fontFamilyOld, fontFamily });
                }
            }
        }
        /// <summary>
        /// 重做 富文本框字号属性选中
        /// </summary>
        /// <param name="frameworkElement"></param>
        /// <param name="commandInfo"></param>
        private void RedoTextFontSizeProperty(FrameworkElement frameworkElement, CommandInfo commandInfo)
        {
            // Same scaling as the undo side: the box shows fontsize * FontSizeScale, while the
            // TextPropertyModel in the Tag keeps the unscaled value as a string.
            double fontsize = double.Parse( commandInfo.Object[0].ToString());
            double fontsizeOld = double.Parse(commandInfo.Object[1].ToString());
            if (frameworkElement is System.Windows.Controls.RichTextBox)
            {
                System.Windows.Controls.RichTextBox richtextBox = frameworkElement as System.Windows.Controls.RichTextBox;
                if (richtextBox != null)
                {
                    richtextBox.SelectAll(); 
                    richtextBox.Selection.ApplyPropertyValue(TextElement.FontSizeProperty, fontsize * FontSizeScale);
                    richtextBox.FontSize = fontsize * FontSizeScale;
                    TextPropertyModel textProperty = richtextBox.Tag as TextPropertyModel;
                    textProperty.FontSize = fontsize.ToString();
                    richtextBox.Tag = textProperty;
                    CommandStack.AddUndo(frameworkElement, CommandTypes.TextFontSize, new object[] { fontsizeOld, fontsize });
                }
            }
        }

        /// <summary>
        /// 重做 批量读入
        /// </summary>
        /// <param name="frameworkElement"></param>
        /// <param name="commandInfo"></param>
        private void RedoAddSerialize(FrameworkElement frameworkElement, CommandInfo commandInfo)
        {
            // Like UndoAddSerialize, this applies the entry's oldDt snapshot.
            DataTable dtSourceoldDt = commandInfo.oldDt;
            DataTable dtSourcenewDt = commandInfo.newDt;

            string sourcename = commandInfo.Object[0].ToString();
            string sourceid = commandInfo.Object[1].ToString();
            string[] sourcenameArray = sourcename.Split(',');
            string[] sourceidArray = sourceid.Split(',');
            // Same merge of the comma-separated names and ids into importDic: pairs are matched by
            // position and existing names keep their id.
            for (int i = 0; i < sourcenameArray.Length; i++)
            {
                if (importDic != null)
                {
                    if (!importDic.ContainsKey(sourcenameArray[i]))
                    {
                        importDic.Add(sourcenameArray[i], sourceidArray[i]);
                    }
                }
                else
                {
                    importDic = new System.Collections.Generic.Dictionary<string, string>();
                    importDic.Add(sourcenameArray[i], sourceidArray[i]);
                }
            }


            if (dtSource == null)
            {
                dtSource = new System.Data.DataTable();
            }
            if (dtSourceoldDt != null)
            {
                // The copy keeps edits made through the bound grid away from the snapshot held by
                // the entry.
                dtSource = dtSourceoldDt.Copy();
            }
            else
            {
                dtSource = null;
                dataGrid1.ItemsSource = null;
                Grid.SetRowSpan(LayoutRoot, 3);
                grid_Table.Visibility = Visibility.Hidden;
                gs_2.Visibility = Visibility.Hidden;
            } 
            // No column-count check is made here, so any non-null table is bound.
            if (dtSource != null)
            {
                SetDataGridBinding(dtSource);
            }

            if (frameworkElement is System.Windows.Controls.RichTextBox)
            {
                System.Windows.Controls.RichTextBox richtextBox = frameworkElement as System.Windows.Controls.RichTextBox;
                // The text box stays read-only while the import is applied. UndoAddSerialize makes
                // it editable again.
                richtextBox.IsReadOnly = true;
            }

            // Pushed onto the undo stack as AddSerialize, together with both snapshots and the
            // original name/id strings.
            CommandStack.AddSerializeUndo(frameworkElement, CommandTypes.AddSerialize, dtSourcenewDt, dtSourceoldDt, new object[] { sourcename, sourceid });
        }
        #endregion

        #region 配置打印机
        /// <summary>
        /// 加载打印机
        /// </summary>
        private void SetPrinter()
        {
            //清除打印机历史记录
            cb_LocalPrint.Items.Clear();
            // The model list is read from the file at Global.PrinterTypePath. The combo was
            // emptied just above, so repeated calls do not duplicate items.
            PrinterTypeSetHelper printerTypeSetFile = new PrinterTypeSetHelper();
            //根据打印机类型查询得到打印机具体型号
            List<ProductModel> productModelList = printerTypeSetFile.StreamReaderFile(Global.PrinterTypePath);
            // When the configured printer supports heat-sensitive printing, only models that also
            // support it are listed.
            if (Global.printerInfoModel.supportHeatSensitive)
            {
                productModelList= productModelList.FindAll(o => o.supportHeatSensitive == true);
            }

            if (productModelList != null && productModelList.Count > 0)
            {
                // Each model becomes a ComboBoxItem holding a horizontal StackPanel with a 20×20
                // icon and a TextBlock. The TextBlock's Text is productName and its Tag is
                // productNum, which cb_LocalPrint_SelectionChanged reads back.
                foreach (var product in productModelList)
                {
                    ComboBoxItem cbItem = new ComboBoxItem();
                    cb_LocalPrint.Items.Add(cbItem);
                    StackPanel stackP = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal };
                    cbItem.Content = stackP;

                    // The icon is looked up as PTI/<productName>.png under the application base
                    // directory. When that file is missing, the packaged Printing.png is loaded
                    // through its pack URI.
                    string path = System.AppDomain.CurrentDomain.BaseDirectory + "PTI/" + product.productName + ".png";
                    BitmapImage bitImage = null;
                    if (!File.Exists(path))
                    {
                        path = "pack://application:,,,/Image/Printing.png";
                        bitImage = new BitmapImage();
                        bitImage.BeginInit();
                        bitImage.UriSource = new Uri(path);
                        bitImage.EndInit();
                    }
                    else
                    {
                        // The file is read into bytes first and decoded by
                        // ImageHelper.BytesToBitmapImage.
                        byte[] bufferPic = File.ReadAllBytes(path);
                        bitImage = ImageHelper.BytesToBitmapImage(bufferPic, false, false);
                    }
                    System.Windows.Controls.Image img = new System.Windows.Controls.Image()
                    {
                        Width = 20,
                        Height = 20,
                        Source = bitImage
                    };
                    stackP.Children.Add(img);

                    TextBlock tbk = new TextBlock()
                    {
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(5, 0, 0, 0),
                        Text = product.productName,
                        Tag = product.productNum
                    };
                    stackP.Children.Add(tbk);
                }
            }

            if (!string.IsNullOrEmpty(Global.printerInfoModel.checkPrinterName))
            {
                // The saved printer is found by name, since the list may be filtered to thermal
                // models. If it is not in the list, the first model is selected and saved instead.
                int index = productModelList.FindIndex(o => o.productName == Global.printerInfoModel.checkPrinterName);
                // Combo indexes match positions in productModelList because the items were added
                // in list order, so FindIndex on the list gives the item index. Setting
                // SelectedIndex raises SelectionChanged, which writes the name, index and number
                // into Global.printerInfoModel.
                cb_LocalPrint.SelectedIndex = index >= 0 ? index : 0;
                Global.printerInfoModel.checkPrinterIndex = cb_LocalPrint.SelectedIndex;
            }
            else
            {
                // With no saved name, the first item is selected when the list is not empty, and
                // the SelectionChanged handler records it.
                if (cb_LocalPrint.Items.Count > 0)
                {
                    cb_LocalPrint.SelectedIndex = 0;
                }
            }
        }

        //下拉框点击事件
        private void cb_LocalPrint_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedValue is null when nothing is selected, e.g. after Items.Clear in
            // SetPrinter. With no SelectedValuePath set, it is the ComboBoxItem itself.
            if(cb_LocalPrint.SelectedValue != null)
            {
                //获取点击区
                ComboBoxItem cbitem = cb_LocalPrint.SelectedValue as ComboBoxItem;
                if(cbitem != null)
                {
                    StackPanel stackPanel = cbitem.Content as StackPanel;
                    if(stackPanel != null)
                    {
                        // Only the TextBlock carries data: its Text becomes checkPrinterName and
                        // its Tag checkPrinterNum, along with the combo's index.
                        foreach(FrameworkElement fe in stackPanel.Children)
                        {
                            if(fe is TextBlock)
                            {
                                TextBlock tbk = fe as TextBlock;
                                Global.printerInfoModel.checkPrinterName = tbk.Text;
                                Global.printerInfoModel.checkPrinterIndex = cb_LocalPrint.SelectedIndex;
                                Global.printerInfoModel.checkPrinterNum = tbk.Tag.ToString();
                            }
                        }
                    }
                }
            }
        }

        private void cb_LocalPrint_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every key is marked handled in the preview phase, so keyboard input cannot change
            // the selected printer.
            e.Handled = true;
        }
        #endregion

        /// <summary>
        /// 上传当前标签
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Upload_Click(object sender, RoutedEventArgs e)
        {
            // This is a hard cast, so the selected tab must be a UCTabItemWithClose. With no
            // selected tab, the method returns without uploading.
            TabControlWithClose.UCTabItemWithClose tabItem = (TabControlWithClose.UCTabItemWithClose)tabControl_1.SelectedItem;
            string tabHeader = "";
            if (tabItem != null)
            {
                tabHeader = tabItem.Header.ToString();
            }
            else
            {
                return;
            }
            // Before serialization every child of the print grid is deselected and its selection
            // look reset: rich text boxes get a 1-unit border back and DockPanels a transparent
            // background.
            Grid gridPrinter = GetPrintGrid();
            foreach (UIElement element in gridPrinter.Children)
            {
                if (element != null)
                {
                    System.Windows.Controls.Primitives.Selector.SetIsSelected(element, false);
                    if (element is System.Windows.Controls.RichTextBox)
                    {
                        System.Windows.Controls.RichTextBox richtextBox = element as System.Windows.Controls.RichTextBox;
                        richtextBox.BorderThickness = new Thickness(1);
                    }
                    else if (element is DockPanel)
                    {
                        DockPanel dockPanel = element as DockPanel;
                        dockPanel.Background = System.Windows.Media.Brushes.Transparent;
                    }
                }
            }
            // Both selection names are cleared. checkRichTextBoxName also gates the keyboard path
            // in RedoCommand.
            checkControlName = "";
            checkRichTextBoxName = "";
            // The JSON from GetControlSaveJson and the tab header go to a modal UploadWindow that
            // is owned by this window and hidden from the taskbar. ShowDialog blocks until the
            // window closes.
            string saveJson = GetControlSaveJson();
            UploadWindow uploadWindow = new UploadWindow(saveJson, tabHeader);
            uploadWindow.Owner = this;
            uploadWindow.ShowInTaskbar = false;
            uploadWindow.ShowDialog();
        }
    }
}

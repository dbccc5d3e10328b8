/*
 * Lets the user link the controls of a label template to columns of a data table, and previews the
 * result. The constructor takes a BindingDataModel. SetFillBack then adds one binding row per
 * template control, fills the source grid and the column choices from dtSource, and renders the
 * template from its JSON. It renders through ShowDemo and the SetNew, SetWord, SetAllImage and
 * SetNewBarCode helpers, which place their controls in the page grid at grid_view.Children[0].
 * Choosing a column records it in bindingColumnDic and redraws that control from the first data
 * row, and selecting a dg_Source row redraws the linked controls from that row. On submit the
 * chosen pairs go out as bindingDic through TransfEvent and the window closes.
 */
using RenviRo.Tools;
using QUINModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RenviRo
{
    /// <summary>
    /// BindingDataOpenWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BindingDataOpenWindow : Window
    {
        /// <summary>
        /// Signature of TransfEvent; the handler receives the model whose bindingDic was just
        /// filled by btn_submit_Click.
        /// </summary>
        public delegate void TransfDelegate(BindingDataModel bindingDataModel);
        /// <summary>
        /// Raised once on submit, right before the window closes; it is invoked directly, so a
        /// handler must be attached before the user can submit.
        /// </summary>
        public event TransfDelegate TransfEvent;
        /// <summary>
        /// Model passed to the constructor; it stays null with the parameterless constructor until
        /// submit creates one.
        /// </summary>
        BindingDataModel bindingDataModel = null;
        /// <summary>
        /// Template control name mapped to its preset text; SetFillBack assigns the model's own
        /// dictionary object here, and its key order fixes the row order of SelectedList.
        /// </summary>
        Dictionary<string, string> controlDic = new Dictionary<string, string>();
        /// <summary>
        /// Control names in the same order as the SelectedList rows, so a binding grid row index
        /// maps to its control; null until SetFillBack finds at least one control.
        /// </summary>
        List<string> controlNameList = null;
        /// <summary>
        /// Control name mapped to the column it is linked to; kept by
        /// BindingColumn_SelectionChanged and read by dg_Source_SelectionChanged to find which
        /// control shows a column.
        /// </summary>
        Dictionary<string, string> bindingColumnDic = new Dictionary<string, string>();
        /// <summary>
        /// GDI call that frees the bitmap handle made by Bitmap.GetHbitmap once a BitmapSource has
        /// been built from it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);
        /// <summary>
        /// Builds the window with no model, so no rows, column choices or template preview are
        /// filled in.
        /// </summary>
        public BindingDataOpenWindow()
        {
            InitializeComponent();
        }

        public BindingDataOpenWindow(BindingDataModel _bindingDataModel)
        {
            InitializeComponent();
            bindingDataModel = _bindingDataModel;
            // Must follow InitializeComponent, because it fills dg_Source and grid_view, which the
            // XAML creates.
            SetFillBack();

        }

        /// <summary>
        /// Fills the window from bindingDataModel in three independent steps: binding rows from
        /// controlDic, the source grid and column choices from dtSource, and the template preview
        /// from json. Each step is skipped when its part of the model is missing, and nothing
        /// happens when the model is null.
        /// </summary>
        private void SetFillBack()
        {
            if (bindingDataModel != null)
            {
                if (bindingDataModel.controlDic != null && bindingDataModel.controlDic.Count > 0)
                {
                    Dictionary<string, string> dic = bindingDataModel.controlDic;
                    controlDic = bindingDataModel.controlDic;
                    foreach (string key in dic.Keys)
                    {
                        // One row per template control, in controlDic key order; the row index is
                        // later used to find the control name in controlNameList. Value, the
                        // chosen column, starts unbound as "(无)".
                        SelectedList.Add(new DataItem(dic[key], "(无)"));
                    }
                    controlNameList = new List<string>(controlDic.Keys);
                }
                if (bindingDataModel.dtSource != null)
                {
                    // Columns and source are reset before binding so the grid generates its
                    // columns from this table alone.
                    dg_Source.Columns.Clear();
                    dg_Source.ItemsSource = null;
                    dg_Source.ItemsSource = bindingDataModel.dtSource.DefaultView;
                    dg_Source.AutoGenerateColumns = true;
                    dg_Source.CanUserSortColumns = false;
                    dg_Source.ColumnHeaderHeight = 30;
                    dg_Source.CanUserReorderColumns = false;
                    dg_Source.CanUserAddRows = false;
                    dg_Source.CanUserDeleteRows = false;
                    dg_Source.SelectionUnit = DataGridSelectionUnit.FullRow;
                    dg_Source.RowHeaderWidth = 10;
                    dg_Source.MinColumnWidth = 30;
                    dg_Source.RowHeight = 25;
                    dg_Source.MaxColumnWidth = 60;
                    // If dg_Source_SelectionChanged runs at this point it returns early, since the
                    // page grid is only added later by ShowDemo.
                    dg_Source.SelectedIndex = 0;
                    DataTable table = bindingDataModel.dtSource;
                    // "(无)" is the first choice and means unlinked; it is added only when a source
                    // table exists. Example: columns Name and Code give the choices (无), Name,
                    // Code.
                    SelectionList.Add("(无)");
                    for (int i = 0; i < table.Columns.Count; i++)
                    {
                        SelectionList.Add(table.Columns[i].ColumnName.ToString());
                    }
                }
                // The preview is drawn only when the JSON parses into a model; ShowDemo builds the
                // page grid that both selection handlers later draw into.
                if (bindingDataModel.json != "")
                {
                    ControlToJsonModel controlToJsonModel = ControlToJsonHelper.SetJsonToControl(bindingDataModel.json);
                    if (controlToJsonModel != null)
                    {
                        ShowDemo(controlToJsonModel.jsonPageModel, controlToJsonModel.jdmList, controlToJsonModel.jtList);
                    }
                }
            }
        }


        //隐藏右上角图标
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }

        /// <summary>
        /// Gathers the chosen links and returns them through TransfEvent. When a column is chosen
        /// by more than one control the user is asked first. OK keeps only the first control per
        /// column, as GetBindingDic does, and Cancel leaves the window open for editing.
        /// </summary>
        private void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            bool isRepeat = GetBindingCheck();
            //显示错误提示
            if (isRepeat)
            {
                MessageBoxResult m = System.Windows.MessageBox.Show("数据源绑定存在重复数据，是否继续？\r\n 确定 系统将只绑定前面一个；取消 重新进行绑定。", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (m == MessageBoxResult.OK)
                {
                    Dictionary<string, string> bindingDic = GetBindingDic();
                    // Created here when the window was opened without a model, so the event never
                    // receives null.
                    if (bindingDataModel == null)
                    {
                        bindingDataModel = new BindingDataModel();
                    }
                    bindingDataModel.bindingDic = bindingDic;
                    // Close comes after the event, so the handler runs while the window is still
                    // open.
                    TransfEvent(bindingDataModel);
                    Close();
                }
                else { return; }
            }
            else
            {
                // Same hand-off as the OK branch above, taken when no column is chosen twice.
                Dictionary<string, string> bindingDic = GetBindingDic();
                if (bindingDataModel == null)
                {
                    bindingDataModel = new BindingDataModel();
                }
                bindingDataModel.bindingDic = bindingDic;
                TransfEvent(bindingDataModel);
                Close();
            }

        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        private void Window_Closed(object sender, EventArgs e)
        {
            Close();
        }


        /// <summary>
        /// One row per template control, in controlNameList order; each row's Value is the chosen
        /// column.
        /// </summary>
        public ObservableCollection<DataItem> SelectedList
        {
            get { return _selectedList; }
            set { _selectedList = value; }
        }

        /// <summary>
        /// Column choices shared by every row: "(无)" first, then the source columns in table order.
        /// </summary>
        public ObservableCollection<string> SelectionList
        {
            get { return _selectionList; }
            set { _selectionList = value; }
        }


        /// <summary>
        /// Backing stores start empty, so the properties are not null unless replaced through their
        /// setters.
        /// </summary>
        ObservableCollection<DataItem> _selectedList = new ObservableCollection<DataItem>();
        ObservableCollection<string> _selectionList = new ObservableCollection<string>();

        /// <summary>
        /// Returns true once any column other than "(无)" is chosen in two or more rows. Example:
        /// rows choosing Name, (无), Name, (无) give true, while the two (无) rows never count. An
        /// empty SelectedList gives false.
        /// </summary>
        private bool GetBindingCheck()
        {
            bool isRepeat = false;
            Dictionary<string, int> tempDic = new Dictionary<string, int>();
            foreach (var dataItem in SelectedList)
            {
                if (dataItem.Value == "(无)")
                {
                    continue;
                }
                
                if (tempDic.ContainsKey(dataItem.Value))
                {
                    tempDic[dataItem.Value] += 1;
                    isRepeat = true;
                }
                else
                {
                    tempDic.Add(dataItem.Value, 1);
                }
            }

         
            return isRepeat;
        }

        /// <summary>
        /// Pairs each control name with the column chosen in the row of the same index, keeping
        /// only the first control for each column and leaving out unlinked rows. Example: controls
        /// A, B, C choosing Name, Name, (无) give {A: Name}. Needs SelectedList to have a row for
        /// every control, in the key order SetFillBack added them.
        /// </summary>
        private Dictionary<string, string> GetBindingDic()
        {
            // A fresh list of the keys in the same order; it hides the controlNameList field
            // inside this method.
            List<string> controlNameList = new List<string>(controlDic.Keys);
            Dictionary<string, string> bindingDic = new Dictionary<string, string>();
            for (int index = 0; index < controlNameList.Count; index++)
            {
                // A column already taken by an earlier control is skipped, which is what the
                // duplicate prompt's OK promises.
                if (!bindingDic.ContainsValue(SelectedList[index].Value))
                {
                    if (SelectedList[index].Value!="(无)")
                    {
                        bindingDic.Add(controlNameList[index], SelectedList[index].Value);
                    }
                }
            }

            return bindingDic;
        }

        /// <summary>
        /// Redraws the preview with the values of the selected source row. For each column it
        /// updates the first control linked to that column in bindingColumnDic. When no control is
        /// linked, it uses a RichTextBox whose name equals the column name. Text boxes get the cell
        /// text, and barcode and QR images are regenerated from it.
        /// </summary>
        private void dg_Source_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int rowindex = dg_Source.SelectedIndex;
            // SelectedIndex is -1 when the selection is cleared; nothing is drawn then.
            if (rowindex<0)
            {
                return;
            }
            DataTable table = bindingDataModel.dtSource;
            if (table != null)
            {
                // No page grid means the template was not rendered, so there is nothing to update.
                if (grid_view.Children.Count <= 0) return;
                Grid grid = grid_view.Children[0] as Grid;
                if (grid != null)
                {
                    //生成控件
                    for (int i = 0; i < table.Columns.Count; i++)
                    {
                        //插入值
                        string ctrlValue = table.Rows[rowindex][i].ToString();
                        string colName = table.Columns[i].ColumnName;
                        //根据模板中预先绑定的列名查找控件设置值
                        string name = "";
                        if (bindingColumnDic != null && bindingColumnDic.Count > 0)
                        {
                            // bindingColumnDic maps control name to column name; if several controls share
                            // a column, only the first match found here is updated for this
                            // column.
                            name = bindingColumnDic.FirstOrDefault(q => q.Value == colName).Key;
                        }
                        
                        // Which of these is set depends on the name: "rtb" names are text boxes,
                        // "bar" and "qr" names are images; a linked name with none of these leaves
                        // both null and the column is skipped.
                        RichTextBox rtb = null;
                        Image imageControl = null;
                        if (!string.IsNullOrEmpty(name))
                        {
                            //有绑定关系
                            if (name.Contains("rtb"))
                            {
                                rtb = grid.FindName(name) as RichTextBox;
                            }
                            else if (name.Contains("bar") || name.Contains("qr"))
                            {
                                imageControl = grid.FindName(name) as Image;
                            }
                        }
                        else
                        {
                            //没有绑定关系
                            rtb = grid.FindName(colName) as RichTextBox;
                        }
                        if (rtb != null)
                        {
                            // Selecting all lets the checks below read bold, italic and underline
                            // for the whole text; a mixed value reads as UnsetValue and is
                            // ignored.
                            rtb.SelectAll();
                            //属性菜单加粗选择判断
                            object obj = rtb.Selection.GetPropertyValue(FontWeightProperty);
                            if (obj != DependencyProperty.UnsetValue)
                            {
                                if (FontWeights.Bold == (FontWeight)obj)
                                {
                                    // Bold and italic are moved onto the box itself so the plain
                                    // document built below inherits them, since replacing the
                                    // document drops the per-run formatting.
                                    rtb.FontWeight = FontWeights.Bold;
                                }
                            }
                            //属性菜单斜体选择判断
                            object obj1 = rtb.Selection.GetPropertyValue(FontStyleProperty);
                            if (obj1 != DependencyProperty.UnsetValue)
                            {
                                if ((FontStyle)obj1 == FontStyles.Italic)
                                {
                                    rtb.FontStyle = FontStyles.Italic;
                                }
                            }
                            //属性菜单下划线选择判断
                            bool isUnderline = false;
                            // Underline cannot be inherited from the box, so it is remembered here
                            // and applied again to the new text.
                            if (rtb.Selection.GetPropertyValue(Inline.TextDecorationsProperty) == TextDecorations.Underline)
                            {
                                isUnderline = true;
                            }
                            // The cell text replaces the whole document; "<br/>" in the data
                            // becomes a line break, so "A<br/>B" shows on two lines.
                            rtb.Document = new FlowDocument(new Paragraph(new Run(ctrlValue.Replace("<br/>", "\r\n"))));
                            if (isUnderline)
                            {
                                rtb.SelectAll();
                                rtb.Selection.ApplyPropertyValue(TextBlock.TextDecorationsProperty, TextDecorations.Underline);
                            }
                        }
                        if(imageControl != null)
                        {
                            double rotate = 0;
                            // Barcode images sit in a Grid inside the ContentControl built by
                            // SetNewBarCode, so the settings are read two parents up.
                            if (name.Contains("bar"))
                            {
                                if (imageControl.Parent is Grid g)
                                {
                                    ContentControl cc = g.Parent as ContentControl;
                                    if (cc != null)
                                    {
                                        // The item's current rotation is kept so the regenerated
                                        // image is drawn at the same angle; without a
                                        // RotateTransform it stays 0.
                                        RotateTransform rt = cc.LayoutTransform as RotateTransform;
                                        if(rt != null)
                                        {
                                            rotate = rt.Angle;
                                        }
                                    }
                                    // The Tag holds the fields SetNewBarCode joined with "_":
                                    // type, bar width, show text, text alignment, start/end code.
                                    // Example: "1_2_True_1_0" gives type 1, width 2, text shown,
                                    // centred alignment.
                                    string[] tags = cc.Tag.ToString().Split('_');
                                    BarCodeModel barCodeModel = new BarCodeModel()
                                    {
                                        BarType = Convert.ToInt32(tags[0]),
                                        BarWidth = Convert.ToInt32(tags[1]),
                                       Content = table.Rows[rowindex][colName].ToString(),
                                        isColName = false,
                                        colName = colName,
                                        IsAgain = true,
                                        PreImageName = name,
                                        left = 0,
                                        top = 0,
                                        Wlength = cc.ActualWidth,
                                        Elength = cc.ActualHeight,
                                        DisplayText = (tags[2] == "True") ? true : false,
                                        textAlign = tags[3],
                                        StarCode = tags[4],
                                        Rotate = rotate
                                    };
                                    // Content is the cell text of the selected row; PreImageName
                                    // tells DrawBarCode which Image to replace.
                                    SetImportBarCode(barCodeModel);
                                }
                            }
                            else if (name.Contains("qr"))
                            {
                                // QR images are the direct content of the ContentControl built by
                                // SetAllImage, so the rotation is read one parent up.
                                ContentControl cc = imageControl.Parent as ContentControl;
                                if (cc != null)
                                {
                                    RotateTransform rt = cc.LayoutTransform as RotateTransform;
                                    if (rt != null)
                                    {
                                        rotate = rt.Angle;
                                    }
                                }
                                // Version and check level are passed as "0" here, not read from
                                // the template.
                                SetQRCode(table.Rows[rowindex][colName].ToString(), "0", "0", rotate, false, colName, true, name, 0, 0, cc.ActualWidth, cc.ActualHeight);
                            }
                        }



                    }
                }
            }
        }

        /// <summary>
        /// 渲染
        /// </summary>
        /// <param name="jsonPageModel"></param>
        private void ShowDemo(JsonPageModel jsonPageModel,List<JsonDemoModel> jdmList,List<JsonTableModel> jtList)
        {
            // The page comes first: SetWord, SetNewBarCode and SetAllImage all add to
            // grid_view.Children[0], the grid SetNew adds.
            if (jsonPageModel != null)
            {
                SetNew(jsonPageModel.Width, jsonPageModel.Height);
            }
            if (jdmList != null && jdmList.Count > 0)
            {
                foreach (var demoModel in jdmList)
                {
                    // Each item is drawn by its Type: "text" as a rich text box, "barCode" with a
                    // caption, and "QRCode", "photo" and "facial" as plain images.
                    if (demoModel.Type.Equals("text"))
                    {
                        SetWord(demoModel);
                    }
                    if (demoModel.Type.Equals("barCode"))
                    {
                        SetNewBarCode(demoModel);
                    }
                    if (demoModel.Type.Equals("QRCode") || demoModel.Type.Equals("photo") || demoModel.Type.Equals("facial"))
                    {
                        SetAllImage(demoModel);
                    }
                    if (demoModel.Type.Equals("table"))
                    {
                        if (jtList != null && jtList.Count > 0)
                        {
                            JsonTableModel jsonTableModel = jtList[jtList.Count - 1];
                        }
                    }


                }
            }
        }

        #region 设置大标签
        /// <summary>
        /// 设置大标签
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        private void SetNew(double width, double height)
        {
            // The page grid is named from the time to the second and registered in grid_view's
            // name scope. Width sizes itself with MinWidth as the page width, so the page is at
            // least that wide; Height is fixed. Only the first grid added is used, since the other
            // methods read Children[0].
            string gridName = "grid_" + DateTime.Now.ToString("yyyyMMddHHmmss");
            Grid newGrid = new Grid()
            {
                Name = gridName,
                Height = height,
                Width = double.NaN,
                MinWidth = width,
                Background = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            grid_view.Children.Add(newGrid);
            grid_view.RegisterName(gridName, newGrid);

        }
        #endregion 设置大标签

        #region 设置文字

        /// <summary>
        /// 设置文字
        /// </summary>
        /// <param name="model"></param>
        private void SetWord(JsonDemoModel model)
        {
            // Adds one text item: a transparent DockPanel at the model's Left/Top holding a
            // read-only RichTextBox loaded from the model's base64 RTF. Names are "dp_<time>" and
            // "rtb_<time>", where time comes from the controlName when the model has one.
            Grid gview = grid_view.Children[0] as Grid;
            // 设置唯一标记dpPanel和rtb使用
            // A text built in the same tick as one before it takes the next free tenth of a
            // millisecond.
            DateTime stamp = DateTime.Now;
            while (gview.FindName("dp_" + stamp.ToString("yyyyMMddHHmmssffff")) != null)
            {
                stamp = stamp.AddTicks(1000);
            }
            string time = stamp.ToString("yyyyMMddHHmmssffff");
            if (model.controlName != null)
            {
                // A saved controlName such as "rtb_123" gives its part after the first "_", here
                // "123", so the rebuilt box is named "rtb_123" again.
                time = model.controlName.Split('_')[1];
            }
            //文本容器
            string dpPanelName = "dp_" + time;
            // The panel sits 5 up and left because the box inside has a margin of 5, so the text
            // itself lands at Left/Top.
            DockPanel dockPanel = new DockPanel
            {
                Margin = new Thickness(model.Left - 5, model.Top - 5, 0, 0),
                AllowDrop = true,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Name = dpPanelName
            };
            dockPanel.Background = Brushes.Transparent;
            gview.Children.Add(dockPanel);
            //富文本
            RichTextBox rtb = new RichTextBox()
            {
                Margin = new Thickness(5),
                AllowDrop = true,
                HorizontalAlignment = HorizontalAlignment.Left,
                BorderThickness = new Thickness(1),
                VerticalAlignment = VerticalAlignment.Top,
                BorderBrush = Brushes.Transparent,
                FontSize = model.FontSize,
                FontFamily = new FontFamily(model.FontName),
                IsReadOnly = true,
            };
            string rtbName = "rtb_" + time;
            rtb.Name = rtbName;
            //设置行高
            rtb.Document = new FlowDocument() { LineHeight = 1 };

            // The box width follows its text: each change sets it to the measured text width,
            // trailing spaces included, plus 16.
            rtb.TextChanged += (o, q) => rtb.Width = rtb.Document.GetFormattedText().WidthIncludingTrailingWhitespace + 16;
            rtb.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            dockPanel.Children.Add(rtb);
            //注册控件
            gview.RegisterName(dpPanelName, dockPanel);
            dockPanel.RegisterName(rtbName, rtb);
            //加载属性
            // 创建角度旋转对象
            RotateTransform rt = new RotateTransform(model.Rotate);
            // Rotation is a LayoutTransform, so layout makes room for the turned box.
            rtb.LayoutTransform = rt;
            //文件存储路径
            string dirpath = AppDomain.CurrentDomain.BaseDirectory + "temp";
            if (!Directory.Exists(dirpath))
            {
                Directory.CreateDirectory(dirpath);
            }
            //富文本内容转换
            byte[] buffer = Convert.FromBase64String(model.TextControl);
            string filepath = dirpath + "//rtb" + DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".rtf";
            RichTextBoxHelper.ByteToFile(buffer, filepath);
            if (File.Exists(filepath))
            {
                RichTextBoxHelper.LoadFile(filepath, rtb);
                File.Delete(filepath);
            }
        }
        #endregion 设置文字

        #region 设置图片
        /// <summary>
        /// 处理图片
        /// </summary>
        /// <param name="model"></param>
        private void SetAllImage(JsonDemoModel model)
        {
            // Adds one image item, an Image inside a ContentControl styled with DesignerItemStyle
            // and sized and placed from the model. The Image takes the controlName when present,
            // otherwise "image_<time>". The ContentControl is "cc_" plus the time, with type and
            // check level in front for QR codes and type and bar size for barcodes.
            Grid gview = grid_view.Children[0] as Grid;
            //设置唯一对象
            // An unnamed image built in the same tick as one before it takes the next free tenth
            // of a millisecond, so the names made from the time stay unique.
            DateTime stamp = DateTime.Now;
            while (gview.FindName("image_" + stamp.ToString("yyyyMMddHHmmssffff")) != null)
            {
                stamp = stamp.AddTicks(1000);
            }
            string time = stamp.ToString("yyyyMMddHHmmssffff");
            string name = "";
            if (model.controlName != null)
            {
                string[] controls = model.controlName.Split('_');
                // The time stamp is the last part of "qr_<type>_<check>_<time>" / "bar_<type>_<width>_<time>".
                time = controls[controls.Length - 1];
                name = model.controlName;
            }
            else
            {
                name = "image_" + time;
            }
            if (model.Type.Equals("QRCode"))
            {
                // Example: QCodeType "1", CheckType "2" and time "123" give the ContentControl
                // name "cc_1_2_123".
                time = model.QCodeType + "_" + model.CheckType + "_" + time;
            }
            else if (model.Type.Equals("barCode"))
            {
                time = model.QCodeType + "_" + model.BarSize + "_" + time;
            }
            string ccName = "cc_" + time;
            ContentControl cc = new ContentControl
            {
                Width = model.Width,
                Height = model.Height,
                Name = ccName,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(model.Left, model.Top, 0, 0)
            };
            cc.Style = (Style)FindResource("DesignerItemStyle");
            // Tag keeps the code text, or "" when the model has none.
            cc.Tag = (model.QrcodeInfo == null) ? "" : model.QrcodeInfo;

            Image image = new Image();
            image.Name = name;
            image.Stretch = Stretch.Fill;
            // 灰度图用于模版图像缓存
            if (!string.IsNullOrEmpty(model.ImgCoding))
            {
                // The handle from GetHbitmap is a GDI object the garbage collector does not free,
                // so DeleteObject releases it once the BitmapSource is made, and both bitmaps are
                // disposed.
                System.Drawing.Bitmap bimg = base64ToImage(model.ImgCoding);
                System.Drawing.Bitmap map = new System.Drawing.Bitmap(bimg);
                IntPtr hBitmap = map.GetHbitmap();
                image.Source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                DeleteObject(hBitmap);
                map.Dispose();
                bimg.Dispose();
            }
            // 彩色图用于模版展示
            if (!string.IsNullOrEmpty(model.OriginImg))
            {
                // When both strings are set, this colour image replaces the grey one as the shown
                // source.
                System.Drawing.Bitmap bimg = base64ToImage(model.OriginImg);
                System.Drawing.Bitmap map = new System.Drawing.Bitmap(bimg);
                IntPtr hBitmap = map.GetHbitmap();
                image.Source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                DeleteObject(hBitmap);
                map.Dispose();
                bimg.Dispose();
            }
            image.Tag = "";
            cc.Content = image;
            gview.Children.Add(cc);
            //注册控件
            gview.RegisterName(ccName, cc);
            // Registered under the name the selection handlers and DrawQRCode look up with
            // FindName on the page grid.
            cc.RegisterName(name, image);
        }

        private void SetNewBarCode(JsonDemoModel model)
        {
            // Builds a barcode item: a ContentControl holding a Grid with the code image and a
            // caption TextBlock at its bottom. Naming follows SetAllImage, and the Grid and
            // caption become "gridBar_<time>" and "txBar_<time>" with the same prefixed time.
            Grid gview = grid_view.Children[0] as Grid;
            //设置唯一对象
            // An unnamed image built in the same tick as one before it takes the next free tenth
            // of a millisecond, so the names made from the time stay unique.
            DateTime stamp = DateTime.Now;
            while (gview.FindName("image_" + stamp.ToString("yyyyMMddHHmmssffff")) != null)
            {
                stamp = stamp.AddTicks(1000);
            }
            string time = stamp.ToString("yyyyMMddHHmmssffff");
            string name = "";
            if (model.controlName != null)
            {
                string[] controls = model.controlName.Split('_');
                // The time stamp is the last part of "qr_<type>_<check>_<time>" / "bar_<type>_<width>_<time>".
                time = controls[controls.Length - 1];
                name = model.controlName;
            }
            else
            {
                name = "image_" + time;
            }
            if (model.Type.Equals("QRCode"))
            {
                time = model.QCodeType + "_" + model.CheckType + "_" + time;
            }
            else if (model.Type.Equals("barCode"))
            {
                time = model.QCodeType + "_" + model.BarSize + "_" + time;
            }
            string ccName = "cc_" + time;
            ContentControl cc = new ContentControl
            {
                Width = model.Width,
                Height = model.Height,
                Name = ccName,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(model.Left, model.Top, 0, 0)
            };
            cc.Style = (Style)FindResource("DesignerItemStyle");
            // The five barcode settings are joined with "_" so the selection handlers can split
            // them back into tags[0] to tags[4]; the order must match there.
            cc.Tag = $"{model.QCodeType}_{model.BarSize}_{model.IsShowCharacter}_{model.QCodeTextAlign}_{model.BarCodeStarOrEndCode}";
            Grid g = new Grid()
            {
                Name = "gridBar_" + time,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
            };
            cc.Content = g;
            gview.RegisterName("gridBar_" + time, g);
            Image image = new Image();
            image.Name = name;
            image.Stretch = Stretch.Fill;
            if (!string.IsNullOrEmpty(model.ImgCoding))
            {
                System.Drawing.Bitmap bimg = base64ToImage(model.ImgCoding);
                System.Drawing.Bitmap map = new System.Drawing.Bitmap(bimg);
                IntPtr hBitmap = map.GetHbitmap();
                image.Source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                DeleteObject(hBitmap);
                map.Dispose();
                bimg.Dispose();
            }
            if (!string.IsNullOrEmpty(model.OriginImg))
            {
                System.Drawing.Bitmap bimg = base64ToImage(model.OriginImg);
                System.Drawing.Bitmap map = new System.Drawing.Bitmap(bimg);
                IntPtr hBitmap = map.GetHbitmap();
                image.Source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                DeleteObject(hBitmap);
                map.Dispose();
                bimg.Dispose();
            }
            image.Tag = "";
            g.Children.Add(image);
            //注册控件
            gview.RegisterName(name, image);
            // The caption is 15 high and bottom-aligned in the same Grid cell as the image.
            TextBlock tx = new TextBlock()
            {
                Name = "txBar_" + time,
                FontSize = 10,//10 单位为 pt
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Bottom,
                Padding = new Thickness(5, 0, 5, 0),
                Height = 15,
                Text = model.QrcodeInfo,
                Foreground = Brushes.Black,
            };
            //设置文字对齐方式
            if (model.QCodeTextAlign.Equals("0"))
            {
                // "0" to "3" map to left, centre, right and justify; any other value keeps the
                // default alignment.
                tx.TextAlignment = TextAlignment.Left;
            }
            else if (model.QCodeTextAlign.Equals("1"))
            {
                tx.TextAlignment = TextAlignment.Center;
            }
            else if (model.QCodeTextAlign.Equals("2"))
            {
                tx.TextAlignment = TextAlignment.Right;
            }
            else if (model.QCodeTextAlign.Equals("3"))
            {
                tx.TextAlignment = TextAlignment.Justify;
            }
            // Only the exact string "True" shows the caption; the image then keeps a 15 bottom
            // margin so it ends above the 15-high caption.
            if (model.IsShowCharacter == "True")
            {
                image.Margin = new Thickness(0, 0, 0, 15);
                tx.Visibility = Visibility.Visible;
            }
            else
            {
                image.Margin = new Thickness(0, 0, 0, 0);
                tx.Visibility = Visibility.Hidden;
            }
            g.Children.Add(tx);
            gview.RegisterName("txBar_" + time, tx);
            // The whole item is added to the page last, after its parts are built and registered.
            gview.Children.Add(cc);
            gview.RegisterName(ccName, cc);

        }
        /// <summary>
        /// Turns a base64 image, with or without a data URL header, into a Bitmap. Everything up to
        /// the first comma is dropped, so "data:image/png;base64,AAA" decodes "AAA". With no comma,
        /// IndexOf gives -1 and the whole string is decoded. Any failure in decoding or reading the
        /// image returns null.
        /// </summary>
        private System.Drawing.Bitmap base64ToImage(string dataURL)
        {
            var base64 = dataURL.Substring(dataURL.IndexOf(",") + 1);
            System.Drawing.Bitmap _img = null;
            try
            {
                //创建一个缓冲区
                byte[] bit = Convert.FromBase64String(base64);
                //定义一个内存流 把数据放进去 
                MemoryStream ms = new MemoryStream(bit);

                //定义一个位图来获取内存流中的图片
                System.Drawing.Bitmap bimg = new System.Drawing.Bitmap(ms);
                // A bitmap reads its stream as long as it lives, so a copy is kept before closing.
                _img = new System.Drawing.Bitmap(bimg);
                bimg.Dispose();
                ms.Close();
                return _img;
            }
            catch (Exception) { return null; }
        }
        #endregion

        /// <summary>
        /// Redraws a barcode for new content; it only forwards to DrawBarCode.
        /// </summary>
        private void SetImportBarCode(BarCodeModel _barCodeModel)
        {
            DrawBarCode(_barCodeModel);
        }

        /// <summary>
        /// Builds the barcode image with CreateBarCodeHelper and puts it on the Image named
        /// PreImageName in the page grid. It then sets each TextBlock beside that Image, the
        /// caption from SetNewBarCode, to the new content. When the helper returns null, the
        /// invalid.png application resource is shown and isColName is set to true.
        /// </summary>
        private void DrawBarCode(BarCodeModel barCodeModel)
        {
            if (barCodeModel != null)
            {
                CreateBarCodeHelper helper = new CreateBarCodeHelper();
                BitmapImage barCode = helper.CreateBarCodeImage(barCodeModel);
                if (barCode is null)//加载失败
                {
                    barCode = new BitmapImage();
                    barCode.BeginInit();
                    barCode.UriSource = new Uri("pack://application:,,,/Image/invalid.png");
                    barCode.EndInit();
                    barCodeModel.isColName = true;//用于解绑成功后更新之前列名为其他文字
                }
                Grid gView = grid_view.Children[0] as Grid;
                // The image is found by name in the page grid, so PreImageName must be a name
                // registered there by SetNewBarCode.
                Image imageControl = gView.FindName(barCodeModel.PreImageName) as Image;
                imageControl.Source = barCode;
                Grid g = imageControl.Parent as Grid;
                foreach (UIElement uie in g.Children)
                {
                    if (uie is TextBlock)
                    {
                        var txBarCode = uie as TextBlock;
                        if (txBarCode != null)
                        {
                            txBarCode.Text = barCodeModel.Content;
                            txBarCode.Tag = barCodeModel.Content;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Packs the arguments into a QRCodeModel and draws it at once; left and top are passed
        /// through unchanged.
        /// </summary>
        private void SetQRCode(string text, string version, string check, double rotate, bool isColHeader, string colName, bool isAgain, string oldName, double left, double top, double ccWidth, double ccHeight)
        {
            QRCodeModel qRCodeModel = new QRCodeModel()
            {
                Content = text,
                BarType = version,
                CheckType = check,
                Rotate = rotate,
                isColName = isColHeader,
                colName = colName,
                left = left,
                top = top,
                IsAgain = isAgain,
                PreImageName = oldName,
                Wlength = ccWidth,
                Elength = ccHeight
            };
            DrawQRCode(qRCodeModel);
        }

        /// <summary>
        /// Regenerates a QR code at 200 by 200 from Content, BarType and CheckType and shows it on
        /// the Image named PreImageName. A null result shows invalid.png instead and sets isColName
        /// to true. Every call also sets Global.isEdit to true.
        /// </summary>
        private void DrawQRCode(QRCodeModel qRCodeModel)
        {
            if (qRCodeModel != null)
            {
                Global.isEdit = true;
                CreateQRCodeHelper helper = new CreateQRCodeHelper();
                BitmapImage bitmap = helper.Create2DCode(qRCodeModel.Content, qRCodeModel.BarType, qRCodeModel.CheckType, 200, 200);
                if (bitmap is null)//加载失败
                {
                    bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = new Uri("pack://application:,,,/Image/invalid.png");
                    bitmap.EndInit();
                    qRCodeModel.isColName = true;//用于解绑成功后更新之前列名为其他文字
                }

                if (bitmap is BitmapImage)
                {
                    Grid gView = grid_view.Children[0] as Grid;
                    Image imageControl = gView.FindName(qRCodeModel.PreImageName) as Image;
                    imageControl.Source = bitmap;
                }
            }
        }
        /// <summary>
        /// 数据源绑定发生改变，触发，取消绑定的原数据，显示预先模板中的数据，未绑定的上下文标签内容显示文字内容
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BindingColumn_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The dg_Binding row index picks the control name from controlNameList, so the rows
            // must stay in controlDic key order.
            int index = dg_Binding.SelectedIndex;
            if (index < 0)
            {
                return;
            }
            // Runs only when a previous choice is replaced by a new one, for example (无) changed
            // to Name; events that add without removing are ignored.
            if (e.AddedItems != null && e.AddedItems.Count > 0 && e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                string newSelection = e.AddedItems[0].ToString();
                string oldColName = e.RemovedItems[0].ToString();
                string key = controlNameList[index];
                RichTextBox rtb = null;
                Image imageControl = null;
                Grid gView = grid_view.Children[0] as Grid;
                string ctrlValue = "";
                if (newSelection != "(无)")
                {
                    // A new link previews the first data row, not the row selected in dg_Source.
                    // Example: linking a control to Code shows Rows[0]["Code"].
                    ctrlValue = bindingDataModel.dtSource.Rows[0][newSelection].ToString();
                    //对控件的绑定字段保存
                    if (bindingColumnDic.ContainsKey(key))
                    {
                        // One column per control: choosing again overwrites the earlier link.
                        bindingColumnDic[key] = newSelection;
                    }
                    else
                    {
                        bindingColumnDic.Add(key, newSelection);
                    }
                }
                else
                {
                    // Unlinking restores the control's preset template text, and this control's own
                    // link is dropped from bindingColumnDic so a later link to that column is not reported
                    // as a conflict.
                    ctrlValue = controlDic[key];
                    //对控件绑定字段移除，防止取消绑定后，进行绑定冲突
                    bindingColumnDic.Remove(key);
                }
                // The control is found by the kind in its name, as in dg_Source_SelectionChanged;
                // names without "rtb", "bar" or "qr" are not redrawn.
                if (key.Contains("rtb"))
                {
                    rtb = gView.FindName(key) as RichTextBox;
                }
                else if (key.Contains("bar") || key.Contains("qr"))
                {
                    imageControl = gView.FindName(key) as Image;
                }
                if (rtb != null)
                {
                    // The text update below keeps bold, italic and underline the same way
                    // dg_Source_SelectionChanged does.
                    rtb.SelectAll();
                    //属性菜单加粗选择判断
                    object obj = rtb.Selection.GetPropertyValue(FontWeightProperty);
                    if (obj != DependencyProperty.UnsetValue)
                    {
                        if (FontWeights.Bold == (FontWeight)obj)
                        {
                            rtb.FontWeight = FontWeights.Bold;
                        }
                    }
                    //属性菜单斜体选择判断
                    object obj1 = rtb.Selection.GetPropertyValue(FontStyleProperty);
                    if (obj1 != DependencyProperty.UnsetValue)
                    {
                        if ((FontStyle)obj1 == FontStyles.Italic)
                        {
                            rtb.FontStyle = FontStyles.Italic;
                        }
                    }
                    //属性菜单下划线选择判断
                    bool isUnderline = false;
                    if (rtb.Selection.GetPropertyValue(Inline.TextDecorationsProperty) == TextDecorations.Underline)
                    {
                        isUnderline = true;
                    }
                    rtb.Document = new FlowDocument(new Paragraph(new Run(ctrlValue.Replace("<br/>", "\r\n"))));
                    if (isUnderline)
                    {
                        rtb.SelectAll();
                        rtb.Selection.ApplyPropertyValue(TextBlock.TextDecorationsProperty, TextDecorations.Underline);
                    }
                }
                if (imageControl != null)
                {
                    double rotate = 0;
                    if (key.Contains("bar"))
                    {
                        if (imageControl.Parent is Grid g)
                        {
                            ContentControl cc = g.Parent as ContentControl;
                            if (cc != null)
                            {
                                RotateTransform rt = cc.LayoutTransform as RotateTransform;
                                if (rt != null)
                                {
                                    rotate = rt.Angle;
                                }
                            }
                            string[] tags = cc.Tag.ToString().Split('_');
                            // colName records the new column, or "(无)" when unlinking; Content is
                            // either the first row's cell value or the preset text.
                            BarCodeModel barCodeModel = new BarCodeModel()
                            {
                                BarType = Convert.ToInt32(tags[0]),
                                BarWidth = Convert.ToInt32(tags[1]),
                                Content = ctrlValue,
                                isColName = false,
                                colName = newSelection,
                                IsAgain = true,
                                PreImageName = key,
                                left = 0,
                                top = 0,
                                Wlength = cc.ActualWidth,
                                Elength = cc.ActualHeight,
                                DisplayText = (tags[2] == "True") ? true : false,
                                textAlign = tags[3],
                                StarCode = tags[4],
                                Rotate = rotate
                            };
                            SetImportBarCode(barCodeModel);
                        }
                    }
                    else if (key.Contains("qr"))
                    {
                        ContentControl cc = imageControl.Parent as ContentControl;
                        if (cc != null)
                        {
                            RotateTransform rt = cc.LayoutTransform as RotateTransform;
                            if (rt != null)
                            {
                                rotate = rt.Angle;
                            }
                        }
                        // As in the row handler, the QR code keeps the item's rotation and is
                        // drawn with version and check "0".
                        SetQRCode(ctrlValue, "0", "0", rotate, false, newSelection, true, key, 0, 0, cc.ActualWidth, cc.ActualHeight);
                    }
                }
            }
        }
    }
    /// <summary>
    /// One row of the binding grid. Key is the control's preset text, set by SetFillBack; Value holds
    /// the chosen column, "(无)" until one is picked, and is edited through the combo box.
    /// </summary>
    public class DataItem
    {
        public DataItem(string key, string val)
        {
            _key = key;
            _value = val;
        }
        private string _key;
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }
        private string _value;
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}

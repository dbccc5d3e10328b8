/*
 * Code-behind for a label editing window. The constructor fills lookup tables and combo boxes and
 * restores the remembered tape width, then Window_Loaded either opens the label file named in
 * Global.lblFilePath or starts a new label. Picking a tape width sets PaperMargin, sets the
 * default font size and the orientation layout, and saves the chosen index to a small text file.
 * The margin and length number boxes resize the print grid in pixels (mm × dpi / 25.4), and the
 * Auto and FixedLength check boxes switch between content-sized and fixed-length labels. These
 * handlers share isHorizontal, dBlankPX, PaperMargin and the two dictionaries, so each depends on
 * the others having set them first.
 */
using Lyquidity.UtilityLibrary.Controls;
using RenviRo.Tools;
using QUINModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;
using Point = System.Windows.Point;

namespace RenviRo
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {

        #region 全局变量

        /// <summary>
        /// 标识窗口是否已经关闭
        /// </summary>
        private bool isClose = false;

        /// <summary>
        /// 自定义纸张大小
        /// </summary>
        private RulerControl rulerControl1;

        /// <summary>
        /// 自定义纸张大小
        /// </summary>
        private RulerControl rulerControl2;

        private string checkControlName = "";

        private string checkRichTextBoxName = "";

        /// <summary>
        /// Maps each tape width text to a length in millimetres that cb_Auto_Checked uses as the
        /// minimum label length, e.g. "12mm" gives 36 mm. Its keys also become the width combobox
        /// items.
        /// </summary>
        private Dictionary<string, int> lableDic = null;

        private Dictionary<int, double> sliderDic = null;

        public OwnerValue ownerValue = null;

        /// <summary>
        /// Default font size keyed by width combobox index; cb_lableWidth_SelectionChanged copies
        /// it into cb_FontSize on every width change.
        /// </summary>
        private Dictionary<int, int> lableDefaultFontSizeDic = null;

        /// <summary>
        /// When true, the label length runs along Width, with dBlankPX on the left and right and
        /// PaperMargin on the top and bottom; when false, the margin, length and check box handlers
        /// swap both axes.
        /// </summary>
        private bool isHorizontal = true;
        private bool isShift = false;
        /// <summary>
        /// 获取当前打印标签，边距的像素值
        /// </summary>
        private double dBlankPX = 0;
        /// <summary>
        /// 纸张头部和尾部区域的边距
        /// </summary>
        private double PaperMargin = 0;

        /// <summary>
        /// 全选时选中的控件名
        /// </summary>
        private List<string> checkAllList = null;

        /// <summary>
        /// Built from the synchronization context that is current while the window is constructed,
        /// which is the UI thread, so work continued on this scheduler runs where controls may be
        /// touched.
        /// </summary>
        private readonly TaskScheduler _syncContextTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
        private bool isUndo = false;
        private bool isDataGrid = false;
        /// <summary>
        /// Holds only the selected width index as text, e.g. "5"; it is read at startup and
        /// overwritten on every width change. The OtherTools folder must already exist, or
        /// File.Create below throws.
        /// </summary>
        private string lableWidthFilePath = AppDomain.CurrentDomain.BaseDirectory + @"OtherTools\LableWidth.txt";
        #endregion

        #region 标签大小数值变化是否改变当前标签大小
        /// <summary>
        /// 是否触发键盘事件
        /// </summary>
        private bool isKeyboard = false;
        /// <summary>
        /// 打印头的点距(毫米)
        /// </summary>
        private double dotPitchMm = 0.141;

        //标签框最大为4000,防止标签宽太过大
        private double maxContrSize = 4000;
        #endregion

        #region 复制
        /// <summary>
        /// 复制Num
        /// </summary>
        private int PasteNum = 0;

        //字体缩小比例
        private double FontSizeScale = 1;
        #endregion

        #region 文件操作
        private int FocusIndex = 0;

        #endregion

        #region 查找功能
        SelectByRCModel selectByRCModel = null;
        #endregion

        #region 导入外部TXT和Excel文件标签模板

        /// <summary>
        /// 导入文件TXT和Excel链接字典集合
        /// </summary>
        private Dictionary<string, string> importDic = null;

        #endregion

        #region 拖拽
        private string rtbLastText = "";

        private bool isDragDropInEffect = false;

        private Point pos;

        private double undoLeft = 0;
        private double undoTop = 0;

        #endregion

        #region 表格操作
        private bool isNewWord = false;
        private int oldRows = 0;
        private int newRow = 0;
        private int oldCol = 0;
        private int newCol = 0;
        private int x1 = 0;
        private int y1 = 0;
        private int x2 = 0;
        private int y2 = 0;
        private string anchorCellName = "";
        private int px1 = 0, py1 = 0, px2 = 0, py2 = 0;
        #endregion

        #region 获取当前光标位置与XAML控件布局偏移量
        /// <summary>
        /// 获取当前光标位置与XAML控件布局偏移量
        /// </summary>
        double offsetValue = 0;
        #endregion

        DataTable dtSource = null;

        // 打印页面时候要用到
        DataSet dsSource = null;

        PrinterModel myPrinterModel = null;

        private int dgSelectIndex = 0;


        #region 成员方法

        /// <summary>
        /// SetLableDefaultFontSize runs before SetLableWidth because setting the width combobox's
        /// SelectedIndex reaches cb_lableWidth_SelectionChanged, which indexes
        /// lableDefaultFontSizeDic. The "22" chosen by SetFontSize is then replaced by the width's
        /// default, e.g. 64 for index 5.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            SetLableDefaultFontSize();
            SetFontFamily();
            SetFontSize();
            SetLableWidth();
            setSliderDic();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A visible upload button marks the internal build, and the title gets a suffix to
            // show it.
            if (btn_Upload.Visibility == Visibility.Visible)
            {
                Title = Title + " - 内部使用版";
            }
            // A non-blank path means the window was started to open a label file; otherwise it
            // behaves as if New had been clicked.
            if (!string.IsNullOrWhiteSpace(Global.lblFilePath))
            {
                OpenLbl();
            }
            else
            {
                btn_New_Click(sender, e);
            }
            lbl_Version.Content = "v" + Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // Passing true for handledEventsToo makes these handlers run even after the Slider or
            // ComboBox has marked the event handled itself, as a Slider does for arrow keys and
            // thumb drags.
            slider.AddHandler(UIElement.KeyDownEvent, new KeyEventHandler(slider_KeyDown), true);

            slider.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(slider_MouseLeftButtonUp), true);

            cb_FontSize.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(cb_FontSize_SelectionChanged), true);

            cb_FontFamily.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(cb_FontFamily_SelectionChanged), true);

            //检查软件更新
            App.CheckUpdate(this);

        }

        //打开标签文件(双击)
        private void OpenLbl()
        {
            // The file bytes are turned into Base64 and decoded by the helper into JSON text. An
            // empty result leaves the window unchanged, and any exception is shown and logged.
            // Printer setup after the try block runs in every case.
            try
            {
                //导入文件根布局定义
                SetImportLayout();

                string filename = Global.lblFilePath;
                StringAndBinaryHelper helper = new StringAndBinaryHelper();
                byte[] bytes1 = helper.File2Bytes(filename);
                string strSecurity1 = Convert.ToBase64String(bytes1);
                string strJson1 = helper.Decode(strSecurity1);
                if (!string.IsNullOrEmpty(strJson1))
                {
                    //新的Lbl文件
                    SetJsonToControl(strJson1, filename);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                string msg = ExceptionClass.GetExceptionMsg(ex, "模板读取异常\r\n");

                ExceptionClass.WriteException(msg);
            }
            // The printer is set as after the start page.
            SetPrinter();
            // The print settings menu is hidden when the selected printer supports heat-sensitive
            // printing.
            MI_PrintSet.Visibility = Global.printerInfoModel.supportHeatSensitive ? Visibility.Collapsed : Visibility.Visible;
            cb_LocalPrint.SelectedIndex = Global.printerInfoModel.checkPrinterIndex;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        #region 标签大小改变标签布局事件


        /// <summary>
        /// 标签宽度
        /// </summary>
        private void SetLableWidth()
        {
            // Nine entries; the int is a minimum length in mm, not a width. Adding a key needs a
            // matching index in lableDefaultFontSizeDic.
            lableDic = new Dictionary<string, int>();
            lableDic.Add("3.5mm", 30);
            lableDic.Add("6mm", 30);
            lableDic.Add("9mm", 33);
            lableDic.Add("12mm", 36);
            lableDic.Add("18mm", 40);
            lableDic.Add("24mm", 48);
            lableDic.Add("24mm(线缆用)", 48);
            lableDic.Add("18mm(索引用)", 40);
            lableDic.Add("24mm(索引用)", 48);

            List<string> lblcmb_itemlist = new List<string>();
            List<int> lblcmb_valuelist = new List<int>();
            foreach (KeyValuePair<string, int> item in lableDic)
            {
                lblcmb_itemlist.Add(item.Key);
                lblcmb_valuelist.Add(item.Value);
            }
            // The combobox holds only the key texts, so SelectedValue is the key used later to
            // look up lableDic.
            cb_lableWidth.ItemsSource = lblcmb_itemlist;

            // A stored index restores the last tape width. Assigning SelectedIndex goes through
            // the selection handler, which rewrites the same index.
            if (File.Exists(lableWidthFilePath))//判断文件是否存在
            {
                string selectIndex = ReadLableWidthIndex();

                // The stored text must convert to an index from 0 to 8, the range both
                // dictionaries cover.
                cb_lableWidth.SelectedIndex = Convert.ToInt32(selectIndex);
            }
            else
            {
                // This branch runs only when the file does not exist yet. It writes "0", but index
                // 5 ("24mm") is selected just below. The selection handler then writes "5" back
                // through SaveLableWidthIndex.
                FileStream fs1 = File.Create(lableWidthFilePath);//创建文件，创建过程中若文件存在，会删除当前路径的文件，并新建
                fs1.Close();
                // The file holds only digits, so writing with Encoding.Default and reading as
                // UTF-8 gives back the same text.
                StreamWriter sw = new StreamWriter(lableWidthFilePath, false, Encoding.Default);
                sw.Write("0");
                sw.Close();
                cb_lableWidth.SelectedIndex = 5;
            }
        }

        //设置标签默认文字字号
        private void SetLableDefaultFontSize()
        {
            // Keys follow lableDic's order: 0 is "3.5mm" with size 8, 5 is "24mm" with size 64,
            // and 6 to 8 are the cable and index variants, each with size 10.
            lableDefaultFontSizeDic = new Dictionary<int, int>();
            lableDefaultFontSizeDic.Add(0, 8);
            lableDefaultFontSizeDic.Add(1, 12);
            lableDefaultFontSizeDic.Add(2, 20);
            lableDefaultFontSizeDic.Add(3, 28);
            lableDefaultFontSizeDic.Add(4, 48);
            lableDefaultFontSizeDic.Add(5, 64);
            lableDefaultFontSizeDic.Add(6, 10);
            lableDefaultFontSizeDic.Add(7, 10);
            lableDefaultFontSizeDic.Add(8, 10);
        }


        /// <summary>
        /// 标签变化事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cb_lableWidth_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The width text drives PaperMargin through PaperMarginsHelper with the print head's
            // dot pitch; the index drives the default font size and the saved setting.
            string txt = cb_lableWidth.SelectedValue.ToString();
            PaperMarginsHelper paperMarginsHelper = new PaperMarginsHelper();
            PaperMargin = paperMarginsHelper.GetPaperMargin(txt, dotPitchMm);
            cb_FontSize.Text = lableDefaultFontSizeDic[cb_lableWidth.SelectedIndex].ToString();
            // Rebuilds the label layout for the current orientation; the width text itself is not
            // used there.
            SetPrintGridSize(txt);
            SaveLableWidthIndex(cb_lableWidth.SelectedIndex.ToString());

        }
        public string ReadLableWidthIndex()
        {
            StreamReader sr = new StreamReader(lableWidthFilePath, Encoding.UTF8);
            string content = sr.ReadToEnd();
            sr.Close();
            return content;
        }
        private void SaveLableWidthIndex(string selectIndex)
        {
            StreamReader sr = new StreamReader(lableWidthFilePath, Encoding.UTF8);
            string content = sr.ReadToEnd();
            sr.Close();
            content = selectIndex;

            // Passing false as the append flag replaces the whole file, so it always holds exactly
            // one index.
            StreamWriter sw = new StreamWriter(lableWidthFilePath, false, Encoding.Default);
            sw.Write(content);
            sw.Close();
        }
        /// <summary>
        /// 设置标签书印区的高度，及标签小的不一致
        /// </summary>
        /// <param name="txt"></param>
        private void SetPrintGridSize(string txt)
        {
            SetLableOrient();
        }

        /// <summary>
        /// 边距变化打印页改变
        /// </summary>
        private void num_Blank_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // DPI gives the screen resolution used to turn millimetres into pixels.
            DPI dpi = new DPI();
            float dpi_y = dpi.Dpi_x;
            double blank_old = dBlankPX;
            // A cleared box is reset to the previous value, so Value.Value below is never read as
            // null. The reset raises this event again with no old value: the margin is unchanged.
            if (num_Blank.Value == null)
            {
                num_Blank.Value = (int)e.OldValue;
                return;
            }
            // With no previous value the handler exits before touching layout; this includes the
            // second call raised by the reset above.
            if (e.OldValue == null)
            {
                return;
            }
            // Millimetres to pixels, e.g. 2 mm at 96 dpi gives 2 × 96 / 25.4 ≈ 7.56 px per side.
            dBlankPX = num_Blank.Value.Value * dpi_y / 25.4;
            Grid printPreview = GetPrintPreviewGrid();
            if (printPreview != null)
            {
                Rectangle rec = null;
                Grid grid = null;
                // The preview is searched for its outline Rectangle and its content Grid; if
                // several exist, the last of each is kept.
                foreach (FrameworkElement ctl in printPreview.Children)
                {
                    if (ctl is Rectangle)
                    {
                        rec = ctl as Rectangle;
                    }
                    if (ctl is Grid)
                    {
                        grid = ctl as Grid;
                    }
                }
                if (isHorizontal)
                {
                    // The rectangle sits one pixel further out on every side than the grid, so its
                    // outline surrounds the printable area.
                    rec.Margin = new Thickness(dBlankPX - 1, PaperMargin - 1, dBlankPX - 1, PaperMargin - 1);
                    grid.Margin = new Thickness(dBlankPX, PaperMargin, dBlankPX, PaperMargin);

                    // Fixed length: the inner grid is the label length minus both margins, e.g. 50
                    // mm at 96 dpi is 188.98 px, less 2 × 7.56, giving 173.86 px. Auto length:
                    // LableLenth moves by twice the margin change, e.g. a margin going from 2 to 3
                    // adds 2. Because LableLenth is disabled then, that assignment lands in the
                    // disabled branch of LableLenth_ValueChanged.
                    if (LableLenth.IsEnabled)
                    {
                        Grid gridMain = (grid.Children[0] as Grid);
                        gridMain.Width = dpi.GetMmToPx(LableLenth.Value.Value) - dBlankPX * 2;
                        gridMain.MinWidth = 10;
                    }
                    else
                    {
                        //自定义纸张边距不用和标签有边距  且横向是指定长度，纸张边距发生变化有边距区域，打印长度是指定标签长度需要减去
                        LableLenth.Value = LableLenth.Value - ((int)e.OldValue - num_Blank.Value) * 2;
                    }
                }
                else
                {
                    // Vertical layout: the same rules as above with left/right and top/bottom
                    // swapped, and Height instead of Width.
                    rec.Margin = new Thickness(PaperMargin - 1, dBlankPX - 1, PaperMargin - 1, dBlankPX - 1);
                    grid.Margin = new Thickness(PaperMargin, dBlankPX, PaperMargin, dBlankPX);
                    if (LableLenth.IsEnabled)
                    {
                        Grid gridMain = (grid.Children[0] as Grid);
                        gridMain.Height = dpi.GetMmToPx(LableLenth.Value.Value) - dBlankPX * 2;
                        gridMain.MinHeight = 10;
                    }
                    else
                    {
                        //自定义纸张边距不用和标签有边距  且横向是指定长度，纸张边距发生变化有边距区域，打印长度是指定标签长度需要减去
                        LableLenth.Value = LableLenth.Value - ((int)e.OldValue - num_Blank.Value) * 2;
                    }
                }
            }
        }

        /// <summary>
        /// 标签长度改变监听事件（现在纸宽度已经固定-标签长度可变）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LableLenth_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Only a fixed-length label, where the number box is enabled, takes its size from the
            // typed length.
            if (LableLenth.IsEnabled)
            {
                DPI dpi = new DPI();
                float dpiX = dpi.Dpi_x;
                // A cleared box gets its old value back; that assignment raises this handler
                // again, and the outer call then continues with the restored value.
                if (LableLenth.Value == null)
                {
                    LableLenth.Value = (double)e.OldValue;
                }
                double lengthMm = (double)LableLenth.Value;
                // e.g. 60 mm at 96 dpi is about 226.77 px before both margins are taken off.
                double lengthPx = lengthMm * dpiX / 25.4;
                Grid i = GetPrintGrid();
                if (i != null)
                {
                    Grid g_border = (i.Parent as Grid);

                    double defaultWidth = lableDic[cb_lableWidth.SelectedValue.ToString()];
                    if (isHorizontal)
                    {
                        // Width and MinWidth get the same value, so the grid can neither grow with
                        // content nor be shrunk below the chosen length.
                        i.Width = lengthPx - dBlankPX * 2;
                        i.MinWidth = lengthPx - dBlankPX * 2;
                    }
                    else
                    {
                        i.Height = lengthPx - dBlankPX * 2;
                        i.MinHeight = lengthPx - dBlankPX * 2;
                    }
                }
            }
            else
            {
                // Auto length only sets a 24 mm floor, about 90.7 px at 96 dpi, on the print grid
                // and its parent; the actual size still follows the content.
                DPI dpi = new DPI();
                Grid i = GetPrintGrid();
                if (i != null)
                {
                    Grid g_border = (i.Parent as Grid);

                    double defaultWidth = lableDic[cb_lableWidth.SelectedValue.ToString()];
                    if (isHorizontal)
                    {
                        i.MinWidth = dpi.GetMmToPx(24);
                        g_border.MinWidth = dpi.GetMmToPx(24);

                    }
                    else
                    {
                        i.MinHeight = dpi.GetMmToPx(24);
                        g_border.MinHeight = dpi.GetMmToPx(24);
                    }
                }

            }
        }

        /// <summary>
        /// 当用复选框来切换标签现实大小时应该表现为： 选上后标签大小固定，去掉后标签由用户控制大小
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cb_Auto_Checked(object sender, RoutedEventArgs e)
        {
            // Auto and FixedLength act as a pair of exclusive options: checking one disables or
            // enables the length box and unchecks the other.
            cb_Auto.IsChecked = true;
            LableLenth.IsEnabled = false;
            // The other check box field can still be null if this runs while InitializeComponent
            // is loading the XAML.
            if (cb_FixedLength != null)
            {
                cb_FixedLength.IsChecked = false;
            }
            Grid i = GetPrintGrid();
            if (i != null)
            {
                DPI dpi = new DPI();
                int minLengthMm = lableDic[cb_lableWidth.SelectedValue.ToString()];
                if (isHorizontal)
                {
                    // NaN is WPF's Auto size, so the label grows with its content but never below
                    // the tape's entry in lableDic, e.g. 36 mm for "12mm".
                    i.Width = double.NaN;

                    i.MinWidth = dpi.GetMmToPx(minLengthMm);
                }
                else
                {
                    i.Height = double.NaN;
                    i.MinHeight = dpi.GetMmToPx(minLengthMm);
                }
            }
        }

        /// <summary>
        /// 当用复选框来切换标签现实大小时应该表现为： 选上后标签大小固定，去掉后标签由用户控制大小
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cb_FixedLength_Checked(object sender, RoutedEventArgs e)
        {
            cb_FixedLength.IsChecked = true;
            LableLenth.IsEnabled = true;
            // Mirrors the null guard in cb_Auto_Checked for use during XAML loading.
            if (cb_Auto != null)
            {
                cb_Auto.IsChecked = false;
            }
            Grid i = GetPrintGrid();
            if (i != null)
            {
                DPI dpi = new DPI();
                float dpiX = dpi.Dpi_x;
                double lengthMm = LableLenth.Value.Value;
                double lengthPx = lengthMm * dpiX / 25.4;
                int minLengthMm = lableDic[cb_lableWidth.SelectedValue.ToString()];
                if (isHorizontal)
                {
                    // The current rendered size becomes the fixed size, so the label keeps its
                    // on-screen length when switching. The typed length applies only on its next
                    // change through LableLenth_ValueChanged, and the floor drops to 10 mm.
                    i.Width = i.ActualWidth;
                    i.MinWidth = dpi.GetMmToPx(10);
                }
                else
                {
                    i.Height = i.ActualHeight;
                    i.MinHeight = dpi.GetMmToPx(10);
                }
            }
        }
        #endregion

        #region 字体功能
        /// <summary>
        /// 设置字体控制台获取数据
        /// </summary>
        private void SetFontFamily()
        {
            List<string> maininstalledFontCollection = new List<string>();
            List<string> maincnList = new List<string>();
            List<string> mainenList = new List<string>();

            // Fonts with a Simplified Chinese family name are listed first under that name, and
            // other fonts follow under their US English name. A font with neither name is skipped.
            foreach (FontFamily font in System.Windows.Media.Fonts.SystemFontFamilies)
            {
                LanguageSpecificStringDictionary dic = font.FamilyNames;
                if (dic.ContainsKey(XmlLanguage.GetLanguage("zh-cn")))
                {
                    string fontName = null;
                    if (dic.TryGetValue(XmlLanguage.GetLanguage("zh-cn"), out fontName))
                    {
                        maincnList.Add(fontName);
                    }
                }
                else
                {
                    string fontName = null;
                    if (dic.TryGetValue(XmlLanguage.GetLanguage("en-us"), out fontName))
                    {
                        mainenList.Add(fontName);
                    }
                }
            }
            maininstalledFontCollection.AddRange(maincnList);
            maininstalledFontCollection.AddRange(mainenList);
            cb_FontFamily.ItemsSource = maininstalledFontCollection;
            // The preferred default is selected only when installed; otherwise the combobox starts
            // with no selection.
            if (maininstalledFontCollection.Contains("黑体"))
            {
                cb_FontFamily.SelectedItem = "黑体";
            }
        }

        private void SetFontSize()
        {
            // The sizes are strings so that the SelectedItem "22" matches an item by value.
            List<string> fontSizeList = new List<string>()
            {
            "14","16","18","20","22","24","26",
                "28","32","36","40","48","56","64","72","80"
                ,"88","96","104","112","120","128","136","144"
            };
            cb_FontSize.ItemsSource = fontSizeList;

            cb_FontSize.SelectedItem = "22";
        }

        #endregion

        #region 自定义纸张大小（事件）

        /// <summary>
        /// 自定义纸张大小（事件）
        /// </summary>
        private void setRulerControl()
        {
            //水平
            rulerControl1 = new RulerControl();
            #region
            // The horizontal ruler is 23 px tall and anchored left, right and top, so it stretches
            // with the width of its host.
            rulerControl1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left
                        | System.Windows.Forms.AnchorStyles.Right;
            rulerControl1.DivisionMarkFactor = 5;
            rulerControl1.Divisions = 10;
            rulerControl1.Font = new System.Drawing.Font("宋体", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            rulerControl1.ForeColor = System.Drawing.Color.Black;
            rulerControl1.Location = new System.Drawing.Point(0, 0);
            rulerControl1.MajorInterval = 100;
            rulerControl1.MiddleMarkFactor = 3;
            rulerControl1.MouseTrackingOn = true;
            rulerControl1.Name = "rulerControl1";
            rulerControl1.Orientation = enumOrientation.orHorizontal;
            rulerControl1.RulerAlignment = enumRulerAlignment.raBottomOrRight;
            rulerControl1.ScaleMode = enumScaleMode.smPixels;
            rulerControl1.Size = new System.Drawing.Size(862, 23);
            rulerControl1.StartValue = 0;
            rulerControl1.TabIndex = 0;
            rulerControl1.Text = "rulerControl1";
            rulerControl1.VerticalNumbers = true;
            rulerControl1.ZoomFactor = 1;
            #endregion

            //竖直
            rulerControl2 = new RulerControl();
            #region
            // The vertical ruler is 23 px wide and anchored top, bottom and left, so it stretches
            // with the height of its host.
            rulerControl2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                        | System.Windows.Forms.AnchorStyles.Left;
            rulerControl2.DivisionMarkFactor = 5;
            rulerControl2.Divisions = 10;
            rulerControl2.Font = new System.Drawing.Font("宋体", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            rulerControl2.ForeColor = System.Drawing.Color.Black;
            rulerControl2.Location = new System.Drawing.Point(0, 0);
            rulerControl2.MajorInterval = 100;
            rulerControl2.Margin = new System.Windows.Forms.Padding(0);
            rulerControl2.MiddleMarkFactor = 3;
            rulerControl2.MouseTrackingOn = true;
            rulerControl2.Name = "rulerControl2";
            rulerControl2.Orientation = enumOrientation.orVertical;
            rulerControl2.RulerAlignment = enumRulerAlignment.raBottomOrRight;
            rulerControl2.ScaleMode = enumScaleMode.smPixels;
            rulerControl2.Size = new System.Drawing.Size(23, 417);
            rulerControl2.StartValue = 0;
            rulerControl2.TabIndex = 0;
            rulerControl2.Text = "rulerControl2";
            rulerControl2.VerticalNumbers = true;
            rulerControl2.ZoomFactor = 1;
            #endregion
        }
        #endregion

        #endregion
    }
}

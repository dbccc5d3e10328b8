/*
 * A WPF user control for the start of a label workflow: it builds a list of printers, lets the
 * user pick one, and shows label template groups and preview cards for that printer. LoadUc
 * rebuilds the shared printer-type file and fills printList, then fills the printer combo box from
 * it. Each selection change writes the chosen printer into Global.printerInfoModel and reloads the
 * template groups. Clicking a group fills the preview area from local .lbl files or from web
 * templates. The new-label, open, close and template-card actions each set
 * NewLableModel.CreateType and hand the model to the host through TransfEvent.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenviRo.Tools;
using OBMETIAModel;
using QUINModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Printing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RenviRo.UserControlDemo
{
    /// <summary>
    /// UC_NewLable.xaml 的交互逻辑
    /// </summary>
    public partial class UC_NewLable : UserControl
    {
        #region 数据变量
        //新建标签类型实例
        private NewLableModel newLableModel;
        /// <summary>
        /// Holds both local entries and cloud group entries. Level 0 entries become group buttons;
        /// Level 1 file entries point to their group through ParentId. SetLableGroup replaces it on
        /// each printer change.
        /// </summary>
        private List<LableTemplateModel> lableList = null;
        /// <summary>
        /// Working value read by LoadTemplateFolder's recursion: each file entry copies the current
        /// value as its ParentId. It is not reset between loads, so top-level .lbl files take
        /// whatever value is current, which is "" on the first load.
        /// </summary>
        private string parentId = "";
        /// <summary>
        /// Taken from the model's WHeight in the second constructor and divided by 50 in
        /// SetLableType. With the parameterless constructor it stays 0.
        /// </summary>
        private double mHeight = 0;
        /// <summary>
        /// Printer types loaded from the printer-type file. The checks in LoadUc fill it and
        /// SetPrinter reads it. Combo box item i is built from printList[i], so the indexes match.
        /// </summary>
        private List<ProductModel> printList = null;
        #endregion

        #region 构造函数
        /// <summary>
        /// With this constructor newLableModel starts null; each click handler creates one when
        /// needed before raising TransfEvent.
        /// </summary>
        public UC_NewLable()
        {
            InitializeComponent();
        }
        public UC_NewLable(NewLableModel _newLableModel)
        {
            InitializeComponent();
            // Marks the New menu button as active when the control opens, using the same colour as
            // the New/Open/Close click handlers.
            btn_New.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e1e1e3"));
            newLableModel = _newLableModel;
            mHeight = newLableModel.WHeight;
        }
        #endregion

        #region 窗口函数
        /// <summary>
        /// 初始化信息
        /// </summary>
        public void LoadUc()
        {
            // The printer-type file checks run inside the waiting box, and their work is
            // marshalled to the UI thread through Dispatcher.Invoke. CheckOuterPrinter must run
            // before SetPrinterType because SetPrinterType reads the file that CheckOuterPrinter
            // has just rewritten.
            WaitingBox.Show(() =>
            {
                this.Dispatcher.Invoke(() =>
                {
                   
                    //检查外部打印机
                    CheckOuterPrinter();
                    //检查打印机类型（设置文件、串口端口获取打印机、服务器获取打印机）
                    SetPrinterType();
                });
              
                Thread.Sleep(100);
            }, "正在加载，请稍后...");

            //设置打印机
            SetPrinter();
            // With no printer entries there is nothing to create a label for, so the create and
            // close actions are disabled.
            if (cb_LocalPrint.Items.Count <= 0)
            {
                btn_CreateLable.IsEnabled = false;
                btn_Close.IsEnabled = false;
            }
            //串口打印机固件是否需要更新
            CheckPrinterVersion();
        }

        /// <summary>
        /// 检查打印机是M3改成M3，非M3则删除YNC-M3
        /// </summary>
        private void CheckM3()
        {
            // Keeps the "YCN-M3" entry in the printer-type file in step with what M3Helper
            // reports. The entry is added when the product name is exactly "QY-M3" and removed
            // otherwise. The file is written, and printList replaced, only when the list actually
            // changes.
            M3Helper m3Help = new M3Helper();
            //获取USB转串口打印机信息
            string ProductName = m3Help.CheckM3();
            PrinterTypeSetHelper printerTypeSetHelper = new PrinterTypeSetHelper();
            List<ProductModel> modelList = printerTypeSetHelper.StreamReaderFile(Global.PrinterTypePath);
            if (!string.IsNullOrWhiteSpace(ProductName) && ProductName.Equals("QY-M3"))    //QY-M3
            {
                string productNum = "YCN-M3";
                ProductModel model = modelList.Find(o => o.productNum == productNum);
                //云端里没有则添加
                if (model == null)
                {
                    // New entries are always marked as supporting heat-sensitive printing, which
                    // later decides whether the label property window opens.
                    ProductModel printerModel = new ProductModel()
                    {
                        productName = ProductName,
                        productNum = productNum,
                        supportHeatSensitive = true
                    };
                    modelList.Add(printerModel);
                    printerTypeSetHelper.StreamWriterFile(modelList);
                    printList = modelList;
                }
            }
            else    //不是M3打印机 则删除
            {
                string productNum = "YCN-M3";
                ProductModel model = modelList.Find(o => o.productNum == productNum);
                if (model != null)
                {
                    modelList.Remove(model);
                    printerTypeSetHelper.StreamWriterFile(modelList);
                    printList = modelList;
                }
            }
        }

        /// <summary>
        /// 判断是否支持外部打印机，如果是，则云端没有则删除，有则添加
        /// </summary>
        private void CheckOuterPrinter()
        {
            // Keeps the printer-type file in step with the installed printers. An installed
            // "QY-M3" or "QY-M210" adds "YCN-M3" or "YCN-M210" if that entry is missing. Each of
            // the two that is not installed has its entry removed. If GetInstalledPrinters returns
            // null, nothing is read or written.
            InstalledPrinterHelper installedPrinterHelper = new InstalledPrinterHelper();
            List<string> installedPrinterList = installedPrinterHelper.GetInstalledPrinters();
            if (installedPrinterList != null)
            {
                PrinterTypeSetHelper printerTypeSetHelper = new PrinterTypeSetHelper();
                List<ProductModel> printerList = printerTypeSetHelper.StreamReaderFile(Global.PrinterTypePath);
                foreach (var item in installedPrinterList)
                {
                    // Only these two exact printer names are handled; any other installed printer
                    // is ignored.
                    if (!string.IsNullOrEmpty(item) && (item.Equals("QY-M3") || item.Equals("QY-M210")))
                    {
                        string ProductNum = "";
                        if (item.Equals("QY-M3"))
                        {
                             ProductNum = "YCN-M3";
                        }
                        else if (item.Equals("QY-M210"))
                        {
                             ProductNum = "YCN-M210";
                        }
                        ProductModel model = printerList.Find(o => o.productNum == ProductNum);
                        if (model == null)
                        {
                            ProductModel printerModel = new ProductModel()
                            {
                                productName = item,
                                productNum = ProductNum,
                                supportHeatSensitive = true
                            };
                            printerList.Add(printerModel);
                            // The file is rewritten after each single addition, so adding both
                            // printers writes it twice before the final write below.
                            printerTypeSetHelper.StreamWriterFile(printerList);
                            printList = printerList;
                        }
                    }
                }
                // Builds the product numbers to drop. For example, with only "QY-M3" installed the
                // list is ["YCN-M210"], so only the M210 entry is removed.
                List<string> deleteNameList = new List<string>();
                if (installedPrinterList != null && !installedPrinterList.Contains("QY-M3"))
                {
                    deleteNameList.Add("YCN-M3");
                }
                if (installedPrinterList != null && !installedPrinterList.Contains("QY-M210"))
                {
                    deleteNameList.Add("YCN-M210");
                }
                // deleteNameList is always a new list here, so this block runs every time and the
                // file is written even when nothing was removed.
                if (deleteNameList != null)
                {
                    foreach (var deleteName in deleteNameList)
                    {
                        ProductModel model = printerList.Find(o => o.productNum == deleteName);
                        if (model != null)
                        {
                            printerList.Remove(model);
                            printList = printerList;
                        }
                    }
                    printerTypeSetHelper.StreamWriterFile(printerList);
                }
            }
        }

        /// <summary>
        /// 检查打印机类型（设置文件、串口端口获取打印机、服务器获取打印机）
        /// </summary>
        private void SetPrinterType()
        {
            //检查打印机
            //设置文件的打印机
            List<ProductModel> newlist = new List<ProductModel>();
            //串口打印机（QY-M210B）
            SerialPortHelper serialPortHelper = new SerialPortHelper();
            // Product numbers reported by printers on serial ports. Only numbers that are missing
            // from the local file and known in the cloud product list are added.
            List<string> listName = serialPortHelper.GetProductNumBySerialPort();
            //QY-M210B:主板 QY-A210:副版
            PrinterTypeSetHelper printerTypeSetHelper = new PrinterTypeSetHelper();
            List<ProductModel> modelList = printerTypeSetHelper.StreamReaderFile(Global.PrinterTypePath);
            ObmetiaBackstageSelectHelper obmetiaBackstageSelectHelper = new ObmetiaBackstageSelectHelper();
            // The cloud list is also used below to refresh icon URLs for every local entry,
            // including ones that did not come from the serial port.
            List<ProductModel> cloudList = obmetiaBackstageSelectHelper.GetProductList();
            if (listName.Count > 0)
            {
                foreach (var item in listName)
                {
                    ProductModel model = modelList.Find(o => o.productNum == item);
                    if (model == null)
                    {
                        ProductModel cloudModel = cloudList.Find(o => o.productNum == item);
                        if (cloudModel != null)
                        {
                            newlist.Add(cloudModel);
                        }
                    }
                }
                // The new entries are appended in one step after the loop, so lookups inside the
                // loop only see entries that were already in the file.
                modelList.AddRange(newlist);
            }

            //更新图片
            foreach (var model in modelList)
            {
                ProductModel cloudModel = cloudList.Find(o => o.productNum == model.productNum);
                if (cloudModel != null)
                {
                    // Entries with no matching cloud product keep their existing icon URL.
                    model.productIconUrl = cloudModel.productIconUrl;
                }
            }
            // printList is always replaced here, so the result of this method, and not that of
            // CheckOuterPrinter, is what SetPrinter shows.
            printerTypeSetHelper.StreamWriterFile(modelList);
            printList = modelList;
        }

        /// <summary>
        /// 设置标签组
        /// </summary>
        private void SetLableGroup()
        {
            //获取本地和服务器标签模板
            lableList = new List<OBMETIAModel.LableTemplateModel>();
            // Old group buttons are removed first so that a printer change does not stack groups
            // from different printers.
            wp_lableType.Children.Clear();
            //本地模板
            string lablePath = AppDomain.CurrentDomain.BaseDirectory + "Template\\Label";
            // LoadTemplateFolder adds to the lableList field and returns that same instance. The
            // cloud groups added on the next lines therefore also end up in lableList, where the
            // group click handler looks them up.
            List<OBMETIAModel.LableTemplateModel> lableList1 = LoadTemplateFolder(lablePath);
            //云端模板
            ObmetiaBackstageSelectHelper obmetiaBackstageSelectHelper = new ObmetiaBackstageSelectHelper();
            // Cloud groups for the selected printer number; SetLableType marks them through
            // LableSpec containing "web".
            lableList1.AddRange(obmetiaBackstageSelectHelper.GetWebLable(Global.printerInfoModel.checkPrinterNum));
            SetLableType(lableList1);

            // Preview cards from the previous printer or group are cleared; nothing is shown until
            // a group is clicked.
            wp_demo.Children.Clear();
        }

        /// <summary>
        /// 加载打印机类型
        /// </summary>
        private void SetPrinter()
        {
            // Each printer gets a combo box item holding an icon and its name. The name's Tag
            // packs the product number and heat-sensitive flag as "number&flag", for example
            // "YCN-M3&True", which the selection handler splits.
            if (printList != null && printList.Count > 0)
            {
                foreach (var printer in printList)
                {
                    ComboBoxItem parentItem = new ComboBoxItem();
                    cb_LocalPrint.Items.Add(parentItem);
                    // Icons are looked up by product name under the PTI folder next to the
                    // executable. A missing file falls back to the built-in Printing.png resource.
                    string pic = AppDomain.CurrentDomain.BaseDirectory + "PTI/" + printer.productName + ".png";

                    BitmapImage bmp = null;
                    StackPanel sp = new StackPanel() { Orientation = Orientation.Horizontal };
                    if (!File.Exists(pic))
                    {
                        pic = "pack://application:,,,/Image/Printing.png";
                        bmp = new BitmapImage();
                        bmp.BeginInit();
                        bmp.UriSource = new Uri(pic);
                        bmp.EndInit();
                    }
                    else
                    {
                        byte[] bytes = File.ReadAllBytes(pic);
                        bmp = ImageHelper.BytesToBitmapImage(bytes, false, false);
                    }
                    Image _logo = new Image()
                    {
                        Width = 20,
                        Height = 20,
                        Source = bmp
                    };

                    sp.Children.Add(_logo);
                    TextBlock tbName = new TextBlock()
                    {
                        VerticalAlignment = VerticalAlignment.Center,
                        Text = printer.productName,
                        Margin = new Thickness(5, 0, 0, 0),
                        Tag = printer.productNum + "&" + printer.supportHeatSensitive,
                    };
                    sp.Children.Add(tbName);

                    parentItem.Content = sp;
                }
            }
            if (!string.IsNullOrEmpty(Global.printerInfoModel.checkPrinterName))
            {
                // Restores the last choice by name: the stored index may come from the main
                // window's filtered list. A name no longer in the list selects the first entry.
                int index = printList.FindIndex(o => o.productName == Global.printerInfoModel.checkPrinterName);
                // Setting SelectedIndex raises SelectionChanged, which stores the printer globally
                // and loads its label groups.
                cb_LocalPrint.SelectedIndex = index >= 0 ? index : 0;
            }
            else
            {
                // With no stored name, the first printer is selected, if there is one, and its
                // groups are loaded through the same event.
                if (cb_LocalPrint.Items.Count > 0)
                {
                    cb_LocalPrint.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// 切换打印机事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cb_LocalPrint_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Items are added as ComboBoxItem objects with no SelectedValuePath, so SelectedValue
            // is the item itself and its content is the StackPanel built in SetPrinter.
            if (cb_LocalPrint.SelectedValue != null)
            {
                ComboBoxItem item = cb_LocalPrint.SelectedValue as ComboBoxItem;
                if (item != null)
                {
                    StackPanel sp = item.Content as StackPanel;
                    if (sp != null)
                    {
                        foreach (var ele in sp.Children)
                        {
                            if (ele is TextBlock)
                            {
                                TextBlock tb = ele as TextBlock;
                                Global.printerInfoModel.checkPrinterName = tb.Text;
                                Global.printerInfoModel.checkPrinterIndex = cb_LocalPrint.SelectedIndex;
                                // Splits the packed Tag. For example, "YCN-M210&False" gives
                                // checkPrinterNum "YCN-M210" and supportHeatSensitive false; the
                                // case-insensitive check also accepts bool's "True".
                                string productNumAndBoolean = tb.Tag.ToString();
                                string[] arr = productNumAndBoolean.Split(new char[] { '&' });
                                Global.printerInfoModel.checkPrinterNum = arr[0];
                                Global.printerInfoModel.supportHeatSensitive = arr[1].ToLower() == "true" ? true : false;
                            }
                        }
                    }
                }
                // Template groups depend on checkPrinterNum, so they are rebuilt after every
                // selection change with a non-null value.
                SetLableGroup();
            }
        }

        /// <summary>
        /// 判断打印机版本
        /// </summary>
        private void CheckPrinterVersion()
        {
            //重新判断固件是否是最新版本
            SerialPortHelper serialPort = new SerialPortHelper();
            // arr[0] is taken as the serial number and arr[1] as the COM port for the selected
            // printer number.
            string[] arr = serialPort.CheckSerialPort(Global.printerInfoModel.checkPrinterNum);
            Global.printerInfoModel.checkPrinterSN = arr[0];
            Global.printerInfoModel.comNumber = arr[1];
            // Longer serial strings are cut to 15 characters starting at index 2. For example, a
            // 17-character value keeps characters 2 to 16.
            if (arr[0].Length >= 17)
            {
                Global.printerInfoModel.checkPrinterSN = arr[0].Substring(2, 15);
            }

            //判断是否是最新版本
            if (!string.IsNullOrWhiteSpace(Global.printerInfoModel.comNumber))
            {
                //固件版本
                string version = serialPort.GetVersion(Global.printerInfoModel.comNumber);
                //服务器最新固件版本
                ObmetiaBackstageSelectHelper obmetiaBackstageSelectHelper = new ObmetiaBackstageSelectHelper();
                FirmwareVersionModel firmwareVersionModel = obmetiaBackstageSelectHelper.GetFirmwareInfo(Global.printerInfoModel.checkPrinterSN, version);
                // The update window opens only when the server reply says an update applies.
                // ShowDialog blocks until that window closes.
                if (firmwareVersionModel != null && firmwareVersionModel.IsUpdate)
                {
                    UpdateFirmwareWindow updateFirmwareWindow = new UpdateFirmwareWindow(firmwareVersionModel);
                    updateFirmwareWindow.ShowInTaskbar = false;
                    updateFirmwareWindow.TransfEvent += UpdateFirmwareWindow_TransfEvent;
                    updateFirmwareWindow.ShowDialog();
                }
            }
        }
        private void UpdateFirmwareWindow_TransfEvent(bool isUpdate)
        {
        }

        /// <summary>
        /// Loads the preview cards for the first group button in wp_lableType, as if it had been
        /// clicked. Only local children are found, because it matches the Tag against ParentId
        /// directly and web groups carry a "web_" prefix.
        /// </summary>
        private void SetFirstLabelType()
        {
            string lableId = "";
            foreach (var ele in wp_lableType.Children)
            {
                if (ele is Button)
                {
                    Button btn = ele as Button;
                    if (btn != null)
                    {
                        lableId = btn.Tag.ToString();
                        break;
                    }
                }
            }
            if (!string.IsNullOrEmpty(lableId))
            {
                List<OBMETIAModel.LableTemplateModel> groupTemplates = lableList.FindAll(o => o.ParentId == lableId);
                LoadLabelDemo(groupTemplates);
            }
        }

        /// <summary>
        /// Walks a template folder tree. Each .lbl file becomes a Level 1 entry under the current
        /// parentId, and each subfolder becomes a Level 0 group with ParentId "0", added after its
        /// files. A folder nested inside a subfolder becomes its own group at the same level. The
        /// path must exist, because DirectoryInfo.GetFiles throws for a missing folder.
        /// </summary>
        private List<OBMETIAModel.LableTemplateModel> LoadTemplateFolder(string path)
        {
            // The result is gathered in the lableList field and not in a local list, so recursive
            // calls append to the same list and each return value is that field.
            DirectoryInfo theFolder = new DirectoryInfo(path);
            FileInfo[] fileInfo = theFolder.GetFiles("*.lbl");
            DirectoryInfo[] dirInfo = theFolder.GetDirectories();

            //遍历文件
            foreach (FileInfo NextFile in fileInfo)
            {
                string lableId = Guid.NewGuid().ToString();
                LableTemplateModel model = new LableTemplateModel()
                {
                    LableId = lableId,
                    LableName = NextFile.Name.ToString(),
                    Path = NextFile.FullName.ToString(),
                    ParentId = parentId,
                    Level = 1,
                    LableSpec = ""
                };
                lableList.Add(model);
            }

            //遍历文件夹
            foreach (DirectoryInfo dir in dirInfo)
            {
                // parentId is set before recursing, so every file found inside this folder gets
                // this folder's id as its ParentId. The group entry itself is added after its
                // files, with the folder's own id (the recursion may have replaced the field).
                string folderId = Guid.NewGuid().ToString();
                parentId = folderId;
                LoadTemplateFolder(dir.FullName);
                LableTemplateModel model = new LableTemplateModel()
                {
                    LableId = folderId,
                    LableName = dir.Name.ToString(),
                    Path = dir.FullName.ToString(),
                    ParentId = "0",
                    Level = 0,
                    LableSpec = ""
                };
                lableList.Add(model);
            }
            return lableList;
        }

        /// <summary>
        /// Builds one group button for each Level 0 entry. Its Tag is either the local group id or
        /// "web_" plus the cloud id, and btn_LableType_Click uses that prefix to choose where to
        /// load templates from.
        /// </summary>
        private void SetLableType(List<LableTemplateModel> lableList)
        {
            //可以显示列数
            double number = mHeight / 50;
            if (lableList != null && lableList.Count > 0)
            {
                List<LableTemplateModel> oneModelList = lableList.FindAll(o => o.Level == 0);
                if (oneModelList != null && oneModelList.Count > 0)
                {
                    double width = 0;
                    if (oneModelList.Count > Convert.ToInt32(number))
                    {
                        width = 210;
                    }
                    else
                    {
                        width = 210;
                    }

                    foreach (var oneModel in oneModelList)
                    {
                        // Pauses at least a millisecond so that each button's Name, built from a
                        // timestamp with ten-thousandths of a second, differs from the one before.
                        Thread.Sleep(1);
                        string time = DateTime.Now.ToString("yyyyMMddHHmmssffff");
                        Button btn = new Button()
                        {
                            Name = "btn_" + time,
                            HorizontalAlignment = HorizontalAlignment.Left,
                            VerticalAlignment = VerticalAlignment.Top,
                            Margin = new Thickness(0, 0, 0, 0),
                            Width = width,
                            Height = 50,
                            Tag = oneModel.LableId,
                        };
                        // Cloud entries are recognised by "web" anywhere in LableSpec. Local
                        // entries are created with an empty LableSpec, so they never match.
                        if (oneModel.LableSpec.Contains("web"))
                        {
                            btn.Tag = "web_" + oneModel.LableId;
                        }
                        btn.Click += btn_LableType_Click;
                        btn.Style = (Style)FindResource("GroupButtonStyle");
                        wp_lableType.Children.Add(btn);

                        StackPanel sp1 = new StackPanel()
                        {
                            Height = 50,
                            Width = width,
                        };
                        Grid grid = new Grid()
                        {
                            Margin = new Thickness(20),
                            Height = 10,
                            Width = 10,
                            HorizontalAlignment = HorizontalAlignment.Left,
                            VerticalAlignment = VerticalAlignment.Top,
                            Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#aaaab1")),
                        };
                        // A small coloured square marks the group source: grey for local folders,
                        // blue for cloud groups.
                        if (oneModel.LableSpec.Contains("web"))
                        {
                            grid.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0874b2"));
                        }
                        sp1.Children.Add(grid);

                        TextBlock tb = new TextBlock()
                        {
                            FontSize = 16,
                            Text = oneModel.LableName,
                            HorizontalAlignment = HorizontalAlignment.Left,
                            VerticalAlignment = VerticalAlignment.Center,
                            Margin = new Thickness(50, -50, 0, 0),
                        };
                        sp1.Children.Add(tb);

                        btn.Content = sp1;
                    }
                }
            }
        }

        /// <summary>
        /// Handles clicks on group buttons: it clears the preview area and fills it again for the
        /// clicked group.
        /// </summary>
        private void btn_LableType_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                Button btn = sender as Button;
                if (btn != null)
                {
                    wp_demo.Children.Clear();
                    if (btn.Tag.ToString().Contains("web"))
                    {
                        // For a web Tag such as "web_12", the part after the first underscore
                        // ("12") is sent with the current printer number to fetch the group's
                        // templates.
                        string[] arr = btn.Tag.ToString().Split(new char[] { '_' });
                        string id = arr[1];
                        ObmetiaBackstageSelectHelper obmetiaBackstageSelectHelper = new ObmetiaBackstageSelectHelper();
                        List<WebLableTemplateModel> list = obmetiaBackstageSelectHelper.GetWebLableDetail(id, Global.printerInfoModel.checkPrinterNum);
                        LoadWebLabelDemo(list);
                    }
                    else
                    {
                        // A local group's Tag is its generated folder id, which matches the
                        // ParentId of the .lbl entries read from that folder.
                        string id = btn.Tag.ToString();
                        List<OBMETIAModel.LableTemplateModel> groupTemplates = lableList.FindAll(o => o.ParentId == id);
                        LoadLabelDemo(groupTemplates);
                    }
                }
                GC.Collect();
            }
        }

        /// <summary>
        /// Builds one preview card per local template, each created on the UI thread through
        /// Dispatcher.Invoke. A card's Tag holds the file path, which btn_LabelDemo_Click passes on
        /// as FilePath. A null or empty list adds no cards.
        /// </summary>
        private void LoadLabelDemo(List<LableTemplateModel> list)
        {
            WaitingBox.Show(() =>
            {
                if (list != null && list.Count > 0)
                {
                    foreach (var lableModel in list)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            Button btn = new Button()
                            {
                                HorizontalAlignment = HorizontalAlignment.Left,
                                VerticalAlignment = VerticalAlignment.Top,
                                Margin = new Thickness(4, 8, 0, 0),
                                Width = 296,
                                Height = 120,
                                Tag = lableModel.Path,
                                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e6e5eb")),
                            };
                            // Local and web cards share this click handler; only the Tag source
                            // differs between them.
                            btn.Style = (Style)FindResource("TemplateButtonStyle");
                            btn.Click += btn_LabelDemo_Click;
                            wp_demo.Children.Add(btn);

                            StackPanel sp = new StackPanel()
                            {
                                Width = 296,
                                Height = 120,
                            };
                            btn.Content = sp;

                            Image img = new Image()
                            {
                                Margin = new Thickness(0, 10, 0, 0),
                                Height = 85,
                                Width = 296,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                Stretch = Stretch.Uniform,
                            };
                            // An entry with no path gets an empty image; the name text is still
                            // shown.
                            if (!string.IsNullOrEmpty(lableModel.Path))
                            {
                                img.Source = GetBitmapImage(lableModel.Path);
                            }
                            sp.Children.Add(img);

                            TextBlock tb = new TextBlock()
                            {
                                Margin = new Thickness(0, 0, 0, 0),
                                Text = lableModel.LableName,
                                FontSize = 18,
                                HorizontalAlignment = HorizontalAlignment.Center,
                            };
                            sp.Children.Add(tb);
                        });
                    }
                }
                // The waiting box stays up for an extra half second after the cards are queued.
                Thread.Sleep(500);
            }, "正在加载，请稍后...");
        }

        /// <summary>
        /// Reads a template the same way as GetBitmapImage: file bytes, then Base64 text, then
        /// Decode. It returns the screenshot as a System.Drawing bitmap through base64ToImage and
        /// does not strip any prefix first.
        /// </summary>
        private System.Drawing.Bitmap GetBitmap(string fileName)
        {
            StringAndBinaryHelper sab = new StringAndBinaryHelper();
            byte[] bytes = sab.File2Bytes(fileName);
            // The file bytes are Base64-encoded before decoding because
            // StringAndBinaryHelper.Decode takes a string.
            string str = Convert.ToBase64String(bytes);
            //文本解码
            string result = sab.Decode(str);
            if (!string.IsNullOrEmpty(result))
            {
                JsonPageModel jsonModel = new JsonPageModel();
                JObject jObject = (JObject)JsonConvert.DeserializeObject(result);
                //截图
                //获取第一个值
                string val = JsonHelper.GetFirstJsonValue(jObject, new string[] { "data" });
                JObject job = JObject.Parse(val);
                //json转换的时候system.string出现双引号，处理一下
                jsonModel.Screenshot = job.Property("screenshot").Value.ToString().Trim('"');
                if (!string.IsNullOrEmpty(jsonModel.Screenshot))
                {
                    System.Drawing.Bitmap bitmap = sab.base64ToImage(jsonModel.Screenshot);
                    return bitmap;
                }
                else
                    return null;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Gets a template's preview image: the decoded file text is JSON, the first value under
        /// "data" is parsed again, and its "screenshot" property holds the Base64 image. It returns
        /// null when the decoded text is empty, the screenshot is empty, or the Base64 is invalid.
        /// </summary>
        private BitmapImage GetBitmapImage(string fileName)
        {
            StringAndBinaryHelper sab = new StringAndBinaryHelper();
            byte[] bytes = sab.File2Bytes(fileName);
            string str = Convert.ToBase64String(bytes);
            //文本解码
            string result = sab.Decode(str);
            if (!string.IsNullOrEmpty(result))
            {
                JsonPageModel jsonModel = new JsonPageModel();
                JObject jObject = (JObject)JsonConvert.DeserializeObject(result);
                //截图
                //获取第一个值
                string val = JsonHelper.GetFirstJsonValue(jObject, new string[] { "data" });
                JObject job = JObject.Parse(val);
                //json转换的时候system.string出现双引号，处理一下
                jsonModel.Screenshot = job.Property("screenshot").Value.ToString().Trim('"');
                if (!string.IsNullOrEmpty(jsonModel.Screenshot))
                {
                    // Drops everything up to the first comma, such as a data-URI header. With no
                    // comma, IndexOf returns -1 and the whole string is kept.
                    string imgStr = jsonModel.Screenshot.Substring(jsonModel.Screenshot.IndexOf(",") + 1);
                    try
                    {
                        byte[] arr = Convert.FromBase64String(imgStr);
                        return ImageHelper.BytesToBitmapImage(arr, false, false);
                    }
                    catch (Exception)
                    {
                        // Invalid Base64 makes FromBase64String throw a FormatException, so the
                        // card is shown without an image rather than failing.
                        return null;
                    }
                }
                else
                    return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Handles clicks on template cards. It copies the card's name into the shared model, sets
        /// CreateType "4" and FilePath to the card's Tag (a local path or a web MaterialUrl), and
        /// raises TransfEvent.
        /// </summary>
        private void btn_LabelDemo_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                if (newLableModel == null)
                {
                    newLableModel = new NewLableModel();
                }
                StackPanel sp = btn.Content as StackPanel;
                if (sp != null)
                {
                    // The last TextBlock in the card supplies the name; each card built here holds
                    // exactly one.
                    foreach (var ele in sp.Children)
                    {
                        if (ele is TextBlock)
                        {
                            TextBlock tb = ele as TextBlock;
                            if (tb != null)
                            {
                                newLableModel.lableName = tb.Text;
                            }
                        }
                    }
                }
                newLableModel.CreateType = "4";
                newLableModel.FilePath = btn.Tag.ToString();

                // TransfEvent is invoked directly, so the host must subscribe before any button is
                // used; with no handler this throws a NullReferenceException.
                TransfEvent(newLableModel);
            }
        }

        /// <summary>
        /// Starts a blank label with CreateType "1". Printers that support heat-sensitive printing
        /// first go through the property window, whose event forwards the edited model; other
        /// printers raise TransfEvent at once.
        /// </summary>
        private void btn_CreateLable_Click(object sender, RoutedEventArgs e)
        {
            if (newLableModel == null)
            {
                newLableModel = new NewLableModel();
            }
            newLableModel.CreateType = "1";

            //判断是否支持热敏打印，是的话才弹出标签属性界面
            if (Global.printerInfoModel.supportHeatSensitive)
            {
                LablePropertyWindow lablePropertyWindow = new LablePropertyWindow(newLableModel);
                // Walks two Grid parents up to reach the host Window so the dialog can be owned by
                // it. If the layout differs, Owner is simply left unset.
                Grid grid = this.Parent as Grid;
                if (grid != null)
                {
                    Grid grid1 = grid.Parent as Grid;
                    if (grid1 != null)
                    {
                        Window w = grid1.Parent as Window;
                        lablePropertyWindow.Owner = w;
                    }
                }
                lablePropertyWindow.ShowInTaskbar = false;
                lablePropertyWindow.TransfEvent += LablePropertyWindow_TransfEvent;
                lablePropertyWindow.ShowDialog();
            }
            else
            {
                TransfEvent(newLableModel);
            }
        }

        /// <summary>
        /// Passes on the model returned by the property window, which may be a different instance
        /// from the field.
        /// </summary>
        private void LablePropertyWindow_TransfEvent(NewLableModel newLableModel)
        {
            TransfEvent(newLableModel);
        }

        //切换
        public delegate void TransfDelegate(NewLableModel newLableModel);
        /// <summary>
        /// Raised with CreateType "0" (close), "1" (new), "2" (open file) or "4" (template card) so
        /// the host can switch views.
        /// </summary>
        public event TransfDelegate TransfEvent;

        /// <summary>
        /// Highlights Close the same way as the other menu buttons, then tells the host through
        /// CreateType "0".
        /// </summary>
        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            SetMenuBtn();
            btn_Close.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e1e1e3"));
            tb_Close.Foreground = Brushes.Black;
            if (newLableModel == null)
            {
                newLableModel = new NewLableModel();
            }
            newLableModel.CreateType = "0";
            TransfEvent(newLableModel);
        }

        private void btn_Open_Click(object sender, RoutedEventArgs e)
        {
            SetMenuBtn();
            btn_Open.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e1e1e3"));
            tb_Open.Foreground = Brushes.Black;
            //获得桌面路径　
            string strdir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // Starts in the user's desktop folder and only lists .lbl files. A cancelled dialog
            // raises nothing.
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = strdir;
            openFileDialog.Filter = "RenviRo文件|*.lbl";
            bool? result = openFileDialog.ShowDialog();
            if (result == true)
            {
                string filePath = openFileDialog.FileName;
                if (newLableModel == null)
                {
                    newLableModel = new NewLableModel();
                }
                newLableModel.CreateType = "2";
                newLableModel.FilePath = filePath;

                TransfEvent(newLableModel);
            }
        }

        /// <summary>
        /// Resets every button in the menu grid to a transparent background with white text, before
        /// the clicked one is highlighted again.
        /// </summary>
        private void SetMenuBtn()
        {
            foreach (var ele in grid_Menu.Children)
            {
                if (ele is Button)
                {
                    Button btn = ele as Button;
                    if (btn != null)
                    {
                        btn.Background = Brushes.Transparent;
                        TextBlock tb = btn.Content as TextBlock;
                        if (tb != null)
                        {
                            tb.Foreground = Brushes.White;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only changes the highlight; creating the label happens through btn_CreateLable_Click.
        /// </summary>
        private void btn_New_Click(object sender, RoutedEventArgs e)
        {
            SetMenuBtn();
            btn_New.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e1e1e3"));
            tb_New.Foreground = Brushes.Black;
        }
        #endregion

        #region 网络标签
        /// <summary>
        /// Builds preview cards for cloud templates in the same layout as the local cards. Tag
        /// holds MaterialUrl, and the thumbnail is downloaded from MaterialThumbUrl.
        /// </summary>
        private void LoadWebLabelDemo(List<WebLableTemplateModel> list)
        {
            WaitingBox.Show(() =>
            {
                if (list != null && list.Count > 0)
                {
                    foreach (var lableModel in list)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            Button btn = new Button()
                            {
                                HorizontalAlignment = HorizontalAlignment.Left,
                                VerticalAlignment = VerticalAlignment.Top,
                                Margin = new Thickness(4, 8, 0, 0),
                                Width = 296,
                                Height = 120,
                                Tag = lableModel.MaterialUrl,
                                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e6e5eb")),
                            };
                            btn.Style = (Style)FindResource("TemplateButtonStyle");
                            btn.Click += btn_LabelDemo_Click;
                            wp_demo.Children.Add(btn);

                            StackPanel sp = new StackPanel()
                            {
                                Width = 296,
                                Height = 120,
                            };

                            Image img = new Image()
                            {
                                Margin = new Thickness(0, 10, 0, 0),
                                Height = 85,
                                Width = 296,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                Stretch = Stretch.Uniform
                            };
                            // Only http and https thumbnails are downloaded; any other scheme
                            // leaves the image empty. A malformed URL or a failed download throws,
                            // is caught below, and also leaves it empty.
                            System.Windows.Media.ImageSource imgSource = null;
                            try
                            {
                                Uri uriSource = new Uri(lableModel.MaterialThumbUrl);
                                if ("http".Equals(uriSource.Scheme, StringComparison.CurrentCultureIgnoreCase) ||
                                    "https".Equals(uriSource.Scheme, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // DownloadData blocks until the whole thumbnail arrives, and
                                    // it runs inside Dispatcher.Invoke, so each download holds the
                                    // UI thread for its duration.
                                    using (System.Net.WebClient wc = new System.Net.WebClient())
                                    {
                                        byte[] allBytes = wc.DownloadData(uriSource);
                                        imgSource = ImageHelper.BytesToImageSource(allBytes);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                imgSource = null;
                            }
                            img.Source = imgSource;
                            GC.Collect();
                            sp.Children.Add(img);

                            TextBlock tb = new TextBlock()
                            {
                                Margin = new Thickness(0, 0, 0, 0),
                                Text = lableModel.MaterialName,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                FontSize = 18
                            };
                            sp.Children.Add(tb);
                            // Unlike the local cards, the panel is attached as the button content
                            // only after its image and name are added.
                            btn.Content = sp;
                        });
                    }
                }
                Thread.Sleep(500);
            }, "正在加载，请稍后...");
        }
        #endregion

    }
}

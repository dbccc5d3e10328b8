/*
 * Picks an icon from a two-level folder library under the program folder and sets its position, in
 * a modal dialog used for new or existing icon elements. Choosing a first-level folder lists its
 * subfolders, and choosing a subfolder lists its .png files as full paths. OK writes the chosen
 * image, both folder names and the position into the model, then raises TransfEvent.
 */
using QUINModel;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace RenviRo
{
    /// <summary>
    /// 图标：从程序目录下的图标库 Icon\大类\小类\*.png 中选择
    /// </summary>
    public partial class InsertIconWindow : Window
    {
        // 委托
        public delegate void TransfDelegate(InsertIconModel insertIconModel);
        // 定义一个事件
        public event TransfDelegate TransfEvent;
        private InsertIconModel insertIconModel;
        // 图标库目录
        private static readonly string IconPath = AppDomain.CurrentDomain.BaseDirectory + "Icon";

        public InsertIconWindow() : this(new InsertIconModel())
        {
            uc_Position.IsEnabled = false;   //新建时位置由主窗体决定
        }

        public InsertIconWindow(InsertIconModel _insertIconModel)
        {
            InitializeComponent();
            insertIconModel = _insertIconModel;
            if (Directory.Exists(IconPath))
            {
                // Only folder names are listed; the handlers rebuild full paths from IconPath.
                cb_ClassA.ItemsSource = Directory.GetDirectories(IconPath).Select(Path.GetFileName).ToList();
            }
            // 重新编辑时选中原来的类别
            cb_ClassA.SelectedItem = insertIconModel.ClassA;
            cb_ClassB.SelectedItem = insertIconModel.ClassB;
            if (cb_ClassA.SelectedIndex < 0)
            {
                cb_ClassA.SelectedIndex = 0;
            }
            uc_Position.SetValue(insertIconModel.Hlength, insertIconModel.Vlength, insertIconModel.Wlength, insertIconModel.Elength, insertIconModel.Rotate);
        }

        //去掉窗体对话框左上角的logo
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }

        private void cb_ClassA_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cb_ClassB.ItemsSource = Directory.GetDirectories(Path.Combine(IconPath, cb_ClassA.SelectedItem.ToString())).Select(Path.GetFileName).ToList();
            // Selecting the first subfolder raises the ClassB handler, so the icon list updates at
            // once.
            cb_ClassB.SelectedIndex = 0;
        }

        private void cb_ClassB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lb_Icon.ItemsSource = cb_ClassB.SelectedItem == null ? null
                : Directory.GetFiles(Path.Combine(IconPath, cb_ClassA.SelectedItem.ToString(), cb_ClassB.SelectedItem.ToString()), "*.png");
        }

        private void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            // 重新编辑时可以不换图标
            if (lb_Icon.SelectedItem == null && !insertIconModel.isAgin)
            {
                MessageBox.Show("请选择图标");
                return;
            }
            if (!uc_Position.GetValue(out double h, out double v, out double w, out double el, out double rotate))
            {
                return;
            }
            // When re-editing without a new pick, the old image and classes are kept and only the
            // position changes.
            if (lb_Icon.SelectedItem != null)
            {
                // List items are full file paths from Directory.GetFiles, so they form an absolute
                // file Uri.
                insertIconModel.ImageBase = new Image { Source = new BitmapImage(new Uri(lb_Icon.SelectedItem.ToString())) };
                insertIconModel.ClassA = cb_ClassA.SelectedItem.ToString();
                insertIconModel.ClassB = cb_ClassB.SelectedItem.ToString();
            }
            insertIconModel.Hlength = h;
            insertIconModel.Vlength = v;
            insertIconModel.Wlength = w;
            insertIconModel.Elength = el;
            insertIconModel.Rotate = rotate;
            TransfEvent(insertIconModel);
            this.Close();
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

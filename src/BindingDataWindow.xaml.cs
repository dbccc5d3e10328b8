/*
 * Lets the user tick imported data columns and pick an output type. On OK it returns the ticked
 * column names as one comma-joined string, together with the column-name flag and the chosen type,
 * through TransfEvent.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RenviRo
{
    /// <summary>
    /// BindingDataWindow.xaml 的交互逻辑：选择导入数据的列生成文本/一维码/二维码
    /// </summary>
    public partial class BindingDataWindow : Window
    {
        // 委托
        public delegate void TransfDelegate(string colNames, bool isText, string type);

        // 定义一个事件
        public event TransfDelegate TransfEvent;

        /// <summary>
        /// colNames 为逗号连接的全部列名，isText 为是否添加列名
        /// </summary>
        public BindingDataWindow(string colNames, bool isText)
        {
            InitializeComponent();
            // Each comma-separated name becomes one check box, so an empty colNames still yields a
            // single box with empty text.
            foreach (string colName in colNames.Split(','))
            {
                sp_Columns.Children.Add(new CheckBox() { Content = colName, Margin = new Thickness(0, 3, 0, 3) });
            }
            cb_ColName.IsChecked = isText;
        }

        //去掉窗体对话框左上角的logo
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }

        private void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            // Names are joined in panel order, which is the order of the original list. If none is
            // ticked the result is empty and the dialog stays open.
            string colNames = string.Join(",", sp_Columns.Children.OfType<CheckBox>().Where(c => c.IsChecked == true).Select(c => c.Content.ToString()));
            if (colNames == "")
            {
                MessageBox.Show("请选择要绑定的列！");
                return;
            }
            TransfEvent(colNames, cb_ColName.IsChecked == true, cb_Type.SelectedItem.ToString());
            this.Close();
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

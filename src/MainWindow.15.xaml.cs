using System;
using System.IO;
using System.Windows;

namespace RenviRo
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 写入标签文件(.lbl): 内容为 StringAndBinaryHelper.Encoded 的结果(Base64), 按字节写入
        /// </summary>
        private void SaveFile(string encoded, string path)
        {
            File.WriteAllBytes(path, Convert.FromBase64String(encoded));
        }

        /// <summary>
        /// 导入数据行切换按钮: 第一行不能上一条, 最后一行不能下一条
        /// </summary>
        private void SetRowBtnEnabled(int selectIndex)
        {
            btn_PreRow.IsEnabled = selectIndex > 0;
            btn_NextRow.IsEnabled = selectIndex < dataGrid1.Items.Count - 1;
        }

        //上一条
        private void btn_PreRow_Click(object sender, RoutedEventArgs e)
        {
            dataGrid1.SelectedIndex--;
            dataGrid1.ScrollIntoView(dataGrid1.SelectedItem);
        }

        //下一条
        private void btn_NextRow_Click(object sender, RoutedEventArgs e)
        {
            dataGrid1.SelectedIndex++;
            dataGrid1.ScrollIntoView(dataGrid1.SelectedItem);
        }
    }
}

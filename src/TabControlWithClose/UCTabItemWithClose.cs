/*
 * A TabItem whose header shows its title text followed by a × close button, with the header
 * visuals built in code as a DataTemplate. Clicking the button climbs the visual tree to the
 * owning tab and calls CloseTab. CloseTab reads the shared Global.isEdit flag, may ask whether to
 * save, raises TransfEvent with the answer and removes the tab from its TabControl. The flag is
 * read again after the event, so an edited tab only closes if a handler has cleared it.
 */
using RenviRo;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TabControlWithClose
{
    /// <summary>
    /// 带关闭按钮的选项卡（Header 为标题文字）
    /// </summary>
    public class UCTabItemWithClose : TabItem
    {
        // 委托
        public delegate void TransfDelegate(bool isSave);

        // 定义一个事件
        public event TransfDelegate TransfEvent;

        public UCTabItemWithClose()
        {
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
            // A Binding with no path binds to the DataContext, which in a header template is the
            // Header value, so the title text follows Header.
            text.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding());
            text.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            panel.AppendChild(text);
            FrameworkElementFactory button = new FrameworkElementFactory(typeof(Button));
            button.SetValue(Button.ContentProperty, "×");
            button.SetValue(Button.MarginProperty, new Thickness(6, 0, 0, 0));
            button.SetValue(Button.PaddingProperty, new Thickness(3, 0, 3, 0));
            button.SetValue(Button.ToolTipProperty, "关闭");
            // The handler is attached through the template factory and is shared by every
            // instance, so it is static and finds its own tab from the sender.
            button.AddHandler(Button.ClickEvent, new RoutedEventHandler(btn_Close_Click));
            panel.AppendChild(button);
            HeaderTemplate = new DataTemplate { VisualTree = panel };
        }

        // 模板中的关闭按钮：向上找到所在的选项卡
        private static void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            DependencyObject item = (DependencyObject)sender;
            // Walks up from the button through the header visuals until it reaches the containing
            // tab item.
            while (!(item is UCTabItemWithClose))
            {
                item = VisualTreeHelper.GetParent(item);
            }
            ((UCTabItemWithClose)item).CloseTab();
        }

        /// <summary>
        /// 已修改时询问保存（是：保存，否：不保存，取消：不关闭），然后从 TabControl 中移除
        /// </summary>
        private void CloseTab()
        {
            // The TabControl that holds this item; it is needed both to select the tab and to
            // remove it.
            TabControl tabControl = (TabControl)ItemsControl.ItemsControlFromItemContainer(this);
            if (Global.isEdit == true)
            {
                // 事件处理保存的是选中的选项卡
                tabControl.SelectedItem = this;
                // Yes raises the event with true and No with false; Cancel leaves the tab and the
                // edit state as they are.
                MessageBoxResult messageBoxResult = MessageBox.Show("是否对文件进行保存？", "提示", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (messageBoxResult == MessageBoxResult.Cancel)
                {
                    return;
                }
                TransfEvent?.Invoke(messageBoxResult == MessageBoxResult.Yes);
                // 保存对话框被取消(未保存)时不关闭
                if (Global.isEdit == true)
                {
                    return;
                }
            }
            else
            {
                // 未修改: 不保存, 清除导入数据和撤销记录
                TransfEvent?.Invoke(false);
            }
            // Reached when nothing was edited, or when a handler cleared the edit flag during the
            // event.
            tabControl.Items.Remove(this);
        }
    }
}

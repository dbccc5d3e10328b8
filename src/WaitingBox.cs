/*
 * Runs an action on a worker thread while a borderless modal window shows a message. The window
 * closes itself when the action ends, and any exception from the action is logged afterwards.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace RenviRo
{
    /// <summary>
    /// 后台线程执行操作,期间显示模态的"请稍候"小窗(无标题栏,不能中途关掉;操作里的界面改动要经 Dispatcher)
    /// </summary>
    public static class WaitingBox
    {
        public static void Show(Action work, string text)
        {
            Window box = new Window
            {
                Content = new TextBlock { Text = text, Margin = new Thickness(30, 20, 30, 20) },
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStyle = WindowStyle.None,
                BorderThickness = new Thickness(1),
                BorderBrush = System.Windows.Media.Brushes.Gray,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = false,
                Topmost = true
            };
            Task task = null;
            box.Loaded += (s, e) =>
            {
                // Starting the work in Loaded means the box is already on screen when the work
                // begins.
                task = Task.Run(work);
                // The continuation runs off the UI thread, so closing goes through the Dispatcher.
                // The task is complete by then, so the Closing handler allows it.
                task.ContinueWith(t => box.Dispatcher.Invoke(box.Close));
            };
            // 操作结束前不能关闭(Alt+F4)
            box.Closing += (s, e) => e.Cancel = task != null && !task.IsCompleted;
            box.ShowDialog();
            // 操作中的异常记入日志
            try
            {
                // ShowDialog has returned, so the task is done. GetResult rethrows its exception
                // unwrapped, not as an AggregateException.
                task.GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                ExceptionClass.WriteException(ExceptionClass.GetExceptionMsg(ex, "数据异常\r\n"));
            }
        }
    }
}

/*
 * Shows a standard message box that closes itself after a timeout. A one-shot timer fires on a
 * thread-pool thread while MessageBox.Show blocks, finds the dialog by its class name and caption,
 * and sends WM_CLOSE to it. Leaving the using block disposes the timer once the box has closed.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace RenviRo
{
    /// <summary>
    /// 到时自动关闭的提示框
    /// </summary>
    public static class AutoClosedMsgBox
    {
        private const uint WM_CLOSE = 0x0010;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string caption);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        public static void Show(string text, string caption, int timeout)
        {
            // 到时按标题找到提示框(对话框类名 #32770)并关闭
            using (new Timer(o =>
            {
                IntPtr hwnd = FindWindow("#32770", caption);
                if (hwnd != IntPtr.Zero)
                {
                    SendMessage(hwnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                }
            }, null, timeout, Timeout.Infinite))
            {
                MessageBox.Show(text, caption);
            }
        }
    }
}

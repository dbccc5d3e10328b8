/*
 * Dialog for a time-stamp label: the user enters a date-time, picks 12- or 24-hour mode and
 * chooses one of the FormatList patterns, each shown as a preview of that date. RefreshList
 * rebuilds the previews whenever the date or the mode changes, and GetFormat turns a list index
 * into the pattern actually used. On confirm, the date, index, effective pattern, mode, preview
 * text and position are written into the passed TimeStampModel, which is sent through TransfEvent
 * before the window closes.
 */
using QUINModel;
using System;
using System.Linq;
using System.Windows;

namespace RenviRo
{
    /// <summary>
    /// 时间戳：选择日期时间和显示格式
    /// </summary>
    public partial class TimeStampWindow : Window
    {
        // 委托
        public delegate void TransfDelegate(TimeStampModel timeStampModel);
        // 定义一个事件
        public event TransfDelegate TransfEvent;
        private TimeStampModel timeStampModel;

        /// <summary>
        /// The date formats. The chosen index goes into the control name ("rtb_date_..._index") and
        /// is saved with the label, so entries may be appended but never reordered.
        /// </summary>
        public static readonly string[] FormatList =
        {
            "yyyy-MM-dd", "yyyy/MM/dd", "yyyy年MM月dd日", "yyyy-MM-dd HH:mm", "yyyy-MM-dd HH:mm:ss",
            "yyyy年MM月dd日 HH时mm分", "MM-dd", "MM月dd日", "HH:mm", "HH:mm:ss", "yyyyMMdd"
        };

        /// <summary>
        /// A new time stamp starts at the current time in 24-hour mode; its position is set by the
        /// main window, so the position control is disabled.
        /// </summary>
        public TimeStampWindow() : this(new TimeStampModel { DtDateTime = DateTime.Now, TimeStampFormat = "24" })
        {
            uc_Position.IsEnabled = false;   //新建时位置由主窗体决定
        }

        public TimeStampWindow(TimeStampModel _timeStampModel)
        {
            InitializeComponent();
            timeStampModel = _timeStampModel;
            // 打开的标签文件不带时制,从时间戳格式(12 小时制以 " tt" 结尾)判断
            rb_12.IsChecked = timeStampModel.TimeStampFormat == "12" || (timeStampModel.TimeStamp ?? "").EndsWith(" tt");
            txt_DateTime.Text = timeStampModel.DtDateTime.ToString("yyyy-MM-dd HH:mm:ss");
            // A saved index past the end of FormatList is clamped to its last entry.
            lb_Format.SelectedIndex = Math.Min(timeStampModel.SelectIndex, FormatList.Length - 1);
            // 打开时的预览，确定时与新预览比较判断内容是否改变
            timeStampModel.StrOldPreview = lb_Format.SelectedItem as string;
            uc_Position.ShowSize = false;
            uc_Position.SetValue(timeStampModel.Hlength, timeStampModel.Vlength, 0, 0, timeStampModel.Rotate);
        }

        //去掉窗体对话框左上角的logo
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }

        /// <summary>
        /// The format as used: in 12-hour mode HH becomes hh with the AM/PM mark appended.
        /// </summary>
        private string GetFormat(int index)
        {
            string format = FormatList[index];
            if (rb_12.IsChecked == true && format.Contains("HH"))
            {
                // Example: index 4, "yyyy-MM-dd HH:mm:ss", becomes "yyyy-MM-dd hh:mm:ss tt";
                // patterns without HH, such as "MM-dd", are returned unchanged.
                format = format.Replace("HH", "hh") + " tt";
            }
            return format;
        }

        // 日期或时制改变时刷新各格式的预览
        private void RefreshList(object sender, RoutedEventArgs e)
        {
            // This handler can fire during InitializeComponent, before lb_Format is assigned; text
            // that does not parse as a date leaves the old previews in place.
            if (lb_Format == null || !DateTime.TryParse(txt_DateTime.Text, out DateTime dt))
            {
                return;
            }
            // Replacing ItemsSource drops the selection, so the old index is kept and restored,
            // and no selection falls back to the first format.
            int index = Math.Max(lb_Format.SelectedIndex, 0);
            lb_Format.ItemsSource = Enumerable.Range(0, FormatList.Length).Select(i => dt.ToString(GetFormat(i))).ToList();
            lb_Format.SelectedIndex = index;
        }

        private void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            //Ctrl+单击可取消选中,此时取第一种格式
            if (lb_Format.SelectedIndex < 0)
            {
                lb_Format.SelectedIndex = 0;
            }
            if (!DateTime.TryParse(txt_DateTime.Text, out DateTime dt))
            {
                MessageBox.Show("日期时间格式不正确");
                return;
            }
            if (!uc_Position.GetValue(out double h, out double v, out double w, out double el, out double rotate))
            {
                return;
            }
            timeStampModel.DtDateTime = dt;
            timeStampModel.SelectIndex = lb_Format.SelectedIndex;
            // TimeStamp keeps the pattern as actually used, including the 12-hour change, and
            // StrPreview holds the date formatted with that pattern.
            timeStampModel.TimeStamp = GetFormat(lb_Format.SelectedIndex);
            timeStampModel.TimeStampFormat = rb_12.IsChecked == true ? "12" : "24";
            timeStampModel.StrPreview = dt.ToString(timeStampModel.TimeStamp);
            timeStampModel.Hlength = h;
            timeStampModel.Vlength = v;
            timeStampModel.Rotate = rotate;
            TransfEvent(timeStampModel);
            this.Close();
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

/*
 * Dialog that edits a label's size and print settings. The constructor that takes a model fills
 * the density and speed lists, which depend on whether the selected printer name equals one model
 * string, and keeps the passed model. Editing width or height resizes a preview grid to fit a
 * fixed 300 by 180 area with the label's aspect ratio kept. On submit the values are written both
 * to the label model and to Global.printerInfoModel, and the model is passed to subscribers
 * through TransfEvent before the window closes.
 */
using OBMETIAModel;
using QUINModel;
using System;
using System.Collections.Generic;
using System.Windows;

namespace RenviRo
{
    /// <summary>
    /// LablePropertyWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LablePropertyWindow : Window
    {
        public LablePropertyWindow()
        {
            InitializeComponent();
        }
        // 委托
        public delegate void TransfDelegate(NewLableModel newLableModel);

        // 定义一个事件
        public event TransfDelegate TransfEvent;
        /// <summary>
        /// Label being edited; submit creates a new one if none was passed in, and the same
        /// instance is then handed to TransfEvent.
        /// </summary>
        private NewLableModel newLableModel;
        // 指示画布大小 长宽比
        private const double canvasW = 300;
        private const double canvasH = 180;

        /// <summary>
        /// Unlike the parameterless constructor, this one fills the density and speed lists and
        /// shows the selected printer name.
        /// </summary>
        public LablePropertyWindow(NewLableModel _newLableModel)
        {
            InitializeComponent();

            // 设置打印浓度
            this.SetPrintDensity();
            // 设置打印速度
            this.SetPrintSpeed();

            this.newLableModel = _newLableModel;
            this.tb_PrinterName.Text = Global.printerInfoModel.checkPrinterName;
        }

        //去掉窗体对话框左上角的logo
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }

        /// <summary>
        /// Both size boxes must hold a value; if both are empty the message names width and height
        /// together ("宽度高度").
        /// </summary>
        private void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            if (db_Width.Value == null || db_Height.Value == null)
            {
                String type = "";
                if (db_Width.Value == null)
                {
                    type += "宽度";
                }
                if (db_Height.Value == null)
                {
                    type += "高度";
                }
                MessageBox.Show("标签" + type + "设置错误！");
                return;
            }
            if (newLableModel == null)
            {
                newLableModel = new NewLableModel();

            }
            newLableModel.SupportHeatSensitive = true;
            newLableModel.LableWidth = (double)db_Width.Value;
            newLableModel.LableHeigth = (double)db_Height.Value;
            // The model stores the chosen item text, while the global printer settings below store
            // the list positions.
            newLableModel.PrintDirection = this.com_PrintDirection.SelectedValue.ToString();
            newLableModel.PrintDensity = this.com_PrintDensity.SelectedValue.ToString();
            newLableModel.PrintSpeed = this.com_PrintSpeed.SelectedValue.ToString();
            newLableModel.PaperSpacing = this.com_PaperSpacing.SelectedValue.ToString();

            // Position 0 in the density and speed lists is "随打印机" (follow the printer), which is
            // also what those lists start with.
            Global.printerInfoModel.PrintDirection = com_PrintDirection.SelectedIndex;
            Global.printerInfoModel.PrintDensity = com_PrintDensity.SelectedIndex;
            Global.printerInfoModel.PrintSpeed = com_PrintSpeed.SelectedIndex;
            Global.printerInfoModel.PaperSpacing = com_PaperSpacing.SelectedIndex;
            Global.printerInfoModel.PaperWidth = (double)db_Width.Value;
            Global.printerInfoModel.PaperHeight = (double)db_Height.Value;
            //触发事件
            TransfEvent(newLableModel);
            this.Close();
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            this.Close();
        }

        // 设置打印浓度
        private void SetPrintDensity()
        {
            // Printers named "QY-M210" get three density choices; every other printer gets
            // follow-printer plus levels 1 to 15.
            List<String> lst = null;
            if ("QY-M210".Equals(Global.printerInfoModel.checkPrinterName))
            {
                lst = new List<String>() { "随打印机", "正常", "淡" };
            }
            else
            {
                lst = new List<string>() { "随打印机", "1（最淡）", "2", "3", "4（较淡）", "5", "6（正常）", "7", "8", "9", "10（较浓）", "11", "12", "13", "14", "15（最浓）" };
            }

            this.com_PrintDensity.ItemsSource = lst;
            com_PrintDensity.SelectedIndex = 0;
        }

        // 设置打印速度
        private void SetPrintSpeed()
        {
            // Printers named "QY-M210" get speeds 0 to 8; every other printer gets 1 to 5, each
            // after the follow-printer entry.
            List<String> lst=null;
            if ("QY-M210".Equals(Global.printerInfoModel.checkPrinterName))
            {
                lst = new List<string>() { "随打印机", "0", "1", "2", "3", "4", "5", "6", "7", "8" };
            }
            else
            {
                lst = new List<String>() { "随打印机", "1", "2", "3", "4", "5" };
            }

            this.com_PrintSpeed.ItemsSource = lst;
            com_PrintSpeed.SelectedIndex = 0;

        }

        /// <summary>
        /// Value-changed handlers can run while the XAML is still loading, before the named
        /// controls are set, so each handler and SetPreviewSize check for null first.
        /// </summary>
        private void db_Width_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            if (this.db_Width != null)
            {
                this.SetPreviewSize();
            }
        }

        private void db_Height_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            if (this.db_Height != null)
            {
                this.SetPreviewSize();
            }
        }

        // 设置预览图大小
        private void SetPreviewSize()
        {
            if (this.db_Width != null && this.db_Height != null)
            {
                if (db_Width.Value == null || db_Height.Value == null)
                {

                    return;
                }

                double wVal = (double)db_Width.Value;
                double hVal = (double)db_Height.Value;
                // The smaller of the two scale factors is used so the preview fits both bounds.
                // For example, a 100 by 50 label gives 3 across and 3.6 down, so the scale is 3
                // and the preview is 300 by 150.
                double xScale = canvasW / wVal;
                double yScale = canvasH / hVal;
                double scale = 1;
                if (xScale > yScale)
                {
                    scale = yScale;
                }
                else
                {
                    scale = xScale;
                }
                if (this.grid_preview != null)
                {
                    grid_preview.Width = wVal * scale;
                    grid_preview.Height = hVal * scale;
                }

            }
        }

    }
}

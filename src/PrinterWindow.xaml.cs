/*
 * Runs a WPF dialog in which the user edits label-printer settings and hands them back in a
 * PrinterModel. The parameterless constructor starts from defaults, while the other takes the
 * caller's model and restores its values into the controls through SetBackFill. Submit and Print
 * both copy the controls into that same model object: Submit raises TransfEvent and leaves the
 * window open on its first tab, and Print raises TransfEventPrint and closes. The sliders write
 * brightness and contrast into text boxes through sliderDic, so setSliderDic has to run before any
 * slider value is set from code.
 */
using QUINModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace RenviRo
{
    /// <summary>
    /// Interaction logic for PrinterWindow.xaml
    /// </summary>
    public partial class PrinterWindow : Window
    {
        /// <summary>
        /// Shared settings object that every handler reads or writes. SetLableWidth and SetBackFill
        /// dereference it, so it must be set before they run.
        /// </summary>
        PrinterModel printerModel = null;
        /// <summary>
        /// Null until setSliderDic runs. The slider handlers skip while it is null, which covers
        /// any slider event raised during InitializeComponent.
        /// </summary>
        Dictionary<int, int> sliderDic = null;
        /// <summary>
        /// Raised by Submit with the filled model while the window stays open. It is invoked
        /// without a null check, so a handler must be attached before the button can be clicked.
        /// </summary>
        public delegate void TransfDelegate(PrinterModel printerModel);
        public event TransfDelegate TransfEvent;
        /// <summary>
        /// Raised by Print with the filled model just before the window closes. Like TransfEvent,
        /// it needs a subscriber.
        /// </summary>
        public delegate void TransfDelegatePrint(PrinterModel printerModel);
        public event TransfDelegatePrint TransfEventPrint;
        public PrinterWindow()
        {
            InitializeComponent();
            this.tab_More.Visibility = Visibility.Hidden;
            setSliderDic();
            SetPrinterOutput();
            // rb_CheckAll's Checked handler has already made printerModel while the XAML loaded.
            // With no saved width the first width is selected.
            SetLableWidth();
            cb_pageSize.SelectedIndex = 0;
        }
        public PrinterWindow(PrinterModel _printerModel)
        {
            InitializeComponent();
            this.tab_More.Visibility = Visibility.Collapsed;
            // Keeps the caller's reference, so Submit and Print write straight into the caller's
            // object.
            printerModel = _printerModel;
            setSliderDic();
            SetPrinterOutput();
            // Runs after setSliderDic so that the slider values it sets also fill tb_light and
            // tb_contrast.
            SetBackFill();
        }
        protected override void OnSourceInitialized(EventArgs e)
        {
            // Runs once the window's native handle exists.
            IconHelper.RemoveIcon(this);
        }
        private void SetPrinterOutput()
        {
            // The first entry is the default that SetPrinterOutput selects.
            List<String> outputList = new List<String> { "标准", "高速", "高分辨率" };
            cb_Output.ItemsSource = outputList;
            if (cb_Output.Items.Count > 0)
            {
                cb_Output.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Needs a selection in both combo boxes, because SelectedValue.ToString() is called
        /// without a null check.
        /// </summary>
        private void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            if (printerModel == null)
            {
                printerModel = new PrinterModel();
            }
            printerModel.PrinterName = tb_PrintName.Text;
            printerModel.OutputType = cb_Output.SelectedValue.ToString();
            printerModel.CopyNumber = num_CopyNum.Value;
            printerModel.PageSize = cb_pageSize.SelectedValue.ToString();
            printerModel.LableLength = (double)num_labelLength.Value;
            printerModel.PageMargins = (int)num_pageMargin.Value;
            printerModel.IsAutoLenth = cb_AutoLength.IsChecked == true ? true : false;
            printerModel.LabelHorizontal = rb_Horizontal.IsChecked == true ? true : false;
            // These hold the slider-mapped text, e.g. "-10", which SetBackFill turns back into
            // position -10 / 10 + 2 = 1.
            printerModel.ImageLight = tb_light.Text;
            printerModel.ImageTrans = tb_contrast.Text;
            // The first checked radio button decides the range, e.g. begin 3 and end 7 gives
            // "3_7". If none is checked, the earlier PrinterRange is kept.
            if (rb_Scope.IsChecked.Value)
            {
                printerModel.PrinterRange = txt_begin.Text + "_" + txt_end.Text;
            }
            else if (rb_CheckAll.IsChecked.Value)
            {
                printerModel.PrinterRange = "all";
            }
            else if (rb_Current.IsChecked.Value)
            {
                printerModel.PrinterRange = "current";
            }
            TransfEvent(printerModel);

            // Returns to the basic tab the same way btn_MoreCancel_Click does, so the window can
            // be used again after a submit.
            tab_More.Visibility = Visibility.Collapsed;
            tab_Printer.SelectedIndex = 0;
            btn_More.Visibility = Visibility.Visible;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Copies the controls exactly as btn_submit_Click does, so both events carry the same
        /// settings; a field added to one should be added to the other.
        /// </summary>
        private void btn_print_Click(object sender, RoutedEventArgs e)
        {
            if (printerModel == null)
            {
                printerModel = new PrinterModel();
            }
            printerModel.PrinterName = tb_PrintName.Text;
            printerModel.OutputType = cb_Output.SelectedValue.ToString();
            printerModel.CopyNumber = num_CopyNum.Value;
            printerModel.PageSize = cb_pageSize.SelectedValue.ToString();
            printerModel.LableLength = (double)num_labelLength.Value;
            printerModel.PageMargins = (int)num_pageMargin.Value;
            printerModel.IsAutoLenth = cb_AutoLength.IsChecked == true ? true : false;
            printerModel.LabelHorizontal = rb_Horizontal.IsChecked == true ? true : false;
            printerModel.ImageLight = tb_light.Text;
            printerModel.ImageTrans = tb_contrast.Text;
            if (rb_Scope.IsChecked.Value)
            {
                printerModel.PrinterRange = txt_begin.Text + "_" + txt_end.Text;
            }
            else if (rb_CheckAll.IsChecked.Value)
            {
                printerModel.PrinterRange = "all";
            }
            else if (rb_Current.IsChecked.Value)
            {
                printerModel.PrinterRange = "current";
            }
            // Raised before Close so that subscribers get the model while the window still exists.
            TransfEventPrint(printerModel);
            this.Close();
        }
        /// <summary>
        /// Restores the caller's saved settings into the controls. SetLableWidth fills the width
        /// list that the saved PageSize is selected from.
        /// </summary>
        private void SetBackFill()
        {
            tb_PrintName.Text = printerModel.PrinterName;
            // Set before the width is selected, so the selection handler can shorten it to the
            // width alone.
            lbl_lableWidth.Content = printerModel.PageSize;
            SetLableWidth();
            cb_Output.SelectedValue = printerModel.OutputType;
            num_CopyNum.Value = printerModel.CopyNumber;
            // Brightness and contrast go back through the sliders, whose positions 0 to 4 stand
            // for -20 to 20 in steps of 10; an unset value gives the middle position, 0.
            slider_Light.Value = Convert.ToInt32(printerModel.ImageLight) / 10 + 2;
            slider_Contrast.Value = Convert.ToInt32(printerModel.ImageTrans) / 10 + 2;
            num_labelLength.Value = printerModel.LableLength;
            if (printerModel.IsAutoLenth)
            {
                cb_AutoLength.IsChecked = true;
                num_labelLength.IsEnabled = false;
            }
            num_pageMargin.Value = printerModel.PageMargins;
            if (printerModel.LabelHorizontal)
            {
                rb_Horizontal.IsChecked = true;
            }
            else
            {
                rb_Vertical.IsChecked = true;
            }
            // Without bulk printing the whole print-range block is hidden, and the range stays at
            // "all", the radio button checked in the XAML.
            if (!printerModel.IsBulkPrint)
            {
                grid_PrintRangeGroup.Visibility = Visibility.Hidden;
                grid_PrintRange.Visibility = Visibility.Hidden;
            }
        }
        private void SetLableWidth()
        {
            // A list position is what cb_pageSize.SelectedIndex refers to, so reordering changes
            // the default width chosen by the parameterless constructor.
            List<String> WidthList = new List<String> { "3.5mm", "6mm", "9mm", "12mm", "18mm", "24mm", "24mm(线缆用)", "18mm(索引用)", "24mm(索引用)" };
            // ItemsSource is set first so that the following SelectedValue can match an entry. A
            // saved PageSize that is not in the list leaves nothing selected.
            cb_pageSize.ItemsSource = WidthList;
            cb_pageSize.SelectedValue = printerModel.PageSize;
        }

        /// <summary>
        /// The label shows the text before the first 'm' plus "mm". For example, "24mm(线缆用)" splits
        /// into "24", "" and "(线缆用)", giving "24mm", while "3.5mm" gives "3.5mm".
        /// </summary>
        private void cb_pageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cb_pageSize.SelectedValue != null)
            {
                string pageSize = cb_pageSize.SelectedValue.ToString();
                if (!String.IsNullOrEmpty(pageSize))
                {
                    if (pageSize.Contains("m"))
                    {
                        var widthList = pageSize.Split('m');
                        lbl_lableWidth.Content = widthList[0] + "mm";
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the manual length box disabled while automatic length is on, matching what
        /// SetBackFill sets for a saved model.
        /// </summary>
        private void cb_AutoLength_Click(object sender, RoutedEventArgs e)
        {
            if (cb_AutoLength.IsChecked == true)
            {
                num_labelLength.IsEnabled = false;
            }
            else
            {
                num_labelLength.IsEnabled = true;
            }
        }
        /// <summary>
        /// 初始化滑动条的字典
        /// </summary>
        private void setSliderDic()
        {
            sliderDic = new Dictionary<int, int>();
            // The keys must cover every position the sliders can reach; a rounded position with no
            // key throws KeyNotFoundException in the ValueChanged handlers.
            sliderDic.Add(0, -20);
            sliderDic.Add(1, -10);
            sliderDic.Add(2, 0);
            sliderDic.Add(3, 10);
            sliderDic.Add(4, 20);
        }
        private void slider_Light_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var sliderV = this.slider_Light.Value;
            if (sliderDic != null)
            {
                // Convert.ToInt32 rounds the double position to the nearest integer, with halves
                // going to the even one: 2.5 gives 2 and 3.5 gives 4.
                int showValue = sliderDic[Convert.ToInt32(sliderV)];
                this.tb_light.Text = showValue.ToString();
            }
        }

        private void slider_Contrast_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var sliderV = this.slider_Contrast.Value;
            if (sliderDic != null)
            {
                int showValue = sliderDic[Convert.ToInt32(sliderV)];
                this.tb_contrast.Text = showValue.ToString();
            }
        }

        private void btn_MoreCancel_Click(object sender, RoutedEventArgs e)
        {
            tab_More.Visibility = Visibility.Collapsed;
            tab_Printer.SelectedIndex = 0;
            btn_More.Visibility = Visibility.Visible;
        }

        private void btn_More_Click(object sender, RoutedEventArgs e)
        {
            // Shows the extra-settings tab and switches to it, hiding the button until Submit or
            // the cancel button restores the first tab.
            tab_More.Visibility = Visibility.Visible;
            tab_Printer.SelectedIndex = 1;
            btn_More.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Can fire while the XAML is still loading, which is why it creates printerModel and
        /// checks for the not-yet-created up-down boxes.
        /// </summary>
        private void rb_CheckAll_Checked(object sender, RoutedEventArgs e)
        {
            if (printerModel == null)
            {
                printerModel = new PrinterModel();
            }
            printerModel.PrinterRange = "all";
            // Locks the range boxes, so edits there cannot change a range that is not used.
            if (this.txt_begin != null && this.txt_end != null)
            {
                this.txt_begin.IsReadOnly = true;
                this.txt_end.IsReadOnly = true;
            }
        }

        private void rb_Current_Checked(object sender, RoutedEventArgs e)
        {
            if (printerModel == null)
            {
                printerModel = new PrinterModel();
            }
            printerModel.PrinterRange = "current";
            if (this.txt_begin != null && this.txt_end != null)
            {
                this.txt_begin.IsReadOnly = true;
                this.txt_end.IsReadOnly = true;
            }
        }

        private void rb_Scope_Checked(object sender, RoutedEventArgs e)
        {
            if (printerModel == null)
            {
                printerModel = new PrinterModel();
            }
            if (rb_Scope.IsChecked.Value)
            {
                this.txt_begin.IsReadOnly = false;
                this.txt_end.IsReadOnly = false;
                // Both ends are capped at the row count, and the end starts at the last row; for
                // example, RowsCount 50 gives an end of 50.
                this.txt_end.Maximum = printerModel.RowsCount;
                this.txt_begin.Maximum = printerModel.RowsCount;
                this.txt_end.Value = printerModel.RowsCount;
            }
        }

        /// <summary>
        /// Keeps begin at or below end by pulling begin down, e.g. begin 8 with end 5 becomes 5.
        /// The re-raised event then finds them equal and stops.
        /// </summary>
        private void txt_begin_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (this.txt_end != null)
            {
                if (this.txt_begin.Value > this.txt_end.Value && (this.txt_begin.Value != null && this.txt_end.Value != null))
                {
                    this.txt_begin.Value = this.txt_end.Value;
                }
            }
        }

        /// <summary>
        /// Raises end to begin when it falls below it, e.g. end 2 with begin 5 becomes 5, so the
        /// range never runs backwards.
        /// </summary>
        private void txt_end_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (this.txt_begin != null)
            {
                if (this.txt_end.Value < this.txt_begin.Value && (this.txt_end.Value != null && this.txt_begin.Value != null))
                {
                    this.txt_end.Value = this.txt_begin.Value;
                }
            }
        }

        /// <summary>
        /// Shared by double and integer up-down boxes: a cleared box gets its previous value back,
        /// so the box never stays empty.
        /// </summary>
        private void DoubleUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var doubleUpDown = sender as Xceed.Wpf.Toolkit.DoubleUpDown;
            if (doubleUpDown != null)
            {
                if (doubleUpDown.Value == null)
                {
                    doubleUpDown.Value = (double)e.OldValue;
                }
            }
            var integerUpDown = sender as Xceed.Wpf.Toolkit.IntegerUpDown;
            if (integerUpDown != null && integerUpDown.Value == null)
            {
                integerUpDown.Value = (int)e.OldValue;
            }
        }
    }
}

/*
 * Asks whether to install an available update and reports the answer through TransfEvent. Forced
 * updates hide the submit and cancel buttons and show only an update-now button. Submit reports
 * true. The Closed handler reports false for any close that submit did not already answer.
 */
using System;
using System.Windows;

namespace RenviRo
{
    /// <summary>
    /// UpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateWindow : Window
    {
        public UpdateWindow()
        {
            InitializeComponent();
        }
        // 委托
        public delegate void TransfDelegate(bool isUpdate);

        // 定义一个事件
        public event TransfDelegate TransfEvent;
        /// <summary>
        /// Set by submit before it closes, so the Closed handler that this close triggers does not
        /// also report false.
        /// </summary>
        private bool isAnswered = false;
        private OBMETIAModel.AppInfoModel appInfoModel = null;

        public UpdateWindow(OBMETIAModel.AppInfoModel _appInfoModel)
        {
            InitializeComponent();
            appInfoModel = _appInfoModel;

            // The IsForce flag from the passed update info decides which of the two button layouts
            // is shown.
            if (appInfoModel.IsForce)
            {
                this.btn_submit.Visibility = Visibility.Collapsed;
                this.btn_cancel.Visibility = Visibility.Collapsed;
                this.btn_UpdateNow.Visibility = Visibility.Visible;
            }
            else
            {
                this.btn_submit.Visibility = Visibility.Visible;
                this.btn_cancel.Visibility = Visibility.Visible;
                this.btn_UpdateNow.Visibility = Visibility.Collapsed;
            }
        }

        //去掉窗体对话框左上角的logo
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }


        private void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            //触发事件
            isAnswered = true;
            TransfEvent(true);
            this.Close();
        }

        /// <summary>
        /// Reports nothing itself; closing the window lets the Closed handler report false.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Runs on every close, whether from a button or from the title bar; it answers false
        /// unless submit has already answered.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (!isAnswered)
            {
                TransfEvent(false);
            }
            this.Close();
        }
    }
}

/*
 * Dialog for sequence data. It shows the model's source text, step and count, falling back to 1
 * and 10 when they are not positive. On confirm it checks both numbers, stores them with the
 * source text, builds DtSource through SequenceTextHelper.Create, marks IsSet and passes the same
 * model to TransfEvent.
 */
using QUINModel;
using RenviRo.Tools;
using System;
using System.Windows;

namespace RenviRo
{
    /// <summary>
    /// 递变数据：由起始文本、递增量、数量生成数据表
    /// </summary>
    public partial class SequenceTextWindow : Window
    {
        // 委托
        public delegate void TransfDelegate(SequenceTextModel sequenceTextModel);
        // 定义一个事件
        public event TransfDelegate TransfEvent;
        private SequenceTextModel sequenceTextModel;

        public SequenceTextWindow(SequenceTextModel _sequenceTextModel)
        {
            InitializeComponent();
            sequenceTextModel = _sequenceTextModel;
            txt_SourceText.Text = sequenceTextModel.SourceText;
            // 第一次设置时默认递增 1、生成 10 条
            txt_SelfGrowth.Text = (sequenceTextModel.SelfGrowth > 0 ? sequenceTextModel.SelfGrowth : 1).ToString();
            txt_SelfGrowthCount.Text = (sequenceTextModel.SelfGrowthCount > 0 ? sequenceTextModel.SelfGrowthCount : 10).ToString();
        }

        //去掉窗体对话框左上角的logo
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }

        private void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            // Both values must parse as whole numbers of at least 1. For example, a step of 0, a
            // count of -3 or a value of 1.5 is rejected before anything is written.
            if (!int.TryParse(txt_SelfGrowth.Text, out int step) || !int.TryParse(txt_SelfGrowthCount.Text, out int count) || step < 1 || count < 1)
            {
                MessageBox.Show("递增量和数量请输入正整数");
                return;
            }
            sequenceTextModel.SourceText = txt_SourceText.Text;
            sequenceTextModel.SelfGrowth = step;
            sequenceTextModel.SelfGrowthCount = count;
            sequenceTextModel.DtSource = SequenceTextHelper.Create(txt_SourceText.Text, step, count, sequenceTextModel.ControlName);
            // IsSet is set only here, after DtSource has been generated.
            sequenceTextModel.IsSet = true;
            TransfEvent(sequenceTextModel);
            this.Close();
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

// Stand-in for the NumericUpDownControl library's NumericBox (not served here): a text box holding a
// whole number (1 at start, never below 1) that the Up/Down keys and the mouse wheel step by one.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NumericUpDownControl
{
    public class NumericBox : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(NumericBox),
            new PropertyMetadata(1, (d, e) => ((NumericBox)d).Text = e.NewValue.ToString(), (d, v) => Math.Max(1, (int)v)));

        public int Value { get { return (int)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }

        public NumericBox()
        {
            Text = "1";
        }

        // 输入的文字转为数值，无法识别时恢复原值
        void Commit()
        {
            int value;
            if (int.TryParse(Text, out value))
            {
                Value = value;
            }
            Text = Value.ToString();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Commit();
                Value += e.Key == Key.Up ? 1 : -1;
                e.Handled = true;
            }
            else if (e.Key == Key.Enter)
            {
                Commit();
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            if (IsKeyboardFocusWithin)
            {
                Commit();
                Value += Math.Sign(e.Delta);
                e.Handled = true;
            }
            base.OnMouseWheel(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            Commit();
            base.OnLostKeyboardFocus(e);
        }
    }
}

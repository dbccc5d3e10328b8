// Stand-in for the Extended WPF Toolkit's IntegerUpDown/DoubleUpDown (not served here): a text box
// whose value steps by Increment with the Up/Down keys or the mouse wheel, stays within
// Minimum/Maximum, may be empty (null) and raises ValueChanged with the old and new value.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : UpDownBase<int> { }

    public class DoubleUpDown : UpDownBase<double> { }

    /// <summary>
    /// Unlike the toolkit's up-down controls, which show spinner buttons beside the text, this stub
    /// is a bare TextBox. It can be stepped only with the Up/Down keys or the mouse wheel.
    /// </summary>
    public abstract class UpDownBase<T> : TextBox where T : struct, IComparable<T>
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T?), typeof(UpDownBase<T>),
            new PropertyMetadata(null, OnValueChanged, Clamp));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(T?), typeof(UpDownBase<T>),
            new PropertyMetadata(null, OnLimitChanged));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(T?), typeof(UpDownBase<T>),
            new PropertyMetadata(null, OnLimitChanged));
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register("Increment", typeof(T?), typeof(UpDownBase<T>),
            new PropertyMetadata(Convert.ChangeType(1, typeof(T))));

        public T? Value { get { return (T?)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
        public T? Minimum { get { return (T?)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }
        public T? Maximum { get { return (T?)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }
        public T? Increment { get { return (T?)GetValue(IncrementProperty); } set { SetValue(IncrementProperty, value); } }

        /// <summary>
        /// ValueChanged is a plain CLR event here, so handlers attached on a parent element never
        /// see it. In the toolkit it is a routed event that bubbles.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<object> ValueChanged;

        static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpDownBase<T> box = (UpDownBase<T>)d;
            box.Text = Convert.ToString(e.NewValue);
            box.ValueChanged?.Invoke(box, new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue));
        }

        // 限制在 Minimum 与 Maximum 之间
        static object Clamp(DependencyObject d, object value)
        {
            UpDownBase<T> box = (UpDownBase<T>)d;
            if (value == null)
            {
                return null;
            }
            if (box.Minimum.HasValue && ((T)value).CompareTo(box.Minimum.Value) < 0)
            {
                return box.Minimum;
            }
            if (box.Maximum.HasValue && ((T)value).CompareTo(box.Maximum.Value) > 0)
            {
                return box.Maximum;
            }
            return value;
        }

        static void OnLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        // 输入的文字转为数值，空为 null，无法识别时恢复原值
        void Commit()
        {
            if (String.IsNullOrWhiteSpace(Text))
            {
                Value = null;
                return;
            }
            try
            {
                Value = (T)Convert.ChangeType(Text, typeof(T));
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
            }
            Text = Convert.ToString(Value);
        }

        void Step(int sign)
        {
            Commit();
            double value = Value.HasValue ? Convert.ToDouble(Value.Value) : 0;
            Value = (T)Convert.ChangeType(value + sign * Convert.ToDouble(Increment ?? default(T)), typeof(T));
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if ((e.Key == Key.Up || e.Key == Key.Down) && !IsReadOnly)
            {
                Step(e.Key == Key.Up ? 1 : -1);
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
            if (IsKeyboardFocusWithin && !IsReadOnly)
            {
                Step(Math.Sign(e.Delta));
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

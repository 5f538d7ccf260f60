// Stand-in for the Xceed WPF toolkit's DecimalUpDown (a small working replacement): a Control whose
// template is one TextBox, built in code. Value and Text stay in step, Value is clamped to
// Minimum/Maximum, the Up/Down keys spin by Increment, empty text gives null.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Empty here, while the toolkit's SpinEventArgs also carries the spin direction, so Spinned
    /// handlers cannot read one from this class.
    /// </summary>
    public class SpinEventArgs : RoutedEventArgs
    {
    }

    public class DecimalUpDown : Control
    {
        private TextBox textBox;
        private bool textUpdating;
        private decimal? value;
        private decimal? minimum;
        private decimal? maximum;
        private string formatString = "";

        public event RoutedPropertyChangedEventHandler<object> ValueChanged;
        public event EventHandler<SpinEventArgs> Spinned;

        public DecimalUpDown()
        {
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(TextBox), "PART_TextBox");
            factory.SetValue(TextBox.TextAlignmentProperty, TextAlignment.Right);
            // The template holds only the TextBox, without the spin buttons of the toolkit's
            // DecimalUpDown, so spinning works only through the Up/Down keys handled in
            // OnPreviewKeyDown.
            Template = new ControlTemplate(typeof(DecimalUpDown)) { VisualTree = factory };
            // フォーカスは中の TextBox が受ける
            IsTabStop = false;
            Text = "";
        }

        /// <summary>
        /// A plain property here rather than the toolkit's dependency property, so it cannot be the
        /// target of a binding or be set from a style.
        /// </summary>
        public decimal? Value
        {
            get { return value; }
            set { ChangeValue(value, true); }
        }
        public decimal? Minimum
        {
            get { return minimum; }
            set { minimum = value; ChangeValue(this.value, true); }
        }
        public decimal? Maximum
        {
            get { return maximum; }
            set { maximum = value; ChangeValue(this.value, true); }
        }
        public decimal? Increment { get; set; } = 1;
        public string FormatString
        {
            get { return formatString; }
            set { formatString = value; ShowText(Format(this.value)); }
        }
        /// <summary>表示中の文字列 (入力中は入力された文字列そのもの)</summary>
        public string Text { get; private set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            textBox = GetTemplateChild("PART_TextBox") as TextBox;
            if (textBox == null)
            {
                return;
            }
            ShowText(Text);
            textBox.TextChanged += TextBox_TextChanged;
            textBox.GotKeyboardFocus += (s, e) => textBox.SelectAll();
            // 入力確定: 表示を値の書式に戻す
            textBox.LostKeyboardFocus += (s, e) => ShowText(Format(this.value));
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this && textBox != null)
            {
                textBox.Focus();
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                decimal step = Increment ?? 0;
                ChangeValue((value ?? 0) + (e.Key == Key.Up ? step : -step), true);
                Spinned?.Invoke(this, new SpinEventArgs());
                e.Handled = true;
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (textUpdating)
            {
                return;
            }
            // 入力中も Value を更新する (表示は書き換えない)
            Text = textBox.Text;
            decimal d;
            if (string.IsNullOrWhiteSpace(Text))
            {
                ChangeValue(null, false);
            }
            else if (decimal.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out d))
            {
                ChangeValue(d, false);
            }
        }

        private void ChangeValue(decimal? newValue, bool updateText)
        {
            if (newValue.HasValue && minimum.HasValue && newValue < minimum)
            {
                newValue = minimum;
            }
            if (newValue.HasValue && maximum.HasValue && newValue > maximum)
            {
                newValue = maximum;
            }
            if (updateText)
            {
                ShowText(Format(newValue));
            }
            if (newValue == value)
            {
                return;
            }
            decimal? oldValue = value;
            value = newValue;
            ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<object>(oldValue, newValue));
        }

        private string Format(decimal? v)
        {
            return v.HasValue ? v.Value.ToString(formatString, CultureInfo.CurrentCulture) : "";
        }

        private void ShowText(string text)
        {
            Text = text;
            if (textBox != null && textBox.Text != text)
            {
                textUpdating = true;
                textBox.Text = text;
                textUpdating = false;
            }
        }
    }
}

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    /// <summary>名前空間を用意するためだけの型 (呼び出し側は使わない)</summary>
    public class PropertyDefinition
    {
    }
}

// Stand-in for MahApps.Metro (not served by NuGet here): the NumericUpDown control, as far as
// View/NumericInputView uses it (mah:NumericUpDown with a bound Value, KeyDown and PreviewMouseWheel).
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A text box for one number. Typed text that reads as a number becomes Value at once, and the
    /// binding passes it on when Enter is pressed or the box loses focus; a Value set from outside
    /// is shown as text.
    /// </summary>
    public class NumericUpDown : TextBox
    {
        private bool valueFromText;

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double?), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged)
            {
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.LostFocus
            });

        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (NumericUpDown)d;
            if (box.valueFromText)
            {
                return;
            }
            var text = ((double?)e.NewValue)?.ToString(CultureInfo.CurrentCulture) ?? "";
            if (box.Text != text)
            {
                box.Text = text;
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double value))
            {
                valueFromText = true;
                Value = value;
                valueFromText = false;
            }
            base.OnTextChanged(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                GetBindingExpression(ValueProperty)?.UpdateSource();
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Text that is no number puts the last Value back.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            var text = Value?.ToString(CultureInfo.CurrentCulture) ?? "";
            if (!double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out _) && Text != text)
            {
                Text = text;
            }
            base.OnLostFocus(e);
        }
    }
}

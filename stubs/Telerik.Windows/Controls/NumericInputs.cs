// Stands in for Telerik UI for WPF: the numeric up-down and the masked numeric input.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace Telerik.Windows.Controls
{
    /// <summary>A range control shown as a text box; the arrow keys step the value by SmallChange.</summary>
    public class RadNumericUpDown : RangeBase
    {
        static RadNumericUpDown()
        {
            MaximumProperty.OverrideMetadata(typeof(RadNumericUpDown), new FrameworkPropertyMetadata(double.MaxValue));
            MinimumProperty.OverrideMetadata(typeof(RadNumericUpDown), new FrameworkPropertyMetadata(double.MinValue));
        }

        /// <summary>
        /// Unlike Telerik's control, which has spin buttons and a nullable Value, this stub shows a
        /// lone text box and keeps the non-nullable double Value it inherits from RangeBase.
        /// </summary>
        public RadNumericUpDown()
        {
            var text = new FrameworkElementFactory(typeof(TextBox));
            text.SetBinding(TextBox.TextProperty, new Binding(nameof(Value))
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
            });
            Template = new ControlTemplate(typeof(RadNumericUpDown)) { VisualTree = text };
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Up) Value += SmallChange;
            else if (e.Key == Key.Down) Value -= SmallChange;
        }
    }

    /// <summary>A text box whose text is kept in step with a nullable numeric Value.</summary>
    public class RadMaskedNumericInput : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double?),
            typeof(RadMaskedNumericInput), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((RadMaskedNumericInput)d).ShowValue()));

        private bool _fromText;

        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        private void ShowValue()
        {
            if (!_fromText)
                Text = Value?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
        }

        /// <summary>
        /// Unlike Telerik's input, this stub applies no mask: any text is accepted, and text that
        /// does not parse as a number sets Value to null.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            _fromText = true;
            Value = double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double v) ? v : null;
            _fromText = false;
        }
    }
}

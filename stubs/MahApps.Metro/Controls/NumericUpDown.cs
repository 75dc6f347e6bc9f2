// Stand-in for MahApps.Metro 1.x (not served by NuGet here): only the members this program calls.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MahApps.Metro.Controls
{
    public delegate void NumericUpDownChangedRoutedEventHandler(object sender, NumericUpDownChangedRoutedEventArgs args);

    /// <summary>Tells which step was taken by the up or down button.</summary>
    public class NumericUpDownChangedRoutedEventArgs : RoutedEventArgs
    {
        public NumericUpDownChangedRoutedEventArgs(RoutedEvent routedEvent, double interval) : base(routedEvent)
        {
            Interval = interval;
        }

        public double Interval { get; set; }
    }

    /// <summary>
    /// A text box for a number with up/down buttons. Typed text that parses becomes Value at once;
    /// the buttons, the arrow keys and the wheel (while focused) step Value by Interval and then
    /// raise ValueIncremented/ValueDecremented.
    /// </summary>
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_NumericUp", Type = typeof(RepeatButton))]
    [TemplatePart(Name = "PART_NumericDown", Type = typeof(RepeatButton))]
    public class NumericUpDown : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double?), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((NumericUpDown)d).ShowValue(), CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(double), typeof(NumericUpDown),
            new PropertyMetadata(double.MinValue, (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(double), typeof(NumericUpDown),
            new PropertyMetadata(double.MaxValue, (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register(
            nameof(Interval), typeof(double), typeof(NumericUpDown), new PropertyMetadata(1d));

        public static readonly DependencyProperty StringFormatProperty = DependencyProperty.Register(
            nameof(StringFormat), typeof(string), typeof(NumericUpDown),
            new PropertyMetadata(string.Empty, (d, e) => ((NumericUpDown)d).ShowValue()));

        public static readonly RoutedEvent ValueIncrementedEvent = EventManager.RegisterRoutedEvent(
            nameof(ValueIncremented), RoutingStrategy.Bubble, typeof(NumericUpDownChangedRoutedEventHandler), typeof(NumericUpDown));

        public static readonly RoutedEvent ValueDecrementedEvent = EventManager.RegisterRoutedEvent(
            nameof(ValueDecremented), RoutingStrategy.Bubble, typeof(NumericUpDownChangedRoutedEventHandler), typeof(NumericUpDown));

        private static readonly ControlTemplate DefaultTemplate = CreateTemplate();
        private static readonly Regex FirstNumber = new Regex(@"[-+]?[\d.,]*\d(?:[eE][-+]?\d+)?");

        private TextBox _textBox;
        private bool _typing;

        public NumericUpDown()
        {
            Template = DefaultTemplate;
        }

        public event NumericUpDownChangedRoutedEventHandler ValueIncremented
        {
            add => AddHandler(ValueIncrementedEvent, value);
            remove => RemoveHandler(ValueIncrementedEvent, value);
        }

        public event NumericUpDownChangedRoutedEventHandler ValueDecremented
        {
            add => AddHandler(ValueDecrementedEvent, value);
            remove => RemoveHandler(ValueDecrementedEvent, value);
        }

        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public double Interval
        {
            get => (double)GetValue(IntervalProperty);
            set => SetValue(IntervalProperty, value);
        }

        /// <summary>Either a composite format ("{0:N1} dB") or a numeric one ("N1").</summary>
        public string StringFormat
        {
            get => (string)GetValue(StringFormatProperty);
            set => SetValue(StringFormatProperty, value);
        }

        public override void OnApplyTemplate()
        {
            if (_textBox != null)
            {
                _textBox.TextChanged -= OnTextChanged;
                _textBox.LostFocus -= OnTextLostFocus;
            }
            base.OnApplyTemplate();
            _textBox = GetTemplateChild("PART_TextBox") as TextBox;
            if (_textBox != null)
            {
                _textBox.TextChanged += OnTextChanged;
                _textBox.LostFocus += OnTextLostFocus;
            }
            if (GetTemplateChild("PART_NumericUp") is ButtonBase up) up.Click += (s, e) => Step(+1);
            if (GetTemplateChild("PART_NumericDown") is ButtonBase down) down.Click += (s, e) => Step(-1);
            ShowValue();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Up) { Step(+1); e.Handled = true; }
            else if (e.Key == Key.Down) { Step(-1); e.Handled = true; }
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            // Left unhandled, so handlers of the bubbling MouseWheel still see the stepped value.
            base.OnPreviewMouseWheel(e);
            if (IsKeyboardFocusWithin && e.Delta != 0) Step(e.Delta > 0 ? +1 : -1);
        }

        private void Step(int direction)
        {
            var interval = Interval;
            Value = (Value ?? 0d) + direction * interval;
            RaiseEvent(new NumericUpDownChangedRoutedEventArgs(direction > 0 ? ValueIncrementedEvent : ValueDecrementedEvent, interval));
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            if (!(baseValue is double value)) return baseValue;
            var control = (NumericUpDown)d;
            return Math.Max(control.Minimum, Math.Min(control.Maximum, value));
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_typing) return;
            var text = _textBox.Text;
            double? parsed = null;
            if (!string.IsNullOrWhiteSpace(text))
            {
                // The whole text, else its first number (so a format's unit text is skipped).
                const NumberStyles styles = NumberStyles.Float | NumberStyles.AllowThousands;
                var match = FirstNumber.Match(text);
                if (!double.TryParse(text, styles, CultureInfo.CurrentCulture, out var number)
                    && !(match.Success && double.TryParse(match.Value, styles, CultureInfo.CurrentCulture, out number)))
                    return;
                parsed = number;
            }
            _typing = true;
            try { Value = parsed; }
            finally { _typing = false; }
        }

        private void OnTextLostFocus(object sender, RoutedEventArgs e) => ShowValue();

        private void ShowValue()
        {
            if (_textBox == null || _typing) return;
            _typing = true;
            try { _textBox.Text = Format(Value); }
            finally { _typing = false; }
        }

        private string Format(double? value)
        {
            if (value == null) return string.Empty;
            var format = StringFormat;
            if (string.IsNullOrEmpty(format)) return value.Value.ToString(CultureInfo.CurrentCulture);
            return format.Contains("{")
                ? string.Format(CultureInfo.CurrentCulture, format, value.Value)
                : value.Value.ToString(format, CultureInfo.CurrentCulture);
        }

        private static ControlTemplate CreateTemplate()
        {
            var dock = new FrameworkElementFactory(typeof(DockPanel));
            var buttons = new FrameworkElementFactory(typeof(StackPanel));
            buttons.SetValue(DockPanel.DockProperty, Dock.Right);
            buttons.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            buttons.AppendChild(CreateButton("PART_NumericUp", "+"));
            buttons.AppendChild(CreateButton("PART_NumericDown", "-"));
            var text = new FrameworkElementFactory(typeof(TextBox), "PART_TextBox");
            text.SetValue(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center);
            text.SetValue(TextBox.HorizontalContentAlignmentProperty, new TemplateBindingExtension(HorizontalContentAlignmentProperty));
            dock.AppendChild(buttons);
            dock.AppendChild(text);
            var template = new ControlTemplate(typeof(NumericUpDown)) { VisualTree = dock };
            template.Seal();
            return template;
        }

        private static FrameworkElementFactory CreateButton(string name, string caption)
        {
            var button = new FrameworkElementFactory(typeof(RepeatButton), name);
            button.SetValue(ContentControl.ContentProperty, caption);
            button.SetValue(MinWidthProperty, 22d);
            button.SetValue(FocusableProperty, false);
            return button;
        }
    }
}

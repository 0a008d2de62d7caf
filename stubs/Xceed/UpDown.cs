/*
 * Stand-in for the Xceed WPF toolkit up-down controls: a TextBox whose nullable Value follows the
 * typed number and back. No spin buttons, no arrow-key or wheel stepping, no Minimum/Maximum.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public abstract class UpDownBase<T> : TextBox where T : struct, IFormattable
    {
        protected delegate bool Parser(string s, NumberStyles styles, IFormatProvider provider, out T result);

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T?), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        readonly Parser _parse;
        readonly NumberStyles _styles;
        bool _syncing;

        protected UpDownBase(Parser parse, NumberStyles styles)
        {
            _parse = parse;
            _styles = styles;
        }

        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (UpDownBase<T>)d;
            if (box._syncing)
                return;
            box._syncing = true;
            box.Text = box.Value.HasValue ? box.Value.Value.ToString(null, CultureInfo.CurrentCulture) : string.Empty;
            box._syncing = false;
        }

        // Empty text clears Value; text that does not parse leaves it as it was.
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            T parsed;
            if (_syncing)
                return;
            _syncing = true;
            if (string.IsNullOrWhiteSpace(Text))
                Value = null;
            else if (_parse(Text, _styles, CultureInfo.CurrentCulture, out parsed))
                Value = parsed;
            _syncing = false;
        }
    }

    public class DoubleUpDown : UpDownBase<double>
    {
        public DoubleUpDown() : base(double.TryParse, NumberStyles.Float) { }
    }

    public class IntegerUpDown : UpDownBase<int>
    {
        public IntegerUpDown() : base(int.TryParse, NumberStyles.Integer) { }
    }

    public class LongUpDown : UpDownBase<long>
    {
        public LongUpDown() : base(long.TryParse, NumberStyles.Integer) { }
    }
}

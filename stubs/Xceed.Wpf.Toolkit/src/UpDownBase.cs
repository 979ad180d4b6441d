// Stands in for Xceed.Wpf.Toolkit.Primitives.UpDownBase<T>: an editable number box whose Text and
// Value stay in step, raising ValueChanged at once whenever either changes.
using System.Globalization;
using System.Numerics;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit.Primitives
{
    /// <summary>
    /// Built on TextBox, with no spinner buttons, Minimum, Maximum or Increment, which the
    /// toolkit's numeric boxes have, so a value changes only by typing or binding.
    /// </summary>
    public abstract class UpDownBase<T> : TextBox where T : struct, INumber<T>
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(T?), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        private T? _defaultValue;
        private bool _syncing;

        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Fills the value when it is empty.
        /// </summary>
        public T? DefaultValue
        {
            get { return _defaultValue; }
            set
            {
                _defaultValue = value;
                if (Value == null)
                {
                    SetCurrentValue(ValueProperty, value);
                }
            }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (UpDownBase<T>)d;
            if (box._syncing) return;

            box._syncing = true;
            box.Text = e.NewValue == null ? string.Empty : ((T)e.NewValue).ToString(null, CultureInfo.CurrentCulture);
            box._syncing = false;
            box.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (_syncing) return;

            // Text that is empty or not a number leaves no value.
            object oldValue = Value;
            T parsed;
            _syncing = true;
            SetCurrentValue(ValueProperty, T.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out parsed) ? parsed : null);
            _syncing = false;
            RaiseEvent(new RoutedPropertyChangedEventArgs<object>(oldValue, Value, ValueChangedEvent));
        }
    }
}

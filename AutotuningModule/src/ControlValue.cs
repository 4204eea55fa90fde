/*
 * Wraps a value for binding as a Display (edited) and RawValue (stored) pair with Minimum and
 * Maximum. IsChanged is kept equal to "Display differs from RawValue" each time either side
 * actually changes through its setter. The constructors write the fields directly, so they raise
 * no change notifications.
 */
using System;
using System.Runtime.CompilerServices;

namespace AutotuningModule
{
    public class ControlValue<T> : NotityPropertyBase
    {
        private T _display;
        public T Display
        {
            get { return _display; }
            set
            {
                // IsChanged is recomputed only when SetProperty reports a real change; the
                // comparison uses T.Equals.
                if (SetProperty(ref _display, value))
                {
                    IsChanged = !_display.Equals(_rawValue);
                }
            }
        }

        private T _maximum;
        public T Maximum
        {
            get { return _maximum; }
            set { SetProperty(ref _maximum, value); }
        }

        private T _minimum;
        public T Minimum
        {
            get { return _minimum; }
            set { SetProperty(ref _minimum, value); }
        }

        private T _rawValue;
        public T RawValue
        {
            get { return _rawValue; }
            set
            {
                if (SetProperty(ref _rawValue, value))
                {
                    IsChanged = !_rawValue.Equals(_display);
                }
            }
        }

        private bool _changed;
        public bool IsChanged
        {
            get { return _changed; }
            private set { SetProperty(ref _changed, value); }
        }

        public ControlValue()
        {
            _display = default(T);
            _maximum = default(T);
            _minimum = default(T);
            _rawValue = default(T);
        }

        public ControlValue(T t)
        {
            _display = t;
            _maximum = t;
            _minimum = t;
            _rawValue = t;
        }

        public ControlValue(T value, T minimum, T maximum)
        {
            _display = value;
            _maximum = maximum;
            _minimum = minimum;
            _rawValue = value;
        }

        /// <summary>
        /// The only constructor that can start with IsChanged true: (5, 0, 10, 7) gives RawValue 5,
        /// Display 7 and IsChanged true.
        /// </summary>
        public ControlValue(T value, T minimum, T maximum, T display)
        {
            _display = display;
            _maximum = maximum;
            _minimum = minimum;
            _rawValue = value;
            _changed = (!value.Equals(display));
        }
    }
}

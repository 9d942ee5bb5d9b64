using System;
using System.Collections.Generic;

namespace Net.Shared.Property
{
    /// <summary>
    /// A bindable value: setting a different Value raises PropertyChanged for "Value".
    /// </summary>
    public class ValueProperty<T> : NotifyProperty
    {
        private T _value;
        private Func<T, bool> _validate;

        public ValueProperty()
        {
        }

        public ValueProperty(T value)
        {
            _value = value;
        }

        /// <summary>
        /// Raised after a change, with the old and the new value.
        /// </summary>
        public event PropertyChangingEventHandler<T> AfterPropertyChanging;

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value) || (_validate != null && value != null && !_validate(value)))
                    return;
                var old = _value;
                _value = value;
                OnPropertyChanged();
                AfterPropertyChanging?.Invoke(old, value);
            }
        }

        /// <summary>
        /// Values the method refuses are not set.
        /// </summary>
        public void SetValidationMethod(Func<T, bool> validate)
        {
            _validate = validate;
        }

        /// <summary>
        /// Sets the value without telling anyone.
        /// </summary>
        public void SilentSet(T value)
        {
            _value = value;
        }

        public override string ToString() => _value?.ToString();
    }
}

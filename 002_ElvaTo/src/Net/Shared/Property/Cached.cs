using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Net.Shared.Property
{
    /// <summary>
    /// A bindable value computed by a function: computed on first read, and again by UpdateCache
    /// or when a property it depends on changes.
    /// </summary>
    public class Cached<T> : NotifyProperty
    {
        private readonly Func<T> _getter;
        private T _value;
        private bool _loaded;

        public Cached(Func<T> getter)
        {
            _getter = getter;
        }

        public T Value
        {
            get
            {
                if (!_loaded)
                {
                    _value = _getter();
                    _loaded = true;
                }
                return _value;
            }
        }

        public void UpdateCache()
        {
            var value = _getter();
            var changed = !_loaded || !EqualityComparer<T>.Default.Equals(_value, value);
            _value = value;
            _loaded = true;
            if (changed)
                OnPropertyChanged(nameof(Value));
        }

        /// <summary>
        /// Computes the value again on the UI thread.
        /// </summary>
        public void PostUpdateCache() => Xamarin.Forms.Device.BeginInvokeOnMainThread(UpdateCache);

        public Cached<T> DependsOn(params INotifyPropertyChanged[] properties)
        {
            foreach (var property in properties)
                if (property != null)
                    property.PropertyChanged += (s, e) => UpdateCache();
            return this;
        }
    }
}

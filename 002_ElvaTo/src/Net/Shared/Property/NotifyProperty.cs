using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Net.Shared.Property
{
    /// <summary>
    /// Base class for objects that tell bindings when a property changes.
    /// </summary>
    public class NotifyProperty : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Tells of the changes on the UI thread.
        /// </summary>
        protected void PostPropertyChanged(params string[] propertyNames)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => OnPropertyChanged(propertyNames));
        }

        protected void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames)
                OnPropertyChanged(name);
        }
    }
}

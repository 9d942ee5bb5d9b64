/*
 * Base view for command editors: subclasses build a value in PrepareValue, and SendPreparedValue
 * passes it with a cancellation token to the bound view model.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ElvaTo.VariableDetails.ViewModel.Command;
using Xamarin.Forms;

namespace ElvaTo.VariableDetails.View.CommandViews
{
    public class CommandViewBase : ContentView
    {
        public virtual BaseCommandViewModel ViewModel => BindingContext as BaseCommandViewModel;

        public CommandViewBase()
        {
            BackgroundColor = Color.White;
        }

        protected virtual Object PrepareValue()
        {
            return null;
        }

        /// <summary>
        /// Needs BindingContext to be a BaseCommandViewModel, because ViewModel is null otherwise.
        /// </summary>
        protected virtual async Task SendPreparedValue(object value, CancellationToken token)
        {
            await ViewModel.SendPreparedValue(value,token);
        }
    }
}

/*
 * Base class for the view models that send a value. A subclass turns its input into a value in
 * PrepareValue, and SendCommand writes that value through the VariableCommander. While a write is
 * running, IsSending is true, the button text changes from apply to cancel, and pressing the
 * command again cancels that write instead of starting another. CanSend caches whether
 * PrepareValue currently gives a value.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Net.Shared.Property;
using ElvaTo.VariableDetails.Dependencies;
using Net.Shared.Helpers;
using Xamarin.Forms;
using ElvaTo.Resources;
using FFImageLoading.Forms;

namespace ElvaTo.VariableDetails.ViewModel.Command
{
    public abstract class BaseCommandViewModel : NotifyProperty
    {
        private readonly VariableCommander _commander;
        /// <summary>
        /// Source for the write in progress, or null when no write is running.
        /// </summary>
        private CancellationTokenSource tokenSource;
        public ValueProperty<bool> IsVisible { get; set; }
        public Xamarin.Forms.Command SendCommand { get; private set; }
        public ValueProperty<object> Value { get; protected set; }
        public ValueProperty<string> SendCommandText { get; set; }
        public ValueProperty<bool> IsSending { get; private set; }
        public ValueProperty<string> ValueAsString { get; }
        public Cached<bool> CanSend { get; private set; }

        protected BaseCommandViewModel(VariableCommander commander)
        {
            ValueAsString = new ValueProperty<string>();
            IsVisible = new ValueProperty<bool>(false);
            _commander = commander;
            ValueAsString = new ValueProperty<string>();
            IsSending = new ValueProperty<bool>(false);
            SendCommandText = new ValueProperty<string>(
                IsSending.Value ?
                AppResources.ButtonCancel :
                AppResources.ButtonApply);

            // Every IsSending change re-evaluates whether SendCommand can run and swaps the button
            // label.
            IsSending.PropertyChanged += (a, b) =>
            {
                SendCommand.ChangeCanExecute();
                SendCommandText.Value = IsSending.Value ?
                    AppResources.ButtonCancel :
                    AppResources.ButtonApply;
            };

            // A null from PrepareValue means nothing can be sent. Subclasses refresh this cache
            // when their input changes.
            CanSend = new Cached<bool>(() => PrepareValue() != null);
            CanSend.PropertyChanged += (sender, e) => SendCommand.ChangeCanExecute();

            SendCommand = new Xamarin.Forms.Command(SendCommand_Execute);
        }

        internal async void SendCommand_Execute()
        {
            CancellationTokenSource ownSource = null;
            try
            {
                // A press during a running send cancels that send and returns. ownSource stays
                // null here, so this call's finally leaves IsSending and tokenSource to the call
                // that owns the source.
                if (tokenSource != null && IsSending.Value)
                {
                    tokenSource.Cancel();
                    return;
                }

                var val = PrepareValue();
                
                if (val == null)
                {
                    return;
                }
                
                // The source is disposed once the write completes, fails or ends.
                using (tokenSource = ownSource = new CancellationTokenSource())
                {
                    IsSending.Value = true;

                    await SendPreparedValue(val, tokenSource.Token);
                }
            }
            catch (Exception ex)
            {
                // Any exception from preparing or writing is reported with the value-not-changed
                // message.
                ex.Error(AppResources.LabelValueNotChanged);
            }
            finally
            {
                // Only the call that created the source resets the sending state.
                if (ownSource != null)
                {
                    IsSending.Value = false;
                    tokenSource = null;
                }
            }
        }

        public void ValueChanged(object value)
        {
            Value.Value = value;
        }

        /// <summary>
        /// Subclasses may override this to change how the prepared value is written. The token
        /// comes from SendCommand_Execute.
        /// </summary>
        public virtual async Task SendPreparedValue(object value, CancellationToken token)
        {
            await _commander.Write(value, token);
        }

        /// <summary>
        /// Subclasses override this. Returning null blocks sending.
        /// </summary>
        public virtual object PrepareValue()
        {
            throw new NotImplementedException();
        }
    }
}

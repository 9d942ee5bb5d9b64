/*
 * Works out which alarm command buttons are enabled for one alarm variable. Init hands it four
 * properties owned by the caller: the current value, the maintenance flag, the alarm bit and the
 * command-allowed flag. It subscribes to each of them, so a change in any one reruns
 * Buttons_Update. That method asks AlarmCommander for the allowed command labels and turns each
 * label into one of seven boolean flags. Init must run before the flags can change. Dispose
 * removes the same four subscriptions.
 */
using Net.Shared.Property;
using ElvaTo.Resources;
using System;
using System.Linq;
using ElvaTo.VariableDetails.Dependencies;

namespace ElvaTo.VariableDetails.ViewModel.Command
{
    public class AlarmCommandViewModel : BaseCommandViewModel, IDisposable
    {
        public AlarmCommander AlarmCommander { get; private set; }

        public ValueProperty<bool> CanButtonBit0 { get; private set; }
        public ValueProperty<bool> CanButtonBit1 { get; private set; }
        public ValueProperty<bool> CanButtonMask { get; private set; }
        public ValueProperty<bool> CanButtonUnMask { get; private set; }

        public ValueProperty<bool> InMaintenance { get; private set; }

        public ValueProperty<bool?> AlarmBitValue { get; private set; }

        public ValueProperty<bool> CommandAllowed { get; private set; }
        public ValueProperty<bool> CanButtonStopMaint { get; private set; }
        public ValueProperty<bool> CanButtonStartMaint { get; private set; }
        public ValueProperty<bool> CanButtonAck { get; private set; }

        /// <summary>
        /// The base constructor gets null. Value is then set to an empty placeholder so that it is
        /// non-null before Init. InMaintenance, AlarmBitValue and CommandAllowed stay null until
        /// Init assigns them.
        /// </summary>
        public AlarmCommandViewModel(AlarmCommander alarmCommander) : base(null)
        {
            AlarmCommander = alarmCommander;

            CanButtonBit0 = new ValueProperty<bool>();
            CanButtonBit1 = new ValueProperty<bool>();
            CanButtonMask = new ValueProperty<bool>();
            CanButtonUnMask = new ValueProperty<bool>();
            CanButtonAck = new ValueProperty<bool>();
            CanButtonStartMaint = new ValueProperty<bool>();
            CanButtonStopMaint = new ValueProperty<bool>();

            Value = new ValueProperty<object>();
        }

        /// <summary>
        /// The caller's properties replace the placeholder, so this view model and its owner read
        /// and react to the same instances. The handler is added without being removed first, so
        /// each call adds another subscription.
        /// </summary>
        public void Init(ValueProperty<object> value, ValueProperty<bool> inMaintenance, ValueProperty<bool?> alarmBitValue, ValueProperty<bool> commandAllowed)
        {
            Value = value;
            InMaintenance = inMaintenance;
            AlarmBitValue = alarmBitValue;
            CommandAllowed = commandAllowed;

            Value.PropertyChanged += Buttons_Update;
            CommandAllowed.PropertyChanged += Buttons_Update;
            InMaintenance.PropertyChanged += Buttons_Update;
            AlarmBitValue.PropertyChanged += Buttons_Update;
        }

        void Buttons_Update(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Value must already hold an AlarmSupportedEventCode. Before the first alarm push it
            // is null, and the buttons keep their current state until it is set.
            if (!(Value.Value is ElvaTo.WebServices.RealtimeAlarm.Models.AlarmSupportedEventCode))
            {
                return;
            }
            // GetCommands returns display labels. ToList runs that enumeration once for the seven
            // Contains checks below.
            var commands = AlarmCommander.GetCommands((ElvaTo.WebServices.RealtimeAlarm.Models.AlarmSupportedEventCode)Value.Value, InMaintenance.Value, AlarmBitValue.Value, CommandAllowed.Value).ToList();

            // Each flag is true only if its resource label appears in the list. For example, a
            // list of {ButtonAck, ButtonStartMaintenance} enables only CanButtonAck and
            // CanButtonStartMaint and clears the other five.
            CanButtonBit0.Value = commands.Contains(AppResources.ButtonBit0);
            CanButtonBit1.Value = commands.Contains(AppResources.ButtonBit1);
            CanButtonMask.Value = commands.Contains(AppResources.ButtonMask);
            CanButtonUnMask.Value = commands.Contains(AppResources.ButtonUnmask);
            CanButtonAck.Value = commands.Contains(AppResources.ButtonAck);
            CanButtonStartMaint.Value = commands.Contains(AppResources.ButtonStartMaintenance);
            CanButtonStopMaint.Value = commands.Contains(AppResources.ButtonStopMaintenance);
        }

        /// <summary>
        /// Each property is checked before unsubscribing, because Dispose may run before Init and
        /// three of the four would still be null.
        /// </summary>
        public void Dispose()
        {
            if (Value != null)
            {
                Value.PropertyChanged -= Buttons_Update;
            }
            if (CommandAllowed != null)
            {
                CommandAllowed.PropertyChanged -= Buttons_Update;
            }
            if (InMaintenance != null)
            {
                InMaintenance.PropertyChanged -= Buttons_Update;
            }
            if (AlarmBitValue != null)
            {
                AlarmBitValue.PropertyChanged -= Buttons_Update;
            }
        }
    }
}

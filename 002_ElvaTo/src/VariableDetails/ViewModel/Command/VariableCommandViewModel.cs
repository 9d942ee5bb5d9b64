/*
 * Holds one command view model for each variable kind: text, register, bit and alarm, all built in
 * the constructor. Text, register and bit share one VariableCommander, and alarm uses the
 * AlarmCommander. Each Init method hands the shared properties to its view model and then makes it
 * visible. The text, register and bit view models start hidden and become visible only through
 * their Init method here.
 */
using System;
using Net.Shared.Property;
using ElvaTo.VariableDetails.Dependencies;

namespace ElvaTo.VariableDetails.ViewModel.Command
{
    public class VariableCommandViewModel : IDisposable
    {
        public RegisterCommandViewModel RegisterCommandViewModel { get; set; }
        public TextCommandViewModel TextCommandViewModel { get; set; }
        public BitCommandViewModel BitCommandViewModel { get; set; }
        public AlarmCommandViewModel AlarmCommandViewModel { get; set; }

        public VariableCommandViewModel(VariableCommander commander, AlarmCommander alarmCommander)
        {
            TextCommandViewModel = new TextCommandViewModel(commander);
            RegisterCommandViewModel = new RegisterCommandViewModel(commander);
            BitCommandViewModel = new BitCommandViewModel(commander);
            AlarmCommandViewModel = new AlarmCommandViewModel(alarmCommander);
        }

        public void InitText(ValueProperty<object> value)
        {
            TextCommandViewModel.Init(value);
            TextCommandViewModel.IsVisible.Value = true;
        }

        public void RefreshRegister()
        {
            // Has no effect once the user has edited the register value.
            RegisterCommandViewModel.RefreshValue();
        }

        public void InitRegister(ValueProperty<object> value, ValueProperty<double> minimum, ValueProperty<double> maximum, ValueProperty<string> stringFormat)
        {
            RegisterCommandViewModel.Init(value, minimum, maximum, stringFormat);
            RegisterCommandViewModel.IsVisible.Value = true;
        }

        public void InitBit(ValueProperty<object> value, ValueProperty<string[]> assocLabels)
        {
            BitCommandViewModel.Init(value, assocLabels);
            BitCommandViewModel.IsVisible.Value = true;
        }

        public void InitAlarm(ValueProperty<object> value, ValueProperty<bool> inMaintenance, ValueProperty<bool?> alarmBitValue, ValueProperty<bool> commandAllowed)
        {
            AlarmCommandViewModel.Init(value, inMaintenance, alarmBitValue, commandAllowed);
            AlarmCommandViewModel.IsVisible.Value = true;
        }

        public void Dispose()
        {
            // The bit view model has no Dispose to call; the other three release their property
            // subscriptions.
            AlarmCommandViewModel?.Dispose();
            TextCommandViewModel?.Dispose();
            RegisterCommandViewModel?.Dispose();
        }
    }
}

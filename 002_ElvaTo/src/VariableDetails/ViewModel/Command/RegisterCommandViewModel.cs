/*
 * Numeric register command. The user picks ValueToSet between Minimum and Maximum with Increase,
 * Decrease or SetValue, and PrepareValue checks the range and passes the value on as the string in
 * FormattedValueToSet. Init takes in the shared value, limit and format properties. After that,
 * each change of the live value recomputes the step size and copies the value into ValueToSet,
 * until the user has edited it.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.Resources;
using ElvaTo.VariableDetails.Dependencies;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElvaTo.VariableDetails.ViewModel.Command
{
    public class RegisterCommandViewModel : BaseCommandViewModel, IDisposable
    {
        /// <summary>
        /// Set by any user edit; while it is set, incoming value changes no longer overwrite
        /// ValueToSet. Only Init clears it.
        /// </summary>
        private bool changedByUser;
        
        public ValueProperty<double> Minimum { get; set; }
        public ValueProperty<double> Maximum { get; set; }
        public ValueProperty<double> Increment { get; set; }
        public ValueProperty<double> ValueToSet { get; set; }
        public ValueProperty<string> StringFormat { get; set; }
        public Cached<string> FormattedValueToSet { get; set; }
        public RegisterCommandViewModel(VariableCommander commander) : base(commander)
        {
            Increment = new ValueProperty<double>(1);
            ValueToSet = new ValueProperty<double>(0);
            Minimum = new ValueProperty<double>(0);
            Maximum = new ValueProperty<double>(1);
            StringFormat = new ValueProperty<string>();
            // Recomputed whenever ValueToSet changes.
            FormattedValueToSet = new Cached<string>(FormatValueToSet).DependsOn(ValueToSet);
            this.ValueToSet.PropertyChanged += (sender, e) => SendCommand?.ChangeCanExecute();
            changedByUser = false;
        }

        string FormatValueToSet()
        {
            // Invariant culture keeps a dot as the decimal separator. With the format "F2",
            // 3.14159 becomes "3.14".
            if (!String.IsNullOrEmpty(StringFormat.Value))
                return ValueToSet.Value.ToString(StringFormat.Value, CultureInfo.InvariantCulture);
            return ValueToSet.Value.ToString(CultureInfo.InvariantCulture);
        }

        public void RefreshValue()
        {
            if (changedByUser)
                return;
            // The live value must be a boxed double or null; null gives 0.
            ValueToSet.Value = (double?)Value.Value ?? 0;
        }

        public void Init(ValueProperty<object> value, ValueProperty<double> minimum, ValueProperty<double> maximum, ValueProperty<string> stringFormat)
        {
            Value = value;
            Minimum = minimum;
            Maximum = maximum;
            StringFormat = stringFormat;
            ValueToSet.Value = (double?)value.Value ?? 0;
            Value.PropertyChanged += Value_PropertyChanged;
            
            OnPropertyChanged(
                nameof(Value),
                nameof(Minimum),
                nameof(Maximum),
                nameof(StringFormat),
                nameof(ValueToSet));

            changedByUser = false;
        }

        void Value_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (Value == null)
                return;

            // The step is the largest of 1, 0.1 and 0.01 that is below a hundredth of the range,
            // otherwise 0.001. A range of 0..1000 gives 10 and so 1; 0..50 gives 0.5 and so 0.1;
            // 0..1 gives 0.01 and so 0.001.
            var stepsize = (Maximum.Value - Minimum.Value) / 100;
            Increment.Value = (stepsize > 1) ? 1 : (stepsize > 0.1) ? 0.1 : (stepsize > 0.01) ? 0.01 : 0.001;

            RefreshValue();
        }

        public override object PrepareValue()
        {
            if (Double.IsNaN(ValueToSet.Value))
                return null;
            // An out-of-range value is refused with a toast rather than clamped. With limits
            // 0..10, a value of 12 returns null.
            if (ValueToSet.Value < Minimum.Value || ValueToSet.Value > Maximum.Value)
            {
                Messager.Toast(string.Format(AppResources.LabelRegisterOutOfRange, Minimum.Value, Maximum.Value));
                return null;
            }
            ValueToSet.Value = Math.Max(Math.Min(ValueToSet.Value, Maximum.Value), Minimum.Value);

            // The value sent is the formatted string, not the double.
            return FormattedValueToSet.Value;
        }

        public void Increase()
        {
            // Steps stop exactly at the limit: 9.95 plus 0.1 with Maximum 10 gives 10.
            if (ValueToSet.Value + Increment.Value <= Maximum.Value)
                ValueToSet.Value += Increment.Value;
            else
                ValueToSet.Value = Maximum.Value;
            changedByUser = true;
        }

        public void SetValue(double value)
        {
            ValueToSet.Value = value;
            changedByUser = true;
        }

        public void Decrease()
        {
            if (ValueToSet.Value - Increment.Value >= Minimum.Value)
                ValueToSet.Value -= Increment.Value;
            else
                ValueToSet.Value = Minimum.Value;
            changedByUser = true;
        }

        public void Dispose()
        {
            // Detaches from the shared value property so its changes no longer reach this view
            // model.
            if (Value != null)
                Value.PropertyChanged -= Value_PropertyChanged;
        }
    }
}

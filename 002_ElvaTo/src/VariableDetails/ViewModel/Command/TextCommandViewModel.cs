/*
 * Free-text command. Init mirrors the shared live value into ValueAsString as a string, which the
 * user edits, and each edit refreshes CanSend. PrepareValue sends the text unchanged, so a null
 * text blocks sending while an empty string is still sent.
 */
using System;
using System.ComponentModel;
using Net.Shared.Property;
using static ElvaTo.VariableDetails.ViewModel.Command.BaseCommandViewModel;
using ElvaTo.VariableDetails.Dependencies;

namespace ElvaTo.VariableDetails.ViewModel.Command
{
    public class TextCommandViewModel : BaseCommandViewModel, IDisposable
    {

        public TextCommandViewModel(VariableCommander commander) : base(commander) { }
        public void Init(ValueProperty<object> value)
        {
            Value = value;
            ValueAsString.Value = value.Value?.ToString();
            ValueAsString.PropertyChanged += ValueAsString_PropertyChanged;
            Value.PropertyChanged += Value_PropertyChanged;
            OnPropertyChanged(nameof(ValueAsString));
        }

        /// <summary>
        /// A change of the live value overwrites any text the user has typed.
        /// </summary>
        void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ValueAsString.Value = Value.Value?.ToString();
        }

        void ValueAsString_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-runs PrepareValue so the send button follows the current text.
            CanSend.UpdateCache();
        }

        public override object PrepareValue()
        {
            return ValueAsString.Value;
        }

        public void Dispose()
        {
            if (ValueAsString != null)
                ValueAsString.PropertyChanged -= ValueAsString_PropertyChanged;
            if (Value != null)
                Value.PropertyChanged -= Value_PropertyChanged;
        }
    }
}

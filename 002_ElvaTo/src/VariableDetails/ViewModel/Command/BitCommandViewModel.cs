/*
 * Handles commands for bit variables. SendBitTo0 and SendBitTo1 write false or true straight to
 * the commander with no cancellation token, bypassing SendCommand, so they never set IsSending or
 * offer cancel. Init swaps in the shared value and label properties and notifies bindings of both.
 */
using ElvaTo.VariableDetails.Dependencies;
using Net.Shared.Property;
using System;
using Xamarin.Forms;
using System.Threading;

namespace ElvaTo.VariableDetails.ViewModel.Command
{
    public class BitCommandViewModel : BaseCommandViewModel
    {
        public ValueProperty<object> BitCommand { get; private set; }
        public ValueProperty<string[]> AssocLabels { get; private set; }

        public BitCommandViewModel(VariableCommander commander) : base(commander)
        {
            AssocLabels = new ValueProperty<string[]>();
            SendBitTo0 = new Xamarin.Forms.Command(async (x) => await commander.Write(false, CancellationToken.None));
            SendBitTo1 = new Xamarin.Forms.Command(async (x) => await commander.Write(true, CancellationToken.None));
        }

        public Xamarin.Forms.Command SendBitTo1 { get; set; }
        public Xamarin.Forms.Command SendBitTo0 { get; set; }

        public void Init(ValueProperty<object> value, ValueProperty<string[]> assocLabels)
        {
            BitCommand = value;
            AssocLabels = assocLabels;
            OnPropertyChanged(nameof(BitCommand), nameof(AssocLabels));
        }
    }
}

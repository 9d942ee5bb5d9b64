/*
 * Holds one snapshot of a variable's value and display data, which ValueUpdated publishes. The
 * first event from Initialize sets only the name and type.
 */
using System;

using ElvaTo.Core.Const;
using ElvaTo.Interfaces.Variables;
using ElvaTo.WebServices.RealtimeAlarm.Models;

namespace ElvaTo.VariableDetails.Dependencies
{
    public class VariableValueChangedArgs : EventArgs, IVariableValueChangedArgs
    {
        public string VariableName { get; set; }
        public VariableTypes VariableType { get; set; }
        public object VariableValue { get; set; }
        public DateTime TimeStamp { get; set; }
        public bool CommandAllowed { get; set; }
        public string FormattedValue { get; set; }
        public string Unit { get; set; }
        public string ValueAsString { get; set; }
        public string Description { get; set; }
        public string Format { get; set; }
        public Quality Quality { get; set; }
        /// <summary>
        /// The labels for commanding 0 and 1, in that order.
        /// </summary>
        public string[] CommandValues { get; set; }
        public AlarmSupportedEventCode EventCode { get; set; }
        /// <summary>
        /// These four limits default to 0 and 65535 when the variable does not supply them.
        /// </summary>
        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public double CommandMinimum { get; set; }
        public double CommandMaximum { get; set; }
        /// <summary>
        /// Empty when the name has no dot past its first character.
        /// </summary>
        public string Branch { get; set; }
        public bool InMaintenance { get; set; }
    }
}

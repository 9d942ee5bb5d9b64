/*
 * Carries one variable value change: the raw value as object, its formatted and string forms, the
 * timestamp, the command flag, and the description and branch. Every member is read-write.
 */
using ElvaTo.Core.Const;
using System;

namespace ElvaTo.VariableDetails.Dependencies
{
    public interface IVariableValueChangedArgs
    {
        string VariableName { get; set; }
        VariableTypes VariableType { get; set; }
        object VariableValue { get; set; }
        DateTime TimeStamp { get; set; }
        bool CommandAllowed { get; set; }
        string FormattedValue { get; set; }
        string ValueAsString { get; set; }
        string Description { get; set; }
        string Branch { get; set; }
    }
}

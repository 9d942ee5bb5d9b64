namespace ElvaTo.Core.Const
{
    /// <summary>
    /// The properties a variable can be read with; a read returns them indexed by these numbers.
    /// </summary>
    public enum VariableProperty
    {
        VariableName = 0,
        Description = 1,
        Value = 2,
        FormattedValue = 3,
        Unit = 4,
        Format = 5,
        AssocLabel = 6,
        Anim0AssocLabel = 7,
        Anim1AssocLabel = 8,
        Cmd0AssocLabel = 9,
        Cmd1AssocLabel = 10,
        State0AssocLabel = 11,
        State1AssocLabel = 12,
        Maintenance = 13,
        VariableType = 14,
        MinValue = 15,
        MaxValue = 16,
        MinControlValue = 17,
        MaxControlValue = 18,
        AlarmActiveCategory = 19
    }
}

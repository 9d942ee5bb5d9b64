namespace ElvaTo.Core.Const
{
    /// <summary>
    /// The kinds of variables; the numbers are the server's type codes.
    /// </summary>
    public enum VariableTypes
    {
        Any = 0,
        Bit = 1,
        Register = 2,
        Text = 3,
        Alarm = 4,
        Branch = 5
    }
}

namespace ElvaTo.Core.Const
{
    /// <summary>
    /// What the user may do with a variable.
    /// </summary>
    public enum VariableAccessRights
    {
        Read = 1
    }
}

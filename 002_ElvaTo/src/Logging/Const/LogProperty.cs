namespace ElvaTo.Logging.Const
{
    /// <summary>
    /// Properties a log query can return for each entry, sent by name.
    /// </summary>
    public enum LogProperty
    {
        VariableName,
        Description,
        UserName
    }
}

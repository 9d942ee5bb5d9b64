namespace ElvaTo.Core.Const
{
    /// <summary>
    /// Kinds of menu entry: a server, a single-server page, a multi-server page, or an action.
    /// </summary>
    public enum MenuItemType
    {
        Server,
        ApplicationPage,
        MultiserverApplicationPage,
        Action
    }
}

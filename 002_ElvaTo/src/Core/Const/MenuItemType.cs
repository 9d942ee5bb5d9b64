namespace ElvaTo.Core.Const
{
    /// <summary>
    /// Kinds of menu entry: a server, a single-server page, a multi-server page, an action, or a category heading.
    /// </summary>
    public enum MenuItemType
    {
        Server,
        ApplicationPage,
        MultiserverApplicationPage,
        Action,
        Category
    }
}

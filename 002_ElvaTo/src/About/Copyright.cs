namespace ElvaTo.About
{
    public static class Copyright
    {
        /// <summary>
        /// The year is read once, when the class is first initialized.
        /// </summary>
        public static string Text { get; } = string.Format("Copyright © {0} Contoso Systems{1}All rights reserved", System.DateTime.Now.Year, System.Environment.NewLine);
    }
}

namespace ElvaTo.Interfaces
{
    /// <summary>
    /// Builds and posts platform notifications from the data of one kind of event.
    /// </summary>
    public interface INotificationBuilder
    {
        void Send(string title, params object[] data);
    }
}

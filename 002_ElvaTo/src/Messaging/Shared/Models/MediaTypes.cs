namespace Messaging.Shared.Models
{
    /// <summary>
    /// Numeric values are explicit and not in declaration order: Document is 3, Video is 4.
    /// </summary>
    public enum MediaTypes
    {
        Text,
        Audio,
        Photo,
        Video = 4,
        Document = 3,
    }
}

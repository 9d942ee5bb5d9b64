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
        // Other names the code uses: File is a document; None, Unknown and Empty carry no media.
        File = Document,
        None = Text,
        Unknown = Text,
        Empty = Text,
    }
}

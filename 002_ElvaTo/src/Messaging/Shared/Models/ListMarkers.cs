namespace Messaging.Shared.Models
{
    /// <summary>
    /// Rows of the message list that are not messages: load buttons and "no more" texts at either
    /// end of a filtered view.
    /// </summary>
    public class LoadPrevMessagesButton : Message { }
    public class LoadNextMessagesButton : Message { }
    public class NoMoreFilterLoadingTextPrev : Message { }
    public class NoMoreFilterLoadingTextNext : Message { }
}

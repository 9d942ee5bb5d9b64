/*
 * Holds one string constant, Update, whose value equals its name.
 */
namespace ElvaTo.Alarming.Const
{
    class InternalMessagesInbox
    {
        public const string Update = "Update";
    }
}

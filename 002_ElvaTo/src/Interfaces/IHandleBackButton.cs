namespace ElvaTo.Interfaces
{
    /// <summary>
    /// A page that handles the hardware back button itself; true consumes the press.
    /// </summary>
    public interface IHandleBackButton
    {
        bool CancelBackButton();
    }
}

namespace ElvaTo.Interfaces
{
    /// <summary>
    /// Short platform notices.
    /// </summary>
    public interface IToastService
    {
        void LongToast(string message);
        void ShortToast(string message);
    }
}

namespace ElvaTo.Interfaces
{
    /// <summary>
    /// A view told when its page appears and disappears.
    /// </summary>
    public interface IDisappearable
    {
        void OnAppearing();
        void OnDisappearing();
    }
}

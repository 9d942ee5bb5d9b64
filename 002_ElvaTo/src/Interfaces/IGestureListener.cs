namespace ElvaTo.Interfaces
{
    /// <summary>
    /// Receives the gestures a platform view recognises.
    /// </summary>
    public interface IGestureListener
    {
        void OnTapped();
        void OnDoupleTapped();
        void OnLongPress();
        void OnSwipedLeft();
        void OnSwipedRight();
    }
}

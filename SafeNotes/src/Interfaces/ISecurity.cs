namespace SafeNotes.Interfaces
{
    /// <summary>
    /// Platform hook that allows or blocks screenshots of the app's window.
    /// </summary>
    public interface ISecurity
    {
        void SetScreenshotsCapability(bool allow);
    }
}

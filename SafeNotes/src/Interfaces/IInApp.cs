namespace SafeNotes.Interfaces
{
    /// <summary>
    /// Platform hook that finishes purchases left pending by the store.
    /// </summary>
    public interface IInApp
    {
        void CheckPendingPayment();
    }
}

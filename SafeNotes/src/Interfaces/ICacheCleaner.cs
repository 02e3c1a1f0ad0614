/*
 * Declares one parameterless operation for clearing an external cache.
 */
namespace SafeNotes.Interfaces
{
    public interface ICacheCleaner
    {
        void CleanExternalCache();
    }
}

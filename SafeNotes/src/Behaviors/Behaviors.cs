using Xamarin.Forms;

namespace SafeNotes.Behaviors
{
    /// <summary>
    /// The behavior attached to the backup lists (FileManagerPage.xaml, BackupRestorePage). The
    /// code gives it no job of its own: it attaches to any View and keeps the default attach and
    /// detach handling.
    /// </summary>
    public class Behaviors : Behavior<View>
    {
    }
}

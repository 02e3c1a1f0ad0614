/*
 * Checks the first launch on fresh data: the help page shows and the database file is created with
 * eight tables, then later starts on the same data go straight to the PIN page.
 */
using System.IO;
using System.Linq;
using SafeNotes.ViewModels;
using SafeNotes.Views;
using SQLite;
using Xunit;

namespace SafeNotes.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartShowsHelpAndCreatesTheDatabaseThenHelpIsNotShownAgain()
        {
            var data = AppHost.Start();
            Assert.IsType<HelpPage>(AppHost.CurrentPage);
            using (var connection = new SQLiteConnection(Path.Combine(data, "files", "database.db3")))
            {
                var tables = connection.QueryScalars<string>("select name from sqlite_master where type = 'table'");
                // Names are sorted before the comparison, so the order sqlite_master returns them
                // in does not matter.
                Assert.Equal(new[] { "Backup", "Note", "NoteAudio", "NoteImage", "NoteItem", "NoteTags", "Notification", "Tags" }, tables.OrderBy(x => x));
            }

            AppHost.ViewModel<HelpViewModel>().ContinueCommand.Execute(null);
            Assert.IsType<PinPage>(AppHost.CurrentPage);

            // Restarting on the same data path skips the help page.
            AppHost.Start(data);
            Assert.IsType<PinPage>(AppHost.CurrentPage);
        }
    }
}

/*
 * Checks reordering of notes on OrderNotesPage. Notes are stored directly with a set order and set
 * created and updated dates, then the app is started, signed into, and a group's reorder page is
 * opened from the notes list. A drag is simulated by moving an item in the list's
 * ObservableCollection. Sorting is done by answering the sort action sheet or by running the
 * page's commands by name. Each test checks the page's list, the Order column of stored
 * non-favourite notes and, after going back, the notes list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Acr.UserDialogs;
using SafeNotes.Helpers;
using SafeNotes.Models;
using SafeNotes.Resources;
using SafeNotes.ViewModels;
using SafeNotes.Views;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Xamarin.CommunityToolkit;
using Xamarin.Forms;
using Xunit;

namespace SafeNotes.Tests
{
    public class ReorderTests
    {
        /// <summary>
        /// A fixed base date, so created and updated dates are given as whole-day offsets and
        /// compare exactly.
        /// </summary>
        private static readonly DateTimeOffset Day = new DateTimeOffset(2024, 1, 1, 0, 0, 0, TimeSpan.Zero);

        /// <summary>
        /// A note made on the given day and last edited on the other, stored with those dates.
        /// </summary>
        private static Note Stored(string title, int order, int created, int updated, bool preferred = false)
        {
            // The title is also used as the Id, so tests can Find a note by its title.
            var note = new Note { Id = title, Title = title, Order = order, IsPreferred = preferred, CreatedAt = Day.AddDays(created), UpdatedAt = Day.AddDays(updated) };
            SqlHelper.Save(note, false);
            return note;
        }

        private static NotesViewModel SignIn()
        {
            // Executes the PIN pad's command four times with zero and returns the list's view
            // model once NotesPage is current.
            var pin = AppHost.ViewModel<PinViewModel>();
            foreach (var key in new[] { "0", "0", "0", "0" })
                pin.ButtonPressedCommand.Execute(key);
            AppHost.WaitFor(() => AppHost.CurrentPage is NotesPage);
            return AppHost.ViewModel<NotesViewModel>();
        }

        /// <summary>
        /// Taps the reorder button on the header of the favourites' or the others' group.
        /// </summary>
        private static OrderNotesPage OpenGroup(NotesViewModel notes, bool favourites)
        {
            // A GroupResult whose Key is the favourite flag selects the group, as the header
            // button passes it.
            notes.OpenReorderNotesCommand.Execute(new GroupResult { Key = favourites });
            AppHost.WaitFor(() => AppHost.CurrentPage is OrderNotesPage);
            return (OrderNotesPage)AppHost.CurrentPage;
        }

        /// <summary>
        /// The list's items are its live collection, so moving one item acts like a drag.
        /// </summary>
        private static ObservableCollection<Note> Items(OrderNotesPage page) => (ObservableCollection<Note>)((SfListView)page.Content).ItemsSource;

        private static string[] Titles(OrderNotesPage page) => Items(page).Select(x => x.Title).ToArray();

        /// <summary>
        /// Taps the sort icon of the page's title bar, which opens the sort menu.
        /// </summary>
        private static void TapSort(OrderNotesPage page, string option)
        {
            DialogStandIn.ActionSheetAnswers.Enqueue(option);
            // The sort icon is the title view's second child. Assert.True requires the tap helper
            // to report that the tap was taken.
            Assert.True(ToolkitStandIn.Tap(((StackLayout)NavigationPage.GetTitleView(page)).Children[1]));
        }

        /// <summary>
        /// Reads a command property of the page's view model by name through reflection. An unknown
        /// name fails with an exception.
        /// </summary>
        private static Command Command(OrderNotesPage page, string name) => (Command)page.BindingContext.GetType().GetProperty(name).GetValue(page.BindingContext);

        /// <summary>
        /// Titles of the stored non-favourite notes ordered by their Order column, which shows what
        /// was saved rather than what the page displays.
        /// </summary>
        private static string[] StoredOrder() => SqlHelper._sqlConnection.Table<Note>().Where(x => !x.IsPreferred).OrderBy(x => x.Order).ToList().Select(x => x.Title).ToArray();

        private static void Back()
        {
            AppHost.CurrentPage.Navigation.PopAsync();
            AppHost.WaitFor(() => AppHost.CurrentPage is NotesPage);
        }

        /// <summary>
        /// Waits until the list shows exactly these titles in order, leaving out empty entries, ads
        /// and favourites. ToArray takes a copy because the list may change while it loads.
        /// </summary>
        private static void ListShows(NotesViewModel notes, params string[] titles) =>
            AppHost.WaitFor(() => notes.Notes.ToArray().Where(x => x != null && !x.IsAds && !x.IsPreferred).Select(x => x.Title).SequenceEqual(titles));

        [Fact]
        public void DraggingANoteSavesTheOrderAndTheNotesListShowsIt()
        {
            AppHost.Start(showHelp: false);
            Stored("a", 0, 0, 0);
            Stored("b", 1, 0, 0);
            Stored("c", 2, 0, 0);
            Stored("star", 0, 0, 0, preferred: true);
            var notes = SignIn();
            ListShows(notes, "a", "b", "c");

            var page = OpenGroup(notes, false);
            Assert.Equal(new[] { "a", "b", "c" }, Titles(page));
            // Moving the last item to the front acts as a drag, and the new order must be saved at
            // once.
            Items(page).Move(2, 0);
            Assert.Equal(new[] { "c", "a", "b" }, StoredOrder());
            // Reordering leaves UpdatedAt at its stored value, Day plus zero days.
            Assert.Equal(Day, SqlHelper._sqlConnection.Find<Note>("c").UpdatedAt);

            Back();
            ListShows(notes, "c", "a", "b");
        }

        [Fact]
        public void TheSortMenuSortsByTitleAndByDatesAndTheNotesListShowsIt()
        {
            AppHost.Start(showHelp: false);
            Stored("b", 0, created: 1, updated: 3);
            Stored("c", 1, created: 2, updated: 2);
            Stored("a", 2, created: 3, updated: 1);
            var notes = SignIn();
            // The list's first load runs on; a second one started meanwhile would list the notes twice.
            ListShows(notes, "b", "c", "a");
            var page = OpenGroup(notes, false);
            void Sort(string option, params string[] expected)
            {
                TapSort(page, option);
                Assert.Equal(expected, Titles(page));
                Assert.Equal(expected, StoredOrder());
            }
            Sort(AppResources.SortByAlphabeticallyAsc, "a", "b", "c");
            Sort(AppResources.SortByAlphabeticallyDesc, "c", "b", "a");
            // The created offsets are 1, 2 and 3 for b, c and a, so ascending gives b, c, a.
            Sort(AppResources.SortCreatedAtAsc, "b", "c", "a");
            Sort(AppResources.SortCreatedAtDesc, "a", "c", "b");
            // The updated offsets are 3, 2 and 1 for b, c and a, so ascending gives a, c, b.
            Sort(AppResources.SortUpdatedAtAsc, "a", "c", "b");
            Sort(AppResources.SortUpdatedAtDesc, "b", "c", "a");
            // Cancel changes nothing, and the last sort stays in place.
            Sort(AppResources.Cancel, "b", "c", "a");

            Back();
            ListShows(notes, "b", "c", "a");
        }

        [Fact]
        public void AnEmptyGroupHasNothingToReorderOrSort()
        {
            AppHost.Start(showHelp: false);
            Stored("a", 0, 0, 0);
            // Only a non-favourite note exists, so the favourites group is empty. Sorting that
            // group must leave this note's Order at 0.
            var page = OpenGroup(SignIn(), true);
            Assert.Empty(Items(page));
            TapSort(page, AppResources.SortByAlphabeticallyAsc);
            Assert.Empty(Items(page));
            Assert.Equal(0, SqlHelper._sqlConnection.Find<Note>("a").Order);
        }

        [Fact]
        public void SortingFromZToAHappensOnlyWhenConfirmed()
        {
            AppHost.Start(showHelp: false);
            Stored("a", 0, created: 0, updated: 1);
            Stored("b", 1, created: 0, updated: 2);
            var page = OpenGroup(SignIn(), false);
            // The descending alphabetical sort asks for confirmation first, and a no leaves the
            // stored order as it was.
            DialogStandIn.ConfirmAnswers.Enqueue(false);
            Command(page, "OrderAlphabeticallyDESCCommand").Execute(null);
            Assert.Equal(new[] { "a", "b" }, StoredOrder());

            DialogStandIn.ConfirmAnswers.Enqueue(true);
            Command(page, "OrderAlphabeticallyDESCCommand").Execute(null);
            Assert.Equal(new[] { "b", "a" }, Titles(page));
            Assert.Equal(new[] { "b", "a" }, StoredOrder());
            // Sorting by update date goes through the action sheet without a queued confirmation.
            // With updated offsets 1 and 2 it puts a before b again.
            TapSort(page, AppResources.SortUpdatedAtAsc);
            Assert.Equal(new[] { "a", "b" }, Titles(page));
        }
    }
}

/*
 * Checks the main notes screen and its flyout menu through AppHost. Each test stores rows, enters
 * the PIN and reaches the notes list's view model. It then acts by running the commands of the
 * menu rows, the list, the search bar and the tags page, as a tap would. Answers to confirmations
 * are queued before the command that asks for them. Because the list reloads on other threads,
 * results are awaited with WaitFor and checked against both the list shown and the SQLite tables.
 */
using System.Linq;
using Acr.UserDialogs;
using Rg.Plugins.Popup;
using SafeNotes.Helpers;
using SafeNotes.Models;
using SafeNotes.ViewModels;
using SafeNotes.Views;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace SafeNotes.Tests
{
    public class MainPageTests
    {
        /// <summary>
        /// Starts at the PIN with the given rows stored, signs in and returns the notes list.
        /// </summary>
        private static NotesViewModel SignIn(params BaseModel[] rows)
        {
            // The app is started first and the rows are saved while the PIN page is showing, so
            // the list loads them when it first appears.
            AppHost.Start(showHelp: false);
            var pin = AppHost.ViewModel<PinViewModel>();
            foreach (var row in rows)
                SqlHelper.Save((dynamic)row);
            foreach (var key in new[] { "0", "0", "0", "0" })
                pin.ButtonPressedCommand.Execute(key);
            AppHost.WaitFor(() => AppHost.CurrentPage is NotesPage);
            var notes = AppHost.ViewModel<NotesViewModel>();
            // Waiting until HasItems matches whether any notes were given keeps tests from reading
            // the list before its first load has finished.
            AppHost.WaitFor(() => notes.HasItems == rows.OfType<Note>().Any());
            return notes;
        }

        /// <summary>
        /// Returns null when no note has that id, which the delete tests rely on.
        /// </summary>
        private static Note Find(string id) => SqlHelper._sqlConnection.Find<Note>(id);

        private static System.Collections.Generic.List<T> Stored<T>() where T : new() => SqlHelper._sqlConnection.Table<T>().ToList();

        /// <summary>
        /// A property of a view model that the app keeps internal (the note editor's, the reorder page's).
        /// </summary>
        private static object Get(string name) => AppHost.CurrentPage.BindingContext.GetType().GetProperty(name).GetValue(AppHost.CurrentPage.BindingContext);

        /// <summary>
        /// The editor is recognised by its view model's type name, since tests cannot name that
        /// type directly.
        /// </summary>
        private static bool IsEditor => AppHost.CurrentPage.BindingContext.GetType().Name == "NoteViewModel";

        /// <summary>
        /// Reads the navigation page's current page, so it only works while the main flyout page is
        /// at the top.
        /// </summary>
        private static MainMDPage Main => (MainMDPage)((NavigationPage)Application.Current.MainPage).CurrentPage;

        private static MenuViewModel Menu => (MenuViewModel)Main.Flyout.BindingContext;

        /// <summary>
        /// Taps the menu row that shows this text, or the chip of the tag of this name.
        /// </summary>
        private static void TapMenu(string text)
        {
            // The flyout's content is a scroll view around a stack of rows, and some rows are
            // themselves stacks.
            var rows = ((StackLayout)((ScrollView)((ContentPage)Main.Flyout).Content).Content).Children;
            // A row matches when it is a label with the text, a stack with a visible label of that
            // text, or a chip bound to a tag of that name; the visible check tells apart rows
            // whose labels switch, such as "Disable PIN" and "Enable PIN", and the first match
            // wins.
            var row = rows.Concat(rows.OfType<StackLayout>().SelectMany(x => x.Children)).First(x =>
                (x as Label)?.Text == text || (x as StackLayout)?.Children.Any(l => l.IsVisible && (l as Label)?.Text == text) == true || (x.BindingContext as Tags)?.Name == text);
            // Each matched row must carry exactly one tap recognizer, whose command is then run
            // with its own parameter.
            var tap = row.GestureRecognizers.OfType<TapGestureRecognizer>().Single();
            tap.Command.Execute(tap.CommandParameter);
        }

        /// <summary>
        /// The notes page is always the first page in the detail stack, and its list sits inside
        /// the RefreshView among the page's children.
        /// </summary>
        private static SfListView List => (SfListView)((StackLayout)((NotesPage)Main.Detail.Navigation.NavigationStack[0]).Content).Children.OfType<RefreshView>().Single().Content;

        /// <summary>
        /// The titles listed; the list may be reloading on another thread meanwhile.
        /// </summary>
        private static string[] Shown(NotesViewModel notes) => notes.Notes.ToArray().Where(x => x != null && !x.IsAds).Select(x => x.Title).OrderBy(x => x).ToArray();

        /// <summary>
        /// The wait ends once the shown titles match in any order; a null title can be expected for
        /// a note saved without one.
        /// </summary>
        private static void ShowsExactly(NotesViewModel notes, params string[] titles) => AppHost.WaitFor(() => Shown(notes).SequenceEqual(titles.OrderBy(x => x)));

        private static void Back()
        {
            // The pop is not awaited, and the wait ends once the notes list is current again.
            Main.Detail.Navigation.PopAsync();
            AppHost.WaitFor(() => AppHost.CurrentPage is NotesPage);
        }

        [Fact]
        public void EveryMenuEntryOpensItsPageOrPopup()
        {
            SignIn();
            // Each entry is opened with the flyout showing, must close the flyout once its page
            // appears, and is popped before the next entry is tried.
            void Opens(string page, string entry)
            {
                Main.IsPresented = true;
                TapMenu(entry);
                AppHost.WaitFor(() => AppHost.CurrentPage.GetType().Name == page);
                Assert.False(Main.IsPresented);
                Back();
            }
            Opens("ManageTagsPage", "Manage tags");
            Opens("BackupRestorePage", "Backup and restore");
            Opens("SettingsPage", "Settings");
            Opens("PinPage", "Change PIN");
            Opens("UnlockProPage", "Remove ads");
            Opens("AboutUsPage", "About");
            Opens("HelpPage", "Help");
            Opens("OtherAppsPage", "Other apps");

            // These two entries open popups instead of pages, so nothing is popped and the top of
            // the popup stack is checked instead.
            TapMenu("Privacy consent");
            Assert.IsType<AskConsent>(PopupStandIn.Stack.Last().Content);
            TapMenu("Release notes");
            Assert.IsType<Views.Popups.ReleaseNotesView>(PopupStandIn.Stack.Last().Content);
        }

        [Fact]
        public void TheNotesAndArchiveEntriesFlipTheList()
        {
            // An archived note is stored too, so the list shows only the other note until the
            // Archive entry switches views.
            var notes = SignIn(new Note { Title = "active" }, new Note { Title = "old", IsArchived = true });
            ShowsExactly(notes, "active");
            TapMenu("Archive");
            ShowsExactly(notes, "old");
            TapMenu("Notes");
            ShowsExactly(notes, "active");
        }

        [Fact]
        public void TagChipsFilterTheListTogetherWithTheSearch()
        {
            // Three tags and three notes are stored, the notes linked to tags by id; w2 has no
            // text, so the later search for milk cannot match it.
            var notes = SignIn(new Tags { Id = "work", Name = "work" }, new Tags { Id = "home", Name = "home" },
                new Note { Id = "w1", Title = "w1", Text = "buy milk" }, new Note { Id = "w2", Title = "w2" }, new Note { Id = "h1", Title = "h1", Text = "milk" },
                new NoteTags { NoteId = "w1", TagId = "work" }, new NoteTags { NoteId = "w2", TagId = "work" }, new NoteTags { NoteId = "h1", TagId = "home" });
            ShowsExactly(notes, "h1", "w1", "w2");

            TapMenu("work");
            ShowsExactly(notes, "w1", "w2");
            // Tapping a chip adds that tag's name to the filter text.
            Assert.Equal("work", notes.TagFilters);

            var search = ((StackLayout)((NotesPage)AppHost.CurrentPage).Content).Children.OfType<SearchBar>().Single();
            // The search is in capitals yet finds the lower-case text, and it narrows the work
            // notes down to w1.
            search.Text = "MILK";
            search.SearchCommand.Execute(search.SearchCommandParameter);
            ShowsExactly(notes, "w1");

            // Tapping the same chip again clears the tag filter, but the search stays, so every
            // note with milk in its text shows: h1 and w1.
            TapMenu("work");
            ShowsExactly(notes, "h1", "w1");
            Assert.False(notes.HasTagFiltersEnabled);
        }

        [Fact]
        public void TappingANoteOpensItInTheEditor()
        {
            SignIn(new Note { Id = "n", Title = "shopping" });
            // A tap is simulated by running the list's tap command with the note as item data, as
            // the list would pass it.
            List.TapCommand.Execute(new ItemTappedEventArgs { ItemData = AppHost.ViewModel<NotesViewModel>().Notes.Single(x => x.Id == "n") });
            AppHost.WaitFor(() => IsEditor);
            Assert.Equal("n", ((Note)Get("Note")).Id);
        }

        [Fact]
        public void TheNewNoteButtonOpensAnEmptyEditor()
        {
            // The new note command on the notes list's view model opens the editor on a note with
            // no title.
            SignIn().AddNotesCommand.Execute(null);
            AppHost.WaitFor(() => IsEditor);
            Assert.True(string.IsNullOrEmpty(((Note)Get("Note")).Title));
        }

        [Fact]
        public void PullToRefreshShowsNotesSavedMeanwhile()
        {
            var notes = SignIn(new Note { Title = "first" });
            // This note is saved after the list has loaded, so only the refresh can bring it in,
            // and the refreshing flag must be cleared once it ends.
            SqlHelper.Save(new Note { Title = "second" });
            notes.RefreshCommand.Execute(null);
            ShowsExactly(notes, "first", "second");
            Assert.False(notes.IsRefreshing);
        }

        [Fact]
        public void EmptyNotesAreDiscardedWhenTheListLoads()
        {
            // The note with no title and no items is deleted with a toast, while the note with no
            // title but one item is kept and shows a null title.
            var notes = SignIn(new Note { Title = "kept" }, new Note { Id = "empty" }, new Note { Id = "list" }, new NoteItem { NoteId = "list", Text = "milk" });
            ShowsExactly(notes, null, "kept");
            Assert.Null(Find("empty"));
            Assert.Contains(DialogStandIn.Shown, d => d.Kind == DialogKind.Toast && d.Message == Resources.AppResources.EmptyNoteDiscarded);
        }

        [Fact]
        public void LongPressSelectsNotesAndTheSelectedOnesAreDeleted()
        {
            var notes = SignIn(new Note { Id = "a", Title = "a" }, new Note { Id = "b", Title = "b" }, new Note { Id = "c", Title = "c" }, new Note { Id = "d", Title = "d" });
            // With four notes the third row is the ad slot, drawn by the ads' banner.
            Assert.Equal(new[] { "NoteView", "NoteView", "MTAdView", "NoteView", "NoteView" }, notes.Notes.Select(x => ((DataTemplateSelector)List.ItemTemplate).SelectTemplate(x, List).CreateContent().GetType().Name));
            // Holding one note turns on multiple selection, after which a tap on another note adds
            // it, giving two selected.
            List.HoldCommand.Execute(new ItemHoldingEventArgs { ItemData = notes.Notes.Single(x => x.Id == "a") });
            List.TapCommand.Execute(new ItemTappedEventArgs { ItemData = notes.Notes.Single(x => x.Id == "b") });
            Assert.True(notes.IsMultiItemEnabled);
            Assert.Equal(2, notes.NumSelectedNotes);

            DialogStandIn.ConfirmAnswers.Enqueue(true);
            // The delete removes the two selected notes from the list and from the table, then
            // leaves multiple selection.
            notes.TapOnDeleteCommand.Execute(null);
            ShowsExactly(notes, "c", "d");
            Assert.False(notes.IsMultiItemEnabled);
            Assert.Equal(new[] { "c", "d" }, Stored<Note>().Select(x => x.Id).OrderBy(x => x));
        }

        [Fact]
        public void SwipingToDeleteRemovesTheNoteOnlyWhenConfirmed()
        {
            var notes = SignIn(new Note { Id = "a", Title = "a" });
            // A declined confirmation leaves the note in place; the same command with a confirmed
            // answer deletes it.
            DialogStandIn.ConfirmAnswers.Enqueue(false);
            notes.DeleteNoteCommand.Execute(notes.Notes.Single());
            ShowsExactly(notes, "a");
            DialogStandIn.ConfirmAnswers.Enqueue(true);
            notes.DeleteNoteCommand.Execute(notes.Notes.Single());
            ShowsExactly(notes);
            Assert.Null(Find("a"));
            // Once the last note is gone, the list reports that it has no items.
            AppHost.WaitFor(() => !notes.HasItems);
        }

        [Fact]
        public void SwipingToArchiveMovesTheNoteToTheArchiveAndBack()
        {
            var notes = SignIn(new Note { Id = "a", Title = "a" }, new Note { Title = "b" });
            // Archiving asks for confirmation and moves the note out of the active list; the same
            // command, run from the Archive view, moves it back.
            DialogStandIn.ConfirmAnswers.Enqueue(true);
            notes.ArchiveNoteCommand.Execute(notes.Notes.Single(x => x.Id == "a"));
            ShowsExactly(notes, "b");
            Assert.True(Find("a").IsArchived);

            TapMenu("Archive");
            ShowsExactly(notes, "a");
            DialogStandIn.ConfirmAnswers.Enqueue(true);
            notes.ArchiveNoteCommand.Execute(notes.Notes.Single());
            ShowsExactly(notes);
            TapMenu("Notes");
            ShowsExactly(notes, "a", "b");
        }

        [Fact]
        public void SwipingTheStarMakesANoteAFavourite()
        {
            var notes = SignIn(new Note { Id = "a", Title = "a" });
            // The star command runs without a confirmation and updates both the stored note and
            // the listed one.
            notes.ChangePreferenceNoteCommand.Execute(notes.Notes.Single());
            Assert.True(Find("a").IsPreferred);
            Assert.True(notes.Notes.Single().IsPreferred);
        }

        [Fact]
        public void PrivateNotesAreHiddenWithoutAPinUntilTheActionIsAuthorized()
        {
            // The first start stores the setting and the notes, and the second start over the same
            // data skips the PIN page, so the private note is hidden.
            var data = AppHost.Start(showHelp: false);
            Settings.DisablePIN = true;
            SqlHelper.Save(new Note { Title = "secret", IsPrivate = true });
            SqlHelper.Save(new Note { Title = "open" });
            AppHost.Start(data);
            var notes = AppHost.ViewModel<NotesViewModel>();
            ShowsExactly(notes, "open");

            // A declined prompt leaves the notes page showing, with nothing asked.
            DialogStandIn.ConfirmAnswers.Enqueue(false);
            notes.TapToLockUnlockCommand.Execute(null);
            Assert.IsType<NotesPage>(AppHost.CurrentPage);

            // An accepted prompt opens the PIN page, and leaving it without entering the PIN shows
            // the not-authorized message and keeps the list locked.
            DialogStandIn.ConfirmAnswers.Enqueue(true);
            notes.TapToLockUnlockCommand.Execute(null);
            AppHost.WaitFor(() => AppHost.CurrentPage is PinPage);
            Back();
            Assert.False(notes.IsTemporaryUnlocked);
            Assert.Contains(DialogStandIn.Shown, d => d.Message == Resources.AppResources.The_operation_has_not_been_authorized_);

            DialogStandIn.ConfirmAnswers.Enqueue(true);
            notes.TapToLockUnlockCommand.Execute(null);
            AppHost.WaitFor(() => AppHost.CurrentPage is PinPage);
            // Entering the PIN this time unlocks the list, so the private note appears.
            foreach (var key in new[] { "0", "0", "0", "0" })
                AppHost.ViewModel<PinViewModel>().ButtonPressedCommand.Execute(key);
            ShowsExactly(notes, "open", "secret");

            // No answer is queued here, as locking again needs no confirmation and hides the
            // private note once more.
            notes.TapToLockUnlockCommand.Execute(null);
            ShowsExactly(notes, "open");
        }

        [Fact]
        public void TheColumnsFollowTheOrientation()
        {
            var notes = SignIn();
            // With the landscape setting at 3 and a landscape display, laying out the page sets
            // both the view model and the list's grid to three columns.
            Settings.NumColumnsLandscape = 3;
            DeviceStandIn.Display = new DisplayInfo(1980, 1080, 2.625, DisplayOrientation.Landscape);
            AppHost.CurrentPage.Layout(new Rectangle(0, 0, 754, 411));
            Assert.Equal(3, notes.NumColumns);
            Assert.Equal(3, ((GridLayout)List.LayoutManager).SpanCount);
            DeviceStandIn.Display = DeviceStandIn.PhoneDisplay;
            // Laying the page out in portrait again returns the grid to two columns.
            AppHost.CurrentPage.Layout(new Rectangle(0, 0, 411, 754));
            Assert.Equal(2, ((GridLayout)List.LayoutManager).SpanCount);
        }

        [Fact]
        public void TheMenuManagesTheTagsItsChipsShow()
        {
            SignIn();
            TapMenu("Manage tags");
            AppHost.WaitFor(() => AppHost.CurrentPage is ManageTagsPage);
            var tags = AppHost.ViewModel<ManageTagsViewModel>();
            // Each tag is added by setting its name first, and the menu's chips then list both
            // tags.
            tags.NewTagName = "work";
            tags.AddTagCommand.Execute(null);
            tags.NewTagName = "home";
            tags.AddTagCommand.Execute(null);
            Assert.Equal(new[] { "home", "work" }, Menu.AvailableTags.Select(x => x.Name).OrderBy(x => x));

            // The home chip is selected before the tag is deleted, so the delete must clear it
            // from the selected chips as well as from the available ones and the table.
            TapMenu("home");
            tags.DeleteTagCommand.Execute(tags.Tags.Single(x => x.Name == "home"));
            Assert.Equal(new[] { "work" }, Menu.AvailableTags.Select(x => x.Name));
            Assert.Empty(Menu.SelectedTags);
            Assert.Equal(new[] { "work" }, Stored<Tags>().Select(x => x.Name));
        }

        [Fact]
        public void FromANoteTheTagsPageSetsWhichTagsTheNoteHas()
        {
            // The note starts linked to home only, and the tags page opened from its editor shows
            // that link.
            var notes = SignIn(new Tags { Id = "work", Name = "work" }, new Tags { Id = "home", Name = "home" }, new Note { Id = "n", Title = "n" }, new NoteTags { NoteId = "n", TagId = "home" });
            ShowsExactly(notes, "n");
            List.TapCommand.Execute(new ItemTappedEventArgs { ItemData = notes.Notes.Single() });
            AppHost.WaitFor(() => IsEditor);
            ((Command)Get("TapOnManageTagsCommand")).Execute(null);
            AppHost.WaitFor(() => AppHost.CurrentPage is ManageTagsPage);
            var tags = AppHost.ViewModel<ManageTagsViewModel>();
            Assert.True(tags.Tags.Single(x => x.Name == "home").IsAssociated);
            // Toggling work on and home off leaves the note linked to work alone.
            tags.ChangeAssociationCommand.Execute(tags.Tags.Single(x => x.Name == "work"));
            tags.ChangeAssociationCommand.Execute(tags.Tags.Single(x => x.Name == "home"));
            Assert.Equal(new[] { "work" }, Stored<NoteTags>().Where(x => x.NoteId == "n").Select(x => x.TagId));
        }

        [Fact]
        public void EachNoteKeepsItsTagsWhenAnotherNoteOrTheMenuOpensTheTagsPage()
        {
            var notes = SignIn(new Tags { Id = "home", Name = "home" }, new Tags { Id = "work", Name = "work" },
                new Note { Id = "g", Title = "Groceries" }, new Note { Id = "r", Title = "Recipes" }, new Note { Id = "w", Title = "Work plan" });
            void TapRow(string tag)
            {
                // The tag's row is found by its binding and its gesture recognizer, and a tap is
                // sent to that row itself.
                var row = AppHost.CurrentPage.Descendants().OfType<StackLayout>().Single(x => (x.BindingContext as Tags)?.Name == tag && x.GestureRecognizers.Any());
                ((TapGestureRecognizer)row.GestureRecognizers.Single()).SendTapped(row);
            }
            // Each note is opened in the editor and given one tag from the tags page it opens,
            // then the test returns to the list before the next note.
            foreach (var (title, tag) in new[] { ("Groceries", "home"), ("Recipes", "home"), ("Work plan", "work") })
            {
                ShowsExactly(notes, "Groceries", "Recipes", "Work plan");
                List.TapCommand.Execute(new ItemTappedEventArgs { ItemData = notes.Notes.Single(x => x.Title == title) });
                AppHost.WaitFor(() => IsEditor);
                ((Command)Get("TapOnManageTagsCommand")).Execute(null);
                AppHost.WaitFor(() => AppHost.CurrentPage is ManageTagsPage);
                TapRow(tag);
                Main.Detail.Navigation.PopAsync();
                AppHost.WaitFor(() => IsEditor);
                Back();
            }
            // Opened from the menu, the tags page has no note, so tapping its rows must leave each
            // note's own link unchanged.
            TapMenu("Manage tags");
            AppHost.WaitFor(() => AppHost.CurrentPage is ManageTagsPage);
            TapRow("home");
            TapRow("work");
            Assert.Equal(new[] { "g home", "r home", "w work" }, Stored<NoteTags>().Select(x => x.NoteId + " " + x.TagId).OrderBy(x => x));
        }

        [Fact]
        public void TheMenuTurnsThePinOffAfterAuthorizingAndBackOn()
        {
            SignIn();
            // Turning the PIN off asks for the PIN first, and only after it is entered does the
            // setting change and the menu switch to its enable entry.
            TapMenu("Disable PIN");
            AppHost.WaitFor(() => AppHost.CurrentPage is PinPage);
            foreach (var key in new[] { "0", "0", "0", "0" })
                AppHost.ViewModel<PinViewModel>().ButtonPressedCommand.Execute(key);
            AppHost.WaitFor(() => AppHost.CurrentPage is NotesPage);
            Assert.True(Settings.DisablePIN);
            Assert.True(Menu.IsPinDisabled);
            // Turning the PIN back on takes effect at once, with no PIN asked.
            TapMenu("Enable PIN");
            Assert.False(Settings.DisablePIN);
        }
    }
}

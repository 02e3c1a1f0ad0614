/*
 * Drives the note editor as a person would: plain notes, checklist conversion, item editing and
 * ticking, sorting, tabs, multi-selection, clipboard paste, file import, sharing, colours, flags,
 * tags and the choice between the two note pages. Each test signs in through AppHost with the PIN
 * and opens a new note, optionally with the scroll-compatibility setting on. Where it matters,
 * taps go through the tap gesture or TouchEffect binding found in the page, so the XAML binding is
 * checked together with the command. Results are read back from SqlHelper._sqlConnection. Dialog,
 * file and clipboard answers are queued before the action that uses them.
 */
using System;
using System.IO;
using System.Linq;
using Acr.UserDialogs;
using Rg.Plugins.Popup;
using SafeNotes.Helpers;
using SafeNotes.Models;
using SafeNotes.ViewModels;
using SafeNotes.ViewModels.Popups;
using SafeNotes.Views;
using Syncfusion.ListView.XForms;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace SafeNotes.Tests
{
    public class NoteEditorTests
    {
        /// <summary>
        /// Lines are joined with Environment.NewLine, the same separator the expected note texts
        /// use.
        /// </summary>
        private static readonly string NL = Environment.NewLine;

        /// <summary>
        /// The compatibility setting is written after the app starts but before the note page is
        /// opened, so that page follows it.
        /// </summary>
        private static NotesViewModel SignIn(bool compat = false)
        {
            AppHost.Start(showHelp: false);
            Settings.EnableScrollCompatibiltyMode = compat;
            var pin = AppHost.ViewModel<PinViewModel>();
            foreach (var key in new[] { "0", "0", "0", "0" })
                pin.ButtonPressedCommand.Execute(key);
            AppHost.WaitFor(() => AppHost.CurrentPage is NotesPage);
            // The list's first load has ended, as a person sees it before tapping on: a slow one
            // must not overwrite a later load.
            AppHost.WaitFor(() => DialogStandIn.Shown.Any(d => d.Kind == DialogKind.HideLoading));
            return AppHost.ViewModel<NotesViewModel>();
        }

        /// <summary>
        /// Waits for any BasePage bound to a NoteViewModel, so either NotePage or NotePageCompat is
        /// accepted.
        /// </summary>
        private static NoteViewModel NewNote(NotesViewModel notes = null)
        {
            (notes ?? SignIn()).AddNotesCommand.Execute(null);
            AppHost.WaitFor(() => AppHost.CurrentPage is BasePage && AppHost.CurrentPage.BindingContext is NoteViewModel);
            return AppHost.ViewModel<NoteViewModel>();
        }

        /// <summary>
        /// Puts the lines into the note text, then converts it with the checklist command.
        /// </summary>
        private static NoteViewModel Checklist(params string[] lines)
        {
            var note = NewNote();
            note.Note.Text = string.Join(NL, lines);
            note.TapOnConvertToCheckCommand.Execute(null);
            return note;
        }

        /// <summary>
        /// Callers read storage right after this returns, so the note must already be saved once
        /// the list page is current.
        /// </summary>
        private static void Leave()
        {
            AppHost.CurrentPage.Navigation.PopAsync();
            AppHost.WaitFor(() => AppHost.CurrentPage is NotesPage);
        }

        /// <summary>
        /// Returns null when no row has the id; the delete test relies on that.
        /// </summary>
        private static T Stored<T>(string id) where T : BaseModel, new() => SqlHelper._sqlConnection.Find<T>(id);

        private static string[] Texts(System.Collections.Generic.IEnumerable<NoteItem> items) => items.Select(x => x.Text).ToArray();

        /// <summary>
        /// Only this note's rows with the given completion flag, sorted by Order, so stored order
        /// is checked as well as content.
        /// </summary>
        private static string[] StoredTexts(NoteViewModel note, bool completed) =>
            SqlHelper._sqlConnection.Table<NoteItem>().Where(x => x.NoteId == note.Note.Id && x.IsCompleted == completed).OrderBy(x => x.Order).Select(x => x.Text).ToArray();

        // The row a list draws for an item: its template, with the item as context, inside the list.
        private static View Row(SfListView list, object item)
        {
            // A DataTemplateSelector picks the template for each item; otherwise the list's single
            // template is used.
            var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
            var row = (View)template.CreateContent();
            row.BindingContext = item;
            row.Parent = list;
            return row;
        }

        // A tap on the first view under root that is bound to the command, with the parameter it binds.
        private static void Tap(Element root, System.Windows.Input.ICommand command)
        {
            foreach (var view in new[] { root }.Concat(root.Descendants()).OfType<View>())
            {
                var gesture = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault(g => g.Command == command);
                if (gesture != null || TouchEffect.GetCommand(view) == command)
                {
                    command.Execute(gesture != null ? gesture.CommandParameter : TouchEffect.GetCommandParameter(view));
                    return;
                }
            }
            Assert.Fail("Nothing on the page is bound to the command.");
        }

        /// <summary>
        /// Returns null if the current page has no element with that name.
        /// </summary>
        private static View Part(string name) => AppHost.CurrentPage.FindByName<View>(name);

        // The More button of the page's title bar, tapped with the answer the person picks.
        private static void More(string choice)
        {
            // The choice must be queued before the click, because the click shows the action sheet
            // that takes it.
            DialogStandIn.ActionSheetAnswers.Enqueue(choice);
            ((IButtonController)AppHost.CurrentPage.FindByName<Button>("MoreButton")).SendClicked();
        }

        /// <summary>
        /// Text typed into the controls must be stored when the note is left, and edits made when
        /// it is reopened must be stored again.
        /// </summary>
        [Fact]
        public void ANewNoteIsSavedOnLeavingAndEditedWhenOpenedAgain()
        {
            var notes = SignIn();
            var note = NewNote(notes);
            var page = AppHost.CurrentPage;
            // Setting the controls' Text, rather than the model, checks the bindings to the note.
            page.FindByName<Entry>("TitleEntry").Text = "Groceries";
            page.FindByName<Editor>("MyEditor").Text = "Milk";
            Leave();
            Assert.Equal("Groceries", Stored<Note>(note.Note.Id).Title);
            AppHost.WaitFor(() => notes.Notes.Any(x => x.Title == "Groceries"));

            // Opens the entry from the list, which must show the saved text in the editor.
            notes.OpenNoteCommand.Execute(notes.Notes.First(x => x.Title == "Groceries"));
            AppHost.WaitFor(() => AppHost.CurrentPage is NotePage);
            Assert.Equal("Milk", AppHost.CurrentPage.FindByName<Editor>("MyEditor").Text);
            AppHost.CurrentPage.FindByName<Editor>("MyEditor").Text = "Milk" + NL + "Eggs";
            Leave();
            Assert.Equal("Milk" + NL + "Eggs", Stored<Note>(note.Note.Id).Text);
        }

        // The title bar's Checklist button, tapped as a person taps it: only while it is shown.
        private static void TapChecklist()
        {
            // Looks for the button in the page's title view if there is one, otherwise in the
            // page. Single fails the test if there is not exactly one such button.
            var bar = (Element)NavigationPage.GetTitleView(AppHost.CurrentPage) ?? AppHost.CurrentPage;
            var button = bar.Descendants().OfType<Button>().Single(x => x.Text == "Checklist");
            Assert.True(button.IsVisible);
            ((IButtonController)button).SendClicked();
        }

        [Fact]
        public void TextTurnsIntoAChecklistAndBack()
        {
            // Runs once per page kind, each time after a fresh sign-in.
            foreach (var compat in new[] { false, true })
            {
                var note = NewNote(SignIn(compat));
                note.Note.Text = "Milk" + NL + "Eggs";
                TapChecklist();
                Assert.False(note.Note.IsSingleText);
                Assert.Equal(new[] { "Milk", "Eggs" }, Texts(note.NoteItems));
                // Each text line becomes a stored, uncompleted item in the same order.
                Assert.Equal(new[] { "Milk", "Eggs" }, StoredTexts(note, false));

                TapChecklist();
                Assert.True(note.Note.IsSingleText);
                // Converting back rebuilds the text from the items and removes their rows.
                Assert.Equal("Milk" + NL + "Eggs", Stored<Note>(note.Note.Id).Text);
                Assert.Empty(StoredTexts(note, false));
            }
        }

        /// <summary>
        /// A "Completed tasks:" line splits the text into to-do and done items. Converting back
        /// puts the blank line and header in again.
        /// </summary>
        [Fact]
        public void TheCompletedHeaderSeparatesDoneItemsBothWays()
        {
            // The blank line is dropped: "Milk" is the only to-do item and "Bread" the only done
            // item.
            var note = Checklist("Milk", "", "Completed tasks:", "Bread");
            Assert.Equal(new[] { "Milk" }, Texts(note.NoteItems));
            Assert.Equal(new[] { "Bread" }, Texts(note.NoteItemsCompleted));
            note.TapOnConvertToCheckCommand.Execute(null);
            Assert.Equal("Milk" + NL + NL + "Completed tasks:" + NL + "Bread", note.Note.Text);

            note.TapOnConvertToCheckCommand.Execute(null);
            note.UpdateCompleteStatusCommand.Execute(note.NoteItems[0]);
            note.TapOnConvertToCheckCommand.Execute(null);
            // With Milk ticked, no to-do items remain, so the text starts with the header and no
            // blank line before it.
            Assert.Equal("Completed tasks:" + NL + "Milk" + NL + "Bread", note.Note.Text);
        }

        [Fact]
        public void ItemsAreAddedEditedAndDeleted()
        {
            var note = Checklist("Milk");
            // Tapping on the page checks the add button's binding. The new item becomes
            // CurrentItem in edit mode.
            Tap(AppHost.CurrentPage, note.AddNewNoteItemCommand);
            var item = note.CurrentItem;
            Assert.True(item.IsInEditMode);
            item.Text = "Eggs";
            note.UpdateNoteItemCommand.Execute(item);
            // Ending the edit clears CurrentItem and stores the item after the existing ones.
            Assert.Null(note.CurrentItem);
            Assert.Equal(new[] { "Milk", "Eggs" }, StoredTexts(note, false));

            // Only the capitalisation changes.
            note.SetEditModeCommand.Execute(note.NoteItems[0]);
            note.NoteItems[0].Text = "milk";
            note.UpdateNoteItemCommand.Execute(note.NoteItems[0]);
            Assert.Equal(new[] { "milk", "Eggs" }, StoredTexts(note, false));

            DialogStandIn.ConfirmAnswers.Enqueue(true);
            note.DeleteNoteItemCommand.Execute(item);
            AppHost.WaitFor(() => note.NoteItems.Count == 1);
            Assert.Equal(new[] { "milk" }, StoredTexts(note, false));
            // The to-do count in the tab title follows the deletion.
            Assert.Equal("To do (1)", note.ToDoText);
        }

        /// <summary>
        /// An item whose edit ends with no text is removed instead of stored. This holds even when
        /// it is the only item left.
        /// </summary>
        [Fact]
        public void AnItemLeftEmptyIsDeletedWhenItsEditEnds()
        {
            var note = Checklist("Milk");
            note.AddNewNoteItemCommand.Execute(null);
            var empty = note.CurrentItem;
            note.UpdateNoteItemCommand.Execute(empty);
            Assert.Equal(new[] { "Milk" }, StoredTexts(note, false));

            note.AddNewNoteItemCommand.Execute(null);
            empty = note.CurrentItem;
            // Ticking Milk first leaves the empty item alone in the to-do list. After its edit
            // ends, that list is empty.
            note.UpdateCompleteStatusCommand.Execute(note.NoteItems[0]);
            note.UpdateNoteItemCommand.Execute(empty);
            Assert.Empty(note.NoteItems);
            Assert.Empty(StoredTexts(note, false));
        }

        [Fact]
        public void TickingMovesAnItemToDoneAndUntickingBack()
        {
            var note = Checklist("Milk", "Eggs");
            var list = Part("UnCompletedTaskView").Descendants().OfType<SfListView>().Single();
            // Taps the tick in the row the list would draw for Milk.
            Tap(Row(list, note.NoteItems[0]), note.UpdateCompleteStatusCommand);
            Assert.Equal(new[] { "Eggs" }, Texts(note.NoteItems));
            Assert.Equal(new[] { "Milk" }, Texts(note.NoteItemsCompleted));
            Assert.Equal(new[] { "Milk" }, StoredTexts(note, true));
            Assert.Equal(("To do (1)", "Done (1)"), (note.ToDoText, note.DoneText));

            // The first bound view in the done list is Milk's tick. Unticking appends it after
            // Eggs, both in memory and in storage.
            Tap(Part("CompletedTaskView"), note.UpdateCompleteStatusCommand);
            Assert.Equal(new[] { "Eggs", "Milk" }, Texts(note.NoteItems));
            Assert.Equal(new[] { "Eggs", "Milk" }, StoredTexts(note, false));
        }

        /// <summary>
        /// A sort applies only to the tab shown, and its order is stored. A later move in the bound
        /// list is stored too.
        /// </summary>
        [Fact]
        public void SortingOrdersTheItemsOfTheTabShownAndADragAfterwardsIsStored()
        {
            var note = Checklist("b", "c", "a", "Completed tasks:", "z", "x");
            More("Sort ascending");
            // Sorting the To do tab leaves the done items in their original order, "z" then "x".
            AppHost.WaitFor(() => Texts(note.NoteItems).SequenceEqual(new[] { "a", "b", "c" }));
            Assert.Equal(new[] { "z", "x" }, Texts(note.NoteItemsCompleted));

            // The parameter "1" selects the Done tab.
            note.ChangeSelectedSegmentCommand.Execute("1");
            More("Sort descending");
            AppHost.WaitFor(() => Texts(note.NoteItemsCompleted).SequenceEqual(new[] { "z", "x" }));
            More("Sort ascending");
            // Sorting the Done tab leaves the stored to-do order a, b, c untouched.
            AppHost.WaitFor(() => Texts(note.NoteItemsCompleted).SequenceEqual(new[] { "x", "z" }));
            Assert.Equal(new[] { "a", "b", "c" }, StoredTexts(note, false));

            // A drop with UpdateSource moves the item in the bound list; after a sort, in the sorted one.
            note.NoteItems.Move(0, 2);
            // Moving a from index 0 to 2 turns a, b, c into b, c, a, and that order is stored.
            Assert.Equal(new[] { "b", "c", "a" }, StoredTexts(note, false));
        }

        [Fact]
        public void TheToDoAndDoneTabsSwitchOnBothPages()
        {
            foreach (var compat in new[] { false, true })
            {
                var note = NewNote(SignIn(compat));
                note.TapOnConvertToCheckCommand.Execute(null);
                // The two labels bound to the segment command are the To do and Done tabs, in that
                // order.
                var tabs = AppHost.CurrentPage.Descendants().OfType<Label>().Where(x => x.GestureRecognizers.OfType<TapGestureRecognizer>().Any(g => g.Command == note.ChangeSelectedSegmentCommand)).ToList();
                Assert.Equal(2, tabs.Count);
                Assert.True(note.IsAddToDoVisibile);
                Tap(tabs[1], note.ChangeSelectedSegmentCommand);
                Assert.Equal(1, note.SelectedSegment);
                // The add-item control is shown only on the To do tab (segment 0).
                Assert.False(note.IsAddToDoVisibile);
                Tap(tabs[0], note.ChangeSelectedSegmentCommand);
                Assert.Equal(0, note.SelectedSegment);
            }
        }

        /// <summary>
        /// In multi-selection mode, entering edit mode on one item and selecting another marks both
        /// for copying or deletion.
        /// </summary>
        [Fact]
        public void SelectedItemsAreCopiedOrDeleted()
        {
            var note = Checklist("Milk", "Eggs", "Bread");
            More("Multi selection");
            Assert.True(note.IsMultiItemEnabled);
            // Together these select Milk and Bread but not Eggs.
            note.SetEditModeCommand.Execute(note.NoteItems[0]);
            note.UpdateSelectedStatusCommand.Execute(note.NoteItems[2]);
            DialogStandIn.ConfirmAnswers.Enqueue(true);
            note.TapOnCopyCommand.Execute(null);
            // Selected texts are copied in list order, joined by new lines.
            AppHost.WaitFor(() => DeviceStandIn.ClipboardText == "Milk" + NL + "Bread");

            DialogStandIn.ConfirmAnswers.Enqueue(true);
            note.TapOnDeleteCommand.Execute(null);
            AppHost.WaitFor(() => !note.IsMultiItemEnabled);
            // Deleting leaves only Eggs, exits multi-selection and shows the add control and
            // reminder icons again.
            Assert.Equal(new[] { "Eggs" }, StoredTexts(note, false));
            Assert.True(note.IsAddToDoVisibile && note.ShowReminderIcons);

            More("Multi selection");
            note.DisableMultiSelectionCommand.Execute(null);
            Assert.False(note.IsMultiItemEnabled);
            // Turning the mode off must clear every item's selection.
            Assert.All(note.NoteItems, x => Assert.False(x.IsSelected));
            Assert.True(note.ShowReminderIcons);
        }

        [Fact]
        public void TextIsPastedFromTheClipboard()
        {
            var note = NewNote();
            note.Note.Text = "Milk";
            DeviceStandIn.ClipboardText = "Eggs" + NL + "Bread";
            More("Paste from clipboard");
            // On a text note, the clipboard text is appended after a new line.
            AppHost.WaitFor(() => note.Note.Text == "Milk" + NL + "Eggs" + NL + "Bread");

            var list = Checklist("Milk");
            DeviceStandIn.ClipboardText = "Eggs" + NL + "Bread";
            More("Paste from clipboard");
            // On a checklist, each clipboard line becomes a stored item after the existing ones.
            AppHost.WaitFor(() => StoredTexts(list, false).Length == 3);
            Assert.Equal(new[] { "Milk", "Eggs", "Bread" }, Texts(list.NoteItems));
        }

        [Fact]
        public void ATextFileIsImported()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            File.WriteAllText(file, "Eggs" + NL + "Bread");
            var note = Checklist("Milk");
            // The picker receives this queued path when the import asks for a file.
            DeviceStandIn.FilePicks.Enqueue(file);
            More("Import text from TXT file");
            AppHost.WaitFor(() => note.NoteItems.Count == 3);
            Assert.Equal(new[] { "Milk", "Eggs", "Bread" }, StoredTexts(note, false));
            // The tab count is refreshed after the imported lines are added.
            AppHost.WaitFor(() => note.ToDoText == "To do (3)");
        }

        [Fact]
        public void TheNoteIsSharedAsText()
        {
            var note = NewNote();
            note.Note.Title = "Groceries";
            note.Note.Text = "Milk";
            More("Share note");
            AppHost.WaitFor(() => DeviceStandIn.Shares.Count == 1);
            // The shared text is the title, a blank line, the text, a blank line and the signature
            // line.
            Assert.Equal("Groceries" + NL + NL + "Milk" + NL + NL + "Generated with Safe Notes", ((ShareTextRequest)DeviceStandIn.Shares[0]).Text);
        }

        [Fact]
        public void TheBackgroundAndTextColoursArePickedFromTheTilesAndStored()
        {
            var notes = SignIn();
            var note = NewNote(notes);
            note.Note.Title = "Colours";
            note.TapOnChangeColorCommand.Execute(null);
            Assert.True(Part("ColorView").IsVisible);
            var lists = Part("ColorView").Descendants().OfType<SfListView>().ToArray();
            var yellow = note.AvailableBackgroundColors.First(x => x.Name == "#FFF475");
            // The first colour list holds background tiles. Picking one marks it selected and sets
            // the navigation bar colour.
            Tap(Row(lists[0], yellow), note.SelectBackgroundColorCommand);
            Assert.True(yellow.IsSelected);
            AppHost.WaitFor(() => ((NavigationPage)Application.Current.MainPage).BarBackgroundColor == Color.FromHex("#FFF475"));
            // The second list holds text colours. A picked colour becomes InverseColor.
            Tap(Row(lists[1], note.AvailableTextColors.First(x => x.Name == "#F28B82")), note.SelectTextColorCommand);
            Assert.Equal(Color.FromHex("#F28B82"), note.InverseColor);
            Tap(Row(lists[1], note.AvailableTextColors.First(x => x.IsAuto)), note.AutoColorCommand);
            // The auto tile uses the contrast colour computed for the chosen background.
            Assert.Equal(Logic.GetContrast(Color.FromHex("#FFF475"), true), note.InverseColor);

            // The last text tile opens the colour picker popup.
            Tap(Row(lists[1], note.AvailableTextColors.Last()), note.PickColorCommand);
            var picker = (ColorPickerViewModel)PopupStandIn.Stack.Last().Content.BindingContext;
            picker.SelectedColor = Color.FromHex("#123456");
            picker.SaveCommand.Execute(null);
            // "#123456" has no alpha, so it is stored as "#FF123456", and Settings keeps it as the
            // latest custom colour.
            AppHost.WaitFor(() => note.Note.TextColor == "#FF123456");
            Assert.Equal("#FF123456", Settings.LatestCustomColor);
            Leave();
            var stored = Stored<Note>(note.Note.Id);
            Assert.Equal(("#FFF475", "#FF123456"), (stored.BackgroundColor, stored.TextColor));

            // Opening it again and leaving unchanged does not mark it edited.
            AppHost.WaitFor(() => notes.Notes.Any(x => x.Id == stored.Id));
            notes.OpenNoteCommand.Execute(notes.Notes.First(x => x.Id == stored.Id));
            AppHost.WaitFor(() => AppHost.CurrentPage is NotePage);
            Leave();
            // UpdatedAt must not change when the note is opened and left without edits.
            Assert.Equal(stored.UpdatedAt, Stored<Note>(stored.Id).UpdatedAt);
        }

        [Fact]
        public void TheNoteIsMadeFavouritePrivateVisibleAndDeleted()
        {
            var notes = SignIn();
            var note = NewNote(notes);
            // The footer's favourite and lock taps are stored at once. Making the note private
            // shows an alert.
            Tap(Part("FooterView"), note.TapOnPreferredCommand);
            Assert.True(Stored<Note>(note.Note.Id).IsPreferred);
            Tap(Part("FooterView"), note.TapOnLockUnlockCommand);
            Assert.True(Stored<Note>(note.Note.Id).IsPrivate);
            Assert.Contains(DialogStandIn.Shown, d => d.Kind == DialogKind.Alert);
            Tap(Part("FooterView"), note.TapOnLockUnlockCommand);
            Assert.False(Stored<Note>(note.Note.Id).IsPrivate);

            var id = note.Note.Id;
            DialogStandIn.ConfirmAnswers.Enqueue(true);
            // Deleting through the More menu, once confirmed, returns to the list and removes the
            // row.
            More("Delete");
            AppHost.WaitFor(() => AppHost.CurrentPage is NotesPage);
            Assert.Null(Stored<Note>(id));
        }

        [Fact]
        public void TagsAreAddedFromTheNoteAndAChipRemovesOne()
        {
            var notes = SignIn();
            // The tag is saved before the note opens, so the tags page lists exactly this one.
            SqlHelper.Save(new Tags { Name = "Home" });
            var note = NewNote(notes);
            note.TapOnManageTagsCommand.Execute(null);
            AppHost.WaitFor(() => AppHost.CurrentPage is ManageTagsPage);
            var tags = AppHost.ViewModel<ManageTagsViewModel>();
            // Links the tag to the note. Back on the note page, it shows as the single chip.
            tags.ChangeAssociationCommand.Execute(tags.Tags.Single());
            AppHost.CurrentPage.Navigation.PopAsync();
            AppHost.WaitFor(() => AppHost.CurrentPage is NotePage && note.SelectedLabels.Count == 1);

            // Tapping the chip removes the tag from the note and deletes its NoteTags row.
            Tap(Part("TagView"), note.RemoveSelectedTagCommand);
            Assert.Empty(note.SelectedLabels);
            Assert.Empty(SqlHelper._sqlConnection.Table<NoteTags>().Where(x => x.NoteId == note.Note.Id));
        }

        /// <summary>
        /// The setting picks NotePageCompat or NotePage. Parts are matched by type name; the last
        /// three are required only on NotePage.
        /// </summary>
        [Fact]
        public void TheSettingChoosesTheCompatPageAndBothShowTheirParts()
        {
            foreach (var compat in new[] { false, true })
            {
                NewNote(SignIn(compat));
                Assert.IsType(compat ? typeof(NotePageCompat) : typeof(NotePage), AppHost.CurrentPage);
                var parts = AppHost.CurrentPage.Descendants().Select(x => x.GetType().Name).ToList();
                foreach (var part in new[] { "CustomEditor", "UnCompletedTaskView", "CompletedTaskView", "PhotoAudioViewer", "AudioRecorderView", "ColorListView" })
                    Assert.Contains(part, parts);
                if (!compat)
                    foreach (var part in new[] { "CustomEntry", "TagListView", "NoteFooterView" })
                        Assert.Contains(part, parts);
            }
        }
    }
}

/*
 * Backs a page where the user reorders one group of notes, either the preferred ones or the rest,
 * chosen by IsPreferredNotes. LoadNotes reads the notes and their items through SqlHelper into
 * Notes in stored Order. The sort commands rewrite Order for every non-archived note of the group
 * in one transaction and then reload. While the page is shown, any change to Notes triggers
 * Notes_CollectionChanged, which writes the new positions back as Order; the shouldReorder flag
 * keeps LoadNotes' own changes from being written.
 */
using Acr.UserDialogs;
using SafeNotes.Helpers;
using SafeNotes.Models;
using SafeNotes.Resources;
using SafeNotes.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafeNotes.ViewModels
{
    [Preserve(AllMembers = true)]
    internal class OrderNotesViewModel : BaseViewModel
    {
        /// <summary>
        /// Initialised here so LoadNotes, called from the constructor, can fill it with
        /// ReplaceRange.
        /// </summary>
        private ObservableRangeCollection<Note> m_notes = new ObservableRangeCollection<Note>();

        private Command m_orderAlphabeticallyASCCommand;

        private Command m_orderAlphabeticallyDESCCommand;

        /// <summary>
        /// False while LoadNotes rebuilds Notes; collection changes are saved as new Order values
        /// only while it is true.
        /// </summary>
        private bool shouldReorder;

        public ObservableRangeCollection<Note> Notes
        {
            get => m_notes; set
            {
                if (m_notes == value)
                    return;
                m_notes = value;
                OnPropertyChanged(nameof(Notes));
            }
        }

        public Command OrderAlphabeticallyASCCommand
        {
            get => m_orderAlphabeticallyASCCommand; set
            {
                if (m_orderAlphabeticallyASCCommand == value)
                    return;
                m_orderAlphabeticallyASCCommand = value;
                OnPropertyChanged(nameof(OrderAlphabeticallyASCCommand));
            }
        }

        public Command OrderAlphabeticallyDESCCommand
        {
            get => m_orderAlphabeticallyDESCCommand; set
            {
                if (m_orderAlphabeticallyDESCCommand == value)
                    return;
                m_orderAlphabeticallyDESCCommand = value;
                OnPropertyChanged(nameof(OrderAlphabeticallyDESCCommand));
            }
        }

        public bool IsPreferredNotes { get; }

        public OrderNotesViewModel(bool isPreferredNotes)
        {
            IsPreferredNotes = isPreferredNotes;

            // OrderAlphabeticallyASC opens a menu of six sort choices, while
            // OrderAlphabeticallyDESC asks for confirmation and sorts by title descending. Neither
            // command has a canExecute check.
            OrderAlphabeticallyASCCommand = new Command(async () => await OrderAlphabeticallyASC());
            OrderAlphabeticallyDESCCommand = new Command(async () => await OrderAlphabeticallyDESC());

            // Reads the local database synchronously, so Notes is filled before the constructor
            // returns.
            LoadNotes();
            Utils.SetNavigationBarColor();
        }

        private void LoadNotes()
        {
            // Cleared first, so the ReplaceRange, item loading and ad insertion below change Notes
            // without being saved as a reorder.
            shouldReorder = false;

            // A private note is listed only when the PIN is enabled (the app was opened with it),
            // the app is temporarily unlocked, or the note is not private, as on the notes list.
            // Ties in Order fall back to newest created first.
            var _notes = SqlHelper.GetAll<Note>()
                                    .Where(x => ((!Settings.DisablePIN || MyController.IsTemporaryUnlocked || !x.IsPrivate) && //if is not private
                                                !x.IsArchived && // if is not archived
                                                x.IsPreferred == IsPreferredNotes)) // match with the order by
                                    .OrderBy(x => x.Order)
                                    .ThenByDescending(x => x.CreatedAt)
                                    .ToList();

            Notes.ReplaceRange(_notes);

            List<NoteItem> _items = SqlHelper.GetAll<NoteItem>();

            foreach (var note in Notes)
            {
                // Each note's items are attached in display order: unfinished before completed
                // (false sorts before true), then by Order, then oldest created first.
                List<NoteItem> _list = _items.Where(x => x.NoteId == note.Id)
                                     .OrderBy(x => x.IsCompleted)
                                     .ThenBy(x => x.Order)
                                     .ThenBy(x => x.CreatedAt)
                                     .ToList();

                // Cleared before adding, so the list holds only this query's items.
                note.NoteItems.Clear();
                note.NoteItems.AddRange(_list);
            }

            // With more than five notes, an ad placeholder goes to index 4 and shows as the fifth
            // row; with five or fewer, no ad is added. Notes_CollectionChanged skips the
            // placeholder when numbering.
            if (CanShowAds && Notes.Count > 5)
            {
                var noteAds = new Note()
                {
                    IsAds = true
                };

                Notes.Insert(4, noteAds);
            }

            shouldReorder = true;
        }

        private async Task OrderAlphabeticallyDESC()
        {
            if (await UserDialogs.Instance.ConfirmAsync(AppResources.DoyouwanttoordernotesalphabeticallyDESC, AppResources.Attention, AppResources.Yes, AppResources.No))
            {
                // Unlike LoadNotes, this query has no private-note filter, so private notes of the
                // group get new Order values too, even when they are hidden from the list. Ties in
                // title fall back to text, then to newest created first.
                List<Note> _notes = SqlHelper.GetTable<Note>()
                                                .Where(x => !x.IsArchived && x.IsPreferred == IsPreferredNotes)
                                                .OrderByDescending(x => x.Title)
                                                .ThenByDescending(x => x.Text)
                                                .ThenByDescending(x => x.CreatedAt)
                                                .ToList();


                // All Order updates go in one transaction, committed after the loop.
                SqlHelper._sqlConnection.BeginTransaction();
                int i = 0;
                foreach (Note note in _notes)
                {
                    // Numbering starts at 0: the first note in sorted order gets Order 0, the next
                    // 1, and so on, and LoadNotes then sorts by these values.
                    note.Order = i++;
                    SqlHelper.Save(note, false);
                }
                SqlHelper._sqlConnection.Commit();

                // Reloads so the list shows the stored order; shouldReorder is off during the
                // reload, so nothing is written a second time.
                LoadNotes();
            }
        }

        private async Task OrderAlphabeticallyASC()
        {
            // On non-Android platforms this string is passed as the destructive button, while the
            // Cancel resource is the cancel button; either one sorts nothing.
            string destructive = AppResources.Delete;

            string sortAsc = AppResources.SortByAlphabeticallyAsc;
            string sortDesc = AppResources.SortByAlphabeticallyDesc;

            string sortCreatedAsc = AppResources.SortCreatedAtAsc;
            string sortCreatedDesc = AppResources.SortCreatedAtDesc;

            string sortUpdatedAsc = AppResources.SortUpdatedAtAsc;
            string sortUpdatedDesc = AppResources.SortUpdatedAtDesc;

            // Six choices; the selected text is matched against these same strings below to pick
            // the ordering.
            List<string> items = new List<string>()
            {
                sortAsc,
                sortDesc,
                sortCreatedAsc,
                sortCreatedDesc,
                sortUpdatedAsc,
                sortUpdatedDesc,
            };
            string output;
            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android the destructive slot is given an empty string, and below an empty
                // result is treated like Cancel.
                output = await UserDialogs.Instance.ActionSheetAsync(AppResources.SortBy, "", AppResources.Cancel, App.CancellationSource.Token, items.ToArray());
            }
            else
            {
                output = await UserDialogs.Instance.ActionSheetAsync(AppResources.SortBy, AppResources.Cancel, destructive, App.CancellationSource.Token, items.ToArray());
            }

            // Cancel, an empty result or the destructive entry returns without touching the
            // database.
            if (output.Equals(AppResources.Cancel) || output.Equals("") || output.Equals(destructive))
            {
                return;
            }

            List<Note> _notes;

            if (output.Equals(sortAsc))
            {
                _notes = SqlHelper.GetTable<Note>().Where(x => !x.IsArchived
                    && x.IsPreferred == IsPreferredNotes)
                    .OrderBy(x => x.Title)
                    .ThenBy(x => x.Text)
                    .ThenByDescending(x => x.CreatedAt)
                    .ToList();
            }
            else if (output.Equals(sortDesc))
            {
                _notes = SqlHelper.GetTable<Note>().Where(x => !x.IsArchived
                    && x.IsPreferred == IsPreferredNotes)
                    .OrderByDescending(x => x.Title)
                    .ThenByDescending(x => x.Text)
                    .ThenByDescending(x => x.CreatedAt)
                    .ToList();
            }
            else if (output == sortCreatedAsc)
            {
                _notes = SqlHelper.GetTable<Note>().Where(x => !x.IsArchived
                    && x.IsPreferred == IsPreferredNotes)
                    .OrderBy(x => x.CreatedAt)
                    .ToList();
            }
            else if (output == sortCreatedDesc)
            {
                _notes = SqlHelper.GetTable<Note>().Where(x => !x.IsArchived
                    && x.IsPreferred == IsPreferredNotes)
                    .OrderByDescending(x => x.CreatedAt)
                    .ToList();
            }
            else if (output == sortUpdatedAsc)
            {
                _notes = SqlHelper.GetTable<Note>().Where(x => !x.IsArchived
                    && x.IsPreferred == IsPreferredNotes)
                    .OrderBy(x => x.UpdatedAt)
                    .ToList();
            }
            else
            {
                // Reached for the updated-descending choice and for any other text the sheet
                // returns, which then orders by newest updated first.
                _notes = SqlHelper.GetTable<Note>().Where(x => !x.IsArchived
                    && x.IsPreferred == IsPreferredNotes)
                    .OrderByDescending(x => x.UpdatedAt)
                    .ToList();
            }

            // Same numbering as the confirm-based sort: Order 0 upward in the chosen order, saved
            // in one transaction.
            SqlHelper._sqlConnection.BeginTransaction();
            int i = 0;
            foreach (Note note in _notes)
            {
                note.Order = i++;
                SqlHelper.Save(note, false);
            }
            SqlHelper._sqlConnection.Commit();

            LoadNotes();
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribed only while the page is visible and removed in OnDisappearing, so the
            // handler is added once per appearance.
            Notes.CollectionChanged += Notes_CollectionChanged;
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            Notes.CollectionChanged -= Notes_CollectionChanged;
        }

        private void Notes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (shouldReorder)
            {
                int i = 0;
                // Raised whenever a change arrives while shouldReorder is on, even if no Order
                // value ends up different.
                MyController.ShouldResetNotes = true;
                SqlHelper._sqlConnection.BeginTransaction();
                foreach (Note note in Notes)
                {
                    // The ad placeholder is skipped and takes no number, so the notes after it
                    // keep consecutive values: with six notes and the ad at index 4, the notes at
                    // list indexes 5 and 6 get Order 4 and 5.
                    if (!note.IsAds)
                    {
                        // Only notes whose position changed are written, so moving one note
                        // rewrites just the notes between its old and new places.
                        if (note.Order != i)
                        {
                            note.Order = i;
                            SqlHelper.Save(note, false);
                        }
                        i++;
                    }

                }
                SqlHelper._sqlConnection.Commit();
            }
        }
    }
}

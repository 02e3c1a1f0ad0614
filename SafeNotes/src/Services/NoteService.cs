/*
 * Stores and reshapes note content through SqlHelper and DataManager. It creates notes with tag
 * links, loads checklist items split into open and completed collections, and converts a note
 * between single-text and checklist forms. A line made of AppResources.CompletedTasks plus ":" is
 * written by ConvertCheckBoxesToText and read back by ConvertTextToCheckboxes and ImportText to
 * tell the two groups apart. Item position comes from the Order field, with CreatedAt as tiebreak
 * when loading. Bulk writes run between BeginTransaction and Commit on SqlHelper._sqlConnection.
 * User-facing steps use Acr.UserDialogs and the Xamarin.Essentials file picker, share sheet and
 * clipboard.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SafeNotes.ClassManagers;
using SafeNotes.Helpers;
using SafeNotes.Models;
using SafeNotes.Resources;
using SafeNotes.Views.Popups;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;


namespace SafeNotes.Services
{
    /// <summary>
    /// Tells the Xamarin linker to keep every member of this class.
    /// </summary>
    [Preserve(AllMembers = true)]
    class NoteService : INoteService
    {


        /// <summary>
        /// Saves the note before creating tag links, because each NoteTags row is built from
        /// note.Id. A null tags collection skips linking, and both returned item collections start
        /// empty.
        /// </summary>
        public (Note, ObservableRangeCollection<NoteItem>, ObservableRangeCollection<NoteItem>) CreateNewNote(ObservableRangeCollection<Tags> tags)
        {
            Note note = new Note { IsSingleText = true };
            ObservableRangeCollection<NoteItem> noteItems = new ObservableRangeCollection<NoteItem>();
            ObservableRangeCollection<NoteItem> noteItemsCompleted = new ObservableRangeCollection<NoteItem>();
            SqlHelper.Save(note, true);

            if (tags != null)
            {
                foreach (var tag in tags)
                {
                    SqlHelper.Save(new NoteTags { NoteId = note.Id, TagId = tag.Id }, true);
                }
            }

            return (note, noteItems, noteItemsCompleted);
        }
        /// <summary>
        /// Builds the text form of a checklist and deletes every item of the note from the
        /// database. Open items come first, one per line. If there are completed items, they follow
        /// under the completed-tasks header. With open A, B and completed C the result is "A", "B",
        /// a blank line, the header line, then "C". With only completed items the header is the
        /// first line. The note's Text is cleared, and the built string is returned rather than
        /// stored on the note.
        /// </summary>
        public string ConvertCheckBoxesToText(Note note)
        {
            var time = Stopwatch.StartNew();

            // Items are sorted by Order, then CreatedAt, so items sharing an Order keep creation
            // order.
            var toDo = SqlHelper.GetTable<NoteItem>().Where(x => x.NoteId == note.Id && !x.IsCompleted).OrderBy(x => x.Order).ThenBy(x => x.CreatedAt).ToList();

            int index = 0;
            note.Text = "";

            StringBuilder originalText = new StringBuilder();

            // All the deletes below are committed together at the Commit call.
            SqlHelper._sqlConnection.BeginTransaction();

            foreach (var item in toDo)
            {
                if (index != 0)
                {
                    originalText.Append(Environment.NewLine);
                }

                originalText.Append(item.Text);
                index++;
                SqlHelper.Delete(item);
            }

            var completedTasks = SqlHelper.GetTable<NoteItem>().Where(x => x.NoteId == note.Id && x.IsCompleted).OrderBy(x => x.Order).ThenBy(x => x.CreatedAt).ToList();

            if (completedTasks.Any())
            {
                // index counts the open items already written. The blank separator line is added
                // only when at least one open item precedes the header.
                if (index != 0)
                {
                    originalText.Append(Environment.NewLine + Environment.NewLine);
                }

                originalText.Append(AppResources.CompletedTasks + ":");

                foreach (var item in completedTasks)
                {
                    originalText.Append(Environment.NewLine);

                    originalText.Append(item.Text);
                    index++;
                    SqlHelper.Delete(item);
                }
            }

            SqlHelper._sqlConnection.Commit();

            time.Stop();
            return originalText.ToString();
        }

        /// <summary>
        /// Reverses ConvertCheckBoxesToText by saving one NoteItem per non-blank line of note.Text.
        /// Lines before the first line starting with the completed-tasks text are open. That line
        /// and everything after it are completed. The exact header line is skipped, but a line that
        /// only starts with the header text is kept as a completed item. Order counts only kept
        /// lines, so for "A", "", header, "C" the result is A with Order 0 open and C with Order 1
        /// completed.
        /// </summary>
        public (List<NoteItem>, List<NoteItem>) ConvertTextToCheckboxes(Note note)
        {
            List<NoteItem> noteItems = new List<NoteItem>();
            List<NoteItem> noteItemsCompleted = new List<NoteItem>();

            // StringSplitOptions.None keeps empty entries, and the blank-line check below drops
            // them.
            var lines = note.Text.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

            int order = 0;
            bool isCompleted = false;
            var time = Stopwatch.StartNew();
            SqlHelper._sqlConnection.BeginTransaction();
            foreach (var line in lines)
            {
                if (!isCompleted && line.StartsWith(AppResources.CompletedTasks))
                {
                    isCompleted = true;
                }

                if (!string.IsNullOrWhiteSpace(line) && !line.Equals(AppResources.CompletedTasks + ":"))
                {
                    var noteItem = new NoteItem { NoteId = note.Id, Text = line, Order = order++, IsCompleted = isCompleted };
                    SqlHelper.Save(noteItem);
                    if (!noteItem.IsCompleted)
                    {
                        noteItems.Add(noteItem);
                    }
                    else
                    {
                        noteItemsCompleted.Add(noteItem);
                    }
                }
            }
            SqlHelper._sqlConnection.Commit();
            time.Stop();
            return (noteItems, noteItemsCompleted);
        }


        /// <summary>
        /// Combines LoadNoteItems with the note's images and audio recordings. Both media lists are
        /// filtered to this note in memory and ordered by CreatedAt before being added to new
        /// observable collections.
        /// </summary>
        public (ObservableRangeCollection<NoteItem>, ObservableRangeCollection<NoteItem>, ObservableRangeCollection<NoteImage>, ObservableRangeCollection<NoteAudio>) LoadNoteData(Note note)
        {
            var (noteItems, noteItemsCompleted) = LoadNoteItems(note);

            var noteImages = new ObservableRangeCollection<NoteImage>();
            var noteAudios = new ObservableRangeCollection<NoteAudio>();

            var images = SafeNotes.ClassManagers.DataManager.NoteImage.GetAllQuery("select Id, NoteId from NoteImage").Where(x => x.NoteId == note.Id).OrderBy(x => x.CreatedAt).ToList();
            noteImages.AddRange(images, NotifyCollectionChangedAction.Add);

            var audios = SafeNotes.ClassManagers.DataManager.NoteAudio.GetAll().Where(x => x.NoteId == note.Id).OrderBy(x => x.CreatedAt).ToList();
            noteAudios.AddRange(audios, NotifyCollectionChangedAction.Add);


            return (noteItems, noteItemsCompleted, noteImages, noteAudios);
        }

        /// <summary>
        /// Fetches all items, keeps those of this note sorted by Order then CreatedAt, and attaches
        /// notifications. The two returned collections keep that sorted order, split by
        /// IsCompleted.
        /// </summary>
        public (ObservableRangeCollection<NoteItem>, ObservableRangeCollection<NoteItem>) LoadNoteItems(Note note)
        {
            var noteItemGather = DataManager.NoteItem.GetAll().Where(x => x.NoteId == note.Id).OrderBy(x => x.Order).ThenBy(x => x.CreatedAt).ToList();

            var notifications = DataManager.Notification.GetAll();
            foreach (var noteItem in noteItemGather)
            {
                // Only the first notification whose NoteItemId matches is attached.
                noteItem.NoteItemNotification = notifications.FirstOrDefault(x => x.NoteItemId == noteItem.Id);
                // An item counts as expired only when it has a notification whose time is earlier
                // than the current local time. Items without a notification are never marked
                // expired.
                noteItem.IsNotificationExpired = noteItem.NoteItemNotification != null && noteItem.NoteItemNotification.NotificationTime.Value < DateTime.Now;
            }

            var noteItems = new ObservableRangeCollection<NoteItem>(noteItemGather.Where(x => !x.IsCompleted));

            var noteItemsCompleted = new ObservableRangeCollection<NoteItem>(noteItemGather.Where(x => x.IsCompleted));

            return (noteItems, noteItemsCompleted);
        }




        /// <summary>
        /// Copies only the display fields into a new Note. Id is not set, and items, tags, images
        /// and audio of the source are not copied.
        /// </summary>
        public Note CopyNote(Note note)
        {
            return new Note
            {
                Title = note.Title,
                IsSingleText = note.IsSingleText,
                Text = note.Text,
                BackgroundColor = note.BackgroundColor,
                TextColor = note.TextColor,
                IsPreferred = note.IsPreferred
            };
        }

        public IEnumerable<MyColor> GetAvailableColors(bool forText, string customColor = null)
        {
            return SafeNotes.Helpers.Utils.GetAvailableColors(forText, customColor);
        }


        /// <summary>
        /// Lets the user pick a file and turns its lines into new open items of the note. It
        /// returns null on cancel, on a name without ".txt", on a single-text note, and on any
        /// exception. Otherwise it returns the saved items. The cache is cleaned in the finally
        /// block on every path.
        /// </summary>
        public async Task<IEnumerable<NoteItem>> ImportText(Note note, int order)
        {
            try
            {
                int lag = 0;
                try
                {
                    var toDo = new List<NoteItem>();

                    var file = await FilePicker.PickAsync();
                    if (file == null)
                    {
                        return null;
                    }

                    // The check matches ".txt" anywhere in the file name, not only at its end.
                    if (!file.FileName.Contains(".txt"))
                    {
                        await Task.Delay(100);
                        Acr.UserDialogs.UserDialogs.Instance.Alert(AppResources.You_can_only_import_text_files);
                        return null;
                    }

                    // The title is replaced by the file name only when the note already has a
                    // non-null title.
                    if (note.Title != null)
                    {
                        note.Title = file.FileName;
                    }

                    var fileBytes = Helpers.Utils.StreamToBytes(await file.OpenReadAsync());

                    // A single-text note takes the whole decoded file as its text, and no items
                    // are returned.
                    if (note.IsSingleText)
                    {
                        note.Text = Encoding.Default.GetString(fileBytes);
                        return null;
                    }

                    var lines = Encoding.Default.GetString(fileBytes).Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

                    foreach (var line in lines)
                    {
                        // Uses the same blank-line and header filter as ConvertTextToCheckboxes,
                        // but every kept line is open. Starting at order 5, the lines "x", "", "y"
                        // become items with Order 5 and 6.
                        if (!string.IsNullOrWhiteSpace(line) && !line.Equals(AppResources.CompletedTasks + ":"))
                        {
                            var item = new NoteItem { NoteId = note.Id, Text = line, Order = order++, IsCompleted = false };
                            SqlHelper.Save(item);
                            toDo.Add(item);
                        }
                    }

                    return toDo;
                }
                catch (Exception)
                {
                    // Records the failure so the alert is shown after leaving the catch block.
                    // Execution then reaches the final return null.
                    lag = 1;
                }
                
                switch (lag) 
                {
                    case 1:
                        await Task.Delay(100);
                        Acr.UserDialogs.UserDialogs.Instance.Alert(AppResources.Cannot_import_this_file);
                        break;
                }
            }
            finally
            {
                SafeNotes.Helpers.Utils.CleanCache();
            }
           return null;
        }

        /// <summary>
        /// Builds a plain-text version of the note and opens the platform share sheet. The
        /// empty-note toast applies only to single-text notes with no title and no text. The text
        /// is the title followed by a blank line, then either the note text or the to-do and
        /// completed sections, then a closing footer line.
        /// </summary>
        public async Task ShareNote(Note note, ObservableRangeCollection<NoteItem> noteItems, ObservableRangeCollection<NoteItem> noteItemsCompleted)
        {
            if (string.IsNullOrEmpty(note.Title) && string.IsNullOrEmpty(note.Text) && note.IsSingleText)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast(AppResources.You_cannot_share_an_empty_note__You_have_so_many_things_to_write__Do_it_and_then_share_it);
                return;
            }

            StringBuilder text = new StringBuilder();

            if (!string.IsNullOrEmpty(note.Title))
            {
                text.Append(note.Title + Environment.NewLine + Environment.NewLine);
            }

            if (note.IsSingleText && !string.IsNullOrEmpty(note.Text))
            {
                text.Append(note.Text + Environment.NewLine);
            }

            if (!note.IsSingleText)
            {
                // Each section and its heading appear only when that collection has items.
                if (noteItems.Any())
                {
                    text.Append(Environment.NewLine + AppResources.ToDo + ":" + Environment.NewLine);
                    foreach (var todo in noteItems)
                    {
                        text.Append(todo.Text + Environment.NewLine);
                    }
                }

                if (noteItemsCompleted.Any())
                {
                    text.Append(Environment.NewLine + AppResources.CompletedTasks + ":" + Environment.NewLine);
                    foreach (var completedTasks in noteItemsCompleted)
                    {
                        text.Append(completedTasks.Text + Environment.NewLine);
                    }
                }
            }

            text.Append(Environment.NewLine + "Generated with Safe Notes");

            try
            {
                await Share.RequestAsync(new ShareTextRequest
                {
                    Text = text.ToString(),
                    Title = AppResources.My_note,
                    Subject = note.Title ?? ""
                });
            }
            catch (Exception e)
            {
                // Share failures are reported as an App Center event carrying the exception
                // message, and the user gets a toast.
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Exception NoteViewModel_TapOnShare", new Dictionary<string, string> { { "Exception", e.Message ?? "" } });
                Acr.UserDialogs.UserDialogs.Instance.Toast(AppResources.Cannot_share_your_note_right_now_);
            }
        }

        /// <summary>
        /// Union joins the selected items from both collections without duplicates. Each item is
        /// removed from both collections, since it belongs to only one, and is then deleted from
        /// the database. Nothing changes unless the user confirms.
        /// </summary>
        public async Task DeleteSelectedNotes(ObservableRangeCollection<NoteItem> noteItems, ObservableRangeCollection<NoteItem> noteItemsCompleted)
        {
            List<NoteItem> toDelete = noteItems.Where(x => x.IsSelected).Union(noteItemsCompleted.Where(y => y.IsSelected)).ToList();

            if (toDelete.Any())
            {
                if (await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(AppResources.Do_you_want_to_delete_these_items_))
                {
                    foreach (var item in toDelete)
                    {
                        noteItems.Remove(item);
                        noteItemsCompleted.Remove(item);
                        SqlHelper.Delete(item);
                    }
                }
            }
            else
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast(AppResources.No_items_selected);
            }
        }

        /// <summary>
        /// Selected open items come first, then selected completed ones. After confirmation their
        /// texts are joined with newlines onto the clipboard.
        /// </summary>
        public async Task CopySelectedNoteItems(ObservableRangeCollection<NoteItem> noteItems, ObservableRangeCollection<NoteItem> noteItemsCompleted)
        {
            List<NoteItem> toCopy = noteItems.Where(x => x.IsSelected).Union(noteItemsCompleted.Where(y => y.IsSelected)).ToList();

            if (toCopy.Any())
            {
                if (await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(AppResources.Do_you_want_to_copy_these_items_))
                {
                    await Clipboard.SetTextAsync(string.Join(Environment.NewLine, toCopy.Select(x => x.Text)));
                }
             }
            else
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast(AppResources.No_items_selected);
            }
        }

        /// <summary>
        /// Sorts one list by Text. selectedSegment 1 selects completed items, and any other value
        /// selects open items. Order is rewritten as 0, 1, 2 in sorted order, so ascending "b", "a"
        /// becomes a=0, b=1. The method then returns freshly loaded collections. When the list is
        /// empty, the given collections are returned unchanged.
        /// </summary>
        public (ObservableRangeCollection<NoteItem>, ObservableRangeCollection<NoteItem>) SortItems(ObservableRangeCollection<NoteItem> noteItems, ObservableRangeCollection<NoteItem> noteItemsCompleted, Note note, int selectedSegment, bool isAscending)
        {
            var sortItems = DataManager.NoteItem.GetAll().Where(x => x.NoteId == note.Id && x.IsCompleted == (selectedSegment == 1));
            var sortedList = isAscending ? sortItems.OrderBy(x => x.Text).ToList() : sortItems.OrderByDescending(x => x.Text).ToList();

            if (sortedList.Any())
            {
                int i = 0;
                SqlHelper._sqlConnection.BeginTransaction();

                foreach (var item in sortedList)
                {
                    item.Order = i++;
                    SqlHelper.Update(item);
                }

                SqlHelper._sqlConnection.Commit();

                return LoadNoteItems(note);
            }

            return (noteItems, noteItemsCompleted);
        }

        /// <summary>
        /// New items continue after the highest Order in noteItems, or start at 0 when it is empty.
        /// Orders 0 and 3 give a starting order of 4.
        /// </summary>
        public async Task ImportText(ObservableRangeCollection<NoteItem> noteItems, Note note)
        {
            // The flag is set while the file picker may have the app in the background and reset
            // afterward.
            MyController.ControlledMinimization = true;
            int order = 0;
            if (noteItems.Any())
            {
                order = noteItems.Max(x => x.Order + 1);
            }
            var toDo = await ImportText(note, order);
            if (toDo != null)
            {
                noteItems.AddRange(toDo, NotifyCollectionChangedAction.Add);
            }
            MyController.ControlledMinimization = false;
        }

        /// <summary>
        /// Deletes the item and its first matching notification, then removes it from the
        /// collection its IsCompleted flag selects.
        /// </summary>
        public void RemoveNoteItem(NoteItem currentItem, ObservableRangeCollection<NoteItem> noteItems, ObservableRangeCollection<NoteItem> noteItemsCompleted)
        {
            SqlHelper.Delete(currentItem);
            var notificationItem = SqlHelper.GetTable<Notification>().FirstOrDefault(x => x.NoteItemId == currentItem.Id);
            if (notificationItem != null)
            {
                SqlHelper.Delete(notificationItem);
            }

            if (!currentItem.IsCompleted)
            {
                noteItems.Remove(currentItem);
            }
            else
            {
                noteItemsCompleted.Remove(currentItem);
            }
        }

        /// <summary>
        /// Ends edit mode on every item currently in it, then appends a new empty item in edit
        /// mode. Its Order is one more than the highest Order stored for the note, or 1 when the
        /// note has no items. The item is saved and added to noteItems.
        /// </summary>
        public NoteItem AddNewNoteItem(Note note, ObservableRangeCollection<NoteItem> noteItems)
        {
            SqlHelper._sqlConnection.BeginTransaction();
            foreach (var item in noteItems.Where(x => x.IsInEditMode))
            {
                item.IsInEditMode = false;
                SqlHelper.Update(item);
            }
            SqlHelper._sqlConnection.Commit();
            var order = SqlHelper.GetTable<NoteItem>().Where(x => x.NoteId == note.Id).OrderByDescending(x => x.Order).FirstOrDefault()?.Order ?? 0;
            var newNoteItem = new NoteItem { NoteId = note.Id, Text = "", Order = order + 1, IsInEditMode = true };
            SqlHelper.Save(newNoteItem);
            noteItems.Add(newNoteItem);
            return newNoteItem;
        }

        /// <summary>
        /// Renumbers the items to their positions in this one collection, starting at 0, and writes
        /// only the items whose Order changed. Orders 0, 2, 5 become 0, 1, 2, which updates the
        /// second and third items. The other list of the note is not considered.
        /// </summary>
        public void ReOrderItems(ObservableRangeCollection<NoteItem> noteItems)
        {
            int order = 0;

            SqlHelper._sqlConnection.BeginTransaction();

            foreach (var item in noteItems)
            {
                if (item.Order != order)
                {
                    item.Order = order;
                    SqlHelper.Update(item);
                }

                order++;
            }
            SqlHelper._sqlConnection.Commit();
        }
    }
}

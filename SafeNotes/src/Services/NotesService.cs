using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using SafeNotes.ClassManagers;
using SafeNotes.Helpers;
using SafeNotes.Models;
using SafeNotes.Resources;
using SQLite;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Services {
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    internal class NotesService : INotesService {
        IEnumerable<string> notesPerTag = null;

        public void ResetNotesPerTag() => notesPerTag = null;

        public void RemoveEmptyNotes() {
            foreach (Note possiblyEmptyNote in SqlHelper.GetTable<Note>()
                .Where(x => String.IsNullOrEmpty(x.Title) && String.IsNullOrEmpty(x.Text)).ToList()) {
                // Delete empty notes
                TableQuery<NoteItem> noteItems = SqlHelper.GetTable<NoteItem>().Where(x => x.NoteId == possiblyEmptyNote.Id);
                possiblyEmptyNote.HasImages = SqlHelper._sqlConnection.Query<NoteImage>(
                    "Select Id from NoteImage where NoteId = ?", possiblyEmptyNote.Id).Count > 0;
                possiblyEmptyNote.HasAudios = SqlHelper._sqlConnection.Query<NoteAudio>
                ("Select Id from NoteAudio where NoteId = ?", possiblyEmptyNote.Id).Count > 0;

                if (noteItems.Any() == false && possiblyEmptyNote.HasImages == false &&
                    possiblyEmptyNote.HasAudios == false) {
                    SqlHelper.Delete(possiblyEmptyNote);
                    Acr.UserDialogs.UserDialogs.Instance.Toast(AppResources.EmptyNoteDiscarded);
                }
            }
        }

        public async Task<List<Note>> LoadMemoryNotes(bool isShowingNotes) {
            try {
                List<Note> _myMemoryNotes = SqlHelper.GetTable<Note>()
                    .Where(x =>
                        (Settings.DisablePIN == false || MyController.IsTemporaryUnlocked || x.IsPrivate == false) &&
                        (x.IsArchived == false && isShowingNotes || x.IsArchived && isShowingNotes == false))
                    .OrderBy(x => x.Order)
                    .ThenBy(x => x.IsPreferred)
                    .ThenByDescending(x => x.CreatedAt).ToList();

                List<NoteTags> noteTags = await DataManager.NoteTags.GetAllAsync();
                List<Tags> allTags = await DataManager.Tags.GetAllAsync();
                List<NoteItem> allNoteItems = await DataManager.NoteItem.GetAllAsync();

                foreach (Note note in _myMemoryNotes) {
                    // Load labels
                    List<string> listOfTags = noteTags.Where(x => x.NoteId == note.Id).Select(x => x.TagId)
                        .ToList();
                    List<Tags> loadedTags = allTags.Where(x => listOfTags.Contains(x.Id)).ToList();

                    note.SelectedLabels = new ObservableRangeCollection<Tags>(loadedTags);

                    // Load items
                    List<NoteItem> items = allNoteItems.Where(x => x.NoteId == note.Id)
                        .OrderBy(x => x.IsCompleted)
                        .ThenBy(x => x.Order)
                        .ThenBy(x => x.CreatedAt).ToList();
                    note.NoteItems.ReplaceRange(items);

                    // Load HasImages and HasAudios
                    note.HasImages = SqlHelper._sqlConnection.ExecuteScalar<int>(
                        "Select COUNT(Id) from NoteImage where NoteId = ?", note.Id) > 0;
                    note.HasAudios = SqlHelper._sqlConnection.ExecuteScalar<int>(
                        "Select COUNT(Id) from NoteAudio where NoteId = ?", note.Id) > 0;
                }

                return _myMemoryNotes;
            } catch (Exception)     {
                return null;
            }
        }


        public async Task<List<Note>> LoadNotes(List<Note> myMemoryNotes, string text, bool isShowingNotes,
            ObservableRangeCollection<Tags> selectedTags) {
            var stopWatch = Stopwatch.StartNew();
            var stopWatch1 = Stopwatch.StartNew();

            List<Note> myNotes = myMemoryNotes;

            if (String.IsNullOrEmpty(text) == false) {
                text = text.ToLower();
                myNotes = myNotes.Where(x => {
                    if ((x.Title?.ToLower().Contains(text) == true &&
                         ((x.IsArchived == false && isShowingNotes) ||
                          (x.IsArchived && isShowingNotes == false))) ||
                        x.Text?.ToLower().Contains(text) == true)
                        return true;
                    return x.NoteItems.Any(y => y.Text.ToLower().Contains(text));
                }).ToList();
            }

            stopWatch1.Stop();
            stopWatch1.Restart();

            if (selectedTags.Any()) {
                // Filter labels
                IEnumerable<string> tagIds = selectedTags.Select(y => y.Id);
                if (notesPerTag == null) {
                    notesPerTag = SqlHelper.GetTable<NoteTags>().Where(x => tagIds.Contains(x.TagId))
                        .Select(x => x.NoteId);
                }

                myNotes = myNotes.Where(x => notesPerTag.Contains(x.Id)).ToList();
            }

            stopWatch1.Stop();
            stopWatch1.Restart();

            if (Settings.PreviewImages) {
                List<NoteImage> allNoteImages = await DataManager.NoteImage.GetAllQueryAsync(
                    "select Id, NoteId, UpdatedAt from NoteImage");

                foreach (Note note in myNotes)
                    if (note.NoteImages.Any() == false || note.HasImagesChanged) {
                        List<NoteImage> images = allNoteImages.Where(x => x.NoteId == note.Id)
                            .OrderByDescending(x => x.UpdatedAt).ToList();
                        if (Settings.LimitNumberOfPreviewImages)
                            images = images.Take(Settings.MaxNumberOfImagesInHome).ToList();
                        note.NoteImages.ReplaceRange(images);
                        if (note.HasImagesChanged) {
                            note.HasImagesChanged = false;
                            await SqlHelper.SaveAsync(note, true);
                        }
                    }
            }

            stopWatch1.Stop();

            stopWatch.Stop();
#if DEBUG
            Console.WriteLine($"Synced in  {stopWatch.Elapsed.TotalMilliseconds.ToString("N2")}ms - loaded notes");
#endif
            return myNotes;
        }
    }
}

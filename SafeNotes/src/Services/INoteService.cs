/*
 * Declares what the note editor needs: creating, loading and copying notes, the colour palette,
 * bulk deletion and copying of selected items, sorting, importing text, sharing, adding, removing
 * and reordering items, and turning a note's text into checkbox items and back. Most members work
 * on the two item collections the editor keeps side by side, noteItems and noteItemsCompleted, and
 * either change them in place or return new ones as tuples.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SafeNotes.Models;
using Xamarin.CommunityToolkit.ObjectModel;

namespace SafeNotes.Services
{
    /// <summary>
    /// The work of the note editor on one note and its items.
    /// </summary>
    public interface INoteService
    {
        (Note, ObservableRangeCollection<NoteItem>, ObservableRangeCollection<NoteItem>) CreateNewNote(ObservableRangeCollection<Tags> tags);
        (ObservableRangeCollection<NoteItem>, ObservableRangeCollection<NoteItem>, ObservableRangeCollection<NoteImage>, ObservableRangeCollection<NoteAudio>) LoadNoteData(Note note);
        Note CopyNote(Note note);
        /// <summary>
        /// Same parameters as Utils.GetAvailableColors, except that forText has no default here.
        /// </summary>
        IEnumerable<MyColor> GetAvailableColors(bool forText, string customColor = null);
        Task DeleteSelectedNotes(ObservableRangeCollection<NoteItem> noteItems, ObservableRangeCollection<NoteItem> noteItemsCompleted);
        Task CopySelectedNoteItems(ObservableRangeCollection<NoteItem> noteItems, ObservableRangeCollection<NoteItem> noteItemsCompleted);
        (ObservableRangeCollection<NoteItem>, ObservableRangeCollection<NoteItem>) SortItems(ObservableRangeCollection<NoteItem> noteItems, ObservableRangeCollection<NoteItem> noteItemsCompleted, Note note, int selectedSegment, bool isAscending);
        Task ImportText(ObservableRangeCollection<NoteItem> noteItems, Note note);
        Task ShareNote(Note note, ObservableRangeCollection<NoteItem> noteItems, ObservableRangeCollection<NoteItem> noteItemsCompleted);
        void RemoveNoteItem(NoteItem currentItem, ObservableRangeCollection<NoteItem> noteItems, ObservableRangeCollection<NoteItem> noteItemsCompleted);
        NoteItem AddNewNoteItem(Note note, ObservableRangeCollection<NoteItem> noteItems);
        (List<NoteItem>, List<NoteItem>) ConvertTextToCheckboxes(Note note);
        string ConvertCheckBoxesToText(Note note);
        void ReOrderItems(ObservableRangeCollection<NoteItem> noteItems);
    }
}

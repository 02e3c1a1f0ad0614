using System.Collections.Generic;
using System.Threading.Tasks;
using SafeNotes.Models;
using Xamarin.CommunityToolkit.ObjectModel;

namespace SafeNotes.Services
{
    /// <summary>
    /// The work of the notes list: loading, filtering and tidying the notes.
    /// </summary>
    public interface INotesService
    {
        void ResetNotesPerTag();
        void RemoveEmptyNotes();
        Task<List<Note>> LoadMemoryNotes(bool isShowingNotes);
        Task<List<Note>> LoadNotes(List<Note> myMemoryNotes, string text, bool isShowingNotes, ObservableRangeCollection<Tags> selectedTags);
    }
}

/*
 * Backs the tag manager page. It reads all tags sorted by name into Tags and, when opened for a
 * note, marks each tag as associated if a NoteTags link joins it to that note. Adding saves a new
 * tag, and deleting removes the tag's links and then the tag. Both mirror the change into the
 * caller's available and selected lists and raise the reset flags in MyController. Toggling
 * association only flips IsAssociated on the tag object.
 */
using System.Linq;
using SafeNotes.ClassManagers;
using SafeNotes.Helpers;
using SafeNotes.Models;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafeNotes.ViewModels
{
    /// <summary>
    /// Adds and deletes tags; opened from a note, it also sets which tags the note has.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class ManageTagsViewModel : BaseViewModel
    {
        private readonly ObservableRangeCollection<Tags> _availableTags, _selectedTags;
        private readonly Note _note;

        public bool IsForNote { get; }
        public ObservableRangeCollection<Tags> Tags { get; } = new ObservableRangeCollection<Tags>();
        public string NewTagName { get; set; }

        public Command AddTagCommand { get; }
        public Command DeleteTagCommand { get; }
        public Command ChangeAssociationCommand { get; }

        public ManageTagsViewModel(bool fromMenu, ObservableRangeCollection<Tags> availableTags, ObservableRangeCollection<Tags> selectedTags, Note note)
        {
            _availableTags = availableTags;
            _selectedTags = selectedTags;
            _note = note;
            // Opened from the menu, or without a note, the page only adds and deletes tags, and
            // the association command's CanExecute is false.
            IsForNote = !fromMenu && note != null;
            // All links are read and filtered in memory. The list stays null outside note mode and
            // is only read inside the IsForNote branch.
            var noteTagIds = IsForNote ? DataManager.NoteTags.GetAll().Where(x => x.NoteId == note.Id).Select(x => x.TagId).ToList() : null;
            var tags = DataManager.Tags.GetAll().OrderBy(x => x.Name).ToList();
            if (IsForNote)
            {
                foreach (var tag in tags)
                {
                    // The tags are shared by the app: the previous note is cleared before the flag
                    // is set, so reading the links back writes nothing.
                    tag.NoteId = null;
                    tag.IsAssociated = noteTagIds.Contains(tag.Id);
                    tag.NoteId = note.Id;
                }
            }
            Tags.AddRange(tags);

            AddTagCommand = new Command(AddTag);
            DeleteTagCommand = new Command<Tags>(DeleteTag);
            ChangeAssociationCommand = new Command<Tags>(tag => tag.IsAssociated = !tag.IsAssociated, tag => IsForNote);
        }

        private void AddTag()
        {
            var name = NewTagName?.Trim();
            // Empty names and exact, case-sensitive duplicates are ignored, so "Work" and "work"
            // can both exist.
            if (string.IsNullOrEmpty(name) || Tags.Any(x => x.Name == name))
                return;
            var tag = new Tags { Name = name };
            SqlHelper.Save(tag);
            if (IsForNote)
                tag.NoteId = _note.Id;
            Tags.Add(tag);
            // The caller's list receives this same object, so the menu shows the new tag without
            // reloading.
            _availableTags?.Add(tag);
            NewTagName = null;
            OnPropertyChanged(nameof(NewTagName));
            // Raising both flags makes the menu reload its tags on its next OnAppearing.
            MyController.ShouldResetTags = MyController.ShouldResetNotes = true;
        }

        private void DeleteTag(Tags tag)
        {
            // Links are deleted before the tag so none is left pointing at a missing tag. ToList
            // finishes the read before any deletion begins.
            foreach (var link in DataManager.NoteTags.GetAll().Where(x => x.TagId == tag.Id).ToList())
                SqlHelper.Delete(link);
            SqlHelper.Delete(tag);
            Tags.Remove(tag);
            // Matched by Id because these collections may hold other objects for the same tag.
            // When no match exists, Remove(null) finds nothing and changes nothing.
            _availableTags?.Remove(_availableTags.FirstOrDefault(x => x.Id == tag.Id));
            _selectedTags?.Remove(_selectedTags.FirstOrDefault(x => x.Id == tag.Id));
            MyController.ShouldResetTags = MyController.ShouldResetNotes = true;
        }
    }
}

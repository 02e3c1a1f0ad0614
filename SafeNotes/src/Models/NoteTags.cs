/*
 * Holds a pair of note id and tag id strings, each raising PropertyChanged only when its value
 * changes under ordinal comparison.
 */
using System;
using Xamarin.Forms.Internals;

namespace SafeNotes.Models
{
    [Preserve(AllMembers = true)]
    public class NoteTags : BaseModel
    {
        string noteId, tagId;

        public string NoteId
        {
            get => noteId;
            set
            {
                // Returns early when the value is unchanged, so assigning the same id twice
                // notifies listeners once.
                if (string.Equals(noteId, value, StringComparison.Ordinal))
                    return;

                noteId = value;
                OnPropertyChanged(nameof(NoteId));
            }
        }

        public string TagId
        {
            get => tagId;
            set
            {
                if (string.Equals(tagId, value, StringComparison.Ordinal))
                    return;

                tagId = value;
                OnPropertyChanged(nameof(TagId));
            }
        }
    }
}

/*
 * Stored link between a note and an audio file: NoteId names the owning note and AudioPath the
 * file location, both persisted. IsPlaying and IsSelected hold playback and selection state only
 * in memory; SQLite skips them, so they are false on every loaded row.
 */
using System;
using Xamarin.Forms.Internals;

namespace SafeNotes.Models
{
    [Preserve(AllMembers = true)]
    public class NoteAudio : BaseModel
    {
        private string noteId;
        private string audioPath;
        private bool isPlaying;
        private bool isSelected;

        public string NoteId
        {
            get => noteId;
            set
            {
                // Ordinal, case-sensitive comparison of ids; an equal value raises no event.
                if (string.Equals(noteId, value, StringComparison.Ordinal)) return;

                noteId = value;
                OnPropertyChanged(nameof(NoteId));
            }
        }

        public string AudioPath
        {
            get => audioPath;
            set
            {
                if (string.Equals(audioPath, value, StringComparison.Ordinal)) return;

                audioPath = value;
                OnPropertyChanged(nameof(AudioPath));
            }
        }

        /// <summary>
        /// Ignore keeps this property out of the table schema.
        /// </summary>
        [SQLite.Ignore]
        public bool IsPlaying
        {
            get => isPlaying;
            set
            {
                if (isPlaying == value) return;

                isPlaying = value;
                OnPropertyChanged(nameof(IsPlaying));
            }
        }

        [SQLite.Ignore]
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value) return;

                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
    }
}

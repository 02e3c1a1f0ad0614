/*
 * Carries a note's audio as raw bytes with its owning NoteId, the form held in the backup file's
 * NoteAudio list.
 */
using System;
using Xamarin.Forms.Internals;

namespace SafeNotes.Models
{
    [Preserve(AllMembers = true)]
    public class NoteAudioB : BaseModel
    {
        private string noteId;
        private byte[] audioData;

        public string NoteId
        {
            get => noteId;
            set
            {
                if (string.Equals(noteId, value, StringComparison.Ordinal)) return;

                noteId = value;
                OnPropertyChanged(nameof(NoteId));
            }
        }

        public byte[] AudioData
        {
            get => audioData;
            set
            {
                // Arrays are compared by reference, so a new array with identical bytes still
                // raises PropertyChanged.
                if (Equals(audioData, value)) return;

                audioData = value;
                OnPropertyChanged(nameof(AudioData));
            }
        }
    }
}

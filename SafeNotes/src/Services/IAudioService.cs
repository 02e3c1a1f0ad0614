/*
 * Declares the audio contract for notes: speaking a note's text asynchronously, recording through
 * a settable recorder, and playing, stopping, resetting and finishing playback of NoteAudio items.
 */
using SafeNotes.Models;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SafeNotes.Services
{
    public interface IAudioService
    {
        Task PlayNoteText(Note note);
        void StopAudio(NoteAudio currentItem);
        void CancelSpeech();
        void ResetAudio(NoteAudio currentAudio);
        Plugin.AudioRecorder.AudioRecorderService Recorder { get; set; }
        void InitRecorder();
        void LoadAndPlayCurrentAudio(NoteAudio currentAudio);
        void AudioPlayerTapped(NoteAudio currentAudio);
        void Current_MediaItemFinished(NoteAudio currentAudio, System.EventArgs mediaItemEventArgs);

        /// <summary>
        /// Callers pass two sender-and-arguments handlers, one for state changes and one for
        /// position changes.
        /// </summary>
        void InitEvents(System.Action<object, System.EventArgs> current_StateChanged,
            System.Action<object, System.EventArgs> current_PositionChanged);
    }
}

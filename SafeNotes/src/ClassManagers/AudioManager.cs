/*
 * Plays a note's text through text-to-speech, sets up an audio recorder, and plays, pauses and
 * resets note audio files. Speech runs from PlayNoteText into PlayTextToSpeech, and the two share
 * IsSpeaking and the current cancellation source, so a second request while speaking cancels the
 * speech instead of starting it again. All playback methods drive the single
 * CrossMediaManager.Current player and keep each NoteAudio's IsPlaying flag in step with it.
 * AudioPlayerTapped picks pause, resume or a fresh load from the player's state, and
 * Current_MediaItemFinished clears the flag when the finished item is the note's file. Recorder
 * stays null until InitRecorder or a caller assigns it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MediaManager;
using MediaManager.Library;
using MediaManager.Media;
using MediaManager.Playback;
using MediaManager.Player;
using Plugin.AudioRecorder;
using SafeNotes.Helpers;
using SafeNotes.Models;
using SafeNotes.Resources;
using Xamarin.Essentials;
using Application = Xamarin.Forms.Application;
using FileInfo = System.IO.FileInfo;

namespace SafeNotes.ClassManagers
{
    public class AudioManager
    {
        /// <summary>
        /// Set true just before speech starts and false when SpeakAsync returns, when speech is
        /// cancelled, or when PlayNoteText catches a failure; PlayNoteText reads it to choose
        /// between speaking and cancelling.
        /// </summary>
        public bool IsSpeaking;

        public AudioRecorderService Recorder { get; set; }

        /// <summary>
        /// Replaced with a new source for each speech, so CancelSpeech only ever cancels the most
        /// recent one.
        /// </summary>
        private CancellationTokenSource _cts;

        public async Task PlayTextToSpeech(string text)
        {
            DialogUtils.ShowLoading();
            var settings = new SpeechOptions
            {
                Volume = 1,
                Pitch = 1.0f
            };

            if (Settings.SelectedLocaleLanguage != null)
            {
                // If no installed locale has a Language equal to the saved setting, FirstOrDefault
                // yields null and Locale stays unset.
                var locales = await TextToSpeech.GetLocalesAsync();
                settings.Locale = locales.FirstOrDefault(x => x.Language == Settings.SelectedLocaleLanguage);
            }

            IsSpeaking = true;
            _cts = new CancellationTokenSource();
            // The loading dialog covers only the locale lookup and is hidden before speaking, so
            // it does not stay up for the whole reading.
            DialogUtils.HideLoading();
            await TextToSpeech.SpeakAsync(text, settings, _cts.Token);
            IsSpeaking = false;
        }

        public void CancelSpeech()
        {
            // A null source (nothing spoken yet) counts as already cancelled through the ?? true,
            // so calling this before any speech, or twice in a row, does nothing.
            if (_cts?.IsCancellationRequested ?? true)
                return;

            _cts.Cancel();
            IsSpeaking = false;
        }

        public void InitRecorder()
        {
            // Recording is set to end after 6 seconds of silence, with a 30-second total timeout
            // configured.
            Recorder = new AudioRecorderService
            {
                StopRecordingOnSilence = true,
                AudioSilenceTimeout = TimeSpan.FromSeconds(6),
                StopRecordingAfterTimeout = false,
                TotalAudioTimeout = TimeSpan.FromSeconds(30)
            };
        }

        [System.ComponentModel.Localizable(false)]
        public async Task<IMediaItem> PlayFileAudio(NoteAudio audio)
        {
            var fileInfo = new FileInfo(audio.AudioPath);
            var result = await CrossMediaManager.Current.Play(fileInfo);

            // Set only after Play returns, so if Play throws, the flag is left as it was and
            // LoadAndPlayCurrentAudio handles the failure.
            audio.IsPlaying = true;
            return result;
        }

        public async Task StopAudio(NoteAudio audio)
        {
            audio.IsPlaying = false;
            await CrossMediaManager.Current.Stop();
        }

        public async Task ResetAudio(NoteAudio currentAudio)
        {
            // Only a playing player is stopped; the IsPlaying flag below is cleared in every case,
            // and a null audio is allowed.
            if (CrossMediaManager.Current.State is MediaPlayerState.Playing)
                await CrossMediaManager.Current.Stop();

            if (currentAudio != null)
            {
                currentAudio.IsPlaying = false;
            }
        }

        internal async Task LoadAndPlayCurrentAudio(NoteAudio currentAudio)
        {
            if (currentAudio != null)
            {
                try
                {
                    await PlayFileAudio(currentAudio);
                }
                catch (Exception)
                {
                    // Any failure to start playback is turned into a stop, which also clears
                    // IsPlaying, so the caller never sees the exception.
                    await StopAudio(currentAudio);
                }
            }
        }

        public async Task AudioPlayerTapped(NoteAudio currentAudio)
        {
            if (currentAudio != null)
            {
                // The player's own state decides the action: playing pauses, paused resumes, and
                // any other state loads the note's file from the start.
                if (CrossMediaManager.Current.IsPlaying())
                {
                    await CrossMediaManager.Current.Pause();
                    currentAudio.IsPlaying = false;
                }
                else if (CrossMediaManager.Current.State is MediaPlayerState.Paused)
                {
                    await CrossMediaManager.Current.PlayPause();
                    currentAudio.IsPlaying = true;
                }
                else
                {
                    // Marked as playing before the load, so a load that fails and stops it is
                    // shown as stopped.
                    currentAudio.IsPlaying = true;
                    await LoadAndPlayCurrentAudio(currentAudio);
                }
            }
        }

        public void Current_MediaItemFinished(NoteAudio currentAudio, MediaItemEventArgs e)
        {
            try
            {
                // Only file names are compared: a finished item named "a1.m4a" matches an
                // AudioPath of "/notes/a1.m4a". A null currentAudio gives a null name, and any
                // exception here is swallowed.
                if (e.MediaItem.FileName == Path.GetFileName(currentAudio?.AudioPath))
                {
                    ResetAudio(currentAudio);
                }
            }
            catch (Exception) { }
        }

        public async Task PlayNoteText(Note note)
        {
            // Reading aloud is limited to the PRO version, which is tied to the no-ads purchase
            // flag.
            if (!Settings.HasBoughtNoAdsInAppProduct)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast(AppResources.Sorry__This_feature_is_available_only_in_the_PRO_version);
                return;
            }

            try
            {
                if (!string.IsNullOrEmpty(note.Text))
                {
                    // Acts as a toggle: the same call starts speech when idle and cancels it while
                    // speaking.
                    if (!this.IsSpeaking)
                    {
                        await this.PlayTextToSpeech(note.Text);
                    }
                    else
                    {
                        this.CancelSpeech();
                    }
                }
                else
                {
                    Acr.UserDialogs.UserDialogs.Instance.Toast(AppResources.Your_note_is_empty__Write_something_and_I_ll_read_it_for_you_);
                }
            }
            catch (Exception)
            {
                // Also reached when note is null, because reading note.Text throws inside the try.
                // A failed read leaves no loading dialog up and nothing marked as speaking.
                DialogUtils.HideLoading();
                IsSpeaking = false;
                Acr.UserDialogs.UserDialogs.Instance.Toast(AppResources.Cannot_read_the_note_right_now_);
            }
        }
    }
}

/*
 * Wraps text-to-speech reading of notes, playback of a note's recorded audio through the shared
 * CrossSimpleAudioPlayer, and creation of an AudioRecorderService. Speech is a toggle:
 * PlayNoteText starts PlayTextToSpeech when IsSpeaking is false and calls CancelSpeech otherwise,
 * with the two linked through IsSpeaking and _cts. Playback reports progress through the
 * OnStateChanged and OnPositionChanged delegates, which InitEvents must set before any playback
 * method runs. A repeating Timer raises the position callback during playback, and ResetTimer
 * tears that Timer down again.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Plugin.AudioRecorder;
using Plugin.SimpleAudioPlayer;
using SafeNotes.Helpers;
using SafeNotes.Models;
using Xamarin.Essentials;
using SafeNotes.Resources;
using SQLite;
using Timer = System.Timers.Timer;
using System.Timers;

namespace SafeNotes.Services
{

    [PreserveAttribute(AllMembers = true)]
    public class AudioService : IAudioService
    {

        // Timer
        public Timer Timer { get; protected set; } = new Timer(TimerInterval);
        /// <summary>
        /// Milliseconds between position updates. A Timer reads it only when it is created, so a
        /// change takes effect at the next InitTimer.
        /// </summary>
        public static double TimerInterval { get; set; } = 1000;


        /// <summary>
        /// Shows a loading dialog while it resolves the locale, then speaks the text. The returned
        /// task finishes only after SpeakAsync returns, so the caller awaits the whole reading.
        /// </summary>
        public async Task PlayTextToSpeech(string text)
        {
            DialogUtils.ShowLoading(nameof(PlayTextToSpeech));
            var settings = new SpeechOptions() { Volume = 1.0f, Pitch = 1.0f };

            if (Helpers.Settings.SelectedLocaleLanguage != null)
            {
                var locales = await TextToSpeech.GetLocalesAsync();
                // When no installed locale has the saved language, selectedLocale is null and
                // settings.Locale is left null.
                var selectedLocale = locales.FirstOrDefault(x => x.Language == Helpers.Settings.SelectedLocaleLanguage);
                settings.Locale = selectedLocale;
            }

            IsSpeaking = true;
            // Each call gets a new source, so CancelSpeech can only cancel the most recent
            // reading.
            _cts = new CancellationTokenSource();

            // The dialog is hidden before speaking and IsSpeaking is already true, so a second
            // PlayNoteText tap during the reading goes to CancelSpeech instead of starting another
            // one.
            DialogUtils.HideLoading(nameof(PlayTextToSpeech));
            await TextToSpeech.SpeakAsync(text, settings, _cts.Token);
            // Runs only once SpeakAsync completes without throwing; the catch in PlayNoteText
            // clears the flag on failure.
            IsSpeaking = false;
        }


        public bool IsSpeaking;
        CancellationTokenSource _cts;

        public void CancelSpeech()
        {
            // Returns when no reading has started yet (_cts null) or when the current one is
            // already cancelled, so a repeated call shows no second toast.
            if (_cts?.IsCancellationRequested ?? true)
                return;

            _cts.Cancel();
            IsSpeaking = false;
            UserDialogs.Instance.Toast("Riproduzione audio interrotta");
        }

        public AudioRecorderService Recorder { get; set; }

        public void InitRecorder()
        {
            // Replaces any earlier recorder, so InitRecorder must run before Recorder is used.
            // Recording stops after 6 seconds of silence.
            Recorder = new AudioRecorderService()
            {
                StopRecordingOnSilence = true,
                AudioSilenceTimeout = TimeSpan.FromSeconds(6),
                StopRecordingAfterTimeout = false,
                TotalAudioTimeout = TimeSpan.FromSeconds(30)
            };
        }


        /// <summary>
        /// Marks the item as not playing, stops the shared player and removes the position timer.
        /// No state callback is raised.
        /// </summary>
        public void StopAudio(NoteAudio audio)
        {
            audio.IsPlaying = false;
            CrossSimpleAudioPlayer.Current.Stop();
            ResetTimer();
        }

        /// <summary>
        /// Assigned only in InitEvents. Every invocation in this class has no null check, so
        /// InitEvents must run before the timer ticks or any playback method.
        /// </summary>
        public Action<object, EventArgs> OnStateChanged { get; private set; }
        public Action<object, EventArgs> OnPositionChanged { get; private set; }

        // Process
        void InitTimer()
        {
            // Prevents a second running Timer while one is still enabled.
            if (Timer?.Enabled ?? false)
                return;

            Timer = new Timer(TimerInterval)
            {
                AutoReset = true,
                Enabled = true
            };

            Timer.Elapsed += Timer_Elapsed;
            Timer.Start();
        }

        double PreviousPosition;

        /// <summary>
        /// Fires every TimerInterval ms (once a second by default), stores the player position and
        /// asks the subscriber to refresh.
        /// </summary>
        protected virtual void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            PreviousPosition = CrossSimpleAudioPlayer.Current.CurrentPosition;
            OnPositionChanged(this, null);
        }

        /// <summary>
        /// Detaches the handler and disposes the current Timer. The next playback goes through
        /// InitTimer for a new one.
        /// </summary>
        void ResetTimer()
        {
            Timer.Elapsed -= Timer_Elapsed;
            Timer.Dispose();
        }

        /// <summary>
        /// Seeking back to 0 matters: AudioPlayerTapped treats position 0 as "not started" and
        /// reloads the file instead of resuming. Errors are reported to Crashes and not rethrown.
        /// </summary>
        public void ResetAudio(NoteAudio currentAudio)
        {
            try
            {
                if (CrossSimpleAudioPlayer.Current.IsPlaying)
                    CrossSimpleAudioPlayer.Current.Stop();

                if (CrossSimpleAudioPlayer.Current.CanSeek)
                    CrossSimpleAudioPlayer.Current.Seek(0);

                if (currentAudio != null)
                {
                    currentAudio.IsPlaying = false;
                }

                ResetTimer();
                OnPositionChanged(this, null);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Opens the file at AudioPath as a stream for the player, starts playback and the position
        /// timer, then raises OnStateChanged. A missing file or player error is reported and routed
        /// to StopAudio.
        /// </summary>
        public void LoadAndPlayCurrentAudio(NoteAudio currentAudio)
        {
            if (currentAudio != null)
            {
                try
                {
                    var file = new System.IO.FileInfo(currentAudio.AudioPath);
                    CrossSimpleAudioPlayer.Current.Load(file.OpenRead());
                    CrossSimpleAudioPlayer.Current.Play();
                    InitTimer();
                    currentAudio.IsPlaying = true;
                    OnStateChanged(this, null);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    StopAudio(currentAudio);
                }
            }
        }

        /// <summary>
        /// Toggles playback: pause if playing, resume if paused mid-file, otherwise load from disk.
        /// Does nothing for a null item.
        /// </summary>
        public void AudioPlayerTapped(NoteAudio currentAudio)
        {
            if (currentAudio != null)
            {
                if (CrossSimpleAudioPlayer.Current.IsPlaying)
                {
                    CrossSimpleAudioPlayer.Current.Pause();
                    currentAudio.IsPlaying = false;
                }
                else
                {
                    // Check if it's pause
                    if (CrossSimpleAudioPlayer.Current.CurrentPosition != 0)
                    {
                        CrossSimpleAudioPlayer.Current.Play();
                        currentAudio.IsPlaying = true;
                    }

                    else
                    {
                        // On this path OnStateChanged is raised inside LoadAndPlayCurrentAudio and
                        // again below.
                        LoadAndPlayCurrentAudio(currentAudio);
                    }
                }

                OnStateChanged(this, null);
            }
        }


        // On Media Item Finished
        public void Current_MediaItemFinished(NoteAudio currentAudio, EventArgs e) => ResetAudio(currentAudio);

        /// <summary>
        /// Reading is limited to users with HasBoughtNoAdsInAppProduct set. A tap while reading
        /// cancels it, and empty text only shows a toast.
        /// </summary>
        public async Task PlayNoteText(Note note)
        {
            if (Helpers.Settings.HasBoughtNoAdsInAppProduct == false)
            {
                UserDialogs.Instance.Toast(AppResources.Sorry__This_feature_is_available_only_in_the_PRO_version);
                return;
            }

            try
            {
                if (!string.IsNullOrEmpty(note.Text))
                {
                    if (!IsSpeaking)
                        await PlayTextToSpeech(note.Text);
                    else
                        CancelSpeech();
                }
                else
                {
                    UserDialogs.Instance.Toast(AppResources.Your_note_is_empty__Write_something_and_I_ll_read_it_for_you_);
                }
            }
            catch (Exception ex)
            {
                // A failed read leaves no loading dialog up and nothing marked as speaking.
                DialogUtils.HideLoading(nameof(PlayTextToSpeech));
                IsSpeaking = false;
                UserDialogs.Instance.Toast(AppResources.Cannot_read_the_note_right_now_);
            }
        }

        /// <summary>
        /// Wires the callbacks used by the timer and the playback methods. The last call wins.
        /// </summary>
        public void InitEvents(Action<object, EventArgs> current_StateChanged, Action<object, EventArgs> current_PositionChanged)
        {
            OnStateChanged = current_StateChanged;
            OnPositionChanged = current_PositionChanged;
        }
    }
}

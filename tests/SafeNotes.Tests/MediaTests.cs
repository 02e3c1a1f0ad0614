using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Acr.UserDialogs;
using Microsoft.Extensions.DependencyInjection;
using Plugin.AudioRecorder;
using Plugin.InAppBilling;
using Plugin.Media;
using Plugin.SimpleAudioPlayer;
using Rg.Plugins.Popup;
using SafeNotes.Helpers;
using SafeNotes.Models;
using SafeNotes.Resources;
using SafeNotes.Services;
using SafeNotes.ViewModels;
using SafeNotes.ViewParts;
using SafeNotes.Views;
using Syncfusion.SfImageEditor.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace SafeNotes.Tests
{
    public class MediaTests
    {
        // NoteViewModel is internal to the app: its public commands and lists are reached by name.
        private static T Get<T>(object viewModel, string name) => (T)viewModel.GetType().GetProperty(name).GetValue(viewModel);

        /// <summary>
        /// Looks up the named Command property and runs it with the parameter. Asynchronous work
        /// the command starts can outlive this call, which is why later asserts often wait.
        /// </summary>
        private static void Tap(object viewModel, string command, object parameter = null) => Get<Command>(viewModel, command).Execute(parameter);

        /// <summary>
        /// The cast throws InvalidCastException if the property's value does not implement
        /// IList&lt;NoteImage&gt;.
        /// </summary>
        private static IList<NoteImage> Images(object note) => Get<IList<NoteImage>>(note, "NoteImages");

        private static IList<NoteAudio> Audios(object note) => Get<IList<NoteAudio>>(note, "NoteAudios");

        /// <summary>
        /// Walks the logical tree depth first, yielding each element before its children.
        /// </summary>
        private static IEnumerable<Element> Tree(Element element) => new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

        private static IEnumerable<Element> Viewer() => Tree(AppHost.CurrentPage.FindByName<PhotoAudioViewer>("PhotoAudioViewer"));

        /// <summary>
        /// Statuses go into a FIFO queue, so their order must match the order of the permission
        /// requests the next action makes.
        /// </summary>
        private static void Answer(params PermissionStatus[] answers)
        {
            foreach (var answer in answers)
                DeviceStandIn.PermissionAnswers.Enqueue(answer);
        }

        private static object OpenNewNote()
        {
            AudioPlayerStandIn.Reset();
            AppHost.Start(showHelp: false);
            MediaStandIn.Reset();
            BillingStandIn.Reset();
            var pin = AppHost.ViewModel<PinViewModel>();
            foreach (var key in new[] { "0", "0", "0", "0" })
                pin.ButtonPressedCommand.Execute(key);
            AppHost.WaitFor(() => AppHost.CurrentPage is NotesPage);
            AppHost.ViewModel<NotesViewModel>().AddNotesCommand.Execute(null);
            AppHost.WaitFor(() => AppHost.CurrentPage is NotePage);
            // Only the binding context is returned, so callers reach the view model through the
            // reflection helpers above.
            return AppHost.CurrentPage.BindingContext;
        }

        /// <summary>
        /// Picks "Take a Picture" from the camera action sheet. Three identical permission answers
        /// are queued, and the denied-permission test relies on all three being used.
        /// </summary>
        private static void TakePhoto(object note, PermissionStatus answer = PermissionStatus.Granted)
        {
            DialogStandIn.ActionSheetAnswers.Enqueue(AppResources.Take_a_Picture);
            Answer(answer, answer, answer);
            MediaStandIn.Photos.Enqueue(1);
            Tap(note, "TapOnCameraCommand");
        }

        /// <summary>
        /// The first tap must start recording. The sleep sets the recording length, and the second
        /// tap stops and saves it. The wait for exactly one audio assumes the note had none before.
        /// </summary>
        private static NoteAudio Record(object note, int milliseconds)
        {
            Answer(PermissionStatus.Granted);
            Tap(note, "RecordActionCommand");
            Assert.True(Get<bool>(note, "IsRecording"));
            Thread.Sleep(milliseconds);
            Tap(note, "RecordActionCommand");
            AppHost.WaitFor(() => Audios(note).Count == 1);
            return Audios(note)[0];
        }

        /// <summary>
        /// One camera pick followed by one gallery pick should leave three images on the note.
        /// </summary>
        [Fact]
        public void APhotoFromTheCameraOrTheGalleryIsStoredAndShown()
        {
            var note = OpenNewNote();
            TakePhoto(note);
            DialogStandIn.ActionSheetAnswers.Enqueue(AppResources.Load_from_Gallery);
            Answer(PermissionStatus.Granted);
            MediaStandIn.Photos.Enqueue(2);
            Tap(note, "TapOnCameraCommand");
            AppHost.WaitFor(() => Images(note).Count == 3);

            // Every stored image belongs to this note. Their Base64 data, decoded, must match
            // MediaStandIn.Files byte for byte and in the same order.
            var stored = SqlHelper._sqlConnection.Table<NoteImage>().ToList();
            Assert.All(stored, i => Assert.Equal(Get<Note>(note, "Note").Id, i.NoteId));
            Assert.Equal(MediaStandIn.Files.Select(File.ReadAllBytes), stored.Select(i => Convert.FromBase64String(i.DataImage)));
            Assert.True(Get<bool>(note, "HasMediaFiles"));
            // The viewer adds its image after the list has grown.
            AppHost.WaitFor(() => Viewer().OfType<Image>().Count(i => i.Source != null) == 3);
        }

        /// <summary>
        /// Follows a single photo through the editor popup, sharing and deletion.
        /// </summary>
        [Fact]
        public void APhotoIsOpenedEditedAndSavedThenSharedAndDeleted()
        {
            var note = OpenNewNote();
            TakePhoto(note);
            AppHost.WaitFor(() => Images(note).Count == 1);
            var photo = Images(note)[0];

            // Tapping the image opens a popup holding an SfImageEditor named MyImage. Saving it
            // must close the popup and leave ImageEditorStandIn.SavedImages empty.
            Tap(note, "ImageTappedCommand", photo);
            PopupStandIn.Stack.Last().Content.FindByName<SfImageEditor>("MyImage").Save();
            Assert.Empty(PopupStandIn.Stack);
            Assert.Empty(ImageEditorStandIn.SavedImages);
            // The list entry is replaced by a new object with the same Id and bytes rather than
            // changed in place.
            Assert.NotSame(photo, Images(note)[0]);
            Assert.Equal(photo.Id, Images(note)[0].Id);
            Assert.Equal(File.ReadAllBytes(MediaStandIn.Files[0]), Convert.FromBase64String(Images(note)[0].DataImage));

            Tap(note, "ShareImageCommand", Images(note)[0]);
            AppHost.WaitFor(() => DeviceStandIn.Shares.Count == 1);
            // The share is expected to be a file request whose file holds the original photo
            // bytes.
            var shared = ((ShareFileRequest)DeviceStandIn.Shares[0]).File.FullPath;
            Assert.Equal(File.ReadAllBytes(MediaStandIn.Files[0]), File.ReadAllBytes(shared));

            // The confirmation answer must be queued before the delete tap shows the prompt. The
            // checks that follow run without a wait.
            DialogStandIn.ConfirmAnswers.Enqueue(true);
            Tap(note, "DeleteImageCommand", Images(note)[0]);
            Assert.Empty(Images(note));
            Assert.Equal(0, SqlHelper._sqlConnection.Table<NoteImage>().Count());
            Assert.False(Get<bool>(note, "HasMediaFiles"));
        }

        /// <summary>
        /// Records one second of audio, then plays, pauses, seeks and lets playback run to the end
        /// before deleting.
        /// </summary>
        [Fact]
        public void AVoiceMemoIsRecordedPlayedPausedSoughtEndsAndIsDeleted()
        {
            var note = OpenNewNote();
            var audio = Record(note, 1000);
            Assert.True(File.Exists(audio.AudioPath));
            Assert.Equal(audio.Id, SqlHelper._sqlConnection.Table<NoteAudio>().Single().Id);
            // Distinct is needed because several elements in the audio row share the same
            // NoteAudio binding context.
            Assert.Single(Viewer().Select(e => e.BindingContext).OfType<NoteAudio>().Distinct());

            Tap(note, "SelectAudioCommand", audio);
            Assert.True(audio.IsPlaying);
            Tap(note, "AudioPlayerTappedCommand");
            Assert.False(audio.IsPlaying);
            // SliderCurrentValue is set through reflection. The drag-completed command then seeks
            // the player to 0.5.
            note.GetType().GetProperty("SliderCurrentValue").SetValue(note, 0.5);
            Tap(note, "SliderDragCompletedCommand");
            Assert.Equal(0.5, CrossSimpleAudioPlayer.Current.CurrentPosition);
            Tap(note, "AudioPlayerTappedCommand");
            Assert.True(CrossSimpleAudioPlayer.Current.IsPlaying);
            // Waits for playback to finish on its own. Both the player and the audio's IsPlaying
            // flag must drop, and the position returns to 0.
            AppHost.WaitFor(() => !CrossSimpleAudioPlayer.Current.IsPlaying && !audio.IsPlaying);
            Assert.Equal(0, CrossSimpleAudioPlayer.Current.CurrentPosition);

            DialogStandIn.ConfirmAnswers.Enqueue(true);
            // Deletion removes the recorded file, the list entry and the database row.
            Tap(note, "DeleteAudioCommand", audio);
            Assert.False(File.Exists(audio.AudioPath));
            Assert.Empty(Audios(note));
            Assert.Equal(0, SqlHelper._sqlConnection.Table<NoteAudio>().Count());
        }

        /// <summary>
        /// Read aloud is refused before Pro is bought. Afterwards a second tap stops it, and empty
        /// or blank text is handled separately.
        /// </summary>
        [Fact]
        public void ReadingAloudIsProAndSpeaksTheNoteAfterAPurchaseUntilStopped()
        {
            var note = OpenNewNote();
            Get<Note>(note, "Note").Text = "Please read this note to me";
            Tap(note, "TapOnSpeechCommand");
            // Without Pro the tap only shows the PRO message; nothing is spoken.
            Assert.Contains(DialogStandIn.Shown, d => d.Message == AppResources.Sorry__This_feature_is_available_only_in_the_PRO_version);
            Assert.Empty(DeviceStandIn.Spoken);

            // The person buys Pro from the menu and comes back to the note.
            BillingStandIn.QueuePurchase(PurchaseState.Purchased);
            // MainPage is a NavigationPage whose current page is the FlyoutPage. The menu's view
            // model is the Flyout's binding context.
            var flyout = (FlyoutPage)((NavigationPage)Application.Current.MainPage).CurrentPage;
            ((MenuViewModel)flyout.Flyout.BindingContext).ShowRemoveAdsCommand.Execute(null);
            AppHost.WaitFor(() => AppHost.CurrentPage is UnlockProPage);
            // The purchase queued above is the result this "ProVersion" buy receives. The test
            // waits until the setting records it.
            AppHost.ViewModel<UnlockProViewModel>().BuyInAppCommand.Execute("ProVersion");
            AppHost.WaitFor(() => Settings.HasBoughtNoAdsInAppProduct);
            AppHost.CurrentPage.Navigation.PopAsync();
            // After the pop, the same view model instance must be on screen again.
            AppHost.WaitFor(() => AppHost.CurrentPage.BindingContext == note);

            // Slows speech to one second per word so the second tap lands while the note is still
            // being spoken.
            DeviceStandIn.SpeechWordTime = TimeSpan.FromSeconds(1);
            Tap(note, "TapOnSpeechCommand");
            AppHost.WaitFor(() => DeviceStandIn.Spoken.Count == 1);
            Assert.Equal("Please read this note to me", DeviceStandIn.Spoken[0].Text);
            Tap(note, "TapOnSpeechCommand");
            // Stopping must cancel the utterance and clear IsSpeaking.
            AppHost.WaitFor(() => DeviceStandIn.Spoken[0].Cancelled && !Get<bool>(note, "IsSpeaking"));

            Get<Note>(note, "Note").Text = "";
            // Empty text shows its own message, and Spoken keeps its single earlier entry.
            Tap(note, "TapOnSpeechCommand");
            Assert.Contains(DialogStandIn.Shown, d => d.Message == AppResources.Your_note_is_empty__Write_something_and_I_ll_read_it_for_you_);
            Assert.Single(DeviceStandIn.Spoken);

            // Blank text can't be spoken; the next tap reads the note again instead of stopping.
            Get<Note>(note, "Note").Text = " ";
            // A single space is not empty, so it reaches the speech path and fails with the
            // "cannot read" message.
            Tap(note, "TapOnSpeechCommand");
            AppHost.WaitFor(() => DialogStandIn.Shown.Any(d => d.Message == AppResources.Cannot_read_the_note_right_now_));
            Get<Note>(note, "Note").Text = "Read";
            // The next tap speaks the new text, which brings Spoken to two entries.
            Tap(note, "TapOnSpeechCommand");
            AppHost.WaitFor(() => DeviceStandIn.Spoken.Count == 2);
        }

        /// <summary>
        /// After one photo and a short recording, leaving the note should show both on the home
        /// list.
        /// </summary>
        [Fact]
        public void TheHomeListShowsThePhotoPreviewsAndTheAudioIcon()
        {
            var note = OpenNewNote();
            TakePhoto(note);
            AppHost.WaitFor(() => Images(note).Count == 1);
            Record(note, 100);
            // Popping the note page returns to the list, which must then show this note's image
            // and audio flags.
            AppHost.CurrentPage.Navigation.PopAsync();
            AppHost.WaitFor(() => AppHost.CurrentPage is NotesPage);

            var notes = AppHost.ViewModel<NotesViewModel>();
            AppHost.WaitFor(() => notes.Notes.Count == 1);
            Assert.True(notes.EnableImagesPreview);
            Assert.True(notes.Notes[0].HasImages);
            Assert.True(notes.Notes[0].HasAudios);
            // The preview's image must be the same row, by Id, as the one attached in the note.
            Assert.Equal(Images(note)[0].Id, notes.Notes[0].NoteImages.Single().Id);
        }

        /// <summary>
        /// Denied camera and microphone permissions must leave the note without media.
        /// </summary>
        [Fact]
        public void RefusedPermissionsAttachNoPhotoAndRecordNothing()
        {
            var note = OpenNewNote();
            // All three camera requests are answered Denied. That must raise the
            // Permissions_Denied alert and open the device settings exactly once.
            TakePhoto(note, PermissionStatus.Denied);
            AppHost.WaitFor(() => DialogStandIn.Shown.Any(d => d.Kind == DialogKind.Alert && d.Message == AppResources.Permissions_Denied));
            AppHost.WaitFor(() => DeviceStandIn.SettingsShown == 1);

            // A single Denied answer covers the microphone request.
            Answer(PermissionStatus.Denied);
            Tap(note, "RecordActionCommand");
            AppHost.WaitFor(() => DialogStandIn.Shown.Any(d => d.Message == AppResources.You_need_to_grant_the_permission_to_use_the_microphone_to_use_this_feature));
            Assert.False(Get<bool>(note, "IsRecording"));
            Assert.Empty(Images(note));
            Assert.Empty(Audios(note));
        }

        /// <summary>
        /// A recording that reports no path must be discarded without saving anything.
        /// </summary>
        [Fact]
        public void ARecordingWithNoAudioIsNotSaved()
        {
            var note = OpenNewNote();
            Answer(PermissionStatus.Granted);
            Tap(note, "RecordActionCommand");
            Assert.True(Get<bool>(note, "IsRecording"));

            // The microphone plugin reports a recording in which it detected no sound with a null path.
            var recorder = App.ServiceProvider.GetService<IAudioService>().Recorder;
            // The event's private backing field is read through reflection and invoked directly
            // with a null path. If the field is missing, GetField returns null and the GetValue
            // call throws.
            var received = (EventHandler<string>)typeof(AudioRecorderService).GetField("AudioInputReceived", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(recorder);
            received(recorder, null);

            // The "no audio" message must be shown, recording must stop, and no audio may be kept
            // in memory or in the database.
            Assert.Contains(DialogStandIn.Shown, d => d.Message == AppResources.NoteViewModel_Recorder_AudioInputReceived_No_audio_recorded_);
            Assert.False(Get<bool>(note, "IsRecording"));
            Assert.Empty(Audios(note));
            Assert.Equal(0, SqlHelper._sqlConnection.Table<NoteAudio>().Count());
        }

        /// <summary>
        /// Popping the page during a recording must stop and discard it.
        /// </summary>
        [Fact]
        public void LeavingTheNoteWhileRecordingDiscardsTheRecording()
        {
            var note = OpenNewNote();
            Answer(PermissionStatus.Granted);
            Tap(note, "RecordActionCommand");
            // The recorder is captured before leaving because the service's Recorder becomes null
            // afterwards.
            var recorder = App.ServiceProvider.GetService<IAudioService>().Recorder;
            AppHost.CurrentPage.Navigation.PopAsync();
            // The recorder is dropped once the stop that discards the recording has returned.
            AppHost.WaitFor(() => !recorder.IsRecording && App.ServiceProvider.GetService<IAudioService>().Recorder == null);
            // Nothing from the discarded recording may remain in the list or the table.
            Assert.Empty(Audios(note));
            Assert.Equal(0, SqlHelper._sqlConnection.Table<NoteAudio>().Count());
        }
    }
}

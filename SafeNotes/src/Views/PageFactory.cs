/*
 * Pairs each page with a freshly made view model, so every call returns a new page and a new view
 * model. The only state shared between calls is the tag collections the caller passes in. Because
 * these are passed by reference, the notes, note and tag pages built from the same collections all
 * work on the same instances. Most pages get their view model through the constructor. The
 * settings and order-notes pages get theirs through BindingContext. The menu, file manager and
 * backup pages are given none here.
 */
using SafeNotes.Helpers;
using SafeNotes.Models;
using SafeNotes.ViewModels;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace SafeNotes.Views
{
    /// <summary>
    /// Makes each page with its view model.
    /// </summary>
    public static class PageFactory
    {
        public static Page GetHelpPage(bool skipAdsAllowed = false)
        {
            return new HelpPage(new HelpViewModel(skipAdsAllowed));
        }

        /// <summary>
        /// authorizeAction: a right PIN sets MyController.IsActionAuthorized and returns to the
        /// caller; changePassword: asks for a new PIN; canCancel and infoText shape the prompt.
        /// </summary>
        public static Page GetSignIn(bool authorizeAction = false, bool changePassword = false, bool canCancel = false, string infoText = null)
        {
            // changePassword goes to both the view model and the page, so both know which mode the
            // prompt is in.
            return new PinPage(new PinViewModel(authorizeAction, changePassword, canCancel, infoText), changePassword);
        }

        public static Page GetMenuPage()
        {
            return new MenuMasterPage();
        }

        public static Page GetNotesPage(ObservableRangeCollection<Tags> availableTags, ObservableRangeCollection<Tags> selectedTags)
        {
            return new NotesPage(new NotesViewModel(availableTags, selectedTags));
        }

        /// <summary>
        /// The compatibility editor scrolls the whole note as one page; it is used when the setting
        /// asks for it.
        /// </summary>
        public static Page GetNewNotePage(ObservableRangeCollection<Tags> availableTags, ObservableRangeCollection<Tags> selectedTags, Note note)
        {
            var viewModel = new NoteViewModel(availableTags, selectedTags, note);
            // The setting is read on every call, so changing it affects the next note page opened,
            // not one already shown. Both editors take the same view model type.
            return Settings.EnableScrollCompatibiltyMode ? new NotePageCompat(viewModel) : new NotePage(viewModel);
        }

        public static Page GetManageTagsPage(bool fromMenu, ObservableRangeCollection<Tags> availableTags, ObservableRangeCollection<Tags> selectedTags, Note note = null)
        {
            // When no note is given, the view model receives null.
            return new ManageTagsPage(new ManageTagsViewModel(fromMenu, availableTags, selectedTags, note));
        }

        public static Page GetPDFViewerPage(Note note)
        {
            return new PDFViewerPage(new PDFViewerViewModel(note));
        }

        public static Page GetSettingsPage()
        {
            // The object initializer sets BindingContext after the constructor has run, so the
            // constructor cannot use the view model.
            return new SettingsPage { BindingContext = new SettingsViewModel() };
        }

        public static Page GetOrderNotesPage(bool isPreferred)
        {
            // As with settings, the view model is attached after construction.
            return new OrderNotesPage { BindingContext = new OrderNotesViewModel(isPreferred) };
        }

        public static Page GetFileManagerPage()
        {
            return new FileManagerPage();
        }

        public static Page GetOnlineFilesPage()
        {
            return new OnlineFilesPage(new OnlineFilesViewModel());
        }

        public static Page GetBackupRestorePage()
        {
            return new BackupRestorePage();
        }

        public static Page GetUnlockProPage()
        {
            return new UnlockProPage(new UnlockProViewModel());
        }

        public static Page GetAboutPage()
        {
            return new AboutUsPage(new AboutUsViewModel());
        }

        public static Page GetOtherAppsPage()
        {
            return new OtherAppsPage(new OtherAppsViewModel());
        }
    }
}

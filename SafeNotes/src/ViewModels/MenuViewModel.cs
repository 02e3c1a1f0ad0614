/*
 * Backs the flyout menu. Each entry closes the flyout and either pushes a page onto the detail's
 * navigation stack or shows a popup, except the notes and archive entries, which switch the
 * NotesViewModel at the detail's root. Tag chips toggle membership in SelectedTags. Both tag lists
 * are handed to the tag manager, so its edits reach the menu directly, and
 * MyController.ShouldResetTags makes OnAppearing reload them from the table. The lock toggle
 * pushes the sign-in page in authorize mode and reads MyController.IsActionAuthorized when that
 * page pops.
 */
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using SafeNotes.ClassManagers;
using SafeNotes.Helpers;
using SafeNotes.Models;
using SafeNotes.ViewModels.Popups;
using SafeNotes.Views;
using SafeNotes.Views.Popups;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafeNotes.ViewModels
{
    /// <summary>
    /// The flyout menu: its entries open pages over the notes list, and its tag chips choose the
    /// tags that the notes list shows.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class MenuViewModel : BaseViewModel
    {
        public ObservableRangeCollection<Tags> AvailableTags { get; } = new ObservableRangeCollection<Tags>();
        public ObservableRangeCollection<Tags> SelectedTags { get; } = new ObservableRangeCollection<Tags>();

        public string Title => "Safe Notes";
        public string AppVersion => AppInfo.VersionString;

        private bool _isPinDisabled;
        public bool IsPinDisabled
        {
            get => _isPinDisabled;
            set
            {
                if (_isPinDisabled == value) return;
                _isPinDisabled = value;
                OnPropertyChanged();
            }
        }

        private bool _canBuyNoAds;
        public bool CanBuyNoAds
        {
            get => _canBuyNoAds;
            set
            {
                if (_canBuyNoAds == value) return;
                _canBuyNoAds = value;
                OnPropertyChanged();
            }
        }

        public Command ShowNotesCommand { get; }
        public Command ShowArchiveCommand { get; }
        public Command TapOnManageTagsCommand { get; }
        public Command TapToLockUnlockCommand { get; }
        public Command ShowBackupRestoreCommand { get; }
        public Command ShowSettingsCommand { get; }
        public Command ChangePinCommand { get; }
        public Command ShowRemoveAdsCommand { get; }
        public Command ShowGDPRConsentCommand { get; }
        public Command ShowReleaseNotesCommand { get; }
        public Command ShowAboutCommand { get; }
        public Command ShowHelpCommand { get; }
        public Command ShowOtherAppsCommand { get; }
        public Command ChangeSelectedTagsCommand { get; }

        public MenuViewModel()
        {
            ShowNotesCommand = new Command(() => ShowNotes(true));
            ShowArchiveCommand = new Command(() => ShowNotes(false));
            // The menu's own collections are passed, so the tag manager adds and removes tags in
            // them directly.
            TapOnManageTagsCommand = new Command(async () => await Open(PageFactory.GetManageTagsPage(true, AvailableTags, SelectedTags, null)));
            TapToLockUnlockCommand = new Command(async () => await LockUnlock());
            ShowBackupRestoreCommand = new Command(async () => await Open(PageFactory.GetBackupRestorePage()));
            ShowSettingsCommand = new Command(async () => await Open(PageFactory.GetSettingsPage()));
            // Opens the keypad in change-PIN mode, not authorize mode.
            ChangePinCommand = new Command(async () => await Open(PageFactory.GetSignIn(false, true)));
            ShowRemoveAdsCommand = new Command(async () => await Open(PageFactory.GetUnlockProPage()));
            ShowGDPRConsentCommand = new Command(async () => await ShowPopup(new AskConsent()));
            ShowReleaseNotesCommand = new Command(async () => await ShowPopup(new ReleaseNotesView(new ReleaseNotesViewModel())));
            ShowAboutCommand = new Command(async () => await Open(PageFactory.GetAboutPage()));
            ShowHelpCommand = new Command(async () => await Open(PageFactory.GetHelpPage()));
            ShowOtherAppsCommand = new Command(async () => await Open(PageFactory.GetOtherAppsPage()));
            ChangeSelectedTagsCommand = new Command<Tags>(ChangeSelectedTags);

            IsPinDisabled = Settings.DisablePIN;
            CanBuyNoAds = !Settings.HasBoughtNoAdsInAppProduct;
            // A purchase announced through MessagingCenter hides the remove-ads entry at once,
            // without waiting for the menu to reappear.
            MessagingCenter.Subscribe<Application>(this, "AppPurchased", _ => CanBuyNoAds = false);
            LoadTags();
        }

        /// <summary>
        /// Null until the menu page sits inside a FlyoutPage. Open, ShowPopup and LockUnlock use it
        /// unchecked, so they require the menu to be shown as that page's flyout.
        /// </summary>
        FlyoutPage Flyout => Page?.Parent as FlyoutPage;

        /// <summary>
        /// Tags are read again when the menu opens after a change to them.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            // Settings and the store may have changed these while the menu was hidden.
            IsPinDisabled = Settings.DisablePIN;
            CanBuyNoAds = !Settings.HasBoughtNoAdsInAppProduct;
            if (MyController.ShouldResetTags)
                LoadTags();
        }

        private void LoadTags()
        {
            // Cleared before reading, so a reload is needed again only after another tag change.
            MyController.ShouldResetTags = false;
            var tags = DataManager.Tags.GetAll().OrderBy(x => x.Name).ToList();
            // Tags come back from the table as new objects, so selection is carried over by Id.
            foreach (var tag in tags)
                tag.IsSelected = SelectedTags.Any(x => x.Id == tag.Id);
            // ReplaceRange swaps the whole list with a single reset notification.
            AvailableTags.ReplaceRange(tags);
            // Selected tags that no longer exist are dropped: if A and B were selected and B was
            // deleted, only A stays.
            var stale = SelectedTags.Where(x => tags.All(t => t.Id != x.Id)).ToList();
            foreach (var tag in stale)
                SelectedTags.Remove(tag);
        }

        private void ShowNotes(bool isShowingNotes)
        {
            // Acts only when the detail is a NavigationPage whose root is bound to NotesViewModel;
            // otherwise the tap is ignored and the menu stays open.
            if (Flyout?.Detail is NavigationPage detail && detail.RootPage.BindingContext is NotesViewModel notes)
            {
                notes.IsShowingNotes = isShowingNotes;
                Flyout.IsPresented = false;
            }
        }

        private async Task Open(Page page)
        {
            // The menu closes before the push so the new page appears over the detail.
            Flyout.IsPresented = false;
            await Flyout.Detail.Navigation.PushAsync(page);
        }

        private async Task ShowPopup(View view)
        {
            Flyout.IsPresented = false;
            await PopupNavigation.Instance.PushAsync(new MyPopupPage(view));
        }

        /// <summary>
        /// Turning the PIN back on is immediate; turning it off needs the PIN first.
        /// </summary>
        private async Task LockUnlock()
        {
            if (IsPinDisabled)
            {
                Settings.DisablePIN = IsPinDisabled = false;
                return;
            }
            // The cast throws if the detail is not a NavigationPage.
            var detail = (NavigationPage)Flyout.Detail;
            // Runs on the first pop from the detail stack, which is the sign-in page closing
            // either authorized or cancelled. It unsubscribes itself there, so it runs only once.
            void OnPopped(object sender, NavigationEventArgs e)
            {
                detail.Popped -= OnPopped;
                if (MyController.IsActionAuthorized)
                {
                    // Reset at once, so a later action needs the PIN again.
                    MyController.IsActionAuthorized = false;
                    Settings.DisablePIN = IsPinDisabled = true;
                }
            }
            // Subscribed before the push so the pop cannot be missed.
            detail.Popped += OnPopped;
            await Open(PageFactory.GetSignIn(true));
        }

        private void ChangeSelectedTags(Tags tag)
        {
            // The chip's own flag decides the direction, and the same object goes into or out of
            // SelectedTags.
            tag.IsSelected = !tag.IsSelected;
            if (tag.IsSelected)
                SelectedTags.Add(tag);
            else
                SelectedTags.Remove(tag);
        }
    }
}

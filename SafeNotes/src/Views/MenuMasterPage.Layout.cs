/*
 * Builds the menu page's view tree in code: a title, a column of tappable items, a list of tags
 * and a version label, all inside a scroll view. Titles, visibility flags and commands are bound
 * by property name, so they resolve against the page's BindingContext rather than being read here.
 * CreateMenuItem builds the plain text items. The PIN toggle and the tag list are put together by
 * hand because each needs more than one child.
 */
using SafeNotes.ViewModels;
using System.ComponentModel.Design;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Views
{
    public partial class MenuMasterPage : BasePage
    {
        /// <summary>
        /// Content is replaced as a whole, so calling this again builds a fresh tree and drops the
        /// earlier one.
        /// </summary>
        private void BuildLayout()
        {
            var titleLabel = new Label
            {
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(16)
            };
            titleLabel.SetBinding(Label.TextProperty, nameof(MenuViewModel.Title));

            var tagsLayout = new StackLayout { Padding = new Thickness(32, 0, 16, 0) };
            // The BindableLayout creates one child per item in AvailableTags from TagItemTemplate.
            // The 32-unit left padding indents the tags beneath Manage tags.
            tagsLayout.SetBinding(BindableLayout.ItemsSourceProperty, nameof(MenuViewModel.AvailableTags));
            BindableLayout.SetItemTemplate(tagsLayout, new DataTemplate(new TagItemTemplate().LoadDataTemplate));

            var enablePinLabel = new Label { Text = "Enable PIN" };
            enablePinLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(MenuViewModel.IsPinDisabled));

            var disablePinLabel = new Label { Text = "Disable PIN" };
            // Both labels bind the same flag, and this one goes through InvertedBoolConverter, so
            // only one shows at a time: true shows Enable PIN and false shows Disable PIN.
            disablePinLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(MenuViewModel.IsPinDisabled), converter: new InvertedBoolConverter());

            var lockUnlockItem = new StackLayout
            {
                Padding = new Thickness(16, 12),
                Children = { enablePinLabel, disablePinLabel }
            };
            // The recognizer sits on the container rather than on a label, so tapping whichever
            // label is visible fires the same command.
            var lockUnlockTap = new TapGestureRecognizer();
            lockUnlockTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(MenuViewModel.TapToLockUnlockCommand));
            lockUnlockItem.GestureRecognizers.Add(lockUnlockTap);

            var removeAdsItem = CreateMenuItem("Remove ads", nameof(MenuViewModel.ShowRemoveAdsCommand));
            // The item is hidden while CanBuyNoAds is false.
            removeAdsItem.SetBinding(VisualElement.IsVisibleProperty, nameof(MenuViewModel.CanBuyNoAds));

            var versionLabel = new Label
            {
                FontSize = 12,
                Margin = new Thickness(16)
            };
            versionLabel.SetBinding(Label.TextProperty, nameof(MenuViewModel.AppVersion));

            // The order of Children is the on-screen order from top to bottom.
            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        titleLabel,
                        CreateMenuItem("Notes", nameof(MenuViewModel.ShowNotesCommand)),
                        CreateMenuItem("Archive", nameof(MenuViewModel.ShowArchiveCommand)),
                        CreateMenuItem("Manage tags", nameof(MenuViewModel.TapOnManageTagsCommand)),
                        tagsLayout,
                        lockUnlockItem,
                        CreateMenuItem("Backup and restore", nameof(MenuViewModel.ShowBackupRestoreCommand)),
                        CreateMenuItem("Settings", nameof(MenuViewModel.ShowSettingsCommand)),
                        CreateMenuItem("Change PIN", nameof(MenuViewModel.ChangePinCommand)),
                        removeAdsItem,
                        CreateMenuItem("Privacy consent", nameof(MenuViewModel.ShowGDPRConsentCommand)),
                        CreateMenuItem("Release notes", nameof(MenuViewModel.ShowReleaseNotesCommand)),
                        CreateMenuItem("About", nameof(MenuViewModel.ShowAboutCommand)),
                        CreateMenuItem("Help", nameof(MenuViewModel.ShowHelpCommand)),
                        CreateMenuItem("Other apps", nameof(MenuViewModel.ShowOtherAppsCommand)),
                        versionLabel
                    }
                }
            };
        }

        private static View CreateMenuItem(string text, string commandPath)
        {
            var label = new Label
            {
                Text = text,
                Padding = new Thickness(16, 12)
            };
            var tap = new TapGestureRecognizer();
            // The path resolves against the label's inherited BindingContext. Because callers pass
            // nameof, renaming a view-model property fails at compile time instead of leaving the
            // binding silently empty.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            label.GestureRecognizers.Add(tap);
            return label;
        }
    }
}

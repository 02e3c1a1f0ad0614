/*
 * Backs the settings page. The constructor copies each stored option from Settings into a bindable
 * property and builds the commands. The page then edits those properties. OnDisappearing writes
 * most of them back to Settings. A few setters take effect at once instead: font size,
 * screenshots, dark mode, language, locale and PIN. Wiping all data and disabling the PIN are done
 * in two steps. The first step sets a flag and pushes a sign-in page. When the page shows again,
 * OnAppearing completes or cancels the action according to MyController.IsActionAuthorized. The
 * purchase commands call the in-app service and then re-read the purchase state from Settings.
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using SafeNotes.ClassManagers;
using SafeNotes.Helpers;
using SafeNotes.Interfaces;
using SafeNotes.Models;
using SafeNotes.ViewModels.Popups;
using SafeNotes.Views;
using SafeNotes.Views.Popups;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SafeNotes.Resources;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using SafeNotes.Services;
using SafeNotes;
using Microsoft.Extensions.DependencyInjection;

namespace SafeNotes.ViewModels
{
    /// <summary>
    /// With AllMembers = true, Preserve keeps every member through linking, because the page
    /// reaches these properties only through bindings.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class SettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Like most fields below, this only holds the page's working value. The setter stores it
        /// and raises a change only when the value differs, and OnDisappearing persists it.
        /// </summary>
        bool _enableFingerprint;
        public bool EnableFingerprint
        {
            get => _enableFingerprint;
            set
            {
                if (_enableFingerprint == value)
                {
                    return;
                }
                _enableFingerprint = value;
                OnPropertyChanged(nameof(EnableFingerprint));
            }
        }

        /// <summary>
        /// The range 1 to 10 is enforced only by ReduceColumns and IncreaseColumns, not by the
        /// setter. A stored value outside that range is loaded as is.
        /// </summary>
        int _numColumnsPortrait;
        public int NumColumnsPortrait
        {
            get => _numColumnsPortrait;
            set
            {
                if (_numColumnsPortrait == value)
                {
                    return;
                }
                _numColumnsPortrait = value;
                OnPropertyChanged(nameof(NumColumnsPortrait));
            }
        }

        int _numColumnsLandscape;
        public int NumColumnsLandscape
        {
            get => _numColumnsLandscape;
            set
            {
                if (_numColumnsLandscape == value)
                {
                    return;
                }
                _numColumnsLandscape = value;
                OnPropertyChanged(nameof(NumColumnsLandscape));
            }
        }

        private bool _showReminderIcons;
        public bool ShowReminderIcons
        {
            get => _showReminderIcons;
            set
            {
                if (_showReminderIcons == value)
                {
                    return;
                }
                _showReminderIcons = value;
                OnPropertyChanged(nameof(ShowReminderIcons));
            }
        }

        bool _enableAnimationOnNotes;
        public bool EnableAnimationOnNotes
        {
            get => _enableAnimationOnNotes;
            set
            {
                if (_enableAnimationOnNotes == value)
                {
                    return;
                }
                _enableAnimationOnNotes = value;
                OnPropertyChanged(nameof(EnableAnimationOnNotes));
            }
        }

        /// <summary>
        /// Unlike most properties, this writes Settings.FontSize and refreshes the app's font
        /// multiplier on every accepted change, so text resizes while the page is open. Negative
        /// values are dropped silently and zero is accepted. Because the setter runs on load, the
        /// constructor writes the stored size back to Settings when it is not zero.
        /// </summary>
        public int FontSize
        {
            get
            {
                return _fontSize;
            }
            set
            {
                if (_fontSize == value)
                {
                    return;
                }
                if (value < 0)
                {
                    return;
                }
                _fontSize = value;
                OnPropertyChanged(nameof(FontSize));
                Settings.FontSize = FontSize;
                App.UpdateFontResizeMultiplier();
            }
        }

        int _photoQuality;
        public int PhotoQuality
        {
            get
            {
                return _photoQuality;
            }
            set
            {
                if (_photoQuality == value)
                {
                    return;
                }
                _photoQuality = value;
                OnPropertyChanged(nameof(PhotoQuality));
            }
        }

        /// <summary>
        /// OnCanBuyNoAdsChanged runs before the change is raised so both purchase commands re-query
        /// canExecute. This calls methods on those commands, so they must exist before this setter
        /// first runs; the constructor builds them first.
        /// </summary>
        bool _canBuyNoAds;
        public bool CanBuyNoAds
        {
            get => _canBuyNoAds;
            set
            {
                if (_canBuyNoAds == value)
                {
                    return;
                }
                _canBuyNoAds = value;
                OnCanBuyNoAdsChanged();
                OnPropertyChanged(nameof(CanBuyNoAds));
            }
        }

        bool _autosaveOnExitingApp;
        public bool AutosaveOnExitingApp
        {
            get => _autosaveOnExitingApp;
            set
            {
                if (_autosaveOnExitingApp == value)
                {
                    return;
                }
                _autosaveOnExitingApp = value;
                OnPropertyChanged(nameof(AutosaveOnExitingApp));
            }
        }

        bool _autoLoginOnCorrectPin;
        public bool AutoLoginOnCorrectPin
        {
            get => _autoLoginOnCorrectPin;
            set
            {
                if (_autoLoginOnCorrectPin == value)
                {
                    return;
                }
                _autoLoginOnCorrectPin = value;
                OnPropertyChanged(nameof(AutoLoginOnCorrectPin));
            }
        }

        bool _askFingerprintOnAppStart;
        public bool AskFingerprintOnAppStart
        {
            get => _askFingerprintOnAppStart;
            set
            {
                if (_askFingerprintOnAppStart == value)
                {
                    return;
                }
                _askFingerprintOnAppStart = value;
                OnPropertyChanged(nameof(AskFingerprintOnAppStart));
            }
        }

        bool _askPinAfterAppIsMinimized;
        public bool AskPinAfterAppIsMinimized
        {
            get => _askPinAfterAppIsMinimized;
            set
            {
                if (_askPinAfterAppIsMinimized == value)
                {
                    return;
                }
                _askPinAfterAppIsMinimized = value;
                OnPropertyChanged(nameof(AskPinAfterAppIsMinimized));
            }
        }

        bool _enableAutomaticBackOneDrive;
        public bool EnableAutomaticBackOneDrive
        {
            get => _enableAutomaticBackOneDrive;
            set
            {
                if (_enableAutomaticBackOneDrive == value)
                {
                    return;
                }
                _enableAutomaticBackOneDrive = value;
                OnPropertyChanged(nameof(EnableAutomaticBackOneDrive));
            }
        }

        private bool _enableScrollCompatibiltyMode;
        public bool EnableScrollCompatibiltyMode
        {
            get => _enableScrollCompatibiltyMode;
            set
            {
                if (_enableScrollCompatibiltyMode == value)
                {
                    return;
                }
                _enableScrollCompatibiltyMode = value;
                OnPropertyChanged(nameof(EnableScrollCompatibiltyMode));
            }
        }

        private bool _showOnlyTitles;
        public bool ShowOnlyTitles
        {
            get => _showOnlyTitles;
            set
            {
                if (_showOnlyTitles == value)
                {
                    return;
                }
                _showOnlyTitles = value;
                OnPropertyChanged(nameof(ShowOnlyTitles));
            }
        }

        /// <summary>
        /// Applied immediately through the platform ISecurity service. When no implementation is
        /// registered, the null-conditional call does nothing. On load the field starts false, so a
        /// stored false never reaches the service; only a stored true is applied.
        /// </summary>
        bool _allowToTakeScreenshots;
        public bool AllowToTakeScreenshots
        {
            get => _allowToTakeScreenshots;
            set
            {
                if (_allowToTakeScreenshots == value)
                {
                    return;
                }
                _allowToTakeScreenshots = value;
                OnPropertyChanged(nameof(AllowToTakeScreenshots));
                DependencyService.Get<ISecurity>()?.SetScreenshotsCapability(_allowToTakeScreenshots);
            }
        }

        /// <summary>
        /// Any change clears the chosen text-to-speech locale, both here and in Settings. On load,
        /// a stored true therefore erases Settings.SelectedLocaleLanguage, so OnAppearing finds no
        /// locale to restore.
        /// </summary>
        bool _usePhoneSettings;
        public bool UsePhoneSettings
        {
            get => _usePhoneSettings;
            set
            {
                if (_usePhoneSettings == value)
                {
                    return;
                }

                _usePhoneSettings = value;
                OnPropertyChanged(nameof(UsePhoneSettings));
                SelectedLocale = null;
                Settings.SelectedLocaleLanguage = null;
            }
        }

        /// <summary>
        /// Not loaded from Settings, so it starts false on each new view model. A change clears the
        /// chosen language, calls LoadLanguage(false) through ChangeLanguage, then
        /// LoadLanguage(true). Clearing SelectedLanguage may itself already have called
        /// LoadLanguage(true).
        /// </summary>
        bool _useLanguagePhoneSettings;
        public bool UseLanguagePhoneSettings
        {
            get
            {
                return _useLanguagePhoneSettings;
            }
            set
            {
                if (_useLanguagePhoneSettings == value)
                {
                    return;
                }

                _useLanguagePhoneSettings = value;
                OnPropertyChanged(nameof(UseLanguagePhoneSettings));
                SelectedLanguage = null;
                Settings.SelectedLanguage = null;
                ChangeLanguage();
                Utils.LoadLanguage(true);
            }
        }

        /// <summary>
        /// Backing fields for FontSize and SelectedLanguage.
        /// </summary>
        int _fontSize;
        string _selectedLanguage;

        /// <summary>
        /// Set just before the sign-in page is pushed. OnAppearing checks and clears them when this
        /// page is shown again, which completes or cancels the pending wipe or PIN change.
        /// </summary>
        bool _triedToRemoveAllContent;
        bool _triedToDisablePin;

        /// <summary>
        /// Persisted as Settings.PreviewImages in OnDisappearing.
        /// </summary>
        private bool _enablePreviewImages;
        public bool EnablePreviewImages
        {
            get => _enablePreviewImages;
            set
            {
                if (_enablePreviewImages == value)
                {
                    return;
                }
                _enablePreviewImages = value;
                OnPropertyChanged(nameof(EnablePreviewImages));
            }
        }

        /// <summary>
        /// This flag and MaxNumberOfImagesInHome are compared with Settings in OnDisappearing. A
        /// change to either of them asks the notes list to reset.
        /// </summary>
        private bool _limitNumberOfPreviewImages;
        public bool LimitNumberOfPreviewImages
        {
            get => _limitNumberOfPreviewImages;
            set
            {
                if (_limitNumberOfPreviewImages == value)
                {
                    return;
                }
                _limitNumberOfPreviewImages = value;
                OnPropertyChanged(nameof(LimitNumberOfPreviewImages));
            }
        }

        /// <summary>
        /// A floor of 1 is applied only by ReduceNumberOfPreviewImages. There is no upper limit.
        /// </summary>
        private int _maxNumberOfImagesInHome;
        public int MaxNumberOfImagesInHome
        {
            get => _maxNumberOfImagesInHome;
            set
            {
                if (_maxNumberOfImagesInHome == value)
                {
                    return;
                }
                _maxNumberOfImagesInHome = value;
                OnPropertyChanged(nameof(MaxNumberOfImagesInHome));
            }
        }

        /// <summary>
        /// Refreshed from Settings.Email when the email popup closes, and written back in
        /// OnDisappearing.
        /// </summary>
        string _email;
        public string Email
        {
            get => _email;
            set
            {
                if (string.Equals(_email, value, StringComparison.Ordinal))
                {
                    return;
                }
                _email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        /// <summary>
        /// Refreshed from Settings.SafeWord when the safe-word popup closes. The comparison is
        /// ordinal, so a change of case alone counts as a change.
        /// </summary>
        string _safeWord;
        public string SafeWord
        {
            get => _safeWord;
            set
            {
                if (string.Equals(_safeWord, value, StringComparison.Ordinal))
                {
                    return;
                }
                _safeWord = value;
                OnPropertyChanged(nameof(SafeWord));
            }
        }

        /// <summary>
        /// Turning this on does not persist it. It stores the field and starts the confirmation and
        /// sign-in flow. Settings.DisablePIN becomes true only after authorization in OnAppearing.
        /// Turning it off persists false immediately. Both directions flag the notes for reset.
        /// </summary>
        bool _disablePIN;
        public bool DisablePIN
        {
            get => _disablePIN;
            set
            {
                if (_disablePIN == value)
                {
                    return;
                }
                _disablePIN = value;

                if (value)
                {
                    // AskToDisablePin runs on a thread-pool thread and is not awaited. It moves
                    // the sign-in navigation onto the main thread itself.
                    _ = Task.Run(async () => { await AskToDisablePin(); });
                }
                else
                {
                    Settings.DisablePIN = false;
                }
                MyController.ShouldResetNotes = true;
                OnPropertyChanged(nameof(DisablePIN));
            }
        }

        /// <summary>
        /// Resolved from App.ServiceProvider in the constructor and used only when a purchase
        /// command runs.
        /// </summary>
        private readonly IInAppPurchaseService _inAppService;

        /// <summary>
        /// Filled from the device's text-to-speech locales each time OnAppearing runs. It stays
        /// unset until that background load finishes.
        /// </summary>
        private ObservableRangeCollection<Locale> _locales;
        public ObservableRangeCollection<Locale> Locales
        {
            get => _locales;
            set
            {
                if (Equals(_locales, value))
                {
                    return;
                }
                _locales = value;
                OnPropertyChanged(nameof(Locales));
            }
        }

        private ObservableRangeCollection<string> _languages;
        public ObservableRangeCollection<string> Languages
        {
            get => _languages;
            set
            {
                if (Equals(_languages, value))
                {
                    return;
                }
                _languages = value;
                OnPropertyChanged(nameof(Languages));
            }
        }

        /// <summary>
        /// A non-null locale writes its Language to Settings immediately. Null clears only the view
        /// model, so callers that clear the locale also clear Settings themselves.
        /// </summary>
        private Locale _selectedLocale;
        public Locale SelectedLocale
        {
            get => _selectedLocale;
            set
            {
                if (Equals(_selectedLocale, value))
                {
                    return;
                }
                _selectedLocale = value;
                OnPropertyChanged(nameof(SelectedLocale));
                if (value == null)
                {
                    return;
                }
                Settings.SelectedLocaleLanguage = value.Language;
            }
        }

        /// <summary>
        /// Persists and reloads the language on every change, not only when the page closes. On
        /// load a stored null leaves the field null and skips the setter's side effects.
        /// </summary>
        public string SelectedLanguage
        {
            get => _selectedLanguage;
            set
            {
                if (string.Equals(_selectedLanguage, value, StringComparison.Ordinal))
                {
                    return;
                }
                _selectedLanguage = value;
                OnPropertyChanged(nameof(SelectedLanguage));
                Settings.SelectedLanguage = value;
                Utils.LoadLanguage(true);
            }
        }

        /// <summary>
        /// Applied at once: Dark forces the dark theme, and Unspecified lets the app follow the
        /// system theme. OnDisappearing writes both again.
        /// </summary>
        bool _useDarkMode;
        public bool UseDarkMode
        {
            get => _useDarkMode;
            set
            {
                if (_useDarkMode == value)
                {
                    return;
                }
                _useDarkMode = value;
                OnPropertyChanged(nameof(UseDarkMode));
                Settings.UseDarkMode = _useDarkMode;
                Application.Current.UserAppTheme = UseDarkMode ? OSAppTheme.Dark : OSAppTheme.Unspecified;
            }
        }

        /// <summary>
        /// Turning this on without the purchased product is refused. Example: with
        /// HasBoughtNoAdsInAppProduct false, setting true stores true, resets it to false and shows
        /// a toast. The change is still raised, so a bound switch snaps back. A stored true without
        /// the purchase is forced to false when the constructor loads it.
        /// </summary>
        bool _enableAutoBackup;
        public bool EnableAutoBackup
        {
            get => _enableAutoBackup;
            set
            {
                if (_enableAutoBackup == value)
                {
                    return;
                }
                _enableAutoBackup = value;
                //Show message
                if (value == true && !Settings.HasBoughtNoAdsInAppProduct)
                {
                    _enableAutoBackup = false;
                    UserDialogs.Instance.Toast(AppResources.Sorry__This_feature_is_available_only_in_the_PRO_version);
                }
                OnPropertyChanged(nameof(EnableAutoBackup));
            }
        }

        bool _enableAutoBackupUploadToCloud;
        public bool EnableAutoBackupUploadToCloud
        {
            get => _enableAutoBackupUploadToCloud;
            set
            {
                if (_enableAutoBackupUploadToCloud == value)
                {
                    return;
                }
                _enableAutoBackupUploadToCloud = value;
                OnPropertyChanged(nameof(EnableAutoBackupUploadToCloud));
            }
        }

        /// <summary>
        /// The floor of 1 is applied only by ReduceDays. There is no upper limit.
        /// </summary>
        int _daysPerBackup;
        public int DaysPerBackup
        {
            get => _daysPerBackup;
            set
            {
                if (_daysPerBackup == value)
                {
                    return;
                }
                _daysPerBackup = value;
                OnPropertyChanged(nameof(DaysPerBackup));
            }
        }

        bool _increaseFontSizeForNotes;
        public bool IncreaseFontSizeForNotes
        {
            get => _increaseFontSizeForNotes;
            set
            {
                if (_increaseFontSizeForNotes == value)
                {
                    return;
                }
                _increaseFontSizeForNotes = value;
                OnPropertyChanged(nameof(IncreaseFontSizeForNotes));
            }
        }

        /// <summary>
        /// Set to true by SelectColorCommand. Nothing in this class sets it back to false.
        /// </summary>
        bool _isColorPickerOpen;
        public bool IsColorPickerOpen
        {
            get => _isColorPickerOpen;
            set
            {
                if (_isColorPickerOpen == value)
                {
                    return;
                }
                _isColorPickerOpen = value;
                OnPropertyChanged(nameof(IsColorPickerOpen));
            }
        }

        /// <summary>
        /// A snapshot of the OneDrive sign-in state. It is refreshed only in the constructor and
        /// after SignOutOneDrive.
        /// </summary>
        bool _isSignedIn;
        public bool IsSignedIn
        {
            get => _isSignedIn;
            set
            {
                if (_isSignedIn == value)
                {
                    return;
                }
                _isSignedIn = value;
                OnPropertyChanged(nameof(IsSignedIn));
            }
        }

        ObservableRangeCollection<MyColor> _availableColors;
        public ObservableRangeCollection<MyColor> AvailableColors
        {
            get => _availableColors;
            set
            {
                if (Equals(_availableColors, value))
                {
                    return;
                }
                _availableColors = value;
                OnPropertyChanged(nameof(AvailableColors));
            }
        }

        /// <summary>
        /// Stored by Name as Settings.PreferredNoteColor. Null means no preferred colour.
        /// </summary>
        MyColor _selectedColor;
        public MyColor SelectedColor
        {
            get => _selectedColor;
            set
            {
                if (Equals(_selectedColor, value))
                {
                    return;
                }
                _selectedColor = value;
                OnPropertyChanged(nameof(SelectedColor));
            }
        }

        /// <summary>
        /// Like the other command properties, this is assigned once in the constructor. The
        /// change-checking setter follows the same pattern as the value properties.
        /// </summary>
        Command _showRemoveAdsCommand;
        public Command ShowRemoveAdsCommand
        {
            get => _showRemoveAdsCommand;
            set
            {
                if (Equals(_showRemoveAdsCommand, value))
                {
                    return;
                }
                _showRemoveAdsCommand = value;
                OnPropertyChanged(nameof(ShowRemoveAdsCommand));
            }
        }

        Command _restoreAdsCommand;
        public Command RestoreAdsCommand
        {
            get => _restoreAdsCommand;
            set
            {
                if (Equals(_restoreAdsCommand, value))
                {
                    return;
                }
                _restoreAdsCommand = value;
                OnPropertyChanged(nameof(RestoreAdsCommand));
            }
        }

        Command _removeAllContentCommand;
        public Command RemoveAllContentCommand
        {
            get => _removeAllContentCommand;
            set
            {
                if (Equals(_removeAllContentCommand, value))
                {
                    return;
                }
                _removeAllContentCommand = value;
                OnPropertyChanged(nameof(RemoveAllContentCommand));
            }
        }

        Command _reduceColumnsCommand;
        public Command ReduceColumnsCommand
        {
            get => _reduceColumnsCommand;
            set
            {
                if (Equals(_reduceColumnsCommand, value))
                {
                    return;
                }
                _reduceColumnsCommand = value;
                OnPropertyChanged(nameof(ReduceColumnsCommand));
            }
        }
        Command _increaseColumnsCommand;
        public Command IncreaseColumnsCommand
        {
            get => _increaseColumnsCommand;
            set
            {
                if (Equals(_increaseColumnsCommand, value))
                {
                    return;
                }
                _increaseColumnsCommand = value;
                OnPropertyChanged(nameof(IncreaseColumnsCommand));
            }
        }

        Command _updateFontSizeCommand;
        public Command UpdateFontSizeCommand
        {
            get => _updateFontSizeCommand;
            set
            {
                if (Equals(_updateFontSizeCommand, value))
                {
                    return;
                }
                _updateFontSizeCommand = value;
                OnPropertyChanged(nameof(UpdateFontSizeCommand));
            }
        }

        Command _openEmailPopupCommand;
        public Command OpenEmailPopupCommand
        {
            get => _openEmailPopupCommand;
            set
            {
                if (Equals(_openEmailPopupCommand, value))
                {
                    return;
                }
                _openEmailPopupCommand = value;
                OnPropertyChanged(nameof(OpenEmailPopupCommand));
            }
        }

        Command _openSafeWordPopupCommand;
        public Command OpenSafeWordPopupCommand
        {
            get => _openSafeWordPopupCommand;
            set
            {
                if (Equals(_openSafeWordPopupCommand, value))
                {
                    return;
                }
                _openSafeWordPopupCommand = value;
                OnPropertyChanged(nameof(OpenSafeWordPopupCommand));
            }
        }

        Command _removeAllRemindersCommand;
        public Command RemoveAllRemindersCommand
        {
            get => _removeAllRemindersCommand;
            set
            {
                if (Equals(_removeAllRemindersCommand, value))
                {
                    return;
                }
                _removeAllRemindersCommand = value;
                OnPropertyChanged(nameof(RemoveAllRemindersCommand));
            }
        }

        Command _reduceDaysCommand;
        public Command ReduceDaysCommand
        {
            get => _reduceDaysCommand;
            set
            {
                if (Equals(_reduceDaysCommand, value))
                {
                    return;
                }
                _reduceDaysCommand = value;
                OnPropertyChanged(nameof(ReduceDaysCommand));
            }
        }

        Command _increaseDaysCommand;
        public Command IncreaseDaysCommand
        {
            get => _increaseDaysCommand;
            set
            {
                if (Equals(_increaseDaysCommand, value))
                {
                    return;
                }
                _increaseDaysCommand = value;
                OnPropertyChanged(nameof(IncreaseDaysCommand));
            }
        }

        Command _selectColorCommand;
        public Command SelectColorCommand
        {
            get => _selectColorCommand;
            set
            {
                if (Equals(_selectColorCommand, value))
                {
                    return;
                }
                _selectColorCommand = value;
                OnPropertyChanged(nameof(SelectColorCommand));
            }
        }

        Command _signOutOneDriveCommand;
        public Command SignOutOneDriveCommand
        {
            get => _signOutOneDriveCommand;
            set
            {
                if (Equals(_signOutOneDriveCommand, value))
                {
                    return;
                }
                _signOutOneDriveCommand = value;
                OnPropertyChanged(nameof(SignOutOneDriveCommand));
            }
        }

        Command _openFileManagerCommand;
        public Command OpenFileManagerCommand
        {
            get => _openFileManagerCommand;
            set
            {
                if (Equals(_openFileManagerCommand, value))
                {
                    return;
                }
                _openFileManagerCommand = value;
                OnPropertyChanged(nameof(OpenFileManagerCommand));
            }
        }

        Command _reduceNumberOfPreviewImagesCommand;
        public Command ReduceNumberOfPreviewImagesCommand
        {
            get => _reduceNumberOfPreviewImagesCommand;
            set
            {
                if (Equals(_reduceNumberOfPreviewImagesCommand, value))
                {
                    return;
                }
                _reduceNumberOfPreviewImagesCommand = value;
                OnPropertyChanged(nameof(ReduceNumberOfPreviewImagesCommand));
            }
        }

        Command _increaseNumberOfPreviewImagesCommand;
        public Command IncreaseNumberOfPreviewImagesCommand
        {
            get => _increaseNumberOfPreviewImagesCommand;
            set
            {
                if (Equals(_increaseNumberOfPreviewImagesCommand, value))
                {
                    return;
                }
                _increaseNumberOfPreviewImagesCommand = value;
                OnPropertyChanged(nameof(IncreaseNumberOfPreviewImagesCommand));
            }
        }

        /// <summary>
        /// The commands are built before any property is loaded, because the CanBuyNoAds setter
        /// calls ChangeCanExecute on two of them.
        /// </summary>
        public SettingsViewModel()
        {
            // Both purchase commands are disabled while busy or once the product is owned. They
            // re-query only when OnCanBuyNoAdsChanged runs.
            ShowRemoveAdsCommand = new Command(execute: ShowRemoveAds, canExecute: () => !IsBusy && CanBuyNoAds);
            RestoreAdsCommand = new Command(execute: RestoreAds, canExecute: () => !IsBusy && CanBuyNoAds);
            RemoveAllContentCommand = new Command(execute: async () => await RemoveAllContent());
            RemoveAllRemindersCommand = new Command(execute: async () => await RemoveAllReminders());

            // These receive the CommandParameter from the page: "0" means portrait, and any other
            // string means landscape.
            ReduceColumnsCommand = new Command(execute: ReduceColumns);
            IncreaseColumnsCommand = new Command(execute: IncreaseColumns);

            OpenEmailPopupCommand = new Command(execute: async () => await OpenEmailPopup());
            OpenSafeWordPopupCommand = new Command(execute: async () => await OpenSafeWordPopup());

            ReduceDaysCommand = new Command(execute: ReduceDays);
            SignOutOneDriveCommand = new Command(execute: async () => await SignOutOneDrive());
            IncreaseDaysCommand = new Command(execute: IncreaseDays);
            SelectColorCommand = new Command(execute: SelectColor);

            OpenFileManagerCommand = new Command(execute: async () => await OpenFileManager());

            ReduceNumberOfPreviewImagesCommand = new Command(execute: ReduceNumberOfPreviewImages);
            IncreaseNumberOfPreviewImagesCommand = new Command(execute: IncreaseNumberOfPreviewImages);

            // Loading goes through the setters, so their side effects run here too. Screenshots,
            // dark mode, font size, language and the phone-locale choice are applied or written
            // back, but only when the stored value differs from the field's default.
            EnableFingerprint = Settings.EnableFingerprint;
            NumColumnsPortrait = Settings.NumColumnsPortrait;
            NumColumnsLandscape = Settings.NumColumnsLandscape;
            CanBuyNoAds = !Settings.HasBoughtNoAdsInAppProduct;
            AutosaveOnExitingApp = Settings.AutoSaveNoteOnExitingApp;
            UsePhoneSettings = Settings.UsePhoneSettings;
            AutoLoginOnCorrectPin = Settings.AutoLoginOnCorrectPin;
            AskFingerprintOnAppStart = Settings.AskFingerprintOnAppStart;
            AskPinAfterAppIsMinimized = Settings.AskPinAfterAppIsMinimized;
            AllowToTakeScreenshots = Settings.AllowToTakeScreenshots;
            UseDarkMode = Settings.UseDarkMode;
            EnableAnimationOnNotes = Settings.EnableAnimationOnNotes;
            PhotoQuality = Settings.PhotoQuality;
            Email = Settings.Email;
            SafeWord = Settings.SafeWord;
            ShowReminderIcons = Settings.ShowReminderIcons;

            // A fixed list of eight display names. The stored SelectedLanguage is expected to
            // match one of them for the picker to show it.
            Languages = new ObservableRangeCollection<string>(new List<string>{ "English", "French", "German","Hindi","Italian",
                "Portuguese","Russian","Spanish"});

            SelectedLanguage = Settings.SelectedLanguage;
            EnablePreviewImages = Settings.PreviewImages;
            LimitNumberOfPreviewImages = Settings.LimitNumberOfPreviewImages;
            MaxNumberOfImagesInHome = Settings.MaxNumberOfImagesInHome;
            FontSize = Settings.FontSize;
            EnableAutoBackup = Settings.AutoBackup;
            EnableAutoBackupUploadToCloud = Settings.EnableAutoBackupUploadToCloud;
            DaysPerBackup = Settings.DaysPerBackup;
            IncreaseFontSizeForNotes = Settings.IncreaseFontSizeForNotes;
            ShowOnlyTitles = Settings.ShowOnlyTitles;
            AvailableColors = new ObservableRangeCollection<MyColor>(Utils.GetAvailableColors());
            // The colour is matched by Name. An unknown stored name yields null, so a missing
            // preference and an unmatched one look the same.
            SelectedColor = Settings.PreferredNoteColor != null ? AvailableColors.FirstOrDefault(x => x.Name == Settings.PreferredNoteColor) : null;
            EnableAutomaticBackOneDrive = Settings.EnableAutomaticBackOneDrive;
            Utils.SetNavigationBarColor();
            IsSignedIn = AzureSignIn.Instance.IsSignedIn;
            // Assigned to the field directly, because the DisablePIN setter would start the
            // confirmation flow and mark the notes for reset.
            _disablePIN = Settings.DisablePIN;
            _inAppService = App.ServiceProvider.GetService<IInAppPurchaseService>();
            // Persisted again in OnDisappearing along with the other display options.
            EnableScrollCompatibiltyMode = Settings.EnableScrollCompatibiltyMode;
        }

        /// <summary>
        /// Shows a loading indicator while awaiting the OneDrive sign-out. It then reads IsSignedIn
        /// back from AzureSignIn rather than assuming the sign-out worked.
        /// </summary>
        async Task SignOutOneDrive()
        {
            UserDialogs.Instance.ShowLoading();
            await AzureSignIn.Instance.SignOut();
            UserDialogs.Instance.HideLoading();
            IsSignedIn = AzureSignIn.Instance.IsSignedIn;
        }

        /// <summary>
        /// The loading indicator covers the push of the file manager page and is hidden once the
        /// push completes.
        /// </summary>
        async Task OpenFileManager()
        {
            UserDialogs.Instance.ShowLoading();
            await PushAsync(PageFactory.GetFileManagerPage());
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Only opens the picker. The chosen colour arrives through the SelectedColor binding.
        /// </summary>
        void SelectColor()
        {
            IsColorPickerOpen = true;
        }

        /// <summary>
        /// There is no upper bound, so repeated taps keep increasing the interval.
        /// </summary>
        void IncreaseDays()
        {
            DaysPerBackup++;
        }

        /// <summary>
        /// Keeps the interval at least 1. Example: 2 becomes 1, and a further tap at 1 changes
        /// nothing.
        /// </summary>
        void ReduceDays()
        {
            if (DaysPerBackup <= 1)
            {
                return;
            }
            DaysPerBackup--;
        }

        /// <summary>
        /// There is no upper bound on preview images.
        /// </summary>
        void IncreaseNumberOfPreviewImages()
        {
            MaxNumberOfImagesInHome++;
        }

        /// <summary>
        /// The same floor of 1 as ReduceDays.
        /// </summary>
        void ReduceNumberOfPreviewImages()
        {
            if (MaxNumberOfImagesInHome <= 1)
            {
                return;
            }
            MaxNumberOfImagesInHome--;
        }

        /// <summary>
        /// Called only from UseLanguagePhoneSettings, and the only place that passes false to
        /// LoadLanguage.
        /// </summary>
        void ChangeLanguage()
        {
            Utils.LoadLanguage(false);
        }

        /// <summary>
        /// The parameter is cast to string, so it must be a string or null. Null is treated as
        /// landscape. Each orientation stops at 10: portrait 10 stays 10, while landscape 3 becomes
        /// 4.
        /// </summary>
        void IncreaseColumns(object obj)
        {
            if ((string)obj == "0")
            {
                if (NumColumnsPortrait < 10)
                {
                    NumColumnsPortrait++;
                }
                return;
            }
            if (NumColumnsLandscape < 10)
            {
                NumColumnsLandscape++;
            }
        }

        /// <summary>
        /// The same parameter rule as IncreaseColumns, with a floor of 1 for each orientation.
        /// </summary>
        void ReduceColumns(object obj)
        {
            if ((string)obj == "0")
            {
                if (NumColumnsPortrait > 1)
                {
                    NumColumnsPortrait--;
                }
                return;
            }
            if (NumColumnsLandscape > 1)
            {
                NumColumnsLandscape--;
            }
        }

        /// <summary>
        /// Runs each time the page shows, including on return from the sign-in page pushed by
        /// RemoveAllContent or AskToDisablePin. That return is when the pending action is resolved.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            // Locales load on a background task. Any exception, such as text-to-speech being
            // unavailable, is swallowed, and Locales keeps its previous value.
            _ = Task.Run(async () =>
              {
                  try
                  {
                      var locales = await Xamarin.Essentials.TextToSpeech.GetLocalesAsync();
                      // Sorted by Name for the picker. A new collection replaces the old one on
                      // every appearance.
                      Locales = new ObservableRangeCollection<Locale>(locales.OrderBy(x => x.Name).ToList());
                      if (Settings.SelectedLocaleLanguage != null)
                      {
                          // The saved locale is restored by its Language code. No match gives
                          // null, which leaves the stored code unchanged.
                          SelectedLocale = Locales.FirstOrDefault(x => x.Language == Settings.SelectedLocaleLanguage);
                      }
                  }
                  catch (Exception) { }
              });



            // The flag is cleared first so the wipe is decided only once. IsActionAuthorized is
            // reset in both branches, so a later action needs a fresh sign-in.
            if (_triedToRemoveAllContent)
            {
                _triedToRemoveAllContent = false;
                if (MyController.IsActionAuthorized)
                {
                    // Not awaited. RemoveAllData deletes the data and then shows its own alert.
                    _ = RemoveAllData();
                }
                else
                {
                    UserDialogs.Instance.Toast(AppResources.The_operation_has_not_been_authorized_);
                }
                MyController.IsActionAuthorized = false;
            }

            // Resumes the PIN-disable flow from AskToDisablePin. On success only the stored
            // setting is written; the backing field was already set to true by the DisablePIN
            // setter. On refusal, setting DisablePIN back to false also writes Settings.DisablePIN
            // = false and marks the notes for reset. As in the wipe branch, the authorization is
            // then reset.
            if (_triedToDisablePin)
            {
                _triedToDisablePin = false;
                if (MyController.IsActionAuthorized)
                {
                    Settings.DisablePIN = true;
                }
                else
                {
                    DisablePIN = false;
                    UserDialogs.Instance.Toast(AppResources.The_operation_has_not_been_authorized_);
                }
                MyController.IsActionAuthorized = false;
            }
        }

        /// <summary>
        /// Writes the page's working values back to Settings. Changes made through setters that
        /// persist immediately are written again here.
        /// </summary>
        public override void OnDisappearing()
        {
            base.OnDisappearing();

            // While a wipe is pending, nothing is written back. The settings stay as stored until
            // OnAppearing resolves the request. A pending PIN change does not skip this.
            if (_triedToRemoveAllContent)
                return;

            Settings.EnableFingerprint = EnableFingerprint;
            Settings.NumColumnsPortrait = NumColumnsPortrait;
            Settings.NumColumnsLandscape = NumColumnsLandscape;
            Settings.AutoSaveNoteOnExitingApp = AutosaveOnExitingApp;
            Settings.UsePhoneSettings = UsePhoneSettings;
            Settings.FontSize = FontSize;
            Settings.AutoLoginOnCorrectPin = AutoLoginOnCorrectPin;
            Settings.AskFingerprintOnAppStart = AskFingerprintOnAppStart;
            Settings.AskPinAfterAppIsMinimized = AskPinAfterAppIsMinimized;
            Settings.SelectedLanguage = SelectedLanguage;
            Settings.AllowToTakeScreenshots = AllowToTakeScreenshots;
            Settings.PreviewImages = EnablePreviewImages;

            // Compares before overwriting, so the notes reset only when a preview-image option
            // actually changed. Example: a stored maximum of 3 with a page value of 4 triggers the
            // reset.
            if (Settings.LimitNumberOfPreviewImages != LimitNumberOfPreviewImages ||
                Settings.MaxNumberOfImagesInHome != MaxNumberOfImagesInHome)
            {
                MyController.ShouldResetNotes = true;
            }

            Settings.LimitNumberOfPreviewImages = LimitNumberOfPreviewImages;
            Settings.MaxNumberOfImagesInHome = MaxNumberOfImagesInHome;
            Settings.EnableAnimationOnNotes = EnableAnimationOnNotes;
            Settings.Email = Email;
            Settings.SafeWord = SafeWord;
            Settings.PhotoQuality = PhotoQuality;
            Settings.AutoBackup = EnableAutoBackup;
            Settings.EnableAutoBackupUploadToCloud = EnableAutoBackupUploadToCloud;
            Settings.DaysPerBackup = DaysPerBackup;
            Settings.IncreaseFontSizeForNotes = IncreaseFontSizeForNotes;
            Settings.ShowOnlyTitles = ShowOnlyTitles;
            Settings.PreferredNoteColor = SelectedColor?.Name;
            Settings.EnableAutomaticBackOneDrive = EnableAutomaticBackOneDrive;
            Settings.ShowReminderIcons = ShowReminderIcons;
            Settings.EnableScrollCompatibiltyMode = EnableScrollCompatibiltyMode;
            // Recomputed after FontSize has been stored above.
            App.UpdateFontResizeMultiplier();
            // This runs after the unconditional writes, so it overrides the SelectedLanguage value
            // written earlier. With the phone's locale or language in use, nothing specific stays
            // stored.
            if (UsePhoneSettings)
            {
                Settings.SelectedLocaleLanguage = null;
            }
            if (UseLanguagePhoneSettings)
            {
                Settings.SelectedLanguage = null;
            }

            Settings.UseDarkMode = UseDarkMode;
            Application.Current.UserAppTheme = UseDarkMode ? OSAppTheme.Dark : OSAppTheme.Unspecified;

        }

        /// <summary>
        /// Re-evaluates the canExecute of both purchase commands so the buttons match CanBuyNoAds.
        /// </summary>
        public void OnCanBuyNoAdsChanged()
        {
            ShowRemoveAdsCommand.ChangeCanExecute();
            RestoreAdsCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Being async void, its caller does not await it. IsBusy stays true for the whole purchase
        /// call. Ownership is then read from Settings.HasBoughtNoAdsInAppProduct, not from the
        /// service's result.
        /// </summary>
        async void ShowRemoveAds()
        {
            IsBusy = true;
            await _inAppService.BuyInApp(MyController.ProVersionItem);
            CanBuyNoAds = !Settings.HasBoughtNoAdsInAppProduct;
            if (Settings.HasBoughtNoAdsInAppProduct)
            {
                // A new pro purchase turns automatic backup on, in storage and on this page, so
                // leaving the page writes it back on.
                Settings.AutoBackup = EnableAutoBackup = true;
            }

            IsBusy = false;
        }

        /// <summary>
        /// Same flow as ShowRemoveAds, but it restores an earlier purchase, passing false as the
        /// second argument.
        /// </summary>
        async void RestoreAds()
        {
            IsBusy = true;
            await _inAppService.RestoreInApp(MyController.ProVersionItem, false);
            CanBuyNoAds = !Settings.HasBoughtNoAdsInAppProduct;
            if (Settings.HasBoughtNoAdsInAppProduct)
            {
                // As in ShowRemoveAds, automatic backup is switched on both in storage and on the
                // page.
                Settings.AutoBackup = EnableAutoBackup = true;
            }
            IsBusy = false;
        }

        /// <summary>
        /// Deletes nothing itself. After confirmation it sets the flag and pushes the sign-in page.
        /// The flag is set before the push, so OnDisappearing writes nothing if it runs, and
        /// OnAppearing does the wipe on return. Declining leaves everything as it was.
        /// </summary>
        async Task RemoveAllContent()
        {
            IsBusy = true;
            if (await UserDialogs.Instance.ConfirmAsync(AppResources.Are_you_REALLY_sure_you_want_to_DELETE_all_the_content__All_your_notes__tags__images_and_audio_will_be_removed_from_this_app__Do_you_want_to_proceed_, AppResources.Attention, AppResources.Yes, AppResources.No))
            {
                _triedToRemoveAllContent = true;
                await UserDialogs.Instance.AlertAsync(AppResources.The_operation_needs_to_be_authorized_);
                await PushAsync(PageFactory.GetSignIn(true, false, false, null));
            }
            IsBusy = false;
        }

        /// <summary>
        /// Started from the DisablePIN setter on a background thread. Confirming sets the flag and
        /// posts the sign-in push to the main thread. Because that post does not wait, IsBusy is
        /// cleared before the sign-in page appears. Declining sets DisablePIN back to false, which
        /// also writes Settings.DisablePIN false.
        /// </summary>
        async Task AskToDisablePin()
        {
            IsBusy = true;
            if (await UserDialogs.Instance.ConfirmAsync(AppResources.Do_you_really_want_to_disable_the_PIN_request_when_you_start_the_app_, AppResources.Attention, AppResources.Yes, AppResources.No))
            {
                _triedToDisablePin = true;
                await UserDialogs.Instance.AlertAsync(AppResources.The_operation_needs_to_be_authorized_);
                Device.BeginInvokeOnMainThread(async () => { await PushAsync(PageFactory.GetSignIn(true, false, false, null)); });
            }
            else
            {
                DisablePIN = false;
            }
            IsBusy = false;
        }

        /// <summary>
        /// After confirmation, reminders are cleared in three places in order: the Notification
        /// table, the in-memory notification list and the scheduled local notifications. The
        /// notification id counter is then reset to 100.
        /// </summary>
        async Task RemoveAllReminders()
        {
            IsBusy = true;
            if (await UserDialogs.Instance.ConfirmAsync(AppResources.Are_you_sure_you_want_to_remove_all_the_remainders_, AppResources.Attention, AppResources.Yes, AppResources.No))
            {
                SqlHelper._sqlConnection.DeleteAll<Models.Notification>();
                DataManager.Notification.ClearList();
                Plugin.LocalNotification.NotificationCenter.Current.CancelAll();
                Settings.LatestNotificationId = 100;
            }
            IsBusy = false;
        }

        /// <summary>
        /// Reached only from OnAppearing after a confirmed and authorized wipe. The reset flags
        /// make the notes and tags lists reload.
        /// </summary>
        async Task RemoveAllData()
        {
            SqlHelper.RemoveAllData();
            MyController.ShouldResetNotes = true;
            MyController.ShouldResetTags = true;
            await UserDialogs.Instance.AlertAsync(AppResources.All_the_data_have_been_removed_);
        }

        #region popups
        /// <summary>
        /// The popup saves into Settings itself. The Disappearing handler copies Settings.Email
        /// back into this page, so OnDisappearing later writes the same value.
        /// </summary>
        async Task OpenEmailPopup()
        {
            IsBusy = true;
            MyPopupPage popupPage = new MyPopupPage(new EmailView(new EmailViewModel()));
            popupPage.Disappearing += (s, e) =>
            {
                Email = Settings.Email;
            };
            await PopupNavigation.Instance.PushAsync(popupPage, true);
            IsBusy = false;
        }

        /// <summary>
        /// Same pattern as OpenEmailPopup: the handler copies Settings.SafeWord back when the popup
        /// closes.
        /// </summary>
        async Task OpenSafeWordPopup()
        {
            IsBusy = true;
            MyPopupPage popupPage = new MyPopupPage(new SafeWordView(new SafeWordViewModel(false)));
            popupPage.Disappearing += (s, e) =>
            {
                SafeWord = Settings.SafeWord;
            };
            await PopupNavigation.Instance.PushAsync(popupPage, true);
            IsBusy = false;
        }
        #endregion

        /// <summary>
        /// Disposes this view model before the base handling, then returns whatever the base
        /// decides.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            Dispose(true);
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Only forwards to the base; this class has no resources of its own to release.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}

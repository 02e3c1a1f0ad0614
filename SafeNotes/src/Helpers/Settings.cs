/*
 * Persists user preferences and app state as typed key-value pairs through Xamarin.Essentials
 * Preferences, each exposed as a static property. Every getter reads its key and returns the given
 * default when the key has never been written. Every setter writes the value straight through,
 * with no caching, range checks or validation in this class. Most keys come from nameof on the
 * property, so renaming such a property changes its key: values stored earlier are no longer read,
 * and users get the default. No call order is needed, because any property may be read before it
 * has ever been set.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SafeNotes.Helpers
{
    public static class Settings
    {
        /// <summary>
        /// Uses the fixed key "PWDKEY" rather than nameof, so this property can be renamed without
        /// losing the stored value; the key string itself must stay unchanged.
        /// </summary>
        public static string Password
        {
            // Until a value has been stored, reads return MyController.DefaultPin, evaluated on
            // each read while the key is absent.
            get => Preferences.Get("PWDKEY", MyController.DefaultPin);
            set => Preferences.Set("PWDKEY", value);
        }

        /// <summary>
        /// HasVoted and IsUsingLightTheme also use literal string keys equal to their names; if
        /// either property is renamed, its key stays the same.
        /// </summary>
        public static bool HasVoted
        {
            get => Preferences.Get("HasVoted", false);
            set => Preferences.Set("HasVoted", value);
        }

        public static bool IsUsingLightTheme
        {
            get => Preferences.Get("IsUsingLightTheme", true);
            set => Preferences.Set("IsUsingLightTheme", value);
        }

        /// <summary>
        /// Stored as an int rather than a bool. -1 is returned until something is written, so
        /// callers can tell an unset value from any value they store, as long as they never write
        /// -1 themselves.
        /// </summary>
        public static int UsePersonalizedAds
        {
            get => Preferences.Get(nameof(UsePersonalizedAds), -1);
            set => Preferences.Set(nameof(UsePersonalizedAds), value);
        }

        /// <summary>
        /// Holds DateTime.Ticks as a long. The default, DateTime.MinValue.Ticks, is 0, so an unset
        /// value turns back into DateTime.MinValue through new DateTime(ticks).
        /// </summary>
        public static long LastTimeAdsClickedTick
        {
            get => Preferences.Get(nameof(LastTimeAdsClickedTick), DateTime.MinValue.Ticks);
            set => Preferences.Set(nameof(LastTimeAdsClickedTick), value);
        }

        /// <summary>
        /// Uses the DateTime overload of Preferences directly, unlike LastTimeAdsClickedTick. An
        /// unset value reads as DateTime.MinValue, which compares as earlier than any real
        /// timestamp.
        /// </summary>
        public static DateTime LastTimeRateShowed
        {
            get => Preferences.Get(nameof(LastTimeRateShowed), DateTime.MinValue);
            set => Preferences.Set(nameof(LastTimeRateShowed), value);
        }

        public static bool HasBoughtNoAdsInAppProduct
        {
            get => Preferences.Get(nameof(HasBoughtNoAdsInAppProduct), false);
            set => Preferences.Set(nameof(HasBoughtNoAdsInAppProduct), value);
        }

        public static bool EnableFingerprint
        {
            get => Preferences.Get(nameof(EnableFingerprint), true);
            set => Preferences.Set(nameof(EnableFingerprint), value);
        }

        /// <summary>
        /// Portrait and landscape column counts are stored under separate keys, each defaulting to
        /// 2; nothing here stops 0 or a negative number from being written.
        /// </summary>
        public static int NumColumnsPortrait
        {
            get => Preferences.Get(nameof(NumColumnsPortrait), 2);
            set => Preferences.Set(nameof(NumColumnsPortrait), value);
        }

        public static int NumColumnsLandscape
        {
            get => Preferences.Get(nameof(NumColumnsLandscape), 2);
            set => Preferences.Set(nameof(NumColumnsLandscape), value);
        }

        public static bool IsExpanded
        {
            get => Preferences.Get(nameof(IsExpanded), true);
            set => Preferences.Set(nameof(IsExpanded), value);
        }

        public static bool IsItemListExpanded
        {
            get => Preferences.Get(nameof(IsItemListExpanded), true);
            set => Preferences.Set(nameof(IsItemListExpanded), value);
        }

        public static bool ShowHelpPageAtStartup
        {
            get => Preferences.Get(nameof(ShowHelpPageAtStartup), true);
            set => Preferences.Set(nameof(ShowHelpPageAtStartup), value);
        }

        public static bool AutoSaveNoteOnExitingApp
        {
            get => Preferences.Get(nameof(AutoSaveNoteOnExitingApp), true);
            set => Preferences.Set(nameof(AutoSaveNoteOnExitingApp), value);
        }

        /// <summary>
        /// Nullable string with a null default, so an unset value reads as null rather than an
        /// empty string; SelectedLanguage behaves the same way under its own key.
        /// </summary>
        public static string? SelectedLocaleLanguage
        {
            get => Preferences.Get(nameof(SelectedLocaleLanguage), null);
            set => Preferences.Set(nameof(SelectedLocaleLanguage), value);
        }

        public static string? SelectedLanguage
        {
            get => Preferences.Get(nameof(SelectedLanguage), null);
            set => Preferences.Set(nameof(SelectedLanguage), value);
        }

        public static bool UsePhoneSettings
        {
            get => Preferences.Get(nameof(UsePhoneSettings), true);
            set => Preferences.Set(nameof(UsePhoneSettings), value);
        }
        
        /// <summary>
        /// Stored under its own key, separate from FontSizeForPDF (default 20) and
        /// IncreaseFontSizeForNotes (default false), so changing one leaves the others as they are.
        /// </summary>
        public static int FontSize
        {
            get => Preferences.Get(nameof(FontSize), 2);
            set => Preferences.Set(nameof(FontSize), value);
        }

        public static bool AutoLoginOnCorrectPin
        {
            get => Preferences.Get(nameof(AutoLoginOnCorrectPin), true);
            set => Preferences.Set(nameof(AutoLoginOnCorrectPin), value);
        }

        public static bool AskFingerprintOnAppStart
        {
            get => Preferences.Get(nameof(AskFingerprintOnAppStart), false);
            set => Preferences.Set(nameof(AskFingerprintOnAppStart), value);
        }

        public static bool AskPinAfterAppIsMinimized
        {
            // The default is computed on each read until a value is stored: true when
            // Device.RuntimePlatform is Android, false on any other platform. Once written, the
            // stored value wins on every platform.
            get => Preferences.Get(nameof(AskPinAfterAppIsMinimized), Device.RuntimePlatform == Device.Android);
            set => Preferences.Set(nameof(AskPinAfterAppIsMinimized), value);
        }

        public static bool AllowToTakeScreenshots
        {
            get => Preferences.Get(nameof(AllowToTakeScreenshots), false);
            set => Preferences.Set(nameof(AllowToTakeScreenshots), value);
        }

        /// <summary>
        /// PendingPurchase and PurchaseToken are independent nullable strings; this class does not
        /// keep them in step, so either can be set while the other is null.
        /// </summary>
        public static string? PendingPurchase
        {
            get => Preferences.Get(nameof(PendingPurchase), null);
            set => Preferences.Set(nameof(PendingPurchase), value);
        }

        public static string? PurchaseToken
        {
            get => Preferences.Get(nameof(PurchaseToken), null);
            set => Preferences.Set(nameof(PurchaseToken), value);
        }

        public static bool UseDarkMode
        {
            get => Preferences.Get(nameof(UseDarkMode), false);
            set => Preferences.Set(nameof(UseDarkMode), value);
        }

        public static bool PreviewImages
        {
            get => Preferences.Get(nameof(PreviewImages), true);
            set => Preferences.Set(nameof(PreviewImages), value);
        }

        public static bool LimitNumberOfPreviewImages
        {
            get => Preferences.Get(nameof(LimitNumberOfPreviewImages), false);
            set => Preferences.Set(nameof(LimitNumberOfPreviewImages), value);
        }

        /// <summary>
        /// Defaults to 4 and is stored independently of LimitNumberOfPreviewImages and
        /// PreviewImages, so it keeps its value while either flag is off.
        /// </summary>
        public static int MaxNumberOfImagesInHome
        {
            get => Preferences.Get(nameof(MaxNumberOfImagesInHome), 4);
            set => Preferences.Set(nameof(MaxNumberOfImagesInHome), value);
        }

        public static bool EnableAnimationOnNotes
        {
            get => Preferences.Get(nameof(EnableAnimationOnNotes), true);
            set => Preferences.Set(nameof(EnableAnimationOnNotes), value);
        }

        public static string Email
        {
            get => Preferences.Get(nameof(Email), "");
            set => Preferences.Set(nameof(Email), value);
        }


        public static string SafeWord
        {
            get => Preferences.Get(nameof(SafeWord), "");
            set => Preferences.Set(nameof(SafeWord), value);
        }

        public static int PhotoQuality
        {
            // The default comes from MyController.PhotoCompression and is read each time the key
            // is absent, so changing that value changes the result for users who never stored
            // their own.
            get => Preferences.Get(nameof(PhotoQuality), MyController.PhotoCompression);
            set => Preferences.Set(nameof(PhotoQuality), value);
        }

        public static int LatestNotificationId
        {
            // Starts at 100 when nothing is stored. This class only stores the number, so any
            // increase between notifications happens only when a caller writes the new value back.
            get=> Preferences.Get(nameof(LatestNotificationId), 100);
            set => Preferences.Set(nameof(LatestNotificationId), value);
        }

        public static bool AutoBackup
        {
            get=> Preferences.Get(nameof(AutoBackup), false);
            set => Preferences.Set(nameof(AutoBackup), value);
        }

        public static bool EnableAutoBackupUploadToCloud
        {
            get=> Preferences.Get(nameof(EnableAutoBackupUploadToCloud), false);
            set => Preferences.Set(nameof(EnableAutoBackupUploadToCloud), value);
        }

        public static int DaysPerBackup
        {
            // Defaults to 7; the value is stored as given, including 0 or negatives.
            get=> Preferences.Get(nameof(DaysPerBackup), 7);
            set => Preferences.Set(nameof(DaysPerBackup), value);
        }
        public static bool IncreaseFontSizeForNotes
        {
            get=> Preferences.Get(nameof(IncreaseFontSizeForNotes), false);
            set => Preferences.Set(nameof(IncreaseFontSizeForNotes), value);
        }

        public static bool ShowOnlyTitles
        {
            get=> Preferences.Get(nameof(ShowOnlyTitles), false);
            set => Preferences.Set(nameof(ShowOnlyTitles), value);
        }

        public static string? PreferredNoteColor
        {
            get=> Preferences.Get(nameof(PreferredNoteColor), null);
            set => Preferences.Set(nameof(PreferredNoteColor), value);
        }

        public static int FontSizeForPDF
        {
            get=> Preferences.Get(nameof(FontSizeForPDF), 20);
            set => Preferences.Set(nameof(FontSizeForPDF), value);
        }

        public static string OneDriveFolderId
        {
            get=> Preferences.Get(nameof(OneDriveFolderId), null);
            set => Preferences.Set(nameof(OneDriveFolderId), value);
        }

        public static bool EnableAutomaticBackOneDrive
        {
            get=> Preferences.Get(nameof(EnableAutomaticBackOneDrive), false);
            set => Preferences.Set(nameof(EnableAutomaticBackOneDrive), value);
        }

        public static bool DisablePIN
        {
            get=> Preferences.Get(nameof(DisablePIN), false);
            set => Preferences.Set(nameof(DisablePIN), value);
        }

        public static bool ShowReminderIcons
        {
            get=> Preferences.Get(nameof(ShowReminderIcons), true);
            set => Preferences.Set(nameof(ShowReminderIcons), value);
        }

        public static string LatestCustomColor
        {
            // Defaults to the hex string "#FFFFFF"; the value is kept as text and is not parsed or
            // checked as a color here.
            get=> Preferences.Get(nameof(LatestCustomColor), "#FFFFFF");
            set => Preferences.Set(nameof(LatestCustomColor), value);
        }

        public static bool EnableScrollCompatibiltyMode
        {
            get=> Preferences.Get(nameof(EnableScrollCompatibiltyMode), false);
            set => Preferences.Set(nameof(EnableScrollCompatibiltyMode), value);
        }

        public static string? UniqueID
        {
            // Null until written; this class never generates the value itself.
            get=> Preferences.Get(nameof(UniqueID), null);
            set => Preferences.Set(nameof(UniqueID), value);
        }
    }
}

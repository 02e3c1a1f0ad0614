/*
 * App-wide constants, plus static flags through which pages and view models signal each other
 * across navigation. The flags are plain static fields with no locking; whoever consumes a flag
 * resets it.
 */
using SafeNotes.Models;

namespace SafeNotes
{
    /// <summary>
    /// State shared by the pages and view models while the app runs.
    /// </summary>
    public static class MyController
    {
        public const string DefaultPin = "0000";
        public const int PhotoCompression = 70;
        public const string ProVersionItem = "safenotes_pro";
        public const string FontAwesomePath = "SafeNotes.Fonts.fa-solid-900.ttf";
        public const string ReleaseNotesAndroid = "Checklists, reminders, photos, voice memos, PDF export and OneDrive backups.";
        public const string ReleaseNotesIOS = ReleaseNotesAndroid;
        public const bool IsDebug = false;

        /// <summary>
        /// Raised with ShouldResetTags by the tag manager after adding or deleting a tag.
        /// </summary>
        public static bool ShouldResetNotes;
        /// <summary>
        /// Read by the menu when it appears; its LoadTags clears it before reloading.
        /// </summary>
        public static bool ShouldResetTags;
        public static bool ControlledMinimization;
        public static bool IsTemporaryUnlocked;
        /// <summary>
        /// Set by the PIN page after a successful authorization. The menu's lock toggle reads it
        /// once the PIN page pops and resets it at once.
        /// </summary>
        public static bool IsActionAuthorized;
        public static bool UpdateMenuVoices;
        public static Notification TmpNotification;
    }
}

/*
 * Static helpers used across the shared code: stream and Base64 conversions, cache cleaning
 * through a platform service, haptics that cannot throw, recolouring the navigation bar, choosing
 * the text culture from the stored language, the palette offered for notes and text, and checking
 * a support reset code against a hash of Settings.UniqueID. The only state is the two read-only
 * tables.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Acr.UserDialogs;
using SafeNotes.Interfaces;
using SafeNotes.Models;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SafeNotes.Helpers
{
    public static class Utils
    {
        /// <summary>
        /// Thirteen hex colours, white first and black last. GetAvailableColors compares them with
        /// a custom colour without regard to case.
        /// </summary>
        private static readonly string[] ClassicColors =
        {
            "#FFFFFF", "#F28B82", "#FBBC04", "#FFF475", "#CCFF90", "#A7FFEB",
            "#CBF0F8", "#AECBFA", "#D7AEFB", "#FDCFE8", "#E6C9A8", "#E8EAED", "#000000"
        };

        /// <summary>
        /// Maps the language names stored in Settings.SelectedLanguage to culture codes. A name
        /// missing from this table falls back to the system culture.
        /// </summary>
        private static readonly Dictionary<string, string> LanguageCodes = new Dictionary<string, string>
        {
            { "English", "en" }, { "French", "fr" }, { "German", "de" }, { "Hindi", "hi" },
            { "Italian", "it" }, { "Portuguese", "pt" }, { "Russian", "ru" }, { "Spanish", "es" }
        };

        /// <summary>
        /// The navigation bar gets the app's primary colour again, after a note coloured it.
        /// </summary>
        public static void SetNavigationBarColor()
        {
            // Only a NavigationPage main page has a bar to recolour; any other page leaves this a
            // no-op. The cast requires the Primary resource to hold a Color.
            if (Application.Current?.MainPage is NavigationPage navigationPage)
                navigationPage.BarBackgroundColor = (Color)Application.Current.Resources["Primary"];
        }

        public static void HapticPerform(HapticFeedbackType type)
        {
            // Every exception is swallowed, so a device without haptic support never fails the
            // caller.
            try
            {
                HapticFeedback.Perform(type);
            }
            catch (Exception) { }
        }

        public static byte[] StreamToBytes(Stream stream)
        {
            // A null stream gives null instead of throwing.
            return stream?.ReadFully();
        }

        public static byte[] ReadFully(this Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                // Copies from the stream's current position to its end, so a partly read stream
                // yields only the rest.
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        public static Stream BytesToStream(byte[] bytes)
        {
            // A null array throws ArgumentNullException.
            return new MemoryStream(bytes);
        }

        public static string Base64Encode(string plainText)
        {
            // Inverse of Base64Decode: "hi" becomes "aGk=" and decodes back to "hi".
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
        }

        public static string Base64Decode(string base64EncodedData)
        {
            // Text that is not valid Base64 throws FormatException.
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64EncodedData));
        }

        public static void CleanCache()
        {
            // Does nothing when no platform implementation of ICacheCleaner is registered.
            DependencyService.Get<ICacheCleaner>()?.CleanExternalCache();
        }

        /// <summary>
        /// The chosen language, or the phone's when none is chosen, becomes the culture of the texts.
        /// </summary>
        public static void LoadLanguage(bool changedByUser)
        {
            // A stored "French" gives the fr culture. A null or unlisted name uses
            // App.SystemCultureInfo, or the current culture when that is null.
            var culture = Settings.SelectedLanguage != null && LanguageCodes.TryGetValue(Settings.SelectedLanguage, out var code)
                ? new CultureInfo(code)
                : App.SystemCultureInfo ?? CultureInfo.CurrentCulture;
            // Setting the culture on the toolkit's shared manager makes every text bound through
            // it re-read its resource.
            LocalizationResourceManager.Current.CurrentCulture = culture;
        }

        /// <summary>
        /// The classic colours, the automatic text colour, and a custom colour that holds the given
        /// one when it is not a classic colour.
        /// </summary>
        public static IEnumerable<MyColor> GetAvailableColors(bool forText = false, string customColor = null)
        {
            // A fresh list of new MyColor objects is built on each call.
            var colors = ClassicColors.Select(name => new MyColor(name)).ToList();
            // With forText the automatic colour is inserted first. That gives 13 + 1 + custom = 15
            // entries, against 14 for notes.
            if (forText)
                colors.Insert(0, new MyColor(true));
            // "#ffffff" matches "#FFFFFF", so the custom entry is given null. A null customColor
            // matches nothing and is passed through as null, so both cases give the same result.
            var isClassic = ClassicColors.Any(name => string.Equals(name, customColor, StringComparison.OrdinalIgnoreCase));
            colors.Add(new MyColor(true, forText, isClassic ? null : customColor));
            return colors;
        }

        /// <summary>
        /// Support answers the code shown to the user (Settings.UniqueID) with six digits taken from
        /// its SHA-256 hash.
        /// </summary>
        public static bool ValidateNumericResetCode(string code)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Settings.UniqueID ?? string.Empty));
                // The first four hash bytes are read as a UInt32 in the machine's byte order, and
                // its last six decimal digits are kept with zero padding. For example 123456789
                // gives "456789" and 42 gives "000042".
                var expected = (BitConverter.ToUInt32(hash, 0) % 1000000).ToString("D6");
                // Surrounding spaces in the typed code are ignored; code must not be null.
                return code.Trim() == expected;
            }
        }

        public static void ShowAlert(string title, string message, string ok)
        {
            // The plugin takes the message before the title, so the arguments are swapped here.
            UserDialogs.Instance.Alert(message, title, ok);
        }
    }
}

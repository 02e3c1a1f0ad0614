// Stand-in for Xamarin.Essentials.TextToSpeech (off a device the package throws): records what is spoken; speaking takes time and can be cancelled.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class TextToSpeech
    {
        /// <summary>
        /// A fixed list, the same on every run, stands in for the locales a device reports.
        /// </summary>
        private static readonly Locale[] DeviceLocales =
        {
            new Locale("en", "English (United States)"),
            new Locale("en", "English (United Kingdom)"),
            new Locale("it", "italiano (Italia)"),
            new Locale("de", "Deutsch (Deutschland)"),
            new Locale("fr", "français (France)"),
            new Locale("es", "español (España)")
        };

        public static Task<IEnumerable<Locale>> GetLocalesAsync()
        {
            return Task.FromResult<IEnumerable<Locale>>(DeviceLocales);
        }

        // Completes when the text has been spoken, or early (without an error) when cancelled.
        public static async Task SpeakAsync(string text, SpeechOptions options, CancellationToken cancelToken = default)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new ArgumentNullException(nameof(text), "Text cannot be null or empty string");
            }
            // Pitch and Volume are never read: Essentials throws ArgumentOutOfRangeException for
            // values outside its range, while this stub accepts any value.
            var utterance = new DeviceStandIn.Utterance(text, options?.Locale);
            DeviceStandIn.Spoken.Add(utterance);
            var words = text.Split(new[] { ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries).Length;
            try
            {
                await Task.Delay(TimeSpan.FromTicks(DeviceStandIn.SpeechWordTime.Ticks * words), cancelToken);
            }
            catch (OperationCanceledException)
            {
                utterance.Cancelled = true;
            }
        }
    }

    public class SpeechOptions
    {
        public Locale Locale { get; set; }

        public float? Pitch { get; set; }

        public float? Volume { get; set; }
    }

    public class Locale
    {
        internal Locale(string language, string name)
        {
            Language = language;
            Name = name;
        }

        public string Language { get; }

        public string Name { get; }
    }
}

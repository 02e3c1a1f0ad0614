using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace SafeNotes.Helpers
{
    /// <summary>
    /// A loading indicator shared by callers: each key hides only what it showed, and the indicator
    /// goes away when no key holds it.
    /// </summary>
    public static class DialogUtils
    {
        private static readonly HashSet<string> Keys = new HashSet<string>();

        public static void ShowLoading(string key = null)
        {
            lock (Keys)
            {
                Keys.Add(key ?? string.Empty);
            }
            UserDialogs.Instance.ShowLoading();
        }

        public static void HideLoading(string key = null)
        {
            lock (Keys)
            {
                if (!Keys.Remove(key ?? string.Empty) || Keys.Count > 0)
                    return;
            }
            UserDialogs.Instance.HideLoading();
        }

        public static async Task HideLoadingAsync(string key)
        {
            await Task.Yield();
            HideLoading(key);
        }
    }
}

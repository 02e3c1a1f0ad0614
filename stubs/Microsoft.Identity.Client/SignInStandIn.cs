// Stand-in control for the Microsoft.Identity.Client stand-in: the accounts a person signs in with, and the signed-in accounts.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Identity.Client
{
    public static class SignInStandIn
    {
        private static readonly object Gate = new object();
        private static ConcurrentDictionary<string, AuthenticationResult> _cache;
        private static string _cacheFile;

        /// <summary>
        /// The account name the person signs in with at each interactive prompt, in order. A null entry means
        /// the person closes the prompt. An empty queue throws InvalidOperationException.
        /// </summary>
        public static readonly Queue<string> Accounts = new Queue<string>();

        /// <summary>
        /// Signed-in accounts by name, kept like the device's token cache across app instances: read once per process and
        /// data folder from $SAFENOTES_DATA/msal-accounts.txt, written back by Save.
        /// </summary>
        internal static ConcurrentDictionary<string, AuthenticationResult> Cache
        {
            get
            {
                lock (Gate)
                {
                    var file = Path.Combine(Android.AndroidStandIn.DataFolder, "msal-accounts.txt");
                    if (file != _cacheFile)
                    {
                        var lines = File.Exists(file) ? File.ReadAllLines(file) : new string[0];
                        _cache = new ConcurrentDictionary<string, AuthenticationResult>(lines.Select(x => x.Split('\t')).ToDictionary(x => x[0], x => new AuthenticationResult(x[1], new Account(x[0]))));
                        _cacheFile = file;
                    }
                    return _cache;
                }
            }
        }

        /// <summary>Writes the signed-in accounts, one "name, tab, token" a line.</summary>
        internal static void Save()
        {
            lock (Gate)
            {
                var lines = Cache.Select(x => x.Key + "\t" + x.Value.AccessToken).ToList();
                Directory.CreateDirectory(Path.GetDirectoryName(_cacheFile));
                File.WriteAllLines(_cacheFile, lines);
            }
        }

        /// <summary>Empties the queue and drops the accounts read in this process, as a new process has it; the file stays.</summary>
        public static void Reset()
        {
            Accounts.Clear();
            lock (Gate)
            {
                _cacheFile = null;
            }
        }
    }
}

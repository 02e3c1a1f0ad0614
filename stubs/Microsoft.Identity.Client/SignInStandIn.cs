// Stand-in control for the Microsoft.Identity.Client stand-in: the accounts a person signs in with, and the signed-in accounts.
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Microsoft.Identity.Client
{
    public static class SignInStandIn
    {
        /// <summary>
        /// The account name the person signs in with at each interactive prompt, in order. A null entry means
        /// the person closes the prompt. An empty queue throws InvalidOperationException.
        /// </summary>
        public static readonly Queue<string> Accounts = new Queue<string>();

        /// <summary>Signed-in accounts by name, kept like the device's token cache across app instances.</summary>
        internal static readonly ConcurrentDictionary<string, AuthenticationResult> Cache = new ConcurrentDictionary<string, AuthenticationResult>();

        /// <summary>Empties the queue and signs every account out.</summary>
        public static void Reset()
        {
            Accounts.Clear();
            Cache.Clear();
        }
    }
}

// Stand-in for Plugin.Fingerprint (not served here): a sensor with no finger enrolled unless FingerprintStandIn says so.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public class CrossFingerprint
    {
        public static CrossFingerprint Current { get; } = new CrossFingerprint();

        public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false)
        {
            return Task.FromResult(FingerprintStandIn.Enrolled);
        }

        // The person touches the sensor: the next queued scan says whether the finger was recognised.
        public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig)
        {
            var result = new FingerprintAuthenticationResult();
            if (!FingerprintStandIn.Enrolled)
                return Task.FromResult(result);
            lock (FingerprintStandIn.Scans)
            {
                FingerprintStandIn.Prompts.Add(authRequestConfig.Title + ": " + authRequestConfig.Reason);
                if (FingerprintStandIn.Scans.Count == 0)
                    throw new InvalidOperationException("FingerprintStandIn.Scans is empty: no scan was queued for \"" + authRequestConfig.Title + "\".");
                result.Authenticated = FingerprintStandIn.Scans.Dequeue();
            }
            return Task.FromResult(result);
        }
    }

    public static class FingerprintStandIn
    {
        /// <summary>A finger is enrolled on the device (IsAvailableAsync answers this).</summary>
        public static bool Enrolled;

        /// <summary>Scans the person makes, in order: true = recognised, false = not recognised or cancelled.</summary>
        public static readonly Queue<bool> Scans = new Queue<bool>();

        /// <summary>The sensor dialogs shown, as "title: reason".</summary>
        public static readonly List<string> Prompts = new List<string>();

        public static void Reset()
        {
            Enrolled = false;
            lock (Scans)
            {
                Scans.Clear();
                Prompts.Clear();
            }
        }
    }
}

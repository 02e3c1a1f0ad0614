/*
 * Holds app-wide helpers for ads, store ratings, note deletion and archiving, and colour contrast.
 * Interstitial and rating prompts pass through gates that combine stored settings, network state,
 * elapsed time and a roll of the shared static Random. Ad timing lives in static fields, so it
 * resets each time the process starts. Callers must call SetInterstitialAsShown after displaying
 * an interstitial, or the 25-minute spacing never takes effect.
 */
using SafeNotes.Models;
using SafeNotes.Services;
using Plugin.StoreReview;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SafeNotes.Helpers
{
    public static class Logic
    {
        /// <summary>
        /// Seeded from a fresh Guid's hash and shared by every random gate below.
        /// </summary>
        public static readonly Random R = new Random(Guid.NewGuid().GetHashCode());

        private static readonly int MinutesBetweenInterstitial = 25;

        /// <summary>
        /// Android gets one ad unit ID and every other platform gets the other.
        /// </summary>
        public static string GetBannerId()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return "ca-app-pub-0000000000000000/0000000000";
                default:
                    return "ca-app-pub-0000000000000000/0000000001";
            }
        }

        public static string GetInterstitialId()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return "ca-app-pub-0000000000000000/0000000002";
                default:
                    return "ca-app-pub-0000000000000000/0000000003";
            }
        }
        /// <summary>
        /// Starts 50 days in the past (25 × 2 days), so the time check passes from launch until the
        /// first interstitial is recorded.
        /// </summary>
        private static DateTime _lastAd = DateTime.Now.AddDays(-MinutesBetweenInterstitial * 2);
        private static bool _isFirstTime = true;
        /// <summary>
        /// Once the purchase, connectivity and minimization checks pass, the chance is 1 in 5
        /// before any interstitial is recorded. Failing that roll, it falls through to a 1 in 10
        /// roll, which also needs at least 25 minutes since the last recorded interstitial.
        /// </summary>
        public static bool ShouldShowInterstitial()
        {
            if (Settings.HasBoughtNoAdsInAppProduct || Connectivity.NetworkAccess != NetworkAccess.Internet || MyController.ControlledMinimization)
                return false;
            // first time sometimes show
            if (_isFirstTime && R.Next(5) == 1)
                return true;
            // some times show
            if (R.Next(10) != 1)
                return false;


            return (DateTime.Now - _lastAd).TotalMinutes >= MinutesBetweenInterstitial;
        }
        /// <summary>
        /// Both fields are only ever updated here, so skipping this call leaves the ad cadence
        /// unthrottled.
        /// </summary>
        public static void SetInterstitialAsShown()
        {
            _lastAd = DateTime.Now;
            _isFirstTime = false;
        }
        /// <summary>
        /// The banner stays hidden for more than 60 minutes after the stored click time. That time
        /// is compared against UTC now.
        /// </summary>
        public static bool ShouldShowAdmob()
        {
            if (Settings.HasBoughtNoAdsInAppProduct || Connectivity.NetworkAccess != NetworkAccess.Internet)
                return false;
            return (DateTime.Now.ToUniversalTime() - GetLastTimeAdsClickedTickFromSettings()).TotalMinutes > 60;
        }
        /// <summary>
        /// new DateTime(ticks) throws on ticks outside the valid range. Falling back to MinValue
        /// makes ShouldShowAdmob treat the click as long past.
        /// </summary>
        public static DateTime GetLastTimeAdsClickedTickFromSettings()
        {
            try
            {
                return new DateTime(Settings.LastTimeAdsClickedTick);
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }


        /// <summary>
        /// Only Android and iOS are handled, and other platforms do nothing.
        /// </summary>
        public static void OpenStore()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    CrossStoreReview.Current.OpenStoreListing("com.TorraRa.SafeNotes");
                    break;
                case Device.iOS:
                    CrossStoreReview.Current.OpenStoreListing("YOUR_APP_STORE_ID");
                    break;
            }
        }

        /// <summary>
        /// HasVoted is set before the request is awaited, so a failed request still counts as
        /// voted. The user then only sees the toast.
        /// </summary>
        public static async System.Threading.Tasks.Task OpenRatingUrl(bool force = false)
        {
            try
            {
                if (force || Settings.HasVoted == false)
                {
                    Settings.HasVoted = true;
                    await CrossStoreReview.Current.RequestReview(false);
                }

            }
            catch (Exception)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast(Resources.AppResources.Logic_OpenRatingUrl_Cannot_load_the_store_to_vote);
            }
        }

        internal static bool CanShowRateUs()
        {
            // The && chain short-circuits, so the 1 in 15 roll is only drawn when every other
            // condition holds.
            return
                   Connectivity.NetworkAccess == NetworkAccess.Internet &&
                   !Settings.HasVoted &&
                   !Settings.HasBoughtNoAdsInAppProduct &&
                   !VersionTracking.IsFirstLaunchForCurrentVersion &&
                   !VersionTracking.IsFirstLaunchEver &&
                   !HasRateShowedToday() && R.Next(15) == 1;
        }

        /// <summary>
        /// If reading or subtracting the stored time throws, the timestamp is reset to now and true
        /// is returned. This suppresses the prompt for the next 24 hours.
        /// </summary>
        private static bool HasRateShowedToday()
        {
            try
            {
                return (DateTime.Now - Settings.LastTimeRateShowed).TotalHours < 24;
            }
            catch (Exception)
            {
                Settings.LastTimeRateShowed = DateTime.Now;
                return true;
            }
        }

        /// <summary>
        /// Remove noteItems inside 
        /// </summary>
        /// <param name="note"></param>
        public static async System.Threading.Tasks.Task<bool> RemoveNoteData(Note note)
        {

            // Matching rows are copied with ToList before any delete runs. Each item loses at most
            // one linked notification, the first one found.
            foreach (var item in SqlHelper.GetTable<NoteItem>().Where(x => x.NoteId == note.Id).ToList())
            {
                var itemNotification = SqlHelper.GetTable<Notification>().FirstOrDefault(x => x.NoteItemId == item.Id);

                if (itemNotification != null)
                {
                    SqlHelper.Delete(itemNotification);
                }
                SqlHelper.Delete(item);
            }
            foreach (var image in SqlHelper.GetTable<NoteImage>().Where(x => x.NoteId == note.Id).ToList())
            {
                SqlHelper.Delete(image);
            }

            var allAudios = SqlHelper.GetTable<NoteAudio>().Where(x => x.NoteId == note.Id).ToList();
            foreach (var noteAudio in allAudios)
            {
                // File errors are swallowed, so the audio row is still deleted even when its file
                // can't be removed.
                try
                {
                    var file = new PCLExt.FileStorage.Files.FileFromPath(noteAudio.AudioPath);
                    if (file.Exists)
                        await file.DeleteAsync();
                }
                catch (Exception)
                {
                }
                SqlHelper.Delete(noteAudio);
            }

            var noteNotification = SqlHelper.GetTable<Notification>().FirstOrDefault(x => x.NoteId == note.Id);
            if (noteNotification != null)
            {
                SqlHelper.Delete(noteNotification);
            }

            // The note row goes last, after all its child rows. The method returns true whenever
            // it reaches the end.
            SqlHelper.Delete(note);
            return true;
        }

        public static void ArchiveNote(Note note)
        {
            note.IsArchived = true;
            SqlHelper.Save(note);
        }
        public static void UnarchiveNote(Note note)
        {
            note.IsArchived = false;
            SqlHelper.Save(note);
        }

        public static Color GetContrast(Color color, bool preserveOpacity)
        {
            // Channels are 0–1. White gives 1.0, above .74, so it gets Black. Pure red gives
            // 0.2126, below .58, so it gets OffWhite. Values from .58 to .74 get the
            // PrimaryTextColor resource.
            double luminance = (0.2126 * color.R + 0.7152 * color.G + 0.0722 * color.B); // per ITU-R BT.709
            if (luminance > .74)
                return Color.Black;
            else if (luminance < .58)
                return (Color)Application.Current.Resources["OffWhite"];
            else
                return (Color)Application.Current.Resources["PrimaryTextColor"];
        }

        public static Color GetPlaceHolderColorContrast(Color source, bool preserveOpacity)
        {
            // Uses a plain channel average. Black (0) gives LightGray, and white (1) gives Gray.
            if ((source.R + source.G + source.B) / 3 < 0.6)
            {
                return Color.LightGray;
            }
            return Color.Gray;
        }
        private static bool firstReleaseNoteAppearance = true;
        /// <summary>
        /// Returns true at most once per process run, and only on the first launch ever or the
        /// first launch of this version.
        /// </summary>
        internal static bool ShouldShowWhatsNew()
        {
            if (VersionTracking.IsFirstLaunchEver || VersionTracking.IsFirstLaunchForCurrentVersion)
            {
                if (firstReleaseNoteAppearance)
                {
                    firstReleaseNoteAppearance = false;
                    return true;
                }
            }

            return false;
        }
    }
}

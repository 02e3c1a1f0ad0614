/*
 * Wraps the camera and gallery plugins so callers get one photo, a list of photos, or null. Each
 * acquisition method first asks for camera or photo access plus storage read and write through
 * CheckAndAskPermissions, then initializes CrossMedia, checks that the device supports the action,
 * and only then opens the camera or picker. A denied permission shows an alert and opens the app's
 * settings page, while an unsupported device shows an alert; both cases return null.
 */
using Acr.UserDialogs;
using Plugin.Media;
using Plugin.Media.Abstractions;
using SafeNotes.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace SafeNotes.Helpers
{
    public static class PhotoUtils
    {
        #region -- Public methods --

        /// <summary>
        /// The name is the current local time's tick count, so 638000000000000000 ticks gives
        /// "638000000000000000.jpg". TakePhoto uses it for its default options.
        /// </summary>
        public static string GetFileName()
        {
            return $"{DateTime.Now.Ticks}.jpg";
        }

        /// <summary>
        /// Checks each permission in order and prompts only for those not already granted. The
        /// result is Granted only when every status is Granted and Unknown otherwise, so a denial
        /// is never reported as Denied. With no permissions passed, All on the empty list yields
        /// Granted.
        /// </summary>
        public static async Task<PermissionStatus> CheckAndAskPermissions<T> (params T[] permissions) where T : BasePermission {
            // The earlier value is saved so that it can be restored after the prompts, instead of
            // forcing the flag to false.
            var origControlledMinimization = MyController.ControlledMinimization;
            MyController.ControlledMinimization = true;
            var statuses = new List<PermissionStatus>();
            foreach (var permission in permissions)
            {
                PermissionStatus status = await permission.CheckStatusAsync();
                if (status != PermissionStatus.Granted)
                    status = await permission.RequestAsync();

                statuses.Add(status);
            }
            MyController.ControlledMinimization = origControlledMinimization;

            return statuses.All(x => x == PermissionStatus.Granted) ? PermissionStatus.Granted : PermissionStatus.Unknown;
        }

        /// <summary>
        /// Options use medium size, the rear camera, rotation, kept metadata, no cropping and
        /// saving to the album. Compression is read from Settings.PhotoQuality at call time.
        /// </summary>
        public static StoreCameraMediaOptions GetCameraOption (string name) {
            return new StoreCameraMediaOptions {
                Name = name,
                PhotoSize = PhotoSize.Medium,
                DefaultCamera = CameraDevice.Rear,
                RotateImage = true,
                SaveMetaData = true,
                AllowCropping = false,
                CompressionQuality = Settings.PhotoQuality,
                CustomPhotoSize = 60,
                SaveToAlbum = true,
            };
        }

        public static PickMediaOptions GetPickOption() {
            return new PickMediaOptions {
                SaveMetaData = true,
                PhotoSize = PhotoSize.Medium,
                CompressionQuality = Settings.PhotoQuality,
                CustomPhotoSize = 60
            };
        }

        /// <summary>
        /// Exceptions only have their stack trace written to debug output and show no alert, so the
        /// caller sees just null.
        /// </summary>
        public static async Task<MediaFile> TakePhoto(StoreCameraMediaOptions cameraOption = null) {
            try
            {
                // Any one of the three permissions not being granted counts as denied.
                var permissionStatus = await CheckAndAskPermissions<BasePermission>(new Camera(), new StorageRead(), new StorageWrite());
                if (permissionStatus == PermissionStatus.Granted)
                {
                    await CrossMedia.Current.Initialize();
                    if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                    {
                        UserDialogs.Instance.Alert(AppResources.No_camera_available, AppResources.No_camera, AppResources.Ok);
                        return null;
                    }

                    var name = GetFileName();
                    // Without caller options the photo is small, kept out of the album and named
                    // by GetFileName. Caller options are used exactly as given.
                    return await CrossMedia.Current.TakePhotoAsync(cameraOption ?? new StoreCameraMediaOptions {
                        SaveToAlbum = false,
                        Name = name,
                        CompressionQuality = Settings.PhotoQuality,
                        PhotoSize = PhotoSize.Small,
                    });
                }
                else
                {
                    // The alert is awaited so that the settings page opens only after the user
                    // dismisses it.
                    await UserDialogs.Instance.AlertAsync(AppResources.Permissions_Denied, AppResources.Unable_to_take_photos_, AppResources.Ok);
                    AppInfo.ShowSettingsUI();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Unlike TakePhoto, an exception here shows a loading-problem alert before returning null.
        /// </summary>
        public static async Task<MediaFile> PickPhoto(PickMediaOptions pickOption = null) {            
            try
            {
                var permissionStatus = await CheckAndAskPermissions<BasePermission>(new Photos(), new StorageRead(), new StorageWrite());                
                if (permissionStatus == PermissionStatus.Granted)
                {
                    await CrossMedia.Current.Initialize();
                    if (!CrossMedia.Current.IsPickPhotoSupported)
                    {
                        UserDialogs.Instance.Alert(AppResources.Cannot_access_the_gallery, AppResources.Attention, AppResources.Ok);
                        return null;
                    }

                    return await CrossMedia.Current.PickPhotoAsync(pickOption ?? new PickMediaOptions {
                        CompressionQuality = Settings.PhotoQuality,
                        PhotoSize = PhotoSize.Medium,
                    });
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.Permissions_Denied, AppResources.Unable_to_pick_photos_, AppResources.Ok);
                    AppInfo.ShowSettingsUI();
                }
            }
            catch (Exception)
            {
                await UserDialogs.Instance.AlertAsync(AppResources.Problem_loading_the_selected_photo, AppResources.Unable_to_pick_photos_, AppResources.Ok);
            }

            return null;
        }

        /// <summary>
        /// This is the multi-select version of PickPhoto, with the same permission, support and
        /// error handling. It returns the picker's list or null.
        /// </summary>
        public static async Task<List<MediaFile>> PickPhotos(PickMediaOptions pickOption = null) {
            try
            {
                var permissionStatus = await CheckAndAskPermissions<BasePermission>(new Photos(), new StorageRead(), new StorageWrite());
                if (permissionStatus == PermissionStatus.Granted)
                {
                    await CrossMedia.Current.Initialize();
                    if (!CrossMedia.Current.IsPickPhotoSupported)
                    {
                        UserDialogs.Instance.Alert(AppResources.Cannot_access_the_gallery, AppResources.Attention, AppResources.Ok);
                        return null;
                    }

                    return await CrossMedia.Current.PickPhotosAsync(pickOption ?? new PickMediaOptions {
                        CompressionQuality = Settings.PhotoQuality,
                        PhotoSize = PhotoSize.Medium,
                    });
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.Permissions_Denied, AppResources.Unable_to_pick_photos_, AppResources.Ok);
                    AppInfo.ShowSettingsUI();
                }
            }
            catch (Exception)
            {
                await UserDialogs.Instance.AlertAsync(AppResources.Problem_loading_the_selected_photo, AppResources.Unable_to_pick_photos_, AppResources.Ok);
            }

            return null;
        }
        #endregion
    }
}

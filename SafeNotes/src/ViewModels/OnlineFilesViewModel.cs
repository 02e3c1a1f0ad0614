/*
 * Backs a page listing cloud backup files from the signed-in account's drive. SignIn toggles
 * between signing in and signing out through the shared AzureSignIn instance, LoadData fills Items
 * with the drive's files, and the import and delete commands each act on one list item. IsSignedIn
 * and ToolbarText are copies of the session state, refreshed after each sign-in attempt. HasItems
 * is recomputed from Items.Count after every change to the list, and the command guards depend on
 * IsBusy and are re-evaluated in OnResetProperty.
 */
using Acr.UserDialogs;
using Plugin.Media.Abstractions;
using SafeNotes.Helpers;
using SafeNotes.Models;
using SafeNotes.Resources;
using SafeNotes.Views;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafeNotes.ViewModels
{
    [Preserve(AllMembers = true)]
    internal class OnlineFilesViewModel : BaseViewModel
    {
        private string m_toolbarText;

        private bool m_hasitems;

        private bool m_isSignedIn;

        private ObservableRangeCollection<Microsoft.Graph.DriveItem> m_items;

        private Command m_importBackupCommand;

        private Command m_deleteBackupCommand;

        private Command m_signInCommand;

        public string ToolbarText
        {
            get => m_toolbarText; set
            {
                if (string.Equals(m_toolbarText, value, StringComparison.Ordinal))
                    return;
                m_toolbarText = value;
                OnPropertyChanged(nameof(ToolbarText));
            }
        }

        public bool HasItems
        {
            get => m_hasitems; set
            {
                if (m_hasitems == value)
                    return;
                m_hasitems = value;
                OnPropertyChanged(nameof(HasItems));
            }
        }

        public bool IsSignedIn
        {
            get => m_isSignedIn; set
            {
                if (m_isSignedIn == value)
                    return;
                m_isSignedIn = value;
                OnPropertyChanged(nameof(IsSignedIn));
            }
        }

        public ObservableRangeCollection<Microsoft.Graph.DriveItem> Items
        {
            get => m_items; set
            {
                if (m_items == value)
                    return;
                m_items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        public Command ImportBackupCommand
        {
            get => m_importBackupCommand; set
            {
                if (m_importBackupCommand == value)
                    return;
                m_importBackupCommand = value;
                OnPropertyChanged(nameof(ImportBackupCommand));
            }
        }

        public Command DeleteBackupCommand
        {
            get => m_deleteBackupCommand; set
            {
                if (m_deleteBackupCommand == value)
                    return;
                m_deleteBackupCommand = value;
                OnPropertyChanged(nameof(DeleteBackupCommand));
            }
        }

        public Command SignInCommand
        {
            get => m_signInCommand; set
            {
                if (m_signInCommand == value)
                    return;
                m_signInCommand = value;
                OnPropertyChanged(nameof(SignInCommand));
            }
        }

        public OnlineFilesViewModel()
        {
            Items = new ObservableRangeCollection<Microsoft.Graph.DriveItem>();

            // The command parameter is expected to be the bound DriveItem; any other object makes
            // ImportBackup and DeleteBackup do nothing. All three commands are disabled while
            // IsBusy is true.
            ImportBackupCommand = new Command(async p => await ImportBackup(p), p => !IsBusy);
            DeleteBackupCommand = new Command(async p => await DeleteBackup(p), p => !IsBusy);
            SignInCommand = new Command(async () => await RunSafe(SignIn), () => !IsBusy);

            // State is read once here, so a page opened while already signed in shows "Sign out"
            // at once, and OnAppearing then loads the list.
            IsSignedIn = Helpers.AzureSignIn.Instance.IsSignedIn;
            ToolbarText = IsSignedIn ? "Sign out" : "Sign in";
        }

        /// <summary>
        /// Works as a toggle: when signed out it signs in and loads the files, and when signed in
        /// it signs out and empties the list. Exceptions are caught and not rethrown, so the
        /// HideLoading call at the end runs after a failure too.
        /// </summary>
        public async Task SignIn()
        {
            UserDialogs.Instance.ShowLoading();

            try
            {
                if (!Helpers.AzureSignIn.Instance.IsSignedIn)
                {
                    // Raised only around the interactive sign-in and cleared in the finally block
                    // whether the sign-in succeeds or throws.
                    MyController.ControlledMinimization = true;
                    await Helpers.AzureSignIn.Instance.SignIn(true);
                    // The session state is checked again rather than assumed, so files are loaded
                    // only when a session exists after the call.
                    if (Helpers.AzureSignIn.Instance.IsSignedIn)
                    {
                        await LoadData();
                    }
                }
                else
                {
                    await Helpers.AzureSignIn.Instance.SignOut();
                    // Removes the previous account's files so nothing stays listed after sign-out.
                    Items.Clear();
                    HasItems = false;
                }

                IsSignedIn = Helpers.AzureSignIn.Instance.IsSignedIn;
                ToolbarText = IsSignedIn ? "Sign out" : "Sign in";

            }
            catch (Exception)
            {
                // On failure IsSignedIn has not been refreshed yet, so the label is taken from the
                // session itself, as the re-read after the finally block does for IsSignedIn.
                ToolbarText = Helpers.AzureSignIn.Instance.IsSignedIn ? "Sign out" : "Sign in";
            }
            finally
            {
                MyController.ControlledMinimization = false;
            }

            // Read again outside the try, so IsSignedIn matches the session even when the try
            // block threw before its own refresh.
            IsSignedIn = Helpers.AzureSignIn.Instance.IsSignedIn;

            UserDialogs.Instance.HideLoading();
        }

        private async Task DeleteBackup(object o)
        {
            if (o is Microsoft.Graph.DriveItem item)
            {
                // The file is deleted only after the user confirms; declining leaves both the
                // cloud and the list unchanged.
                if (await UserDialogs.Instance.ConfirmAsync(AppResources.Do_you_want_to_delete_this_file_from_the_cloud_, AppResources.Attention, AppResources.Yes, AppResources.No))
                {
                    if (await Helpers.AzureSignIn.Instance.DeleteFile(item))
                    {
                        UserDialogs.Instance.Toast(AppResources.File_deleted_);
                        // The local list changes only when the cloud delete reports success, so
                        // after a failed delete the item stays visible.
                        Items.Remove(item);
                        HasItems = Items.Count > 0;
                    }
                    else
                    {
                        UserDialogs.Instance.Toast(AppResources.Impossible_to_delete_the_file);
                    }
                }
            }
        }

        private async Task ImportBackup(object o)
        {
            if (o is Microsoft.Graph.DriveItem item)
            {
                if (await UserDialogs.Instance.ConfirmAsync(AppResources.Do_you_want_to_import_this_file_from_the_cloud_, AppResources.Attention, AppResources.Yes, AppResources.No))
                {
                    // The loading dialog is hidden below whether or not a stream arrives; when
                    // ImportFile returns null, no toast is shown.
                    UserDialogs.Instance.ShowLoading("Downloading...");
                    Stream stream = await Helpers.AzureSignIn.Instance.ImportFile(item);
                    if (stream != null)
                    {
                        // The drive item's name is passed along with the downloaded content.
                        if (await BackupHelper.ImportBackupFromStream(item.Name, stream))
                        {
                            UserDialogs.Instance.Toast(AppResources.File_imported_correctly_);
                        }
                        else
                        {
                            UserDialogs.Instance.Toast(AppResources.Cannot_import_the_file_);
                        }
                    }
                    // After any confirmed import attempt the dialog closes and, if the bound page
                    // is an OnlineFilesPage, its swipe is reset; for any other page the cast
                    // yields null and the call is skipped.
                    UserDialogs.Instance.HideLoading();
                    (Page as OnlineFilesPage)?.ResetSwipe();
                }
            }
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Files load only when a session already exists; when signed out the list stays as it
            // is until SignInCommand runs.
            if (Helpers.AzureSignIn.Instance.IsSignedIn)
            {
                // Fire-and-forget on the UI thread, which the bound list needs. LoadData is not
                // awaited here, so exceptions from it are not observed.
                Device.BeginInvokeOnMainThread(async () => await LoadData());
            }
        }

        public override void OnResetProperty()
        {
            base.OnResetProperty();
            // Re-evaluates each command's canExecute so the buttons follow the current IsBusy
            // value.
            ImportBackupCommand.ChangeCanExecute();
            DeleteBackupCommand.ChangeCanExecute();
            SignInCommand.ChangeCanExecute();
        }

        private async Task LoadData()
        {
            UserDialogs.Instance.ShowLoading();

            // The list is emptied first, so repeated loads, such as one on each OnAppearing, never
            // duplicate entries.
            Items.Clear();

            IEnumerable<Microsoft.Graph.DriveItem> data = await Helpers.AzureSignIn.Instance.LoadFiles();
            if (data != null)
            {
                if (data.Any())
                {
                    // Newest files first by CreatedDateTime.
                    Items.AddRange(data.OrderByDescending(x => x.CreatedDateTime));
                }                
            }

            // A null or empty result leaves Items empty and HasItems false.
            HasItems = Items.Count > 0;

            UserDialogs.Instance.HideLoading();
        }
    }
}

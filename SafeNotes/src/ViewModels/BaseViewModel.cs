/*
 * Shared base for the app's Xamarin.Forms view models. It raises property-change notifications and
 * tracks visibility, busy state, navigation depth and whether ads may show. The constructor
 * preloads an interstitial ad when allowed and creates a help command that is enabled only while
 * the model is not busy. Each IsBusy change runs OnIsBusyChanged, which gives subclasses a reset
 * hook and re-queries the command. RunSafe wraps async work so that a call made while busy does
 * nothing.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

using Device = Xamarin.Forms.Device;
using MarcTron.Plugin;
using SafeNotes.Views;
using SafeNotes.Helpers;
using SafeNotes.Interfaces;
using Rg.Plugins.Popup.Services;
using SafeNotes.Views.Popups;

namespace SafeNotes.ViewModels
{
    [Preserve(AllMembers = true)]
    public class BaseViewModel : NavigationViewModelBase, IDisposable, IBaseViewModel, INotifyPropertyChanged
    {
        private bool _canShowAds;
        private bool isBusy, isVisible;
        private int navigationStackCount;

        public ContentPage Page { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool CanShowAds
        {
            get { return _canShowAds; }
            set
            {
                if (_canShowAds == value) return;
                _canShowAds = value;
                OnPropertyChanged();
            }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy == value) return;
                isBusy = value;
                // Runs before PropertyChanged is raised, so the subclass reset and the command's
                // CanExecute already see the new value.
                OnIsBusyChanged();
                OnPropertyChanged();
            }
        }

        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                if (isVisible == value) return;
                isVisible = value;
                OnPropertyChanged();
            }
        }

        public int NavigationStackCount
        {
            get { return navigationStackCount; }
            set
            {
                if (navigationStackCount == value) return;
                navigationStackCount = value;
                OnPropertyChanged();
            }
        }

        public BaseViewModel()
        {
            // The interstitial is loaded only when the ad plugin is supported and the no-ads
            // purchase is absent, and it is skipped if one is already loaded.
            if (CrossMTAdmob.IsSupported && !Settings.HasBoughtNoAdsInAppProduct)
            {
                if (!CrossMTAdmob.Current.IsInterstitialLoaded())
                    CrossMTAdmob.Current.LoadInterstitial(Logic.GetInterstitialId());
            }

            // Command does not re-check CanExecute by itself, so OnIsBusyChanged calls
            // ChangeCanExecute on every IsBusy change.
            OpenHelpCommand = new Command(async (p) => await OpenHelp(p), p => !IsBusy);
            // This is only the initial value; OnAppearing recomputes it each time the page shows.
            CanShowAds = Logic.ShouldShowAdmob();
        }

        Command openHelpCommand;
        public Command OpenHelpCommand
        {
            get => openHelpCommand;
            set
            {
                if (Equals(openHelpCommand, value))
                    return;

                openHelpCommand = value;
                OnPropertyChanged();
            }
        }

        async Task OpenHelp(object p)
        {
            // A parameter that is not a string opens nothing.
            if (p is string id)
            {
                IsBusy = true;
                MyPopupPageClickable popupView = new MyPopupPageClickable(new InfoView(id));
                await PopupNavigation.Instance.PushAsync(popupView);
                IsBusy = false;
            }

        }
        public virtual void OnAppearing()
        {
            IsVisible = true;
            IsBusy = false;
            // This records the current depth, so a root page with one page pushed on it yields 2.
            NavigationStackCount = Navigation.NavigationStack.Count;
            CanShowAds = Logic.ShouldShowAdmob();
        }

        public void OnIsBusyChanged()
        {
            OnResetProperty();
            OpenHelpCommand.ChangeCanExecute();
        }


        public virtual void OnDisappearing()
        {
            IsVisible = false;
        }

        public virtual bool OnBackButtonPressed()
        {
            // Base behaviour reports the press as not handled.
            return false;
        }

        public virtual void SizeChanged(double width, double height)
        {

        }

        public virtual void OnResetProperty()
        {

        }

        /// <summary>
        /// If the model is already busy, the delegate is never invoked, so a second tap during a
        /// running operation is dropped. On failure, onError runs, IsBusy is cleared and the
        /// exception is rethrown to the caller.
        /// </summary>
        public async Task RunSafe(Func<Task> task, Action<Exception> onError = null)
        {
            try
            {
                if (IsBusy) return;
                IsBusy = true;
                await task.Invoke();
                IsBusy = false;
            }
            catch (Exception e)
            {
                onError?.Invoke(e);
                IsBusy = false;
                throw;
            }
        }
        /// <summary>
        /// The caller has already started the task. When busy, this returns without awaiting it, so
        /// the task keeps running and its outcome is not observed here.
        /// </summary>
        public async Task RunSafe(Task task, Action<Exception> onError = null)
        {
            try
            {
                if (IsBusy) return;
                IsBusy = true;
                await task;
                IsBusy = false;
            }
            catch (Exception e)
            {
                onError?.Invoke(e);
                IsBusy = false;
                throw;
            }
        }

        /// <summary>
        /// CallerMemberName fills in the name, so setters call this without arguments.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        private void ReleaseUnmanagedResources()
        {
        }

        protected virtual void Dispose(bool disposing)
        {
            ReleaseUnmanagedResources();
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization keeps the finalizer from running Dispose(false) after an
            // explicit Dispose.
            GC.SuppressFinalize(this);
        }

        ~BaseViewModel()
        {
            Dispose(false);
        }
    }
}

/*
 * Backs the notes list screen: it exposes a bindable list of notes, display flags read from
 * Settings, and commands to add, open, delete, archive, reorder, select or mark notes as
 * preferred. Notes come from INotesService in two stages. LoadMemoryNotes fills the cached
 * _myMemoryNotes list, then LoadNotes filters that cache by search text, the IsShowingNotes mode
 * and the selected tags, and the result is copied into Notes on the main thread. Setting
 * MyController.ShouldResetNotes or nulling _myMemoryNotes forces the first stage to run again, and
 * LoadNotes does nothing unless one of these or ShouldResetTags is set. OnAppearing re-reads
 * settings, finishes a pending private-notes unlock, subscribes to notification messages, then
 * loads notes and runs purchase and backup checks; OnDisappearing removes the subscription.
 */
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using SafeNotes.Helpers;
using SafeNotes.Models;
using SafeNotes.Resources;
using SafeNotes.Services;
using SafeNotes.ViewModels.Popups;
using SafeNotes.Views;
using SafeNotes.Views.Popups;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafeNotes.ViewModels
{
    /// <summary>
    /// Preserve(AllMembers = true) keeps every member from being stripped by the Xamarin linker,
    /// because XAML bindings reach these properties and commands only by name at run time.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class NotesViewModel : BaseViewModel
    {
        /// <summary>
        /// Every reload path (refresh, tag changes, unlock, OnAppearing) passes this value to
        /// LoadNotes, so a reload keeps the active search. SearchNotes loads with its own command
        /// argument and does not write this property.
        /// </summary>
        public string SearchedText
        {
            get
            {
                return _searchedText;
            }
            set
            {
                // An ordinal comparison means any exact character change, including a change in
                // case, raises PropertyChanged; an identical string does not.
                if (string.Equals(_searchedText, value, StringComparison.Ordinal))
                    return;
                _searchedText = value;
                OnPropertyChanged(nameof(SearchedText));
            }
        }

        /// <summary>
        /// Mirrors MyController.IsTemporaryUnlocked. Every place that changes the controller flag
        /// assigns this property right afterwards, so bindings see the new state.
        /// </summary>
        public bool IsTemporaryUnlocked
        {
            get
            {
                return _isTemporaryUnlocked;
            }
            set
            {
                if (_isTemporaryUnlocked == value)
                    return;
                _isTemporaryUnlocked = value;
                OnPropertyChanged(nameof(IsTemporaryUnlocked));
            }
        }

        public bool IsRefreshing
        {
            get
            {
                return _isRefreshing;
            }
            set
            {
                if (_isRefreshing == value)
                    return;
                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        public bool EnableImagesPreview
        {
            get
            {
                return _enableImagesPreview;
            }
            set
            {
                if (_enableImagesPreview == value)
                    return;
                _enableImagesPreview = value;
                OnPropertyChanged(nameof(EnableImagesPreview));
            }
        }

        public bool CanShowClassicAds
        {
            get
            {
                return _canShowClassicAds;
            }
            set
            {
                if (_canShowClassicAds == value)
                    return;
                _canShowClassicAds = value;
                OnPropertyChanged(nameof(CanShowClassicAds));
            }
        }

        /// <summary>
        /// OpenNote and UpdateSelectedStatus set this back to null after each tap, so the list
        /// holds no lingering selection.
        /// </summary>
        public Note SelectedNote
        {
            get
            {
                return _selectedNote;
            }
            set
            {
                if (Equals(_selectedNote, value))
                    return;
                _selectedNote = value;
                OnPropertyChanged(nameof(SelectedNote));
            }
        }

        /// <summary>
        /// The displayed list. On Android it can also hold ad placeholder notes (IsAds) that are
        /// not in the cache. Delete and archive remove a note from both this list and
        /// _myMemoryNotes, which keeps the two in step.
        /// </summary>
        public ObservableRangeCollection<Note> Notes
        {
            get
            {
                return _notes;
            }
            set
            {
                if (Equals(_notes, value))
                    return;
                _notes = value;
                OnPropertyChanged(nameof(Notes));
            }
        }

        public bool IsMultiItemEnabled
        {
            get
            {
                return _isMultiItemEnabled;
            }
            set
            {
                if (_isMultiItemEnabled == value)
                    return;
                _isMultiItemEnabled = value;
                OnPropertyChanged(nameof(IsMultiItemEnabled));
            }
        }

        /// <summary>
        /// Counts the notes with IsSelected set while multi-selection is on. UpdateSelectedStatus
        /// raises or lowers it by one per tap, and DisableMultiSelection sets it back to 0.
        /// </summary>
        public int NumSelectedNotes
        {
            get
            {
                return _numSelectedNotes;
            }
            set
            {
                if (_numSelectedNotes == value)
                    return;
                _numSelectedNotes = value;
                OnPropertyChanged(nameof(NumSelectedNotes));
            }
        }

        /// <summary>
        /// Row count of the Note table, read on each OnAppearing. It does not depend on the search,
        /// tag filters or shown mode, so it can be larger than Notes.Count.
        /// </summary>
        public int TotalNumberOfNotes
        {
            get
            {
                return _totalNumberOfNotes;
            }
            set
            {
                if (_totalNumberOfNotes == value)
                    return;
                _totalNumberOfNotes = value;
                OnPropertyChanged(nameof(TotalNumberOfNotes));
            }
        }

        public Xamarin.Forms.Command AddNotesCommand
        {
            get
            {
                return _addNotesCommand;
            }
            set
            {
                if (Equals(_addNotesCommand, value))
                    return;
                _addNotesCommand = value;
                OnPropertyChanged(nameof(AddNotesCommand));
            }
        }

        public Xamarin.Forms.Command OpenNoteCommand
        {
            get
            {
                return _openNoteCommand;
            }
            set
            {
                if (Equals(_openNoteCommand, value))
                    return;
                _openNoteCommand = value;
                OnPropertyChanged(nameof(OpenNoteCommand));
            }
        }

        public Xamarin.Forms.Command DeleteNoteCommand
        {
            get
            {
                return _deleteNoteCommand;
            }
            set
            {
                if (Equals(_deleteNoteCommand, value))
                    return;
                _deleteNoteCommand = value;
                OnPropertyChanged(nameof(DeleteNoteCommand));
            }
        }

        public Xamarin.Forms.Command ArchiveNoteCommand
        {
            get
            {
                return _archiveNoteCommand;
            }
            set
            {
                if (Equals(_archiveNoteCommand, value))
                    return;
                _archiveNoteCommand = value;
                OnPropertyChanged(nameof(ArchiveNoteCommand));
            }
        }

        public Xamarin.Forms.Command ChangePreferenceNoteCommand
        {
            get
            {
                return _changePreferenceNoteCommand;
            }
            set
            {
                if (Equals(_changePreferenceNoteCommand, value))
                    return;
                _changePreferenceNoteCommand = value;
                OnPropertyChanged(nameof(ChangePreferenceNoteCommand));
            }
        }

        public Xamarin.Forms.Command ChangePinCommand
        {
            get
            {
                return _changePinCommand;
            }
            set
            {
                if (Equals(_changePinCommand, value))
                    return;
                _changePinCommand = value;
                OnPropertyChanged(nameof(ChangePinCommand));
            }
        }

        public Xamarin.Forms.Command OpenReorderNotesCommand
        {
            get
            {
                return _openReorderNotesCommand;
            }
            set
            {
                if (Equals(_openReorderNotesCommand, value))
                    return;
                _openReorderNotesCommand = value;
                OnPropertyChanged(nameof(OpenReorderNotesCommand));
            }
        }

        public Xamarin.Forms.Command ImageTappedCommand
        {
            get
            {
                return _imageTappedCommand;
            }
            set
            {
                if (Equals(_imageTappedCommand, value))
                    return;
                _imageTappedCommand = value;
                OnPropertyChanged(nameof(ImageTappedCommand));
            }
        }

        public Xamarin.Forms.Command UpdateSelectedStatusCommand
        {
            get
            {
                return _updateSelectedStatusCommand;
            }
            set
            {
                if (Equals(_updateSelectedStatusCommand, value))
                    return;
                _updateSelectedStatusCommand = value;
                OnPropertyChanged(nameof(UpdateSelectedStatusCommand));
            }
        }

        public Xamarin.Forms.Command UpdateMultiItemStatusCommand
        {
            get
            {
                return _updateMultiItemStatusCommand;
            }
            set
            {
                if (Equals(_updateMultiItemStatusCommand, value))
                    return;
                _updateMultiItemStatusCommand = value;
                OnPropertyChanged(nameof(UpdateMultiItemStatusCommand));
            }
        }

        public Xamarin.Forms.Command DisableMultiSelectionCommand
        {
            get
            {
                return _disableMultiSelectionCommand;
            }
            set
            {
                if (Equals(_disableMultiSelectionCommand, value))
                    return;
                _disableMultiSelectionCommand = value;
                OnPropertyChanged(nameof(DisableMultiSelectionCommand));
            }
        }

        public Xamarin.Forms.Command TapOnDeleteCommand
        {
            get
            {
                return _tapOnDeleteCommand;
            }
            set
            {
                if (Equals(_tapOnDeleteCommand, value))
                    return;
                _tapOnDeleteCommand = value;
                OnPropertyChanged(nameof(TapOnDeleteCommand));
            }
        }

        public Xamarin.Forms.Command TapToLockUnlockCommand
        {
            get
            {
                return _tapToLockUnlockCommand;
            }
            set
            {
                if (Equals(_tapToLockUnlockCommand, value))
                    return;
                _tapToLockUnlockCommand = value;
                OnPropertyChanged(nameof(TapToLockUnlockCommand));
            }
        }

        public Xamarin.Forms.Command OpenSettingsCommand
        {
            get
            {
                return _openSettingsCommand;
            }
            set
            {
                if (Equals(_openSettingsCommand, value))
                    return;
                _openSettingsCommand = value;
                OnPropertyChanged(nameof(OpenSettingsCommand));
            }
        }

        public Xamarin.Forms.Command SearchNotesCommand
        {
            get
            {
                return _searchNotesCommand;
            }
            set
            {
                if (Equals(_searchNotesCommand, value))
                    return;
                _searchNotesCommand = value;
                OnPropertyChanged(nameof(SearchNotesCommand));
            }
        }

        public Xamarin.Forms.Command RefreshCommand
        {
            get
            {
                return _refreshCommand;
            }
            set
            {
                if (Equals(_refreshCommand, value))
                    return;
                _refreshCommand = value;
                OnPropertyChanged(nameof(RefreshCommand));
            }
        }

        /// <summary>
        /// Chosen from Settings.NumColumnsLandscape or NumColumnsPortrait according to IsLandscape,
        /// in SizeChanged and again in OnAppearing.
        /// </summary>
        public int NumColumns
        {
            get
            {
                return _numColumns;
            }
            set
            {
                if (_numColumns == value)
                    return;
                _numColumns = value;
                OnPropertyChanged(nameof(NumColumns));
            }
        }

        public bool IsLandscape
        {
            get
            {
                return _isLandscape;
            }
            set
            {
                if (_isLandscape == value)
                    return;
                _isLandscape = value;
                OnPropertyChanged(nameof(IsLandscape));
            }
        }

        public bool HasItems
        {
            get
            {
                return _hasItems;
            }
            set
            {
                if (_hasItems == value)
                    return;
                _hasItems = value;
                OnPropertyChanged(nameof(HasItems));
            }
        }

        /// <summary>
        /// Unlike the other properties, changing this forces a full reload. The value is passed to
        /// both LoadMemoryNotes and LoadNotes, so a cache built for the other mode cannot be
        /// reused.
        /// </summary>
        public bool IsShowingNotes
        {
            get
            {
                return _isShowingNotes;
            }
            set
            {
                if (_isShowingNotes == value)
                    return;
                _isShowingNotes = value;
                OnPropertyChanged(nameof(IsShowingNotes));
                // The flag must be set before the load starts. Otherwise ShouldReloadNotes could
                // return false and the cache built for the previous mode would stay.
                MyController.ShouldResetNotes = true;
                // Task.Run lets the setter return at once. LoadNotes posts its list changes back
                // to the main thread.
                Task.Run(async () => await LoadNotes(SearchedText));
            }
        }

        public bool IsUsingDefaultPin
        {
            get
            {
                return _isUsingDefaultPin;
            }
            set
            {
                if (_isUsingDefaultPin == value)
                    return;
                _isUsingDefaultPin = value;
                OnPropertyChanged(nameof(IsUsingDefaultPin));
            }
        }

        /// <summary>
        /// True whenever at least one tag is selected; SelectedTags_CollectionChanged sets it.
        /// </summary>
        public bool HasTagFiltersEnabled
        {
            get
            {
                return _hasTagFiltersEnabled;
            }
            set
            {
                if (_hasTagFiltersEnabled == value)
                    return;
                _hasTagFiltersEnabled = value;
                OnPropertyChanged(nameof(HasTagFiltersEnabled));
            }
        }

        /// <summary>
        /// The selected tag names, sorted and joined with ", ", built in
        /// SelectedTags_CollectionChanged.
        /// </summary>
        public string TagFilters
        {
            get
            {
                return _tagFilters;
            }
            set
            {
                if (string.Equals(_tagFilters, value, StringComparison.Ordinal))
                    return;
                _tagFilters = value;
                OnPropertyChanged(nameof(TagFilters));
            }
        }

        public bool IncreaseFontSizeForNotes
        {
            get
            {
                return _increaseFontSizeForNotes;
            }
            set
            {
                if (_increaseFontSizeForNotes == value)
                    return;
                _increaseFontSizeForNotes = value;
                OnPropertyChanged(nameof(IncreaseFontSizeForNotes));
            }
        }

        public bool ShowOnlyTitles
        {
            get
            {
                return _showOnlyTitles;
            }
            set
            {
                if (_showOnlyTitles == value)
                    return;
                _showOnlyTitles = value;
                OnPropertyChanged(nameof(ShowOnlyTitles));
            }
        }

        public bool IsPinDisabled
        {
            get
            {
                return _isPinDisabled;
            }
            set
            {
                if (_isPinDisabled == value)
                    return;
                _isPinDisabled = value;
                OnPropertyChanged(nameof(IsPinDisabled));
            }
        }

        /// <summary>
        /// True only when both Settings.Email and Settings.SafeWord are null, empty or whitespace.
        /// If either one is filled in, it is false.
        /// </summary>
        public bool IsMissingRestorePinOptions
        {
            get
            {
                return _isMissingRestorePinOptions;
            }
            set
            {
                if (_isMissingRestorePinOptions == value)
                    return;
                _isMissingRestorePinOptions = value;
                OnPropertyChanged(nameof(IsMissingRestorePinOptions));
            }
        }

        /// <summary>
        /// The two tag collections are shared with the note editor, which receives them in LoadNote
        /// and AddNotes. Most async commands go through RunSafe and can execute only while IsBusy
        /// is false. SearchNotes and Refresh are awaited directly without RunSafe. The three
        /// synchronous commands have no can-execute condition at all.
        /// </summary>
        public NotesViewModel(ObservableRangeCollection<Tags> availableTags, ObservableRangeCollection<Tags> selectedTags)
        {
            _availableTags = availableTags;
            _selectedTags = selectedTags;
            AddNotesCommand = new Xamarin.Forms.Command(async () => await RunSafe(AddNotes), () => !IsBusy);
            OpenNoteCommand = new Xamarin.Forms.Command(async (p) => await RunSafe(OpenNote(p)), (_) => !IsBusy);
            ArchiveNoteCommand = new Xamarin.Forms.Command(async (p) => await RunSafe(ArchiveNote(p)), (_) => !IsBusy);
            DeleteNoteCommand = new Xamarin.Forms.Command(async (p) => await RunSafe(DeleteNote(p)), (_) => !IsBusy);
            ChangePinCommand = new Xamarin.Forms.Command(async () => await RunSafe(ChangePin), () => !IsBusy);
            OpenReorderNotesCommand = new Xamarin.Forms.Command(async (p) => await RunSafe(OpenReorderNotes(p)), (_) => !IsBusy);
            ImageTappedCommand = new Xamarin.Forms.Command(async (p) => await RunSafe(ImageTapped(p)), (_) => !IsBusy);
            UpdateSelectedStatusCommand = new Xamarin.Forms.Command(async (p) => await RunSafe(UpdateSelectedStatus(p)), (_) => !IsBusy);
            TapOnDeleteCommand = new Xamarin.Forms.Command(async () => await RunSafe(TapOnDelete), () => !IsBusy);
            TapToLockUnlockCommand = new Xamarin.Forms.Command(async () => await RunSafe(TapToLockUnlock), () => !IsBusy);
            OpenSettingsCommand = new Xamarin.Forms.Command(async () => await RunSafe(OpenSettings), () => !IsBusy);
            SearchNotesCommand = new Xamarin.Forms.Command(async (t) => await SearchNotes(t), (_) => !IsBusy);
            RefreshCommand = new Xamarin.Forms.Command(async () => await Refresh(), () => !IsBusy);
            ChangePreferenceNoteCommand = new Xamarin.Forms.Command(ChangePreferenceNote);
            UpdateMultiItemStatusCommand = new Xamarin.Forms.Command(UpdateMultiItemStatus);
            DisableMultiSelectionCommand = new Xamarin.Forms.Command(DisableMultiSelection);

            // Any add, remove or reset on either tag collection now triggers a reload of the notes
            // through the handlers below.
            _selectedTags.CollectionChanged += SelectedTags_CollectionChanged;
            _availableTags.CollectionChanged += AvailableTagsOnCollectionChanged;

            // Notes is created before any load, so bindings and the handlers never see a null
            // list.
            Notes = new ObservableRangeCollection<Note>();
            NumColumns = Settings.NumColumnsPortrait;
            // Settings.Password must not be null here, because Equals is called on it.
            IsUsingDefaultPin = Settings.Password.Equals(MyController.DefaultPin);
            EnableImagesPreview = Settings.PreviewImages;
            IncreaseFontSizeForNotes = Settings.IncreaseFontSizeForNotes;
            // GetService returns null for an unregistered service, and the calls made on these
            // fields would then throw.
            _inAppService = App.ServiceProvider.GetService<IInAppPurchaseService>();
            _notesService = App.ServiceProvider.GetService<INotesService>();

            _notesService.ResetNotesPerTag();
            // Picks up an unlock that may already be active in the shared controller state when
            // this view model is created.
            IsTemporaryUnlocked = MyController.IsTemporaryUnlocked;
        }

        private async Task OpenSettings()
        {
            await PushAsync(PageFactory.GetSettingsPage());
        }

        /// <summary>
        /// Acts as a toggle. If private notes are unlocked, it locks them at once and reloads. If
        /// they are locked, unlocking needs the authorization flow in AskToDisablePin.
        /// </summary>
        private async Task TapToLockUnlock()
        {
            if (MyController.IsTemporaryUnlocked)
            {
                MyController.IsTemporaryUnlocked = false;
                IsTemporaryUnlocked = MyController.IsTemporaryUnlocked;
                // Nulling the cache is what makes the next LoadNotes rebuild it. With a cache
                // present and no reset flags set, LoadNotes returns early and the list shown would
                // not change.
                _myMemoryNotes = null;
                await LoadNotes(SearchedText);
            }
            else
            {
                await AskToDisablePin();
            }
        }

        /// <summary>
        /// Starts the first half of a two-step unlock. A confirmed prompt records
        /// triedToUnlockPrivateNotes and opens the sign-in page. The outcome is read back in
        /// OnAppearing through MyController.IsActionAuthorized when this page shows again.
        /// </summary>
        private async Task AskToDisablePin()
        {
            if (await UserDialogs.Instance.ConfirmAsync(AppResources.Do_you_really_want_to_temporarily_show_here_your_private_notes_, AppResources.Attention, AppResources.Yes,
                AppResources.No))
            {
                triedToUnlockPrivateNotes = true;

                await UserDialogs.Instance.AlertAsync(AppResources.The_operation_needs_to_be_authorized_);

                // The push is posted to the main thread; this method returns before the sign-in
                // page is shown.
                Device.BeginInvokeOnMainThread(async () => await PushAsync(PageFactory.GetSignIn(true)));
            }
            else
            {
                MyController.IsTemporaryUnlocked = false;
                IsTemporaryUnlocked = MyController.IsTemporaryUnlocked;
            }
        }

        /// <summary>
        /// Clears IsSelected only on the notes in Notes, not on those only in the cache, and resets
        /// the counter to 0 to match.
        /// </summary>
        private void DisableMultiSelection()
        {
            Utils.HapticPerform(HapticFeedbackType.LongPress);
            IsMultiItemEnabled = false;
            foreach (var note in Notes)
            {
                note.IsSelected = false;
            }

            NumSelectedNotes = 0;
        }

        /// <summary>
        /// Shows the tapped image in a popup. When the popup closes and reports ImageSaved, the
        /// notes are forced to reload by setting ShouldResetNotes and running OnAppearing again,
        /// which also re-reads the settings. Arguments that are not NoteImage are ignored.
        /// </summary>
        private async Task ImageTapped(object obj)
        {
            if (obj is NoteImage noteImage)
            {
                var ip = new ImagePopup(noteImage);
                var popup = new MyPopupPage(ip);
                popup.Disappearing += (sender, e) =>
                {
                    if (ip.ImageSaved)
                    {
                        MyController.ShouldResetNotes = true;
                        OnAppearing();
                    }

                    return;
                };
                await PopupNavigation.Instance.PushAsync(popup);
            }
        }

        private async Task OpenReorderNotes(object obj)
        {
            // The group key from the list's grouping is cast to bool. A key that is not a bool
            // would throw an InvalidCastException, which RunSafe receives.
            if (obj is GroupResult group)
                await Navigation.PushAsync(PageFactory.GetOrderNotesPage((bool)group.Key));
        }

        private async Task ChangePin()
        {
            await Navigation.PushAsync(PageFactory.GetSignIn(false, true));
        }

        public override void SizeChanged(double width, double height)
        {
            base.SizeChanged(width, height);
            // Orientation is read from DeviceDisplay, not from the width and height passed in, so
            // a square size still follows the device orientation.
            IsLandscape = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape;
            NumColumns = IsLandscape ? Settings.NumColumnsLandscape : Settings.NumColumnsPortrait;
        }

        /// <summary>
        /// Raises CanExecuteChanged for these seven commands only, so controls bound to them
        /// re-check the IsBusy condition. The other commands are not re-evaluated here.
        /// </summary>
        public override void OnResetProperty()
        {
            base.OnResetProperty();
            AddNotesCommand.ChangeCanExecute();
            OpenNoteCommand.ChangeCanExecute();
            DeleteNoteCommand.ChangeCanExecute();
            ArchiveNoteCommand.ChangeCanExecute();
            ChangePinCommand.ChangeCanExecute();
            ImageTappedCommand.ChangeCanExecute();
            OpenReorderNotesCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Handles a tap from the Syncfusion list. Ad placeholders are ignored. In multi-select
        /// mode a tap toggles the note and adjusts the count. For example, with 2 notes selected,
        /// tapping one of them gives 1; tapping the last one gives 0 and turns multi-select off.
        /// Outside that mode a tap opens the note.
        /// </summary>
        private async Task UpdateSelectedStatus(object obj)
        {
            if (obj is Syncfusion.ListView.XForms.ItemTappedEventArgs item && item.ItemData is Note note)
            {
                if (note.IsAds)
                    return;

                if (IsMultiItemEnabled)
                {
                    note.IsSelected = !note.IsSelected;

                    if (note.IsSelected)
                        NumSelectedNotes++;
                    else
                        NumSelectedNotes--;

                    Utils.HapticPerform(HapticFeedbackType.Click);
                    if (NumSelectedNotes == 0)
                        IsMultiItemEnabled = false;
                }
                else
                    await LoadNote(note);
                SelectedNote = null;
            }
        }

        /// <summary>
        /// Handles a long press, which toggles multi-select. Turning it on selects the held note
        /// and counts it, starting from the 0 left by a previous exit. Turning it off clears every
        /// note's selection and the count.
        /// </summary>
        private void UpdateMultiItemStatus(object obj)
        {
            if (obj is ItemHoldingEventArgs item && item.ItemData is Note note)
            {
                if (note.IsAds)
                    return;
                Utils.HapticPerform(HapticFeedbackType.Click);
                IsMultiItemEnabled = !IsMultiItemEnabled;
                if (IsMultiItemEnabled)
                {
                    note.IsSelected = true;
                    NumSelectedNotes++;
                }
                else
                {
                    foreach (var n in Notes)
                    {
                        n.IsSelected = false;
                        NumSelectedNotes = 0;
                    }
                }
            }
        }

        /// <summary>
        /// A change to the available tags drops the cache and per-tag data, so the following
        /// LoadNotes rebuilds everything from the service.
        /// </summary>
        private void AvailableTagsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            MyController.ShouldResetNotes = true;
            _notesService.ResetNotesPerTag();
            _myMemoryNotes = null;
            Task.Run(async () => await LoadNotes(SearchedText));
        }

        private void SelectedTags_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            MyController.ShouldResetNotes = true;
            _notesService.ResetNotesPerTag();
            HasTagFiltersEnabled = _selectedTags.Count > 0;
            // For example, selected tags Work and Home give "Home, Work". With no tags selected,
            // it gives an empty string and HasTagFiltersEnabled is false.
            TagFilters = string.Join(", ", _selectedTags.OrderBy(x => x.Name).Select(x => x.Name));

            // The cache is kept here, but ShouldResetNotes alone already makes LoadNotes rebuild
            // it before filtering by the new tag selection.
            Task.Run(async () => await LoadNotes(SearchedText));
        }

        /// <summary>
        /// Flips the preferred flag and saves the note through SqlHelper.Save. Removing the note
        /// first and adding it again raises remove and add notifications, so the list re-places the
        /// note after IsPreferred changes. The note is appended at the end of the collection.
        /// </summary>
        private void ChangePreferenceNote(object obj)
        {
            if (obj is Note favNote)
            {
                Notes.Remove(favNote);
                favNote.IsPreferred = !favNote.IsPreferred;
                SqlHelper.Save(favNote, true);
                Notes.Add(favNote);
            }
        }

        private async Task TapOnDelete()
        {
            // Selected notes are copied into a list first, because removing items from Notes while
            // enumerating it would throw.
            var toDelete = Notes.Where(x => x.IsSelected).ToList();

            // The confirmation is asked only when at least one note is selected.
            // DisableMultiSelection below runs whether the user confirms or cancels, so
            // multi-select mode ends either way.
            if (toDelete.Any() && await UserDialogs.Instance.ConfirmAsync(AppResources.DeleteNotesQuestion))
            {
                // IsBusy stays true for the whole loop, which disables the IsBusy-guarded commands
                // while notes are being removed.
                IsBusy = true;

                foreach (var note in toDelete)
                {
                    // Each note is passed to Logic.RemoveNoteData and awaited in turn, then
                    // removed from the cache and from the displayed list.
                    await Logic.RemoveNoteData(note);
                    _myMemoryNotes.Remove(note);
                    Notes.Remove(note);
                }

                // PropertyChanged is raised for Notes explicitly, and HasItems is recomputed so
                // the empty state appears once the last note is gone.
                OnPropertyChanged(nameof(Notes));
                HasItems = Notes.Any();
                IsBusy = false;
            }

            DisableMultiSelection();
        }

        private async Task DeleteNote(object obj)
        {
            // A note is deleted only when the argument is a Note and the user confirms; otherwise
            // nothing changes.
            if (obj is Note note && await UserDialogs.Instance.ConfirmAsync(AppResources.DeleteNoteQuestion))
            {
                IsBusy = true;

                await Logic.RemoveNoteData(note);
                _myMemoryNotes.Remove(note);

                Notes.Remove(note);

                OnPropertyChanged(nameof(Notes));
                HasItems = Notes.Any();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Archives a note that is not archived, or unarchives one that is, each after its own
        /// confirmation. In both cases the note is removed from the cache and from the shown list.
        /// IsBusy is set before the prompt, so the guarded commands stay disabled while the dialog
        /// is open, and it is cleared whether or not the user confirms.
        /// </summary>
        private async Task ArchiveNote(object obj)
        {
            if (obj is Note note)
            {
                IsBusy = true;
                if (!note.IsArchived)
                {
                    if (await UserDialogs.Instance.ConfirmAsync(AppResources.ArchiveNoteQuestion))
                    {
                        Logic.ArchiveNote(note);
                        _myMemoryNotes.Remove(note);
                        Notes.Remove(note);

                        OnPropertyChanged(nameof(Notes));
                        HasItems = Notes.Any();
                    }
                }
                else if (await UserDialogs.Instance.ConfirmAsync(AppResources.UnarchiveNoteQuestion))
                {
                    Logic.UnarchiveNote(note);
                    _myMemoryNotes.Remove(note);

                    Notes.Remove(note);

                    OnPropertyChanged(nameof(Notes));
                    HasItems = Notes.Any();
                }

                IsBusy = false;
            }
        }

        /// <summary>
        /// Shows both the pull-to-refresh indicator and a loading dialog, and forces a cache
        /// rebuild before filtering with the current search text.
        /// </summary>
        private async Task Refresh()
        {
            IsRefreshing = true;
            UserDialogs.Instance.ShowLoading();

            MyController.ShouldResetNotes = true;
            await LoadNotes(SearchedText);

            UserDialogs.Instance.HideLoading();
            IsRefreshing = false;
        }

        /// <summary>
        /// Only a string argument triggers a search; any other value is ignored. Each search
        /// rebuilds the cache from the service before filtering.
        /// </summary>
        private async Task SearchNotes(object o)
        {
            if (o is string t)
            {
                MyController.ShouldResetNotes = true;
                await LoadNotes(t);
            }
        }

        private async Task LoadNotes(string text)
        {
            // When the page is not visible, nothing happens and the reset flags stay set, so the
            // next load while visible does the work.
            if (!IsVisible || !ShouldReloadNotes())
                return;

            // ShouldResetTags is not cleared here, so per-tag data is reset on every load while it
            // stays set.
            if (MyController.ShouldResetTags)
                _notesService.ResetNotesPerTag();

            var s = Stopwatch.StartNew();
            // This is stage one: the cache is rebuilt only when it is missing or a reset was
            // requested. Plain re-filters skip it.
            if (_myMemoryNotes == null || MyController.ShouldResetNotes)
            {
                _notesService.RemoveEmptyNotes();

                _myMemoryNotes = await _notesService.LoadMemoryNotes(IsShowingNotes);
                // Clearing the flag after the rebuild lets later loads reuse the cache until
                // something requests another reset.
                MyController.ShouldResetNotes = false;
                s.Stop();
                s.Start();
            }

            List<Note> notes = null;
            try
            {
                var w = Stopwatch.StartNew();
                // This is stage two: the cached notes are filtered by text, the shown mode and the
                // selected tags. An exception shows a toast and is reported to App Center Crashes,
                // and notes stays null.
                notes = await _notesService.LoadNotes(_myMemoryNotes, text, IsShowingNotes, _selectedTags);
                w.Stop();
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Toast(AppResources.Cannot_load_the_notes_right_now__If_this_error_persists__please_send_us_an_e_mail_and_we_ll_investigate_the_issue);
                Crashes.TrackError(ex);
            }

            s.Stop();

            // Collection changes must happen on the UI thread, since LoadNotes is often called
            // from Task.Run. The list is cleared there as well, so two loads that overlap do not
            // both add their notes. If the filter threw, the list stays empty.
            Device.BeginInvokeOnMainThread(() =>
            {
                Notes.Clear();
                if (notes != null)
                {
                    // Ad placeholders are added only on Android and only when CanShowAds is true,
                    // each at index 2. For example, with 5 preferred and 4 other notes, a
                    // preferred placeholder goes in first. The placeholder has IsPreferred set, so
                    // it is not part of the second count, which still sees 4 and inserts another
                    // placeholder at index 2, moving the first one to index 3.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        if (CanShowAds && notes.Count(x => x.IsPreferred) > 3)
                        {
                            notes.Insert(2, new Note { IsAds = true, IsPreferred = true });
                        }

                        if (CanShowAds && notes.Count(x => !x.IsPreferred) > 3)
                        {
                            notes.Insert(2, new Note { IsAds = true });
                        }
                    }

                    Notes.AddRange(notes);
                }

                OnPropertyChanged(nameof(Notes));
                HasItems = Notes.Any();
            });
        }

        /// <summary>
        /// A reload is needed when the cache is missing, or when either the notes reset flag or the
        /// tags reset flag is set in MyController.
        /// </summary>
        private bool ShouldReloadNotes()
        {
            return _myMemoryNotes == null || MyController.ShouldResetNotes || MyController.ShouldResetTags;
        }

        private async Task OpenNote(object obj)
        {
            // An argument that is not a Note opens nothing, but SelectedNote is still cleared
            // below.
            if (obj is Note note)
            {
                await LoadNote(note);
            }

            SelectedNote = null;
        }

        /// <summary>
        /// Opens the editor for an existing note, passing the same tag collections. Any change made
        /// to them there raises this view model's CollectionChanged handlers. The loading dialog is
        /// keyed by name and hidden both synchronously and asynchronously.
        /// </summary>
        private async Task LoadNote(Note note)
        {
            DialogUtils.ShowLoading("LoadNote");

            await Navigation.PushAsync(PageFactory.GetNewNotePage(_availableTags, _selectedTags, note));

            DialogUtils.HideLoading("LoadNote");
            await DialogUtils.HideLoadingAsync("LoadNote");
        }

        /// <summary>
        /// Drops the cache and empties the list before opening a blank editor (null note). When
        /// this page appears again, OnAppearing's LoadNotes rebuilds everything from the service.
        /// </summary>
        private async Task AddNotes()
        {
            _myMemoryNotes = null;
            _notesService.ResetNotesPerTag();
            Notes.Clear();
            OnPropertyChanged(nameof(Notes));

            DialogUtils.ShowLoading("AddNotes");

            await Navigation.PushAsync(PageFactory.GetNewNotePage(_availableTags, _selectedTags, null));

            DialogUtils.HideLoading("AddNotes");
            await DialogUtils.HideLoadingAsync("AddNotes");

            // Leaves multi-select mode, so selections made before adding a note do not survive the
            // return.
            DisableMultiSelection();
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            IsPinDisabled = Settings.DisablePIN;
            // For example, Email empty and SafeWord null give true; if either one is set, the
            // result is false.
            IsMissingRestorePinOptions = string.IsNullOrWhiteSpace(Settings.Email) && string.IsNullOrWhiteSpace(Settings.SafeWord);
            EnableImagesPreview = Settings.PreviewImages;
            IsUsingDefaultPin = Settings.Password.Equals(MyController.DefaultPin);
            NumColumns = IsLandscape ? Settings.NumColumnsLandscape : Settings.NumColumnsPortrait;
            IncreaseFontSizeForNotes = Settings.IncreaseFontSizeForNotes;
            ShowOnlyTitles = Settings.ShowOnlyTitles;
            // Counted directly through SqlHelper, so it ignores the current filters and the shown
            // mode.
            TotalNumberOfNotes = SqlHelper.GetCount<Note>();

            try
            {
                // UpdateMenuVoices is a one-shot flag: it is cleared before the message is sent.
                // Any failure is reported to App Center Crashes and does not stop the rest of
                // OnAppearing.
                if (MyController.UpdateMenuVoices)
                {
                    MyController.UpdateMenuVoices = false;

                    MessagingCenter.Send(Application.Current.MainPage, "IsTemporaryUnlocked");
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            // This is the second half of AskToDisablePin. The flag is cleared first so the outcome
            // is handled once. IsActionAuthorized is also reset after use, so one authorization
            // cannot unlock the notes again later.
            if (triedToUnlockPrivateNotes)
            {
                triedToUnlockPrivateNotes = false;
                if (MyController.IsActionAuthorized)
                {
                    MyController.IsActionAuthorized = false;
                    MyController.IsTemporaryUnlocked = true;
                    IsTemporaryUnlocked = MyController.IsTemporaryUnlocked;

                    MessagingCenter.Send(Application.Current.MainPage, "IsTemporaryUnlocked");
                    // The cache is dropped so the LoadNotes queued below rebuilds it, now
                    // including the private notes.
                    _myMemoryNotes = null;
                }
                else
                {
                    MyController.IsTemporaryUnlocked = false;
                    IsTemporaryUnlocked = MyController.IsTemporaryUnlocked;
                    UserDialogs.Instance.Toast(AppResources.The_operation_has_not_been_authorized_);
                }
            }

            // The subscription is made on each appearance and removed in OnDisappearing, so only
            // one is active while the page is shown. A notification pops up only when
            // MyController.TmpNotification is set and App.DelayNotification is false. Closing the
            // popup clears TmpNotification, so it is not shown twice.
            MessagingCenter.Subscribe<App>(this, "NewNotification", _ =>
            {
                if (MyController.TmpNotification != null && !App.DelayNotification)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var popupNotification = new MyPopupPage(new NotificationView(new NotificationViewModel(MyController.TmpNotification)));

                        popupNotification.Disappearing += (s, e) =>
                        {
                            MyController.TmpNotification = null;
                        };
                        PopupNavigation.Instance.PushAsync(popupNotification);
                    });
                }
            });

            // CanShowAds is set before the load below, because LoadNotes reads it when deciding
            // whether to insert Android ad placeholders. Classic ads are limited to iOS.
            CanShowAds = Logic.ShouldShowAdmob();
            CanShowClassicAds = CanShowAds && Device.RuntimePlatform == Device.iOS;

            // Posted to the main thread, the steps run in this order: load the notes, show either
            // a pending notification or the rate-us popup (never both), wait 250 ms, then run the
            // purchase and backup checks. An exception is reported to App Center Crashes, and the
            // finally block hides the "OnAppearing" loading dialog in every case.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    DialogUtils.ShowLoading("OnAppearing");
                    await LoadNotes(SearchedText);
                    DialogUtils.HideLoading("OnAppearing");
                    await DialogUtils.HideLoadingAsync("OnAppearing");

                    if (MyController.TmpNotification != null && !App.DelayNotification)
                    {
                        var vm = new NotificationViewModel(MyController.TmpNotification);
                        var popupNotification = new MyPopupPage(new NotificationView(vm));

                        popupNotification.Disappearing += (s, e) =>
                        {
                            MyController.TmpNotification = null;
                        };

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await PopupNavigation.Instance.PushAsync(popupNotification);
                        });
                    }
                    else if (Logic.CanShowRateUs())
                    {
                        var popup = new MyPopupPage(new AskToVote());
                        Device.BeginInvokeOnMainThread(async () => await PopupNavigation.Instance.PushAsync(popup));

                        // The time is recorded as soon as the popup is queued, not when the user
                        // answers it.
                        Settings.LastTimeRateShowed = DateTime.Now;
                    }

                    await Task.Delay(250);
                    await CheckInAppItemsAndBackups();
                    await DialogUtils.HideLoadingAsync("OnAppearing");
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    return;
                }
                finally
                {
                    DialogUtils.HideLoading("OnAppearing");
                }
            });
        }

        /// <summary>
        /// Runs three checks in order. First, it restores a pending purchase and turns on
        /// AutoBackup if the no-ads product is owned. Second, it acknowledges a stored purchase
        /// token, clearing the token only on success so a failed acknowledgement is tried again
        /// next time. Third, it makes an automatic backup when all conditions hold. The
        /// "CheckInAppItemsAndBackups" loading dialog is hidden before and after the checks.
        /// </summary>
        private async Task CheckInAppItemsAndBackups()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                DialogUtils.HideLoading("CheckInAppItemsAndBackups");
            });

            if (Settings.PendingPurchase != null)
            {
                await _inAppService.RestoreInApp(MyController.ProVersionItem, true);
                if (Settings.HasBoughtNoAdsInAppProduct)
                {
                    Settings.AutoBackup = true;
                }
            }

            if (Settings.PurchaseToken != null)
            {
                if (await _inAppService.AcknowledgePurchaseAsync(Settings.PurchaseToken))
                    Settings.PurchaseToken = null;
            }

            // An automatic backup needs AutoBackup on, the no-ads product owned and at least one
            // row in the Note table.
            if (Settings.AutoBackup && Settings.HasBoughtNoAdsInAppProduct && SqlHelper._sqlConnection.Table<Note>().Count() > 0)
            {
                var autoBackup = SqlHelper.GetTable<Backup>().FirstOrDefault(x => x.Name == BackupHelper.AutoBackupFileName);

                // Days are counted by calendar date, not elapsed time. With DaysPerBackup of 3, a
                // backup dated two days ago gives 2 and is skipped, while three days gives 3 and
                // runs. An existing backup record must have UpdatedAt set, because .Value throws
                // InvalidOperationException on null; OnAppearing's catch reports that exception.
                if (autoBackup == null || (DateTime.Today - autoBackup.UpdatedAt.Value.Date).TotalDays >= Settings.DaysPerBackup)
                {
                    UserDialogs.Instance.Toast(AppResources.Automatically_backing_up_your_notes___);
                    await BackupHelper.CreateAutoBackup(true, true, true);
                }
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                DialogUtils.HideLoading("CheckInAppItemsAndBackups");
            });
            await DialogUtils.HideLoadingAsync("CheckInAppItemsAndBackups");
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();

            // This removes the subscription made in OnAppearing, so a notification that arrives
            // while the page is hidden does not open a popup from here.
            MessagingCenter.Unsubscribe<App>(this, "NewNotification");
        }

        public async Task ShowWhatsNew()
        {
            var popup = new MyPopupPage(new ReleaseNotesView(new ReleaseNotesViewModel()));
            // The second argument asks the popup navigation to animate the release notes popup in.
            await PopupNavigation.Instance.PushAsync(popup, true);
        }

        /// <summary>
        /// Re-syncs the unlock flag from MyController and rebuilds the cache before filtering with
        /// the current search text.
        /// </summary>
        public async Task ResetNotes()
        {
            IsTemporaryUnlocked = MyController.IsTemporaryUnlocked;
            _myMemoryNotes = null;
            await LoadNotes(SearchedText);
        }

        /// <summary>
        /// Set by AskToDisablePin when the user agrees to unlock, and cleared by OnAppearing once
        /// the sign-in result has been read.
        /// </summary>
        public bool triedToUnlockPrivateNotes = false;

        /// <summary>
        /// Starts true. The field initializer does not go through the IsShowingNotes setter, so no
        /// reload starts during construction.
        /// </summary>
        private bool _isShowingNotes = true;
        private string _searchedText;
        private bool _isTemporaryUnlocked;
        private bool _isRefreshing;
        private bool _enableImagesPreview;
        private bool _canShowClassicAds;
        private Note _selectedNote;
        private ObservableRangeCollection<Note> _notes;
        private bool _isMultiItemEnabled;
        private int _numSelectedNotes;
        private int _totalNumberOfNotes;
        private Xamarin.Forms.Command _addNotesCommand;
        private Xamarin.Forms.Command _openNoteCommand;
        private Xamarin.Forms.Command _deleteNoteCommand;
        private Xamarin.Forms.Command _archiveNoteCommand;
        private Xamarin.Forms.Command _changePreferenceNoteCommand;
        private Xamarin.Forms.Command _changePinCommand;
        private Xamarin.Forms.Command _openReorderNotesCommand;
        private Xamarin.Forms.Command _imageTappedCommand;
        private Xamarin.Forms.Command _updateSelectedStatusCommand;
        private Xamarin.Forms.Command _updateMultiItemStatusCommand;
        private Xamarin.Forms.Command _disableMultiSelectionCommand;
        private Xamarin.Forms.Command _tapOnDeleteCommand;
        private Xamarin.Forms.Command _tapToLockUnlockCommand;
        private Xamarin.Forms.Command _openSettingsCommand;
        private Xamarin.Forms.Command _searchNotesCommand;
        private Xamarin.Forms.Command _refreshCommand;
        private int _numColumns;
        private bool _isLandscape;
        private bool _hasItems;
        private bool _isUsingDefaultPin;
        private bool _hasTagFiltersEnabled;
        private string _tagFilters;
        private bool _increaseFontSizeForNotes;
        private bool _showOnlyTitles;
        private bool _isPinDisabled;
        /// <summary>
        /// The notes cache that LoadNotes filters. Null means the next LoadNotes rebuilds it from
        /// the service. Delete and archive remove notes from it directly.
        /// </summary>
        private List<Note> _myMemoryNotes;
        /// <summary>
        /// Shared with the note editor pages and watched through their CollectionChanged events
        /// from the constructor onwards.
        /// </summary>
        private readonly ObservableRangeCollection<Tags> _availableTags, _selectedTags;
        private readonly IInAppPurchaseService _inAppService;
        private readonly INotesService _notesService;
        private bool _isMissingRestorePinOptions;
    }
}

/*
 * Runs the editing page for a single note. It either creates a new note or loads an existing one
 * through the note service. It exposes the note's to-do and done items, images and audio clips as
 * observable collections, and turns taps into commands that write changes through SqlHelper. The
 * constructor takes a copy of the loaded note into _origNote and builds the commands; OnAppearing
 * attaches the audio, collection and message handlers, and OnDisappearing detaches them, stops any
 * recording and, when the auto-save setting is on, saves note fields that differ from the copy and
 * flushes edited items. Background and text colour changes both go through SetBackgroundColor and
 * SetTextColor, which keep InverseColor, the bar colour and FrameColor in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using SafeNotes.Models;
using Xamarin.Essentials;
using SafeNotes.Helpers;
using SafeNotes.ClassManagers;
using SafeNotes.Resources;
using Xamarin.CommunityToolkit.ObjectModel;
using Acr.UserDialogs;
using System.IO;
using SafeNotes.Views;
using SafeNotes.Services;
using Microsoft.Extensions.DependencyInjection;
using SafeNotes.ViewModels.Popups;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using SafeNotes.Views.Popups;
using PCLExt.FileStorage.Files;
using PCLExt.FileStorage;
using Plugin.SimpleAudioPlayer;
using SafeNotes.Extensions;
using MarcTron.Plugin;
using System.Collections.Specialized;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace SafeNotes.ViewModels
{
    /// <summary>
    /// AllMembers = true tells the Xamarin linker to keep every member of this class, because
    /// bindings reach these properties and commands by name at run time and would fail if they were
    /// stripped.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    internal class NoteViewModel : BaseViewModel
    {
        #region Members

        /// <summary>
        /// Tag lists supplied by the caller and held by reference; they are passed on unchanged to
        /// the manage-tags page and to CreateNewNote.
        /// </summary>
        private readonly ObservableRangeCollection<Tags> _availableTags;
        private readonly ObservableRangeCollection<Tags> _selectedTags;
        /// <summary>
        /// Set to null by RemoveDataForNote after a deletion; OnAppearing checks for that and
        /// creates a fresh note, and OnDisappearing skips saving.
        /// </summary>
        private Note _note;
        /// <summary>
        /// Snapshot taken once in the constructor, after a default background colour has been
        /// filled in, so that default alone does not count as an edit. OnDisappearing compares six
        /// fields against it to decide whether the note needs saving.
        /// </summary>
        private readonly Note _origNote;
        private bool _isExpanded;
        private bool _isItemListExpanded;
        /// <summary>
        /// Recomputed through CheckIsAddVisibiliy whenever one of its inputs changes, rather than
        /// being bound to them directly.
        /// </summary>
        private bool _isAddToDoVisibile;
        /// <summary>
        /// The to-do item whose text is being edited, or null when none is; SetEditMode,
        /// AddNewNoteItem and the keyboard-dismissed handler commit its pending text before
        /// replacing it.
        /// </summary>
        private NoteItem _currentItem;
        /// <summary>
        /// Both services are resolved from App.ServiceProvider in the constructor and are used for
        /// the whole life of the view model.
        /// </summary>
        private readonly INoteService _noteService;
        private readonly IAudioService _audioService;

        #endregion Members

        #region Properties

        /// <summary>
        /// Like the other properties here, the setter raises PropertyChanged only when the new
        /// value differs, so repeated assignments of the same item do not refresh bindings.
        /// </summary>
        public NoteItem CurrentItem
        {
            get => _currentItem;
            set
            {
                if (Equals(_currentItem, value))
                    return;

                _currentItem = value;
                OnPropertyChanged("CurrentItem");
            }
        }

        public Note Note
        {
            get => _note; set
            {
                if (Equals(_note, value))
                    return;

                _note = value;
                OnPropertyChanged("Note");
            }
        }

        /// <summary>
        /// Read once when the view model is built, so a change to the setting shows up only on the
        /// next note page.
        /// </summary>
        public bool IncreaseFontSizeForNotes { get; } = Settings.IncreaseFontSizeForNotes;

        private bool _isMultiItemEnabled;
        public bool IsMultiItemEnabled
        {
            get => _isMultiItemEnabled;
            set
            {
                if (_isMultiItemEnabled == value)
                    return;
                _isMultiItemEnabled = value;
                OnPropertyChanged("IsMultiItemEnabled");
            }
        }

        private NoteAudio _currentAudio;
        public NoteAudio CurrentAudio
        {
            get => _currentAudio;
            set
            {
                if (Equals(_currentAudio, value))
                    return;

                _currentAudio = value;
                OnPropertyChanged("CurrentAudio");
            }
        }

        private bool _showReminderIcons;
        public bool ShowReminderIcons
        {
            get => _showReminderIcons;
            set
            {
                if (_showReminderIcons == value)
                    return;

                _showReminderIcons = value;
                OnPropertyChanged("ShowReminderIcons");
            }
        }

        private bool _isCurrentAudioSelected;
        public bool IsCurrentAudioSelected
        {
            get => _isCurrentAudioSelected;
            set
            {
                if (_isCurrentAudioSelected == value)
                    return;

                _isCurrentAudioSelected = value;
                OnPropertyChanged("IsCurrentAudioSelected");
            }
        }

        private double _sliderCurrentValue;
        public double SliderCurrentValue
        {
            get => _sliderCurrentValue;
            set
            {
                if (_sliderCurrentValue == value)
                    return;

                _sliderCurrentValue = value;
                OnPropertyChanged("SliderCurrentValue");
            }
        }

        /// <summary>
        /// Starts at 1 and is later set to 0 by SelectAudio and to the clip length in seconds by
        /// Current_StateChanged once playback starts.
        /// </summary>
        private double _sliderMaximumValue = 1;
        public double SliderMaximumValue
        {
            get => _sliderMaximumValue;
            set
            {
                if (_sliderMaximumValue == value)
                    return;

                _sliderMaximumValue = value;
                OnPropertyChanged("SliderMaximumValue");
            }
        }

        private bool _isColorSelectionVisible;
        public bool IsColorSelectionVisible
        {
            get => _isColorSelectionVisible;
            set
            {
                if (_isColorSelectionVisible == value)
                    return;

                _isColorSelectionVisible = value;
                OnPropertyChanged("IsColorSelectionVisible");
            }
        }

        private bool _isAudioSectionVisible;
        public bool IsAudioSectionVisible
        {
            get => _isAudioSectionVisible;
            set
            {
                if (_isAudioSectionVisible == value)
                    return;

                _isAudioSectionVisible = value;
                OnPropertyChanged("IsAudioSectionVisible");
            }
        }

        private bool _isRecording;
        /// <summary>
        /// OnIsRecordingChanged runs before PropertyChanged is raised, so commands whose CanExecute
        /// reads IsRecording are already re-queried when bindings see the new value.
        /// </summary>
        public bool IsRecording
        {
            get => _isRecording;
            set
            {
                if (_isRecording == value)
                    return;

                _isRecording = value;
                OnIsRecordingChanged();
                OnPropertyChanged("IsRecording");
            }
        }

        private string _recorderStatus;
        public string RecorderStatus
        {
            get => _recorderStatus;
            set
            {
                if (string.Equals(_recorderStatus, value, StringComparison.Ordinal))
                    return;

                _recorderStatus = value;
                OnPropertyChanged("RecorderStatus");
            }
        }

        private Color _lastSelectedColor;
        public Color LastSelectedColor
        {
            get => _lastSelectedColor;
            set
            {
                if (_lastSelectedColor == value)
                    return;

                _lastSelectedColor = value;
                OnPropertyChanged("LastSelectedColor");
            }
        }

        private Color _inverseColor;
        /// <summary>
        /// Raises InversePlaceHolderColor as well, because that property is computed from this one
        /// and has no setter of its own to announce changes.
        /// </summary>
        public Color InverseColor
        {
            get => _inverseColor;
            set
            {
                if (_inverseColor == value)
                    return;

                _inverseColor = value;
                OnPropertyChanged("InversePlaceHolderColor");
                OnPropertyChanged("InverseColor");
            }
        }

        /// <summary>
        /// Keeps the RGB of InverseColor and multiplies its alpha by 0.5, so an opaque colour with
        /// alpha 1 gives a placeholder with alpha 0.5.
        /// </summary>
        public Color InversePlaceHolderColor => InverseColor.MultiplyAlpha(0.5);

        private bool _hasMediaFiles;

        public bool HasMediaFiles
        {
            get => _hasMediaFiles;
            set
            {
                if (_hasMediaFiles == value)
                    return;
                _hasMediaFiles = value;
                OnPropertyChanged("HasMediaFiles");
            }
        }

        /// <summary>
        /// Written through to Settings, so the next note page starts with the same expander state;
        /// the constructor reads it back from there.
        /// </summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value)
                    return;

                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
                Settings.IsExpanded = value;
            }
        }

        /// <summary>
        /// Persisted in Settings in the same way as IsExpanded, here for the item list expander.
        /// </summary>
        public bool IsItemListExpanded
        {
            get => _isItemListExpanded;
            set
            {
                if (_isItemListExpanded == value)
                    return;

                _isItemListExpanded = value;
                OnPropertyChanged("IsItemListExpanded");
                Settings.IsItemListExpanded = value;
            }
        }

        /// <summary>
        /// Tab index: 0 is the to-do list and any other value is treated as the done list, for
        /// example by the paste branch of ShowMore, which marks new items completed when this is
        /// not 0.
        /// </summary>
        private int _selectedSegment;
        public int SelectedSegment
        {
            get => _selectedSegment;
            set
            {
                if (_selectedSegment == value)
                    return;

                _selectedSegment = value;
                OnPropertyChanged("SelectedSegment");
            }
        }

        private bool _hasCompletedItemList;
        public bool HasCompletedItemList
        {
            get => _hasCompletedItemList;
            set
            {
                if (_hasCompletedItemList == value)
                    return;
                _hasCompletedItemList = value;
                OnPropertyChanged("HasCompletedItemList");
            }
        }

        private string _currentTime;
        public string CurrentTime
        {
            get => _currentTime;
            set
            {
                if (string.Equals(_currentTime, value, StringComparison.Ordinal))
                    return;

                _currentTime = value;
                OnPropertyChanged("CurrentTime");
            }
        }

        private string _totalTime;
        public string TotalTime
        {
            get => _totalTime;
            set
            {
                if (string.Equals(_totalTime, value, StringComparison.Ordinal))
                    return;

                _totalTime = value;
                OnPropertyChanged("TotalTime");
            }
        }

        private int _cth;
        public int Cth
        {
            get => _cth;
            set
            {
                if (_cth == value)
                    return;

                _cth = value;
                OnPropertyChanged("Cth");
            }
        }

        private Notification _noteNotification;
        public Notification NoteNotification
        {
            get => _noteNotification;
            set
            {
                if (Equals(_noteNotification, value))
                    return;

                _noteNotification = value;
                OnPropertyChanged("NoteNotification");
            }
        }

        private bool _isNotificationExpired;
        public bool IsNotificationExpired
        {
            get => _isNotificationExpired;
            set
            {
                if (_isNotificationExpired == value)
                    return;

                _isNotificationExpired = value;
                OnPropertyChanged("IsNotificationExpired");
            }
        }

        /// <summary>
        /// The page animation is started only on the transition to visible; hiding the add row just
        /// raises the change.
        /// </summary>
        public bool IsAddToDoVisibile
        {
            get => _isAddToDoVisibile;
            set
            {
                if (_isAddToDoVisibile == value)
                    return;

                _isAddToDoVisibile = value;

                if (value)
                {
                    (Page as INotePage)?.StartAnimation();
                }
                OnPropertyChanged("IsAddToDoVisibile");
            }
        }

        private string _toDoText;
        public string ToDoText
        {
            get => _toDoText;
            set
            {
                if (string.Equals(_toDoText, value, StringComparison.Ordinal))
                    return;

                _toDoText = value;
                OnPropertyChanged("ToDoText");
            }
        }

        private string _doneText;
        public string DoneText
        {
            get => _doneText;
            set
            {
                if (string.Equals(_doneText, value, StringComparison.Ordinal))
                    return;

                _doneText = value;
                OnPropertyChanged("DoneText");
            }
        }

        /// <summary>
        /// Holds -1 until the page reports a measured height through SetEditorHeight.
        /// </summary>
        private double _editorHeight = -1;
        public double EditorHeight
        {
            get => _editorHeight;
            set
            {
                if (_editorHeight == value)
                    return;

                _editorHeight = value;
                OnPropertyChanged("EditorHeight");
            }
        }

        private ObservableRangeCollection<Models.MyColor> _availableBackgroundColors;
        public ObservableRangeCollection<Models.MyColor> AvailableBackgroundColors
        {
            get => _availableBackgroundColors;
            set
            {
                if (Equals(_availableBackgroundColors, value))
                    return;

                _availableBackgroundColors = value;
                OnPropertyChanged("AvailableBackgroundColors");
            }
        }

        private ObservableRangeCollection<Models.MyColor> _availableTextColors;
        public ObservableRangeCollection<Models.MyColor> AvailableTextColors
        {
            get => _availableTextColors;
            set
            {
                if (Equals(_availableTextColors, value))
                    return;

                _availableTextColors = value;
                OnPropertyChanged("AvailableTextColors");
            }
        }

        private Models.MyColor _selectedBackgroundColor;
        public Models.MyColor SelectedBackgroundColor
        {
            get => _selectedBackgroundColor;
            set
            {
                if (Equals(_selectedBackgroundColor, value))
                    return;

                _selectedBackgroundColor = value;
                OnPropertyChanged("SelectedBackgroundColor");
            }
        }

        private Models.MyColor _selectedTextColor;
        public Models.MyColor SelectedTextColor
        {
            get => _selectedTextColor;
            set
            {
                if (Equals(_selectedTextColor, value))
                    return;

                _selectedTextColor = value;
                OnPropertyChanged("SelectedTextColor");
            }
        }

        private Color _frameColor;
        public Color FrameColor
        {
            get => _frameColor;
            set
            {
                if (_frameColor == value)
                    return;

                _frameColor = value;
                OnPropertyChanged("FrameColor");
            }
        }

        /// <summary>
        /// The setter is private, so only TapOnSpeech changes it: true while the note text is being
        /// read aloud.
        /// </summary>
        private bool _isSpeaking;
        public bool IsSpeaking
        {
            get => _isSpeaking;
            private set
            {
                if (_isSpeaking == value)
                    return;

                _isSpeaking = value;
                OnPropertyChanged("IsSpeaking");
            }
        }

        #endregion Properties

        #region Commands

        /// <summary>
        /// Each command property is assigned once in the constructor; the setters exist for binding
        /// notifications and skip equal values.
        /// </summary>
        private Command _tapOnManageTagsCommand;
        public Command TapOnManageTagsCommand
        {
            get => _tapOnManageTagsCommand;
            set
            {
                if (Equals(_tapOnManageTagsCommand, value))
                    return;

                _tapOnManageTagsCommand = value;
                OnPropertyChanged("TapOnManageTagsCommand");
            }
        }

        private Command _tapOnPreferredCommand;
        public Command TapOnPreferredCommand
        {
            get => _tapOnPreferredCommand;
            set
            {
                if (Equals(_tapOnPreferredCommand, value))
                    return;

                _tapOnPreferredCommand = value;
                OnPropertyChanged("TapOnPreferredCommand");
            }
        }

        private Command _tapOnConvertToCheckCommand;
        public Command TapOnConvertToCheckCommand
        {
            get => _tapOnConvertToCheckCommand;
            set
            {
                if (Equals(_tapOnConvertToCheckCommand, value))
                    return;

                _tapOnConvertToCheckCommand = value;
                OnPropertyChanged("TapOnConvertToCheckCommand");
            }
        }

        private Command _tapOnAudioCommand;
        public Command TapOnAudioCommand
        {
            get => _tapOnAudioCommand;
            set
            {
                if (Equals(_tapOnAudioCommand, value))
                    return;

                _tapOnAudioCommand = value;
                OnPropertyChanged("TapOnAudioCommand");
            }
        }

        private Command _tapOnCameraCommand;
        public Command TapOnCameraCommand
        {
            get => _tapOnCameraCommand;
            set
            {
                if (Equals(_tapOnCameraCommand, value))
                    return;

                _tapOnCameraCommand = value;
                OnPropertyChanged("TapOnCameraCommand");
            }
        }

        private Command _tapOnShareCommand;
        public Command TapOnShareCommand
        {
            get => _tapOnShareCommand;
            set
            {
                if (Equals(_tapOnShareCommand, value))
                    return;

                _tapOnShareCommand = value;
                OnPropertyChanged("TapOnShareCommand");
            }
        }

        private Command _deleteNoteCommand;
        public Command DeleteNoteCommand
        {
            get => _deleteNoteCommand;
            set
            {
                if (Equals(_deleteNoteCommand, value))
                    return;

                _deleteNoteCommand = value;
                OnPropertyChanged("DeleteNoteCommand");
            }
        }

        private Command _tapOnChangeColorCommand;
        public Command TapOnChangeColorCommand
        {
            get => _tapOnChangeColorCommand;
            set
            {
                if (Equals(_tapOnChangeColorCommand, value))
                    return;

                _tapOnChangeColorCommand = value;
                OnPropertyChanged("TapOnChangeColorCommand");
            }
        }

        private Command _pickColorCommand;
        public Command PickColorCommand
        {
            get => _pickColorCommand;
            set
            {
                if (Equals(_pickColorCommand, value))
                    return;

                _pickColorCommand = value;
                OnPropertyChanged("PickColorCommand");
            }
        }

        private Command _autoColorCommand;
        public Command AutoColorCommand
        {
            get => _autoColorCommand;
            set
            {
                if (Equals(_autoColorCommand, value))
                    return;

                _autoColorCommand = value;
                OnPropertyChanged("AutoColorCommand");
            }
        }

        private Command _selectBackgroundColorCommand;
        public Command SelectBackgroundColorCommand
        {
            get => _selectBackgroundColorCommand;
            set
            {
                if (Equals(_selectBackgroundColorCommand, value))
                    return;

                _selectBackgroundColorCommand = value;
                OnPropertyChanged("SelectBackgroundColorCommand");
            }
        }

        private Command _selectTextColorCommand;
        public Command SelectTextColorCommand
        {
            get => _selectTextColorCommand;
            set
            {
                if (Equals(_selectTextColorCommand, value))
                    return;

                _selectTextColorCommand = value;
                OnPropertyChanged("SelectTextColorCommand");
            }
        }

        private Command _setEditModeCommand;
        public Command SetEditModeCommand
        {
            get => _setEditModeCommand;
            set
            {
                if (Equals(_setEditModeCommand, value))
                    return;

                _setEditModeCommand = value;
                OnPropertyChanged("SetEditModeCommand");
            }
        }

        private Command _updateNoteItemCommand;
        public Command UpdateNoteItemCommand
        {
            get => _updateNoteItemCommand;
            set
            {
                if (Equals(_updateNoteItemCommand, value))
                    return;

                _updateNoteItemCommand = value;
                OnPropertyChanged("UpdateNoteItemCommand");
            }
        }

        private Command _updateCompleteStatusCommand;
        public Command UpdateCompleteStatusCommand
        {
            get => _updateCompleteStatusCommand;
            set
            {
                if (Equals(_updateCompleteStatusCommand, value))
                    return;

                _updateCompleteStatusCommand = value;
                OnPropertyChanged("UpdateCompleteStatusCommand");
            }
        }

        private Command _updateSelectedStatusCommand;
        public Command UpdateSelectedStatusCommand
        {
            get => _updateSelectedStatusCommand;
            set
            {
                if (Equals(_updateSelectedStatusCommand, value))
                    return;

                _updateSelectedStatusCommand = value;
                OnPropertyChanged("UpdateSelectedStatusCommand");
            }
        }

        private Command _addNewNoteItemCommand;
        public Command AddNewNoteItemCommand
        {
            get => _addNewNoteItemCommand;
            set
            {
                if (Equals(_addNewNoteItemCommand, value))
                    return;

                _addNewNoteItemCommand = value;
                OnPropertyChanged("AddNewNoteItemCommand");
            }
        }

        private Command _deleteNoteItemCommand;
        public Command DeleteNoteItemCommand
        {
            get => _deleteNoteItemCommand;
            set
            {
                if (Equals(_deleteNoteItemCommand, value))
                    return;

                _deleteNoteItemCommand = value;
                OnPropertyChanged("DeleteNoteItemCommand");
            }
        }

        private Command _deleteImageCommand;
        public Command DeleteImageCommand
        {
            get => _deleteImageCommand;
            set
            {
                if (Equals(_deleteImageCommand, value))
                    return;

                _deleteImageCommand = value;
                OnPropertyChanged("DeleteImageCommand");
            }
        }

        private Command _shareImageCommand;
        public Command ShareImageCommand
        {
            get => _shareImageCommand;
            set
            {
                if (Equals(_shareImageCommand, value))
                    return;

                _shareImageCommand = value;
                OnPropertyChanged("ShareImageCommand");
            }
        }

        private Command _imageTappedCommand;
        public Command ImageTappedCommand
        {
            get => _imageTappedCommand;
            set
            {
                if (Equals(_imageTappedCommand, value))
                    return;

                _imageTappedCommand = value;
                OnPropertyChanged("ImageTappedCommand");
            }
        }

        private Command _deleteAudioCommand;
        public Command DeleteAudioCommand
        {
            get => _deleteAudioCommand;
            set
            {
                if (Equals(_deleteAudioCommand, value))
                    return;

                _deleteAudioCommand = value;
                OnPropertyChanged("DeleteAudioCommand");
            }
        }

        private Command _recordActionCommand;
        public Command RecordActionCommand
        {
            get => _recordActionCommand;
            set
            {
                if (Equals(_recordActionCommand, value))
                    return;

                _recordActionCommand = value;
                OnPropertyChanged("RecordActionCommand");
            }
        }

        private Command _tapOnSpeechCommand;
        public Command TapOnSpeechCommand
        {
            get => _tapOnSpeechCommand;
            set
            {
                if (Equals(_tapOnSpeechCommand, value))
                    return;

                _tapOnSpeechCommand = value;
                OnPropertyChanged("TapOnSpeechCommand");
            }
        }

        private Command _moreCommand;
        public Command MoreCommand
        {
            get => _moreCommand;
            set
            {
                if (Equals(_moreCommand, value))
                    return;

                _moreCommand = value;
                OnPropertyChanged("MoreCommand");
            }
        }

        private Command _audioPlayerTappedCommand;
        public Command AudioPlayerTappedCommand
        {
            get => _audioPlayerTappedCommand;
            set
            {
                if (Equals(_audioPlayerTappedCommand, value))
                    return;

                _audioPlayerTappedCommand = value;
                OnPropertyChanged("AudioPlayerTappedCommand");
            }
        }

        private Command _selectAudioCommand;
        public Command SelectAudioCommand
        {
            get => _selectAudioCommand;
            set
            {
                if (Equals(_selectAudioCommand, value))
                    return;

                _selectAudioCommand = value;
                OnPropertyChanged("SelectAudioCommand");
            }
        }

        private Command _sliderDragCompletedCommand;
        public Command SliderDragCompletedCommand
        {
            get => _sliderDragCompletedCommand;
            set
            {
                if (Equals(_sliderDragCompletedCommand, value))
                    return;

                _sliderDragCompletedCommand = value;
                OnPropertyChanged("SliderDragCompletedCommand");
            }
        }

        private Command _openNoteReminderCommand;
        public Command OpenNoteReminderCommand
        {
            get => _openNoteReminderCommand;
            set
            {
                if (Equals(_openNoteReminderCommand, value))
                    return;

                _openNoteReminderCommand = value;
                OnPropertyChanged("OpenNoteReminderCommand");
            }
        }

        private Command _openNoteItemReminderCommand;
        public Command OpenNoteItemReminderCommand
        {
            get => _openNoteItemReminderCommand;
            set
            {
                if (Equals(_openNoteItemReminderCommand, value))
                    return;

                _openNoteItemReminderCommand = value;
                OnPropertyChanged("OpenNoteItemReminderCommand");
            }
        }

        private Command _changeSelectedSegmentCommand;
        public Command ChangeSelectedSegmentCommand
        {
            get => _changeSelectedSegmentCommand;
            set
            {
                if (Equals(_changeSelectedSegmentCommand, value))
                    return;

                _changeSelectedSegmentCommand = value;
                OnPropertyChanged("ChangeSelectedSegmentCommand");
            }
        }

        private Command _enableMultiSelectCommand;
        public Command EnableMultiSelectCommand
        {
            get => _enableMultiSelectCommand;
            set
            {
                if (Equals(_enableMultiSelectCommand, value))
                    return;

                _enableMultiSelectCommand = value;
                OnPropertyChanged("EnableMultiSelectCommand");
            }
        }

        private Command _disableMultiSelectionCommand;
        public Command DisableMultiSelectionCommand
        {
            get => _disableMultiSelectionCommand;
            set
            {
                if (Equals(_disableMultiSelectionCommand, value))
                    return;

                _disableMultiSelectionCommand = value;
                OnPropertyChanged("DisableMultiSelectionCommand");
            }
        }

        private Command _tapOnDeleteCommand;
        public Command TapOnDeleteCommand
        {
            get => _tapOnDeleteCommand;
            set
            {
                if (Equals(_tapOnDeleteCommand, value))
                    return;

                _tapOnDeleteCommand = value;
                OnPropertyChanged("TapOnDeleteCommand");
            }
        }

        private Command _tapOnCopyCommand;
        public Command TapOnCopyCommand
        {
            get => _tapOnCopyCommand;
            set
            {
                if (Equals(_tapOnCopyCommand, value))
                    return;

                _tapOnCopyCommand = value;
                OnPropertyChanged("TapOnCopyCommand");
            }
        }

        private Command _tapOnLockUnlockCommand;
        public Command TapOnLockUnlockCommand
        {
            get => _tapOnLockUnlockCommand;
            set
            {
                if (Equals(_tapOnLockUnlockCommand, value))
                    return;

                _tapOnLockUnlockCommand = value;
                OnPropertyChanged("TapOnLockUnlockCommand");
            }
        }

        private Command _removeSelectedTagCommand;
        public Command RemoveSelectedTagCommand
        {
            get => _removeSelectedTagCommand;
            set
            {
                if (Equals(_removeSelectedTagCommand, value))
                    return;

                _removeSelectedTagCommand = value;
                OnPropertyChanged("RemoveSelectedTagCommand");
            }
        }

        #endregion Commands

        #region Collections

        /// <summary>
        /// Rebuilt from the database on each OnAppearing, so tag changes made on the manage-tags
        /// page show up when the user comes back.
        /// </summary>
        private ObservableRangeCollection<Tags> _selectedLabels;
        public ObservableRangeCollection<Tags> SelectedLabels
        {
            get => _selectedLabels;
            set
            {
                if (Equals(_selectedLabels, value))
                    return;

                _selectedLabels = value;
                OnPropertyChanged("SelectedLabels");
            }
        }

        /// <summary>
        /// Uncompleted items. SortItems replaces this instance, so the CollectionChanged handler
        /// that reorders items has to be moved to the new list.
        /// </summary>
        private ObservableRangeCollection<NoteItem> _noteItems;
        public ObservableRangeCollection<NoteItem> NoteItems
        {
            get => _noteItems;
            set
            {
                if (Equals(_noteItems, value))
                    return;

                _noteItems = value;
                OnPropertyChanged("NoteItems");
            }
        }

        /// <summary>
        /// Starts empty so that HasMediaFiles checks work for a new note, where LoadNoteData is not
        /// called and these lists are not replaced.
        /// </summary>
        private ObservableRangeCollection<NoteImage> _noteImages = new ObservableRangeCollection<NoteImage>();
        public ObservableRangeCollection<NoteImage> NoteImages
        {
            get => _noteImages;
            set
            {
                if (Equals(_noteImages, value))
                    return;

                _noteImages = value;
                OnPropertyChanged("NoteImages");
            }
        }

        private ObservableRangeCollection<NoteAudio> _noteAudios = new ObservableRangeCollection<NoteAudio>();
        public ObservableRangeCollection<NoteAudio> NoteAudios
        {
            get => _noteAudios;
            set
            {
                if (Equals(_noteAudios, value))
                    return;

                _noteAudios = value;
                OnPropertyChanged("NoteAudios");
            }
        }

        /// <summary>
        /// Completed items, shown on the done tab; UpdateCompleteStatus moves items between this
        /// list and NoteItems.
        /// </summary>
        private ObservableRangeCollection<NoteItem> _noteItemsCompleted;
        public ObservableRangeCollection<NoteItem> NoteItemsCompleted
        {
            get => _noteItemsCompleted;
            set
            {
                if (Equals(_noteItemsCompleted, value))
                    return;

                _noteItemsCompleted = value;
                OnPropertyChanged("NoteItemsCompleted");
            }
        }

        #endregion Collections

        #region Methods

        /// <summary>
        /// Builds the page state from the note passed in, or from a new note when none is given. It
        /// fills the item and media collections, sets up colours, creates the commands and restores
        /// expander and tab state. The order matters: Note must be assigned and its background
        /// colour filled in before _origNote is copied and before the colour properties and
        /// palettes read it.
        /// </summary>
        public NoteViewModel(
            ObservableRangeCollection<Tags> availableTags,
            ObservableRangeCollection<Tags> selectedTags,
            Note note = null)
        {
            _noteService = App.ServiceProvider.GetService<INoteService>();
            _audioService = App.ServiceProvider.GetService<IAudioService>();

            _availableTags = availableTags;
            _selectedTags = selectedTags;

            string defaultColor;

            // A new note comes with empty item lists from CreateNewNote; an existing one also
            // loads its images and audio and looks up its reminder, which a brand-new note cannot
            // have.
            if (note == null)
            {
                (note, NoteItems, NoteItemsCompleted) = _noteService.CreateNewNote(_selectedTags);
            }
            else
            {
                (NoteItems, NoteItemsCompleted, NoteImages, NoteAudios) = _noteService.LoadNoteData(note);

                // The media section counts as non-empty if there is at least one image or one
                // audio clip; the same expression is recomputed after each media change further
                // down.
                HasMediaFiles = NoteImages.Any() || NoteAudios.Any();
                HasCompletedItemList = NoteItemsCompleted.Any();

                (Page as INotePage)?.ResizeExpander();
                (Page as INotePage)?.ResizeCompleteItemsExpander();

                // Takes the first notification whose NoteId matches this note; if none matches,
                // NoteNotification stays null and the note is not marked expired.
                NoteNotification = DataManager.Notification.GetAll().FirstOrDefault(x => x.NoteId == note.Id);

                // A reminder counts as expired when its time is earlier than the local time now;
                // for example, one set for an hour ago is expired and one set for tomorrow is not.
                IsNotificationExpired = NoteNotification != null && NoteNotification.NotificationTime.Value < DateTime.Now;
            }

            // Hex form of the OffWhite app resource; it serves as the fallback background and as
            // the value that selects the fixed frame colour below.
            defaultColor = GetResourceToHexStringColor("OffWhite");
            Note = note;

            // Fallback order for a note with no background: the user's preferred note colour from
            // Settings, then OffWhite.
            if (string.IsNullOrEmpty(Note.BackgroundColor))
                Note.BackgroundColor = Settings.PreferredNoteColor ?? defaultColor;

            // Taken after the default background has been filled in, so OnDisappearing does not
            // save a note whose only difference would be that default.
            _origNote = _noteService.CopyNote(Note);

            // With no stored text colour, the text uses a contrast colour worked out from the
            // background; otherwise the stored hex text colour is used as is.
            InverseColor = string.IsNullOrEmpty(note.TextColor) ? Helpers.Logic.GetContrast(Color.FromHex(Note.BackgroundColor), true) : Color.FromHex(Note.TextColor);

            // The frame follows the note's background, except for the OffWhite default, where it
            // uses a fixed hex colour instead.
            FrameColor = Note.BackgroundColor != defaultColor ? Color.FromHex(Note.BackgroundColor) : Color.FromHex("#45B3AE");

            // Most actions go through RunSafe and are disabled while IsBusy; the audio, speech and
            // reminder ones are disabled while IsRecording instead, and the camera needs both to
            // be false.
            TapOnManageTagsCommand = new Command(async () => await RunSafe(TapOnManageTags), () => !IsBusy);
            TapOnCameraCommand = new Command(async () => await RunSafe(TapOnCamera), () => !IsRecording && !IsBusy);
            TapOnShareCommand = new Command(async () => await RunSafe(TapOnShare), () => !IsBusy);
            DeleteNoteCommand = new Command(async () => await RunSafe(DeleteNote), () => !IsBusy);
            DeleteImageCommand = new Command(async p => await RunSafe(DeleteImage(p)), _ => !IsBusy);
            ImageTappedCommand = new Command(async p => await RunSafe(ImageTapped(p)), _ => !IsBusy);
            DeleteAudioCommand = new Command(async p => await RunSafe(DeleteAudio(p)), _ => !IsBusy);
            AudioPlayerTappedCommand = new Command(AudioPlayerTapped, () => !IsRecording);
            RecordActionCommand = new Command(async () => await RunSafe(RecordAction), () => !IsBusy);
            MoreCommand = new Command(async p => await RunSafe(ShowMore(p)), _ => !IsBusy);
            // Not through RunSafe: the page stays usable while it speaks, and a second tap stops the speech.
            TapOnSpeechCommand = new Command(async () => await TapOnSpeech(), () => !IsRecording);
            SelectAudioCommand = new Command(SelectAudio, _ => !IsRecording);
            OpenNoteReminderCommand = new Command(async () => await RunSafe(OpenNoteReminderPopup), () => !IsRecording);
            OpenNoteItemReminderCommand = new Command(async p => await RunSafe(OpenNoteItemReminder(p)), _ => !IsRecording);
            // These two call their methods directly rather than through RunSafe, but are still
            // disabled while IsBusy.
            DeleteNoteItemCommand = new Command(async p => await DeleteNoteItem(p), _ => !IsBusy);
            ShareImageCommand = new Command(async p => await ShareImage(p), _ => !IsBusy);
            TapOnConvertToCheckCommand = new Command(TapOnConvertToCheck, () => !IsRecording);
            TapOnDeleteCommand = new Command(async () => await RunSafe(TapOnDelete), () => !IsBusy);
            TapOnCopyCommand = new Command(async () => await RunSafe(TapOnCopy), () => !IsBusy);
            PickColorCommand = new Command(async p => await RunSafe(PickColor(p)), p => !IsBusy);
            // Commands built without a predicate are enabled at all times and are not part of
            // ResetProperties.
            AutoColorCommand = new Command(AutoColor);
            TapOnPreferredCommand = new Command(TapOnPreferred);
            TapOnAudioCommand = new Command(TapOnAudio);
            TapOnChangeColorCommand = new Command(TapOnChangeColor);
            SelectBackgroundColorCommand = new Command(SelectBackgroundColor);
            SelectTextColorCommand = new Command(SelectTextColor);
            SetEditModeCommand = new Command(SetEditMode);
            UpdateNoteItemCommand = new Command(UpdateNoteItem);
            UpdateCompleteStatusCommand = new Command(UpdateCompleteStatus);
            UpdateSelectedStatusCommand = new Command(UpdateSelectedStatus);
            AddNewNoteItemCommand = new Command(AddNewNoteItem);
            SliderDragCompletedCommand = new Command(SliderDragCompleted, () => !IsRecording);
            ChangeSelectedSegmentCommand = new Command(ChangeSelectedSegment);
            EnableMultiSelectCommand = new Command(EnableMultiSelect);
            DisableMultiSelectionCommand = new Command(DisableMultiSelection);
            TapOnLockUnlockCommand = new Command(TapOnLockUnlock);
            RemoveSelectedTagCommand = new Command(RemoveSelectedTag);

            // The palettes are requested with a flag for text (true) or background (false) and the
            // note's current colour for each.
            AvailableBackgroundColors = new ObservableRangeCollection<Models.MyColor>(_noteService.GetAvailableColors(false, note.BackgroundColor));
            AvailableTextColors = new ObservableRangeCollection<Models.MyColor>(_noteService.GetAvailableColors(true, note.TextColor));

            ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.FromHex(Note.BackgroundColor);

            // Start point for the colour animation in SetBackgroundColor, which animates from this
            // value to the newly chosen colour.
            LastSelectedColor = Color.FromHex(Note.BackgroundColor);

            RecorderStatus = AppResources.NoteViewModel_NoteViewModel_RecorderStopped;

            // Restores the expander states saved by earlier note pages; the setters write the same
            // values back to Settings.
            IsExpanded = Settings.IsExpanded;
            IsItemListExpanded = Settings.IsItemListExpanded;
            // Reminder icons are shown only when the setting is on and multi-selection is off;
            // this expression is repeated wherever IsMultiItemEnabled changes.
            ShowReminderIcons = Settings.ShowReminderIcons && !IsMultiItemEnabled;

            IsAddToDoVisibile = CheckIsAddVisibiliy();

            // Sets the tab labels with their item counts for the lists just loaded.
            UpdateTexts();
        }

        /// <summary>
        /// The add row shows only for a checklist note, on the to-do tab, outside multi-selection
        /// and while no item is being edited. For example, switching to the done tab
        /// (SelectedSegment 1) hides it even for a checklist note.
        /// </summary>
        private bool CheckIsAddVisibiliy() => !Note.IsSingleText && SelectedSegment == 0 && !IsMultiItemEnabled && CurrentItem == null;

        /// <summary>
        /// Removes a tag from this note. It scans every NoteTags row for the one linking this note
        /// to the tag, deletes that row and takes the tag out of SelectedLabels. When no link row
        /// exists, or the argument is not a Tags, nothing changes.
        /// </summary>
        private void RemoveSelectedTag(object obj)
        {
            if (obj is Tags tag)
            {
                NoteTags noteTag = null;
                foreach (var dataTag in DataManager.NoteTags.GetAll())
                {
                    if (dataTag.NoteId == Note.Id && dataTag.TagId == tag.Id)
                    {
                        noteTag = dataTag;
                        break;
                    }
                }
                if (noteTag != null)
                {
                    SqlHelper.Delete(noteTag);
                    SelectedLabels.Remove(tag);
                }
            }
        }

        /// <summary>
        /// Looks up a Color in the application resource dictionary by key and returns its hex
        /// string, so it can be compared with the hex strings stored on notes.
        /// </summary>
        private string GetResourceToHexStringColor(string res) => ((Color)Application.Current.Resources[res]).ToHex();

        /// <summary>
        /// Flips the note's private flag, saves it and sets MyController.ShouldResetNotes, then
        /// tells the user which visibility now applies.
        /// </summary>
        private void TapOnLockUnlock()
        {
            if (Note != null)
            {
                Note.IsPrivate = !Note.IsPrivate;
                SqlHelper.Save(Note);
                MyController.ShouldResetNotes = true;
                if (Note.IsPrivate)
                    UserDialogs.Instance.Alert(AppResources.ThisNoteIsNowPrivate___);
                else
                    UserDialogs.Instance.Alert(AppResources.This_note_is_now_normally_visible_in_the_main_page_of_the_app);
            }
        }

        /// <summary>
        /// Turns multi-selection off and clears the selection flags in both lists, so the next time
        /// it is turned on the selection starts empty.
        /// </summary>
        private void DisableMultiSelection()
        {
            IsMultiItemEnabled = false;
            ShowReminderIcons = Settings.ShowReminderIcons && !IsMultiItemEnabled;
            IsAddToDoVisibile = CheckIsAddVisibiliy();
            Utils.HapticPerform(HapticFeedbackType.LongPress);
            ItemManager.ResetSelection(NoteItems);
            ItemManager.ResetSelection(NoteItemsCompleted);
        }

        /// <summary>
        /// Toggles multi-selection. IsMultiItemEnabled is changed first because the reminder-icon
        /// and add-row values below read it. Selections are cleared either way, and when the mode
        /// turns on, the long-pressed item passed in becomes the first selected one. ShowMore
        /// passes null, so in that case nothing is preselected.
        /// </summary>
        private void EnableMultiSelect(object obj)
        {
            IsMultiItemEnabled = !IsMultiItemEnabled;
            ShowReminderIcons = Settings.ShowReminderIcons && !IsMultiItemEnabled;
            IsAddToDoVisibile = CheckIsAddVisibiliy();
            Utils.HapticPerform(HapticFeedbackType.LongPress);
            ItemManager.ResetSelection(NoteItems);
            ItemManager.ResetSelection(NoteItemsCompleted);
            if (IsMultiItemEnabled)
            {
                if (obj is NoteItem item)
                    item.IsSelected = true;
            }
        }

        private async Task TapOnDelete()
        {
            // After deletion the tab counts are refreshed and multi-selection ends, bringing back
            // the add row and the reminder icons.
            await _noteService.DeleteSelectedNotes(NoteItems, NoteItemsCompleted);
            UpdateTexts();
            IsMultiItemEnabled = false;
            ShowReminderIcons = Settings.ShowReminderIcons && !IsMultiItemEnabled;
            IsAddToDoVisibile = CheckIsAddVisibiliy();
        }

        /// <summary>
        /// Passes both lists to the service, which copies their selected items; multi-selection
        /// stays on afterwards.
        /// </summary>
        private async Task TapOnCopy()
        {
            await _noteService.CopySelectedNoteItems(NoteItems, NoteItemsCompleted);
        }

        private void UpdateTexts()
        {
            ToDoText = $"{AppResources.ToDo} ({NoteItems.Count})";
            DoneText = $"{AppResources.Done} ({NoteItemsCompleted.Count})";
        }

        /// <summary>
        /// The tab index arrives as a string command parameter and is parsed with int.Parse;
        /// parameters of any other type are ignored.
        /// </summary>
        private void ChangeSelectedSegment(object obj)
        {
            if (obj is string param)
            {
                SelectedSegment = int.Parse(param);
                IsAddToDoVisibile = CheckIsAddVisibiliy();
            }
        }

        /// <summary>
        /// Hook from the base class; besides its own reset it refreshes the CanExecute state of the
        /// commands listed in ResetProperties.
        /// </summary>
        public override void OnResetProperty()
        {
            base.OnResetProperty();
            ResetProperties();
        }

        /// <summary>
        /// Called from the IsRecording setter so commands that depend on recording are enabled or
        /// disabled at once.
        /// </summary>
        public void OnIsRecordingChanged()
        {
            ResetProperties();
        }

        /// <summary>
        /// Each command here has a CanExecute predicate that reads IsBusy or IsRecording;
        /// ChangeCanExecute makes bound controls ask again after either flag changes.
        /// </summary>
        private void ResetProperties()
        {
            TapOnCameraCommand.ChangeCanExecute();
            TapOnManageTagsCommand.ChangeCanExecute();
            TapOnShareCommand.ChangeCanExecute();
            DeleteNoteCommand.ChangeCanExecute();
            DeleteImageCommand.ChangeCanExecute();
            ImageTappedCommand.ChangeCanExecute();
            DeleteAudioCommand.ChangeCanExecute();
            AudioPlayerTappedCommand.ChangeCanExecute();
            RecordActionCommand.ChangeCanExecute();
            MoreCommand.ChangeCanExecute();
            TapOnSpeechCommand.ChangeCanExecute();
            SelectAudioCommand.ChangeCanExecute();
            OpenNoteReminderCommand.ChangeCanExecute();
            OpenNoteItemReminderCommand.ChangeCanExecute();
            SliderDragCompletedCommand.ChangeCanExecute();
            DeleteNoteItemCommand.ChangeCanExecute();
            TapOnConvertToCheckCommand.ChangeCanExecute();
            TapOnDeleteCommand.ChangeCanExecute();
            TapOnCopyCommand.ChangeCanExecute();
        }

        /// <summary>
        /// IsSpeaking is true for the span of the awaited playback, so the page can show a speaking
        /// state while the text is read aloud.
        /// </summary>
        private async Task TapOnSpeech()
        {
            IsSpeaking = true;
            await _audioService.PlayNoteText(Note);
            IsSpeaking = false;
        }

        /// <summary>
        /// Shows the extra-options sheet and runs the chosen action. The list depends on the note:
        /// for a checklist note, with text on the clipboard and no PDF file, Android shows
        /// multi-select, paste, share, import, export, the two sort options and delete. The choice
        /// is matched back by comparing the returned label with each option label.
        /// </summary>
        private async Task ShowMore(object param)
        {
            // The parameter must be the tapped View, because the iOS share sheet for the PDF is
            // anchored to its on-screen bounds; any other value ends the method.
            if (!(param is View element)) return;

            var share = AppResources.ShareNote;
            var import = AppResources.Import_text_from_TXT_file;
            var export = AppResources.Export_to_PDF;
            var viewPDF = AppResources.View_PDF;
            var sharePDF = AppResources.Share_PDF;
            var delete = AppResources.Delete;
            var sortAsc = AppResources.SortAsc;
            var sortDesc = AppResources.SortDesc;
            var paste = AppResources.PasteFromClipboard;
            var multiSelection = AppResources.MultiSelection;

            var list = new List<string>();

            if (!Note.IsSingleText)
                list.Add(multiSelection);

            if (Clipboard.HasText)
                list.Add(paste);

            list.AddRange(new[] { share, import, export });

            if (!Note.IsSingleText)
            {
                list.Add(sortAsc);
                list.Add(sortDesc);
            }

            // The PDF entries appear only when a PDF path is stored and that file still exists on
            // disk.
            if (!string.IsNullOrEmpty(Note.PdfLocation) && File.Exists(Note.PdfLocation))
            {
                list.Add(viewPDF);
                list.Add(sharePDF);
            }

            // On iOS, delete is passed as the destructive button of the sheet below instead of
            // being added to this list.
            if (Device.RuntimePlatform != Device.iOS)
                list.Add(delete);

            string action;

            if (Device.RuntimePlatform == Device.Android)
                action = await UserDialogs.Instance.ActionSheetAsync(AppResources.Additional_options, "", AppResources.Cancel, cancelToken: App.CancellationSource.Token, buttons: list.ToArray()); // cannot use "Cancel" on iOS, it shows an ASSERT error! not on Android
            else
                action = await UserDialogs.Instance.ActionSheetAsync(AppResources.Additional_options, AppResources.Cancel, delete, cancelToken: App.CancellationSource.Token, buttons: list.ToArray()); // cannot use "Cancel" on iOS, it shows an ASSERT error! not on Android

            // An empty string and the Cancel label both mean dismissal, because on Android the
            // sheet uses an empty cancel text and Cancel as its destructive button.
            if (action.Equals(AppResources.Cancel) || action.Equals("")) return;

            if (action.Equals(share))
            {
                await TapOnShare();
            }
            else if (action.Equals(multiSelection))
            {
                EnableMultiSelect(null);
            }
            else if (action.Equals(paste))
            {
                if (Note.IsSingleText)
                {
                    // In text mode the clipboard text is appended on a new line, or becomes the
                    // whole text when the note is empty.
                    Note.Text = string.IsNullOrEmpty(Note.Text) ?
                                await Clipboard.GetTextAsync() :
                                Note.Text + Environment.NewLine + await Clipboard.GetTextAsync();
                }
                else
                {
                    // In checklist mode each line of the clipboard becomes its own item, empty
                    // lines included.
                    var texts = (await Clipboard.GetTextAsync()).Split(Environment.NewLine);

                    // New items continue after the highest Order in the list of the current tab,
                    // or start at 1 when it is empty; for example, existing orders 1, 2 and 5 give
                    // pasted lines the orders 6, 7 and so on.
                    var count = SelectedSegment == 0
                        ? NoteItems.Any() ? NoteItems.Max(x => x.Order) + 1 : 1
                        : NoteItemsCompleted.Any() ? NoteItemsCompleted.Max(x => x.Order) + 1 : 1;

                    foreach (var t in texts)
                    {
                        var newItem = new NoteItem
                        {
                            NoteId = Note.Id,
                            Text = t,
                            Order = count++,
                            IsCompleted = SelectedSegment != 0
                        };

                        // Each item is saved before it is added to the list, so the row exists
                        // when the to-do list's CollectionChanged handler reorders items.
                        SqlHelper.Save(newItem);

                        if (SelectedSegment == 0)
                            NoteItems.Add(newItem);
                        else
                            NoteItemsCompleted.Add(newItem);
                    }

                    UpdateTexts();
                }
            }
            else if (action.Equals(import))
            {
                await ImportText();
            }
            else if (action.Equals(export))
            {
                // The generator popup receives the note and its item and image lists to build the
                // PDF from.
                var context = new PDFGeneratorViewModel(Note, NoteItems, NoteItemsCompleted, NoteImages);
                var popupPage = new MyPopupPage(new PDFGeneratorView(context));

                // When the popup closes after a successful generation, the note is saved, so
                // changes the generator made to it persist, and the viewer page is opened.
                popupPage.Disappearing += async (s, e) =>
                {
                    if (context.PdfGenerated)
                    {
                        SqlHelper.Save(Note);
                        await PushAsync(PageFactory.GetPDFViewerPage(Note));
                    }
                };
                await PopupNavigation.Instance.PushAsync(popupPage);
            }
            else if (action.Equals(viewPDF))
            {
                await PushAsync(PageFactory.GetPDFViewerPage(Note));
            }
            else if (action.Equals(sharePDF))
            {
                try
                {
                    // Shares the stored PDF file with the PDF MIME type.
                    var shareRequest = new ShareFileRequest("Share PDF", new ShareFile(Note.PdfLocation, "application/pdf"));                    
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // On iOS the share sheet gets a source rectangle, taken from the tapped
                        // view's absolute bounds, to anchor to.
                        var bounds = element.GetAbsoluteBounds();
                        shareRequest.PresentationSourceBounds = bounds.ToSystemRectangle();
                    }
                    await Xamarin.Essentials.Share.RequestAsync(shareRequest);
                }
                catch (Exception)
                {
                    // Any failure to share the file is reported with a simple alert.
                    UserDialogs.Instance.Alert("Cannot share this document");
                }
                IsBusy = false;
            }
            else if (action.Equals(delete))
            {
                await DeleteNote();
            }
            else if (action.Equals(sortAsc))
            {
                SortItems(true);
            }
            else if (action.Equals(sortDesc))
            {
                SortItems(false);
            }
            else
            {
                // Reached only when the returned label matches none of the options.
                UserDialogs.Instance.Toast(AppResources.Cannot_execute_the_action_right_now_);
            }
        }

        private void SortItems(bool isAscending)
        {
            // The service hands back reloaded lists: the drag handler moves to the new to-do list.
            NoteItems.CollectionChanged -= NoteItems_CollectionChanged;
            (NoteItems, NoteItemsCompleted) = _noteService.SortItems(NoteItems, NoteItemsCompleted, Note, SelectedSegment, isAscending);
            NoteItems.CollectionChanged += NoteItems_CollectionChanged;
        }

        /// <summary>
        /// Opens the reminder popup for one item. When it closes, the item's notification is read
        /// back from the database by item id and its expired flag is recomputed, because the popup
        /// may have created, changed or removed the reminder.
        /// </summary>
        private async Task OpenNoteItemReminder(object p)
        {
            if (p is NoteItem item)
            {
                var popupPage = new MyPopupPage(new ReminderView(new ReminderViewModel(item.NoteItemNotification, Note, item)));
                popupPage.Disappearing += (s, e) =>
                {
                    item.NoteItemNotification = DataManager.Notification.GetAll().FirstOrDefault(x => x.NoteItemId == item.Id);
                    item.IsNotificationExpired = item.NoteItemNotification != null && item.NoteItemNotification.NotificationTime.Value < DateTime.Now;
                };
                await PopupNavigation.Instance.PushAsync(popupPage);
            }
        }

        /// <summary>
        /// Opens the same reminder popup for the note itself, then reloads NoteNotification and
        /// IsNotificationExpired by note id when the popup closes.
        /// </summary>
        private async Task OpenNoteReminderPopup()
        {
            var popupPage = new MyPopupPage(new ReminderView(new ReminderViewModel(NoteNotification, Note)));
            popupPage.Disappearing += (s, e) =>
            {
                NoteNotification = DataManager.Notification.GetAll().FirstOrDefault(x => x.NoteId == Note.Id);
                IsNotificationExpired = NoteNotification != null && NoteNotification.NotificationTime.Value < DateTime.Now;
            };
            await PopupNavigation.Instance.PushAsync(popupPage);
        }

        private async Task ImportText()
        {
            // The service adds the imported lines to NoteItems; the tab counts are then refreshed.
            await _noteService.ImportText(NoteItems, Note);
            UpdateTexts();
        }

        private async Task TapOnShare()
        {
            await _noteService.ShareNote(Note, NoteItems, NoteItemsCompleted);
        }

        /// <summary>
        /// Opens an image in a popup bound to this view model. If the popup reports a save, the
        /// image is read again from the database by id and put back at the same index, so the list
        /// shows the stored version. The local variable is reassigned, so a later close of the same
        /// popup works with the reloaded copy.
        /// </summary>
        private async Task ImageTapped(object obj)
        {
            if (obj is NoteImage image)
            {
                var content = new ImagePopup(image) { BindingContext = this };
                var popupPage = new MyPopupPage(content);
                popupPage.Disappearing += (sender, e) =>
                {
                    if (content.ImageSaved)
                    {
                        var idx = NoteImages.IndexOf(image);
                        NoteImages.Remove(image);
                        image = SqlHelper.GetById<NoteImage>(image.Id);
                        NoteImages.Insert(idx, image);
                    }
                };
                await PopupNavigation.Instance.PushAsync(popupPage);
            }
        }

        /// <summary>
        /// Lets the user take a photo or pick images. MyController.ControlledMinimization is set
        /// while the camera or gallery is open and cleared again in finally on every exit path, and
        /// the cache is cleaned there too.
        /// </summary>
        private async Task TapOnCamera()
        {
            try
            {
                var action = await UserDialogs.Instance.ActionSheetAsync(
                    AppResources.NoteViewModel_TapOnCamera_Do_you_want_to_take_a_picture_or_load_one_,
                    AppResources.Cancel,
                    null,
                    cancelToken: App.CancellationSource.Token,
                    AppResources.Take_a_Picture,
                    AppResources.Load_from_Gallery);

                if (action.Equals(AppResources.Cancel))
                    return;

                MyController.ControlledMinimization = true;

                if (action.Equals(AppResources.Take_a_Picture))
                {
                    // A single photo is saved at once, and its SaveImage call resizes the expander
                    // itself.
                    var file = await PhotoUtils.TakePhoto(PhotoUtils.GetCameraOption(PhotoUtils.GetFileName()));
                    if (file != null)
                        SaveImage(file.GetStream(), true);
                }
                else
                {
                    // The loader is hidden on the normal path here and in the catch on failure.
                    UserDialogs.Instance.ShowLoading();
                    var files = await PhotoUtils.PickPhotos(PhotoUtils.GetPickOption());
                    if (files != null)
                    {
                        // lag before disposing the loader to prevent a crash
                        await Task.Delay(500);
                        // The images are saved on the main thread because they change bound
                        // collections; the TaskCompletionSource lets this method wait for that
                        // work before hiding the loader. The expander is resized once after the
                        // loop, not for each image.
                        var tcs = new TaskCompletionSource<bool>();

                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            foreach (var file in files)
                                SaveImage(file.GetStream(), false);
                            (Page as INotePage)?.ResizeExpander();
                            tcs.SetResult(true);
                        });
                        await tcs.Task;
                    }
                    UserDialogs.Instance.HideLoading();
                }
                MyController.ControlledMinimization = false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                UserDialogs.Instance.HideLoading();
            }
            finally
            {
                MyController.ControlledMinimization = false;
                Utils.CleanCache();
            }
        }

        /// <summary>
        /// Reads the whole stream into memory, stores it as a base64 string in a new NoteImage row
        /// for this note, and disposes the stream. Batch callers pass false for resizeExpander and
        /// resize once themselves.
        /// </summary>
        private void SaveImage(Stream stream, bool resizeExpander)
        {
            var base64String = Convert.ToBase64String(stream.ReadFully());
            stream.Dispose();
            var image = new NoteImage
            {
                NoteId = Note.Id,
                DataImage = base64String
            };
            SqlHelper.Save(image);
            NoteImages.Add(image);
            HasMediaFiles = NoteImages.Any() || NoteAudios.Any();
            if (resizeExpander)
                (Page as INotePage)?.ResizeExpander();
        }

        /// <summary>
        /// After confirmation the service removes the item from whichever list holds it, and the
        /// tab counts are rebuilt.
        /// </summary>
        private async Task DeleteNoteItem(object obj)
        {
            if (obj is NoteItem currentItem)
            {
                if (await UserDialogs.Instance.ConfirmAsync(AppResources.DeleteToDoItemQuestion))
                {
                    _noteService.RemoveNoteItem(currentItem, NoteItems, NoteItemsCompleted);
                    UpdateTexts();
                }
            }
        }

        /// <summary>
        /// After confirmation the image leaves the list and the database, and the note is saved
        /// with HasImagesChanged set. The media flag and the expander size are then recomputed.
        /// </summary>
        private async Task DeleteImage(object obj)
        {
            if (obj is NoteImage currentItem)
            {
                if (await UserDialogs.Instance.ConfirmAsync(AppResources.DeleteImageQuestion))
                {
                    NoteImages.Remove(currentItem);
                    SqlHelper.Delete(currentItem);
                    Note.HasImagesChanged = true;
                    SqlHelper.Save(Note);

                    HasMediaFiles = NoteImages.Any() || NoteAudios.Any();
                    (Page as INotePage)?.ResizeExpander();
                }
            }
        }

        /// <summary>
        /// Decodes the stored base64 back into bytes and writes them to a fixed file name in the
        /// cache directory, so each share overwrites the previous shared file, then opens the
        /// system share sheet for it.
        /// </summary>
        private async Task ShareImage(object obj)
        {
            if (obj is NoteImage image)
            {
                var pureBase64EncodedString = image.DataImage;
                var decodedImage = Convert.FromBase64String(pureBase64EncodedString);
                string localPath = Path.Combine(FileSystem.CacheDirectory, "sharedImage.png");
                await File.WriteAllBytesAsync(localPath, decodedImage);
                var request = new ShareFileRequest
                {
                    Title = "Share",
                    File = new ShareFile(localPath)
                };
                await Xamarin.Essentials.Share.RequestAsync(request);
            }
        }

        /// <summary>
        /// After confirmation, playback of the clip is stopped and its file deleted; any exception
        /// in that step is ignored, so the database row and list entry are still removed. If the
        /// deleted clip was the current one, CurrentAudio is cleared so the player no longer points
        /// at it.
        /// </summary>
        private async Task DeleteAudio(object obj)
        {
            if (obj is NoteAudio currentItem)
            {
                if (await UserDialogs.Instance.ConfirmAsync(AppResources.DeleteAudioQuestion))
                {
                    try
                    {
                        if (currentItem.IsPlaying)
                            _audioService.StopAudio(currentItem);

                        IFile file = new FileFromPath(currentItem.AudioPath);
                        if (file.Exists)
                            await file.DeleteAsync();
                    }
                    catch (Exception) { }

                    NoteAudios.Remove(currentItem);
                    SqlHelper.Delete(currentItem);

                    HasMediaFiles = NoteImages.Any() || NoteAudios.Any();

                    if (CurrentAudio == currentItem)
                        CurrentAudio = null;

                    (Page as INotePage)?.ResizeExpander();
                }
            }
        }

        /// <summary>
        /// Adds a new empty to-do item. An item still in edit mode is written first if its text
        /// differs from originalText, so switching to the new item does not lose the edit. The new
        /// item becomes CurrentItem, and the list scrolls to its end and to that item.
        /// </summary>
        private void AddNewNoteItem()
        {
            if (CurrentItem != null)
            {
                if (CurrentItem.IsInEditMode)
                {
                    if (!CurrentItem.Text.Equals(CurrentItem.originalText))
                    {
                        SqlHelper.Update(CurrentItem);
                    }
                }
            }

            CurrentItem = _noteService.AddNewNoteItem(Note, NoteItems);
            HasMediaFiles = NoteImages.Any() || NoteAudios.Any();
            (Page as INotePage)?.ResizeExpander();
            (Page as INotePage)?.ScrollUnCompletedItemListToEnd(NoteItems.Count);
            (Page as INotePage)?.ScrollUnCompletedItemListToItem(CurrentItem);
            UpdateTexts();
        }

        /// <summary>
        /// Commits an edited item by comparing it with its stored copy. If nothing changed, an
        /// empty item is removed and a non-empty one just leaves edit mode. If something changed,
        /// the item is saved when it has text or its completion changed. An item changed to empty
        /// text with the same completion matches neither case and stays as it is; the
        /// keyboard-dismissed handler removes such items.
        /// </summary>
        private void UpdateNoteItem(object obj)
        {
            if (obj is NoteItem currentItem)
            {
                var oldItem = SqlHelper.GetById<NoteItem>(currentItem.Id);

                if (oldItem == null)
                    return;

                // The text comparison is exact, so a change that only alters capitalisation is
                // saved too.
                if (oldItem.Text == currentItem.Text && oldItem.IsCompleted == currentItem.IsCompleted)
                {
                    if (string.IsNullOrEmpty(currentItem.Text))
                    {
                        _noteService.RemoveNoteItem(currentItem, NoteItems, NoteItemsCompleted);
                        UpdateTexts();
                        CurrentItem = null;
                        return;
                    }
                    currentItem.IsInEditMode = false;
                    CurrentItem = null;
                    return;
                }

                if (!string.IsNullOrEmpty(currentItem.Text) || oldItem.IsCompleted != currentItem.IsCompleted)
                {
                    SqlHelper.Save(currentItem);
                    currentItem.IsInEditMode = false;
                    CurrentItem = null;
                }
            }
        }

        /// <summary>
        /// Toggles completion in memory first, then compares it with the stored copy and moves the
        /// item only if the stored state differs. For example, a stored false toggled to true is
        /// saved, removed from NoteItems and appended to NoteItemsCompleted; the removal also
        /// triggers the to-do list reorder handler.
        /// </summary>
        private void UpdateCompleteStatus(object obj)
        {
            if (obj is NoteItem currentItem)
            {
                currentItem.IsInEditMode = false;
                currentItem.IsCompleted = !currentItem.IsCompleted;
                CurrentItem = null;

                var oldItem = SqlHelper.GetById<NoteItem>(currentItem.Id);

                if (oldItem == null)
                    return;

                if (oldItem.IsCompleted == currentItem.IsCompleted)
                    return;

                SqlHelper.Save(currentItem);

                if (currentItem.IsCompleted)
                {
                    NoteItems.Remove(currentItem);
                    NoteItemsCompleted.Add(currentItem);
                }
                else
                {
                    NoteItemsCompleted.Remove(currentItem);
                    NoteItems.Add(currentItem);
                }

                UpdateTexts();
                HasCompletedItemList = NoteItemsCompleted.Any();
                (Page as INotePage)?.ResizeCompleteItemsExpander();
            }
        }

        /// <summary>
        /// Selection is only a UI state for multi-selection and is not saved.
        /// </summary>
        private void UpdateSelectedStatus(object obj)
        {
            if (obj is NoteItem currentItem)
            {
                currentItem.IsSelected = !currentItem.IsSelected;
            }
        }

        /// <summary>
        /// Switches the note between plain text and checklist. Text to checklist happens only when
        /// there is text; for an empty text note the mode still flips, with empty lists. Checklist
        /// to text joins the items into Note.Text and clears both lists. IsSingleText is flipped
        /// after the conversion, and before the add-row check that reads it.
        /// </summary>
        private void TapOnConvertToCheck()
        {
            if (Note.IsSingleText)
            {
                if (!string.IsNullOrEmpty(Note.Text))
                {
                    (List<NoteItem> newItems, List<NoteItem> newCheckedItems) = _noteService.ConvertTextToCheckboxes(Note);
                    NoteItems.ReplaceRange(newItems);
                    NoteItemsCompleted.ReplaceRange(newCheckedItems);
                    HasCompletedItemList = NoteItemsCompleted.Any();
                    Note.Text = "";
                }

            }
            else
            {
                Note.Text = _noteService.ConvertCheckBoxesToText(Note);
                NoteItems.Clear();
                NoteItemsCompleted.Clear();
                HasCompletedItemList = false;
            }

            UpdateTexts();
            Note.IsSingleText = !Note.IsSingleText;
            IsAddToDoVisibile = CheckIsAddVisibiliy();
            SqlHelper.Save(Note);
        }

        /// <summary>
        /// A tap on an item toggles its selection in multi-selection mode. Otherwise the item being
        /// edited, if any, is written and leaves edit mode, and the tapped item becomes the edited
        /// CurrentItem.
        /// </summary>
        private void SetEditMode(object obj)
        {
            if (obj is NoteItem currentItem)
            {
                if (!IsMultiItemEnabled)
                {
                    if (CurrentItem != null && CurrentItem.IsInEditMode)
                    {
                        SqlHelper.Update(CurrentItem);
                        CurrentItem.IsInEditMode = false;
                    }
                    currentItem.IsInEditMode = true;
                    CurrentItem = currentItem;
                }
                else
                {
                    UpdateSelectedStatus(obj);
                }
            }
        }

        /// <summary>
        /// Toggles the preferred flag and saves the note at once.
        /// </summary>
        private void TapOnPreferred()
        {
            Note.IsPreferred = !Note.IsPreferred;
            SqlHelper.Save(Note);
        }

        /// <summary>
        /// Keeps a single selected entry in the background palette and applies that entry's hex
        /// name as the note's background.
        /// </summary>
        private void SelectBackgroundColor(object obj)
        {
            if (obj is Models.MyColor color)
            {
                foreach (var c in AvailableBackgroundColors)
                    c.IsSelected = false;

                color.IsSelected = true;

                SetBackgroundColor(color.Name);
            }
        }

        /// <summary>
        /// Same single-selection rule as the background palette, applied to the text colours.
        /// </summary>
        private void SelectTextColor(object obj)
        {
            if (obj is Models.MyColor color)
            {
                foreach (var c in AvailableTextColors)
                    c.IsSelected = false;

                color.IsSelected = true;

                SetTextColor(color.Name);
            }
        }

        /// <summary>
        /// Applies a hex background colour. InverseColor is recomputed because the automatic text
        /// colour depends on the background. The bar and the page animate from LastSelectedColor to
        /// the new colour, so LastSelectedColor is updated only after both animations start;
        /// changing it first would animate from the new colour to itself.
        /// </summary>
        private void SetBackgroundColor(string name)
        {
            Note.BackgroundColor = name;
            InverseColor = string.IsNullOrEmpty(Note.TextColor) ? Helpers.Logic.GetContrast(Color.FromHex(Note.BackgroundColor), true) : Color.FromHex(Note.TextColor);

            ((NavigationPage)Application.Current.MainPage).ColorTo(LastSelectedColor, Color.FromHex(name), c => ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = c);

            if (Page is ContentPage page)
            {
                page.ColorTo(LastSelectedColor, Color.FromHex(name), c => Page.BackgroundColor = c);
            }

            LastSelectedColor = Color.FromHex(name);
            // The frame uses a fixed colour when the chosen background is the OffWhite resource,
            // as in the constructor.
            FrameColor = LastSelectedColor != (Color)Application.Current.Resources["OffWhite"] ? LastSelectedColor : Color.FromHex("#45B3AE");
        }

        /// <summary>
        /// An empty name clears the stored text colour, and InverseColor then falls back to the
        /// contrast colour for the current background.
        /// </summary>
        private void SetTextColor(string name)
        {
            Note.TextColor = name;

            InverseColor = string.IsNullOrEmpty(Note.TextColor) ? Helpers.Logic.GetContrast(Color.FromHex(Note.BackgroundColor), true) : Color.FromHex(Note.TextColor);
        }

        /// <summary>
        /// Uses an empty name to switch the text back to the automatic contrast colour.
        /// </summary>
        private void AutoColor()
        {
            SetTextColor("");
        }

        /// <summary>
        /// Opens the colour picker, starting from the palette entry's colour or Color.Default when
        /// the entry has no name. On save, the entry is selected, renamed to the picked hex value,
        /// stored in Settings.LatestCustomColor and applied as the background or the text colour,
        /// depending on ForText.
        /// </summary>
        private async Task PickColor(object obj)
        {
            if (obj is Models.MyColor mycolor)
            {
                var color = !string.IsNullOrEmpty(mycolor.Name) ? Color.FromHex(mycolor.Name) : Color.Default;
                var context = new ColorPickerViewModel(color);
                var popupPage = new MyPopupPage(new ColorPickerView(context));
                popupPage.Disappearing += (sender, e) =>
                {
                    if (context.IsSaved)
                    {
                        if (!mycolor.ForText)
                        {
                            foreach (var c in AvailableBackgroundColors)
                                c.IsSelected = false;

                            mycolor.IsSelected = true;
                            mycolor.Name = context.SelectedColor.ToHex();
                            Note.BackgroundColor = mycolor.Name;
                            Settings.LatestCustomColor = mycolor.Name;

                            SetBackgroundColor(mycolor.Name);
                        }
                        else
                        {
                            foreach (var c in AvailableTextColors)
                                c.IsSelected = false;

                            mycolor.IsSelected = true;
                            mycolor.Name = context.SelectedColor.ToHex();
                            Note.TextColor = mycolor.Name;
                            Settings.LatestCustomColor = mycolor.Name;

                            SetTextColor(mycolor.Name);
                        }
                    }
                };
                await PopupNavigation.Instance.PushAsync(popupPage);
            }
        }

        private void TapOnChangeColor()
        {
            IsColorSelectionVisible = !IsColorSelectionVisible;
        }

        /// <summary>
        /// The audio section cannot be toggled while a recording is running.
        /// </summary>
        private void TapOnAudio()
        {
            if (!IsRecording)
                IsAudioSectionVisible = !IsAudioSectionVisible;
        }

        /// <summary>
        /// After confirmation the note's data is removed and the page is popped. Note is then null,
        /// so the OnDisappearing that follows saves nothing.
        /// </summary>
        private async Task DeleteNote()
        {
            if (await UserDialogs.Instance.ConfirmAsync(AppResources.DeleteNoteQuestion))
            {
                await RemoveDataForNote();
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Clears Note after removal so later lifecycle calls treat the note as gone.
        /// </summary>
        private async Task RemoveDataForNote()
        {
            await Logic.RemoveNoteData(Note);
            Note = null;
        }

        /// <summary>
        /// subscribe here to the events if the page is slept and reappears again
        /// </summary>
        public override void OnAppearing()
        {
            // Runs on each appearance, so the handlers attached here are detached in
            // OnDisappearing to keep each one attached once.
            base.OnAppearing();

            // Note is null only after a deletion; a fresh note with empty lists is created so the
            // page has something to show.
            if (Note == null)
            {
                (Note, NoteItems, NoteItemsCompleted) = _noteService.CreateNewNote(_selectedTags);
                UpdateTexts();
            }

            // PlaybackEnded is attached here and removed in OnDisappearing.
            _audioService.InitEvents(Current_StateChanged, Current_PositionChanged);
            CrossSimpleAudioPlayer.Current.PlaybackEnded += Current_PlaybackEnded;

            // Paired with the removal in OnDisappearing and in SortItems; a second attachment
            // would make each change reorder the items twice.
            NoteItems.CollectionChanged += NoteItems_CollectionChanged;

            // A null result from the helper gives an empty list, so bindings never see a null
            // collection.
            var selectedTags = SqlHelper.GetTagsPerNote(Note.Id);
            SelectedLabels = new ObservableRangeCollection<Tags>(selectedTags ?? new List<Tags>());

            // WARNING this can be very slow if we have a lot of custom colors in the DB
            if (AvailableBackgroundColors != null)
                foreach (var color in AvailableBackgroundColors.OrderBy(x => x.IsCustom))
                {
                    // Custom colours come after the built-in ones in this order, so a built-in
                    // colour with the same hex is marked first and the loop stops there.
                    if (color.Name.Equals(Note.BackgroundColor))
                    {
                        color.IsSelected = true;
                        ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.FromHex(color.Name);
                        break;
                    }
                }

            SubscribeMessages();

            if (Device.RuntimePlatform == Device.iOS)
            {
                // The colour setter ignores equal values. Assigning Accent first forces the
                // text colour below to raise a change, even when it matches the previous value.
                InverseColor = Color.Accent;
                InverseColor = string.IsNullOrEmpty(Note.TextColor) ? Helpers.Logic.GetContrast(Color.FromHex(Note.BackgroundColor), true) : Color.FromHex(Note.TextColor);
            }

            // The interstitial check runs off the UI thread. It shows the ad only if the no-ads
            // product was not bought, the ads plugin is supported, an ad is loaded and Logic
            // allows it now, and it then records that it was shown.
            Task.Run(() =>
            {
                if (!Settings.HasBoughtNoAdsInAppProduct && CrossMTAdmob.IsSupported && CrossMTAdmob.Current.IsInterstitialLoaded() && Logic.ShouldShowInterstitial())
                {
                    CrossMTAdmob.Current.ShowInterstitial();
                    Logic.SetInterstitialAsShown();
                }
            });

            // A notification stored in MyController.TmpNotification is shown in a popup on the
            // main thread unless App.DelayNotification is set; the stored value is cleared when
            // the popup closes so it is not shown twice.
            if (MyController.TmpNotification != null && !App.DelayNotification)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var notificationPopup = new MyPopupPage(new NotificationView(new NotificationViewModel(MyController.TmpNotification)));
                    notificationPopup.Disappearing += (s, e) =>
                    {
                        MyController.TmpNotification = null;
                    };
                    PopupNavigation.Instance.PushAsync(notificationPopup);
                });
            }
        }

        /// <summary>
        /// Subscribes this instance to three messages; UnSubscribeMessages removes the same three
        /// from OnDisappearing.
        /// </summary>
        private void SubscribeMessages()
        {
            MessagingCenter.Subscribe<Xamarin.Forms.Page>(this, "KeyboardEvent", (Xamarin.Forms.Page sender) =>
            {
                // When the keyboard opens, the item being edited is scrolled into view so the
                // keyboard does not cover it.
                if (CurrentItem != null)
                    (Page as INotePage)?.ScrollUnCompletedItemListToItem(CurrentItem);
            });

            MessagingCenter.Subscribe<Xamarin.Forms.Page>(this, "KeyboardDismissedEvent", (Xamarin.Forms.Page sender) =>
            {
                // When the keyboard closes, the edited item leaves edit mode. It is saved if its
                // text differs from originalText, removed if its text is empty, and CurrentItem is
                // cleared either way.
                if (CurrentItem != null)
                {
                    CurrentItem.IsInEditMode = false;
                    if (!string.IsNullOrEmpty(CurrentItem.Text))
                    {
                        if (!CurrentItem.Text.Equals(CurrentItem.originalText))
                        {
                            SqlHelper.Save(CurrentItem);
                        }
                    }
                    else
                    {
                        _noteService.RemoveNoteItem(CurrentItem, NoteItems, NoteItemsCompleted);
                        UpdateTexts();
                    }

                    CurrentItem = null;
                }
            });
            
            MessagingCenter.Subscribe<App>(this, "NewNotification", (App sender) =>
            {
                // The same pending-notification popup as in OnAppearing, raised while the page is
                // already visible.
                if (MyController.TmpNotification != null && !App.DelayNotification)
                {
                    // new version app is shutting down so we cannot use DisplayAlert anymore..
                    var notificationPopup = new MyPopupPage(new NotificationView(new NotificationViewModel(MyController.TmpNotification)));
                    notificationPopup.Disappearing += (s, e) =>
                    {
                        MyController.TmpNotification = null;
                    };
                    PopupNavigation.Instance.PushAsync(notificationPopup);
                }
            });
        }

        private void UnSubscribeMessages()
        {
            MessagingCenter.Unsubscribe<Xamarin.Forms.Page>(this, "KeyboardEvent");
            MessagingCenter.Unsubscribe<Xamarin.Forms.Page>(this, "KeyboardDismissedEvent");
            MessagingCenter.Unsubscribe<App>(this, "NewNotification");
        }

        /// <summary>
        /// Any change to the to-do list, such as an add, a removal or a drag move, makes the
        /// service renumber the items' Order values.
        /// </summary>
        private void NoteItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _noteService.ReOrderItems(NoteItems);
        }

        /// <summary>
        /// For each tag removed from SelectedLabels, the link row between this note and the tag is
        /// looked up and deleted if it exists.
        /// </summary>
        private void SelectedLabels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems.Count > 0)
            {
                foreach (Tags tag in e.OldItems)
                {
                    var linkExists = false;
                    foreach (var dataTag in DataManager.NoteTags.GetAll())
                    {
                        if (dataTag.NoteId == Note.Id && dataTag.TagId == tag.Id)
                        {
                            linkExists = true;
                            break;
                        }
                    }
                    if (linkExists)
                        SqlHelper.Delete(DataManager.NoteTags.GetAll().FirstOrDefault(x => x.NoteId == Note.Id && x.TagId == tag.Id));
                }
            }
        }

        private async Task TapOnManageTags()
        {
            // Opens tag management with this note and the tag lists received at construction;
            // SelectedLabels is reloaded when this page reappears.
            await Navigation.PushAsync(PageFactory.GetManageTagsPage(false, _availableTags, _selectedTags, Note));
        }

        // this is called also when we copy/share/import the note and we go to partialtextviewpage - if we delete/update the note, this is triggered too
        public override void OnDisappearing()
        {
            // Tears down everything OnAppearing and the recorder set up, then persists the note if
            // allowed.
            base.OnDisappearing();

            UnSubscribeMessages();

            // Speech and playback stop so they do not go on after the page is gone.
            _audioService.CancelSpeech();
            _audioService.ResetAudio(CurrentAudio);

            NoteItems.CollectionChanged -= NoteItems_CollectionChanged;
            CrossSimpleAudioPlayer.Current.PlaybackEnded -= Current_PlaybackEnded;

            if (SelectedLabels != null)
                SelectedLabels.CollectionChanged -= SelectedLabels_CollectionChanged;

            // A recorder that is idle is just detached. One that is still recording is marked
            // stopped at once and stopped in the background.
            if (_audioService.Recorder != null)
            {
                if (IsRecording)
                {
                    IsRecording = false;
                    RecorderStatus = AppResources.NoteViewModel_NoteViewModel_RecorderStopped;
                    // Stopping runs in the background so the page can close without waiting. The
                    // flag is cleared first so the UI no longer shows recording. Passing false
                    // discards the unfinished file.
                    Task.Run(async () =>
                    {
                        await _audioService.Recorder.StopRecording(false); // stop the recording and delete the sound, because we are disappearing
                        _audioService.Recorder.AudioInputReceived -= Recorder_AudioInputReceived;
                        _audioService.Recorder = null;
                    });
                }
                else
                {
                    _audioService.Recorder.AudioInputReceived -= Recorder_AudioInputReceived;
                    _audioService.Recorder = null;
                }
            }

            // Nothing to save after the note was deleted.
            if (Note == null)
                return;

            if (!Settings.AutoSaveNoteOnExitingApp) // if setting for binding textditor is false
                return;

            // Only these six fields are compared with the constructor's copy; images, audio and
            // tags are written when they change and are not part of this check.
            if (Note.Title != _origNote.Title || Note.Text != _origNote.Text || Note.BackgroundColor != _origNote.BackgroundColor || Note.TextColor != _origNote.TextColor || Note.IsPreferred != _origNote.IsPreferred || Note.IsSingleText != _origNote.IsSingleText)
                SqlHelper.Save(Note);

            // The to-do items are flushed in one transaction: non-empty items still in edit mode
            // are updated and empty ones are deleted. The completed list is not touched here.
            if (NoteItems.Any())
            {
                SqlHelper._sqlConnection.BeginTransaction();

                foreach (var item in NoteItems)
                {
                    if (!string.IsNullOrEmpty(item.Text))
                    {
                        if (item.IsInEditMode)
                            SqlHelper.Update(item);
                    }
                    else
                    {
                        SqlHelper.Delete(item);
                    }
                }
                // Commits the updates and deletes made in the loop above in one step.
                SqlHelper._sqlConnection.Commit();
            }
        }

        /// <summary>
        /// Starts or stops recording, depending on IsRecording. Starting needs microphone
        /// permission, creates the recorder and its handler once, stops any clip playback and names
        /// the file after the current tick count so each recording gets a new name. IsRecording is
        /// set before StartRecording, so the commands that depend on it are already disabled.
        /// Stopping passes true, unlike the false used in OnDisappearing, and the finished file
        /// path arrives through Recorder_AudioInputReceived.
        /// </summary>
        private async Task RecordAction()
        {
            try
            {
                if (!IsRecording)
                {
                    var status = await PhotoUtils.CheckAndAskPermissions(new Permissions.Microphone());

                    if (status == PermissionStatus.Granted)
                    {
                        if (_audioService.Recorder == null)
                        {
                            _audioService.InitRecorder();
                            _audioService.Recorder.AudioInputReceived += Recorder_AudioInputReceived;
                        }
                        _audioService.ResetAudio(CurrentAudio);
                        ResetAudioPlayer();
                        _audioService.Recorder.FilePath = $"{FileSystem.AppDataDirectory}/{DateTime.Now.Ticks}.wav";
                        IsRecording = true;
                        RecorderStatus = AppResources.NoteViewModel_RecordAction_Recording;

                        try
                        {
                            await _audioService.Recorder.StartRecording();
                        }
                        catch (Exception)
                        {
                            // A failed start puts the recording state back and tells the user to
                            // try again.
                            IsRecording = false;
                            RecorderStatus = AppResources.NoteViewModel_NoteViewModel_RecorderStopped;
                            UserDialogs.Instance.Toast(AppResources.NoteViewModel_RecordAction_Cannot_record_the_audio_right_now__Try_again_);
                        }
                    }
                    else
                    {
                        UserDialogs.Instance.Toast(AppResources.You_need_to_grant_the_permission_to_use_the_microphone_to_use_this_feature);
                    }
                }
                else
                {
                    if (_audioService.Recorder.IsRecording)
                        await _audioService.Recorder.StopRecording(true);

                    IsRecording = false;
                    RecorderStatus = AppResources.NoteViewModel_NoteViewModel_RecorderStopped;
                }
            }
            catch (Exception)
            {
                // Any other failure also resets the recording state, so the page does not stay in
                // recording mode.
                IsRecording = false;
                RecorderStatus = AppResources.NoteViewModel_NoteViewModel_RecorderStopped;
                UserDialogs.Instance.Toast(AppResources.NoteViewModel_RecordAction_Cannot_record_the_audio_right_now__Try_again_);
            }
        }

        /// <summary>
        /// Clears the selected clip and its selection marks so the player section shows nothing
        /// while recording.
        /// </summary>
        private void ResetAudioPlayer()
        {
            CurrentAudio = null;
            IsCurrentAudioSelected = false;
            foreach (var item in NoteAudios)
                item.IsSelected = false;
        }

        /// <summary>
        /// Receives the recorder's result. A path becomes a new NoteAudio row for this note and is
        /// shown in the list. A null path means nothing was recorded: the user is told, and the
        /// recording state is reset.
        /// </summary>
        private void Recorder_AudioInputReceived(object sender, string audioFilePath)
        {
            if (audioFilePath != null)
            {
                var audio = new NoteAudio
                {
                    NoteId = Note.Id,
                    AudioPath = audioFilePath
                };
                SqlHelper.Save(audio);
                NoteAudios.Add(audio);
                HasMediaFiles = NoteImages.Any() || NoteAudios.Any();
                (Page as INotePage)?.ResizeExpander();
            }
            else
            {
                UserDialogs.Instance.Toast(AppResources.NoteViewModel_Recorder_AudioInputReceived_No_audio_recorded_);
                RecorderStatus = AppResources.NoteViewModel_NoteViewModel_RecorderStopped;
                IsRecording = false;
            }
        }

        /// <summary>
        /// Toggles a clip. Selecting one clears the others, makes it current and starts playback;
        /// selecting it again unselects it and resets the player. The slider and time texts are
        /// reset in both cases, and after a failure, and are filled in later by the player's state
        /// and position events.
        /// </summary>
        private void SelectAudio(object obj)
        {
            if (obj is NoteAudio audio)
            {
                try
                {
                    if (audio.IsSelected)
                    {
                        audio.IsSelected = false;
                        _audioService.ResetAudio(CurrentAudio);

                        CurrentAudio = null;
                        IsCurrentAudioSelected = false;
                    }
                    else
                    {
                        foreach (var a in NoteAudios)
                        {
                            a.IsSelected = false;
                        }
                        audio.IsSelected = true;
                        CurrentAudio = audio;
                        IsCurrentAudioSelected = true;

                        LoadAndPlayCurrentAudio();
                    }

                    (Page as INotePage)?.ResizeExpander();
                }
                catch (Exception)
                {
                    _audioService.StopAudio(audio);
                }
                SliderMaximumValue = 0;
                SliderCurrentValue = 0;
                CurrentTime = "--:--";
                TotalTime = "--:--";
            }
        }

        private void LoadAndPlayCurrentAudio()
        {
            _audioService.LoadAndPlayCurrentAudio(CurrentAudio);
        }

        private void AudioPlayerTapped()
        {
            _audioService.AudioPlayerTapped(CurrentAudio);
        }

        /// <summary>
        /// Updates only while the player reports playing, so the slider maximum and total time come
        /// from a loaded clip's duration in seconds, which is also passed to the page's slider.
        /// </summary>
        private void Current_StateChanged(object sender, EventArgs e)
        {
            if (CrossSimpleAudioPlayer.Current.IsPlaying)
            {
                SliderMaximumValue = CrossSimpleAudioPlayer.Current.Duration;
                TotalTime = ConvertSecondToString(CrossSimpleAudioPlayer.Current.Duration);
                (Page as INotePage)?.SetSliderMax(SliderMaximumValue);
            }
        }

        /// <summary>
        /// Called as playback advances; it mirrors the position in seconds into the slider and both
        /// time labels.
        /// </summary>
        private void Current_PositionChanged(object sender, EventArgs e)
        {
            SliderCurrentValue = CrossSimpleAudioPlayer.Current.CurrentPosition;
            CurrentTime = ConvertSecondToString(CrossSimpleAudioPlayer.Current.CurrentPosition);
            TotalTime = ConvertSecondToString(CrossSimpleAudioPlayer.Current.Duration);
        }

        private string ConvertSecondToString(double duration)
        {
            // Formats whole minutes and the whole seconds remaining, padded to two digits. For
            // example, 125.4 gives 125 / 60 = 2 and 125 % 60 = 5, which prints as "2:05".
            return $"{(int)duration / 60}:{(int)duration % 60:00}";
        }

        /// <summary>
        /// Seeks to the slider value in seconds only when a drag ends, so playback does not jump at
        /// each intermediate value.
        /// </summary>
        private void SliderDragCompleted()
        {
            CrossSimpleAudioPlayer.Current.Seek(SliderCurrentValue);
        }

        /// <summary>
        /// Forwards the end-of-playback event to the audio service with the current clip.
        /// </summary>
        private void Current_PlaybackEnded(object sender, EventArgs e)
        {
            _audioService.Current_MediaItemFinished(CurrentAudio, e);
        }

        #endregion Methods

        /// <summary>
        /// Lets page code pass a measured editor height into the bound EditorHeight property.
        /// </summary>
        internal void SetEditorHeight(double height)
        {
            EditorHeight = height;
        }
    }
}

/*
 * Stored note with title, text, colors, flags, order, PDF location and privacy, plus in-memory
 * state that SQLite skips through Ignore: image and audio flags, selection, ad marker, title
 * check, contrast color and child collections of labels, images and items. Each setter returns
 * early on an equal value and otherwise raises PropertyChanged, announcing derived properties
 * first: Title feeds IsTitleAvailable, and both BackgroundColor and TextColor feed InverseColor.
 * Collections are compared by reference, so adding to an existing collection raises no event on
 * the note itself.
 */
using SQLite;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms.Internals;
using static SafeNotes.Helpers.Logic;
using Xamarin.Forms;
using System;

namespace SafeNotes.Models
{
    [SQLite.Preserve(AllMembers = true)]
    public class Note : BaseModel
    {
        private string title;
        private string text;
        private bool isPreferred;
        private string backgroundColor;
        private string textColor;
        private bool isSingleText;
        private bool isArchived;
        private int order;
        private bool hasImagesChanged;
        private bool hasImages;
        private bool hasAudios;
        private bool isSelected;
        private bool isAds;
        private string pdfLocation;
        private bool isPrivate;
        private ObservableRangeCollection<Tags> selectedLabels;
        private ObservableRangeCollection<NoteImage> noteImages = new ObservableRangeCollection<NoteImage>();

        public string Title
        {
            get => title;
            set
            {
                if (string.Equals(title, value, StringComparison.Ordinal)) return;

                title = value;
                // IsTitleAvailable has no setter, so it must be announced whenever Title changes.
                OnPropertyChanged(nameof(IsTitleAvailable));
                OnPropertyChanged(nameof(Title));
            }
        }

        public string Text
        {
            get => text;
            set
            {
                if (string.Equals(text, value, StringComparison.Ordinal)) return;

                text = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        public bool IsPreferred
        {
            get => isPreferred;
            set
            {
                if (isPreferred == value) return;

                isPreferred = value;
                OnPropertyChanged(nameof(IsPreferred));
            }
        }

        public string BackgroundColor
        {
            get => backgroundColor;
            set
            {
                if (string.Equals(backgroundColor, value, StringComparison.Ordinal)) return;

                backgroundColor = value;
                // InverseColor falls back to BackgroundColor when no TextColor is set, so a
                // background change can alter it.
                OnPropertyChanged(nameof(InverseColor));
                OnPropertyChanged(nameof(BackgroundColor));
            }
        }

        public string TextColor
        {
            get => textColor;
            set
            {
                if (string.Equals(textColor, value, StringComparison.Ordinal)) return;

                textColor = value;
                // A non-empty TextColor becomes InverseColor directly.
                OnPropertyChanged(nameof(InverseColor));
                OnPropertyChanged(nameof(TextColor));
            }
        }

        public bool IsSingleText
        {
            get => isSingleText;
            set
            {
                if (isSingleText == value) return;

                isSingleText = value;
                OnPropertyChanged(nameof(IsSingleText));
            }
        }

        public bool IsArchived
        {
            get => isArchived;
            set
            {
                if (isArchived == value) return;

                isArchived = value;
                OnPropertyChanged(nameof(IsArchived));
            }
        }

        public int Order
        {
            get => order;
            set
            {
                if (order == value) return;

                order = value;
                OnPropertyChanged(nameof(Order));
            }
        }

        /// <summary>
        /// Unlike HasImages below, this flag is a mapped column and is saved with the note.
        /// </summary>
        public bool HasImagesChanged
        {
            get => hasImagesChanged;
            set
            {
                if (hasImagesChanged == value) return;

                hasImagesChanged = value;
                OnPropertyChanged(nameof(HasImagesChanged));
            }
        }

        public string PdfLocation
        {
            get => pdfLocation;
            set
            {
                if (string.Equals(pdfLocation, value, StringComparison.Ordinal)) return;

                pdfLocation = value;
                OnPropertyChanged(nameof(PdfLocation));
            }
        }

        public bool IsPrivate
        {
            get => isPrivate;
            set
            {
                if (isPrivate == value) return;

                isPrivate = value;
                OnPropertyChanged(nameof(IsPrivate));
            }
        }

        #region NoMapped SqLite

        /// <summary>
        /// Recomputed on every read; no field caches it.
        /// </summary>
        [Ignore]
        public Color InverseColor => GetInverseColor();

        /// <summary>
        /// With a null or empty TextColor the contrast of BackgroundColor is used, so a note with
        /// only a background set gets Logic.GetContrast of that color; otherwise TextColor itself
        /// is parsed. If parsing or the contrast call throws, black is returned so bindings still
        /// receive a color.
        /// </summary>
        private Color GetInverseColor()
        {
            try
            {
                return string.IsNullOrEmpty(TextColor) ? GetContrast(Color.FromHex(BackgroundColor), true) : Color.FromHex(TextColor);
            }
            catch (Exception)
            {
                return Color.Black;
            }
        }

        /// <summary>
        /// Not stored, so it is false on every note read from the database until code sets it.
        /// </summary>
        [Ignore]
        public bool HasImages
        {
            get => hasImages;
            set
            {
                if (hasImages == value) return;

                hasImages = value;
                OnPropertyChanged(nameof(HasImages));
            }
        }


        /// <summary>
        /// Like HasImages, this lives only in memory and starts false on loaded notes.
        /// </summary>
        [Ignore]
        public bool HasAudios
        {
            get => hasAudios;
            set
            {
                if (hasAudios == value) return;

                hasAudios = value;
                OnPropertyChanged(nameof(HasAudios));
            }
        }

        [Ignore]
        public bool IsTitleAvailable => !string.IsNullOrEmpty(Title);

        [Ignore]
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value) return;

                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// In-memory marker only; it is never written to the database.
        /// </summary>
        [Ignore]
        public bool IsAds
        {
            get => isAds;
            set
            {
                if (isAds == value) return;

                isAds = value;
                OnPropertyChanged(nameof(IsAds));
            }
        }

        /// <summary>
        /// Starts null, unlike NoteImages and NoteItems, so readers must check it before
        /// enumerating.
        /// </summary>
        [Ignore]
        public ObservableRangeCollection<Tags> SelectedLabels
        {
            get => selectedLabels;
            set
            {
                // Equals here compares references, so assigning a different collection holding the
                // same tags still raises the event.
                if (Equals(selectedLabels, value)) return;

                selectedLabels = value;
                OnPropertyChanged(nameof(SelectedLabels));
            }
        }

        /// <summary>
        /// Defaults to an empty collection, and the setter ignores reassignment of the same
        /// instance.
        /// </summary>
        [Ignore]
        public ObservableRangeCollection<NoteImage> NoteImages
        {
            get => noteImages;
            set
            {
                if (Equals(noteImages, value)) return;

                noteImages = value;
                OnPropertyChanged(nameof(NoteImages));
            }
        }

        /// <summary>
        /// Auto-property: replacing the collection raises no PropertyChanged, so bindings only see
        /// changes made through the collection's own notifications.
        /// </summary>
        [Ignore]
        public ObservableRangeCollection<NoteItem> NoteItems { get; set; } = new ObservableRangeCollection<NoteItem>();

        #endregion
    }
}

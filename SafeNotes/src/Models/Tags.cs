/*
 * Models a tag that has a name and a hex background colour, both stored through SQLite. The
 * [Ignore] properties hold per-screen state that is not stored. Setting IsAssociated writes to or
 * deletes from the NoteTags link table for the current NoteId, so NoteId must be assigned before
 * the flag is toggled. Otherwise the change only updates the flag.
 */
using SafeNotes.Helpers;
using SQLite;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafeNotes.Models
{
    #region Tags

    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class Tags : BaseModel
    {
        #region Properties

        /// <summary>
        /// The backing field for IsAssociated, which the getter and setter use directly.
        /// </summary>
        bool _isAssociated;
        string name;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (name == value)
                    return;

                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        string backgroundColor;
        public string BackgroundColor
        {
            get
            {
                return backgroundColor;
            }
            set
            {
                if (backgroundColor == value)
                    return;

                backgroundColor = value;
                // InverseColor is computed from BackgroundColor and has no setter, so its
                // notification must be raised here for bound views to recolour.
                OnPropertyChanged(nameof(InverseColor));
                OnPropertyChanged(nameof(BackgroundColor));
            }
        }

        /// <summary>
        /// [Ignore] keeps this computed value out of the table columns.
        /// </summary>
        [Ignore]
        public Color InverseColor
        {
            get
            {
                // A null or empty colour falls back to the app's PrimaryTextColor resource.
                // Otherwise the hex string is parsed and passed to Logic.GetContrast.
                return !string.IsNullOrEmpty(BackgroundColor) ?
                    Logic.GetContrast(Color.FromHex(BackgroundColor), true)
                  : (Color)Application.Current.Resources["PrimaryTextColor"];
            }
        }

        [Ignore]
        public bool IsAssociated
        {
            get
            {
                return _isAssociated;
            }
            set
            {
                if (_isAssociated == value)
                    return;

                _isAssociated = value;
                // The notification is raised before any database work. If that work throws, the
                // flag has already changed.
                OnPropertyChanged(nameof(IsAssociated));

                // With no note in context, there is no link row to add or remove.
                if (NoteId == null)
                {
                }
                else if (_isAssociated)
                {
                    // All link rows are loaded and filtered in memory. The check keeps a second
                    // identical NoteId and TagId pair from being saved.
                    var isLinked
                      = SqlHelper.GetAll<NoteTags>()
                                 .Any(x => x.NoteId == NoteId && x.TagId == Id);

                    if (!isLinked)
                    {
                        NoteTags noteTag = new NoteTags
                        {
                            NoteId = NoteId,
                            TagId = Id
                        };

                        SqlHelper.Save(noteTag, true);
                    }
                }
                else
                {
                    // Only the first matching link row is deleted, even if more than one exists.
                    var noteTag
                      = SqlHelper.GetAll<NoteTags>()
                                 .FirstOrDefault(x => x.NoteId == NoteId && x.TagId == Id);

                    if (noteTag != null)
                    {
                        SqlHelper.Delete(noteTag);
                    }
                }
            }
        }

        string noteId;
        /// <summary>
        /// Not stored. Changing NoteId does not reload IsAssociated, so the caller must set both
        /// for the new note.
        /// </summary>
        [Ignore]
        public string NoteId
        {
            get
            {
                return noteId;
            }
            set
            {
                if (noteId == value)
                    return;

                noteId = value;
                OnPropertyChanged(nameof(NoteId));
            }
        }

        bool isInEditMode;
        /// <summary>
        /// View state for renaming or editing tags; it is not stored.
        /// </summary>
        [Ignore]
        public bool IsInEditMode
        {
            get
            {
                return isInEditMode;
            }
            set
            {
                if (isInEditMode == value)
                    return;

                isInEditMode = value;
                OnPropertyChanged(nameof(IsInEditMode));
            }
        }

        bool isSelected;
        /// <summary>
        /// Selection state for the UI; it is never written to the database.
        /// </summary>
        [Ignore]
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                if (isSelected == value)
                    return;

                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
        #endregion
    }
    #endregion
}

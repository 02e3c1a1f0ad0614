/*
 * Stored image tied to a note by NoteId, with its image data kept as a string. LazyDataImage
 * supplies that data on first read, either from the object itself or by loading the row again from
 * the database.
 */
using System;
using SafeNotes.Helpers;
using SQLite;

namespace SafeNotes.Models
{
    [SQLite.Preserve(AllMembers = true)]
    public class NoteImage : BaseModel
    {
        private string noteId;
        private string dataImage;
        private readonly Lazy<string> _lazyDataImage;

        public NoteImage()
        {
            // The factory runs at most once per instance; later reads return the cached string
            // even if DataImage changes afterwards.
            _lazyDataImage = new Lazy<string>(() => GetDataImage(this));
        }

        public string NoteId
        {
            get => noteId;
            set
            {
                if (string.Equals(noteId, value, StringComparison.Ordinal)) return;

                noteId = value;
                OnPropertyChanged(nameof(NoteId));
            }
        }

        public string DataImage
        {
            get => dataImage;
            set
            {
                if (string.Equals(dataImage, value, StringComparison.Ordinal)) return;

                dataImage = value;
                OnPropertyChanged(nameof(DataImage));
            }
        }

        [Ignore]
        public string LazyDataImage => _lazyDataImage.Value;

        private static string GetDataImage(NoteImage noteImage)
        {
            if (!string.IsNullOrEmpty(noteImage.DataImage))
            {
                return noteImage.DataImage;
            }

            // When no data is held, the row is fetched again by Id and the result is stored into
            // DataImage, which raises its change event.
            return noteImage.DataImage = SqlHelper.GetById<NoteImage>(noteImage.Id).DataImage;
        }
    }
}

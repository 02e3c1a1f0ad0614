/*
 * Holds the metadata the app shows for one backup: its name, storage path, position, counts of
 * notes, images, tags and audio clips, a OneDrive file id and a byte size. Each setter ignores a
 * value equal to the current one and otherwise raises PropertyChanged through BaseModel, so bound
 * views refresh only on real changes. Size feeds the derived SizeText, so its setter also
 * announces SizeText.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafeNotes.Models
{
    /// <summary>
    /// Preserve with AllMembers keeps every member through the Xamarin linker, so properties
    /// reached by data binding through reflection are not stripped.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class Backup : BaseModel
    {
        private string name;
        private string path;
        private int order;
        private int numNotes;
        private int numImages;
        private int numTags;
        private int numAudio;
        private string oneDriveFileId;
        private long size;

        public string Name
        {
            get => name;
            set
            {
                // Ordinal comparison treats names that differ only in case as a change; null
                // equals null, so setting null over null raises nothing.
                if (string.Equals(name, value, StringComparison.Ordinal))
                {
                    return;
                }

                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string Path
        {
            get => path;
            set
            {
                if (string.Equals(path, value, StringComparison.Ordinal))
                {
                    return;
                }

                path = value;
                OnPropertyChanged(nameof(Path));

            }
        }

        public int Order
        {
            get => order;
            set
            {
                if (order == value)
                {
                    return;
                }

                order = value;
                OnPropertyChanged(nameof(Order));
            }
        }

        public int NumNotes
        {
            get => numNotes;
            set
            {
                if (numNotes == value)
                {
                    return;
                }

                numNotes = value;
                OnPropertyChanged(nameof(NumNotes));
            }
        }

        public int NumImages
        {
            get => numImages;
            set
            {
                if (numImages == value)
                {
                    return;
                }

                numImages = value;
                OnPropertyChanged(nameof(NumImages));
            }
        }

        public int NumTags
        {
            get => numTags;
            set
            {
                if (numTags == value)
                {
                    return;
                }

                numTags = value;
                OnPropertyChanged(nameof(NumTags));
            }
        }

        public int NumAudio
        {
            get => numAudio;
            set
            {
                if (numAudio == value)
                {
                    return;
                }

                numAudio = value;
                OnPropertyChanged(nameof(NumAudio));
            }
        }

        public string OneDriveFileId
        {
            get => oneDriveFileId;
            set
            {
                if (string.Equals(oneDriveFileId, value, StringComparison.Ordinal))
                {
                    return;
                }

                oneDriveFileId = value;
                OnPropertyChanged(nameof(OneDriveFileId));
            }
        }

        public long Size
        {
            get => size;
            set
            {
                if (size == value)
                {
                    return;
                }

                size = value;
                // SizeText has no setter of its own, so this notification is the only way bindings
                // learn that the formatted text changed.
                OnPropertyChanged(nameof(SizeText));
                OnPropertyChanged(nameof(Size));
            }
        }

        public string SizeText => GetSizeText();

        /// <summary>
        /// Sizes are bytes in base 1024: zero shows N/A, anything below 1,048,576 bytes shows
        /// kilobytes and the rest megabytes, each with up to two decimals and no trailing zeros
        /// from the 0.## format. For example 1536 gives 1.5 KB, 1,048,576 gives 1 MB and 3,670,016
        /// gives 3.5 MB; the decimal separator follows the current culture.
        /// </summary>
        private string GetSizeText()
        {
            if (Size == 0) return "N/A";

            if (Size < 1024 * 1024)
            {
                // Casting the divisor to double keeps the fraction; integer division would turn
                // 1536 bytes into 1 instead of 1.5.
                var sizeInKb = Size / (double)1024;
                return sizeInKb.ToString("0.##") + " KB";
            }
            else
            {
                var sizeInMb = Size / (double)(1024 * 1024);
                return sizeInMb.ToString("0.##") + " MB";
            }
        }

    }
}

/*
 * Base for stored models: supplies a string primary key, nullable creation and update timestamps,
 * and the PropertyChanged plumbing that derived setters call. Setting a timestamp also announces
 * its local-time view, which SQLite leaves unmapped through Ignore.
 */
using SQLite;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SafeNotes.Models
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class BaseModel : INotifyPropertyChanged
    {
        private string id;
        private DateTimeOffset? createdAt;
        private DateTimeOffset? updatedAt;

        [PrimaryKey]
        public string Id
        {
            get => id;
            set
            {
                if (string.Equals(id, value, StringComparison.Ordinal))
                {
                    return;
                }

                id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        public DateTimeOffset? CreatedAt
        {
            get => createdAt;
            set
            {
                // Values that compare equal, including both being null, return early, so writing
                // the same timestamp again raises nothing.
                if (DateTimeOffset.Equals(createdAt, value))
                {
                    return;
                }

                createdAt = value;
                // The local-time property is computed from CreatedAt, so it is announced here for
                // bindings to read it again.
                OnPropertyChanged(nameof(CreatedAtLocalTime));
                OnPropertyChanged(nameof(CreatedAt));
            }
        }

        public DateTimeOffset? UpdatedAt
        {
            get => updatedAt;
            set
            {
                if (DateTimeOffset.Equals(updatedAt, value))
                {
                    return;
                }

                updatedAt = value;
                OnPropertyChanged(nameof(UpdatedAtLocalTime));
                OnPropertyChanged(nameof(UpdatedAt));
            }
        }

        [Ignore]
        public DateTime? UpdatedAtLocalTime => UpdatedAt?.LocalDateTime;

        [Ignore]
        public DateTime? CreatedAtLocalTime => CreatedAt?.LocalDateTime;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member's name when no name is passed; the setters
        /// shown here pass nameof explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = default)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

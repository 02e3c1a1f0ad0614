// Stand-in for Xamarin.CommunityToolkit.ObjectModel.ObservableRangeCollection (not served here): range changes with one notification.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Xamarin.CommunityToolkit.ObjectModel
{
    /// <summary>
    /// Unlike the toolkit's class, this stub offers only AddRange and ReplaceRange, with no
    /// RemoveRange or Replace.
    /// </summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public ObservableRangeCollection()
        {
        }

        public ObservableRangeCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        /// <summary>
        /// Adds the items and raises one CollectionChanged: Add (with the items and their start index) or Reset.
        /// </summary>
        public void AddRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Add)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            if (notificationMode != NotifyCollectionChangedAction.Add && notificationMode != NotifyCollectionChangedAction.Reset)
            {
                throw new ArgumentException("Mode must be either Add or Reset for AddRange.", nameof(notificationMode));
            }

            CheckReentrancy();
            var startIndex = Count;
            var added = new List<T>(collection);
            if (added.Count == 0)
            {
                return;
            }

            foreach (var item in added)
            {
                Items.Add(item);
            }

            RaiseChanged(notificationMode == NotifyCollectionChangedAction.Reset
                ? new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)
                : new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added, startIndex));
        }

        /// <summary>
        /// Clears the collection, adds the items and raises one Reset.
        /// </summary>
        public void ReplaceRange(IEnumerable<T> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            CheckReentrancy();
            var items = new List<T>(collection);
            if (Items.Count == 0 && items.Count == 0)
            {
                return;
            }

            Items.Clear();
            foreach (var item in items)
            {
                Items.Add(item);
            }

            RaiseChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void RaiseChanged(NotifyCollectionChangedEventArgs args)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(args);
        }
    }
}

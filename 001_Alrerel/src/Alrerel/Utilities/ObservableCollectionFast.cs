/*
 * Batches collection changes: bulk methods write straight to the inner Items list, which raises no
 * per-item events, then Reset sends one Count, indexer and Reset notification.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Alrerel.ViewModels
{
    public class ObservableCollectionFast<T> : ObservableCollection<T>
    {

        public ObservableCollectionFast() : base() { }

        public ObservableCollectionFast(IEnumerable<T> collection) : base(collection) { }

        public ObservableCollectionFast(List<T> list) : base(list) { }


        public void AddRange(IEnumerable<T> range)
        {
            foreach (var item in range)
            {
                Items.Add(item);
            }

            // Runs even for an empty range, so listeners are still told to refresh.
            this.Reset();
        }

        public void Reset(IEnumerable<T> range)
        {
            // Null keeps the current items and raises nothing.
            if(range == null) return;
            Items.Clear();

            AddRange(range);
        }

        public void Reset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            // Reset makes listeners reread the whole list.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

    }
}

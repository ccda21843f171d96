/*
 * A generic first-in, first-out queue that raises collection-change events when items are
 * enqueued, dequeued or cleared, so bound views can follow it. Enqueue, Dequeue and Clear hide the
 * Queue<T> members with new: each calls the base method first and then OnCollectionChanged, which
 * hands off to RaiseCollectionChanged. A call made through a reference typed as Queue<T> reaches
 * the base method and raises nothing. The two constructors that take items fill the queue through
 * base.Enqueue, so they raise no events either.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel;

namespace QuabeTix
{
    public class ObservableQueue<T> : Queue<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        public ObservableQueue()
        {
        }

        public ObservableQueue(IEnumerable<T> collection)
        {
            foreach (T item in collection)
            {
                base.Enqueue(item);
            }
        }

        public ObservableQueue(List<T> list)
        {
            foreach (T item in list)
            {
                base.Enqueue(item);
            }
        }

        public virtual new void Clear()
        {
            base.Clear();
            // Reset carries no items, so listeners must re-read the whole queue.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public virtual new T Dequeue()
        {
            T item = base.Dequeue();
            // Remove is reported at index 0 because a dequeue always takes the head item; an empty
            // queue throws in base.Dequeue before any event is raised.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, 0));
            return item;
        }

        public virtual new void Enqueue(T item)
        {
            base.Enqueue(item);
            // Add is reported without an index, although the item always lands at the tail.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
        }

        public virtual event NotifyCollectionChangedEventHandler CollectionChanged;
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            RaiseCollectionChanged(e);
        }

        protected virtual event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e);
        }

        private void RaiseCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // With no handlers attached the event is null and nothing is raised.
            if (CollectionChanged != null)
            {
                CollectionChanged(this, e);
            }
        }

        private void RaisePropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// Forwards subscriptions made through INotifyPropertyChanged to the protected event, so
        /// outside code can subscribe even though the event itself is not public.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { PropertyChanged += value; }
            remove { PropertyChanged -= value; }
        }
    }
}

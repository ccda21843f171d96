/*
 * Checks that ObservableQueue acts as a first-in, first-out queue that reports each change through
 * CollectionChanged, and that both constructors keep the given items in order.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Xunit;

namespace QuabeTix.Tests
{
    public class ObservableQueueTests
    {
        [Fact]
        public void EnqueueDequeueAndClearRaiseAddRemoveAndReset()
        {
            ObservableQueue<string> queue = new ObservableQueue<string>();
            List<NotifyCollectionChangedEventArgs> events = new List<NotifyCollectionChangedEventArgs>();
            // Every event is recorded so the assertions can check both how many the four
            // operations raised and their order.
            queue.CollectionChanged += (sender, e) => events.Add(e);

            queue.Enqueue("first");
            queue.Enqueue("second");
            string head = queue.Dequeue();
            queue.Clear();

            Assert.Equal("first", head);
            Assert.Empty(queue);
            Assert.Equal(4, events.Count);
            Assert.Equal(NotifyCollectionChangedAction.Add, events[0].Action);
            Assert.Equal("first", events[0].NewItems[0]);
            Assert.Equal("second", events[1].NewItems[0]);
            // Dequeue reports a Remove of the head item, "first", at starting index 0, because the
            // oldest item leaves from the front.
            Assert.Equal(NotifyCollectionChangedAction.Remove, events[2].Action);
            Assert.Equal("first", events[2].OldItems[0]);
            Assert.Equal(0, events[2].OldStartingIndex);
            // Clear is reported as a Reset, the fourth and last event, even though "second" was
            // still queued.
            Assert.Equal(NotifyCollectionChangedAction.Reset, events[3].Action);
        }

        [Fact]
        public void ConstructorsQueueItemsInOrder()
        {
            // ToArray lists items from head to tail, so matching arrays show that each constructor
            // enqueues its input in the order given.
            ObservableQueue<int> fromList = new ObservableQueue<int>(new List<int> { 1, 2, 3 });
            ObservableQueue<int> fromEnumerable = new ObservableQueue<int>(new[] { 4, 5 });

            Assert.Equal(new[] { 1, 2, 3 }, fromList.ToArray());
            Assert.Equal(new[] { 4, 5 }, fromEnumerable.ToArray());
        }
    }
}

using System.Collections.Concurrent;

namespace Utility
{
    /// <summary>
    /// A thread-safe queue that holds at most Limit items: each Enqueue past the limit drops the
    /// oldest items.
    /// </summary>
    public class FixedSizeConcurrentQueue<T> : ConcurrentQueue<T>
    {
        private readonly object syncObject = new object();

        public int Limit { get; set; }

        public new void Enqueue(T item)
        {
            base.Enqueue(item);
            lock (syncObject)
            {
                while (Count > Limit && TryDequeue(out _))
                {
                }
            }
        }
    }

    /// <summary>
    /// The same bounded queue, with its limit given at construction.
    /// </summary>
    public class FixedSizedQueue<T> : FixedSizeConcurrentQueue<T>
    {
        public FixedSizedQueue(int limit)
        {
            Limit = limit;
        }
    }
}

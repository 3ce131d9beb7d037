namespace Common.Core.Collections
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    /// <summary>
    /// The observable queue.
    /// </summary>
    public class ObservableQueue<T> : INotifyCollectionChanged, IEnumerable<T>
    {
        #region Fields

        /// <summary>
        /// The _queue.
        /// </summary>
        private readonly Queue<T> _queue = new Queue<T>();

        /// <summary>
        /// The _lock obj.
        /// </summary>
        private object _lockObj = new object();

        #endregion

        #region Public Events

        /// <summary>
        /// The collection changed.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The enqueue.
        /// </summary>
        /// <param name="item">
        /// The item.
        /// </param>
        public void Enqueue(T item)
        {
            lock (_lockObj)
            {
                _queue.Enqueue(item);
                if (CollectionChanged != null)
                {
                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
                }
            }
        }

        /// <summary>
        /// The dequeue.
        /// </summary>
        /// <returns>
        /// The <see cref="T"/>.
        /// </returns>
        public T Dequeue()
        {
            lock (_lockObj)
            {
                // An empty queue throws here, and no event is raised.
                var item = _queue.Dequeue();
                if (CollectionChanged != null)
                {
                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
                }

                return item;
            }
        }

        /// <summary>
        /// The get enumerator.
        /// </summary>
        /// <returns>
        /// The <see cref="IEnumerator"/>.
        /// </returns>
        public IEnumerator<T> GetEnumerator()
        {
            lock (_lockObj)
            {
                // The lock covers only getting the enumerator; iterating after an Enqueue or
                // Dequeue throws.
                return _queue.GetEnumerator();
            }
        }

        #endregion

        #region Explicit Interface Methods

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            lock (_lockObj)
            {
                return GetEnumerator();
            }
        }

        #endregion
    }
}

namespace Common.Core.Collections
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;

    /// <summary>
    /// The observable linked list.
    /// </summary>
    public class ObservableLinkedList<T> : INotifyCollectionChanged, IEnumerable
    {
        #region Fields

        /// <summary>
        /// The m under lying linked list.
        /// </summary>
        private LinkedList<T> mUnderLyingLinkedList;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableLinkedList{T}"/> class.
        /// </summary>
        public ObservableLinkedList()
        {
            mUnderLyingLinkedList = new LinkedList<T>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableLinkedList{T}"/> class.
        /// </summary>
        /// <param name="collection">
        /// The collection.
        /// </param>
        public ObservableLinkedList(IEnumerable<T> collection)
        {
            mUnderLyingLinkedList = new LinkedList<T>(collection);
        }

        #endregion

        #region Events

        /// <summary>
        /// The collection changed occurence, refer INotifyCollectionChanged for more understanding
        /// </summary>
        public virtual event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the number of nodes actually contained in the System.Collections.Generic.LinkedList`1.
        /// </summary>
        public int Count
        {
            get
            {
                return mUnderLyingLinkedList.Count;
            }
        }

        /// <summary>
        ///     Gets the first node of the System.Collections.Generic.LinkedList`1.
        /// </summary>
        public LinkedListNode<T> First
        {
            get
            {
                return mUnderLyingLinkedList.First;
            }
        }

        /// <summary>
        ///     Gets the last node of the System.Collections.Generic.LinkedList`1.
        /// </summary>
        public LinkedListNode<T> Last
        {
            get
            {
                return mUnderLyingLinkedList.Last;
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
            // Only the non-generic enumerator is exposed; iterating while the list changes throws
            // from the inner list.
            return mUnderLyingLinkedList.GetEnumerator();
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Adds the after.
        /// </summary>
        /// <param name="prevNode">
        /// The prev node.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The <see cref="LinkedListNode"/>.
        /// </returns>
        public LinkedListNode<T> AddAfter(LinkedListNode<T> prevNode, T value)
        {
            // Add and Remove events carry the item but no index.
            LinkedListNode<T> newNode = mUnderLyingLinkedList.AddAfter(prevNode, value);
            this.RaiseNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, value));
            return newNode;
        }

        /// <summary>
        /// The add after.
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        /// <param name="newNode">
        /// The new node.
        /// </param>
        public void AddAfter(LinkedListNode<T> node, LinkedListNode<T> newNode)
        {
            // A node that already belongs to a list makes the inner list throw before any event is
            // raised.
            this.mUnderLyingLinkedList.AddAfter(node, newNode);
            this.RaiseNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newNode.Value));
        }

        /// <summary>
        /// The add before.
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The <see cref="LinkedListNode"/>.
        /// </returns>
        public LinkedListNode<T> AddBefore(LinkedListNode<T> node, T value)
        {
            LinkedListNode<T> newNode = this.mUnderLyingLinkedList.AddBefore(node, value);
            this.RaiseNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, value));
            return newNode;
        }

        /// <summary>
        /// The add before.
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        /// <param name="newNode">
        /// The new node.
        /// </param>
        public void AddBefore(LinkedListNode<T> node, LinkedListNode<T> newNode)
        {
            this.mUnderLyingLinkedList.AddBefore(node, newNode);
            this.RaiseNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newNode.Value));
        }

        /// <summary>
        /// The add first.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The <see cref="LinkedListNode"/>.
        /// </returns>
        public LinkedListNode<T> AddFirst(T value)
        {
            LinkedListNode<T> newNode = this.mUnderLyingLinkedList.AddFirst(value);
            this.RaiseNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, value));
            return newNode;
        }

        /// <summary>
        /// The add first.
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        public void AddFirst(LinkedListNode<T> node)
        {
            // The node must not already belong to a list, or the inner list throws and no event
            // fires.
            this.mUnderLyingLinkedList.AddFirst(node);
            this.RaiseNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, node.Value));
        }

        /// <summary>
        /// The add last.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The <see cref="LinkedListNode"/>.
        /// </returns>
        public LinkedListNode<T> AddLast(T value)
        {
            LinkedListNode<T> newNode = this.mUnderLyingLinkedList.AddLast(value);
            this.RaiseNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, value));
            return newNode;
        }

        /// <summary>
        /// The add last.
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        public void AddLast(LinkedListNode<T> node)
        {
            this.mUnderLyingLinkedList.AddLast(node);
            this.RaiseNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, node.Value));
        }

        /// <summary>
        /// The clear.
        /// </summary>
        public void Clear()
        {
            // Clear reports Reset, like the other observable lists here.
            this.mUnderLyingLinkedList.Clear();
            this.RaiseNotifyCollectionChanged(
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// The contains.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        public bool Contains(T value)
        {
            return this.mUnderLyingLinkedList.Contains(value);
        }

        /// <summary>
        /// The copy to.
        /// </summary>
        /// <param name="array">
        /// The array.
        /// </param>
        /// <param name="index">
        /// The index.
        /// </param>
        public void CopyTo(T[] array, int index)
        {
            this.mUnderLyingLinkedList.CopyTo(array, index);
        }

        /// <summary>
        /// The linked list equals.
        /// </summary>
        /// <param name="obj">
        /// The obj.
        /// </param>
        public bool LinkedListEquals(object obj)
        {
            // The inner list's Equals is reference equality, so this is true only for that same
            // LinkedList instance.
            return this.mUnderLyingLinkedList.Equals(obj);
        }

        /// <summary>
        /// The find.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The <see cref="LinkedListNode"/>.
        /// </returns>
        public LinkedListNode<T> Find(T value)
        {
            return this.mUnderLyingLinkedList.Find(value);
        }

        /// <summary>
        /// Finds the last.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The <see cref="LinkedListNode"/>.
        /// </returns>
        public LinkedListNode<T> FindLast(T value)
        {
            return this.mUnderLyingLinkedList.FindLast(value);
        }

        /// <summary>
        /// The get linked list type.
        /// </summary>
        /// <returns>
        /// The <see cref="Type"/>.
        /// </returns>
        public System.Type GetLinkedListType()
        {
            // The type returned is that of the inner list, not of this wrapper.
            return mUnderLyingLinkedList.GetType();
        }

        /// <summary>
        /// The remove.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        public bool Remove(T value)
        {
            // Remove is reported even when the value was absent and nothing changed.
            bool res = mUnderLyingLinkedList.Remove(value);
            RaiseNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, value));
            return res;
        }

        /// <summary>
        /// The remove.
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        public void Remove(LinkedListNode<T> node)
        {
            // A node from another list makes the inner list throw, so no event is raised.
            this.mUnderLyingLinkedList.Remove(node);
            this.RaiseNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, node.Value));
        }

        /// <summary>
        /// The remove first.
        /// </summary>
        public void RemoveFirst()
        {
            // An empty list makes the inner list throw before the event is raised.
            LinkedListNode<T> node = this.mUnderLyingLinkedList.First;
            this.mUnderLyingLinkedList.RemoveFirst();
            this.RaiseNotifyCollectionChanged(
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, node.Value));
        }

        /// <summary>
        /// The remove last.
        /// </summary>
        public void RemoveLast()
        {
            LinkedListNode<T> node = this.mUnderLyingLinkedList.Last;
            this.mUnderLyingLinkedList.RemoveLast();
            this.RaiseNotifyCollectionChanged(
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, node.Value));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Occurs when the collection changes.
        /// </summary>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        protected virtual void RaiseNotifyCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // The handler is copied to a local so a listener unsubscribing between the check and
            // the call cannot leave a null.
            NotifyCollectionChangedEventHandler handler = CollectionChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion
    }
}

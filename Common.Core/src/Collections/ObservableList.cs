namespace Common.Core.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;

    /// <summary>
    /// The observable list.
    /// </summary>
    public class ObservableList<T> : List<T>, INotifyCollectionChanged
    {
        #region Public Events

        /// <summary>
        /// Occurs when a collection changes.
        /// </summary>
        public virtual event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Метод вставки в коллекцию
        /// </summary>
        /// <param name="item">Вставляемый объект</param>
        public new virtual void Add(T item)
        {
            base.Add(item);
            // Count - 1 is the index the new item landed at; with 3 items it is 2.
            this.RaiseNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, this.Count - 1));
        }

        /// <summary>
        /// Метод вставки в коллекцию
        /// </summary>
        /// <param name="collection">Вставляемый список объектов</param>
        public new virtual void AddRange(IEnumerable<T> collection)
        {
            // The count is read before adding, so it gives the start index of the new items.
            int index = this.Count;
            // The collection is enumerated once, so the event names exactly the items added.
            var items = new List<T>(collection);
            base.AddRange(items);
            this.RaiseNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, items, index));
        }

        /// <summary>
        /// Метод вставки в коллекцию
        /// </summary>
        /// <param name="index">Номер позиции</param>
        /// <param name="item">Вставляемый объект</param>
        public new virtual void Insert(int index, T item)
        {
            base.Insert(index, item);
            RaiseNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        /// <summary>
        /// Метод вставки в коллекцию
        /// </summary>
        /// <param name="index">Номер позиции</param>
        /// <param name="collection">Вставляемый список объектов</param>
        public new virtual void InsertRange(int index, IEnumerable<T> collection)
        {
            // The collection is enumerated once, as with AddRange.
            var items = new List<T>(collection);
            base.InsertRange(index, items);
            RaiseNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, items, index));
        }

        /// <summary>
        /// Метод удаления из коллекции
        /// </summary>
        /// <param name="item">Удаляемый объект</param>
        public new virtual void Remove(T item)
        {
            // The index is taken before removal because the event needs where the item was.
            int index = base.IndexOf(item);
            if (base.Remove(item))
            {
                RaiseNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            }
        }

        /// <summary>Метод удаления из коллекции</summary>
        /// <param name="index">Номер позиции</param>
        /// <param name="count">Количество удаляемых записей</param>
        public new virtual void RemoveRange(int index, int count)
        {
            // The items are copied before removal so the event can name them; a bad range throws
            // here, before any change.
            var gotRange = this.GetRange(index, count);
            base.RemoveRange(index, count);
            this.RaiseNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, gotRange, index));
        }

        /// <summary>
        /// Метод удаления из коллекции по индексу
        /// </summary>
        /// <param name="index">Номер позиции удаляемого объекта</param>
        public new virtual void RemoveAt(int index)
        {
            // The item is read first; an index out of range throws before any change.
            T removedItem = this[index];
            base.RemoveAt(index);
            this.RaiseNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItem, index));
        }

        /// <summary>
        /// The remove all.
        /// </summary>
        /// <param name="match">
        /// The match.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public new virtual int RemoveAll(Predicate<T> match)
        {
            List<T> itemsGot = base.FindAll(match);
            int res = base.RemoveAll(match);
            // The removed items may not be next to each other, so no index is given.
            this.RaiseNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, itemsGot));
            return res;
        }

        /// <summary>
        /// Метод полной очистки коллекции
        /// </summary>
        public new virtual void Clear()
        {
            base.Clear();
            // Clear raises Reset, because the removed items are no longer at hand.
            this.RaiseNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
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
            if (CollectionChanged != null)
            {
                CollectionChanged(this, e);
            }
        }

        #endregion
    }
}

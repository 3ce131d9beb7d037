/*
 * Replaces the base list's change notification so each subscriber is called on the right thread
 * when it belongs to a WPF dispatcher object. Every mutating method of ObservableLinkedList ends
 * in RaiseNotifyCollectionChanged, so this override covers all of them, and subscribers are held
 * by this class's own CollectionChanged event.
 */
namespace Common.Core.Collections
{
    using System;
    using System.Collections.Specialized;
    using System.Windows.Threading;
    /// <summary>
    /// The thread safe observable linked list.
    /// </summary>
    public class ThreadSafeObservableLinkedList<T> : ObservableLinkedList<T>
    {
        #region Public Events

        /// <summary>
        /// The collection changed.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion

        #region Methods

        /// <summary>
        /// The raise notify collection changed.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        protected override void RaiseNotifyCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            NotifyCollectionChangedEventHandler handler = this.CollectionChanged;
            if (handler != null)
            {
                // Handlers are checked one by one, since subscribers may live on different
                // threads.
                foreach (Delegate currentHandler in handler.GetInvocationList())
                {
                    var notifyCollectionChangedEventHandler = (NotifyCollectionChangedEventHandler)currentHandler;
                    var dispatcherObject = notifyCollectionChangedEventHandler.Target as DispatcherObject;
                    if (dispatcherObject != null)
                    {
                        var dispatcher = dispatcherObject.Dispatcher;
                        if (dispatcher != null && !dispatcher.CheckAccess())
                        {
                            // Posted asynchronously at DataBind priority; a Reset names no item,
                            // so it stays valid even if the list changes again before the queued
                            // call runs.
                            dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() => notifyCollectionChangedEventHandler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset))));
                            continue;
                        }
                    }

                    // Static handlers, non-dispatcher targets and handlers already on their own
                    // thread get the original arguments synchronously.
                    notifyCollectionChangedEventHandler(this, e);
                }
            }
        }

        #endregion
    }
}

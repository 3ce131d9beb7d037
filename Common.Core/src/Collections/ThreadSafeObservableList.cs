/*
 * Gives ObservableList<T> the same per-subscriber thread handling as
 * ThreadSafeObservableLinkedList: each of its own Add, Insert, Remove and Clear methods raises
 * through the override below, which sends each handler either the exact change or, across threads,
 * a deferred Reset.
 */
namespace Common.Core.Collections
{
    using System;
    using System.Collections.Specialized;
    using System.Windows.Threading;
    /// <summary>
    /// The thread safe observable list.
    /// </summary>
    public class ThreadSafeObservableList<T> : ObservableList<T>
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
            NotifyCollectionChangedEventHandler handler = CollectionChanged;
            if (handler != null)
            {
                // Walking the invocation list lets one subscriber be dispatched while others are
                // called in place.
                foreach (Delegate currentHandler in handler.GetInvocationList())
                {
                    var notifyCollectionChangedEventHandler = (NotifyCollectionChangedEventHandler)currentHandler;
                    var dispatcherObject = notifyCollectionChangedEventHandler.Target as DispatcherObject;
                    if (dispatcherObject != null)
                    {
                        var dispatcher = dispatcherObject.Dispatcher;
                        if (dispatcher != null && !dispatcher.CheckAccess())
                        {
                            // BeginInvoke returns at once, so the mutating call does not wait for
                            // the UI thread, and the receiver must re-read the whole list when the
                            // Reset arrives.
                            dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() => notifyCollectionChangedEventHandler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset))));
                            continue;
                        }
                    }

                    // Reached when the handler has no dispatcher object target or is already on
                    // its dispatcher's thread.
                    notifyCollectionChangedEventHandler(this, e);
                }
            }
        }

        #endregion
    }
}

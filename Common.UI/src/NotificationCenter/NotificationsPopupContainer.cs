/*
 * Shows pop-up notifications as a stack in a panel, and the observable Items list drives each
 * notice from start to finish. Notify wraps a control in a NotificationInfo and adds it to Items.
 * The list's Add branch animates the control in, starts its close timer and raises Attached and
 * Opened. Close either passes the request to a control implementing INotificationFrameworkElement
 * or raises Closing and Closed itself. The Closed handler unhooks events and removes the info from
 * Items, which triggers the Remove branch that fades the control out and raises Detached. Each
 * notice's timer fires on a pool thread and is marshalled back to the control's dispatcher before
 * closing.
 */
namespace Common.NotificationCenter {
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Threading;
    using System.Windows.Interop;
    using System.Windows.Media.Animation;
    using Common.Animations;
    using Common.Core;
    using Common.Core.Collections;

    /// <summary>
    /// Interaction logic for NotificationsPopupContainer.xaml
    /// </summary>
    public sealed partial class NotificationsPopupContainer : UserControl, INotificationsController {
        /// <summary>
        /// Upper bound on listed notices; with the default int.MaxValue the eviction check in the
        /// Add branch effectively never fires.
        /// </summary>
        private int maxItemsCount = int.MaxValue;
        /// <summary>
        /// Every addition to or removal from stackPanelContainer.Children happens in this list's
        /// CollectionChanged handler, so change notices through the list to keep it and the panel
        /// in step.
        /// </summary>
        private readonly ObservableList<NotificationInfo> items = new ObservableList<NotificationInfo>();
        public NotificationsPopupContainer() {
            InitializeComponent();
            items.CollectionChanged += ItemsCollectionChanged;
        }

        public int MaxItemsCount {
            get { return maxItemsCount; }
            set {
                // Values below one are rejected; at zero the eviction check would close the oldest
                // notice on every add.
                if (value < 1)
                    throw new ArgumentOutOfRangeException("value", value, "MaxItemsCount can't be less then one.");
                maxItemsCount = value;
            }
        }
        /// <summary>
        /// The list is exposed directly, so a caller can add a NotificationInfo without Notify.
        /// Such items get no attach-started event and none of the Opened, Closing, Closed or
        /// life-ended subscriptions that Notify sets up.
        /// </summary>
        public ObservableList<NotificationInfo> Items { get { return items; } }

        void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            switch(e.Action) {
                case NotifyCollectionChangedAction.Add:
                    // This index is never advanced, so eviction always targets the oldest entry at
                    // index 0.
                    int removeIndex = 0;
                    for(int i = 0; i < e.NewItems.Count; i++) {
                        NotificationInfo newInfo = e.NewItems[i] as NotificationInfo;
                        FrameworkElement newElement = null;
                        // An info without a control is removed from the list in the else branch
                        // instead of being shown.
                        if(newInfo != null && (newElement = newInfo.NotificationControl) != null) {
                            // The new item is already counted here. With MaxItemsCount 3, adding a
                            // fourth makes Count 4, which exceeds 3, so Items[0] is closed. Only
                            // one notice is evicted per added item.
                            if(Items.Count > maxItemsCount) {
                                NotificationInfo removeInfo = Items[removeIndex];
                                // Passing false means a Cancel set by a NotificationClosing
                                // handler is ignored when Close runs the closing sequence itself.
                                Close(removeInfo.NotificationControl, false);
                            }
                            // The panel starts pushed down by the new element's height and slides
                            // back to a zero margin over 300 ms, so the stack appears to rise as
                            // the new notice enters.
                            // An auto-sized notice has no Height, so the measured height is used.
                            newElement.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                            stackPanelContainer.Margin = new Thickness(0, 0, 0, -newElement.DesiredSize.Height);
                            // Visibility is requested on every add, even if the window is already
                            // shown. Listeners receive false only when the panel empties.
                            RaiseParentWindowVisibilityStateRequested(true);
                            stackPanelContainer.Children.Add(newElement);
                            // The control starts fully transparent so the fade-in below takes it
                            // from 0 to full opacity.
                            newElement.Opacity = 0;
                            ControlAnimationExtender.CreateAnimationList(stackPanelContainer)
                                .LinearMarginSlideTo(300, 0, 0, 0, 0).Begin();
                            // The close timer starts only after the 600 ms fade-in completes, so
                            // ShowDuration counts from when the notice is fully visible, not from
                            // Notify.
                            ControlAnimationExtender.CreateAnimationList(newElement)
                                .LinearFadeIn(600).Begin(delegate(object s2, EventArgs e2) {
                                    newInfo.StartCloseTimer();
                                    RaiseNotificationAttached(newElement);
                                    INotificationFrameworkElement notificationControl = newElement as INotificationFrameworkElement;
                                    if(notificationControl != null) {
                                        notificationControl.Open();
                                    }
                                    else {
                                        // Plain controls have no Open of their own, so the
                                        // container raises NotificationOpened for them directly.
                                        notificationItem_Opened(newElement);
                                    }
                                });
                        }
                        else
                            items.Remove(newInfo);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    for(int i = 0; i < e.OldItems.Count; i++) {
                        NotificationInfo oldInfo = e.OldItems[i] as NotificationInfo;
                        FrameworkElement oldElement = null;
                        if(oldInfo != null && (oldElement = oldInfo.NotificationControl) != null) {
                            // The timer is stopped first so it cannot raise the life-ended event
                            // for a notice that is already leaving.
                            oldInfo.StopCloseTimer();
                            // The element leaves the panel only in the completion callback of the
                            // fade-out and size animations, so NotificationDetached follows the
                            // exit animation.
                            ControlAnimationExtender.CreateAnimationList(oldElement)
                                .LinearFadeOut(300)
                                .LinearSizeSlideTo(200, -1, 0)
                                .BeginSequential(delegate(object s, EventArgs ee) {
                                    stackPanelContainer.Children.Remove(oldElement);
                                    // Hiding is requested only when the last child is gone.
                                    if(stackPanelContainer.Children.Count == 0)
                                        RaiseParentWindowVisibilityStateRequested(false);
                                    RaiseNotificationDetached(oldElement);
                                });
                        }
                    }
                    break;
            }
        }
        public void Notify(FrameworkElement notificationControl, Duration showDuration) {
            // Raised before any subscription or list insertion, so listeners see the control
            // before the container does anything with it.
            RaiseNotificationAttachStarted(notificationControl);
            INotificationFrameworkElement notificationItem = notificationControl as INotificationFrameworkElement;
            // These handlers forward a control's own opening and closing as container events and
            // are detached again in notificationItem_Closed.
            if(notificationItem != null) {
                notificationItem.Opened += notificationItem_Opened;
                notificationItem.Closing += notificationItem_Closing;
                notificationItem.Closed += notificationItem_Closed;
            }
            NotificationInfo newInfo = new NotificationInfo() {
                NotificationControl = notificationControl,
                ShowDuration = showDuration
            };
            // Lets the timer end the notice; notificationItem_Closed unsubscribes it.
            newInfo.NotificationControlLifeEnded += notificationInfo_LifeEnded;
            // Adding triggers ItemsCollectionChanged, which does all the display work.
            Items.Add(newInfo);
        }
        /// <summary>
        /// canBeCanceled decides whether a NotificationClosing handler that sets Cancel can stop
        /// the close.
        /// </summary>
        public void Close(FrameworkElement notificationControl, bool canBeCanceled) {
            INotificationFrameworkElement notificationItem = notificationControl as INotificationFrameworkElement;
            if(notificationItem != null) {
                // The whole close is left to the control. Any Opened, Closing or Closed it raises
                // reaches the handlers hooked in Notify.
                notificationItem.Close(canBeCanceled);
            }
            else {
                if(notificationControl != null) {
                    // For plain controls the container runs the close sequence itself: first
                    // Closing, then Closed unless the close was cancelled.
                    CancelEventArgs eventArgs = new CancelEventArgs();
                    notificationItem_Closing(notificationControl, eventArgs);
                    // With canBeCanceled false the notice closes even if a handler set Cancel.
                    // With true and Cancel set, Closed is skipped and the notice stays.
                    if(!canBeCanceled || !eventArgs.Cancel)
                        notificationItem_Closed(notificationControl);
                }
            }
        }
        void notificationItem_Opened(FrameworkElement sender) {
            RaiseNotificationOpened(sender);
        }
        void notificationItem_Closing(FrameworkElement sender, CancelEventArgs e) {
            RaiseNotificationClosing(sender, e);
        }
        void notificationItem_Closed(FrameworkElement sender) {
            if(sender != null) {
                RaiseNotificationClosed(sender);
                RaiseNotificationDetachStarted(sender);
                INotificationFrameworkElement notificationItem = sender as INotificationFrameworkElement;
                if(notificationItem != null) {
                    notificationItem.Opened -= notificationItem_Opened;
                    notificationItem.Closing -= notificationItem_Closing;
                    notificationItem.Closed -= notificationItem_Closed;
                }
                // The handler receives only the control, so its info is found by comparing control
                // references.
                NotificationInfo info = items.Find(delegate(NotificationInfo item) { return item.NotificationControl == sender; });
                if(info != null) {
                    info.NotificationControlLifeEnded -= notificationInfo_LifeEnded;
                    // Removing the info starts the fade-out in the Remove branch, which finally
                    // detaches the element.
                    items.Remove(info);
                }
            }
        }
        /// <summary>
        /// The System.Threading.Timer invokes this on a thread-pool thread. The close is therefore
        /// run synchronously on the control's dispatcher before any UI is touched.
        /// </summary>
        void notificationInfo_LifeEnded(NotificationInfo sender) {
            if(sender != null) {
                if(sender.NotificationControl != null) {
                    // The cast gives the anonymous method a concrete delegate type, which
                    // Dispatcher.Invoke requires.
                    sender.NotificationControl.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate() {
                        Close(sender.NotificationControl, false);
                    });
                }
            }
        }
        #region INotificationsParentControl
        /// <summary>
        /// Raised with true for every shown notice and with false when the panel becomes empty, so
        /// a host window can show or hide itself.
        /// </summary>
        public event Action<NotificationsPopupContainer, bool> ParentWindowVisibilityStateRequested;
        void RaiseParentWindowVisibilityStateRequested(bool makeVisible) {
            if(ParentWindowVisibilityStateRequested != null)
                ParentWindowVisibilityStateRequested(this, makeVisible);
        }
        #endregion
        #region INotificationsController
        public event EventHandler<INotificationsController, FrameworkElement> NotificationAttachStarted;
        public event EventHandler<INotificationsController, FrameworkElement> NotificationAttached;
        public event EventHandler<INotificationsController, FrameworkElement> NotificationOpened;
        public event EventHandler<INotificationsController, FrameworkElement, CancelEventArgs> NotificationClosing;
        public event EventHandler<INotificationsController, FrameworkElement> NotificationClosed;
        public event EventHandler<INotificationsController, FrameworkElement> NotificationDetachStarted;
        public event EventHandler<INotificationsController, FrameworkElement> NotificationDetached;

        /// <summary>
        /// Each Raise helper checks for subscribers first, so an event with no handlers is skipped.
        /// </summary>
        void RaiseNotificationAttachStarted(FrameworkElement notificationControl) {
            if(NotificationAttachStarted != null)
                NotificationAttachStarted(this, notificationControl);
        }
        void RaiseNotificationAttached(FrameworkElement notificationControl) {
            if(NotificationAttached != null)
                NotificationAttached(this, notificationControl);
        }
        void RaiseNotificationOpened(FrameworkElement notificationControl) {
            if(NotificationOpened != null)
                NotificationOpened(this, notificationControl);
        }
        void RaiseNotificationClosing(FrameworkElement notificationControl, CancelEventArgs e) {
            if(NotificationClosing != null)
                NotificationClosing(this, notificationControl, e);
        }
        void RaiseNotificationClosed(FrameworkElement notificationControl) {
            if(NotificationClosed != null)
                NotificationClosed(this, notificationControl);
        }
        void RaiseNotificationDetachStarted(FrameworkElement notificationControl) {
            if(NotificationDetachStarted != null)
                NotificationDetachStarted(this, notificationControl);
        }
        void RaiseNotificationDetached(FrameworkElement notificationControl) {
            if(NotificationDetached != null)
                NotificationDetached(this, notificationControl);
        }
        #endregion

        #region NotificationInfo
        /// <summary>
        /// Pairs a notification control with its display time and a one-shot timer that reports
        /// when that time is up.
        /// </summary>
        public sealed class NotificationInfo {
            FrameworkElement notificationControl;
            /// <summary>
            /// Forever by default, which leaves the timer disabled even after StartCloseTimer.
            /// </summary>
            Duration showDuration = Duration.Forever;
            Timer closeTimer;

            public event Action<NotificationInfo> NotificationControlLifeEnded;
            public NotificationInfo() {
                closeTimer = new Timer(OnNotificationLifeEnded);
                // A due time and period of -1 keep the timer idle until StartCloseTimer sets a due
                // time.
                closeTimer.Change(-1, -1);
            }

            public FrameworkElement NotificationControl {
                get { return notificationControl; }
                set { notificationControl = value; }
            }
            public Duration ShowDuration {
                get { return showDuration; }
                set { showDuration = value; }
            }
            public void StartCloseTimer() {
                StopCloseTimer();
                // A set TimeSpan is used as is. Forever maps to -1 ms, which never fires. Any
                // other Duration without a TimeSpan, such as Automatic, falls back to 30 seconds.
                TimeSpan timeSpan = showDuration.HasTimeSpan
                    ? showDuration.TimeSpan
                    : (showDuration == Duration.Forever ? TimeSpan.FromMilliseconds(-1) : TimeSpan.FromMinutes(0.5));
                // The -1 ms period makes the timer fire once.
                closeTimer.Change(timeSpan, TimeSpan.FromMilliseconds(-1));
            }
            public void StopCloseTimer() {
                closeTimer.Change(-1, -1);
            }
            /// <summary>
            /// Runs on a thread-pool thread, so subscribers must marshal to the UI thread
            /// themselves, as notificationInfo_LifeEnded does.
            /// </summary>
            void OnNotificationLifeEnded(object state) {
                if(NotificationControlLifeEnded != null)
                    NotificationControlLifeEnded(this);
            }
        }
        #endregion
    }
}

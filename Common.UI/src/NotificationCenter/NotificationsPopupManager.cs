/*
 * Keeps one process-wide popup window for each window type T, stretched to the full height of the
 * desktop work area and docked to its right edge, and routes notifications to the container that
 * window exposes. Notify and Close hand their work to the window's dispatcher thread before
 * calling the container. The container decides when the window should appear or disappear and asks
 * for this through an event, and the manager then shows or hides the window. Each lifecycle event
 * of the container is raised again by the manager with the manager as sender.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using Common.Core;

namespace Common.NotificationCenter {
    public sealed class NotificationsPopupManager<T> : INotificationsController where T: Window, INotificationWindow, new() {

        /// <summary>
        /// Each closed type T gets its own static field, so different window types get separate
        /// managers and windows.
        /// </summary>
        static NotificationsPopupManager<T> _current;
        /// <summary>
        /// The first access builds the window, so it must happen on a thread that can own a WPF
        /// window.
        /// </summary>
        public static NotificationsPopupManager<T> Current { get => _current ??= new NotificationsPopupManager<T>(); }

        T notificationWindow;
        public T NotificationWindow => notificationWindow;

        NotificationsPopupManager() {
            Rect desktop = SystemParameters.WorkArea;
            // Example: if the work area's right edge is 1920 and NotificationAreaWidth is 360, the
            // window spans x 1560 to 1920.
            notificationWindow = new T() {
                Height = desktop.Height,
                Width = NotificationAreaWidth,
                Top = desktop.Top,
                Left = desktop.Right - NotificationAreaWidth,
                Topmost = true
            };

            // If this throws, ??= in Current never assigns _current, so the next access tries
            // again with a new window.
            notificationContainer = notificationWindow.NotificationContainer ?? throw new NullReferenceException("NotificationContainer property of " + typeof(T).Name + " instance returns null.");
            notificationContainer.ParentWindowVisibilityStateRequested += notificationContainer_ParentWindowVisibilityStateRequested;
            // Each forwarder drops the container sender, so subscribers receive this manager
            // through INotificationsController.
            notificationContainer.NotificationAttachStarted += (controller, notificationControl) => RaiseNotificationAttachStarted(notificationControl);
            notificationContainer.NotificationAttached += (controller, notificationControl) => RaiseNotificationAttached(notificationControl);
            notificationContainer.NotificationOpened += (controller, notificationControl) => RaiseNotificationOpened(notificationControl);
            notificationContainer.NotificationClosing += (controller, notificationControl, e) => RaiseNotificationClosing(notificationControl, e);
            notificationContainer.NotificationClosed += (controller, notificationControl) => RaiseNotificationClosed(notificationControl);
            notificationContainer.NotificationDetachStarted += (controller, notificationControl) => RaiseNotificationDetachStarted(notificationControl);
            notificationContainer.NotificationDetached += (controller, notificationControl) => RaiseNotificationDetached(notificationControl);
        }

        NotificationsPopupContainer notificationContainer;
        /// <summary>
        /// This is read only in the constructor, so it must be set before Current is first used.
        /// The default of 0 gives a window with no width.
        /// </summary>
        public static double NotificationAreaWidth { get; set; }
      
        void notificationContainer_ParentWindowVisibilityStateRequested(NotificationsPopupContainer sender, bool makeVisible) {
            // The IsVisible checks make repeated requests for the same state do nothing.
            if (makeVisible && !notificationWindow.IsVisible) {
                notificationWindow.Show();
            }

            if (!makeVisible && notificationWindow.IsVisible) {
                notificationWindow.Hide();
            }
        }

        public void Notify(FrameworkElement notificationControl, Duration showDuration) {
            // Invoke is synchronous, so the caller waits until the container has handled the
            // notification. On the window's own thread the call runs inline.
            notificationWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                notificationContainer.Notify(notificationControl, showDuration);
            }));
        }

        public void Close(FrameworkElement notificationControl, bool canBeCanceled) {
            notificationWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                notificationContainer.Close(notificationControl, canBeCanceled);
            }));
        }

        public event EventHandler<INotificationsController, FrameworkElement> NotificationAttachStarted;
        public event EventHandler<INotificationsController, FrameworkElement> NotificationAttached;
        public event EventHandler<INotificationsController, FrameworkElement> NotificationOpened;
        public event EventHandler<INotificationsController, FrameworkElement, CancelEventArgs> NotificationClosing;
        public event EventHandler<INotificationsController, FrameworkElement> NotificationClosed;
        public event EventHandler<INotificationsController, FrameworkElement> NotificationDetachStarted;
        public event EventHandler<INotificationsController, FrameworkElement> NotificationDetached;

        void RaiseNotificationAttachStarted(FrameworkElement notificationControl) => NotificationAttachStarted?.Invoke(this, notificationControl);
        void RaiseNotificationAttached(FrameworkElement notificationControl) => NotificationAttached?.Invoke(this, notificationControl);
        void RaiseNotificationOpened(FrameworkElement notificationControl) => NotificationOpened?.Invoke(this, notificationControl);
        /// <summary>
        /// The same CancelEventArgs object is passed on, so a Cancel set by a subscriber is visible
        /// to the container that raised the event.
        /// </summary>
        void RaiseNotificationClosing(FrameworkElement notificationControl, CancelEventArgs e) => NotificationClosing?.Invoke(this, notificationControl, e);
        void RaiseNotificationClosed(FrameworkElement notificationControl) => NotificationClosed?.Invoke(this, notificationControl);
        void RaiseNotificationDetachStarted(FrameworkElement notificationControl) => NotificationDetachStarted?.Invoke(this, notificationControl);
        void RaiseNotificationDetached(FrameworkElement notificationControl) => NotificationDetached?.Invoke(this, notificationControl);
    }

}

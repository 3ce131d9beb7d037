/*
 * Contract for a controller that shows notification elements and closes them, reporting lifecycle
 * stages as events carrying the controller and the element.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Common.Core;

namespace Common.NotificationCenter
{
    public interface INotificationsController
    {
        event EventHandler<INotificationsController, FrameworkElement> NotificationAttachStarted;

        event EventHandler<INotificationsController, FrameworkElement> NotificationAttached;

        event EventHandler<INotificationsController, FrameworkElement> NotificationOpened;

        /// <summary>
        /// Carries CancelEventArgs, letting handlers request cancellation of a close.
        /// </summary>
        event EventHandler<INotificationsController, FrameworkElement, CancelEventArgs> NotificationClosing;

        event EventHandler<INotificationsController, FrameworkElement> NotificationClosed;

        event EventHandler<INotificationsController, FrameworkElement> NotificationDetachStarted;

        event EventHandler<INotificationsController, FrameworkElement> NotificationDetached;

        /// <summary>
        /// Shows an element as a notification for showDuration.
        /// </summary>
        void Notify(FrameworkElement notificationControl, Duration showDuration);

        void Close(FrameworkElement notificationControl, bool canBeCanceled);
    }
}

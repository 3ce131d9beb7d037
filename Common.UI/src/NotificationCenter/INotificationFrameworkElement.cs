/*
 * Contract for a notification element that opens and closes itself, reporting each step by event;
 * Closing carries cancelable arguments.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Common.Core;

namespace Common.NotificationCenter
{
    public interface INotificationFrameworkElement
    {
        event Action<FrameworkElement> Opened;

        event EventHandler<FrameworkElement, CancelEventArgs> Closing;

        event Action<FrameworkElement> Closed;

        void Open();

        void Close(bool canBeCanceled);
    }
}

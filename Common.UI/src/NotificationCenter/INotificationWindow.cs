/*
 * Contract for a window exposing the popup container that hosts its notifications.
 */
using System.Windows;

namespace Common.NotificationCenter
{
    public interface INotificationWindow
    {
        NotificationsPopupContainer NotificationContainer { get; }
    }
}

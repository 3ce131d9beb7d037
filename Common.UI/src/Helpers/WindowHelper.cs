/*
 * Brings a WPF window to the foreground, restoring it first if minimized. It can target a given
 * window or the last initialized, loaded and visible entry in Application.Current.Windows.
 */
using System.Windows;

namespace Common.Helpers
{
    public sealed class WindowHelper
    {
        #region Methods

        public static bool ActivateLastShownWindow()
        {
            // Scanning runs from the end of the collection. The method returns false when the
            // collection is empty or no window qualifies.
            for (int windowIndex = Application.Current.Windows.Count - 1; windowIndex >= 0; windowIndex--)
            {
                Window wnd = Application.Current.Windows[windowIndex];
                if (wnd.IsInitialized && wnd.IsLoaded && wnd.IsVisible)
                {
                    ActivateWindow(wnd);

                    return true;
                }
            }

            return false;
        }

        public static void ActivateWindow(Window window)
        {
            bool isTopmost = window.Topmost;

            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }

            // Setting Topmost briefly raises the window above others while it activates. The saved
            // value is then restored.
            window.Topmost = true;
            window.Activate();
            window.Topmost = isTopmost;
        }

        #endregion
    }
}

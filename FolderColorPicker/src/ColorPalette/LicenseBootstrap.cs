using System.Windows;
using FolderColorPicker;

// ReSharper disable once CheckNamespace
namespace ColorPalette
{
    /// <summary>
    /// The licence start-up of the app (what MainWindow does when it loads), run again on the
    /// running instance when a second start hands over to it.
    /// </summary>
    public static class LicenseBootstrap
    {
        /// <summary>
        /// Checks the stored licence afresh; without a valid one the activation window opens.
        /// Returns whether the program is licensed (false while the main window is not up yet).
        /// </summary>
        public static bool Start()
        {
            var mainWindow = Application.Current == null ? null : Application.Current.MainWindow as MainWindow;
            if (mainWindow == null || mainWindow.ActivationVm == null)
                return false;

            if (mainWindow.ActivationVm.CheckLicense(true))
                return true;

            mainWindow.ActivationVm.ShowActivationWindow();
            return false;
        }
    }
}

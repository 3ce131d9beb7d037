/*
 * Starts the program: Main sets up the crash reporter, creates the App, routes its dispatcher's
 * unhandled exceptions to the App's handler, and then passes the command-line arguments to the
 * single-instance host. The App exposes its main window as the typed MainWindow property. It also
 * reports its own file version information through AppInfo, which MainWindow reads for its
 * tracking events.
 */
namespace FolderColorPicker {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Windows;
    using Common;
    using Common.ApplicationTasks;
    using GoogleAnalytics.MeasurementProtocol;

    public partial class App : IUsesApplicationInfo {
        #region Main

        [STAThread]
        public static void Main (string[] args) {
            CrashReporter crashReporter = CrashReporter.GetSingletonHandle ();
            crashReporter.SetApplication (Current);
            crashReporter.Start ();

            // The App is created and its handler attached before the host runs, so exceptions
            // raised on its dispatcher by the host's work reach that handler.
            App app     = new App ();
            app.Dispatcher.UnhandledException += app.DispatcherOnUnhandledException;

            // The single-instance host loads App.xaml and runs this App (or hands the arguments
            // to the instance already running).
            ColorPalette.SingleInstanceHost.Main (args);
        }

        #endregion

        #region Variables Declaration

        #region Private

        private List<string> _args = new List<string> ();

        #endregion

        #region Interface variables

        private MainWindow _currentWindow;
        private FileVersionInfo _appInfo;
        private bool _shellClosed;

        #endregion Interface variables

        #endregion Variables Declaration

        #region Methods

        #region Public

        public new MainWindow MainWindow {
            get { return _currentWindow; }
        }

        #region Implementation of IUsesApplicationInfo

        /// <summary>
        /// Version information is read from the executing assembly's file on first access and
        /// cached in _appInfo, so later reads return the same object.
        /// </summary>
        public FileVersionInfo AppInfo {
            get {
                if (_appInfo == null) {
                    _appInfo = GetApplicationInfo ();
                }
                return _appInfo;
            }
            private set { _appInfo = value; }
        }

        private static FileVersionInfo GetApplicationInfo () {
            return FileVersionInfo.GetVersionInfo (System.Reflection.Assembly.GetExecutingAssembly ().Location);
        }

        #endregion

        #endregion Public

        #endregion Methods
    }
}

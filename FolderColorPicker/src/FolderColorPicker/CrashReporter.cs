using System;
using System.Windows;
using GoogleAnalytics.MeasurementProtocol.Measurements;

namespace FolderColorPicker
{
    /// <summary>
    /// Reports the app domain's unhandled exceptions through the app's TrackMeasurement, with the
    /// same event App's dispatcher handler sends (so nothing is sent without the user's consent).
    /// </summary>
    public sealed class CrashReporter
    {
        private static readonly CrashReporter SingletonHandle = new CrashReporter();

        private Application _application;

        private CrashReporter()
        {
        }

        public static CrashReporter GetSingletonHandle()
        {
            return SingletonHandle;
        }

        /// <summary>
        /// The app to report through; while none is set (App.Main starts the reporter before the
        /// App exists) the current one is used.
        /// </summary>
        public void SetApplication(Application application)
        {
            _application = application;
        }

        public void Start()
        {
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var app = (_application ?? Application.Current) as App;
            var exception = e.ExceptionObject as Exception;
            if (app == null || exception == null) return;

            IMeasurement measurement = new EventMeasurement(Uri.EscapeDataString(app.AppInfo.ProductName),
                "Exception", Uri.EscapeDataString(exception.Message), Uri.EscapeDataString(exception.ToString()),
                app.AppInfo.ProductVersion, 0);
            app.TrackMeasurement(measurement);
        }
    }
}

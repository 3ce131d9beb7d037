/*
 * Drives the update window and the updater behind it. Construction builds a window bound to this
 * object, wires the download and cancel commands, subscribes to the updater's events and starts
 * the background check. When an update is needed the window is shown; progress, completion and
 * errors come back through handlers that set bound properties or change the window. Handlers that
 * touch the window go through the UI dispatcher, so those calls run on the UI thread whichever
 * thread raised the event.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Common.ApplicationTasks.UpdateManagement;
using Common.UI.Commands;
using FolderColorPicker;
using FolderColorPicker.Windows;

// ReSharper disable once CheckNamespace
namespace ColorPalette
{
    public sealed class UpdateViewModel : UpdateViewModelBase
    {

        #region Singleton
      
        private static UpdateViewModel _current;

        public static UpdateViewModel Current
        {
            // Created on first read and reused after that; building it also creates the update
            // window and starts a check.
            get { return _current ?? (_current = new UpdateViewModel()); }
        }

        #endregion



        private readonly AppUpdater UpdateChecker;



        #region Constructor

        public UpdateViewModel()
        {
            WindowTitle = "Folder Colorizer 2 Pro";
            ApplicationIcon = new BitmapImage(new Uri("pack://application:,,,/Images/icon_256.png"));

            DownloadUpdateCommand = new RelayCommand(param => Download());

            CancelDownloadUpdateCommand = new RelayCommand(param => CancelDownload());

            // Replaces the shared window, so every command and handler below acts on the window
            // bound to this instance.
            UpdateWindow.Current = new UpdateWindow {DataContext = this};
            UpdateWindow.Current.State = CheckingWindowsStates.NeedUpdate;

            UpdateChecker = new AppUpdater(
                @"FolderColorizer",
                new AppcastSource(),
                new UpdateHost());

            // Handlers are attached before RunAsync, so a result that is reported early is not
            // lost.
            UpdateChecker.OnErrorOccurred += UpdateChecker_OnErrorOccurred;
            UpdateChecker.OnDownloadProgressChanged += UpdateChecker_OnDownloadProgressChanged;
            UpdateChecker.OnDownloadComplete += UpdateChecker_OnDownloadComplete;
            UpdateChecker.OnUpdateNeeded += UpdateChecker_OnUpdateNeeded;

            UpdateChecker.RunAsync();
        }

        #endregion



        protected override FileVersionInfo Info
        {
            get
            {
                // Casts Application.Current to App; any other application type makes this throw
                // InvalidCastException.
                return ((App)Application.Current).AppInfo;
            }
        }



        #region DownloadCommand

        public RelayCommand DownloadUpdateCommand { get; private set; }

        private void Download()
        {
            // The window moves to the Downloading state before the download starts, so progress
            // reports arrive while it is in that state.
            UpdateWindow.Current.State = CheckingWindowsStates.Downloading;

            if (UpdateChecker != null)
                UpdateChecker.DownloadUpdate();
        }

        #endregion



        #region CancelDownloadCommand

        public RelayCommand CancelDownloadUpdateCommand { get; private set; }

        private void CancelDownload()
        {
            if (UpdateChecker != null)
                UpdateChecker.CancelDownload();

            if (UpdateWindow.Current != null)
                UpdateWindow.Current.Close();
        }

        #endregion



        #region UpdateChecker events handlers

        private void UpdateChecker_OnUpdateNeeded(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => UpdateWindow.Current.Show()));
        }

        private void UpdateChecker_OnDownloadProgressChanged(object sender, DownloadProgressEventArgs e)
        {
            // Scaled by 100, so a reported 0.35 becomes 35; the property is set directly, without
            // the dispatcher.
            DownloadProgress = 100 * e.PercentDownloaded;
        }

        private void UpdateChecker_OnDownloadComplete(bool success)
        {
            // The window closes whether or not the download succeeded, because the success flag is
            // not inspected.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                if (UpdateWindow.Current != null)
                    UpdateWindow.Current.Close();
            }));
        }

        private void UpdateChecker_OnErrorOccurred(Exception exception, UpdateErrorInfo info)
        {
            // The exception and error info are not passed on to the user; only this fixed message
            // is shown.
            ErrorText = "Something went wrong. Try again...";

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => UpdateWindow.Current.State = CheckingWindowsStates.ErrorOccurred));
        }

        #endregion

    }
}

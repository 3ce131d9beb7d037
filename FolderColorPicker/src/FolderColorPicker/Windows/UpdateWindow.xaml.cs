/*
 * Shows an update-check window whose State property decides which of five panels is visible:
 * checking, update needed, no update, downloading or error. A static Current slot holds the window
 * that state changes act on, and the slot forgets that window once it is closed. Handlers close,
 * minimize and drag the window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Common.ApplicationTasks;
using Common.ApplicationTasks.UpdateManagement;
using Common.UI;
using Common.UI.Controls;
using GoogleAnalytics;
using GoogleAnalytics.MeasurementProtocol;

namespace FolderColorPicker.Windows
{
  /// <summary>
  /// Interaction logic for UpdateWindow.xaml
  /// </summary>
  public sealed partial class UpdateWindow : AdvancedWindow
  {
    /// <summary>
    /// The default is CheckingForUpdate. As with any WPF default, the callback doesn't fire for it,
    /// so the panels only change once State is set to a different value.
    /// </summary>
    public static DependencyProperty StateProperty = DependencyProperty.Register(
        "State", typeof (CheckingWindowsStates), typeof (UpdateWindow),
        new FrameworkPropertyMetadata(CheckingWindowsStates.CheckingForUpdate,
                                      new PropertyChangedCallback(ChangeStateView)));

    /// <summary>
    /// Callers set this through Current. The getter clears it once the window reports IsClosed, so
    /// a closed window is never handed out.
    /// </summary>
    private static UpdateWindow _window;

    public UpdateWindow()
    {
      InitializeComponent();
    }

    public static UpdateWindow Current
    {
      get
      {
        if (_window != null)
        {
          if (_window.IsClosed)
          {
            _window = null;
          }
        }

        return _window;
      }
      set { _window = value; }
    }

    public CheckingWindowsStates State
    {
      get { return (CheckingWindowsStates)GetValue(StateProperty); }
      set { SetValue(StateProperty, value); }
    }

    /// <summary>
    /// Acts on Current rather than on d, so Current must hold the window whose State is changing.
    /// Dispatcher.Invoke runs the update on the UI thread and blocks a calling background thread
    /// until it has finished.
    /// </summary>
    private static void ChangeStateView(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      Application.Current.Dispatcher.Invoke(DispatcherPriority.Render, new Action(delegate
      {
        CheckingWindowsStates stateChangeTo = (CheckingWindowsStates)e.NewValue;

        // Each state shows exactly one panel and collapses the other four. A value outside these
        // five cases changes nothing.
        switch (stateChangeTo)
        {
          case CheckingWindowsStates.CheckingForUpdate:
            Current.NoUpdatePanel.Visibility = Visibility.Collapsed;
            Current.NeedUpdatePanel.Visibility = Visibility.Collapsed;
            Current.DownloadPanel.Visibility = Visibility.Collapsed;
            Current.ErrorPanel.Visibility = Visibility.Collapsed;
            Current.CheckingPanel.Visibility = Visibility.Visible;
            break;
          case CheckingWindowsStates.NeedUpdate:
            Current.CheckingPanel.Visibility = Visibility.Collapsed;
            Current.DownloadPanel.Visibility = Visibility.Collapsed;
            Current.ErrorPanel.Visibility = Visibility.Collapsed;
            Current.NeedUpdatePanel.Visibility = Visibility.Visible;
            Current.NoUpdatePanel.Visibility = Visibility.Collapsed;
            break;
          case CheckingWindowsStates.NoUpdate:
            Current.CheckingPanel.Visibility = Visibility.Collapsed;
            Current.NeedUpdatePanel.Visibility = Visibility.Collapsed;
            Current.DownloadPanel.Visibility = Visibility.Collapsed;
            Current.ErrorPanel.Visibility = Visibility.Collapsed;
            Current.NoUpdatePanel.Visibility = Visibility.Visible;
            break;
          case CheckingWindowsStates.Downloading:
            Current.CheckingPanel.Visibility = Visibility.Collapsed;
            Current.NeedUpdatePanel.Visibility = Visibility.Collapsed;
            Current.DownloadPanel.Visibility = Visibility.Visible;
            Current.ErrorPanel.Visibility = Visibility.Collapsed;
            Current.NoUpdatePanel.Visibility = Visibility.Collapsed;
            break;
          case CheckingWindowsStates.ErrorOccurred:
            Current.CheckingPanel.Visibility = Visibility.Collapsed;
            Current.NeedUpdatePanel.Visibility = Visibility.Collapsed;
            Current.DownloadPanel.Visibility = Visibility.Collapsed;
            Current.ErrorPanel.Visibility = Visibility.Visible;
            Current.NoUpdatePanel.Visibility = Visibility.Collapsed;
            break;
        }
      }));
    }

    public Version VersionToInstall
    {
      get { return (Version)GetValue(VersionToInstallProperty); }
      set { SetValue(VersionToInstallProperty, value); }
    }

    /// <summary>
    /// Defaults to null until a version is assigned, and it has no change callback.
    /// </summary>
    public static DependencyProperty VersionToInstallProperty = DependencyProperty.Register(
        "VersionToInstall", typeof(Version), typeof(UpdateWindow),
        new PropertyMetadata(null));

    private void BtnClose_OnClick(object sender, RoutedEventArgs e)
    {
      Close();
    }
   private void BtnMinimize_OnClick(object sender, RoutedEventArgs e)
    {
      this.WindowState = WindowState.Minimized;
    }
    /// <summary>
    /// DragMove only works while the left mouse button is down, so this handler belongs on a
    /// mouse-down event.
    /// </summary>
    private void OnDragMoveWindow(object sender, MouseButtonEventArgs e)
    {
      this.DragMove();
    }
  }
}

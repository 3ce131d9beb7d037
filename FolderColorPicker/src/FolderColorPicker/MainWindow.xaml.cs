/*
 * Recolours folder icons and runs the colour palette window. The constructor, for each folder in
 * App.SelectedFolders, and the palette's ColorizingInvoked event both run the same per-folder
 * chain: IconSearch reads the folder's icon and picks its best frame, ReadIconFileName takes the
 * icon file name from desktop.ini, and ColorizeFolder writes a hue-shifted icon or, for a
 * transparent colour, restores the default. These steps share _folderToColorize, _folderInfo,
 * _iconBitmaps and _iconFileName, so they must run in that order for each folder. After a change,
 * a one-shot timer calls ShutDownTime, which notifies the shell and may close the window.
 */
namespace FolderColorPicker
{
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Common;
    using Common.ApplicationTasks;
    using ColorPalette;
    using GoogleAnalytics.MeasurementProtocol;
    using GoogleAnalytics.MeasurementProtocol.Measurements;
    using Color = System.Drawing.Color;
    using LicenseManager = ColorPalette.LicenseManager;

    public sealed partial class MainWindow : INotifyPropertyChanged {
        #region Variables Declaration

        #region Private

        #region Token variables

        /// <summary>
        /// Folder currently being processed; each loop iteration sets it before IconSearch,
        /// ReadIconFileName and ColorizeFolder read it.
        /// </summary>
        private string _folderToColorize;
        private FolderIcon _iconBitmaps;
        private FolderInfo? _folderInfo;
        /// <summary>
        /// Icon file named in desktop.ini, read by DeleteIconFile when a folder is restored to its
        /// default icon.
        /// </summary>
        private string _iconFileName = string.Empty;
        private Bitmap _originalFolderIconBitmap;
        /// <summary>
        /// True when the folder's info differs from the default folder info; ColorizeFolder then
        /// removes the icon entry, attribute and file for a transparent colour, instead of only
        /// clearing the icon entries.
        /// </summary>
        private bool _removeFolderIconOnDefaultColor = true;
        /// <summary>
        /// Starts true so that the first ShutDownTime call sends the shell notification; it is then
        /// set false, so later calls skip it.
        /// </summary>
        private bool _shellClosed = true;
        private FileVersionInfo _fileVersion;
        private bool _changeApplied;
        /// <summary>
        /// Set by a constructor-driven recolour so that ShutDownTime closes the window once; it is
        /// cleared when it does.
        /// </summary>
        private bool _closeOnShellNotified;
        private UpdateViewModelBase _updateViewModel;

        #endregion Token variables

        #region Interface variables

        private LicenseManager _activation;
        private Timer _timer;
        private TweetForm _tweeterWindow;

        #endregion Interface variables

        #endregion Private

        #region Public
        private ImageSource _ApplicationIcon;
        private String _WindowTitle = "Folder Colorizer 2 Pro";
        public ActivationViewModel ActivationVm { get; private set; }

        #region Property that holds the default window icon
        public ImageSource ApplicationIcon {
            get { return _ApplicationIcon; }
            set {
                _ApplicationIcon = value;
                OnPropertyChanged("ApplicationIcon");
            }
        }
        #endregion

        #region Property that holds the window title
        public String WindowTitle {
            get { return _WindowTitle; }
            set {
                _WindowTitle = value;
                OnPropertyChanged("WindowTitle");
            }
        }
        #endregion
        #endregion Public

        #endregion Variables Declaration

        #region Constructor

        public MainWindow() {
            InitializeComponent();
            // The window binds to itself, so WindowTitle and ApplicationIcon changes reach the
            // XAML through PropertyChanged.
            DataContext = this;
            Loaded += MainWindow_Loaded;
            FolderColorsPanel.ColorizingInvoked += ColorsPanel_ColorizingInvoked;

            // Windows 7 (6.1) and later, Windows 10 (10.0) included.
            if (Environment.OSVersion.Version >= new Version(6, 1)) {
                Icon = BitmapFrame.Create(new Uri("pack://application:,,,/folder-colorizer.ico", UriKind.RelativeOrAbsolute));
                if (Application.Current.MainWindow != null) {
                    ApplicationIcon = Application.Current.MainWindow.Icon;
                }
            }

            // The name box shows the converter's name for the colour selected in ColorSelector;
            // because the binding is one-way, typed text does not change the selection.
            ColorNameInput.SetBinding(TextBox.TextProperty,
            new Binding("SelectedColor") {
                Source = ColorSelector,
                Converter = (IValueConverter)ColorNameInput.FindResource("ColorToColorNameConverter"), Mode = BindingMode.OneWay
            });

            // The palette gets its shared collection here, before Loaded, which reads its Count
            // and subscribes to its changes.
            SetColorsCollection();

            if (App.SelectedFolders == null || App.SelectedFolders.Count <= 0) return;

            // index > 0 is passed as dontCountColorChange, so only the first folder of a
            // multi-folder selection can open the share prompt.
            var index = 0;
            foreach (var fold in App.SelectedFolders) {
                _folderToColorize = fold;
                // IconSearch comes first because ColorizeFolder needs the _folderInfo and
                // _iconBitmaps it sets, and DeleteIconFile needs the name ReadIconFileName reads.
                IconSearch();
                ReadIconFileName();
                ColorizeFolder(false, index > 0);

                index++;
            }
        }

        #endregion Constructor

        #region Methods

        #region Private

        [DllImport("Shell32.dll")]
        private static extern int SHChangeNotify(int eventID, int flags, IntPtr item1, IntPtr item2);

        [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr FindWindowEx(IntPtr hWndParent, IntPtr hWndChildAfter, string lpClassName, string lpWindowName);

        /// <summary>
        /// Walks from the Program Manager window through its SHELLDLL_DefView child to the
        /// SysListView32 list. The messages are posted, not sent, so the refresh happens after this
        /// method returns.
        /// </summary>
        public void RefreshDesktop() {
            // Get icon view handle
            var hWnd = FindWindow("Progman", "Program Manager");
            hWnd = FindWindowEx(hWnd, IntPtr.Zero, "SHELLDLL_DefView", null);
            hWnd = FindWindowEx(hWnd, IntPtr.Zero, "SysListView32", null);

            // Send F5 key down and key up to refresh the icons
            PostMessage(hWnd, 0x100, new IntPtr(0x74), IntPtr.Zero);
            PostMessage(hWnd, 0x101, new IntPtr(0x74), new IntPtr(int.MinValue));
        }

        /// <summary>
        /// Caches the build info that btnAddColor_Click uses for its tracking event and creates the
        /// license manager, so the add-colour handler depends on this having run.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e) {
            // get the application build info
            _fileVersion = ((App)Application.Current).AppInfo;

            // check the first time or not
            EmptyStateGrid.Visibility = FolderColorsPanel.AssociatedColorsCollection.Count != 0 ? Visibility.Collapsed : Visibility.Visible;

            _activation = new LicenseManager();
            this.ActivationVm = new ActivationViewModel();

            // The update view model is created only when the license check passes.
            if (this.ActivationVm.CheckLicense(true)) {
                _updateViewModel = new UpdateViewModel();
            }

            FolderColorsPanel.AssociatedColorsCollection.CollectionChanged += AssociatedColorsCollection_CollectionChanged;
        }

        private void SetColorsCollection() {
            FolderColorsPanel.AssociatedColorsCollection = ColorDataCollection.Instance;
        }

        private void ReadIconFileName() {
            // Without a desktop.ini the method returns and _iconFileName keeps its current value.
            if (!File.Exists(_folderToColorize + @"\desktop.ini")) return;
            try {
                var sr = File.ReadAllText(_folderToColorize + @"\desktop.ini");
                // IconResource is preferred over IconFile. Keys are matched case-insensitively by
                // searching a lower-cased copy, and its indices are then applied to the original
                // text.
                var startIndex = sr.ToLower().IndexOf("iconresource=");
                if (startIndex == -1) {
                    startIndex = sr.ToLower().IndexOf("iconfile=");
                }
                if (startIndex >= 0) {
                    var eqPos = sr.ToLower().IndexOf("=", startIndex);
                    var icoPos = sr.ToLower().IndexOf("ico", eqPos);
                    // Takes the text from just after '=' through the end of the first 'ico' that
                    // follows. For 'IconResource=folder.ico,0', eqPos is 12 and icoPos is 20, so
                    // Substring(13, 10) gives 'folder.ico'.
                    var desktopIconFile = sr.Substring(eqPos + 1, icoPos - eqPos + 2);
                    // A read failure, or a missing 'ico' after '=' (which makes the Substring
                    // length negative), throws into the empty catch and leaves _iconFileName as it
                    // was.
                    _iconFileName = desktopIconFile;
                }
            } catch {
            }
        }

        private void IconSearch() {
            // Without folder info, this method does nothing further and ColorizeFolder returns at
            // its first check for this folder.
            _folderInfo = FolderService.GetFolderInfo(_folderToColorize);
            if (_folderInfo.HasValue) {
                var defaultFolderInfo = FolderService.GetDefaultFolderInfo();
                // When the two are equal, a transparent colour only clears the icon entries and
                // does not delete the icon file or attribute.
                _removeFolderIconOnDefaultColor = _folderInfo != defaultFolderInfo;
                try {
                    _iconBitmaps = FolderService.ExtractIcon(_folderInfo.Value.IconFile, _folderInfo.Value.IconIndex);
                } catch {
                    // A folder whose icon cannot be read is not recoloured with the previous
                    // folder's icon.
                    _iconBitmaps = null;
                }
                if (_iconBitmaps != null) {
                    // Will contain the best cuality icon in a Windows native bitmap.
                    var bestIcon = TheBestIcon(_iconBitmaps);
                    // The best frame is converted once and then scaled to the 64-pixel palette
                    // preview and the 96-pixel preview image.
                    _originalFolderIconBitmap = bestIcon.Icon.ToBitmap();
                    ToBitmapSource(_originalFolderIconBitmap);
                    FolderColorsPanel.OriginalFolderIconBitmap = ResizeBitmap(_originalFolderIconBitmap, 64, 64);
                    PreviewImage.OriginalBitmap = ResizeBitmap(_originalFolderIconBitmap, 96, 96);
                }
            }
        }

        /// <summary>
        /// Stretches the whole source into a new width x height bitmap, so the aspect ratio is not
        /// kept. The caller owns the returned bitmap, and the Graphics is disposed even if drawing
        /// throws.
        /// </summary>
        private static Bitmap ResizeBitmap(Bitmap image, int width, int height) {
            var bm = new Bitmap(width, height);
            var graph = Graphics.FromImage(bm);
            try {
                graph.DrawImage(image, 0, 0, width, height);
            } finally {
                if (graph != null)
                    graph.Dispose();
            }
            return bm;
        }

        /// <summary>
        /// fromToken is true when the palette's ColorizingInvoked event drives the call and false
        /// from the constructor; dontCountColorChange suppresses the share prompt.
        /// </summary>
        private void ColorizeFolder(bool fromToken, bool dontCountColorChange) {
            // Nothing happens without folder info or a chosen colour, or when a real colour is
            // requested but no icon was read. A transparent colour may proceed without icons
            // because it only restores the default.
            if (!_folderInfo.HasValue || !(App.HasColor) || (_iconBitmaps == null && App.Color != Color.Transparent)) return;
            // Returning here starts no timer, so ShutDownTime is not called for this folder.
            if (!LicenseManager.Instance.ActivationStatus(false)) return;

            var returnValue = _iconBitmaps;

            // Transparent stands for the default colour: the icon is restored instead of
            // recoloured.
            if (App.Color != Color.Transparent) {
                returnValue = ModifyHue(_iconBitmaps, App.Color);
                FolderService.ApplyIcon(_folderToColorize, returnValue, _folderInfo.Value);
            } else {
                if (_removeFolderIconOnDefaultColor) {
                    // remove the icon from the system
                    FolderService.RemoveIcon(_folderToColorize, _folderInfo.Value);
                    // remove the icon from the folder
                    IconOps.DefaultIconRestorer.RemoveAttribute(_folderToColorize);
                    // delete the icon file from the folder
                    DeleteIconFile(_folderToColorize);
                } else {
                    FolderService.RemoveIconEntries(_folderToColorize, true);
                }
            }

            // A constructor run hides the window at once and marks it to close in ShutDownTime. In
            // both branches, the share prompt's Closing handler notifies the shell early, and its
            // Closed handler closes this window.
            if (!fromToken) {
                _changeApplied = true;
                _closeOnShellNotified = true;
                Hide();

                if (FeatureFlags.IsActivated("3_Tweet") && !dontCountColorChange)
                {
                    _tweeterWindow = new TweetForm(Application.Current.MainWindow.Icon, TweetSource.Start, null, ((App) Application.Current).AppInfo, ((App) Application.Current).GoogleTracker);
                    _tweeterWindow.Closing += (sender, args) => ShutDownTime();
                    _tweeterWindow.Closed += (s, e) => Close();
                   
                    _tweeterWindow.Show();
                }
            }
            else {
                if (FeatureFlags.IsActivated("3_Tweet") && !dontCountColorChange) {
                    _tweeterWindow = new TweetForm(Application.Current.MainWindow.Icon, TweetSource.Start, null, ((App) Application.Current).AppInfo, ((App) Application.Current).GoogleTracker);
                    _tweeterWindow.Closing += (sender, args) => ShutDownTime();
                    _tweeterWindow.Closed += (s, e) => Close();
                    _tweeterWindow.Show();
                }
            }

            // Each call starts its own non-repeating 1200 ms timer, whose Elapsed handler runs
            // ShutDownTime on a pool thread.
            _timer = new Timer {
                Interval = 1200,
                AutoReset = false
            };

            _timer.Elapsed += (o, e) => ShutDownTime();

            _timer.Start();
        }

        private void DeleteIconFile(String folder) {
            try {
                // The folder path gets exactly one trailing separator, so the prefix test below
                // cannot match a sibling folder such as C:\AB for C:\A.
                var folderPath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var iconPath = Path.GetFullPath(folder + Path.DirectorySeparatorChar + _iconFileName);
                // An icon name that resolves outside the folder fails this test, and nothing is
                // deleted: '..\b.ico' for folder C:\A gives C:\b.ico, which lacks the 'C:\A\'
                // prefix. Errors from path resolution or deletion are swallowed.
                if (!iconPath.StartsWith(folderPath, StringComparison.OrdinalIgnoreCase)) return;
                File.Delete(iconPath);
            } catch {}
        }

        /// <returns>Colorized icon.</returns>
        private FolderIcon ModifyHue(FolderIcon icon, Color selectedColor) {
            return BitmapConverter.ModifyHue(icon, selectedColor);
        }

        /// <summary>
        /// Locks the pixels read-only in their own format and wraps them at 96 DPI, with a buffer
        /// size of stride times height. The lock is released only after BitmapSource.Create
        /// returns.
        /// </summary>
        private BitmapSource ToBitmapSource(Bitmap bitmap) {
            var width = bitmap.Width;
            var height = bitmap.Height;
            var data = bitmap.LockBits(
                new Rectangle(0, 0, width, height),
                ImageLockMode.ReadOnly,
                bitmap.PixelFormat);

            var stride = data.Stride;

            var returnBitmap = BitmapSource.Create(width, height, 96, 96, BitmapConverter.ConvertFormat(bitmap.PixelFormat), null, data.Scan0, stride * height, stride);

            bitmap.UnlockBits(data);
            return returnBitmap;
        }

        /// <summary>
        /// Can run from the timer's pool thread, from the share prompt's Closing handler, or from
        /// both. The shell notification and timer cleanup run on the calling thread; only the
        /// window close is marshalled to the dispatcher.
        /// </summary>
        private void ShutDownTime() {

            if (_shellClosed) {
                const int SHCNE_ASSOCCHANGED = 0x08000000;
                const int SHCNF_FLUSH = 0x1000;
                // The association-changed notice is how the shell picks up the changed folder
                // icons; it goes out only while _shellClosed is still true.
                SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_FLUSH, IntPtr.Zero, IntPtr.Zero);
            }

            if (_timer != null) {
                _timer.Stop();
                _timer.Dispose();
            }

            _shellClosed = false;

            // A command-line recolour or restore ends the program once the shell is notified (the
            // timer calls this on a pool thread); with the share prompt open, its Closed handler
            // closes the window instead.
            Dispatcher.BeginInvoke(new Action(() => {
                // The flag is tested and cleared on the dispatcher thread, so when several of
                // these calls are queued, only the first can close the window.
                if (!_closeOnShellNotified || _tweeterWindow != null) return;
                _closeOnShellNotified = false;
                Close();
            }));
        }

        /// <summary>
        /// Returns null for an empty icon. With frames of 32 px/32-bit, 256 px/8-bit and 256
        /// px/32-bit, the last wins: 256 beats 32 by width, and 32-bit beats 8-bit at equal width.
        /// </summary>
        private IconFrame TheBestIcon(FolderIcon ib) {
            IconFrame returnValue = null;
            foreach (var icon in ib)
            {
                // The largest frame wins (256 pixels where the icon has one), and among frames of
                // that size the deepest bit depth.
                if (returnValue != null && icon.Size.Width < returnValue.Size.Width) continue;

                if (returnValue == null || icon.Size.Width > returnValue.Size.Width || icon.BitDepth > returnValue.BitDepth) returnValue = icon;
            }

            return returnValue;
        }

        #region Add color methods

        private void btnAddColor_Click(object sender, RoutedEventArgs e) {
            // Showing the activation window does not stop the handler; the colour is still added
            // and tracked.
            var isActivated = _activation.ActivationStatus(true);
            if (!isActivated) {
                ActivationVm.ShowActivationWindow();
            }

            var newColor = ColorSelector.SelectedColor;
            var colorName = ColorNameInput.Text.Trim();

            // A name is added only when it is non-empty after trimming and not already in the
            // collection, the same test InputColorName_TextChanged uses to enable the button.
            if (colorName != "" && !ColorDataCollection.Instance.Contains(colorName)) {
                ColorDataCollection.Instance.Add(new ColorData{ Name = colorName, AssignedColor = newColor });
                // Setting Text assigns a local value, which replaces the one-way binding, so the
                // binding to SelectedColor is recreated after a new random colour is picked.
                ColorNameInput.Text = @"";
                ColorSelector.PickRandomColor();

                // refresh the color name.
                ColorNameInput.SetBinding(TextBox.TextProperty,
                new Binding("SelectedColor") {
                    Source = ColorSelector,
                    Converter = (IValueConverter)ColorNameInput.FindResource("ColorToColorNameConverter"), Mode = BindingMode.OneWay
                });
            }

            // if not activated, show the activation window
            if (!ActivationVm.CheckLicense(true)) {
                ActivationVm.ShowActivationWindow();
            }

            // The product name, category text and label are URI-escaped, while the product version
            // is passed as it is; the label carries the colour's Name after '#'.
            var trackingEvent = new EventMeasurement(Uri.EscapeDataString(_fileVersion.ProductName), "UI", Uri.EscapeDataString("Interaction with app"), Uri.EscapeDataString(String.Format("Add color: #{0}", newColor.Name)), _fileVersion.ProductVersion);

            ((App) Application.Current).TrackMeasurement(trackingEvent);
        }
        #endregion Add color methods

        /// <summary>
        /// Records the chosen colour on the App, then runs the constructor's per-folder chain with
        /// fromToken true.
        /// </summary>
        private void ColorsPanel_ColorizingInvoked(System.Drawing.Color selectedColor) {
            App.HasColor = true;
            App.Color = selectedColor;
            var index = 0;
            foreach (var fold in App.SelectedFolders) {
                _folderToColorize = fold;
                IconSearch();
                ReadIconFileName();
                ColorizeFolder(true, index > 0);

                index++;
            }
        }

        private void InputColorName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            var colorName = ColorNameInput.Text.Trim();
            // Mirrors btnAddColor_Click's acceptance test, so the button is disabled for blank or
            // duplicate names.
            if (colorName == "" || ColorDataCollection.Instance.Contains(colorName))
            {
                AddColorButton.IsEnabled = false;
            }
            else
            {
                AddColorButton.IsEnabled = true;
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e) {
            if (_changeApplied) return;
            _changeApplied = true;
        }

        #region Window borderless button interaction events
        private void BtnClose_OnClick(object sender, RoutedEventArgs e) => Close();

        private void BtnMinimize_OnClick(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;
        #endregion

        private void OnDragMoveWindow(object sender, MouseButtonEventArgs e) => DragMove();

        private void InputHex_OnTextChanged(object sender, TextChangedEventArgs e) {
            // A full six-character hex entry moves keyboard focus to the add button.
            if (HexInput.Text.Length == 6) {
                Keyboard.Focus(AddColorButton);
            }
        }

        /// <summary>
        /// Keeps the empty-state panel's visibility in step with the palette's colour count after
        /// each change.
        /// </summary>
        private void AssociatedColorsCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            EmptyStateGrid.Visibility = FolderColorsPanel.AssociatedColorsCollection.Count != 0 ? Visibility.Collapsed : Visibility.Visible;
        }
        #endregion

        #endregion Methods

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name) {
            // Copying the handler to a local means an unsubscribe on another thread cannot make it
            // null between the check and the call.
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion

    }
}

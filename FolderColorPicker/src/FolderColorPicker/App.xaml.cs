/*
 * Starts the folder-coloring app from its command line. It loads or seeds a saved color palette,
 * reads an optional /c: color argument and a list of folder paths, and opens the main window only
 * when at least one usable folder is given. A folder that fails the write check makes the app
 * relaunch itself elevated with the same arguments and shut down. The chosen color and folders sit
 * in public static members for other code to read. An analytics tracker, switched on by a registry
 * value, reports unhandled dispatcher exceptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using System.Windows.Media;
using Common.Core.Logging;
using Common.WinInterop.Helpers;
using GoogleAnalytics.MeasurementProtocol;
using GoogleAnalytics.MeasurementProtocol.Measurements;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Runtime.Versioning;
using FolderColorPicker.Windows;
using System.Threading;
using Color = System.Drawing.Color;
using Action = System.Action;
using ColorPalette;


namespace FolderColorPicker
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public sealed partial class App : Application
    {
        /// <summary>
        /// Subfolder name under the roaming application data folder where colors.txt is kept.
        /// </summary>
        public const string AppDataFolderName = "FolderColorize";
        private string _appDataFolder;

        /// <summary>
        /// Folder paths from the command line that exist and passed the write check, kept in
        /// argument order.
        /// </summary>
        public static List<string> SelectedFolders = new List<string>();

        /// <summary>
        /// Set once a /c: argument names a known color or "_". From then on it also stops later /c:
        /// arguments from changing the color.
        /// </summary>
        private static bool _hasColor;

        public static bool HasColor
        {
            get { return _hasColor; }
            set { _hasColor = value; }
        }

        private static Color _color;

        public  static Color Color
        {
            get { return _color; }
            set { _color = value; }
        }

        private Assembly _assembly;

        public Assembly Assembly
        {
            get { return _assembly; }
            private set { _assembly = value; }
        }

        private Tracker _googleTracker;

        public Tracker GoogleTracker
        {
            get { return _googleTracker; }
            private set { _googleTracker = value; }
        }

        private bool _allowAnalyticsTracking;

        public bool AllowAnalyticsTracking
        {
            get { return _allowAnalyticsTracking; }
            private set { _allowAnalyticsTracking = value; }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
	        base.OnStartup(e);

	        string colorPath;

            InitAppDataFolder();

            // From here on, exceptions raised on the UI dispatcher are reported through the
            // analytics handler.
            this.Dispatcher.UnhandledException += DispatcherOnUnhandledException;

            colorPath = Path.Combine(_appDataFolder, "colors.txt");
            // When the palette file can't be loaded, seven default colors are added and written
            // out, so the next start finds the file.
            if(!ColorDataCollection.Instance.Load(colorPath))
            {
                ColorDataCollection.Instance.Add(new ColorData
                {
                    Name = "Turquoise",
                    AssignedColor = System.Drawing.Color.FromArgb(255, 26, 188, 156)
                });
                ColorDataCollection.Instance.Add(new ColorData
                {
                    Name = "Sun Flower",
                    AssignedColor = System.Drawing.Color.FromArgb(255, 241, 196, 14)
                });
                ColorDataCollection.Instance.Add(new ColorData
                {
                    Name = "Emerald",
                    AssignedColor = System.Drawing.Color.FromArgb(255, 39, 175, 97)
                });
                ColorDataCollection.Instance.Add(new ColorData
                {
                    Name = "Carrot",
                    AssignedColor = System.Drawing.Color.FromArgb(255, 230, 127, 34)
                });
                ColorDataCollection.Instance.Add(new ColorData
                {
                    Name = "Peter River",
                    AssignedColor = System.Drawing.Color.FromArgb(255, 27, 154, 243)
                });
                ColorDataCollection.Instance.Add(new ColorData
                {
                    Name = "Alizarin",
                    AssignedColor = System.Drawing.Color.FromArgb(255, 231, 76, 60)
                });
                ColorDataCollection.Instance.Add(new ColorData
                {
                    Name = "Wisteria",
                    AssignedColor = System.Drawing.Color.FromArgb(255, 142, 68, 174)
                });

                ColorDataCollection.Instance.Save(colorPath);
            }

            // This is hooked only after the defaults are in place. Each later change to the
            // palette rewrites colors.txt, but the seeding above doesn't trigger a save per color.
            ColorDataCollection.Instance.CollectionChanged += (o, args) => ColorDataCollection.Instance.Save(colorPath);
            foreach (var arg in e.Args)
            {
                // An argument such as /c:"Emerald" selects a palette color by the name after the
                // prefix, once surrounding quotes are stripped. The name "_" selects Transparent.
                if (arg.StartsWith("/c:"))
                {
                    if (!_hasColor)
                    {
                        var colorName = arg.Substring(3).Trim('"');
                        if (colorName == "_")
                        {
                            _hasColor = true;
                            _color = System.Drawing.Color.Transparent;
                        }
                        else
                        {
                            // An unknown name is ignored and leaves _hasColor false, so a later
                            // /c: argument can still set the color.
                            if (ColorDataCollection.Instance.Contains(colorName))
                            {
                                _hasColor = true;
                                _color = ColorDataCollection.Instance[colorName].AssignedColor;
                            }
                        }
                        // This is only reached while no color has been chosen. Once one is,
                        // further /c: arguments fall through to the directory check below.
                        continue;
                    }
              }
                  // Arguments that are neither handled color switches nor existing directories are
                  // skipped silently.
                  if (Directory.Exists(arg))
                  {
                      if (!HasWriteAccessToFolder(arg))
                      {
                          // One unwritable folder is enough to relaunch with all the original
                          // arguments and stop this instance, which then opens no window.
                          RunAsAdmin(e);                
                          return;
                      }
                      SelectedFolders.Add(arg);
                  }
            }

            // Returning before StartupUri is set means no window opens when no usable folder was
            // given.
            if (SelectedFolders.Count == 0)
            {
                Application.Current.Shutdown();
                return;
            }

            //Show main ui
            // Pages are resources under the path they have in the project; the leading slash keeps
            // the path from being resolved against App.xaml's own folder.
            StartupUri = new Uri("/src/FolderColorPicker/MainWindow.xaml", UriKind.Relative);
            Assembly = Assembly.GetExecutingAssembly();
            if (Assembly != null)
            {
                // Reads the version information from the executable's file, which supplies the
                // product name and version used in exception reports.
                AppInfo = FileVersionInfo.GetVersionInfo(Assembly.Location);
            }

            InitializeAnalyticsTrackingAvailability();
            // The tracker is created even when tracking is off. TrackMeasurement checks
            // AllowAnalyticsTracking before using it.
            GoogleTracker = new Tracker(new GeneralMeasurements("YOUR_TRACKING_ID", "1", "SOFTWARE\\Dratedex\\FC2PRO"));
        }

        /// <summary>
        /// Returns true only when some access rule, explicit or inherited, grants all of ReadData,
        /// WriteData, ExecuteFile, ReadAttributes and ReadExtendedAttributes to a SID in the
        /// current user's token. Rules granting fewer rights, rules not tied to a SID, and any
        /// exception while reading the ACL all lead to false.
        /// </summary>
        private bool HasWriteAccessToFolder(string folderPath)
        {
            try
            {
                // Attempt to get a list of security permissions from the folder. 
                // This will raise an exception if the path is read only or do not have access to view the permissions. 
                DirectorySecurity ds = Directory.GetAccessControl(folderPath);
                // Rules are requested as SIDs so that each one can be matched against the user's
                // token with IsInRole.
                AuthorizationRuleCollection rules = ds.GetAccessRules(true, true, typeof(SecurityIdentifier));

                WindowsIdentity currentUser = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(currentUser);
                foreach (AuthorizationRule rule in rules)
                {
                    FileSystemAccessRule fsAccessRule = rule as FileSystemAccessRule;
                    if (fsAccessRule == null)
                        continue;

                    if ((fsAccessRule.FileSystemRights & FileSystemRights.ReadData) == 0)
                        continue;

                    if ((fsAccessRule.FileSystemRights & FileSystemRights.WriteData) == 0)
                        continue;

                    if ((fsAccessRule.FileSystemRights & FileSystemRights.ReadData) == 0)
                        continue;
                    
                    if ((fsAccessRule.FileSystemRights & FileSystemRights.ExecuteFile) == 0)
                        continue;
                    
                    if ((fsAccessRule.FileSystemRights & FileSystemRights.ReadAttributes) == 0)
                        continue;

                    if ((fsAccessRule.FileSystemRights & FileSystemRights.ReadExtendedAttributes) == 0)
                        continue;

                    SecurityIdentifier sid = rule.IdentityReference as SecurityIdentifier;
                    if (sid == null)
                        continue;

                    // IsInRole with a SID is true for the user's own SID and for any group the
                    // token contains, such as Users or Administrators.
                    if (principal.IsInRole(sid))
                        return true;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Asks Windows to start this executable again with elevation, then shuts this instance
        /// down in every case. When the process is already an administrator, no new process is
        /// started. A declined elevation prompt makes Process.Start throw, and that exception is
        /// swallowed.
        /// </summary>
        private void RunAsAdmin(StartupEventArgs e)
        {
            if (!IsAdministrator())
            {
                try
                {
                    // Every argument is wrapped in quotes again so that paths containing spaces
                    // stay as single arguments, and trailing backslashes are doubled so they do not
                    // escape the closing quote. For example, the arguments C:\A B, D:\ and /c:Red
                    // become "C:\A B" "D:\\" "/c:Red".
                    ProcessStartInfo processInfo = new ProcessStartInfo(Assembly.GetExecutingAssembly().Location,
                        "\"" + String.Join("\" \"", e.Args.Select(arg => System.Text.RegularExpressions.Regex.Replace(arg, @"(\\+)$", "$1$1"))) + "\"");
                    processInfo.Verb = "runas";
                    Process.Start(processInfo);
                }
                catch { }
            }

            Shutdown();
        }


        private bool IsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Sets _appDataFolder, which OnStartup needs before it builds the palette path, and
        /// creates the folder on first run.
        /// </summary>
        private void InitAppDataFolder()
        {
            _appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppDataFolderName);
            if (!Directory.Exists(_appDataFolder))
            {
                Directory.CreateDirectory(_appDataFolder);
            }
        }

        /// <summary>
        /// Sends one measurement right away and returns whether it was sent. While tracking is off,
        /// it returns false without touching the tracker.
        /// </summary>
        public bool TrackMeasurement(IMeasurement measurement)
        {
            bool result = false;
            if (AllowAnalyticsTracking)
            {
                GoogleTracker.AddMeasurement(measurement);
                result = GoogleTracker.Track();
                if (result == false)
                {
                    Logger.Log("Application crashes track is not sent");
                }
            }
            return result;
        }
        /// <summary>
        /// Tracking stays off unless the machine-wide value AllowAnonymousReport converts to true.
        /// A missing key leaves it off, and a null value converts to false. A string like "True"
        /// parses to true, while one like "1" throws FormatException, which is logged and leaves
        /// tracking off.
        /// </summary>
        private void InitializeAnalyticsTrackingAvailability()
        {
            Logger.Log("InitializeAnalyticsTrackingAvailability called");
            AllowAnalyticsTracking = false;
            try
            {
                var regKey = RegistryHelper.SafeOpenSubKey(Registry.LocalMachine, "SOFTWARE\\Dratedex\\FC2PRO", false);
                if (regKey != null)
                {
                    AllowAnalyticsTracking = Convert.ToBoolean(RegistryHelper.SafeGetValue(regKey, "AllowAnonymousReport", null, RegistryValueOptions.None));
                }
            }
            catch (Exception ex)
            {
                Logger.Log(String.Format("InitializeAnalyticsTrackingAvailability failed : \n {0} \n", ex.Message));
            }
        }
        /// <summary>
        /// Reports each unhandled UI exception as two events with the same product, category,
        /// message and version. The first event carries the full exception text and the second
        /// carries only its Source. Text is URL-escaped before it goes into a measurement.
        /// </summary>
        void DispatcherOnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs args)
        {
            #region Analytics code
            IMeasurement measurement1 = new EventMeasurement(System.Uri.EscapeDataString(((App)App.Current).AppInfo.ProductName),
               "Exception", System.Uri.EscapeDataString(args.Exception.Message), System.Uri.EscapeDataString(args.Exception.ToString()),
               ((App)App.Current).AppInfo.ProductVersion, 0);
            (App.Current as App).TrackMeasurement(measurement1);

            IMeasurement measurement2 = new EventMeasurement(System.Uri.EscapeDataString(((App)App.Current).AppInfo.ProductName),
               "Exception", System.Uri.EscapeDataString(args.Exception.Message), System.Uri.EscapeDataString(args.Exception.Source),
               ((App)App.Current).AppInfo.ProductVersion, 0);
            (App.Current as App).TrackMeasurement(measurement2);
            #endregion
        }
    }
}

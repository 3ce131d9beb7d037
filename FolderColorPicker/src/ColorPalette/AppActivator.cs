/*
 * Drives product activation for the WPF app. ActivationViewModel owns an activation window and its
 * own LicenseManager, checks the stored license when it is constructed, and if the license is not
 * active shows the window and disables the main window. Entering a key queues a request with the
 * license manager. Its ActivationStatusUpdated event then moves the window to a success or error
 * state on the UI thread and reports success to analytics. LicenseManager gives its base class a
 * storage file, key provider, endpoints and version, and adds helpers that read network time over
 * NTP or the daytime protocol.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Common.Core.Serialization;
using Common.UI.Commands;
using Common.WinInterop.Helpers;
using Common.WinInterop.Serialization;
using FolderColorPicker;
using FolderColorPicker.Windows;
using GoogleAnalytics.MeasurementProtocol.Measurements;

namespace ColorPalette
{
    /// <summary>
    /// Window state changes in the event handler go through the application dispatcher with a
    /// synchronous Invoke, so the calling thread waits until the UI has updated.
    /// </summary>
    public sealed class ActivationViewModel : ActivationViewModelBase
    {
        /// <summary>
        /// A private instance created in the constructor, separate from the static
        /// LicenseManager.Instance.
        /// </summary>
        private readonly LicenseManager _licenseManager;

        private readonly ActivationWindow _activationWindow;

        public ActivationViewModel()
        {
            BuyCommand = new RelayCommand(OnBuyCommand, CanExecuteBuyCommand);
            ActivateCommand = new RelayCommand(OnActivateCommand, CanExecuteActivateCommand);

            // Created once and reused for every showing; its DataContext is this view model, so
            // the commands and InfoText bind here.
            _activationWindow = new ActivationWindow();
            _activationWindow.DataContext = this;
            _activationWindow.Closed += _activationWindow_Closed;

            _licenseManager = new LicenseManager();
            // Subscribed before any key can be submitted, because requests are only queued later
            // through ActivateCommand, so no result is missed.
            _licenseManager.ActivationStatusUpdated += _licenseManager_ActivationStatusUpdated;

            // Both conditions run the same activation check with the flag true, and the second
            // runs only when the first returns true. If either fails, the activation window opens
            // from within the constructor.
            if (CheckLicense(true) == false || _licenseManager.IsProductActivated(true) == false)
                ShowActivationWindow();
        }
        /// <summary>
        /// Default hint shown before any attempt; replaced by an error text when activation fails.
        /// </summary>
        private string _infoText = "Find your registration key in confirmation letter after purchase";

        public string WindowTitle { get { return "Folder Colorizer 2 Pro"; } }

        public ImageSource ApplicationIcon
        {
            get
            {
                // Returns null when no main window exists.
                if (System.Windows.Application.Current.MainWindow == null)
                    return null;

                return System.Windows.Application.Current.MainWindow.Icon;
            }
        }

        public string InfoText 
        { 
            get { return _infoText; }
            // The private setter raises PropertyChanged so the bound window text updates when an
            // error text arrives.
            private set
            {
                _infoText = value;
                OnPropertyChanged("InfoText");
            }
        }

        protected override FileVersionInfo Info
        {
            get { return ((App) System.Windows.Application.Current).AppInfo; }
        }

        protected override String BuyPageLink { get { return "https://dratedex.example/foldercolorizer2/"; } }

        protected override GoogleAnalytics.MeasurementProtocol.Tracker GoogleTracker
        {
            get { return ((App) System.Windows.Application.Current).GoogleTracker; }
        }

        /// <summary>
        /// On success the window shows the success state, the main window is re-enabled and an
        /// analytics event is sent. On failure the window shows the error state and InfoText gets
        /// the text for the manager's current error number.
        /// </summary>
        void _licenseManager_ActivationStatusUpdated(LicenseManagerBase source, ActivationResult e)
        {
            if(e.ActivationSucceeded == true)
            {
                // Invoke is synchronous, so the analytics event below is built only after the UI
                // has switched state.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {

                    _activationWindow.CurrentState = ActivationWindow.ActivationWindowState.SuccessCode;
                    if(Application.Current.MainWindow != null)
                        Application.Current.MainWindow.IsEnabled = true;
                }), DispatcherPriority.Normal);

                // Category, action and label are URI-escaped before sending; the product version
                // is passed unescaped.
                var evt = new EventMeasurement(
                                Uri.EscapeDataString(Info.ProductName),
                                "Registration",
                                Uri.EscapeDataString("Paid activation completed"),
                                Uri.EscapeDataString("Success"),
                                Info.ProductVersion);

                TrackMeasurement(evt);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    _activationWindow.CurrentState = ActivationWindow.ActivationWindowState.ErrorCode;

                    // The error number is read from the manager inside the dispatcher call, not
                    // taken from the event argument.
                    var errorNo = _licenseManager.AppLicenseManagerErrorNo;
                    this.InfoText = _licenseManager.ActivationErrorCodeText(errorNo);

                }), DispatcherPriority.Normal);
            }
        }


        public RelayCommand BuyCommand { get; set; }



        /// <summary>
        /// Opens the purchase page through the browser helper; CanExecuteBuyCommand always allows
        /// it.
        /// </summary>
        private void OnBuyCommand(object state)
        {
            var result = ProcessHelper.SafeStartBrowserLink(this.BuyPageLink);
        }

        public override RelayCommand ActivateCommand { get; set; }

        /// <summary>
        /// The parameter is the key text from the window. An empty string returns without a
        /// request, a null parameter throws on ToString, and a non-string parameter throws at the
        /// cast below.
        /// </summary>
        private void OnActivateCommand(object activationKey)
        {
            if (string.IsNullOrEmpty(activationKey.ToString())) return;

            // Activating is set synchronously before the request is queued, so a quick result's
            // success or error state cannot be overwritten by it.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                _activationWindow.CurrentState = ActivationWindow.ActivationWindowState.Activating;
            }));

            _licenseManager.QueueRequestForActivation((string)activationKey, null);
        }

        

        /// <summary>
        /// Returns false when no license manager exists; otherwise passes the flag to
        /// IsProductActivated.
        /// </summary>
        public bool CheckLicense(bool calledFromSerializationLoader)
        {
            if (_licenseManager != null)
                return _licenseManager.IsProductActivated(calledFromSerializationLoader);

            return false;
        }

        

        public void ShowActivationWindow()
        {
            ShowActivator();
        }

        void ShowActivator()
        {
            // Resets to key entry on each showing, so an earlier error or success screen is not
            // reused. This line runs on the calling thread, outside the dispatcher call.
            _activationWindow.CurrentState = ActivationWindow.ActivationWindowState.EnteringNumber;

            // Disabling the main window leaves the activation window as the only usable one until
            // the success handler re-enables it.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {                
                _activationWindow.Show();
                if (Application.Current.MainWindow != null)
                    Application.Current.MainWindow.IsEnabled = false;
            }));
        }

        bool CanExecuteBuyCommand(object obj)
        {
            return true;
        }

        bool CanExecuteActivateCommand(object obj)
        {
            return true;
        }

        /// <summary>
        /// After the window closes, a still-invalid license shuts the app down, but only when a
        /// main window exists.
        /// </summary>
        void _activationWindow_Closed(object sender, EventArgs e)
        {
            _activationWindow.Close();

            if (CheckLicense(true) == false )
                if(Application.Current.MainWindow != null)
                    Application.Current.Shutdown();
        }
    }

    /// <summary>
    /// Concrete license manager that also offers static helpers reading an external clock.
    /// </summary>
    public sealed class LicenseManager : LicenseManagerBase
    {
        /// <summary>
        /// License data is kept through an XML settings saver for license.dat under the name Folco
        /// and handed to the base through SettingsSaver.
        /// </summary>
        private readonly XmlFileSettingsSaver _licenseStorage = SettingsSaverFactory.GetFileSettingsSaver("license.dat", "Folco");
        public LicenseManager()
        {

        }
        
        /// <summary>
        /// Created when the class is first used; ActivationViewModel builds its own instance
        /// instead.
        /// </summary>
        private static LicenseManager _sharedManager = new LicenseManager();
        public static LicenseManager Instance { get { return _sharedManager; } }

        /// <summary>
        /// Returns a new PublicKeyProvider on each access.
        /// </summary>
        public override PublicKeyProviderBase KeyProvider
        {
            get
            {
                return new PublicKeyProvider();
            }
        }

        public override string ActivationUrl { get { return "http://hook.dratedex.example/license-inapp.php"; } }

        public override string ProductDomain
        {
            get
            {
                return "fcpro.win";
            }
        }

        public event System.Action<bool> StatusChanged;

        public override SettingsSaverBase SettingsSaver { get { return _licenseStorage; } }

        public override Version AppVersion
        {
            get
            {
                // Version of the assembly that contains this class.
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        /// <summary>
        /// Packs the three out-values of the base GetLicenseData into one LicenseInfo, passing the
        /// flag through unchanged.
        /// </summary>
        public LicenseInfo GetLicenseInfo(bool calledFromSettingsLoader)
        {
            var state = new LicenseInfo();

            String rawLicenseType;
            DateTime? expirationDate;
            Version expirationVersion;
            base.GetLicenseData(out rawLicenseType, out expirationDate, out expirationVersion, calledFromSettingsLoader);

            state.RawLicenseType = rawLicenseType;
            state.ExpirationData = expirationDate;
            state.ExpirationVersion = expirationVersion;

            return state;
        }



        /// <summary>
        /// Get NTP time from windows server
        /// </summary>        
        public static DateTime GetNtpTime()
        {
            // Returned when no server gives a usable reply, so a result in year 1900 means
            // failure.
            var defaultDateTime = new DateTime(1900, 1, 1);

            string[] serverNames = { "time.windows.com" };

            // Only one server is listed, so any failure in the exchange falls straight to the
            // default.
            foreach (var ntpServer in serverNames)
            {
                try
                {
                    // NTP message size (RFC 2030)
                    var ntpData = new byte[48];

                    //Setting the Leap Indicator, Version Number and Mode values
                    ntpData[0] = 0x1B; //LI = 0 (no warning), VN = 3 (IPv4 only), Mode = 3 (Client Mode)

                    // Uses the first address the DNS lookup returns.
                    var addresses = System.Net.Dns.GetHostEntry(ntpServer).AddressList;

                    //The UDP port number assigned to NTP is 123
                    var ipEndPoint = new IPEndPoint(addresses[0], 123);
                    //NTP uses UDP
                    var timeoutSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    // Receive throws after two seconds without a reply, and the catch below
                    // swallows it.
                    timeoutSocket.ReceiveTimeout = 2000;
                    var socket = timeoutSocket;

                    socket.Connect(ipEndPoint);

                    var bytesSent = socket.Send(ntpData);
                    // The reply overwrites the 48-byte request buffer.
                    var bytesReceived = socket.Receive(ntpData);
                    socket.Close();
                    //Offset to get to the "Transmit Timestamp" field (time at which the reply 
                    //departed the server for the client, in 64-bit timestamp format."
                    const byte serverReplyTime = 40;

                    //Get the seconds part
                    ulong intPart = BitConverter.ToUInt32(ntpData, serverReplyTime);

                    //Get the seconds fraction
                    ulong fractPart = BitConverter.ToUInt32(ntpData, serverReplyTime + 4);

                    //Convert From big-endian to little-endian
                    intPart = SwapEndianness(intPart);
                    fractPart = SwapEndianness(fractPart);

                    // Converts the 32.32 fixed-point timestamp to milliseconds. The fraction is
                    // scaled by 1000/2^32, so a fraction of 0x80000000 adds 500 ms.
                    var milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);

                    //**UTC** time
                    var networkDateTime = (new DateTime(1900, 1, 1)).AddMilliseconds((long)milliseconds);

                    // An all-zero timestamp gives exactly 1900-01-01, which this test rejects so
                    // the default is returned.
                    if (networkDateTime.Year > 1900)
                    {
                        return networkDateTime;
                    }
                }
                catch (Exception)
                {
                }
            }
            return defaultDateTime;   
        }

        /// <summary>
        /// Single attempt with no exception handling, so DNS, socket and timeout errors reach the
        /// caller. Unlike GetNtpTime, its result is marked as UTC.
        /// </summary>
        public static DateTime GetNtpTimeOnce()
        {
            // NTP message size (RFC 2030)
            var ntpData = new byte[48];

            //Setting the Leap Indicator, Version Number and Mode values
            ntpData[0] = 0x1B; //LI = 0 (no warning), VN = 3 (IPv4 only), Mode = 3 (Client Mode)

            var addresses = Dns.GetHostEntry("time.windows.com").AddressList;

            //The UDP port number assigned to NTP is 123
            var ipEndPoint = new IPEndPoint(addresses[0], 123);
            //NTP uses UDP
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

            socket.Connect(ipEndPoint);

            //Stops code hang if NTP is blocked
            socket.ReceiveTimeout = 3000;


            var bytesSent = socket.Send(ntpData);
            var bytesReceived = socket.Receive(ntpData);
            socket.Close();

            //Offset to get to the "Transmit Timestamp" field (time at which the reply 
            //departed the server for the client, in 64-bit timestamp format."
            const byte serverReplyTime = 40;

            //Get the seconds part
            ulong intPart = BitConverter.ToUInt32(ntpData, serverReplyTime);

            //Get the seconds fraction
            ulong fractPart = BitConverter.ToUInt32(ntpData, serverReplyTime + 4);

            //Convert From big-endian to little-endian
            intPart = SwapEndianness(intPart);
            fractPart = SwapEndianness(fractPart);

            // Same fixed-point conversion as in GetNtpTime.
            var milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);

            //**UTC** time
            var networkDateTime = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)
                .AddMilliseconds((long)milliseconds);

            return networkDateTime;
        }

        /// <summary>
        /// Reverses the byte order of the low 32 bits and drops any higher bits; e.g. 0x11223344
        /// becomes 0x44332211.
        /// </summary>
        static uint SwapEndianness(ulong x)
        {
            return (uint)(((x & 0x000000ff) << 24) +
                           ((x & 0x0000ff00) << 8) +
                           ((x & 0x00ff0000) >> 8) +
                           ((x & 0xff000000) >> 24));
        }

        /// <summary>
        /// Local time, not UTC; GetNistTime falls back to it.
        /// </summary>
        static DateTime GetMachineTime()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// Gets the current DateTime from one of the Atomic Clock Servers
        /// </summary>
        public static DateTime GetNistTime()
        {
            var dateTime = DateTime.Now;
            // Seeding from the current millisecond varies the server choice between calls.
            var random = new Random(dateTime.Millisecond);
            var result = GetMachineTime();
            var servers = new[]
            {
                "nist1-ny.ustiming.org",
                "time-a.nist.gov",
                "nist1-chi.ustiming.org",
                "time.nist.gov",
                "ntp-nist.ldsbc.edu",
                "nist1-la.ustiming.org"
            };

            // Up to five attempts, each against a randomly chosen server, so one server may be
            // tried more than once. An exception or a malformed reply moves on to the next
            // attempt.
            for (int attempt = 0; attempt < 5; attempt++)
            {
                try
                {
                    // Reads the daytime reply over TCP port 13 until the server closes the
                    // connection.
                    using (var reader =
                        new StreamReader(new TcpClient(servers[random.Next(0, servers.Length)], 13).GetStream()))
                    {
                        string input = reader.ReadToEnd();
                        reader.Close();

                        // Requires more than 47 characters and the marker UTC(NIST) starting at
                        // position 38.
                        if (input.Length <= 47 || !input.Substring(38, 9).Equals("UTC(NIST)"))
                            continue;

                        // Fixed positions hold a five-digit day number at 1, then two-digit year,
                        // month, day, hour, minute and second; a non-numeric field throws and
                        // discards the attempt.
                        int jd = int.Parse(input.Substring(1, 5));
                        int yr = int.Parse(input.Substring(7, 2));
                        int mo = int.Parse(input.Substring(10, 2));
                        int dy = int.Parse(input.Substring(13, 2));
                        int hr = int.Parse(input.Substring(16, 2));
                        int mm = int.Parse(input.Substring(19, 2));
                        int sc = int.Parse(input.Substring(22, 2));

                        // Picks the century from the day number: above 51544 the two-digit year
                        // gets 2000 added, otherwise 1999. For example, year field 24 with day
                        // number 60000 gives 2024.
                        if (jd > 51544)
                        {
                            yr += 2000;
                        }
                        else
                        {
                            yr += 1999;
                        }

                        // Built with unspecified kind; if every attempt fails, the local machine
                        // time from above is returned instead.
                        result = new DateTime(yr, mo, dy, hr, mm, sc);
                        break;
                    }
                }
                catch (Exception)
                {
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Returns a fixed PEM-formatted public key string unchanged.
    /// </summary>
    public sealed class PublicKeyProvider : PublicKeyProviderBase
    {
        private const string KeyText =
            "\r\n-----BEGIN PUBLIC KEY-----\r\n" +
            "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEApAa+ugjQ9bk84IvU5VZs\r\n" +
            "9W9M9ickXD9bwk4bu3PBtByb0VrnhzPamNX0lZk0bQ9BBpEyQfxqrqnL/AOgj1nZ\r\n" +
            "6jrteKqqV1AEz/yWUCwukOB1U5Vps3JDquPW/7F+FMc3nAel2F4RhZc3T6FnZDIM\r\n" +
            "VAklhX8VKHDQHth8cQDpL7mHurVT5LL3b0+psLDuXBAZksVXeDo22dGYSUgspslm\r\n" +
            "Lkd5bS3XRoxBGIMj4U5hOeCu3q4aNCmJuS3WXji0fecM0mgG9szt8BS6SyCBPSIZ\r\n" +
            "rFEb4E7iyYDjrH42VIGdxfuAIqZMBpvydAbk2uMDGk50xSvaOiYV5heJM/L0LL49\r\n" +
            "SwIDAQAB\r\n" +
            "-----END PUBLIC KEY-----\r\n";

        public override string PublicKey { get { return KeyText; } }
    }

    /// <summary>
    /// Returns fixed base64 key lines, without PEM header or footer, through PublicKey.
    /// </summary>
    internal sealed class ProductPublicKeyProvider : ProductKeyProviderBase
    {
        private const string KeyText =
            "\r\n" +
            "MIIBtjCCASsGByqGSM44BAEwggEeAoGBAKnPg1CSCSOuQRrhOwFs9P6P8Sic0/ur\r\n" +
            "QL35TY5zBWkQArQX8YhJb4DfZkzQ73toUHlABJxqx7MtFv4XhNFnT6fNAqMIlsUl\r\n" +
            "0x5bKVDr78YgwgK7I/TLAtw3EMejrWJlRAzCNiuYoHbfNODNsinM1yUL8hb2Cx8Y\r\n" +
            "aPf5XHGjsKAtAhUA5p6FCQ/U9ZigoTv8BWSORy7Q7e8CgYA2wE7lrXLKn/tHVijc\r\n" +
            "wChG1Kjo2PMDpNaiWcJnITBs+04QEyyDO4duujvR9YBXs1emHQoVXKnA2KlBkz8c\r\n" +
            "egZtP49z+j1nOZR9EKxgMa7iEkT06ZkHOLZTIS+4TuV9Iwl3qUr4FNG8OURZlHwv\r\n" +
            "kEHBraN4HclLRJ6DHXzP9EkIVwOBhAACgYBH8bQBCuCulgNAjWbCLcRK+ph9Tk9l\r\n" +
            "IU73d3QO+Qs9N9UP/46AAmB+0K/B4twmj0eNr6KjVjEdgi6cMD+21iMnlLarvHGu\r\n" +
            "6aH0WIAcTpJkZ7iz2gJ2Ki0Cw184Ngb0qTgiv8hv/tQg9QohUEszqSFHjCvBJRr2\r\n" +
            "x5p+9UrGGWqTww==\r\n";

        public override string PublicKey
        {
            get { return KeyText; }
        }

    }

}

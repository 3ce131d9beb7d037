using System;
using Common.Core;
using Common.Core.Serialization;
using Licensing;

// ReSharper disable once CheckNamespace
namespace ColorPalette
{
    /// <summary>
    /// The program's licence manager. Activation, the saved licence file and the licence checks
    /// run through Licensing.LicenseActivatorBase; this class gives them the names the program
    /// calls and builds the activator's settings from the few values a product supplies.
    /// </summary>
    public abstract class LicenseManagerBase
    {
        private LicenseActivator _activator;
        private ApiException _lastError;

        /// <summary>
        /// Raised, possibly on a worker thread, when a queued activation succeeded (the licence is
        /// then saved) or failed (AppLicenseManagerErrorNo then names the failure).
        /// </summary>
        public event EventHandler<LicenseManagerBase, ActivationResult> ActivationStatusUpdated;

        public abstract PublicKeyProviderBase KeyProvider { get; }

        /// <summary>The licence service address; the request paths are appended to it.</summary>
        public abstract string ActivationUrl { get; }

        /// <summary>Names the product to the licence service and salts the licence's machine hash.</summary>
        public abstract string ProductDomain { get; }

        public abstract SettingsSaverBase SettingsSaver { get; }

        public abstract Version AppVersion { get; }

        /// <summary>
        /// The program's key under HKEY_LOCAL_MACHINE, where the installer keeps the appGuid and
        /// InstallKey values the hardware id is built from (App reads its own settings there too).
        /// </summary>
        protected virtual string RegistryKeyPath { get { return @"SOFTWARE\Dratedex\FC2PRO"; } }

        /// <summary>Error code of the last failed activation (the service's code, or -1); 0 after a success.</summary>
        public int AppLicenseManagerErrorNo { get; private set; }

        /// <summary>
        /// Created on first use, so the derived class is fully constructed when its values are read.
        /// </summary>
        private LicenseActivator Core
        {
            get
            {
                lock (this)
                    return _activator ?? (_activator = new LicenseActivator(this));
            }
        }

        /// <summary>
        /// Sends the key to the licence service on a worker thread; the answer comes through
        /// ActivationStatusUpdated.
        /// </summary>
        public void QueueRequestForActivation(string activationKey, string email)
        {
            Core.ActivateAsync(activationKey, email);
        }

        /// <summary>
        /// Reads the stored licence (from the file when forceReload is set, else the cached one).
        /// A licence that is missing or does not verify reads as type "None".
        /// </summary>
        protected void GetLicenseData(out string rawLicenseType, out DateTime? expirationDate,
            out Version expirationVersion, bool forceReload)
        {
            Core.GetLicenseData(out rawLicenseType, out expirationDate, out expirationVersion, forceReload);
        }

        /// <summary>
        /// True when the stored licence verifies, has a type other than "None" and has expired
        /// neither by date nor by version (a limit of "2.5" covers every 2.5.x).
        /// </summary>
        public bool IsProductActivated(bool forceReload)
        {
            string type;
            DateTime? expirationDate;
            Version expirationVersion;
            GetLicenseData(out type, out expirationDate, out expirationVersion, forceReload);

            if (string.IsNullOrEmpty(type) || type == "None")
                return false;
            if (expirationDate.HasValue && expirationDate.Value < DateTime.Now)
                return false;
            if (expirationVersion != null && AppVersion > new Version(expirationVersion.Major, expirationVersion.Minor,
                    expirationVersion.Build < 0 ? int.MaxValue : expirationVersion.Build,
                    expirationVersion.Revision < 0 ? int.MaxValue : expirationVersion.Revision))
                return false;
            return true;
        }

        public bool IsActivated(bool forceReload)
        {
            return IsProductActivated(forceReload);
        }

        public bool ActivationStatus(bool forceReload)
        {
            return IsProductActivated(forceReload);
        }

        /// <summary>
        /// The text of the last failure when errorNo is its code (the service's reason, as
        /// ApiException words it), else a general text with the number.
        /// </summary>
        public string ActivationErrorCodeText(int errorNo)
        {
            var error = _lastError;
            var text = error != null && errorNo == AppLicenseManagerErrorNo ? error.ToString() : null;
            return string.IsNullOrEmpty(text) ? string.Format("Activation failed (error {0}).", errorNo) : text;
        }

        private void OnActivationStatus(ApiException error)
        {
            _lastError = error;
            AppLicenseManagerErrorNo = error == null ? 0 : error.ShiningErrorCode ?? -1;
            ActivationStatusUpdated?.Invoke(this, new ActivationResult(error == null));
        }

        /// <summary>
        /// The Licensing activator behind the manager: requests go to
        /// ActivationUrl/ProductDomain/major version/license, and the licence is kept through the
        /// manager's SettingsSaver and checked against its KeyProvider.
        /// </summary>
        private sealed class LicenseActivator : LicenseActivatorBase
        {
            private readonly LicenseManagerBase _owner;

            public LicenseActivator(LicenseManagerBase owner) : base(owner.RegistryKeyPath)
            {
                _owner = owner;
                Activated += (sender, e) => _owner.OnActivationStatus(null);
                ActivationFailed += error => _owner.OnActivationStatus(error);
            }

            public override void Activate(string activationCode, string email = null)
            {
                SendActivationRequest(activationCode, email);
            }

            public void GetLicenseData(out string type, out DateTime? expirationDate, out Version expirationVersion,
                bool forceReload)
            {
                GetLicenseDetails(out type, out expirationDate, out expirationVersion, forceReload);
            }

            protected override SettingsSaverBase SettingsSaver { get { return _owner.SettingsSaver; } }
            protected override string ProductName { get { return _owner.ActivationUrl.TrimEnd('/'); } }
            protected override string ProductGuid { get { return _owner.ProductDomain; } }
            protected override string ProductPrefix { get { return _owner.AppVersion.Major.ToString(); } }
            protected override string ProductId { get { return _owner.ProductDomain; } }
            protected override string ProductSecret { get { return _owner.ProductDomain + "/" + _owner.AppVersion; } }
            protected override Version ProductVersion { get { return _owner.AppVersion; } }
            protected override IdentifierBase PublicKeyHolder { get { return _owner.KeyProvider; } }
            protected override string Salt { get { return _owner.ProductDomain; } }
        }
    }
}

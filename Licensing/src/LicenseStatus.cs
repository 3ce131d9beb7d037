/*
 * Holds a fixed snapshot of licensing flags, an activation number and an optional exception, all
 * set once through the constructor. Each public flag property ORs its own field with the next
 * property down the chain, so a flag set later in the chain makes every earlier property true as
 * well.
 */
using System;

namespace Licensing
{
    public class LicenseStatus
    {
        private readonly bool isActivated;
        private readonly bool isOfflineActivated;
        private readonly bool isTrialActive;
        private readonly bool isDemoActive;
        private readonly bool isLegacyActive;
        private readonly bool isOnlineActive;
        private readonly bool isLicensedLocally;
        private readonly bool isLicenseFileValid;
        private readonly bool isLicenseKeySavedToFile;
        private readonly Exception error;
        private readonly string activationNumber;

        /// <summary>
        /// Every flag defaults to false, so callers pass only the states that hold; error defaults
        /// to null.
        /// </summary>
        public LicenseStatus(string activationNumber, bool activated = false, bool offlineActivated = false, bool trialActive = false, bool demoActive = false, bool legacyActive = false, bool onlineActive = false, bool licensedLocally = false, bool licenseFileValid = false, bool licenseKeySavedToFile = false, Exception error = null)
        {
            this.activationNumber = activationNumber;
            isActivated = activated;
            isOfflineActivated = offlineActivated;
            isTrialActive = trialActive;
            isDemoActive = demoActive;
            isLegacyActive = legacyActive;
            isOnlineActive = onlineActive;
            isLicensedLocally = licensedLocally;
            isLicenseFileValid = licenseFileValid;
            isLicenseKeySavedToFile = licenseKeySavedToFile;
            this.error = error;
        }

        /// <summary>
        /// For example, constructing with only licenseKeySavedToFile true makes IsLicenseFileValid,
        /// IsLicensedLocally and every property above them up to IsActivated return true.
        /// Constructing with only trialActive true leaves IsDemoActive and the properties below it
        /// false.
        /// </summary>
        public bool IsActivated => isActivated || IsOfflineActivated;

        public bool IsOfflineActivated => isOfflineActivated || IsTrialActive;

        public bool IsTrialActive => isTrialActive || IsDemoActive;

        public bool IsDemoActive => isDemoActive || IsLegacyActive;

        public bool IsLegacyActive => isLegacyActive || IsOnlineActive;

        public bool IsOnlineActive => isOnlineActive || IsLicensedLocally;

        public bool IsLicensedLocally => isLicensedLocally || IsLicenseFileValid;

        public bool IsLicenseFileValid => isLicenseFileValid || IsLicenseKeySavedToFile;

        public bool IsLicenseKeySavedToFile => isLicenseKeySavedToFile;

        public bool HasSavedKey => IsLicenseKeySavedToFile;

        public Exception Error => error;

        public string ActivationNumber => activationNumber;
    }
}

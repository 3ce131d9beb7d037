using System;
using Common.WinInterop.Serialization;
using Licensing;

// ReSharper disable once CheckNamespace
namespace ColorPalette
{
    /// <summary>
    /// What LicenseManagerBase.ActivationStatusUpdated reports.
    /// </summary>
    public sealed class ActivationResult
    {
        public ActivationResult(bool activationSucceeded)
        {
            ActivationSucceeded = activationSucceeded;
        }

        public bool ActivationSucceeded { get; private set; }
    }

    /// <summary>
    /// The stored licence's values as LicenseManagerBase reads them ("None" when none verifies).
    /// </summary>
    public sealed class LicenseInfo
    {
        public string RawLicenseType { get; set; }

        public DateTime? ExpirationData { get; set; }

        public Version ExpirationVersion { get; set; }
    }

    /// <summary>
    /// The PEM (RSA) key that licence signatures are checked against and activation data is
    /// encrypted with.
    /// </summary>
    public abstract class PublicKeyProviderBase : IdentifierBase
    {
        public abstract string PublicKey { get; }

        public override string Identifier
        {
            get { return PublicKey; }
        }
    }

    /// <summary>
    /// The DER (DSA) key, in Base64, that downloaded updates are verified against.
    /// </summary>
    public abstract class ProductKeyProviderBase : UpdateInstaller
    {
        public abstract string PublicKey { get; }

        public override string Label
        {
            get { return PublicKey; }
        }
    }

    /// <summary>
    /// The program's identity, which also names its single-instance channel.
    /// </summary>
    public abstract class AppIdentityBase : ChannelConfig
    {
        public abstract override string CompanyName { get; set; }

        public abstract override string ProductName { get; set; }
    }
}

using System;
using Licensing;

// ReSharper disable once CheckNamespace
namespace ColorPalette
{
    /// <summary>
    /// Where AppUpdater looks for updates, and which versions count as newer.
    /// </summary>
    public abstract class UpdateSourceBase
    {
        public abstract string AppcastUrl { get; }

        public abstract string TestAppcastUrl { get; }

        public abstract Version GetCurrentVersion();

        public abstract bool IsNewerVersion(Version value);
    }

    /// <summary>
    /// Where AppUpdater puts the downloaded installer, the key it must be signed with, and how it
    /// is run.
    /// </summary>
    public abstract class UpdateHostBase
    {
        public abstract string InstallerDirectory { get; }

        public abstract string InstallerFileName { get; }

        public abstract UpdateInstaller Installer { get; }

        public abstract void RunInstaller(string path);
    }

    /// <summary>
    /// The key a downloaded installer's DSA signature is verified against (its Label, DER in Base64).
    /// </summary>
    public abstract class UpdateInstaller : ComponentBase
    {
    }

    public sealed class DownloadProgressEventArgs : EventArgs
    {
        public DownloadProgressEventArgs(double percentDownloaded)
        {
            PercentDownloaded = percentDownloaded;
        }

        /// <summary>Part of the file received so far, 0..1 (0 while the size is unknown).</summary>
        public double PercentDownloaded { get; private set; }
    }

    /// <summary>
    /// Why an update failed: Failed (the check or the download) or Tampered (the download's
    /// signature does not verify).
    /// </summary>
    public sealed class UpdateErrorInfo
    {
        public UpdateErrorInfo(UpdateResult.UpdateReason reason)
        {
            Reason = reason;
        }

        public UpdateResult.UpdateReason Reason { get; private set; }
    }
}

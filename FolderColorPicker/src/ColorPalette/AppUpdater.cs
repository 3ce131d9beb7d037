using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using Common.Core.Helpers;
using Licensing;

// ReSharper disable once CheckNamespace
namespace ColorPalette
{
    /// <summary>
    /// Reads the source's appcast, offers the newest item newer than the running version,
    /// downloads it into the host's installer file, verifies its DSA signature against the host's
    /// key and only then runs it. All work runs on worker threads; handlers must marshal to the UI.
    /// </summary>
    public sealed class AppUpdater
    {
        private readonly string _name;
        private readonly UpdateSourceBase _source;
        private readonly UpdateHostBase _host;
        private AppcastItem _update;
        private InternetHelper _download;

        public AppUpdater(string name, UpdateSourceBase source, UpdateHostBase host)
        {
            _name = name;
            _source = source;
            _host = host;
        }

        /// <summary>The appcast holds a newer version; DownloadUpdate fetches it.</summary>
        public event EventHandler OnUpdateNeeded;

        public event EventHandler<DownloadProgressEventArgs> OnDownloadProgressChanged;

        /// <summary>True once the verified installer was started; false when the download was cancelled.</summary>
        public event Action<bool> OnDownloadComplete;

        public event Action<Exception, UpdateErrorInfo> OnErrorOccurred;

        /// <summary>Checks the appcast on a worker thread; the task ends when the check has.</summary>
        public Task RunAsync()
        {
            return Task.Factory.StartNew(CheckForUpdate);
        }

        /// <summary>
        /// Downloads the update found by the last check on a worker thread; does nothing when there is none.
        /// </summary>
        public Task DownloadUpdate()
        {
            var item = _update;
            if (item == null)
                return Task.FromResult(0);

            var download = _download = CreateHelper();
            download.DownloadProgressChanged += (sender, e) => OnDownloadProgressChanged?.Invoke(this,
                new DownloadProgressEventArgs(e.TotalSize > 0 ? (double)e.DownloadedSize / e.TotalSize : 0));
            return Task.Factory.StartNew(() => Download(item, download));
        }

        public void CancelDownload()
        {
            var download = _download;
            if (download != null)
                download.CancelDownload();
        }

        private InternetHelper CreateHelper()
        {
            return new InternetHelper { UserAgent = _name + "/" + _source.GetCurrentVersion() };
        }

        private void CheckForUpdate()
        {
            try
            {
                var response = CreateHelper().SendGETRequestWithResponse(_source.AppcastUrl);
                if (!response.Successful)
                    throw response.Error;

                var appcast = new XmlDocument();
                using (var data = response.Data)
                    appcast.Load(data);

                AppcastItem newest = null;
                Version newestVersion = null;
                foreach (XmlNode node in appcast.GetElementsByTagName("item"))
                {
                    var item = new AppcastItem(node);
                    Version version;
                    if (!Version.TryParse(item.Version, out version) || !_source.IsNewerVersion(version))
                        continue;
                    if (newestVersion == null || version > newestVersion)
                    {
                        newest = item;
                        newestVersion = version;
                    }
                }

                _update = newest;
                if (newest != null)
                    OnUpdateNeeded?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                OnErrorOccurred?.Invoke(ex, new UpdateErrorInfo(UpdateResult.UpdateReason.Failed));
            }
        }

        private void Download(AppcastItem item, InternetHelper download)
        {
            var path = Path.Combine(_host.InstallerDirectory, _host.InstallerFileName);
            try
            {
                Directory.CreateDirectory(_host.InstallerDirectory);
                RequestCompletedEventArgs response;
                using (var file = File.Create(path))
                    response = download.SendGETRequestWithResponse(item.Url, file);
                if (!response.Successful)
                    throw response.Error;

                if (download.IsDownloadCanceled)
                {
                    File.Delete(path);
                    OnDownloadComplete?.Invoke(false);
                    return;
                }

                // An installer that does not verify against the product key is deleted, never run.
                if (!SignatureVerifier.VerifyFileSignature(path, item.Signature, _host.Installer))
                {
                    File.Delete(path);
                    OnErrorOccurred?.Invoke(new InvalidDataException("The update's signature does not match the product key."),
                        new UpdateErrorInfo(UpdateResult.UpdateReason.Tampered));
                    return;
                }

                _host.RunInstaller(path);
                OnDownloadComplete?.Invoke(true);
            }
            catch (Exception ex)
            {
                OnErrorOccurred?.Invoke(ex, new UpdateErrorInfo(UpdateResult.UpdateReason.Failed));
            }
        }
    }
}

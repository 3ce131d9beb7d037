/*
 * Holds the update window's title, icon, download progress and error text; each setter stores its
 * value, then raises PropertyChanged with that property's name so bound controls reread it, while
 * derived classes supply the version info through Info.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Media;

// ReSharper disable once CheckNamespace
namespace ColorPalette
{
    /// <summary>
    /// Bindable base of the update window's view model.
    /// </summary>
    public abstract class UpdateViewModelBase : INotifyPropertyChanged
    {
        private string _windowTitle;
        private ImageSource _applicationIcon;
        /// <summary>
        /// Kept in percent (0..100), unlike DownloadProgressEventArgs' 0..1 fraction, so a reported
        /// 0.25 is stored here as 25.
        /// </summary>
        private double _downloadProgress;
        private string _errorText;

        public event PropertyChangedEventHandler PropertyChanged;

        public string WindowTitle
        {
            get { return _windowTitle; }
            // The name passed must match the property name exactly, or bindings to it are not
            // refreshed.
            set { _windowTitle = value; OnPropertyChanged("WindowTitle"); }
        }

        public ImageSource ApplicationIcon
        {
            get { return _applicationIcon; }
            set { _applicationIcon = value; OnPropertyChanged("ApplicationIcon"); }
        }

        /// <summary>Percent downloaded, 0..100.</summary>
        public double DownloadProgress
        {
            get { return _downloadProgress; }
            set { _downloadProgress = value; OnPropertyChanged("DownloadProgress"); }
        }

        public string ErrorText
        {
            get { return _errorText; }
            set { _errorText = value; OnPropertyChanged("ErrorText"); }
        }

        protected abstract FileVersionInfo Info { get; }

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the null-conditional call does nothing instead of throwing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

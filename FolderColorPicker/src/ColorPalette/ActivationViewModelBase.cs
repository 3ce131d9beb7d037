using System;
using System.ComponentModel;
using System.Diagnostics;
using Common.UI.Commands;
using FolderColorPicker;
using GoogleAnalytics.MeasurementProtocol;
using GoogleAnalytics.MeasurementProtocol.Measurements;

// ReSharper disable once CheckNamespace
namespace ColorPalette
{
    /// <summary>
    /// Bindable base of the activation window's view model: the application info, the buy page,
    /// the activate command and the analytics it reports through.
    /// </summary>
    public abstract class ActivationViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected abstract FileVersionInfo Info { get; }

        protected abstract String BuyPageLink { get; }

        protected abstract Tracker GoogleTracker { get; }

        public abstract RelayCommand ActivateCommand { get; set; }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sends the measurement through GoogleTracker; like App.TrackMeasurement it sends nothing
        /// and returns false unless anonymous reporting was allowed.
        /// </summary>
        protected bool TrackMeasurement(IMeasurement measurement)
        {
            var app = System.Windows.Application.Current as App;
            var tracker = GoogleTracker;
            if (app == null || !app.AllowAnalyticsTracking || tracker == null)
                return false;

            tracker.AddMeasurement(measurement);
            return tracker.Track();
        }
    }
}

// Stand-in for the Google Analytics Measurement Protocol client: not the real library, only the
// members the program calls. Each measurement renders itself as Measurement Protocol query text.
using System;
using System.Text;
using Microsoft.Win32;

namespace GoogleAnalytics.MeasurementProtocol.Measurements
{
    public interface IMeasurement
    {
        /// <summary>The measurement's parameters as query text, e.g. "t=event&amp;ec=UI".</summary>
        string GetQueryText();
    }

    /// <summary>
    /// The parameters sent with every hit: protocol version, tracking id and a client id kept under
    /// HKEY_CURRENT_USER\registryPath (created on first use).
    /// </summary>
    public sealed class GeneralMeasurements : IMeasurement
    {
        private readonly string _trackingId;
        private readonly string _version;
        private readonly string _registryPath;
        private string _clientId;

        public GeneralMeasurements(string trackingId, string version, string registryPath)
        {
            _trackingId = trackingId;
            _version = version;
            _registryPath = registryPath;
        }

        public string ClientId
        {
            get
            {
                if (_clientId == null)
                {
                    try
                    {
                        using (var key = Registry.CurrentUser.CreateSubKey(_registryPath))
                        {
                            _clientId = key.GetValue("ClientId") as string;
                            if (string.IsNullOrEmpty(_clientId))
                            {
                                _clientId = Guid.NewGuid().ToString();
                                key.SetValue("ClientId", _clientId);
                            }
                        }
                    }
                    catch
                    {
                        _clientId = Guid.NewGuid().ToString();
                    }
                }
                return _clientId;
            }
        }

        public string GetQueryText()
        {
            return "v=" + Uri.EscapeDataString(_version) + "&tid=" + Uri.EscapeDataString(_trackingId) + "&cid=" + ClientId;
        }
    }

    /// <summary>
    /// An event hit. The text fields are put in as given (the callers escape them); the version is
    /// escaped here.
    /// </summary>
    public sealed class EventMeasurement : IMeasurement
    {
        private readonly string _applicationName;
        private readonly string _category;
        private readonly string _action;
        private readonly string _label;
        private readonly string _applicationVersion;
        private readonly int? _value;

        public EventMeasurement(string applicationName, string category, string action, string label,
            string applicationVersion, int? value = null)
        {
            _applicationName = applicationName;
            _category = category;
            _action = action;
            _label = label;
            _applicationVersion = applicationVersion;
            _value = value;
        }

        public string GetQueryText()
        {
            var text = new StringBuilder("t=event");
            text.Append("&an=").Append(_applicationName);
            text.Append("&ec=").Append(_category);
            text.Append("&ea=").Append(_action);
            text.Append("&el=").Append(_label);
            text.Append("&av=").Append(Uri.EscapeDataString(_applicationVersion ?? string.Empty));
            if (_value.HasValue)
                text.Append("&ev=").Append(_value.Value);
            return text.ToString();
        }
    }
}

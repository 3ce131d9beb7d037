// Stand-in for the Google Analytics Measurement Protocol client: not the real library, only the
// members the program calls. The endpoint hits are posted to comes from this setting.
using System.Configuration;

namespace GoogleAnalytics
{
    public static class TrackerSettings
    {
        public const string EndpointSettingName = "GoogleAnalyticsEndpoint";
        public const string DefaultEndpoint = "https://www.google-analytics.com/collect";

        /// <summary>
        /// The collect URL; the appSettings value GoogleAnalyticsEndpoint (for example
        /// http://127.0.0.1:8080/collect) replaces the default.
        /// </summary>
        public static string Endpoint
        {
            get
            {
                var value = ConfigurationManager.AppSettings[EndpointSettingName];
                return string.IsNullOrEmpty(value) ? DefaultEndpoint : value;
            }
        }
    }
}

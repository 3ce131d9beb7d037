// Stand-in for the Google Analytics Measurement Protocol client: not the real library, only the
// members the program calls. Track posts each queued measurement to TrackerSettings.Endpoint.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using GoogleAnalytics.MeasurementProtocol.Measurements;

namespace GoogleAnalytics.MeasurementProtocol
{
    public class Tracker
    {
        private readonly GeneralMeasurements _general;
        private readonly List<IMeasurement> _pending = new List<IMeasurement>();

        public Tracker(GeneralMeasurements general)
        {
            _general = general;
        }

        public void AddMeasurement(IMeasurement measurement)
        {
            lock (_pending)
                _pending.Add(measurement);
        }

        /// <summary>
        /// Posts every queued measurement, one hit each (general parameters first), and empties the
        /// queue. Answers true only when every hit was accepted with a 2xx status.
        /// </summary>
        public bool Track()
        {
            IMeasurement[] hits;
            lock (_pending)
            {
                hits = _pending.ToArray();
                _pending.Clear();
            }

            var accepted = true;
            foreach (var hit in hits)
            {
                try
                {
                    var body = Encoding.UTF8.GetBytes(_general.GetQueryText() + "&" + hit.GetQueryText());
                    var request = (HttpWebRequest)WebRequest.Create(TrackerSettings.Endpoint);
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = body.Length;
                    using (var stream = request.GetRequestStream())
                        stream.Write(body, 0, body.Length);
                    using (var response = (HttpWebResponse)request.GetResponse())
                        accepted &= (int)response.StatusCode >= 200 && (int)response.StatusCode < 300;
                }
                catch (Exception)
                {
                    accepted = false;
                }
            }
            return accepted;
        }
    }
}

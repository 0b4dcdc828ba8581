// Stand-in for the maker's telemetry client, whose service isn't rebuilt: it appends one line
// per event to a file in the system temp folder and sends nothing. See README.md.
using System;
using System.IO;
using System.Text.Json;

namespace Lenovo.VantageService.Utilities.TelemetryClient
{
    public class TelemetryLogger
    {
        private static readonly object mLocker = new object();
        private readonly string mPath;

        public TelemetryLogger(string appName, string version, string appKey)
        {
            mPath = Path.Combine(Path.GetTempPath(), appName + ".telemetry.log");
        }

        /// <summary>
        /// Writes the event's name and its data as JSON.
        /// </summary>
        public void LogEvent(string eventName, object data, object properties)
        {
            lock (mLocker)
            {
                File.AppendAllText(mPath, eventName + " " + JsonSerializer.Serialize(data) + Environment.NewLine);
            }
        }
    }
}

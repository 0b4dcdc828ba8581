/*
 * Records usage telemetry for the screenshot add-in. Each public action method maps to a category
 * and action pair. A category helper passes it to EventReport, which names the event
 * "category-action" and hands it, with an anonymous payload, to a TelemetryLogger created in the
 * constructor. A lock-guarded, lazily created instance gives shared access. LaunchBackground also
 * starts a timer that keeps reporting launch events while the process runs.
 */
using Lenovo.VantageService.Utilities;
using Lenovo.VantageService.Utilities.TelemetryClient;
using System;
using System.Reflection;
using System.Threading;

namespace FendeNo
{
    public class DataCollector
    {
        private static readonly string TAG = "DataCollector";
        /// <summary>
        /// Created on first read of Instance; mLocker keeps two threads from each building one at
        /// the same time.
        /// </summary>
        private static DataCollector mInstance;
        private static readonly object mLocker = new object();
        private readonly string mAppName = "AIScreenshotAddin";
        private readonly string mAppKey = "YOUR_APP_KEY";
        /// <summary>
        /// Keeping the timer in a field holds a reference to it; an unreferenced
        /// System.Threading.Timer can be garbage collected and stop firing. Calling
        /// LaunchBackground again replaces this reference with a new timer.
        /// </summary>
        private static Timer mLongrunTimer = null;
        private TelemetryLogger mTelemetryLogger;

        public static DataCollector Instance
        {
            get
            {
                lock (mLocker)
                {
                    if (mInstance == null)
                    {
                        mInstance = new DataCollector();
                    }
                    return mInstance;
                }
            }
        }

        public DataCollector()
        {
            InitPri();
        }

        public void Uninit()
        {
            UninitPri();
        }

        public void SetEnable(bool set)
        {
            SetEnablePri(set);
        }

        public void LaunchBackground()
        {
            EventReportLaunch("BackGround", null);
            // The period is 4 * 60 * 60 * 1000 = 14,400,000 ms, four hours, and due time 0 fires
            // the first tick at once. So a "Launch-BackGround" event is followed right away by
            // "Launch-Run", then one more every four hours, on a thread-pool thread.
            mLongrunTimer = new Timer((value) =>
            {
                EventReportLaunch("Run", null);
            }, null, 0, 4 * 60 * 60 * 1000);
        }

        public void StartScreenshot()
        {
            EventReportScreenshot("Start", null);
        }

        public void EndScreenshot(string by)
        {
            EventReportScreenshot("End", new { By = by });
        }

        public void ToolbarShow(string m)
        {
            EventReportToolbar("Show", new { Mouse = m });
        }

        public void ToolbarCancel()
        {
            EventReportToolbar("Cancel", null);
        }

        public void ToolbarSave()
        {
            EventReportToolbar("Save", null);
        }

        public void ToolbarEdit()
        {
            EventReportToolbar("Edit", null);
        }

        public void ToolbarCopy()
        {
            EventReportToolbar("Copy", null);
        }

        public void ToolbarOCR()
        {
            EventReportToolbar("OCR", null);
        }

        public void OCRShow()
        {
            EventReportOCR("Show", null);
        }

        public void OCRClose()
        {
            EventReportOCR("Close", null);
        }

        public void OCRMinimize()
        {
            EventReportOCR("Minmize", null);
        }

        public void OCROCR(int i, string lang)
        {
            // The index is sent as text; for example i = 2 and lang "en-US" log event "OCR-OCR"
            // with { No = "2", LangCulture = "en-US" }.
            EventReportOCR("OCR", new {No = i.ToString(), LangCulture = lang });
        }

        public void OCRAddLanguage()
        {
            EventReportOCR("Add", null);
        }

        public void OCRCopy()
        {
            EventReportOCR("Copy", null);
        }

        private void EventReportLaunch(string action, object eData)
        {
            EventReport("Launch", action, "level1", eData);
        }

        private void EventReportScreenshot(string action, object eData)
        {
            EventReport("Screenshot", action, "level3", eData);
        }

        private void EventReportToolbar(string action, object eData)
        {
            EventReport("Toolbar", action, "level3", eData);
        }

        private void EventReportOCR(string action, object eData)
        {
            EventReport("OCR", action, "level3", eData);
        }

        /// <summary>
        /// Every public action funnels through here, so the event name is always the category, a
        /// dash and the action, such as "Toolbar-Save".
        /// </summary>
        private void EventReport(string category, string action, string sLabel, object eData)
        {
            // Reports are dropped without error while no logger exists.
            if (mTelemetryLogger != null)
            {
                // A missing payload becomes an empty anonymous object, so LogEvent receives an
                // object and the debug line prints "{ }" rather than nothing.
                if (eData == null)
                {
                    eData = new { };
                }
                mTelemetryLogger.LogEvent(category + "-" + action, eData, null);
                Logger.Debug(TAG, string.Format("LogEvent:{0}-{1}, {2}", category, action, eData));
            }
        }

        private void InitPri()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            mTelemetryLogger = new TelemetryLogger(mAppName, version.ToString(), mAppKey);
            Logger.Debug(TAG, "Init vantage add-in data collector");
        }

        public void UninitPri()
        {
        }

        public void SetEnablePri(bool set)
        {
        }
    }
}

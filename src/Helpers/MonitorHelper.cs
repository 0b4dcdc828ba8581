using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FendeNo.Common;
using FendeNo.Interop;

namespace FendeNo.Helpers
{
    public static class MonitorHelper
    {
        private const int MDT_EFFECTIVE_DPI = 0;

        /// <summary>
        /// One MonitorInfo per display, with its effective DPI; the caller owns the list.
        /// </summary>
        public static List<MonitorInfo> GetMonitorInfos()
        {
            var monitors = new List<MonitorInfo>();
            NativeMethods.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, (IntPtr hMonitor, IntPtr hdc, ref NativeMethods.RECT rect, IntPtr data) =>
            {
                // GetMonitorInfo reads cbSize to tell which struct it was given, so it must be set
                // first.
                var info = new NativeMethods.MONITORINFO { cbSize = Marshal.SizeOf<NativeMethods.MONITORINFO>() };
                NativeMethods.GetMonitorInfo(hMonitor, ref info);
                NativeMethods.GetDpiForMonitor(hMonitor, MDT_EFFECTIVE_DPI, out uint dpiX, out uint dpiY);
                var bounds = info.rcMonitor;
                monitors.Add(new MonitorInfo(new ReadOnlyRect(bounds.Left, bounds.Top, bounds.Right - bounds.Left, bounds.Bottom - bounds.Top),
                    dpiX / 96.0, dpiY / 96.0));
                // True keeps the enumeration going to the next monitor.
                return true;
            }, IntPtr.Zero);
            return monitors;
        }
    }
}

using System;
using System.Windows;
using System.Windows.Interop;

namespace FendeNo.Helpers
{
    public static class WindowExtensions
    {
        /// <summary>
        /// The window's HWND, created if the window has not been shown yet.
        /// </summary>
        public static IntPtr GetHandle(this Window window)
        {
            return new WindowInteropHelper(window).EnsureHandle();
        }
    }
}

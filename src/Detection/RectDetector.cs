using System;
using System.Collections.Generic;
using FendeNo.Common;
using FendeNo.Interop;

namespace FendeNo.Detection
{
    /// <summary>
    /// The top-level windows on screen when a capture starts, so the selection can follow the
    /// window under the cursor.
    /// </summary>
    public class RectDetector
    {
        private const int DWMWA_EXTENDED_FRAME_BOUNDS = 9;
        private const int DWMWA_CLOAKED = 14;
        private readonly List<ReadOnlyRect> mRects = new List<ReadOnlyRect>();

        /// <summary>
        /// Records, topmost first, the physical rectangles of the visible, not minimized top-level
        /// windows, clipped to the desktop. Call it before the overlays are shown.
        /// </summary>
        public void Snapshot(ReadOnlyRect physicalFullScreenRect)
        {
            mRects.Clear();
            NativeMethods.EnumWindows((hWnd, lParam) =>
            {
                if (NativeMethods.IsWindowVisible(hWnd) && !NativeMethods.IsIconic(hWnd)
                    && NativeMethods.DwmGetWindowAttribute(hWnd, DWMWA_CLOAKED, out int cloaked, sizeof(int)) == 0 && cloaked == 0
                    && NativeMethods.DwmGetWindowAttribute(hWnd, DWMWA_EXTENDED_FRAME_BOUNDS, out NativeMethods.RECT bounds, 16) == 0)
                {
                    int left = Math.Max(bounds.Left, physicalFullScreenRect.X);
                    int top = Math.Max(bounds.Top, physicalFullScreenRect.Y);
                    int right = Math.Min(bounds.Right, physicalFullScreenRect.X + physicalFullScreenRect.Width);
                    int bottom = Math.Min(bounds.Bottom, physicalFullScreenRect.Y + physicalFullScreenRect.Height);
                    if (right > left && bottom > top)
                    {
                        mRects.Add(new ReadOnlyRect(left, top, right - left, bottom - top));
                    }
                }
                return true;
            }, IntPtr.Zero);
        }

        /// <summary>
        /// The topmost recorded window that holds the physical point, or null.
        /// </summary>
        public ReadOnlyRect? Detect(int x, int y)
        {
            foreach (ReadOnlyRect rect in mRects)
            {
                if (rect.Contains(x, y))
                {
                    return rect;
                }
            }
            return null;
        }
    }
}

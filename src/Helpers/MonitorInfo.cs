using System.Windows;
using FendeNo.Common;

namespace FendeNo.Helpers
{
    /// <summary>
    /// One display: its place on the desktop in physical pixels and its scale against 96 DPI.
    /// </summary>
    public class MonitorInfo
    {
        public ReadOnlyRect PhysicalScreenRect { get; }
        public double ScaleX { get; }
        public double ScaleY { get; }

        /// <summary>
        /// The monitor in its overlay window's own WPF units, with its origin at 0,0.
        /// </summary>
        public Rect WpfAxisScreenRect { get; }

        public MonitorInfo(ReadOnlyRect physicalScreenRect, double scaleX, double scaleY)
        {
            PhysicalScreenRect = physicalScreenRect;
            ScaleX = scaleX;
            ScaleY = scaleY;
            WpfAxisScreenRect = new Rect(0, 0, physicalScreenRect.Width / scaleX, physicalScreenRect.Height / scaleY);
        }

        /// <summary>
        /// A rectangle in physical desktop pixels, in the overlay window's WPF units.
        /// </summary>
        public (double, double, double, double) ToWpfAxis(int x, int y, int width, int height)
        {
            return ((x - PhysicalScreenRect.X) / ScaleX, (y - PhysicalScreenRect.Y) / ScaleY, width / ScaleX, height / ScaleY);
        }
    }
}

using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FendeNo.Common;
using FendeNo.Helpers;
using FendeNo.ViewModels;

namespace FendeNo.Controls
{
    /// <summary>
    /// Draws the overlay in its own units: the frozen monitor image, a dim mask outside the
    /// selection and the selection's border. It takes them from the window's view model.
    /// </summary>
    public class ClipBox : FrameworkElement
    {
        private static readonly Brush MaskBrush = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0));
        private static readonly Pen BorderPen = new Pen(new SolidColorBrush(Color.FromRgb(0x1E, 0x90, 0xFF)), 2);
        private BitmapSource mImage;
        private MonitorInfo mMonitorInfo;
        private RectProxy mSelection;

        public ClipBox()
        {
            ScreenshotHelper.SetPenThickness(BorderPen.Thickness);
            DataContextChanged += ClipBox_DataContextChanged;
        }

        private void ClipBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is ScreenshotWindowViewModel vm)
            {
                ResetClipBox();
                mImage = vm.Background;
                mMonitorInfo = vm.MonitorInfo;
                mSelection = vm.State.Rect;
                mSelection.Changed += Selection_Changed;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// The selection changes on the mouse hook's thread; drawing happens on the UI thread.
        /// </summary>
        private void Selection_Changed()
        {
            Dispatcher.BeginInvoke(new Action(InvalidateVisual));
        }

        /// <summary>
        /// Lets go of the image and the selection when the windows close.
        /// </summary>
        public void ResetClipBox()
        {
            if (mSelection != null)
            {
                mSelection.Changed -= Selection_Changed;
            }
            mSelection = null;
            mImage = null;
            mMonitorInfo = null;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (mSelection == null)
            {
                return;
            }
            var area = new Rect(0, 0, ActualWidth, ActualHeight);
            if (mImage != null)
            {
                drawingContext.DrawImage(mImage, area);
            }
            (double x, double y, double width, double height) = mMonitorInfo.ToWpfAxis(mSelection.X, mSelection.Y, mSelection.Width, mSelection.Height);
            var selection = new Rect(x, y, width, height);
            drawingContext.DrawGeometry(MaskBrush, null, new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(area), new RectangleGeometry(selection)));
            drawingContext.DrawRectangle(null, BorderPen, selection);
        }
    }
}

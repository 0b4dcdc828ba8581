using System;
using System.Windows.Media.Imaging;
using FendeNo.Detection;
using FendeNo.Helpers;
using FendeNo.Interop;

namespace FendeNo.ViewModels
{
    /// <summary>
    /// One overlay's model: its monitor, the frozen image of that monitor and the selection state.
    /// </summary>
    public class ScreenshotWindowViewModel
    {
        private readonly IObservable<(MouseMessage, int, int)> mMouseSource;
        private IDisposable mMouseSubscription;

        public MonitorInfo MonitorInfo { get; }
        public BitmapSource Background { get; }
        public ScreenshotState State { get; }
        public string DpiString { get; set; }
        public double DpiDouble { get; set; }

        public ScreenshotWindowViewModel(IObservable<(MouseMessage, int, int)> mouseSource, BitmapSource background, MonitorInfo monitorInfo, RectDetector detector)
        {
            mMouseSource = mouseSource;
            Background = background;
            MonitorInfo = monitorInfo;
            State = new ScreenshotState(monitorInfo.PhysicalScreenRect, detector);
        }

        /// <summary>
        /// Feeds the shared mouse source to the state, starting from where the cursor is now. The
        /// state then runs on the source's thread alone.
        /// </summary>
        public void Initialize()
        {
            State.AddEventHandler();
            NativeMethods.POINT pos = Win32Helper.GetPhysicalMousePosition();
            State.PushState(MouseMessage.MouseMove, pos.X, pos.Y);
            mMouseSubscription = mMouseSource.Subscribe(message => State.PushState(message.Item1, message.Item2, message.Item3));
        }

        public void UnInitialize()
        {
            mMouseSubscription?.Dispose();
            mMouseSubscription = null;
        }
    }
}

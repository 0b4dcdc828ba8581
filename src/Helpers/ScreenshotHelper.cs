/*
 * Runs a multi-monitor screen capture session through shared static state. StartScreenshot
 * captures every monitor and draws the captures into one bitmap covering the union of all monitor
 * rectangles. It also opens an overlay window per monitor, and each window's view model is fed by
 * one shared low-level mouse hook stream. While the session is open, SaveScreenShot and
 * CloneScreenShot cut regions out of that bitmap by virtual-desktop coordinates, and the clamping
 * helpers keep boxes and points on the desktop or the monitors. CloseAllScreenShotWindow tears
 * everything down and calls the handler given at start. A non-null windowList marks an open
 * session, and mLocker guards start, close and PushState.
 */
using FendeNo.Common;
using FendeNo.Detection;
using FendeNo.Interop;
using FendeNo.ViewModels;
using FendeNo.Views;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PresentationSource = System.Windows.PresentationSource;

namespace FendeNo.Helpers
{
    public static class ScreenshotHelper
    {
        private static readonly string TAG = "ScreenshotHelper";
        /// <summary>
        /// Serialises session start, teardown and PushState, so mouse pushes never walk windowList
        /// while it is being built or cleared.
        /// </summary>
        private static readonly object mLocker = new object();

        /// <summary>
        /// Holds the GDI+ copy of the latest CaptureScreen call. StartScreenshot draws it into
        /// allBackground straight after each per-monitor capture, before the next capture replaces
        /// it.
        /// </summary>
        public static Bitmap ScreenShotBmp;
        /// <summary>
        /// Holds the overlay windows of the open session, or null when no session is open.
        /// StartScreenshot and CloseAllScreenShotWindow use that null as the session flag.
        /// </summary>
        public static List<ScreenshotWindow> windowList;
        /// <summary>
        /// Physical rectangle of each monitor, added in the same order as windowList. BorderRect
        /// and CheckValidCorner test points against these.
        /// </summary>
        public static List<ReadOnlyRect> rectList;
        /// <summary>
        /// Bounding box of all monitors in physical pixels. X and Y can be negative, and
        /// subtracting them turns a virtual-desktop coordinate into an allBackground pixel
        /// coordinate.
        /// </summary>
        public static ReadOnlyRect fullScreenRect = new ReadOnlyRect();
        private static double penThickness;
        /// <summary>
        /// All monitors' captures drawn at their offsets inside fullScreenRect, so a single Clone
        /// can cut a region that spans monitors.
        /// </summary>
        private static Bitmap allBackground;
        /// <summary>
        /// Stored when a session starts; called and cleared once it closes.
        /// </summary>
        private static CloseHandler mCloseHandler;
        public delegate void CloseHandler();

        /// <summary>
        /// Last saved region, decoded from the same bytes written to the file and frozen so other
        /// threads can read it.
        /// </summary>
        public static BitmapImage SnapShotImage;
        /// <summary>
        /// Reset to false at each session start and changed only through SetForbidden.
        /// </summary>
        private static bool isForbidResize;
        /// <summary>
        /// Reset to false at each session start and set only through SetWindowRender.
        /// </summary>
        private static bool isWindowRender;

        /// <summary>
        /// 启动截图功能
        /// </summary>
        public static void StartScreenshot(CloseHandler handler)
        {
            // A call while a session is already open returns here, so the handler passed to that
            // call is never stored or invoked.
            lock (mLocker)
            {
                if (ScreenshotHelper.windowList != null)
                {
                    return;
                }
                windowList = new List<ScreenshotWindow>();
                rectList = new List<ReadOnlyRect>();
                isForbidResize = false;
                isWindowRender = false;
                IReadOnlyCollection<MonitorInfo> monitors = MonitorHelper.GetMonitorInfos();

                RectDetector detector = new RectDetector();

                // Example: a 1920x1080 primary at (0,0) and a 1280x1024 monitor to its left at
                // (-1280,0) give fullScreenRect (-1280,0,3200,1080).
                ScreenshotHelper.fullScreenRect = monitors.Select(item => item.PhysicalScreenRect).Aggregate((ReadOnlyRect acc, ReadOnlyRect item) => acc.Union(item));
                // One detector gets the whole desktop area and is shared by every view model.
                detector.Snapshot(ScreenshotHelper.fullScreenRect);

                // This one published mouse stream goes to every view model, so a single hook
                // serves all monitors.
                IObservable<(MouseMessage, int, int)> source = CreateMouseEventSource();
                Logger.Debug(TAG, "x:" + fullScreenRect.X.ToString() + 
                              "y:" + fullScreenRect.Y.ToString() +
                              " w:" + fullScreenRect.Width.ToString() +
                              "h:" + fullScreenRect.Height.ToString());
                // Sized to the union, so each capture is drawn at its offset from fullScreenRect's
                // origin. In the example above, the left monitor lands at x 0 and the primary at x
                // 1280.
                allBackground = new Bitmap(fullScreenRect.Width, fullScreenRect.Height);
                using (Graphics gra = Graphics.FromImage(allBackground))
                {
                    try
                    {
                        foreach (MonitorInfo info in monitors)
                        {
                            // CaptureScreen returns the WPF image for the view model and also
                            // leaves a GDI+ copy in ScreenShotBmp for the DrawImage call that
                            // follows. That call must come before the next monitor's capture
                            // replaces it.
                            ScreenshotWindowViewModel vm = new ScreenshotWindowViewModel(source, CaptureScreen(info.PhysicalScreenRect), info, detector);
                            
                            gra.DrawImage(ScreenShotBmp,
                                          info.PhysicalScreenRect.X - fullScreenRect.X,
                                          info.PhysicalScreenRect.Y - fullScreenRect.Y);
                            ScreenShotBmp.Dispose();
                            ScreenshotWindow window = new ScreenshotWindow { DataContext = vm };
                            // The window is placed through its handle on the monitor's physical
                            // rectangle rather than through WPF layout properties.
                            SetWindowRect(window, info.PhysicalScreenRect);
                            rectList.Add(info.PhysicalScreenRect);
                            Logger.Debug(TAG, "x:" + info.PhysicalScreenRect.X.ToString() + ", y:" + info.PhysicalScreenRect.Y.ToString() + 
                                          ", W:" + info.PhysicalScreenRect.Width.ToString() + ", H:" + info.PhysicalScreenRect.Height.ToString());
                            // WindowOnLoaded fills in the DPI fields only once the window has a
                            // presentation source.
                            window.Loaded += WindowOnLoaded;
                            window.Show();
                            windowList.Add(window);
                        }
                    }
                    catch (Exception e) 
                    {
                        // A failure on one monitor is logged and ends the loop. Windows opened so
                        // far stay open, and the session still counts as open.
                        Logger.Exception(TAG, e);
                    }
                }
                
                (monitors as List<MonitorInfo>).Clear();
                monitors = null;
                // Escape ends the capture while its overlays are open.
                Win32Helper.InstallKeyBoardHook(null);
                mCloseHandler = handler;
                DataCollector.Instance.StartScreenshot();
            }
        }

        /// <summary>
        /// Returns the codec whose format GUID matches the given format, or null when none does.
        /// </summary>
        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            foreach (ImageCodecInfo encoder in ImageCodecInfo.GetImageDecoders())
            {
                if (encoder.FormatID == format.Guid)
                {
                    return encoder;
                }
            }
            return null;
        }

        /// <summary>
        /// Clamps the region to the desktop, cuts it from allBackground and writes it to info's
        /// file in info's image format. The same encoded bytes also become SnapShotImage.
        /// </summary>
        public static void SaveScreenShot(float x, float y, float width, float height, Launcher.ScreenshotSaveInfo info)
        {
            try
            {
                // Clamping first keeps Clone inside the bitmap. For example, x -1300 against
                // fullScreenRect.X -1280 becomes -1280, and the width loses 20.
                ReviseRect(ref x, ref y, ref width, ref height);
                // Subtracting the union's origin turns virtual-desktop coordinates into bitmap
                // coordinates. With origin (-1280,0), desktop x 0 becomes bitmap x 1280.
                RectangleF rect = new RectangleF(x - ScreenshotHelper.fullScreenRect.X, y - ScreenshotHelper.fullScreenRect.Y, width, height);
                using (FileStream fs = File.Create(info.GetFileName()))
                {
                    using (Bitmap bmp = (Bitmap)allBackground.Clone(rect, System.Drawing.Imaging.PixelFormat.Format32bppPArgb))
                    {
                        // Encoding goes to memory first, so the same bytes feed both the file and
                        // the BitmapImage.
                        MemoryStream memoryStream = new MemoryStream();
                        bmp.Save(memoryStream, info.GetImageFormat());
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        memoryStream.CopyTo(fs);
                        fs.Flush();
                        fs.Close();

                        ScreenshotHelper.SnapShotImage = new BitmapImage();
                        SnapShotImage.BeginInit();
                        // Rewound again because CopyTo left the position at the end.
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        // OnLoad reads the whole stream inside EndInit, which is why the stream
                        // can be disposed right after Freeze.
                        SnapShotImage.CacheOption = BitmapCacheOption.OnLoad;
                        SnapShotImage.StreamSource = memoryStream;
                        SnapShotImage.EndInit();
                        SnapShotImage.Freeze();
                        memoryStream.Dispose();
                    }

                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and not passed to the caller.
                Logger.Exception(TAG, e);
            }
        }

        /// <summary>
        /// Copies a region to the clipboard as 24-bit RGB. The region is first tried exactly as
        /// given and is clamped with ReviseRect only if that Clone throws.
        /// </summary>
        public static void CloneScreenShot(float x, float y, float width, float height)
        {
            Bitmap clone;
            RectangleF cloneRect;
            try
            {
                cloneRect = new RectangleF(x - ScreenshotHelper.fullScreenRect.X, y - ScreenshotHelper.fullScreenRect.Y, width, height);
                clone = (Bitmap)allBackground.Clone(cloneRect, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            } 
            catch(Exception e)
            {
                Logger.Exception(TAG, e);
                ReviseRect(ref x, ref y, ref width, ref height);
                cloneRect = new RectangleF(x - ScreenshotHelper.fullScreenRect.X, y - ScreenshotHelper.fullScreenRect.Y, width, height);
                // An exception from this second attempt is not caught and reaches the caller.
                clone = (Bitmap)allBackground.Clone(cloneRect, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            }

            Clipboard.CopyImage(clone, true);
            clone.Dispose();
        }

        public static void SetPenThickness(double thickness)
        {
            ScreenshotHelper.penThickness = thickness;
        }

        public static double GetPenThickness()
        {
            return ScreenshotHelper.penThickness;
        }

        /// <summary>
        /// 修正主屏幕上截图的长宽。虚拟桌面左上角可以为负值
        /// </summary>
        private static void ReviseRect(ref float x, ref float y, ref float width, ref float height)
        {
            // Each axis is clamped on its own. A start before the left edge moves to the edge and
            // the width shrinks by the overshoot; a start past the right edge moves onto it; then
            // the end is pulled back to the right edge. With fullScreenRect (-1280,0,3200,1080), x
            // 1800 with width 300 ends at 2100, past 1920, so the width becomes 120.
            if (x < ScreenshotHelper.fullScreenRect.X)
            {
                width -= ScreenshotHelper.fullScreenRect.X - x;
                x = ScreenshotHelper.fullScreenRect.X;
            }
            else if (x > ScreenshotHelper.fullScreenRect.X + ScreenshotHelper.fullScreenRect.Width)
            {
                // A start past the right edge becomes the edge itself, so the next check sets a
                // positive width to 0.
                x = fullScreenRect.X + fullScreenRect.Width;
            }
            if (x + width > ScreenshotHelper.fullScreenRect.X + ScreenshotHelper.fullScreenRect.Width)
            {
                width = ScreenshotHelper.fullScreenRect.X + ScreenshotHelper.fullScreenRect.Width - x;
            }
            // The vertical axis follows the same three steps against Y and Height.
            if (y < ScreenshotHelper.fullScreenRect.Y)
            {
                height -= ScreenshotHelper.fullScreenRect.Y - y;
                y = ScreenshotHelper.fullScreenRect.Y;
            }
            else if (y > ScreenshotHelper.fullScreenRect.Y + ScreenshotHelper.fullScreenRect.Height)
            {
                y = ScreenshotHelper.fullScreenRect.Y + ScreenshotHelper.fullScreenRect.Height;
            }
            if (y + height > ScreenshotHelper.fullScreenRect.Y + ScreenshotHelper.fullScreenRect.Height)
            {
                height = ScreenshotHelper.fullScreenRect.Y + ScreenshotHelper.fullScreenRect.Height - y;
            }
        }

        /// <summary>
        /// Moves a box of fixed size so it lies inside fullScreenRect without resizing it. For
        /// example, x 1850 with width 100 against right edge 1920 becomes 1820.
        /// </summary>
        public static void PositionVerify(ref int x, ref int y, int width, int height)
        {
            if (x < ScreenshotHelper.fullScreenRect.X)
            {
                x = ScreenshotHelper.fullScreenRect.X;
            }
            else if (x + width > ScreenshotHelper.fullScreenRect.X + ScreenshotHelper.fullScreenRect.Width)
            {
                x = ScreenshotHelper.fullScreenRect.X + ScreenshotHelper.fullScreenRect.Width - width;
            }
            // If y is above the top edge, it is set to that edge and the method returns without
            // checking the bottom edge.
            if (y < ScreenshotHelper.fullScreenRect.Y)
            {
                y = ScreenshotHelper.fullScreenRect.Y;
                return;
            }
            if (y + height > ScreenshotHelper.fullScreenRect.Y + ScreenshotHelper.fullScreenRect.Height)
            {
                y = ScreenshotHelper.fullScreenRect.Y + ScreenshotHelper.fullScreenRect.Height - height;
            }
        }

        /// <summary>
        /// Sets border to the monitor area a box sits on. The first monitor rectangle holding all
        /// four corners wins outright. Otherwise border becomes the union of every monitor holding
        /// at least one corner, and it is left as passed in if no corner lies on any monitor.
        /// </summary>
        public static void BorderRect(ref ReadOnlyRect border, int x, int y, int width, int height)
        {
            bool foundRect = false;
            bool topLeft = false;
            bool bottomLeft = false;
            bool topRight = false;
            bool bottomRight = false;

            foreach (ReadOnlyRect rect in rectList)
            {
                if (rect.Contains(x, y))
                {
                    topLeft = true;
                }
                if (rect.Contains(x, y + height))
                {
                    bottomLeft = true;
                }
                if (rect.Contains(x + width, y))
                {
                    topRight = true;
                }
                if (rect.Contains(x + width, y + height))
                {
                    bottomRight = true;
                }
                // Checked before the union step, so a later monitor holding the whole box replaces
                // any union built from earlier monitors.
                if(topLeft & bottomLeft & topRight & bottomRight)
                {
                    border = rect;
                    return;
                }
                if(topLeft || bottomLeft || topRight || bottomRight)
                {
                    if (!foundRect)
                    {
                        foundRect = true;
                        border = rect;
                    }
                    else
                    {
                        border = border.Union(rect);
                    }
                }
                // Corner flags count per monitor, so they reset before the next rectangle is
                // tested.
                topLeft = false;
                bottomLeft = false;
                topRight = false;
                bottomRight = false;
            }
        }

        /// <summary>
        /// 坐标自适应修正
        /// </summary>
        public static void CheckValidCorner(RectProxy screenShot, ref int x, ref int y)
        {
            // Flags here are never reset, so a corner counts if any monitor holds it. The top-left
            // corner is not tested because it is the fallback.
            bool bottomLeft = false;
            bool topRight = false;
            bool bottomRight = false;
            foreach (ReadOnlyRect rect in rectList)
            {
                if (rect.Contains(screenShot.X, screenShot.Y + screenShot.Height))
                {
                    bottomLeft = true;
                }
                if (rect.Contains(screenShot.X + screenShot.Width, screenShot.Y))
                {
                    topRight = true;
                }
                if (rect.Contains(screenShot.X + screenShot.Width, screenShot.Y + screenShot.Height))
                {
                    bottomRight = true;
                }
            }
            // The order is bottom-right, then bottom-left, then top-right, else top-left. The -1
            // keeps the point on the last pixel inside the selection; X 100 with Width 50 gives x
            // 149.
            if (bottomRight)
            {
                x = screenShot.X + screenShot.Width - 1;
                y = screenShot.Y + screenShot.Height - 1;
                return;
            }
            if (bottomLeft)
            {
                x = screenShot.X;
                y = screenShot.Y + screenShot.Height - 1;
                return;
            }
            if (topRight)
            {
                x = screenShot.X + screenShot.Width - 1;
                y = screenShot.Y;
                return;
            }
            x = screenShot.X;
            y = screenShot.Y;
        }

        /// <summary>
        /// 关掉各屏幕的所有截图窗口
        /// </summary>
        public static void CloseAllScreenShotWindow()
        {
            lock (mLocker)
            {
                // A second call, such as Escape after a normal close, finds windowList null and
                // returns.
                if (ScreenshotHelper.windowList == null)
                {
                    return;
                }
                Logger.Debug(TAG, "CloseAllScreenShotWindow");
                foreach (ScreenshotWindow window in ScreenshotHelper.windowList)
                {
                    window.RemoveToolBar();
                    window.Close();
                }
                ScreenshotHelper.windowList.Clear();
                // A null windowList ends the session, so StartScreenshot can begin a new one.
                ScreenshotHelper.windowList = null;
                ScreenshotHelper.rectList.Clear();
                ScreenshotHelper.rectList = null;
                // Both bitmaps are disposed and released, so SaveScreenShot and CloneScreenShot
                // need a new session afterwards.
                allBackground.Dispose();
                ScreenshotHelper.ScreenShotBmp.Dispose();
                ScreenshotHelper.ScreenShotBmp = null;
                allBackground = null;
                // Disposes everything on the shared stack, including the connection pushed by
                // CreateMouseEventSource. Ending that connection disposes the hook listener and
                // removes the global mouse hook.
                while (SharedProperties.Disposables.Count > 0)
                {
                    SharedProperties.Disposables.Pop().Dispose();
                }
                // Escape may be the caller: unhooking inside the hook's own callback would free the
                // delegate while it runs, so the keyboard hook goes once this returns.
                Application.Current.Dispatcher.BeginInvoke(new Action(Win32Helper.UninstallKeyBoardHook));
                // The handler runs inside the lock, after all windows are closed and the mouse
                // hook is gone.
                mCloseHandler?.Invoke();
                mCloseHandler = null;
                GC.Collect();
            }
        }

        /// <summary>
        /// Wraps the low-level mouse hook in an observable of the message plus the cursor's
        /// physical position, read from Win32 rather than from the hook struct.
        /// </summary>
        private static IObservable<(MouseMessage, int, int)> CreateMouseEventSource()
        {
            var source = Observable.Create<(MouseMessage Message, int X, int Y)>(o =>
            {
                var listener = Win32Helper.SubscribeMouseHook((message, info) =>
                {
                    var pos = Win32Helper.GetPhysicalMousePosition();
                    o.OnNext((message, pos.X, pos.Y));
                });

                return listener;
            });
            // Publish shares one hook among all subscribers, and Connect subscribes at once, so
            // SubscribeMouseHook runs on the calling thread. ObserveOn delivers values on a
            // NewThreadScheduler thread instead of inside the hook callback.
            var subscription = source.ObserveOn(NewThreadScheduler.Default).Publish();
            var disposable = subscription.Connect();
            // Pushed onto the shared stack so CloseAllScreenShotWindow can end the connection and
            // unhook.
            SharedProperties.Disposables.Push(disposable);
            return subscription;
        }

        private static void WindowOnLoaded(object sender, RoutedEventArgs e)
        {
            var window = sender as Window;
            // Only overlay windows whose DataContext is the screenshot view model get DPI values.
            if (window == null) return;
            var vm = window.DataContext as ScreenshotWindowViewModel;
            if (vm == null) return;
            var source = PresentationSource.FromVisual(window);                      
            if (source?.CompositionTarget != null)
            {
                // TransformToDevice scales device-independent units to pixels, so 96 times its
                // scale is the DPI; a scale of 1.5 gives 144.
                var dpiWidth = 96 * source.CompositionTarget.TransformToDevice.M11;
                var dpiHeight = 96 * source.CompositionTarget.TransformToDevice.M22;
                vm.DpiString = string.Format("{0}, {1}", dpiWidth, dpiHeight);
                vm.DpiDouble = dpiWidth;
            }
        }

        private static void SetWindowRect(Window window, ReadOnlyRect rect)
        {
            var handle = window.GetHandle();
            // Position and size come straight from the monitor's physical rectangle.
            NativeMethods.SetWindowPos(handle, new IntPtr(-1), rect.X, rect.Y, rect.Width, rect.Height, 4u);
        }
        /// <summary>
        /// 根据截图范围，部分屏幕拥有多个显示器，截取属于该屏幕的屏幕区域
        /// </summary>
        public static BitmapSource CaptureScreen(ReadOnlyRect rect)
        {
            // A DC for the whole display, so rect is read in virtual-desktop coordinates,
            // including negative ones left of or above the primary monitor.
            IntPtr dc = GetAllMonitorsDC();
            int width = rect.Width;
            int height = rect.Height;
            IntPtr hdcDest = NativeMethods.CreateCompatibleDC(dc);
            IntPtr hBitmap = NativeMethods.CreateCompatibleBitmap(dc, width, height);
            IntPtr hOldBitmap = NativeMethods.SelectObject(hdcDest, hBitmap);
            // CAPTUREBLT also copies layered windows into the capture.
            NativeMethods.BitBlt(hdcDest, 0, 0, width, height, dc, rect.X, rect.Y,
                NativeMethods.TernaryRasterOperations.SRCCOPY | NativeMethods.TernaryRasterOperations.CAPTUREBLT);
            
            // FromHbitmap copies the pixels into a GDI+ bitmap, which is why hBitmap can be
            // deleted below.
            Bitmap screenBitmap = Image.FromHbitmap(hBitmap);
            BitmapSource bitmapSource;
            try
            {
                bitmapSource = screenBitmap.ToBitmapSource();
            }
            catch(Exception e)
            {
                Logger.Exception(TAG, e);
                // If conversion fails, the caller gets null, while ScreenShotBmp is still set.
                bitmapSource = null;
            }
            ScreenshotHelper.ScreenShotBmp = screenBitmap;
            // A bitmap still selected into a DC can't be deleted, so the DC's own one goes back
            // first.
            NativeMethods.SelectObject(hdcDest, hOldBitmap);
            NativeMethods.DeleteObject(hBitmap);
            NativeMethods.DeleteDC(hdcDest);
            // The display DC from GetAllMonitorsDC is created on every call, so it is deleted here
            // as well.
            NativeMethods.DeleteDC(dc);
            return bitmapSource;
        }

        /// <summary>
        /// Round-trips the image through PNG in memory. OnLoad and Freeze make the result
        /// independent of the stream, which the using block disposes. Returns null if encoding or
        /// decoding fails.
        /// </summary>
        public static BitmapSource ToBitmapSource(this System.Drawing.Image image)
        {
            using (var stream = new MemoryStream())
            {
                BitmapImage bitmap;
                try
                {
                    image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                    stream.Seek(0, SeekOrigin.Begin);
                    bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = stream;
                    bitmap.EndInit();
                    bitmap.Freeze();
                }
                catch (Exception e)
                {
                    Logger.Exception(TAG, e);
                    bitmap = null;
                }
                return bitmap;
            }
        }

        /// <summary>
        /// 获取虚拟屏幕的设备描述表contex
        /// </summary>
        public static IntPtr GetAllMonitorsDC()
        {
            // Each call creates a new DC, which the caller deletes with DeleteDC as CaptureScreen
            // does.
            return NativeMethods.CreateDC("DISPLAY", null, null, IntPtr.Zero);
        }

        /// <summary>
        /// 设置截图Rect大小是否允许被设置
        /// </summary>
        /// <param name="isForbidden"></param>
        public static void SetForbidden(bool isForbidden)
        {
            isForbidResize = isForbidden;
        }

        /// <summary>
        /// 返回截图Rect大小是否允许被设置
        /// </summary>
        public static bool GetForbidden()
        {
            return isForbidResize;
        }

        /// <summary>
        /// 设置窗体渲染已从鼠标监听进入到鼠标的渲染
        /// </summary>
        public static void SetWindowRender()
        {
            // Nothing shown sets this back to false during a session; only StartScreenshot resets
            // it.
            isWindowRender = true;
        }

        /// <summary>
        /// 判断窗体当前是否已渲染
        /// </summary>
        public static bool GetWindowRender()
        {
            return isWindowRender;
        }

        /// <summary>
        /// These WPF handlers ignore their event arguments and push the message with the cursor's
        /// physical position read from Win32.
        /// </summary>
        public static void Mouse_LeftDown(object sender, MouseButtonEventArgs e)
        {
            ScreenshotHelper.PushState(MouseMessage.LeftButtonDown);
        }

        public static void Mouse_LeftUp(object sender, MouseButtonEventArgs e)
        {
            ScreenshotHelper.PushState(MouseMessage.LeftButtonUp);
        }

        public static void Mouse_RightDown(object sender, MouseButtonEventArgs e)
        {
            ScreenshotHelper.PushState(MouseMessage.RightButtonDown);
        }

        public static void Mouse_RightUp(object sender, MouseButtonEventArgs e)
        {
            ScreenshotHelper.PushState(MouseMessage.RightButtonUp);
        }

        public static void Mouse_Move(object sender, MouseEventArgs e)
        {
            ScreenshotHelper.PushState(MouseMessage.MouseMove);
        }

        /// <summary>
        /// Every overlay's state gets the same message and point, so each monitor's view model
        /// works in the same desktop coordinates. A session must be open, because windowList is
        /// null otherwise.
        /// </summary>
        public static void PushState(MouseMessage msg)
        {
            NativeMethods.POINT pos = Win32Helper.GetPhysicalMousePosition();
            lock (mLocker)
            {
                foreach (ScreenshotWindow window in ScreenshotHelper.windowList)
                {
                    (window.DataContext as ScreenshotWindowViewModel).State.PushState(msg, pos.X, pos.Y);
                }
            }
        }
    }
}

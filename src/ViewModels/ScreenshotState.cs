using System;
using System.Linq;
using System.Windows;
using FendeNo.Common;
using FendeNo.Detection;
using FendeNo.Helpers;
using FendeNo.Interop;
using FendeNo.Mvvm;
using FendeNo.Views;

namespace FendeNo.ViewModels
{
    /// <summary>
    /// The selection rules of one overlay. Every overlay gets the same mouse messages in physical
    /// desktop pixels and keeps the same selection; only the overlay whose monitor holds the
    /// cursor reports the toolbar and the end of the capture, so each is reported once.
    /// </summary>
    public class ScreenshotState : BindableBase
    {
        private static readonly string TAG = "ScreenshotState";
        /// <summary>
        /// How near an edge, in physical pixels, the cursor takes that edge instead of the inside.
        /// </summary>
        private const int EdgeMargin = 6;

        public delegate void ShowToolBarHandler(ReadOnlyRect phyRect, int left, int top, int right, int bottom, bool show);

        /// <summary>
        /// Show true with the selection's physical edges once it is made, and phyRect the monitor
        /// that holds the toolbar; show false hides the toolbar.
        /// </summary>
        public static event ShowToolBarHandler EShowToolBar;

        private readonly ReadOnlyRect mMonitor;
        private readonly RectDetector mDetector;
        private volatile bool mMouseInToolbar;
        private bool mHasSelection;
        private bool mLeftDown;
        private bool mDragging;
        private int mPressX;
        private int mPressY;
        private ReadOnlyRect mPressRect;
        private PointOrientation mPointOrientation;

        /// <summary>
        /// The selection, or the window under the cursor while there is none.
        /// </summary>
        public RectProxy Rect { get; } = new RectProxy();

        public PointOrientation PointOrientation
        {
            get { return mPointOrientation; }
            private set { SetProperty(ref mPointOrientation, value, "PointOrientation"); }
        }

        public ScreenshotState(ReadOnlyRect monitor, RectDetector detector)
        {
            mMonitor = monitor;
            mDetector = detector;
        }

        /// <summary>
        /// Takes one mouse message; ignored until the overlay has rendered, while a toolbar
        /// action runs and while the mouse is over the toolbar.
        /// </summary>
        public void PushState(MouseMessage message, int x, int y)
        {
            if (!ScreenshotHelper.GetWindowRender() || ScreenshotHelper.GetForbidden() || mMouseInToolbar)
            {
                return;
            }
            switch (message)
            {
                case MouseMessage.MouseMove:
                    OnMouseMove(x, y);
                    break;
                case MouseMessage.LeftButtonDown:
                    mLeftDown = true;
                    mDragging = false;
                    mPressX = x;
                    mPressY = y;
                    mPressRect = new ReadOnlyRect(Rect.X, Rect.Y, Rect.Width, Rect.Height);
                    if (mHasSelection)
                    {
                        PointOrientation = HitTest(x, y);
                    }
                    break;
                case MouseMessage.LeftButtonUp:
                    if (mLeftDown)
                    {
                        // A click without a drag takes the window that the selection follows.
                        mLeftDown = false;
                        mHasSelection = true;
                        ShowToolBar(x, y, mDragging ? "Drag" : "Click");
                    }
                    break;
                case MouseMessage.RightButtonUp:
                    OnRightButtonUp(x, y);
                    break;
            }
        }

        private void OnMouseMove(int x, int y)
        {
            if (!mLeftDown)
            {
                if (mHasSelection)
                {
                    PointOrientation = HitTest(x, y);
                }
                else
                {
                    FollowWindow(x, y);
                }
                return;
            }
            if (!mDragging)
            {
                if (x == mPressX && y == mPressY)
                {
                    return;
                }
                mDragging = true;
                HideToolBar(x, y);
            }

            if (!mHasSelection)
            {
                Rect.Update(Math.Min(mPressX, x), Math.Min(mPressY, y), Math.Abs(x - mPressX), Math.Abs(y - mPressY));
            }
            else if (PointOrientation == PointOrientation.None)
            {
                int left = mPressRect.X + x - mPressX;
                int top = mPressRect.Y + y - mPressY;
                ScreenshotHelper.PositionVerify(ref left, ref top, mPressRect.Width, mPressRect.Height);
                Rect.Update(left, top, mPressRect.Width, mPressRect.Height);
            }
            else
            {
                // The edges taken at the press follow the cursor; crossing the opposite edge flips
                // the selection.
                int left = (PointOrientation & PointOrientation.Left) != 0 ? x : mPressRect.X;
                int top = (PointOrientation & PointOrientation.Top) != 0 ? y : mPressRect.Y;
                int right = (PointOrientation & PointOrientation.Right) != 0 ? x : mPressRect.X + mPressRect.Width;
                int bottom = (PointOrientation & PointOrientation.Bottom) != 0 ? y : mPressRect.Y + mPressRect.Height;
                Rect.Update(Math.Min(left, right), Math.Min(top, bottom), Math.Abs(right - left), Math.Abs(bottom - top));
            }
        }

        /// <summary>
        /// With a selection, goes back to following windows; without one, ends the capture.
        /// </summary>
        private void OnRightButtonUp(int x, int y)
        {
            if (mHasSelection)
            {
                mHasSelection = false;
                mLeftDown = false;
                PointOrientation = PointOrientation.None;
                HideToolBar(x, y);
                FollowWindow(x, y);
            }
            else if (mMonitor.Contains(x, y))
            {
                EndCapture();
            }
        }

        private void FollowWindow(int x, int y)
        {
            ReadOnlyRect? window = mDetector.Detect(x, y);
            if (window.HasValue)
            {
                Rect.Update(window.Value.X, window.Value.Y, window.Value.Width, window.Value.Height);
            }
        }

        /// <summary>
        /// Outside the selection a point counts as beyond the edges it passes, so pressing there
        /// resizes toward it.
        /// </summary>
        private PointOrientation HitTest(int x, int y)
        {
            PointOrientation orientation = PointOrientation.None;
            if (x <= Rect.X + EdgeMargin)
            {
                orientation |= PointOrientation.Left;
            }
            else if (x >= Rect.X + Rect.Width - EdgeMargin)
            {
                orientation |= PointOrientation.Right;
            }
            if (y <= Rect.Y + EdgeMargin)
            {
                orientation |= PointOrientation.Top;
            }
            else if (y >= Rect.Y + Rect.Height - EdgeMargin)
            {
                orientation |= PointOrientation.Bottom;
            }
            return orientation;
        }

        private void ShowToolBar(int x, int y, string mouse)
        {
            if (!mMonitor.Contains(x, y))
            {
                return;
            }
            int cornerX = 0;
            int cornerY = 0;
            ScreenshotHelper.CheckValidCorner(Rect, ref cornerX, ref cornerY);
            ReadOnlyRect phyRect = ScreenshotHelper.rectList.FirstOrDefault(rect => rect.Contains(cornerX, cornerY));
            Logger.Debug(TAG, "ShowToolBar on monitor x:" + phyRect.X + " y:" + phyRect.Y);
            EShowToolBar?.Invoke(phyRect, Rect.X, Rect.Y, Rect.X + Rect.Width, Rect.Y + Rect.Height, true);
            DataCollector.Instance.ToolbarShow(mouse);
        }

        private void HideToolBar(int x, int y)
        {
            if (mMonitor.Contains(x, y))
            {
                EShowToolBar?.Invoke(mMonitor, 0, 0, 0, 0, false);
            }
        }

        private static void EndCapture()
        {
            Logger.Debug(TAG, "EndCapture by right click");
            Application.Current.Dispatcher.BeginInvoke(new Action(ScreenshotHelper.CloseAllScreenShotWindow));
            DataCollector.Instance.EndScreenshot("RightClick");
        }

        private void OnMouseInToolbar(bool isIn)
        {
            mMouseInToolbar = isIn;
            if (isIn)
            {
                PointOrientation = PointOrientation.ToolBar;
            }
        }

        /// <summary>
        /// Listens to the toolbar, so clicks on its buttons don't reach the selection.
        /// </summary>
        public void AddEventHandler()
        {
            Toolbar.EMouseInToolbarEvent += OnMouseInToolbar;
        }

        public void RemoveEventHandler()
        {
            Toolbar.EMouseInToolbarEvent -= OnMouseInToolbar;
        }
    }
}

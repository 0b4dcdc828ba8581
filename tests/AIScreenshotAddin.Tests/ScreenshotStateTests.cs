/*
 * Drives ScreenshotState with mouse messages on the primary monitor and checks what it reports
 * through the static EShowToolBar event: drawing, moving, resizing and dropping a selection, and
 * ignoring input while the forbidden flag is set. Each test gets a new state over freshly set
 * monitors, and Drag records the event's raises for one press-move-release sequence.
 */
using System.Collections.Generic;
using FendeNo.Common;
using FendeNo.Detection;
using FendeNo.Helpers;
using FendeNo.Interop;
using FendeNo.ViewModels;
using Xunit;

namespace FendeNo.Tests
{
    /// <summary>
    /// The selection rules on the primary monitor P of a desktop with L left of it.
    /// </summary>
    [Collection("Capture")]
    public class ScreenshotStateTests
    {
        private static readonly ReadOnlyRect P = Monitors.P;
        private readonly ScreenshotState mState;

        public ScreenshotStateTests()
        {
            Monitors.Use();
            ScreenshotHelper.SetWindowRender();
            mState = new ScreenshotState(P, new RectDetector());
        }

        private List<(ReadOnlyRect, int, int, int, int, bool)> Drag(int fromX, int fromY, int toX, int toY)
        {
            var raised = new List<(ReadOnlyRect, int, int, int, int, bool)>();
            // The event is static, so the handler is removed after the release; left attached, it
            // would go on recording raises from later drags and tests.
            ScreenshotState.ShowToolBarHandler handler = (phyRect, left, top, right, bottom, show) => raised.Add((phyRect, left, top, right, bottom, show));
            ScreenshotState.EShowToolBar += handler;
            mState.PushState(MouseMessage.LeftButtonDown, fromX, fromY);
            mState.PushState(MouseMessage.MouseMove, toX, toY);
            mState.PushState(MouseMessage.LeftButtonUp, toX, toY);
            ScreenshotState.EShowToolBar -= handler;
            return raised;
        }

        [Fact]
        public void DragDrawsASelectionAndShowsTheToolbar()
        {
            var raised = Drag(100, 100, 300, 200);

            // One hide comes before the show that carries the finished box's edges.
            Assert.Equal(2, raised.Count);
            Assert.False(raised[0].Item6);
            Assert.Equal((P, 100, 100, 300, 200, true), raised[1]);
        }

        [Fact]
        public void DragInsideMovesTheSelectionAndKeepsItOnTheDesktop()
        {
            Drag(100, 100, 300, 200);

            // The 100-high box moved by dy 1280 would span y 1380 to 1480; it is pushed back to
            // end at the desktop bottom, giving 1340 to 1440, and x stays because dx is 0.
            Assert.Equal((P, 100, 1340, 300, 1440, true), Drag(200, 150, 200, 1430)[1]);
        }

        [Fact]
        public void DragOnAnEdgeResizesTheSelection()
        {
            Drag(100, 100, 300, 200);

            // The press at x 300 lies on the right edge, so only right follows the mouse, to 500.
            Assert.Equal((P, 100, 100, 500, 200, true), Drag(300, 150, 500, 150)[1]);
        }

        [Fact]
        public void RightClickDropsTheSelectionSoADragDrawsAnew()
        {
            Drag(100, 100, 300, 200);
            // This is nullable, so a missing raise fails Assert.False, which a plain false default
            // would pass.
            bool? shown = null;
            ScreenshotState.ShowToolBarHandler handler = (phyRect, left, top, right, bottom, show) => shown = show;
            ScreenshotState.EShowToolBar += handler;
            mState.PushState(MouseMessage.RightButtonUp, 50, 50);
            ScreenshotState.EShowToolBar -= handler;

            Assert.False(shown);
            Assert.Equal((P, 600, 600, 700, 650, true), Drag(600, 600, 700, 650)[1]);
        }

        [Fact]
        public void MessagesAreIgnoredWhileAToolbarActionRuns()
        {
            ScreenshotHelper.SetForbidden(true);
            try
            {
                Assert.Empty(Drag(100, 100, 300, 200));
            }
            finally
            {
                // The flag is static; resetting it in finally keeps a failing assert from blocking
                // later tests.
                ScreenshotHelper.SetForbidden(false);
            }
        }
    }
}

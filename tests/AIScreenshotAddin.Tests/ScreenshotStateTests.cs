using System.Collections.Generic;
using FendeNo.Common;
using FendeNo.Detection;
using FendeNo.Helpers;
using FendeNo.Interop;
using FendeNo.ViewModels;
using Xunit;

namespace FendeNo.Tests
{
    public class ScreenshotStateTests
    {
        [Fact]
        public void DragSelects()
        {
            ScreenshotHelper.rectList = new List<ReadOnlyRect> { new ReadOnlyRect(-1920, 0, 1920, 1080), new ReadOnlyRect(0, 0, 1920, 1080) };
            ScreenshotHelper.fullScreenRect = new ReadOnlyRect(-1920, 0, 3840, 1080);
            ScreenshotHelper.SetWindowRender();
            var state = new ScreenshotState(new ReadOnlyRect(0, 0, 1920, 1080), new RectDetector());
            var shown = new List<(ReadOnlyRect, int, int, int, int, bool)>();
            ScreenshotState.ShowToolBarHandler handler = (r, l, t, ri, b, s) => shown.Add((r, l, t, ri, b, s));
            ScreenshotState.EShowToolBar += handler;
            state.PushState(MouseMessage.LeftButtonDown, 100, 100);
            state.PushState(MouseMessage.MouseMove, 300, 200);
            state.PushState(MouseMessage.LeftButtonUp, 300, 200);
            ScreenshotState.EShowToolBar -= handler;
            Assert.Equal((new ReadOnlyRect(0, 0, 1920, 1080), 100, 100, 300, 200, true), shown[shown.Count - 1]);
        }
    }
}

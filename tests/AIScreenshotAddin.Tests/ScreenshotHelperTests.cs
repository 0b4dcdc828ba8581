/*
 * Runs ScreenshotHelper's geometry methods against a fixed desktop: Monitors.Use writes the two
 * monitors and their union into the helper's static rectList and fullScreenRect, and each test's
 * constructor calls it first. Because that state is static, the classes using it share the Capture
 * collection, whose tests xUnit runs one at a time.
 */
using System.Collections.Generic;
using System.Reflection;
using FendeNo.Common;
using FendeNo.Helpers;
using Xunit;

namespace FendeNo.Tests
{
    [CollectionDefinition("Capture")]
    public class CaptureCollection
    {
    }

    /// <summary>
    /// The desktop of the capture tests: L, 1920x1080 left of the primary P, 2560x1440.
    /// </summary>
    public static class Monitors
    {
        public static readonly ReadOnlyRect L = new ReadOnlyRect(-1920, 0, 1920, 1080);
        public static readonly ReadOnlyRect P = new ReadOnlyRect(0, 0, 2560, 1440);

        public static void Use()
        {
            ScreenshotHelper.rectList = new List<ReadOnlyRect> { L, P };
            ScreenshotHelper.fullScreenRect = L.Union(P);
        }
    }

    [Collection("Capture")]
    public class ScreenshotHelperTests
    {
        public ScreenshotHelperTests()
        {
            Monitors.Use();
        }

        [Fact]
        public void TheDesktopIsTheUnionOfTheMonitors()
        {
            Assert.Equal(new ReadOnlyRect(-1920, 0, 4480, 1440), ScreenshotHelper.fullScreenRect);
        }

        [Theory]
        [InlineData(-2000, 1400, -1920, 1340)]
        [InlineData(2500, -5, 2460, 0)]
        public void PositionVerifyKeepsTheBoxOnTheDesktop(int x, int y, int expectedX, int expectedY)
        {
            ScreenshotHelper.PositionVerify(ref x, ref y, 100, 100);

            Assert.Equal((expectedX, expectedY), (x, y));
        }

        [Fact]
        public void BorderRectIsTheMonitorsThatHoldTheCorners()
        {
            var border = new ReadOnlyRect();
            ScreenshotHelper.BorderRect(ref border, 10, 10, 100, 100);
            Assert.Equal(Monitors.P, border);

            ScreenshotHelper.BorderRect(ref border, -100, 10, 200, 100);
            Assert.Equal(Monitors.L.Union(Monitors.P), border);

            // Below L and left of P: no monitor holds a corner.
            border = Monitors.L;
            // border is preset to L, so the expected L means the passed-in value is left as it
            // was.
            ScreenshotHelper.BorderRect(ref border, -1800, 1200, 10, 10);
            Assert.Equal(Monitors.L, border);
        }

        [Fact]
        public void ReviseRectCutsTheSelectionAtTheDesktopEdges()
        {
            // Save and copy crop with it: what lies left of or above the desktop is cut off.
            object[] rect = { -2000f, -30f, 200f, 100f };

            // ReviseRect is private, and Invoke writes its by-ref floats back into rect: x -2000
            // goes to -1920, cutting width 200 by 80 to 120, and y -30 goes to 0, cutting height
            // 100 by 30 to 70.
            typeof(ScreenshotHelper).GetMethod("ReviseRect", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, rect);

            Assert.Equal(new object[] { -1920f, 0f, 120f, 70f }, rect);
        }

        [Theory]
        [InlineData(10, 10, 100, 100, 109, 109)]
        [InlineData(2500, 1000, 100, 100, 2500, 1099)]
        [InlineData(-500, 1000, 200, 200, -301, 1000)]
        [InlineData(-100, 1050, 3000, 500, -100, 1050)]
        public void CheckValidCornerPrefersBottomRight(int x, int y, int width, int height, int expectedX, int expectedY)
        {
            var selection = new RectProxy();
            selection.Update(x, y, width, height);
            int cornerX = 0;
            int cornerY = 0;

            ScreenshotHelper.CheckValidCorner(selection, ref cornerX, ref cornerY);

            Assert.Equal((expectedX, expectedY), (cornerX, cornerY));
        }
    }
}

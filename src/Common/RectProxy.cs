using System;

namespace FendeNo.Common
{
    /// <summary>
    /// The selection in physical desktop pixels; Changed is raised on the thread that changed it.
    /// </summary>
    public class RectProxy
    {
        public int X { get; private set; }
        public int Y { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        public event Action Changed;

        public void Update(int x, int y, int width, int height)
        {
            if (x == X && y == Y && width == Width && height == Height)
            {
                return;
            }
            X = x;
            Y = y;
            Width = width;
            Height = height;
            Changed?.Invoke();
        }
    }
}

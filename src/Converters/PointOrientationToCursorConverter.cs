/*
 * Maps a PointOrientation value, a flag set naming the edge or corner the pointer is over, to the
 * WPF cursor for resizing in that direction. It is meant for one-way bindings.
 */
using System;
using System.Windows.Data;
using System.Windows.Input;
using FendeNo.Common;

namespace FendeNo.Converters
{
    public class PointOrientationToCursorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a PointOrientation leaves the target property unchanged
            // instead of setting a cursor.
            if (!(value is PointOrientation pointOrientation))
            {
                return Binding.DoNothing;
            }

            switch (pointOrientation)
            {
                case PointOrientation.ToolBar:
                    return Cursors.Arrow;
                case PointOrientation.Left:
                case PointOrientation.Right:
                    return Cursors.SizeWE;
                case PointOrientation.Top:
                case PointOrientation.Bottom:
                    return Cursors.SizeNS;
                case PointOrientation.Left | PointOrientation.Top:
                case PointOrientation.Right | PointOrientation.Bottom:
                    return Cursors.SizeNWSE;
                case PointOrientation.Top | PointOrientation.Right:
                case PointOrientation.Left | PointOrientation.Bottom:
                    return Cursors.SizeNESW;
                // Any other value gets the four-way move cursor, including flag combinations not
                // listed above.
                default:
                    return Cursors.SizeAll;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter is one-way, so binding back always throws.
            throw new NotSupportedException();
        }
    }

}

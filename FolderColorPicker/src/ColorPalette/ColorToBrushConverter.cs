/*
 * Converts a System.Drawing.Color from a binding into a frozen WPF SolidColorBrush for one-way
 * display; converting back is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace ColorPalette
{
    public sealed class ColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Unboxing throws for null or any value that is not a System.Drawing.Color, and
                // the catch below turns that into a null brush.
                var assignedColor = (System.Drawing.Color) value;

                var brush = new SolidColorBrush(new System.Windows.Media.Color
                {
                    A = assignedColor.A,
                    R = assignedColor.R,
                    G = assignedColor.G,
                    B = assignedColor.B
                });

                // Freezing makes the brush immutable, so WPF can share it across threads and skip
                // change tracking.
                if (brush.CanFreeze)
                    brush.Freeze();

                return brush;
            }
            catch
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

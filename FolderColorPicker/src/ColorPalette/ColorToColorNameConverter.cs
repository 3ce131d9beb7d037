using System;
using System.Drawing;
using System.Windows.Data;

namespace ColorPalette
{
    /// <summary>
    /// Names a System.Drawing colour after the nearest named colour (by RGB distance), the text the
    /// colour-name box offers for a picked colour; it works one way only.
    /// </summary>
    public sealed class ColorToColorNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is Color)) return string.Empty;
            var color = (Color)value;

            string name = string.Empty;
            var nearest = int.MaxValue;
            foreach (KnownColor knownColor in Enum.GetValues(typeof(KnownColor)))
            {
                var candidate = Color.FromKnownColor(knownColor);
                if (candidate.IsSystemColor || candidate.A != 255) continue;

                int red = candidate.R - color.R, green = candidate.G - color.G, blue = candidate.B - color.B;
                var distance = red * red + green * green + blue * blue;
                if (distance < nearest)
                {
                    nearest = distance;
                    name = candidate.Name;
                }
            }
            return name;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Holds a color in HSV form and converts between it and System.Drawing.Color. Hue is in degrees,
 * and saturation and value are percentages from 0 to 100. HsvToColor scales these to fractions,
 * picks one of six 60-degree hue sectors and interpolates the two weaker channels. RgbToHsv
 * derives the hue from whichever channel is largest and from the chroma. A round trip can lose
 * precision, because the two directions truncate to bytes and to whole numbers.
 */
using System;
using System.Drawing;

namespace ColorPalette
{
    public sealed class HsvColor
    {
        private double hueComponent;
        private double saturationComponent;
        private double valueComponent;

        public HsvColor()
        {
        }

        public HsvColor(double hue,
            double saturation,
            double value)
        {
            Hue = hue;
            Saturation = saturation;
            Value = value;
        }

        public double Hue
        {
            get { return hueComponent; }
            set { hueComponent = value; }
        }

        public double Saturation
        {
            get { return saturationComponent; }
            set { saturationComponent = value; }
        }

        public double Value
        {
            get { return valueComponent; }
            set { valueComponent = value; }
        }

        /// <summary>
        /// Expects hue in degrees and saturation and value as 0-100 percentages; the result is
        /// always fully opaque.
        /// </summary>
        public static System.Drawing.Color HsvToColor(
            Double hue,
            Double saturation,
            Double value)
        {
            double lRedAsDouble = 0;
            double lGreenAsDouble = 0;
            double lBlueAsDouble = 0;

            double lHuePrime = hue % 360.0;
            // 0 <= H' <= 360. The actual h'

            double lSaturation = saturation / 100.0;
            // 0 <= S <= 1, this is a decimal representation of the S for calculation

            double lValue = value / 100.0;
            // 0 <= V <= 1, this is a decimal representation of the V for calculation


            if (lSaturation == 0)
            {
                // RGB are all equal to the value (brightness)
                lRedAsDouble = lValue;
                lGreenAsDouble = lValue;
                lBlueAsDouble = lValue;
            }
            else
            {
                // In each 60-degree sector one channel sits at full value and one at the minimum
                // lP, while the third rises (lT) or falls (lQ) across the sector; lSectorPart
                // gives the position within it.
                double lHuePart = lHuePrime / 60.0;

                // Example: hue 90, saturation 100 and value 100 give lHuePart 1.5, sector 1 and
                // lSectorPart 0.5, so lQ is 0.5 and the color is red 127, green 255, blue 0.
                int lSector = (int)Math.Floor(lHuePart);
                double lSectorPart = lHuePart - lSector;

                double lP = lValue * (1.0 - lSaturation);
                double lQ = lValue * (1.0 - (lSaturation * lSectorPart));
                double lT = lValue * (1.0 - (lSaturation * (1.0 - lSectorPart)));

                switch (lSector)
                {
                    case 0:
                        lRedAsDouble = lValue;
                        lGreenAsDouble = lT;
                        lBlueAsDouble = lP;
                        break;

                    case 1:
                        lRedAsDouble = lQ;
                        lGreenAsDouble = lValue;
                        lBlueAsDouble = lP;
                        break;

                    case 2:
                        lRedAsDouble = lP;
                        lGreenAsDouble = lValue;
                        lBlueAsDouble = lT;
                        break;

                    case 3:
                        lRedAsDouble = lP;
                        lGreenAsDouble = lQ;
                        lBlueAsDouble = lValue;
                        break;

                    case 4:
                        lRedAsDouble = lT;
                        lGreenAsDouble = lP;
                        lBlueAsDouble = lValue;
                        break;

                    case 5:
                        lRedAsDouble = lValue;
                        lGreenAsDouble = lP;
                        lBlueAsDouble = lQ;
                        break;
                }
            }

            // The casts truncate, so a channel of 0.5 becomes 127, not 128.
            return System.Drawing.Color.FromArgb(
                (byte)(lRedAsDouble * 255.0),
                (byte)(lGreenAsDouble * 255.0),
                (byte)(lBlueAsDouble * 255.0));
        }

        public static System.Drawing.Color HsvToColor(
            HsvColor hsv)
        {
            return HsvToColor(
                hsv.Hue,
                hsv.Saturation,
                hsv.Value);
        }

        /// <summary>
        /// Returns hue as whole degrees from 0 to 359, with saturation and value as whole
        /// percentages; grays and black get hue and saturation 0.
        /// </summary>
        public static HsvColor RgbToHsv(
            Byte red,
            Byte green,
            Byte blue)
        {
            double lRedAsDouble = red / 255.0;
            double lGreenAsDouble = green / 255.0;
            double lBlueAsDouble = blue / 255.0;

            double lMin = Math.Min(Math.Min(lRedAsDouble, lGreenAsDouble), lBlueAsDouble);
            double lMax = Math.Max(Math.Max(lRedAsDouble, lGreenAsDouble), lBlueAsDouble);
            double lV = lMax;

            double lDelta = lMax - lMin; // C, Chroma

            double lS;
            double lH;

            if (lMax == 0 || lDelta == 0)
            {
                lS = 0;
                lH = 0;
            }
            else
            {
                lS = lDelta / lMax;

                // The channel holding the maximum picks the base sector (0, 2 or 4, in units of 60
                // degrees). The difference of the other two channels, divided by chroma, shifts it
                // by up to one unit either way. Ties go to red first, then green.
                if (lRedAsDouble == lMax)
                {
                    lH = (lGreenAsDouble - lBlueAsDouble) / lDelta;
                }
                else if (lGreenAsDouble == lMax)
                {
                    lH = 2 + (lBlueAsDouble - lRedAsDouble) / lDelta;
                }
                else
                {
                    lH = 4 + (lRedAsDouble - lGreenAsDouble) / lDelta;
                }
            }

            lH *= 60.0;
            // Only the red branch can go negative. For example, magenta (255, 0, 255) gives -1 *
            // 60 = -60, which wraps to 300.
            if (lH < 0)
            {
                lH += 360.0;
            }

            lS *= 100.0;
            lV *= 100.0;

            // The int casts truncate, so a saturation of 99.6 becomes 99.
            return new HsvColor((int)lH, (int)lS, (int)lV);
        }

        public static HsvColor RgbToHsv(
            System.Drawing.Color color)
        {
            return RgbToHsv(color.R, color.G,
                color.B);
        }
    }
}

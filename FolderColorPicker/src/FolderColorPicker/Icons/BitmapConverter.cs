using System;
using System.Drawing;
using ColorPalette;
using MediaPixelFormat = System.Windows.Media.PixelFormat;
using MediaPixelFormats = System.Windows.Media.PixelFormats;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace FolderColorPicker
{
    public static class BitmapConverter
    {
        /// <summary>
        /// Every frame of the icon recoloured to the given colour, each as a 32-bit frame.
        /// </summary>
        public static FolderIcon ModifyHue(FolderIcon icon, Color color)
        {
            var result = new FolderIcon();
            foreach (var frame in icon)
            {
                using (var bitmap = frame.ToBitmap())
                using (var colorized = Colorize(bitmap, color))
                {
                    result.Add(IconFrame.FromBitmap(colorized));
                }
            }
            return result;
        }

        /// <summary>
        /// Each pixel takes the colour's hue and saturation; its brightness (the pixel's own value
        /// against the frame's brightest visible pixel, scaled by the colour's) and its alpha are
        /// kept, so the shading stays and recolouring a recoloured icon gives what one recolour gives.
        /// </summary>
        internal static Bitmap Colorize(Bitmap bitmap, Color color)
        {
            var target = HsvColor.RgbToHsv(color);
            var result = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format32bppArgb);
            double brightest = 0;
            for (var y = 0; y < bitmap.Height; y++)
            {
                for (var x = 0; x < bitmap.Width; x++)
                {
                    var pixel = bitmap.GetPixel(x, y);
                    if (pixel.A > 0) brightest = Math.Max(brightest, HsvColor.RgbToHsv(pixel).Value);
                }
            }
            for (var y = 0; y < bitmap.Height; y++)
            {
                for (var x = 0; x < bitmap.Width; x++)
                {
                    var pixel = bitmap.GetPixel(x, y);
                    var value = brightest == 0 ? 0 : HsvColor.RgbToHsv(pixel).Value * target.Value / brightest;
                    result.SetPixel(x, y, Color.FromArgb(pixel.A, HsvColor.HsvToColor(target.Hue, target.Saturation, value)));
                }
            }
            return result;
        }

        /// <summary>The WPF pixel format with the same memory layout as the GDI+ one.</summary>
        public static MediaPixelFormat ConvertFormat(PixelFormat format)
        {
            switch (format)
            {
                case PixelFormat.Format1bppIndexed: return MediaPixelFormats.Indexed1;
                case PixelFormat.Format4bppIndexed: return MediaPixelFormats.Indexed4;
                case PixelFormat.Format8bppIndexed: return MediaPixelFormats.Indexed8;
                case PixelFormat.Format16bppGrayScale: return MediaPixelFormats.Gray16;
                case PixelFormat.Format16bppRgb555: return MediaPixelFormats.Bgr555;
                case PixelFormat.Format16bppRgb565: return MediaPixelFormats.Bgr565;
                case PixelFormat.Format24bppRgb: return MediaPixelFormats.Bgr24;
                case PixelFormat.Format32bppRgb: return MediaPixelFormats.Bgr32;
                case PixelFormat.Format32bppPArgb: return MediaPixelFormats.Pbgra32;
                case PixelFormat.Format32bppArgb: return MediaPixelFormats.Bgra32;
                default: return MediaPixelFormats.Default;
            }
        }
    }
}

using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace FolderColorPicker
{
    /// <summary>
    /// The frames (sizes and bit depths) of one icon, read from and written as .ico data.
    /// </summary>
    public sealed class FolderIcon : Collection<IconFrame>
    {
        /// <summary>Reads every frame of an .ico file's contents.</summary>
        internal static FolderIcon FromIco(byte[] ico)
        {
            var icon = new FolderIcon();
            int count = BitConverter.ToUInt16(ico, 4);
            for (var i = 0; i < count; i++)
            {
                var entry = 6 + 16 * i;
                var image = new byte[BitConverter.ToInt32(ico, entry + 8)];
                Buffer.BlockCopy(ico, BitConverter.ToInt32(ico, entry + 12), image, 0, image.Length);
                icon.Add(new IconFrame(image));
            }
            return icon;
        }

        /// <summary>The frames as an .ico file: ICONDIR, one ICONDIRENTRY a frame, the images.</summary>
        internal byte[] ToIco()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write((ushort)0);
                writer.Write((ushort)1);
                writer.Write((ushort)Count);
                var offset = 6 + 16 * Count;
                foreach (var frame in this)
                {
                    writer.Write((byte)(frame.Size.Width >= 256 ? 0 : frame.Size.Width));
                    writer.Write((byte)(frame.Size.Height >= 256 ? 0 : frame.Size.Height));
                    writer.Write((byte)(frame.BitDepth < 8 ? 1 << frame.BitDepth : 0));
                    writer.Write((byte)0);
                    writer.Write((ushort)1);
                    writer.Write((ushort)frame.BitDepth);
                    writer.Write(frame.ImageData.Length);
                    writer.Write(offset);
                    offset += frame.ImageData.Length;
                }
                foreach (var frame in this)
                {
                    writer.Write(frame.ImageData);
                }
                writer.Flush();
                return stream.ToArray();
            }
        }
    }

    /// <summary>
    /// One image of an icon, kept as its .ico image data: a PNG, or a DIB (BITMAPINFOHEADER, colour
    /// table, XOR pixels, AND mask) whose header height counts both masks.
    /// </summary>
    public sealed class IconFrame
    {
        private Icon _icon;

        internal IconFrame(byte[] imageData)
        {
            ImageData = imageData;
            if (IsPng)
            {
                Size = new Size(ReadBigEndian(imageData, 16), ReadBigEndian(imageData, 20));
                // Bits a sample times samples a pixel, by PNG colour type.
                var samples = new[] { 1, 0, 3, 1, 2, 0, 4 }[imageData[25]];
                BitDepth = imageData[24] * samples;
            }
            else
            {
                Size = new Size(BitConverter.ToInt32(imageData, 4), BitConverter.ToInt32(imageData, 8) / 2);
                BitDepth = BitConverter.ToUInt16(imageData, 14);
            }
        }

        public Size Size { get; }

        public int BitDepth { get; }

        internal byte[] ImageData { get; }

        private bool IsPng
        {
            get { return ImageData.Length > 8 && ImageData[0] == 0x89 && ImageData[1] == 'P' && ImageData[2] == 'N' && ImageData[3] == 'G'; }
        }

        /// <summary>The frame as an icon of its own, made on first use.</summary>
        public Icon Icon
        {
            get
            {
                if (_icon == null)
                {
                    var single = new FolderIcon { this };
                    _icon = new Icon(new MemoryStream(single.ToIco()));
                }
                return _icon;
            }
        }

        /// <summary>The frame's pixels as a 32-bit ARGB bitmap.</summary>
        internal Bitmap ToBitmap()
        {
            if (IsPng)
            {
                using (var image = Image.FromStream(new MemoryStream(ImageData)))
                {
                    return new Bitmap(image);
                }
            }
            return Icon.ToBitmap();
        }

        /// <summary>
        /// Makes a 32-bit frame of the bitmap: a PNG at 256 pixels and up, as Windows stores its
        /// large icons, else a DIB whose AND mask marks the fully transparent pixels.
        /// </summary>
        internal static IconFrame FromBitmap(Bitmap bitmap)
        {
            int width = bitmap.Width, height = bitmap.Height;
            using (var stream = new MemoryStream())
            {
                if (width >= 256)
                {
                    bitmap.Save(stream, ImageFormat.Png);
                    return new IconFrame(stream.ToArray());
                }

                var maskStride = (width + 31) / 32 * 4;
                var mask = new byte[maskStride * height];
                var writer = new BinaryWriter(stream);
                writer.Write(40);
                writer.Write(width);
                writer.Write(height * 2);
                writer.Write((ushort)1);
                writer.Write((ushort)32);
                writer.Write(new byte[24]);
                // DIB rows run bottom-up.
                for (var y = height - 1; y >= 0; y--)
                {
                    for (var x = 0; x < width; x++)
                    {
                        var pixel = bitmap.GetPixel(x, y);
                        writer.Write(pixel.B);
                        writer.Write(pixel.G);
                        writer.Write(pixel.R);
                        writer.Write(pixel.A);
                        if (pixel.A == 0)
                            mask[(height - 1 - y) * maskStride + x / 8] |= (byte)(0x80 >> (x % 8));
                    }
                }
                writer.Write(mask);
                writer.Flush();
                return new IconFrame(stream.ToArray());
            }
        }

        private static int ReadBigEndian(byte[] data, int offset)
        {
            return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }
    }
}

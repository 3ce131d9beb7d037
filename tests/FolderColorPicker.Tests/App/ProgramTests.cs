/*
 * Tests the program's parts that touch files and the registry: saving and loading a colour
 * palette, reading a folder's icon from desktop.ini, extracting .ico frames, writing a recoloured
 * icon into a folder and taking it off again, hue changes, HSV conversion and registry feature
 * flags. Each test class makes its own temporary folder or registry value name, and its Dispose
 * removes it. FolderServiceTests builds its .ico files in memory with Dib, Png and Ico, and
 * MarkFolder writes desktop.ini and sets the folder's read-only attribute, without which
 * GetFolderInfo ignores desktop.ini.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ColorPalette;
using FolderColorPicker.IconOps;
using Microsoft.Win32;
using Xunit;

namespace FolderColorPicker.Tests.App
{
    public class PaletteTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder; the "N" GUID
        /// format gives 32 hex digits with no hyphens.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fcp-palette-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SavedPaletteLoadsBackWithNamesAndColours()
        {
            var path = Path.Combine(dir, "colors.txt");
            var saved = new ColorDataCollection();
            saved.Add(new ColorData { Name = "Sun Flower", AssignedColor = Color.FromArgb(255, 241, 196, 14) });
            // The name holds a semicolon, the character the broken-file test puts between name and
            // hex colour, and the colour is half transparent, so both must survive the round trip.
            saved.Add(new ColorData { Name = "Half;Clear", AssignedColor = Color.FromArgb(128, 1, 2, 3) });
            saved.Save(path);

            var loaded = new ColorDataCollection();
            Assert.True(loaded.Load(path));
            Assert.Equal(new[] { "Sun Flower", "Half;Clear" }, loaded.Select(c => c.Name));
            // Compared through ToArgb because Color equality also weighs the name and known-colour
            // state, not only the four channels.
            Assert.Equal(Color.FromArgb(255, 241, 196, 14).ToArgb(), loaded["Sun Flower"].AssignedColor.ToArgb());
            Assert.Equal(Color.FromArgb(128, 1, 2, 3).ToArgb(), loaded["Half;Clear"].AssignedColor.ToArgb());
        }

        [Fact]
        public void LoadAnswersFalseAndAddsNothingForAMissingOrBrokenFile()
        {
            var palette = new ColorDataCollection();
            Assert.False(palette.Load(Path.Combine(dir, "missing.txt")));

            var broken = Path.Combine(dir, "broken.txt");
            // The first line is well formed and the second is not: Load must turn the whole file
            // down and add not even "Red".
            File.WriteAllLines(broken, new[] { "Red;FFFF0000", "no colour here" });
            Assert.False(palette.Load(broken));
            Assert.Empty(palette);
        }

        [Fact]
        public void AddingAndRemovingRaiseCollectionChanged()
        {
            var palette = new ColorDataCollection();
            var changes = new List<NotifyCollectionChangedAction>();
            palette.CollectionChanged += (s, e) => changes.Add(e.Action);
            var red = new ColorData { Name = "Red", AssignedColor = Color.Red };

            palette.Add(red);
            Assert.True(palette.Contains("Red"));
            palette.Remove(red);

            Assert.Equal(new[] { NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Remove }, changes.ToArray());
            // Contains("Red") looks up by name and Contains(red) by item; the first is checked
            // after the add, the second after the remove.
            Assert.False(palette.Contains(red));
        }
    }

    public class FolderServiceTests : IDisposable
    {
        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fcp-folder-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            // MarkFolder sets ReadOnly on the folder; it is cleared before the recursive delete.
            DefaultIconRestorer.RemoveAttribute(folder);
            Directory.Delete(folder, true);
        }

        // A DIB frame as an .ico holds it: header (height counts both masks), palette, pixels bottom-up, AND mask.
        static byte[] Dib(int size, int bits, Func<int, int, Color> pixel)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // BITMAPINFOHEADER: size 40, width, height doubled for the colour and AND masks, one
            // plane, bit count.
            writer.Write(40); writer.Write(size); writer.Write(size * 2); writer.Write((short)1); writer.Write((short)bits);
            // The other six 4-byte fields (compression, image size, two resolutions, colours used
            // and important) stay 0.
            writer.Write(new byte[24]);
            var palette = new List<Color>();
            // 8-bit frames get a grey palette, entry i being level i written as B, G, R, 0, so
            // writing a colour's R below picks its grey level as the index.
            if (bits == 8)
            {
                for (var i = 0; i < 256; i++) palette.Add(Color.FromArgb(i, i, i));
                foreach (var c in palette) { writer.Write(c.B); writer.Write(c.G); writer.Write(c.R); writer.Write((byte)0); }
            }
            // Rows get no padding: 32-bit rows are always 4-byte aligned, and an 8-bit row is
            // aligned only when size is a multiple of 4, as the 32 used here is.
            for (var y = size - 1; y >= 0; y--)
                for (var x = 0; x < size; x++)
                {
                    var c = pixel(x, y);
                    if (bits == 8) writer.Write(c.R);
                    else { writer.Write(c.B); writer.Write(c.G); writer.Write(c.R); writer.Write(c.A); }
                }
            // AND mask of one bit per pixel, rows padded to 32 bits: for size 16, (16 + 31) / 32 *
            // 4 = 4 bytes a row, 64 in all, all zero so no pixel is masked out.
            writer.Write(new byte[(size + 31) / 32 * 4 * size]);
            return stream.ToArray();
        }

        /// <summary>
        /// A PNG-compressed frame, the form .ico files use for 256-pixel images.
        /// </summary>
        static byte[] Png(int size, Color color)
        {
            using (var bitmap = new Bitmap(size, size, PixelFormat.Format32bppArgb))
            using (var stream = new MemoryStream())
            {
                using (var g = Graphics.FromImage(bitmap)) g.Clear(color);
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        static byte[] Ico(params byte[][] images)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // ICONDIR: reserved 0, type 1 for icons, frame count.
            writer.Write((short)0); writer.Write((short)1); writer.Write((short)images.Length);
            // Image data starts after the 6-byte header and one 16-byte entry per frame: with
            // three frames the first image sits at 54.
            var offset = 6 + 16 * images.Length;
            foreach (var image in images)
            {
                writer.Write(new byte[8]); // sizes and depth left 0: readers take them from the image
                // Each entry ends with its image's byte length and file offset; the offset then
                // moves past that image.
                writer.Write(image.Length); writer.Write(offset);
                offset += image.Length;
            }
            foreach (var image in images) writer.Write(image);
            return stream.ToArray();
        }

        static readonly Color Grey = Color.FromArgb(200, 128, 128, 128);

        string WriteSourceIcon()
        {
            var path = Path.Combine(folder, "source.ico");
            // Three frames: 16 px 32-bit flat Grey, 32 px 8-bit with grey rising by 8 per column
            // (0 to 248), and a 256 px PNG of Grey.
            File.WriteAllBytes(path, Ico(Dib(16, 32, (x, y) => Grey), Dib(32, 8, (x, y) => Color.FromArgb(x * 8, x * 8, x * 8)), Png(256, Grey)));
            return path;
        }

        void MarkFolder(string desktopIni)
        {
            File.WriteAllText(Path.Combine(folder, "desktop.ini"), desktopIni);
            File.SetAttributes(folder, File.GetAttributes(folder) | FileAttributes.ReadOnly);
        }

        [Fact]
        public void GetFolderInfoReadsDesktopIniOnlyOfAMarkedFolder()
        {
            var defaultIcon = FolderService.GetDefaultFolderInfo();
            // An unmarked folder, even with no desktop.ini, gives the default info; a folder that
            // does not exist gives null.
            Assert.Equal(defaultIcon, FolderService.GetFolderInfo(folder));
            Assert.Null(FolderService.GetFolderInfo(Path.Combine(folder, "missing")));

            File.WriteAllText(Path.Combine(folder, "desktop.ini"), "[.ShellClassInfo]\r\nIconResource=source.ico,2\r\n");
            // desktop.ini alone is not read until the folder is marked read-only.
            Assert.Equal(defaultIcon, FolderService.GetFolderInfo(folder));

            // Only the [.ShellClassInfo] section counts, and the relative file name is resolved
            // against the folder.
            MarkFolder("[Other]\r\nIconFile=wrong.ico\r\n[.ShellClassInfo]\r\nIconResource=source.ico,2\r\n");
            Assert.Equal(new FolderInfo(Path.Combine(folder, "source.ico"), 2), FolderService.GetFolderInfo(folder));

            // IconFile's quotes are stripped and IconIndex is taken as it stands, negative
            // included.
            MarkFolder("[.ShellClassInfo]\r\nIconFile=\"other.ico\"\r\nIconIndex=-5\r\n");
            Assert.Equal(new FolderInfo(Path.Combine(folder, "other.ico"), -5), FolderService.GetFolderInfo(folder));
        }

        [Fact]
        public void ExtractIconReadsEveryFrameOfAnIcoFile()
        {
            var icon = FolderService.ExtractIcon(WriteSourceIcon(), 0);

            Assert.Equal(new[] { 16, 32, 256 }, icon.Select(f => f.Size.Width));
            Assert.Equal(new[] { 16, 32, 256 }, icon.Select(f => f.Size.Height));
            // The PNG frame reports 32 bits.
            Assert.Equal(new[] { 32, 8, 32 }, icon.Select(f => f.BitDepth));
        }

        [Fact]
        public void ApplyIconWritesTheRecolouredIconAndTheRestoreTakesItOff()
        {
            WriteSourceIcon();
            MarkFolder("[.ShellClassInfo]\r\nIconResource=source.ico,0\r\nInfoTip=kept\r\n");
            var info = FolderService.GetFolderInfo(folder).Value;
            var recoloured = BitmapConverter.ModifyHue(FolderService.ExtractIcon(info.IconFile, info.IconIndex), Color.Red);

            // ApplyIcon writes the frames to IconFileName in the folder and points desktop.ini at
            // it with index 0, keeping its other entries such as InfoTip.
            FolderService.ApplyIcon(folder, recoloured, info);

            var applied = FolderService.GetFolderInfo(folder).Value;
            Assert.Equal(new FolderInfo(Path.Combine(folder, FolderService.IconFileName), 0), applied);
            var written = FolderService.ExtractIcon(applied.IconFile, applied.IconIndex);
            Assert.Equal(new[] { 16, 32, 256 }, written.Select(f => f.Size.Width));
            // Every written frame is 32-bit, the former 8-bit one too.
            Assert.All(written, f => Assert.Equal(32, f.BitDepth));
            // Pixel (8, 8) of the 16 px frame was Grey; after the red hue it must be mostly red.
            var pixel = written[0].Icon.ToBitmap().GetPixel(8, 8);
            Assert.True(pixel.R > 100 && pixel.G < 10 && pixel.B < 10, pixel.ToString());
            Assert.Contains("InfoTip=kept", File.ReadAllText(Path.Combine(folder, "desktop.ini")));

            // RemoveIcon answers false for the info from before ApplyIcon and true for the info
            // now in desktop.ini.
            Assert.False(FolderService.RemoveIcon(folder, info));
            Assert.True(FolderService.RemoveIcon(folder, applied));
            DefaultIconRestorer.RemoveAttribute(folder);
            Assert.Equal(0, (int)(File.GetAttributes(folder) & FileAttributes.ReadOnly));
            Assert.Equal(FolderService.GetDefaultFolderInfo(), FolderService.GetFolderInfo(folder));
            Assert.DoesNotContain("IconResource", File.ReadAllText(Path.Combine(folder, "desktop.ini")));
        }

        [Fact]
        public void RemoveIconEntriesDropsTheIconEntriesAndFile()
        {
            MarkFolder("[.ShellClassInfo]\r\nIconResource=source.ico,0\r\n");
            FolderService.ApplyIcon(folder, FolderService.ExtractIcon(WriteSourceIcon(), 0), FolderService.GetFolderInfo(folder).Value);

            // Afterwards neither the written icon file nor desktop.ini, which held only the icon
            // entry, is left.
            Assert.True(FolderService.RemoveIconEntries(folder, true));

            Assert.False(File.Exists(Path.Combine(folder, FolderService.IconFileName)));
            Assert.False(File.Exists(Path.Combine(folder, "desktop.ini")));
        }

        [Fact]
        public void ModifyHueTurnsGreyTowardsTheColourKeepingAlphaAndShading()
        {
            // Left half Grey (alpha 200, level 128), right half opaque level 64; column 2 samples
            // the first, column 12 the second.
            File.WriteAllBytes(Path.Combine(folder, "grey.ico"), Ico(Dib(16, 32, (x, y) => x < 8 ? Grey : Color.FromArgb(255, 64, 64, 64))));

            var frame = BitmapConverter.ModifyHue(FolderService.ExtractIcon(Path.Combine(folder, "grey.ico"), 0), Color.FromArgb(0, 0, 255))[0];

            var bitmap = frame.Icon.ToBitmap();
            Color light = bitmap.GetPixel(2, 2), dark = bitmap.GetPixel(12, 2);
            // Alpha is kept within 2 of the source's 200, and the right half stays opaque.
            Assert.InRange(light.A, 198, 202);
            Assert.Equal(255, dark.A);
            Assert.True(light.B > 100 && light.R < 10 && light.G < 10, light.ToString());
            // The darker source pixel stays darker after the change, so shading survives.
            Assert.True(dark.B > 40 && dark.B < light.B && dark.R < 10, dark.ToString());

            var grey = FolderService.ExtractIcon(Path.Combine(folder, "grey.ico"), 0);
            var brick = Color.FromArgb(0xB2, 0x22, 0x22);
            var once = BitmapConverter.ModifyHue(grey, brick)[0].Icon.ToBitmap();
            // Blue first and brick after must match brick applied straight to the grey source,
            // within 2 per channel: an earlier hue change leaves no trace.
            var twice = BitmapConverter.ModifyHue(BitmapConverter.ModifyHue(grey, Color.FromArgb(0x00, 0x47, 0xAB)), brick)[0].Icon.ToBitmap();
            foreach (var x in new[] { 2, 12 })
            {
                Color a = once.GetPixel(x, 2), b = twice.GetPixel(x, 2);
                Assert.True(Math.Abs(a.R - b.R) <= 2 && Math.Abs(a.G - b.G) <= 2 && Math.Abs(a.B - b.B) <= 2, a + " " + b);
            }
        }
    }

    public class HsvColorTests
    {
        /// <summary>
        /// The six sector edges and 360, which comes back as 0 through hue % 360.
        /// </summary>
        [Theory]
        [InlineData(0, 255, 0, 0)]
        [InlineData(60, 255, 255, 0)]
        [InlineData(120, 0, 255, 0)]
        [InlineData(180, 0, 255, 255)]
        [InlineData(240, 0, 0, 255)]
        [InlineData(300, 255, 0, 255)]
        [InlineData(360, 255, 0, 0)]
        public void SectorEdgesConvertBothWays(double hue, int r, int g, int b)
        {
            // Saturation and value run from 0 to 100 here.
            var color = HsvColor.HsvToColor(hue, 100, 100);
            Assert.Equal(Color.FromArgb(r, g, b).ToArgb(), color.ToArgb());

            var hsv = HsvColor.RgbToHsv(color);
            Assert.Equal(hue % 360, hsv.Hue);
            Assert.Equal(100, hsv.Saturation);
            Assert.Equal(100, hsv.Value);
        }

        [Fact]
        public void GreyHasNoHueAndTruncatedValue()
        {
            // 128 / 255 is 50.2 %, kept as 50; converting 50 back gives 127.5, which becomes 127,
            // so grey does not round-trip exactly.
            var hsv = HsvColor.RgbToHsv(128, 128, 128);
            Assert.Equal(new[] { 0.0, 0, 50 }, new[] { hsv.Hue, hsv.Saturation, hsv.Value });
            Assert.Equal(Color.FromArgb(127, 127, 127).ToArgb(), HsvColor.HsvToColor(0, 0, 50).ToArgb());
        }
    }

    public class FeatureFlagsTests : IDisposable
    {
        /// <summary>
        /// A fresh value name per test, so tests never share a flag; Dispose deletes it.
        /// </summary>
        readonly string flag = "test_" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(FeatureFlags.RegistryPath, true))
                key?.DeleteValue(flag, false);
        }

        [Fact]
        public void AFlagIsOnOnlyWhenItsRegistryValueIsTrue()
        {
            Assert.False(FeatureFlags.IsActivated(flag));
            using (var key = Registry.LocalMachine.CreateSubKey(FeatureFlags.RegistryPath))
                key.SetValue(flag, 1);
            Assert.True(FeatureFlags.IsActivated(flag));
            using (var key = Registry.LocalMachine.CreateSubKey(FeatureFlags.RegistryPath))
                key.SetValue(flag, 0);
            Assert.False(FeatureFlags.IsActivated(flag));
        }
    }
}

/*
 * Converts images between System.Drawing and WPF: three methods decode a GDI+ bitmap, a byte array
 * or a stream into a frozen WPF BitmapImage, and one scales a GDI+ image to a new size. The three
 * decoders share one pattern. Null or empty input returns null, the data is fully read when
 * EndInit runs, and any decode failure is logged as a warning and also returns null. The Bitmap
 * path first re-encodes to PNG in memory so that it can reuse the same stream-based decoding.
 */
using Common.Core.Logging;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace Common.Images {
    
    public static class ImageHelper {

        public static BitmapImage GetBitmapSourceFromBitmap(Bitmap bitmap) {

            if (bitmap == null) {
                return null;
            }

            try {
                var output = new BitmapImage();
                using (var ms = new MemoryStream()) {
                    // PNG is lossless and keeps the alpha channel, so the round trip does not
                    // change the pixels.
                    bitmap.Save(ms, ImageFormat.Png);
                    // Save leaves the stream at its end; decoding reads from the start.
                    ms.Position = 0;

                    output.BeginInit();
                    output.CacheOption = BitmapCacheOption.OnLoad; // Doesn't work without CacheOption set!
                    output.StreamSource = ms;
                    // Under OnLoad, EndInit decodes at once, so disposing ms at the end of the
                    // using block leaves the image intact; Freeze makes it read-only and usable
                    // from any thread.
                    output.EndInit();
                    output.Freeze();
                }
                return output;
            }
            catch (Exception ex) {
                Logger.Log("Unable to create ImageSource from Bitmap.\n" + ex.Message, LogMessageLevel.Warning);
                return null;
            }
        }

        public static BitmapImage GetBitmapSourceFromBytes(byte[] bytes) {

            if (bytes == null || bytes.Length == 0) {
                return null;
            }

            try {
                var output = new BitmapImage();
                // The image is decoded inside the using block for the same reason as above, so the
                // stream can be released straight away.
                using (var ms = new MemoryStream(bytes)) {
                    output.BeginInit();
                    output.CacheOption = BitmapCacheOption.OnLoad; // Doesn't work without CacheOption set!
                    output.StreamSource = ms;
                    output.EndInit();
                    output.Freeze();
                }
                return output;
            }
            catch (Exception ex) {
                Logger.Log("Unable to create ImageSource from byte array.\n" + ex.Message, LogMessageLevel.Warning);
                return null;
            }
           
        }

        public static BitmapImage GetBitmapSourceFromStream(Stream stream) {
            if(stream == null || stream.Length == 0) {
                return null;
            }

            try {
                // Rewinds a stream the caller has already read from. The caller keeps ownership,
                // since nothing here disposes the stream.
                if(stream.Position != 0)
                    stream.Seek(0, SeekOrigin.Begin);

                var output = new BitmapImage();
                output.BeginInit();
                output.CacheOption = BitmapCacheOption.OnLoad; // Doesn't work without CacheOption set!
                output.StreamSource = stream;
                output.EndInit();
                output.Freeze();
                return output;
            }
            catch (Exception ex) {
                Logger.Log("Unable to create ImageSource from byte array.\n" + ex.Message, LogMessageLevel.Warning);
                return null;
            }
        }

        
        /// <summary>
        /// Stretches the input to exactly width by height without keeping the aspect ratio: 200x100
        /// into 50x50 scales x by 0.25 and y by 0.5. The caller owns and must dispose the result,
        /// and errors are not caught here.
        /// </summary>
        public static Bitmap ResizeBitmap(System.Drawing.Image inputBitmap,int width,int height)
  {
            Bitmap resultBitmap = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(resultBitmap))
   {
               
                g.DrawImage(inputBitmap, 0, 0, width, height);
               
            }
            return resultBitmap;
        }


    }
}

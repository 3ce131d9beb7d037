/*
 * Checks that ImageHelper.ResizeBitmap gives exactly the requested width and height, going from a
 * 2:1 shape to 1:3 instead of keeping the aspect ratio.
 */
using System.Drawing;
using Common.Images;
using Xunit;

namespace FolderColorPicker.Tests.UI
{
    public class ImageHelperTests
    {
        [Fact]
        public void ResizeBitmap_StretchesToTheGivenSize()
        {
            using (var source = new Bitmap(64, 32))
            using (var resized = ImageHelper.ResizeBitmap(source, 16, 48))
            {
                Assert.Equal(new Size(16, 48), resized.Size);
            }
        }
    }
}

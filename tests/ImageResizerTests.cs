/*
 * Creates blank PNG bitmaps of several sizes in temp files, resizes each through
 * ImageResizer.Resize, and checks that the output is a JPEG with the expected dimensions.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace WPFExplorer.Tests
{
    public class ImageResizerTests
    {
        /// <summary>
        /// 2000x1000 scales by 1024/2000 to 1024x512; 1000x3000 scales by 1024/3000, so the width
        /// of about 341.3 becomes 341; 200x100 is already within 1024 and keeps its size.
        /// </summary>
        [Theory]
        [InlineData(2000, 1000, 1024, 512)]
        [InlineData(1000, 3000, 341, 1024)]
        [InlineData(200, 100, 200, 100)]
        public void longerEdgeBecomesAtMost1024AsJpeg(int width, int height, int newWidth, int newHeight)
        {
            string source = Path.GetTempFileName();
            string dest = Path.GetTempFileName();
            using (Bitmap b = new Bitmap(width, height))
            {
                // The temp name has no image extension and the content is PNG, so the JPEG result
                // cannot come from keeping the source format.
                b.Save(source, ImageFormat.Png);
            }
            ImageResizer.Resize(source, dest);
            using (Image result = Image.FromFile(dest))
            {
                Assert.Equal(ImageFormat.Jpeg, result.RawFormat);
                Assert.Equal(newWidth, result.Width);
                Assert.Equal(newHeight, result.Height);
            }
            // Deletion waits until the using block has disposed the image, because Image.FromFile
            // keeps the file locked while the image is open.
            File.Delete(source);
            File.Delete(dest);
        }
    }
}

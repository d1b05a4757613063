/*
 * Exercises OperImage on real GDI+ bitmaps: a verification-code image, resizing from a file and
 * from streams, thumbnails, JPEG quality, watermark text and image-name checks. Each resize is
 * checked by decoding the output through SizeOf, so the asserted sizes are what a decoder reads
 * back. Files go to a fresh temp folder that ImageJobs deletes at its end.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Allevik.FrameWorkCore.FileEx;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Files
{
    /// <summary>
    /// OperImage over System.Drawing.Common 5.0.3 and libgdiplus.
    /// </summary>
    public class ImageTests
    {
        private static Size SizeOf(Stream s)
        {
            // Rewinds first, because a stream just written, such as the PNG saved into ms, sits at
            // its end and would decode nothing. The stream itself is left open.
            s.Position = 0;
            using (var i = Image.FromStream(s)) return i.Size;
        }

        [Fact]
        public void ImageJobs()
        {
            using (var code = OperImage.GenVerifyCodeImage("AB12", 0, 0))
            using (var ms = new MemoryStream())
            {
                Assert.Equal(new Size(52, 21), code.Size);
                int ink = 0;
                // Counts non-white pixels inside the outer one-pixel ring (x 1 to 50, y 1 to 19 of
                // the 52x21 image). More than 60 is taken as the four characters having been
                // drawn.
                for (int x = 1; x < 51; x++) for (int y = 1; y < 20; y++) if (code.GetPixel(x, y).ToArgb() != Color.White.ToArgb()) ink++;
                Assert.True(ink > 60, "text drawn: " + ink);
                code.Save(ms, ImageFormat.Png);
                Assert.Equal(code.Size, SizeOf(ms));
            }
            string dir = Path.Combine(Path.GetTempPath(), "img" + Guid.NewGuid().ToString("N")), from = Path.Combine(dir, "a.png");
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(from, FileStoreTests.Png(280, 100));
            // At rate 50 the 280x100 source is expected back as 140x100: the width is halved and
            // the height stays 100.
            OperImage.CompressByRate(from, Path.Combine(dir, "r.jpg"), 50, 0);
            using (var r = File.OpenRead(Path.Combine(dir, "r.jpg"))) Assert.Equal(new Size(140, 100), SizeOf(r));
            // The 30x20 target is met exactly although the source is 280x100, so this call
            // stretches to the given size instead of keeping the 2.8:1 ratio.
            using (var f = File.OpenRead(from)) Assert.Equal(new Size(30, 20), SizeOf(OperImage.CompressToSpecifySize(f, 30, 20)));
            // A portrait image fits the 140x100 box by its height; widths are cut, not rounded.
            Assert.Equal(new Size(33, 100), SizeOf(OperImage.CreateThumbnail("x.png", new MemoryStream(FileStoreTests.Png(100, 300)))));
            // A landscape image that overflows the box more by its height fits by its height too.
            Assert.Equal(new Size(116, 100), SizeOf(OperImage.CreateThumbnail("x.png", new MemoryStream(FileStoreTests.Png(700, 600)))));
            using (var noise = new Bitmap(120, 80))
            {
                var rnd = new Random(5);
                // A fixed seed gives the same noise on each run. Noise compresses poorly, so the
                // byte lengths at quality 10 and 95 differ clearly.
                for (int x = 0; x < 120; x++) for (int y = 0; y < 80; y++) noise.SetPixel(x, y, Color.FromArgb(rnd.Next(256), rnd.Next(256), rnd.Next(256)));
                var jpg = new MemoryStream();
                noise.Save(jpg, ImageFormat.Jpeg);
                jpg.Position = 0;
                byte[] low = OperImage.CompressionImageByQuality(jpg, 10);
                jpg.Position = 0;
                Assert.True(low.Length < OperImage.CompressionImageByQuality(jpg, 95).Length);
            }
            using (var b = new Bitmap(200, 60))
            {
                // A new Bitmap starts fully transparent, so it is cleared to white for the pixel
                // comparisons below.
                using (var g = Graphics.FromImage(b)) g.Clear(Color.White);
                OperImage.AddWatermarkText(b, "Allevik", OperImage.WatermarkPosition.BOTTOM_LEFT);
                // Pixel (100, 58) is in the bottom rows of the 60-high image and must carry ink,
                // while (100, 5) near the top stays white, which places the text at the bottom.
                Assert.NotEqual(Color.White.ToArgb(), b.GetPixel(100, 58).ToArgb());
                Assert.Equal(Color.White.ToArgb(), b.GetPixel(100, 5).ToArgb());
                Assert.Throws<ArgumentOutOfRangeException>(() => OperImage.AddWatermarkText(b, "x", (OperImage.WatermarkPosition)9));
            }
            Directory.Delete(dir, true);
        }

        [Theory]
        [InlineData("a.b.JPG", true, ".jpg", "a.b")]
        [InlineData("x.gif", true, ".gif", "x")]
        [InlineData("x.bmp", false, ".bmp", "x")]
        [InlineData("noext", false, "", "")]
        public void IsImage(string name, bool image, string ext, string part)
        {
            // The out values hold the lower-cased extension and the name before the last dot, so
            // "a.b.JPG" gives ".jpg" and "a.b". A .bmp name is still split although it is not an
            // image, and a name without a dot gives two empty strings.
            Assert.Equal(image, OperImage.IsImage(name, out string e, out string p));
            Assert.Equal((ext, part), (e, p));
            Assert.Equal(image, OperImage.IsImage(name));
        }
    }
}

/*
 * Tests OCR loading, saving and translation drawing without running recognition, on PNGs drawn by
 * TestImages. Each test reads back what was written, by the format GDI+ detects or by exact pixel
 * colours.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Tesseract;
using Xunit;
using Zallelor.Tesseract;
using Zallelor.Translate;
using ImageFormat = System.Drawing.Imaging.ImageFormat;

namespace Zallelor.Tests
{
    public class OCRTests
    {
        static readonly Color Blue = Color.FromArgb(40, 80, 160);

        /// <summary>
        /// Loads path with the given fallback format. It checks that the path is kept, that Image
        /// and Bitmap are the same object and that the width is the 700 pixels of every TestImages
        /// picture, then returns the format detected in ImageBytes.
        /// </summary>
        static System.Guid LoadedFormat(string path, ImageFormat imageFormat)
        {
            using (OCR ocr = new OCR())
            {
                ocr.LoadImage(path, imageFormat);
                Assert.Equal(path, ocr.ImagePath);
                Assert.Same(ocr.Image, ocr.Bitmap);
                Assert.Equal(700, ocr.Bitmap.Width);
                return TestImages.Format(new MemoryStream(ocr.ImageBytes));
            }
        }

        [Fact]
        public void LoadImageReencodesByExtensionElseGivenFormatElseJpeg()
        {
            string png = TestImages.Draw(Color.White, Color.Black, ("Hello", 20, 20));
            string jpg = TestImages.NewPath(".jpg");
            string other = TestImages.NewPath(".img");
            File.Copy(png, jpg);
            File.Copy(png, other);

            // A known extension wins over the given format (.png stays PNG, .jpg becomes JPEG). An
            // unknown ".img" takes the given format, and falls back to JPEG when that format is
            // null.
            Assert.Equal(ImageFormat.Png.Guid, LoadedFormat(png, ImageFormat.Jpeg));
            Assert.Equal(ImageFormat.Jpeg.Guid, LoadedFormat(jpg, ImageFormat.Png));
            Assert.Equal(ImageFormat.Png.Guid, LoadedFormat(other, ImageFormat.Png));
            Assert.Equal(ImageFormat.Jpeg.Guid, LoadedFormat(other, null));
        }

        [Fact]
        public void SaveWritesLoadedImageAsJpegUnlessGivenAndDisposeReleasesIt()
        {
            string png = TestImages.Draw(Blue, Color.White, ("Hello", 20, 20));
            string jpegCopy = TestImages.NewPath(".out");
            string pngCopy = TestImages.NewPath(".out");
            OCR ocr = new OCR();
            ocr.LoadImage(png);

            // With no format the copy is JPEG even though the source is PNG. The PNG copy must
            // keep the blue background at (5, 5) exactly.
            ocr.Save(jpegCopy);
            ocr.Save(pngCopy, ImageFormat.Png);
            ocr.Dispose();

            Assert.Equal(ImageFormat.Jpeg.Guid, TestImages.Format(File.OpenRead(jpegCopy)));
            using (Bitmap saved = new Bitmap(pngCopy))
            {
                Assert.Equal(ImageFormat.Png.Guid, saved.RawFormat.Guid);
                Assert.Equal(Blue.ToArgb(), saved.GetPixel(5, 5).ToArgb());
            }
            // Dispose releases the bitmap, so reading its width afterwards throws
            // ArgumentException.
            Assert.Throws<System.ArgumentException>(() => ocr.Bitmap.Width);
        }

        [Fact]
        public void MakeTranslateImageFillsTranslatedBoxesAndDrawsInTextColour()
        {
            string path = TestImages.Draw(Blue, Color.White, ("Hello", 20, 20), ("World", 20, 100));
            // The boxes are set by hand: Rect(20, 24, 100, 42) covers x 20..120 and y 24..66
            // around "Hello". "World" lies exactly 80 rows lower and has an empty translation.
            OCRInfo hello = new OCRInfo { Rect = new Rect(20, 24, 100, 42), TextLine = "Hello", TranslateText = "Hi" };
            OCRInfo world = new OCRInfo { Rect = new Rect(20, 104, 100, 42), TextLine = "World", TranslateText = "" };
            string savePath = TestImages.NewPath(".png");
            using (OCR ocr = new OCR())
            {
                ocr.LoadImage(path);
                ocr.MakeTranslateImage(new List<OCRInfo> { hello, world }, savePath, ImageFormat.Png);
            }

            using (Bitmap original = new Bitmap(path))
            using (Bitmap saved = new Bitmap(savePath))
            {
                // Becomes true once any pixel in the hello box is white, the text colour the
                // translation must be drawn in.
                bool drawn = false;
                for (int x = 20; x < 120; x++)
                {
                    for (int y = 24; y < 66; y++)
                    {
                        Color pixel = saved.GetPixel(x, y);
                        drawn |= pixel.ToArgb() == Color.White.ToArgb();
                        // The short "Hi" ends before x=80, so from there on the box must be solid
                        // blue, with the original "Hello" covered.
                        if (x >= 80)
                        {
                            Assert.Equal(Blue.ToArgb(), pixel.ToArgb());
                        }
                        // The same box shifted 80 rows down is the world box, whose empty
                        // translation must leave every pixel as in the original.
                        Assert.Equal(original.GetPixel(x, y + 80), saved.GetPixel(x, y + 80));
                    }
                }
                Assert.True(drawn);
            }
        }
    }
}

/*
 * Runs real Tesseract recognition over drawn images. It checks how words are grouped into phrases,
 * where their boxes lie and how confident they are, and that translated phrases replace the
 * originals when the image is redrawn.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Xunit;
using Zallelor.Tesseract;
using Zallelor.Translate;
using ImageFormat = System.Drawing.Imaging.ImageFormat;

namespace Zallelor.Tests
{
    /// <summary>
    /// Reads words with Tesseract, from the tessdata and native libraries the library's build puts
    /// beside the tests.
    /// </summary>
    public class ReadTests
    {
        /// <summary>
        /// Draws the words black on white, loads that file into the given OCR and recognises its
        /// bitmap, so the caller can still draw with the same OCR.
        /// </summary>
        static List<OCRInfo> Read(OCR ocr, params (string text, int x, int y)[] words)
        {
            ocr.LoadImage(TestImages.Draw(Color.White, Color.Black, words));
            return ocr.GetOCRInfos(ocr.Bitmap);
        }

        [Fact]
        public void GetOCRInfosJoinsTheWordsOfEachLineIntoOnePhrase()
        {
            using (OCR ocr = new OCR())
            {
                List<OCRInfo> infos = Read(ocr, ("Hello world today", 20, 20), ("Good morning", 20, 100));

                Assert.Equal(new[] { "Hello world today", "Good morning" }, infos.Select(i => i.OriginalText));
                Assert.Equal(new[] { "Hello world today", "Good morning" }, infos.Select(i => i.TextLine.Trim()));
                // The ranges allow for font rendering and recognition: words drawn at x=20 start
                // near 20, and the longer first line ends further right than the second.
                Assert.All(infos, i => Assert.InRange(i.Confidence, 80, 100));
                Assert.All(infos, i => Assert.InRange(i.Rect.X1, 20, 30));
                Assert.InRange(infos[0].Rect.Y1, 20, 40);
                Assert.InRange(infos[1].Rect.Y1, 100, 120);
                Assert.InRange(infos[0].Rect.X2, 280, 320);
                Assert.InRange(infos[1].Rect.X2, 230, 270);
                // GetOCRInfos leaves the bitmap disposed, yet MakeTranslateImage still works
                // afterwards, as the next test shows.
                Assert.Throws<System.ArgumentException>(() => ocr.Bitmap.Width);
            }
        }

        [Fact]
        public void ReadPhrasesAreReplacedByTheirTranslations()
        {
            string savePath = TestImages.NewPath(".png");
            List<OCRInfo> infos;
            using (OCR ocr = new OCR())
            {
                infos = Read(ocr, ("Hello world today", 20, 20), ("Good morning", 20, 100));
                infos[0].TranslateText = "Hi";
                infos[1].TranslateText = "Bye";
                ocr.MakeTranslateImage(infos, savePath, ImageFormat.Png);
            }

            using (Bitmap saved = new Bitmap(savePath))
            {
                foreach (OCRInfo info in infos)
                {
                    // Each short translation leaves dark pixels within 60 columns of the box's
                    // left edge, and none from 120 columns in to the old right edge, so the
                    // original words were covered.
                    Assert.True(TestImages.HasDark(saved, info.Rect.X1, info.Rect.X1 + 60, info.Rect.Y1, info.Rect.Y2));
                    Assert.False(TestImages.HasDark(saved, info.Rect.X1 + 120, info.Rect.X2, info.Rect.Y1, info.Rect.Y2));
                }
            }
        }

        [Fact]
        public void FarApartWordsStaySeparateAndALonePipeIsSkipped()
        {
            using (OCR ocr = new OCR())
            {
                List<OCRInfo> infos = Read(ocr, ("Name", 20, 20), ("Value", 220, 20), ("Yes | No", 20, 100));

                // "Name" and "Value", 200 pixels apart on one line, stay two phrases that share
                // one TextLine, while the lone "|" is dropped, splitting "Yes" from "No".
                Assert.Equal(new[] { "Name", "Value", "Yes", "No" }, infos.Select(i => i.OriginalText));
                Assert.Equal(infos[0].TextLine, infos[1].TextLine);
            }
        }
    }
}

/*
 * Helpers shared by the tests. They make unique temp paths, draw words into a PNG, report the
 * encoded format of a stream and scan a region for dark pixels.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Zallelor.Tests
{
    /// <summary>
    /// Draws test images (words in Arial 28 on a 700 x 200 background, saved as PNG) and reads them.
    /// </summary>
    static class TestImages
    {
        public static string NewPath(string extension)
        {
            // A fresh GUID per call keeps paths from clashing between tests; nothing here deletes
            // the files.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
        }

        /// <summary>
        /// Each word's x and y are the top-left point given to DrawString, in pixels of the 700 x
        /// 200 bitmap, and words running past the edge are cut off.
        /// </summary>
        public static string Draw(Color background, Color textColor, params (string text, int x, int y)[] words)
        {
            string path = NewPath(".png");
            using (Bitmap bitmap = new Bitmap(700, 200))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (Font font = new Font("Arial", 28))
            using (Brush brush = new SolidBrush(textColor))
            {
                graphics.Clear(background);
                foreach (var word in words)
                {
                    graphics.DrawString(word.text, font, brush, word.x, word.y);
                }
                bitmap.Save(path, ImageFormat.Png);
            }
            return path;
        }

        public static Guid Format(Stream stream)
        {
            // The stream is disposed with the image, so callers can pass File.OpenRead or a new
            // MemoryStream without closing it.
            using (stream)
            using (Image image = Image.FromStream(stream))
            {
                return image.RawFormat.Guid;
            }
        }

        /// <summary>
        /// x2 and y2 are exclusive, so an empty range returns false. A pixel counts as dark when
        /// its red channel is below 128, and the range must lie inside the bitmap or GetPixel
        /// throws.
        /// </summary>
        public static bool HasDark(Bitmap bitmap, int x1, int x2, int y1, int y2)
        {
            for (int x = x1; x < x2; x++)
            {
                for (int y = y1; y < y2; y++)
                {
                    if (bitmap.GetPixel(x, y).R < 128)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}

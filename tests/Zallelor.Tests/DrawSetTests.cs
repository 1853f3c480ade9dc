/*
 * Checks that DrawSet draws its text at its stored position and then disposes the font and brush
 * it was handed, so neither can be used again. It also checks that ToString reports the text and
 * position.
 */
using System;
using System.Drawing;
using Xunit;
using Zallelor.Tesseract;

namespace Zallelor.Tests
{
    public class DrawSetTests
    {
        [Fact]
        public void DrawStringAndDisposeDrawsOnceThenReleasesFontAndBrush()
        {
            using (Bitmap bitmap = new Bitmap(100, 50))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                Font font = new Font("Arial", 20, FontStyle.Bold);
                Brush brush = new SolidBrush(Color.Black);
                DrawSet drawSet = new DrawSet("Hi", font, brush, 50, 5);

                drawSet.DrawStringAndDispose(graphics);

                // The text starts at x=50, so the left half of the 100-pixel bitmap must stay
                // white while the right half gets dark pixels.
                Assert.False(TestImages.HasDark(bitmap, 0, 50, 0, 50));
                Assert.True(TestImages.HasDark(bitmap, 50, 100, 0, 50));
                // GDI+ throws ArgumentException when a disposed font or brush is used, which is
                // how these two lines prove both were released.
                Assert.Throws<ArgumentException>(() => graphics.DrawString("Hi", font, Brushes.Black, 0, 0));
                Assert.Throws<ArgumentException>(() => graphics.FillRectangle(brush, 0, 0, 1, 1));
                // ToString gives Text, X and Y, each ending with Environment.NewLine.
                Assert.Equal($"Text:Hi{Environment.NewLine}X:50{Environment.NewLine}Y:5{Environment.NewLine}", drawSet.ToString());
            }
        }
    }
}

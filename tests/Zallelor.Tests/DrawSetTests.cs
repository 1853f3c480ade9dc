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

                bool left = false, right = false;
                for (int x = 0; x < 100; x++)
                {
                    for (int y = 0; y < 50; y++)
                    {
                        bool dark = bitmap.GetPixel(x, y).R < 128;
                        left |= dark && x < 50;
                        right |= dark && x >= 50;
                    }
                }
                Assert.False(left);
                Assert.True(right);
                Assert.Throws<ArgumentException>(() => graphics.DrawString("Hi", font, Brushes.Black, 0, 0));
                Assert.Throws<ArgumentException>(() => graphics.FillRectangle(brush, 0, 0, 1, 1));
                Assert.Equal($"Text:Hi{Environment.NewLine}X:50{Environment.NewLine}Y:5{Environment.NewLine}", drawSet.ToString());
            }
        }
    }
}

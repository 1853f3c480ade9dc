/*
 * Holds one piece of text with its font, brush and top-left position, and draws it once onto a
 * Graphics, after which the Font and Brush it holds are disposed.
 */
using System.Drawing;
using System.Text;

namespace Zallelor.Tesseract
{
    public class DrawSet
    {
        public string Text { get; set; }
        public Font Font { get; set; }
        public Brush FontColor { get; set; }

        public float X { get; set; }

        public float Y { get; set; }

        public DrawSet()
        {

        }

        public DrawSet(string text, Font font, Brush fontColor,float x,float y)
        {
            this.Text = text;
            this.Font = font;
            this.FontColor = fontColor;
            this.X = x;
            this.Y = y;
        }



        /// <summary>
        /// Draws with (X, Y) as the top-left corner, then disposes Font and FontColor, so a DrawSet
        /// can be drawn only once and must own both objects.
        /// </summary>
        public void DrawStringAndDispose(Graphics graphics)
        {
            graphics.DrawString(Text, Font, FontColor, X, Y);
            Font.Dispose();
            FontColor.Dispose();
        }

        public override string ToString()
        {
            StringBuilder value = new StringBuilder();
            value.AppendLine("Text:" + Text);
            value.AppendLine($"X:{X}");
            value.AppendLine($"Y:{Y}");
            return value.ToString();
        }
    }
}

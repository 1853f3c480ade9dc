using Tesseract;
using System.Drawing;

namespace Zallelor.Tesseract
{
    /// <summary>
    /// One recognised word, or several words merged with operator +, plus its bounding box and the
    /// text of the line it came from.
    /// </summary>
    public class OCRInfo
    {
        private Rectangle rectangle;

        /// <summary>
        /// 信賴度
        /// </summary>
        public float Confidence { get; set; }

        /// <summary>
        /// 原始文字
        /// </summary>
        public string OriginalText { get; set; }
        /// <summary>
        /// 翻譯文字
        /// </summary>
        public string TranslateText { get; set; }

        /// <summary>
        /// 一行
        /// </summary>
        public string TextLine { get; set; }

        public Rect Rect { get; set; }


        public Rectangle Rectangle
        {
            get
            {
                // The box is built on first read and cached, but a box that is truly empty keeps
                // being rebuilt, and a later change to Rect does not refresh a cached value.
                if (rectangle == Rectangle.Empty)
                {
                    rectangle = GetRectangle();
                }

                return rectangle;
            }
        }

        /// <summary>
        /// 文字字型 
        /// </summary>
        public FontAttributes FontAttributes { get; set; }

        public Rectangle GetRectangle()
        {
            return new Rectangle
            {
                X = Rect.X1,
                Y = Rect.Y1,
                Height = Rect.Height,
                Width = Rect.Width
            };
        }

        /// <summary>
        /// Merging assumes info2 lies to the right of info1: the width runs from info1's left edge
        /// to info2's right edge. For example, boxes at X 10..40 and 50..80 give a gap of 10 and a
        /// width of 30 + 30 + 10 = 70. The result runs from the top-most Y to the bottom-most
        /// edge, averages the confidences, and drops FontAttributes and TranslateText.
        /// </summary>
        public static OCRInfo operator+(OCRInfo info1, OCRInfo info2){
            OCRInfo info = new OCRInfo();
            info.Confidence = (info1.Confidence + info2.Confidence) / 2;
            info.OriginalText = info1.OriginalText + " " + info2.OriginalText;
            int Y1 = info1.Rect.Y1 < info2.Rect.Y1 ? info1.Rect.Y1 : info2.Rect.Y1;
            int Space = info2.Rect.X1 - info1.Rect.X2;
            int Width = info1.Rect.Width + info2.Rect.Width + Space;
            int Height = (info1.Rect.Y2 >= info2.Rect.Y2 ? info1.Rect.Y2 : info2.Rect.Y2) - Y1;
            info.Rect = new Rect(info1.Rect.X1, Y1, Width, Height);
            info.TextLine = info1.TextLine;
            return info;
        }

    }
}

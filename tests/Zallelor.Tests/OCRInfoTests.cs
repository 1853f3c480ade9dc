/*
 * Checks how adding two OCRInfo values merges them into one phrase.
 */
using System.Drawing;
using Tesseract;
using Xunit;
using Zallelor.Tesseract;

namespace Zallelor.Tests
{
    public class OCRInfoTests
    {
        [Fact]
        public void PlusSpansBothBoxesFromTopMostToBottomMostEdgeAndAveragesConfidence()
        {
            OCRInfo left = new OCRInfo { OriginalText = "Good", TextLine = "Good morning", Confidence = 90, Rect = new Rect(10, 5, 30, 20), TranslateText = "x" };
            OCRInfo right = new OCRInfo { OriginalText = "morning", TextLine = "other", Confidence = 80, Rect = new Rect(50, 2, 30, 18) };

            OCRInfo merged = left + right;

            Assert.Equal("Good morning", merged.OriginalText);
            Assert.Equal("Good morning", merged.TextLine);
            // The confidence is averaged: (90 + 80) / 2 = 85. TextLine comes from the left operand
            // only, and the translation is dropped.
            Assert.Equal(85, merged.Confidence);
            Assert.Null(merged.TranslateText);
            // Left spans x 10..40 and y 5..25; right spans x 50..80 and y 2..20. The union runs
            // from (10, 2) to (80, 25), giving width 70 and height 23.
            Assert.Equal(new Rectangle(10, 2, 70, 23), merged.Rectangle);
        }
    }
}

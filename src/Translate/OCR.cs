/*
 * Loads an image, finds its words with Tesseract, groups them into boxes and paints translated
 * text back over them. LoadImage must run first: it fills Image, Bitmap and ImageBytes, and
 * ImageBytes is decoded again by the font search and by MakeTranslateImage, which each work on
 * their own copy. GetOCRInfos turns a bitmap into OCRInfo entries, joining nearby words on one
 * text line. The caller then sets TranslateText on the entries, and MakeTranslateImage erases each
 * translated box with its main surrounding color, draws the translation in a contrasting color
 * aligned against neighbouring lines, and saves the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using Tesseract;
using Zallelor.Tesseract;
using ImageFormat = System.Drawing.Imaging.ImageFormat;

namespace Zallelor.Translate
{


    public class OCR : IDisposable
    {
        /// <summary>
        /// 圖片路徑
        /// </summary>
        public string ImagePath { get; private set; }

        /// <summary>
        /// 圖片資料
        /// </summary>
        public byte[] ImageBytes { get; private set; }

        /// <summary>
        /// 圖片
        /// </summary>
        public Image Image { get; private set; }

        /// <summary>
        /// 圖片格式
        /// </summary>
        public Bitmap Bitmap { get; private set; }

        /// <summary>
        /// Family name used for every font built in this class, both for measuring boxes and for
        /// drawing translations.
        /// </summary>
        public string DefaultFont { get; set; } = "Arial";

        public OCR() { }

        /// <summary>
        /// 載入圖片
        /// </summary>
        /// <param name="imagePath"></param>
        /// <param name="imageFormat"></param>
        public void LoadImage(string imagePath, ImageFormat imageFormat = null)
        {
            // The switch on the extension is an exact, case-sensitive match, so ".png", ".jpg" and
            // ".jpeg" override any format passed in, while ".PNG" or other extensions keep the
            // argument, falling back to JPEG when it is null.
            string imageType = Path.GetExtension(imagePath);
            switch (imageType)
            {
                case ".png":
                    imageFormat = ImageFormat.Png;
                    break;
                case ".jpg":
                case ".jpeg":
                    imageFormat = ImageFormat.Jpeg;
                    break;
            }
            if (imageFormat == null)
            {
                imageFormat = ImageFormat.Jpeg;
            }
            this.ImagePath = imagePath;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // Image and Bitmap end up as the same object, and ImageBytes holds the image
                // re-encoded in the chosen format, not the raw file bytes.
                this.Image = Image.FromFile(imagePath);
                this.Image.Save(memoryStream, imageFormat);
                this.Bitmap = (Bitmap)Image;
                this.ImageBytes = memoryStream.ToArray();
            }
        }

        /// <summary>
        /// 取得圖片文字資料 
        /// </summary>
        /// <returns></returns>
        public List<OCRInfo> GetOCRInfos(Bitmap bitmap)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The bitmap is re-encoded as JPEG because Pix.LoadFromMemory takes encoded image
                // bytes rather than a Bitmap.
                bitmap.Save(memoryStream, ImageFormat.Jpeg);
                byte[] bytes = memoryStream.ToArray();

                List<OCRInfo> ocrInfos = new List<OCRInfo>();

                // The tessdata folder is resolved against the current working directory, with
                // English data and the LSTM engine only; a new engine is built on every call.
                using (var engine = new TesseractEngine(@"./tessdata", "eng", EngineMode.LstmOnly))
                {
                    using (var pix = Pix.LoadFromMemory(bytes))
                    {
                        using (var page = engine.Process(pix))
                        {
                            var level = PageIteratorLevel.Word;
                            var iter = page.GetIterator();
                            // before points at the entry most recently added or merged, and
                            // lastTextLine holds the line text of the previous word that was not
                            // skipped, which decides whether the next word may join it.
                            OCRInfo before = null;
                            string lastTextLine = null;
                            do
                            {
                                var confidence = iter.GetConfidence(level); //信賴度
                                var text = iter.GetText(level);//該文字
                                var textLine = iter.GetText(PageIteratorLevel.TextLine);
                                var fontAttributes = iter.GetWordFontAttributes();
                                if (!string.IsNullOrWhiteSpace(text))
                                {
                                    text = text.Trim();
                                }
                                else
                                {
                                    // Inside a do-while, continue jumps to the Next(level)
                                    // condition, so the iterator still advances, but lastTextLine
                                    // is not updated for skipped words.
                                    continue;
                                }
                                if (text == "|")
                                {
                                    continue;
                                }
                                Console.WriteLine(string.Format("{0} : {1}", text, confidence));
                                if (!iter.TryGetBoundingBox(level, out var rect))
                                {
                                    // A word without a bounding box stops the whole scan with an
                                    // exception, since every entry needs a Rect.
                                    throw new Exception();
                                }
                                OCRInfo current = new OCRInfo
                                {
                                    Confidence = confidence,
                                    OriginalText = text,
                                    TextLine = textLine,
                                    Rect = rect,
                                    FontAttributes = fontAttributes
                                };
                                if (before == null)
                                {
                                    before = current;
                                    ocrInfos.Add(current);
                                }
                                else
                                {
                                    // last is the most recent entry and may already hold several
                                    // merged words; use_last replaces it with last + current,
                                    // whose box starts at last's left edge and reaches current's
                                    // right edge.
                                    OCRInfo last = ocrInfos.Last();
                                    Action use_last = () =>
                                    {
                                        last += current;
                                        ocrInfos[ocrInfos.Count - 1] = last;
                                        before = ocrInfos[ocrInfos.Count - 1];
                                    };
                                    Action use_current = () =>
                                    {
                                        before = current;
                                        ocrInfos.Add(current);
                                    };
                                    //如果同一行
                                    if (lastTextLine == textLine)
                                    {

                                        // For words on the same Tesseract line, a font is fitted
                                        // to each box and the box with the larger font sets the
                                        // tolerance, which is the measured size of "@" in a font
                                        // fitted to that box.
                                        Font lastFont = GetFont(last.Rectangle, last.OriginalText);
                                        Font currentFont = GetFont(current.Rectangle, current.OriginalText);
                                        Rectangle largerFontRectangle = lastFont.Size > currentFont.Size ? last.Rectangle : current.Rectangle;
                                        SizeF sizeF = GetSizeF(largerFontRectangle, "@");
                                        float min_X = -sizeF.Width - 1;
                                        float max_X = sizeF.Width + 1;
                                        // Negative values mean a gap and positive values an
                                        // overlap; with last.X2 = 40 and current.X1 = 50 the value
                                        // is 40 - 49 = -9, and if "@" measures 12 wide the range
                                        // is -13..13, so the words merge.
                                        int overlap = last.Rect.X2 - (current.Rect.X1 - 1);
                                        if (min_X <= overlap && overlap <= max_X)
                                        {
                                            use_last();
                                        }
                                        else
                                        {
                                            // When the horizontal test fails, a gap or overlap
                                            // within half the "@" height (rounded up) still
                                            // merges, but only if the current word's confidence is
                                            // at least 90.
                                            double y = Math.Ceiling(sizeF.Height / 2);
                                            overlap = Math.Abs(overlap);
                                            if (y >= overlap)
                                            {
                                                if (confidence >= 90)
                                                {
                                                    use_last();
                                                }
                                                else
                                                {
                                                    use_current();
                                                }
                                            }
                                            else
                                            {
                                                use_current();
                                            }
                                        }

                                    }
                                    else
                                    {
                                        // A new Tesseract line always starts a new entry, even if
                                        // the boxes touch.
                                        use_current();
                                    }
                                }
                                lastTextLine = textLine;
                            } while (iter.Next(level));
                            iter.Dispose();
                        }
                    }
                }
                // The bitmap passed in is disposed here, so the caller must not use it after this
                // call.
                bitmap.Dispose();
                memoryStream.Dispose();
                return ocrInfos;
            }
        }


        /// <summary>
        /// Finds the smallest font, starting at half the box height and rising by 0.1, whose
        /// measured text height reaches the box height. Each font is disposed once measured.
        /// </summary>
        private (Font, SizeF) GetFontAndSizeF(Rectangle rectangle, string text)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // ImageBytes comes from LoadImage, so this method and the two wrappers below need
                // LoadImage to have run first.
                memoryStream.Write(this.ImageBytes, 0, this.ImageBytes.Length);
                memoryStream.Position = 0;
                using (Image image = Image.FromStream(memoryStream))
                {
                    using (Graphics graphics = Graphics.FromImage(image))
                    {
                        // A box 20 pixels tall starts the search at size 10 and climbs by 0.1
                        // until the measured height of the text reaches 20.
                        float size = rectangle.Height / 2F;
                        size = (float)Math.Ceiling(size); //因為文字大小會有很多小數點 
                        Font font = null;
                        float addSize = 0;
                        SizeF sizeF = SizeF.Empty;
                        while (true)
                        {
                            font = new Font(DefaultFont, size + addSize);
                            sizeF = graphics.MeasureString(text, font);
                            if (rectangle.Height <= sizeF.Height)
                            {
                                break;
                            }
                            font.Dispose();
                            addSize += 0.1F;
                        }
                        font.Dispose();
                        graphics.Dispose();
                        image.Dispose();
                        memoryStream.Dispose();
                        return (font, sizeF);
                    }
                }
            }
        }
        /// <summary>
        /// 依照矩形大小取得字體大小
        /// </summary>
        /// <param name="rectangle"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        private Font GetFont(Rectangle rectangle, string text)
        {
            (Font font, SizeF sizeF) = GetFontAndSizeF(rectangle, text);
            return font;
        }
        /// <summary>
        /// 依照矩形大小取得字體大小
        /// </summary> 
        /// <param name="rectangle"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        private SizeF GetSizeF(Rectangle rectangle, string text)
        {
            (Font font, SizeF sizeF) = GetFontAndSizeF(rectangle, text);
            return sizeF;
        }

        /// <summary>
        /// 製成翻譯圖片
        /// </summary>
        /// <param name="words">文字</param>
        /// <param name="savePath">另存路徑</param>
        /// <param name="imageFormat">圖片格式</param>
        /// 
        public void MakeTranslateImage(List<OCRInfo> words, string savePath, ImageFormat imageFormat = null)
        {
            // Decodes a fresh copy of the loaded image, so the boxes and text are painted on that
            // copy and Image and Bitmap stay unchanged.
            using (MemoryStream memoryStream = new MemoryStream(this.ImageBytes))
            {
                Image image = System.Drawing.Image.FromStream(memoryStream);
                Bitmap bitmap = (Bitmap)image;
                Graphics graphics = Graphics.FromImage(image);

                //文字選色
                Dictionary<int, Color> colorValueDictionary = new Dictionary<int, Color>();
                for (int i = 0; i < words.Count; i++)
                {
                    OCRInfo info = words[i];
                    string translateText = info.TranslateText;
                    if (string.IsNullOrWhiteSpace(translateText))
                    {
                        continue;
                    }

                    // Colors are counted over the box grown by 3 pixels on each side, and
                    // coordinates past the image edge are clamped, so the border pixels are
                    // counted again for boxes that touch the edge.
                    Dictionary<Color, int> colorCount = new Dictionary<Color, int>();
                    int searchPixelLength = 3;
                    for (int x = info.Rect.X1 - searchPixelLength; x <= info.Rect.X2 + searchPixelLength; x++)
                    {
                        for (int y = info.Rect.Y1 - searchPixelLength; y <= info.Rect.Y2 + searchPixelLength; y++)
                        {
                            //避免超出範圍 
                            int useX = x;
                            if (useX < 0)
                            {
                                useX = 0;
                            }
                            if (useX >= image.Width)
                            {
                                useX = image.Width - 1;
                            }
                            int useY = y;
                            if (useY < 0)
                            {
                                useY = 0;
                            }
                            if (useY >= image.Height)
                            {
                                useY = image.Height - 1;
                            }
                            var pixelColor = bitmap.GetPixel(useX, useY);

                            Func<byte, int> colorReduction = (value) =>
                            {
                                // Each channel is rounded to the nearest 10 so that close shades
                                // share a key: 247 and 253 both give 250, and 255 gives 25.5,
                                // which rounds to even as 26, so 260 is capped at 255.
                                double roundValue = Math.Round(value / 10.0, 0) * 10;
                                if (roundValue > 255)
                                {
                                    roundValue = 255;
                                }
                                return (int)roundValue;
                            };

                            int R_Value = colorReduction(pixelColor.R);
                            int G_Value = colorReduction(pixelColor.G);
                            int B_Value = colorReduction(pixelColor.B);

                            Color key = Color.FromArgb(pixelColor.A, R_Value, G_Value, B_Value);
                            if (colorCount.ContainsKey(key))
                            {
                                colorCount[key]++;
                            }
                            else
                            {
                                colorCount.Add(key, 1);
                            }
                        }
                    }
                    var orderBy = colorCount.OrderByDescending(_x => _x.Value);
                    List<KeyValuePair<Color, int>> colorCountList = orderBy.ToList();
                    // The most frequent reduced color is taken as the background and used to paint
                    // over the original text.
                    Color useBrushColor = colorCountList[0].Key;
                    Brush brush = new SolidBrush(useBrushColor);

                    int brushColorValue = useBrushColor.ToArgb();
                    int maxDistance = 0;
                    KeyValuePair<Color, int> useKeyValue = new KeyValuePair<Color, int>();

                    // The text color is the counted color whose packed ARGB integer lies farthest
                    // from the background's; if only one color was found, no entry beats 0 and the
                    // default Color value is used.
                    foreach (KeyValuePair<Color, int> currentKeyValue in orderBy)
                    {
                        Color color = currentKeyValue.Key;
                        int colorValue = color.ToArgb();
                        int distance = brushColorValue - colorValue;
                        if (distance < 0)
                        {
                            distance = distance * -1;
                        }


                        if (maxDistance < distance)
                        {
                            maxDistance = distance;
                            useKeyValue = currentKeyValue;
                        }
                    }
                    Color fontColor = useKeyValue.Key;
                    // Colors are keyed by word index so the drawing loop below can find them;
                    // entries without a translation get no key and are skipped there as well.
                    colorValueDictionary.Add(i, fontColor);

                    // Every box is filled before any text is drawn, so a fill for a later word
                    // cannot cover translated text that was already placed.
                    graphics.FillRectangle(brush, info.Rectangle);
                    brush.Dispose();

                }
                //填入文字
                List<DrawSet> drawSets = new List<DrawSet>();
                OCRInfo beforeWord = null;
                OCRInfo nextWord = null;
                for (int i = 0; i < words.Count; i++)
                {


                    OCRInfo before = null;
                    // beforeWord becomes the last earlier entry on a different line, used for left
                    // and right alignment; on the first line it keeps its earlier value.
                    for (int before_i = i - 1; before_i >= 0; before_i--)
                    {
                        if (words[before_i].TextLine != words[i].TextLine)
                        {
                            beforeWord = words[before_i];
                            break;
                        }
                    }

                    nextWord = null;
                    // nextWord is the first later entry on a different line, found before the skip
                    // for untranslated entries so it may point at an entry that is never drawn.
                    for (int next_i = i + 1; next_i < words.Count; next_i++)
                    {
                        if (words[next_i].TextLine != words[i].TextLine)
                        {
                            nextWord = words[next_i];
                            break;
                        }
                    }



                    DrawSet drawSet = new DrawSet();
                    OCRInfo current = words[i];
                    int pre_i = i - 1;
                    if (pre_i >= 0)
                    {
                        // before is set only when the directly preceding entry shares the line,
                        // and it feeds the eqText test below.
                        if (words[pre_i].TextLine == current.TextLine)
                        {
                            before = words[pre_i];
                        }
                        else
                        {
                            before = null;
                        }
                    }
                    string translateText = current.TranslateText;
                    if (string.IsNullOrWhiteSpace(translateText))
                    {
                        continue;
                    }

                    int halfHeight = current.Rectangle.Height / 2;
                    var fontColor = colorValueDictionary[i];
                    Brush fontColorBrush = new SolidBrush(fontColor);

                    var rectangle = current.Rectangle;
                    Font font = null;
                    SizeF sizeF = SizeF.Empty;
                    int addFont = 0;
                    // Font size steps up by 1 from half the box height until the measured
                    // translation is at least the box height minus 1. Each font that is too small
                    // is disposed; DrawSet disposes the final one.
                    while (true)
                    {
                        font = new Font(DefaultFont, halfHeight + addFont, FontStyle.Bold);
                        sizeF = graphics.MeasureString(translateText, font);
                        if (rectangle.Height <= sizeF.Height + 1)
                        {
                            break;
                        }
                        font.Dispose();
                        addFont++;
                    }

                    // Both texts are measured in the final font, so originalTextSize is the width
                    // the original words would take at the translation's size, not the box width.
                    var originalTextSize = graphics.MeasureString(current.OriginalText, font);
                    var translateTextSize = graphics.MeasureString(current.TranslateText, font);
                    drawSet.Font = font;
                    drawSet.FontColor = fontColorBrush;
                    drawSet.Text = translateText;
                    drawSet.Y = current.Rect.Y1;

                    // The same value 6 serves as a pixel tolerance for edge matches and as a
                    // percentage-point tolerance for the centring test.
                    int allowDiffX = 6;
                    bool eqBeforeX1 = beforeWord?.Rect.X1 == current?.Rect.X1 || (beforeWord != null && Math.Abs(beforeWord.Rect.X1 - current.Rect.X1) <= allowDiffX);
                    bool eqNextX1 = nextWord?.Rect.X1 == current?.Rect.X1 || (nextWord != null && Math.Abs(nextWord.Rect.X1 - current.Rect.X1) <= allowDiffX);
                    bool eqBeforeX2 = beforeWord?.Rect.X2 == current?.Rect.X2 || (beforeWord != null && Math.Abs(beforeWord.Rect.X2 - current.Rect.X2) <= allowDiffX);
                    bool eqNextX2 = nextWord?.Rect.X2 == current?.Rect.X2 || (nextWord != null && Math.Abs(nextWord.Rect.X2 - current.Rect.X2) <= allowDiffX);
                    bool eqText = before?.TextLine == current?.TextLine;
                    int rightMargin = image.Width - current.Rect.X2;
                    double findLeftPercentage = ((double)current.Rect.X1 / image.Width) * 100;
                    double findRightPercentage = ((double)rightMargin / image.Width) * 100;
                    // Image width 1000 with X1 = 300 and X2 = 680 gives margins of 30% and 32%;
                    // the difference of 2 is within 6, so the entry counts as centred.
                    bool isCentered = Math.Abs(findLeftPercentage - findRightPercentage) <= allowDiffX;

                    // The first matching rule wins: shared left edge with the earlier line, then
                    // with the next line, then shared right edges (right-aligned text), then
                    // same-line follow-on, then page centring, and finally centring over the
                    // original text's width.
                    if (eqBeforeX1)
                    {
                        drawSet.X = beforeWord.Rect.X1;
                    }
                    else if (eqNextX1)
                    {
                        drawSet.X = current.Rect.X1;
                    }
                    else if (eqBeforeX2)
                    {
                        drawSet.X = beforeWord.Rect.X2 - translateTextSize.Width;
                    }
                    else if (eqNextX2)
                    {
                        drawSet.X = current.Rect.X2 - translateTextSize.Width;
                    }
                    else if (eqText)
                    {
                        drawSet.X = current.Rect.X1;
                    }
                    else if (isCentered)
                    {
                        drawSet.X = (image.Width - translateTextSize.Width) / 2;
                    }
                    else
                    {
                        drawSet.X = current.Rect.X1 + (originalTextSize.Width - translateTextSize.Width) / 2;
                    }
                    drawSets.Add(drawSet);
                    // When no earlier line exists yet, the first drawn entry becomes the reference
                    // that later entries are aligned against.
                    if (beforeWord == null)
                    {
                        beforeWord = current;
                    }
                }

                // Drawing happens only after all boxes have been filled and placed; each DrawSet
                // disposes its own font and brush once drawn.
                foreach (DrawSet drawSet in drawSets)
                {
                    drawSet.DrawStringAndDispose(graphics);
                }

                // A null format falls back to JPEG whatever the extension of savePath.
                if (imageFormat == null)
                {
                    imageFormat = ImageFormat.Jpeg;
                }
                image.Save(savePath, imageFormat);
                graphics.Dispose();
                bitmap.Dispose();
                image.Dispose();
                memoryStream.Dispose();
            }
        }
        /// <summary>
        /// 儲存Image
        /// </summary>
        /// <param name="savePath"></param>
        /// <param name="imageFormat"></param>
        public void Save(string savePath, ImageFormat imageFormat = null)
        {
            if (imageFormat == null)
            {
                imageFormat = ImageFormat.Jpeg;
            }
            // Writes the loaded image as it was read by LoadImage, not the output of
            // MakeTranslateImage, which saves to its own path.
            this.Bitmap.Save(savePath, imageFormat);
        }
        public void Dispose()
        {
            // Clears the path and bytes, so font search and MakeTranslateImage cannot run after
            // disposal until LoadImage is called again.
            this.ImagePath = null;
            this.ImageBytes = null;
            if (this.Image != null)
            {
                this.Image.Dispose();
            }
            if (this.Bitmap != null)
            {
                this.Bitmap.Dispose();
            }
        }
    }
}

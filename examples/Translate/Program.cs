/*
 * Loads the image named by the first argument, reads its phrases with OCR and prints each phrase
 * with its rectangle. Each phrase is looked up in the original=translation pairs given after the
 * two paths, and the redrawn image is written to the second path. A phrase with no pair gets a
 * null translation.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using Zallelor.Tesseract;
using Zallelor.Translate;

namespace Zallelor.Examples
{
    /// <summary>
    /// The caller's part: reads the phrases of an image, gives each phrase named on the command
    /// line its translation, and draws the translated image.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: mono Translate.exe input-image output-image [original=translation ...]");
                return 1;
            }
            // Each pair is split at its first '=' only, so "a=b=c" maps "a" to "b=c". An argument
            // with no '=' yields one element, and pair[1] throws. A repeated original makes
            // ToDictionary throw.
            Dictionary<string, string> translations = args.Skip(2)
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .ToDictionary(pair => pair[0], pair => pair[1]);
            using (OCR ocr = new OCR())
            {
                ocr.LoadImage(args[0]);
                List<OCRInfo> infos = ocr.GetOCRInfos(ocr.Bitmap);
                foreach (OCRInfo info in infos)
                {
                    Console.WriteLine($"{info.OriginalText} {info.Rectangle}");
                    // The lookup uses the default ordinal, case-sensitive comparer, and it leaves
                    // translateText null when the phrase was not named.
                    translations.TryGetValue(info.OriginalText, out string translateText);
                    info.TranslateText = translateText;
                }
                // Only a lowercase ".png" suffix selects PNG; any other name passes null and
                // leaves the format to MakeTranslateImage.
                ocr.MakeTranslateImage(infos, args[1], args[1].EndsWith(".png") ? ImageFormat.Png : null);
            }
            return 0;
        }
    }
}

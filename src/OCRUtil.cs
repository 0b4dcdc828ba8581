/*
 * Recognizes text in an image file with the Windows OCR engine, in one of the user's preferred
 * Windows languages. GetLanguages rebuilds the shared language list from those preferences,
 * keeping only languages the engine supports, and the recognition methods take an index into that
 * list, so it must be called first. RecognizeExtAsync returns each recognized line with its text
 * and a box derived from its words, and RecognizeAsync joins those texts into one string.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Globalization;
using Windows.Graphics.Imaging;
using Windows.Media.Ocr;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System;
using Windows.System.UserProfile;
using System.Text;

namespace FendeNo
{
    public static class OCRUtil
    {
        private const string TAG = "OCRUtil";
        
        /// <summary>
        /// Set by GetLanguages and null until then; RecognizeExtAsync reads Count from it, so
        /// calling that earlier throws.
        /// </summary>
        private static List<OCRLanguageItem> mLanguageList;

        /// <summary>
        /// Each call replaces the list, so indexes refer to the list returned by the latest call;
        /// unsupported languages are logged and left out.
        /// </summary>
        public static List<OCRLanguageItem> GetLanguages()
        {
            // Get supported language in windows setting
            mLanguageList = new List<OCRLanguageItem>();

            foreach (string language in GlobalizationPreferences.Languages)
            {
                if (OcrEngine.IsLanguageSupported(new Language(language)))
                {
                    AddLanguage(language, mLanguageList);
                }
                else
                {
                    Logger.Error(TAG, "GetLanguages Not supported : " + language);
                }
            }
            return mLanguageList;
        }

        private static void AddLanguage(string language, List<OCRLanguageItem> list)
        {
            // The second CultureInfo argument applies the user's overrides of that culture's
            // settings.
            OCRLanguageItem item = new OCRLanguageItem
            {
                Culture = new CultureInfo(language, true)
            };

            item.DisplayName = GetDisplayName(item.Culture);
            list.Add(item);
        }

        /// <summary>
        /// Shortens a culture's display name for the list. Under a Hebrew or Arabic UI culture the
        /// part from the first '(' through the last ')' is cut, so "English (United States)" keeps
        /// only the text before the parenthesis. Otherwise the part from the first comma (ASCII or
        /// full-width) up to the last ')' is cut and the ')' kept: "Chinese (Simplified, China)"
        /// becomes "Chinese (Simplified)". Names with no match are unchanged.
        /// </summary>
        private static string GetDisplayName(CultureInfo cinfo)
        {
            var displayName = cinfo.DisplayName;
            if(CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "he" || CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "ar")
            {
                var startIndex = displayName.IndexOf('(');
                var endIndex = displayName.LastIndexOf(')');
                // startIndex must be above 0, so a name that begins with the bracket is left
                // whole.
                if(startIndex>0 && endIndex > startIndex)
                {
                    displayName = displayName.Remove(startIndex, endIndex - startIndex + 1);
                }

            }
            else
            {
                var startIndex = displayName.IndexOf(',');
                if(startIndex<0)
                {
                    startIndex = displayName.IndexOf('，');
                }

                var endIndex = displayName.LastIndexOf(')');
                if (startIndex > 0 && endIndex > startIndex)
                {
                    displayName = displayName.Remove(startIndex, endIndex - startIndex);
                }

            }
            return displayName;
        }

        /// <summary>
        /// Opens the Windows region and language settings page, where the user can add a language;
        /// the list here only changes on the next GetLanguages call.
        /// </summary>
        public static async void AddLanguage()
        {
            await Windows.System.Launcher.LaunchUriAsync(new Uri("ms-settings:regionlanguage"));
        }

        public static void RecognizeInit()
        {
        }

        /// <summary>
        /// Each line's text is followed by a line break; a bad index or unsupported language gives
        /// an empty string, while engine errors propagate.
        /// </summary>
        public static async Task<string> RecognizeAsync(string path, int languageIndex)
        {
            List<OCRResultLine> recognizedList = await RecognizeExtAsync(path, languageIndex);
            if(recognizedList == null)
            {
                return string.Empty;
            }

            var builder = new StringBuilder();
            foreach (var item in recognizedList)
            {
                builder.AppendLine(item.text);
            }

            return builder.ToString();
        }

        public class OCRLanguageItem
        {
            public string DisplayName;
            public CultureInfo Culture;
            public string Name => Culture.Name;
        }

        public class OCRResultLine
        {
            public int x;
            public int y;
            public int width;
            public int height;
            public string text;
        }

        public struct FontColor
        {
            public int rForeground;
            public int gForeground;
            public int bForeground;
            public int rBackground;
            public int gBackground;
            public int bBackground;
        }

        public struct LineRect
        {
            public int x0;
            public int y0;
            public int x1;
            public int y1;
        }

        /// <summary>
        /// Returns null for an index outside the list or an unsupported language; exceptions from
        /// loading or recognition are rethrown.
        /// </summary>
        public static async Task<List<OCRResultLine>> RecognizeExtAsync(string path, int languageIndex)
        {
            // Use MS Engine
            if (languageIndex < 0 || languageIndex >= mLanguageList.Count)
            {
                Logger.Error(TAG, $"Recognize languageIndex:{languageIndex} error");
                return null;
            }

            string language = mLanguageList[languageIndex].Name;
            Logger.Debug(TAG, "Start RecognizeExt language:" + language);
            return await MSEngineRecognizeAsync(path, language);
        }

        private static async Task<List<OCRResultLine>> MSEngineRecognizeAsync(string path, string languageName)
        {
            try
            {
                Language language = new Language(languageName);
                if (OcrEngine.IsLanguageSupported(language))
                {
                    Logger.Debug(TAG, "Start MS Recognize");
                    StorageFile file = await StorageFile.GetFileFromPathAsync(path);
                    using IRandomAccessStream stream = await file.OpenAsync(FileAccessMode.Read);
                    BitmapDecoder decoder = await BitmapDecoder.CreateAsync(stream);
                    using SoftwareBitmap softwareBitmap = await decoder.GetSoftwareBitmapAsync();
                    OcrEngine ocrEngine = OcrEngine.TryCreateFromLanguage(language);
                    OcrResult ocrResult = await ocrEngine.RecognizeAsync(softwareBitmap);

                    var resultList = new List<OCRResultLine>();
                    foreach (OcrLine line in ocrResult.Lines)
                    {
                        OCRResultLine item = new OCRResultLine();
                        item.text = line.Text;
                        // Boxes are in bitmap pixels, truncated to int: x and y are the first
                        // word's top-left corner, and width runs from its left to the last word's
                        // right edge, e.g. words spanning 10-40 and 50-90 give x 10 and width 80.
                        item.x = (int)line.Words[0].BoundingRect.Left;
                        item.y = (int)line.Words[0].BoundingRect.Top;
                        item.width = (int)(line.Words[line.Words.Count - 1].BoundingRect.Right - line.Words[0].BoundingRect.Left);

                        double height = 0;
                        // Height is the tallest word's height, e.g. word heights 12 and 15 give
                        // 15, since words on one line can differ in height.
                        foreach (OcrWord word in line.Words)
                        {
                            if (word.BoundingRect.Height > height)
                            {
                                height = word.BoundingRect.Height;
                            }
                        }

                        item.height = (int)height;
                        resultList.Add(item);
                    }

                    // The stream and bitmap are disposed on leaving, also when an await above
                    // throws; the exception is logged and rethrown to the caller.
                    return resultList;

                }
                else
                {
                    Logger.Error(TAG, "MS Recognize not support language");
                }
            }
            catch (Exception e)
            {
                Logger.Exception(TAG, e);
                throw;
            }

            return null;
        }
    }
}

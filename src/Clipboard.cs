/*
 * Copies text or an image to the Windows clipboard and, when asked, confirms with a two-line
 * Windows toast. Each copy method quietly ignores empty input (null or empty text, a missing file,
 * a null bitmap), and any failure is logged instead of thrown. The toast only appears after the
 * copy call returned without error.
 */
using System;
using System.Drawing;
using System.IO;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;
using FendeNo.Properties;

namespace FendeNo
{
    public static class Clipboard
    {
        private const string TAG = "Clipboard";
        /// <summary>
        /// Clipboard calls must come from an STA thread; on another thread they throw, and the
        /// error is caught and logged.
        /// </summary>
        public static void CopyText(string text, bool needNotify)
        {
            if (!string.IsNullOrEmpty(text))
            {
                try
                {
                    System.Windows.Forms.Clipboard.SetText(text);

                    if (needNotify)
                    {
                        ShowNotify();
                    }
                }
                catch (Exception e)
                {
                    Logger.Exception(TAG, e);
                }
            }
        }

        public static void CopyImage(string path, bool needNotify)
        {
            if (File.Exists(path))
            {
                try
                {
                    // SetImage copies the image onto the clipboard, so the file is released at
                    // once.
                    using (var image = System.Drawing.Image.FromFile(path))
                    {
                        System.Windows.Forms.Clipboard.SetImage(image);
                    }

                    if (needNotify)
                    {
                        ShowNotify();
                    }
                }
                catch (Exception e)
                {
                    Logger.Exception(TAG, e);
                }
            }
        }

        /// <summary>
        /// The bitmap stays owned by the caller; it is not disposed here.
        /// </summary>
        public static void CopyImage(Bitmap source, bool needNotify)
        {
            if (source != null)
            {
                try
                {
                    System.Windows.Forms.Clipboard.SetImage(source);

                    if (needNotify)
                    {
                        ShowNotify();
                    }
                }
                catch (Exception e)
                {
                    Logger.Exception(TAG, e);
                }
            }
        }

        /// <summary>
        /// ToastText02 has two text elements, so indexes 0 and 1 are its title and body lines; the
        /// notifier is created under the app title resource.
        /// </summary>
        private static void ShowNotify()
        {
            var textTemplate = ToastNotificationManager.GetTemplateContent(ToastTemplateType.ToastText02);

            var textNodes = textTemplate.GetElementsByTagName("text");
            textNodes[0].AppendChild(textTemplate.CreateTextNode(Resources.OCR_Copied));

            textNodes[1].AppendChild(textTemplate.CreateTextNode(Resources.SS_Copied));

            var toast = new ToastNotification(textTemplate);
            ToastNotificationManager.CreateToastNotifier(Resources.AppTitle).Show(toast);
        }
    }
}

/*
 * Shows a screenshot beside the text OCRUtil recognizes in it, in a language picked from a combo
 * box. The box's last entry opens the system language settings instead of picking a language.
 * GetInstance replaces any open window with a new one. ShowWindow supplies the image path, starts
 * recognition with the saved language index, and scales and centers the window on its owner.
 * Picking a language saves its index through Settings and reruns recognition, and user actions
 * report events through DataCollector.
 */
using FendeNo.Helpers;
using FendeNo.Properties;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Windows.System;

namespace FendeNo.View
{
    /// <summary>
    /// OCRWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OCRWindow : Window
    {
        private static readonly string TAG = "OCRWindow";
        private static OCRWindow Instance;
        private static readonly object mLocker = new object();
        /// <summary>
        /// Settings key under which the chosen language index persists between runs.
        /// </summary>
        private static readonly string mSelectedLanguage = "OCRSelectedLanuage";
        /// <summary>
        /// Stays empty until ShowWindow. While it is empty, selection changes and Extract do
        /// nothing, which ignores the selection change raised while the constructor fills the box.
        /// </summary>
        private string ScreenshotImage = string.Empty;
        /// <summary>
        /// Design-time size, captured before ShowWindow rescales the window.
        /// </summary>
        private double WindowWidth;
        private double WindowHeight;
        private List<OCRUtil.OCRLanguageItem> mOCRLanguages;

        /// <summary>
        /// 窗口单例获取方法。
        /// </summary>
        public static OCRWindow GetInstance()
        {
            lock (mLocker)
            {
                if (Instance != null)
                {
                    // Closing raises OnClosed, which clears Instance before it is replaced here.
                    Instance.Close();
                }
                Instance = new OCRWindow();
            }
            return Instance;
        }

        public OCRWindow()
        {
            InitializeComponent();
            WindowWidth = Width;
            WindowHeight = Height;
            GetLanguages(LanguagesComboBox);
            this.Closed += OnClosed;
        }

        public void ShowWindow(Window owner, string image)
        {
            ScreenshotImage = image;
            // The displayed picture comes from ScreenshotHelper; the image path is used only for
            // recognition.
            OCRImage.Source = ScreenshotHelper.SnapShotImage;
            ExtractedText.Text = string.Empty;
            // Extract is async void and returns at its first await, so the window shows before the
            // recognized text arrives.
            Extract(GetSelectedIndex());
            // Scales the design size by the owner's size against 1920x1080; a 1280x720 owner turns
            // a 960x540 design into 640x360.
            Width = WindowWidth * owner.Width / 1920;
            Height = WindowHeight * owner.Height / 1080;
            Show();
            // Centers on the owner; for an owner at Left 0, 1920 wide, a 640-wide window gets Left
            // 640.
            Left = owner.Left + (owner.Width - Width) / 2;
            Top = owner.Top + (owner.Height - Height) / 2;
            // Images larger than their container are shrunk to fit with aspect kept; smaller ones
            // keep their native size instead of being enlarged.
            if (OCRImage.Source.Width > OCRImageSet.ActualWidth || OCRImage.Source.Height > OCRImageSet.ActualHeight)
            {
                OCRImage.Stretch = Stretch.Uniform;
            }
            else
            {
                OCRImage.Stretch = Stretch.None;
            }
            DataCollector.Instance.OCRShow();
        }

        private int GetSelectedIndex()
        {
            // Falls back to 0 when the stored index no longer fits the list, for example after a
            // language was removed. With an empty list 0 is still returned, and Extract then skips
            // it.
            int index = Settings.Get(mSelectedLanguage, 0);
            if (index >= mOCRLanguages.Count || index < 0)
            {
                index = 0;
            }
            return index;
        }

        private void GetLanguages(ComboBox box)
        {
            mOCRLanguages = OCRUtil.GetLanguages();
            box.Items.Clear();
            foreach (var lang in mOCRLanguages)
            {
                box.Items.Add(lang.DisplayName);
            }
            // This extra entry sits at index mOCRLanguages.Count, which is how
            // LanguagesSelectionChanged recognizes it.
            box.Items.Add(Properties.Resources.OCR_Add);
            LanguagesComboBox.SelectedIndex = GetSelectedIndex();
        }

        private async void LanguagesSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(ScreenshotImage))
            {
                var box = sender as ComboBox;
                var index = box.SelectedIndex;
                Logger.Debug(TAG, string.Format("Language select to:{0}", index));
                if (index >= 0 && index < mOCRLanguages.Count)
                {
                    Settings.Set(mSelectedLanguage, index);
                    Extract(index);
                }
                else if (index == mOCRLanguages.Count)
                {
                    // Restoring the previous item raises this handler again with a valid index,
                    // which saves that index and reruns recognition.
                    box.SelectedItem = e.RemovedItems[0];
                    // Opens the Windows region and language settings page, where OCR languages can
                    // be added.
                    await Windows.System.Launcher.LaunchUriAsync(new Uri("ms-settings:regionlanguage"));
                    DataCollector.Instance.OCRAddLanguage();
                }
                else
                {
                    Logger.Error(TAG, "Selected index error!");
                }
            }
        }

        private async void Extract(int langIndex)
        {
            // With no OCR language the index is 0 and names none, so nothing is recognized.
            if (!string.IsNullOrEmpty(ScreenshotImage) && langIndex < mOCRLanguages.Count)
            {
                // Read before the await: closing the window meanwhile clears mOCRLanguages.
                string culture = mOCRLanguages[langIndex].Culture.Name;
                ExtractedText.Text = await OCRUtil.RecognizeAsync(ScreenshotImage, langIndex);
                // Reported only after recognition completes, with the culture read before the
                // await.
                DataCollector.Instance.OCROCR(langIndex, culture);
            }
        }

        private void Min_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
            DataCollector.Instance.OCRMinimize();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnClosed(object sender, EventArgs e)
        {
            // Lets the next GetInstance skip closing a window that is already closed.
            OCRWindow.Instance = null;
            OCRImage.Source = null;
            mOCRLanguages = null;
            DataCollector.Instance.OCRClose();
            this.Closed -= OnClosed;
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.CopyText(ExtractedText.Text, false);
            // Shrinks the font in proportion when the tip does not fit its border; a 100-wide
            // border with a 120-wide tip at size 14 gives floor(100 * 14 / 120) = 11.
            if (CopiedTipBorder.ActualWidth <= CopiedTip.ActualWidth)
            {
                Logger.Debug(TAG, string.Format("Need zoom in font size,border:{0},tip:{1}", CopiedTipBorder.ActualWidth, CopiedTip.ActualWidth));
                CopiedTip.FontSize = Math.Floor(CopiedTipBorder.ActualWidth * CopiedTip.FontSize / CopiedTip.ActualWidth);
            }
            CopiedTip.Opacity = 1;
            TipAnimation(CopiedTip);
            DataCollector.Instance.OCRCopy();
        }

        private void TipAnimation(DependencyObject target)
        {
            // Fades from fully visible to invisible over one second; the default fill behavior
            // holds the final value, so the tip stays hidden afterwards.
            var opacity = new DoubleAnimation()
            {
                From = 1,
                To = 0,
                AutoReverse = false,
                Duration = new Duration(TimeSpan.FromMilliseconds(1000))
            };
            var storyboard = new Storyboard()
            {
                Children =
                {
                    opacity
                }
            };
            // Target and property set on the storyboard apply to its child animation.
            Storyboard.SetTargetProperty(storyboard, new PropertyPath("Opacity"));
            Storyboard.SetTarget(storyboard, target);
            storyboard.Begin();
        }

        /// <summary>
        /// Dragging with the left button anywhere moves the window, except over the language box,
        /// the text viewer and the copy button, so their own mouse handling still works. Each
        /// bounds check uses that control's own coordinates.
        /// </summary>
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var position = e.GetPosition(LanguagesComboBox);
                if (position.X >= 0 && position.X < LanguagesComboBox.ActualWidth && position.Y >= 0 && position.Y < LanguagesComboBox.ActualHeight)
                {
                    return;
                }
                position = e.GetPosition(ExtractedViewer);
                if (position.X >= 0 && position.X < ExtractedViewer.ActualWidth && position.Y >= 0 && position.Y < ExtractedViewer.ActualHeight)
                {
                    return;
                }
                position = e.GetPosition(CopyButton);
                if (position.X >= 0 && position.X < CopyButton.ActualWidth && position.Y >= 0 && position.Y < CopyButton.ActualHeight)
                {
                    return;
                }
                DragMove();
            }
        }
    }
}

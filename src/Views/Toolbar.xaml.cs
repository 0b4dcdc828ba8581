/*
 * Code-behind for the toolbar shown over a screenshot window: its buttons cancel, save, copy, edit
 * or OCR the capture. The image work is not done here; it raises static events that subscribers
 * handle. Each action handler follows the same order: call SetForbidden(true), fill the shared
 * info object and raise the save or copy event, then act on the result. After that it closes all
 * screenshot windows and reports the action to DataCollector.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FendeNo.Helpers;
using FendeNo.Launcher;
using FendeNo.Mvvm;
using FendeNo.ViewModels;
using FendeNo.View;
using Microsoft.Win32;
using Windows.Storage;
using Windows.System;
using Windows.Foundation;
using Windows.ApplicationModel.DataTransfer;

namespace FendeNo.Views
{
    /// <summary>
    /// Toolbar.xaml 的交互逻辑
    /// </summary>
    public partial class Toolbar : UserControl
    {
        #region Fields

        private static readonly string TAG = "Toolbar";
        private ScreenshotWindow mScreenshotWindow;
        private static readonly object Lock = new object();
        private static string ScreenshotImage = "";
        /// <summary>
        /// One instance is reused by every button on this toolbar. Each handler sets useDefaultName
        /// and saveType before raising the save event, but fileName is only written by
        /// SaveSnapshot, so it keeps any earlier value.
        /// </summary>
        private ScreenshotSaveInfo info = new ScreenshotSaveInfo();

        #endregion

        #region Construct and Init Function

        /// <summary>
        /// Constructor
        /// </summary>
        public Toolbar(ScreenshotWindow sw)
        {
            mScreenshotWindow = sw;
            InitializeComponent();
        }

        #endregion

        #region Events

        public delegate void MouseInToolbarEvent(bool isIn);
        /// <summary>
        /// These events are static, so every Toolbar instance raises to the same subscribers, and a
        /// subscription outlives any single toolbar.
        /// </summary>
        public static event MouseInToolbarEvent EMouseInToolbarEvent;

        public static event SaveSnapshotHandler ESaveSnapshotHandler;
        public delegate void SaveSnapshotHandler(ScreenshotSaveInfo saveInfo);

        public delegate void CopyToClipBoard();
        public static event CopyToClipBoard ECopyToClipBoard;

        #endregion

        #region Mouse Click/Enter/Leave Events

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ScreenshotHelper.CloseAllScreenShotWindow();
            DataCollector.Instance.ToolbarCancel();
        }

        /// <summary>
        /// Being async void, its exceptions cannot be caught by EditButton_Click, which continues
        /// at the first await. The file must already exist at GetSaveFileName(), because
        /// GetFileFromPathAsync opens it; the token then lets the launched sketch app read it.
        /// </summary>
        private async void LoadSnippingTool()
        {
            ScreenshotImage = info.GetSaveFileName();
            var file = await StorageFile.GetFileFromPathAsync(ScreenshotImage);
            var token = SharedStorageAccessManager.AddFile(file);
            String uri = "ms-screensketch:edit?source=MyApp&isTemporary=false&sharedAccessToken=" + token;
            bool launched = await Windows.System.Launcher.LaunchUriAsync(new Uri(uri));
            Logger.Debug(TAG, "LoadSnippingTool:" + launched);
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            ScreenshotHelper.SetForbidden(true);

            info.useDefaultName = true;
            info.saveType = PictureType.T_PNG;
            if (ESaveSnapshotHandler != null)
            {
                // The subscriber has to write the PNG before returning, because LoadSnippingTool
                // opens that path right after.
                ESaveSnapshotHandler(info);
            }
            LoadSnippingTool();

            // This can run before the async launch finishes, since LoadSnippingTool returns to
            // this handler at its first await.
            ScreenshotHelper.CloseAllScreenShotWindow();
            DataCollector.Instance.ToolbarEdit();
        }

        private void OCRButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.Debug(TAG, "OCRButton_Click");
            ScreenshotHelper.SetForbidden(true);

            info.useDefaultName = true;
            info.saveType = PictureType.T_PNG;
            if (ESaveSnapshotHandler != null)
            {
                ESaveSnapshotHandler(info);
            }
            // The path is read only after the save event, so it refers to the file the subscriber
            // just wrote.
            ScreenshotImage = info.GetSaveFileName();
            OCRWindow.GetInstance().ShowWindow(mScreenshotWindow, ScreenshotImage);

            ScreenshotHelper.CloseAllScreenShotWindow();
            DataCollector.Instance.ToolbarOCR();
        }

        private void UserControl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (EMouseInToolbarEvent != null)
            {
                EMouseInToolbarEvent(true);
            }
        }

        private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (EMouseInToolbarEvent != null)
            {
                EMouseInToolbarEvent(false);
            }
        }

        #endregion

        #region Function about screenshot save

        private bool SaveSnapshot()
        {
            ScreenshotHelper.SetForbidden(true);

            SaveFileDialog dialog = new SaveFileDialog();
            // Gives a default name of the prefix followed by local time in the form yyyy-MM-dd
            // HHmmss.
            dialog.FileName = Strings.GetResourceValue("DefaultSaveNamePrefix") + string.Format("{0:yyyy-MM-dd HHmmss}", DateTime.Now.ToLocalTime());
            dialog.DefaultExt = ".png";
            dialog.Filter = "PNG(*.png)|*.png|BMP(*.bmp)|*.bmp|JPG(*.jpg;*.jpeg)|*.jpg;*.jpeg";
            bool? result = dialog.ShowDialog();
            // Closing the dialog (null) and Cancel (false) are handled the same way: the forbidden
            // flag is restored and nothing is saved.
            if (result != true)
            {
                ScreenshotHelper.SetForbidden(false);
                return false;
            }
            
            info.useDefaultName = false;
            // FilterIndex is 1-based and follows the filter order, so choosing BMP yields 2 and is
            // cast to (PictureType)2; the enum values must follow that same order.
            info.saveType = (PictureType)dialog.FilterIndex;
            info.fileName = dialog.FileName;
            if (ESaveSnapshotHandler != null)
            {
                ESaveSnapshotHandler(info);
            }

            return true;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.Debug(TAG, "SaveButton_Click");
            // Windows close only when the user confirmed a file, but the save click is reported
            // either way.
            if (SaveSnapshot())
            {
                ScreenshotHelper.CloseAllScreenShotWindow();
            }
            DataCollector.Instance.ToolbarSave();
        }

        #endregion

        #region Function about copy to clip board

        private void CompleteButton_Click(object sender, RoutedEventArgs e)
        {
            ScreenshotHelper.SetForbidden(true);

            if (ECopyToClipBoard != null)
            {
                // The copy is done entirely by the subscriber; with none attached, nothing is
                // copied, yet the windows still close.
                ECopyToClipBoard();
            }

            ScreenshotHelper.CloseAllScreenShotWindow();
            DataCollector.Instance.ToolbarCopy();
        }

        #endregion
    }
}

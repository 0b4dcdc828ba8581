using System.Drawing.Imaging;
using FendeNo.Views;

namespace FendeNo.Launcher
{
    /// <summary>
    /// Where and how a capture is saved: the default name in the temporary folder, or the file the
    /// user chose.
    /// </summary>
    public class ScreenshotSaveInfo
    {
        public bool useDefaultName;
        public PictureType saveType = PictureType.T_PNG;
        public string fileName;

        /// <summary>
        /// The path the image is written to.
        /// </summary>
        public string GetFileName()
        {
            if (useDefaultName)
            {
                return FileUtil.GetTmpFolder() + @"\" + Strings.GetResourceValue("DefaultSaveName");
            }
            return fileName;
        }

        /// <summary>
        /// The path of the saved image, for the programs it is handed on to.
        /// </summary>
        public string GetSaveFileName()
        {
            return GetFileName();
        }

        public ImageFormat GetImageFormat()
        {
            switch (saveType)
            {
                case PictureType.T_BMP:
                    return ImageFormat.Bmp;
                case PictureType.T_JPG:
                    return ImageFormat.Jpeg;
                default:
                    return ImageFormat.Png;
            }
        }
    }
}

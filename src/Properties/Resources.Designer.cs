using System.Globalization;
using System.Resources;

namespace FendeNo.Properties
{
    /// <summary>
    /// The strings of Resources.resx, looked up for the current UI culture.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager mResourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (mResourceManager == null)
                {
                    mResourceManager = new ResourceManager("FendeNo.Properties.Resources", typeof(Resources).Assembly);
                }
                return mResourceManager;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string AppTitle => ResourceManager.GetString("AppTitle", Culture);

        internal static string OCR_Copied => ResourceManager.GetString("OCR_Copied", Culture);

        internal static string SS_Copied => ResourceManager.GetString("SS_Copied", Culture);

        internal static string OCR_Add => ResourceManager.GetString("OCR_Add", Culture);
    }
}

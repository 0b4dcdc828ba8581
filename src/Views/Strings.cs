/*
 * Looks up a string in the application's resources by its key.
 */
using System.Resources;

namespace FendeNo.Views
{
	internal class Strings
    {
        public static string GetResourceValue(string key)
        {
            return Properties.Resources.ResourceManager.GetString(key);
        }
    }
}

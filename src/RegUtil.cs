/*
 * Reads settings from the program's key under the local machine hive, returning the caller's
 * default when the key or value is missing or reading fails.
 */
using Microsoft.Win32;
using System;

namespace FendeNo
{
    public static class RegUtil
    {
        private static readonly string TAG = "RegUtil";
        /// <summary>
        /// The opened key is cached; while the key is missing it stays null and each call tries to
        /// open it again.
        /// </summary>
        private static RegistryKey mRegistryDir = null;
        public static string Get(string key, string value)
        {
            try
            {
                var registryDir = GetDir();
                if (registryDir != null)
                {
                    return (String)registryDir.GetValue(key, value);
                }
                else
                {
                    return value;
                }
            }
            catch (Exception e)
            {
                Logger.Exception(TAG, e);
            }
            return value;
        }

        public static int Get(string key, int value)
        {
            try
            {
                var registryDir = GetDir();
                if (registryDir != null)
                {
                    // The stored value is cast to int, so a DWORD works; a value of another type
                    // throws, is logged and gives the default.
                    return (int)registryDir.GetValue(key, value);
                }
                else
                {
                    return value;
                }
            }
            catch (Exception e)
            {
                Logger.Exception(TAG, e);
            }
            return value;
        }

        private static RegistryKey GetDir()
        {
            if (mRegistryDir == null)
            {
                mRegistryDir = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\AIScreenshotAddin");
            }

            return mRegistryDir;
        }
    }
}

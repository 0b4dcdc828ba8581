/*
 * Resolves per-user local application data folders for temporary files and settings, creating each
 * on demand so callers get a directory that exists.
 */
using System;
using System.IO;

namespace FendeNo
{
    public static class FileUtil
    {
        private static readonly string SubFolder = "AI Screenshot";
        private static readonly string AppUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Evritra\\" + SubFolder;

        private static readonly string TmpFolder = AppUserFolder + "\\Temp";
        private static readonly string SettingsFolder = AppUserFolder + "\\Settings";

        public static string GetTmpFolder()
        {
            return GetFolder(TmpFolder);
        }

        public static string GetSettingsFolder()
        {
            return GetFolder(SettingsFolder);
        }

        /// <summary>
        /// CreateDirectory also makes any missing parent folders; an existing folder is returned as
        /// is.
        /// </summary>
        private static string GetFolder(string folder)
        {
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }
    }
}

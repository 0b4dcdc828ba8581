using System;
using System.Text;
using Evritra.CertificateValidation;
using FendeNo.Interop;

namespace FendeNo.Utils
{
    public static class GeneralUtil
    {
        private static readonly string TAG = "GeneralUtil";
        private const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;

        /// <summary>
        /// The full path of the process's executable; empty when the process can't be opened.
        /// </summary>
        public static string GetPathToApp(uint processId)
        {
            IntPtr process = NativeMethods.OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, processId);
            if (process == IntPtr.Zero)
            {
                Logger.Debug(TAG, "GetPathToApp, can't open process " + processId);
                return "";
            }
            try
            {
                var path = new StringBuilder(1024);
                int size = path.Capacity;
                return NativeMethods.QueryFullProcessImageName(process, 0, path, ref size) ? path.ToString() : "";
            }
            finally
            {
                NativeMethods.CloseHandle(process);
            }
        }

        /// <summary>
        /// True for the same signature states that EntryPoint.Main accepts for its own files.
        /// </summary>
        public static bool IsExecutableTrusted(string path)
        {
            TrustStatus status = FileValidator.GetTrustStatus(path);
            return status == TrustStatus.Trusted || status == TrustStatus.LegacyTrusted;
        }
    }
}

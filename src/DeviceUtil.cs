/*
 * Provides a device identifier taken from the machine's BIOS product UUID, read by running a
 * command in a hidden command shell.
 */
using Microsoft.Win32;
using System.Diagnostics;

namespace FendeNo
{
    public static class DeviceUtil
    {
        #region Device ID
        static private string mDeviceID = null;
        /// <summary>
        /// Computed on first read and cached; if the command yields no text the field stays null,
        /// so the next read runs the command again.
        /// </summary>
        static public string DeviceID
        {
            get
            {
                if (mDeviceID == null)
                {
                    mDeviceID = GetBiosUUID();
                }
                return mDeviceID;
            }
        }

        static private string GetBiosUUID()
        {
            return RunCMD("wmic csproduct get UUID");
        }
        #endregion

        static private string RunCMD(string cmd)
        {
            var p = new Process();
            p.StartInfo.FileName = "cmd.exe";
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.CreateNoWindow = true;
            p.Start();

            // Appending "&exit" makes the shell quit after the command, which closes standard
            // output so the read loop below ends.
            p.StandardInput.WriteLine(cmd + "&exit");
            p.StandardInput.AutoFlush = true;

            //결과받아오기
            string res = null;
            while (true)
            {
                string line = p.StandardOutput.ReadLine();
                if (line == null)
                {
                    break;
                }
                // Only the last non-blank output line survives and is taken as the command's
                // answer; all-blank output returns null.
                if (!string.IsNullOrWhiteSpace(line))
                {
                    res = line;
                }
            }
            p.WaitForExit();
            p.Close();

            return res;
        }
    }
}

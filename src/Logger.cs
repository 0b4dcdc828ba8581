/*
 * Appends tagged, timestamped lines to a log file in the temp folder, but only when the registry
 * LogLevel value is 1, and moves the file to a single backup once it passes 512000 bytes.
 */
using System;
using System.IO;

namespace FendeNo
{
    public static class Logger
    {
        private static string mLogPath =  FileUtil.GetTmpFolder() + "\\AIScreenshot.log";
        /// <summary>
        /// -1 means the registry hasn't been read yet; 1 turns logging on and anything else keeps
        /// it off.
        /// </summary>
        static int mLogEnable = -1 ;
        static public void Debug(string tag, string msg)
        {
            WriteLog(tag, "[D]", msg);
        }

        static public void Error(string tag, string msg)
        {
            WriteLog(tag, "<E>", msg);
        }

        static public void Exception(string tag, Exception ex)
        {
            Error(tag, "Exception: " + ex.HResult.ToString("X") + " Message: " + ex.Message);
        }

        static private void WriteLog(string tag, string flag, string msg)
        {
            // The lock serializes writes in this process; it is reentrant, so a log call made on
            // the same thread while the level is being read doesn't block.
            lock (mLogPath)
            {

                if (LogEnable())
                {
                    using (StreamWriter sw = File.AppendText(mLogPath))
                    {
                        sw.WriteLine(DateTime.Now.ToString("MM/dd HH:mm:ss:fff") + flag + "[" + tag + "]" + msg);
                        sw.Close();
                    }

                    var fileInfo = new FileInfo(mLogPath);
                    // Rotation runs after the write: the old backup is deleted and the current
                    // file renamed to it, so the next line starts a fresh file and at most two
                    // files exist.
                    if (fileInfo.Length > 512000)
                    {
                        var backupPath = mLogPath + ".bkp";

                        if (File.Exists(backupPath))
                        {
                            File.Delete(backupPath);
                        }

                        if (File.Exists(mLogPath))
                        {
                            File.Move(mLogPath, backupPath);
                        }
                    }
                }
            }
        }

        static private bool LogEnable()
        {
            if (mLogEnable ==-1)
            {
                // Off while the level is read, so a failure that logs doesn't read it again.
                mLogEnable = 0;
                mLogEnable = RegUtil.Get("LogLevel", 0);
            }
            if (mLogEnable == 1)
            {
                return true;
            }
            return false;
        }
    }
}

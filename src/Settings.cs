/*
 * Persists key/value settings as one JSON object in Settings.dat under the settings folder. The
 * file holds a SHA-256 hash of the JSON bytes followed by those bytes. The object is loaded on the
 * first Get or Set and then kept in memory, and every Set rewrites the whole file. One lock
 * serializes all access, including use of the shared hash object. A missing, unreadable or
 * hash-mismatched file yields an empty object, so callers get their defaults.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace FendeNo
{
    public static class Settings
    {
        private static readonly string SettingsPath = FileUtil.GetSettingsFolder() + @"\Settings.dat";
        private static readonly string TAG = "Settings";
        private static readonly object mLocker = new object();
        private static JObject mConfigObj = null;
        /// <summary>
        /// Size in bytes of a SHA-256 digest, which is also the length of the file's header.
        /// </summary>
        private static readonly int LEN_HASH = 32;
        /// <summary>
        /// SHA256Managed is not safe for concurrent use; it is only reached from LoadObject and
        /// StoreObject, which run under mLocker.
        /// </summary>
        private static SHA256Managed mSHA256Managed = new SHA256Managed();

        public static void Set(string key, string value)
        {
            WriteObject(key, value);
        }

        public static void Set(string key, int value)
        {
            WriteObject(key, value);
        }

        public static void Set(string key, bool value)
        {
            WriteObject(key, value);
        }

        public static string Get(string key, string value)
        {
            // The second argument is the default returned when the key is absent; for example
            // Get("Count", 0) on an empty store returns 0.
            return (string)ReadObject<string>(key, value);
        }

        public static int Get(string key, int value)
        {
            return (int)ReadObject<int>(key, value);
        }

        public static bool Get(string key, bool value)
        {
            return (bool)ReadObject<bool>(key, value);
        }

        private static void WriteObject(string key, object value)
        {
            lock (mLocker)
            {
                if (mConfigObj == null)
                {
                    LoadObject();
                }
                // Adds or overwrites the key, then writes the full serialized object back to disk.
                mConfigObj[key] = JToken.FromObject(value);
                StoreObject(mConfigObj.ToString());
            }
        }

        private static object ReadObject<T>(string key, object value)
        {
            lock (mLocker)
            {
                if (mConfigObj == null)
                {
                    LoadObject();
                }
                // The JObject indexer yields null for an absent key, which selects the caller's
                // default.
                if (mConfigObj[key] != null)
                {
                    return mConfigObj[key].Value<T>();
                }
                return value;
            }
        }

        private static void LoadObject()
        {
            try
            {
                using (FileStream fsr = File.OpenRead(SettingsPath))
                {
                    byte[] oldHash = new byte[LEN_HASH];
                    // The first 32 bytes are the stored hash; everything after them is the UTF-8
                    // JSON text.
                    fsr.Read(oldHash, 0, LEN_HASH);
                    byte[] bConfig = new byte[fsr.Length - fsr.Position];
                    fsr.Read(bConfig, 0, bConfig.Length);
                    fsr.Close();
                    byte[] newHash = mSHA256Managed.ComputeHash(bConfig);
                    // The JSON is used only when its recomputed hash matches the header; otherwise
                    // control falls through to the empty object.
                    if (CompareBytes(newHash, oldHash))
                    {
                        mConfigObj = JObject.Parse(Encoding.UTF8.GetString(bConfig));
                        return;
                    }
                }
            }
            catch (FileNotFoundException e)
            {
                Logger.Debug(TAG, e.Message);
            }
            catch (Exception e)
            {
                Logger.Exception(TAG, e);
            }
            // Reached on a hash mismatch or any caught exception, including a JSON parse error.
            // The next Set then writes a file containing only keys set from now on.
            mConfigObj = new JObject();
        }

        private static void StoreObject(string configStr)
        {
            try
            {
                byte[] bConfig = Encoding.UTF8.GetBytes(configStr);
                byte[] newHash = mSHA256Managed.ComputeHash(bConfig);
                // File.Create truncates an existing file. A write failure is only logged, so the
                // in-memory change stays visible until the process ends.
                using (FileStream fsw = File.Create(SettingsPath))
                {
                    fsw.Write(newHash, 0, newHash.Length);
                    fsw.Write(bConfig, 0, bConfig.Length);
                    fsw.Close();
                }
            }
            catch (Exception e)
            {
                Logger.Exception(TAG, e);
            }
        }

        /// <summary>
        /// Returns true only when both arrays are non-null, equally long and equal at every index.
        /// </summary>
        private static bool CompareBytes(byte[] a, byte[] b)
        {
            if (a == null || b == null || a.Length != b.Length)
            {
                return false;
            }
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}

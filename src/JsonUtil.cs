/*
 * Converts between JSON text and objects with Json.NET default settings; parsing returns the
 * type's default value instead of throwing.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace FendeNo
{
    public class JsonUtil
    {
        static readonly string TAG = "JsonUtil";
        
        /// <summary>
        /// Null or empty input and any parse error (logged) both give default(T), such as null for
        /// a class.
        /// </summary>
        public static T ParseString<T>(string jsonStr)
        {
            if (!string.IsNullOrEmpty(jsonStr))
            {
                try
                {
                    return JsonSerializer.Create().Deserialize<T>(new JsonTextReader(new StringReader(jsonStr)));
                }
                catch (Exception e)
                {
                    Logger.Exception(TAG, e);
                }
            }
            return default(T);
        }

        public static string ToString(object root)
        {
            return JsonConvert.SerializeObject(root);
        }
    }
}

/*
 * Sends GET and POST requests and returns the response body as a string, or null when the request
 * fails. Each instance takes the next number from a shared counter and prefixes it to its log
 * lines, so a request and its response can be matched in the log. Every call builds its own
 * HttpClient, adds the given headers to it and disposes it once the response has been read.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace FendeNo
{
    public class HttpUtil
    {
        private static readonly string TAG = "HttpUtil";
        /// <summary>
        /// Per-instance ID: the first instance gets 0, the next 1, and so on.
        /// </summary>
        private readonly UInt32 mRequestID;
        private static UInt32 mIndex = 0;
        public HttpUtil()
        {
            mRequestID = mIndex++;
        }

        public async Task<string> GetAsync(string urlStr,
                                Dictionary<string, string> paramList,
                                Dictionary<string, string> headerList)
        {
            return await BaseGetAsync(urlStr, paramList, headerList);
        }

        public async Task<string> PostAsync(string urlStr, string content,
                                Dictionary<string, string> headerList)
        {
            return await BasePostAsync(urlStr, content, headerList);
        }

        /// <summary>
        /// The body is sent as UTF-8 with a JSON media type; a non-success status makes
        /// EnsureSuccessStatusCode throw, which is logged and yields null.
        /// </summary>
        private async Task<string> BasePostAsync(string urlStr, string content,
                                Dictionary<string, string> headerList)
        {
            string httpResStr = null;
            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    BuildHeaders(httpClient, headerList);
                    LogOutput("PostAsync url:" + urlStr);
                    LogOutput("PostAsync content:" + content);
                    StringContent stringContent = new StringContent(content, Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await httpClient.PostAsync(urlStr, stringContent);
                    response.EnsureSuccessStatusCode();
                    httpResStr = await response.Content.ReadAsStringAsync();
                    LogOutput("PostAsync Response:" + httpResStr);
                }
                catch (Exception e)
                {
                    Logger.Exception(TAG, e);
                }
            }

            return httpResStr;
        }

        private async Task<string> BaseGetAsync(string urlStr,
                                Dictionary<string, string> paramList,
                                Dictionary<string, string> headerList)
        {
            string httpResStr = null;
            using (HttpClient httpClient = new HttpClient())
            {
                // The query string is built and parsed before the try, so a malformed URL throws
                // out to the caller instead of returning null.
                Uri requestUri = new Uri(BuildParam(urlStr, paramList));
                try
                {
                    BuildHeaders(httpClient, headerList);
                    LogOutput("GetAsync requestUri:" + requestUri?.ToString());
                    HttpResponseMessage response = await httpClient.GetAsync(requestUri);
                    response.EnsureSuccessStatusCode();
                    httpResStr = await response.Content.ReadAsStringAsync();
                    LogOutput("GetAsync Response:" + httpResStr);
                }
                catch (Exception e)
                {
                    Logger.Exception(TAG, e);
                }
            }

            return httpResStr;
        }

        /// <summary>
        /// Null or empty header maps add nothing; each pair goes into the client's default headers,
        /// so it is sent with this client's single request.
        /// </summary>
        private void BuildHeaders(HttpClient httpClient,
                                Dictionary<string, string> headerList)
        {
            if (headerList != null && headerList.Count > 0)
            {
                foreach (KeyValuePair<string, string> header in headerList)
                {
                    httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
                }
            }
        }

        /// <summary>
        /// A null or empty map leaves the URL unchanged; a null value becomes an empty string after
        /// the equals sign.
        /// </summary>
        private string BuildParam(string urlStr, Dictionary<string, string> paramList)
        {
            if (paramList != null && paramList.Count > 0)
            {
                urlStr += "?";
                foreach (KeyValuePair<string, string> item in paramList)
                {
                    // Keys and values are URL-encoded. For example, {a=1, b=2} turns "u" into
                    // "u?a=1&b=2" once the trailing '&' is trimmed.
                    urlStr += string.Format("{0}={1}&", Uri.EscapeDataString(item.Key), Uri.EscapeDataString(item.Value ?? ""));
                }

                urlStr = urlStr.TrimEnd('&');
            }
            return urlStr;
        }

        /// <summary>
        /// Debug lines carry the request ID in brackets, e.g. "[3]PostAsync url:...".
        /// </summary>
        private void LogOutput(string msg)
        {
            Logger.Debug(TAG, string.Format("[{0}]", mRequestID) + msg);
        }

        private void ErrorOutput(string msg)
        {
            Logger.Error(TAG, string.Format("[{0}]", mRequestID) + msg);
        }
    }
}

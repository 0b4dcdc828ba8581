/*
 * Tests the utility layer directly: the Settings file format, JsonUtil, HttpUtil against a
 * one-shot HttpListener on the loopback address, EntryPoint's running-instance lookup, and
 * DataCollector through the TelemetryLogger stub's log file. Reflection reaches private state
 * where Settings must drop its in-memory object. The HTTP helper runs the listener task alongside
 * the call under test and awaits the call first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FendeNo.Tests
{
    public class SettingsTests
    {
        private static readonly string SettingsPath = FileUtil.GetSettingsFolder() + @"\Settings.dat";

        private static void ForgetCachedSettings()
        {
            // Nulls the private static mConfigObj, so the next Get does not find the object that
            // Set left there.
            typeof(Settings).GetField("mConfigObj", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        [Fact]
        public void SetIsStoredAsHashAndJsonAndReadBack()
        {
            Settings.Set("OCRSelectedLanuage", 3);
            ForgetCachedSettings();

            Assert.Equal(3, Settings.Get("OCRSelectedLanuage", 0));
            byte[] file = File.ReadAllBytes(SettingsPath);
            // The file is a 32-byte SHA-256 digest followed by the UTF-8 JSON it was computed
            // over.
            byte[] json = file.Skip(32).ToArray();
            Assert.Equal(SHA256.HashData(json), file.Take(32).ToArray());
            Assert.Equal(3, (int)JObject.Parse(Encoding.UTF8.GetString(json))["OCRSelectedLanuage"]);
        }

        [Fact]
        public void AFileWhoseHashDoesNotMatchReadsAsDefaults()
        {
            Settings.Set("OCRSelectedLanuage", 3);
            byte[] file = File.ReadAllBytes(SettingsPath);
            // Flipping every bit of the first digest byte makes it disagree with the intact JSON,
            // so the default 0 is what a rejected file gives.
            file[0] ^= 0xFF;
            File.WriteAllBytes(SettingsPath, file);
            ForgetCachedSettings();

            Assert.Equal(0, Settings.Get("OCRSelectedLanuage", 0));
        }
    }

    public class JsonUtilTests
    {
        [Fact]
        public void AnObjectSurvivesTheRoundTripAndMalformedJsonGivesDefault()
        {
            var map = new Dictionary<string, int> { ["a"] = 1, ["b"] = 2 };

            Assert.Equal(map, JsonUtil.ParseString<Dictionary<string, int>>(JsonUtil.ToString(map)));
            // Truncated JSON gives null, the dictionary type's default, rather than an exception.
            Assert.Null(JsonUtil.ParseString<Dictionary<string, int>>("{\"a\":"));
        }
    }

    public class HttpUtilTests
    {
        /// <summary>
        /// Serves one request on 127.0.0.1 with the given status and returns what the call gave
        /// and what the server saw.
        /// </summary>
        private static async Task<(string Result, string Url, string Header, string Body)> Exchange(HttpStatusCode status, Func<string, Task<string>> call)
        {
            // Port 0 makes the system pick a free port; the probe is stopped at once so that
            // HttpListener, which needs a fixed prefix, can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                var served = Task.Run(async () =>
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    string body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                    var seen = (Url: context.Request.RawUrl, Header: context.Request.Headers["X-Token"], Body: body);
                    // The status is set before the body is written, because the first write sends
                    // the headers.
                    context.Response.StatusCode = (int)status;
                    byte[] reply = Encoding.UTF8.GetBytes("reply");
                    await context.Response.OutputStream.WriteAsync(reply, 0, reply.Length);
                    context.Response.Close();
                    return seen;
                });
                // The call runs while the listener task waits, and served is awaited only
                // afterwards, so the tuple holds both the call's result and what the server
                // captured.
                string result = await call("http://127.0.0.1:" + port + "/api");
                var request = await served;
                return (result, request.Url, request.Header, request.Body);
            }
        }

        [Fact]
        public async Task GetSendsTheParametersAndHeaders()
        {
            var exchange = await Exchange(HttpStatusCode.OK, url => new HttpUtil().GetAsync(url,
                new Dictionary<string, string> { ["a"] = "1", ["b"] = "2" }, new Dictionary<string, string> { ["X-Token"] = "t" }));

            // The parameters arrive as the query string in the order given.
            Assert.Equal(("reply", "/api?a=1&b=2", "t"), (exchange.Result, exchange.Url, exchange.Header));
        }

        [Fact]
        public async Task PostSendsTheJsonBody()
        {
            var exchange = await Exchange(HttpStatusCode.OK, url => new HttpUtil().PostAsync(url, "{\"k\":1}", null));

            Assert.Equal(("reply", "{\"k\":1}"), (exchange.Result, exchange.Body));
        }

        [Fact]
        public async Task ANonSuccessStatusGivesNull()
        {
            // The server still sends the body "reply", so the null comes from the 500 status
            // alone.
            var exchange = await Exchange(HttpStatusCode.InternalServerError, url => new HttpUtil().GetAsync(url, null, null));

            Assert.Null(exchange.Result);
        }
    }

    public class EntryPointTests
    {
        /// <summary>
        /// The test host runs in the dotnet executable, and so does the dotnet test driver that
        /// started it: that is the other copy found, never this process.
        /// </summary>
        [Fact]
        public void AnotherProcessOfTheSameExecutableIsFound()
        {
            var current = Process.GetCurrentProcess();

            var (checkedOk, other) = EntryPoint.GetRunningInstance();

            Assert.True(checkedOk);
            Assert.NotEqual(current.Id, other.Id);
            Assert.Equal(current.MainModule.FileName, other.MainModule.FileName);
        }
    }

    public class DataCollectorTests
    {
        [Fact]
        public void AnActionReachesTheTelemetryLoggerAsCategoryAction()
        {
            DataCollector.Instance.OCROCR(3, "de-DE");

            string[] events = File.ReadAllLines(Path.Combine(Path.GetTempPath(), "AIScreenshotAddin.telemetry.log"));
            // The stub writes each event to appName.telemetry.log in the temp folder as the name,
            // a space and the data as JSON. Here the event name joins category and action with a
            // hyphen, and the number 3 arrives as the string "3". Contains searches every line
            // because the file is only ever appended to.
            Assert.Contains("OCR-OCR {\"No\":\"3\",\"LangCulture\":\"de-DE\"}", events);
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using TSALDIPriceUpload.Entity;
using TSALDIPriceUpload.Utils;
using Xunit;

namespace TSALDIPriceUpload.Tests
{
    public class PriceUploadTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the Guid gives each test its own folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "TSALDIPriceUpload.Tests." + Guid.NewGuid());

        public PriceUploadTests()
        {
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("TP_APPL_CONFIG", Path.Combine(folder, "TSALDIPriceUpload.xml"));
            Environment.SetEnvironmentVariable("TP_GLOBAL_DB", folder);
            Environment.SetEnvironmentVariable("TP_STORE_ID", "7");
            // A StartSleepTime 30 minutes ahead means a fresh test starts outside run time; at
            // 14:05 it writes 1435.
            SetStartSleepTime(DateTime.Now.AddMinutes(30));
        }

        private void SetStartSleepTime(DateTime time)
        {
            File.WriteAllText(Environment.GetEnvironmentVariable("TP_APPL_CONFIG"),
                "<TSALDIPriceUpload><StartSleepTime>" + time.ToString("HHmm") + "</StartSleepTime></TSALDIPriceUpload>");
        }

        [Fact]
        public void ItIsRunningTimeOnlyAtStartSleepTime()
        {
            Assert.False(new TSALDIPriceUpload().checkNormalRunTime());
            // Setting it to the current HHmm makes the same check answer true.
            SetStartSleepTime(DateTime.Now);
            Assert.True(new TSALDIPriceUpload().checkNormalRunTime());
        }

        [Fact]
        public void GetPriceDataPostsTheSignedPricesToTheStoresWebService()
        {
            using (LocalServer server = new LocalServer("{\"success\":true}"))
            {
                // Store 7 points at the test server, and store 8 at a free port where nothing
                // listens, so only a request for store 7 can reach the server.
                File.WriteAllLines(Path.Combine(folder, "WebServiceConfig.csv"), new[] {
                    "lRetailStoreID,szWSName,bActive,szHostName,szUserName,szPassword,lTimeout",
                    "7,POSBI03WebService,-1," + server.Url + ",Key7,Secret7,5",
                    "8,POSBI03WebService,-1,http://localhost:" + LocalServer.FreePort() + "/,Key8,Secret8,5" });
                File.WriteAllLines(Path.Combine(folder, "POSIdentity.csv"), new[] {
                    "szDate,lRetailStoreID,szPOSItemID,szDesc,OriginalPrice,discountPrice,CurrentPrice",
                    "20261210,7,100001,Milk,1.2949,,1.2949",
                    "20261210,7,100002,Butter,2.4900,1.9951,1.9951" });

                new TSALDIPriceUpload().GetPriceData();

                HttpListenerRequest request = server.Requests.Single().Item1;
                string body = server.Requests.Single().Item2;
                Assert.Equal("/pos", request.Url.AbsolutePath);
                Assert.Equal("application/json", request.ContentType);
                Assert.Equal("POSM15", request.QueryString["method"]);
                Assert.Equal("Key7", request.QueryString["appkey"]);
                Assert.Matches("^[0-9]{14}$", request.QueryString["timestamp"]);
                byte[] signed = Encoding.UTF8.GetBytes("Secret7appkeyKey7methodPOSM15timestamp" + request.QueryString["timestamp"] + body);
                Assert.Equal(string.Concat(MD5.Create().ComputeHash(signed).Select(b => b.ToString("X2"))), request.QueryString["token"]);
                TSALDIPriceUploadResponse[] prices = new JsonHelper().JsonConvertToData<TSALDIPriceUploadDataResponse>(body).Data.ToArray();
                Assert.Equal(new[] { "100001", "100002" }, prices.Select(price => price.szPOSItemID));
                // Prices come back rounded to two places, and an empty cell comes back as zero:
                // 1.2949 gives 1.29, 1.9951 gives 2.00, and the empty discountPrice of item 100001
                // gives 0.
                Assert.Equal(new[] { 1.29m, 0m, 1.29m }, new[] { prices[0].originalPrice, prices[0].discountPrice, prices[0].currentPrice });
                Assert.Equal(new[] { 2.49m, 2.00m, 2.00m }, new[] { prices[1].originalPrice, prices[1].discountPrice, prices[1].currentPrice });

                // a price or a config value that can't be read: nothing is uploaded
                File.AppendAllText(Path.Combine(folder, "POSIdentity.csv"), "20261210,7,100003,Tea,,,\n");
                new TSALDIPriceUpload().GetPriceData();
                Assert.Single(server.Requests);
                File.WriteAllLines(Path.Combine(folder, "POSIdentity.csv"), new[] { "szDate,lRetailStoreID,szPOSItemID,szDesc,OriginalPrice,discountPrice,CurrentPrice" });
                File.AppendAllText(Path.Combine(folder, "WebServiceConfig.csv"), "7,POSBI03WebService,-1," + server.Url + ",Key7,Secret7,\n");
                new TSALDIPriceUpload().GetPriceData();
                Assert.Single(server.Requests);
            }
        }

        [Fact]
        public async Task ASecondStartEndsItselfWhileTheFirstRuns()
        {
            string program = "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TSALDIPriceUpload.exe") + "\"";
            // setsid puts the first instance in a process group of its own, so the kill below ends
            // xvfb-run, mono and the display server together; xvfb-run -a gives the program a free
            // X display.
            Process first = Start("setsid", "xvfb-run -a mono " + program);
            try
            {
                Task<string> running = Task.Run(() =>
                {
                    string line;
                    // The child inherits this test's environment variables, and its StartSleepTime
                    // is 30 minutes away, so its first checkNormalRunTime log line should report
                    // that it is not running time.
                    while ((line = first.StandardOutput.ReadLine()) != null && !line.Contains("checkNormalRunTime")) { }
                    return line;
                });
                // Racing the reader against a 60-second delay turns a program that never logs into
                // a failure instead of a hung test.
                Assert.Same(running, await Task.WhenAny(running, Task.Delay(60000)));
                Assert.Contains("the time is not running time", await running);

                // The second instance should find the first, log that and exit, while the first
                // keeps running.
                Process second = Start("mono", program);
                Assert.True(second.WaitForExit(60000));
                Assert.Contains("Process already in memory. This instance will be terminate!", second.StandardOutput.ReadToEnd());
                Assert.False(first.HasExited);
            }
            finally
            {
                Process.Start("kill", "-TERM -- -" + first.Id).WaitForExit();
            }
        }

        private static Process Start(string fileName, string arguments)
        {
            return Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
        }
    }
}

/*
 * Checks the helper classes directly. It compares the CryptoHelper digests, Base64 and AES against
 * fixed expected strings, round-trips an object through JsonHelper, and has HttpHelper post to a
 * LocalServer and to ports that refuse the connection or never answer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using TPDotnet.Base.Service;
using TSALDIPriceUpload.Entity;
using TSALDIPriceUpload.Utils;
using Xunit;

namespace TSALDIPriceUpload.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void CryptoHelperDigestsEncodesAndEncrypts()
        {
            CryptoHelper crypto = new CryptoHelper();
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", crypto.MD5Encrypt("abc"));
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", crypto.MD5EncryptUpper("abc"));
            // MD5EncryptBit gives the middle 16 characters of the lower-case digest: characters 8
            // to 23 of 900150983cd24fb0d6963f7d28e17f72 are 3cd24fb0d6963f7d.
            Assert.Equal("3cd24fb0d6963f7d", crypto.MD5EncryptBit("abc"));
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", crypto.SHA256Encrypt("abc", Encoding.UTF8));
            Assert.Equal("F7BC83F430538424B13298E6AA6FB143EF4D59A14946175997479DBC2D1A3CD8",
                crypto.SHA256Encrypt("The quick brown fox jumps over the lazy dog", "key", Encoding.UTF8));
            // Two CJK characters are 6 UTF-8 bytes, which Base64 writes as 8 characters with no
            // padding.
            Assert.Equal("5Lu35qC8", crypto.EncryptBase64String("价格"));
            Assert.Equal("价格", crypto.DecryptBase64String("5Lu35qC8"));
            // PKCS7 pads the 11-byte text to one 16-byte block, hence 24 Base64 characters; a
            // 16-byte key gives AES-128.
            Assert.Equal("sEEnJDWRVvZXVqLq6K5VsQ==", crypto.AesEncrypt("price 12.35", "0123456789abcdef", CipherMode.CBC, PaddingMode.PKCS7));
            Assert.Equal("price 12.35", crypto.AesDecrypt("sEEnJDWRVvZXVqLq6K5VsQ==", "0123456789abcdef", CipherMode.CBC, PaddingMode.PKCS7));
            // a 32-byte key gives AES-256; the IV takes the key's first 16 bytes
            Assert.Equal("sNh8/RASJfq7XmmI/vHD3Q==", crypto.AesEncrypt("price 12.35", "0123456789abcdef0123456789ABCDEF", CipherMode.ECB, PaddingMode.PKCS7));
            // This ciphertext differs from the ECB one above yet decrypts to the same text, so the
            // mode changes the output under the same key.
            Assert.Equal("price 12.35", crypto.AesDecrypt("0037XEQkIOQ3nDtHSWNgGg==", "0123456789abcdef0123456789ABCDEF", CipherMode.CBC, PaddingMode.PKCS7));
        }

        [Fact]
        public void JsonHelperWritesAnObjectAndReadsItBack()
        {
            JsonHelper json = new JsonHelper();
            TSALDIPriceUploadDataResponse data = new TSALDIPriceUploadDataResponse
            {
                Data = new List<TSALDIPriceUploadResponse> { new TSALDIPriceUploadResponse { szPOSItemID = "100001", originalPrice = 1.29m, currentPrice = 0.99m } }
            };
            string text = json.DataConvertToJson(data);
            Assert.StartsWith("{\"Data\":[{", text);
            Assert.Contains("\"szPOSItemID\":\"100001\"", text);
            TSALDIPriceUploadResponse price = json.JsonConvertToData<TSALDIPriceUploadDataResponse>(text).Data.Single();
            Assert.Equal("100001", price.szPOSItemID);
            // The discountPrice that was left unset reads back as 0.
            Assert.Equal(new[] { 1.29m, 0m, 0.99m }, new[] { price.originalPrice, price.discountPrice, price.currentPrice });
        }

        [Fact]
        public void HttpHelperPostsAFormBody()
        {
            using (LocalServer server = new LocalServer("ok"))
            {
                // The body arrives exactly as given, not re-encoded, and the reply body is the
                // result.
                Assert.Equal("ok", new HttpHelper(new TPBaseLogging("Tests")).HttpPostFormRequest(server.Url + "form", "a=1&b=%E4%BB%B7"));
                Assert.Equal("application/x-www-form-urlencoded", server.Requests.Single().Item1.ContentType);
                Assert.Equal("a=1&b=%E4%BB%B7", server.Requests.Single().Item2);
            }
        }

        [Fact]
        public void HttpHelperGivesEmptyAndLogsWhenThePostFails()
        {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            Console.SetOut(log);
            try
            {
                HttpHelper http = new HttpHelper(new TPBaseLogging("Tests"));
                // Nothing listens on a fresh free port, so the connection is refused. The result
                // is empty, and the failure is logged under HttpPostRequest.
                Assert.Equal("", http.HttpPostJsonRequest("http://localhost:" + LocalServer.FreePort() + "/pos", "{}"));
                Assert.Contains("ERROR [Tests] HttpHelper.HttpPostRequest", log.ToString());

                // a server that never answers: the given timeout ends the wait
                silent.Start();
                Stopwatch watch = Stopwatch.StartNew();
                // The listener is started but never accepts, so the connection opens and no reply
                // comes. The 1000 ms timeout ends the wait, and the 20-second bound leaves slack.
                Assert.Equal("", http.HttpPostJsonRequest("http://localhost:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/pos", "{}", 1000));
                Assert.InRange(watch.ElapsedMilliseconds, 0, 20000);
            }
            finally
            {
                silent.Stop();
                Console.SetOut(console);
            }
        }
    }
}

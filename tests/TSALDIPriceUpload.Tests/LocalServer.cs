/*
 * Gives tests a real HTTP endpoint. The constructor takes a free loopback port, starts the
 * listener and hands it to a background thread, which records each request and its body and then
 * answers with the fixed reply. A test passes Url to the code under test and reads Requests
 * afterwards. Dispose closes the listener, which makes GetContext throw and so ends the thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

// The tests change process-wide settings (environment variables, console output): run them one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace TSALDIPriceUpload.Tests
{
    // An HTTP server on localhost that records each request with its body and answers it with a fixed reply.
    sealed class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly string Url = "http://localhost:" + FreePort() + "/";
        public readonly List<Tuple<HttpListenerRequest, string>> Requests = new List<Tuple<HttpListenerRequest, string>>();

        public LocalServer(string reply)
        {
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(() => Serve(reply)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Binding port 0 lets the system choose an unused port, which is read back and released;
        /// tests also use it as a URL where nothing listens.
        /// </summary>
        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve(string reply)
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    // The lock guards the list against the test thread. The request is recorded
                    // before the reply is written, so a caller that has its answer already finds
                    // it here.
                    lock (Requests)
                    {
                        Requests.Add(Tuple.Create(context.Request, body));
                    }
                    byte[] replyBytes = Encoding.UTF8.GetBytes(reply);
                    context.Response.ContentLength64 = replyBytes.Length;
                    context.Response.OutputStream.Write(replyBytes, 0, replyBytes.Length);
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                // the listener was closed
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}

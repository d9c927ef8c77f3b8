// Stand-in for the third-party POSBI03 web service, a server that can't be had here.
// Usage: POSBI03WebService.exe <localhost URL prefix, e.g. http://localhost:8093/> <secret>
// For each POST to .../pos it recomputes the token from the query's appkey, method and timestamp and
// from the body (upper-case MD5 of secret + "appkey{appkey}method{method}timestamp{timestamp}" + body),
// prints the request and the prices that it received, and answers whether the token matched and how
// many prices it took.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace POSBI03WebService
{
    static class Program
    {
        static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("POSBI03 web service stand-in listening on " + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerRequest request = context.Request;
                Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1} {2} ({3})", DateTime.Now, request.HttpMethod, request.Url, request.ContentType);
                if (request.HttpMethod != "POST" || !request.Url.AbsolutePath.EndsWith("/pos"))
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    continue;
                }
                string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                string reply = Answer(request, body, args[1]);
                Console.WriteLine("Reply: " + reply);
                byte[] replyBytes = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = replyBytes.Length;
                context.Response.OutputStream.Write(replyBytes, 0, replyBytes.Length);
                context.Response.Close();
            }
        }

        static string Answer(HttpListenerRequest request, string body, string secret)
        {
            string signed = string.Format("{0}appkey{1}method{2}timestamp{3}{4}",
                secret, request.QueryString["appkey"], request.QueryString["method"], request.QueryString["timestamp"], body);
            string token = string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(signed)).Select(b => b.ToString("X2")));
            bool matched = token == request.QueryString["token"];
            Console.WriteLine("Token {0}", matched ? "matched" : "did not match, expected " + token);

            XElement root = XElement.Load(JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(body), XmlDictionaryReaderQuotas.Max));
            XElement[] prices = root.Element("Data").Elements().ToArray();
            foreach (XElement price in prices)
            {
                Console.WriteLine("  {0} store {1} item {2}: original {3}, discount {4}, current {5}",
                    (string)price.Element("szDate"), (string)price.Element("lRetailStoreID"), (string)price.Element("szPOSItemID"),
                    (string)price.Element("originalPrice"), (string)price.Element("discountPrice"), (string)price.Element("currentPrice"));
            }
            return string.Format("{{\"success\":{0},\"message\":\"{1}\",\"count\":{2}}}",
                matched ? "true" : "false", matched ? "token matched" : "token did not match", matched ? prices.Length : 0);
        }
    }
}

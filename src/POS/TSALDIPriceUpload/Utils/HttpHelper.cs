/*
 * Sends a string as the UTF-8 body of an HTTP POST and returns the response body as text. The four
 * public overloads only choose the content type (JSON or form) and a timeout, which defaults to
 * 30000 ms. They then call HttpPostRequest, which does all the work. Failures are logged through
 * the logger given to the constructor and come back as an empty string.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using TPDotnet.Base.Service;

namespace TSALDIPriceUpload.Utils
{
    public class HttpHelper
    {
        private TPBaseLogging tpLog;
        private readonly string ContentType_Form = "application/x-www-form-urlencoded";
        private readonly string ContentType_Json = "application/json";
        /// <summary>
        /// Default timeout in milliseconds, used by the overloads that take none.
        /// </summary>
        private readonly int TimeOut = 30000;

        public HttpHelper(TPBaseLogging Log)
        {
            tpLog = Log;
        }

    
        public string HttpPostJsonRequest(string Url, string postDataStr)
        {
            return HttpPostRequest(Url, postDataStr, ContentType_Json, TimeOut);
        }
        /// <summary>
        ///POST请求，自定义超时时间方法
        /// </summary>
        public string HttpPostJsonRequest(string Url, string postDataStr, int TimeOut)
        {
            return HttpPostRequest(Url, postDataStr, ContentType_Json, TimeOut);
        }

        /// <summary>
        /// POST请求，Body为Form格式
        /// </summary>
        public string HttpPostFormRequest(string Url, string postDataStr)
        {
            return HttpPostRequest(Url, postDataStr, ContentType_Form, TimeOut);
        }

        /// <summary>
        /// POST请求，Body为Form格式，自定义超时时间
        /// </summary>
        public string HttpPostFormRequest(string Url, string postDataStr, int TimeOut)
        {
            return HttpPostRequest(Url, postDataStr, ContentType_Form, TimeOut);
        }


        /// <summary>
        /// POST http请求 
        /// </summary>
        /// <param name="Url">请求地址</param>
        /// <param name="postDataStr">请求内容（多参数使用&amp;连接） eg. a=aa&amp;b=bb</param>
        public string HttpPostRequest(string Url, string postDataStr, string contentType, int TimeOut)
        {
            string result = string.Empty;
            try
            {
                // Only the empty string is caught here. A null Url makes WebRequest.Create throw,
                // and the catch logs that and returns an empty result.
                if (Url == string.Empty)
                {
                    return result;
                }
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(Url);
                req.Method = "POST";
                req.ContentType = contentType;
                req.ProtocolVersion = HttpVersion.Version10;

                byte[] postData = UTF8Encoding.UTF8.GetBytes(postDataStr);
                // ContentLength is the UTF-8 byte count, not the character count; "é" counts as 2
                // bytes.
                req.ContentLength = postData.Length;

                // HttpWebRequest applies this millisecond timeout to GetRequestStream and to
                // GetResponse.
                req.Timeout = TimeOut;

                using (Stream reqstream = req.GetRequestStream())
                {
                    reqstream.Write(postData, 0, postData.Length);
                }

                using (HttpWebResponse wr = (HttpWebResponse)req.GetResponse())
                {
                    // 获取响应的的Stream        
                    Stream s = wr.GetResponseStream();
                    StreamReader sr = new StreamReader(s, Encoding.GetEncoding("utf-8"));
                    result = sr.ReadToEnd();
                    s.Close();
                    sr.Close();
                }
                return result;
            }
            catch (Exception e)
            {
                (e as WebException)?.Response?.Close();
                // A WebException from an error status carries the server's response; it is closed
                // above to free the connection before the message is logged.
                tpLog.WriteLogError(this, "HttpPostRequest", e.Message);

                return result;
            }
        }
    }
}

/*
 * Sends a blocking GET and returns the whole body decoded as UTF-8, whatever charset the server
 * declares.
 */
using System.IO;
using System.Net;
using System.Text;

namespace Common.API
{
    /// <summary>
    /// Http 请求帮助类
    /// </summary>
    public static class RequestHelper
    {
        /// <summary>
        /// GET 请求，返回响应内容（UTF-8）
        /// </summary>
        public static string RequestGet(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            // An error status makes GetResponse throw a WebException, so no body is returned for
            // it.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}

/*
 * Wraps an already serialized JSON string, unchecked and unchanged, as UTF-8 JSON content of a new
 * response that keeps the default 200 status.
 */
using System.Net.Http;
using System.Text;

namespace Common.API
{
    /// <summary>
    /// HttpResponseMessage 帮助类
    /// </summary>
    public static class HttpResponseExtension
    {
        /// <summary>
        /// 把json字符串包装成响应（application/json，UTF-8）
        /// </summary>
        public static HttpResponseMessage toJson(string str)
        {
            HttpResponseMessage result = new HttpResponseMessage();
            result.Content = new StringContent(str, Encoding.UTF8, "application/json");
            return result;
        }
    }
}

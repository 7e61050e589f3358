/*
 * Applies the same header, timestamp and request-string checks as ApiSecurityFilter, but without
 * any cached token. Every action, GetToken included, needs all four headers. The signature is
 * validated with an empty string in place of a token. Failures use the same JSON envelope and
 * codes (400, 407, 405, 406), and setting actionContext.Response keeps the action from running.
 */
using Common.API;
using Model;
using System.IO;
using Newtonsoft.Json;
using System.Web.Http.Filters;
using System.Web;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Web.Http.Controllers;

namespace velroVik.Filters
{
    /// <summary>
    /// Api验证签名
    /// </summary>
    public class ApiSecurityFilterPub : ActionFilterAttribute
    {
        /// <summary>
        /// Action执行之前，验证签名
        /// </summary>
        /// <param name="actionContext"></param>
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            ResultObj<Token> resultData = null;

            var request = actionContext.Request;
            // Matched below as exact upper-case names, so only POST and GET reach validation.
            string requestMethod = request.Method.Method;

            string staffId = string.Empty;
            string timeStamp = string.Empty;
            string nonceStr = string.Empty;
            string signature = string.Empty;
            // Parsed only to check that staffid is an integer and to pass it to validation; no
            // cache lookup uses it here.
            int sId = 0;

            // Header values are URL-decoded, so a + inside a signature arrives as a space and %2B
            // arrives as +.
            if (request.Headers.Contains("staffid"))
            {
                staffId = HttpUtility.UrlDecode(request.Headers.GetValues("staffid").FirstOrDefault());
            }

            if (request.Headers.Contains("timestamp"))
            {
                timeStamp = HttpUtility.UrlDecode(request.Headers.GetValues("timestamp").FirstOrDefault());
            }

            if (request.Headers.Contains("nonce"))
            {
                nonceStr = HttpUtility.UrlDecode(request.Headers.GetValues("nonce").FirstOrDefault());
            }

            if (request.Headers.Contains("signature"))
            {
                signature = HttpUtility.UrlDecode(request.Headers.GetValues("signature").FirstOrDefault());
            }

            // There is no exception by action name here: any missing or empty header, or a staffid
            // that is not an integer, gives 400.
            if (string.IsNullOrEmpty(staffId) || !int.TryParse(staffId, out sId) || string.IsNullOrEmpty(timeStamp) || string.IsNullOrEmpty(nonceStr) || string.IsNullOrEmpty(signature))
            {
                resultData = new ResultObj<Token>();
                resultData.statusCode = (int)StatusCodeEnum._400;
                resultData.info = EnumExtension.GetEnumText(StatusCodeEnum._400);
                resultData.body = null;

                actionContext.Response = HttpResponseExtension.toJson(JsonConvert.SerializeObject(resultData));
                base.OnActionExecuting(actionContext);
            }
            else
            {
                #region 参数校验
                double dtimeStamp = 0;
                // UTC milliseconds since the Unix epoch, the unit the timestamp header must use.
                double current = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
                bool bTimeStamp = double.TryParse(timeStamp, out dtimeStamp);
                double expireTime = current - dtimeStamp;
                // With UrlExpireTime at 60, a timestamp sent 61 s earlier is 61000 ms old, exceeds
                // 60000 and gets 407; a timestamp that does not parse is rejected too.
                if (expireTime > int.Parse(WebSettingsConfig.UrlExpireTime) * 1000 || !bTimeStamp)
                {
                    resultData = new ResultObj<Token>();
                    resultData.statusCode = (int)StatusCodeEnum._407;
                    resultData.info = EnumExtension.GetEnumText(StatusCodeEnum._407);
                    resultData.body = null;

                    actionContext.Response = HttpResponseExtension.toJson(JsonConvert.SerializeObject(resultData));
                    base.OnActionExecuting(actionContext);

                }
                else
                {
                    #endregion

                    #region 请求数据
                    // Read from the current ASP.NET request rather than from actionContext, so
                    // this needs System.Web hosting.
                    var queryString = HttpContext.Current.Request.QueryString;
                    string parameterStr = string.Empty;
                    switch (requestMethod)
                    {
                        //Post请求
                        case "POST":
                            var stream = HttpContext.Current.Request.InputStream;
                            // Parameter binding may have read the body already: read it from the start.
                            stream.Position = 0;
                            StreamReader sr = new StreamReader(stream);
                            // The body is signed exactly as received.
                            parameterStr = sr.ReadToEnd();
                            break;
                        //Get请求
                        case "GET":
                            IDictionary<string, string> requestDict = new Dictionary<string, string>();
                            // A key repeated in the query arrives once with its values joined by
                            // commas, so the dictionary never gets a duplicate.
                            for (int i = 0; i < queryString.Count; i++)
                            {
                                var key = queryString.Keys[i];
                                // A parameter without a name ("?a=1&b") has a null key, which is not signed.
                                if (key != null)
                                {
                                    requestDict.Add(key, queryString[key]);
                                }
                            }

                            // Parameters are ordered by key and joined as key then value: ?z=9&m=x
                            // gives "mxz9".
                            IDictionary<string, string> sortedDict = new SortedDictionary<string, string>(requestDict);
                            var queryEnumerator = sortedDict.GetEnumerator();
                            StringBuilder buffer = new StringBuilder();
                            while (queryEnumerator.MoveNext())
                            {
                                string key = queryEnumerator.Current.Key;
                                string value = queryEnumerator.Current.Value;

                                if (!string.IsNullOrEmpty(key))
                                {
                                    buffer.Append(key).Append(value);
                                }
                            }
                            parameterStr = buffer.ToString();
                            break;
                        // Methods other than POST and GET end here with 405.
                        default:
                            resultData = new ResultObj<Token>();
                            resultData.statusCode = (int)StatusCodeEnum._405;
                            resultData.info = EnumExtension.GetEnumText(StatusCodeEnum._405);
                            resultData.body = null;

                            actionContext.Response = HttpResponseExtension.toJson(JsonConvert.SerializeObject(resultData));
                            base.OnActionExecuting(actionContext);
                            return;
                    }
                    #endregion

                    #region 验签
                    // With the token empty, the check rests on timestamp, nonce, staff id,
                    // parameters and signature; a mismatch gives 406.
                    if (!SignExtension.Validate(timeStamp, nonceStr, sId, "", parameterStr, signature))
                    {
                        resultData = new ResultObj<Token>();
                        resultData.statusCode = (int)StatusCodeEnum._406;
                        resultData.info = EnumExtension.GetEnumText(StatusCodeEnum._406);
                        resultData.body = null;

                        actionContext.Response = HttpResponseExtension.toJson(JsonConvert.SerializeObject(resultData));
                        base.OnActionExecuting(actionContext);
                    }
                    else
                    {
                        base.OnActionExecuting(actionContext);
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Action执行之后
        /// </summary>
        /// <param name="actionExecutedContext"></param>
        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            base.OnActionExecuted(actionExecutedContext);
        }
    }
}

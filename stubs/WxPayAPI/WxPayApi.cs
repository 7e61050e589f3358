// Stand-in for the WeChat Pay SDK's WxPayApi (namespace WxPayAPI), a billing service that is not
// to be reached here: Transfers (company payment to a user's WeChat balance) calls no network. It
// checks the request's signature and answers every transfer unpaid for lack of balance; only a
// test may make it pay, by setting PayForTests.
using System;

namespace WxPayAPI
{
    public class WxPayApi
    {
        /// <summary>When true (set only by a test's own call), transfers are answered as paid.</summary>
        public static bool PayForTests { get; set; }

        /// <summary>
        /// Answers as the transfers service does: return_code FAIL with "签名错误" when the sign does
        /// not match the fields; otherwise return_code SUCCESS with result_code FAIL, err_code
        /// NOTENOUGH ("余额不足"), or result_code SUCCESS with a payment number when PayForTests.
        /// timeOut (seconds) is unused: nothing is sent.
        /// </summary>
        public static WxPayData Transfers(WxPayData inputObj, int timeOut = 6)
        {
            var result = new WxPayData();
            if (!inputObj.IsSet("sign") || Convert.ToString(inputObj.GetValue("sign")) != inputObj.MakeSign())
            {
                result.SetValue("return_code", "FAIL");
                result.SetValue("return_msg", "签名错误");
                return result;
            }

            result.SetValue("return_code", "SUCCESS");
            result.SetValue("return_msg", "");
            result.SetValue("mch_appid", inputObj.GetValue("mch_appid"));
            result.SetValue("mchid", inputObj.GetValue("mchid"));
            result.SetValue("device_info", inputObj.GetValue("device_info"));
            result.SetValue("nonce_str", Guid.NewGuid().ToString("N"));
            if (PayForTests)
            {
                result.SetValue("result_code", "SUCCESS");
                result.SetValue("partner_trade_no", inputObj.GetValue("partner_trade_no"));
                result.SetValue("payment_no", DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N").Substring(0, 14));
                result.SetValue("payment_time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            else
            {
                result.SetValue("result_code", "FAIL");
                result.SetValue("err_code", "NOTENOUGH");
                result.SetValue("err_code_des", "余额不足");
            }
            return result;
        }
    }
}

// Stand-in for the WeChat Pay SDK's WxPayData (namespace WxPayAPI), which is not to be had here:
// the request/response fields of a WeChat Pay call, kept sorted by key, and their signature.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace WxPayAPI
{
    public class WxPayData
    {
        /// <summary>Used when appSettings has no "WxPayKey".</summary>
        private const string PlaceholderKey = "YOUR_MCH_KEY";

        // Ordinal order is the ASCII order the signature needs.
        private readonly SortedDictionary<string, object> values = new SortedDictionary<string, object>(StringComparer.Ordinal);

        public void SetValue(string key, object value)
        {
            values[key] = value;
        }

        /// <summary>The value, or null when the key is not set.</summary>
        public object GetValue(string key)
        {
            object value;
            values.TryGetValue(key, out value);
            return value;
        }

        public bool IsSet(string key)
        {
            object value;
            return values.TryGetValue(key, out value) && value != null;
        }

        /// <summary>
        /// WeChat Pay's MD5 signature: the non-empty fields other than "sign", sorted by key in ASCII
        /// order, joined as "k=v&amp;k=v", then "&amp;key=" and the merchant key; MD5 of its UTF-8
        /// bytes in upper-case hex.
        /// </summary>
        public string MakeSign()
        {
            string text = string.Join("&", values
                .Where(kv => kv.Key != "sign" && !string.IsNullOrEmpty(Text(kv.Value)))
                .Select(kv => kv.Key + "=" + Text(kv.Value)));
            text += "&key=" + MerchantKey();
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                return string.Concat(hash.Select(b => b.ToString("X2")));
            }
        }

        private static string Text(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static string MerchantKey()
        {
            string key = ConfigurationManager.AppSettings["WxPayKey"];
            return string.IsNullOrEmpty(key) ? PlaceholderKey : key;
        }
    }
}

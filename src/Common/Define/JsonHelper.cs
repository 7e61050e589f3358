using Newtonsoft.Json;

namespace Common.Define
{
    /// <summary>
    /// Json 帮助类
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// 反序列化
        /// </summary>
        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}

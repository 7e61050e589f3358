/*
 * Result holders: one pairs an openId with session_key and phone, the other a userId with shopId.
 */
namespace torvefen.Models.ResultModel
{
    public class GetOpenIdResult
    {
        public string openId { get; set; }
        public string session_key { get; set; }

        public string phone { get; set; }
    }
    public class AuthorizationResult
    {
        public int userId { get; set; }
        public int shopId { get; set; }
    }

}

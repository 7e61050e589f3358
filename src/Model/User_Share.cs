/*
 * User_Share table row in velroVikEntities; shareType is a plain int and the insert time is a
 * string.
 */
namespace Model
{
    /// <summary>
    /// 用户分享
    /// </summary>
    public class User_Share
    {
        public int id { get; set; }
        public int userId { get; set; }
        public int lUserId { get; set; }
        public int shareType { get; set; }
        public string insDateTime { get; set; }
    }
}

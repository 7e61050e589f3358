/*
 * User_Rela table row; each side is held twice, as userId with openId and as lUserId with lOpenId.
 */
namespace Model
{
    /// <summary>
    /// 用户推荐关系
    /// </summary>
    public class User_Rela
    {
        public int id { get; set; }
        public int userId { get; set; }
        public string openId { get; set; }
        public int lUserId { get; set; }
        public string lOpenId { get; set; }
        public string insDateTime { get; set; }
    }
}

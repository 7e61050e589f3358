/*
 * User_Users table row in velroVikEntities; footPrint's list joins it on AD_Records.userId and
 * searches nickName with LIKE. sex is an int, state is nullable and insDateTime is a string.
 */
namespace Model
{
    /// <summary>
    /// 用户
    /// </summary>
    public class User_Users
    {
        public int id { get; set; }
        public string openId { get; set; }
        public string tcNO { get; set; }
        public string nickName { get; set; }
        public string headPic { get; set; }
        public string phone { get; set; }
        public int sex { get; set; }
        public string country { get; set; }
        public string prov { get; set; }
        public string city { get; set; }
        public int? state { get; set; }
        public string insDateTime { get; set; }
    }
}

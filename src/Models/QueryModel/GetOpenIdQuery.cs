/*
 * Data holders: one carries a code string, the other a user's profile fields.
 */
namespace velroVik.Models.QueryModel
{
    public class GetOpenIdQuery
    {
        public string code { get; set; }
    }
    public class AuthorizationUsersQuery
    {
        /// <summary>
        /// Public fields here, not properties like code above.
        /// </summary>
        public string openId;

        public string headPic;

        public string phone;

        public string nickName;

        public string country;

        public string prov;

        public string city;
    }
}

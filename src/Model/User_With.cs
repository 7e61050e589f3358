/*
 * User_With table row; state is nullable, and both insDateTime and passDateTime are kept as
 * strings.
 */
namespace Model
{
    /// <summary>
    /// 用户提现
    /// </summary>
    public class User_With
    {
        public int id { get; set; }
        public int userId { get; set; }
        public decimal amount { get; set; }
        public int? state { get; set; }
        public string insDateTime { get; set; }
        public string passDateTime { get; set; }
    }
}

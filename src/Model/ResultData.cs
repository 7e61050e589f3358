/*
 * Three response shapes with the same statusCode and info fields, differing only in body: any
 * object, an int that defaults to 0, or a typed T.
 */
namespace Model
{
    /// <summary>
    /// 接口返回结果
    /// </summary>
    public class ResultData
    {
        public int statusCode { get; set; }
        public string info { get; set; }
        public object body { get; set; }
    }

    /// <summary>
    /// 接口返回结果（body 为整数）
    /// </summary>
    public class ResultDataInt
    {
        public int statusCode { get; set; }
        public string info { get; set; }
        public int body { get; set; }
    }

    /// <summary>
    /// 接口返回结果（body 为对象）
    /// </summary>
    public class ResultObj<T>
    {
        public int statusCode { get; set; }
        public string info { get; set; }
        public T body { get; set; }
    }
}

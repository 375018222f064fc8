/*
 * A plain data holder with an integer id and seven string fields, and no behaviour.
 */
namespace CDView
{
    /// <summary>
    /// 卷内目录的一条记录
    /// </summary>
    public class C_Juan
    {
        public int id;
        public string 档号;
        public string 顺序号;
        public string 文号;
        public string 产权人;
        public string 题名;
        public string 日期;
        public string 页号;
    }
}

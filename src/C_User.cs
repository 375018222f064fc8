/*
 * A plain field-only record: two integer IDs, the integer 激活 flag and five string fields.
 */
namespace CDView
{
    /// <summary>
    /// 用户表的一个用户
    /// </summary>
    public class C_User
    {
        public int 用户ID;
        public string 用户登录名;
        public string 用户姓名;
        public string 用户密码;
        public string 功能权限;
        public int 部门ID;
        // 账户状态：1 激活，0 停用
        public int 激活;
        public string 浏览权限;
    }
}

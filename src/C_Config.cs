/*
 * Static settings shared program-wide: the connection string, read from appSettings key conStr
 * when the class is first used, a command timeout of 30, and current-user fields.
 */
using System.Configuration;

namespace CDView
{
    /// <summary>
    /// 系统设置和当前登录用户
    /// </summary>
    public class C_Config
    {
        // SQL Server 连接串，取自程序的配置文件
        public static string conStr = ConfigurationManager.AppSettings["conStr"];
        public static int appCommandTimeOut = 30;
        public static string appUser = "-";
        public static int appUserID = -1;
        public static string appRight = "0";
        public static string appUserRealName;
        public static string appUserDeptment;
        public static string appArchTypeRight;
    }
}

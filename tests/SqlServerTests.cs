using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace CDView.Tests
{
    // MDBData's SQL Server calls, through the stand-in to MariaDB, with the program's own conStr.
    public class SqlServerTests
    {
        readonly MDBData mdb = new MDBData("unused.mdb");
        readonly string mark = Guid.NewGuid().ToString("N").Substring(0, 8);

        static object Scalar(string sql, params object[] values)
        {
            using (var c = new SqlConnection(C_Config.conStr))
            {
                var cmd = new SqlCommand(sql, c);
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
                c.Open();
                return cmd.ExecuteScalar();
            }
        }

        C_User NewUser()
        {
            var user = new C_User { 用户登录名 = "u" + mark, 用户姓名 = "张三", 用户密码 = "pw1", 功能权限 = "110", 部门ID = 1, 激活 = 1, 浏览权限 = "1,3" };
            user.用户ID = mdb.InsertUser(user);
            Assert.True(user.用户ID > 0);
            return user;
        }

        static List<string> SignIn(MDBData mdb, string user, string pwd, bool expected)
        {
            return Dialogs.Ok(() => Assert.Equal(expected, mdb.SignIn(user, pwd)));
        }

        [Fact]
        public void TestSqlConnection_GoodCredentials_AndWrongPasswordShowsTheServersMessage()
        {
            string server = new SqlConnectionStringBuilder(C_Config.conStr).DataSource;
            Assert.True(mdb.TestSqlConnection(server, "cdview", "cdview", "cdview"));
            bool ok = true;
            var shown = Dialogs.Ok(() => ok = mdb.TestSqlConnection(server, "cdview", "cdview", "wrong"));
            Assert.False(ok);
            Assert.Contains("Login failed for user 'cdview'", Assert.Single(shown));
        }

        [Fact]
        public void SignIn_FillsTheConfig_RefusesAnAccountInUse_AndSignOutFreesIt()
        {
            var user = NewUser();
            Assert.Empty(SignIn(mdb, user.用户登录名, "pw1", true));
            Assert.Equal(user.用户登录名, C_Config.appUser);
            Assert.Equal(user.用户ID, C_Config.appUserID);
            Assert.Equal("110", C_Config.appRight);
            Assert.Equal("张三", C_Config.appUserRealName);
            Assert.Equal("档案室", C_Config.appUserDeptment);
            Assert.Equal("1,3", C_Config.appArchTypeRight);

            Assert.Equal(new[] { "当前帐号正在使用，无法登录系统！" }, SignIn(new MDBData("unused.mdb"), user.用户登录名, "pw1", false));
            mdb.SignOut();
            Assert.Equal("-", C_Config.appUser);
            Assert.Equal(-1, C_Config.appUserID);
            Assert.Empty(SignIn(mdb, user.用户登录名, "pw1", true));
            mdb.SignOut();
            Assert.Equal(new[] { "错误的帐号和密码！" }, SignIn(mdb, user.用户登录名, "wrong", false));
        }

        [Fact]
        public void UpdateUser_ChangesWhatSignInReads_AndAnInactiveAccountIsRefused()
        {
            var user = NewUser();
            Assert.Equal(0, mdb.InsertUser(user));
            user.用户姓名 = "李四";
            user.用户密码 = "pw2";
            user.功能权限 = "001";
            user.浏览权限 = "2";
            Assert.Equal(1, mdb.UpdateUser(user));
            Assert.Equal(new[] { "错误的帐号和密码！" }, SignIn(mdb, user.用户登录名, "pw1", false));
            Assert.Empty(SignIn(mdb, user.用户登录名, "pw2", true));
            Assert.Equal("李四", C_Config.appUserRealName);
            Assert.Equal("001", C_Config.appRight);
            Assert.Equal("2", C_Config.appArchTypeRight);
            mdb.SignOut();

            user.激活 = 0;
            Assert.Equal(1, mdb.UpdateUser(user));
            Assert.Equal(new[] { "此帐号未被激活，无法登录系统！" }, SignIn(mdb, user.用户登录名, "pw2", false));
        }
    }
}

/*
 * Runs MDBData's SQL Server operations against the live database named by C_Config.conStr and
 * checks each result twice: through MDBData's own return values and through direct queries made by
 * Scalar. Each test instance gets a fresh random mark, and the mark is appended to the keys it
 * inserts, so assertions pick out only that test's rows in shared tables. Sign-in checks go
 * through Dialogs.Ok, which returns the texts of the dialogs shown while its action ran. They also
 * read back the static C_Config fields that a successful SignIn fills. The pool test changes
 * C_Config.conStr and puts it back in a finally block.
 */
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
        /// <summary>
        /// The first eight hex digits of a new Guid, for example "3f9a1c02". xUnit builds a new
        /// instance for each test, so each test gets its own mark.
        /// </summary>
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

        /// <summary>
        /// The login name comes from the mark, so each test inserts a distinct user. InsertUser
        /// returns the new ID, which later updates and sign-ins rely on.
        /// </summary>
        C_User NewUser()
        {
            var user = new C_User { 用户登录名 = "u" + mark, 用户姓名 = "张三", 用户密码 = "pw1", 功能权限 = "110", 部门ID = 1, 激活 = 1, 浏览权限 = "1,3" };
            user.用户ID = mdb.InsertUser(user);
            Assert.True(user.用户ID > 0);
            return user;
        }

        static List<string> SignIn(MDBData mdb, string user, string pwd, bool expected)
        {
            // The assertion on SignIn's result runs inside Dialogs.Ok. An empty returned list
            // means SignIn showed no dialog.
            return Dialogs.Ok(() => Assert.Equal(expected, mdb.SignIn(user, pwd)));
        }

        [Fact]
        public void TestSqlConnection_GoodCredentials_AndWrongPasswordShowsTheServersMessage()
        {
            // Takes the server from the configured connection string, so the check reaches the
            // same server the other tests use.
            string server = new SqlConnectionStringBuilder(C_Config.conStr).DataSource;
            Assert.True(mdb.TestSqlConnection(server, "cdview", "cdview", "cdview"));
            bool ok = true;
            // ok starts as true, so the Assert.False below proves the call really returned false.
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

            // A separate MDBData instance is refused while the first one is signed in, so the
            // in-use state is not held by the first instance.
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
            // A second insert with the same login name returns 0 instead of a new ID.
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

            // Only the active flag changes here. The password pw2 is still correct, so the refusal
            // below comes from the flag alone.
            user.激活 = 0;
            Assert.Equal(1, mdb.UpdateUser(user));
            Assert.Equal(new[] { "此帐号未被激活，无法登录系统！" }, SignIn(mdb, user.用户登录名, "pw2", false));
        }
        int NewJuan(string 档号, int projectID, int imageID)
        {
            // Inserts the catalogue row directly, with aid built as 档号 plus "-aid". @@IDENTITY is
            // converted to int and returned as the row ID.
            return Convert.ToInt32(Scalar("insert 卷内目录(档号,aid,projectID,imageID) values(@p0,@p1,@p2,@p3);select ID=@@IDENTITY;", 档号, 档号 + "-aid", projectID, imageID));
        }

        [Fact]
        public void Catalogue_Update_Exists_Count_List_AndDelete()
        {
            // Derives a project number from the mark, so counts by projectID see only the two rows
            // this test inserts.
            int project = Math.Abs(mark.GetHashCode());
            int id = NewJuan("A" + mark, project, 0);
            NewJuan("B" + mark, project, 0);
            Assert.True(mdb.existAid("A" + mark));
            Assert.False(mdb.existAid("none" + mark));
            // Here updateJuanData returns 0 when the row changes; the query below confirms the new
            // 题名 was stored under the new 档号.
            Assert.Equal(0, mdb.updateJuanData(new C_Juan { id = id, 档号 = "C" + mark, 顺序号 = "2", 文号 = "文1", 产权人 = "人", 题名 = "题名一", 日期 = "2020", 页号 = "5" }));
            Assert.Equal("题名一", Scalar("select 题名 from 卷内目录 where 档号=@p0", "C" + mark));
            Assert.Equal(2, mdb.countJuanData("select count(*) from 卷内目录 where projectID=" + project));
            // Each item is a string[] whose first element is the aid, returned in insert order.
            Assert.Equal(new[] { "A" + mark + "-aid", "B" + mark + "-aid" }, mdb.getAidByProjectID(project).Cast<string[]>().Select(a => a[0]));

            // A 完成情况 row that points at the catalogue row, so the test also checks that
            // deleteJuanData removes this dependent row.
            Scalar("insert 完成情况(juanID) values(@p0)", id);
            Assert.Equal(0, mdb.deleteJuanData(id));
            Assert.Equal(0, Scalar("select count(*) from 卷内目录 where id=@p0", id));
            Assert.Equal(0, Scalar("select count(*) from 完成情况 where juanID=@p0", id));
            Assert.Equal(1, mdb.DeleteJuanBy档号("B" + mark));
            Assert.Equal(0, mdb.countJuanData("select count(*) from 卷内目录 where projectID=" + project));
        }

        [Fact]
        public void DeleteAllData_EmptiesTheTables()
        {
            NewJuan("A" + mark, 1, 0);
            mdb.InsertProject("项目" + mark, 1);
            mdb.InsertFile(new byte[] { 1 });
            mdb.InsertBrowserLog(1, 1);
            Scalar("insert D51(档号) values(@p0)", mark);
            // D52 and D53 got no rows here, yet the loop still checks that they end up empty.
            Assert.Equal(1, mdb.DeleteAllData());
            foreach (string table in new[] { "卷内目录", "项目名称", "图像文件", "浏览日志", "D51", "D52", "D53" })
                Assert.Equal(0, Scalar("select count(*) from " + table));
        }

        [Fact]
        public void DataTables_SaveAddedChangedAndDeletedRows()
        {
            // Inserts a and b, then loads them, renames a to c, deletes b and adds d. The update
            // must persist all three kinds of change, so the sorted read-back has to be exactly c,
            // d.
            void Save(string table, string column, Func<DataTable, bool> update)
            {
                Scalar("insert " + table + "(" + column + ") values(@p0),(@p1)", "a" + mark, "b" + mark);
                var dt = new DataTable();
                new SqlDataAdapter("select * from " + table + " where " + column + " like '%" + mark + "'", C_Config.conStr).Fill(dt);
                dt.Select(column + "='a" + mark + "'")[0][column] = "c" + mark;
                dt.Select(column + "='b" + mark + "'")[0].Delete();
                var row = dt.NewRow();
                row[column] = "d" + mark;
                dt.Rows.Add(row);
                Assert.Empty(Dialogs.Ok(() => Assert.True(update(dt))));
                var saved = new DataTable();
                new SqlDataAdapter("select " + column + " from " + table + " where " + column + " like '%" + mark + "' order by " + column, C_Config.conStr).Fill(saved);
                Assert.Equal(new[] { "c" + mark, "d" + mark }, saved.Rows.Cast<DataRow>().Select(r => r[0]));
            }
            Save("卷内目录", "档号", mdb.UpdateJuanByDataTable);
            Save("D52", "档号", dt => mdb.UpdateYSByDataTable(dt, "D52"));
            Save("题名模板", "模板", mdb.UpdateTemplateByDataTable);
        }

        [Fact]
        public void InsertProject_GivesANewID_AndTheSameForTheSameNameAndType()
        {
            int id = mdb.InsertProject("项目" + mark, 2);
            Assert.True(id > 0);
            // The same name and type give back the existing ID, while a different type makes a new
            // project.
            Assert.Equal(id, mdb.InsertProject("项目" + mark, 2));
            Assert.Equal(id, mdb.getProjectID("项目" + mark, 2));
            Assert.NotEqual(id, mdb.InsertProject("项目" + mark, 3));
            // An unknown name gives 0.
            Assert.Equal(0, mdb.getProjectID("其他" + mark, 2));
        }

        [Fact]
        public void DeletesAndInserts_GiveTheirConnectionBack()
        {
            string conStr = C_Config.conStr;
            // A pool of two: a call that keeps its connection makes a later Open wait, then throw.
            C_Config.conStr += ";Max Pool Size=2;Connect Timeout=2";
            try
            {
                // Three rounds of five calls draw many times on a pool of two, so any call that
                // keeps its connection makes a later call time out.
                for (int i = 0; i < 3; i++)
                {
                    Assert.Equal(1, mdb.DeleteJuanBy档号("none" + mark));
                    Assert.True(mdb.InsertProject("项目" + mark, 5) > 0);
                    Assert.True(mdb.InsertFile(new byte[] { 1 }) > 0);
                    Assert.True(mdb.InsertBrowserLog(1, 1) > 0);
                    Assert.Equal(1, mdb.DeleteAllData());
                }
            }
            finally { C_Config.conStr = conStr; }
        }

        [Fact]
        public void InsertBrowserLog_GivesGrowingIDs()
        {
            int first = mdb.InsertBrowserLog(1, 2);
            Assert.True(first > 0);
            Assert.True(mdb.InsertBrowserLog(1, 3) > first);
        }

        [Fact]
        public void ImageFiles_ComeBackThroughTheCatalogueRow()
        {
            // i*7 wraps modulo 256, so i = 40 gives 280 and then 24. The 100000 bytes check that
            // the whole blob comes back unchanged.
            var bytes = Enumerable.Range(0, 100000).Select(i => (byte)(i * 7)).ToArray();
            int juan = NewJuan("A" + mark, 0, mdb.InsertFile(bytes));
            Assert.Equal(bytes, mdb.getImageFile(juan));
            // An ID with no row yields an empty array rather than null.
            Assert.Empty(mdb.getImageFile(-1));
        }
    }
}

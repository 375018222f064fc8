/*
 * Tests MDBData's read methods on a small SQLite file. xUnit calls the constructor before each
 * test: it deletes the file in the temp folder, rebuilds it with six tables, and opens one MDBData
 * on it, which Dispose closes after the test. Rows are inserted out of order, so each assertion
 * also shows which sort a method applies. Column and First turn a result into one comma-joined
 * string: a table column, or the first element of each string array.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using Xunit;

namespace CDView.Tests
{
    // The Access reads, on a small file made here (SQLite stands in for the .mdb).
    public class AccessTests : IDisposable
    {
        /// <summary>
        /// One fixed path for every test; each construction deletes it first, so no test sees
        /// another's dropped tables or changes.
        /// </summary>
        static readonly string file = Path.Combine(Path.GetTempPath(), "cdview-access.db");
        readonly MDBData mdb;

        public AccessTests()
        {
            File.Delete(file);
            using (var c = new SqliteConnection("Data Source=" + file))
            {
                c.Open();
                new SqliteCommand(@"
create table 档案类型(id integer primary key, 档案类型 text, 类型序号 integer);
insert into 档案类型 values(1,'文书',3),(2,'基建',1),(3,'会计',2);
create table 卷内目录(id integer primary key, aid text, sequenceID integer, fileCode text, person text, title text, datevalue text, pageNo text, remark text);
insert into 卷内目录 values(1,'A2',2,'','','t4','','',''),(2,'A1',2,'','','t2','','',''),(3,'A2',1,'','','t3','','',''),(4,'A1',1,'','','t1','','','');
create table [database](aid text, sequenceID integer, title text);
insert into [database] values('A1',2,'d2'),('A2',1,'x'),('A1',1,'d1');
create table detail as select * from [database];
create table file(项目名称 text, 档案类型 integer, 顺序号 integer, 题名 text);
insert into file values('P1',1,2,'f2'),('P2',2,1,'g1'),('P1',1,1,'f1'),('P1',1,3,'f3');
create table D51(档号 text, 内容 text);
insert into D51 values('B',  'b'),('A','a1'),('A','a2');", c).ExecuteNonQuery();
            }
            mdb = new MDBData(file);
        }

        public void Dispose() { mdb.Dispose(); }

        static string Column(DataTable table, string column)
        {
            return string.Join(",", table.Rows.Cast<DataRow>().Select(r => r[column]));
        }

        static string First(ArrayList list)
        {
            return string.Join(",", list.Cast<string[]>().Select(a => a[0]));
        }

        [Fact]
        public void GetJuanData_RunsTheSql_AndBadSqlGivesNull()
        {
            Assert.Equal("t4,t2,t3,t1", Column(mdb.GetJuanData("select title from 卷内目录 order by id").Tables[0], "title"));
            // Bad SQL is expected to come back as null rather than throw.
            Assert.Null(new MDBData(file).GetJuanData("select nothing from nowhere"));
        }

        [Fact]
        public void GetDataBySql_Empty_Where_AndBareCondition()
        {
            // Blank, a where clause and a bare condition are all accepted, and rows come in aid
            // then sequenceID order, not id order: A1/1 t1, A1/2 t2, A2/1 t3, A2/2 t4.
            Assert.Equal("t1,t2,t3,t4", Column(mdb.getDataBySql(" "), "title"));
            Assert.Equal("t3,t4", Column(mdb.getDataBySql("where aid='A2'"), "title"));
            Assert.Equal("t1,t2", Column(mdb.getDataBySql("aid='A1'"), "title"));
        }

        [Fact]
        public void GetDataByAid_TakesTheAidsRowsInSequence()
        {
            // Only the database table and its copy detail hold d titles; sequenceID 1 comes first
            // though it was inserted last.
            Assert.Equal("d1,d2", Column(mdb.getDataByAid("title", "A1"), "title"));
        }

        [Fact]
        public void GetAnDataByAid_TakesTheProjectsFilesInOrder()
        {
            // Only P1's three rows, ordered by the passed column 顺序号: f1,f2,f3 from the inserted
            // order f2,f1,f3.
            Assert.Equal("f1,f2,f3", Column(mdb.getAnDataByAid("题名", "P1", "项目名称", "顺序号"), "题名"));
        }

        [Fact]
        public void ArchTypes_ByIdAndByTheirOrderNumber()
        {
            Assert.Equal("文书,基建,会计", Column(mdb.getAllArchTypes(), "档案类型"));
            // getAllArchTypes keeps id order, while GetArchTypesByUser sorts by 类型序号 (3,1,2 gives
            // 基建,会计,文书) and returns each row as id, name and order number, all strings.
            var types = mdb.GetArchTypesByUser().Cast<string[]>().ToList();
            Assert.Equal("基建,会计,文书", string.Join(",", types.Select(t => t[1])));
            Assert.Equal(new[] { "2", "基建", "1" }, types[0]);
        }

        [Fact]
        public void GetProjectByArchType_ListsEachProjectOnce()
        {
            // file has three P1 rows of type 1, yet one P1 entry is expected; P2 is type 2 and is
            // left out.
            Assert.Equal("P1", First(mdb.getProjectByArchType(1)));
        }

        [Fact]
        public void GetYSDataBySql_WithAndWithoutCondition()
        {
            var fields = new ArrayList { "题名", "顺序号" };
            // With no condition, all four rows sort by 顺序号 then 题名: f1 and g1 share 1, then f2 and
            // f3 follow.
            Assert.Equal("f1,g1,f2,f3", Column(mdb.getYSDataBySql(fields, "", "顺序号,题名"), "题名"));
            Assert.Equal("f3,f2,f1", Column(mdb.getYSDataBySql(fields, "where 档案类型=1", "顺序号 desc"), "题名"));
        }

        [Fact]
        public void ReadYSData_TakesTheRowsOfOneAid()
        {
            Assert.Equal("a1,a2", Column(mdb.readYSData("D51", "内容", "A").Tables[0], "内容"));
        }

        [Fact]
        public void FromAccess_ReadsAnotherFileInOrder()
        {
            Assert.Equal("d1,d2,x", Column(mdb.getDataFromAccess(file), "title"));
            Assert.Equal("a1,a2,b", Column(mdb.getYSDataFromAccess(file, "D51"), "内容"));
        }

        [Fact]
        public void AFailedRead_ClosesTheFile_SoTheNextReadOpensIt()
        {
            using (var c = new SqliteConnection("Data Source=" + file))
            {
                c.Open();
                // Dropping these tables through a second connection makes the later reads that use
                // them fail, while 卷内目录 stays for the final read.
                new SqliteCommand("drop table 档案类型; drop table file;", c).ExecuteNonQuery();
            }
            Assert.Null(mdb.GetJuanData("select nothing from nowhere"));
            Assert.Null(mdb.getDataBySql("nothing=1"));
            Assert.Null(mdb.getDataByAid("nothing", "A1"));
            Assert.Null(mdb.getAnDataByAid("题名", "P1", "项目名称", "顺序号"));
            Assert.Null(mdb.getAllArchTypes());
            Assert.Null(mdb.getYSDataBySql(new ArrayList { "题名" }, "", "题名"));
            Assert.Null(mdb.readYSData("nowhere", "内容", "A"));
            // The two list readers each show one message on failure, answered by Dialogs.Ok, and
            // return an empty list rather than null.
            Assert.Equal(2, Dialogs.Ok(() => { Assert.Empty(mdb.GetArchTypesByUser()); Assert.Empty(mdb.getProjectByArchType(1)); }).Count);
            // A read after all those failures still succeeds, so each failed read must leave the
            // file closed for the next one to reopen.
            Assert.Equal("t1,t2", Column(mdb.getDataBySql("aid='A1'"), "title"));
        }

        [Fact]
        public void Encrypt_DecryptGivesTheTextBack()
        {
            string hex = mdb.Encrypt("密码 pwd1", "ENCRYPTION_KEY");
            // Output is expected as uppercase hex whose length is a multiple of 16 characters.
            Assert.Matches("^([0-9A-F]{16})+$", hex);
            Assert.Equal("密码 pwd1", mdb.Decrypt(hex, "ENCRYPTION_KEY"));
            Assert.NotEqual(hex, mdb.Encrypt("密码 pwd1", "OTHERKEY"));
        }
    }
}

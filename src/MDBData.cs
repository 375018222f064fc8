/*
 * Wraps two data stores: an Access file reached through the shared OleDb connection built in the
 * constructor, and a SQL Server database reached through new SqlConnections built mostly from
 * C_Config.conStr inside each method. Most OleDb readers open the shared connection, refill the
 * shared adapter and DataSet fields, and close it again, so their calls must not overlap and must
 * come before Dispose, which nulls the connection. The SQL Server methods handle sign-in and
 * sign-out against 用户表 and stored procedures, and writes to catalogue, user, project, log and
 * image tables. They also push DataTables through SqlCommandBuilder. Sign-in stores the user's
 * identity and rights in static C_Config fields, which SignOut resets, and passwords are stored
 * and compared in the hex DES form produced by Encrypt.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
namespace CDView
{   
	/// <summary>
	/// Summary description for MDBData.
	/// </summary>
	public class MDBData
	{
		/// <summary>
		/// The shared Access connection created by the constructor. Most OleDb methods open it on
		/// entry and close it before returning, so it must be closed when they are called, and it
		/// is null after Dispose.
		/// </summary>
		public OleDbConnection conn=null;	
		/// <summary>
		/// Rebuilt by each shared-connection OleDb query; only the adapter of the latest query is
		/// kept.
		/// </summary>
		public OleDbDataAdapter  da;
		/// <summary>
		/// Replaced with a new DataSet by each shared-connection query. Tables returned earlier
		/// stay with the DataSet that filled them, so a later call does not clear them.
		/// </summary>
		public DataSet  ds=new DataSet();			
		public MDBData(string mdbFilePath)
		{						
			conn = null;																						
			// The Jet 4.0 provider reads .mdb files. The path goes into the string as given, and
			// the connection is not opened here, so a wrong path only shows up at the first Open.
			string strConnection =" Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + mdbFilePath + ";";
			conn = new OleDbConnection(strConnection);			 			
		}

        /// <summary>
        /// 项目连接SQL数据库
        /// </summary>
        /// <param name="server"></param>
        /// <param name="database"></param>
        /// <param name="uid"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        public bool TestSqlConnection(string server,string database,string uid,string pwd)
        {
            bool isSuccess = false;
            // Uses SQL Server authentication with the given user id and password; the string is
            // built from the four arguments, not from C_Config.conStr.
            SqlConnection  connection = new SqlConnection("server=" + server + ";database=" + database + ";uid=" + uid + ";pwd=" + pwd);
            try
            {
                // Opening is the whole test: the connection is closed at once and no query runs.
                // On failure the exception message is shown in a box and false is returned.
                connection.Open();
                connection.Close();
                isSuccess = true;
            }            
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            return isSuccess;

        }
        #region 查询用户

        /// <summary>
        /// Checks name and password against 用户表 joined to 部门表, then asks the SignIn(string)
        /// overload whether the name is already in use. Only an active, unused account fills the
        /// C_Config session fields and returns true.
        /// </summary>
        public bool SignIn(string userName, string Pwd)
        {
            bool Success = false;
            // Stored passwords are in the hex DES form, so the typed password is encrypted before
            // the comparison; an empty password stays empty.
            Pwd = Enc(Pwd);
            SqlConnection connection = new SqlConnection(C_Config.conStr);
            // Column order matters because the reader below fetches by index: 0 功能权限, 1 用户登录名, 2
            // 账户状态, 3 用户ID, 4 用户姓名, 5 浏览权限, 6 部门名称.
            string SqlString = "select a.功能权限,a.用户登录名, a.账户状态,a.用户ID,a.用户姓名,a.浏览权限,b.部门名称 " +
                "from 用户表 a,部门表 b where b.部门ID=a.部门ID and a.用户登录名=@userName and a.用户密码=@pwd";
            try
            {
                connection.Open();
                SqlCommand dbCommand = connection.CreateCommand();
                dbCommand.CommandText = SqlString;
                dbCommand.Parameters.AddWithValue("@userName", userName ?? "");
                dbCommand.Parameters.AddWithValue("@pwd", Pwd ?? "");
                SqlDataReader dataReader = dbCommand.ExecuteReader();

                if (dataReader.Read())
                {
                    string szUser = dataReader.GetValue(1).ToString();
                    // 账户状态 is unboxed straight to Boolean, so the column must come back as a bit
                    // value; a NULL or another type throws, and the catch returns false.
                    if (!((Boolean)dataReader.GetValue(2)))
                    {
                        MessageBox.Show("此帐号未被激活，无法登录系统！");
                    }
                    else
                    { 
                        // The overload runs proc_find_temptable for the login name read from the
                        // row, not the typed one.
                        if (this.SignIn(szUser))
                        {
                            Success = true;
                            C_Config.appUser = szUser;
                            // 用户ID is unboxed as int, so the column must be a SQL int.
                            C_Config.appUserID = (int)dataReader.GetValue(3);
                            C_Config.appRight = dataReader.GetValue(0).ToString();
                            C_Config.appUserRealName = dataReader.GetValue(4).ToString();
                            C_Config.appUserDeptment = dataReader.GetValue(6).ToString();
                            C_Config.appArchTypeRight = dataReader.GetValue(5).ToString();
                        }
                        else
                        {
                            MessageBox.Show("当前帐号正在使用，无法登录系统！");
                        }
                    }
                }
                else
                {
                    // A failed match first runs SignOut, which clears the temp-table entry for
                    // whichever user C_Config currently holds and resets the session fields,
                    // before the message is shown.
                    SignOut();
                    MessageBox.Show("错误的帐号和密码！");
                }
                dbCommand.Dispose();
                connection.Close();
                dataReader.Close();
                dataReader.Dispose();
            }
            catch (Exception ex)
            {
                // Any database error ends with false and only a debug trace; no message box is
                // shown on this path.
                connection.Close();
                Debug.WriteLine(ex.Message);
                return false;
            }
            return Success;
        }

        /// <summary>
        /// Removes the current user's entry through proc_del_temptable, then resets the session
        /// fields.
        /// </summary>
        public void SignOut()
        {
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
            System.Data.SqlClient.SqlConnection curConnection = new System.Data.SqlClient.SqlConnection(C_Config.conStr);
            try
            {
                // GetCommand supplies the connection and timeout; the connection is opened only
                // after the parameter is added.
                cmd = MDBData.GetCommand(curConnection, CommandType.StoredProcedure, "proc_del_temptable");

                SqlParameter prm   = new SqlParameter("@用户登录名", SqlDbType.NVarChar, 255);
                // Uses C_Config.appUser as it stands, which is "-" after an earlier sign-out.
                prm.Value = C_Config.appUser;
                cmd.Parameters.Add(prm);
                
                curConnection.Open();
                cmd.ExecuteNonQuery();
                cmd.Dispose();   
                curConnection.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
           
            // These resets follow the catch, so they run even when the procedure call fails;
            // appUserRealName, appUserDeptment and appArchTypeRight keep their old values.
            C_Config.appUser = "-";
            C_Config.appUserID = -1;
            C_Config.appRight = "0";
        }

        /// <summary>
        /// Asks proc_find_temptable whether a login name is already marked as in use. Returns true
        /// when the name is free; an error shows a message and returns false.
        /// </summary>
        public bool   SignIn(string 用户登录名)
        {
            bool Success = false;
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
            System.Data.SqlClient.SqlConnection curConnection = new System.Data.SqlClient.SqlConnection(C_Config.conStr);

            try
            {
                cmd = MDBData.GetCommand(curConnection, CommandType.StoredProcedure, "proc_find_temptable");

                SqlParameter prm = new SqlParameter("@用户登录名", SqlDbType.NVarChar, 255);
                prm.Value = 用户登录名;
                cmd.Parameters.Add(prm);
                // 返回值

               prm = new SqlParameter("@re", System.Data.SqlDbType.Int, 4);
               // The procedure reports through this output parameter, whose value can be read only
               // after ExecuteNonQuery.
               prm.Direction = System.Data.ParameterDirection.Output;

               cmd.Parameters.Add(prm);
                curConnection.Open();
                cmd.ExecuteNonQuery();
                // Only a value whose text is "1" means in use; any other value, including a NULL
                // output that prints as empty, gives true.
                Success = prm.Value.ToString() != "1";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            curConnection.Close();
            cmd.Dispose();

            return Success;
        }

        /// <summary>
        /// Shared factory for stored-procedure commands: it binds the connection without opening it
        /// and applies C_Config.appCommandTimeOut as the timeout in seconds. Callers add parameters
        /// and open the connection themselves.
        /// </summary>
        private static SqlCommand GetCommand(SqlConnection activeConnection, CommandType commandType, string commandText)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = activeConnection;
            cmd.CommandType = commandType;
            cmd.CommandText = commandText;
            cmd.CommandTimeout = C_Config.appCommandTimeOut;


            return cmd;
        }
        #endregion
										
        /// <summary>
        /// 释放数据连接
        /// </summary>
        public void Dispose()
        {
            // Only the shared Access connection is released, since SQL Server connections are
            // local to each method. After this, any method that uses conn throws
            // NullReferenceException.
            if( conn != null)
            {
                conn.Close();
                conn = null;
            }
        }
		
		/// <summary>
		/// 取得卷的数据
		/// </summary>
		/// <param name="sqlStr"></param>
		/// <returns></returns>
		public DataSet GetJuanData(string sqlStr)
		{			
			// Open is outside the try, so an open failure reaches the caller; sqlStr runs on the
			// Access file as given.
			conn.Open();
			da = new OleDbDataAdapter(sqlStr,conn);
			ds = new DataSet();	
			try
			{		
				
				da.Fill(ds);
				
			}
			catch(Exception ex)
			{
                // A failed fill leaves the ds field null as well as returning null.
                ds = null;
				Debug.WriteLine( ex.Message );
				conn.Close();
				return null;
			}
			
			conn.Close();
			
			return ds;
	
		}

        /// <summary>
        /// 删除卷内目录
        /// </summary>
        /// <param name="intID"></param>
        /// <returns></returns>
        public int deleteJuanData(int intID)
        {
            // Deletes one catalogue row by id, then its 完成情况 rows by juanID, in two separate
            // transactions. Returns 0 on success and -1 if the first delete fails, when nothing is
            // removed. Returns -2 if only the second fails, in which case the catalogue row is
            // already committed as deleted.
            int value = 0;
            SqlConnection dbConn = new SqlConnection(C_Config.conStr);
            SqlCommand dbCommand = new SqlCommand();

            // intID is an int, so its text holds only digits and an optional minus sign.
            string sqlStr = "delete from 卷内目录 where id="+intID.ToString()+"";
            dbConn.Open();
            SqlTransaction dbTrans = dbConn.BeginTransaction();
            dbCommand.Connection = dbConn;
            dbCommand.Transaction = dbTrans;
            dbCommand.CommandText = sqlStr;
            try
            {
                dbCommand.ExecuteNonQuery();
                dbTrans.Commit();
                dbCommand.Dispose();
                
            }
            catch (Exception ex)
            {
                dbTrans.Rollback();
                dbConn.Close();
                Console.WriteLine(ex.ToString());
                Console.WriteLine("Sorry, 卷内目录 can not be delete.");
                return -1;
            }
            // This is a new transaction on the still-open connection; the first one has already
            // committed and cannot be rolled back from here.
            dbTrans = dbConn.BeginTransaction();
            try
            {
                sqlStr = "delete from  完成情况 where juanID=" + intID.ToString() + "";
                dbCommand = new SqlCommand();
                dbCommand.Connection = dbConn;
                dbCommand.Transaction = dbTrans;
                dbCommand.CommandText = sqlStr;
                dbCommand.ExecuteNonQuery();
                dbTrans.Commit();
                dbCommand.Dispose();
                
            }
            catch (Exception ex)
            {
                dbTrans.Rollback();
                Console.WriteLine(ex.ToString());
                Console.WriteLine("Sorry, 完成情况 can not be delete.");
                value=-2;
            }
            dbConn.Close();
            return value;
        }

       

        /// <summary>
        /// 根据档号，删除卷内目录全部记录
        /// </summary>
        /// <param name="aid"></param>
        /// <returns></returns>
        public int DeleteJuanBy档号(string aid)
        {
            // Unlike deleteJuanData, success returns 1, and every row with the given 档号 is removed
            // by one statement; failure rolls back and returns -1. A null aid becomes an empty
            // string, which matches only rows whose 档号 is empty.
            int value = 1;
            SqlConnection dbConn = new SqlConnection(C_Config.conStr);
            SqlCommand dbCommand = new SqlCommand();

            string sqlStr = "delete from 卷内目录 where 档号=@aid";
            dbConn.Open();
            SqlTransaction dbTrans = dbConn.BeginTransaction();
            dbCommand.Connection = dbConn;
            dbCommand.Transaction = dbTrans;
            dbCommand.CommandText = sqlStr;
            dbCommand.Parameters.AddWithValue("@aid", aid ?? "");
            try
            {
                dbCommand.ExecuteNonQuery();
                dbTrans.Commit();
                dbCommand.Dispose();

            }
            catch (Exception ex)
            {
                dbTrans.Rollback();
                dbConn.Close();
                Console.WriteLine(ex.ToString());
                Console.WriteLine("Sorry, 卷内目录 can not be delete.");
                return -1;
            }
            dbConn.Close();
            return value;          
        }


		/// <summary>
		/// 清除全部数据
		/// </summary>
		public  int  DeleteAllData()
		{
			int value=1;
			SqlConnection dbConn=new SqlConnection(C_Config.conStr);
			SqlCommand dbCommand=new SqlCommand();		
			
			// Seven DELETE statements are sent as one batch inside one transaction, so either
			// every table is emptied or, on any error, the rollback keeps them all.
			string strSQL="delete from 卷内目录;delete from 项目名称;delete from 图像文件;delete from 浏览日志";
            strSQL += ";delete from D51;delete from D52;delete from D53";

			dbConn.Open();
			SqlTransaction dbTrans=dbConn.BeginTransaction();
			dbCommand.Connection=dbConn;
			dbCommand.Transaction=dbTrans;
			dbCommand.CommandText=strSQL;			
			try
			{
				dbCommand.ExecuteNonQuery();
				dbTrans.Commit();
				dbCommand.Dispose();
				
			}
			catch (Exception ex)
			{
				dbTrans.Rollback();
				dbConn.Close();
				Console.WriteLine(ex.ToString());
				Console.WriteLine("Sorry, 删除数据 can not be delete.");            
				return -1;
			}
			dbConn.Close();
			return value;
		}


		/// <summary>
		/// Updates the seven text columns of the 卷内目录 row chosen by juan.id. Returns 0 on success
		/// and -1 on error; the count of changed rows is not checked, so an id that matches nothing
		/// still gives 0.
		/// </summary>
		public int updateJuanData(C_Juan juan)
		{
			int value=0;
			SqlConnection dbConn=new SqlConnection(C_Config.conStr);
			SqlCommand dbCommand=new SqlCommand();	
			string strSQL="update 卷内目录 set 档号=@档号,顺序号=@顺序号,文号=@文号,产权人=@产权人,题名=@题名,日期=@日期,页号=@页号 where id=@id";
          
			dbConn.Open();
			SqlTransaction dbTrans=dbConn.BeginTransaction();
			dbCommand.Connection=dbConn;
			dbCommand.Transaction=dbTrans;
			dbCommand.CommandText=strSQL;			
			// Null fields are written as empty strings, not as database NULL.
			dbCommand.Parameters.AddWithValue("@档号", juan.档号 ?? "");
			dbCommand.Parameters.AddWithValue("@顺序号", juan.顺序号 ?? "");
			dbCommand.Parameters.AddWithValue("@文号", juan.文号 ?? "");
			dbCommand.Parameters.AddWithValue("@产权人", juan.产权人 ?? "");
			dbCommand.Parameters.AddWithValue("@题名", juan.题名 ?? "");
			dbCommand.Parameters.AddWithValue("@日期", juan.日期 ?? "");
			dbCommand.Parameters.AddWithValue("@页号", juan.页号 ?? "");
			dbCommand.Parameters.AddWithValue("@id", juan.id);
			try
			{
				dbCommand.ExecuteNonQuery();
				dbTrans.Commit();
				dbCommand.Dispose();
				
			}
			catch (Exception ex)
			{
				dbTrans.Rollback();
				Console.WriteLine(ex.ToString());
				Console.WriteLine("Sorry, 卷内目录 can not be update.");            
				return -1;
			}
            dbConn.Close();
            return value;
		}

        /// <summary>
        /// 更新录入人员信息
        /// </summary>
        /// <param name="cUser"></param>
        /// <returns></returns>
        public int UpdateUser(C_User cUser)
        {
            // Writes every editable user field for the row with the given 用户ID; returns 1 on
            // success and -1 after a rollback.
            int value = 1;
            SqlConnection dbConn = new SqlConnection(C_Config.conStr);
            SqlCommand dbCommand = new SqlCommand();
            string strSQL = "update 用户表 set 用户姓名=@用户姓名,用户密码=@用户密码,功能权限=@功能权限,";
            strSQL = strSQL + "部门ID=@部门ID,账户状态=@账户状态,浏览权限=@浏览权限 where 用户ID=@用户ID";

            dbConn.Open();
            SqlTransaction dbTrans = dbConn.BeginTransaction();
            dbCommand.Connection = dbConn;
            dbCommand.Transaction = dbTrans;
            dbCommand.CommandText = strSQL;
            dbCommand.Parameters.AddWithValue("@用户姓名", cUser.用户姓名 ?? "");
            // cUser.用户密码 must hold the plain password, because it is encrypted here on every
            // update; an empty password is stored as empty.
            dbCommand.Parameters.AddWithValue("@用户密码", Enc(cUser.用户密码) ?? "");
            dbCommand.Parameters.AddWithValue("@功能权限", cUser.功能权限 ?? "");
            // These numeric and boolean values are sent as strings and SQL Server converts them to
            // the column types; 激活 becomes "True" or "False".
            dbCommand.Parameters.AddWithValue("@部门ID", cUser.部门ID.ToString());
            dbCommand.Parameters.AddWithValue("@账户状态", cUser.激活.ToString());
            dbCommand.Parameters.AddWithValue("@浏览权限", cUser.浏览权限 ?? "");
            dbCommand.Parameters.AddWithValue("@用户ID", cUser.用户ID.ToString());
            try
            {
                dbCommand.ExecuteNonQuery();
                dbTrans.Commit();
                dbCommand.Dispose();

            }
            catch (Exception ex)
            {
                dbTrans.Rollback();
                Console.WriteLine(ex.ToString());
                Console.WriteLine("Sorry, 用户表 can not be update.");

                return -1;
            }
            dbConn.Close();
            return value;
        }

        /// <summary>
        /// 计算记录数
        /// </summary>
        /// <param name="sqlStr"></param>
        /// <returns></returns>
        public int countJuanData(string sqlStr)
        {
            // Runs a caller-supplied query and returns the first column of its first row as an
            // int, as from a "select count(*) ..." statement. Returns -1 when the query yields no
            // row and 0 on any error, so 0 alone does not separate an empty count from a failure.
            int value = 0;
            SqlConnection dbConn = new SqlConnection(C_Config.conStr);
            SqlCommand dbCommand = new SqlCommand();

            SqlDataReader dataReader = null;
            try
            {
                dbConn.Open();
                dbCommand = new SqlCommand(sqlStr, dbConn);
                dataReader = dbCommand.ExecuteReader();
                if (dataReader.Read())
                {
                   // The value is unboxed, so it must be a SQL int; a bigint or decimal result
                   // throws and is reported as 0.
                   value = (int)dataReader.GetValue(0);
                }
                else
                {
                    value = -1;
                }                
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                value =0;
            }

            dbConn.Close();

            dbCommand.Dispose();
            if (dataReader != null)
            dataReader.Dispose();
            return value;
        }

        public int  InsertUser(C_User cob)
		{
			int value=0;
			SqlConnection dbConn=new SqlConnection(C_Config.conStr);
			SqlCommand dbCommand=new SqlCommand();
			
			try
			{       
				dbCommand=MDBData.GetCommand(dbConn,CommandType.StoredProcedure,"proc_insert_用户");
				SqlParameter prm=new SqlParameter("@用户姓名",SqlDbType.NVarChar,255);
				prm.Value=cob.用户姓名;
				dbCommand.Parameters.Add(prm);

				prm=new SqlParameter("@用户登录名",SqlDbType.NVarChar,255);
				prm.Value = cob.用户登录名;
				dbCommand.Parameters.Add(prm);

				prm=new SqlParameter("@用户密码",SqlDbType.NVarChar,255);
				// The password is stored in the same hex DES form that SignIn compares against.
				prm.Value =Enc( cob.用户密码);	 
				dbCommand.Parameters.Add(prm);
			
				prm=new SqlParameter("@功能权限",SqlDbType.NVarChar,50);
				prm.Value=  cob.功能权限;
				dbCommand.Parameters.Add(prm);	

                prm = new SqlParameter("@部门ID", SqlDbType.Int );
                prm.Value = cob.部门ID;
                dbCommand.Parameters.Add(prm);

                prm = new SqlParameter("@浏览权限", SqlDbType.NVarChar,255);
                prm.Value = cob.浏览权限;
                dbCommand.Parameters.Add(prm);

				prm=new SqlParameter("@re",SqlDbType.Int,4);
				prm.Direction=ParameterDirection.Output;				
				dbCommand.Parameters.Add(prm);

				dbConn.Open();				
				dbCommand.ExecuteNonQuery(); 	
				dbCommand.Dispose(); 
				dbConn.Close();

				// The output is read after the connection closes, since parameter values stay on
				// the object. A NULL output gives empty text, int.Parse throws on it, and the
				// catch returns 0.
				value=int.Parse(prm.Value.ToString());			
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			return value;
		}

        
        #region 加密解密方法
        /// <summary>
        /// 对字符串进行加密
        /// </summary>
        /// <param name="pstr">待加密的字符串</param>
        /// <returns></returns>
        private String Enc(String pstr)
        {
            // Wraps Encrypt with the class's fixed key. An empty input returns empty without
            // encryption, which is why empty passwords are stored as empty strings.
            if ( pstr=="" ) return "";
            else
            return Encrypt(pstr, "ENCRYPTION_KEY");
        }
        /// <summary>
        /// 对字符串进行解密
        /// </summary>
        /// <param name="pstr">待解密的字符串</param>
        /// <returns></returns>
        private String Dnc(String pstr)
        {
            // Inverse of Enc using the same key; empty stays empty.
            if (pstr == "") return "";
            else
            return Decrypt(pstr, "ENCRYPTION_KEY");
        }
        /// <summary>
        /// DES算法实现对字符串的加密
        /// </summary>
        /// <param name="pToEncrypt">带加密的字符串</param>
        /// <param name="sKey">key值</param>
        /// <returns></returns>
        public string Encrypt(string pToEncrypt, string sKey)
        {
            //长度调整为7个字符
            if (sKey.Length > 7)
            {
                // The key is forced to exactly 7 characters by cutting it or padding it with
                // spaces. An 8th character is then appended, so DES gets an 8-byte key.
                sKey= sKey.Substring(0, 7);
            }
            else if (sKey.Length < 7)
            {
                sKey = sKey.PadRight(7, ' ');
            }

            // Encoding.Default follows the machine's code page, so a non-ASCII key character can
            // yield more than one byte here, and only the first 7 bytes are summed.
            byte[] query = System.Text.Encoding.Default.GetBytes(sKey);

            int b = 0;
            for (int i = 0; i < 7; i++)
            {
                b += query[i];   
            }
            // The 8th character is the integer average of the 7 byte values. For key "abc" padded
            // with four spaces: 97+98+99+4*32 = 422, and 422/7 = 60, so char 60 '<' is appended.
            char asc = (char)(b / 7);
            sKey = sKey + asc.ToString();

            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            //指定key值和向量值
            byte[] inputByteArray = System.Text.Encoding.Default.GetBytes(pToEncrypt);


            // The same 8 bytes serve as both key and IV. ASCII encoding turns any character above
            // 127 into '?', so such characters all give the same key byte.
            des.Key = System.Text.ASCIIEncoding.ASCII.GetBytes(sKey);
            des.IV = System.Text.ASCIIEncoding.ASCII.GetBytes(sKey);
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            // FlushFinalBlock writes the padding. With the provider's default PKCS7 padding the
            // output is whole 8-byte blocks: a 5-byte input gives 8 bytes and an 8-byte input
            // gives 16.
            cs.FlushFinalBlock();
            StringBuilder ret = new StringBuilder();
            foreach (byte b2 in ms.ToArray())
            {
                // Each byte becomes two uppercase hex digits, so 8 cipher bytes give a
                // 16-character string.
                ret.AppendFormat("{0:X2}", b2);
            }
            return ret.ToString();
        }
        /// <summary>
        /// DES算法实现对字符串的解密
        /// </summary>
        /// <param name="pToDecrypt">带解密的字符串 </param>
        /// <param name="sKey">key值</param>
        /// <returns></returns>
        public string Decrypt(string pToDecrypt, string sKey)
        {
            //长度调整为7个字符
            if (sKey.Length > 7)
            {
                // The key derivation must match Encrypt step for step, or the DES key differs and
                // decryption fails.
                sKey = sKey.Substring(0, 7);
            }
            else if (sKey.Length < 7)
            {
                sKey = sKey.PadRight(7, ' ');
            }

            byte[] query = System.Text.Encoding.Default.GetBytes(sKey);

            int b = 0;
            for (int i = 0; i < 7; i++)
            {
                b += query[i];
            }
            char asc = (char)(b / 7);
            sKey = sKey + asc.ToString();

            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            // Two hex digits make one byte, and integer division drops an odd trailing digit.
            // Non-hex text makes Convert.ToInt32 throw FormatException.
            byte[] inputByteArray = new byte[pToDecrypt.Length / 2];
            for (int x = 0; x < pToDecrypt.Length / 2; x++)
            {
                int i = Convert.ToInt32(pToDecrypt.Substring(x * 2, 2), 16);
                inputByteArray[x] = (byte)i;
            }
            //建立加密对象的密钥和偏移量
            //使得输入密码必须输入英文文本
            des.Key = System.Text.ASCIIEncoding.ASCII.GetBytes(sKey);
            des.IV = System.Text.ASCIIEncoding.ASCII.GetBytes(sKey);
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            // Text encrypted with a different key or cut short typically fails the padding check
            // here and throws a CryptographicException.
            cs.FlushFinalBlock();
            // Decoded with Encoding.Default, matching how Encrypt read the plain text.
            return System.Text.Encoding.Default.GetString(ms.ToArray());
        }
        #endregion 



        /// <summary>
        /// 数据提交到卷内目录的类
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public bool UpdateJuanByDataTable(DataTable dt)
        {
            // DoEvents lets the form process pending messages before the update blocks the UI
            // thread.
            System.Windows.Forms.Application.DoEvents();
            try
            {
                SqlConnection conn = new SqlConnection(C_Config.conStr);
                SqlDataAdapter sda = new SqlDataAdapter();//定义sqlDataAdapter对象                
                // SqlCommandBuilder derives INSERT, UPDATE and DELETE commands from this select,
                // so updates and deletes need a primary key on the table. Each row's RowState
                // picks which command Update runs.
                SqlCommand scmd = new SqlCommand("select * from 卷内目录", conn);
                sda.SelectCommand = scmd;

                SqlCommandBuilder scb = new SqlCommandBuilder(sda);
                
                // The adapter opens and closes the connection itself and writes rows one at a time
                // outside any transaction. An error stops the run with earlier rows already saved.
                sda.Update(dt);
                return true;
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 数据提交到原生数据库的类
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public bool UpdateYSByDataTable(DataTable dt, string tableName)
        {
            System.Windows.Forms.Application.DoEvents();
            try
            {
                SqlConnection conn = new SqlConnection(C_Config.conStr);
                SqlDataAdapter sda = new SqlDataAdapter();//定义sqlDataAdapter对象                
                // tableName goes into the SQL as given and is the table the builder writes to.
                SqlCommand scmd = new SqlCommand("select * from " + tableName, conn);
                sda.SelectCommand = scmd;

                SqlCommandBuilder scb = new SqlCommandBuilder(sda);

                sda.Update(dt);
                return true;
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
                return false;
            }
        }
        

        /// <summary>
        /// 数据提交（模板变动时）
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public bool UpdateTemplateByDataTable(DataTable dt)
        {
            try
            {
                SqlConnection conn = new SqlConnection(C_Config.conStr);
                SqlDataAdapter sda = new SqlDataAdapter();//定义sqlDataAdapter对象

                // Same scheme as the other DataTable pushes, for 题名模板 rows; there is no DoEvents
                // call here.
                SqlCommand scmd = new SqlCommand("select * from 题名模板", conn);
                sda.SelectCommand = scmd;

                SqlCommandBuilder scb = new SqlCommandBuilder(sda);
               
                sda.Update(dt);
                return true;
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
                return false;
            }
        }

		/// <summary>
		/// 判断档号id是否存在
		/// </summary>
		/// <param name="aid"></param>
		/// <returns></returns>
		public bool existAid(string aid)
		{
			// Returns true only when a 卷内目录 row with the given 档号 exists and its second column,
			// read as text, is not empty. A NULL in that column reads as empty and gives false,
			// and errors also give false.
			bool value=false;
            Application.DoEvents();
			SqlConnection dbConn=new SqlConnection(C_Config.conStr);
			SqlCommand dbCommand=new SqlCommand();			
			
			string strSQL="select * from 卷内目录 where 档号=@aid";
            SqlDataReader dataReader = null;
			
			try
			{				
                dbConn.Open();                
				dbCommand=new SqlCommand(strSQL,dbConn);
				dbCommand.Parameters.AddWithValue("@aid", aid ?? "");
				dataReader=dbCommand.ExecuteReader();
				if (dataReader.Read())
				{
					// Index 1 is the second column of select *, so the result depends on the
					// table's column order.
					string title=dataReader.GetValue(1).ToString();
					if (title.Length>0) value=true;
				}
				else
				{
					value=false;
				}
				
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
				value=false;
			}
            dbConn.Close();
            dbCommand.Dispose();
            if (dataReader != null) 
                dataReader.Dispose();
			return value;
		}


        /// <summary>
        /// 获取所有的档案类型
        /// </summary>
        /// <returns></returns>
        public System.Collections.ArrayList GetArchTypesByUser()
        {
            // Reads every row of 档案类型 from the Access file, with no user filter, ordered by 类型序号.
            // Each list item is a string[3] of id, 档案类型 and 类型序号.
            System.Collections.ArrayList arry = new System.Collections.ArrayList();
            OleDbCommand dbCommand = new OleDbCommand();
            string strSQL = "select id,档案类型,类型序号 from 档案类型  order by 类型序号 ";
            OleDbDataReader dataReader = null;
            try
            {       
                conn.Open();               
                dbCommand = new OleDbCommand(strSQL, conn);
                Application.DoEvents();
                dataReader = dbCommand.ExecuteReader();                
                while (dataReader.Read())
                {                    
                    string[] tmp = new string[3];
                    tmp[0] = dataReader.GetValue(0).ToString();
                    tmp[1] = dataReader.GetValue(1).ToString();
                    tmp[2] = dataReader.GetValue(2).ToString();
                    arry.Add(tmp);
                }
                dbCommand.Dispose();
                conn.Close();
                dataReader.Close();
                dataReader.Dispose();
            }
            catch (Exception ex)
            {
                conn.Close();
                MessageBox.Show(ex.Message);
            }
            // On error a message is shown and the rows read so far are returned.
            return arry;
        }

        /// <summary>
        /// 获取项目列表
        /// </summary>
        /// <param name="archType">档案类型</param>
        /// <returns></returns>
        public System.Collections.ArrayList getProjectByArchType(int archType)
        {
            // Collects the distinct 项目名称 values for one archive type from the Access table named
            // file. Each item is a one-element string array, like the items of getAidByProjectID.
            System.Collections.ArrayList arry = new System.Collections.ArrayList();
            OleDbCommand dbCommand = new OleDbCommand();
            string strSQL = "select distinct 项目名称 from file where 档案类型="+archType.ToString();
            OleDbDataReader dataReader = null;
            try
            {
                conn.Open();
                dbCommand = new OleDbCommand(strSQL, conn);
                Application.DoEvents();
                dataReader = dbCommand.ExecuteReader();
                while (dataReader.Read())
                {
                    string[] tmp = new string[1];                   
                    tmp[0] = dataReader.GetValue(0).ToString();
                    arry.Add(tmp);
                }
                dbCommand.Dispose();
                conn.Close();
                dataReader.Close();
                dataReader.Dispose();
            }
            catch (Exception ex)
            {
                conn.Close();
                MessageBox.Show(ex.Message);
            }
            return arry;
        }

		/// <summary>
		/// 获取按照卷排序的document中的aid
		/// </summary>
		/// <returns></returns>
		public System.Collections.ArrayList getAidByProjectID(int ProjectID)
		{
            Application.DoEvents();
			// Collects the distinct aid values of one project from 卷内目录 on SQL Server, sorted. On
			// error a message is shown and the list keeps whatever was read.
			System.Collections.ArrayList arry=new System.Collections.ArrayList();
			SqlConnection dbConn=new SqlConnection(C_Config.conStr);
			SqlCommand dbCommand=new SqlCommand();
			
			string strSQL="select distinct aid from 卷内目录 where projectID="+ProjectID.ToString()+" order by aid ";
            SqlDataReader dataReader = null;
			try
			{				
                dbConn.Open();                
				dbCommand=new SqlCommand(strSQL,dbConn);
				
				dataReader=dbCommand.ExecuteReader();				
				while(dataReader.Read())
				{															
					string[] tmp=new string[1];
					tmp[0]=dataReader.GetValue(0).ToString();
				
					arry.Add(tmp);	
				}
                dbCommand.Dispose();
				dbConn.Close();
                dataReader.Close();
                dataReader.Dispose();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);				
			}
			return arry;
		}


		/// <summary>
		/// 获取按照aid的排序的卷内目录的数据
		/// </summary>
		/// <returns></returns>
		public DataTable getDataByAid(string fieldNameList,string aid)
		{			
			// Fills a table with the given columns from the Access table [database] for one aid,
			// ordered by sequenceID. Open is outside the try, so the shared connection must be
			// closed on entry.
			conn.Open();
			ds =	new DataSet();

			string strSQL="select "+ fieldNameList+" from [database] where aid=? order by sequenceID";

			da=new OleDbDataAdapter(strSQL,conn);
			// OleDb binds parameters by position to the ? marker; the name given here is not used
			// for matching.
			da.SelectCommand.Parameters.AddWithValue("@aid", aid ?? "");
			try
			{
				da.Fill(ds);
			}
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                conn.Close();
                return null;
            }			
			conn.Close();			
			// Returns the first table of the new DataSet; null comes back only when the fill
			// throws.
			return ds.Tables[0];
		}
		
		/// <summary>
		/// 获取按照aid的排序的档案数据
		/// fileID,aid,sequenceID,fileCode,title,pageNo
		/// </summary>
		/// <returns></returns>
		public DataTable getAnDataByAid(string fieldList, string projectName, string projectField,string sxhField)
		{			
			conn.Open();
			ds =	new DataSet();
			
			// The three field arguments go into the SQL as given, and only projectName goes
			// through the ? parameter. Example: fieldList "aid,title", projectField "项目名称" and
			// sxhField "sequenceID" give "select aid,title from file where 项目名称=? order by
			// sequenceID".
			string strSQL="select "+ fieldList+" from file where "+projectField+"=? order by "+sxhField;
			
			da=new OleDbDataAdapter(strSQL,conn);
			da.SelectCommand.Parameters.AddWithValue("@projectName", projectName ?? "");
			try
			{
				da.Fill(ds);
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
				conn.Close();
				return null;
			}
			conn.Close();
			
			return ds.Tables[0];
		}


        /// <summary>
        /// 获取档案类型
        /// </summary>
        /// <returns></returns>
        public DataTable getAllArchTypes()
        {
            // Reads all columns of 档案类型 from the Access file ordered by ID, with the same open,
            // fill and close cycle as the other shared-connection readers.
            conn.Open();
            ds = new DataSet();
            string strSQL = "select * from 档案类型 order by ID";

            da = new OleDbDataAdapter(strSQL, conn);
            try
            {
                da.Fill(ds);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                conn.Close();
                return null;
            }
            conn.Close();

            return ds.Tables[0];
        }

		/// <summary>
		/// 根据sql查询出目录数据
		/// </summary>
		/// <param name="pSql"></param>
		/// <returns></returns>
		public DataTable getDataBySql(string pSql)
		{					
			conn.Open();
			ds =new DataSet();
            string strSQL = "";
            // Builds one of three forms. Blank pSql reads the whole table, text containing WHERE
            // in any case is appended as it is, and anything else is taken as a bare condition.
            // Example: "aid='A1'" gives "... from 卷内目录 WHERE aid='A1' order by aid,sequenceID".
            // pSql must not be null, since Trim is called on it.
            if (pSql.Trim() != "")
            {
                if (pSql.ToUpper().IndexOf("WHERE") >= 0)
                {
                    strSQL = "select id,aid,sequenceID,fileCode,person,title,datevalue,pageNo,remark from 卷内目录 " + pSql + " order by aid,sequenceID";
                }
                else
                {
                    strSQL = "select id,aid,sequenceID,fileCode,person,title,datevalue,pageNo,remark from 卷内目录 WHERE " + pSql + " order by aid,sequenceID";
                }
            }
            else
            {
                strSQL = "select id,aid,sequenceID,fileCode,person,title,datevalue,pageNo,remark from 卷内目录 order by  aid,sequenceID";
            }

			da=new OleDbDataAdapter(strSQL,conn);
			try
			{
				da.Fill(ds);
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
				conn.Close();
				return null;
			}			
			conn.Close();			
			return ds.Tables[0];
		}

        /// <summary>
        /// 单据管理界面中的数据
        /// </summary>
        /// <param name="ArrField"></param>
        /// <param name="pSql"></param>
        /// <returns></returns>
        public DataTable getYSDataBySql(System.Collections.ArrayList ArrField,string pSql,string orderby)
        {
            conn.Open();
            ds = new DataSet();
            string strSQL = "";
            string f = string.Empty;
            // Joins the field names with commas and drops the last comma, so 档号 and 题名 give
            // "档号,题名". An empty list makes Substring get length -1 and throw.
            for (int i = 0; i < ArrField.Count; i++)
            {
                f += ArrField[i] + ",";
            }
            f = f.Substring(0, f.Length - 1);
      
            // Unlike getDataBySql, pSql is appended verbatim and must carry its own WHERE; blank
            // text becomes "where 1=1". orderby must be given, since "order by" is always written.
            if (pSql.Trim() != "")
            {
                strSQL = " select " + f + " from file " + pSql + " order by "+orderby;               
            }
            else
            {
                strSQL = " select " + f + " from file where 1=1 order by "+orderby;
            }

            da = new OleDbDataAdapter(strSQL, conn);
            try
            {
                da.Fill(ds);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                conn.Close();
                return null;
            }
            conn.Close();
            return ds.Tables[0];
        }

        /// <summary>
        /// 插入项目名称
        /// </summary>
        /// <param name="projectName">项目名称</param>
        /// <param name="archTypeID">档案类型ID</param>
        /// <returns></returns>
        public int InsertProject(string projectName, int archTypeID)
        {
            int returnValue = 0;

            // If a project with this name and type exists, its id is returned and nothing is
            // inserted. A -1 from getProjectID on error is not above 0, so an insert is then
            // tried.
            returnValue = getProjectID(projectName, archTypeID);

            if (returnValue > 0)
                return returnValue;

            // The batch inserts the row and then selects @@IDENTITY as ID, so ExecuteScalar
            // returns the new row's identity.
            string strSQL = "insert 项目名称(archTypeID,projectName) values("+archTypeID.ToString()+",@projectName)"
                +";select ID=@@IDENTITY;";

                SqlConnection dbConn = new SqlConnection(C_Config.conStr);
                SqlCommand dbCommand = new SqlCommand();
                dbConn.Open();
                SqlTransaction dbTrans = dbConn.BeginTransaction();
                dbCommand.Connection = dbConn;
                dbCommand.Transaction = dbTrans;
                dbCommand.CommandText = strSQL;
                dbCommand.Parameters.AddWithValue("@projectName", projectName ?? "");
                try
                {
                    returnValue = Convert.ToInt32(dbCommand.ExecuteScalar());
                    dbTrans.Commit();
                    dbCommand.Dispose();

                }
                catch (Exception ex)
                {
                    dbTrans.Rollback();
                    dbConn.Close();
                    Console.WriteLine(ex.ToString());
                    Console.WriteLine("Sorry, 新增项目名称时出错.");
                    return -1;
                }
                dbConn.Close();
                return returnValue;
        }

        /// <summary>
        /// 插入浏览日志
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="juanID"></param>
        /// <returns></returns>
        public int InsertBrowserLog(int userID,int juanID)
        {
            int returnValue = 0;

            // Writes a view record with the current local time formatted by DateTime.ToString
            // under the current culture, so SQL Server must be able to read that format. Returns
            // the new log id, or -1 on error.
            string strSQL = "insert 浏览日志(用户ID,卷内ID,browserTime) values("+ userID.ToString() +","+ juanID.ToString() +",'" + DateTime.Now.ToString() + "')"
                + ";select ID=@@IDENTITY;";

            SqlConnection dbConn = new SqlConnection(C_Config.conStr);
            SqlCommand dbCommand = new SqlCommand();
            dbConn.Open();
            SqlTransaction dbTrans = dbConn.BeginTransaction();
            dbCommand.Connection = dbConn;
            dbCommand.Transaction = dbTrans;
            dbCommand.CommandText = strSQL;
            try
            {
                returnValue = Convert.ToInt32(dbCommand.ExecuteScalar());
                dbTrans.Commit();
                dbCommand.Dispose();

            }
            catch (Exception ex)
            {
                dbTrans.Rollback();
                dbConn.Close();
                Console.WriteLine(ex.ToString());
                Console.WriteLine("Sorry, 新增项目名称时出错.");
                return -1;
            }
            dbConn.Close();
            return returnValue;
        }


        /// <summary>
        /// 项目表中的ProjectID
        /// </summary>
        /// <param name="projectName"></param>
        /// <param name="archTypeID"></param>
        /// <returns></returns>
        public int getProjectID(string projectName, int archTypeID)
        {
            int returnValue = 0;
            // ExecuteScalar on select * yields the first column of the first matching row, so the
            // returned id relies on that column coming first. No match gives null, which
            // Convert.ToInt32 turns into 0; errors give -1.
            string strSQL = "select * from  项目名称 where archTypeID=" + archTypeID.ToString() + " and projectName=@projectName";

            SqlConnection dbConn = new SqlConnection(C_Config.conStr);
            SqlCommand dbCommand = new SqlCommand();
            dbConn.Open();
            // The transaction here wraps only a read.
            SqlTransaction dbTrans = dbConn.BeginTransaction();
            dbCommand.Connection = dbConn;
            dbCommand.Transaction = dbTrans;
            dbCommand.CommandText = strSQL;
            dbCommand.Parameters.AddWithValue("@projectName", projectName ?? "");
            try
            {
                returnValue = Convert.ToInt32(dbCommand.ExecuteScalar());
                dbTrans.Commit();
                dbCommand.Dispose();

            }
            catch (Exception ex)
            {
                dbTrans.Rollback();
                dbConn.Close();
                Console.WriteLine(ex.ToString());
                Console.WriteLine("Sorry, 获取项目ID时出错.");
                return -1;
            }
            dbConn.Close();
            return returnValue;
        }

		/// <summary>
		/// 从Access中获取数据
		/// </summary>
		/// <param name="sMDBpath"></param>
		/// <returns></returns>
		public DataTable getDataFromAccess(string sMDBpath)
		{			
			DataTable tb=new DataTable();
			// Reads [detail] from a separate .mdb file through its own local connection, leaving
			// the shared conn untouched; rows are ordered by aid, then sequenceID.
			string strConnection =" Provider = Microsoft.Jet.OLEDB.4.0 ; Data Source = "+sMDBpath;
			OleDbConnection conn = new OleDbConnection(strConnection);
			DataSet ds =new DataSet();
			string strSQL="select * from [detail] order by aid,sequenceID";			
			// Open is outside the try, so a missing or locked file throws to the caller.
			conn.Open();			    
			OleDbDataAdapter da=new OleDbDataAdapter(strSQL,conn);
			try
			{
				// The filled table is named "database" so it can be fetched by that name below.
				da.Fill(ds,"database");   // 根据数据适配器的Select命令来添填dataSe命令
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
				conn.Close();
				return null;
			}		

			conn.Close();           
			tb=ds.Tables["database"];
			return tb;
		}

        /// <summary>
        /// 读出原始数据
        /// </summary>
        /// <param name="tablename"></param>
        /// <param name="fields"></param>
        /// <param name="aid"></param>
        /// <returns></returns>
        public DataSet readYSData(string tablename, string fields, string aid)
        {
            // tablename and fields go into the SQL as given, and the 档号 value is the positional ?
            // parameter. Returns the DataSet, or null with ds cleared on error.
            string strSQL = "SELECT  "+fields+" FROM ["+tablename+"]  WHERE 档号=?";
            conn.Open();

            da = new OleDbDataAdapter(strSQL, conn);
            da.SelectCommand.Parameters.AddWithValue("@aid", aid ?? "");
            ds = new DataSet();
            try
            {
                da.Fill(ds);
            }
            catch (Exception ex)
            {
                ds = null;
                Debug.WriteLine(ex.Message);
                conn.Close();
                return null;
            }
            conn.Close();
            return ds; 
            
        }

        /// <summary>
        /// 从Access中获取原始数据
        /// </summary>
        /// <param name="sMDBpath"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public DataTable getYSDataFromAccess(string sMDBpath,string tableName)
        {
            // Same as getDataFromAccess, but reads any named table of the file, ordered by 档号.
            DataTable tb = new DataTable();
            string strConnection = " Provider = Microsoft.Jet.OLEDB.4.0 ; Data Source = " + sMDBpath;
            OleDbConnection conn = new OleDbConnection(strConnection);
            DataSet ds = new DataSet();
            string strSQL = "select * from [" + tableName + "] order by 档号";
            conn.Open();
            OleDbDataAdapter da = new OleDbDataAdapter(strSQL, conn);
            try
            {
                da.Fill(ds, "database");   // 根据数据适配器的Select命令来添填dataSe命令
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                conn.Close();
                return null;
            }

            conn.Close();
            tb = ds.Tables["database"];
            return tb;
        }

        /// <summary>
        /// 插入文件
        /// </summary>
        /// <param name="byData"></param>
        /// <returns></returns>
        public int InsertFile(byte[] byData)
        {
            // Stores the bytes as one 图像文件 row and returns its identity, or -1 after a rollback.
            // byData must not be null, since its Length sizes the parameter.
            int returnValue = 0;
            Application.DoEvents();
            string strSQL = "insert 图像文件(imageFile) values(@file)"
                + ";select ID=@@IDENTITY;";

            SqlConnection dbConn = new SqlConnection(C_Config.conStr);
            SqlCommand dbCommand = new SqlCommand();
            dbConn.Open();
            SqlTransaction dbTrans = dbConn.BeginTransaction();
            dbCommand.Connection = dbConn;
            dbCommand.Transaction = dbTrans;
            dbCommand.CommandText = strSQL;

            // The parameter is typed as SQL Server Image, with its size set to the array length.
            dbCommand.Parameters.Add("@file", System.Data.SqlDbType.Image, byData.Length);
            //将参数的值设置为byData
            dbCommand.Parameters["@file"].Value = byData;

            try
            {
                returnValue = Convert.ToInt32(dbCommand.ExecuteScalar());
                dbTrans.Commit();
                dbCommand.Dispose();

            }
            catch (Exception ex)
            {
                dbTrans.Rollback();
                dbConn.Close();
                Console.WriteLine(ex.ToString());
                Console.WriteLine("Sorry, 新增项目名称时出错.");
                return -1;
            }

            dbConn.Close();
            return returnValue;
        }

        /// <summary>
        /// 获得图像文件
        /// </summary>
        /// <param name="id">卷内目录id</param>
        /// <returns></returns>
        public byte[] getImageFile(int id)
        {
            // Follows 卷内目录.imageID to 图像文件 for the given catalogue id. Returns an empty array when
            // no row matches or an error occurs, so callers can test Length instead of null.
            byte[] data = new byte[0];
            string strSQL = "select a.* from 图像文件 a,卷内目录 b where b.id=" + id.ToString() + " and a.id=b.imageID";
            SqlConnection dbConn = new SqlConnection(C_Config.conStr);
            SqlCommand dbCommand = new SqlCommand();

            SqlDataReader dataReader = null;
            try
            {
                //打开服务器和执行命令，并读取字段值
                dbConn.Open();
                dbCommand = new SqlCommand(strSQL, dbConn);
                dataReader = dbCommand.ExecuteReader();
                if (dataReader.Read())
                { 
                    // A NULL imageFile cannot be cast to byte[]. The cast throws, a message is
                    // shown, and the empty array is returned.
                    data = (byte[])dataReader["imageFile"];
                }
                dbCommand.Dispose();
                dbConn.Close();
                dataReader.Close();
                dataReader.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return data;
        }
	}	

}

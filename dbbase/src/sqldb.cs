/*
 * Builds a SQL Server connection string from an INI file section or from an ODBC connection, then
 * wraps SqlClient calls for queries, single statements and multi-statement transactions, plus
 * helpers that compose update, insert and delete text from parallel name and value arrays. The
 * data methods go through Open, which creates the shared Connection on first use and opens it
 * whenever it is closed. Most of them then Close it in finally, so the same object is reopened on
 * every call. GetDataReader instead leaves closing to the reader through
 * CommandBehavior.CloseConnection. Errors are written with log.WriteMyLog and turned into null,
 * -1, false or an empty DataSet rather than thrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace dbbase
{
	public class sqldb
	{
		/// <summary>
		/// Reads one key from an INI section into retVal, writing at most size characters; with the
		/// empty default used here, a missing key yields an empty string.
		/// </summary>
		[DllImport("kernel32")]
			private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpString, StringBuilder retVal, int size, string lpFileName);
		public sqldb(string szfile)
		{
			// The INI file is sz.ini inside the folder szfile, joined with a backslash, so
			// "C:\app" gives "C:\app\sz.ini".
			string sz=szfile+"\\sz.ini";
			// One buffer serves all four reads; each call overwrites it, and the 255 size caps
			// every value.
			StringBuilder xx=new StringBuilder(255);
			GetPrivateProfileString("sqlserver","Server","",xx,255,sz);
			string server=xx.ToString().Trim();
			GetPrivateProfileString("sqlserver","DataBase","",xx,255,sz);
			string db=xx.ToString().Trim();
			GetPrivateProfileString("sqlserver","UserID","",xx,255,sz);
			string uid=xx.ToString().Trim();
			GetPrivateProfileString("sqlserver","PassWord","",xx,255,sz);
			string pwd=xx.ToString().Trim();
			// Every value is wrapped in single quotes, but only the password has its embedded
			// quotes doubled, so ab'c becomes ab''c.
			this.ConnectionString="Server='"+server+"';Database='"+db+"';Uid='"+uid+"';pwd='"+pwd.Replace("'","''")+"'";
		}

		/// <summary>
		/// Same as the one-argument constructor, but reads the section named by sqlserver, so one
		/// INI file can hold several servers.
		/// </summary>
		public sqldb(string szfile,string sqlserver)
		{
			string sz=szfile+"\\sz.ini";
			StringBuilder xx=new StringBuilder(255);
			GetPrivateProfileString(sqlserver,"Server","",xx,255,sz);
			string server=xx.ToString().Trim();
			GetPrivateProfileString(sqlserver,"DataBase","",xx,255,sz);
			string db=xx.ToString().Trim();
			GetPrivateProfileString(sqlserver,"UserID","",xx,255,sz);
			string uid=xx.ToString().Trim();
			GetPrivateProfileString(sqlserver,"PassWord","",xx,255,sz);
			string pwd=xx.ToString().Trim();
			this.ConnectionString="Server='"+server+"';Database='"+db+"';Uid='"+uid+"';pwd='"+pwd.Replace("'","''")+"'";
		}

		/// <summary>
		/// The ODBC connection is opened only to learn its DataSource and Database; the credentials
		/// come from ouid and opwd. If opening fails, the error is logged and ConnectionString
		/// stays null.
		/// </summary>
		public sqldb(string odbcstring,string ouid,string opwd)
		{
			System.Data.Odbc.OdbcConnection Connection=new System.Data.Odbc.OdbcConnection(odbcstring);
			try
			{
				Connection.Open();
				this.ConnectionString="Server='"+Connection.DataSource+"';Database='"+Connection.Database+"';Uid='"+ouid+"';pwd='"+opwd.Replace("'","''")+"'";
				Connection.Close();
			}
			catch(Exception e)
			{
				log.WriteMyLog(e.Message);
			}
		}
		/// <summary>
		/// Shared by Open, Close and every data method; created once and then reused.
		/// </summary>
		protected SqlConnection Connection;   
		protected string ConnectionString;
		protected void Open()
		{
			
			// If the constructor throws, Connection stays null and the block below is skipped.
			if (Connection==null)
			{
				try
				{
					Connection=new SqlConnection(ConnectionString);
				}
				catch(Exception e)
				{
					log.WriteMyLog(e.Message);
				}
			}
			// Only the Closed state triggers Open. A failed Open is only logged, so the caller
			// goes on and its own command fails inside its own catch.
			if (Connection!=null && Connection.State.Equals(ConnectionState.Closed))
			{			
				try
				{
					Connection.Open();
				}
				catch(Exception e)
				{
					log.WriteMyLog(e.Message);		
				}
			}
		}

		/// <summary>
		/// Keeps the SqlConnection object so that the next Open can reopen it.
		/// </summary>
		public void Close()
		{
			try
			{
				if (Connection!=null)
					Connection.Close();
			}
			catch(Exception e)
			{
				log.WriteMyLog(e.Message);
			}
		}
		/// <summary>
		/// get data read
		/// </summary>
		/// <param name="SqlString">sql指令</param>
		/// <returns>System.Data.SqlClient.SqlDataReader</returns>
		public SqlDataReader GetDataReader(string SqlString)
		{
			// The caller must close the returned reader, which also closes Connection; the result
			// is null on failure.
			Open();
			try
			{
				SqlCommand cmdSelect =new SqlCommand(SqlString,Connection);
				return cmdSelect.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
			}
			catch(Exception e)
			{
				log.WriteMyLog(e.Message);
				return null;
			}
		}
		/// <summary>
		/// 取得一个 System.Data.DataTable 实例
		/// </summary>
		/// <param name="SqlString">sql指令</param>
		/// <param name="tablename">表名</param>
		/// <returns>System.Data.DataTable</returns>
		public DataTable GetDataTable(string SqlString,string tablename)
		{
			// GetDataSet never returns null, but after a failed Fill the named table is absent, so
			// the indexer returns null. CaseSensitive false makes string comparisons in that table
			// ignore case.
			DataSet ds =GetDataSet(SqlString,tablename);
			ds.CaseSensitive =false;
			return ds.Tables[tablename];
		}

		/// <summary>
		/// 执行sql返回是否成功
		/// </summary>
		/// <param name="SqlString">sql指令</param>
		/// <returns>int</returns>
		public int ExecuteSQL(string SqlString)
		{
			
			// -1 marks failure. ExecuteNonQuery also returns -1 for statements such as SELECT, so
			// callers see the same value for both.
			int cot=-1;
			Open();
			try
			{
				SqlCommand cmdExecute =new SqlCommand(SqlString,Connection);
				cot=cmdExecute.ExecuteNonQuery();
			}
			catch(Exception e)
			{
				log.WriteMyLog(e.Message);
				cot=-1;
			}
			finally
			{
				// Closing after each call means the next Open reopens the connection.
				Close();
			}
			return cot;
		}
		/// <summary>
		/// 存储图片/文本 image类型数据
		/// </summary>
		/// <param name="SqlString">sql指令</param>
		/// <param name="Parameters">参数</param>
		/// <param name="bytes">数据</param>
		/// <returns>int</returns>
		public int ExecuteSQL(string SqlString,string Parameters,byte[] bytes)
		{
			int cot=-1;
			Open();
			try
			{
				SqlCommand cmdExecute =new SqlCommand(SqlString,Connection);
				// Parameters is the placeholder name used in SqlString, such as "@img", and bytes
				// are bound to it as Image data.
				SqlParameter sqlparameter=new SqlParameter(Parameters,SqlDbType.Image);
				sqlparameter.Value=bytes;
				cmdExecute.Parameters.Add(sqlparameter);
				cot=cmdExecute.ExecuteNonQuery();
			}
			catch(Exception e)
			{
				log.WriteMyLog(e.Message);
				cot=-1;
			}
			finally
			{
				Close();
			}
			return cot;
		}
		/// <summary>
		/// 返回 System.Data.DataSet 实例
		/// </summary>
		/// <param name="SqlString">sql指令</param>
		/// <param name="tablename">表名</param>
		/// <returns>System.Data.DataSet</returns>
		public DataSet GetDataSet(string SqlString,string tablename)
		{
			// On failure this empty DataSet is returned.
			DataSet xd=new DataSet();
			Open();
			
			try
			{
				SqlDataAdapter dataAdapter=new SqlDataAdapter(SqlString,Connection);
				dataAdapter.Fill(xd,tablename);
			}
			catch(Exception e)
			{
				log.WriteMyLog(e.Message);
			}
			finally
			{
				Close();
			}
			return xd;
			
		}

		/// <summary>
		/// 一次执行多条SQL语句

		/// </summary>
		/// <param name="SqlStrings">sql指令集合</param>
		/// <returns>bool</returns>
		public bool ExecuteSQL(string[] SqlStrings)
		{
			// Runs every statement in one transaction. Any exception rolls all of them back and
			// returns false; an empty array commits nothing and returns true.
			bool flag=true;
			Open();

			SqlCommand cmdExecute =new SqlCommand();
			SqlTransaction sqltran=null;
			try
			{			
				// If Open failed, this throws first, and sqltran stays null, so no rollback is
				// attempted.
				sqltran=Connection.BeginTransaction();
				cmdExecute.Connection=Connection;
				cmdExecute.Transaction=sqltran;
				foreach(string szsql in SqlStrings)
				{
					cmdExecute.CommandText=szsql;
					cmdExecute.ExecuteNonQuery();
				}
				sqltran.Commit();
			}
			catch(Exception e)
			{
				log.WriteMyLog(e.Message);
				flag=false;
				if (sqltran!=null) sqltran.Rollback();				
			}
			finally
			{
				Close();
			}
			return flag;
		}
		/// <summary>
		/// 检查数据库是否可连接
		/// </summary>
		/// <returns>bool</returns>
		public bool dbok()
		{
			// Uses its own connection with a one-second timeout and leaves the shared Connection
			// untouched.
			bool flag=true;
			SqlConnection dbconn=null;
			try
			{
				dbconn=new SqlConnection(ConnectionString+";Connect Timeout=1");
				dbconn.Open();
				flag=true;
			}
			catch(Exception e)
			{
				log.WriteMyLog(e.Message);
				flag=false;
			}
			finally
			{
				if (dbconn!=null) dbconn.Close();
			}
			return flag;
		}
		/// <summary>
		/// 更新数据库
		/// </summary>
		/// <param name="tablename">表名</param>
		/// <param name="fieldname">字段名集合</param>
		/// <param name="fieldvalue">相应字段集合的值</param>
		/// <param name="where">查询条件</param>
		/// <returns>bool</returns>
		public bool updatesql(string tablename,ref string[] fieldname,ref string[] fieldvalue,string where)
		{
			int num=fieldname.Length;
			// Produces text like "update T set a='1',b='2' where id=5". Only the values have their
			// quotes doubled; the names and where are inserted as given. fieldvalue needs at least
			// as many items as fieldname.
			string sql="update "+tablename+" set ";//动态Sql语句初始化地方
			for(int i=0;i<num;i++)
			{
				sql=sql + fieldname[i] + "='" + fieldvalue[i].Replace("'","''")+"'";//循环组合Sql语句
				if (i<num-1) sql=sql + ",";
			}
			sql=sql+" where "+where;
			// Returns true for any result other than -1, including zero rows matched.
			if(ExecuteSQL(sql)!=-1)return true;else return false;

			
		}
		/// <summary>
		/// 获取升级的sql语句
		/// </summary>
		/// <param name="tablename">表名</param>
		/// <param name="fieldname">字段名集合</param>
		/// <param name="fieldvalue">相应字段集合的值</param>
		/// <param name="where">查询条件</param>
		/// <param name="sqlstring">sql语句</param>
		public void updatesql(string tablename,ref string[] fieldname,ref string[] fieldvalue,string where,out string sqlstring)
		{
			// Builds the same text as the method above but returns it through sqlstring without
			// running it, for example to batch it into ExecuteSQL(string[]).
			int num=fieldname.Length;

			sqlstring="update "+tablename+" set ";//动态Sql语句初始化地方
			for(int i=0;i<num;i++)
			{
				sqlstring=sqlstring + fieldname[i] + "='" + fieldvalue[i].Replace("'","''")+"'";//循环组合Sql语句
				if (i<num-1) sqlstring=sqlstring + ",";
			}
			sqlstring=sqlstring+" where "+where;
			
		}

		/// <summary>
		/// 更新数据库并返回影响行数
		/// </summary>
		/// <param name="tablename">表名</param>
		/// <param name="fieldname">字段名集合</param>
		/// <param name="fieldvalue">相应字段集合的值</param>
		/// <param name="where">查询条件</param>
		/// <param name="cot">跟新影响行数 -1为失败</param>
		/// <returns>bool</returns>
		public bool updatesql(string tablename,ref string[] fieldname,ref string[] fieldvalue,string where,out int cot)
		{
			int num=fieldname.Length;
			string sql="update "+tablename+" set ";//动态Sql语句初始化地方
			for(int i=0;i<num;i++)
			{
				sql=sql + fieldname[i] + "='" + fieldvalue[i].Replace("'","''")+"'";//循环组合Sql语句
				if (i<num-1) sql=sql + ",";
			}
			sql=sql+" where "+where;
			// cot receives the affected row count, or -1.
			cot=ExecuteSQL(sql);
			if(cot!=-1)return true;else return false;

			
		}
		public bool insertsql(string tablename,ref string[] fieldname,ref string[] fieldvalue,string mainid,string mainvale)
		{
			
			int num=fieldname.Length;
			// First inserts a row holding only the key, then cs2 sets the other fields on the row
			// with that key. Both run in one transaction, so a failed update also rolls back the
			// insert.
			string cs1="insert into "+tablename+" ("+mainid+") values('"+mainvale.Replace("'","''")+"')";
			string cs2="update "+tablename+" set ";
			for(int i=0;i<num;i++)
			{
				cs2=cs2+fieldname[i]+"='"+fieldvalue[i].Replace("'","''")+"'";
				if (i<num-1) cs2=cs2+",";
			}
			cs2=cs2+" where "+mainid+"='"+mainvale.Replace("'","''")+"'";
			string[] tsqls=new string[2];
			tsqls[0]=cs1;
			tsqls[1]=cs2;

			if(ExecuteSQL(tsqls))return true;else return false;
			
		}

		/// <summary>
		/// 插入数据库
		/// </summary>
		/// <param name="tablename">表名</param>
		/// <param name="fieldname">字段名集合</param>
		/// <param name="fieldvalue">相应字段集合的值</param>
		/// <returns>bool</returns>
		public bool insertsql(string tablename,ref string[] fieldname,ref string[] fieldvalue)
		{
			
			int num=fieldname.Length;
			// Produces text like "insert into T (a,b) values ('1','2')", with each value quoted
			// and its quotes doubled.
			string cs1="insert into "+tablename+" (";
			for(int i=0;i<num;i++)
			{
				cs1=cs1+fieldname[i];
				if (i<num-1) cs1=cs1+",";
			}
			cs1=cs1+") values (";
			for(int i=0;i<num;i++)
			{
				cs1=cs1+"'"+fieldvalue[i].Replace("'","''")+"'";
				if (i<num-1) cs1=cs1+",";
			}
			cs1=cs1+")";
			// Unlike the update helpers, success here needs at least one affected row.
			if(ExecuteSQL(cs1)>0)return true;else return false;
			
		}
		/// <summary>
		/// 取回升级sql语句
		/// </summary>
		/// <param name="tablename">表名</param>
		/// <param name="fieldname">字段名</param>
		/// <param name="fieldvalue">字段值</param>
		/// <param name="sqlstring">sql语句</param>

		public void insertsql(string tablename,ref string[] fieldname,ref string[] fieldvalue,out string sqlstring)
		{
			
			// Builds the same insert text without running it, returning it through sqlstring.
			int num=fieldname.Length;
			sqlstring="insert into "+tablename+" (";
			for(int i=0;i<num;i++)
			{
				sqlstring=sqlstring+fieldname[i];
				if (i<num-1) sqlstring=sqlstring+",";
			}
			sqlstring=sqlstring+") values (";
			for(int i=0;i<num;i++)
			{
				sqlstring=sqlstring+"'"+fieldvalue[i].Replace("'","''")+"'";
				if (i<num-1) sqlstring=sqlstring+",";
			}
			
			sqlstring=sqlstring+")";
			
		}

		/// <summary>
		/// 删除数据库
		/// </summary>
		/// <param name="tablename">表名</param>
		/// <param name="mainid">主关键字段名</param>
		/// <param name="mainvale">主关键字段值</param>
		/// <returns>bool</returns>
		public bool deletesql(string tablename,string mainid,string mainvale)
		{
			// Returns true even when no row matched, because 0 is not -1.
			string cssql="delete from "+tablename+" where ("+mainid+"='"+mainvale.Replace("'","''")+"')";
			if(ExecuteSQL(cssql)!=-1)return true;else return false;
		}
	}
}

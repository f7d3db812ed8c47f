/*
 * Wraps one OLE DB connection to a Jet database file whose folder and file name come from sz.ini
 * in a directory the caller gives. Open lazily creates the shared Connection field and reopens it
 * when closed, and every query or command method calls Open first. ExecuteSQL, GetDataSet and the
 * transactional ExecuteSQL close the connection again in finally, while GetDataReader leaves
 * closing to the returned reader. The update, insert and delete helpers build SQL text by
 * concatenation, doubling single quotes in values. They report success from ExecuteSQL's -1
 * failure result or from the transactional overload's false.
 */
using System;
using System.Text;
using System.Data.OleDb;
using System.Data;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Globalization;


namespace dbbase
{
	public class mdbdb
	{
	

		/// <summary>
		/// Shared by every method: Open creates it once and reopens it on each call after it was
		/// closed, and dbok replaces it with a new connection object.
		/// </summary>
		protected OleDbConnection Connection;

		protected string ConnectionString;
		[DllImport("kernel32")]
		private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpString, StringBuilder retVal, int size, string lpFileName);
		/// <summary>
		/// Reads keys Path and Name from the section named by mdbfile and joins them with no
		/// separator, so Path must end with a backslash for Data Source to form a valid file path;
		/// a missing key yields an empty string, and the bad Data Source only fails later in Open.
		/// </summary>
		public mdbdb(string szfile,string mdbfile)
		{
			string sfile=szfile+@"\sz.ini";
			StringBuilder temp=new StringBuilder(255);
			GetPrivateProfileString(mdbfile, "Path", "", temp, 255, sfile);
			string napp=temp.ToString().Trim();
			GetPrivateProfileString(mdbfile, "Name", "", temp, 255, sfile);
			string nkeyname=temp.ToString().Trim();
			//文件的绝对路径
			this.ConnectionString="provider= microsoft.jet.oledb.4.0;Data Source="+napp+nkeyname;

		}
		/// <summary>
		/// Errors are logged and swallowed, so after a failure Connection may be null or still
		/// closed; callers then fail when executing their command and take their own error path.
		/// </summary>
		protected void Open()
		{
			if (Connection == null)
			{ try
				{Connection = new OleDbConnection(ConnectionString);}
			catch(Exception e)
			{log.WriteMyLog(e.Message);}
			}
			if ( Connection != null && Connection.State.Equals(System.Data.ConnectionState.Closed) ) 
			{ try
				{Connection.Open();
				}
			catch(Exception e)
			{log.WriteMyLog(e.Message);}
			} 
		
		}


		public void Close()
		{
			try
			{ if ( Connection != null ) Connection.Close();
			}
			catch
			{}

		}

		/// <summary>
		/// CommandBehavior.CloseConnection ties the connection to the returned reader, so the
		/// caller must close the reader to release it; any failure returns null instead.
		/// </summary>
		public OleDbDataReader GetDataReader(string SqlString)
		{
			Open();
			
			try
			{
				OleDbCommand MyCommand = new OleDbCommand(SqlString, Connection);
				return MyCommand.ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch
			{return null;
			}

		}

		public DataSet GetDataSet(string SqlString, string tablename)
		{
			DataSet MySet = new DataSet();
			
			Open();

			try
			{
				OleDbDataAdapter MyDataAdapter = new OleDbDataAdapter(SqlString, Connection);
				// If the query fails, the error is logged and the empty or partly filled DataSet
				// is still returned.
				MyDataAdapter.Fill(MySet, tablename);
				  
			}
		
			catch(Exception e)
			{ log.WriteMyLog(e.Message);}
			finally
			{ Close();}
			

			return MySet;
		}

		public DataTable GetDataTable(string SqlString, string tablename)
		{
			DataSet MySet = GetDataSet(SqlString,tablename);

			MySet.CaseSensitive = false;
			// The lookup by name returns null when Fill created no table, e.g. after a failed
			// query.
			return MySet.Tables[tablename];
		}

		public int ExecuteSQL(string SqlString)
		{

			int per = -1;
			Open();
			try
			{
			
				OleDbCommand MyCommand = new OleDbCommand(SqlString, Connection);
				    // ExecuteNonQuery gives the affected row count for insert, update and delete,
				    // and -1 for other statements, which callers here read the same as failure.
				    per= MyCommand.ExecuteNonQuery();
			}
			catch 
			{   
			    // Any failure, including a connection that Open could not open, becomes -1 with no
			    // log entry.
			    per= -1;
			}
		    finally
			{Close();}
			
			return per;

		}

		// 多条 sql 命令在同一事务中执行
		public bool ExecuteSQL(string[] SqlStrings)
		{
			
			bool i=true;
			Open();
		    OleDbCommand MyCommand = new OleDbCommand();
			OleDbTransaction tran = null;
			try
			{
				// If Open failed this throws, and the catch returns false with no transaction to
				// roll back.
				tran = Connection.BeginTransaction();
				MyCommand.Connection = Connection;
				MyCommand.Transaction =tran; 
				// All statements share one command and transaction; the first failing statement
				// jumps to the catch, which rolls back those already run, and an empty array
				// commits nothing and returns true.
				foreach (string sqli in SqlStrings)
				{
					MyCommand.CommandText =sqli;
					MyCommand.ExecuteNonQuery();
				}

				tran.Commit();
			}
			catch
			{   
				i=false;

				if (tran != null) tran.Rollback();
			}
			finally
			{Close();}

			return i;

		}
		//更新数据库根据表名称


		//以表的表名，字段组，字段值组进行所要修改的数据库数据更新

		public bool updatesql(string tablename,ref string[] fieldname,ref string[] fieldvalue,string where)
		{
			int fnum=fieldname.Length;
			string sqlstring;
			sqlstring="update "+tablename+" set ";
			for (int i=0;i<fnum;i++)
			{
				sqlstring=sqlstring+fieldname[i]+"='"+fieldvalue[i].Replace("'","''")+"'";
				if (i<fnum-1)
				{
					sqlstring=sqlstring+",";
				}

			}
			sqlstring+=" where "+where;
			// An update that matches no rows returns 0 and still counts as success; only -1 is
			// failure. Example: fieldname {a,b}, fieldvalue {x, O'K}, where id=3 gives update t
			// set a='x',b='O''K' where id=3.
			if(ExecuteSQL(sqlstring)!=-1)
			{return true;}
			else
			{ return false;}
		}

		//合成字符串最后执行结合方法执行

		// 合成SQL字符串
		public void updatesql(string tablename,ref string[] fieldname,ref string[] fieldvalue,string where,out string sqlstring)
		{
			int fnum=fieldname.Length;
		
			// Builds the same statement as the executing overload without running it, so the
			// caller can batch it, e.g. into the transactional ExecuteSQL or the insertsql
			// overload taking ref sqlstringn.
			sqlstring="update "+tablename+" set ";
			for (int i=0;i<fnum;i++)
			{
				sqlstring=sqlstring+fieldname[i]+"='"+fieldvalue[i].Replace("'","''")+"'";
				if (i<fnum-1)
				{
					sqlstring=sqlstring+",";
				}
			}

			sqlstring=sqlstring+ " where "+where;
		
		}
		//插入数据库根据表名称

		//以表的表名，字段组，字段值组进行插入数据库

		// 插入操作
		public bool insertsql(string tablename, ref string[] fieldname,ref string[] fieldvalue,string mainid,string mainvale)
		{
			int fnum=fieldname.Length;
			string sqlstring,sqlwhere;
			string [] sqlstringn;
			// Creates the row with only the key column, then sets the other fields with an update
			// matching that key; both run in one transaction, so a failed update also removes the
			// new row. Example: mainid id, mainvale 7 gives insert into t (id) values('7') then
			// update t set ... where id='7'.
			sqlstring="insert into "+tablename+" ("+mainid+") values('"+mainvale.Replace("'","''")+"')";
			sqlwhere="update "+tablename+" set ";
			for (int i=0;i<fnum;i++)
			{
				sqlwhere=sqlwhere+fieldname[i]+"='"+fieldvalue[i].Replace("'","''")+"'";
				if (i<fnum-1)
				{
					sqlwhere=sqlwhere+",";
				}
			}
			sqlwhere=sqlwhere+ " where "+mainid+"='"+mainvale.Replace("'","''")+"'";
			sqlstringn=new string[]{sqlstring,sqlwhere};
			if (ExecuteSQL(sqlstringn))
			{return true;}
			else
			{
				return false;}

		}


		// 在上述操作之前添加一个表的插入处理 
		public bool insertsql(string tablename, ref string[] fieldname,ref string[] fieldvalue,string mainid,string mainvale,ref string[] sqlstringn)
		{
			int fnum=fieldname.Length;
			string sqlstring,sqlwhere;
			string [] sqlstringk;
			string [] sqlstringj;
			sqlstring="insert into "+tablename+" ("+mainid+") values('"+mainvale.Replace("'","''")+"')";
			sqlwhere="update "+tablename+" set ";
			for (int i=0;i<fnum;i++)
			{
				sqlwhere=sqlwhere+fieldname[i]+"='"+fieldvalue[i].Replace("'","''")+"'";
				if (i<fnum-1)
				{
					sqlwhere=sqlwhere+",";
				}
			}
			sqlwhere=sqlwhere+ " where "+mainid+"='"+mainvale.Replace("'","''")+"'";
			sqlstringk=new string[]{sqlstring,sqlwhere};
			// The insert and update come first and the caller's statements follow, so the extra
			// statements can refer to the new row; all commit or roll back together.
			sqlstringj=new string[sqlstringk.Length+sqlstringn.Length];

			for (int i=0;i<sqlstringk.Length;i++)
			{
				sqlstringj[i]=sqlstringk[i];
			}
			for (int i=0;i<sqlstringn.Length;i++)
			{
				sqlstringj[i+sqlstringk.Length]=sqlstringn[i];
			}
			if (ExecuteSQL(sqlstringj))
			{return true;}
			else
			{
				return false;}
		}


		//数据库删除操作
		public bool deletesql(string tablename,string mainid,string mainvale)
		{

			string sqlstring="delete from "+tablename+ " where ("+mainid+"='"+mainvale.Replace("'","''")+"')";
			if (ExecuteSQL(sqlstring)!=-1)
			{return true;}
			else
			{ return false;}


		}

		public bool deletesqlmdbint(string tablename,string mainid,string mainvale)
		{

			// The key is compared unquoted, so it must parse as a number first; a non-numeric
			// value returns false without touching the database.
			string numvalue=numericliteral(mainvale);
			if (numvalue==null)
			{ return false;}
			string sqlstring="delete from "+tablename+ " where ("+mainid+"="+numvalue+")";
			if (ExecuteSQL(sqlstring)!=-1)
			{return true;}
			else
			{ return false;}


		}

		/// <summary>
		/// Accepts an optional sign, a decimal point and surrounding whitespace under invariant
		/// culture, and returns the number in invariant form. Example: ' -3.50 ' gives -3.50, while
		/// '1,000' or '1e3' give null because thousands separators and exponents are not allowed.
		/// </summary>
		private static string numericliteral(string value)
		{
			decimal d;
			if (!decimal.TryParse(value, NumberStyles.AllowLeadingSign|NumberStyles.AllowDecimalPoint|NumberStyles.AllowLeadingWhite|NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out d))
			{ return null;}
			return d.ToString(CultureInfo.InvariantCulture);
		}

		// 检测数据库是否存在
		public bool dbok()
		{
			bool d=true;
			try
			{
				// Assigns the shared field, so later Open calls reuse this connection object,
				// closed in finally, instead of creating another.
				Connection = new OleDbConnection(ConnectionString);
				Connection.Open();	
				d=true;
			}
			catch
			{
				d=false;
			}finally
			{ if ( Connection != null ) Connection.Close();}

			return d;
		}




	}
}

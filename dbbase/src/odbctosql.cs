/*
 * Connects to SQL Server through SqlClient, taking the server and database names from the
 * DataSource and Database properties of an opened ODBC data source. Open lazily creates the shared
 * Connection field and reopens it when closed. The ExecuteSQL overloads and GetDataSet close it in
 * finally, and GetDataReader hands closing to the returned reader. Errors go to log.WriteMyLog and
 * become -1, false, null or an empty DataSet. The update, insert and delete helpers build SQL text
 * by concatenation with single quotes doubled in values, and one insert overload requires a
 * numeric key.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Runtime.InteropServices;
using System.Data.Odbc;
using System.Globalization;


namespace dbbase
{
	public class odbctosql
	{
		protected SqlConnection Connection;

		protected string ConnectionString;
		[DllImport("kernel32")]
		private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpString, StringBuilder retVal, int size, string lpFileName);
		/// <summary>
		/// The ODBC connection is opened only to learn the server and database names; the user and
		/// password come from the [sqlserver] section of sz.ini in the startup folder, and only the
		/// password has its quotes doubled. If any step throws, the error is logged and
		/// ConnectionString stays unset, so later Open calls fail and are logged.
		/// </summary>
		public odbctosql(string odbcstring)
		{
			OdbcConnection myoc;
			string dname="";
			string dtdb="";
			try
			{
				myoc=new OdbcConnection(odbcstring);
				myoc.Open();
				dname=myoc.DataSource.ToString();
				dtdb=myoc.Database.ToString();
				// 用户名和密码取自程序目录 sz.ini 的 [sqlserver] 节
				string sz=System.Windows.Forms.Application.StartupPath+"\\sz.ini";
				StringBuilder xx=new StringBuilder(255);
				GetPrivateProfileString("sqlserver","UserID","",xx,255,sz);
				string uid=xx.ToString().Trim();
				GetPrivateProfileString("sqlserver","PassWord","",xx,255,sz);
				ConnectionString="Server='"+dname+"';Database='"+dtdb+"';Uid='"+uid+"';pwd='"+xx.ToString().Trim().Replace("'","''")+"'";
				myoc.Close();


             
			}
			catch(Exception e)
			{
				log.WriteMyLog(e.Message);
			}
		}
		/// <summary>
		/// Same as the other constructor, but the caller passes the credentials instead of having
		/// them read from sz.ini.
		/// </summary>
		public odbctosql(string odbcstring,string ouid,string opwd)
		{
			OdbcConnection myoc=new OdbcConnection(odbcstring);
			
			try
			{
				myoc.Open();
				ConnectionString="Server='"+myoc.DataSource+"';Database='"+myoc.Database+"';Uid='"+ouid+"';pwd='"+opwd.Replace("'","''")+"'";
				myoc.Close();
			}
			catch(Exception e)
			{
				log.WriteMyLog(e.Message);
			}
			}


		/// <summary>
		/// Failures are logged rather than thrown, leaving Connection null or closed; the caller's
		/// next command then fails and takes its own error path.
		/// </summary>
		protected void Open()
		{
			if (Connection == null)
			{ try
				{Connection = new SqlConnection(ConnectionString);}
			catch(Exception e)
			{log.WriteMyLog(e.Message);

			}
			}
			if ( Connection != null && Connection.State.Equals(ConnectionState.Closed) ) 
			{ try
				{Connection.Open();
				}
			catch(Exception e)
			{log.WriteMyLog(e.Message);
			}
			} 
		
		}


		public void Close()
		{
			try
			{ if ( Connection != null ) Connection.Close();
			}
			catch(Exception e)
			{log.WriteMyLog(e.Message);

			}

		}

		/// <summary>
		/// CommandBehavior.CloseConnection closes the shared connection when the caller closes the
		/// reader; Open reopens it on the next call.
		/// </summary>
		public SqlDataReader GetDataReader(string SqlString)
		{
			Open();
			
			try
			{
				SqlCommand MyCommand = new SqlCommand(SqlString, Connection);
				return MyCommand.ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch(Exception e)
			{log.WriteMyLog(e.Message);
				return null;
			}

		}

		
		public DataTable GetDataTable(string SqlString, string tablename)
		{
			// After a failed fill the DataSet holds no table of that name, and the lookup returns
			// null.
			DataSet MySet = GetDataSet(SqlString,tablename);

			MySet.CaseSensitive = false;
			return MySet.Tables[tablename];
		}

		public int ExecuteSQL(string SqlString)
		{

			int per = -1;
			Open();
			try
			{
			
				SqlCommand MyCommand = new SqlCommand(SqlString, Connection);
				    // Returns the affected row count, or -1 for statements other than insert,
				    // update and delete, which callers here treat as failure.
				    per= MyCommand.ExecuteNonQuery();
			}
			catch(Exception e)
			{   log.WriteMyLog(e.Message);
				per= -1;
			}
		    finally
			{Close();}
			
			return per;

		}

	

		// 带一个二进制（Image）参数的 sql 命令执行
		public int ExecuteSQL(string SqlString,string Parameters,byte[] bytes)
		{

			int per = -1;
			Open();
			try
			{
			
				SqlCommand MyCommand = new SqlCommand(SqlString, Connection);
				// Parameters is the parameter name and must match a placeholder in SqlString, e.g.
				// @img in update t set pic=@img; the bytes go as SqlDbType.Image, so no quoting
				// applies to them.
				SqlParameter param=new SqlParameter(Parameters,SqlDbType.Image);
				param.Value = bytes;
				MyCommand.Parameters.Add(param);
				per= MyCommand.ExecuteNonQuery();
				
			}
			catch(Exception e)
			{  
				log.WriteMyLog(e.Message);
				per= -1;
			}
			finally
			{Close();}
			
			return per;
			
		}	

		public DataSet GetDataSet(string SqlString, string tablename)
		{
			DataSet MySet = new DataSet();
			
			Open();

			try
			{
				SqlDataAdapter MyDataAdapter = new SqlDataAdapter(SqlString, Connection);
				// Errors are logged and the DataSet is returned whatever its state, empty if the
				// query failed.
				MyDataAdapter.Fill(MySet, tablename);
				  
			}
		
			catch(Exception e)
			{
				log.WriteMyLog(e.Message);
			}
			finally
			{ Close();}
			

			return MySet;
		}

	
		// 多条 sql 命令在同一事务中执行
		public bool ExecuteSQL(string[] SqlStrings)
		{
			
			bool i=true;
			Open();
			SqlCommand MyCommand = new SqlCommand();
			SqlTransaction tran = null;
			try
			{
				// Throws if Open could not open the connection; the catch then logs and returns
				// false with tran still null.
				tran = Connection.BeginTransaction();
				MyCommand.Connection = Connection;
				MyCommand.Transaction =tran; 
				// The first failing statement stops the loop, and the catch rolls back the
				// statements already run; an empty array commits nothing and returns true.
				foreach (string sqli in SqlStrings)
				{
					MyCommand.CommandText =sqli;
					MyCommand.ExecuteNonQuery();
				}

				tran.Commit();
			}
			catch(Exception e)
			{   
				log.WriteMyLog(e.Message);
				i=false;

				if (tran != null) tran.Rollback();
			}
			finally
			{Close();}

			return i;

		}



		public bool dbok()
		{
			bool d=true;
			SqlConnection dbconn = null;
			try
			{
				// Uses its own connection rather than the shared field, and Connect Timeout=1
				// makes the probe give up after about one second when the server cannot be
				// reached.
				dbconn = new SqlConnection(ConnectionString+";Connect Timeout=1");
				dbconn.Open();	
				d=true;
			}
			catch(Exception e)
			{
				log.WriteMyLog(e.Message);
				d=false;
			}
			finally
			{ if ( dbconn != null ) dbconn.Close();}

			return d;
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
			// An update matching 0 rows counts as success; only -1 is failure.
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
		
			// Builds the same text as the executing overload but leaves running it to the caller,
			// e.g. inside the transactional ExecuteSQL.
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
		//更新数据库根据表名称

		//以表的表名，字段组，字段值组进行所要修改的数据库数据更新

		public bool updatesql(string tablename,ref string[] fieldname,ref string[] fieldvalue,string where,out int cot)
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
			
			// cot receives the affected row count or -1, so a caller can tell an update that
			// matched no rows (true, 0) from one that failed.
			cot=ExecuteSQL(sqlstring);
			if(cot!=-1)
			{return true;}
			else
			{ return false;}

		}
		//插入数据库根据表名称

		//以表的表名，字段组，字段值组进行插入数据库

		// 插入操作
		public bool insertsql(string tablename, ref string[] fieldname,ref string[] fieldvalue,string mainid,string mainvale)
		{
			int fnum=fieldname.Length;
			string sqlstring,sqlwhere;
			string [] sqlstringn;
			// Unlike the Jet version, the key is written unquoted, so it must parse as a number; a
			// non-numeric key returns false before any SQL runs. Example: mainvale ' 42 ' gives
			// insert into t (id) values(42) then update t set ... where id=42, both in one
			// transaction.
			string numvalue=numericliteral(mainvale);
			if (numvalue==null)
			{ return false;}
			sqlstring="insert into "+tablename+" ("+mainid+") values("+numvalue+")";
			sqlwhere="update "+tablename+" set ";
			for (int i=0;i<fnum;i++)
			{
				sqlwhere=sqlwhere+fieldname[i]+"='"+fieldvalue[i].Replace("'","''")+"'";
				if (i<fnum-1)
				{
					sqlwhere=sqlwhere+",";
				}
			}
			sqlwhere=sqlwhere+ " where "+mainid+"="+numvalue+"";
			sqlstringn=new string[]{sqlstring,sqlwhere};
			if (ExecuteSQL(sqlstringn))
			{return true;}
			else
			{
				return false;}

		}

		//插入数据库根据表名称

		//以表的表名，字段组，字段值组进行插入数据库

		public bool insertsql(string tablename,ref string[] fieldname,ref string[] fieldvalue)
		{
			int fnum=fieldname.Length;
		
			// Every value is quoted as text. Example: fields {a,b} and values {1, O'K} give insert
			// into t (a,b) values ('1','O''K').
			string sqlstring="insert into "+tablename+" (";
			for (int i=0;i<fnum;i++)
			{
				sqlstring=sqlstring+fieldname[i];
				if (i<fnum-1)
				{
					sqlstring=sqlstring+",";
				}
			}

			sqlstring=sqlstring+ ") values (";
			for (int i=0;i<fnum;i++)
			{
				sqlstring=sqlstring+"'"+fieldvalue[i].Replace("'","''")+"'";
				if (i<fnum-1)
				{
					sqlstring=sqlstring+",";
				}
			}
			sqlstring=sqlstring+")";
			// Success needs at least one inserted row, a stricter test than the != -1 used by
			// update and delete.
			if (ExecuteSQL(sqlstring)>0)
			{return true;}
			else
			{return false;}
		}

	
		// 合成SQL字符串
		public void insertsql(string tablename,ref string[] fieldname,ref string[] fieldvalue,out string sqlstring)
		{
			int fnum=fieldname.Length;
		
			// Produces the same text as the executing overload without running it.
			sqlstring="insert into "+tablename+" (";
			for (int i=0;i<fnum;i++)
			{
				sqlstring=sqlstring+fieldname[i];
				if (i<fnum-1)
				{
					sqlstring=sqlstring+",";
				}
			}

			sqlstring=sqlstring+ ") values (";
			for (int i=0;i<fnum;i++)
			{
				sqlstring=sqlstring+"'"+fieldvalue[i].Replace("'","''")+"'";
				if (i<fnum-1)
				{
					sqlstring=sqlstring+",";
				}
			}
			sqlstring=sqlstring+")";
		}


		/// <summary>
		/// Re-emits the parsed value in invariant form, so a comma decimal separator from the
		/// current culture never reaches the SQL; returns null when parsing fails, e.g. for '1,000'
		/// or '1e3'.
		/// </summary>
		private static string numericliteral(string value)
		{
			decimal d;
			if (!decimal.TryParse(value, NumberStyles.AllowLeadingSign|NumberStyles.AllowDecimalPoint|NumberStyles.AllowLeadingWhite|NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out d))
			{ return null;}
			return d.ToString(CultureInfo.InvariantCulture);
		}

		//数据库删除操作
		public bool deletesql(string tablename,string mainid,string mainvale)
		{

			// The key is matched as quoted text, unlike the numeric-key insert overload, which
			// writes it unquoted.
			string sqlstring="delete from "+tablename+ " where ("+mainid+"='"+mainvale.Replace("'","''")+"')";
			if (ExecuteSQL(sqlstring)!=-1)
			{return true;}
			else
			{ return false;}


		}
	}
}

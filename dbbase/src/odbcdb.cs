/*
 * Builds a SQL Server connection string from an ODBC DSN string, then runs queries, non-queries,
 * image-parameter statements and multi-statement transactions over one shared SqlConnection. The
 * constructor takes the server name from the DSN's registry entry and the database name from an
 * opened ODBC connection. If that fails, it reads server, database, user and password from sz.ini
 * next to the executable instead. Each data helper calls Open, which creates the connection on
 * first use and reopens it when closed; most helpers then call Close in a finally block. The
 * updatesql, insertsql and deletesql helpers build statement text by concatenation, doubling
 * single quotes in values, and pass it to ExecuteSQL. Errors are logged through log.WriteMyLog and
 * reported as -1, false, null or an empty DataSet.
 */
using System; 
using System.Data;  
using System.Data.Odbc;
using System.Data.SqlClient; 
using System.Runtime.InteropServices ;
using System.Text;
using Microsoft.Win32;

namespace dbbase
{
    public class odbcdb
    {
        /// <summary>
        /// Reads one key from an INI file into retVal, falling back to the lpString default (here
        /// always empty) when the key is missing; the 255 passed as size matches the StringBuilder
        /// capacity used by every call.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int   GetPrivateProfileString(string lpAppName,string lpKeyName,string lpString,System.Text.StringBuilder retVal,int size,string lpFileName);

        /// <summary>
        /// Shared by every helper: Open creates it once and reuses the same object afterwards, and
        /// Close only closes it, so state carries over between calls.
        /// </summary>
        protected SqlConnection   Connection; 
        /// <summary>
        /// Set only in the constructor; every value in it is wrapped in single quotes, which is why
        /// quotes in passwords are doubled.
        /// </summary>
        protected string                ConnectionString;   
 
        public odbcdb(string odbcstring,string uid,string pwd)
        {

            //获得数据库名
            string DnsName="";
            // Example: "DSN=pathnet;UID=x" gives dsnbegin 4 and dsnend 11, so the name is
            // "pathnet". The match is case-sensitive, and if "DSN=" is absent IndexOf returns -1,
            // so the name starts at the fourth character.
            int dsnbegin = odbcstring.IndexOf("DSN=") + 4;
            int dsnend = odbcstring.IndexOf(";", dsnbegin);
            // Handles a DSN that is the last key, with no semicolon after it.
            if (dsnend < 0) dsnend = odbcstring.Length;
            DnsName = odbcstring.Substring(dsnbegin, dsnend - dsnbegin);  

            string tmpDbid="";
            // tmpDbid becomes lower-case "pathnet" for any casing of that DSN; otherwise it keeps
            // the DSN exactly as given, and later picks the INI section to read.
            if (DnsName.ToLower()=="pathnet")
            {
                tmpDbid="pathnet";
            }
            else
            {
                tmpDbid=DnsName;
            }

          // From here DnsName holds the DSN's Server value, not the DSN name; if the key does not
          // exist, it keeps the DSN name.
          RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\ODBC\\ODBC.INI\\" + DnsName);
          try
          {

             if (rk!=null )
             {
                 DnsName=rk.GetValue("Server","").ToString(); 
                 rk.Close();                
             }
          }
           catch (Exception)
           {
           }

            String dbname  = "";
            String txtUID ="";
            String txtPwd="";

            // Empty credentials are replaced only for the ODBC success path; the INI fallback uses
            // its own UserID and PassWord keys.
            if (uid =="")
            {
                uid="pathnet" ;
            }
            if (pwd =="")
            {
                pwd="CHANGE_ME";
            }
             try
             {
                // The ODBC connection is opened only to learn its database name. Any failure here,
                // such as a missing DSN or an unreachable server, falls through to the INI lookup.
                OdbcConnection odbc = new OdbcConnection (odbcstring );
                odbc.Open();   //打开    
                dbname= odbc.Database.ToString() ; 
                // Doubling quotes keeps a password like a'b inside its quotes as 'a''b'.
                ConnectionString = "Server='"+DnsName +"';Database='"+dbname+"';Uid='"+uid+"';pwd='"+pwd.Replace("'","''")+"'";     
                odbc.Close(); 
            }
            catch(Exception ex)
            {
                log.WriteMyLog(ex.Message);  
                if (tmpDbid =="pathnet")
                {
                    // Missing keys or a missing file give empty strings, which produce a
                    // connection string with empty values.
                    string Ini_dir= System.Windows.Forms.Application .StartupPath+"\\sz.ini";

                    // The same builder is reused; each read replaces its contents, so each value
                    // is copied out before the next call.
                    StringBuilder sb = new StringBuilder (255);
                    GetPrivateProfileString ("sqlserver","Server","",sb,255,Ini_dir);
                    DnsName =sb.ToString().Trim ();

                    GetPrivateProfileString ("sqlserver","DataBase","",sb,255,Ini_dir);
                    dbname =sb.ToString().Trim ();

                    GetPrivateProfileString ("sqlserver","UserID","",sb,255,Ini_dir);
                    txtUID=sb.ToString().Trim ();

                    GetPrivateProfileString ("sqlserver","PassWord","",sb,255,Ini_dir);
                    txtPwd =sb.ToString().Trim ().Replace("'","''");

                    ConnectionString = "Server='" + DnsName + "';Database='" + dbname + "';Uid='" + txtUID + "';pwd='" + txtPwd + "'";
                }
                else
                {
                    //custom 
                    string Ini_dir= System.Windows.Forms.Application .StartupPath+"\\sz.ini";

                    StringBuilder sb = new StringBuilder (255);
                    // The section name is the DSN name as typed in odbcstring, not the registry
                    // server name.
                    GetPrivateProfileString (tmpDbid,"Server","",sb,255,Ini_dir);
                    DnsName =sb.ToString().Trim ();

                    GetPrivateProfileString (tmpDbid,"DataBase","",sb,255,Ini_dir);
                    dbname =sb.ToString().Trim ();

                    GetPrivateProfileString (tmpDbid,"UserID","",sb,255,Ini_dir);
                    txtUID=sb.ToString().Trim ();

                    GetPrivateProfileString (tmpDbid,"PassWord","",sb,255,Ini_dir);
                    txtPwd =sb.ToString().Trim ().Replace("'","''");

                    ConnectionString = "Server='" + DnsName + "';Database='" + dbname + "';Uid='" + txtUID + "';pwd='" + txtPwd + "'";
                }
            }
        }   

        /// <summary>
        /// Creates the connection only when none exists and opens it only when its state is Closed.
        /// Failures are only logged, so callers go on and fail inside their own try blocks.
        /// </summary>
        protected void Open()   
        {
            bool  Success; 
            Success = (Connection == null);
            if (Success) 
             { 
                try 
                { 
                        Connection = new SqlConnection(ConnectionString);
                } 
                catch (Exception ex)  
                { 
                    log.WriteMyLog(ex.Message); 
                } 
              
             } 
            Success = Connection != null && Connection.State.Equals(ConnectionState.Closed); 
            if (Success)  
            { 
                try 
                { 
                     Connection.Open(); 
                } 
                catch (Exception ex) 
                { 
                    log.WriteMyLog(ex.Message); 
                } 
             } 
        }   

        /// <summary>
        /// Leaves the SqlConnection object in place so the next Open can reopen it.
        /// </summary>
        public void Close() 
        { 
            try 
            { 
                if (Connection!=null ) Connection.Close(); 
            }    
            catch (Exception ex) 
            { 
                log.WriteMyLog (ex.Message); 
            }
        } 

        //-----------------------------------------------------------
        public SqlDataReader GetDataReader(string SqlString)
        {
            // Connection is not closed here. With CommandBehavior.CloseConnection, closing the
            // returned reader closes Connection, so the caller must close the reader.
            Open();   
            try 
            { 
                    SqlCommand SqlCommandCatch = new SqlCommand (SqlString,Connection);
                    return SqlCommandCatch.ExecuteReader(CommandBehavior.CloseConnection);
            } 
            catch (Exception ex) 
            {
                log.WriteMyLog(ex.Message);
                return null;
            }	
        }

        //-----------------------------------------------------------
        public DataTable GetDataTable(string SqlString,string tablename)
        {
            // If the fill failed, the DataSet has no such table and the indexer returns null.
            DataSet dataSet= GetDataSet(SqlString,tablename);
            dataSet.CaseSensitive =false;
            return dataSet.Tables[tablename];
        }
        //--------------------------------------------------------

        public int ExecuteSQL(string SqlString)
        {
            // ExecuteNonQuery itself returns -1 for statements that report no row count, so -1
            // does not always mean an error occurred.
            int returncount = -1;
            Open();
            try
            {
                    SqlCommand SqlCommandCatch = new SqlCommand(SqlString, Connection);
                    returncount = SqlCommandCatch.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                log.WriteMyLog(ex.Message);
                returncount = -1;
            }
            finally
            {
                Close();
            }
            return returncount;
        }
        //-----------------------------------------------------------
        public int ExecuteSQL(string SqlString,string Parameters,byte[] bytes)
        {
            int returncount = -1;
            Open();
            try
            {
                    SqlCommand SqlCommandCatch = new SqlCommand(SqlString, Connection);     
                    // Parameters is the parameter name used inside SqlString, for example @img;
                    // the byte array is bound as SqlDbType.Image.
                    SqlParameter myParm = new SqlParameter (Parameters, SqlDbType.Image);
                    myParm.Value = bytes;
                    SqlCommandCatch.Parameters.Add(myParm);
                    returncount = SqlCommandCatch.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                log.WriteMyLog(ex.Message);
                
                returncount = -1;
            }
            finally
            {
                Close();
            }
            return returncount;
        }
        //-----------------------------------------------------------
        public DataSet GetDataSet(string SqlString,string tablename)
        {
            // Created before Open so an empty DataSet is returned when the query fails.
            DataSet dataSet=new DataSet();
            
            Open();
            try
            {
                    SqlDataAdapter myCommand = new SqlDataAdapter(SqlString,Connection);
                    myCommand.Fill(dataSet,tablename);
            }
            catch (Exception ex)
            {
                log.WriteMyLog(ex.Message);
            }
            finally
            {
                Close();
            }
            return dataSet;
        }

        //-----------------------------------------------------------
        public bool ExecuteSQL(string[] SqlStrings)
        {
            // Runs every statement in one transaction; the first failure stops the loop and rolls
            // back the earlier ones. An empty array commits nothing and returns true.
            bool returnflag =true;
           Open();
                SqlCommand  SqlCommandCatch = new SqlCommand();

                SqlTransaction SqlTransCatch = null;  
                try
                {
                    // If Open failed, this throws before a transaction exists, so the catch skips
                    // Rollback and returns false.
                    SqlTransCatch = Connection.BeginTransaction();  
                    SqlCommandCatch.Connection =Connection; 
                    SqlCommandCatch.Transaction =SqlTransCatch;  
                    foreach (string SqlString in SqlStrings)
                    {
                        SqlCommandCatch.CommandText = SqlString;
                        SqlCommandCatch.ExecuteNonQuery();
                    }
                    SqlTransCatch.Commit();
                }  
                catch(Exception ex)  
                { 
                    log.WriteMyLog(ex.Message);
                    returnflag =false; 
                    if (SqlTransCatch != null) SqlTransCatch.Rollback();    
 
                  } 
                finally
                { 
                    Close();
                }
            return returnflag;
        }


        //--------------------------------------------------------
        public bool dbok()
        {
            // Uses its own connection with Connect Timeout=1 appended, so the check leaves the
            // shared Connection untouched and gives up on an unreachable server after about one
            // second.
            bool returnflag=true;
            SqlConnection dbconn = null;
            try
            {
                dbconn = new SqlConnection(ConnectionString+";Connect Timeout=1");
                dbconn.Open();     
                returnflag =true;
                }
            catch (Exception ex)
            {
                log.WriteMyLog (ex.Message);
                returnflag =false;
            }  
            finally
            {
                if (dbconn != null) dbconn.Close();
            }
            return returnflag;
        }
        /// <summary>
        /// Example: names {"a","b"}, values {"x","o'k"}, where "id=1" give update t set
        /// a='x',b='o''k' where id=1. The where text is used verbatim, extra values are ignored,
        /// and fewer values than names throws IndexOutOfRangeException.
        /// </summary>
        public bool updatesql(string tablename,ref string[] fieldname,ref string[] fieldvalue,string where)
        {
            int index=fieldname.Length  ; 
            string sql="update "+tablename +" set ";
            for (int i=0;i <index ;i++ )
            {
                sql +=fieldname[i] +"='"+ fieldvalue[i] .Replace("'","''")+"'"; 
                if (i<index -1)  
                {
                    sql +=","; 
                }
            }
            sql =sql +" where "+where ;
            bool returnflag=false;
            // Only -1 counts as failure, so an update that matches no rows still returns true.
            returnflag =(ExecuteSQL(sql) ==-1)?false:true; 
            if (returnflag)
            {
                return true ;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the same statement text as the other updatesql overloads and returns it through
        /// sqlstring without running it.
        /// </summary>
        public void updatesql(string tablename,ref string[] fieldname,ref string[] fieldvalue,string where,out string sqlstring)
        {
            int index=fieldname.Length  ; 
            sqlstring="update "+tablename +" set ";
            for (int i=0;i <index ;i++ )
            {
                sqlstring =sqlstring +fieldname[i] +"='"+ fieldvalue[i] .Replace("'","''")+"'"; 
                if (i<index -1)  
                {
                    sqlstring =sqlstring +","; 
                }
            }
            sqlstring =sqlstring +" where "+where ;

        }

        /// <summary>
        /// cot receives the raw ExecuteSQL count, which is -1 on failure.
        /// </summary>
        public bool updatesql(string tablename,ref string[] fieldname,ref string[] fieldvalue,string where,out int cot)
        {
            int index=fieldname.Length  ; 
            string sql="update "+tablename +" set ";
            for (int i=0;i <index ;i++ )
            {
                sql +=fieldname[i] +"='"+ fieldvalue[i] .Replace("'","''")+"'"; 
                if (i<index -1)  
                {
                    sql +=","; 
                }
            }
            sql =sql +" where "+where ;
            cot=ExecuteSQL(sql) ;
            bool returnflag=false;
            returnflag =(cot ==-1)?false:true; 
            if (returnflag)
            {
                return true ;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Inserts a row holding only the key column, then updates the other columns of every row
        /// with that key value. Both statements share one transaction, so a failed update also
        /// undoes the insert.
        /// </summary>
        public bool insertsql(string tablename,ref string[] fieldname,ref string[]  fieldvalue,string  mainid,string mainvale)
        {
            bool returnflag;//返回标志
            int index=fieldname.Length ;//name长度
            //插入sql
            string sql1="insert into "+tablename +" ("+mainid+") values('"+mainvale.Replace("'","''")+"')";

            //更新sql
            string sql2="update "+tablename +" set ";
            for (int i=0;i <index ;i++ )
            {
                sql2 +=fieldname[i] +"='"+ fieldvalue[i] .Replace("'","''")+"'"; 
                if (i<index -1)  
                {
                    sql2 +=","; 
                }
            }
            sql2 +=" where "+mainid+"='"+mainvale.Replace("'","''")+"'"; 

            string[] sqlstings ={sql1,sql2 };
            returnflag =ExecuteSQL(sqlstings);
            if (returnflag)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Example: names {"a","b"}, values {"1","x"} give insert into t (a,b) values ('1','x').
        /// Every value is quoted as a string literal.
        /// </summary>
        public bool insertsql(string tablename,ref string[] fieldname,ref string[]  fieldvalue)
        {
            int index=fieldname.Length;
            //插入sql
            string sql="insert into "+tablename +" (";
            for (int i=0;i <index ;i++ )
            {
                sql +=fieldname[i]; 
                if (i<index -1)  
                {
                    sql +=","; 
                }            
            }
            sql +=") values (";
            for (int i=0;i <index ;i++ )
            {
                sql +="'"+ fieldvalue[i].Replace("'","''") +"'";          
                if (i<index -1)  
                {
                    sql +=","; 
                }            
            }


            sql +=")";     
            // Success requires at least one inserted row, unlike updatesql, which accepts a count
            // of zero.
            return(ExecuteSQL(sql)>0)?true:false ;
        }


        /// <summary>
        /// Returns the insert text through sqlstring without running it.
        /// </summary>
        public void insertsql(string tablename,ref string[] fieldname,ref string[]  fieldvalue,out string sqlstring)
        {
            int index=fieldname.Length;
            //插入sql
            sqlstring="insert into "+tablename +" (";
            for (int i=0;i <index ;i++ )
            {
                sqlstring =sqlstring +fieldname[i]; 
                if (i<index -1)  
                {
                    sqlstring =sqlstring +","; 
                }            
            }
            sqlstring =sqlstring+") values (";
            for (int i=0;i <index ;i++ )
            {
                sqlstring =sqlstring +"'"+ fieldvalue[i].Replace("'","''") +"'";          
                if (i<index -1)  
                {
                    sqlstring =sqlstring +","; 
                }            
            }
            sqlstring =sqlstring+")";     
        }

        /// <summary>
        /// Matches on one column compared as a quoted string; a delete that matches no rows still
        /// returns true.
        /// </summary>
        public bool deletesql(string tablename,string mainid,string mainvale)
        {
            string sql="delete from "+tablename +" where ("+mainid+"='"+mainvale.Replace("'","''")+"')";
            if (ExecuteSQL(sql)==-1)
            {
                return false;
            }
            else
            {
                return true;
            }        
        }
    }
}

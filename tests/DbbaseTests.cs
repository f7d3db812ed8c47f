/*
 * Tests the dbbase classes against a live database, reached through the sz.ini beside the test
 * binary and through a DSN named pathnet. The tests check that built SQL doubles single quotes and
 * that methods keyed by a numeric column refuse other keys. They also check that batches roll back
 * together and that connection failures come back as false, null or -1 instead of exceptions.
 * Several tests expect an existing T_SZ row with F_XL 'lcdycs' and F_SZZ '3'.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using dbbase;
using Xunit;

public class DbbaseTests
{
    /// <summary>
    /// This is the test binary's folder; its sz.ini is the one that reaches the working server.
    /// </summary>
    static string Dir = AppDomain.CurrentDomain.BaseDirectory;

    [Fact]
    public void OutOverloadsBuildInsertAndUpdateWithQuotesDoubled()
    {
        string[] names = { "F_XL", "F_SZZ" };
        string[] values = { "a", "O'Brien" };
        string sql;
        new sqldb(Dir).insertsql("T_SZ", ref names, ref values, out sql);
        // O'Brien is written as 'O''Brien', so the quote stays inside the literal.
        Assert.Equal("insert into T_SZ (F_XL,F_SZZ) values ('a','O''Brien')", sql);
        new sqldb(Dir).updatesql("T_SZ", ref names, ref values, "F_XL='a'", out sql);
        Assert.Equal("update T_SZ set F_XL='a',F_SZZ='O''Brien' where F_XL='a'", sql);
        // mdbdb has to build the same update text as sqldb.
        new mdbdb(Dir, "mdb").updatesql("T_SZ", ref names, ref values, "F_XL='a'", out sql);
        Assert.Equal("update T_SZ set F_XL='a',F_SZZ='O''Brien' where F_XL='a'", sql);
    }

    [Fact]
    public void NumericKeyMethodsRefuseOtherKeys()
    {
        // The key text '1 or 1=1' is not a number, so the delete is refused and returns false.
        Assert.False(new mdbdb(Dir, "mdb").deletesqlmdbint("T_SZ", "F_XL", "1 or 1=1"));
        string[] names = { "F_SZZ" };
        string[] values = { "x" };
        Assert.False(new odbctosql("DSN=pathnet;UID=pathnet;PWD=pathnet").insertsql("T_SZ", ref names, ref values, "F_XL", "1 or 1=1"));
        // The lcdycs row still reads 3, which shows the refused insert left the table as it was.
        Assert.Equal("3", Db.Sql("pathnet", "select F_SZZ from T_SZ where F_XL='lcdycs'").Rows[0][0]);
    }

    [Fact]
    public void SqldbInsertsReadsUpdatesAndDeletes()
    {
        sqldb db = new sqldb(Dir);
        string[] names = { "F_SZZ" };
        // The value holds a quote and Chinese characters, so one round trip checks both quoting
        // and Unicode storage.
        string[] values = { "甲'乙" };
        Assert.True(db.insertsql("T_SZ", ref names, ref values, "F_XL", "T1"));
        Assert.Equal("甲'乙", db.GetDataTable("select F_SZZ from T_SZ where F_XL='T1'", "t").Rows[0][0]);
        values[0] = "丙";
        Assert.True(db.updatesql("T_SZ", ref names, ref values, "F_XL='T1'"));
        Assert.Equal("丙", db.GetDataSet("select F_SZZ from T_SZ where F_XL='T1'", "t").Tables["t"].Rows[0][0]);
        Assert.True(db.deletesql("T_SZ", "F_XL", "T1"));
        // Zero rows after the delete shows that the key-based delete matched T1.
        Assert.Equal(0, db.GetDataTable("select F_SZZ from T_SZ where F_XL='T1'", "t").Rows.Count);
    }

    [Fact]
    public void SeveralStatementsRollBackTogetherWhenOneFails()
    {
        sqldb db = new sqldb(Dir);
        // The second statement fails on a table that does not exist, so the first insert has to be
        // rolled back with it; finding no T2 row confirms this.
        Assert.False(db.ExecuteSQL(new[] { "insert into T_SZ (F_XL,F_SZZ) values ('T2','x')", "insert into nosuch values (1)" }));
        Assert.Equal(0, db.GetDataTable("select * from T_SZ where F_XL='T2'", "t").Rows.Count);
        // Statements in one batch see each other's changes: the update finds the T3 row inserted
        // just before it.
        Assert.True(db.ExecuteSQL(new[] { "insert into T_SZ (F_XL,F_SZZ) values ('T3','x')", "update T_SZ set F_SZZ='y' where F_XL='T3'" }));
        Assert.Equal("y", db.GetDataTable("select F_SZZ from T_SZ where F_XL='T3'", "t").Rows[0][0]);
    }

    [Fact]
    public void ImageParameterIsStoredAndReadBack()
    {
        sqldb db = new sqldb(Dir);
        byte[] image = { 0, 1, 2, 255 };
        // The 1 returned is the number of rows affected. The byte array has to come back through
        // the reader unchanged.
        Assert.Equal(1, db.ExecuteSQL("insert into T_SZ (F_XL,F_SZZ) values ('T4',@img)", "@img", image));
        SqlDataReader reader = db.GetDataReader("select F_SZZ from T_SZ where F_XL='T4'");
        Assert.True(reader.Read());
        Assert.Equal(image, (byte[])reader[0]);
        reader.Close();
    }

    [Fact]
    public void DbokTellsWhetherTheServerAnswers()
    {
        string dir = Path.Combine(Path.GetTempPath(), "dbok" + Guid.NewGuid());
        Directory.CreateDirectory(dir);
        // Port 1 on the local machine is expected to have no SQL Server listening, so dbok has to
        // answer false rather than throw.
        File.WriteAllText(Path.Combine(dir, "sz.ini"), "[sqlserver]\nServer=127.0.0.1,1\nDataBase=pathnet\n");
        Assert.False(new sqldb(dir).dbok());
        Assert.True(new sqldb(Dir).dbok());
    }

    [Fact]
    public void OdbcClassesReachTheDatabaseThroughTheDsn()
    {
        Assert.Equal("3", new odbcdb("DSN=pathnet;UID=pathnet;PWD=pathnet", "", "").GetDataTable("select F_SZZ from T_SZ where F_XL='lcdycs'", "t").Rows[0][0]);
        Assert.Equal("3", new odbctosql("DSN=pathnet;UID=pathnet;PWD=pathnet").GetDataTable("select F_SZZ from T_SZ where F_XL='lcdycs'", "t").Rows[0][0]);
        // Even a bare DSN string, with no UID or PWD, has to reach the data.
        Assert.Equal("3", new odbcdb("DSN=pathnet", "", "").GetDataTable("select F_SZZ from T_SZ where F_XL='lcdycs'", "t").Rows[0][0]);
    }

    [Fact]
    public void PasswordWithAQuoteStillConnects()
    {
        string dir = Path.Combine(Path.GetTempPath(), "pwd" + Guid.NewGuid());
        Directory.CreateDirectory(dir);
        // The password holds a single quote, and each class still has to build a usable
        // connection.
        File.WriteAllText(Path.Combine(dir, "sz.ini"), "[sqlserver]\nServer=127.0.0.1\nDataBase=pathnet\nUserID=pathnet\nPassWord=pa'ss\n");
        string sql = "select F_SZZ from T_SZ where F_XL='lcdycs'";
        Assert.Equal("3", new sqldb(dir).GetDataTable(sql, "t").Rows[0][0]);
        Assert.Equal("3", new odbcdb("DSN=pathnet;UID=pathnet;PWD=pathnet", "pathnet", "pa'ss").GetDataTable(sql, "t").Rows[0][0]);
        Assert.Equal("3", new odbctosql("DSN=pathnet;UID=pathnet;PWD=pathnet", "pathnet", "pa'ss").GetDataTable(sql, "t").Rows[0][0]);
    }

    // A user name with a quote makes the connection string unreadable; a DSN that is not set up leaves it closed.
    [Fact]
    public void FailedConnectionGivesFailureInsteadOfThrowing()
    {
        string[] sqls = { "update T_SZ set F_SZZ=F_SZZ" };
        sqldb db = new sqldb("DSN=pathnet;UID=pathnet;PWD=pathnet", "O'Neil", "pathnet");
        // Each method reports the failure in its own way: GetDataTable and GetDataReader give
        // null, ExecuteSQL on a batch gives false, and odbcdb's single-statement ExecuteSQL gives
        // -1.
        Assert.Null(db.GetDataTable("select 1", "t"));
        Assert.False(db.ExecuteSQL(sqls));
        Assert.False(db.dbok());
        odbcdb odbc = new odbcdb("DSN=pathnet;UID=pathnet;PWD=pathnet", "O'Neil", "pathnet");
        Assert.Equal(-1, odbc.ExecuteSQL(sqls[0]));
        Assert.False(odbc.ExecuteSQL(sqls));
        odbctosql tosql = new odbctosql("DSN=pathnet;UID=pathnet;PWD=pathnet", "O'Neil", "pathnet");
        Assert.Null(tosql.GetDataReader("select 1"));
        Assert.False(tosql.ExecuteSQL(sqls));
        Assert.False(tosql.dbok());
        Assert.False(new sqldb("DSN=nosuch", "pathnet", "pathnet").ExecuteSQL(sqls));
    }

    [Fact]
    public void OdbcdbFallsBackToItsSectionOfSzIniWhenTheDsnFails()
    {
        // Writes a pathca section into the shared sz.ini; the values stay there after the test.
        // The count row is expected to arrive through this section once the pathca DSN fails.
        UI.Ini.WriteString("pathca", "Server", "127.0.0.1");
        UI.Ini.WriteString("pathca", "DataBase", "pathnet_ca");
        DataTable dt = new odbcdb("DSN=pathca;UID=pathnet;PWD=pathnet", "", "").GetDataTable("select count(*) from T_CAXX", "t");
        // count(*) always returns one row, so this checks that the query ran, not what the table
        // holds.
        Assert.Equal(1, dt.Rows.Count);
    }
}

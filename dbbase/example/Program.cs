using System;
using System.Data;
using dbbase;

// dbbase example: connects with the [sqlserver] section of sz.ini beside the program and lists
// the print settings held in T_SZ.
class Program
{
    static void Main()
    {
        sqldb db = new sqldb(AppDomain.CurrentDomain.BaseDirectory);
        Console.WriteLine("dbok: " + db.dbok());
        DataTable dt = db.GetDataTable("select F_XL,F_SZZ from T_SZ order by F_XL", "T_SZ");
        foreach (DataRow dr in dt.Rows)
            Console.WriteLine(dr["F_XL"] + " = " + dr["F_SZZ"]);
    }
}

using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Xunit;

public class RoutineTests
{
    [Fact]
    public void InpatientRoutinePrintsReleasedReportsAndMarksThem()
    {
        Db.Case("W7A", "", "住院", Db.Ago(48), zyh: "Z7");
        Db.Case("W7B", "", "住院", Db.Ago(0.01), zyh: "Z7");
        string message = UI.Run("zaltadex", new[] { "Z7" }, f => false).Single();
        Assert.Contains("病理号：W7B未正式发布", message);
        Assert.Contains("病理号W7A正在打印", message);
        Assert.Contains("\tprinttsdy\tW7A\t门诊-0图.frf", Db.PrintJobs("W7A").Single());
        Assert.Empty(Db.PrintJobs("W7B"));
        Assert.StartsWith("住院,是,", Db.Sql("pathnet", "select F_yl7 from T_jcxx where F_blh='W7A'").Rows[0][0].ToString());
    }

    [Fact]
    public void OutpatientRoutineFindsByIdCardAndPrintsOnceUnlessFwt()
    {
        string id = "11010119900101123X";
        Db.Case("W8A", "PW8", "门诊", Db.Ago(48), sfzh: id);
        Db.Case("W8B", "PW8", "门诊", Db.Ago(0.01), sfzh: id);
        string first = UI.Run("evtetro", new[] { id }, f => false).Single();
        Assert.Contains("病理号W8A正在打印", first);
        Assert.Contains("病理号：W8B未正式发布", first);
        Assert.StartsWith("病理号：W8A已打印", UI.Run("evtetro", new[] { id }, f => false).Single());
        Assert.Single(Db.PrintJobs("W8A"));
        UI.Ini.WriteString("DYBG", "fwt", "1");
        try
        {
            Assert.Contains("病理号W8A正在打印", UI.Run("evtetro", new[] { id }, f => false).Single());
        }
        finally
        {
            UI.Ini.WriteString("DYBG", "fwt", "0");
        }
        Assert.Equal(2, Db.PrintJobs("W8A").Length);
        Assert.Empty(Db.PrintJobs("W8B"));
    }

    // z1yy ends at its HIS row, which needs OleDb (not in Mono), so the program runs as a child.
    [Fact]
    public void ClinicRoutinePrintsRoutineAndSupplementaryReportsAndMarksThem()
    {
        Db.Case("W9A", "PW9", "门诊", Db.Ago(48));
        Db.Supplement("W9A", "1", Db.Ago(47));
        UI.Ini.WriteString("zzdy", "yymc", "z1yy");
        Process p = Process.Start(new ProcessStartInfo("mono", "renrabex.exe PW9 门诊") { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory });
        DataRow row = null;
        for (int i = 0; i < 300 && (row == null || !row["F_yl7"].ToString().Contains("BC1")); i++)
        {
            Thread.Sleep(100);
            row = Db.Sql("pathnet", "select F_sfdy,F_yl7 from T_jcxx where F_blh='W9A'").Rows[0];
        }
        if (!p.HasExited) p.Kill();
        Assert.Equal("是", row["F_sfdy"]);
        Assert.Matches("^CG,是,[0-9]{14};BC1,是,[0-9]{14};$", row["F_yl7"].ToString());
        Assert.Equal("是", Db.Sql("pathnet", "select F_bc_dyzt from T_bcbg where F_blh='W9A'").Rows[0][0]);
        Assert.Equal(new[] { "\tCG\t", "\tBC\t1" }, Db.PrintJobs("W9A").Select(l => l.Substring(l.IndexOf("\t\t") + 1)));
    }
}

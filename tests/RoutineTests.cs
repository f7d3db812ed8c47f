/*
 * Runs Form1's automatic print routines end to end for three hospital settings. Each test seeds
 * cases with Db.Case, lets UI.Run close every window that opens, and then checks three things: the
 * one message shown, the jobs recorded in print-jobs.txt, and the marks written to T_jcxx and
 * T_bcbg.
 */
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
        Db.Case("INPA", "", "住院", Db.Ago(48), zyh: "ZINP");
        // INPA was released 48 hours ago and INPB only 0.01 h, that is 36 seconds, ago. So INPB is
        // reported as not yet released while INPA prints.
        Db.Case("INPB", "", "住院", Db.Ago(0.01), zyh: "ZINP");
        // f => false closes each window as soon as it opens. Single asserts that the run showed
        // exactly one window, and its text carries both messages.
        string message = UI.Run("zaltadex", new[] { "ZINP" }, f => false).Single();
        Assert.Contains("病理号：INPB未正式发布", message);
        Assert.Contains("病理号INPA正在打印", message);
        Assert.Contains("\tprinttsdy\tINPA\t门诊-0图.frf", Db.PrintJobs("INPA").Single());
        Assert.Empty(Db.PrintJobs("INPB"));
        // F_yl7 for the printed case has to start with the patient kind followed by 是.
        Assert.StartsWith("住院,是,", Db.Sql("pathnet", "select F_yl7 from T_jcxx where F_blh='INPA'").Rows[0][0].ToString());
    }

    [Fact]
    public void OutpatientRoutineFindsByIdCardAndPrintsOnceUnlessFwt()
    {
        string id = "11010119900101123X";
        Db.Case("OUTPA", "POUTP", "门诊", Db.Ago(48), sfzh: id);
        Db.Case("OUTPB", "POUTP", "门诊", Db.Ago(0.01), sfzh: id);
        string first = UI.Run("evtetro", new[] { id }, f => false).Single();
        Assert.Contains("病理号OUTPA正在打印", first);
        Assert.Contains("病理号：OUTPB未正式发布", first);
        // A second run finds OUTPA already printed and prints nothing, so its job count stays at
        // one.
        Assert.StartsWith("病理号：OUTPA已打印", UI.Run("evtetro", new[] { id }, f => false).Single());
        Assert.Single(Db.PrintJobs("OUTPA"));
        // With DYBG fwt set to 1, the report that was already printed prints again. The finally
        // block writes 0 back so that later tests do not inherit the setting.
        UI.Ini.WriteString("DYBG", "fwt", "1");
        try
        {
            Assert.Contains("病理号OUTPA正在打印", UI.Run("evtetro", new[] { id }, f => false).Single());
        }
        finally
        {
            UI.Ini.WriteString("DYBG", "fwt", "0");
        }
        Assert.Equal(2, Db.PrintJobs("OUTPA").Length);
        Assert.Empty(Db.PrintJobs("OUTPB"));
    }

    // z1yy ends at its HIS row, which needs OleDb (not in Mono), so the program runs as a child.
    [Fact]
    public void ClinicRoutinePrintsRoutineAndSupplementaryReportsAndMarksThem()
    {
        Db.Case("CLINA", "PCLIN", "门诊", Db.Ago(48));
        Db.Supplement("CLINA", "1", Db.Ago(47));
        UI.Ini.WriteString("zzdy", "yymc", "z1yy");
        // Starts the built program under mono with the patient number and kind as arguments. Its
        // output is redirected but never read.
        Process p = Process.Start(new ProcessStartInfo("mono", "renrabex.exe PCLIN 门诊") { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory });
        DataRow row = null;
        // Checks every 100 ms, for up to 300 tries (30 s), until F_yl7 shows the BC1 supplement
        // mark. Afterwards the process is killed if it is still running.
        for (int i = 0; i < 300 && (row == null || !row["F_yl7"].ToString().Contains("BC1")); i++)
        {
            Thread.Sleep(100);
            row = Db.Sql("pathnet", "select F_sfdy,F_yl7 from T_jcxx where F_blh='CLINA'").Rows[0];
        }
        if (!p.HasExited) p.Kill();
        Assert.Equal("是", row["F_sfdy"]);
        // Each mark is the kind, 是 and a 14-digit time, ending in a semicolon: the routine report
        // CG comes first, then supplement 1.
        Assert.Matches("^CG,是,[0-9]{14};BC1,是,[0-9]{14};$", row["F_yl7"].ToString());
        Assert.Equal("是", Db.Sql("pathnet", "select F_bc_dyzt from T_bcbg where F_blh='CLINA'").Rows[0][0]);
        // Each job line is cut just after the empty second argument, which leaves the report kind
        // and number: CG with no number, then BC with 1.
        Assert.Equal(new[] { "\tCG\t", "\tBC\t1" }, Db.PrintJobs("CLINA").Select(l => l.Substring(l.IndexOf("\t\t") + 1)));
    }
}

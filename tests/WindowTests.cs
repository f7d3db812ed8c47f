/*
 * Drives Form1's interactive windows through UI.Run: the refusals at start-up, the obnelin report
 * window (frm_zaltadex) and the sydedex department window. Each test seeds cases and acts only on
 * the window it expects, while every other window is closed and its text collected. It then checks
 * the texts seen, the jobs recorded in print-jobs.txt and the rows written to T_bghj and T_CAXX.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using renrabex;
using Xunit;

public class WindowTests
{
    [Fact]
    public void StartRefusesUnknownHospitalAndWrongArguments()
    {
        // Each refusal shows one message window, and then Form1 itself is closed, so two texts are
        // seen.
        Assert.Equal(new[] { "无此医院参数", "Form1" }, UI.Run("nosuch", new string[0], f => false));
        // sydedex is given one argument and zaltadex none, both fewer than their successful runs
        // use.
        Assert.Equal(new[] { "启动参数设置有问题", "Form1" }, UI.Run("sydedex", new[] { "1" }, f => false));
        Assert.Equal(new[] { "启动参数设置有问题", "Form1" }, UI.Run("zaltadex", new string[0], f => false));
    }

    [Fact]
    public void ReportWindowListsApprovedReportsAndClosesOnExit()
    {
        Db.Case("LISTA", "PLIST", "门诊", Db.Ago(50));
        Db.Case("LISTB", "PLIST", "门诊", Db.Ago(30));
        // LISTC is only registered (已登记), so it must not be listed.
        Db.Case("LISTC", "PLIST", "门诊", Db.Ago(30), bgzt: "已登记");
        Db.Supplement("LISTA", "1", Db.Ago(40));
        string[] rows = null;
        var seen = UI.Run("obnelin", new[] { "PLIST" }, f =>
        {
            if (!(f is frm_zaltadex)) return false;
            // Each row is read as report type, 病理号 and the value of cell 0, the tick column.
            rows = UI.Grid(f).Rows.Cast<DataGridViewRow>().Select(r => r.Cells["报告类型"].Value + " " + r.Cells["病理号"].Value + " " + r.Cells[0].Value).ToArray();
            UI.Click(f, "退出");
            return true;
        });
        // LISTB (30 h old) comes before LISTA (50 h), and LISTA's supplement comes last. Only the
        // first row starts ticked.
        Assert.Equal(new[] { "常规 LISTB True", "常规 LISTA False", "补充 LISTA False" }, rows);
        // Nothing is seen because the callback closed the window itself and no message appeared.
        Assert.Empty(seen);
    }

    [Fact]
    public void ReportWindowSaysWhenThePatientHasNoApprovedReport()
    {
        // An unknown patient gets the message window first, and then the report window, titled
        // 病理报告打印, is closed.
        Assert.Equal(new[] { "没有此病人的病理报告单或者报告单还未完成。", "病理报告打印" }, UI.Run("obnelin", new[] { "PNONE" }, f => false));
    }

    [Fact]
    public void DoubleClickShowsTheSupplementOfAnEarlierCase()
    {
        Db.Case("DBLA", "PDBL", "门诊", Db.Ago(30));
        // Each case has one supplement with its own approving doctor. This shows which case the
        // detail window reads.
        Db.Supplement("DBLA", "1", Db.Ago(29), shys: "审核丙");
        Db.Case("DBLB", "PDBL", "门诊", Db.Ago(50));
        Db.Supplement("DBLB", "1", Db.Ago(49), shys: "审核丁");
        string[] shown = null;
        UI.Run("obnelin", new[] { "PDBL" }, f =>
        {
            if (f is ShowBrxx)
            {
                shown = ((DataTable)UI.Grid(f).DataSource).Rows.Cast<DataRow>().Select(r => r["项目"] + "=" + r["内容"]).ToArray();
                return false;
            }
            if (!(f is frm_zaltadex)) return false;
            Assert.Equal("补充", UI.Grid(f).Rows[1].Cells["报告类型"].Value);
            // Calls the private double-click handler through reflection for column 1 of row 1, the
            // supplement row.
            f.GetType().GetMethod("dataGridView1_CellDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(f, new object[] { UI.Grid(f), new DataGridViewCellEventArgs(1, 1) });
            f.Close();
            return true;
        });
        Assert.Contains("F_blh=DBLA", shown);
        // The detail has to show the supplement matching that row's 病理号 and number, not the other
        // case's.
        Assert.Contains("F_bc_shys=审核丙", shown);
        Assert.DoesNotContain("F_bc_shys=审核丁", shown);
    }

    [Fact]
    public void PrintsATickedReportLogsAndCountsIt()
    {
        // bgys names two doctors separated by /, and both get signature bitmaps. The T_CAXX row
        // starts at zero prints.
        Db.Case("PRNA", "PPRN", "门诊", Db.Ago(48), bgys: "报告乙/审核甲");
        Db.Sql("pathnet_ca", "insert into T_CAXX (BLh,bglx,bgxh,ydycs) values ('PRNA','CG','1',0)");
        Db.Bitmap("审核甲");
        Db.Bitmap("报告乙");
        var seen = UI.Run("obnelin", new[] { "PPRN" }, Print);
        Assert.Equal(new[] { "病人PRNA的报告已打印完成！！！" }, seen);
        // The print job ends with report kind cg and number 1.
        Assert.EndsWith("\tcg\t1", Db.PrintJobs("PRNA").Single());
        Assert.Equal("主报告", Db.Sql("pathnet", "select F_nr from T_bghj where F_blh='PRNA'").Rows[0][0]);
        // ydycs counts prints, so it goes from 0 to 1.
        Assert.Equal(1L, Db.Sql("pathnet_ca", "select ydycs from T_CAXX where BLh='PRNA'").Rows[0][0]);
        // The downloaded signature bitmaps must be gone from c:\temp\ysbmp afterwards.
        Assert.Empty(new DirectoryInfo(@"c:\temp\ysbmp\").GetFiles("*.*"));
    }

    [Theory]
    [InlineData("PRNB", 2, 0, "报告刚发完，请在报告审核日期24小时后再打印！")]
    [InlineData("PRNC", 48, 3, "已超过允许临床打印的次数，不能打印，请联系病理科打印！")]
    [InlineData("PRND", 120000, 0, "此报告不能打印，原因：没有数字签名！")]
    [InlineData("PRNE", 48, 0, "下载资料失败！")]
    public void RefusedReportIsNeitherPrintedNorCounted(string blh, int hours, int ydycs, string message)
    {
        // Each case is refused for one reason. PRNB was approved 2 h ago, within the 24 h wait,
        // and PRNC already has 3 prints. PRND's approval is 120000 h (about 13.7 years) old, and
        // PRNE's approving doctor has no bitmap, so the download fails.
        Db.Case(blh, "P" + blh, "门诊", Db.Ago(hours), shys: blh == "PRNE" ? "无图医生" : "审核甲");
        Db.Sql("pathnet_ca", "insert into T_CAXX (BLh,bglx,bgxh,ydycs) values (@p0,'CG','1',@p1)", blh, ydycs);
        Db.Bitmap("审核甲");
        Db.Bitmap("报告乙");
        Assert.Equal(new[] { message }, UI.Run("obnelin", new[] { "P" + blh }, Print));
        Assert.Empty(Db.PrintJobs(blh));
        // A refused report leaves ydycs where it started and writes no T_bghj row.
        Assert.Equal((long)ydycs, Db.Sql("pathnet_ca", "select ydycs from T_CAXX where BLh=@p0", blh).Rows[0][0]);
        Assert.Equal(0, Db.Sql("pathnet", "select * from T_bghj where F_blh=@p0", blh).Rows.Count);
    }

    /// <summary>
    /// Presses 打印 and then 退出 on the report window, and leaves any other window for UI.Run to
    /// close.
    /// </summary>
    static bool Print(Form f)
    {
        if (!(f is frm_zaltadex)) return false;
        UI.Click(f, "打印");
        UI.Click(f, "退出");
        return true;
    }

    [Fact]
    public void DepartmentWindowListsItsReportsAndPrintsTheTickedOne()
    {
        Db.Case("DEPTA", "PDEPTA", "住院", Db.Ago(50), sjks: "测试科");
        Db.Case("DEPTB", "PDEPTB", "门诊", Db.Ago(30), sjks: "测试科");
        // DEPTC belongs to another department and must not be listed. DEPTA is older, so it comes
        // second.
        Db.Case("DEPTC", "PDEPTC", "门诊", Db.Ago(30), sjks: "别科");
        string[] rows = null;
        var seen = UI.Run("sydedex", new[] { "B1", "测试科" }, f =>
        {
            if (!(f is sydedex)) return false;
            DataGridView g = UI.Grid(f);
            rows = g.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["病理号"].Value.ToString()).ToArray();
            // Ticks row 1, which is DEPTA, before pressing 打印.
            g.Rows[1].Cells[0].Value = true;
            UI.Click(f, "打印");
            UI.Click(f, "退出");
            return true;
        });
        Assert.Equal(new[] { "DEPTB", "DEPTA" }, rows);
        Assert.Equal(new[] { "病人DEPTA的报告已打印完成！！！" }, seen);
        // The department print passes an empty report number, so the job line ends with cg and an
        // empty field.
        Assert.EndsWith("\tcg\t", Db.PrintJobs("DEPTA").Single());
        Assert.Empty(Db.PrintJobs("DEPTB"));
        DataRow log = Db.Sql("pathnet", "select * from T_bghj where F_blh='DEPTA'").Rows[0];
        // The log row carries the department as F_czy and B1 as F_wz, followed by the fixed 打印 and
        // 主报告.
        Assert.Equal("测试科 B1 打印 主报告", log["F_czy"] + " " + log["F_wz"] + " " + log["F_dz"] + " " + log["F_nr"]);
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using renrabex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Db
{
    // Runs SQL on the SQL Server stand-in; @p0, @p1, ... take the values.
    public static DataTable Sql(string database, string sql, params object[] values)
    {
        using (SqlConnection conn = new SqlConnection("Data Source=127.0.0.1;Initial Catalog=" + database + ";User id=pathnet;Password=pathnet;"))
        {
            SqlDataAdapter da = new SqlDataAdapter(sql, conn);
            for (int i = 0; i < values.Length; i++)
                da.SelectCommand.Parameters.AddWithValue("@p" + i, values[i]);
            DataTable dt = new DataTable();
            da.Fill(dt);
            return dt;
        }
    }

    public static string Ago(double hours)
    {
        return DateTime.Now.AddHours(-hours).ToString("yyyy-MM-dd HH:mm:ss");
    }

    // A case in T_jcxx: blh, patient number, ID card, inpatient number, kind, department, approver, approval time, state.
    public static void Case(string blh, string brbh, string brlb, string spare5, string shys = "审核甲", string bgys = "报告乙", string sfzh = "", string zyh = "", string sjks = "外科", string bgzt = "已审核")
    {
        Sql("pathnet", "insert into T_jcxx (F_blh,F_blk,F_brbh,F_SFZH,F_zyh,F_xm,F_brlb,F_sjks,F_sdrq,F_bgrq,F_bgys,F_shys,F_bgzt,F_spare5) values (@p0,@p0,@p1,@p2,@p3,'病人'||@p0,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p7)",
            blh, brbh, sfzh, zyh, brlb, sjks, Ago(48).Substring(0, 10), spare5, bgys, shys, bgzt);
    }

    public static void Supplement(string blh, string bgxh, string spare5, string shys = "审核甲", string bgys = "报告乙")
    {
        Sql("pathnet", "insert into T_bcbg (F_blh,F_bc_bgxh,F_bc_bgzt,F_bc_bgrq,F_bc_bgys,F_bc_shys,F_bc_spare5) values (@p0,@p1,'已审核',@p2,@p3,@p4,@p2)", blh, bgxh, spare5, bgys, shys);
    }

    // Puts a doctor's signature bitmap on the FTP stand-in.
    public static void Bitmap(string doctor)
    {
        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("FTP_ROOT"), "pathimages/rpt-szqm/ysbmp/" + doctor + ".bmp"), "BM");
    }

    public static string[] PrintJobs(string blh)
    {
        string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "print-jobs.txt");
        return File.Exists(file) ? File.ReadAllLines(file).Where(l => l.Split('\t')[2] == blh).ToArray() : new string[0];
    }
}

static class UI
{
    public static IniFiles Ini = new IniFiles(Application.StartupPath + "\\sz.ini");

    // Starts Form1 with yymc and args as the program does. Each window that opens is handed to
    // act once; a window that act leaves (returns false) is closed, and its text is returned.
    public static List<string> Run(string yymc, string[] args, Func<Form, bool> act)
    {
        Ini.WriteString("zzdy", "yymc", yymc);
        List<string> seen = new List<string>();
        Dictionary<Form, int> ticks = new Dictionary<Form, int>();
        EventHandler tick = null;
        tick = delegate
        {
            Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
            if (top == null) return;
            int n;
            ticks[top] = n = ticks.ContainsKey(top) ? ticks[top] + 1 : 0;
            // A window that act handled but that is still open after 10 s is closed as left open.
            if (n == 0 && Nested(tick, () => act(top)) || n > 0 && n < 100) return;
            seen.Add((n > 0 ? "left open: " : "") + TextOf(top));
            top.Close();
        };
        Timer timer = Start(tick);
        try
        {
            new Form1(args).ShowDialog();
        }
        finally
        {
            timer.Dispose();
        }
        return seen;
    }

    static Timer Start(EventHandler tick)
    {
        Timer timer = new Timer();
        timer.Interval = 100;
        timer.Tick += tick;
        timer.Start();
        return timer;
    }

    // A timer does not tick while its own Tick runs, so windows that act opens get a timer of their own.
    static bool Nested(EventHandler tick, Func<bool> act)
    {
        using (Start(tick))
            return act();
    }

    // The message of a MessageBox or messagebox window, else the window's title.
    public static string TextOf(Form f)
    {
        FieldInfo field = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
        if (field != null) return (string)field.GetValue(f);
        Label label = f.Controls.OfType<Label>().FirstOrDefault();
        return label != null ? label.Text : f.Text;
    }

    public static DataGridView Grid(Form f)
    {
        return f.Controls.OfType<DataGridView>().First();
    }

    public static void Click(Form f, string text)
    {
        f.Controls.OfType<Button>().First(b => b.Text == text).PerformClick();
    }
}

/*
 * Chooses a hospital-specific routine from the zzdy/yymc value in sz.ini when the form loads, and
 * passes it the startup arguments. The zaltadex and evtetro routines read a patient's recent
 * pathology records from t_jcxx and sort each report into one of three lists: already printed, not
 * yet released, or due. They print the due reports through pathnetdyblh.mdpdf and append a marker
 * to F_yl7, so later runs list those reports as printed. F_yl7 is therefore the state carried
 * between runs, while the release delay, look-back window and reprint switch all come from sz.ini.
 * sqlconnect offers SqlClient query and non-query helpers that build their connection string from
 * the same file.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Data;

namespace renrabex
{
    /// <summary>
    /// Handles inpatients: records are found by F_zyh with F_brlb 住院, and each main report and its
    /// supplementary reports in T_bcbg are printed once released.
    /// </summary>
    class zaltadex
    {
        /// <summary>
        /// ODBC connection through the pathnet DSN, with the user id and password from the
        /// sqlserver section of sz.ini and NUL characters stripped; the same values go into both
        /// the connection string and the two extra arguments.
        /// </summary>
        private dbbase.odbcdb db1 = new dbbase.odbcdb("DSN=pathnet;UID=" + f.ReadString("sqlserver", "UserID", "pathnet").Replace("\0", "") + ";PWD=" + f.ReadString("sqlserver", "PassWord", "").Replace("\0", ""), f.ReadString("sqlserver", "UserID", "pathnet").Replace("\0", ""), f.ReadString("sqlserver", "PassWord", "").Replace("\0", ""));
        /// <summary>
        /// Static, so it is set up before the instance field above reads it.
        /// </summary>
        private static IniFiles f = new IniFiles(Application.StartupPath + "\\sz.ini");
        /// <summary>
        /// Scans the patient's records once, printing what is due and collecting the three lists,
        /// then shows one summary dialog. Its effects are prints, F_yl7 and F_bc_dyzt updates,
        /// dialogs and log lines.
        /// </summary>
        public void dybg(string zyh,string ysgh,string ysmc)
        {
            // ddd2 fixes the look-back cutoff and the stamp written into F_yl7. This first read is
            // not inside a try, so a failure here ends the method with an exception.
            DataTable bccsrq = db1.GetDataTable("select convert(datetime,getdate(),120) as time", "Time");
            DateTime ddd2 = Convert.ToDateTime(bccsrq.Rows[0][0].ToString());

            // dd2 is the "now" for every release check and starts as ddd2, so a failed second read
            // leaves the comparison on the first reading.
            DateTime dd2 = ddd2;
            try
            {
                dd2 = Convert.ToDateTime(db1.GetDataTable("select getdate()", "time").Rows[0][0].ToString());
            }
            catch
            {
                dd2 = ddd2;
            }
            int sdrqdy1 = f.ReadInteger("DYBG", "sdrq", 40);//收到数日时间前的病人不打印
            string sqljs1 = "";
            // Reads only 住院 records received on or after the cutoff. With sdrq 40, the cutoff is
            // 40 days before the server date, written as yyyy-MM-dd. Single quotes in zyh are
            // doubled so the SQL literal stays closed.
            sqljs1 = "select * from t_jcxx where F_zyh='" + zyh.Replace("'", "''") + "' and F_brlb='住院' and F_sdrq>='" + ddd2.AddDays(-sdrqdy1).ToString("yyyy-MM-dd") + "'";
            DataTable jsjl1 = db1.GetDataTable(sqljs1, "brxx");

            // With no matching record the method warns, logs and stops, so nothing prints and no
            // summary is shown.
            if (jsjl1.Rows.Count < 1)
            {
                messagebox mgg = new messagebox("警告", zyh + " 无此病人信息！", 5);
                mgg.ShowDialog();
                log.WriteMyLog(zyh + " 无此病人信息！");
                return;
            }
            // Each list joins pathology numbers with 、 and gets its label only on its first entry;
            // each non-empty list becomes one line of the summary.
            DataTable jsjl2 = new DataTable();
            string printed="";
            string pending = "";
            string printing = "";
            string yl7;
            log.WriteMyLog(jsjl1.Rows.Count.ToString());
            for (int ii = 0; ii < jsjl1.Rows.Count; ii++)
            {

                // Read again for every record rather than once before the loop.
                int bgdy = f.ReadInteger("dybg", "fwt", 0);//发布打印
                yl7 = jsjl1.Rows[ii]["F_YL7"].ToString().Trim();
                // With fwt set to 1, the printed markers are ignored so printed reports print again.
                if (bgdy == 1)
                {
                    yl7 = "";
                }
                log.WriteMyLog(jsjl1.Rows[ii]["F_bgzt"].ToString().Trim() + " " + jsjl1.Rows[ii]["F_spare5"].ToString().Trim());
                // A 住院 entry in F_yl7 marks the main report as printed: it goes to the 已打印
                // list (printed). Anything not in the 已审核 state goes only to the unreleased list
                // (pending) and is never printed.
                if (yl7.IndexOf("住院") > -1)
                {
                    if (printed == "")
                    {
                        printed = "病理号：" + jsjl1.Rows[ii]["F_blh"].ToString().Trim();
                    }
                    else
                    {
                        printed = printed + "、" + jsjl1.Rows[ii]["F_blh"].ToString().Trim();
                    }
                }
                else if (jsjl1.Rows[ii]["F_bgzt"].ToString().Trim() != "已审核")
                {
                    if (pending == "")
                    {
                        pending = "病理号：" + jsjl1.Rows[ii]["F_blh"].ToString().Trim();
                    }
                    else
                    {
                        pending = pending + "、" + jsjl1.Rows[ii]["F_blh"].ToString().Trim();
                    }
                    log.WriteMyLog(ii.ToString() + " 2 " + pending);
                }
                else
                {
                    DateTime tgsj = dd2;

                    string spare5 = jsjl1.Rows[ii]["F_spare5"].ToString().Trim();
                    // An F_spare5 of 10 to 14 characters is cut to its first 10 before parsing, so
                    // it is read as midnight of that date. A shorter or empty value throws in
                    // Substring and reaches the catch.
                    try
                    {
                        if (spare5.Length < 15)
                        {
                            spare5 = spare5.Substring(0, 10);
                            tgsj = Convert.ToDateTime(spare5);
                        }
                        else
                        {
                            tgsj = Convert.ToDateTime(spare5);
                        }
                    }
                    catch
                    {
                        // An unparsable or too-short F_spare5 counts as two days before now, so
                        // such a report prints at once.
                        tgsj = dd2.AddDays(-2);
                    }
                    int bgsj = f.ReadInteger("DYBG", "bgsj", 60);
                    // bgsj (default 60) is in minutes. Until F_spare5 plus that many minutes has
                    // passed on the server clock, the report is listed under 未正式发布; after
                    // that it prints. With bgsj 60, a report stamped 30 minutes ago is listed,
                    // and one stamped 90 minutes ago prints.
                    if (tgsj.AddMinutes(bgsj) > dd2)
                    {
                        if (pending == "")
                        {
                            pending = "病理号：" + jsjl1.Rows[ii]["F_blh"].ToString().Trim();
                        }
                        else
                        {
                            pending = pending + "、" + jsjl1.Rows[ii]["F_blh"].ToString().Trim();
                        }
                    }
                    else
                    {
                        log.WriteMyLog("打印报告");
                        // Prints the main report for this pathology number through mdpdf with the
                        // 门诊-0图.frf template.
                        pathnetdyblh.mdpdf nn = new pathnetdyblh.mdpdf();
                        nn.printtsdy(jsjl1.Rows[ii]["F_blh"].ToString(), "门诊-0图.frf", "", "");

                        // After printing, "住院,是,<yyyyMMddHHmmss>;" is appended to F_yl7 using the
                        // first server-time reading; the check above finds it on the next scan.
                        db1.ExecuteSQL("update T_jcxx set F_yl7=rtrim(F_yl7)+'住院,是," + ddd2.ToString("yyyyMMddHHmmss") + ";' where F_blh='" + jsjl1.Rows[ii]["F_blh"].ToString().Trim() + "'");
                        if (printing == "")
                        {
                            printing = "病理号" + jsjl1.Rows[ii]["F_blh"].ToString().Trim();
                        }
                        else
                        {
                            printing = printing + "、" + jsjl1.Rows[ii]["F_blh"].ToString().Trim();
                        }

                        log.WriteMyLog(ii.ToString() + " 3 " + printing);
                    }
                }

                //60左右判断该病人补充报告是的状态，和主报告一样，打印
                jsjl2 = db1.GetDataTable("select * from T_bcbg where F_blh ='" + jsjl1.Rows[ii]["F_blh"].ToString().Trim() + "'", "bcbg");
                for (int jj = 0; jj < jsjl2.Rows.Count; jj++)
                {
                    // A printed supplement has its "BC<sequence>," entry in F_yl7.
                    if (yl7.IndexOf("BC" + jsjl2.Rows[jj]["F_bc_bgxh"].ToString().Trim() + ",") > -1)
                    {
                        if (printed == "")
                        {
                            printed = "病理" + jsjl1.Rows[ii]["F_blk"].ToString().Trim() + " 补充" + jsjl2.Rows[jj]["F_bc_bgxh"].ToString().Trim() + "报告";
                        }
                        else
                        {
                            printed = printed + "、病理" + jsjl1.Rows[ii]["F_blk"].ToString().Trim() + " 补充" + jsjl2.Rows[jj]["F_bc_bgxh"].ToString().Trim() + "报告";
                        }
                        // Printed supplements are listed and skipped, so the checks below apply
                        // only to unprinted ones.
                        continue;
                    }
                    // A supplement not in the 已审核 state is listed as unreleased and is not
                    // printed.
                    if (jsjl2.Rows[jj]["F_bc_bgzt"].ToString().Trim() != "已审核")
                    {
                        if (pending == "")
                        {
                            pending = "病理" + jsjl1.Rows[ii]["F_blk"].ToString().Trim() + " 补充" + jsjl2.Rows[jj]["F_bc_bgxh"].ToString().Trim() + "报告";
                        }
                        else
                        {
                            pending = pending + "、病理" + jsjl1.Rows[ii]["F_blk"].ToString().Trim() + " 补充" + jsjl2.Rows[jj]["F_bc_bgxh"].ToString().Trim() + "报告";
                        }
                        log.WriteMyLog(jj.ToString() + " bc2 " + pending);
                        continue;
                    }
                    // Same date handling as the main report: 10 to 14 characters are cut to the
                    // date part, and shorter values fall to the catch.
                    DateTime tgsj = dd2;
                    string spare5 = jsjl2.Rows[jj]["F_bc_spare5"].ToString().Trim();
                    try
                    {
                        if (spare5.Length < 15)
                        {
                            spare5 = spare5.Substring(0, 10);
                            tgsj = Convert.ToDateTime(spare5);
                        }
                        else
                        {
                            tgsj = Convert.ToDateTime(spare5);
                        }
                    }
                    catch
                    {
                        // Unlike the main report, an unparsable supplement time falls back to now
                        // itself. With any positive bgsj, now plus bgsj is after now, so such a
                        // supplement stays unreleased.
                        tgsj = dd2;
                    }
                    // Reads the same DYBG/bgsj key as the main report, but the default when the
                    // key is absent is 1 minute instead of 60.
                    int bgsj = f.ReadInteger("DYBG", "bgsj", 1);
                    if (tgsj.AddMinutes(bgsj) > dd2)
                    {
                        if (pending == "")
                        {
                            pending = "病理" + jsjl1.Rows[ii]["F_blk"].ToString().Trim() + " 补充" + jsjl2.Rows[jj]["F_bc_bgxh"].ToString().Trim() + "报告";
                        }
                        else
                        {
                            pending = pending + "、病理" + jsjl1.Rows[ii]["F_blk"].ToString().Trim() + " 补充" + jsjl2.Rows[jj]["F_bc_bgxh"].ToString().Trim() + "报告";
                        }
                        log.WriteMyLog(jj.ToString() + " bc21 " + pending);
                        continue;
                    }
                    log.WriteMyLog("打印补充报告");
                    pathnetdyblh.mdpdf nn1 = new pathnetdyblh.mdpdf();
                    // Prints this supplement through mdpdf.printblh, passing the pathology number,
                    // "BC" and the supplement's sequence number.
                    nn1.printblh(jsjl1.Rows[ii]["F_blh"].ToString(), "", "BC", jsjl2.Rows[jj]["f_bc_BGXH"].ToString().Trim());
                    // Two writes follow the print. F_bc_dyzt in T_bcbg is set to 是, and
                    // "BC<sequence>,是,<stamp>;" is appended to F_yl7. That appended entry is what
                    // the BC check above finds on the next run.
                    db1.ExecuteSQL("update T_bcbg set F_bc_dyzt='是' where F_blh='" + jsjl1.Rows[ii]["F_blh"].ToString().Trim() + "' and F_bc_bgxh='" + jsjl2.Rows[jj]["f_bc_BGXH"].ToString().Trim() + "'");
                    db1.ExecuteSQL("update T_jcxx set F_yl7=rtrim(F_yl7)+'BC" + jsjl2.Rows[jj]["f_bc_BGXH"].ToString().Trim() + ",是," + ddd2.ToString("yyyyMMddHHmmss") + ";' where F_blh='" + jsjl1.Rows[ii]["F_blh"].ToString().Trim() + "'");
                    if (printing == "")
                    {
                        printing = "病理" + jsjl1.Rows[ii]["F_blk"].ToString().Trim() + " 补充" + jsjl2.Rows[jj]["F_bc_bgxh"].ToString().Trim() + "报告";
                    }
                    else
                    {
                        printing = printing + "、病理" + jsjl1.Rows[ii]["F_blk"].ToString().Trim() + " 补充" + jsjl2.Rows[jj]["F_bc_bgxh"].ToString().Trim() + "报告";
                    }
                    log.WriteMyLog(jj.ToString() + " bc3 " + printing);

                }


            }




            // The message is built in the order printed, unreleased, printing.
            string mess = "";
            // The lines are built in this order: printed, then unreleased, then printing.
            if (printed.Trim() != "")
            {
                mess = printed + "已打印\r\n";
            }
            if (pending.Trim() != "")
            {
                mess = mess + pending + "未正式发布\r\n";
            }
            if (printing.Trim() != "")
            {
                mess = mess + printing + "正在打印\r\n";
            }
            if (mess.Trim() != "")
            {
                messagebox mg = new messagebox("信息", mess, 5);
                mg.ShowDialog();
            }
            else
            {
                messagebox mg1 = new messagebox("信息", "此病人无病理报告！", 5);
            }
            // Logs the three lists between pipes; an empty list leaves two adjacent pipes, as in
            // "|病理号：A1||病理号B2|".
            string TS = "|" + printed + "|" + pending + "|" + printing + "|";
            log.WriteMyLog(TS);
            return;

        }


    }







    /// <summary>
    /// Startup form with no controls; its Load handler does all the work and then closes the form.
    /// </summary>
    public class Form1 : Form  //窗口
    {
        /// <summary>
        /// Startup arguments exactly as passed to the constructor; only Form1_Load reads them.
        /// </summary>
        private string[] qdarg;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Settings reader for sz.ini; in this class it is used only to read the hospital name.
        /// </summary>
        public IniFiles f = new IniFiles(Application.StartupPath + "\\sz.ini");

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the size and wires Load to Form1_Load. Without that wiring, no routine would run.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(379, 266);
            this.Name = "Form1";
            this.Text = "Form1";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Keeps the arguments for Form1_Load and does no checking of its own.
        /// </summary>
        public Form1(string[] args1)
        {
            InitializeComponent();
            qdarg = args1;
        }
        /// <summary>
        /// yymc is compared after lowering and trimming, so " Obnelin" matches obnelin. Each
        /// successful branch opens a dialog or runs a print routine and then closes this form. The
        /// error branches show a message and return without closing it.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            string yy = f.ReadString("zzdy", "yymc", "");
            if (yy.ToLower().Trim() == "obnelin")
            {
                // With no arguments, the dialog opens with empty strings.
                if(qdarg.Length <= 0)
                {
                    frm_zaltadex obnelin = new frm_zaltadex("", "", "");
                    obnelin.ShowDialog();
                    this.Close();
                }
                else
                {
                    // Only the first startup argument is passed on, as the patient number.
                    string  brbh = qdarg[0];
                    frm_zaltadex obnelin = new frm_zaltadex(brbh, "", "");
                    obnelin.ShowDialog();
                    this.Close();
                }
            }
            else if (yy.ToLower().Trim() == "sydedex")
            {
                if (qdarg.Length <= 0)
                {
                    sydedex sydedex = new sydedex("", "");
                    sydedex.ShowDialog();
                    this.Close();
                }
                else
                {
                    // If any arguments are given, there must be exactly two: the first becomes
                    // bwbh and the second ks. Three arguments, for example, show the error.
                    if(qdarg.Length != 2)
                    {
                        MessageBox.Show("启动参数设置有问题");
                        return;
                    }
                    string bwbh = qdarg[0];
                    string ks = qdarg[1];
                    sydedex fjs = new sydedex(bwbh, ks);
                    fjs.ShowDialog();
                    this.Close();
                }
                
            }
            else if (yy.ToLower().Trim() == "zaltadex" || yy.ToLower().Trim() == "evtetro" || yy.ToLower().Trim() == "z1yy")
            {
                // The print routines take the patient's number first and, for evtetro and z1yy,
                // the patient kind (brlb) second when it is given.
                if (qdarg.Length <= 0)
                {
                    // These routines need at least the patient's number.
                    MessageBox.Show("启动参数设置有问题");
                    return;
                }
                // For example, the arguments {"123"} give brlb "" and {"123","门诊"} give 门诊.
                string brlb = qdarg.Length > 1 ? qdarg[1] : "";
                // zaltadex takes only the number, and its other two parameters get empty strings.
                if (yy.ToLower().Trim() == "zaltadex")
                    new zaltadex().dybg(qdarg[0], "", "");
                else if (yy.ToLower().Trim() == "evtetro")
                    new evtetro().dybg(qdarg[0], brlb);
                else
                    new z1yy().dybg(qdarg[0], brlb);
                // Runs after the print routine returns, including when that routine stopped early
                // with its warning.
                this.Close();
            }
            else
            {
                MessageBox.Show("无此医院参数", "提示");
            }
        }
    }



    /// <summary>
    /// Static helpers that open a new SqlClient connection on each call, using the Server value and
    /// the credentials from the sqlserver section of sz.ini and the database the caller names.
    /// </summary>
    class sqlconnect
    {
        private static IniFiles f = new IniFiles(Application.StartupPath + "\\sz.ini");
        /// <summary>
        /// A blank sqlstr returns an empty table without connecting. The parameters are attached to
        /// the select command, so callers can pass values without splicing them into sqlstr. Any
        /// exception closes the connection, logs 数据库连接失败 and returns the table as it stands, so
        /// callers get a table instead of an exception.
        /// </summary>
        public static DataTable getbrxx(string sqlstr, string DataBase, params System.Data.SqlClient.SqlParameter[] parameters)
        {
            DataTable dt1 = new DataTable();
            if (sqlstr.Trim() == "")
                return dt1;
            string ip = f.ReadString("sqlserver", "Server", "").Replace("\0", "");
            string connstr = "Data Source="+ip+";Initial Catalog="+ DataBase+ ";User id=" + f.ReadString("sqlserver", "UserID", "pathnet").Replace("\0", "") + ";Password=" + f.ReadString("sqlserver", "PassWord", "").Replace("\0", "") + ";";
            System.Data.SqlClient.SqlConnection sqlconn = new System.Data.SqlClient.SqlConnection(connstr);
            try
            {
                sqlconn.Open();
                System.Data.SqlClient.SqlDataAdapter da = new System.Data.SqlClient.SqlDataAdapter(sqlstr, sqlconn);
                da.SelectCommand.Parameters.AddRange(parameters);
                da.Fill(dt1);
                sqlconn.Close();
                da.Dispose();
                return dt1;
            }
            catch (Exception)
            {
                sqlconn.Close();
                log.WriteMyLog("数据库连接失败");
                return dt1;
            }


        }
        /// <summary>
        /// Returns the count from ExecuteNonQuery, or -1 when anything throws. ExecuteNonQuery
        /// itself also returns -1 for statements other than inserts, updates and deletes, so -1
        /// alone does not mean failure. Unlike getbrxx, a blank sqlstr is not checked first.
        /// </summary>
        public static int SqlNonquery(string sqlstr, string DataBase, params System.Data.SqlClient.SqlParameter[] parameters)
        {

            string ip = f.ReadString("sqlserver", "Server", "").Replace("\0", "");
            string connstr = "Data Source=" + ip + ";Initial Catalog=" + DataBase + ";User id=" + f.ReadString("sqlserver", "UserID", "pathnet").Replace("\0", "") + ";Password=" + f.ReadString("sqlserver", "PassWord", "").Replace("\0", "") + ";";
            System.Data.SqlClient.SqlConnection sqlconn = new System.Data.SqlClient.SqlConnection(connstr);
            try
            {

                sqlconn.Open();
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(sqlstr, sqlconn);
                cmd.Parameters.AddRange(parameters);
                int ii = cmd.ExecuteNonQuery();
                sqlconn.Close();
                cmd.Clone();
                return ii;
            }
            catch (Exception)
            {
                sqlconn.Close();
                log.WriteMyLog("数据库连接失败");
                return -1;
            }

        }
    }
    /// <summary>
    /// Outpatient counterpart of zaltadex: it reads records with F_brlb 门诊, uses 门诊 as the F_yl7
    /// marker, and handles main reports only, with no supplement lookup.
    /// </summary>
    class evtetro
    {
        private dbbase.odbcdb db1 = new dbbase.odbcdb("DSN=pathnet;UID=" + f.ReadString("sqlserver", "UserID", "pathnet").Replace("\0", "") + ";PWD=" + f.ReadString("sqlserver", "PassWord", "").Replace("\0", ""), f.ReadString("sqlserver", "UserID", "pathnet").Replace("\0", ""), f.ReadString("sqlserver", "PassWord", "").Replace("\0", ""));
        private static IniFiles f = new IniFiles(Application.StartupPath + "\\sz.ini");
        /// <summary>
        /// Every record ends in exactly one list, because each earlier branch ends with continue.
        /// </summary>
        public void dybg(string brbh,string brlb)
        {

            DataTable bccsrq = db1.GetDataTable("select convert(datetime,getdate(),120) as time", "Time");
            DateTime ddd2 = Convert.ToDateTime(bccsrq.Rows[0][0].ToString());

            DateTime dd2 = ddd2;
            try
            {
                dd2 = Convert.ToDateTime(db1.GetDataTable("select getdate()", "time").Rows[0][0].ToString());
            }
            catch
            {
                dd2 = ddd2;
            }
            int sdrqdy1 = f.ReadInteger("DYBG", "sdrq", 40);//收到数日时间前的病人不打印
            string sqljs1 = "";

            // A number of exactly 18 characters is matched against F_SFZH, and any other length
            // against F_BRBH. Both queries keep only 门诊 records received within sdrq days.
            if (brbh.Length == 18)
            {
                sqljs1 = "select * from t_jcxx where F_SFZH='" + brbh.Replace("'", "''") + "' and F_brlb='门诊' and F_sdrq>='" + ddd2.AddDays(-sdrqdy1).ToString("yyyy-MM-dd") + "'";
            }
            else
            {
                sqljs1 = "select * from t_jcxx where F_BRBH='" + brbh.Replace("'", "''") + "' and F_brlb='门诊' and F_sdrq>='" + ddd2.AddDays(-sdrqdy1).ToString("yyyy-MM-dd") + "'";
            }
            DataTable jsjl1 = db1.GetDataTable(sqljs1, "brxx");

            if (jsjl1.Rows.Count < 1)
            {
                messagebox mgg = new messagebox("警告", brbh + " 无此病人信息！", 5);
                mgg.ShowDialog();
                log.WriteMyLog(brbh + " 无此病人信息！");
                return;
            }
            DataTable jsjl2 = new DataTable();
            string printed = "";
            string pending = "";
            string printing = "";

            log.WriteMyLog(jsjl1.Rows.Count.ToString());
            for (int ii = 0; ii < jsjl1.Rows.Count; ii++)
            {

                int bgdy = f.ReadInteger("dybg", "fwt", 0);//发布打印
                string yl7 = jsjl1.Rows[ii]["F_YL7"].ToString().Trim();
                if (bgdy == 1)
                {
                    yl7 = "";
                }
                // A 门诊 entry in F_yl7 means the report was printed, unless fwt is 1, in which case
                // yl7 was blanked above.
                if (yl7.IndexOf("门诊") > -1)
                {
                    if (printed == "")
                    {
                        printed = "病理号：" + jsjl1.Rows[ii]["F_blh"].ToString().Trim() + "";

                    }
                    else
                    {
                        printed = printed + "、" + jsjl1.Rows[ii]["F_blh"].ToString().Trim();
                    }
                    log.WriteMyLog(ii.ToString() + " 1 " + printed);
                    continue;
                }
                log.WriteMyLog(jsjl1.Rows[ii]["F_bgzt"].ToString().Trim() + " " + jsjl1.Rows[ii]["F_spare5"].ToString().Trim());
                if (jsjl1.Rows[ii]["F_bgzt"].ToString().Trim() != "已审核")
                {
                    if (pending == "")
                    {
                        pending =  "病理号：" + jsjl1.Rows[ii]["F_blh"].ToString().Trim();
                    }
                    else
                    {
                        pending = pending + "、" + jsjl1.Rows[ii]["F_blh"].ToString().Trim();
                    }
                    log.WriteMyLog(ii.ToString() + " 2 " + pending);
                    continue;
                }
                // Same F_spare5 handling as zaltadex: values of 10 to 14 characters are cut to the
                // date part. A value that cannot be parsed counts as two days before now, so the
                // report prints at once.
                DateTime tgsj = dd2;

                string spare5 = jsjl1.Rows[ii]["F_spare5"].ToString().Trim();
                try
                {
                    if (spare5.Length < 15)
                    {
                        spare5 = spare5.Substring(0, 10);
                        tgsj = Convert.ToDateTime(spare5);
                    }
                    else
                    {
                        tgsj = Convert.ToDateTime(spare5);
                    }
                }
                catch
                {
                    tgsj = dd2.AddDays(-2);
                }
                int bgsj = f.ReadInteger("DYBG", "bgsj", 60);
                // As for zaltadex: unreleased until F_spare5 plus bgsj minutes, then printed.
                if (tgsj.AddMinutes(bgsj) > dd2)
                {
                    if (pending == "")
                    {
                        pending =  "病理号：" + jsjl1.Rows[ii]["F_blh"].ToString().Trim();
                    }
                    else
                    {
                        pending = pending + "、" + jsjl1.Rows[ii]["F_blh"].ToString().Trim();
                    }
                    continue;
                }
                log.WriteMyLog("打印报告");
                pathnetdyblh.mdpdf nn = new pathnetdyblh.mdpdf();
                // Same template and call as the inpatient routine.
                nn.printtsdy(jsjl1.Rows[ii]["F_blh"].ToString(), "门诊-0图.frf", "", "");


                        // Appends "门诊,是,<yyyyMMddHHmmss>;" stamped with ddd2; the IndexOf check
                        // finds it on the next run.
                        db1.ExecuteSQL("update T_jcxx set F_yl7=rtrim(F_yl7)+'门诊,是," + ddd2.ToString("yyyyMMddHHmmss") + ";' where F_blh='" + jsjl1.Rows[ii]["F_blh"].ToString().Trim() + "'");
                        if (printing == "")
                        {
                            printing = "病理号" + jsjl1.Rows[ii]["F_blh"].ToString().Trim();
                        }
                        else
                        {
                            printing = printing + "、" + jsjl1.Rows[ii]["F_blh"].ToString().Trim();
                        }
                        log.WriteMyLog(ii.ToString() + " 3 " + printing);
                    
                
               

            }

            // Same summary and log format as zaltadex: printed, then unreleased, then printing.
            string mess = "";
            if (printed.Trim() != "")
            {
                mess = printed + "已打印\r\n";
            }
            if (pending.Trim() != "")
            {
                mess = mess + pending + "未正式发布\r\n";
            }
            if (printing.Trim() != "")
            {
                mess = mess + printing + "正在打印\r\n";
            }
            if (mess.Trim() != "")
            {
                messagebox mg = new messagebox("信息", mess, 5);
                mg.ShowDialog();
            }
            else
            {
                messagebox mg1 = new messagebox("信息", "此病人无病理报告！", 5);
            }
            string TS = "|" + printed + "|" + pending + "|" + printing + "|";
            log.WriteMyLog(TS);
            return;

        }
    }
}

/*
 * A form that lists one patient's approved pathology reports, main and supplementary, and prints
 * the ones ticked in the grid. Load reads the reports for the patient number given to the
 * constructor, flattens each report and its supplements into one string table and binds it behind
 * the designer's checkbox column. The print button checks each ticked row against a waiting period
 * and a print-count limit, downloads the doctors' signature bitmaps by FTP, prints through mdpdf,
 * then writes a log row and raises the stored count. Double-clicking a row opens ShowBrxx with the
 * tables kept in dt1 and dt2, and every database call opens its own connection from sz.ini
 * settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.IO;
using pathnetdyblh;
using System.Text;
using System.Runtime.InteropServices;
using System.Net;


namespace renrabex
{
    public partial class frm_zaltadex : Form
    {
        /// <summary>
        /// Native entry points in XJCA_HOS.dll; with ANSI marshalling, string arguments go out as
        /// byte strings and a StringBuilder is passed as a writable buffer.
        /// </summary>
        [DllImport("XJCA_HOS.dll", CharSet = CharSet.Ansi)]
        public static extern bool XJCA_MakePdf417ToFile(StringBuilder ucData, int nDataLen, string szBmpFileName, int nClumn, int nErr, int nHLRatio, int nHeight);

        [DllImport("XJCA_HOS.dll", CharSet = CharSet.Ansi)]
        public static extern string XJCA_TimeVerify(string ip, string xml);


        [DllImport("XJCA_HOS.dll", CharSet = CharSet.Auto)]
        public static extern bool XJCA_VerifySeal(string src, StringBuilder signxml);

        [DllImport("XJCA_HOS.dll", CharSet = CharSet.Ansi)]
        public static extern string XJCA_TimeSign(string ip, string djid, string hash);

        /// <summary>
        /// After Load, dt1 holds the patient's approved rows from T_jcxx and dt2 the approved
        /// supplementary rows of all of them; both are handed to ShowBrxx on double-click.
        /// </summary>
        DataTable dt1, dt2;
        /// <summary>
        /// The doctor id and name are joined as the operator written to the print log; the patient
        /// number selects the reports in Load.
        /// </summary>
        String F_brbh, F_ysgh, F_ysmc;
        public frm_zaltadex(string brbh, string ysgh,string ysmc)
        {
            InitializeComponent();
            F_brbh = brbh;
            F_ysgh = ysgh;
            F_ysmc = ysmc;
        }
        /// <summary>
        /// Builds the grid once when the form opens; the form stays open with an empty grid if
        /// nothing is found.
        /// </summary>
        private void frm_zaltadex_Load(object sender, EventArgs e)
        {

            // A null patient number is sent as an empty string; rows come newest report date
            // first, so grid row 0 is the latest main report.
            dt1 = getbrxx("select * from T_jcxx where  F_bgzt='已审核' and F_brbh=@brbh order by  F_BGRQ desc", "pathnet", new SqlParameter("@brbh", F_brbh ?? ""));
            // getbrxx returns an empty table on a database error too, so a failed connection also
            // ends in this message.
            if (dt1.Rows.Count <= 0)
            {
                MessageBox.Show("没有此病人的病理报告单或者报告单还未完成。");
                
            }
            else
            {
                // Every column is a string and the order must match the positional indexes of str
                // below; 审核日期 is filled from F_SPARE5 (or F_bc_SPARE5), which button1_Click later
                // parses as a date.
                DataTable g = new DataTable();
                g.Columns.Add("报告类型", Type.GetType("System.String"));
                g.Columns.Add("病例库", Type.GetType("System.String"));
                g.Columns.Add("病理号", Type.GetType("System.String"));
                g.Columns.Add("病人姓名", Type.GetType("System.String"));
                g.Columns.Add("性别", Type.GetType("System.String"));
                g.Columns.Add("年龄", Type.GetType("System.String"));
                g.Columns.Add("病人类别", Type.GetType("System.String"));
                g.Columns.Add("送检科室", Type.GetType("System.String"));
                g.Columns.Add("收到时间", Type.GetType("System.String"));
                g.Columns.Add("报告日期", Type.GetType("System.String"));
                g.Columns.Add("报告医生", Type.GetType("System.String"));
                g.Columns.Add("审核日期", Type.GetType("System.String"));
                g.Columns.Add("审核医生", Type.GetType("System.String"));
                g.Columns.Add("报告序号", Type.GetType("System.String"));
                // One buffer is reused for every row; Rows.Add copies the array's values into the
                // new row, so overwriting str afterwards does not alter rows already added.
                string[] str = new string[g.Columns.Count];
                DataTable bcbg = new DataTable();
                for (int i = 0; i < dt1.Rows.Count;i++ )
                {

                    // Main reports always get 报告序号 "1", which the print step passes on as the
                    // report index and uses in the T_CAXX lookup.
                    str[0] = "常规";
                    str[1] = dt1.Rows[i]["F_blk"].ToString();
                    str[2] = dt1.Rows[i]["F_blh"].ToString();
                    str[3] = dt1.Rows[i]["F_xm"].ToString();
                    str[4] = dt1.Rows[i]["F_xb"].ToString();
                    str[5] = dt1.Rows[i]["F_nl"].ToString();
                    str[6] = dt1.Rows[i]["F_brlb"].ToString();
                    str[7] = dt1.Rows[i]["F_sjks"].ToString();
                    str[8] = dt1.Rows[i]["F_sdrq"].ToString();
                    str[9] = dt1.Rows[i]["F_bgrq"].ToString();
                    str[10] = dt1.Rows[i]["F_bgys"].ToString();
                    str[11] = dt1.Rows[i]["F_SPARE5"].ToString();
                    str[12] = dt1.Rows[i]["F_shys"].ToString();
                    str[13] = "1";
                    g.Rows.Add(str);
                    // dt2 holds this report's supplementary reports; bcbg gathers those of every
                    // listed report, and after the loop dt2 is set to it for the double-click
                    // handlers.
                    dt2 = getbrxx("select * from T_bcbg where F_blh=@blh and F_bc_bgzt='已审核' order by  F_BC_BGRQ desc", "pathnet", new SqlParameter("@blh", dt1.Rows[i]["F_blh"].ToString().Trim()));
                    for (int j = 0; j < dt2.Rows.Count;j++ )
                    {
                        // A supplementary row keeps the patient and receipt fields of its parent
                        // report and takes the date, doctors and index from the T_bcbg row.
                        str[0] = "补充";
                        str[1] = dt1.Rows[i]["F_blk"].ToString();
                        str[2] = dt1.Rows[i]["F_blh"].ToString();
                        str[3] = dt1.Rows[i]["F_xm"].ToString();
                        str[4] = dt1.Rows[i]["F_xb"].ToString();
                        str[5] = dt1.Rows[i]["F_nl"].ToString();
                        str[6] = dt1.Rows[i]["F_brlb"].ToString();
                        str[7] = dt1.Rows[i]["F_sjks"].ToString();
                        str[8] = dt1.Rows[i]["F_sdrq"].ToString();
                        str[9] = dt2.Rows[j]["F_bc_bgrq"].ToString();
                        str[10] = dt2.Rows[j]["F_bc_bgys"].ToString();
                        str[11] = dt2.Rows[j]["F_bc_SPARE5"].ToString();
                        str[12] = dt2.Rows[j]["F_bc_shys"].ToString();
                        str[13] = dt2.Rows[j]["F_bc_bgxh"].ToString(); 
                        g.Rows.Add(str);
                    }
                    // The first Merge into the empty bcbg takes dt2's schema; later merges append
                    // rows, so bcbg ends with all supplements of all listed reports.
                    bcbg.Merge(dt2);
                }
                dt2 = bcbg;
                dataGridView1.DataSource = g;
                // Column 0 is the designer's checkbox column, so only it stays editable; columns 1
                // to 14 come from g and are read-only.
                for (int j = 0; j < dataGridView1.Columns.Count; j++)
                {
                    if (j > 0)
                    { dataGridView1.Columns[j].ReadOnly = true; }
                }
                // All rows start unticked and then row 0 is ticked, so by default only the newest
                // main report is printed.
                for (int j = 0; j < dataGridView1.Rows.Count; j++)
                {
                    dataGridView1.Rows[j].Cells[0].Value = false;
                }
                if (dataGridView1.Rows.Count > 0) dataGridView1.Rows[0].Cells[0].Value = true;
                if (dataGridView1.Rows.Count > 0)
                {
                    // Fifteen widths: index 0 is the checkbox column, indexes 1 to 14 are the
                    // bound columns of g.
                    dataGridView1.Columns[0].Width = 50;
                    dataGridView1.Columns[1].Width = 60;
                    dataGridView1.Columns[2].Width = 80;
                    dataGridView1.Columns[3].Width = 80;
                    dataGridView1.Columns[4].Width = 80;
                    dataGridView1.Columns[5].Width = 30;
                    dataGridView1.Columns[6].Width = 50;
                    dataGridView1.Columns[7].Width = 50;
                    dataGridView1.Columns[8].Width = 80;
                    dataGridView1.Columns[9].Width = 110;
                    dataGridView1.Columns[10].Width = 110;
                    dataGridView1.Columns[11].Width = 60;
                    dataGridView1.Columns[12].Width = 110;
                    dataGridView1.Columns[13].Width = 60;
                   dataGridView1.Columns[14].Width = 20;
                    
                }
                dataGridView1.Focus();
                button1.Focus();
            }
        }

        /// <summary>
        /// Commits a checkbox edit at once, so the cell's Value changes on the click itself rather
        /// than when focus leaves the cell, and button1_Click reads the current ticks.
        /// </summary>
        private void dataGridView1_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (dataGridView1.CurrentCell.ColumnIndex == 0)//这里的0是你自己做checkbox列在datagridview的序列，从0开始
            {
                this.dataGridView1.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }
        /// <summary>
        /// Prints each ticked row in grid order; any refusal or download failure returns from the
        /// whole handler, so ticked rows after it are not printed.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // FTP settings come from sz.ini with defaults for missing keys; Replace removes any
            // NUL characters left in the strings read.
            string ftpip = f.ReadString("ftp", "ftpip", "").Replace("\0", "");
            string ftpuser = f.ReadString("ftp", "user", "ftpuser").Replace("\0", "");
            string ftppwd = f.ReadString("ftp", "pwd", "YOUR_FTP_PASSWORD").Replace("\0", "");
            string ftplocal = f.ReadString("ftp", "ftplocal", @"c:\temp").Replace("\0", "");
            string ftpremotepath = f.ReadString("ftp", "ftpremotepath", "pathimages").Replace("\0", "");
            string isftp = f.ReadString("ftp", "ftp", "").Replace("\0", "");
            string txpath = f.ReadString("txpath", "txpath", "").Replace("\0", "");
            // Forces the download branch below to run whatever the ftp key in sz.ini says.
            isftp = "1";
            OBNELIN_CA_SHOW.FtpWeb ftp = new OBNELIN_CA_SHOW.FtpWeb(ftpip, ftpremotepath, ftpuser, ftppwd);
              // Signature bitmaps are downloaded into this folder, and the same path is written to
              // sz.ini under mdbmp/ysbmp just below, together with rpt/szqm set to 1, on every
              // click.
              Directory.CreateDirectory(@"c:\temp\ysbmp");
              string str="";
              f.WriteString("rpt", "szqm", "1");
              f.WriteString("mdbmp", "ysbmp", @"c:\temp\ysbmp");
            // Both settings are read from T_SZ and are expected to exist; an empty result would
            // throw at Rows[0], and the hours value must parse as an integer.
            String LCCS = getbrxx("select F_SZZ from T_SZ where F_XL='lcdycs' ", "pathnet").Rows[0]["F_SZZ"].ToString();
            int lcyssj= int.Parse(getbrxx("select F_SZZ from T_SZ where F_XL='lcdyyssj' ", "pathnet").Rows[0]["F_SZZ"].ToString());
            for (int i = 0; i < dataGridView1.Rows.Count; i++)
            {
                // The cast relies on Load having set every checkbox to true or false.
                if ((bool)dataGridView1.Rows[i].Cells[0].Value == true)
                {
                    // With lcyssj = 24, a report approved two hours ago has an approval time later
                    // than now minus 24 hours, so printing is refused and the handler returns.
                    if (DateTime.Parse(dataGridView1.Rows[i].Cells["审核日期"].Value.ToString()) > DateTime.Now.AddHours(-lcyssj))
                    {
                        MessageBox.Show("报告刚发完，请在报告审核日期" + lcyssj.ToString() + "小时后再打印！");

                        return;
                    }
                    // Only rows approved after this fixed cutoff are printed; earlier rows get the
                    // no-digital-signature message in the else branch.
                    if (DateTime.Parse(dataGridView1.Rows[i].Cells["审核日期"].Value.ToString()) > DateTime.Parse("2013-10-10"))
                    {
                        string blh = dataGridView1.Rows[i].Cells["病理号"].Value.ToString();
                        string bglx = dataGridView1.Rows[i].Cells["报告类型"].Value.ToString();

                        string bglx1 = "";
                        // Maps the grid's report type to the code stored in T_CAXX.bglx; any other
                        // text leaves it empty.
                        if (bglx == "常规") bglx1 = "CG";
                        if (bglx == "补充") bglx1 = "BC";
                        // Stays 100 if the lookup fails; then printing is refused unless the
                        // allowed count is above 100.
                        int ydycs = 100;
                        try
                        {

                            // A missing T_CAXX row gives an empty table, so Rows[0] throws, the
                            // error is logged and the default above stays.
                            ydycs = int.Parse(getbrxx("select ydycs from T_CAXX where BLh=@blh and bglx=@bglx  and  bgxh=@bgxh ", "pathnet_ca",
                                new SqlParameter("@blh", blh), new SqlParameter("@bglx", bglx1), new SqlParameter("@bgxh", dataGridView1.Rows[i].Cells["报告序号"].Value.ToString())).Rows[0]["ydycs"].ToString());
                        }
                        catch (Exception ex)
                        {

                            log.WriteMyLog(ex.ToString());
                        }
                        // Example: allowed count 3 and 2 prints so far gives 3 <= 2 false, so
                        // printing goes ahead and the update below raises the count to 3; the next
                        // try is refused.
                        if (int.Parse(LCCS) <= ydycs)
                        {
                            MessageBox.Show("已超过允许临床打印的次数，不能打印，请联系病理科打印！");
                            return;
                        }
                        if (isftp == "1")
                        {
                            try
                            {
                                // str is overwritten by each download, so a failure is kept in
                                // xzjg and the check below stops the report if any file failed.
                                ftp.Download(@"c:\temp\ysbmp", "rpt-szqm/ysbmp/" + dataGridView1.Rows[i].Cells["审核医生"].Value.ToString() + ".bmp", dataGridView1.Rows[i].Cells["审核医生"].Value.ToString() + ".bmp", out str);
                                string xzjg = str;

                                string yizhu = dataGridView1.Rows[i].Cells["报告医生"].Value.ToString();
                                // Several reporting doctors are separated by '/'; each name's
                                // bitmap is fetched except the approving doctor's, which was
                                // downloaded above.
                                if (yizhu.Contains("/"))
                                {
                                    string[] ysnames = yizhu.Split('/');
                                    for (int j = 0; j < ysnames.Length; j++)
                                    {
                                        if (ysnames[j] != dataGridView1.Rows[i].Cells["审核医生"].Value.ToString())
                                        {
                                            ftp.Download(@"c:\temp\ysbmp", "rpt-szqm/ysbmp/" + ysnames[j] + ".bmp", ysnames[j] + ".bmp", out str);
                                            if (str == "Error") xzjg = str;
                                        }
                                    }
                                }
                                else
                                {
                                    ftp.Download(@"c:\temp\ysbmp", "rpt-szqm/ysbmp/" + yizhu + ".bmp", yizhu + ".bmp", out str);
                                    if (str == "Error") xzjg = str;
                                }

                                if (xzjg == "Error")
                                {
                                    MessageBox.Show("下载资料失败！");
                                    return;

                                }
                            }
                            catch (Exception)
                            {
                                MessageBox.Show("FTP下载图像出错,不能打印"); log.WriteMyLog("FTP下载图像出错！");
                                return;
                            }
                        }
                        // For a supplementary row with index 2 this gives cgbc "bc" and bgxh
                        // "补充报告2"; bgxh becomes the content of the log entry.
                        string cgbc = "cg";
                        string bgxh="主报告";
                        if (dataGridView1.Rows[i].Cells["报告类型"].Value.ToString() == "补充")
                        {
                            cgbc = "bc";
                            bgxh = "补充报告" + dataGridView1.Rows[i].Cells["报告序号"].Value.ToString();
                        }
                        mdpdf d = new mdpdf();
                        // Prints from the pathology number, report kind and report index; the
                        // bitmaps downloaded above are in place before this call.
                        d.printblh(dataGridView1.Rows[i].Cells["病理号"].Value.ToString(), "", cgbc,dataGridView1.Rows[i].Cells["报告序号"].Value.ToString());
                        string sbm = System.Net.Dns.GetHostName();
                        // Records the print in T_bghj with the current time, the operator as
                        // doctor id plus name, this machine's host name and the running
                        // executable's file name.
                        insert_xx("insert into T_bghj (F_blh,F_rq,F_czy,F_wz,F_dz,F_nr,F_exemc,F_ctmc)values(@blh,@rq,@czy,@wz,'打印',@nr,@exemc,'临床打印')", "pathnet",
                            new SqlParameter("@blh", dataGridView1.Rows[i].Cells["病理号"].Value.ToString()),
                            new SqlParameter("@rq", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
                            new SqlParameter("@czy", F_ysgh + F_ysmc),
                            new SqlParameter("@wz", sbm),
                            new SqlParameter("@nr", bgxh),
                            new SqlParameter("@exemc", System.Diagnostics.Process.GetCurrentProcess().MainModule.ModuleName));
                        // Raises the stored print count that the next check reads; with no
                        // matching T_CAXX row it changes no rows.
                        insert_xx("update  T_CAXX  set ydycs=ydycs+1 where BLh=@blh and bglx=@bglx and bgxh=@bgxh ", "pathnet_ca",
                            new SqlParameter("@blh", blh), new SqlParameter("@bglx", bglx1), new SqlParameter("@bgxh", dataGridView1.Rows[i].Cells["报告序号"].Value.ToString()));
                        MessageBox.Show(dataGridView1.Rows[i].Cells["病人姓名"].Value.ToString() + "的报告已打印完成！！！");
                      
                        try
                        {
                            // Removes the downloaded signature bitmaps after each report, so the
                            // next ticked row downloads its own.
                            DirectoryInfo TheFolder1 = new DirectoryInfo(@"c:\temp\ysbmp\");
                            FileInfo[] ThefileInfo = TheFolder1.GetFiles("*.*");
                            foreach (FileInfo NextFile in ThefileInfo)
                                NextFile.Delete();

                            DirectoryInfo TheFolder = new DirectoryInfo(@"c:\temp\" + dataGridView1.Rows[i].Cells["病理号"].Value.ToString() + "\\");

                            ThefileInfo = TheFolder1.GetFiles("*.*");
                            foreach (FileInfo NextFile in ThefileInfo)
                                NextFile.Delete();
                            // The per-report folder under c:\temp named by the pathology number is
                            // deleted with its contents when it exists.
                            if (Directory.Exists(@"c:\temp\" + dataGridView1.Rows[i].Cells["病理号"].Value.ToString() + "\\") == true)
                                Directory.Delete(@"c:\temp\" + dataGridView1.Rows[i].Cells["病理号"].Value.ToString() + "\\",true);
                        }
                        catch
                        {throw;}
                    }
                    else
                    {

                        MessageBox.Show("此报告不能打印，原因：没有数字签名！");
                   
                        
                    }

                }
            }
        }

        private void frm_zaltadex_DoubleClick(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// RowIndex is -1 for the header row, which has no report to show; the dialog gets the full
        /// tables plus the row's number, type and index.
        /// </summary>
        private void dataGridView1_CellContentDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0) return;

            ShowBrxx st = new ShowBrxx(dt1, dt2, dataGridView1.Rows[e.RowIndex].Cells["病理号"].Value.ToString(), dataGridView1.Rows[e.RowIndex].Cells["报告类型"].Value.ToString(), dataGridView1.Rows[e.RowIndex].Cells["报告序号"].Value.ToString());
            st.ShowDialog();
        }

        /// <summary>
        /// Same dialog as the content double-click, for a double-click anywhere in a data cell.
        /// </summary>
        private void dataGridView1_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0) return;
            ShowBrxx st = new ShowBrxx(dt1, dt2, dataGridView1.Rows[e.RowIndex].Cells["病理号"].Value.ToString(), dataGridView1.Rows[e.RowIndex].Cells["报告类型"].Value.ToString(), dataGridView1.Rows[e.RowIndex].Cells["报告序号"].Value.ToString());
            st.ShowDialog();
        }

        private void frm_zaltadex_FormClosing(object sender, FormClosingEventArgs e)
        {
        
        }

        /// <summary>
        /// Closes the form; the FormClosing handler does nothing more.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #region 数据库连接

        /// <summary>
        /// sz.ini is read from the program's startup folder and supplies the SQL server, its login and
        /// the FTP settings.
        /// </summary>
        static IniFiles f = new IniFiles(System.Windows.Forms.Application.StartupPath + @"\sz.ini");
        /// <summary>
        /// Runs a query and returns its rows; blank SQL returns an empty table, and any exception
        /// is logged and also returns an empty table, so callers cannot tell a failure from no
        /// rows.
        /// </summary>
        private DataTable getbrxx(string sqlstr, string DataBase, params SqlParameter[] parameters)
        {
            DataTable brxx = new DataTable();
            if (sqlstr.Trim() == "")
                return brxx;
            string connetionString;
            string Server = f.ReadString("sqlserver", "Server", "").Replace("\0", "");
            // The connection string is rebuilt from sz.ini on each call; DataBase picks the
            // catalog, here "pathnet" or "pathnet_ca", and the login defaults to user pathnet.
            connetionString = @"Data Source=" + Server + ";Initial Catalog=" + DataBase + ";User id=" + f.ReadString("sqlserver", "UserID", "pathnet").Replace("\0", "") + ";Password=" + f.ReadString("sqlserver", "PassWord", "").Replace("\0", "") + ";";
            SqlConnection conn = new SqlConnection(connetionString);
            try
            {
                conn.Open();
                SqlDataAdapter da = new SqlDataAdapter(sqlstr, conn);
                da.SelectCommand.Parameters.AddRange(parameters);
                da.Fill(brxx);
                conn.Close();
                da.Dispose();
                return brxx;
            }
            catch (Exception)
            {
                conn.Close();
                log.WriteMyLog("数据库连接失败");
                return brxx;
            }
        }

        /// <summary>
        /// Runs a statement and returns the number of rows affected, or -1 if opening or executing
        /// throws; callers here do not check the result.
        /// </summary>
        private int insert_xx(string sqlstr, string DataBase, params SqlParameter[] parameters)
        {
            string Server = f.ReadString("sqlserver", "Server", "").Replace("\0", "");
            string connetionString;
            connetionString = @"Data Source=" + Server + ";Initial Catalog=" + DataBase + ";User id=" + f.ReadString("sqlserver", "UserID", "pathnet").Replace("\0", "") + ";Password=" + f.ReadString("sqlserver", "PassWord", "").Replace("\0", "") + ";";
            SqlConnection conn = new SqlConnection(connetionString);
            try
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(sqlstr, conn);
                cmd.Parameters.AddRange(parameters);
                int r = cmd.ExecuteNonQuery();
                conn.Close();
                cmd.Clone();
                return r;
            }
            catch
            {
                conn.Close();
                log.WriteMyLog("数据库连接失败");
                return -1;
            }
        }
        #endregion

        private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }
}
}

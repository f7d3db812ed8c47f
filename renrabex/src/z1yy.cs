/*
 * Finds a patient's recent outpatient rows in t_jcxx and their supplementary rows in T_bcbg,
 * prints the approved ones whose release delay has passed, and reports the outcome to an Oracle
 * table. Each main and supplementary report lands in one of three lists: already printed, not yet
 * printable, or printed now. A report counts as printed once its F_yl7 text holds a CG or BC
 * marker, which this code appends after printing, so later calls skip it. Settings come from
 * sz.ini in the startup folder. The three lists are joined into one status string and inserted
 * into EXCHANGESTATUS along with the patient category and number.
 */
using System;

using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using dbbase;
using pathnetdyblh;
namespace renrabex
{
   class z1yy
    {



        /// <summary>
        /// Login fields come from the sqlserver section of the ini file, and Replace strips NUL
        /// characters from each value read.
        /// </summary>
        odbcdb db1 = new odbcdb("DSN=pathnet;UID=" + ini.ReadString("sqlserver", "UserID", "pathnet").Replace("\0", "") + ";PWD=" + ini.ReadString("sqlserver", "PassWord", "").Replace("\0", ""), ini.ReadString("sqlserver", "UserID", "pathnet").Replace("\0", ""), ini.ReadString("sqlserver", "PassWord", "").Replace("\0", ""));

        private static IniFiles ini = new IniFiles(Application.StartupPath + "\\sz.ini");

        /// <summary>
        /// 打印报告
        /// </summary>
        /// <param name="brbh"></param>
        /// <param name="brlb"></param>
        public void dybg(string brbh,string brlb)
        {
            log.WriteMyLog("0");
            // sdrq sets the start of the query window and is the timestamp written into F_yl7.
            DataTable dt = db1.GetDataTable("select convert(datetime,getdate(),120) as time", "Time");
            DateTime sdrq = Convert.ToDateTime(dt.Rows[0][0].ToString());
            DateTime odbcsdrq = sdrq;
            try
            {
                // odbcsdrq is the time that approval times are compared against; if this second
                // query fails, it falls back to sdrq.
                odbcsdrq = Convert.ToDateTime( db1.GetDataTable("select getdate()", "time").Rows[0][0].ToString());
            }
            catch
            {
                odbcsdrq = sdrq;
            }
            int cxts = ini.ReadInteger("DYBG", "sdrq", 40);
            // Only rows with F_brlb '门诊' and an F_sdrq within the last cxts days (ini DYBG/sdrq,
            // default 40) are read, and quotes in brbh are doubled. The brlb argument is not used
            // in this query; it is only passed to the HIS insert.
            DataTable rr = db1.GetDataTable("select * from t_jcxx where F_BRBH='" + (brbh ?? "").Replace("'", "''") + "' and F_brlb='门诊' and F_sdrq>='" + sdrq.AddDays(-cxts).ToString("yyyy-MM-dd") + "'", "brxx");
            // With no rows, only a log line is written, and EXCHANGESTATUS gets no row because the
            // insert is inside the else branch.
            if (rr.Rows.Count < 1)
            {
                log.WriteMyLog(brbh + " 无此病人信息！");
            }
            else
            {
                DataTable dt1;
                string printed = "";
                string pending = "";
                string printing = "";
               
                log.WriteMyLog(rr.Rows.Count.ToString());
                
                string yl7;
                string spare5;
                int bgdy;
                for (int i = 0; i < rr.Rows.Count; i++)
                {
                    // When fwt is 1, yl7 is cleared, so neither the CG check nor the BC check
                    // below finds a marker, and every approved report is handled as unprinted and
                    // printed again.
                    bgdy = ini.ReadInteger("dybg", "fwt", 0);
                    yl7 = rr.Rows[i]["F_YL7"].ToString().Trim();
                    if (bgdy == 1)
                    {
                        yl7 = "";
                    }

                    // A CG marker in F_yl7 means the main report was already printed, so it goes
                    // to the printed list whatever its status is.
                    if (yl7.IndexOf("CG") > -1)
                    {
                        if (printed == "")
                        {
                            printed = "病理" + rr.Rows[i]["F_blk"].ToString().Trim() + "报告";
                        }
                        else
                        {
                            printed = printed + "、病理" + rr.Rows[i]["F_blk"].ToString().Trim() + "报告";
                        }
                        log.WriteMyLog(i.ToString() + " 1 " + printed);
                    }
                    else
                    {
                        log.WriteMyLog(rr.Rows[i]["F_bgzt"].ToString().Trim() + " " + rr.Rows[i]["F_spare5"].ToString().Trim());

                        // Any F_bgzt other than '已审核' puts the report on the pending list.
                        if (rr.Rows[i]["F_bgzt"].ToString().Trim() != "已审核")
                        {
                            if (pending == "")
                            {
                                pending = "病理" + rr.Rows[i]["F_blk"].ToString().Trim() + "报告";
                            }
                            else
                            {
                                pending = pending + "、病理" + rr.Rows[i]["F_blk"].ToString().Trim() + "报告";
                            }
                            log.WriteMyLog(i.ToString() + " 2 " + pending);
                        }
                        else
                        {
                            DateTime tgsj = odbcsdrq;
                            spare5 = rr.Rows[i]["F_spare5"].ToString().Trim();
                            try
                            {
                                // Values shorter than 15 characters are cut to their first 10 and
                                // parsed as a date, which gives midnight. A value shorter than 10
                                // characters makes Substring throw, so the catch below handles it.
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
                                // When parsing fails, tgsj becomes two days before now. With the
                                // default 60 minutes the release check below is false, so the
                                // report prints.
                                tgsj = odbcsdrq.AddDays(-2);
                            }

                            int bgsj = ini.ReadInteger("DYBG","bgsj", 60);
                            // A report is held until bgsj minutes (default 60) after its approval
                            // time. For example, approval at 10:00 and now 10:30 gives 11:00 >
                            // 10:30, so it stays pending; at 11:05 it prints.
                            if (tgsj.AddMinutes(bgsj) > odbcsdrq)
                            {
                                if (pending == "")
                                {
                                    pending = "病理" + rr.Rows[i]["F_blk"].ToString().Trim() + "报告";
                                }
                                else
                                {
                                    pending = pending + "、病理" + rr.Rows[i]["F_blk"].ToString().Trim() + "报告";
                                }
                                log.WriteMyLog(i.ToString() + " 21 " + pending);
                            }
                            else
                            {
                                log.WriteMyLog("打印报告");
                                mdpdf print = new mdpdf();
                                print.printblh(rr.Rows[i]["F_blh"].ToString(), "", "CG", "");

                                // After printing, F_sfdy is set and "CG,是,<sdrq yyyyMMddHHmmss>;"
                                // is appended to F_yl7, which the CG check above finds on later
                                // calls.
                                db1.ExecuteSQL("update T_jcxx set F_sfdy='是' where F_blh='" + rr.Rows[i]["F_blh"].ToString().Trim() + "'");

                                db1.ExecuteSQL("update T_jcxx set F_yl7=rtrim(F_yl7)+'CG,是,"+sdrq.ToString("yyyyMMddHHmmss")+";' where F_blh='" + rr.Rows[i]["F_blh"].ToString().Trim() + "'");

                                if (printing == "")
                                {
                                    printing = "病理" + rr.Rows[i]["F_blk"].ToString().Trim() + "报告";
                                }
                                else
                                {
                                    printing = printing + "、病理" + rr.Rows[i]["F_blk"].ToString().Trim() + "报告";
                                }
                                log.WriteMyLog(i.ToString() + " 3 " + printing);
                            }
                        }
                    }

                    // Supplementary reports are matched by F_blh and checked with the same yl7
                    // value, so the fwt override applies to them too.
                    dt1 = db1.GetDataTable("select * from T_bcbg where F_blh ='" + rr.Rows[i]["F_blh"].ToString().Trim() + "'", "bcbg");
                    for (int j = 0; j < dt1.Rows.Count; j++)
                    {
                        
                        // The trailing comma makes the match exact: "BC1," is not found in
                        // "BC11,是,...", so number 1 is not confused with number 11.
                        if (yl7.IndexOf("BC" + dt1.Rows[j]["F_bc_bgxh"].ToString().Trim() + ",") > -1)
                        {
                            if (printed == "")
                            {
                                printed = "病理" + rr.Rows[i]["F_blk"].ToString().Trim() + " 补充" + dt1.Rows[j]["F_bc_bgxh"].ToString().Trim() + "报告";
                            }
                            else
                            {
                                printed = printed + "、病理" + rr.Rows[i]["F_blk"].ToString().Trim() + " 补充" + dt1.Rows[j]["F_bc_bgxh"].ToString().Trim() + "报告";
                            }
                            log.WriteMyLog(j.ToString() + " bc " + printed);
                        }
                        else
                        {
                            if (dt1.Rows[j]["F_bc_bgzt"].ToString().Trim() != "已审核")
                            {
                                if (pending == "")
                                {
                                    pending = "病理" + rr.Rows[i]["F_blk"].ToString().Trim() + " 补充" + dt1.Rows[j]["F_bc_bgxh"].ToString().Trim() + "报告";
                                }
                                else
                                {
                                    pending = pending + "、病理" + rr.Rows[i]["F_blk"].ToString().Trim() + " 补充" + dt1.Rows[j]["F_bc_bgxh"].ToString().Trim() + "报告";
                                }
                                log.WriteMyLog(j.ToString() + " bc2 " + pending);
                            }
                            else
                            {
                                DateTime tgsj = odbcsdrq;
                                spare5 = dt1.Rows[j]["F_bc_spare5"].ToString().Trim();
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
                                    // Unlike the main report, a parse failure here sets tgsj to
                                    // now. With a positive bgsj, the report therefore stays
                                    // pending.
                                    tgsj = odbcsdrq;
                                }

                                int bgsj = ini.ReadInteger("DYBG","bgsj", 60);
                                if (tgsj.AddMinutes(bgsj) > odbcsdrq)
                                {
                                    if (pending == "")
                                    {
                                        pending = "病理" + rr.Rows[i]["F_blk"].ToString().Trim() + " 补充" + dt1.Rows[j]["F_bc_bgxh"].ToString().Trim() + "报告";
                                    }
                                    else
                                    {
                                        pending = pending + "、病理" + rr.Rows[i]["F_blk"].ToString().Trim() + " 补充" + dt1.Rows[j]["F_bc_bgxh"].ToString().Trim() + "报告";
                                    }
                                    log.WriteMyLog(j.ToString() + " bc21 " + pending);
                                }
                                else
                                {
                                    log.WriteMyLog("打印补充报告");
                                    mdpdf print = new mdpdf();
                                    print.printblh(rr.Rows[i]["F_blh"].ToString(), "", "BC", dt1.Rows[j]["f_bc_BGXH"].ToString().Trim());

                                    // F_bc_dyzt is marked for this report number, and
                                    // "BC<number>,是,<timestamp>;" is appended to the parent's
                                    // F_yl7 to match the check above.
                                    db1.ExecuteSQL("update T_bcbg set F_bc_dyzt='是' where F_blh='" + rr.Rows[i]["F_blh"].ToString().Trim() + "' and F_bc_bgxh='" + dt1.Rows[j]["f_bc_BGXH"].ToString().Trim() + "'");

                                    db1.ExecuteSQL("update T_jcxx set F_yl7=rtrim(F_yl7)+'BC" + dt1.Rows[j]["f_bc_BGXH"].ToString().Trim() + ",是," + sdrq.ToString("yyyyMMddHHmmss") + ";' where F_blh='" + rr.Rows[i]["F_blh"].ToString().Trim() + "'");

                                    if (printing == "")
                                    {
                                        printing = "病理" + rr.Rows[i]["F_blk"].ToString().Trim() + " 补充" + dt1.Rows[j]["F_bc_bgxh"].ToString().Trim() + "报告";
                                    }
                                    else
                                    {
                                        printing = printing + "、病理" + rr.Rows[i]["F_blk"].ToString().Trim() + " 补充" + dt1.Rows[j]["F_bc_bgxh"].ToString().Trim() + "报告";
                                    }
                                    log.WriteMyLog(j.ToString() + " bc3 " + printing);
                                }
                            }
                        }
                    }
                }
                
                // The lists are joined as |printed|pending|printing|, and each list separates its
                // items with '、'. If nothing was found at all, the result is "||||".
                string TS = "|" + printed + "|" + pending + "|" + printing + "|";
                log.WriteMyLog(TS);

                // The HIS connection settings are read from the z1yy section, with defaults MZ,
                // interface, and a placeholder password.
                string hisname = ini.ReadString("z1yy", "hisname", "MZ").Replace("\0", "");
                string user = ini.ReadString("z1yy", "USER", "interface").Replace("\0", "");
                string passwd = ini.ReadString("z1yy", "PASSWD", "<password>").Replace("\0", "");

                OleDbConnection conn = new OleDbConnection();
                // MSDAORA is the OLE DB provider for Oracle, which is why the insert uses sysdate.
                conn.ConnectionString = "Provider=MSDAORA;Data Source=" + hisname + ";User id=" + user + ";Password=" + passwd + ";";
                try
                {
                    OleDbCommand cmd = new OleDbCommand();
                    cmd.Connection = conn;
                    string sql = "";
                    // PRINTTIME is filled only when at least one report was printed during this
                    // call.
                    if (printing == "")
                    {
                        sql = "INSERT INTO EXCHANGESTATUS(ANANO,ANANAME,STAYHOSMODEL,PATIENTID,STATUS,RETURNS,CHANGEDATE) values (4,'病理',?,?,1,?,sysdate)";
                    }
                    else
                    {
                        sql = "INSERT INTO EXCHANGESTATUS(ANANO,ANANAME,STAYHOSMODEL,PATIENTID,STATUS,RETURNS,CHANGEDATE,PRINTTIME) values (4,'病理',?,?,1,?,sysdate,sysdate)";
                    }
                    cmd.CommandText = sql;
                    // OleDb parameters are positional, so the add order brlb, brbh, TS must match
                    // the STAYHOSMODEL, PATIENTID, RETURNS placeholders.
                    cmd.Parameters.AddWithValue("?", brlb ?? "");
                    cmd.Parameters.AddWithValue("?", brbh ?? "");
                    cmd.Parameters.AddWithValue("?", TS);
                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // A failed open or insert is only logged, and the printing and database
                    // updates done earlier are not undone.
                    log.WriteMyLog(ex.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
        }
    }
}

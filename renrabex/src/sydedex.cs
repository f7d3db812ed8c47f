/*
 * Lists the approved (已审核) reports sent in by department F_ks, newest report date first, in a grid
 * with a tick box on each row. Pressing 打印 goes through the rows in order. Each ticked report is
 * printed as a routine report and logged in T_bghj as 打印/主报告, with the department as operator and
 * bwbh as location, and a message box follows each one.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using pathnetdyblh;

namespace renrabex
{
    /// <summary>
    /// 科室打印：列出科室 ks 送检的已审核报告，勾选后打印并记录打印痕迹（位置 bwbh）
    /// </summary>
    public partial class sydedex : Form
    {
        /// <summary>
        /// Both are set once by the constructor. F_ks filters the list and is written as F_czy;
        /// F_bwbh is written as F_wz.
        /// </summary>
        String F_bwbh, F_ks;

        public sydedex(string bwbh, string ks)
        {
            InitializeComponent();
            F_bwbh = bwbh;
            F_ks = ks;
        }

        private void sydedex_Load(object sender, EventArgs e)
        {
            // The department goes in as a parameter. A null ks is sent as empty text rather than
            // as a null value.
            DataTable dt1 = sqlconnect.getbrxx("select F_blh,F_xm,F_sjks,F_bgrq from T_jcxx where F_bgzt='已审核' and F_sjks=@ks order by F_bgrq desc", "pathnet", new SqlParameter("@ks", F_ks ?? ""));
            // With no rows the grid stays unbound, so only the 选中 column is shown and 打印 has
            // nothing to loop over.
            if (dt1.Rows.Count <= 0)
            {
                MessageBox.Show("没有本科室已审核的病理报告。");
                return;
            }
            // Every value is copied into a table of text columns, so the grid shows the report
            // date as plain text.
            DataTable g = new DataTable();
            g.Columns.Add("病理号", Type.GetType("System.String"));
            g.Columns.Add("病人姓名", Type.GetType("System.String"));
            g.Columns.Add("送检科室", Type.GetType("System.String"));
            g.Columns.Add("报告日期", Type.GetType("System.String"));
            for (int i = 0; i < dt1.Rows.Count; i++)
            {
                g.Rows.Add(dt1.Rows[i]["F_blh"].ToString(), dt1.Rows[i]["F_xm"].ToString(), dt1.Rows[i]["F_sjks"].ToString(), dt1.Rows[i]["F_bgrq"].ToString());
            }
            // Binding adds the four columns after the designer's 选中 column, which stays at index
            // 0.
            dataGridView1.DataSource = g;
            // Starting at 1 leaves only the tick column editable.
            for (int j = 1; j < dataGridView1.Columns.Count; j++)
            {
                dataGridView1.Columns[j].ReadOnly = true;
            }
            for (int j = 0; j < dataGridView1.Rows.Count; j++)
            {
                // Setting every tick to false keeps the (bool) cast in button1_Click from meeting
                // an empty cell.
                dataGridView1.Rows[j].Cells[0].Value = false;
            }
        }

        private void dataGridView1_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Commits a tick as soon as it is clicked, so the value read when printing matches the
            // box even while that cell still has focus.
            if (dataGridView1.CurrentCell.ColumnIndex == 0)
            {
                this.dataGridView1.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < dataGridView1.Rows.Count; i++)
            {
                if ((bool)dataGridView1.Rows[i].Cells[0].Value == true)
                {
                    // The 病理号 is read by column name because the tick column shifts the positions
                    // of the bound columns.
                    string blh = dataGridView1.Rows[i].Cells["病理号"].Value.ToString();
                    mdpdf d = new mdpdf();
                    // Prints the routine report (cg) with empty second and fourth arguments.
                    d.printblh(blh, "", "cg", "");
                    // Writes one log row for each printed report. The time is stored as text in
                    // the form yyyy-MM-dd HH:mm:ss, and the action and content are fixed as 打印 and
                    // 主报告.
                    sqlconnect.SqlNonquery("insert into T_bghj (F_blh,F_rq,F_czy,F_wz,F_dz,F_nr)values(@blh,@rq,@czy,@wz,'打印','主报告')", "pathnet",
                        new SqlParameter("@blh", blh),
                        new SqlParameter("@rq", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
                        new SqlParameter("@czy", F_ks ?? ""),
                        new SqlParameter("@wz", F_bwbh ?? ""));
                    // The message box is modal, so the next ticked row is printed only after this
                    // one is dismissed.
                    MessageBox.Show(dataGridView1.Rows[i].Cells["病人姓名"].Value.ToString() + "的报告已打印完成！！！");
                }
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}

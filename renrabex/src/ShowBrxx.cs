/*
 * Builds a read-only grid of name and value pairs. Every column of each jcxx row whose trimmed
 * F_blh equals blh becomes one line. For a 补充 report only, it then adds every column of each bcbg
 * row that matches both blh and bgxh.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace renrabex
{
    /// <summary>
    /// 报告详细信息：病理号为 blh 的 jcxx 行，补充报告再加上 bcbg 中该病理号、序号为 bgxh 的行
    /// </summary>
    public class ShowBrxx : Form
    {
        private DataGridView dataGridView1;

        public ShowBrxx(DataTable jcxx, DataTable bcbg, string blh, string bglx, string bgxh)
        {
            DataTable g = new DataTable();
            g.Columns.Add("项目", Type.GetType("System.String"));
            g.Columns.Add("内容", Type.GetType("System.String"));
            foreach (DataRow dr in jcxx.Rows)
            {
                // Both sides are trimmed, so padding in the stored 病理号 does not stop a match.
                if (dr["F_blh"].ToString().Trim() == blh.Trim())
                    AddRow(g, dr);
            }
            // Only the exact text 补充 adds supplement rows; any other bglx shows the jcxx fields
            // alone.
            if (bglx == "补充")
            {
                foreach (DataRow dr in bcbg.Rows)
                {
                    if (dr["F_blh"].ToString().Trim() == blh.Trim() && dr["F_bc_bgxh"].ToString().Trim() == bgxh.Trim())
                        AddRow(g, dr);
                }
            }
            dataGridView1 = new DataGridView();
            dataGridView1.Dock = DockStyle.Fill;
            dataGridView1.ReadOnly = true;
            dataGridView1.AllowUserToAddRows = false;
            dataGridView1.AllowUserToDeleteRows = false;
            dataGridView1.DataSource = g;
            this.Controls.Add(dataGridView1);
            this.ClientSize = new Size(500, 500);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "病人信息";
        }

        private static void AddRow(DataTable g, DataRow dr)
        {
            // Each column becomes one row, so a matching record with 14 columns adds 14 rows.
            // DBNull values show as empty text.
            foreach (DataColumn dc in dr.Table.Columns)
                g.Rows.Add(dc.ColumnName, dr[dc].ToString());
        }
    }
}

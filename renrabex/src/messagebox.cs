/*
 * Shows a fixed-size notice window. The 确定 button, the Enter key through AcceptButton, and the
 * timer all reach the same handler, which stops the timer and closes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace renrabex
{
    /// <summary>
    /// 提示窗口：显示信息和“确定”按钮，seconds 秒后自动关闭
    /// </summary>
    public class messagebox : Form
    {
        private Label label1;
        private Button button1;
        private Timer timer1;

        public messagebox(string title, string text, int seconds)
        {
            this.Text = title;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(420, 200);
            this.Font = new Font("宋体", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            label1 = new Label();
            label1.Text = text;
            label1.Location = new Point(12, 12);
            label1.Size = new Size(396, 130);
            button1 = new Button();
            button1.Text = "确定";
            button1.Location = new Point(160, 150);
            button1.Size = new Size(100, 36);
            button1.Click += new EventHandler(this.button1_Click);
            this.Controls.Add(label1);
            this.Controls.Add(button1);
            this.AcceptButton = button1;
            timer1 = new Timer();
            // seconds counts whole seconds: 5 gives 5000 ms. Zero or a negative value is refused
            // by the Timer's Interval setter.
            timer1.Interval = seconds * 1000;
            // The tick reuses the click handler, so when the interval runs out the window closes
            // just as if 确定 had been pressed.
            timer1.Tick += new EventHandler(this.button1_Click);
            timer1.Start();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // The timer is stopped first so that a later tick cannot call Close again while the
            // form is closing.
            timer1.Stop();
            this.Close();
        }
    }
}

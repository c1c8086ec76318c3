using System;
using System.IO;
using System.Windows.Forms;

namespace iRunner
{
    /// <summary>
    /// The run window: the client and server panes of the main iperf pair, their name and state
    /// labels, and the step set by the RF control. The pane that shows the server (textMon2 while
    /// Form1.clientUp, else textMon1) joins each new line to Form1.iperfServerLog, tagged with the
    /// step it was measured at.
    /// </summary>
    public partial class Monitor : Form
    {
        public System.Windows.Forms.Label mon1;
        public System.Windows.Forms.Label mon2;
        public System.Windows.Forms.Label mon3;
        public System.Windows.Forms.Label mon4;
        public System.Windows.Forms.TextBox textMon1;
        public System.Windows.Forms.TextBox textMon2;
        private System.Windows.Forms.Label labAtten;

        public Monitor()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.mon1 = new System.Windows.Forms.Label();
            this.mon2 = new System.Windows.Forms.Label();
            this.mon3 = new System.Windows.Forms.Label();
            this.mon4 = new System.Windows.Forms.Label();
            this.textMon1 = new System.Windows.Forms.TextBox();
            this.textMon2 = new System.Windows.Forms.TextBox();
            this.labAtten = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mon1, mon2: client side name and iperf state (server side when clientUp is false)
            // 
            this.mon1.Location = new System.Drawing.Point(10, 30);
            this.mon1.Size = new System.Drawing.Size(240, 18);
            this.mon2.Location = new System.Drawing.Point(260, 30);
            this.mon2.Size = new System.Drawing.Size(240, 18);
            // 
            // textMon1
            // 
            this.textMon1.Location = new System.Drawing.Point(10, 50);
            this.textMon1.Multiline = true;
            this.textMon1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textMon1.WordWrap = false;
            this.textMon1.Size = new System.Drawing.Size(490, 260);
            this.textMon1.TextChanged += new System.EventHandler(this.textMon1_TextChanged);
            // 
            // mon3, mon4: server side name and iperf state (client side when clientUp is false)
            // 
            this.mon3.Location = new System.Drawing.Point(10, 320);
            this.mon3.Size = new System.Drawing.Size(240, 18);
            this.mon4.Location = new System.Drawing.Point(260, 320);
            this.mon4.Size = new System.Drawing.Size(240, 18);
            // 
            // textMon2
            // 
            this.textMon2.Location = new System.Drawing.Point(10, 340);
            this.textMon2.Multiline = true;
            this.textMon2.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textMon2.WordWrap = false;
            this.textMon2.Size = new System.Drawing.Size(490, 260);
            this.textMon2.TextChanged += new System.EventHandler(this.textMon2_TextChanged);
            // 
            // labAtten
            // 
            this.labAtten.Location = new System.Drawing.Point(10, 8);
            this.labAtten.Size = new System.Drawing.Size(490, 18);
            // 
            // Monitor
            // 
            this.ClientSize = new System.Drawing.Size(510, 610);
            this.Controls.Add(this.labAtten);
            this.Controls.Add(this.mon1);
            this.Controls.Add(this.mon2);
            this.Controls.Add(this.textMon1);
            this.Controls.Add(this.mon3);
            this.Controls.Add(this.mon4);
            this.Controls.Add(this.textMon2);
            this.Name = "Monitor";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.ResumeLayout(false);
        }

        public void DrowString2(string text)
        {
            labAtten.Text = text;
            labAtten.Update();
        }

        private void textMon1_TextChanged(object sender, EventArgs e)
        {
            // textMon1 is the server's pane when the attenuator is on the server side.
            Form1.textBox2TextLenght = serverLog(textMon1, Form1.textBox2TextLenght, !Form1.clientUp);
        }

        private void textMon2_TextChanged(object sender, EventArgs e)
        {
            Form1.textBox3TextLenght = serverLog(textMon2, Form1.textBox3TextLenght, Form1.clientUp);
        }

        /// <summary>
        /// Writes the lines added to the pane since written, each followed by " Set:" and the
        /// current step, to the server log while the pane is the server's and the log is open;
        /// returns the length now written.
        /// </summary>
        private int serverLog(TextBox pane, int written, bool isServer)
        {
            // A cleared pane starts again from its beginning.
            if (pane.TextLength < written) written = 0;
            if (isServer && Form1.data_iperf_log && Form1.iperfServerLog != null)
            {
                try
                {
                    string[] lines = pane.Text.Substring(written).Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string line in lines)
                    {
                        Form1.iperfServerLog.WriteLine(line + " Set:" + Form1.atten_string);
                    }
                }
                catch { }
            }
            return pane.TextLength;
        }
    }
}

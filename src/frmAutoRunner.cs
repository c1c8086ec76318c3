using System;
using System.Windows.Forms;

namespace iRunner
{
    /// <summary>
    /// The owner form of an automatic run: WaitEnd shows the name of the computed throughput
    /// table in lblStatus and calls run_done when a run is over.
    /// </summary>
    public partial class frmAutoRunner : Form
    {
        public System.Windows.Forms.Label lblStatus;

        public frmAutoRunner()
        {
            lblStatus = new System.Windows.Forms.Label();
            lblStatus.AutoSize = true;
            lblStatus.Location = new System.Drawing.Point(10, 10);
            Controls.Add(lblStatus);
        }

        public void run_done()
        {
        }
    }
}

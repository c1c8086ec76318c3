using System;
using System.Windows.Forms;

namespace iRunner
{
    public partial class Session : Form
    {
        public Session(object[] sessionMessage)
        {
        }

        public void session_start()
        {
        }
    }
}

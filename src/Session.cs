using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace iRunner
{
    /// <summary>
    /// A plug-in session window: one extra iperf pair that runs beside the main one, with a client
    /// and a server pane. readTestCase builds it from the session's lines of the test case and
    /// Run() starts it with session_start(). The client runs one iperf per step while the main
    /// client runs; the server runs one iperf server for the whole run and, with iperf_log "yes",
    /// writes its interval lines, tagged with the step, to Server(k+1).txt in the run's folder.
    /// </summary>
    public partial class Session : Form
    {
        private System.Windows.Forms.Label labClient;
        private System.Windows.Forms.Label labServer;
        private System.Windows.Forms.TextBox textClient;
        private System.Windows.Forms.TextBox textServer;

        private string CTRLC = "\u0003";
        private string CRLF = Environment.NewLine;

        // Session index k: the slot of this session in Form1's plugin_* arrays.
        private int k;
        private string term_client_timeout;
        private string term_server_timeout;
        private string server_host;
        private string server_host_login;
        private string server_host_password;
        private string server_host_type;
        private string client_host;
        private string client_host_login;
        private string client_host_password;
        private string client_host_type;
        private string epc_endpoint_ip;
        private string direction;
        private string duration;
        private string iperf_log;
        private string tcFolder;
        private string server_iperf_string;
        private string client_iperf_string;

        /// <summary>
        /// Reads the session's values by position, in the order readTestCase builds them, and
        /// builds the iperf options as readTestCase does for the main pair.
        /// </summary>
        public Session(object[] sessionMessage)
        {
            string[] v = new string[sessionMessage.Length];
            for (int i = 0; i < v.Length; i++) v[i] = Convert.ToString(sessionMessage[i]);

            // v[1], the session's name, is shown in the title that readTestCase sets.
            k = (int)sessionMessage[0];
            term_client_timeout = v[2];
            term_server_timeout = v[3];
            server_host = v[4];
            server_host_login = v[5];
            server_host_password = v[6];
            server_host_type = v[7];
            client_host = v[8];
            client_host_login = v[9];
            client_host_password = v[10];
            client_host_type = v[11];
            epc_endpoint_ip = v[12];
            // v[13] and v[14], the UE endpoint IP and its pattern, are not used here: Form1 finds
            // the UE address and keeps it in plug_session_ue_ip_list[k].
            direction = v[15];
            // v[16], multistream, only changes how the throughput is read from the log.
            duration = v[20];
            iperf_log = v[21];
            tcFolder = v[26];

            // Only "udp" takes the rate and length options; anything else is run with " -M" and
            // the length, as for the main pair.
            string protocol = "", rate = "", length;
            if (v[19] == "udp")
            {
                protocol = " -u";
                rate = " -b" + v[17];
                length = " -l" + v[18];
            }
            else
            {
                length = " -M" + v[18];
            }
            server_iperf_string = v[22] + protocol + " -i1 -fm" + length + " " + v[24];
            // The target address is only known once Preset is done, so it is put in at each step.
            client_iperf_string = v[23] + " {0} -i1 -fm" + protocol + length + rate + " -t" + duration + " " + v[25];

            InitializeComponent();
            labClient.Text = "CLIENT " + client_host + " (" + client_host_type + ")";
            labServer.Text = "SERVER " + server_host + " (" + server_host_type + ")";
        }

        private void InitializeComponent()
        {
            this.labClient = new System.Windows.Forms.Label();
            this.labServer = new System.Windows.Forms.Label();
            this.textClient = new System.Windows.Forms.TextBox();
            this.textServer = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // labClient
            // 
            this.labClient.Location = new System.Drawing.Point(10, 8);
            this.labClient.Size = new System.Drawing.Size(470, 18);
            // 
            // textClient
            // 
            this.textClient.Location = new System.Drawing.Point(10, 28);
            this.textClient.Multiline = true;
            this.textClient.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textClient.WordWrap = false;
            this.textClient.Size = new System.Drawing.Size(470, 250);
            // 
            // labServer
            // 
            this.labServer.Location = new System.Drawing.Point(10, 288);
            this.labServer.Size = new System.Drawing.Size(470, 18);
            // 
            // textServer
            // 
            this.textServer.Location = new System.Drawing.Point(10, 308);
            this.textServer.Multiline = true;
            this.textServer.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textServer.WordWrap = false;
            this.textServer.Size = new System.Drawing.Size(470, 250);
            // 
            // Session
            // 
            this.ClientSize = new System.Drawing.Size(490, 568);
            this.Controls.Add(this.labClient);
            this.Controls.Add(this.textClient);
            this.Controls.Add(this.labServer);
            this.Controls.Add(this.textServer);
            this.Name = "Session";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Starts the server and the client thread of this session. Both thread flags are raised
        /// here, before either thread runs, so univClient never finds them down too early.
        /// </summary>
        public void session_start()
        {
            Form1.plugin_server_thread[k] = true;
            Form1.plugin_client_thread[k] = true;

            Thread server = new Thread(new ThreadStart(sessionServer));
            server.IsBackground = true;
            server.Start();
            Thread client = new Thread(new ThreadStart(sessionClient));
            client.IsBackground = true;
            client.Start();
        }

        #region Session server

        /// <summary>
        /// Logs in, starts the iperf server once and reads its output until the run ends; each
        /// new line that starts with "[" and holds "Mbits" goes to the log with " Set:" and the
        /// current step. The thread flag is cleared, and the log closed, on every way out.
        /// </summary>
        private void sessionServer()
        {
            string prompt = server_host_type == "Win" ? ">" : "$";
            HashSet<string> seen = new HashSet<string>();
            TextWriter serverLog = null;
            Terminal tn = null;

            try
            {
                // The log is made before the login so that the throughput calculation finds it
                // even when this session fails.
                if (iperf_log == "yes")
                    serverLog = new StreamWriter(tcFolder + "Server" + Convert.ToString(k + 1) + ".txt");

                show(textServer, "Connecting to " + server_host + " ..." + CRLF + server_iperf_string + CRLF);
                tn = new Terminal(server_host, 23, int.Parse(term_server_timeout), 160, 30);
                if (!telnet_Login(tn, server_host, server_host_login, server_host_password, server_host_type, prompt, textServer, "SERVER"))
                    return;

                tn.SendResponse("\r", true);
                tn.WaitForString(prompt);
                tn.VirtualScreen.CleanScreen();
                tn.SendResponse(server_iperf_string, true);
                // Waits for iperf's "Server listening" banner before the session counts as ready.
                tn.WaitForString("server");
                Form1.plugin_server_telnet_ready[k] = true;

                // Short waits, so the end of the run is seen within a second.
                tn.timeoutReceive = 1;
                while (!Form1.atten_script_ended)
                {
                    tn.WaitForChangedScreen();
                    serverLines(tn, seen, serverLog);
                }

                // A second Ctrl-C ends a server that still waits for its threads.
                tn.SendResponse(CTRLC, false);
                Thread.Sleep(1000);
                tn.SendResponse(CTRLC, false);
                tn.WaitForString(prompt, false, 2);
                serverLines(tn, seen, serverLog);
            }
            catch (Exception error)
            {
                show(textServer, CRLF + "EXCEPTION: " + error.Message);
                Form1.atten_script_ended = true;
            }
            finally
            {
                if (tn != null) tn.Close();
                if (serverLog != null) serverLog.Close();
                show(textServer, CRLF + "SERVER THREAD EXIT");
                Form1.plugin_server_thread[k] = false;
            }
        }

        // Shows the server's new lines and logs its interval lines, tagged with the current step.
        private void serverLines(Terminal tn, HashSet<string> seen, TextWriter serverLog)
        {
            string text = "";
            foreach (string line in newLines(tn, seen))
            {
                text = text + CRLF + line;
                if (serverLog != null && line.StartsWith("[") && line.Contains("Mbits"))
                    serverLog.WriteLine(line + " Set:" + Form1.atten_string);
            }
            if (text == "") return;
            if (serverLog != null) serverLog.Flush();
            show(textServer, text);
        }

        #endregion

        #region Session client

        /// <summary>
        /// Logs in, waits for Preset, then runs one iperf per step: it starts when the main client
        /// has started, is stopped with Ctrl-C after the duration, and the next step waits until
        /// the main client has finished. The thread flag is cleared on every way out.
        /// </summary>
        private void sessionClient()
        {
            string prompt = client_host_type == "Win" ? ">" : "$";
            HashSet<string> seen = new HashSet<string>();
            Terminal tn = null;

            try
            {
                show(textClient, "Connecting to " + client_host + " ..." + CRLF);
                tn = new Terminal(client_host, 23, int.Parse(term_client_timeout), 160, 30);
                if (!telnet_Login(tn, client_host, client_host_login, client_host_password, client_host_type, prompt, textClient, "CLIENT"))
                    return;
                Form1.plugin_client_telnet_ready[k] = true;
                tn.timeoutReceive = 1;

                while (!Form1.preset_Complete && !Form1.atten_script_ended) Thread.Sleep(500);

                // For downlink the client sends to the session's UE, otherwise to the EPC side.
                string target = direction == "dl" ? Form1.plug_session_ue_ip_list[k] : epc_endpoint_ip;
                string iperf_string = string.Format(client_iperf_string, target);
                int seconds = int.Parse(duration);

                while (!Form1.atten_script_ended)
                {
                    while (!Form1.iperf_ready_c)
                    {
                        if (Form1.atten_script_ended) return;
                        Thread.Sleep(200);
                    }

                    tn.VirtualScreen.CleanScreen();
                    seen.Clear();
                    tn.SendResponse(iperf_string, true);
                    show(textClient, CRLF + "IPERF START:" + Form1.atten_string + CRLF + iperf_string);

                    // Runs for the duration and a second more, showing the output as it comes.
                    DateTime end = DateTime.Now.AddSeconds(seconds + 1);
                    while (DateTime.Now < end && !Form1.atten_script_ended)
                    {
                        tn.WaitForChangedScreen();
                        clientLines(tn, seen);
                    }
                    tn.SendResponse(CTRLC, false);
                    tn.WaitForString(prompt, false, 5);
                    clientLines(tn, seen);
                    show(textClient, CRLF + "IPERF STOP");

                    while (Form1.iperf_ready_c && !Form1.atten_script_ended) Thread.Sleep(200);
                }
            }
            catch (Exception error)
            {
                show(textClient, CRLF + "EXCEPTION: " + error.Message);
                Form1.atten_script_ended = true;
            }
            finally
            {
                if (tn != null)
                {
                    tn.SendResponse(CTRLC, false);
                    tn.Close();
                }
                show(textClient, CRLF + "CLIENT THREAD EXIT");
                Form1.plugin_client_thread[k] = false;
            }
        }

        private void clientLines(Terminal tn, HashSet<string> seen)
        {
            string text = "";
            foreach (string line in newLines(tn, seen)) text = text + CRLF + line;
            if (text != "") show(textClient, text);
        }

        #endregion

        #region Telnet and panes

        /// <summary>
        /// Connects and logs in: "login:", then the password prompt, then the shell prompt. A
        /// Windows host is entered through a login slot, as univServer does. A failed login is
        /// shown in the pane and ends the run.
        /// </summary>
        private bool telnet_Login(Terminal tn, string host, string login, string password, string type, string prompt, TextBox pane, string side)
        {
            bool loggedIn = false;
            int sessions;

            if (type == "Win")
            {
                bool waiting = true;
                while (waiting)
                {
                    Form1.mymutex.WaitOne();
                    if ((sessions = (int)Form1.winHostHash[host]) > Form1.maxTelnetPreloginSessions)
                    {
                        Form1.mymutex.ReleaseMutex();
                        Thread.Sleep(50);
                    }
                    else
                    {
                        Form1.winHostHash.Remove(host);
                        Form1.winHostHash.Add(host, sessions + 1);
                        Form1.mymutex.ReleaseMutex();
                        waiting = false;
                    }
                }
            }

            try
            {
                if (tn.Connect() && tn.WaitForString("login:") != null)
                {
                    show(pane, "Connected..." + CRLF + tn.VirtualScreen.Hardcopy().TrimEnd());
                    tn.VirtualScreen.CleanScreen();
                    tn.SendResponse(login, true);
                    if (tn.WaitForRegEx("[Pp]assword:") != null)
                    {
                        tn.SendResponse(password, true);
                        loggedIn = tn.WaitForString(prompt) != null;
                    }
                }
            }
            finally
            {
                // The slot is given back whether or not the login worked.
                if (type == "Win")
                    Form1.giveBackHostSlot(host);
            }

            show(pane, CRLF + tn.VirtualScreen.Hardcopy().TrimEnd());
            tn.VirtualScreen.CleanScreen();
            if (!loggedIn)
            {
                show(pane, CRLF + side + " TELNET LOGIN ERROR *******");
                Form1.atten_script_ended = true;
            }
            return loggedIn;
        }

        // The non-blank rows of the screen that were not returned before, each once. The screen
        // is not cleared while iperf writes, so no text is lost between reading and clearing.
        private List<string> newLines(Terminal tn, HashSet<string> seen)
        {
            List<string> lines = new List<string>();
            foreach (string row in tn.VirtualScreen.Hardcopy().Split('\n'))
            {
                string line = row.Trim();
                if (line != "" && seen.Add(line)) lines.Add(line);
            }
            return lines;
        }

        // Threads write to the panes through Invoke; a window closed meanwhile is skipped.
        private void show(TextBox pane, string text)
        {
            if (IsDisposed) return;
            try
            {
                this.Invoke(new MethodInvoker(delegate { pane.AppendText(text); }));
            }
            catch (ObjectDisposedException) { }
        }

        #endregion
    }
}

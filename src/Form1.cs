/*
 * Loads a throughput test case from configuration files into this form's fields, then prepares its
 * windows and summary text. readIprConfig reads iRunner.config in two passes. It picks up timers
 * and session limits, and it resolves named power-switch and log-server entries against
 * Host.config through populatePSHash and populateFtpServer. readTestCase resets per-run state,
 * reads the global &name=value tags into the parameter list and parses the test case. It then
 * turns protocol, rate and length into iperf command-line fragments, stamps a log folder name,
 * reopens the monitor window and builds one Session window per plugin session. It finishes by
 * appending a readable description of the run, including one pipe-separated line per logging
 * service, to the public static tput_append_string.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace iRunner
{
    public partial class Form1 : Form
    {
        #region DECLARATIONS
        /// <summary>
        /// Kept between readTestCase calls so a reloaded test case reopens the monitor at the
        /// previous window's screen position; null before the first load.
        /// </summary>
        private Monitor monitor;
        private DateTime testCaseStartTime;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem Open_SC;
        private System.Windows.Forms.TextBox ServerTextBox;
        private System.Windows.Forms.TextBox ClientTextBox;
        private System.Windows.Forms.TextBox WinWSTextBox;
        private System.Windows.Forms.TextBox PSTextBox;
        private System.Windows.Forms.TextBox JFWTextBox;
        private System.Windows.Forms.TextBox AFXTextBox;
        private System.Windows.Forms.TextBox WinAZMTextBox;
        private System.Windows.Forms.TextBox UECTextBox;
        private System.Windows.Forms.Label ServerLabel;
        private System.Windows.Forms.Label ClientLabel;
        private System.Windows.Forms.Label iServerLabel;
        private System.Windows.Forms.Label iClientLabel;
        private Thread srThread;
        private Thread csrThread;
        private Thread clThread;
        private Thread cclThread;
        private bool srThreadRunning = false;
        private bool ctrlThreadRunning = false;
        public bool auto_run_sem = false;
        /// <summary>
        /// Start-time stamp of the current test case with spaces, colons and slashes stripped, used
        /// in the log folder name; set by readTestCase.
        /// </summary>
        public static string testCaseNameTag;
        private bool iperf_ready_s = false;
        public static bool iperf_ready_c = false;
        public static bool atten_sleep_sem = false;
        public static bool atten_script_ended = false;
        public static bool calibrationScriptEnded = false;
        public static bool azm_profile_run_ended = false;
        public static bool azm_calibration_client_started = false;
        public static bool ue_Ready = false;
        public static bool uepl_Ready = false;
        public static bool preset_Complete = false;
        public static bool clientUp = false;
        private bool client_timer_watchdog = false;
        private int rarTimer = 0;


        public static string client_log_string;
        public static string server_log_string;
        public static string atten_string;

        private string ipr_logs_dir;
        private string ipr_dir;

        /// <summary>
        /// Relative path, so it resolves against the process working directory; both readIprConfig
        /// and readGlobalTags open it.
        /// </summary>
        private string iRunnerConfigFile = "iRunner.config";
        private string tcFolder;

        /// <summary>
        /// Run description that readTestCase appends to and never resets.
        /// </summary>
        public static string tput_append_string;
        public static TextWriter elog;
        public static TextWriter iperfClientLog;
        public static TextWriter iperfServerLog;
        public static TextWriter wlog;
        public static TextWriter clientCalibrationLog;
        public static TextWriter serverCalibrationLog;
        private TextReader infolog;


        // IperfRunner vars

        private string testCase;
        private string term_client_timeout;
        private string term_server_timeout;
        /// <summary>
        /// Holds the single control character U+0003, the character a terminal receives when Ctrl+C
        /// is pressed.
        /// </summary>
        private string CTRLC = "\u0003";
        /// <summary>
        /// Platform newline, used as the line separator inside tput_append_string.
        /// </summary>
        private string CRLF = Environment.NewLine;

        // Loop Count vars
        private int scriptCount;
        /// <summary>
        /// Read from script_end_timeout in iRunner.config and parsed as Int16, so a value above
        /// 32767 raises an exception inside readIprConfig.
        /// </summary>
        private int script_end_timeout;

        // manual log upload flag

        bool manualLogUpload = false;

        // Stacks
        private Stack winHostStack = new Stack();
        /// <summary>
        /// Receives exactly the same pushes as winHostStack in readTestCase, so the two hold the
        /// same Windows hosts in the same order.
        /// </summary>
        private Stack ueStack = new Stack();

        // Hashtables
        public static Hashtable winHostHash;
        public static Hashtable ueHash;

        /// <summary>
        /// Set from pre_login_telnet_sessions; if iRunner.config has no such line it keeps its
        /// previous value, 0 at start.
        /// </summary>
        public static int maxTelnetPreloginSessions;

        public static Mutex mymutex = new Mutex();

        //Iperf params 

        private string logFolder;
        private string testCaseName = "";
        private string data_server_host = "";
        private string data_server_host_name = "";
        private string data_server_host_login = "";
        private string data_server_host_password = "";
        private string data_server_host_type = "";
        private string data_client_host = "";
        private string data_client_host_name = "";
        private string data_client_host_login = "";
        private string data_client_host_password = "CLIENT_PASSWORD";
        private string data_client_host_type = "";
        private string data_epc_endpoint_ip = "";
        public static string data_ue_endpoint_ip = "";
        private string data_ue_endpoint_ip_regexp = "";
        private string data_direction = "";
        private string data_multistream = "";
        private string data_rate = "";
        private string data_packet_length = "";
        private string data_protocol = "";
        private string data_duration = "";
        public static bool data_iperf_log = false;
        private string data_server_string = "";
        private string data_client_string = "";
        private string data_server_string_append = "";
        private string data_client_string_append = "";
        /// <summary>
        /// Printed in the run summary after the rate as x, then this value, then a percent sign.
        /// </summary>
        public static string data_tput_adjustment = "100";
        private int adjusted_rate;

        //ATTEN params
        private string atten_telnet_host;
        private string atten_telnet_host_name;
        private string atten_telnet_port;
        private string atten_telnet_timeout;
        private string atten_ports_list;
        private bool atten_jfw = false;
        private string atten_start;
        private string atten_stop;
        private string atten_step;
        private string atten_max;


        //**AFX-ATT
        private string afx_att_telnet_host;
        private string afx_att_telnet_host_name;
        private string afx_att_telnet_port;
        private string afx_att_telnet_timeout;
        private string afx_att_ports_list;
        private bool afx_att_afx = false;
        private string afx_att_start;
        private string afx_att_stop;
        private string afx_att_step;
        private string afx_att_max;
        private string afx_att_num_ports;
        private string afx_att_close_unused;

        // fader-AZM

        private bool fader_azm = false;
        private string fader_win_host;
        private string fader_win_host_name;
        private string fader_win_host_login;
        private string fader_win_host_password;
        private string fader_win_telnet_timeout;
        private string fader_root_dir;
        private string fader_start;
        private string fader_stop;
        private string fader_step;
        private string fader_bw;
        private string fader_script;
        private string fader_profile;
        private string fader_calibration_script;
        private System.Windows.Forms.ToolStripMenuItem exeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;

        // PS
        private bool psPresentInIprConfig = false;
        private string ps_telnet_host;
        private string ps_telnet_host_name;
        private string ps_telnet_login;
        private string ps_telnet_password;
        private string ps_switch;
        private bool ps_on = false;
        private System.Windows.Forms.Timer timer1;
        //
        private bool ue_control = false;
        private string ue_control_host;
        private string ue_control_host_name;
        private string ue_control_host_login;
        private string ue_control_host_password;
        private string ue_control_port;
        //

        private bool logServerPresent = false;
        private string log_server_ftp_host;
        private string log_server_ftp_name;
        private string log_server_ftp_login;
        private string log_server_ftp_password;
        private string log_server_ftp_dest_folder;

        //
        private string log_service_enable;
        private string[] log_service_host;
        private string[] log_service_name;
        private string[] log_service_host_login;
        private string[] log_service_host_password;
        private string[] log_service_type;
        private string[] log_service_terminal_timeout;
        private string[] log_service_dir;
        private string[] log_service_script;
        private string[] log_service_arguments;
        private bool[] log_service_thread; // true if thread needed - ex. start/stop Wireshark
        private int loggingCounter = 0;

        //
        private bool plug_session_on = false;
        /// <summary>
        /// Number of plugin sessions; readTestCase resets it to 0, sizes every plugin array from
        /// it, and changes the window layout once it passes 16.
        /// </summary>
        public static int plugSessionCounter = 0;
        private bool[] plug_session_client_ready;
        private string plug_session_script_name;
        private string plug_session_term_client_timeout;
        private string plug_session_term_server_timeout;
        private string plug_session_data_server_host;
        private string plug_session_data_server_host_name;
        private string plug_session_data_server_host_login;
        private string plug_session_data_server_host_password;
        private string plug_session_data_server_host_type;
        private string plug_session_data_client_host;
        private string plug_session_data_client_host_name;
        private string plug_session_data_client_host_login;
        private string plug_session_data_client_host_password;
        private string plug_session_data_client_host_type;
        private string plug_session_data_epc_endpoint_ip;
        private string plug_session_data_ue_endpoint_ip;
        private string plug_session_data_ue_endpoint_ip_regexp;
        private string plug_session_data_direction;
        private string plug_session_data_multistream;
        private string plug_session_data_rate;
        private string plug_session_data_packet_length;
        private string plug_session_data_protocol;
        private string plug_session_data_duration;
        private string plug_session_data_iperf_log;
        private string plug_session_data_server_string;
        private string plug_session_data_client_string;
        private string plug_session_data_server_string_append;
        private string plug_session_data_client_string_append;
        /// <summary>
        /// One window per plugin session, indexed by session number k like the other plugin arrays.
        /// </summary>
        private Session[] session_list;
        private string[] session_name_list;

        private bool[] plugin_multi_stream;
        public static bool[] plugin_server_thread;
        public static bool[] plugin_client_thread;
        public static bool[] plugin_server_telnet_ready;
        public static bool[] plugin_client_telnet_ready;
        public static string[] plug_session_ue_host_ip_list;
        private string[] plug_session_ue_host_name_list;
        private string[] plug_session_ue_host_login_list;
        private string[] plug_session_ue_host_passw_list;
        private string[] plug_session_ue_direction_list;
        private string[] plug_session_ue_host_type_list;
        public static string[] plug_session_ue_ip_list;

        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;

        #endregion

        private System.Windows.Forms.ToolStripMenuItem iperfRunnerUnivv06ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem Tools;
        private System.Windows.Forms.ToolStripMenuItem logUploadStripMenuItem;
        public static string testCaseTitle;

        // other. logging via ftp
        private string ftpfile;
        private string ftpdir;
        private bool rarOn = false;
        private int tickDelay = 0;
        private System.Windows.Forms.ToolStripMenuItem cleanToolStripMenuItem;
        private bool no_rf_control = false;

        private System.Windows.Forms.Label[] pNameGroup;
        private System.Windows.Forms.TextBox[] pValueGroup;
        /// <summary>
        /// One slot per ps_host_name line in iRunner.config; slots at the end stay null when lines
        /// lack a switch value or Host.config has no matching ps_node.
        /// </summary>
        public static Hashtable[] h_psNode;
        public static Hashtable[] h_uePsNode;
        private bool[] psThreadRunning;
        public static Hashtable h_ftpNode;

        private System.Windows.Forms.Button csFlip;
        private System.Windows.Forms.CheckBox loggingOff;
        private System.Windows.Forms.Label labAtput;
        private System.Windows.Forms.TextBox atputBox;
        private System.Windows.Forms.CheckBox cBoxAtput;
        private System.Windows.Forms.CheckBox ueReboot;
        private System.Windows.Forms.Label labStart;
        private System.Windows.Forms.CheckBox pauseBox;
        private System.Windows.Forms.Label labStop;
        private System.Windows.Forms.Label labStep;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label labDur;
        private System.Windows.Forms.TextBox stepBox;
        private System.Windows.Forms.CheckBox cBoxDur;
        private System.Windows.Forms.TextBox timeBox;
        private System.Windows.Forms.CheckBox UploadTestLogsCheckBox;
        private System.Windows.Forms.CheckBox cBoxStep;
        private System.Windows.Forms.TextBox startBox;
        private System.Windows.Forms.TextBox stopBox;
        private System.Windows.Forms.Button leftArr;
        private System.Windows.Forms.ListView scriptList;
        private System.Windows.Forms.ColumnHeader Script;
        private System.Windows.Forms.ColumnHeader Status;
        private System.Windows.Forms.TreeView scriptTree;
        public System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button rightArr;
        private System.Windows.Forms.Button undoButton;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListView pList;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ProgressBar testProgress;
        private System.Windows.Forms.NumericUpDown loopCount;
        private System.Windows.Forms.TextBox textBox5;
        private System.Windows.Forms.ToolTip tipEPL;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.ToolStripMenuItem paletteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem classicToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem blueToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem greenToolStripMenuItem;

        /////////////////////////
        // LOCAL CONFIG PARSE METHODS
        ////////////////////////

        public void readTestCase(string local_config_file)
        {
            // Passed again to readParseTestCasePlugins for each plugin session.
            testCase = local_config_file;

            // Reset before parsing; only the calls between here and the plugin block can make it
            // nonzero, and that block is skipped while it is 0.
            plugSessionCounter = 0;
            // Both stacks start empty for each test case and are refilled only from plugin hosts
            // of type Win.
            winHostStack.Clear();
            ueStack.Clear();

            cleanSweep();

            // Runs before the test case is parsed and fills pList with the global &name=value
            // tags.
            readGlobalTags();

            readParseTestCase();

            // The match is case-sensitive, so any other value, including UDP in capitals, is
            // treated as TCP. The fields become iperf fragments: udp with rate 10M and length 1400
            // gives ' -u', ' -b10M' and ' -l1400'. For TCP the rate is dropped and the length
            // becomes the MSS flag ' -M1400'. The raw protocol name is gone afterwards, so the
            // summary below shows the flag.
            if (data_protocol == "udp")
            {
                data_protocol = " -u";
                data_rate = " -b" + data_rate;
                data_packet_length = " -l" + data_packet_length;
            }
            else
            {
                data_rate = "";
                data_protocol = "";
                data_packet_length = " -M" + data_packet_length;
            }

            testCaseStartTime = DateTime.Now;
            // ToString follows the current culture's date and time format, so the tag's layout
            // differs between machines; the replace removes spaces, colons and forward slashes but
            // keeps dots, dashes or letters such as AM and PM.
            testCaseNameTag = testCaseStartTime.ToString();
            testCaseNameTag = Regex.Replace(testCaseNameTag, @"[ :\/\/]", "");

            // logFolder is the bare name; tcFolder glues ipr_logs_dir directly in front, so that
            // setting needs its own trailing backslash, and it adds one at the end.
            logFolder = testCaseName + "-" + testCaseTitle + "-" + testCaseNameTag;
            tcFolder = ipr_logs_dir + testCaseName + "-" + testCaseTitle + "-" + testCaseNameTag + "\\";

            // Re-enables and relabels the power button whenever readIprConfig found at least one
            // ps_host_name line.
            if (psPresentInIprConfig)
            {
                button2.BackColor = System.Drawing.SystemColors.Desktop;
                button2.Text = "Power";
                button2.Enabled = true;
            }

            closeMonitor();
            closePluginConsoles();
            CleanLabels();

            // monitor page
            int monitorLeft;
            int monitorTop;
            // Reuses the old monitor's position; on the first load the monitor opens 50 pixels to
            // the right of this form, level with its top.
            if (monitor != null)
            {
                monitorLeft = monitor.Left;
                monitorTop = monitor.Top;
                monitor.Dispose();
            }
            else
            {
                monitorLeft = this.Right + 50;
                monitorTop = this.Top;
            }

            // A new monitor window is made for each test case with all four panes emptied, and it
            // is positioned only after Show.
            monitor = new Monitor();
            // make sure textBox in monitor is clear
            monitor.Text = "Main";
            monitor.mon1.Text = "";
            monitor.mon2.Text = "";
            monitor.mon3.Text = "";
            monitor.mon4.Text = "";
            monitor.Show();
            monitor.SetDesktopLocation(monitorLeft, monitorTop);

            // Per-session arrays are reallocated on every load so their sizes match the current
            // plugSessionCounter; the static arrays are replaced, not cleared.
            if (plug_session_on && plugSessionCounter > 0)
            {
                // create plugin_session_list
                plug_session_client_ready = new bool[plugSessionCounter];
                session_list = new Session[plugSessionCounter];
                session_name_list = new string[plugSessionCounter];
                plugin_multi_stream = new bool[plugSessionCounter];
                // Static per-session flags for thread and telnet state, all set to false for each
                // session at the top of the loop.
                plugin_client_thread = new bool[plugSessionCounter];
                plugin_server_thread = new bool[plugSessionCounter];
                plugin_client_telnet_ready = new bool[plugSessionCounter];
                plugin_server_telnet_ready = new bool[plugSessionCounter];

                plug_session_ue_host_ip_list = new string[plugSessionCounter];
                plug_session_ue_host_login_list = new string[plugSessionCounter];
                plug_session_ue_host_passw_list = new string[plugSessionCounter];
                plug_session_ue_host_type_list = new string[plugSessionCounter];
                plug_session_ue_direction_list = new string[plugSessionCounter];
                plug_session_ue_ip_list = new string[plugSessionCounter];

                int k = 0;
                // left and top are the layout origin; increment is the column index, restarted
                // when the second group of windows begins.
                int left = 10;
                int top = 10;
                int increment = 0;
                while (k < plugSessionCounter)
                {
                    plugin_client_thread[k] = false;
                    plugin_server_thread[k] = false;
                    plugin_client_telnet_ready[k] = false;
                    plugin_server_telnet_ready[k] = false;

                    // Fills the plug_session_* fields for session k; everything below in the loop
                    // reads those fields, so this call must come first in each pass.
                    readParseTestCasePlugins(testCase, k);
                    plug_session_ue_direction_list[k] = plug_session_data_direction;
                    plug_session_ue_ip_list[k] = "";

                    // The UE side is the server host for downlink (dl) and the client host for any
                    // other direction, matching the UE_ID choice for the main session further
                    // down.
                    if (plug_session_data_direction == "dl")
                    {
                        plug_session_ue_host_ip_list[k] = plug_session_data_server_host;
                        plug_session_ue_host_login_list[k] = plug_session_data_server_host_login;
                        plug_session_ue_host_passw_list[k] = plug_session_data_server_host_password;
                        plug_session_ue_host_type_list[k] = plug_session_data_server_host_type;
                    }
                    else
                    {
                        plug_session_ue_host_ip_list[k] = plug_session_data_client_host;
                        plug_session_ue_host_login_list[k] = plug_session_data_client_host_login;
                        plug_session_ue_host_passw_list[k] = plug_session_data_client_host_password;
                        plug_session_ue_host_type_list[k] = plug_session_data_client_host_type;
                    }

                    // Appends the 1-based session number to whatever name the per-session read
                    // left in the field, so session index 2 adds 3.
                    plug_session_script_name = plug_session_script_name + Convert.ToString(k + 1);

                    // A checked duration box overrides the file's duration only when it holds
                    // digits alone; text such as 30s, or an empty box, leaves the file value in
                    // place.
                    if (cBoxDur.Checked)
                    {
                        Match duration = Regex.Match(timeBox.Text, @"^(\d+)$");

                        if (duration.Success == true)
                        {
                            plug_session_data_duration = timeBox.Text;
                        }
                    }

                    // Handed to Session as one untyped array of 27 values, with the session index
                    // first and tcFolder last. Position is the only thing tying each value to its
                    // meaning, so inserting or moving an entry shifts every later one. Rate,
                    // protocol and length here are the plugin's own strings, without the flag
                    // conversion applied to the main session.
                    object[] sessionMessage = {	k,
												plug_session_script_name,
												plug_session_term_client_timeout,
												plug_session_term_server_timeout,
												plug_session_data_server_host,
                                                plug_session_data_server_host_login,
                                                plug_session_data_server_host_password,
                                                plug_session_data_server_host_type,
												plug_session_data_client_host,
                                                plug_session_data_client_host_login,
                                                plug_session_data_client_host_password,
                                                plug_session_data_client_host_type,
                                                plug_session_data_epc_endpoint_ip,
                                                plug_session_data_ue_endpoint_ip,
                                                plug_session_data_ue_endpoint_ip_regexp,
                                                plug_session_data_direction,
                                                plug_session_data_multistream,
                                                plug_session_data_rate,
                                                plug_session_data_packet_length,
                                                plug_session_data_protocol,
                                                plug_session_data_duration,
                                                plug_session_data_iperf_log,
                                                plug_session_data_server_string,
                                                plug_session_data_client_string,
                                                plug_session_data_server_string_append,
                                                plug_session_data_client_string_append,
                                                tcFolder
											};

                    // Only Win-type hosts are collected; the duplicate check looks at winHostStack
                    // alone, which is enough because ueStack gets the same push here.
                    if (plug_session_data_server_host_type == "Win")
                    {
                        if(!winHostStack.Contains(plug_session_data_server_host))
                        {
                            winHostStack.Push(plug_session_data_server_host);
                            ueStack.Push(plug_session_data_server_host);
                        }
                    }
                    if (plug_session_data_client_host_type == "Win")
                    {
                        if (!winHostStack.Contains(plug_session_data_client_host))
                        {
                            winHostStack.Push(plug_session_data_client_host);
                            ueStack.Push(plug_session_data_client_host);
                        }
                    }

                    session_name_list[k] = plug_session_script_name;
                    // Only the exact lowercase string yes turns multi-stream on.
                    if (plug_session_data_multistream == "yes")
                    {
                        plugin_multi_stream[k] = true;
                    }
                    else
                    {
                        plugin_multi_stream[k] = false;
                    }

                    session_list[k] = new Session(sessionMessage);
                    // Window title is PlugIn-, the session number, then the session's script name.
                    session_list[k].Text = "PlugIn-" + Convert.ToString(k + 1) + "  " + session_name_list[k];

                    // Windows are spread across 1200 pixels divided by the session count; with 4
                    // sessions the x offsets are 10, 310, 610 and 910. The second term is always
                    // top, since 0 divided by the count is 0.
                    session_list[k].SetDesktopLocation(left + increment * 1200 / plugSessionCounter, top + 0 / plugSessionCounter);

                    // When the main form is 530 pixels wide or narrower, session windows open
                    // minimized.
                    if (this.Width <= 530)
                    {
                        session_list[k].WindowState = FormWindowState.Minimized;
                    }

                    session_list[k].Show();
                    // Returns focus to this form after each session window is shown.
                    this.Focus();

                    k++;
                    increment++;
                    // From the 17th session on, windows restart at x=800, y=50 with the same
                    // spacing. With 20 sessions the step is 60 pixels, so the 17th lands at 800
                    // and the 20th at 980.
                    if (k == 16)
                    {
                        increment = 0;
                        left = 800;
                        top = 50;
                    }
                }
            }

            overriteTestCaseConfig();

            // The protocol, rate and length shown are the flag fragments built above, such as '
            // -u' and ' -b10M', not the original file values.
            tput_append_string = tput_append_string + CRLF + "************** Script " + testCaseName;
            tput_append_string = tput_append_string + CRLF + "IPERF Direction: " + data_direction +
             ", Protocol: " + data_protocol + ", Rate: " + data_rate + "x" + data_tput_adjustment + "%, Length: " + data_packet_length + ", Duration: " + data_duration;
            tput_append_string = tput_append_string + CRLF + "IPERF Append Server:  " + data_server_string_append + ", Client: " + data_client_string_append;

            // Any direction other than dl is reported as uplink, with the client host as the UE.
            if (data_direction == "dl")
            {
                tput_append_string = tput_append_string + CRLF + "UE_ID:  " + data_server_host;
            }
            else
            {
                tput_append_string = tput_append_string + CRLF + "UE_ID:  " + data_client_host;
            }

            string dirLog;

            if (data_direction == "dl") dirLog = "DL"; else dirLog = "UL";

            // With plugin sessions the main session is tagged -0, as in DL-0, setting it apart
            // from plugins numbered from 1.
            if (plug_session_on && plugSessionCounter > 0) tput_append_string = tput_append_string + " | " + dirLog + "-0";
            else tput_append_string = tput_append_string + " | " + dirLog;

            if (data_iperf_log) tput_append_string = tput_append_string + CRLF + "IPERF Log Enabled";
            // JFW settings take precedence over the AZM fader; with neither, the attenuation
            // start, stop and step are still printed under Control.
            if (atten_jfw)
            {
                tput_append_string = tput_append_string + CRLF + "JFW Atten Used  Start: " + atten_start + ", Stop: " + atten_stop + ", Step: " + atten_step + ", Ports: " + atten_ports_list + ", Max_att: " + atten_max;
            }
            else if (fader_azm)
            {
                tput_append_string = tput_append_string + CRLF + "AZM Fader Used  Start: " + fader_start + ", Stop: " + fader_stop + ", Step: " + fader_step + ","
                    + CRLF + "Exec: " + fader_root_dir
                    + CRLF + "Profile: " + fader_profile
                    + CRLF + "Calibration: " + fader_calibration_script
                    + CRLF + "Script: " + fader_script;
            }
            else
            {
                tput_append_string = tput_append_string + CRLF + "Control  Start: " + atten_start + ", Stop: " + atten_stop + ", Step: " + atten_step;
            }

            // When positive, every logging array is rebuilt at this size before
            // readParseTestCaseLoggingInfo fills it.
            if (loggingCounter > 0)
            {
                // reset log param arrays

                log_service_host = null;
                log_service_host_login = null;
                log_service_host_password = null;
                log_service_type = null;
                log_service_terminal_timeout = null;
                log_service_dir = null;
                log_service_script = null;
                log_service_arguments = null;
                log_service_thread = null;

                log_service_host = new string[loggingCounter];
                log_service_host_login = new string[loggingCounter];
                log_service_host_password = new string[loggingCounter];
                log_service_type = new string[loggingCounter];
                log_service_terminal_timeout = new string[loggingCounter];
                log_service_dir = new string[loggingCounter];
                log_service_script = new string[loggingCounter];
                log_service_arguments = new string[loggingCounter];
                log_service_thread = new bool[loggingCounter];

                readParseTestCaseLoggingInfo();

                string  logType = "";
                // logType is declared outside the loop and never reset, so an unlisted service
                // type reuses the previous entry's prefix, or an empty one for the first entry.
                for (int n = 0; n < loggingCounter; n++)
                {
                    switch (log_service_type[n])
                    {
                        case "Win_TSHARK":
                            logType = "WS_LOG_PATH|";
                            break;
                        case "Win_QXDM":
                            logType = "UE_QXDM_LOG_PATH|";
                            break;
                        case "Win_TTI":
                            logType = "TTI_LOG_PATH|";
                            break;
                        // Run() starts the eNB logging thread for type "Win_SCFC".
                        case "Win_ENB":
                        case "Win_SCFC":
                            logType = "ENB_LOG_PATH|";
                            break;
                    }

                    // Each service adds one pipe-separated line: the prefix, the service directory
                    // joined with this run's logFolder, then host, login and password. A
                    // Win_TSHARK service with directory D:\logs gives WS_LOG_PATH|D:\logs\
                    // followed by logFolder, then |host|login|password.
                    tput_append_string = tput_append_string + CRLF
                        + logType + log_service_dir[n]
                        + "\\" + logFolder + "|" + log_service_host[n] + "|" + log_service_host_login[n] + "|" + log_service_host_password[n];

                }
            }

            // Runs last, once the plugin loop has filled the Win host stacks.
            populateWinHostsList();
        }

        public void readIprConfig()
        {
            // Declared outside try so the catch can close whichever reader is open.
            StreamReader SR = null;
            try
            {
                string line;
                Match m;
                SR = new StreamReader(iRunnerConfigFile);
                // Counts every line containing ps_host_name= anywhere, since the pattern is
                // unanchored; this count sizes h_psNode for the second pass.
                int psNodeCounter = 0;
                while ((line = SR.ReadLine()) != null)
                {
                    m = Regex.Match(line, @"ps_host_name=");
                    if (m.Success)
                        psNodeCounter++;

                    // \S+ accepts any non-space text, so a non-numeric value throws
                    // FormatException and one over 32767 throws OverflowException; either jumps to
                    // the catch, and later lines are not read.
                    m = Regex.Match(line, @"pre_login_telnet_sessions=(\S+)");
                    if (m.Success)
                        maxTelnetPreloginSessions = Convert.ToInt16(m.Groups[1].Value);

                    m = Regex.Match(line, @"script_end_timeout=(\d+)");
                    if (m.Success)
                        script_end_timeout = Convert.ToInt16(m.Groups[1].Value);

                    // Each matching line calls populateFtpServer, which clears logServerPresent
                    // first, so only the last log_server_name line decides whether a log server is
                    // set.
                    m = Regex.Match(line, @"log_server_name=(\S+)");
                    if (m.Success)
                        populateFtpServer(m.Groups[1].Value);

                    // Seconds are converted to milliseconds, so ueOffTimer=30 gives 30000; the
                    // Int16 is widened to int before multiplying, so even 32767 fits.
                    m = Regex.Match(line, @"ueOffTimer=(\S+)");
                    if (m.Success)
                        ueRebootOffTimer = Convert.ToInt16(m.Groups[1].Value) * 1000;

                    m = Regex.Match(line, @"ueConnectWaitTimer=(\S+)");
                    if (m.Success)
                        ueRebootWaitTimer = Convert.ToInt16(m.Groups[1].Value) * 1000;
                }
                SR.Close();

                // The power button stays disabled unless populatePSHash finds a matching node,
                // while psPresentInIprConfig is true whenever any ps_host_name line exists,
                // matched or not.
                psPresentInIprConfig = false;
                button2.Enabled = false;
                if (psNodeCounter > 0)
                {
                    psPresentInIprConfig = true;
                    // A new array on each call, so entries from an earlier read are discarded.
                    h_psNode = new Hashtable[psNodeCounter];
                    SR = new StreamReader(iRunnerConfigFile);
                    psNodeCounter = 0;
                    while ((line = SR.ReadLine()) != null)
                    {
                        // This pass needs a comma and a switch value after the name, unlike the
                        // count. \S+ is greedy, so ps_host_name=a,b,c gives name a,b and switch c.
                        m = Regex.Match(line, @"ps_host_name=(\S+),(.+)$");
                        if(m.Success)
                        {
                            // The index advances only on a match, so nodes fill h_psNode from slot
                            // 0 in file order, and unfilled slots remain at the end.
                            populatePSHash(m.Groups[1].Value, m.Groups[2].Value, psNodeCounter);
                            psNodeCounter++;
                        }
                    }
                    SR.Close();
                }

            }
            catch (System.Exception e)
            {
                // On any failure the open reader is closed and the message shown; settings read
                // before the failing line stay applied.
                if (SR != null) SR.Close();
                MessageBox.Show("Error: readIPRConfig()" + e.Message);
            }
        }

        public void populatePSHash(string psName, string switchSet, int index)
        {
            try
            {
                Match m;
                string line;
                // Host.config is a separate relative-path file of node definitions, reread for
                // every power switch.
                StreamReader SR = new StreamReader("Host.config");

                while ((line = SR.ReadLine()) != null)
                {
                    // Expects exactly four comma-separated fields. Because \S+ also matches
                    // commas, extra fields fold into the first group, so ps_node=a,b,c,d,e yields
                    // the name a,b, which then fails the name comparison.
                    m = Regex.Match(line, @"ps_node=(\S+),(\S+),(\S+),(\S+)");
                    if (m.Success && m.Groups[1].Value == psName)
                    {
                        // A fresh table for each matching line, so if Host.config lists the same
                        // name twice the last entry wins rather than Add throwing on duplicate
                        // keys.
                        h_psNode[index] = new Hashtable();

                        // Keys include the trailing colon, so readers must look up exactly these
                        // strings, such as IP:.
                        h_psNode[index].Add("Name:", m.Groups[1].Value);
                        h_psNode[index].Add("IP:", m.Groups[2].Value);
                        h_psNode[index].Add("Login:", m.Groups[3].Value);
                        h_psNode[index].Add("Passw:", m.Groups[4].Value);
                        // The switch setting comes from the iRunner.config line, not from
                        // Host.config.
                        h_psNode[index].Add("Switch:", switchSet);
                        button2.Enabled = true; // true if atleast one ps is present
                    }
                }
                SR.Close();
            }
            catch (System.Exception e)
            {
                // A missing Host.config or a read error leaves this slot null and shows the
                // message.
                MessageBox.Show("Error: populatePSHash()" + e.Message);
            }
        }

        public void populateFtpServer(string ftpServerName)
        {
            try
            {
                Match m;
                string line;
                StreamReader SR = new StreamReader("Host.config");
                // Cleared before searching, so a name with no lcs_node entry leaves
                // logServerPresent false even if an earlier call set it.
                logServerPresent = false;
                while ((line = SR.ReadLine()) != null)
                {
                    // The final (.+)$ group accepts spaces, so the destination folder may contain
                    // them.
                    m = Regex.Match(line, @"lcs_node=(\S+),(\S+),(\S+),(\S+),(.+)$");
                    if (m.Success && m.Groups[1].Value == ftpServerName)
                    {
                        log_server_ftp_host = m.Groups[2].Value;
                        log_server_ftp_login = m.Groups[3].Value;
                        log_server_ftp_password = m.Groups[4].Value;
                        log_server_ftp_dest_folder = m.Groups[5].Value;
                        logServerPresent = true;
                        // Unlike populatePSHash, the first matching node wins and the rest of the
                        // file is skipped.
                        break;
                    }
                }
                SR.Close();
            }
            catch (System.Exception e)
            {
                MessageBox.Show("Error: populateFtpServer()" + e.Message);
            }
        }

        public void readGlobalTags()
        {
            // Cleared first, so the list shows only the tags from this read.
            pList.Items.Clear();

            try
            {
                string line;
                Match m;
                StreamReader SR = new StreamReader(iRunnerConfigFile);
                while ((line = SR.ReadLine()) != null)
                {
                    // Unanchored, so the tag can sit anywhere in a line, and only the first one
                    // per line is taken. The value ends at whitespace, and greedy \S+ makes &a=b=c
                    // give name a=b and value c.
                    m = Regex.Match(line, @"&(\S+)=(\S+)");
                    if (m.Success)
                    {
                        // variables
                        pList.Items.Add(m.Groups[1].Value);
                        // The value goes into the second column of the item just added.
                        pList.Items[pList.Items.Count - 1].SubItems.Add(m.Groups[2].Value);
                    }
                }
                SR.Close();
            }
            catch (System.Exception e)
            {
                MessageBox.Show("Error: read_tc_config()" + e.Message);
            }
        }
    }
}

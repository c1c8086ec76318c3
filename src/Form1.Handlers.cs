/*
 * Handles the main form's events and runs the iperf server side of a test. The constructor gives
 * every shared field a default, then loads the config and the script tree. button1_Click runs the
 * scripts in scriptList in turn, driven by its Run, Stop and Wait captions. scriptCount, loopCount
 * and each item's status column decide whether the chain moves to the next script, repeats the
 * list or ends. The arrow handlers add and remove scripts, and each press leaves one closure on
 * undoStack for undo_Click. startLinServer works with other threads through the flags
 * iperf_ready_c, iperf_ready_s and atten_script_ended.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Drawing.Drawing2D;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace iRunner
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Each entry reverses exactly one press of the add or remove arrow on scriptList. The
        /// returned object is always null and is ignored by undo_Click, which pops and runs the
        /// newest entry.
        /// </summary>
        private Stack<Func<object>> undoStack = new Stack<Func<object>>();
        int ueRebootWaitTimer = 30000;
        int ueRebootOffTimer = 10000;
        int textBox4TextLenght = 0;
        /// <summary>
        /// textBox5TextLenght is how many characters of textBox5 have already been passed to
        /// writeTcTrace. textBox5_TextChanged reads and updates it.
        /// </summary>
        int textBox5TextLenght = 0;
        /// <summary>
        /// Holds the name of the chosen colour scheme for selectColors. It starts as "Classic",
        /// which matches the menu item checked in the constructor.
        /// </summary>
        private string palette = "Classic";

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Builds the controls, then assigns every flag, path and test parameter a default. Only
        /// after that do readIprConfig, readGlobalTags and setPSandLogServer run at the end, so
        /// they start from known values.
        /// </summary>
        public Form1()
        {
            // InitializeComponent creates the controls, so it must come before any statement below
            // that touches a control.
            InitializeComponent();
            classicToolStripMenuItem.Checked = true;
            selectColors();
            // Copies the window title into a menu item.
            iperfRunnerUnivv06ToolStripMenuItem.Text = this.Text; // move to menu

            // threads be started
            srThreadRunning = false;
            // Both worker-thread flags start false because no thread has been started yet.
            ctrlThreadRunning = false;
            
            // Global flags
            iperf_ready_s = false;      // server
            iperf_ready_c = false;      // client
            atten_sleep_sem = true;     // attenuator will be started
            atten_script_ended = true;  // shuts down attenuator thread and server thread
            clientUp = true;            // connect atten (or fader) to client by default
            ue_Ready = false;
            uepl_Ready = false;
            preset_Complete = false;
            auto_run_sem = false;

            // The log strings start empty rather than null, so they can be concatenated straight
            // away.
            client_log_string = "";
            server_log_string = "";
            atten_string = "";

            // The paths are relative to the working directory and use Windows separators. ipr_dir
            // is scanned at the end of this constructor, and logs are listed from ipr_logs_dir by
            // LogClick.
            ipr_dir = "..\\IPR_CONFIG\\";
            ipr_logs_dir = "..\\IPR_LOGS\\";
            iRunnerConfigFile = "iRunner.config";
            testCase = "";
            testCaseNameTag = "";
            // Only timer1_Tick sets client_timer_watchdog to true in this code.
            client_timer_watchdog = false;
            
            term_client_timeout = "10";
            term_server_timeout = "10";

            tput_append_string = "";

            // CTRLC is the ASCII end-of-text character, which a terminal takes as Ctrl-C.
            // startLinServer sends it to interrupt iperf. CRLF ends the lines sent to the terminal
            // and the lines shown in the text boxes.
            CTRLC = "\u0003";
            CRLF = "\r\n";
            no_rf_control = false;

            scriptCount = 0;
            manualLogUpload = false;

            winHostStack = new Stack();
            ueStack = new Stack();
            winHostHash = new Hashtable();
            ueHash = new Hashtable();
            maxTelnetPreloginSessions = 3;

            // WorkerReportsProgress must be true before ReportProgress is called, or
            // BackgroundWorker throws InvalidOperationException. Each report ends up in
            // broker_ProgressChanged, which moves testProgress, so ReportProgress(0) empties the
            // bar.
            broker.WorkerReportsProgress = true;
            broker.ProgressChanged += new ProgressChangedEventHandler(broker_ProgressChanged);
            broker.ReportProgress(0);
            mymutex = new Mutex();

            logFolder = "";
            rarTimer = 0;
            // test scrip vars
            testCaseName = "dummy";

            data_server_host = "dummy";
            data_server_host_login = "dummy";
            data_server_host_password = "dummy";
            data_server_host_type = "Win";

            data_client_host = "dummy";
            data_client_host_login = "dummy";
            data_client_host_password = "dummy";
            data_client_host_type = "Lin";

            data_epc_endpoint_ip = "dummy";
            data_ue_endpoint_ip = "";
            data_ue_endpoint_ip_regexp = "";
           
            // These defaults feed the iperf command that startLinServer builds from
            // data_server_string, data_protocol, data_packet_length and data_server_string_append.
            data_direction = "dl";
            data_multistream = "no";
            data_rate = "10M";
            data_packet_length = "1200";
            data_protocol = "udp";
            data_duration = "10";
            data_iperf_log = true;

            data_server_string = "";
            data_client_string = "";

            data_server_string_append = "";
            data_client_string_append = "";

            // With "0" startLinServer computes no adjusted_rate, because it adjusts only when the
            // value is above zero.
            data_tput_adjustment = "0";

            atten_telnet_host = "dumy";
            atten_telnet_port = "3000";
            atten_telnet_timeout = "10";

            atten_ports_list = "A1,A2";
            atten_jfw = false;
            atten_start = "0";
            atten_stop = "1";
            atten_step = "1";
            atten_max = "127";

            /* FAHRENHEIT */

            afx_att_telnet_host = "dummy";
            afx_att_telnet_port = "3000";
            afx_att_telnet_timeout = "10";
            afx_att_ports_list = "A1,A2";
            afx_att_start = "0";
            afx_att_stop = "1";
            afx_att_step = "1";
            afx_att_max = "127";
            afx_att_num_ports = "2";
            afx_att_close_unused = "yes";

            /* END OF FAHRENHEIT */

            fader_win_host_login = "dummy";
            fader_win_host_password = "dummy";
            fader_win_host_password = "dummy";
            fader_win_telnet_timeout = "10";
           
            fader_root_dir = "";
            fader_start = "30";
            fader_stop = "-10";
            fader_step = "1";
            fader_bw = "10";
            fader_script = "";
            fader_profile = "";
            fader_calibration_script = "";


            psPresentInIprConfig = false;
            ps_telnet_host = "dummy";
            ps_telnet_login = "dummy";
            ps_telnet_password = "dummy";
            ps_switch = "";
            ps_on = false;
            
            ue_control = false;
            ue_control_host = "dummy";
            ue_control_host_login = "dummy";
            ue_control_host_password = "dummy";
            ue_control_port = "com5";

            logServerPresent = false;
            log_server_ftp_host = "";
            log_server_ftp_login = "";
            log_server_ftp_password = "";
            log_server_ftp_dest_folder = "";
            
            loggingCounter = 0;

            plug_session_on = false;
            plugSessionCounter = 0;
            plug_session_script_name = "dummy";
            plug_session_term_client_timeout = "10";
            plug_session_term_server_timeout = "10";

            plug_session_data_server_host = "dummy";
            plug_session_data_server_host_login = "dummy";
            plug_session_data_server_host_password = "dummy";
            plug_session_data_server_host_type = "Win";

            plug_session_data_client_host = "dummy";
            plug_session_data_client_host_login = "dummy";
            plug_session_data_client_host_password = "dummy";
            plug_session_data_client_host_type = "Win";

            plug_session_data_epc_endpoint_ip = "dummy";
            plug_session_data_ue_endpoint_ip = "dummy";
            plug_session_data_ue_endpoint_ip_regexp = "";
            plug_session_data_direction = "dl";
            plug_session_data_multistream = "no";
            plug_session_data_rate = "10M";
            plug_session_data_packet_length = "1300";
            plug_session_data_protocol = "udp";
            plug_session_data_duration = "10";
            plug_session_data_iperf_log = "yes";

            plug_session_data_server_string = "";
            plug_session_data_client_string = "";
            plug_session_data_server_string_append = "";
            plug_session_data_client_string_append = "";

            // session_list stays null until it is filled elsewhere, and resizeGui checks for null
            // before it walks the list.
            session_list = null;
        
            // set tooltips for those controls for wich monouse over text could be an hellp for operators

            tipEPL.SetToolTip(button2, "Toggle Power Switch");
            tipEPL.SetToolTip(UploadTestLogsCheckBox, "Auto Log Upload Enable");
            tipEPL.SetToolTip(pauseBox, "Pause Script after RF adjustment");
            tipEPL.SetToolTip(button1, "You Can't Be Serious! Johnny Mac");
            tipEPL.SetToolTip(ueReboot, "Force UE Reboot when Script Starts");
            tipEPL.SetToolTip(pauseBox, "Pause Script after IPERF stop");
            tipEPL.SetToolTip(UploadTestLogsCheckBox, "Upload All collected logs after Script Ends");
            tipEPL.SetToolTip(cBoxDur, "Override IPERF session duration");
            tipEPL.SetToolTip(cBoxStep, "Override RF Channel stepping setup");
            tipEPL.SetToolTip(loopCount, "Script Bucket Repeat counter");
            tipEPL.SetToolTip(atputBox, "Override TPUT Adjustment setup");
            tipEPL.SetToolTip(labAtput, "Adaptation Target Coeficient to increase Last Averidge TPUT");
            tipEPL.SetToolTip(loggingOff, "Disables TTI/QXDM/SCFC Log Collection");

            // Fills scriptTree from ipr_dir and empties the log menu before the config is read.
            PopulateTestDirectory(scriptTree, ipr_dir);
            logUploadStripMenuItem.DropDownItems.Clear();
            testCaseTitle = "";
            readIprConfig();
            readGlobalTags();
            setPSandLogServer();           
       }
       
        /// <summary>
        /// Acts as a small state machine keyed on the button's caption. "Run" loads the script at
        /// scriptCount and starts it. "Stop" marks the current script and pushes scriptCount to the
        /// end of the list. "Wait" calls WaitEnd, uploads logs if asked and moves on. The next
        /// script is started by calling restart and then button1.PerformClick, which re-enters this
        /// handler rather than looping here.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            
            switch (button1.Text)
            {
                case "Run":
                    // if Play can only activate when there is element in the script, by design
                    // so if we have here the Play is enabled and schripts can be run ....

                    // Making GUI safe while subscript running
                    if (leftArr.Enabled)
                    {
                        // leftArr is disabled here and enabled again at the normal end of the
                        // chain. During a chained run this block is therefore skipped, and the
                        // results of earlier scripts stay in the list.
                        rightArr.Enabled = false;
                        leftArr.Enabled = false;
                        csFlip.Enabled = false;
                        
                        // Set all  previous results to ok
                        for (int index = 0; index < scriptList.Items.Count; index++) scriptList.Items[index].SubItems[1].Text = "ok";
                        
                    }

                    // Empties the progress bar before the next script starts.
                    broker.ReportProgress(0);
                    // The item's Name is the tree node's FullPath set in rightArr_Click, prefixed
                    // so it resolves from the parent directory. A node path "A\B" becomes
                    // "..\A\B".
                    testCase = "..\\" + scriptList.Items[scriptCount].Name;
                    readTestCase(testCase);
                    // Sub-item 1 is the status column that rightArr_Click adds as "ok".
                    scriptList.Items[scriptCount].SubItems[1].Text = "Running";
                    scriptList.Update();
                    Run();
                    break;

                case "Stop":
                    // Clearing iperf_ready_c and setting atten_script_ended makes loops such as
                    // those in startLinServer return at their next check.
                    iperf_ready_c = false;
                    atten_sleep_sem = false;
                    atten_script_ended = true;
                    // Forcing the loop count to 1 makes the following Wait pass take the
                    // normal-end branch instead of repeating the list.
                    loopCount.Value = new decimal(1);
                    // Runs on the UI thread, so Invoke completes before the next line.
                    this.Invoke(new MethodInvoker(() =>
                    {
                        button1.Text = "Wait";
                        button1.Enabled = false;
                        button2.Enabled = false;
                        scriptList.Items[scriptCount].SubItems[1].Text = "Stop";

                    }));

                    // Pushing scriptCount to Count makes the Wait branch's first condition true.
                    // Trace: scriptCount becomes Count, Wait increments it to Count+1, that is not
                    // below Count, and loopCount is 1, so the chain ends with scriptCount reset to
                    // 0.
                    scriptCount = scriptList.Items.Count;
                    break;

                case "Wait":
                    // WaitEnd runs before the status checks below, which decide whether the chain
                    // continues.
                    WaitEnd();
                    // here is key part .....
                    // after subscript end, need to check current status and continue or stop, if last and loop set
                    // repeat from the begining....

                    if ((!(scriptCount < scriptList.Items.Count) || scriptList.Items[scriptCount].SubItems[1].Text == "Error" || scriptList.Items[scriptCount].SubItems[1].Text == "Stop" ) )
                    {
                        // declare end of play snipit stop by error or user cancelation (preset to stop by user def at in Stop: above)

                        scriptList.Update();

                        // Optionaly upload test results
                        // scriptCount < scriptList.Items.Count   <-- normal end
                        // scriptCount must be incremented
                        if (UploadTestLogsCheckBox.Checked && (scriptCount < scriptList.Items.Count) && (scriptList.Items[scriptCount].SubItems[1].Text != "Error" ) && (scriptList.Items[scriptCount].SubItems[1].Text != "Stop")) uploadTestLogs(testCaseName + "-" + testCaseTitle + "-" + testCaseNameTag);
                        // This branch is taken at the end of the list, on Stop or on Error. The
                        // upload check above tests the index before reading the status, and &&
                        // short-circuits, so an out-of-range index is never read. An Error status
                        // does not end the chain by itself: the increment moves to the next script
                        // if one exists.
                        scriptCount++;

                        if (scriptCount < scriptList.Items.Count)
                        {
                            // try to play next script in the play snipit
                            restart();
                            // Starts the next script through the "Run" case of this same handler.
                            button1.PerformClick();
                        }
                        else
                        {
                            // play snipit end, do we repeat, decrement cont and loop again ?
                            if (loopCount.Value > 1)
                            {
                                // Repeats the whole list. For example, with loopCount 3 the list
                                // runs three times: the count goes 3 to 2 to 1, and the pass at 1
                                // takes the normal end.
                                scriptCount = 0;
                                loopCount.Value--;
                                restart();
                                button1.PerformClick();
                            }
                            else
                            {
                                // normal end
                                // All scripts end, restore buttons visibility
                                scriptCount = 0;
                                // Editing the list is allowed again only once no script is
                                // running.
                                rightArr.Enabled = true;
                                leftArr.Enabled = true;
                                csFlip.Enabled = true;
                                restart();
                            }
                        }
                    }
                    else
                    {
                        // Reaching this branch means the script ended without Error or Stop, so it
                        // is marked Done. The upload condition below therefore passes its status
                        // tests.
                        scriptList.Items[scriptCount].SubItems[1].Text = "Done";
                        scriptList.Update();

                        // Optionaly upload test results
                        // scriptCount must be incremented
                        if (UploadTestLogsCheckBox.Checked && (scriptCount < scriptList.Items.Count) && (scriptList.Items[scriptCount].SubItems[1].Text != "Error") && (scriptList.Items[scriptCount].SubItems[1].Text != "Stop") ) uploadTestLogs(testCaseName + "-" + testCaseTitle + "-" + testCaseNameTag);
                        
                        scriptCount++;

                        if (scriptCount < scriptList.Items.Count)
                        {
                            // try to play next script in the play snipit
                            restart();
                            button1.PerformClick();
                        }
                        else
                        {
                            // play snipit end, do we repeat, decrement cont and loop again ?
                            if (loopCount.Value > 1)
                            {
                                // Same repeat logic as in the Stop/Error branch above.
                                scriptCount = 0;
                                loopCount.Value--;
                                restart();
                                button1.PerformClick();
                            }
                            else
                            {
                                // normal end
                                // All scripts end, restore buttons visibility
                                scriptCount = 0;
                                rightArr.Enabled = true;
                                leftArr.Enabled = true;
                                csFlip.Enabled = true;
                                restart();
                            }
                        }
                    }
                    // Set progressbar to 0
                    broker.ReportProgress(0);
                    // Resets the progress bar after every Wait pass, whichever branch ran.
                    break;
            }
        }

       /// <summary>
       /// Sends only the part of textBox5 added since the last call to writeTcTrace. Once the text
       /// got shorter, as after a clear, it is sent from its start again.
       /// </summary>
       private void textBox5_TextChanged(object sender, EventArgs e)
        {
            try
            {
                string tcTrace = textBox5.Text;
                if (tcTrace.Length < textBox5TextLenght) textBox5TextLenght = 0;
                writeTcTrace(tcTrace.Substring(textBox5TextLenght));
                // The stored length is read after sending. For example, text "abc" followed by
                // "abcde" sends only "de" and stores 5. If writeTcTrace throws, the catch skips
                // this line, so the old length stays and the same tail is sent again on the next
                // change.
                textBox5TextLenght = textBox5.TextLength;


            }
            catch { }
       }
       
       private void toolStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // ToolStripItem.ToString returns the item's text, which is used directly as the test
            // case path.
            testCase = e.ClickedItem.ToString();
            readTestCase(testCase);
        }

        private void button2_click(object sender, EventArgs e)
        {
            // button2 is the power switch toggle, and rightArr_Click enables it only when
            // psPresentInIprConfig is set.
            PS_SET();
        }

       private void timer1_Tick(object sender, EventArgs e)
        {
            // Nothing in this code clears the flag again.
            client_timer_watchdog = true;
        }
       
        /// <summary>
        /// Blocks the UI thread for 7000 ms in total. Setting atten_script_ended first lets loops
        /// that poll it every 500 ms return. atten_sleep_sem is cleared one second later, and the
        /// remaining six seconds give other threads time to finish before the form closes.
        /// </summary>
        public void Form1_FormClosing(Object sender, FormClosingEventArgs e)
        {
            // TextBoxBase.Paste puts the text at the caret and replaces any selection.
            textBox5.Paste(CRLF + "IPERF-RUNNER SHUTTING DOWN, WAIT 5s .... ");
            atten_script_ended = true;
            Thread.Sleep(1000);
            atten_sleep_sem = false;
            Thread.Sleep(6000);
        }

        /************************        MENU ITEM Selections             ****************************/
          
        private void LogClick(object sender, EventArgs e)
        {
            // Rebuilds the log-upload submenu on each click. Directory.GetDirectories returns
            // paths that include ipr_logs_dir, so entries read like "..\IPR_LOGS\name". A missing
            // log directory makes GetDirectories throw, and this handler does not catch it.
            string[] subDirectories=null;
           logUploadStripMenuItem.DropDownItems.Clear();

           subDirectories = System.IO.Directory.GetDirectories(ipr_logs_dir);
           foreach (string dir in subDirectories)
           {
               logUploadStripMenuItem.DropDownItems.Add(dir);
           }

        }

        private void OpenClick(object sender, EventArgs e)
        {
            // Repeats the reload sequence from the end of the constructor. logServerPresent is
            // cleared first so an earlier log server setting does not carry over.
            logServerPresent = false;
           readIprConfig();
           readGlobalTags();
           setPSandLogServer();

           PopulateTestDirectory(scriptTree, ipr_dir);
        }

        private void clear_click(object sender, EventArgs e)
        {
            // determines monitor and drop its form..
            try
            {
                // The empty catch also covers a monitor that is null or already disposed.
                monitor.Dispose();
            }
            catch { }
            textBox5.Clear();

            // closeMonitor and closePluginConsoles run after the trace box is cleared.
            closeMonitor();
            closePluginConsoles();

        }  

        private void LogMouseOver(object sender, EventArgs e)
        {
            string[] subDirectories = null;
            logUploadStripMenuItem.DropDownItems.Clear();

            // Does the same rebuild as LogClick, so the submenu is current whenever the mouse
            // passes over it.
            subDirectories = System.IO.Directory.GetDirectories(ipr_logs_dir);
            foreach (string dir in subDirectories)
            {
                logUploadStripMenuItem.DropDownItems.Add(dir);
            }
        }

        /********************** Browser operations ***********************/
        private void undo_Click(object sender, EventArgs e)
        {
            // Does nothing when there is nothing to undo. Each pop reverses one arrow press,
            // newest first.
            if (undoStack.Count > 0)
            {
                undoStack.Pop().Invoke();
                // As the arrow handlers do: Run and the remove arrow only with something to run.
                button1.Enabled = leftArr.Enabled = scriptList.Items.Count > 0;
            }
        }
        /*****************************************************************/
        private void progressBar1_Click(object sender, EventArgs e)
        {
            
        }
        private void numericUpDown1_ValueChanged(object sender, EventArgs e)
        {

        }
        private void textBox8_TextChanged(object sender, EventArgs e)
        {

        }
        private void cBoxStep_changed(object sender, EventArgs e)
        {

        }
        private void label9_Click_1(object sender, EventArgs e)
        {

        }
        private void splitContainer1_Panel1_Paint(object sender, PaintEventArgs e)
        {

        }
        private void splitContainer1_Panel2_Paint(object sender, PaintEventArgs e)
        {

        }       
        private void Form1_Load(object sender, EventArgs e)
        {

        }
        private void label6_Click_1(object sender, EventArgs e)
        {

        }
        private void label1_Click_3(object sender, EventArgs e)
        {

        }

        private void testList_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void selectScript_AfterSelect(object sender, TreeViewEventArgs e)
        {

        }
       private void textBox1_TextChanged(object sender, EventArgs e)
        {

        }

        private void leftArr_Click(object sender, MouseEventArgs e)
        {
            // Only a left click removes anything. The selected items and their indexes are copied
            // before removal and sorted together by index, so the undo closure can reinsert them
            // in ascending order. Example: removing b and d from [a,b,c,d,e] leaves [a,c,e];
            // Insert(1,b) gives [a,b,c,e] and Insert(3,d) restores [a,b,c,d,e].
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // Undo puts the removed items back at their places, the lowest place first.
                ListViewItem[] removed = new ListViewItem[scriptList.SelectedItems.Count];
                scriptList.SelectedItems.CopyTo(removed, 0);
                int[] places = Array.ConvertAll(removed, item => item.Index);
                // Array.Sort with two arrays sorts places and reorders removed to match.
                Array.Sort(places, removed);
                foreach (System.Windows.Forms.ListViewItem item in scriptList.SelectedItems)
                {
                    scriptList.Items.Remove(item);
                }
                // No undo entry is pushed when nothing was selected, so Undo never takes back an
                // empty press.
                if (removed.Length > 0) undoStack.Push(() => { for (int i = 0; i < removed.Length; i++) scriptList.Items.Insert(places[i], removed[i]); return null; });
            }

            // This check runs for any mouse button, whether or not anything was removed.
            if (scriptList.Items.Count == 0)
            { 
                // can not play anymore, nothing to play
                button1.Enabled = false;
                leftArr.Enabled = false;
            }
        }

        private void cBoxDur_CheckedChanged(object sender, EventArgs e)
        {
            // The duration box is editable only while the override checkbox is ticked.
            if (cBoxDur.Checked) timeBox.Enabled = true;
            else timeBox.Enabled = false;
        }

        private void pauseBox_Checked_Changed(object sender, EventArgs e)
        {
           
        }

        private void broker_ProgressChanged(object sender, ProgressChangedEventArgs e)
         {
            // report progress
            try
            {
                // ProgressBar.Value throws ArgumentOutOfRangeException outside Minimum..Maximum,
                // and that case shows the bar as 100.
                testProgress.Value = e.ProgressPercentage;
            }
            catch
            {
                testProgress.Value = 100;
            }
         }

        private void plTracker_ValueChanged(object sender, EventArgs e)
        {
        
        }
        /// <summary>
        /// Switches between two fixed widths. Any width above 530 becomes 530 and minimizes the
        /// session windows. A width of 530 or less becomes 1042 and restores them. Starting at
        /// 1042, one call gives 530 and the next gives 1042 again.
        /// </summary>
        private void resizeGui(object sender, EventArgs e)
        {
            // intended decoration :
            // resize min to 530
            // resize unified to 1042

            if (this.Width > 530)
            {
                // "narrow" mode
                this.Width = 530;

                // hides monitor (sessions) windows
                if (session_list != null && session_list.Length > 0)
                {
                    for (int i = 0;  i < session_list.Length; i++)
                    {
                        session_list[i].WindowState = FormWindowState.Minimized;
                    }
                }
            }
            else
            {
                // back to unified view
                this.Width = 1042;

                // shows monitor (sessions) windows
                if (session_list != null && session_list.Length > 0)
                {
                    for (int i = 0; i < session_list.Length; i++)
                    {
                        session_list[i].WindowState = FormWindowState.Normal;
                    }
                }
            }
        }
       
        private void csViewFlip(object sender, EventArgs e)
        {
            // The caption and clientUp change together: "CS" pairs with clientUp true, "SC" with
            // false.
            if (csFlip.Text == "CS")
            {
                csFlip.Text = "SC";
                clientUp = false;
            }
            else
            {
                csFlip.Text = "CS";
                clientUp = true;
            }
        }

        /// <summary>
        /// Adds scripts from the tree. A selected leaf adds one item. A selected folder adds its
        /// direct leaf children only, not deeper levels. Each item is keyed by the node's FullPath,
        /// which button1_Click later turns into a file path, and gets an "ok" status column. first
        /// remembers the old count, so everything added by this press forms a single undo entry.
        /// </summary>
        private void rightArr_Click(object sender, MouseEventArgs e)
        {
            int first = scriptList.Items.Count;
            if ((e.Button == MouseButtons.Left) && (scriptTree.SelectedNode != null))
            {
                if (scriptTree.SelectedNode.GetNodeCount(false) == 0)
                {                   
                    scriptList.Items.Add(scriptTree.SelectedNode.FullPath, scriptTree.SelectedNode.Text, null);
                    scriptList.Items[scriptList.Items.Count - 1].SubItems.Add("ok");
                }
                else
                {
                    TreeNodeCollection tNC = scriptTree.SelectedNode.Nodes;
                    foreach (TreeNode item in tNC)
                    {
                        if (item.GetNodeCount(false) == 0)
                        {                     
                            scriptList.Items.Add(item.FullPath, item.Text, null);
                            scriptList.Items[scriptList.Items.Count - 1].SubItems.Add("ok");
                        }
                    }
                }                       
            }
            // Clearing the selection means a second press adds nothing until a node is selected
            // again.
            scriptTree.SelectedNode = null;
            // One Undo takes back all that this press added.
            ListViewItem[] added = new ListViewItem[scriptList.Items.Count - first];
            for (int i = 0; i < added.Length; i++) added[i] = scriptList.Items[first + i];
            // No undo entry is pushed when nothing was added.
            if (added.Length > 0) undoStack.Push(() => { foreach (ListViewItem item in added) scriptList.Items.Remove(item); return null; });
            // new play snipit must reset the icrementer,  it will be used by after run play-chain
            scriptCount = 0;

            // scriptCount was reset just above, so a run always starts from the first item after
            // the list changes.
            if (scriptList.Items.Count > 0)
            {
                // can play now, it has something inside
                button1.Enabled = true;
                leftArr.Enabled = true;
                // The power switch button is offered only when the config has a power switch.
                if (psPresentInIprConfig)button2.Enabled = true;
            }
        }

        private void label1_Click(object sender, EventArgs e)
        {

        }
        private void scriptTree_AfterSelect(object sender, TreeViewEventArgs e)
        {

        }

        private void pList_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void textBox5_TextChanged_1(object sender, EventArgs e)
        {

        }
       
        private void pauseBox_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void UploadTestLogsCheckBox_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void ueReboot_CheckedChanged(object sender, EventArgs e)
        {

        }
        
        private void loggingOff_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void stepBox_TextChanged(object sender, EventArgs e)
        {

        }

        private void stopBox_TextChanged(object sender, EventArgs e)
        {

        }

        private void startBox_TextChanged(object sender, EventArgs e)
        {

        }

        private void cBoxStep_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void timeBox_TextChanged(object sender, EventArgs e)
        {

        }

        private void cBoxDur_CheckedChanged_1(object sender, EventArgs e)
        {

        }

        private void groupBox1_Enter(object sender, EventArgs e)
        {

        }

        private void undoButton_Click(object sender, EventArgs e)
        {

        }

        private void leftArr_Click(object sender, EventArgs e)
        {

        }
        private void rightArr_Click(object sender, EventArgs e)
        {

        }

        private void loopCount_ValueChanged(object sender, EventArgs e)
        {

        }

        private void label7_Click(object sender, EventArgs e)
        {

        }

        private void scriptList_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void labStart_Click(object sender, EventArgs e)
        {

        }

        private void select_Classic(object sender, EventArgs e)
        {
            // The three menu items act as one choice: exactly one is checked, and palette is set
            // before selectColors reads it.
            classicToolStripMenuItem.Checked = true;
            blueToolStripMenuItem.Checked = false;
            greenToolStripMenuItem.Checked = false;
            palette = "Classic";
            selectColors();
        }
        private void select_Blue(object sender, EventArgs e)
        {
            classicToolStripMenuItem.Checked = false;
            blueToolStripMenuItem.Checked = true;
            greenToolStripMenuItem.Checked = false;
            palette = "Blue";
            selectColors();
        }

        private void select_Green(object sender, EventArgs e)
        {
            classicToolStripMenuItem.Checked = false;
            blueToolStripMenuItem.Checked = false;
            greenToolStripMenuItem.Checked = true;
            palette = "Green";
            selectColors();
        }

        /// <summary>
        /// Runs the iperf server over a terminal and is meant for a worker thread, since it sleeps
        /// and updates controls only through Invoke. After the client is ready it loops until
        /// atten_script_ended. Each pass shows the iperf report lines and sums their Mbits values.
        /// When iperf_ready_c drops, it may compute adjusted_rate, stops iperf with Ctrl-C and
        /// starts it again, and waits for the client before reading more output.
        /// </summary>
        private void startLinServer(Terminal tn)
        {
            string Response = "";
            string prompt = "server";
            // With the constructor defaults, an empty server string and append, "udp" and "1200",
            // this builds "udp -i1 -fm1200 ".
            string serverString = data_server_string + data_protocol + " -i1 -fm" + data_packet_length + " " + data_server_string_append;
            float totalTput = 0;
            int measureCount = 0;
            MethodInvoker stopInvoker = null;
            MethodInvoker startInvoker = null;

            // Takes the first snapshot and cleans the screen, so later reads see only new output.
            Response = tn.VirtualScreen.Hardcopy().TrimEnd();
            tn.VirtualScreen.CleanScreen();

            // wait client be ready
            while (!iperf_ready_c)
            {
                // If the script ends before the client is ready, this returns without touching the
                // UI.
                if (atten_script_ended) return;
                Thread.Sleep(500);
            }

            try
            {

                // while IPERF is needed
                while (!atten_script_ended)
                {
                    // Response is the snapshot taken at the end of the previous pass, or the one
                    // above on the first pass.
                    var splitted = Response.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

                    MethodInvoker mi = null;

                    for (int i = 0; i < splitted.Length; i++)
                    {
                        // if response line begins with [ - IPERF server is running
                        // so we can stop it by sending ctrl-c and restart by sending iperf command again.
                        // that trick have been applyed to make iperf output adjustable in screen

                        if (Regex.Match(splitted[i], @"^\[").Success)
                        {
                            server_log_string = splitted[i];
                            // The invoker is created once per pass and reads server_log_string
                            // only when it runs. Invoke is synchronous, so each line is shown
                            // before the field is overwritten.
                            if(mi == null)    mi = new MethodInvoker(() => ServerTextBox.AppendText(server_log_string));
                            this.Invoke(mi);
                            
                            // compute mean tput results while IPERF is running
                            Match match = Regex.Match(splitted[i], @"(\d+\.\d+)\s?Mbits");
                            // The pattern needs a decimal point, so "10.0 Mbits" counts as 10.0
                            // and "10 Mbits" is not counted. InvariantCulture makes the '.' parse
                            // the same in every locale.
                            if (match.Success)
                            {
                                totalTput = totalTput + float.Parse(match.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
                                measureCount++;
                            }
                        } 
                    }

                    // RULEZ HANDLER !!!!
                    
                    // IPERF wait for connection from client, when is not starting yet don't call others thru
                    if (!iperf_ready_c)
                    {
                        // detect to apply automatic tput adjustment
                        if ((Convert.ToInt16(data_tput_adjustment)) > 0 && measureCount > 0)
                        {
                            // Raises the mean by the given percentage and rounds up. Example:
                            // total 50 over 5 lines gives a mean of 10, an adjustment of 20 gives
                            // 10/100*20 = 2, and adjusted_rate = ceil(12) = 12. A value
                            // Convert.ToInt16 cannot parse throws into the catch below.
                            float adjustment = (((totalTput / measureCount) / 100) * Convert.ToInt16(data_tput_adjustment));
                            adjusted_rate = (int)Math.Ceiling((totalTput / measureCount) + adjustment);
                            // Clearing the sums makes the next mean cover only the lines measured
                            // after this restart.
                            totalTput = 0;
                            measureCount = 0;
                       }
                        if (atten_script_ended) return;

                        // when all information collected and ready for start, and script did not ended
                        // stop iperf sending ctrl-c, clean debris with the reduced linux prompt and restart iperf
                        iperf_ready_s = false;

                        // send double ctr-c
                        tn.SendResponse(CTRLC, false);
                        // The two Ctrl-C characters are sent one second apart.
                        Thread.Sleep(1000);
                        tn.SendResponse(CTRLC, false);
                        
                        server_log_string = CRLF + "SERVER STOP:" + atten_string;
                        
                        // Like mi above, this is built once and reads server_log_string when
                        // invoked, so the field is set just before each Invoke.
                        if (stopInvoker == null) stopInvoker = new MethodInvoker(() => 
                        { 
                            iServerLabel.Text = "IPERF Stop";
                            iServerLabel.Update();
                            ServerTextBox.Paste(server_log_string); 
                        });
                        this.Invoke(stopInvoker);

                        tn.VirtualScreen.CleanScreen();
                        tn.SendResponse(serverString, true);
                        // Blocks until the terminal shows the text "server", then cleans the
                        // screen so the startup output is not parsed as report lines.
                        tn.WaitForString(prompt);
                        tn.VirtualScreen.CleanScreen();
                        
                        iperf_ready_s = true;
                        server_log_string = CRLF + "SERVER START:" + atten_string;
                        
                        if (startInvoker == null) startInvoker = new MethodInvoker(() => {
                             iServerLabel.Text = "IPERF Running";
                            iServerLabel.Update();
                            ServerTextBox.Paste(server_log_string); 
                        });
                        this.Invoke(startInvoker);

                        // wait for client ready or end
                        while (!iperf_ready_c) { if (atten_script_ended) return; Thread.Sleep(500); }
                    }

                    // wait server main prompt ....
                    tn.SendResponse(CRLF, false);
                    tn.WaitForChangedScreen();
                    Response = tn.VirtualScreen.Hardcopy().Trim();
                    tn.VirtualScreen.CleanScreen();

                }
            }//main while for iperf server

            catch (Exception problem)
            {
               
                // Any exception in the loop is shown in textBox5 and sets atten_script_ended,
                // which also ends the other loops that poll that flag.
                this.Invoke(new MethodInvoker(() =>
                {

                    textBox5.Paste(CRLF + "UT SERVER:\t Failed to start because:" + CRLF + problem.ToString());
                    atten_script_ended = true;

                }));

                return;
            }
            // at last, show debriefling ...
            var splitted1 = Response.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

            // Shows each line of the last snapshot that the loop did not parse.
            MethodInvoker showLine = null;
            for (int i = 0; i < splitted1.Length; i++)
            {
                server_log_string = splitted1[i];
                if(showLine == null)    showLine = new MethodInvoker(() => ServerTextBox.AppendText(server_log_string));
                this.Invoke(showLine);
            }

            return;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The container is disposed only on an explicit Dispose call, not during finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
      
    }
}

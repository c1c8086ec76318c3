/*
 * Test-case support for the main form: it reads a test-case file into form fields, finds UE
 * addresses over telnet terminals, builds host tables, writes trace and manifest files, uploads
 * logs by FTP, and resets the UI and per-run state. The fetch methods write data_ue_endpoint_ip,
 * and check_UE_IP polls that field once a second, so the fetch can run while the poll waits.
 * populateWinHostsList fills winHostStack and ueStack, and hashHosts and hashUEs empty them into
 * tables, so the fill must come first on each run. readParseTestCase counts plug_data_session
 * markers and readParseTestCasePlugins reads one session's block at a time. cleanSweep clears the
 * flags the parser only ever sets to true.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace iRunner
{
    #region TelnetFormClass

    public partial class Form1 : Form
    {
        #region check_UE_IP_Methods

        /// <Summary>
        /// Check UE IP
        /// </Summary>
        private bool fetch_win_ue_ip(Terminal tn, int i)
        {
            string prompt, fetch_response;
            Match result;

            // Windows variant: the shell prompt is taken to be ">", and the address is found by
            // matching a screen snapshot rather than by waiting on a regex.
            prompt = ">";

            // A bare carriage return followed by a wait for the prompt brings the shell to a fresh
            // prompt before the query is typed; WaitForString blocks until the text appears.
            tn.SendResponse("\r", true);		/* Do login */
            tn.WaitForString(prompt);

            // Invoke runs the write on the thread that owns textBox5; Paste inserts at the caret
            // rather than appending.
            Invoke((MethodInvoker)delegate
            {
                textBox5.Paste(CRLF + "FETCH_WIN_UE_IP");
            });

            // Clearing the virtual screen first means the Hardcopy below holds only this command's
            // output, so an address left on screen from earlier output cannot be matched.
            tn.VirtualScreen.CleanScreen();
            // find keeps only the ipconfig lines that contain "Address", which keeps the snapshot
            // small.
            tn.SendResponse("ipconfig | find \"Address\"", true);
            tn.WaitForString(prompt);

            fetch_response = tn.VirtualScreen.Hardcopy();

            // The first match on the screen wins, and group 1 of data_ue_endpoint_ip_regexp is
            // taken as the address.
            result = Regex.Match(fetch_response, data_ue_endpoint_ip_regexp);
            if (result.Success)
            {
                // check_UE_IP polls this field, and a non-empty value ends its wait loop.
                data_ue_endpoint_ip = result.Groups[1].Value;
                Invoke((MethodInvoker)delegate
                {
                    // The label names the server host when data_direction is exactly "dl" and the
                    // client host for any other value; the address itself is the same in both
                    // cases.
                    if (data_direction == "dl")
                        textBox5.Paste(CRLF + "Host:" + data_server_host + " ,UE_IP:" + data_ue_endpoint_ip);
                    else
                        textBox5.Paste(CRLF + "Host:" + data_client_host + " ,UE_IP:" + data_ue_endpoint_ip);
                });
                return true;
            }
            else
            {
                Invoke((MethodInvoker)delegate
                {
                    textBox5.Paste(CRLF + "MASTER-UE NOT CONNECTED TO EPC !");
                });
                // false means nothing on screen matched; data_ue_endpoint_ip keeps whatever value
                // it already had.
                return false;
            }
        }

        /// <summary>
        /// Linux variant of fetch_win_ue_ip: it waits for a "$" prompt, runs ifconfig filtered by
        /// grep, and lets WaitForRegEx search the output instead of taking a snapshot.
        /// </summary>
        private bool fetch_lin_ue_ip(Terminal tn, int i)
        {
            string prompt;
            string fetch_response;

            prompt = "$";

            tn.SendResponse("\r", true);		/* Do login */
            tn.WaitForString(prompt);

            Invoke((MethodInvoker)delegate
            {
                textBox5.Paste(CRLF + "FETCH_LIN_UE_IP");
            });

            tn.VirtualScreen.CleanScreen();
            tn.SendResponse("ifconfig | grep addr:", true);
            // A null result from WaitForRegEx is treated as no address found, and the method
            // returns false.
            fetch_response = tn.WaitForRegEx(data_ue_endpoint_ip_regexp);
            if (fetch_response != null)
            {
                // The string returned by WaitForRegEx is stored as it is, with no group extraction
                // here.
                data_ue_endpoint_ip = fetch_response;
                Invoke((MethodInvoker)delegate
                {
                    if (data_direction == "dl")
                        textBox5.Paste(CRLF + "Host:" + data_server_host + " ,UE_IP:" + data_ue_endpoint_ip);
                    else
                        textBox5.Paste(CRLF + "Host:" + data_client_host + " ,UE_IP:" + data_ue_endpoint_ip);
                });
                return true;
            }
            else
            {
                Invoke((MethodInvoker)delegate
                {
                    textBox5.Paste(CRLF + "MASTER-UE NOT CONNECTED TO EPC !");
                });
                return false;
            }
        }

        /// <summary>
        /// Waits, with the calling thread blocked, until one of the fetch methods has stored a UE
        /// address, and sets ue_Ready to report whether one arrived.
        /// </summary>
        public void check_UE_IP()
        {
            int count;

            // ue_Ready is cleared first, so it ends up true only if an address is seen during this
            // call.
            ue_Ready = false;
            // The two timers are in milliseconds and are truncated to whole seconds separately,
            // plus 10 s of margin. For example, 5000 and 60000 give 5 + 60 + 10 = 75 polls, while
            // 1500 and 1500 give 1 + 1 + 10 = 12 rather than 13.
            int timeout = ueRebootOffTimer / 1000 + ueRebootWaitTimer / 1000 + 10;
            Invoke((MethodInvoker)delegate
            {
                textBox5.Paste(CRLF + "THREAD_CHECK_UE_IP: " + timeout.ToString() + "Sec");
            });

            for (count = 0; count < timeout; count++)
            {
                // closePluginConsoles resets the field to "", so after that reset this loop waits
                // for a fresh fetch.
                if (data_ue_endpoint_ip != "")
                {
                    Invoke((MethodInvoker)delegate
                    {
                        if (data_direction == "dl")
                            textBox5.Paste(CRLF + "Main_Host:" + data_server_host + " ,UE_IP:" + data_ue_endpoint_ip);
                        else
                            textBox5.Paste(CRLF + "Main_Host:" + data_client_host + " ,UE_IP:" + data_ue_endpoint_ip);
                    });
                    ue_Ready = true;
                    break;
                }
                // The field is tested before each sleep, so an address that is already present
                // ends the loop at once; if none ever arrives, the loop exits after about timeout
                // seconds with ue_Ready still false.
                Thread.Sleep(1000);
            }
            // The exit message is printed on both the success path and the timeout path.
            Invoke((MethodInvoker)delegate
            {
                textBox5.Paste(CRLF + "CHECK_UE_IP THREAD EXIT ");
            });
        }

        /* K------------------------------------------------------------- Check UE IP --------------------------------------------------------------------*/
        #endregion

        public void selectColors()
        {
            // These defaults are the same as the "Classic" case, so a palette value that matches
            // no case, including a different letter case, gets the system colours.
            Color buttonColor = SystemColors.ControlDark;
            Color buttonTextColor = SystemColors.ControlText;
            Color panelColor = SystemColors.Control;
            Color panelTextColor = SystemColors.ControlLight;

            // The switch compares palette with exact, case-sensitive string matches.
            switch (palette)
            {
                case "Blue":
                    {
                        buttonColor = Color.RoyalBlue;
                        buttonTextColor = Color.PowderBlue;
                        panelColor = Color.LightBlue;
                        panelTextColor = Color.YellowGreen;
                        break;
                    }
                case "Classic":
                    {
                        buttonColor = SystemColors.ControlDark;
                        buttonTextColor = SystemColors.ControlText;
                        panelColor = SystemColors.Control;
                        panelTextColor = SystemColors.ControlLight;
                        break;
                    }
                case "Green":
                    {
                        buttonColor = Color.DarkGreen;
                        buttonTextColor = Color.Wheat;
                        panelColor = Color.LightGreen;
                        panelTextColor = Color.Khaki;
                        break;
                    }
            }

            csFlip.BackColor = buttonColor;
            csFlip.ForeColor = buttonTextColor;

            testProgress.BackColor = panelColor;
            // The progress control draws its bar in the button colour over the panel colour.
            testProgress.ForeColor = buttonColor;

            loggingOff.BackColor = buttonColor;
            atputBox.BackColor = panelColor;
            cBoxAtput.BackColor = buttonColor;
            ueReboot.BackColor = buttonColor;
            pauseBox.BackColor = buttonColor;
            cBoxDur.BackColor = buttonColor;
            timeBox.BackColor = panelColor;
            UploadTestLogsCheckBox.BackColor = buttonColor;
            cBoxStep.BackColor = buttonColor;
            startBox.BackColor = panelColor;
            stopBox.BackColor = panelColor;
            stepBox.BackColor = panelColor;

            scriptList.BackColor = panelColor;
            scriptTree.BackColor = panelColor;
            pList.BackColor = buttonColor;
            // pList is the only control that uses panelTextColor.
            pList.ForeColor = panelTextColor;
            loopCount.BackColor = panelColor;
            textBox5.BackColor = panelColor;
            button2.BackColor = panelColor;
            // The form's own colours are set last; the controls above were given explicit colours
            // and do not depend on it.
            this.BackColor = buttonColor;
            this.ForeColor = buttonTextColor;
            menuStrip1.BackColor = panelColor;

        }

        /// <Summary>
        /// End Session, Hostchecks etc
        /// </Summary>
        /// 
        public void populateWinHostsList()
        {
            #region WindowsAppsHostList
            // Hosts are added only when their type is exactly "Win". The winHostStack.Contains
            // test also guards the ueStack push, so ueStack has no duplicate check of its own;
            // hashUEs skips any repeats it pops.
            if (data_client_host_type == "Win" && !winHostStack.Contains(data_client_host))
            {
                winHostStack.Push(data_client_host);
                ueStack.Push(data_client_host);
            }
            if (data_server_host_type == "Win" && !winHostStack.Contains(data_server_host))
            {
                winHostStack.Push(data_server_host);
                ueStack.Push(data_server_host);
            }
            // AZM Programming Pool
            if (fader_azm && !winHostStack.Contains(fader_win_host)) winHostStack.Push(fader_win_host);
            // Log Server Programming Pool
            if (loggingCounter > 0)
            {
                // log_service_host must hold at least loggingCounter entries; that count comes
                // from readParseTestCase.
                for (int i = 0; i < loggingCounter; i++)
                {
                    if (!winHostStack.Contains(log_service_host[i])) winHostStack.Push(log_service_host[i]);
                }
            }
            #endregion
        }

        /// <summary>
        /// Empties winHostStack into winHostHash with 0 for each host. The stack is empty
        /// afterwards, so populateWinHostsList has to run again before the next call.
        /// </summary>
        public void hashHosts()
        {
            // WinHosts Hash table initialize
            winHostHash.Clear();

            // Count is read once before the loop because every Pop shrinks it.
            int wst_count = winHostStack.Count;
            for (int i = 0; i < wst_count; i++)
            {
                string winHost = (string)winHostStack.Pop();
                // A name pushed twice is added only once, since Add would throw on a duplicate
                // key.
                if (!winHostHash.ContainsKey(winHost)) winHostHash.Add(winHost, 0);
            }

        }

        /// <summary>
        /// Empties ueStack and maps each distinct UE host to fields 8 and 9 of its ue_pc_node line
        /// in Host.config, reading the file again from the start for each host.
        /// </summary>
        public void hashUEs()
        {
            ueHash.Clear();

            int ueStackCount = ueStack.Count;
            for (int i = 0; i < ueStackCount; i++)
            {
                string ueHost = (string)ueStack.Pop();
                // A host already in ueHash skips the file read, so duplicates popped from ueStack
                // cost nothing.
                if (!ueHash.ContainsKey(ueHost))
                {
                    StreamReader cfgReader = null;
                    try
                    {
                        #region HostConfigParser
                        // The relative path resolves against the process's current directory.
                        cfgReader = new StreamReader("Host.config");
                        string cfgLine;
                        while ((cfgLine = cfgReader.ReadLine()) != null)
                        {
                            //Parse Host Config default path data + USB-ATTENs Relay port ON 
                            Match cfgMatch = Regex.Match(cfgLine, @"ue_pc_node=(\S+),(\S+),(\S+),(\S+),(\S+),(\S+),(\S+),(\S+),(\S+)");
                            // With exactly nine comma-separated fields, the line
                            // "ue_pc_node=a,UE1,c,d,e,f,g,h,i" matches host "UE1" through field 2.
                            // Because \S also matches commas, extra fields are absorbed into group
                            // 1.
                            if (cfgMatch.Success
                                && cfgMatch.Groups[2].Value == ueHost
                                )  // HOST_NAME_MATCHH
                            {
                                // The value joins fields 8 and 9, for example "h,i". A second
                                // matching line for the same host makes Add throw, and that lands
                                // in the catch as a read error. A host with no matching line gets
                                // no entry.
                                ueHash.Add(ueHost, cfgMatch.Groups[8].Value + "," + cfgMatch.Groups[9].Value);
                            }
                        }
                        // Close is not reached when an exception is thrown, so the catch closes the
                        // reader on that path.
                        cfgReader.Close();
                        #endregion
                    }
                    catch
                    {
                        // The reader is closed here because the Close call in the try block is
                        // skipped when an exception is thrown.
                        if (cfgReader != null) cfgReader.Close();
                        textBox5.Paste("Read Error hashUEs()" + CRLF);
                    }
                }

            }
        }

        /// <summary>
        /// Prints a percentage counter from 0 to 100, one step every tickDelay seconds, for as long
        /// as rarOn stays true. The calling thread is blocked throughout.
        /// </summary>
        private void startTimer2()
        {
            int count = 0;
            // tickDelay is clamped to at least 1 second, so 0 becomes 1, which gives up to about
            // 101 s for the full count.
            if (tickDelay < 1) tickDelay = 1;
            t5Print(CRLF + "Relax - Coffee Time!!" + CRLF);
            // rarOn is tested before each sleep, so clearing it stops the count after the current
            // sleep ends.
            while (rarOn && count < 101)
            {
                Thread.Sleep(tickDelay * 1000);
                t5Print(Convert.ToString(count) + "% ");
                count++;
            }
        }

        /// <summary>
        /// Lets worker threads write to textBox5 without touching the control directly.
        /// </summary>
        private void t5Print(string show)
        {
            Invoke((MethodInvoker)delegate
            {
                textBox5.Paste(show);
            });
        }

        /// <Summary>
        /// initiliaze Watchdog and Logs folder
        /// </Summary>

        private void createLogDirectory(string dir)
        {

            // CreateDirectory also creates any missing parent folders and does nothing if the
            // folder already exists.
            Directory.CreateDirectory(dir);

        }

        /// <summary>
        /// Opens the trace file that writeTcTrace writes to; it must run before any trace is
        /// written.
        /// </summary>
        private void createEventLog(string dir)
        {
            // tcFolder is joined to the file name without a separator, so it must already end with
            // one. An existing tcTrace file is overwritten.
            elog = new StreamWriter(tcFolder + "tcTrace");
        }

        /// <summary>
        /// Static, so any code can call it without a form instance. The Flush after each write
        /// keeps the trace on disk as it grows, and any exception is swallowed, including the one
        /// thrown while elog has not been created yet.
        /// </summary>
        public static void writeTcTrace(string text)
        {
            try
            {
                elog.Write(text);
                elog.Flush();
            }
            catch { }
        }

        /// <summary>
        /// Writes Manifest.txt with a header, the test start time, every pList row as
        /// "&amp;name=value", and tput_append_string. The file is overwritten on each call.
        /// </summary>
        private void createManifest()
        {
            wlog = new StreamWriter(tcFolder + "Manifest.txt");
            wlog.Write("Manifest Header" + CRLF
                       + "&Version=" + this.iperfRunnerUnivv06ToolStripMenuItem.Text + CRLF);
            wlog.Write("&Date=" + testCaseStartTime.ToString() + CRLF);

            string pListStr = "";
            // SubItems[1] is present because readParseTestCase adds exactly one subitem to each
            // row. The "&name=value" form is the same one that readParseTestCase turns into pList
            // rows.
            for (int i = 0; i < pList.Items.Count; i++)
                pListStr = pListStr + "&" + pList.Items[i].Text + "=" + pList.Items[i].SubItems[1].Text + CRLF;

            wlog.Write(pListStr);
            wlog.Write(tput_append_string);

            wlog.WriteLine(CRLF + "------------------------------------------------------");
            wlog.Flush();
            // The writer is closed here, so wlog cannot be used for writing after this method
            // returns.
            wlog.Close();
        }

        /// <Summary>
        /// Progress Bar updates
        /// </Summary>
        /// 
        #region Progress_and_Error
        private void progressCalc(int start, int stop, int progress)
        {
            try
            {
                // Computes the percentage of the distance travelled from start toward stop, in
                // either direction, with integer division. For example, start 10, stop 50,
                // progress 30 gives 20*100/40 = 50; start 50, stop 10, progress 40 gives 10*100/40
                // = 25.
                if (stop > start) broker.ReportProgress((((progress - start) * 100) / (stop - start)));
                else broker.ReportProgress((((start - progress) * 100) / (start - stop)));
            }
            catch { broker.ReportProgress(100); }
        }

        /// <summary>
        /// Returns the UI to its idle state after an error, exit or stop, and marks the current
        /// script row as "Error".
        /// </summary>
        private void setError()
        {
            // UI Controls and Local settings reset on Exit / Error / Stop
            Invoke((MethodInvoker)delegate
            {
                button1.Text = "Run";
                button1.BackColor = System.Drawing.Color.DarkGreen;
                button1.Enabled = true;
                // button2 is enabled again only when psPresentInIprConfig is set.
                if (psPresentInIprConfig) button2.Enabled = true;
                Open_SC.Enabled = true;
                Tools.Enabled = true;
                // scriptCount must be a valid row index in scriptList at this point.
                scriptList.Items[scriptCount].SubItems[1].Text = "Error";
                // Clearing both ready flags makes the next run wait for fresh UE readiness.
                ue_Ready = false;
                uepl_Ready = false;
            }
            );

        }
        #endregion Progress_and_Error

        /// <Summary>
        ///  FTP UP Logs
        /// </Summary>
        /// 
        #region Upload_FTPLogs

        private void uploadTestLogs(string folder)
        {
            #region variables
            // Creates the remote folder and uploads every top-level file from the local log folder
            // except trace files. It writes to textBox5 directly, so it has to run on the UI
            // thread.
            Match filter;
            string ftp_folder = "";
            string ftp_target = log_server_ftp_dest_folder;
            #endregion variables

            #region Log_Files

            textBox5.AppendText("Result Upload Start" + CRLF);
            // Update repaints textBox5 at once, so the message shows before the blocking sleep and
            // uploads that follow.
            textBox5.Update();
            if (plug_session_on)
            {
                // When plug-in sessions were used, a fixed 5 s wait comes before reading the
                // folder.
                textBox5.AppendText("Wait 5s for PLUGIN THREADS TO END" + CRLF);
                Thread.Sleep(5000);
            }


            // The remote folder is log_server_ftp_dest_folder and the local folder is
            // ipr_logs_dir, each joined directly to folder, so both bases need their own trailing
            // separators.
            ftp_folder = ftp_target + folder;

            ftpCreateDir(ftp_folder, log_server_ftp_host, log_server_ftp_login, log_server_ftp_password);

            // GetFiles lists only the top level of the folder; subfolders are not uploaded.
            string[] files = System.IO.Directory.GetFiles(ipr_logs_dir + folder);

            foreach (string f in files)
            {
                // The test is on the full path, so any path that contains "tcTrace" anywhere,
                // including in a folder name, is skipped.
                filter = Regex.Match(f, "tcTrace");
                if (!filter.Success)
                {
                    ftpUpload(f, ftp_folder, log_server_ftp_host, log_server_ftp_login, log_server_ftp_password);
                }
            }
            #endregion
        }
        #endregion Upload_FTPLogs

        #region Upload_Previous_FTPLogs
        /// <summary>
        /// Uploads a past log folder chosen from the Tools menu, then calls restart().
        /// </summary>
        private void logUpload_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            Match result;
            Tools.HideDropDown();
            // Hiding the menu and refreshing first lets the form repaint before the upload blocks
            // the UI thread.
            this.Refresh();

            this.disableControls();

            manualLogUpload = true;
            // The greedy \S+ runs up to the last backslash, so the text "C:\logs\run42" gives
            // "run42". Text ending in a backslash gives "" and uploads the whole logs root. Text
            // with no backslash does not match, and nothing is uploaded.
            result = Regex.Match(e.ClickedItem.ToString(), @"\S+\\(\S+)?$");
            if (result.Success)
            {
                logFolder = result.Groups[1].Value;
                uploadTestLogs(logFolder);
            }
            // The flag is cleared and restart() is called whether or not an upload happened.
            manualLogUpload = false;
            restart();
        }

        #endregion Upload_Previous_FTPLogs

        #region Global_iRunner_ScriptVarReset
        /// <summary>
        /// Resets per-test-case state before a new test case is parsed; the "yes" flags are only
        /// ever set to true by readParseTestCase, so this reset is what turns them off.
        /// </summary>
        private void cleanSweep()
        {
            data_iperf_log = false;
            atten_jfw = false;
            afx_att_afx = false;
            fader_azm = false;
            ue_control = false;
            tput_append_string = "";
            fader_calibration_script = "";
            fader_profile = "";
            fader_script = "";
            fader_root_dir = "";
            data_server_string = "";
            data_client_string = "";
            data_server_string_append = "";
            data_client_string_append = "";
            // The adjustment is kept as a string, and "0" is the neutral value.
            data_tput_adjustment = "0";
            adjusted_rate = 0;
            // pList must be cleared because readParseTestCase only adds rows, so rows from the
            // previous test case would remain otherwise.
            pList.Items.Clear();
            tcFolder = "";
        }
        #endregion Global_iRunner_ScriptVarReset

        #region Tool_Configure_ConsoleSessions_Messaging
        private void closeMonitor()
        {
            // Disposes every console session and drops the array, so a second call does nothing.
            if (session_list != null && session_list.Length > 0)
            {
                for (int i = 0; i < session_list.Length; i++)
                {
                    session_list[i].Dispose();
                }
                session_list = null;
            }
        }
        #endregion Tool_Configure_ConsoleSessions_Messaging

        #region PlugInRelated
        /// <summary>
        /// Disposes the console sessions and drops all per-session plug-in arrays, so the next run
        /// has to rebuild them.
        /// </summary>
        private void closePluginConsoles()
        {
            if (session_list != null && session_list.Length > 0)
            {
                for (int i = 0; i < session_list.Length; i++)
                {
                    session_list[i].Dispose();
                }
                session_list = null;
            }
            plug_session_client_ready = null;
            session_list = null;
            session_name_list = null;
            plugin_multi_stream = null;
            plugin_client_thread = null;
            plugin_server_thread = null;
            plugin_client_telnet_ready = null;
            plugin_server_telnet_ready = null;
            plug_session_ue_host_ip_list = null;
            plug_session_ue_host_login_list = null;
            plug_session_ue_host_passw_list = null;
            plug_session_ue_host_type_list = null;
            plug_session_ue_direction_list = null;
            plug_session_ue_ip_list = null;
            // Clearing the UE address makes the next check_UE_IP wait for a new fetch rather than
            // reuse this one.
            data_ue_endpoint_ip = "";
        }
        #endregion Plugin Related

        #region setPSandLogServer
        private void setPSandLogServer()
        {
            // Only logServerPresent is checked here. The upload checkbox and menu item are enabled
            // and checked together, or disabled and unchecked together.
            if (logServerPresent)
            {
                UploadTestLogsCheckBox.Enabled = true;
                logUploadStripMenuItem.Enabled = true;
                UploadTestLogsCheckBox.Checked = true;
            }
            else
            {
                UploadTestLogsCheckBox.Enabled = false;
                logUploadStripMenuItem.Enabled = false;
                UploadTestLogsCheckBox.Checked = false;
            }
        }
        #endregion PS & Logserver

        #region readParseTestCase

        /// <summary>
        /// Reads the testCase file line by line into the form's fields. Every pattern is tried on
        /// every line, so one line can set more than one field. Patterns without ^ match anywhere
        /// in the line.
        /// </summary>
        private void readParseTestCase()
        {
            try
            {
                string testLine;
                Match result;
                StreamReader testReader = new StreamReader(testCase);
                data_server_string = "";
                data_client_string = "";
                data_server_string_append = "";
                data_client_string_append = "";
                // These counters are reset here because the loop below only increments them.
                plugSessionCounter = 0;
                loggingCounter = 0;
                plug_session_on = false;

                #region String/NameparserVARFromTC
                //PlugIn sessions control
                #region parse test_case info
                while ((testLine = testReader.ReadLine()) != null)
                {
                    // Blank lines and lines whose first non-space character is '#' are skipped;
                    // the Length test keeps Substring from throwing on empty lines.
                    if (testLine.Trim().Length > 0 && testLine.Trim().Substring(0, 1) != "#")
                    {
                        //client data script name - Linux
                        result = Regex.Match(testLine, @"script_name=(\S+)");
                        if (result.Success) testCaseName = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"^data_server_host_name=(\S+)");
                        // Host names are passed to getServerInfo and getClientInfo as they are
                        // read, so those calls happen in file order.
                        if (result.Success) getServerInfo(result.Groups[1].Value);

                        result = Regex.Match(testLine, @"^data_client_host_name=(\S+)");
                        if (result.Success) getClientInfo(result.Groups[1].Value);


                        result = Regex.Match(testLine, @"^data_direction=(\S+)");
                        if (result.Success) data_direction = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"^data_rate=(\S+)");
                        if (result.Success) data_rate = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"^data_multistream=(\S+)");
                        if (result.Success) data_multistream = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"^data_packet_length=(\S+)");
                        if (result.Success) data_packet_length = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"^data_protocol=(\S+)");
                        if (result.Success) data_protocol = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"^data_duration=(\S+)");
                        if (result.Success) data_duration = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"^data_server_string=(.+)$");
                        // (.+)$ keeps the rest of the line, spaces included. For example,
                        // "data_client_string=-i 1 -t 10" gives "-i 1 -t 10", where \S+ would stop
                        // at "-i".
                        if (result.Success) data_server_string = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"^data_client_string=(.+)$");
                        if (result.Success) data_client_string = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"^data_server_string_append=(.+)$");
                        if (result.Success) data_server_string_append = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"^data_client_string_append=(.+)$");
                        if (result.Success) data_client_string_append = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"^data_iperf_log=(\S+)");
                        // Only the exact value "yes" sets the flag. Any other value leaves it as
                        // it was, which cleanSweep has already set to false.
                        if (result.Success && result.Groups[1].Value == "yes") data_iperf_log = true;

                        result = Regex.Match(testLine, @"^data_tput_adjustment=(\S+)");
                        if (result.Success) data_tput_adjustment = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"atten_telnet_host=(\S+)");
                        if (result.Success) atten_telnet_host = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"atten_telnet_host_name=(\S+)");
                        if (result.Success) getJFWInfo(result.Groups[1].Value);

                        result = Regex.Match(testLine, @"atten_telnet_port=(\S+)");
                        if (result.Success) atten_telnet_port = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"atten_ports_list=(.+)$");
                        if (result.Success) atten_ports_list = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"atten_jfw=(\S+)");
                        if (result.Success && result.Groups[1].Value == "yes") atten_jfw = true;

                        result = Regex.Match(testLine, @"atten_start=(\S+)");
                        if (result.Success) atten_start = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"atten_stop=(\S+)");
                        if (result.Success) atten_stop = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"atten_step=(\S+)");
                        if (result.Success) atten_step = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"atten_max=(\S+)");
                        if (result.Success) atten_max = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"afx_att_telnet_host=(\S+)");
                        if (result.Success) afx_att_telnet_host = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"afx_att_telnet_host_name=(\S+)");
                        if (result.Success) getAFXInfo(result.Groups[1].Value);

                        result = Regex.Match(testLine, @"afx_att_telnet_port=(\S+)");
                        if (result.Success) afx_att_telnet_port = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"afx_att_ports_list=(.+)$");
                        if (result.Success) afx_att_ports_list = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"afx_att_afx=(\S+)");
                        if (result.Success && result.Groups[1].Value == "yes") afx_att_afx = true;

                        result = Regex.Match(testLine, @"afx_att_start=(\S+)");
                        if (result.Success) afx_att_start = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"afx_att_stop=(\S+)");
                        if (result.Success) afx_att_stop = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"afx_att_step=(\S+)");
                        if (result.Success) afx_att_step = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"afx_att_max=(\S+)");
                        if (result.Success) afx_att_max = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"afx_att_num_ports=(\S+)");
                        if (result.Success) afx_att_num_ports = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"afx_att_close_unused=(\S+)");
                        if (result.Success) afx_att_close_unused = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"fader_azm=(\S+)");
                        if (result.Success && result.Groups[1].Value == "yes") fader_azm = true;

                        result = Regex.Match(testLine, @"fader_win_host=(\S+)");
                        if (result.Success) fader_win_host = result.Groups[1].Value;
                        result = Regex.Match(testLine, @"fader_win_host_name=(\S+)");
                        if (result.Success) getAZMInfo(result.Groups[1].Value);
                        //fader_win_host_name,fader_win_host_login,fader_win_host_password respectively

                        result = Regex.Match(testLine, @"fader_win_host_login=(\S+)");
                        if (result.Success) fader_win_host_login = result.Groups[1].Value;
                        result = Regex.Match(testLine, @"fader_win_host_password=(\S+)");
                        if (result.Success) fader_win_host_password = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"fader_start=(\S+)");
                        if (result.Success) fader_start = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"fader_stop=(\S+)");
                        if (result.Success) fader_stop = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"fader_step=(\S+)");
                        if (result.Success) fader_step = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"fader_bw=(\S+)");
                        if (result.Success) fader_bw = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"fader_root_dir=(.+)$");
                        if (result.Success) fader_root_dir = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"fader_script=(.+)$");
                        if (result.Success) fader_script = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"fader_profile=(.+)$");
                        if (result.Success) fader_profile = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"fader_calibration_script=(.+)$");
                        if (result.Success) fader_calibration_script = result.Groups[1].Value;

                        //ue_control - UI Mode UE Control
                        result = Regex.Match(testLine, @"ue_control=(\S+)");
                        // Set only here; cleanSweep clears it between test cases.
                        if (result.Success && result.Groups[1].Value == "yes") ue_control = true;

                        result = Regex.Match(testLine, @"ue_control_host=(\S+)");
                        if (result.Success) ue_control_host = result.Groups[1].Value;
                        //ue_control_host_name,ue_control_host_login,ue_control_host_password respectively
                        result = Regex.Match(testLine, @"ue_control_host_login=(\S+)");
                        if (result.Success) ue_control_host_login = result.Groups[1].Value;
                        result = Regex.Match(testLine, @"ue_control_host_password=(\S+)");
                        if (result.Success) ue_control_host_password = result.Groups[1].Value;
                        result = Regex.Match(testLine, @"ue_control_port=(\S+)");
                        if (result.Success) ue_control_port = result.Groups[1].Value;

                        // Counts the plugin sessions and turns the plug-in sessions on; their
                        // settings are read later by readParseTestCasePlugins.
                        result = Regex.Match(testLine, @"plug_data_session=");
                        // The marker only has to appear in the line; its value is read later by
                        // readParseTestCasePlugins.
                        if (result.Success)
                        {
                            plug_session_on = true;
                            plugSessionCounter++;
                        }

                        result = Regex.Match(testLine, @"log_service_enable=(\S+)");
                        // A logging service is counted only while loggingOff is unchecked;
                        // populateWinHostsList uses this count to bound its walk over
                        // log_service_host.
                        if (result.Success && result.Groups[1].Value == "yes" && !loggingOff.Checked) loggingCounter++;

                        // A line such as "&Band=7" adds a pList row "Band" with subitem "7"; \S+
                        // is greedy, so "&a=b=c" gives name "a=b" and value "c".
                        result = Regex.Match(testLine, @"&(\S+)=(\S+)");
                        if (result.Success)
                        {
                            pList.Items.Add(result.Groups[1].Value);
                            pList.Items[pList.Items.Count - 1].SubItems.Add(result.Groups[2].Value);
                        }
                    }
                }
                // Close is reached only when the whole file is read. Any exception, including one
                // from opening the file or from the get*Info calls, jumps to the catch, which only
                // prints a read error.
                testReader.Close();
                #endregion
            }
            catch
            {
                textBox5.Paste(CRLF + testCase + " : Read Error" + CRLF);
            }
            #endregion data from Linux Complete
        }
        #endregion readParseTestCase

        #region readParseTestCasePlugins

        /// <summary>
        /// Reads one plug-in session's settings. The first loop moves the reader past the
        /// session-th plug_data_session marker, counting from zero. The second loop continues from
        /// that point and reads plug_data_* keys until the next marker or the end of the file.
        /// </summary>
        private void readParseTestCasePlugins(string testCasePlugin, int session)
        {
            try
            {
                string testLine;
                Match result;
                StreamReader testPluginReader = new StreamReader(testCasePlugin);
                // Only these four strings are cleared. The other plug_session fields keep values
                // from an earlier session if the block leaves them out.
                plug_session_data_server_string = "";
                plug_session_data_client_string = "";
                plug_session_data_server_string_append = "";
                plug_session_data_client_string_append = "";

                //PlugIn sessions control
                int count = 0;
                while ((testLine = testPluginReader.ReadLine()) != null)
                {
                    if (testLine.Trim().Length > 0 && testLine.Trim().Substring(0, 1) != "#")
                    {
                        result = Regex.Match(testLine, @"plug_data_session=(\S+)");
                        if (result.Success)
                        {
                            // For session 1, the first marker only raises count to 1 and the
                            // second marker is taken. If session is not below the number of
                            // markers, this loop reaches the end of the file, the second loop
                            // reads nothing, and plug_session_script_name keeps its previous
                            // value.
                            if (count == session)
                            {
                                plug_session_script_name = result.Groups[1].Value;
                                break;
                            }
                            count++;
                        }

                    }
                }

                count = 0;
                while ((testLine = testPluginReader.ReadLine()) != null)
                {
                    if (testLine.Trim().Length > 0 && testLine.Trim().Substring(0, 1) != "#")
                    {
                        // Reaching the next session's marker ends this block.
                        result = Regex.Match(testLine, @"plug_data_session=(\S+)");
                        if (result.Success)
                        {
                            break;
                        }
                        //Plugin Console configuartion LINUX
                        result = Regex.Match(testLine, @"plug_data_iperf_log=(\S+)");
                        if (result.Success) plug_session_data_iperf_log = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"plug_data_multistream=(\S+)");
                        if (result.Success) plug_session_data_multistream = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"plug_data_client_host_name=(\S+)");
                        // Host names are passed to getPlugClientInfo and getPlugServerInfo as soon
                        // as they are read.
                        if (result.Success) getPlugClientInfo(result.Groups[1].Value);

                        result = Regex.Match(testLine, @"plug_data_server_host_name=(\S+)");
                        if (result.Success) getPlugServerInfo(result.Groups[1].Value);

                        result = Regex.Match(testLine, @"plug_data_direction=(\S+)");
                        if (result.Success) plug_session_data_direction = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"plug_data_rate=(\S+)");
                        if (result.Success) plug_session_data_rate = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"plug_data_packet_length=(\S+)");
                        if (result.Success) plug_session_data_packet_length = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"plug_data_protocol=(\S+)");
                        if (result.Success) plug_session_data_protocol = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"plug_data_duration=(\S+)");
                        if (result.Success) plug_session_data_duration = result.Groups[1].Value;

                        // As in readParseTestCase, (.+)$ keeps the whole command text, spaces
                        // included.
                        result = Regex.Match(testLine, @"plug_data_server_string=(.+)$");
                        if (result.Success) plug_session_data_server_string = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"plug_data_client_string=(.+)$");
                        if (result.Success) plug_session_data_client_string = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"plug_data_server_string_append=(.+)$");
                        if (result.Success) plug_session_data_server_string_append = result.Groups[1].Value;

                        result = Regex.Match(testLine, @"plug_data_client_string_append=(.+)$");
                        if (result.Success) plug_session_data_client_string_append = result.Groups[1].Value;
                    }
                }
                testPluginReader.Close();
            }
            catch
            {
                // An open or read failure only prints a message, and the plug-in fields keep
                // whatever was set before the failure.
                textBox5.Paste(CRLF + testCasePlugin + " : Read Error" + CRLF);
            }

        }
        #endregion PluginReadnParse
    }

    #endregion TelnetFormClass
}

/*
 * Drives remote hosts over telnet from worker threads and writes their progress into the form's
 * text boxes, sending every UI update through Invoke because these methods run off the UI thread.
 * Each worker opens a Terminal on port 23, logs in by waiting for the login and password prompts,
 * and then runs commands one at a time, waiting for the shell prompt after each. The workers
 * coordinate only through shared form fields: atten_script_ended stops every loop,
 * log_service_thread[index] marks a logging worker as alive, and iperf_ready_c and iperf_ready_s
 * form a start/stop handshake between the iperf client loop and the packet-capture loop.
 * univClient is the client thread's body: it logs in through telnet_Client, runs the iperf loop
 * for the host type, then waits for the plugin and logging threads before handing control back to
 * the UI. A directory tree helper fills a TreeView from the file system.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace iRunner
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        #region Method univClient  CLIENT- Method for all client requests

        public void telnetWinWS(Object args)
        {
            // args must be a boxed int index into the parallel log_service_* arrays, which supply
            // this worker's host, credentials, folder, capture command and timeout; any other type
            // throws before the thread flag is set.
            int index = (int)args;
            // The prompt '>' is the marker waited for after every command before the next one is
            // sent, and CTRLC is what stops each capture.
            string ws_host     = log_service_host[index],
                   ws_login    = log_service_host_login[index],
                   ws_password = log_service_host_password[index],
                   ws_cmd_end  = CTRLC,
                   ws_logging_dir = log_service_dir[index],
                   ws_cmd      = log_service_script[index],
                   telnet_prompt = ">";

            Terminal tn = null;

            Match matches;

            // The flag is set before connecting so that univClient's logging wait, which polls
            // log_service_thread for indexes below loggingCounter, counts this worker as running;
            // it is cleared again before each return below.
            log_service_thread[index] = true;
            this.Invoke(new MethodInvoker(delegate
            {
                WinWSTextBox.Paste("Connected..." + CRLF);
            }));


            try
            {
                // The timeout comes from a per-service string; a non-numeric value makes
                // Int32.Parse throw, which lands in the catch below and ends the whole run.
                tn = new Terminal(ws_host, 23, Int32.Parse(log_service_terminal_timeout[index]), 80, 40);
                tn.Connect();
                this.Invoke(new MethodInvoker(delegate
                {
                    WinWSTextBox.Paste("Connected..." + CRLF);
                }));
                tn.WaitForString("login:");
                this.Invoke(new MethodInvoker(delegate()
                {
                }));
                // Clearing the virtual screen after each prompt makes the next wait match fresh
                // output instead of the prompt already seen.
                tn.VirtualScreen.CleanScreen();
                tn.SendResponse(ws_login, true);

                tn.WaitForString("password:");
                this.Invoke(new MethodInvoker(delegate()
                {
                }));
                tn.SendResponse(ws_password, true);

                // A null from WaitForString is treated as the shell prompt never appearing after
                // the password, that is, a failed login.
                if (tn.WaitForString(telnet_prompt) == null)
                {
                    this.Invoke(new MethodInvoker(delegate()
                    {
                        WinWSTextBox.Paste(CRLF + "TSHARK_PC TELNET LOGIN ERROR *******");
                        WinWSTextBox.Paste(CRLF + "TSHARK THREAD EXIT");
                    }));

                    tn.Close();
                    // Setting atten_script_ended on a failed login stops every other loop that
                    // polls it, not just this worker.
                    atten_script_ended = true;
                    log_service_thread[index] = false;
                    return;
                }

                this.Invoke(new MethodInvoker(delegate()
                {
                }));
                tn.VirtualScreen.CleanScreen();
            }
            catch
            {
                // Any exception during construction, connect or login ends the run the same way as
                // a refused login; tn is still null if the constructor threw, hence the null check
                // before Close.
                this.Invoke(new MethodInvoker(delegate()
                {
                    WinWSTextBox.Paste(CRLF + "TSHARK_PC TELNET LOGIN ERROR *******");
                    WinWSTextBox.Paste(CRLF + "TSHARK THREAD EXIT");
                }));

                if (tn != null) tn.Close();
                atten_script_ended = true;
                log_service_thread[index] = false;
                return;
            }

            // A bare carriage return and prompt wait resynchronise the session before the
            // directory commands.
            tn.SendResponse("\r", true);
            tn.WaitForString(telnet_prompt);

            {

                // The pattern finds the first character followed by a colon, e.g. 'D:\logs' yields
                // 'D:', which is sent alone to switch drive before chdir; with no colon in the
                // path the current drive is kept.
                matches = Regex.Match(ws_logging_dir, "(.:)");
                if (matches.Success) tn.SendResponse(matches.Groups[1].Value, true);


                this.Invoke(new MethodInvoker(delegate
                {
                }));

                // chdir, mkdir logFolder, then chdir into it, so the capture files land in a
                // per-run folder under ws_logging_dir; each command waits for the prompt so they
                // run in order.
                tn.SendResponse("chdir " + ws_logging_dir, true);
                tn.WaitForString(telnet_prompt);

                this.Invoke(new MethodInvoker(delegate
                {
                    WinWSTextBox.Paste(CRLF + "mkdir " + logFolder);
                }));

                tn.SendResponse("mkdir " + logFolder, true);
                tn.WaitForString(telnet_prompt);

                tn.SendResponse("chdir " + logFolder, true);
                tn.WaitForString(telnet_prompt);
            }

            this.Invoke(new MethodInvoker(delegate
            {
                WinWSTextBox.Paste(CRLF + "TSHARK READY");
            }));

            // Each pass of this loop is one test step, paced by iperf_ready_c, which
            // startLinClient sets just after launching iperf and clears when that iperf run is
            // stopped.
            while (!atten_script_ended)
            {
                // Polling every 10 ms keeps the capture start close to the moment iperf starts.
                while (iperf_ready_c==false &&  !atten_script_ended) { Thread.Sleep(10);}
                // No capture once the run has ended: it would overwrite the last step's pcap.
                if (atten_script_ended) break;

                // The file name is quoted and built when the step starts, e.g. command 'cap', name
                // 'TC1', title 'Up' and atten_string '20' send: cap "TC1-Up.20dB.pcap", so each
                // attenuation step gets its own file.
                tn.SendResponse(ws_cmd + " " + @"""" + testCaseName + "-" + testCaseTitle + "." + atten_string+"dB" + ".pcap" + @"""", true);

                this.Invoke(new MethodInvoker(delegate
                {
                    WinWSTextBox.Paste(CRLF + "TSHARK START");
                }));

                // Polls every 500 ms while iperf runs; the capture keeps going until the client
                // clears iperf_ready_c or the run ends.
                while (iperf_ready_c && !atten_script_ended) { Thread.Sleep(500);}

                // CTRLC interrupts the capture command and the prompt wait confirms the shell is
                // back before the next step.
                tn.SendResponse(ws_cmd_end, true);
                tn.WaitForString(telnet_prompt);

                this.Invoke(new MethodInvoker(delegate
                {
                    WinWSTextBox.Paste(CRLF + "TSHARK STOP");
                }));

                tn.VirtualScreen.CleanScreen();
            }

            // Reached only once atten_script_ended is set; clearing the thread flag lets
            // univClient finish waiting on the logging workers.
            tn.Close();
            this.Invoke(new MethodInvoker(delegate
            {
                WinWSTextBox.Paste(CRLF + "TSHARK THREAD EXIT");
            }));
            log_service_thread[index] = false;
        }

        /// <summary>
        /// Replaces the tree's contents with a single root node for path; errors from DirectoryInfo
        /// on a missing or unreadable folder propagate to the caller.
        /// </summary>
        private void PopulateTestDirectory(System.Windows.Forms.TreeView treeView, string path)
        {
            treeView.Nodes.Clear();
            var rootDirectoryInfo = new DirectoryInfo(path);
            treeView.Nodes.Add(CreateDirectoryNode(rootDirectoryInfo));
        }

        /// <summary>
        /// Recursive: at each level the subfolders are added first, each fully expanded, then the
        /// file names; node text is the bare name, not the full path.
        /// </summary>
        private static TreeNode CreateDirectoryNode(DirectoryInfo directoryInfo)
        {
            var directoryNode = new TreeNode(directoryInfo.Name);
            foreach (var directory in directoryInfo.GetDirectories())
                directoryNode.Nodes.Add(CreateDirectoryNode(directory));
            foreach (var file in directoryInfo.GetFiles())
                directoryNode.Nodes.Add(new TreeNode(file.Name));
            return directoryNode;
        }
 
        /// <summary>
        /// Uses the same login and drive/chdir/mkdir sequence as telnetWinWS, but instead of a
        /// capture loop it runs three scripts once and then exits.
        /// </summary>
        public void telnetENBLogging(Object args)
        {
            int index = (int)args;
            string
                  logging_host = log_service_host[index],
                  logging_login = log_service_host_login[index],
                  logging_password = log_service_host_password[index],
                  logging_prompt = @">",
                  logging_dir = log_service_dir[index],

                  logging_script_file = log_service_script[index];

            string f = "";
            Terminal tn = null;
            Match matches;


            log_service_thread[index] = true;
            this.Invoke(new MethodInvoker(delegate
            {
                WinWSTextBox.Paste("Start Windows telnet" + CRLF);
                WinWSTextBox.Paste("Connect..." + CRLF);
            }));


            try
            {
                tn = new Terminal(logging_host, 23, Int32.Parse(log_service_terminal_timeout[index]), 80, 40);
                tn.Connect();
                this.Invoke(new MethodInvoker(delegate
                {
                    WinWSTextBox.Paste("Connected..." + CRLF);
                }));
                tn.WaitForString("login:");
                this.Invoke(new MethodInvoker(delegate()
                {
                }));
                tn.VirtualScreen.CleanScreen();
                tn.SendResponse(logging_login, true);

                tn.WaitForString("password:");
                this.Invoke(new MethodInvoker(delegate()
                {
                }));
                tn.SendResponse(logging_password, true);

                if (tn.WaitForString(logging_prompt) == null)
                {
                    this.Invoke(new MethodInvoker(delegate()
                    {
                        WinWSTextBox.Paste(CRLF + "ENB Loggin TELNET LOGIN ERROR *******");
                        WinWSTextBox.Paste(CRLF + "ENB Logging THREAD EXIT");
                    }));

                    tn.Close();
                    atten_script_ended = true;
                    log_service_thread[index] = false;
                    return;
                }

                this.Invoke(new MethodInvoker(delegate()
                {
                }));
                tn.VirtualScreen.CleanScreen();
            }
            catch
            {
                this.Invoke(new MethodInvoker(delegate()
                {
                    WinWSTextBox.Paste(CRLF + "ENB Logging TELNET LOGIN ERROR *******");
                    WinWSTextBox.Paste(CRLF + "ENB Logging THREAD EXIT");
                }));
                if (tn != null) tn.Close();
                atten_script_ended = true;
                log_service_thread[index] = false;
                return;
            }


            tn.SendResponse("\r", true);
            tn.WaitForString(logging_prompt);

            // Unlike the capture worker, this one does not chdir into logFolder; the logging
            // script is given that folder as an argument at the end.
            matches = Regex.Match(logging_dir, "(.:)");
            if (matches.Success) tn.SendResponse(matches.Groups[1].Value, true);

            this.Invoke(new MethodInvoker(delegate
            {
            }));

            tn.SendResponse("chdir " + logging_dir, true);
            tn.WaitForString(logging_prompt);

            this.Invoke(new MethodInvoker(delegate
            {
                WinWSTextBox.Paste(CRLF + "mkdir " + logFolder);
            }));

            tn.SendResponse("mkdir " + logFolder, true);
            tn.WaitForString(logging_prompt);

            this.Invoke(new MethodInvoker(delegate
            {
                    WinWSTextBox.Paste("ENB Log Start" + CRLF);
            }));

            // An empty line and a prompt wait make sure the shell is idle before the first script
            // is sent.
            f = "";
            tn.SendResponse(CRLF, false);
            tn.WaitForString(logging_prompt);
            tn.SendResponse("enable_ssh.pl", true);

            // The script's result, DONE or FAIL (waited for up to 10 time units), is kept so it can
            // be shown ahead of the next step. The screen is cleared so the next wait cannot match
            // it again.
            f = tn.WaitForRegEx("DONE|FAIL", 10);
            tn.VirtualScreen.CleanScreen();

            this.Invoke(new MethodInvoker(delegate
            {
                    WinWSTextBox.Paste(f + "enable_rnd_ports.pl");
            }));

            // The screen cleared after the first script keeps that script's DONE from satisfying
            // this second wait.
            tn.SendResponse("enable_rnd_ports.pl", true);
            f = tn.WaitForRegEx("DONE|FAIL", 10);
            tn.VirtualScreen.CleanScreen();

            this.Invoke(new MethodInvoker(delegate
            {
                    WinWSTextBox.Paste(f + "C:\\MYLOG\\TCSB\\ddragon.pl");
            }));

            // The logging script receives the full per-run folder with a trailing backslash, e.g.
            // dir 'C:\LOG' and logFolder 'run1' give 'C:\LOG\run1\', and it gets a longer wait of
            // 15 units.
            tn.SendResponse(logging_script_file + " " + logging_dir + "\\" + logFolder + "\\", true);
            f = tn.WaitForRegEx("DONE|FAIL", 15);

            this.Invoke(new MethodInvoker(delegate
            {
                    WinWSTextBox.Paste("DONE" + CRLF);
            }));
            // Clearing the flag lets univClient's logging wait move on.
            log_service_thread[index] = false;
        }

        /// <summary>
        /// Disables timer1, connects, logs in, optionally calibrates, runs the iperf loop for the
        /// host type, then waits for the iperf, plugin and logging threads before clicking button1
        /// to hand the end of the run back to the UI.
        /// </summary>
        public void univClient()
        {
            int screenHeight=30;

            #region Start Client Telnet (LINUX ONLY)

            #region Setup Terminal Varables
            String host = data_client_host;

            Terminal tn;

            this.Invoke(new MethodInvoker(delegate
            {
                    // timer1 is the iperf watchdog that startLinClient arms for each step; it
                    // stays off until that happens.
                    timer1.Enabled=false;
            }));

            screenHeight = 30;
            // Windows clients get a shorter virtual screen (10 rows) than Linux clients (30).
            if (data_client_host_type == "Win")
            {
                screenHeight = 10;
            }

            // data_client_host_type picks the screen height here and later the prompt and the
            // iperf routine; a value other than 'Win' or 'Lin' logs in with '>' and skips the
            // iperf start.
            tn = new Terminal(host, 23, Int32.Parse(term_client_timeout), 80, screenHeight);

            #endregion

            #region LINUX CLIENT

            bool store_telnet_status = false;



            // Windows hosts are rate-limited: winHostHash holds a session count per host, guarded
            // by mymutex, and a login proceeds only while the stored count is at most
            // maxTelnetPreloginSessions; with a limit of 2, counts 0, 1 and 2 all proceed, so up
            // to three logins can hold slots at once.
            if (data_client_host_type == "Win")
            {
                bool waitForOpenSlot;
                waitForOpenSlot = true;

                try
                {
                    int openHostSlot;

                        while (waitForOpenSlot)
                        {
                            // The host must already have an entry, because a missing key makes the
                            // unboxing cast throw, which is reported as a sync error; on both
                            // branches the mutex is released before sleeping or leaving, and
                            // Remove then Add rewrites the count while it is held.
                            mymutex.WaitOne();
                            openHostSlot = (int)winHostHash[host];
                            if (openHostSlot > maxTelnetPreloginSessions)
                            {
                                mymutex.ReleaseMutex();
                                Thread.Sleep(50);
                            }
                            else
                            {
                                winHostHash.Remove(host);
                                winHostHash.Add(host, ++openHostSlot);
                                mymutex.ReleaseMutex();
                                waitForOpenSlot = false;
                            }
                        }


                    tn.Connect();
                    this.Invoke(new MethodInvoker(delegate() { ClientTextBox.Paste("Connected..." + CRLF); }));
                    store_telnet_status = telnet_Client(tn);

                    // The slot is handed back right after telnet_Client returns, so it covers
                    // connect and login only, not the test run.
                    giveBackHostSlot(host);




                }
                catch
                {
                    this.Invoke(new MethodInvoker(delegate()
                    {
                        ClientTextBox.Paste(CRLF + "EXCEPTION: Telnet Sync Error: univClient()");
                    }));
                    // A slot taken above is given back, as after a login.
                    if (!waitForOpenSlot) giveBackHostSlot(host);
                    // A failed Windows connect or login ends the whole run through
                    // atten_script_ended and returns before any of the waits below.
                    atten_script_ended = true;
                    return;
                }

            }
            else
            {
                // Non-Windows hosts connect with no slot limit.
                tn.Connect();
                this.Invoke(new MethodInvoker(delegate() { ClientTextBox.Paste("Connected..." + CRLF); }));
                store_telnet_status = telnet_Client(tn);
            }

            //if UE Plugin is on, wait for UE telnet setup complete
            if (plug_session_on && plugSessionCounter > 0)
            {
                //checking left telnet thread of UE
                this.Invoke(new MethodInvoker(delegate()
                {
                    ClientTextBox.Paste(CRLF + "Check PLUGIN Telnet status"+CRLF);
                }));

                // Waits until every plugin session reports both server and client telnet ready:
                // the flag starts true on each pass and is ANDed across sessions, so a single
                // session that is not ready keeps the loop going; atten_script_ended breaks out
                // early.
                bool telnet_ready = false;
                while (telnet_ready == false & !atten_script_ended)
                {
                    telnet_ready = true;
                    Thread.Sleep(200);
                    for (int kk = 0; kk < plugSessionCounter; kk++)
                    {
                        telnet_ready = telnet_ready & plugin_server_telnet_ready[kk];
                        telnet_ready = telnet_ready & plugin_client_telnet_ready[kk];
                    }
                }
            }

            // Calibration runs only after a successful login and only while calibrationScriptEnded
            // is false; 'dl' uses calibClientLin, any other direction calibClientWin.
            if (store_telnet_status && !calibrationScriptEnded)
            {
                if (data_direction == "dl")// for hz location this is correct backward same baseLine
                    calibClientLin(tn);
                else
                    calibClientWin(tn);
            }

            if (store_telnet_status)
            {
                
                    switch (data_client_host_type)
                    {
                        case "Win":
                            startWinClient(tn);
                            break;
                        case "Lin":
                            startLinClient(tn);
                            break;
                        default:
                            break;
                    }
                
            }

            //Wait untel iperf is completed
            tn.SendResponse(CTRLC, false);

            while (srThreadRunning || ctrlThreadRunning) Thread.Sleep(200);

            //if UE Plugin is on, wait for the UE plugin threads to exit
            if (plug_session_on && plugSessionCounter > 0)
            {
                this.Invoke(new MethodInvoker(delegate()
                {
                    ClientTextBox.Paste(CRLF + "WAIT FOR PLUGINS TO EXIT");
                }));

                // ORs the plugin thread flags together, so the loop repeats every 200 ms while any
                // client or server plugin thread is still marked running; unlike the ready wait,
                // it does not stop on atten_script_ended.
                bool telnet_exit_test = true;
                while (telnet_exit_test == true)
                {
                    telnet_exit_test = false;
                    Thread.Sleep(200);
                    for (int kk = 0; kk < plugSessionCounter; kk++)
                    {
                        telnet_exit_test |= plugin_client_thread[kk];
                        telnet_exit_test |= plugin_server_thread[kk];
                    }
                }

                this.Invoke(new MethodInvoker(delegate()
                {
                    ClientTextBox.Paste(CRLF + "PLUGINS ENDS");
                }));
            }


            //wait for all logging to end

            if (loggingCounter > 0)
            {
                this.Invoke(new MethodInvoker(delegate()
                {
                    ClientTextBox.Paste(CRLF + "WAIT FOR LOGGING TO EXIT");
                }));


                // Same pattern over log_service_thread for indexes below loggingCounter, which
                // telnetWinWS and telnetENBLogging clear before each return, so this waits for
                // every logging worker.
                bool log_exit_test = true;

                while (log_exit_test == true)
                {
                    log_exit_test = false;
                    Thread.Sleep(200);
                    for (int kk = 0; kk < loggingCounter; kk++)
                    {
                        log_exit_test |= log_service_thread[kk];
                    } 
                }

                this.Invoke(new MethodInvoker(delegate()
                {
                    ClientTextBox.Paste(CRLF + "LOGGING ENDS");
                }));
            }

            // script_end_timeout is in seconds, e.g. 5 gives a 5000 ms pause before the UI is
            // reset.
            Thread.Sleep(script_end_timeout * 1000);

            try
            {
            //Program Exit can cause the thread to error
                this.Invoke(new MethodInvoker(delegate()
                {
                    // button1 is relabelled, enabled and clicked in code, handing the end of the
                    // run to its click handler on the UI thread.
                    button1.Text = "Wait";
                    button1.Enabled = true;

                    if (iperfClientLog != null) iperfClientLog.Close();

                    ClientTextBox.Paste(CRLF + "CLIENT THREAD EXIT" + CRLF);
                    button1.PerformClick();
                }));
            }
            catch (Exception e)
            {
                this.Invoke(new MethodInvoker(delegate
                {
                    ClientTextBox.Paste(CRLF + "EXCEPTION 789877: Telnet Sync Error = " + e.ToString());
                }));

                atten_script_ended = true;
                return;
            }

            tn.Close();
            return;
            #endregion

        }

        /// <summary>
        /// Logs in over an already connected terminal and, for uplink, fetches the UE address; on
        /// any login failure it sets atten_script_ended and returns false, so the caller skips
        /// calibration and the iperf start.
        /// </summary>
        private bool telnet_Client(Terminal tn)
        {
            String client_login = data_client_host_login,
                client_password = data_client_host_password,
                client_command_prompt = @">";


            // The prompt is '>' for Win and '$' for Lin; any other type keeps the '>' default.
            switch (data_client_host_type)
            {
                case "Win":
                    client_command_prompt = ">";
                    break;
                case "Lin":
                    client_command_prompt = "$";
                    break;

            }

            try
            {
                tn.WaitForString("login:");
                this.Invoke(new MethodInvoker(delegate() { ClientTextBox.Focus(); }));
                tn.VirtualScreen.CleanScreen();
                tn.SendResponse(client_login, true);

                // The regex accepts both 'Password:' and 'password:'.
                tn.WaitForRegEx("[Pp]assword:");
                this.Invoke(new MethodInvoker(delegate() { ClientTextBox.Focus(); }));
                tn.SendResponse(client_password, true);


                if (tn.WaitForString(client_command_prompt) == null)
                {
                    this.Invoke(new MethodInvoker(delegate()
                    {
                        ClientTextBox.Paste(CRLF + "CLIENT TELNET LOGIN ERROR *******");
                    }));
                    atten_script_ended = true;
                    return false;
                }

                this.Invoke(new MethodInvoker(delegate() { ClientTextBox.Focus(); }));
                tn.VirtualScreen.CleanScreen();
            }
            catch
            {
                this.Invoke(new MethodInvoker(delegate() { ClientTextBox.Paste(CRLF + "CLIENT TELNET LOGIN ERROR *******"); }));
                atten_script_ended = true;
                return false;
            }


            // For uplink, the UE address is fetched through this session, using the Windows fetch
            // for Win and the Linux fetch for every other type; if that fetch succeeds and plugins
            // are on, data_ue_endpoint_ip is copied into each plugin session on the same host
            // whose UE IP is still empty.
            if (data_direction == "ul")
            {
                this.Invoke(new MethodInvoker(delegate()
                {
                    ClientTextBox.Paste(CRLF + "Get UE_IP Start");
                }));

                switch (data_client_host_type)
                {
                    case "Win":
                        if (fetch_win_ue_ip(tn,0) && plug_session_on)
                        {
                            for (int kk = 0; kk < plugSessionCounter; kk++)
                            {
                                if (plug_session_ue_host_ip_list[kk] == data_client_host)
                                {
                                    if (plug_session_ue_ip_list[kk]=="") plug_session_ue_ip_list[kk] = data_ue_endpoint_ip;
                                }
                            }

                        }
                        break;
                    default:
                        if (fetch_lin_ue_ip(tn,0) && plug_session_on)
                        {
                            for (int kk = 0; kk < plugSessionCounter; kk++)
                            {
                                if (plug_session_ue_host_ip_list[kk] == data_client_host)
                                {
                                    if (plug_session_ue_ip_list[kk] == "") plug_session_ue_ip_list[kk] = data_ue_endpoint_ip;
                                }
                            }

                        }
                        break;
                }

                this.Invoke(new MethodInvoker(delegate()
                {
                    // This line is pasted even when the fetch fails, showing whatever
                    // data_ue_endpoint_ip currently holds.
                    ClientTextBox.Paste(CRLF + "UE_IP:" + data_ue_endpoint_ip);
                }));

            }

            tn.timeoutReceive = 4;  //Revert to original Timeout

            return true;
        }

        /// <summary>
        /// Runs one iperf client per test step until atten_script_ended is set: it waits for the
        /// server side and RF, launches iperf, echoes its output, and stops iperf when the watchdog
        /// fires or once an interval of at least half the duration appears.
        /// </summary>
        private void startLinClient(Terminal tn)
        {
          
        //Host Linux Client iperf start

            string client_command_prompt = "$", iperf_ue_command, output_str = "";
            string[] output;
            MethodInvoker miEnableStop ;
             
            MethodInvoker miIperfRunning = null;
            MethodInvoker miErrorOutput = null;
            MethodInvoker miClientLine = null;
            MethodInvoker miIperfStop = null;
            MethodInvoker miRfReady = null;
            MethodInvoker miTimerStop = null;


            while (preset_Complete==false) Thread.Sleep(500);

            // Downlink targets the UE address and any other direction the EPC address; this is the
            // iperf destination.
            if (data_direction == "dl")
            {
                iperf_ue_command = data_ue_endpoint_ip;
            }
            else
            {
                iperf_ue_command = data_epc_endpoint_ip;
            }
         

            while (!atten_script_ended)
            {
                // Each step starts by interrupting anything still running and waiting for '$', so
                // the shell is idle.
                tn.SendResponse(CTRLC, false);
                tn.WaitForString(client_command_prompt);
                

                // Waits for iperf_ready_s, checking once a second whether the run has ended.
                while (!iperf_ready_s)
                {
                    if (atten_script_ended) return;
                    Thread.Sleep(1000);
                }
                string j_iperf_mbits2 = data_rate;
                // adjusted_rate overrides data_rate only when it is positive and data_rate is
                // non-empty, e.g. 20 becomes ' -b20M'; otherwise data_rate is inserted verbatim.
                if (adjusted_rate > 0 && data_rate != "") j_iperf_mbits2 = " -b" + Convert.ToString(adjusted_rate) + "M";

                // Example: client string 'iperf -c', target T, protocol ' -u', length ' -l1400',
                // rate ' -b20M' and duration 30 give 'iperf -c T -i1 -fm -u -l1400 -b20M -t30 '
                // followed by data_client_string_append.
                String iperf_string = data_client_string + " " + iperf_ue_command + " -i1 -fm" +
                                             data_protocol + data_packet_length + j_iperf_mbits2 + " -t" + data_duration +
                                             " " + data_client_string_append;

 
                this.Invoke(new MethodInvoker(delegate()
                {
                    ClientTextBox.Paste(CRLF + iperf_string);
                }));

                //Plugin session will setup RF and create timing flags device

                while (atten_sleep_sem == false)
                {
                    if (atten_script_ended) return;
                    Thread.Sleep(500);
                
                }

                // The delegates are built once and reused across steps; the output delegates read
                // client_log_string when Invoke runs them, and Invoke is synchronous, so each line
                // is pasted before the field is overwritten.
                if (miRfReady == null)
                    miRfReady = delegate()
                    {
                        ClientTextBox.Paste(CRLF + "RF Ready");
                    };
                this.Invoke(miRfReady);

                tn.SendResponse(iperf_string, true);
                if (miIperfRunning == null)
                    miIperfRunning = delegate()
                    {
                        iClientLabel.Text = "IPERF Running";
                    };
                this.Invoke(miIperfRunning);

                // Setting iperf_ready_c is what tells telnetWinWS to start its capture for this
                // step.
                iperf_ready_c = true;

                // The first screen change after launch is echoed whole, and the screen is then
                // cleared so the loop below sees only newer output.
                tn.WaitForChangedScreen();
                output_str = tn.VirtualScreen.Hardcopy().TrimEnd();
                output = output_str.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);


                for (int j = 0; j < output.Length; j++)
                {
                    client_log_string = output[j];
                    
                    // A line equal to one of the three exact ping failure texts is pasted twice:
                    // first marked ERROR PING, then plainly.
                    miErrorOutput = delegate()
                    {
                    //Check to see if there is an error message to have iRunner announce that the test case is not correct.
                        if (client_log_string == "0 packets received, 100% packet loss" ||
                            client_log_string == "PING " + data_epc_endpoint_ip + " (" + data_epc_endpoint_ip + ") 56(84) bytes of data." ||
                            client_log_string == "Request timed out.")
                        {
                            ClientTextBox.Paste(CRLF + "ERROR PING!! Data Error:  " + client_log_string + "  T");
                        }

                            ClientTextBox.Paste(CRLF + client_log_string);
                    };
                    this.Invoke(miErrorOutput);
                }//end For

                tn.VirtualScreen.CleanScreen();

                this.Invoke(new MethodInvoker(delegate()
                {
                    // The watchdog interval is the duration plus 10 seconds, e.g. data_duration
                    // '30' gives 40000 ms; Stop then Start restarts the count with the flag
                    // cleared.
                    timer1.Interval = (int.Parse(data_duration)+10) * 1000;
                    timer1.Stop();
                    client_timer_watchdog = false;
                    timer1.Start();
                }));

                try
                {
                    // Loops on screen changes until iperf_ready_c is cleared by the watchdog or by
                    // the half-duration check below; button1 is re-enabled on each pass so the run
                    // can be stopped by hand.
                    while (iperf_ready_c)
                    {
                            if (atten_script_ended) return;
                            
                            miEnableStop = delegate()
                            {
                                //Must Nuke if it is hung  Get Engr. Buttong Required
                                button1.Enabled = true;
                            };
                            this.Invoke(miEnableStop);
 
                            tn.WaitForChangedScreen();


                        // The watchdog flag is checked only after WaitForChangedScreen returns.
                        if (client_timer_watchdog)
                        {
                            client_timer_watchdog = false;

                            this.Invoke(new MethodInvoker(delegate
                            {
                                timer1.Stop();
                            }));


                            tn.SendResponse(CTRLC, false);
                            tn.WaitForString(client_command_prompt);


                            this.Invoke(new MethodInvoker(delegate
                            {
                                ClientTextBox.Paste(CRLF + "IPERF STOP WATCHDOG");
                                iClientLabel.Text = "IPERF Stop WatchDog";
                                iClientLabel.Update();
                            }));

                            // Clearing both flags ends this step: telnetWinWS stops its capture,
                            // and the next step waits for iperf_ready_s again.
                            iperf_ready_c = false;
                            iperf_ready_s = false;
                        }
                            output_str = tn.VirtualScreen.Hardcopy().TrimEnd();
                            tn.VirtualScreen.CleanScreen();
                            output = output_str.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

                            for (int j = 0; j < output.Length; j++)
                            {
                                client_log_string = output[j];

                                miClientLine = delegate()
                                {

                                    ClientTextBox.Paste(CRLF + client_log_string);

                                }; this.Invoke(miClientLine);

                                // Matches iperf interval text such as '0.0- 1.0' or '0.0-30.0',
                                // capturing the start and end seconds; InvariantCulture keeps '.'
                                // as the decimal point on any locale.
                                Match match_string = Regex.Match(output[j], "(\\d+\\.\\d+)- ?(\\d+\\.\\d+)");
                                if (match_string.Success)
                                {
                                    float start_time = Convert.ToSingle(match_string.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
                                    float end_time = Convert.ToSingle(match_string.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture);

                                    float jj = float.Parse(data_duration);
                                    // With -i1 the per-second lines span 1 s, so only a
                                    // summary-length line passes: with duration 30, '0.0-30.0' (30
                                    // >= 15) stops iperf while '5.0- 6.0' does not.
                                    if (end_time - start_time >= jj / 2)
                                    {
                                        if (miTimerStop == null)
                                            miTimerStop = delegate()
                                            {
                                                timer1.Stop();
                                            };
                                        this.Invoke(miTimerStop);

                                        tn.SendResponse(CTRLC, false);
                                        tn.WaitForString(client_command_prompt);

                                        if (miIperfStop == null)
                                            miIperfStop = delegate()
                                            {
                                                ClientTextBox.Paste(CRLF + "IPERF STOP");
                                                iClientLabel.Text = "IPERF Stop";
                                                iClientLabel.Update();
                                            };
                                        this.Invoke(miIperfStop);

                                        iperf_ready_c = false;
                                        iperf_ready_s = false;
                                    }
                                }
                            }
                    }
                }
                catch(Exception)
                {
                    // Any exception in the read loop ends the whole run and shows the last line
                    // that was handled.
                    this.Invoke(new MethodInvoker(delegate()
                    {
                        ClientTextBox.Paste(CRLF + "client_log_string = " + client_log_string);
                    }));

                        atten_script_ended = true;
                        return;
                }


                System.Threading.Thread.Sleep(2000);


                tn.VirtualScreen.CleanScreen();
                this.Invoke(new MethodInvoker(delegate
                {
                    // After a 2 s pause, the client log is flushed, and the server log too unless
                    // the run has ended.
                    if (iperfClientLog != null) iperfClientLog.Flush();
                    if (iperfServerLog != null && !atten_script_ended) iperfServerLog.Flush();
                }));
                // In the atten_jfw, afx_att_afx, fader_azm or no_rf_control modes the loop repeats
                // and waits for atten_sleep_sem to be set again; otherwise one step is the whole
                // run.
                if (atten_jfw || afx_att_afx || fader_azm || no_rf_control)
                {
                    atten_sleep_sem = false;
                }
                else
                {
                    atten_script_ended = true;
                }
                System.Threading.Thread.Sleep(500);
            }
        }



        #endregion

    }
}

#endregion

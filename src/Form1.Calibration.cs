/*
 * Runs remote command-line sessions through a Terminal object: one thread logs in over telnet and
 * starts trace scripts on request, and four routines drive iperf clients or servers for
 * calibration. telnetTTILogging prepares a folder on the remote host. It then loops on a
 * handshake, starting one trace each time iperf_ready_c rises, until atten_script_ended is set.
 * The calibration routines receive an open Terminal. Each starts iperf, copies new screen lines
 * into a text box and a log file until calibrationScriptEnded is set, then sends Ctrl-C twice and
 * closes the log. A failure raises the shared atten_script_ended flag, and all text-box updates go
 * through Invoke.
 */
using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Threading;

namespace iRunner
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Thread body for one logging slot: args is a boxed int that indexes the parallel
        /// log_service_* arrays. log_service_thread[index] is set true on entry and set back to
        /// false on each exit path shown here.
        /// </summary>
        public void telnetTTILogging(Object args)
        {
            int index = (int)args;
            string host = log_service_host[index];
            string login = log_service_host_login[index];
            string password = log_service_host_password[index];
            string logging_dir = log_service_dir[index];
            string script = log_service_script[index];
            string core = "";
            string logging_duration = "";
            string logging_delay = "";

            // The three keys must appear in this order. For example "Core:0,1 Duration:30 Delay:5"
            // gives core "0,1", logging_duration "30" and logging_delay "5". Without a match the
            // values stay empty, and int.Parse of the empty delay later throws into the second
            // catch, which ends the session.
            Match matchArguments = System.Text.RegularExpressions.Regex.Match(log_service_arguments[index], "Core:(\\d+,\\d+).*?Duration:(\\d+).*?Delay:(\\d+)");
            if (matchArguments.Success)
            {
                core = matchArguments.Groups[1].Value;
                logging_duration = matchArguments.Groups[2].Value;
                logging_delay = matchArguments.Groups[3].Value;
            }

            string logging_command = "";


            // The Windows shell prompt '>' is what each setup command waits for before the next
            // one is sent.
            string loginText = ">";
            log_service_thread[index] = true;
            this.Invoke((MethodInvoker)(() => { WinWSTextBox.Paste("Start Windows telnet" + CRLF); }));
            this.Invoke((MethodInvoker)(() => { WinWSTextBox.Paste("Connect..."  + CRLF); }));
            Terminal tn = null;

            try
            {
                // Port 23 is fixed. The timeout string is parsed here, so a non-numeric value
                // throws and is handled by the catch below.
                tn = new Terminal(host, 23, int.Parse(log_service_terminal_timeout[index]), 80, 40);
                tn.Connect();
                this.Invoke((MethodInvoker)(() => { WinWSTextBox.Paste("Connected..." + CRLF); }));
                // wait for the login prompt and enter the login id
                tn.WaitForString("login:");
                this.Invoke((MethodInvoker)(() => { WinWSTextBox.Paste("login id = " + login + CRLF); }));
                tn.VirtualScreen.CleanScreen();
                tn.SendResponse(login, true);

                // wait for the password prompt and enter the password
                tn.WaitForString("password:");
                this.Invoke((MethodInvoker)(() => { WinWSTextBox.Paste("Password = ********" + CRLF); }));
                tn.SendResponse(password, true);
                // Only the wait after the password is checked. A null result counts as a failed
                // login, so the session is closed and the shared run flag is raised.
                if (tn.WaitForString(loginText) == null)
                {
                    this.Invoke((MethodInvoker)(() =>
                    {
                        WinWSTextBox.Paste(CRLF + "TTI Loggin TELNET LOGIN ERROR *******");
                        WinWSTextBox.Paste(CRLF + "TTI Logging THREAD EXIT");
                    }));
                    tn.Close();
                    atten_script_ended = true;
                    log_service_thread[index] = false;
                    return;
                }
                this.Invoke((MethodInvoker)(() => { WinWSTextBox.Paste("Login PASSED" + CRLF); }));
                tn.VirtualScreen.CleanScreen();
            }
            catch
            {
                // Any exception while connecting or logging in ends the thread in the same way. tn
                // is still null if the constructor threw, hence the null check before Close.
                this.Invoke((MethodInvoker)(() =>
                {
                    WinWSTextBox.Paste(CRLF + "TTI Logging TELNET LOGIN ERROR *******");
                    WinWSTextBox.Paste(CRLF + "TTI Logging THREAD EXIT");
                }));
                if (tn != null) tn.Close();
                atten_script_ended = true;
                log_service_thread[index] = false;
                return;
            }
            try
            {
                // A bare line break brings up a fresh prompt. The two setup scripts are then sent
                // back to back without waiting, and the next line break and wait resynchronise on
                // the prompt.
                tn.SendResponse(CRLF, false);
                tn.WaitForString(loginText);
                tn.SendResponse("enable_ssh.pl", true);
                this.Invoke((MethodInvoker)(() => { WinWSTextBox.Paste("enable_ssh.pl" + CRLF); }));
                tn.SendResponse("enable_rnd_ports.pl", true);
                this.Invoke((MethodInvoker)(() => { WinWSTextBox.Paste("enable_rnd_ports.pl" + CRLF); }));
                tn.SendResponse(CRLF, false);
                tn.WaitForString(loginText);
                // "(.:)" takes the first character followed by a colon, e.g. "D:\logs" gives "D:".
                // On the Windows shell, chdir alone does not change the current drive, so the
                // drive letter is sent first.
                Match drive = System.Text.RegularExpressions.Regex.Match(logging_dir, "(.:)");
                if (drive.Success)
                    tn.SendResponse(drive.Groups[1].Value, true);
                this.Invoke((MethodInvoker)(() => { WinWSTextBox.Paste("chdir " + logging_dir + CRLF); }));
                tn.SendResponse("chdir " + logging_dir, true);
                tn.WaitForString(loginText);
                // logFolder is created under logging_dir and is the target for the config dump and
                // for every trace file.
                this.Invoke((MethodInvoker)(() => { WinWSTextBox.Paste("mkdir " + logFolder + CRLF); }));
                tn.SendResponse("mkdir " + logFolder, true);
                tn.WaitForString(loginText);
                // The wait accepts DONE or FAIL, with 15 passed as its limit. The match result is
                // not examined, so either outcome continues to the logging loop.
                tn.SendResponse("get_config.pl " + logging_dir + "\\" + logFolder + "\\",true);
                tn.WaitForRegEx("DONE|FAIL",15);
                this.Invoke((MethodInvoker)(() => { WinWSTextBox.Paste("Connection established." + CRLF); }));
                this.Invoke((MethodInvoker)(() => { WinWSTextBox.Paste("TTI Logging READY" + CRLF); }));

                // Handshake with the traffic code: poll every 10 ms until iperf_ready_c is true,
                // start one trace, then poll every 500 ms until it falls. As a result, each rise
                // of the flag produces exactly one trace command.
                while (!atten_script_ended)
                {
                    while (!iperf_ready_c && !atten_script_ended)
                        Thread.Sleep(10);
                    // No trace once the run has ended: it would overwrite the last step's trace.
                    if (atten_script_ended) break;
          
                    // The UI echo is skipped once the form is disposed, but the trace command is
                    // still sent.
                    if (!this.IsDisposed)
                        this.Invoke((MethodInvoker)(() => { WinWSTextBox.Paste("Logging request detected " + (DateTime.Now.ToString("dd_MM_yyyy HH:mm:ss")) + CRLF); }));
                    // The delay is in seconds: "5" gives a 5000 ms sleep before the trace starts.
                    Thread.Sleep(int.Parse(logging_delay) * 1000);
                    // The test case and attenuation fields are read after the delay. For example,
                    // script "run.pl", core "0,1", dir "D:\logs", folder "F", case "T1", title
                    // "Up", atten "10" and duration "30" give "run.pl 0,1 D:\logs\F\T1_Up_10 30".
                    logging_command = script + " " + core + " " + logging_dir + "\\" + logFolder + "\\" + testCaseName + "_" + testCaseTitle + "_" + atten_string + " " + logging_duration;
                    if (!this.IsDisposed)
                        this.Invoke((MethodInvoker)(() => { WinWSTextBox.Paste(logging_command + "   " + DateTime.Now.ToString("dd_MM_yyyy HH:mm:ss") + CRLF); }));
                    tn.SendResponse(logging_command,true);

                    while (iperf_ready_c && !atten_script_ended)
                        Thread.Sleep(500);
                    tn.VirtualScreen.CleanScreen();
                }
                tn.Close();
                this.Invoke((MethodInvoker)(() => { WinWSTextBox.Paste(CRLF + "TTI Logging THREAD EXIT"); }));
            }
            catch (Exception)
            {
                tn.Close();
                atten_script_ended = true;
            }
            log_service_thread[index] = false;
        }

        /// <summary>
        /// Runs the Linux iperf client on a Terminal owned by the caller; this method sends Ctrl-C
        /// but never closes tn. It polls every 500 ms until the preset is complete or the profile
        /// run has ended. It then interrupts whatever is running, waits for the '$' prompt and
        /// starts the client.
        /// </summary>
        private void calibClientLin(Terminal tn)


        {
            string loginText = "$";
            string previousScreen = null;
            this.Invoke((MethodInvoker)(() => { ClientTextBox.Paste(CRLF + "START CALIBRATION CLIENT LIN"); }));

            while (!preset_Complete && !azm_profile_run_ended) Thread.Sleep(500);

            string iperf_c_endpoint_ip = data_ue_endpoint_ip;
            tn.SendResponse(CTRLC,false);
            tn.WaitForString(loginText);
            // UDP client with 1-second reports in Mbit/s, 1300-byte datagrams, 75 Mbit/s and a
            // 999999-second duration, so it keeps running until the Ctrl-C at the end.
            string iperf_string = "iperf -c " + iperf_c_endpoint_ip + " -i1 -fm -u -l1300 -b75M -t999999";

            this.Invoke((MethodInvoker)(() => { ClientTextBox.Paste(iperf_string + CRLF); }));
            tn.SendResponse(iperf_string, true);

            // Raised only after the iperf command has been sent, so code waiting on it knows
            // traffic has been started.
            azm_calibration_client_started = true;

            // The first screen is copied in full. The inner loop then runs until
            // calibrationScriptEnded, so this outer body normally runs once, and its flush happens
            // after the flag is set.
            while (!calibrationScriptEnded)
            {
                string[] stringSeparators = new string[] { "\n" };
                tn.WaitForChangedScreen();
                previousScreen = tn.VirtualScreen.Hardcopy().TrimEnd();
                string[] splitted = previousScreen.Split(stringSeparators, StringSplitOptions.RemoveEmptyEntries);
                MethodInvoker methodInvokerDelegate = null;
                for (int i = 0; i < splitted.Length; i++)
                {
                    // Invoke is synchronous, so the delegate reads splitted[i] before the loop
                    // advances i.
                    methodInvokerDelegate = delegate { ClientTextBox.Paste(splitted[i] + CRLF); };
                    this.Invoke(methodInvokerDelegate);
                    clientCalibrationLog.WriteLine(splitted[i]);
                }
                tn.VirtualScreen.CleanScreen();
                try
                {
                    while (!calibrationScriptEnded)
                    {
                        // Reading and then clearing the screen each pass means each pass copies
                        // only what appeared since the previous clear, both to the box and to the
                        // log.
                        tn.WaitForChangedScreen();
                        previousScreen = tn.VirtualScreen.Hardcopy().TrimEnd();
                        tn.VirtualScreen.CleanScreen();
                        string[] splitSeparators = new string[] { "\n" };
                        string[] split = previousScreen.Split(splitSeparators, StringSplitOptions.RemoveEmptyEntries);
                        methodInvokerDelegate = null;
                        for (int i = 0; i < split.Length; i++)
                        {
                            methodInvokerDelegate = delegate { ClientTextBox.Paste(split[i] + CRLF); };
                            this.Invoke(methodInvokerDelegate);
                            clientCalibrationLog.WriteLine(split[i]);
                        }
                    }
                }
                catch (Exception e)
                {
                    // splitted is the first screen read before the inner loop. Its last line, if it
                    // has one, is echoed as the last known output before the error text.
                    if (splitted.Length > 0) this.Invoke((MethodInvoker)(() => { ClientTextBox.Paste(splitted[splitted.Length-1] + CRLF); }));
                    this.Invoke((MethodInvoker)(() => { ClientTextBox.Paste(e.Message + CRLF); }));
                    atten_script_ended = true;
                    return;
                }
                this.Invoke((MethodInvoker)(() => { if (clientCalibrationLog != null) clientCalibrationLog.Flush(); }));
            }
            // Two Ctrl-C one second apart stop the iperf client. Because Invoke blocks, the flush
            // on the UI thread finishes before Close runs here.
            tn.SendResponse(CTRLC,false);
            Thread.Sleep(1000);
            tn.SendResponse(CTRLC,false);
            this.Invoke((MethodInvoker)(() => { if (clientCalibrationLog != null) clientCalibrationLog.Flush(); }));
            this.Invoke((MethodInvoker)(() => { ClientTextBox.Update(); }));
            if (clientCalibrationLog != null) clientCalibrationLog.Close();
            this.Invoke((MethodInvoker)(() => { ClientTextBox.Paste(CRLF + "STOP CALIBRATION CLIENT LIN"); }));
        }

        /// <summary>
        /// Windows counterpart of calibClientLin: it uses the '&gt;' prompt, targets
        /// data_epc_endpoint_ip and sends 25 Mbit/s. The screen is not cleared inside the inner
        /// loop, so repeated lines are filtered out there.
        /// </summary>
        private void calibClientWin(Terminal tn)

 
        {
            string loginText = ">";
            string previousScreen = null;
            this.Invoke((MethodInvoker)(() => { ClientTextBox.Paste(CRLF + "START CALIBRATION CLIENT WIN"); }));

            while (!preset_Complete && !azm_profile_run_ended) Thread.Sleep(500);

            string iperf_c_endpoint_ip = data_epc_endpoint_ip;
            tn.SendResponse(CTRLC, false);
            tn.WaitForString(loginText);
            string iperf_string = "iperf -c " + iperf_c_endpoint_ip + " -i1 -fm -u -l1300 -b25M -t999999";

            this.Invoke((MethodInvoker)(() => { ClientTextBox.Paste(iperf_string + CRLF); }));
            tn.SendResponse(iperf_string, true);

            azm_calibration_client_started = true;

            while (!calibrationScriptEnded)
            {
                string[] stringSeparators = new string[] { "\n" };
                tn.WaitForChangedScreen();
                previousScreen = tn.VirtualScreen.Hardcopy().TrimEnd();
                string[] splitted = previousScreen.Split(stringSeparators, StringSplitOptions.RemoveEmptyEntries);
                MethodInvoker methodInvokerDelegate = null;
                for (int i = 0; i < splitted.Length; i++)
                {
                    methodInvokerDelegate = delegate { ClientTextBox.Paste(splitted[i] + CRLF); };
                    this.Invoke(methodInvokerDelegate);
                    clientCalibrationLog.WriteLine(splitted[i]);
                }
                tn.VirtualScreen.CleanScreen();
                try
                {
                    while (!calibrationScriptEnded)
                    {
                        tn.WaitForChangedScreen();
                        // Without TrimEnd or CleanScreen, each hardcopy still holds lines shown
                        // before. The comparison with the previous snapshot below drops them.
                        previousScreen = tn.VirtualScreen.Hardcopy();
                        string[] splitSeparators = new string[] { "\n" };
                        string[] split = previousScreen.Split(splitSeparators, StringSplitOptions.RemoveEmptyEntries);
                        methodInvokerDelegate = null;
                        for (int i = 0; i < split.Length; i++)
                        {
                            // Only lines starting with '[' that contain an interval pass. For
                            // example, "[  3]  1.0- 2.0 sec ..." yields groups "1.0" and "2.0";
                            // the unescaped '.' matches any character.
                            Match m = System.Text.RegularExpressions.Regex.Match(split[i], "^\\[.*?(\\d+.\\d+)-\\s?(\\d+.\\d+)");
                            if (m.Success)
                            {
                                bool previous = false;
                                // A line is a repeat if the previous snapshot holds an identical
                                // line with the same interval.
                                for (int j = 0; j < splitted.Length; j++)
                                {
                                    Match n = System.Text.RegularExpressions.Regex.Match(splitted[j], "(\\d+.\\d+)-\\s?(\\d+.\\d+)");
                                    if (splitted[j] == split[i] && m.Groups[1].Value == n.Groups[1].Value && m.Groups[2].Value == n.Groups[2].Value)
                                    {
                                        previous = true;
                                        break;
                                    }
                                }
                                // A line must also end in "sec", as a finished "... 75.0
                                // Mbits/sec" report does. A report cut off before its units is not
                                // copied.
                                m = System.Text.RegularExpressions.Regex.Match(split[i], "(\\d+.\\d+)-\\s?(\\d+.\\d+).*sec\\s*$");
                                if(!previous && m.Success)
                                {
                                    methodInvokerDelegate = delegate { ClientTextBox.Paste(split[i] + CRLF); };
                                    this.Invoke(methodInvokerDelegate);
                                    clientCalibrationLog.WriteLine(split[i]);
                                }
                                    
                            }
                        }
                        // The current snapshot becomes the comparison set for the next pass, and
                        // the catch below echoes its last line.
                        splitted = split;
                    }
                }
                catch (Exception e)
                {
                    // Because of the reassignment above, splitted here is the most recent snapshot
                    // rather than the first one.
                    if (splitted.Length > 0) this.Invoke((MethodInvoker)(() => { ClientTextBox.Paste(splitted[splitted.Length - 1] + CRLF); }));
                    this.Invoke((MethodInvoker)(() => { ClientTextBox.Paste(e.Message + CRLF); }));
                    atten_script_ended = true;
                    return;
                }
                this.Invoke((MethodInvoker)(() => { if (clientCalibrationLog != null) clientCalibrationLog.Flush(); }));
            }
            tn.SendResponse(CTRLC, false);
            Thread.Sleep(1000);
            tn.SendResponse(CTRLC, false);
            this.Invoke((MethodInvoker)(() => { if (clientCalibrationLog != null) clientCalibrationLog.Flush(); }));
            this.Invoke((MethodInvoker)(() => { ClientTextBox.Update(); }));
            if (clientCalibrationLog != null) clientCalibrationLog.Close();
            this.Invoke((MethodInvoker)(() => { ClientTextBox.Paste(CRLF + "STOP CALIBRATION CLIENT WIN"); }));
        }

        /// <summary>
        /// Starts the Windows iperf UDP server and waits for "server" in its banner. The banner
        /// lines become initial_splitter, the baseline that later snapshots are compared against.
        /// </summary>
        private void calibServerWin(Terminal tn)
        {
            string text = null,iperfText = "server", loginText = ">";
            this.Invoke((MethodInvoker)(() => { ServerTextBox.Paste(CRLF + "START CALIBRATION SERVER WIN"); }));
            tn.VirtualScreen.CleanScreen();
            tn.SendResponse("\r", true);
            tn.WaitForString(loginText);
            tn.SendResponse("iperf -s -u -i1 -fm -l1300", true);
            tn.WaitForString(iperfText);
            text = tn.VirtualScreen.Hardcopy().TrimEnd();
            tn.VirtualScreen.CleanScreen();
            string[] initial_splitter = text.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
            // Each pass copies the lines that are absent from the previous snapshot and not blank,
            // then adopts the snapshot as the new baseline. On the first pass text is the banner
            // itself, so nothing is copied.
            try { 
                while (!calibrationScriptEnded)
                    {
                        string[] splitted =  text.Split(new string[] { "\n" },StringSplitOptions.RemoveEmptyEntries);
                        MethodInvoker methodInvokerDelegate = null;
                        for (int i = 0;i< splitted.Length;i++)
                        {
                            bool previous = false;
                            for (int j = 0; j < initial_splitter.Length;j++)
                            {
                                if(initial_splitter[j] == splitted[i])
                                {
                                    previous = true;
                                    break;
                                }
                            }
                            if (!previous)
                            {
                            Match m = System.Text.RegularExpressions.Regex.Match(splitted[i], "^\\s*$");
                                if (!m.Success)
                                {
                                    serverCalibrationLog.WriteLine(splitted[i]);
                                    methodInvokerDelegate = delegate { ServerTextBox.Paste(splitted[i] + CRLF); };
                                    this.Invoke(methodInvokerDelegate);
                                }
                            }
                        }

                        initial_splitter = splitted;
                        tn.SendResponse("\r",false);
                        tn.WaitForChangedScreen();
                        // The screen is neither trimmed nor cleared here, so old lines come back
                        // and are removed by the comparison above.
                        text = tn.VirtualScreen.Hardcopy();
                    }
            }
            catch (Exception e)
            {
                if (initial_splitter.Length > 0) this.Invoke((MethodInvoker)(() => { ServerTextBox.Paste(initial_splitter[initial_splitter.Length - 1] + CRLF); }));
                this.Invoke((MethodInvoker)(() => { ServerTextBox.Paste(e.Message + CRLF); }));
                atten_script_ended = true;
                return;
            }

            // After the loop the last snapshot is copied whole, including lines already shown.
            // Blank lines are kept out of the text box but still written to the log.
            string[] splitter = text.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
            MethodInvoker methodInvokerDelegate1 = null;
            for (int i = 0; i < splitter.Length; i++)
            {
                Match m0 = System.Text.RegularExpressions.Regex.Match(splitter[i], "^\\s*$");
                if (!m0.Success)
                {
                    methodInvokerDelegate1 = delegate { ServerTextBox.Paste(splitter[i] + CRLF); };
                    this.Invoke(methodInvokerDelegate1);
                }
                serverCalibrationLog.WriteLine(splitter[i]);
            }
            // Two Ctrl-C one second apart stop the server before the log is flushed on the UI
            // thread and then closed.
            tn.SendResponse(CTRLC,false);
            Thread.Sleep(1000);
            tn.SendResponse(CTRLC,false);
            this.Invoke((MethodInvoker)(() => { if(serverCalibrationLog != null)serverCalibrationLog.Flush(); }));
            this.Invoke((MethodInvoker)(() => { ServerTextBox.Update(); }));
            if(serverCalibrationLog != null) serverCalibrationLog.Close();
            this.Invoke((MethodInvoker)(() => { ServerTextBox.Paste(CRLF + "STOP CALIBRATION SERVER WIN"); }));
        }


        /// <summary>
        /// Linux counterpart of calibServerWin: it uses the '$' prompt and keeps only lines
        /// beginning with '['. Repeats are avoided by clearing the screen after each read rather
        /// than by comparing snapshots.
        /// </summary>
        private void calibServerLin(Terminal tn)
        {
            string text = null, iperfText = "server", loginText = "$";
            this.Invoke((MethodInvoker)(() => { ServerTextBox.Paste(CRLF + "START CALIBRATION SERVER LIN"); }));
            tn.VirtualScreen.CleanScreen();
            tn.SendResponse("\r", true);
            tn.WaitForString(loginText);
            tn.SendResponse("iperf -s -u -i1 -fm -l1300", true);
            tn.WaitForString(iperfText);
            text = tn.VirtualScreen.Hardcopy().TrimEnd();
            tn.VirtualScreen.CleanScreen();
            string[] initial_splitter = text.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                while (!calibrationScriptEnded)
                {
                    string[] splitted = text.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    MethodInvoker methodInvokerDelegate = null;
                    for (int i = 0; i < splitted.Length; i++)
                    {
                        // Only bracketed iperf lines pass; prompts and other text are dropped. On
                        // the first pass this filter is applied to the banner captured before the
                        // loop.
                        Match m = System.Text.RegularExpressions.Regex.Match(splitted[i], "^\\[");
                        if (m.Success)
                        {
                            methodInvokerDelegate = delegate { ServerTextBox.Paste(splitted[i] + CRLF); };
                            this.Invoke(methodInvokerDelegate);
                            serverCalibrationLog.WriteLine(splitted[i]);
                        }
                    }
                    tn.SendResponse("\r", false);
                    tn.WaitForChangedScreen();
                    // Trim removes blank space at both ends, and the clear that follows leaves an
                    // empty screen for the next read.
                    text = tn.VirtualScreen.Hardcopy().Trim();
                    tn.VirtualScreen.CleanScreen();
                }
            }
            catch (Exception e)
            {
                if (initial_splitter.Length > 0) this.Invoke((MethodInvoker)(() => { ServerTextBox.Paste(initial_splitter[initial_splitter.Length - 1] + CRLF); }));
                this.Invoke((MethodInvoker)(() => { ServerTextBox.Paste(e.Message + CRLF); }));
                atten_script_ended = true;
                return;
            }

            // The final read is copied once more after the loop. Blank lines are skipped in the
            // text box but still written to the server log.
            string[] splitter = text.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
            MethodInvoker methodInvokerDelegate1 = null;
            for (int i = 0; i < splitter.Length; i++)
            {
                Match m0 = System.Text.RegularExpressions.Regex.Match(splitter[i], "^\\s*$");
                if (!m0.Success)
                {
                    methodInvokerDelegate1 = delegate { ServerTextBox.Paste(splitter[i] + CRLF); };
                    this.Invoke(methodInvokerDelegate1);
                }
                serverCalibrationLog.WriteLine(splitter[i]);
            }
            tn.SendResponse(CTRLC, false);
            Thread.Sleep(1000);
            tn.SendResponse(CTRLC, false);
            this.Invoke((MethodInvoker)(() => { if (serverCalibrationLog != null) serverCalibrationLog.Flush(); }));
            this.Invoke((MethodInvoker)(() => { ServerTextBox.Update(); }));
            if (serverCalibrationLog != null) serverCalibrationLog.Close();
            this.Invoke((MethodInvoker)(() => { ServerTextBox.Paste(CRLF + "STOP CALIBRATION SERVER LIN"); }));
        }
    }
}

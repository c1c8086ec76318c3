/*
 * Reads logging-service settings from the test case file into per-slot arrays, turns iperf server
 * logs into a tab-separated throughput table per attenuation, and runs an iperf server on a remote
 * host over telnet. The throughput methods share the infolog reader field: tputCalculation closes
 * its own reader before the plugin helpers reassign that field, and it closes wlog when the sweep
 * ends. univServer connects and logs in through telnet_Server, starts iperf, and hands the session
 * to startWinServer or startLinServer. It coordinates with the rest of the form through the
 * iperf_ready_s, iperf_ready_c, atten_script_ended and srThreadRunning flags, and it sends every
 * UI update through Invoke.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Threading;
using System.Collections;

namespace iRunner
{   
    public partial class Form1 : Form
    {     
        #region parseLoggingService ------------------------

        /// <summary>
        /// Scans testCase from the top and fills one slot of the log_service_* arrays for each
        /// "log_service_enable=yes" line, until loggingCounter slots are filled or the file ends.
        /// Enabled entries that are not "yes", such as "no" or "Yes", are skipped without using a
        /// slot. The arrays must have at least loggingCounter entries.
        /// </summary>
        private void readParseTestCaseLoggingInfo()
        {
            String inputStr;
            Match m;
            int i = 0;
            // This local hides the infolog field used by the throughput methods, so this parse
            // never touches that shared reader.
            StreamReader infolog = null;

            try
            {
                infolog = new StreamReader(testCase);

                // The i check comes after ReadLine, so one extra line is read once the last slot
                // is filled. With loggingCounter 0, a single line is read and nothing is stored.
                while ((inputStr = infolog.ReadLine()) != null && i < loggingCounter)
                {
                    // The Length test comes first, so Substring(0, 1) never runs on an empty
                    // trimmed line. Only lines read here skip blanks and '#' comments; the
                    // fixed-position reads inside an enabled block take whatever line comes next.
                    if (inputStr.Trim().Length > 0 && (inputStr.Trim().Substring(0, 1) != "#"))
                    {
                        // \S+ stops at the first whitespace, so "log_service_enable=yes  # note"
                        // still gives "yes". The pattern is not anchored, so the key can appear
                        // anywhere on the line.
                        m = Regex.Match(inputStr, @"log_service_enable=(\S+)");
                        if (m.Success)
                        {
                            if (m.Groups[1].Value == "yes")
                            {
                                // After an enabled line, the following lines are read by fixed
                                // position, not by key. A missing or reordered key stores "" for
                                // that slot and pushes every later key one line off. If the file
                                // ends early, ReadLine returns null and Regex.Match throws, which
                                // lands in the catch, which closes the file.
                                inputStr = infolog.ReadLine();
                                // A host_name line hands the name and slot index to getLogHostInfo
                                // and consumes no host, login, password or type lines. That gives
                                // an enabled block of five lines (enable, host_name, dir, script,
                                // arguments) instead of the eight lines of the explicit form.
                                m = Regex.Match(inputStr, @"log_service_host_name=(\S+)");
                                if (m.Success)
                                {
                                    getLogHostInfo(m.Groups[1].Value, i);
                                }
                                else
                                {
                                    // The line has already been consumed, so when it is neither
                                    // host_name nor host the slot gets "" and the next key is read
                                    // from the following line.
                                    m = Regex.Match(inputStr, @"log_service_host=(\S+)");
                                    if (m.Success)
                                    {
                                        log_service_host[i] = m.Groups[1].Value;
                                    }
                                    else
                                        log_service_host[i] = "";
                                    inputStr = infolog.ReadLine();
                                    m = Regex.Match(inputStr, @"log_service_host_login=(\S+)");
                                    if (m.Success)
                                    {
                                        log_service_host_login[i] = m.Groups[1].Value;
                                    }
                                    else
                                        log_service_host_login[i] = "";
                                    inputStr = infolog.ReadLine();
                                    m = Regex.Match(inputStr, @"log_service_host_password=(\S+)");
                                    if (m.Success)
                                    {
                                        log_service_host_password[i] = m.Groups[1].Value;
                                    }
                                    else
                                        log_service_host_password[i] = "";
                                    inputStr = infolog.ReadLine();
                                    m = Regex.Match(inputStr, @"log_service_type=(\S+)");
                                    if (m.Success)
                                    {
                                        log_service_type[i] = m.Groups[1].Value;
                                    }
                                    else
                                        log_service_type[i] = "";
                                }
                                inputStr = infolog.ReadLine();
                                m = Regex.Match(inputStr, @"log_service_dir=(\S+)");
                                if (m.Success)
                                {
                                    log_service_dir[i] = m.Groups[1].Value;
                                }
                                else
                                    log_service_dir[i] = "";
                                inputStr = infolog.ReadLine();
                                // Script and arguments use (.+)$ rather than \S+, so their values
                                // keep spaces: "log_service_arguments=-a 1 -b" stores "-a 1 -b".
                                // The other keys stop at the first space.
                                m = Regex.Match(inputStr, @"log_service_script=(.+)$");
                                if (m.Success)
                                {
                                    log_service_script[i] = m.Groups[1].Value;
                                }
                                else
                                    log_service_script[i] = "";
                                inputStr = infolog.ReadLine();
                                m = Regex.Match(inputStr, @"log_service_arguments=(.+)$");
                                if (m.Success)
                                {
                                    log_service_arguments[i] = m.Groups[1].Value;
                                }
                                else
                                    log_service_arguments[i] = "";
                                // i counts enabled services only, so slot 0 is the first enabled
                                // block even when disabled entries come before it.
                                i++;
                            }
                        }
                    }
                }
                infolog.Close();
            }
            catch
            {
                if (infolog != null) infolog.Close();
                // Any failure lands here, such as a missing file, a block cut short by end of
                // file, or an index past the arrays. Slots filled before the failure keep their
                // values. Paste inserts at the caret of textBox5.
                textBox5.Paste(CRLF + testCase + " : Logging Services Read Error" + CRLF);
            }
        }

        #endregion readParseTestCaseLoggingInfo -------------------------

        #region TPUT Calculation ---------------------

        /// <summary>
        /// Widens the integer sweep bounds to the double overload, so both overloads produce the
        /// same table.
        /// </summary>
        private void tputCalculation(int istart, int istop, int istep)
        {
            tputCalculation((double)istart, (double)istop, (double)istep);
        }

        /// <summary>
        /// Writes a header, then one row per attenuation from istart to istop in steps of istep,
        /// ascending when istart &lt;= istop and descending otherwise. For each value, the rows
        /// whose Set: tag equals that value are averaged from Server.txt and from each plug-in
        /// session file ServerN.txt. wlog must be open on entry and is closed on exit.
        /// </summary>
        private void tputCalculation(double istart, double istop, double istep)
        {
            if (istep == 0)
                istep = 1;/* to prevent possible infinite loop */

            textBox5.AppendText(CRLF + "Start TPUT Calculation" + CRLF);

            String inputStr, Atten, finalRate;
            Match m;

            // Header example with two plug-in sessions, main direction dl, session 1 ul and
            // session 2 dl: "Att\tDL\tUL\tDL-0\tSec\tUL-1\tSec\tDL-2\tSec". Without plug-in
            // sessions and with direction ul it is "Att\tUL\tSec".
            wlog.Write("Att");

            string direction_column;
            // Any data_direction other than "dl", including empty, is labelled and totalled as
            // uplink.
            if (data_direction == "dl")
                direction_column = "\tDL";
            else
                direction_column = "\tUL";                                    

            // Plug-in columns need both plug_session_on and a positive plugSessionCounter. Their
            // number then follows session_list.Length, as it does in every row, so header and rows
            // stay aligned.
            if (plug_session_on && plugSessionCounter > 0)
            {
                wlog.Write("\tDL"+ "\t" + "UL" + direction_column + "-0" + "\t" + "Sec");

                String data_direction_temp;

                for (int i = 0; i < session_list.Length; i++)
                {
                    if (plug_session_ue_direction_list[i] == "dl")
                        data_direction_temp = "\tDL-";
                    else
                        data_direction_temp = "\tUL-";

                    wlog.Write(data_direction_temp + Convert.ToString(i + 1) + "\t" + "Sec");
                }
            }
            else
            {
                wlog.Write(direction_column + "\t" + "Sec");
            }
            wlog.WriteLine("");

            try
            {

                // When istart equals istop, the ascending branch writes exactly one row.
                if (istart <= istop)
                {
                    // Each step is rounded, as the AFX sweep rounds it, so 0.1 steps reach 0.3 and
                    // not 0.30000000000000004, which would skip the last value before istop.
                    for (double atten = istart; atten <= istop; atten = Math.Round(atten + istep, 10))
                    {
                        // Rows are selected by exact text comparison with the log's Set: value.
                        // Group 3 takes digits, an optional dot and at most one more digit. So
                        // atten 10 gives "10" and matches "Set:10", and -60.5 matches "Set:-60.5",
                        // but "Set:10.0" never matches atten 10.
                        Atten = Convert.ToString(atten);

                        int quantity = 0;
                        float throughput = 0;

                        // Server.txt is reopened and read in full for every attenuation, so a
                        // sweep of N steps reads it N times.
                        infolog = new StreamReader(tcFolder + "Server.txt");

                        // The stack serves only as a set of intervals already counted, and
                        // Contains searches it linearly. A new stack per attenuation lets the same
                        // interval text count again under another attenuation.
                        Stack range = new Stack();

                        #region extract from log
                        while ((inputStr = infolog.ReadLine()) != null)
                        {
                            // Group 2 is the rate before "Mbits", for example "12.34" from "12.34
                            // Mbits/sec". In multistream mode "SUM" must appear earlier on the
                            // line, so only the aggregate rows count, not the per-stream rows.
                            if (data_multistream == "yes")
                                m = Regex.Match(inputStr, "SUM.*?(\\d+\\.\\d+-\\s?\\d+\\.\\d+).*?(\\d+\\.?\\d+)\\s+Mbits.?sec.*Set:(-?\\d+\\.?\\d?)");
                            else
                                m = Regex.Match(inputStr, "(\\d+\\.\\d+-\\s?\\d+\\.\\d+).*?(\\d+\\.?\\d+)\\s+Mbits.?sec.*Set:(-?\\d+\\.?\\d?)");

                            if (m.Success && m.Groups[3].Value == Atten)
                            {
                                // Group 1 is the interval text, for example "1.0- 2.0", so an
                                // interval repeated at the same attenuation is summed only once.
                                // The multistream ("SUM") pattern captures the same three groups.
                                if (!range.Contains(m.Groups[1].Value))
                                {
                                    range.Push(m.Groups[1].Value);
                                    // iperf writes a dot whatever the locale, so the rate is
                                    // read with the invariant culture.
                                    throughput += float.Parse(m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture);
                                    quantity++;
                                }
                            }
                        }
                        #endregion

                        // The reader is closed before the plugin helpers run, because they assign
                        // a new reader to the same infolog field and the old one would otherwise
                        // stay open.
                        if (infolog != null) infolog.Close();
                        // This is the mean over distinct intervals: rates 10.5 and 11.5 give 11.0
                        // with quantity 2. With no matching rows, throughput stays 0 and quantity
                        // 0.
                        if (quantity > 0)
                            throughput /= quantity;
                        finalRate = Convert.ToString(throughput);
                        // The regex cuts the text to two decimals without rounding: 11.456 gives
                        // "11.45". Text with fewer than two decimals, such as "11" or "11.5",
                        // fails the match and is written as it stands.
                        m = Regex.Match(Convert.ToString(throughput), "(\\d+\\.\\d\\d)");
                        if (m.Success) finalRate = m.Groups[1].Value;

                        // The main average goes into the DL or UL total by data_direction, and
                        // each session's average adds to the total for its own direction. For
                        // example, main dl 20, session 1 ul 5 and session 2 dl 10 give DL 30 and
                        // UL 5.
                        if (plug_session_on && plugSessionCounter > 0)
                        {
                            float dl_total = 0, ul_total = 0;
                            if (data_direction == "dl")
                                dl_total = throughput;
                            else
                                ul_total = throughput;
                            for (int i = 0; i < session_list.Length; i++)
                            {
                                if (plug_session_ue_direction_list[i] == "dl")
                                    dl_total += pluginPreTputCalculation(tcFolder + "Server" + Convert.ToString(i + 1) + ".txt", plugin_multi_stream[i], atten);
                                else
                                    ul_total += pluginPreTputCalculation(tcFolder + "Server" + Convert.ToString(i + 1) + ".txt", plugin_multi_stream[i], atten);
                            }

                            String strDl, strUl;
                            strDl = Convert.ToString(dl_total);

                            // The totals are summed from the unrounded averages and cut to two
                            // decimals once, here, in the same way as finalRate.
                            m = Regex.Match(strDl, "(\\d+\\.\\d\\d)");
                            if (m.Success) strDl = m.Groups[1].Value;

                            strUl = Convert.ToString(ul_total);

                            m = Regex.Match(strUl, "(\\d+\\.\\d\\d)");
                            if (m.Success) strUl = m.Groups[1].Value;

                            // Row layout follows the header: attenuation, DL total, UL total, main
                            // average, then quantity under "Sec", which is the number of distinct
                            // intervals averaged.
                            wlog.Write(Atten + "\t" + strDl + "\t" + strUl + "\t" + finalRate + "\t" + Convert.ToString(quantity));
                        }
                        else
                        {
                            wlog.Write(Atten + "\t" + finalRate + "\t" + Convert.ToString(quantity));
                        }

                        if (plug_session_on && plugSessionCounter > 0)
                        {
                            for (int i = 0; i < session_list.Length; i++)
                            {
                                // Each session's file is read again here, after
                                // pluginPreTputCalculation read it for the totals. Each call
                                // appends "\trate\tcount", which fills that session's pair of
                                // columns.
                                wlog.Write(pluginTputCalculation(tcFolder + "Server" + Convert.ToString(i + 1) + ".txt", plugin_multi_stream[i], atten));
                            }
                        }

                        // Update repaints the box at once, so the progress list of attenuations
                        // shows while this loop keeps running.
                        textBox5.AppendText(Convert.ToString(atten) + "dB,");
                        textBox5.Update();

                        wlog.WriteLine("");
                    }
                }
                else
                {/* gen up to down atten , ex: -110 ~ -60 */
                    // The descending branch repeats the ascending body step for step, so any
                    // change to the row logic has to be made in both branches. For example, istart
                    // 30, istop 20 and istep 5 give rows 30, 25 and 20.
                    for (double atten = istart; atten >= istop; atten = Math.Round(atten - istep, 10))
                    {
                        Atten = Convert.ToString(atten);

                        int quantity = 0;
                        float throughput = 0;

                        infolog = new StreamReader(tcFolder + "Server.txt");

                        Stack range = new Stack();

                        #region extract from log
                        while ((inputStr = infolog.ReadLine()) != null)
                        {
                            if (data_multistream == "yes")
                                m = Regex.Match(inputStr, "SUM.*?(\\d+\\.\\d+-\\s?\\d+\\.\\d+).*?(\\d+\\.?\\d+)\\s+Mbits.?sec.*Set:(-?\\d+\\.?\\d?)");
                            else
                                m = Regex.Match(inputStr, "(\\d+\\.\\d+-\\s?\\d+\\.\\d+).*?(\\d+\\.?\\d+)\\s+Mbits.?sec.*Set:(-?\\d+\\.?\\d?)");

                            if (m.Success && m.Groups[3].Value == Atten)
                            {
                                if (!range.Contains(m.Groups[1].Value))
                                {
                                    range.Push(m.Groups[1].Value);
                                    throughput += float.Parse(m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture);
                                    quantity++;
                                }
                            }
                        }
                        #endregion

                        if (infolog != null) infolog.Close();
                        if (quantity > 0)
                            throughput /= quantity;
                        finalRate = Convert.ToString(throughput);
                        m = Regex.Match(Convert.ToString(throughput), "(\\d+\\.\\d\\d)");
                        if (m.Success) finalRate = m.Groups[1].Value;

                        if (plug_session_on && plugSessionCounter > 0)
                        {
                            float dl_total = 0, ul_total = 0;

                            if (data_direction == "dl")
                                dl_total = throughput;
                            else
                                ul_total = throughput;
                            for (int i = 0; i < session_list.Length; i++)
                            {
                                if (plug_session_ue_direction_list[i] == "dl")
                                    dl_total += pluginPreTputCalculation(tcFolder + "Server" + Convert.ToString(i + 1) + ".txt", plugin_multi_stream[i], atten);
                                else
                                    ul_total += pluginPreTputCalculation(tcFolder + "Server" + Convert.ToString(i + 1) + ".txt", plugin_multi_stream[i], atten);
                            }

                            String strDl, strUl;
                            strDl = Convert.ToString(dl_total);

                            m = Regex.Match(strDl, "(\\d+\\.\\d\\d)");
                            if (m.Success) strDl = m.Groups[1].Value;

                            strUl = Convert.ToString(ul_total);

                            m = Regex.Match(strUl, "(\\d+\\.\\d\\d)");
                            if (m.Success) strUl = m.Groups[1].Value;

                            wlog.Write(Atten + "\t" + strDl + "\t" + strUl + "\t" + finalRate + "\t" + Convert.ToString(quantity));                           
                        }
                        else
                        {
                            wlog.Write(Atten + "\t" + finalRate + "\t" + Convert.ToString(quantity));
                        }

                        if (plug_session_on && plugSessionCounter > 0)
                        {
                            for (int i = 0; i < session_list.Length; i++)
                            {
                                wlog.Write(pluginTputCalculation(tcFolder + "Server" + Convert.ToString(i + 1) + ".txt", plugin_multi_stream[i], atten));
                            }
                        }

                        textBox5.AppendText(Convert.ToString(atten) + "dB,");
                        textBox5.Update();

                        wlog.WriteLine("");
                    }
                }
            }
            catch
            {
                // Any exception in either branch ends the sweep with this message, for example a
                // missing Server.txt, a plugin file still unopenable after the wait, or a write
                // error. Rows already written stay in wlog, and "Done!" is still printed.
                textBox5.AppendText("Exception: LOG File Write ERROR ****");
            }
            textBox5.AppendText(CRLF + "Done!" + CRLF);

            // The readers may already be closed here; closing a StreamReader a second time has no
            // effect. wlog is closed in every case, so another sweep needs a new writer.
            if (infolog != null) infolog.Close();
            if (wlog != null) wlog.Close();
        }
        #endregion tput Calculation ---------------------------

        #region plugin Tput Calculation

        /// <summary>
        /// Averages one plug-in session's log for one attenuation, using the same patterns,
        /// interval de-duplication and two-decimal cut as the main log. Multistream is passed in as
        /// a bool rather than read from data_multistream. Rates 8.0 and 9.0 return "\t8.5\t2",
        /// because "8.5" has too few decimals for the cut.
        /// </summary>
        private string pluginTputCalculation(string logFile, bool data_multistream, double atten)
        {
            String inputStr, Atten, finalRate;
            Match m;
            Atten = Convert.ToString(atten);

            int quantity = 0;
            float throughput = 0;
            try
            {
                // A first failure to open the file pastes a notice, blocks this thread for ten
                // seconds and tries once more. A second failure throws to the caller, where
                // tputCalculation's catch ends the sweep.
                infolog = new StreamReader(logFile);
            }
            catch
            {
                textBox5.Paste(CRLF + "WAIT FOR PLUGIN SERVER TO FINISH ...10s");                
                Thread.Sleep(10 * 1000);
                infolog = new StreamReader(logFile);
            }

            // A fresh stack per call keeps interval de-duplication local to this file and
            // attenuation.
            Stack range = new Stack();

            while ((inputStr = infolog.ReadLine()) != null)
            {
                if (data_multistream)
                {
                    m = Regex.Match(inputStr, "SUM.*?(\\d+\\.\\d+-\\s?\\d+\\.\\d+).*?(\\d+\\.?\\d+)\\s+Mbits.?sec.*Set:(-?\\d+\\.?\\d?)");
                }
                else
                {
                    m = Regex.Match(inputStr, "(\\d+\\.\\d+-\\s?\\d+\\.\\d+).*?(\\d+\\.?\\d+)\\s+Mbits.?sec.*Set:(-?\\d+\\.?\\d?)");
                }

                if (m.Success)
                {
                    if (m.Groups[3].Value == Atten)
                    {
                        if (!range.Contains(m.Groups[1].Value))
                        {
                            range.Push(m.Groups[1].Value);
                            throughput += float.Parse(m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture);
                            quantity++;
                        }
                    }
                }
            }

            if (infolog != null) 
            { 
                infolog.Close();
            }

            if (quantity > 0)
                throughput /= quantity;
            finalRate = Convert.ToString(throughput);
            m = Regex.Match(Convert.ToString(throughput), "(\\d+\\.\\d\\d)");
            if (m.Success) finalRate = m.Groups[1].Value;

            return "\t" + finalRate + "\t" + Convert.ToString(quantity);
        }

        /// <summary>
        /// Does the same averaging as pluginTputCalculation but returns the raw float mean, which
        /// tputCalculation adds to the DL or UL total. It returns 0 when no row matches the
        /// attenuation.
        /// </summary>
        private float pluginPreTputCalculation(string logFile, bool data_multistream, double atten)
        {
            String inputStr, Atten;
            Match m;
            Atten = Convert.ToString(atten);

            int quantity = 0;
            float throughput = 0;

            try
            {
                // The same single ten-second retry applies, and a second failure also throws to
                // tputCalculation.
                infolog = new StreamReader(logFile);
            }
            catch
            {
                textBox5.Paste(CRLF + "WAIT FOR PLUGIN SERVER TO FINISH ...10s");
                Thread.Sleep(10 * 1000);
                infolog = new StreamReader(logFile);
            }

            Stack range = new Stack();

            while ((inputStr = infolog.ReadLine()) != null)
            {
                if (data_multistream)
                {
                    m = Regex.Match(inputStr, "SUM.*?(\\d+\\.\\d+-\\s?\\d+\\.\\d+).*?(\\d+\\.?\\d+)\\s+Mbits.?sec.*Set:(-?\\d+\\.?\\d?)");
                }
                else
                {
                    m = Regex.Match(inputStr, "(\\d+\\.\\d+-\\s?\\d+\\.\\d+).*?(\\d+\\.?\\d+)\\s+Mbits.?sec.*Set:(-?\\d+\\.?\\d?)");
                }
                if (m.Success)
                {
                    if (m.Groups[3].Value == Atten)
                    {
                        if (!range.Contains(m.Groups[1].Value))
                        {
                            range.Push(m.Groups[1].Value);
                            throughput += float.Parse(m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture);
                            quantity++;
                        }
                    }
                }
            }

            if (infolog != null) 
            { 
                infolog.Close();
            }

            if (quantity > 0)
                throughput /= quantity;

            // No two-decimal cut is applied here, so the totals keep full precision until they are
            // formatted.
            return throughput;
        }

        
        #endregion plugin Tput Calculation

        #region iperf Server ---------------------

        /// <summary>
        /// Runs the iperf server session from start to finish. It connects over telnet, takes a
        /// host slot for Windows hosts, logs in, runs calibration once if needed, launches iperf,
        /// and passes control to the per-OS monitor loop until the attenuation script ends. It then
        /// stops iperf and closes the connection. srThreadRunning stays true for the whole run.
        /// </summary>
        public void univServer()
        {
            // The parts are joined without separators except the spaces shown, so non-empty
            // data_protocol and data_packet_length must start with their own space. -i1 and -fm
            // produce one-second reports in Mbits, which the "Mbits" patterns in this file rely
            // on.
            string iperf_string = data_server_string + data_protocol + " -i1 -fm" + data_packet_length + " " + data_server_string_append;
            string host = data_server_host;
            // After each iperf launch, WaitForString waits for this text on the remote screen.
            string serverPrompt = "server";
            int screenHeight = 10;
            string prompt = ">";
            bool loggedIn;
            int sessions;

            srThreadRunning = true;

            // Any host type other than "Win" or "Lin" keeps the ">" prompt and 10-line screen,
            // takes the non-Windows connection path, and later matches neither server loop, so
            // iperf is stopped right after it starts.
            switch (data_server_host_type)
            {
                case "Win":
                    prompt = ">";
                    screenHeight = 10;
                    break;
                case "Lin":
                    prompt = "$";
                    screenHeight = 30;
                    break;
            }

            this.Invoke(new MethodInvoker(delegate
            {
                ServerTextBox.Paste("Connecting to " + host + " ..." + CRLF + iperf_string + CRLF);
            }));

            // Connects on the telnet port 23. int.Parse throws if term_server_timeout is not an
            // integer.
            Terminal tn = new Terminal(host, 23, int.Parse(term_server_timeout), 80, screenHeight);
            loggedIn = false;

            // For Windows hosts, winHostHash counts telnet sessions per host, and this thread
            // waits, under mymutex, for the count to be at most maxTelnetPreloginSessions. The
            // mutex is released between 50 ms polls so other threads can give slots back. The host
            // must already be a key in the table, because casting a missing entry throws.
            // Hashtable holds the count boxed, so the entry is replaced with Remove and Add rather
            // than changed in place.
            if (data_server_host_type == "Win")
            {
                bool waiting = true;
                try
                {
                    while (waiting)
                    {
                        mymutex.WaitOne();
                        if ((sessions = (int)winHostHash[data_server_host]) > maxTelnetPreloginSessions)
                        {
                            mymutex.ReleaseMutex();
                            Thread.Sleep(50);
                        }
                        else
                        {
                            winHostHash.Remove(data_server_host);
                            winHostHash.Add(data_server_host, sessions + 1);
                            mymutex.ReleaseMutex();
                            waiting = false;
                        }
                    }

                    tn.Connect();
                    this.Invoke(new MethodInvoker(delegate
                    {
                        ServerTextBox.Paste("Connected..." + CRLF);
                    }));
                    loggedIn = telnet_Server(tn, prompt);

                    // The slot is given back right after login, so the limit covers connecting and
                    // logging in, not the iperf run that follows.
                    giveBackHostSlot(data_server_host);
                }
                catch
                {
                    this.Invoke(new MethodInvoker(delegate
                    {
                        ServerTextBox.Paste(CRLF + "EXCEPTION: Telnet Sync Error: univServer()");
                    }));
                    // A slot taken above is given back, as after a login.
                    if (!waiting) giveBackHostSlot(data_server_host);
                    // On failure, atten_script_ended is raised so the waits in other code stop.
                    // The thread also clears its running flag and returns without sending Ctrl-C.
                    tn.Close();
                    atten_script_ended = true;
                    srThreadRunning = false;
                    return;
                }
            }
            else
            {
                // Non-Windows hosts take no slot, and there is no catch around Connect or login
                // here.
                tn.Connect();
                this.Invoke(new MethodInvoker(delegate
                {
                    ServerTextBox.Paste("Connected..." + CRLF);
                }));
                loggedIn = telnet_Server(tn, prompt);
            }

            // Calibration runs only while calibrationScriptEnded is false. The routine is chosen
            // by data_direction, not by host type.
            if (loggedIn && !calibrationScriptEnded)
            {
                if (data_direction == "dl")
                    calibServerWin(tn);
                else
                    calibServerLin(tn);
            }

            if (loggedIn)
            {
                // The screen is cleared and a bare CR is answered with the prompt before the
                // command is sent, so the later wait for serverPrompt only sees output from the
                // launch. iperf_ready_s is raised once that text appears.
                tn.VirtualScreen.CleanScreen();
                tn.SendResponse("\r", true);
                tn.WaitForString(prompt);
                tn.SendResponse(iperf_string, true);
                tn.WaitForString(serverPrompt);
                this.Invoke(new MethodInvoker(delegate
                {
                    iServerLabel.Text = "IPERF Running";
                }));
                iperf_ready_s = true;

                switch (data_server_host_type)
                {
                    case "Win":
                        startWinServer(tn);
                        break;
                    case "Lin":
                        startLinServer(tn);
                        break;
                }
            }

            // Ctrl-C is sent even when login failed. iperfServerLog is closed inside Invoke, on
            // the UI thread. The ready and running flags are cleared last, after the connection is
            // closed.
            tn.SendResponse(CTRLC, false);
            this.Invoke(new MethodInvoker(delegate
            {
                iServerLabel.Text = "IPERF Stop. Flush slog";
                if (iperfServerLog != null) iperfServerLog.Close();
                ServerTextBox.Paste(CRLF + "SERVER THREAD EXIT");
            }));
            tn.Close();
            iperf_ready_s = false;
            srThreadRunning = false;
        }

        /// <summary>
        /// Logs in by waiting for "login:", sending the login, waiting for a password prompt in
        /// either case, sending the password and waiting for the shell prompt. Each screen is
        /// echoed to ServerTextBox. A null result from the prompt wait or any exception returns
        /// false and raises atten_script_ended.
        /// </summary>
        private bool telnet_Server(Terminal tn, string prompt)
        {
            string login = data_server_host_login;
            string password = data_server_host_password;

            try
            {
                tn.WaitForString("login:");
                this.Invoke(new MethodInvoker(delegate
                {
                    ServerTextBox.Paste(tn.VirtualScreen.Hardcopy().TrimEnd());
                }));
                tn.VirtualScreen.CleanScreen();
                tn.SendResponse(login, true);
                tn.WaitForRegEx("[Pp]assword:");
                this.Invoke(new MethodInvoker(delegate
                {
                    ServerTextBox.Paste(tn.VirtualScreen.Hardcopy().TrimEnd());
                }));
                tn.SendResponse(password, true);
                if (tn.WaitForString(prompt) == null)
                {
                    this.Invoke(new MethodInvoker(delegate
                    {
                        ServerTextBox.Paste(CRLF + "SERVER TELNET LOGIN ERROR *******");
                    }));
                    atten_script_ended = true;
                    return false;
                }
                this.Invoke(new MethodInvoker(delegate
                {
                    ServerTextBox.Paste(tn.VirtualScreen.Hardcopy().TrimEnd());
                }));
                tn.VirtualScreen.CleanScreen();
            }
            catch
            {
                this.Invoke(new MethodInvoker(delegate
                {
                    ServerTextBox.Paste(CRLF + "SERVER TELNET LOGIN ERROR *******");
                }));
                atten_script_ended = true;
                return false;
            }

            // For downlink the UE endpoint IP is fetched over this session. Plug-in sessions whose
            // UE host is this server host (the main UE host) and that have no IP yet inherit it.
            if (data_direction == "dl")
            {
                this.Invoke(new MethodInvoker(delegate
                {
                    ServerTextBox.Paste(CRLF + "Get UE_IP Start");
                }));

                if (data_server_host_type == "Win")
                {
                    // The copy runs only when fetch_win_ue_ip returns true. Example: with three
                    // plug-in sessions, only entries whose UE host equals data_server_host and
                    // whose IP is still "" get data_ue_endpoint_ip; the rest keep their values.
                    if (fetch_win_ue_ip(tn, 0) && plug_session_on)
                    {
                        for (int i = 0; i < plugSessionCounter; i++)
                        {
                            if (plug_session_ue_host_ip_list[i] == data_server_host && plug_session_ue_ip_list[i] == "")
                                plug_session_ue_ip_list[i] = data_ue_endpoint_ip;
                        }
                    }
                }
                else
                {
                    // The Linux fetch is used for every non-Windows host type, with the same rule
                    // for copying the IP to plug-in sessions.
                    if (fetch_lin_ue_ip(tn, 0) && plug_session_on)
                    {
                        for (int i = 0; i < plugSessionCounter; i++)
                        {
                            if (plug_session_ue_host_ip_list[i] == data_server_host && plug_session_ue_ip_list[i] == "")
                                plug_session_ue_ip_list[i] = data_ue_endpoint_ip;
                        }
                    }
                }

                this.Invoke(new MethodInvoker(delegate
                {
                    ServerTextBox.Paste(CRLF + "UE_IP:" + data_ue_endpoint_ip);
                }));
            }

            // The receive timeout drops to 2 only after a successful login, so the login waits
            // above keep the value given to the constructor.
            tn.timeoutReceive = 2;
            return true;
        }

        /// <summary>
        /// Watches the Windows iperf screen and echoes each new line. It sums the Mbits rates it
        /// sees, and each time iperf_ready_c drops it computes adjusted_rate and restarts iperf.
        /// Before the loop and after each restart it waits for iperf_ready_c again. It returns when
        /// atten_script_ended is set.
        /// </summary>
        private void startWinServer(Terminal tn)
        {
            string screen = "";
            string iperf_string = data_server_string + data_protocol + " -i1 -fm" + data_packet_length + " " + data_server_string_append;
            string serverPrompt = "server";
            float rateSum = 0;
            int rateCount = 0;
            string[] previous;
            string[] spl;
            Match m;

            screen = tn.VirtualScreen.Hardcopy().TrimEnd();
            tn.VirtualScreen.CleanScreen();
            // The screen at entry becomes the baseline, so lines already shown, such as the iperf
            // banner, are neither echoed again nor summed.
            previous = screen.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

            while (!iperf_ready_c)
            {
                if (atten_script_ended) return;
                Thread.Sleep(500);
            }

            try
            {
                while (!atten_script_ended)
                {
                    // On the first pass screen still holds the baseline, so every line counts as
                    // seen and nothing is echoed.
                    string[] splitted = screen.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

                    for (int i = 0; i < splitted.Length; i++)
                    {
                        // A line counts as new only if no identical line was on the previous
                        // snapshot. With previous ["a", "b"] and current ["b", "c"], only "c" is
                        // handled.
                        bool seen = false;
                        for (int j = 0; j < previous.Length; j++)
                        {
                            if (previous[j] == splitted[i])
                            {
                                seen = true;
                                break;
                            }
                        }

                        if (!seen)
                        {
                            // server_log_string ends each pass holding the last new line, blank
                            // lines included.
                            server_log_string = splitted[i];
                            m = Regex.Match(splitted[i], "^\\s*$");
                            if (!m.Success)
                            {
                                // Invoke waits for the delegate to finish, so splitted[i] is read
                                // with the current i.
                                this.Invoke(new MethodInvoker(delegate
                                {
                                    ServerTextBox.Paste(CRLF + splitted[i]);
                                }));
                            }

                            // Only rates with a decimal point are summed: "12.3 Mbits/sec" adds
                            // 12.3, but "12 Mbits/sec" adds nothing. The sum runs across all new
                            // lines since it was last reset.
                            Match rate = Regex.Match(splitted[i], "(\\d+\\.\\d+)\\s?Mbits");
                            if (rate.Success)
                            {
                                rateSum += float.Parse(rate.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
                                rateCount++;
                            }
                        }
                    }

                    if (!iperf_ready_c)
                    {
                        // The average is raised by data_tput_adjustment percent and rounded up.
                        // For example, rates 10.0 and 12.0 with adjustment 10 give average 11 plus
                        // 1.1, and ceil(12.1) is 13. The sums reset only when an adjustment is
                        // made, so with adjustment 0 they keep growing across restarts.
                        if (Convert.ToInt16(data_tput_adjustment) > 0 && rateCount > 0)
                        {
                            float adjustment = rateSum / rateCount / 100f * Convert.ToInt16(data_tput_adjustment);
                            adjusted_rate = (int)Math.Ceiling(rateSum / rateCount + adjustment);
                            rateSum = 0;
                            rateCount = 0;
                        }

                        // This check comes before the restart so a finished script never
                        // relaunches iperf.
                        if (atten_script_ended) return;

                        // iperf_ready_s is cleared before the stop and raised again only after
                        // serverPrompt appears, so readers of the flag never see it set while
                        // iperf is down. Two Ctrl-C presses one second apart are sent, then "y" to
                        // answer the stop prompt.
                        iperf_ready_s = false;
                        tn.SendResponse(CTRLC, false);
                        Thread.Sleep(1000);
                        tn.SendResponse(CTRLC, false);
                        tn.SendResponse("y", true);
                        server_log_string = CRLF + "SERVER STOP:" + atten_string;
                        this.Invoke(new MethodInvoker(delegate
                        {
                            iServerLabel.Text = "IPERF Stop";
                            iServerLabel.Update();
                            ServerTextBox.Paste(server_log_string);
                        }));

                        tn.VirtualScreen.CleanScreen();
                        tn.SendResponse(iperf_string, true);
                        tn.WaitForString(serverPrompt);
                        tn.VirtualScreen.CleanScreen();
                        iperf_ready_s = true;
                        server_log_string = CRLF + "SERVER START:" + atten_string;
                        this.Invoke(new MethodInvoker(delegate
                        {
                            iServerLabel.Text = "IPERF Running";
                            iServerLabel.Update();
                            ServerTextBox.Paste(server_log_string);
                        }));

                        while (!iperf_ready_c)
                        {
                            if (atten_script_ended) return;
                            Thread.Sleep(500);
                        }
                    }

                    // A CRLF is sent to make the remote screen change, and WaitForChangedScreen
                    // blocks until it does. This hardcopy is not trimmed, unlike the baseline.
                    previous = splitted;
                    tn.SendResponse(CRLF, false);
                    tn.WaitForChangedScreen();
                    screen = tn.VirtualScreen.Hardcopy();
                }
            }
            catch (Exception error)
            {
                // Any exception in the loop is shown and raises atten_script_ended, and the final
                // screen is not echoed.
                this.Invoke(new MethodInvoker(delegate
                {
                    ServerTextBox.Paste(CRLF + "EXCEPTION: " + error.Message);
                }));
                atten_script_ended = true;
                return;
            }

            // After the loop ends, every non-blank line of the last screen is echoed without
            // comparing against the previous snapshot, so lines shown before can appear again.
            spl = screen.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < spl.Length; i++)
            {
                server_log_string = spl[i];
                m = Regex.Match(spl[i], "^\\s*$");
                if (!m.Success)
                {
                    this.Invoke(new MethodInvoker(delegate
                    {
                        ServerTextBox.Paste(CRLF + spl[i]);
                    }));
                }
            }
        }

        #endregion iperf Server ---------------------

    }
}

/*
 * Drives the program through its JFW and AFX attenuator, AZM fader and UE control paths, and
 * checks what each device ends up holding. A test may first preset device ports over TCP with
 * Send, before any Bench exists, so the program meets those values at its handshake. It then adds
 * and queues cases and runs them, either through RunWatchingSteps or through RunToEnd.
 * RunWatchingSteps samples device state at each ready line of the log. Afterwards it reads device
 * state from the work folders under BenchRoot, through Ports or the fader's JSON file, and reads
 * the steps of the throughput table through Steps. The error tests edit Host.config or a case
 * first and check that the run still ends with Run enabled again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace iRunner.Tests
{
    /// <summary>
    /// RF control beside the main run: the JFW and AFX attenuator sweeps, the AZM fader with its
    /// calibration, and UE control, against the stand-ins of stubs/bench.conf.
    /// </summary>
    public class RfTests
    {
        // The bench's root folder: the stand-ins keep their state in its work folders.
        static readonly string BenchRoot = Path.Combine(Path.GetTempPath(), "irunner-bench");

        /// <summary>Sends command lines to an attenuator stand-in, as a second client beside the program.</summary>
        static void Send(string host, int port, params string[] lines)
        {
            // The connection only carries commands; nothing is read back from it, and disposing
            // the client closes it.
            using (TcpClient c = new TcpClient(host, port))
            {
                // Each line gets a CRLF ending and all go out in one ASCII write, e.g. ("sA1 7",
                // "sA2 9") becomes "sA1 7\r\nsA2 9\r\n".
                byte[] bytes = Encoding.ASCII.GetBytes(string.Join("", lines.Select(l => l + "\r\n")));
                c.GetStream().Write(bytes, 0, bytes.Length);
                // The 300 ms pause holds the connection open before it closes, giving the listener
                // time to act on the lines before the caller goes on.
                Thread.Sleep(300);
            }
        }

        /// <summary>The port values an attenuator stand-in keeps in its work folder.</summary>
        static Dictionary<string, string> Ports(string name)
        {
            // Each line is "name value" split at spaces into key and second token, e.g. "A1 7"
            // gives A1 → "7"; a line with no space, or a name that appears twice, makes this
            // throw.
            return File.ReadAllLines(Path.Combine(BenchRoot, name, "ports.txt"))
                .Select(l => l.Split(' ')).ToDictionary(p => p[0], p => p[1]);
        }

        /// <summary>
        /// Presses Run and pumps to the end of the run as Bench.RunToEnd does. Each time the run
        /// log shows one more line "ready" (the control thread has set a step and waits for the
        /// iperf pair), probe() is kept: what the stand-in holds during that step, with "@" and the
        /// progress bar's value.
        /// </summary>
        static List<string> RunWatchingSteps(Bench b, string ready, Func<string> probe)
        {
            // One entry per ready line seen, in order, so its count always equals the number of
            // ready lines already recorded.
            List<string> seen = new List<string>();
            Button run = b.Get<Button>("button1");
            Button right = b.Get<Button>("rightArr");
            run.PerformClick();
            Bench.Pump(() =>
            {
                // The probe runs inside the pump's condition, while the control thread waits at
                // the step; at most one entry is added per check. E.g. "0,0@0" means both ports
                // held 0 while the progress bar showed 0.
                if (Bench.Count(b.Log, ready) > seen.Count) seen.Add(probe() + "@" + b.Get<ProgressBar>("testProgress").Value);
                // The run is over once the right arrow is enabled again and the Run button reads
                // Run.
                return right.Enabled && run.Text == "Run";
            }, 120);
            // The end state is checked again after pumping, so a run that never finished fails
            // here with the whole log in the message.
            Assert.True(right.Enabled && run.Text == "Run", "the run did not end in time; log:\n" + b.Log);
            return seen;
        }

        /// <summary>
        /// The throughput table of a case folder's Manifest: the steps, each with a rate above zero
        /// and not above the cases' 10 Mbits/sec (the fader's calibration traffic runs at 75).
        /// </summary>
        static string[] Steps(string folder)
        {
            // The Manifest can hold more than one table; the last line starting with "Att" and a
            // tab is taken as the header.
            string manifest = File.ReadAllText(Path.Combine(folder, "Manifest.txt"));
            string[] lines = manifest.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            int head = Array.FindLastIndex(lines, l => l.StartsWith("Att\t"));
            Assert.True(head >= 0, "no throughput table in the Manifest");
            // Rows run from the header to the first blank line; each is split on tabs, column 0
            // being the step and column 1 the rate.
            string[][] rows = lines.Skip(head + 1).TakeWhile(l => l.Trim() != "").Select(l => l.Split('\t')).ToArray();
            foreach (string[] row in rows)
                Assert.True(float.Parse(row[1]) > 0 && float.Parse(row[1]) < 12, "rate " + row[1] + " at step " + row[0] + "\n" + manifest);
            // Only the step column is returned, e.g. { "0", "10" }.
            return rows.Select(r => r[0]).ToArray();
        }


        [Fact]
        public void Jfw_sweep_parks_the_other_ports_steps_the_listed_ones_and_ends_at_the_start()
        {
            // Values the program has not set, so that every one it reads or leaves is its own.
            Send("127.0.0.15", 3001, "sA1 7", "sA2 9", "sA3 5", "sA32 1");
            // The presets 7 and 9 on A1 and A2 must show up as AttenA1 and AttenA2 in the log,
            // read back at the handshake.
            using (Bench b = new Bench())
            {
                b.AddCase("jfw.txt", "jfw.txt");
                b.Start();
                b.Queue("jfw.txt");
                // The probe reads ports A1 and A2 from the device's port file each time a new "JFW
                // Ready" line appears.
                List<string> steps = RunWatchingSteps(b, "JFW Ready", () => Ports("jfw1")["A1"] + "," + Ports("jfw1")["A2"]);

                Assert.Equal(new[] { "Done" }, b.Statuses);
                Assert.Contains("HandShake Completed", b.Log);
                Assert.Matches(@"AttenA1 = 7dB\r?\nAttenA2 = 9dB", b.Log);
                // Each "Wait for AMPS" step, 0 then 10, is followed by exactly one ready line.
                Assert.Matches(@"Wait for AMPS=0\r?\nJFW Ready\r?\nWait for AMPS=10\r?\nJFW Ready\r?\n", b.Log);
                // Two steps: both ports at 0 with the bar at 0, then both at 10 with the bar at
                // 100.
                Assert.Equal(new[] { "0,0@0", "10,10@100" }, steps);
                Dictionary<string, string> ports = Ports("jfw1");
                // After the run the listed ports are back at the sweep's first step, 0, not at
                // their presets 7 and 9.
                Assert.Equal(new[] { "0", "0" }, new[] { ports["A1"], ports["A2"] });
                // Range(3, 30) covers A3 to A32; every unlisted port, including A3 and A32 preset
                // to 5 and 1, is parked at 127.
                Assert.All(Enumerable.Range(3, 30), i => Assert.Equal("127", ports["A" + i]));
                Assert.Equal(new[] { "0", "10" }, Steps(b.CaseFolder));
                Assert.Contains("JFW THREAD EXIT", b.Log);
            }
        }

        [Fact]
        public void Afx_sweep_parks_the_unused_ports_and_steps_the_listed_ones_then_a_plain_case_runs_no_sweep()
        {
            // Ports 1, 2, 3 and 8 are preset to their own numbers, so any port the program does
            // not touch keeps a known value.
            Send("127.0.0.16", 3002, "attn 1 1", "attn 2 2", "attn 3 3", "attn 8 8");
            using (Bench b = new Bench())
            {
                b.AddCase("afx.txt", "afx.txt");
                // The second case is the JFW case with its JFW sweep turned off, so it runs with
                // no attenuator.
                b.AddCase("plain.txt", "jfw.txt", t => t.Replace("atten_jfw=yes", "atten_jfw=no"));
                b.Start();
                b.Queue("afx.txt");
                b.Queue("plain.txt");
                // Ports 1 and 3 are the listed ones; the probe samples them at each "AFX
                // Attenuator Ready" line.
                List<string> steps = RunWatchingSteps(b, "AFX Attenuator Ready", () => Ports("afx1")["1"] + "," + Ports("afx1")["3"]);

                Assert.Equal(new[] { "Done", "Done" }, b.Statuses);
                // Both listed ports at 5 with the bar at 0, then at 15 with the bar at 100.
                Assert.Equal(new[] { "5,5@0", "15,15@100" }, steps);
                Dictionary<string, string> ports = Ports("afx1");
                // Listed ports 1 and 3 end at 5, the first step; ports 2 and 4 to 8, including 2
                // and 8 preset to 2 and 8, end parked at 60.
                Assert.Equal(new[] { "5", "60", "5", "60", "60", "60", "60", "60" },
                    Enumerable.Range(1, 8).Select(i => ports[i.ToString()]).ToArray());
                // Each queued case writes its own folder under IPR_LOGS; sorting by creation time
                // puts the AFX case first and the plain case second.
                string[] folders = Directory.GetDirectories(Path.Combine(b.Root, "IPR_LOGS")).OrderBy(d => Directory.GetCreationTime(d)).ToArray();
                Assert.Equal(2, folders.Length);
                string afx = File.ReadAllText(Path.Combine(folders[0], "tcTrace"));
                Assert.Contains("AFX_Host=127.0.0.16 Port=3002", afx);
                // The first read-back shows the values set before the run.
                Assert.Contains("HandShake Completed1.00 3.00 ", afx);
                // Both steps, 5 then 15, log a change line before their ready line.
                Assert.Matches(@"Attenuation Changed To: 5[\d. ]*\r?\nAFX Attenuator Ready\r?\nAttenuation Changed To: 15[\d. ]*\r?\nAFX Attenuator Ready", afx);
                Assert.Equal(new[] { "5", "15" }, Steps(folders[0]));
                // The plain case queued after it: cleanSweep has cleared the AFX flag.
                string plain = File.ReadAllText(Path.Combine(folders[1], "tcTrace"));
                // No AFX host line and Start=0 show the plain case ran without a sweep, yet its
                // table still has steps 0 and 10.
                Assert.DoesNotContain("AFX_Host=", plain);
                Assert.Contains("Script Control: Start=0", plain);
                Assert.Equal(new[] { "0", "10" }, Steps(folders[1]));
            }
        }

        [Fact]
        public void Azm_fader_loads_the_profile_calibrates_then_steps_and_ends_at_the_start()
        {
            // The fader's state file is deleted, so its history starts empty and the probe reads
            // only this run's values.
            string state = Path.Combine(BenchRoot, "azm1", "azmfader.json");
            File.Delete(state);
            using (Bench b = new Bench())
            {
                b.AddCase("azm.txt", "azm.txt");
                b.Start();
                b.Queue("azm.txt");
                // The probe pulls atten_db out of the fader's JSON state each time a new "AZM
                // Ready" line appears.
                List<string> steps = RunWatchingSteps(b, "AZM Ready",
                    () => Regex.Match(File.ReadAllText(state), @"""atten_db"": ([\d.]+)").Groups[1].Value);

                Assert.Equal(new[] { "Done" }, b.Statuses);
                // Calibration is logged once for the client side and once for the server side,
                // across the two monitor panes, so both texts are searched together.
                string panes = b.Monitor.textMon1.Text + b.Monitor.textMon2.Text;
                foreach (string pane in new[] { "CLIENT LIN", "SERVER WIN" })
                {
                    Assert.Contains("START CALIBRATION " + pane, panes);
                    Assert.Contains("STOP CALIBRATION " + pane, panes);
                }
                // Calibration has to start and stop before the first attenuation, 2, is set.
                Assert.Matches(@"STARTING FADER CALIBRATION[\s\S]*STOP FADER CALIBRATION[\s\S]*SET ATT 2", b.Log);
                Assert.Contains("Mbits/sec", b.Read("Client_Cal.txt"));
                Assert.Contains("Mbits/sec", b.Read("Server_Cal.txt"));
                // Each SET ATT is followed by one other line and then the ready line.
                Assert.Matches(@"SET ATT 2\r?\n.*\r?\nAZM Ready\r?\nSET ATT 12\r?\n.*\r?\nAZM Ready\r?\n", b.Log);
                // atten_db held 2.0 with the bar at 0, then 12.0 with the bar at 100.
                Assert.Equal(new[] { "2.0@0", "12.0@100" }, steps);
                Assert.Equal(new[] { "2", "12" }, Steps(b.CaseFolder));
                string fader = File.ReadAllText(state);
                Assert.Contains(@"""profile"": ""C:\\AZM\\profiles\\ped_b_2x2.prf""", fader);
                Assert.Contains(@"""calibration"": ""C:\\AZM\\scripts\\calibrate.cal""", fader);
                // The history has to list exactly 2.0, 12.0, 1.0, 2.0 in that order, and atten_db
                // ends at 2.0, the first step.
                Assert.Matches(@"""history"": \[\s*2.0,\s*12.0,\s*1.0,\s*2.0\s*\]", fader);
                Assert.Contains(@"""atten_db"": 2.0", fader);
                Assert.Contains("AZIMUTH THREAD EXIT", b.Log);
            }
        }

        [Fact]
        public void Ue_control_stops_the_modem_once_a_step()
        {
            using (Bench b = new Bench())
            {
                b.AddCase("uec.txt", "uec.txt");
                b.Start();
                b.Queue("uec.txt");
                b.RunToEnd();

                Assert.Equal(new[] { "Done" }, b.Statuses);
                Assert.Contains("UEC HandShake Done", b.Log);
                // The case runs two steps, 0 and 10; one modem start and one stop per step gives
                // two of each.
                Assert.Equal(2, Bench.Count(b.Log, "MODEM START"));
                Assert.Equal(2, Bench.Count(b.Log, "MODEM STOP"));
                Assert.Contains("UEC THREAD EXIT", b.Log);
                Assert.Equal(new[] { "0", "10" }, Steps(b.CaseFolder));
            }
        }

        [Fact]
        public void Attenuator_max_that_is_not_a_number_parks_no_port_and_the_sweeps_run()
        {
            // Ports 1, 2, 8 of the AFX and A1, A3, A32 of the JFW are preset, so a port left
            // unparked keeps a known value.
            Send("127.0.0.16", 3002, "attn 1 1", "attn 2 2", "attn 8 8");
            Send("127.0.0.15", 3001, "sA1 7", "sA3 5", "sA32 1");
            using (Bench b = new Bench())
            {
                // "none" replaces each case's maximum, leaving no parking value for either sweep.
                b.AddCase("afx.txt", "afx.txt", t => t.Replace("afx_att_max=60", "afx_att_max=none"));
                b.AddCase("jfw.txt", "jfw.txt", t => t.Replace("atten_max=127", "atten_max=none"));
                b.Start();
                b.Queue("afx.txt");
                b.Queue("jfw.txt");
                // 150 is passed to RunToEnd, as two sweeps run back to back.
                b.RunToEnd(150);

                Assert.Equal(new[] { "Done", "Done" }, b.Statuses);
                // The listed ports end at the start of their sweep, the others keep their values.
                Assert.Equal(new[] { "5", "2", "8" }, new[] { "1", "2", "8" }.Select(p => Ports("afx1")[p]).ToArray());
                // On the JFW, listed A1 ends at 0, while A3 and A32 keep their presets 5 and 1
                // instead of going to 127.
                Assert.Equal(new[] { "0", "5", "1" }, new[] { "A1", "A3", "A32" }.Select(p => Ports("jfw1")[p]).ToArray());
            }
        }

        [Fact]
        public void Azm_fader_timeout_that_is_not_a_number_ends_the_run_with_the_login_error()
        {
            using (Bench b = new Bench())
            {
                // The last field of the fader node, 10, becomes "ten".
                b.Edit("Host.config", t => t.Replace("azm_fader_node=azm1,127.0.0.17,win,winpw,10", "azm_fader_node=azm1,127.0.0.17,win,winpw,ten"));
                // Each profile or calibration line is removed up to and including its newline.
                b.AddCase("azm.txt", "azm.txt", t => Regex.Replace(t, "fader_(profile|calibration_script)=.*\n", ""));
                b.Start();
                b.Queue("azm.txt");
                b.RunToEnd();

                // The run still ends: the login error is logged, the fader thread exits and Run is
                // enabled again.
                Assert.Contains("AZM TELNET LOGIN ERROR", b.Log);
                Assert.Contains("AZIMUTH THREAD EXIT", b.Log);
                Assert.True(b.Get<Button>("button1").Enabled, "Run is not enabled again");
            }
        }

        [Fact]
        public void Jfw_without_a_listener_ends_the_run_with_a_login_error()
        {
            using (Bench b = new Bench())
            {
                // Nothing listens on this port of the JFW's address.
                b.Edit("Host.config", t => t.Replace("jfw_node=jfw1,127.0.0.15,3001,", "jfw_node=jfw1,127.0.0.15,3099,"));
                b.AddCase("jfw.txt", "jfw.txt");
                b.Start();
                b.Queue("jfw.txt");
                b.RunToEnd();

                Assert.Contains("JFW TELNET LOGIN ERROR", b.Log);
                Assert.Contains("JFW THREAD EXIT", b.Log);
                // No handshake line means the program never got past connecting.
                Assert.DoesNotContain("HandShake Completed", b.Log);
                Assert.True(b.Get<Button>("button1").Enabled, "Run is not enabled again");
            }
        }
    }
}

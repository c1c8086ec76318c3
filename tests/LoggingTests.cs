/*
 * Runs logging.txt, whose logging services point at a logging PC whose disks the tests read under
 * the temp folder's irunner-bench/ws1, one subfolder per drive letter. The first test follows a
 * full run and checks the capture files, the TTI traces, the QXDM and TTI commands counted in
 * bench.log, the eNB files and the Manifest's log paths. The other tests turn logging off, or
 * break a host line in Host.config, and check that no logging happens or that the run ends with
 * the login error. LogFolder links the two sides: the local case folder's name is also the folder
 * made under D.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace iRunner.Tests
{
    /// <summary>Logging services of a test case: packet capture, QXDM, TTI and eNB logging on the logging PC ws1.</summary>
    public class LoggingTests
    {
        static readonly string BenchRoot = Path.Combine(Path.GetTempPath(), "irunner-bench");
        static readonly string Ws1 = Path.Combine(BenchRoot, "ws1");

        /// <summary>The run's log folder name, which the logging threads make on the logging PC too.</summary>
        static string LogFolder(Bench b)
        {
            // TrimEnd keeps a trailing separator from making GetFileName return an empty name.
            return Path.GetFileName(b.CaseFolder.TrimEnd('/', '\\'));
        }

        static string MonitorText(Bench b)
        {
            // Joining both panes means the checks need not know which pane a line lands in.
            return b.Monitor.textMon1.Text + b.Monitor.textMon2.Text;
        }


        [Fact]
        public void Each_logging_service_logs_every_step_on_the_logging_PC_and_ends()
        {
            using (Bench b = new Bench())
            {
                b.AddCase("logging.txt", "logging.txt");
                b.Start();
                b.Queue("logging.txt");
                b.RunToEnd(120);

                string folder = LogFolder(b), run = Path.Combine(Ws1, "D", folder), log = b.Log;
                Assert.Equal(new[] { "Done" }, b.Statuses);
                Assert.Equal(new[] { "0", "10" }, RunTests.Table(b).Select(r => r[0]).ToArray());
                Assert.True(Directory.Exists(run), "no run folder " + run + "\n" + log);
                // testCaseTitle is empty: "<case>-.<step>dB.pcap" and "<case>__<step>".
                Assert.Equal(new[] { "logging-.0dB.pcap", "logging-.10dB.pcap" },
                    Directory.GetFiles(run, "*.pcap").Select(Path.GetFileName).OrderBy(f => f.Length).ToArray());
                // bench.log is read once after the run. Each expected command must occur in it
                // exactly once, which catches both a missing step and a repeat after the run.
                string commands = File.ReadAllText(Path.Combine(BenchRoot, "bench.log"));
                foreach (string step in new[] { "0", "10" })
                {
                    byte[] pcap = File.ReadAllBytes(Path.Combine(run, "logging-." + step + "dB.pcap"));
                    Assert.Equal(new byte[] { 0xD4, 0xC3, 0xB2, 0xA1 }, pcap.Take(4).ToArray());
                    Assert.Contains("TTI trace cores 0,1", File.ReadAllText(Path.Combine(run, "logging__" + step)));
                    Assert.Contains("UE Logging START" + step, log);
                    // One QXDM control line and one TTI trace a step, none after the run.
                    Assert.Equal(1, Bench.Count(commands, "cmd: echo 5*4*D:\\" + folder + "\\logging__" + step + ".isf > C:\\qxdm_ctrl.txt"));
                    Assert.Equal(1, Bench.Count(commands, "tti_trace.pl 0,1 D:\\" + folder + "\\logging__" + step + " 2"));
                }
                // After the run the QXDM control file holds only the close command.
                Assert.Equal("command*close\r\n", File.ReadAllText(Path.Combine(Ws1, "C", "qxdm_ctrl.txt")));
                Assert.Contains("eNB configuration read", File.ReadAllText(Path.Combine(run, "enb_config.txt")));
                Assert.Contains("eNB logging started into D:\\" + folder + "\\", File.ReadAllText(Path.Combine(run, "enb_log.txt")));
                // The eNB set-up scripts' results, each shown ahead of the next script.
                Assert.Contains("DONEenable_rnd_ports.pl", log);
                Assert.Contains("DONEC:\\MYLOG\\TCSB\\ddragon.pl", log);
                Assert.Contains("Licence refused", log);
                Assert.Contains("TSHARK THREAD EXIT", log);
                Assert.Contains("TTI Logging THREAD EXIT", log);
                Assert.Contains("LOGGING ENDS", MonitorText(b));
                string manifest = b.Read("Manifest.txt");
                // Each of the four log types is recorded with the same D: folder, host address and
                // login in the Manifest.
                foreach (string type in new[] { "WS", "UE_QXDM", "TTI", "ENB" })
                    Assert.Contains(type + "_LOG_PATH|D:\\" + folder + "|127.0.0.19|win|winpw", manifest);
            }
        }

        [Fact]
        public void Disable_logs_starts_no_logging_thread()
        {
            using (Bench b = new Bench())
            {
                b.AddCase("logging.txt", "logging.txt");
                b.Start();
                // With loggingOff ticked, nothing is logged: there is no run folder on D, no log
                // path in the Manifest and no Logging text in the log.
                b.Get<CheckBox>("loggingOff").Checked = true;
                b.Queue("logging.txt");
                b.RunToEnd();

                Assert.Equal(new[] { "Done" }, b.Statuses);
                Assert.False(Directory.Exists(Path.Combine(Ws1, "D", LogFolder(b))));
                Assert.DoesNotContain("_LOG_PATH|", b.Read("Manifest.txt"));
                Assert.DoesNotContain("TSHARK", b.Log);
                Assert.DoesNotContain("Logging", b.Log);
                Assert.DoesNotContain("WAIT FOR LOGGING", MonitorText(b));
            }
        }

        [Fact]
        public void A_capture_PC_that_refuses_the_login_ends_the_run()
        {
            using (Bench b = new Bench())
            {
                // The pattern's .* stops at the end of the line, so the whole ws1 entry is
                // replaced by one with a wrong password.
                b.Edit("Host.config", t => Regex.Replace(t, @"log_node=ws1,.*", "log_node=ws1,127.0.0.19,win,wrongpw,Win_TSHARK,3"));
                b.AddCase("logging.txt", "logging.txt");
                b.Start();
                b.Queue("logging.txt");
                b.RunToEnd();

                Assert.Contains("TSHARK_PC TELNET LOGIN ERROR", b.Log);
                Assert.True(b.Get<Button>("button1").Enabled);
                string run = Path.Combine(Ws1, "D", LogFolder(b));
                // The check lets the run folder exist as long as it holds no .pcap file.
                Assert.False(Directory.Exists(run) && Directory.GetFiles(run, "*.pcap").Any(), "a capture was made");
            }
        }

        [Fact]
        public void A_TTI_logging_PC_timeout_that_is_not_a_number_ends_the_run_with_its_login_error()
        {
            using (Bench b = new Bench())
            {
                // Only the last field changes, from 10 to ten, and that alone ends the run with
                // the TTI host's login error.
                b.Edit("Host.config", t => t.Replace("log_node=tti1,127.0.0.19,win,winpw,Win_TTI,10", "log_node=tti1,127.0.0.19,win,winpw,Win_TTI,ten"));
                b.AddCase("logging.txt", "logging.txt");
                b.Start();
                b.Queue("logging.txt");
                b.RunToEnd();

                Assert.Contains("TTI Logging TELNET LOGIN ERROR", b.Log);
                Assert.True(b.Get<Button>("button1").Enabled);
            }
        }
    }
}

/*
 * Runs single cases through the iperf path between the bench hosts and checks the Manifest's
 * throughput table, the server and client logs and the monitor panes. Table reads the last table
 * of the case's Manifest, and AssertRatesAtSteps checks its step column in order and that each
 * rate is above zero. The failure tests edit Host.config or iRunner.config before Start to force a
 * login error or a missing UE address. They then check how the run ended.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace iRunner.Tests
{
    /// <summary>The main run: iperf between the server and client hosts, step by step, to the throughput table.</summary>
    public class RunTests
    {
        /// <summary>The rows of the Manifest's throughput table: attenuation, then the rest of the row.</summary>
        public static string[][] Table(Bench b)
        {
            string[] lines = b.Read("Manifest.txt").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            // The last "Att" plus tab header is taken and rows run to the first blank line; e.g. a
            // row "10\t9.4" gives { "10", "9.4" }.
            int head = Array.FindLastIndex(lines, l => l.StartsWith("Att\t"));
            Assert.True(head >= 0, "no throughput table in the Manifest");
            return lines.Skip(head + 1).TakeWhile(l => l.Trim() != "").Select(l => l.Split('\t')).ToArray();
        }

        static void AssertRatesAtSteps(Bench b, params string[] steps)
        {
            string[][] rows = Table(b);
            // Step order must match exactly, so a missing or extra step fails here before any rate
            // is checked.
            Assert.Equal(steps, rows.Select(r => r[0]).ToArray());
            // Only a lower bound: a rate of 0 fails, but no upper limit is checked here.
            foreach (string[] row in rows) Assert.True(float.Parse(row[1]) > 0, "no rate at step " + row[0] + "\n" + b.Read("Manifest.txt"));
        }

        [Fact]
        public void Downlink_between_Linux_hosts_fills_the_table_from_tagged_server_lines()
        {
            using (Bench b = new Bench())
            {
                b.AddCase("dl_lin.txt", "dl_lin.txt");
                b.Start();
                b.Queue("dl_lin.txt");
                b.RunToEnd();

                Assert.Equal(new[] { "Done" }, b.Statuses);
                AssertRatesAtSteps(b, "0", "10");
                string server = b.Read("Server.txt");
                // Each server line with a rate is tagged " Set:" plus its step, and both steps 0
                // and 10 must appear.
                Assert.Matches(@"\[\s*\d+\].*Mbits/sec.* Set:0\r?\n", server);
                Assert.Matches(@"\[\s*\d+\].*Mbits/sec.* Set:10\r?\n", server);
                Assert.True(File.Exists(Path.Combine(b.CaseFolder, "Client.txt")));
                Assert.Contains("&Bench=loopback", b.Read("Manifest.txt"));
                Assert.Contains("UE_IP:127.0.0.1", b.Read("tcTrace"));
                Assert.Contains("Mbits/sec", b.Monitor.textMon1.Text);
                Assert.Contains("Mbits/sec", b.Monitor.textMon2.Text);
            }
        }
            [Fact]
        public void Uplink_between_Windows_hosts_fills_the_table_and_the_client_log()
        {
            using (Bench b = new Bench())
            {
                b.AddCase("ul_win.txt", "ul_win.txt");
                b.Start();
                b.Queue("ul_win.txt");
                b.RunToEnd();

                Assert.Equal(new[] { "Done" }, b.Statuses);
                AssertRatesAtSteps(b, "0", "10");
                Assert.Matches(@"Mbits/sec.* Set:10\r?\n", b.Read("Server.txt"));
                Assert.Contains("Mbits/sec", b.Read("Client.txt"));
            }
        }

        [Fact]
        public void Multistream_case_reads_the_SUM_lines()
        {
            using (Bench b = new Bench())
            {
                // Multistream is switched on and "-P 2" is appended to the client string; the
                // server log must then hold [SUM] lines and both steps still need a rate.
                b.AddCase("multi.txt", "dl_lin.txt", t => t.Replace("data_multistream=no", "data_multistream=yes") + "data_client_string_append=-P 2\n");
                b.Start();
                b.Queue("multi.txt");
                b.RunToEnd();

                Assert.Contains("[SUM]", b.Read("Server.txt"));
                AssertRatesAtSteps(b, "0", "10");
            }
        }

        [Fact]
        public void Wrong_client_password_ends_the_run_with_the_login_error()
        {
            using (Bench b = new Bench())
            {
                // Only the client host's password field is changed.
                b.Edit("Host.config", t => t.Replace("epc_lin,127.0.0.12,lin,linpw", "epc_lin,127.0.0.12,lin,wrong"));
                b.AddCase("dl_lin.txt", "dl_lin.txt");
                b.Start();
                b.Queue("dl_lin.txt");
                b.RunToEnd();

                // The error shows in the first monitor pane, and Run is enabled again afterwards.
                Assert.Contains("CLIENT TELNET LOGIN ERROR", b.Monitor.textMon1.Text);
                Assert.True(b.Get<Button>("button1").Enabled);
            }
        }

        [Fact]
        public void UE_address_not_found_marks_the_case_Error()
        {
            using (Bench b = new Bench())
            {
                // The lookbehind now needs "10." after "inet addr:", so the UE's loopback address
                // no longer matches; the power switch setting is commented out as well.
                b.Edit("Host.config", t => t.Replace(@"(?<=inet\saddr:)", @"(?<=inet\saddr:10\.)"));
                b.Edit("iRunner.config", t => t.Replace("ps_host_name", "#ps_host_name"));
                b.AddCase("dl_lin.txt", "dl_lin.txt");
                b.Start();
                b.Queue("dl_lin.txt");
                b.RunToEnd();

                Assert.Contains("UE NOT ATTACHED !!!", b.Log);
                // The case ends with status Error instead of Done.
                Assert.Equal(new[] { "Error" }, b.Statuses);
                Assert.True(b.Get<Button>("button1").Enabled);
            }
        }
    }
}

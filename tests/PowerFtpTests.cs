/*
 * Checks the power switch and the FTP log upload by reading files under the temp folder's
 * irunner-bench: nps1/outlets and nps1/events.log for the switch, and lcs1/logs for the uploaded
 * folders. The reboot tests take a byte mark of events.log before the run and read only the lines
 * written after it, so earlier switchings do not count. AddWinCase and AddLinCase give each test
 * its own iperf port. AssertUploaded compares a local log folder with its copy on the server, file
 * by file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace iRunner.Tests
{
    /// <summary>
    /// The power switch (Power button, UE reboot) and the FTP log server (upload after a case and
    /// from Tools → Log Upload), against the nps1 and lcs1 stand-ins of stubs/bench.conf.
    /// </summary>
    public class PowerFtpTests
    {
        static readonly string BenchRoot = Path.Combine(Path.GetTempPath(), "irunner-bench");
        static readonly string Nps = Path.Combine(BenchRoot, "nps1");
        static readonly string FtpLogs = Path.Combine(BenchRoot, "lcs1", "logs");

        /// <summary>The state the power switch shows for an outlet: "ON" or "OFF".</summary>
        static string Outlet(int port)
        {
            // Each line of outlets is a port and its state separated by a space. Single throws
            // when the port is missing or listed twice.
            return File.ReadAllLines(Path.Combine(Nps, "outlets")).Select(l => l.Split(' '))
                .Single(w => w[0] == port.ToString())[1];
        }

        static long EventsMark()
        {
            // The file's length before the run marks where the new events begin.
            return new FileInfo(Path.Combine(Nps, "events.log")).Length;
        }

        /// <summary>The switchings since mark, without their times: "off 4", "on 4"...</summary>
        static string[] EventsSince(long mark)
        {
            // The text from mark onward is split into lines, and each line loses everything up to
            // its first space: "<time> off 4" becomes "off 4", and a line with no space is kept
            // whole.
            string text = File.ReadAllText(Path.Combine(Nps, "events.log")).Substring((int)mark);
            return text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Substring(l.IndexOf(' ') + 1)).ToArray();
        }

        /// <summary>The Windows uplink case on its own iperf port, UE host ue_win (nps1 outlet 4).</summary>
        static void AddWinCase(Bench b, int port)
        {
            // Every "iperf -s" in the case gains -p port, and the client port line is appended
            // after the case's own lines.
            b.AddCase("ul_win.txt", "ul_win.txt", t => t.Replace("iperf -s", "iperf -s -p " + port) + "data_client_string_append=-p " + port + "\n");
        }

        static void AddLinCase(Bench b, int port)
        {
            // The same rewrite as AddWinCase, applied to the Linux downlink case.
            b.AddCase("dl_lin.txt", "dl_lin.txt", t => t.Replace("iperf -s", "iperf -s -p " + port) + "data_client_string_append=-p " + port + "\n");
        }

        static ToolStripMenuItem LogUploadMenu(Bench b)
        {
            ToolStripMenuItem tools = (ToolStripMenuItem)b.Get<MenuStrip>("menuStrip1").Items["Tools"];
            return (ToolStripMenuItem)tools.DropDownItems["logUploadStripMenuItem"];
        }

        /// <summary>Asserts that every file of the local log folder but tcTrace is on the FTP server, the same.</summary>
        static void AssertUploaded(string local, string log)
        {
            string remote = Path.Combine(FtpLogs, Path.GetFileName(local));
            // tcTrace is left out here; both callers assert separately that it is absent on the
            // server. Requiring more than one file stops a nearly empty folder from passing.
            string[] files = Directory.GetFiles(local).Select(Path.GetFileName).Where(f => f != "tcTrace").OrderBy(f => f).ToArray();
            Assert.True(files.Length > 1, "too few log files in " + local);
            Assert.True(Directory.Exists(remote), "no folder " + remote + " on the FTP server; log:\n" + log);
            // Names are compared after sorting, then each file byte for byte, so an extra, missing
            // or changed file fails.
            Assert.Equal(files, Directory.GetFiles(remote).Select(Path.GetFileName).OrderBy(f => f).ToArray());
            foreach (string f in files)
                Assert.Equal(File.ReadAllBytes(Path.Combine(local, f)), File.ReadAllBytes(Path.Combine(remote, f)));
        }

        [Fact]
        public void Power_switches_the_listed_outlets_on_then_off()
        {
            using (Bench b = new Bench())
            {
                b.Start();
                Button power = b.Get<Button>("button2");
                Assert.True(power.Enabled);

                power.PerformClick();
                Assert.Contains("PS SET START", b.Log);
                Assert.Contains("PS SET DONE", b.Log);
                // The first press switches outlets 1 and 2 on, and the second press switches them
                // off.
                Assert.Equal(new[] { "ON", "ON" }, new[] { Outlet(1), Outlet(2) });

                power.PerformClick();
                Assert.Contains("PS SET DONE", b.Log);
                Assert.Equal(new[] { "OFF", "OFF" }, new[] { Outlet(1), Outlet(2) });
            }
        }

        [Fact]
        public void Run_with_UE_reboot_switches_the_Windows_UE_outlet_off_and_on()
        {
            using (Bench b = new Bench())
            {
                AddWinCase(b, 5031);
                b.Start();
                b.Get<CheckBox>("UploadTestLogsCheckBox").Checked = false;
                b.Get<CheckBox>("ueReboot").Checked = true;
                b.Queue("ul_win.txt");
                // The mark is taken just before the run, so only the run's own switchings are read
                // back.
                long mark = EventsMark();

                b.RunToEnd();

                // Exactly one off and one on for outlet 4, in that order, leaving the outlet on.
                Assert.Equal(new[] { "off 4", "on 4" }, EventsSince(mark));
                Assert.Equal("ON", Outlet(4));
                Assert.Contains("POWER CYCLE UE", b.Log);
                Assert.Contains("UE OFF, WAIT...2s", b.Log);
                Assert.Contains("UE ON, WAIT...4s", b.Log);
                Assert.Equal(new[] { "Done" }, b.Statuses);
            }
        }

        [Fact]
        public void Run_with_UE_reboot_and_no_power_switch_says_so_and_goes_on()
        {
            using (Bench b = new Bench())
            {
                // The program reads ps_host_name= wherever it stands in a line, so the line goes.
                b.Edit("iRunner.config", t => Regex.Replace(t, @"(?m)^ps_host_name=.*\n", ""));
                AddWinCase(b, 5032);
                b.Start();
                // Without ps_host_name the Power button is disabled, and the reboot request only
                // produces the message checked below.
                Assert.False(b.Get<Button>("button2").Enabled);
                b.Get<CheckBox>("UploadTestLogsCheckBox").Checked = false;
                b.Get<CheckBox>("ueReboot").Checked = true;
                b.Queue("ul_win.txt");
                long mark = EventsMark();

                b.RunToEnd();

                Assert.Contains("POWER SWITCH DISABLED, UE REBOOT DISABLED", b.Log);
                // No switching at all reaches events.log.
                Assert.Empty(EventsSince(mark));
                Assert.Equal(new[] { "Done" }, b.Statuses);
                RunTests.Table(b);
            }
        }

        [Fact]
        public void Files_of_a_finished_case_are_uploaded_to_the_log_server()
        {
            using (Bench b = new Bench())
            {
                AddLinCase(b, 5033);
                b.Start();
                // The upload box is on by default here, unlike in the tests that clear it.
                Assert.True(b.Get<CheckBox>("UploadTestLogsCheckBox").Checked);
                b.Queue("dl_lin.txt");

                b.RunToEnd();

                Assert.Equal(new[] { "Done" }, b.Statuses);
                Assert.Contains("Result Upload Start", b.Log);
                Assert.DoesNotContain("() Error", b.Log);
                AssertUploaded(b.CaseFolder, b.Log);
                Assert.False(File.Exists(Path.Combine(FtpLogs, Path.GetFileName(b.CaseFolder), "tcTrace")));
            }
        }

        [Fact]
        public void A_log_folder_chosen_from_the_Tools_menu_is_uploaded()
        {
            using (Bench b = new Bench())
            {
                // The random eight-character suffix makes EndsWith(name) match only this folder's
                // menu item.
                string name = "run-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                string local = Path.Combine(b.Root, "IPR_LOGS", name);
                Directory.CreateDirectory(local);
                File.WriteAllText(Path.Combine(local, "Manifest.txt"), "Att\tDL\n0\t9.5\n");
                File.WriteAllText(Path.Combine(local, "Server.txt"), "[  1] 0.0000-1.0000 sec  1.25 MBytes  10.5 Mbits/sec Set:0\n");
                // Two ordinary files and a tcTrace file, which must not be uploaded.
                File.WriteAllText(Path.Combine(local, "tcTrace"), "trace\n");
                b.Start();

                ToolStripMenuItem menu = LogUploadMenu(b);
                Assert.True(menu.Enabled);
                menu.PerformClick();
                ToolStripItem item = menu.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text.EndsWith(name));
                item.PerformClick();
                // A short pump lets the upload proceed before the server copy is checked.
                Bench.Pump(() => false, 0.3);

                Assert.Contains("Result Upload Start", b.Log);
                AssertUploaded(local, b.Log);
                Assert.False(File.Exists(Path.Combine(FtpLogs, name, "tcTrace")));
                Assert.True(b.Get<Button>("button2").Enabled);
            }
        }

        [Fact]
        public void With_the_log_server_unreachable_the_error_shows_and_the_program_goes_on()
        {
            using (Bench b = new Bench())
            {
                // 127.0.0.29: an address of the loopback net where nothing listens.
                b.Edit("Host.config", t => t.Replace("lcs_node=lcs1,127.0.0.21,", "lcs_node=lcs1,127.0.0.29,"));
                AddLinCase(b, 5034);
                b.Start();
                Assert.True(b.Get<CheckBox>("UploadTestLogsCheckBox").Checked);
                b.Queue("dl_lin.txt");

                b.RunToEnd();

                Assert.Equal(new[] { "Done" }, b.Statuses);
                // Both the folder creation and the file upload report their errors in the log.
                // Even so, the case ends Done, and the run button and the Log Upload menu stay
                // enabled.
                Assert.Contains(":CreateDir() Error", b.Log);
                Assert.Contains(":ftpUpload() Error", b.Log);
                Assert.True(b.Get<Button>("button1").Enabled);
                Assert.True(LogUploadMenu(b).Enabled);
            }
        }
    }
}

/*
 * Runs plugins.txt, whose plug-in sessions each open a Session window and run an iperf pair beside
 * the main one. The first test checks the window titles, the per-session server files Server1.txt
 * and Server2.txt, and the extra Manifest columns. The other two edit Host.config and the case
 * text as they are added: one moves a plug-in server onto a Linux host whose address must be
 * looked up, and one points a plug-in client at a host that refuses the login. PaneText gathers a
 * Session's text boxes for assertions and failure messages.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace iRunner.Tests
{
    /// <summary>Plug-in sessions: Session windows that run extra iperf pairs beside the main one.</summary>
    public class PluginTests
    {
        static string PaneText(Session session)
        {
            return string.Join("\n", session.Controls.OfType<TextBox>().Select(t => t.Text));
        }

        [Fact]
        public void Two_plugin_sessions_run_with_the_main_pair_log_their_servers_and_add_columns()
        {
            using (Bench b = new Bench())
            {
                b.AddCase("plugins.txt", "plugins.txt");
                b.Start();
                b.Get<CheckBox>("UploadTestLogsCheckBox").Checked = false;
                b.Queue("plugins.txt");

                b.RunToEnd(120);

                Session[] sessions = Application.OpenForms.OfType<Session>().ToArray();
                // Sorting the titles makes the check independent of the order in which the windows
                // were opened.
                Assert.Equal(new[] { "PlugIn-1  dl_ue1", "PlugIn-2  ul_ue2" }, sessions.Select(s => s.Text).OrderBy(t => t).ToArray());
                Assert.Equal(new[] { "Done" }, b.Statuses);

                Func<string> why = () => "\nServer.txt:\n" + b.Read("Server.txt") + "\nServer1.txt:\n" + b.Read("Server1.txt")
                    + "\nServer2.txt:\n" + b.Read("Server2.txt") + "\nManifest.txt:\n" + b.Read("Manifest.txt")
                    + "\nsession panes:\n" + string.Join("\n", sessions.Select(PaneText)) + "\nlog:\n" + b.Log;
                // A line must hold an interval, a rate before Mbits and a Set: attenuation, as in
                // "[  3]  0.0- 1.0 sec  1.19 MBytes  10.0 Mbits/sec Set:10". The space after the
                // interval's dash is optional, and Set may be negative.
                Regex tagged = new Regex(@"(\d+\.\d+-\s?\d+\.\d+).*?(\d+\.?\d+)\s+Mbits.?sec.*Set:(-?\d+\.?\d?)");
                foreach (string file in new[] { "Server1.txt", "Server2.txt" })
                {
                    string[] lines = b.Read(file).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    Assert.True(lines.Length > 0 && lines.All(l => tagged.IsMatch(l)), file + why());
                    // Both steps must appear in each file, as lines ending in Set:0 and Set:10.
                    Assert.True(lines.Any(l => l.EndsWith(" Set:0")) && lines.Any(l => l.EndsWith(" Set:10")), file + why());
                }

                string[] manifest = b.Read("Manifest.txt").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                // Nine columns: the attenuation, the DL and UL totals, the main pair's DL-0, then
                // each session's rate, each rate followed by its Sec column.
                int header = Array.IndexOf(manifest, "Att\tDL\tUL\tDL-0\tSec\tDL-1\tSec\tUL-2\tSec");
                Assert.True(header >= 0, "no table header in the Manifest" + why());
                // Rows run from the line after the header up to the first empty line.
                string[][] rows = manifest.Skip(header + 1).TakeWhile(l => l != "").Select(l => l.Split('\t')).ToArray();
                Assert.Equal(new[] { "0", "10" }, rows.Select(r => r[0]).ToArray());
                foreach (string[] row in rows)
                {
                    Assert.Equal(9, row.Length);
                    // DL and UL totals, the main rate and each session's rate.
                    foreach (int column in new[] { 1, 2, 3, 5, 7 })
                        Assert.True(float.Parse(row[column]) > 0, "zero rate in the Manifest row " + string.Join("\t", row) + why());
                }
            }
        }

        [Fact]
        public void A_plugin_UE_on_a_Linux_host_of_its_own_gets_its_address_after_the_UE_check_and_runs()
        {
            using (Bench b = new Bench())
            {
                // A second Linux UE PC (the epc_lin stand-in): only the plug-in lookup finds its address.
                b.Edit("Host.config", t => t + "ue_pc_node=ue_lin2,127.0.0.12,lin,linpw,Lin,(?<=inet\\saddr:)\\d+\\.\\d+\\.\\d+\\.\\d+,10,nps1,5\n");
                b.AddCase("plugins.txt", "plugins.txt", t => new Regex("plug_data_server_host_name=ue_lin").Replace(t, "plug_data_server_host_name=ue_lin2", 1));
                b.Start();
                b.Get<CheckBox>("UploadTestLogsCheckBox").Checked = false;
                b.Queue("plugins.txt");

                b.RunToEnd(150);

                // The log must show the second UE check and the looked-up address, and Server1.txt
                // must show that the session ran at step 10.
                Assert.Contains("SECOND UE_CHECK DONE", b.Log);
                Assert.Contains("UE_IP= 127.0.0.1", b.Log);
                Assert.Equal(new[] { "Done" }, b.Statuses);
                Assert.Contains(" Set:10", b.Read("Server1.txt"));
            }
        }

        [Fact]
        public void A_plugin_client_host_that_refuses_the_login_ends_the_run_with_its_error()
        {
            using (Bench b = new Bench())
            {
                // The new node carries a wrong password, so only the plug-in client's login fails.
                b.Edit("Host.config", t => t + "epc_server_node=epc_bad,127.0.0.12,lin,wrongpw,Lin,127.0.0.1,3\n");
                b.AddCase("plugins.txt", "plugins.txt", t => t.Replace("plug_data_client_host_name=epc_lin", "plug_data_client_host_name=epc_bad"));
                b.Start();
                b.Get<CheckBox>("UploadTestLogsCheckBox").Checked = false;
                b.Queue("plugins.txt");

                b.RunToEnd(90);

                // The error is read from that session's own panes; the run then returns to an
                // enabled Run.
                Session bad = Application.OpenForms.OfType<Session>().Single(s => s.Text == "PlugIn-1  dl_ue1");
                Assert.Contains("CLIENT TELNET LOGIN ERROR", PaneText(bad));
                Assert.True(b.Get<Button>("button1").Enabled);
                Assert.Equal("Run", b.Get<Button>("button1").Text);
            }
        }
    }
}

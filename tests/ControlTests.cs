/*
 * Drives the main form through a Bench: each test presses buttons, ticks boxes and fills text
 * boxes, then pumps messages until a state is reached. It then checks what the Monitor panes, the
 * queue statuses, the program log, the Manifest table and the IPR_LOGS folders show. Own and Short
 * rewrite the sample case as it is added, and Start opens the form with the per-case upload turned
 * off. Commands, ServerRates and Why read the Monitor's two text panes for the assertions and for
 * the failure messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace iRunner.Tests
{
    /// <summary>The controls around a run: Stop, Pause, the queue and its loop count, the overrides, adaptive throughput and Clean.</summary>
    public class ControlTests
    {
        /// <summary>A sample case on iperf port 5041 (others use 5001 on the same bench), with further settings.</summary>
        static Func<string, string> Own(string more = "")
        {
            // Both changes work on the whole case text. Every exact "data_server_string=iperf -s"
            // gains -p 5041. The client port line, followed by whatever more holds, is appended at
            // the end so it comes after the case's own settings.
            return t => t.Replace("data_server_string=iperf -s", "data_server_string=iperf -s -p 5041")
                + "data_client_string_append=-p 5041\n" + more;
        }

        /// <summary>A case named name of one step of 3 seconds (a later line of a case wins).</summary>
        static Func<string, string> Short(string name)
        {
            // script_name is renamed first and Own is applied to the result, so the three-second
            // duration and atten_stop=0 land after the case's own lines. With the sweep stopping
            // at its start of 0, the case runs a single step. Short("a") yields a case whose log
            // folders begin with "a-", as the loop test checks.
            return t => Own("data_duration=3\natten_stop=0\n")(t.Replace("script_name=dl_lin", "script_name=" + name));
        }

        /// <summary>Starts Form1 with the log upload after each case off.</summary>
        static void Start(Bench b)
        {
            b.Start();
            // Without this, each finished case would also attempt the FTP upload that
            // PowerFtpTests checks with the box left on.
            b.Get<CheckBox>("UploadTestLogsCheckBox").Checked = false;
        }

        /// <summary>
        /// The iperf client commands the program shows in the Monitor's client pane and sends once
        /// the RF is ready (not the host's echo of them, nor the next one it shows as the run ends).
        /// </summary>
        static string[] Commands(Bench b)
        {
            // (?m) lets ^ match at each line start, and [^\r\n]* keeps a match inside one line.
            // The lookahead requires the very next line to begin with RF Ready without taking it
            // into the value. A two-step run therefore yields two commands, as the override tests
            // expect.
            return Regex.Matches(b.Monitor.textMon1.Text, @"(?m)^iperf -c [^\r\n]*(?=\r?\nRF Ready)").Cast<Match>().Select(m => m.Value).ToArray();
        }


        /// <summary>
        /// The rates of the server's lines the program shows before it stops the server for the
        /// next step, or after it starts it again (lines may run together in the pane, each
        /// starting with "[").
        /// </summary>
        static float[] ServerRates(Bench b, bool secondStep)
        {
            string server = b.Monitor.textMon2.Text;
            // IndexOf finds only the first marker of each kind. The first step's lines are those
            // before the first SERVER STOP:, and the second step's lines run from the first SERVER
            // START: to the end of the pane.
            int stop = server.IndexOf("SERVER STOP:");
            int start = server.IndexOf("SERVER START:");
            // A missing marker also fails here, because IndexOf then gives -1.
            Assert.True(stop > 0 && start > stop, "the server did not restart between steps" + Why(b));
            // The split breaks at any line ending and, through the zero-width lookahead, just
            // before each "[", so two server lines printed without a newline become two items.
            // From "[  3] 0.0-1.0 sec 1.19 MBytes 10.0 Mbits/sec" the number before Mbits, 10.0,
            // is taken, since MBytes does not match. Lines with no such number are dropped.
            return Regex.Split(secondStep ? server.Substring(start) : server.Substring(0, stop), @"\r\n|\n|\r|(?=\[)").Where(l => l.StartsWith("["))
                .Select(l => Regex.Match(l, @"(\d+\.\d+)\s?Mbits")).Where(m => m.Success).Select(m => float.Parse(m.Groups[1].Value)).ToArray();
        }

        /// <summary>
        /// Added to assertion messages so a failure shows both Monitor panes and the program log.
        /// </summary>
        static string Why(Bench b)
        {
            return "\nclient pane:\n" + b.Monitor.textMon1.Text + "\nserver pane:\n" + b.Monitor.textMon2.Text + "\nlog:\n" + b.Log;
        }

        [Fact]
        public void Stop_ends_the_run_marks_the_case_and_skips_the_rest_of_the_queue()
        {
            using (Bench b = new Bench())
            {
                b.AddCase("a.txt", "dl_lin.txt", Own());
                b.AddCase("b.txt", "dl_lin.txt", Own());
                Start(b);
                // A loop count of two shows that Stop ends the whole run, not just the current
                // pass over the queue.
                b.Get<NumericUpDown>("loopCount").Value = 2;
                b.Queue("a.txt");
                b.Queue("b.txt");
                Button run = b.Get<Button>("button1");
                run.PerformClick();
                // Waits up to 60 seconds until the run button has become an enabled Stop and the
                // first step has reached RF Ready, so the press below lands while a step is
                // running.
                Bench.Pump(() => run.Text == "Stop" && run.Enabled && b.Monitor.textMon1.Text.Contains("RF Ready"), 60);
                Assert.True(run.Text == "Stop" && run.Enabled, "no Stop while the first step ran" + Why(b));

                // The same button now acts as Stop.
                run.PerformClick();
                Bench.Pump(() => b.Get<Button>("rightArr").Enabled && run.Text == "Run", 60);

                Assert.True(b.Get<Button>("rightArr").Enabled && run.Text == "Run" && run.Enabled, "the program did not return to Run" + Why(b));
                // The stopped case is marked Stop, and b keeps its ok status because it never
                // started. One log folder and one RF Ready confirm that no other case or step
                // began, and both Monitor threads report their exit.
                Assert.Equal(new[] { "Stop", "ok" }, b.Statuses);
                Assert.Single(Directory.GetDirectories(Path.Combine(b.Root, "IPR_LOGS")));
                Assert.Equal(1, Bench.Count(b.Monitor.textMon1.Text, "RF Ready"));
                Assert.Contains("CLIENT THREAD EXIT", b.Monitor.textMon1.Text);
                Assert.Contains("SERVER THREAD EXIT", b.Monitor.textMon2.Text);
            }
        }

        [Fact]
        public void Pause_holds_the_next_step_before_its_iperf_and_unchecked_the_run_goes_on()
        {
            using (Bench b = new Bench())
            {
                b.AddCase("dl_lin.txt", "dl_lin.txt", Own());
                Start(b);
                b.Queue("dl_lin.txt");
                Button run = b.Get<Button>("button1");
                CheckBox pause = b.Get<CheckBox>("pauseBox");
                run.PerformClick();
                Bench.Pump(() => b.Monitor.textMon1.Text.Contains("RF Ready"), 60);
                // Pause is ticked while the first step runs. The run must still advance to step 10
                // and then hold it before its iperf.
                pause.Checked = true;
                // The Monitor shows the second step as set.
                Func<bool> second = () => b.Monitor.Controls.OfType<Label>().Any(l => l.Text.Contains("-->10 "));
                Bench.Pump(second, 60);
                Assert.True(second(), "the run did not reach its second step" + Why(b));
                // Time for a step of 4 seconds to start and end, were it not held.
                Bench.Pump(() => false, 8);
                // These counts and the status are taken while still paused. One RF Ready and one
                // Control Ready after eight more seconds mean the second step's iperf had not
                // started.
                int started = Bench.Count(b.Monitor.textMon1.Text, "RF Ready");
                int ready = Bench.Count(b.Log, "Control Ready");
                string status = b.Statuses.Single();

                // Unticking releases the held step. The run then finishes with both steps in the
                // table, two RF Ready lines and the case Done.
                pause.Checked = false;
                Bench.Pump(() => b.Get<Button>("rightArr").Enabled && run.Text == "Run", 60);
                Assert.True(run.Text == "Run", "the run did not end after the pause" + Why(b));
                Assert.Equal(1, started);
                Assert.Equal(1, ready);
                Assert.Equal("Running", status);
                Assert.Equal(new[] { "Done" }, b.Statuses);
                Assert.Equal(2, Bench.Count(b.Monitor.textMon1.Text, "RF Ready"));
                Assert.Equal(new[] { "0", "10" }, RunTests.Table(b).Select(r => r[0]).ToArray());
            }
        }

        [Fact]
        public void Progress_bar_follows_the_steps_of_a_rising_and_a_falling_sweep()
        {
            using (Bench b = new Bench())
            {
                // up keeps the case's start 0 and stop 10 but steps by 5, giving steps 0, 5 and
                // 10; down runs 10, 5 and 0.
                b.AddCase("up.txt", "dl_lin.txt", Own("data_duration=3\natten_step=5\n"));
                b.AddCase("down.txt", "dl_lin.txt", Own("data_duration=3\natten_start=10\natten_stop=0\natten_step=5\n"));
                Start(b);
                b.Queue("up.txt");
                b.Queue("down.txt");
                ProgressBar bar = b.Get<ProgressBar>("testProgress");
                Button run = b.Get<Button>("button1");
                Button right = b.Get<Button>("rightArr");
                // The bar's value each time a Monitor shows a new step.
                List<string> seen = new List<string>();
                Label shown = null;
                string text = null;
                run.PerformClick();
                Bench.Pump(() =>
                {
                    // LastOrDefault takes the most recently opened Monitor. The bar is sampled the
                    // moment a step label appears or changes.
                    Monitor monitor = Application.OpenForms.OfType<Monitor>().LastOrDefault();
                    Label step = monitor == null ? null : monitor.Controls.OfType<Label>().FirstOrDefault(l => l.Text.Contains("-->"));
                    // Comparing the label object as well as its text records a repeated step text
                    // if it is shown by a different label. This lets the consecutive entries
                    // 10=100 and 10=0 both be recorded when the second case starts.
                    if (step != null && (step != shown || step.Text != text))
                    {
                        shown = step;
                        text = step.Text;
                        // An entry pairs the step number after --> with the bar value, for example
                        // "5=50" when step 5 of 0, 5, 10 is shown.
                        seen.Add(Regex.Match(text, @"-->(\d+)").Groups[1].Value + "=" + bar.Value);
                    }
                    return right.Enabled && run.Text == "Run";
                }, 180);

                Assert.True(right.Enabled && run.Text == "Run", "the queue did not end" + Why(b));
                // The bar restarts at 0 for the second case, so it tracks progress within one
                // case: with three steps, each new step adds 50.
                Assert.Equal(new[] { "0=0", "5=50", "10=100", "10=0", "5=50", "0=100" }, seen);
            }
        }

        [Fact]
        public void Two_cases_with_loop_count_two_run_four_times_in_order_and_return_to_Run()
        {
            using (Bench b = new Bench())
            {
                b.AddCase("a.txt", "dl_lin.txt", Short("a"));
                b.AddCase("b.txt", "dl_lin.txt", Short("b"));
                Start(b);
                b.Get<NumericUpDown>("loopCount").Value = 2;
                b.Queue("a.txt");
                b.Queue("b.txt");
                Button run = b.Get<Button>("button1");
                Button right = b.Get<Button>("rightArr");
                List<string> seen = new List<string>();
                run.PerformClick();
                Bench.Pump(() =>
                {
                    // Statuses are joined in queue order and only changes are kept, so each
                    // transition is recorded once however often Pump calls the predicate.
                    string now = string.Join(",", b.Statuses);
                    if (seen.Count == 0 || seen.Last() != now) seen.Add(now);
                    return right.Enabled && run.Text == "Run";
                }, 180);

                Assert.True(right.Enabled && b.Get<Button>("leftArr").Enabled && run.Text == "Run" && run.Enabled, "the queue did not end; log:\n" + b.Log);
                // The five states trace two passes. a runs while b is still ok, then b runs, then
                // the second pass reruns a while b still shows Done, then b runs again, and both
                // end Done.
                Assert.Equal(new[] { "Running,ok", "Done,Running", "Running,Done", "Done,Running", "Done,Done" }, seen);
                // TrimEnd keeps a trailing separator from making GetFileName return an empty name.
                string[] folders = Directory.GetDirectories(Path.Combine(b.Root, "IPR_LOGS")).Select(d => Path.GetFileName(d.TrimEnd('/', '\\'))).ToArray();
                // Each folder name begins with its script name up to the first '-', so the sorted
                // prefixes give two folders per case. A name without '-' would make Substring
                // throw.
                Assert.Equal(new[] { "a", "a", "b", "b" }, folders.Select(f => f.Substring(0, f.IndexOf('-'))).OrderBy(n => n).ToArray());
            }
        }

        [Fact]
        public void Overrides_replace_the_duration_the_range_and_the_adaptive_coefficient()
        {
            using (Bench b = new Bench())
            {
                b.AddCase("dl_lin.txt", "dl_lin.txt", Own());
                Start(b);
                // Each override takes effect only with its own check box ticked: one for the
                // duration, one for the start-stop-step range and one for the adaptive
                // coefficient.
                b.Get<CheckBox>("cBoxDur").Checked = true;
                b.Get<TextBox>("timeBox").Text = "3";
                b.Get<CheckBox>("cBoxStep").Checked = true;
                b.Get<TextBox>("startBox").Text = "5";
                b.Get<TextBox>("stopBox").Text = "15";
                b.Get<TextBox>("stepBox").Text = "10";
                b.Get<CheckBox>("cBoxAtput").Checked = true;
                b.Get<TextBox>("atputBox").Text = "20";
                b.Queue("dl_lin.txt");
                // Start 5, stop 15 and step 10 give the two steps 5 and 15, each run for three
                // seconds.
                b.RunToEnd();

                Assert.Equal(new[] { "Done" }, b.Statuses);
                Assert.Equal("Duration=3", b.Get<Label>("labDur").Text);
                Assert.Equal(new[] { "Start=5", "Stop=15", "Step=10" }, new[] { "labStart", "labStop", "labStep" }.Select(n => b.Get<Label>(n).Text).ToArray());
                Assert.Equal("Adaptive Tput Coef=20%", b.Get<Label>("labAtput").Text);
                string[] commands = Commands(b);
                Assert.Equal(2, commands.Length);
                Assert.All(commands, c => Assert.Contains(" -t3 ", c));
                // The coefficient raises the second step's rate (the case has none).
                Assert.Contains(" -b10M ", commands[0]);
                Assert.DoesNotContain(" -b10M ", commands[1]);
                Assert.Equal(new[] { "5", "15" }, RunTests.Table(b).Select(r => r[0]).ToArray());
                // The coefficient also appears in the Manifest as x20%.
                Assert.Contains("x20%", b.Read("Manifest.txt"));
            }
        }

        [Fact]
        public void Overrides_that_are_not_numbers_turn_to_err_and_the_case_values_are_kept()
        {
            using (Bench b = new Bench())
            {
                b.AddCase("dl_lin.txt", "dl_lin.txt", Own());
                Start(b);
                string[] boxes = { "timeBox", "startBox", "stopBox", "stepBox", "atputBox" };
                foreach (string box in new[] { "cBoxDur", "cBoxStep", "cBoxAtput" }) b.Get<CheckBox>(box).Checked = true;
                // Each value is rejected: a unit suffix, a letter, a letter O standing in for a
                // zero, and a percent sign. "-10" turning into err shows that a negative step is
                // refused as well.
                string[] values = { "3s", "a", "1O", "-10", "20%" };
                for (int i = 0; i < boxes.Length; i++) b.Get<TextBox>(boxes[i]).Text = values[i];
                b.Queue("dl_lin.txt");
                b.RunToEnd();

                Assert.Equal(new[] { "Done" }, b.Statuses);
                // Every box shows err after the run. The labels and both commands keep the case's
                // own values: duration 4, range 0 to 10 step 10, rate 10M and no adaptive
                // coefficient.
                Assert.All(boxes, n => Assert.Equal("err", b.Get<TextBox>(n).Text));
                Assert.Equal("Duration=4", b.Get<Label>("labDur").Text);
                Assert.Equal(new[] { "Start=0", "Stop=10", "Step=10" }, new[] { "labStart", "labStop", "labStep" }.Select(n => b.Get<Label>(n).Text).ToArray());
                Assert.Equal("Adaptive Tput Coef=Off", b.Get<Label>("labAtput").Text);
                string[] commands = Commands(b);
                Assert.Equal(2, commands.Length);
                Assert.All(commands, c => Assert.Contains(" -b10M -t4 ", c));
                Assert.Equal(new[] { "0", "10" }, RunTests.Table(b).Select(r => r[0]).ToArray());
            }
        }

        [Fact]
        public void Adaptive_throughput_raises_the_next_step_rate_to_the_server_mean_plus_the_percentage()
        {
            using (Bench b = new Bench())
            {
                b.AddCase("dl_lin.txt", "dl_lin.txt", Own("data_tput_adjustment=20\n"));
                Start(b);
                b.Queue("dl_lin.txt");
                b.RunToEnd();

                Assert.Equal(new[] { "Done" }, b.Statuses);
                Assert.Equal("Adaptive Tput Coef=20%", b.Get<Label>("labAtput").Text);
                float[] rates = ServerRates(b, false);
                Assert.NotEmpty(rates);
                // The second step's rate is the ceiling of the first step's server mean raised by
                // 20%. A mean of 9.5 Mbits/sec gives 11.4 and so -b12M.
                int expected = (int)Math.Ceiling(rates.Average() * 1.2);
                string[] commands = Commands(b);
                Assert.Equal(2, commands.Length);
                Assert.Contains(" -b10M ", commands[0]);
                Assert.True(commands[1].Contains(" -b" + expected + "M "), "expected -b" + expected + "M from " + string.Join(" ", rates) + Why(b));
            }
        }

        [Fact]
        public void Adaptive_throughput_between_Windows_hosts_sends_the_next_step_at_the_raised_rate()
        {
            using (Bench b = new Bench())
            {
                b.AddCase("ul_win.txt", "ul_win.txt", Own("data_tput_adjustment=20\n"));
                Start(b);
                b.Queue("ul_win.txt");
                b.RunToEnd();

                Assert.Equal(new[] { "Done" }, b.Statuses);
                float[] rates = ServerRates(b, false);
                Assert.NotEmpty(rates);
                // A Windows client does not show its command; the second step is measured at
                // -b<N>M, and iperf's M is 2^20 bits.
                double expected = Math.Ceiling(rates.Average() * 1.2) * 1.048576;
                Assert.Equal(new[] { "0", "10" }, RunTests.Table(b).Select(r => r[0]).ToArray());
                // Measured by the restarted server (a late line of the first step may join the
                // second step's row of the table).
                float[] second = ServerRates(b, true);
                // Every second-step server line must lie within 2% of that value, about 0.21 in
                // the 10M example.
                Assert.True(second.Length > 0 && second.All(r => Math.Abs(r - expected) < expected * 0.02),
                    "expected about " + expected + " at the second step from " + string.Join(" ", rates) + Why(b));
            }
        }

        [Fact]
        public void Step_override_sets_the_range_of_an_AFX_sweep()
        {
            using (Bench b = new Bench())
            {
                // The case's own AFX sweep is 5 to 15 step 10; the overrides below move it to 20
                // and 30.
                b.AddCase("afx.txt", "ul_win.txt", Own("data_duration=3\nafx_att_afx=yes\nafx_att_telnet_host_name=afx1\nafx_att_ports_list=1\n"
                    + "afx_att_num_ports=2\nafx_att_close_unused=yes\nafx_att_max=60\nafx_att_start=5\nafx_att_stop=15\nafx_att_step=10\n"));
                Start(b);
                b.Get<CheckBox>("cBoxStep").Checked = true;
                b.Get<TextBox>("startBox").Text = "20";
                b.Get<TextBox>("stopBox").Text = "30";
                b.Get<TextBox>("stepBox").Text = "10";
                b.Queue("afx.txt");
                b.RunToEnd();

                Assert.Equal(new[] { "Done" }, b.Statuses);
                Assert.Equal(new[] { "Start=20", "Stop=30", "Step=10" }, new[] { "labStart", "labStop", "labStep" }.Select(n => b.Get<Label>(n).Text).ToArray());
                // Each step as set, run together with the attenuator's read-back of the port.
                string[] set = Regex.Matches(b.Log, @"Attenuation Changed To: (\d+)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
                Assert.Equal(2, set.Length);
                Assert.StartsWith("20", set[0]);
                Assert.StartsWith("30", set[1]);
                Assert.Equal(new[] { "20", "30" }, RunTests.Table(b).Select(r => r[0]).ToArray());
            }
        }

        [Fact]
        public void Clean_closes_the_Monitor_and_the_plugin_windows_and_empties_the_run_log()
        {
            using (Bench b = new Bench())
            {
                // The plug_data_ lines add a plug-in session, so the run leaves one Session window
                // beside the Monitor for Clean to close.
                b.AddCase("dl_lin.txt", "dl_lin.txt", Own("data_duration=3\natten_stop=0\n"
                    + "plug_data_session=pl\nplug_data_server_host_name=ue_lin\nplug_data_client_host_name=epc_lin\n"
                    + "plug_data_direction=dl\nplug_data_protocol=udp\nplug_data_rate=5M\nplug_data_packet_length=1200\n"
                    + "plug_data_duration=3\nplug_data_multistream=no\nplug_data_iperf_log=yes\n"
                    + "plug_data_server_string=iperf -s -p 5045\nplug_data_client_string=iperf -c\nplug_data_client_string_append=-p 5045\n"));
                Start(b);
                b.Queue("dl_lin.txt");
                b.RunToEnd();
                Assert.Single(Application.OpenForms.OfType<Session>());
                Assert.Single(Application.OpenForms.OfType<Monitor>());
                Assert.NotEqual("", b.Log);

                // The menu items are found by their visible texts; Single throws if Tools or Clean
                // is missing or appears twice.
                ToolStripMenuItem tools = b.Form.MainMenuStrip.Items.Cast<ToolStripItem>().OfType<ToolStripMenuItem>().Single(i => i.Text == "Tools");
                tools.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Clean").PerformClick();
                // A short pump lets the window closes be processed before the checks.
                Bench.Pump(() => false, 0.3);

                Assert.Empty(Application.OpenForms.OfType<Session>());
                Assert.Empty(Application.OpenForms.OfType<Monitor>());
                Assert.Equal("", b.Log);
            }
        }
    }
}

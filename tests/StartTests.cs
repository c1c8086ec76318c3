/*
 * Checks the main window after Start, its queue, undo, palette, side switch and Open menu, without
 * running any case. Each test builds a Bench, may add cases or edit a config file, calls Start,
 * then acts through controls found by name. The queue is filled with Queue and emptied with the
 * left arrow or undo. In these tests the Run button is enabled when the queue holds a case and
 * disabled when it is empty.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace iRunner.Tests
{
    /// <summary>The main window as it starts, the queue, the palette, the CS/SC switch and Open.</summary>
    public class StartTests
    {
        [Fact]
        public void Start_lists_tags_enables_power_and_upload_and_shows_the_cases()
        {
            using (Bench b = new Bench())
            {
                b.AddCase("dl_lin.txt", "dl_lin.txt");
                b.Start();

                ListView pList = b.Get<ListView>("pList");
                // Each tag row shows name and value, in this order.
                Assert.Equal(new[] { "Bench=loopback", "Operator=lab" },
                    pList.Items.Cast<ListViewItem>().Select(i => i.Text + "=" + i.SubItems[1].Text).ToArray());
                // With the configured names nps1 and lcs1, the power button and the upload box are
                // both enabled, and the box is checked.
                Assert.True(b.Get<Button>("button2").Enabled);
                Assert.True(b.Get<CheckBox>("UploadTestLogsCheckBox").Enabled);
                Assert.True(b.Get<CheckBox>("UploadTestLogsCheckBox").Checked);
                TreeNode root = b.Get<TreeView>("scriptTree").Nodes[0];
                Assert.Equal("IPR_CONFIG", root.Text);
                Assert.Equal(new[] { "dl_lin.txt" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
                // With nothing queued, Run stays disabled.
                Assert.False(b.Get<Button>("button1").Enabled);
            }
        }

        [Fact]
        public void Start_without_matching_power_switch_or_log_server_leaves_both_off()
        {
            using (Bench b = new Bench())
            {
                // With nps9 and lcs9 in place of the configured names, both controls come up
                // disabled and the upload box unchecked.
                b.Edit("iRunner.config", t => t.Replace("ps_host_name=nps1", "ps_host_name=nps9").Replace("log_server_name=lcs1", "log_server_name=lcs9"));
                b.Start();

                Assert.False(b.Get<Button>("button2").Enabled);
                Assert.False(b.Get<CheckBox>("UploadTestLogsCheckBox").Enabled);
                Assert.False(b.Get<CheckBox>("UploadTestLogsCheckBox").Checked);
            }
        }

        [Fact]
        public void Right_arrow_queues_a_case_or_a_folder_and_left_arrow_removes()
        {
            using (Bench b = new Bench())
            {
                b.AddCase("dl_lin.txt", "dl_lin.txt");
                Directory.CreateDirectory(Path.Combine(b.ConfigDir, "set"));
                b.AddCase("set/a.txt", "dl_lin.txt");
                b.AddCase("set/b.txt", "dl_lin.txt");
                b.Start();
                ListView list = b.Get<ListView>("scriptList");

                b.Queue("dl_lin.txt");
                // Queuing the folder adds each of its two files; order is not checked, so names
                // are sorted before comparing.
                b.Queue("set");
                Assert.Equal(new[] { "a.txt", "b.txt", "dl_lin.txt" }, list.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(t => t).ToArray());
                Assert.Equal(new[] { "ok", "ok", "ok" }, b.Statuses);
                Assert.True(b.Get<Button>("button1").Enabled);

                // Selecting every item and pressing the left arrow empties the queue, which
                // disables Run and the left arrow.
                foreach (ListViewItem item in list.Items) item.Selected = true;
                Bench.Click(b.Get<Button>("leftArr"));
                Assert.Empty(list.Items);
                Assert.False(b.Get<Button>("button1").Enabled);
                Assert.False(b.Get<Button>("leftArr").Enabled);
            }
        }

        [Fact]
        public void Undo_takes_back_the_arrow_presses_newest_first()
        {
            using (Bench b = new Bench())
            {
                b.AddCase("a.txt", "dl_lin.txt");
                Directory.CreateDirectory(Path.Combine(b.ConfigDir, "set"));
                b.AddCase("set/b.txt", "dl_lin.txt");
                b.AddCase("set/c.txt", "dl_lin.txt");
                b.Start();
                ListView list = b.Get<ListView>("scriptList");
                Button undo = b.Get<Button>("undoButton");
                Func<string> items = () => string.Join(",", list.Items.Cast<ListViewItem>().Select(i => i.Text + ":" + i.SubItems[1].Text));

                // Three presses in order: a, then the folder with b and c, then removal of a.
                b.Queue("a.txt");
                b.Queue("set");
                list.Items[0].Selected = true;
                Bench.Click(b.Get<Button>("leftArr"));
                Assert.Equal("b.txt:ok,c.txt:ok", items());

                // Undo goes newest first: the removal is taken back and a returns at the front,
                // then the folder's two files go in one step.
                undo.PerformClick();
                Assert.Equal("a.txt:ok,b.txt:ok,c.txt:ok", items());
                undo.PerformClick();
                Assert.Equal("a.txt:ok", items());
                Assert.True(b.Get<Button>("button1").Enabled);
                undo.PerformClick();
                // The third press takes back a; the fourth finds nothing to undo and leaves the
                // empty queue as it is.
                undo.PerformClick();
                Assert.Equal("", items());
                Assert.False(b.Get<Button>("button1").Enabled);
                Assert.False(b.Get<Button>("leftArr").Enabled);
            }
        }

        [Fact]
        public void Palette_recolours_and_csFlip_switches_sides()
        {
            using (Bench b = new Bench())
            {
                b.Start();
                // Palette is found under the Tools menu by its text.
                ToolStripMenuItem palette = (ToolStripMenuItem)b.Form.MainMenuStrip.Items.Cast<ToolStripMenuItem>()
                    .Single(i => i.Text == "Tools").DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Palette");
                palette.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Blue").PerformClick();
                Assert.Equal(Color.RoyalBlue, b.Form.BackColor);
                palette.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Green").PerformClick();
                Assert.Equal(Color.DarkGreen, b.Form.BackColor);

                Button flip = b.Get<Button>("csFlip");
                // csFlip toggles its text between CS and SC and the static Form1.clientUp with it;
                // the second press restores both, so the static flag ends as true.
                flip.PerformClick();
                Assert.Equal("SC", flip.Text);
                Assert.False(Form1.clientUp);
                flip.PerformClick();
                Assert.Equal("CS", flip.Text);
                Assert.True(Form1.clientUp);
            }
        }

        [Fact]
        public void Open_reloads_the_settings_and_the_tree()
        {
            using (Bench b = new Bench())
            {
                b.Start();
                b.AddCase("new.txt", "dl_lin.txt");
                // A new case and an "&Added=1" tag are written after Start, so only a reload can
                // show them.
                b.Edit("iRunner.config", t => t + "&Added=1\n");

                // Open is a top-level menu item, clicked like any other.
                b.Form.MainMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Open").PerformClick();

                Assert.Contains("new.txt", b.Get<TreeView>("scriptTree").Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Contains("Added", b.Get<ListView>("pList").Items.Cast<ListViewItem>().Select(i => i.Text));
            }
        }
    }
}

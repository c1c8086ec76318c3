using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace iRunner.Tests
{
    /// <summary>
    /// A start folder for one test: run/ with iRunner.config and Host.config (the samples of the
    /// checkout unless the test gives its own), IPR_CONFIG/ beside it with the test's cases, and
    /// Form1 started there as a user starts it. The bench stand-ins of stubs/bench.conf must be
    /// running (tests/run starts them).
    /// </summary>
    public sealed class Bench : IDisposable
    {
        public static readonly string Repo = FindRepo();
        public readonly string Root;
        public readonly string RunDir;
        public readonly string ConfigDir;
        public Form1 Form;

        public Bench()
        {
            Root = Path.Combine(Path.GetTempPath(), "irunner-test-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            RunDir = Path.Combine(Root, "run");
            ConfigDir = Path.Combine(Root, "IPR_CONFIG");
            Directory.CreateDirectory(RunDir);
            Directory.CreateDirectory(ConfigDir);
            File.Copy(Path.Combine(Repo, "run", "iRunner.config"), Path.Combine(RunDir, "iRunner.config"));
            File.Copy(Path.Combine(Repo, "run", "Host.config"), Path.Combine(RunDir, "Host.config"));
        }

        static string FindRepo()
        {
            string dir = Path.GetDirectoryName(typeof(Bench).Assembly.Location);
            while (!File.Exists(Path.Combine(dir, "iRunner.csproj"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        /// <summary>Replaces the text of a settings file of run/ with its text edited by edit.</summary>
        public void Edit(string file, Func<string, string> edit)
        {
            string path = Path.Combine(RunDir, file);
            File.WriteAllText(path, edit(File.ReadAllText(path)));
        }

        /// <summary>Writes a test case into IPR_CONFIG: a sample case of the checkout, edited.</summary>
        public string AddCase(string name, string sample, Func<string, string> edit = null)
        {
            string text = File.ReadAllText(Path.Combine(Repo, "IPR_CONFIG", sample));
            File.WriteAllText(Path.Combine(ConfigDir, name), edit == null ? text : edit(text));
            return name;
        }

        public void Start()
        {
            Directory.SetCurrentDirectory(RunDir);
            Form = new Form1();
            Form.Show();
            Pump(() => false, 0.3);
        }

        public T Get<T>(string name) where T : Control
        {
            return (T)Form.Controls.Find(name, true).Single();
        }

        public string Log { get { return Get<TextBox>("textBox5").Text; } }

        public static void Pump(Func<bool> until, double seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!until() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static void Click(Control control)
        {
            typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0) });
        }

        /// <summary>Selects a node of the script tree (a path such as "dl.txt") and presses the right arrow.</summary>
        public void Queue(string path)
        {
            TreeView tree = Get<TreeView>("scriptTree");
            TreeNode node = tree.Nodes[0];
            foreach (string part in path.Split('/').Where(p => p != ""))
                node = node.Nodes.Cast<TreeNode>().Single(n => n.Text == part);
            tree.SelectedNode = node;
            Click(Get<Button>("rightArr"));
        }

        public string[] Statuses
        {
            get { return Get<ListView>("scriptList").Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray(); }
        }

        /// <summary>Presses Run and pumps messages until the program is back at Run with the arrows enabled.</summary>
        public void RunToEnd(double seconds = 90)
        {
            Button run = Get<Button>("button1");
            Button right = Get<Button>("rightArr");
            run.PerformClick();
            Pump(() => right.Enabled && run.Text == "Run", seconds);
            Assert.True(right.Enabled && run.Text == "Run", "the run did not end in time; log:\n" + Log);
        }

        public Monitor Monitor { get { return Application.OpenForms.OfType<Monitor>().Last(); } }

        /// <summary>The one log folder the runs wrote into ../IPR_LOGS, or the last of several.</summary>
        public string CaseFolder
        {
            get { return Directory.GetDirectories(Path.Combine(Root, "IPR_LOGS")).OrderBy(d => Directory.GetCreationTime(d)).Last(); }
        }

        /// <summary>How often part stands in text.</summary>
        public static int Count(string text, string part)
        {
            return Regex.Matches(text, Regex.Escape(part)).Count;
        }

        public string Read(string file)
        {
            return File.ReadAllText(Path.Combine(CaseFolder, file));
        }

        public void Dispose()
        {
            // A test that failed mid-run ends the run first, so no worker thread calls into a
            // disposed form.
            if (Form != null && !Get<Button>("rightArr").Enabled)
            {
                Form1.atten_script_ended = true;
                Pump(() => Get<Button>("rightArr").Enabled, 60);
            }
            foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Dispose();
            Directory.SetCurrentDirectory(Repo);
            try { Directory.Delete(Root, true); } catch { }
        }
    }
}

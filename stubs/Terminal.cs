// Terminal: a stand-in for the outside telnet library that iRunner was built against. It was
// written from the program's callers in src/ only, and holds just the members they use: a
// telnet client that refuses every option so that the peer talks plain text, and a virtual
// screen of width x height characters that the callers wait on and read back.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace iRunner
{
    /// <summary>
    /// A telnet session whose received text is drawn on a virtual screen. Bytes are read on a
    /// background thread, so the screen keeps filling while a caller waits on it.
    /// </summary>
    public class Terminal
    {
        private const byte IAC = 255, DONT = 254, DO = 253, WONT = 252, WILL = 251, SB = 250, SE = 240;

        private readonly string host;
        private readonly int port;
        private readonly int connectTimeout;
        private readonly TerminalScreen screen;
        private readonly object connLock = new object();
        private readonly object sendLock = new object();
        private TcpClient client;
        private NetworkStream stream;

        // Seconds a wait without its own timeout lasts; it starts as the constructor's timeout.
        public int timeoutReceive;

        public Terminal(string host, int port, int timeoutSeconds, int width, int height)
        {
            this.host = host;
            this.port = port;
            connectTimeout = timeoutSeconds;
            timeoutReceive = timeoutSeconds;
            screen = new TerminalScreen(width, height);
        }

        public TerminalScreen VirtualScreen { get { return screen; } }

        // Returns false, without throwing, when the host cannot be reached within the timeout.
        public bool Connect()
        {
            Close();
            TcpClient c = new TcpClient();
            try
            {
                IAsyncResult ar = c.BeginConnect(host, port, null, null);
                int ms = connectTimeout > 0 ? (int)Math.Min(int.MaxValue, connectTimeout * 1000L) : Timeout.Infinite;
                if (!ar.AsyncWaitHandle.WaitOne(ms))
                {
                    c.Close();
                    return false;
                }
                c.EndConnect(ar);
                c.NoDelay = true;
                NetworkStream s = c.GetStream();
                lock (connLock)
                {
                    client = c;
                    stream = s;
                }
                Thread reader = new Thread(ReadLoop);
                reader.IsBackground = true;
                reader.Name = "Terminal " + host + ":" + port;
                reader.Start(c);
                return true;
            }
            catch (Exception)
            {
                try { c.Close(); } catch (Exception) { }
                return false;
            }
        }

        public void Close()
        {
            TcpClient c;
            lock (connLock)
            {
                c = client;
                client = null;
                stream = null;
            }
            if (c != null)
                try { c.Close(); } catch (Exception) { }
        }

        public bool IsOpenConnection()
        {
            lock (connLock) return client != null;
        }

        /// <summary>
        /// Sends the text, then CR LF when newline is true. Does nothing, and never throws, when
        /// the terminal is not connected or the socket is broken.
        /// </summary>
        public void SendResponse(string text, bool newline)
        {
            NetworkStream s;
            lock (connLock) s = stream;
            if (s == null)
                return;
            List<byte> bytes = new List<byte>();
            foreach (char ch in (text ?? "") + (newline ? "\r\n" : ""))
            {
                byte b = ch <= 255 ? (byte)ch : (byte)'?';
                bytes.Add(b);
                if (b == IAC)
                    bytes.Add(IAC);
            }
            Send(s, bytes.ToArray());
        }

        public string WaitForString(string text)
        {
            return WaitForString(text, false, timeoutReceive);
        }

        /// <summary>
        /// Waits until the screen holds the text and returns the screen's text, or null once the
        /// timeout passes. Text already on the screen counts.
        /// </summary>
        public string WaitForString(string text, bool caseSensitive, int timeoutSeconds)
        {
            string wanted = text ?? "";
            StringComparison how = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            return WaitFor(timeoutSeconds, page => page.IndexOf(wanted, how) >= 0 ? page : null);
        }

        public string WaitForRegEx(string pattern)
        {
            return WaitForRegEx(pattern, timeoutReceive);
        }

        // Returns the matched text, or null on timeout. An invalid pattern gives null at once.
        public string WaitForRegEx(string pattern, int timeoutSeconds)
        {
            Regex regex;
            try
            {
                regex = new Regex(pattern ?? "");
            }
            catch (ArgumentException)
            {
                return null;
            }
            return WaitFor(timeoutSeconds, page =>
            {
                Match m = regex.Match(page);
                return m.Success ? m.Value : null;
            });
        }

        // True once new text reaches the screen after the call starts, false after timeoutReceive.
        public bool WaitForChangedScreen()
        {
            long start = screen.Changes;
            return WaitFor(timeoutReceive, page => screen.Changes != start ? page : null) != null;
        }

        private string WaitFor(int timeoutSeconds, Func<string, string> test)
        {
            Stopwatch clock = Stopwatch.StartNew();
            long limit = Math.Max(0, timeoutSeconds) * 1000L;
            lock (screen.SyncRoot)
            {
                while (true)
                {
                    string result = test(screen.Hardcopy());
                    if (result != null)
                        return result;
                    long left = limit - clock.ElapsedMilliseconds;
                    if (left <= 0)
                        return null;
                    System.Threading.Monitor.Wait(screen.SyncRoot, (int)Math.Min(left, int.MaxValue));
                }
            }
        }

        private void Send(NetworkStream s, byte[] bytes)
        {
            // A closed or broken socket is left for the reader thread to notice.
            lock (sendLock)
                try { s.Write(bytes, 0, bytes.Length); } catch (Exception) { }
        }

        // Reads until the peer closes. Telnet commands are taken out of the stream: DO gets WONT,
        // WILL gets DONT, subnegotiations are skipped, and IAC IAC is a literal 255.
        private void ReadLoop(object state)
        {
            TcpClient c = (TcpClient)state;
            byte[] buffer = new byte[4096];
            int mode = 0;      // 0 text, 1 after IAC, 2 option byte, 3 in SB, 4 IAC inside SB
            byte verb = 0;
            try
            {
                NetworkStream s = c.GetStream();
                int n;
                while ((n = s.Read(buffer, 0, buffer.Length)) > 0)
                {
                    StringBuilder text = new StringBuilder();
                    List<byte> reply = new List<byte>();
                    for (int i = 0; i < n; i++)
                    {
                        byte b = buffer[i];
                        if (mode == 0 && b != IAC)
                            text.Append((char)b);
                        else if (mode == 0)
                            mode = 1;
                        else if (mode == 1 && b == IAC)
                        {
                            text.Append((char)b);
                            mode = 0;
                        }
                        else if (mode == 1)
                        {
                            verb = b;
                            mode = b == SB ? 3 : (b >= WILL && b <= DONT ? 2 : 0);
                        }
                        else if (mode == 2)
                        {
                            // Only DO and WILL are answered, so refusals never ping-pong.
                            if (verb == DO || verb == WILL)
                                reply.AddRange(new byte[] { IAC, verb == DO ? WONT : DONT, b });
                            mode = 0;
                        }
                        else
                            mode = mode == 3 ? (b == IAC ? 4 : 3) : (b == SE ? 0 : 3);
                    }
                    if (reply.Count > 0)
                        Send(s, reply.ToArray());
                    if (text.Length > 0)
                        screen.Write(text.ToString());
                }
            }
            catch (Exception)
            {
                // Closed here or broken; the thread ends either way.
            }
            lock (connLock)
            {
                if (client == c)
                {
                    client = null;
                    stream = null;
                }
            }
            try { c.Close(); } catch (Exception) { }
        }
    }

    /// <summary>
    /// A screen of width x height characters. Text wraps at the width and, once the screen is
    /// full, the top row scrolls off. Escape sequences are consumed and never shown.
    /// </summary>
    public class TerminalScreen
    {
        private readonly object sync = new object();
        private readonly int width, height;
        private readonly char[][] rows;
        private int row, col;
        private int escape;    // 0 none, 1 after ESC, 2 in ESC [ ... , 3 in ESC ] ...
        private long changes;

        public TerminalScreen(int width, int height)
        {
            this.width = Math.Max(1, width);
            this.height = Math.Max(1, height);
            rows = new char[this.height][];
            for (int i = 0; i < this.height; i++)
                rows[i] = new char[this.width];
            CleanScreen();
        }

        internal object SyncRoot { get { return sync; } }

        // Counts the writes of received text, for WaitForChangedScreen.
        internal long Changes { get { lock (sync) return changes; } }

        // Blanks every row and puts the cursor at the top left.
        public void CleanScreen()
        {
            lock (sync)
            {
                foreach (char[] r in rows)
                    Blank(r);
                row = col = 0;
            }
        }

        /// <summary>
        /// All rows, top to bottom, each without its trailing blanks, joined with "\n".
        /// </summary>
        public string Hardcopy()
        {
            lock (sync)
            {
                string[] lines = new string[height];
                for (int i = 0; i < height; i++)
                    lines[i] = new string(rows[i]).TrimEnd(' ');
                return string.Join("\n", lines);
            }
        }

        // The screen for display: the rows down to the last non-blank one, each right-trimmed and
        // ended by CR LF. An empty screen gives "".
        public string ScreenBufferString
        {
            get
            {
                string text = Hardcopy().TrimEnd('\n');
                return text.Length == 0 ? "" : text.Replace("\n", "\r\n") + "\r\n";
            }
        }

        internal void Write(string text)
        {
            lock (sync)
            {
                foreach (char c in text)
                    Put(c);
                changes++;
                System.Threading.Monitor.PulseAll(sync);
            }
        }

        private void Put(char c)
        {
            if (escape != 0)
            {
                // ESC [ and ESC ] open longer sequences and bytes such as the "(" of ESC ( B are
                // skipped. ESC [ ends at its final byte, ESC ] at BEL or at ESC \.
                if (escape == 1)
                    escape = c == '[' ? 2 : c == ']' ? 3 : (c >= ' ' && c <= '/') ? 1 : 0;
                else if (escape == 2)
                    escape = (c >= '@' && c <= '~') ? 0 : 2;
                else
                    escape = c == '\a' ? 0 : c == '\x1b' ? 1 : 3;
                return;
            }
            switch (c)
            {
                case '\x1b':
                    escape = 1;
                    break;
                case '\r':
                    col = 0;
                    break;
                case '\n':
                    col = 0;
                    LineFeed();
                    break;
                case '\b':
                    if (col > 0)
                        col--;
                    break;
                case '\t':
                    col = Math.Min((col / 8 + 1) * 8, width);
                    break;
                default:
                    if (c < ' ' || c == '\x7f')
                        break;
                    if (col >= width)
                    {
                        col = 0;
                        LineFeed();
                    }
                    rows[row][col++] = c;
                    break;
            }
        }

        private void LineFeed()
        {
            if (row < height - 1)
            {
                row++;
                return;
            }
            char[] top = rows[0];
            Array.Copy(rows, 1, rows, 0, height - 1);
            rows[height - 1] = Blank(top);
        }

        private char[] Blank(char[] r)
        {
            for (int i = 0; i < r.Length; i++)
                r[i] = ' ';
            return r;
        }
    }
}

/*
 * Runs one stepped attenuation sweep over telnet, keeps a UE-control telnet session in step with
 * it, and moves files by FTP. telnetWinAZM logs in to a Windows host and can run a profile and a
 * calibration script. It then sends one script call per step and waits at each step until another
 * thread clears atten_sleep_sem. telnetUEC waits for iperf_ready_c to rise and fall, and sends
 * CTRLC each time it falls. Both threads end on the shared atten_script_ended flag, which
 * telnetWinAZM also sets when it finishes. The worker threads log through Invoke onto the UI
 * thread, while the FTP helpers write to textBox5 directly.
 */
using System.Windows.Forms;
using System.Threading;
using System.IO.Ports;
using System;
using System.Net;
using System.ComponentModel;
using System.IO;

namespace iRunner
{
    public partial class Form1 : Form
    {
        private static BackgroundWorker broker = new BackgroundWorker();

        public static int textBox2TextLenght = 0;
        public static int textBox3TextLenght = 0;

        // AZM TELNET THREAD
        public void telnetWinAZM()
        {
            // The settings are parsed as Int16 and widened to int. For example, start 10, stop 30
            // and step 5 give the steps 10, 15, 20, 25 and 30, while start 30 and stop 10 give 30,
            // 25, 20, 15 and 10.
            int snr_start = Convert.ToInt16(fader_start);
            int snr_stop = Convert.ToInt16(fader_stop);
            int step = Convert.ToInt16(fader_step);
            // This value is passed as the timeout of every WaitForString call that waits for
            // "DONE" in this method.
            int telService_wait_time = 120;
            string Prompt = ">";
            // WIN azm params
            string user = fader_win_host_login;
            string pass = fader_win_host_password;
            string telnetHost = fader_win_host;
            Terminal tn = null;
            // The flag is raised before the handshake, and each of the three ways out of this
            // method (two login failures and the normal end) clears it again.
            ctrlThreadRunning = true;
            Invoke((MethodInvoker)delegate
            {
                WinAZMTextBox.Paste("AZM: Start=" + fader_start + " Stop=" + fader_stop + " Step=" + fader_step + CRLF);
                WinAZMTextBox.Paste("Start Windows telnet" + CRLF);
                WinAZMTextBox.Paste("Connect..." + CRLF);
            });
            // HANDSHAKE
            try
            {
                // Port 23 is telnet, and the timeout comes from the settings text. A bad value,
                // like a failed connect, lands in the catch below, which sets atten_script_ended.
                tn = new Terminal(telnetHost, 23, int.Parse(fader_win_telnet_timeout), 80, 40);
                tn.Connect();
                Invoke((MethodInvoker)delegate
                {
                    WinAZMTextBox.Paste("Connected..." + CRLF);
                });
                tn.WaitForString("login:");
                Invoke((MethodInvoker)delegate
                {
                    WinAZMTextBox.Paste(CRLF + "login:");
                });
                // The virtual screen is cleared before the next exchange, so the next wait starts
                // from an empty screen.
                tn.VirtualScreen.CleanScreen();
                tn.SendResponse(user, true);
                tn.WaitForString("password:");
                Invoke((MethodInvoker)delegate
                {
                    WinAZMTextBox.Paste(CRLF + "password:");
                });
                tn.SendResponse(pass, true);
                // A null result means the shell prompt did not show within the terminal timeout
                // after the password was sent, and the thread gives up without stepping.
                if (tn.WaitForString(Prompt) == null)
                {
                    Invoke((MethodInvoker)delegate
                    {
                        WinAZMTextBox.Paste(CRLF + "AZM TELNET LOGIN ERROR *******");
                        WinAZMTextBox.Paste(CRLF + "AZIMUTH THREAD EXIT" + CRLF);
                    });
                    tn.Close();
                    atten_script_ended = true;
                    ctrlThreadRunning = false;
                    return;
                }
                Invoke((MethodInvoker)delegate
                {
                    WinAZMTextBox.Paste(CRLF + "HandShake Done");
                });
                tn.VirtualScreen.CleanScreen();
            }
            catch
            {
                Invoke((MethodInvoker)delegate
                {
                    WinAZMTextBox.Paste(CRLF + "AZM TELNET LOGIN ERROR *******");
                    WinAZMTextBox.Paste(CRLF + "AZIMUTH THREAD EXIT" + CRLF);
                });
                if (tn != null) tn.Close();
                atten_script_ended = true;
                ctrlThreadRunning = false;
                return;
            }

            // A bare carriage return is sent and the prompt awaited once more, so the shell has
            // answered at least once before the first script is sent.
            tn.SendResponse("\r", true);
            tn.WaitForString(Prompt);
            Invoke((MethodInvoker)delegate
            {
                WinAZMTextBox.Paste(CRLF + "AZM READY");
            });

            // An empty profile setting skips both the profile script and the calibration script,
            // and the sweep starts at once.
            if (fader_profile != "")
            {
                Invoke((MethodInvoker)delegate
                {
                    WinAZMTextBox.Paste(CRLF + "Setting profile " + fader_profile);
                });

                // Both the root directory and the script name are sent in double quotes, so a path
                // with spaces stays a single argument for the remote shell.
                tn.SendResponse("\"" + fader_root_dir + "\" \"" + fader_profile + "\"", true);

                Invoke((MethodInvoker)delegate
                {
                    WinAZMTextBox.Paste(CRLF + "\"" + fader_root_dir + "\" \"" + fader_profile + "\"");
                });

                // A timeout here is only logged and the run goes on.
                if (tn.WaitForString("DONE", false, telService_wait_time) == null)
                {
                    Invoke((MethodInvoker)delegate
                    {
                        WinAZMTextBox.Paste(CRLF + "AZM ERROR: FADER PROFILE TIMEOUT " + fader_profile);
                    });
                }

                tn.VirtualScreen.CleanScreen();
                // This flag is set whether the profile finished or timed out.
                azm_profile_run_ended = true;

                if (fader_calibration_script != "")
                {
                    // The calibration script waits until another thread reports that the
                    // calibration client has started. The wait polls every 500 ms and stops early
                    // if the run ends.
                    while (!azm_calibration_client_started && !atten_script_ended)
                        Thread.Sleep(500);

                    Invoke((MethodInvoker)delegate
                    {
                        WinAZMTextBox.Paste(CRLF + "STARTING FADER CALIBRATION ");
                    });

                    tn.SendResponse("\"" + fader_root_dir + "\" \"" + fader_calibration_script + "\"", true);

                    Invoke((MethodInvoker)delegate
                    {
                        WinAZMTextBox.Paste(CRLF + "\"" + fader_root_dir + "\" \"" + fader_calibration_script + "\"");
                    });

                    if (tn.WaitForString("DONE", false, telService_wait_time) == null)
                    {
                        Invoke((MethodInvoker)delegate
                        {
                            WinAZMTextBox.Paste(CRLF + "AZM ERROR: FADER CALIBRATION TIMEOUT " + fader_calibration_script);
                        });
                    }
                    tn.VirtualScreen.CleanScreen();
                    // Like the profile flag, this is set even after a timeout, so threads waiting
                    // on it are not left hanging.
                    calibrationScriptEnded = true;
                    Invoke((MethodInvoker)delegate
                    {
                        WinAZMTextBox.Paste(CRLF + "STOP FADER CALIBRATION ");

                    });
                    // The server pane logs its lines with the current step, so the first step
                    // waits until the server has left calibration and started its iperf server.
                    while (!iperf_ready_s && !atten_script_ended)
                        Thread.Sleep(500);
                }
            }
            
            // Equal start and stop values take the else branch, which runs exactly one step at
            // that value.
            if (snr_start < snr_stop)
            {
                // atten_script_ended is checked before every step, so another thread can stop the
                // sweep at a step boundary.
                for (int x = snr_start; x <= snr_stop && !atten_script_ended; x += step)
                {
                    string myatten = x.ToString();
                    // Invoke blocks until the UI thread has run the delegate, so the captured x
                    // still holds this step's value when progressCalc reads it.
                    Invoke((MethodInvoker)delegate { progressCalc(snr_start, snr_stop, x); });
                    // atten_string holds the current step as text for the other threads to read.
                    atten_string = myatten;
                    Invoke((MethodInvoker)delegate
                    {
                        WinAZMTextBox.Paste(CRLF + "SET ATT " + myatten);
                    });

                    // The step value goes after the quoted script path as a third argument, for
                    // example a quoted root and script followed by 15.
                    tn.SendResponse("\"" + fader_root_dir + "\" \"" + fader_script + "\" " + myatten, true);


                    Invoke((MethodInvoker)delegate
                    {
                        WinAZMTextBox.Paste(CRLF + "\"" + fader_script + "\" " + myatten);
                    });

                    // A missing DONE ends the sweep, but the code after the loop still runs and
                    // resets the attenuation.
                    if (tn.WaitForString("DONE", false, telService_wait_time) == null)
                    {
                        Invoke((MethodInvoker)delegate
                        {
                            WinAZMTextBox.Paste(CRLF + "AZM ERROR: FADER SCRIPT TIMEOUT " + fader_script);
                        });
                        break;
                    }

                    tn.VirtualScreen.CleanScreen();

                    // After the step is applied, a checked pause box holds the sweep here, checked
                    // once a second, before the step is handed on.
                    while (pauseBox.Checked)
                    {
                        Thread.Sleep(1000);
                    }

                    Invoke((MethodInvoker)delegate
                    {
                        WinAZMTextBox.Paste(CRLF + "AZM Ready");
                    });

                    // atten_sleep_sem is a handshake: it is set here and the thread waits until
                    // another thread clears it, once that step's work is done, or until the run
                    // ends.
                    atten_sleep_sem = true;
                    while (atten_sleep_sem && !atten_script_ended)
                    {
                        Thread.Sleep(1000);
                    }
                }
            }
            else
            {
                // This mirrors the rising loop but steps down with x -= step, so a step value of 5
                // from 30 down to 10 runs five steps.
                for (int x = snr_start; x >= snr_stop && !atten_script_ended; x -= step)
                {
                    string myatten = x.ToString();
                    Invoke((MethodInvoker)delegate { progressCalc(snr_start, snr_stop, x); });
                    atten_string = myatten;
                    Invoke((MethodInvoker)delegate
                    {
                        WinAZMTextBox.Paste(CRLF + "SET ATT " + myatten );
                        
                    });

                    tn.SendResponse("\"" + fader_root_dir + "\" \"" + fader_script + "\" " + myatten, true);


                    Invoke((MethodInvoker)delegate
                    {
                        WinAZMTextBox.Paste(CRLF + "\"" + fader_script + "\" " + myatten);
                    });

                    // As in the rising loop, a timeout stops the sweep and falls through to the
                    // reset below.
                    if (tn.WaitForString("DONE", false, telService_wait_time) == null)
                    {
                        Invoke((MethodInvoker)delegate
                        {
                            WinAZMTextBox.Paste(CRLF + "AZM ERROR: FADER SCRIPT TIMEOUT " + fader_script);
                        });
                        break;
                    }
                    tn.VirtualScreen.CleanScreen();
                    
                    while (pauseBox.Checked)
                    {
                        Thread.Sleep(1000);
                    }

                    Invoke((MethodInvoker)delegate
                    {
                        WinAZMTextBox.Paste(CRLF + "AZM Ready");
                    });

                    // This is the same handshake as in the rising loop: the next step waits until
                    // another thread clears atten_sleep_sem.
                    atten_sleep_sem = true;
                    while (atten_sleep_sem && !atten_script_ended)
                    {
                        Thread.Sleep(1000);
                    }
                }
            }
            // After the sweep, whether it ran to the end, was stopped or timed out, the script is
            // run with 1 and then with the start value. The DONE waits here are not checked, and
            // each is followed by a one-second pause.
            tn.VirtualScreen.CleanScreen();
            Invoke((MethodInvoker)delegate
            {
                WinAZMTextBox.Paste(CRLF + "Set= 1 dB");
            });

            tn.SendResponse("\"" + fader_root_dir + "\" \"" + fader_script + "\" 1", true);
            tn.WaitForString("DONE", false, telService_wait_time);
            Thread.Sleep(1000);

            tn.VirtualScreen.CleanScreen();
            Invoke((MethodInvoker)delegate
            {
                WinAZMTextBox.Paste(CRLF + "Set= " + fader_start + " dB");
               
            });

            tn.SendResponse("\"" + fader_root_dir + "\" \"" + fader_script + "\" " + fader_start, true);
            tn.WaitForString("DONE", false, telService_wait_time);
            Thread.Sleep(1000);
            tn.Close();
            Invoke((MethodInvoker)delegate
            {
                WinAZMTextBox.Paste(CRLF + "AZIMUTH THREAD EXIT" + CRLF);
            });
            // Setting atten_script_ended lets every loop that polls it end, telnetUEC's loop
            // included.
            atten_script_ended = true;
            ctrlThreadRunning = false;
        }

        // UECNTROL THREAD
        public void telnetUEC()
        {
            // OTC UEC params
            string Prompt = ">";
            string user = ue_control_host_login;
            string pass = ue_control_host_password;

            // The UE-control host and login come from the settings fields. The port is fixed at 23
            // and the timeout argument at 20.
            string host = ue_control_host;

            Invoke((MethodInvoker)delegate
            {
                
            });

            Terminal tn = new Terminal(host, 23, 20, 80, 40);
            tn.Connect();
            Invoke((MethodInvoker)delegate
            {
                UECTextBox.Paste("UEC Connected..." + CRLF);
            });

            // The login goes the same way as in telnetWinAZM (login prompt, user, password prompt,
            // password, shell prompt), but none of the waits is checked for null.
            tn.WaitForString("login:");
            Invoke((MethodInvoker)delegate
            {
                UECTextBox.Paste(CRLF + "login:");

            });

            tn.VirtualScreen.CleanScreen();
            tn.SendResponse(user, true);

            tn.WaitForString("password:");
            Invoke((MethodInvoker)delegate
            {
                UECTextBox.Paste(CRLF + "password:");

            });

            tn.SendResponse(pass, true);
            tn.WaitForString(Prompt);
            Invoke((MethodInvoker)delegate
            {
                UECTextBox.Paste(CRLF + "UEC HandShake Done");
            });
            tn.VirtualScreen.CleanScreen();

            tn.SendResponse("\r", false);
            tn.WaitForString(Prompt);

            // One pass of this loop matches one measurement step. The loop waits for iperf_ready_c
            // to rise and logs MODEM START. When the flag falls, it sends CTRLC and waits for the
            // prompt. Nothing is sent to the session when the flag rises.
            while (!atten_script_ended)
            {
                // The flag is polled every 10 ms here but every 500 ms below, so this thread sees
                // the start of a step faster than its end.
                while (!iperf_ready_c && !atten_script_ended)
                {
                    Thread.Sleep(10);
                }
                // The run ended between steps: the last step's modem is already stopped.
                if (!iperf_ready_c) break;

                Invoke((MethodInvoker)delegate
                {
                    UECTextBox.Paste(CRLF + "MODEM START");
                });

                // Either the flag falling or the run ending gets past this wait, and in both cases
                // the running command is interrupted with CTRLC.
                while (iperf_ready_c && !atten_script_ended)
                {
                    Thread.Sleep(500);        
                }

                tn.SendResponse(CTRLC, true);
                tn.WaitForString(Prompt);
                Invoke((MethodInvoker)delegate
                {
                    UECTextBox.Paste(CRLF + "MODEM STOP");
                });
                tn.VirtualScreen.CleanScreen();
            }

            tn.Close();
            Invoke((MethodInvoker)delegate
            {
                UECTextBox.Paste(CRLF + "UEC THREAD EXIT");
            });
        }

        /// <summary>
        /// Uploads a local file to host/dirname/ under its own file name, in binary mode with no
        /// proxy and no keep-alive. Failures are written to textBox5, and nothing is thrown to the
        /// caller.
        /// </summary>
        private void ftpUpload(string filename, string dirname, string host, string login, string password)
        {
            FileInfo ftpFile = new FileInfo(filename);
            string uri = "ftp://" + host + "/" + ftpFile.Name;
            textBox5.AppendText(uri + CRLF);
            System.Net.FtpWebRequest request = (System.Net.FtpWebRequest)System.Net.WebRequest.Create(new Uri("ftp://" + host + "/" + dirname + "/" + ftpFile.Name));
            request.Credentials = new System.Net.NetworkCredential(login, password);
            request.KeepAlive = false;
            request.Proxy = null;
            request.Method = System.Net.WebRequestMethods.Ftp.UploadFile;
            request.UseBinary = true;
            // The content length is set from the local file size before the request stream is
            // opened.
            request.ContentLength = ftpFile.Length;
            int buffLength = 2048;
            byte[] buff = new byte[buffLength];
            FileStream fs;
            // Any exception while opening the file is reported as the file being in use, and the
            // method returns before any data is sent.
            try
            {
                fs = ftpFile.OpenRead();
            }
            catch
            {
                textBox5.AppendText(CRLF + ftpFile.Name + " FILE IN USE, UPLOAD FAILED ");
                return;
            }
            try
            {
                System.IO.Stream stream = request.GetRequestStream();
                // The file is copied in 2048-byte chunks, with one '*' shown per chunk written. A
                // 5000-byte file reads 2048, 2048, 904 and then 0 bytes, which gives three writes
                // and three stars. Update repaints the box while the loop runs.
                int contentLen = fs.Read(buff, 0, buffLength);
                while (contentLen != 0)
                {
                    stream.Write(buff, 0, contentLen);
                    contentLen = fs.Read(buff, 0, buffLength);
                    textBox5.AppendText("*");
                    textBox5.Update();
                }
                stream.Close();
                fs.Close();
                textBox5.AppendText("OK!" + CRLF);
            }
            catch (Exception ex)
            {
                // On a transfer error only the local file is closed here, and the message is
                // pasted with the method name after it.
                fs.Close();
                textBox5.Paste(CRLF + ex.Message + ":ftpUpload() Error" + CRLF);
                textBox5.Update();
            }
        }

        /// <summary>
        /// Downloads one file from a fixed FTP host and folder into filePath. No credentials are
        /// set on the request.
        /// </summary>
        private void ftpDownload(string filePath, string fileName)
        {
            FileStream outputStream = null;
            try
            {
                // FileMode.Create creates the file or empties an existing one before the request
                // is made, so after a failed download an empty or partly written file is left at
                // filePath.
                outputStream = new FileStream(filePath + "\\" + fileName, FileMode.Create);
                System.Net.FtpWebRequest request = (System.Net.FtpWebRequest)System.Net.WebRequest.Create(new Uri("ftp://ws_win_host/WS_logs/" + fileName));
                request.Method = System.Net.WebRequestMethods.Ftp.DownloadFile;
                request.UseBinary = true;
                request.Proxy = null;

                System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)request.GetResponse();
                Stream proccessStream = response.GetResponseStream();
                long cl = response.ContentLength;
                int bufferSize = 2048;
                int readCount;
                byte[] buffer = new byte[bufferSize];

                // The stream is read until Read returns 0, and each chunk is written to disk as it
                // arrives.
                readCount = proccessStream.Read(buffer, 0, bufferSize);
                while (readCount > 0)
                {
                    outputStream.Write(buffer, 0, readCount);
                    readCount = proccessStream.Read(buffer, 0, bufferSize);
                }

                proccessStream.Close();
                outputStream.Close();
                response.Close();
            }
            catch (Exception ex)
            {
                if (outputStream != null) outputStream.Close();
                textBox5.Paste(CRLF + ex.Message + ":ftpDownload() Error" + CRLF);
                textBox5.Update();
            }
        }


        /// <summary>
        /// Creates one directory on the FTP host. The trailing slash on the URI names the new
        /// directory, and any server error is written to textBox5 instead of being thrown.
        /// </summary>
        public void ftpCreateDir(string dirname, string host, string login, string password)
        {
            try
            {
                System.Net.FtpWebRequest r = (System.Net.FtpWebRequest)System.Net.WebRequest.Create("ftp://" + host + "/" + dirname + "/");
                r.UseBinary = true;
                r.Credentials = new System.Net.NetworkCredential(login, password);
                r.Proxy = null;
                r.Method = System.Net.WebRequestMethods.Ftp.MakeDirectory;
                System.Net.WebResponse resp = r.GetResponse();
                resp.Close();
            }
            catch (Exception ex)
            {
                textBox5.AppendText(CRLF + ex.Message + ":CreateDir() Error" + CRLF);
                textBox5.Update();
            }
        }

        /// <summary>
        /// Drives a command-line ftp client inside the shell already open on tn, waiting for each
        /// prompt in turn. It returns false at the first response that does not appear and true
        /// after the upload finishes. ftpWait is the timeout only for the put command.
        /// </summary>
        public bool remftpUpload(Terminal tn, string dirname, int ftpWait)
        {
            string s;
            string prompt = "ftp>";
            tn.VirtualScreen.CleanScreen();

            t5Print(CRLF + "ftp " + log_server_ftp_host);

            tn.SendResponse("ftp " + log_server_ftp_host, true);
            // WaitForString returns the matched text, which is echoed to textBox5, or null when
            // the timeout passes.
            if ((s = tn.WaitForString("User")) == null)
            {
                t5Print(CRLF + "TSHARK_PC TO SERVER FTP CONNECT ERROR *******");
                return false;
            }
            t5Print(CRLF + s);
            tn.VirtualScreen.CleanScreen();

            t5Print(":" + log_server_ftp_login);
            tn.SendResponse(log_server_ftp_login, true);
            if ((s = tn.WaitForString("password")) == null)
            {
                t5Print(CRLF + "TSHARK_PC TO SERVER FTP LOGIN ERROR *******");
                return false;
            }
            t5Print(CRLF + s);
            tn.VirtualScreen.CleanScreen();

            // The log shows asterisks in place of the password, and the real password is sent only
            // to the terminal.
            t5Print(":" + "********");
            tn.SendResponse(log_server_ftp_password, true);
            if ((s = tn.WaitForString(prompt)) == null)
            {
                t5Print(CRLF + "TSHARK_PC TO SERVER FTP PASSWORD ERROR *******");
                return false;
            }
            t5Print(CRLF + s);
            tn.VirtualScreen.CleanScreen();

            // logging files
            t5Print("put tmp.rar " + dirname + "\\TSHARK_" + testCaseName + "-" + testCaseTitle + "-" + testCaseNameTag + ".rar");
            // The remote name is built from dirname and the test case fields. For example, dirname
            // LOGS with name A, title B and tag C gives LOGS\TSHARK_A-B-C.rar. tmp.rar must
            // already be in the remote shell's current directory.
            tn.SendResponse("put tmp.rar " + dirname + "\\TSHARK_" + testCaseName + "-" + testCaseTitle + "-" + testCaseNameTag + ".rar", true);

            // Waiting for the ftp> prompt again with the longer ftpWait timeout is the only sign
            // that the put has ended.
            if ((s = tn.WaitForString(prompt, false, ftpWait)) == null)
            {
                t5Print(CRLF + "TSHARK_PC TO SERVER FTP " + dirname + "\\TSHARK_" + testCaseName + "-" + testCaseTitle + "-" + testCaseNameTag + ".rar ERROR *******");
                return false;
            }
            t5Print(CRLF + "DONE");
            // After quit, the code waits for the text WS_logs before it sends the shell command
            // that deletes the temporary files.
            tn.SendResponse("quit", true);
            tn.WaitForString("WS_logs");
            t5Print(CRLF + s + "del tmp.rar");
            // The pattern tmp* removes every file starting with tmp in the current directory, not
            // only tmp.rar. The method returns without waiting for the delete to finish.
            tn.SendResponse("del tmp*", true);
            tn.VirtualScreen.CleanScreen();

            return true;
        }

        private void clientMethodInvoker() 
        {
            ClientTextBox.Paste("Connected..." + CRLF);
        }

        private void clientMethodInvokerError()
        {
            ClientTextBox.Paste(CRLF + "EXCEPTION: Telnet Sync Error: univClient()");
        }

        private void clientMethodInvoker2()
        {
            ClientTextBox.Paste("Connected..." + CRLF);
        }

        private void stopMethodInvoker()    
        {
            ClientTextBox.Paste(CRLF + "Check PLUGIN Telnet status" + CRLF);
        }

        private void stopMethodInvoker_1()
        {
            ClientTextBox.Paste(CRLF + "WAIT FOR PLUGINS TO EXIT");
        }

        private void stopMethodInvoker_2()
        {
            ClientTextBox.Paste(CRLF + "PLUGINS ENDS");
        }

        private void stopMethodInvoker_3()
        {
            ClientTextBox.Paste(CRLF + "WAIT FOR LOGGING TO EXIT");
        }

        private void stopMethodInvoker_4()
        {
            ClientTextBox.Paste(CRLF + "LOGGING ENDS");
        }

        /// <summary>
        /// Sets button1 to "Wait" and enables it, closes the iperf client log if one is open, and
        /// then clicks the button in code, so its click handler runs as if the user had pressed it.
        /// </summary>
        private void clientMethodExit()
        {
            button1.Text = "Wait";
            button1.Enabled = true;
            if (iperfClientLog != null) iperfClientLog.Close();
            ClientTextBox.Paste(CRLF + "CLIENT THREAD EXIT" + CRLF);
            button1.PerformClick();
        }

        /// <summary>
        /// Disables both buttons and marks the current script row's second column as "Stop".
        /// scriptCount must be a valid index into scriptList.Items.
        /// </summary>
        private void mainMethodInvoker()
        {
            button1.Text = "Wait";
            button1.Enabled = false;
            button2.Enabled = false;
            scriptList.Items[scriptCount].SubItems[1].Text = "Stop";
        }

    }
}

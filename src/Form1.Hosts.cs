/*
 * Drives a test sweep across worker threads and reads host details from the Host.config file into
 * form fields. telnetUELogging logs into a log host over telnet and can hold a licence on a second
 * telnet session. For each sweep step it overwrites a script file on that host with one control
 * line. scriptControl steps the attenuation value, publishes it in atten_string, then waits on
 * atten_sleep_sem. The logging loop waits on iperf_ready_c, and both threads stop once
 * atten_script_ended is set. The get*Info methods, WaitEnd, restart, CleanLabels and
 * overriteTestCaseConfig load settings and reset the UI around a run.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Text.RegularExpressions;


namespace iRunner
{
	public partial class Form1 : Form
	{
		/// <summary>
		/// Worker thread body: args must be a boxed int indexing the parallel log_service_* arrays,
		/// and each return path sets log_service_thread for that index back to false.
		/// </summary>
		public void telnetUELogging(object args)
		{
			int service_index = (int)args;
			string ls_login     = log_service_host_login[service_index];
			string ls_password  = log_service_host_password[service_index];
			string log_srv_host = log_service_host[service_index];

			string LogSrv_logging_dir = log_service_dir[service_index];
			string LogSrv_log_script  = log_service_script[service_index];

			string logging_port;
			string logging_duration;
			string logging_delay;
			string remote_licence_port;

			logging_port = "";
			logging_duration = "";
			logging_delay = "";
			remote_licence_port = "";

			bool boolCollectQXDMLogs = true;

			// The four values must appear in this order, with any text between them. For example,
			// "Port:5 Duration:30 Delay:2 Remote_Licence_Port:6006" yields "5", "30", "2" and
			// "6006". If any value is missing, the thread reports and exits before any connection
			// is made.
			Match component = Regex.Match(log_service_arguments[service_index], @"Port:(\d+).*?Duration:(\d+).*?Delay:(\d+).*?Remote_Licence_Port:(\d+)");
			if (component.Success)
			{
				logging_port        = component.Groups[1].Value;
				logging_duration    = component.Groups[2].Value;
				logging_delay       = component.Groups[3].Value;
				remote_licence_port = component.Groups[4].Value;
			}
			else
			{
				this.Invoke((MethodInvoker)delegate
				{
					WinWSTextBox.Paste(CRLF + "UE Logging Failed to read parameters");
					WinWSTextBox.Paste(CRLF + "UE Logging THREAD EXIT");
				});
				log_service_thread[service_index] = false;
				return;
			}

			string controlBuffer = "";

			string LogSrv_Ctrl_C                  = "\x03",
				   LogSrv_prompt                  = ">";

			// Port 23 is the standard telnet port, and a non-numeric timeout string throws here
			// before the thread is marked active.
			Terminal telnetConnection = new Terminal(log_srv_host, 23, int.Parse(log_service_terminal_timeout[service_index]), 80, 40);

			// The licence session is always built, but it is only connected further down when the
			// licence port is 6006.
			Terminal remLicenceConnection = new Terminal(log_srv_host, int.Parse(remote_licence_port), int.Parse(log_service_terminal_timeout[service_index]), 80, 40);

			// Set before connecting so the slot reads as busy for the whole login.
			log_service_thread[service_index] = true;
			this.Invoke((MethodInvoker)delegate { WinWSTextBox.Paste("Connect..." + CRLF); });
			telnetConnection.Connect();
			this.Invoke((MethodInvoker)delegate { WinWSTextBox.Paste("Connected..." + CRLF); });

			//	Expect "login"
			try
			{
				// Each prompt is awaited before its answer is sent, and the screen buffer is
				// echoed to the text box. Clearing it after the login echo keeps that text from
				// being shown again.
				telnetConnection.WaitForString("login:");
				this.Invoke((MethodInvoker)delegate
				{
					WinWSTextBox.AppendText(telnetConnection.VirtualScreen.ScreenBufferString.Replace("\r", ""));
				});
				telnetConnection.VirtualScreen.CleanScreen();
				telnetConnection.SendResponse(ls_login, true); //Send Login

				telnetConnection.WaitForString("password:");
				this.Invoke((MethodInvoker)delegate
				{
					WinWSTextBox.AppendText(telnetConnection.VirtualScreen.ScreenBufferString.Replace("\r", ""));
				});
				telnetConnection.SendResponse(ls_password, true);	//Send Password
				// A null result means the command prompt was not seen after the password, and this
				// is handled the same way as a thrown login error.
				if (telnetConnection.WaitForString(LogSrv_prompt) == null)
				{
					this.Invoke((MethodInvoker)delegate
						{
							WinWSTextBox.Paste(CRLF + "UE Logging TELNET LOGIN ERROR *******");
							WinWSTextBox.Paste(CRLF + "UE Logging THREAD EXIT");
						});
					telnetConnection.Close();
					log_service_thread[service_index] = false;
					return;
				}
				this.Invoke((MethodInvoker)delegate
				{
					WinWSTextBox.AppendText(telnetConnection.VirtualScreen.ScreenBufferString.Replace("\r", ""));
				});
				telnetConnection.VirtualScreen.CleanScreen();
			}
			catch
			{
				this.Invoke((MethodInvoker)delegate
				{
					WinWSTextBox.Paste(CRLF + "UE Logging TELNET LOGIN ERROR *******");
					WinWSTextBox.Paste(CRLF + "UE Logging THREAD EXIT");
				});
				telnetConnection.Close();
				log_service_thread[service_index] = false;
				return;

			}
			// A bare carriage return, followed by a wait for the prompt, puts the session at a
			// fresh prompt before the drive and folder commands.
			telnetConnection.SendResponse("\r", true); //Send Dummy cr
			telnetConnection.WaitForString(LogSrv_prompt);
			//	Chdir Logging Folder
			Match ChdLetter = Regex.Match(LogSrv_logging_dir, @"(.:)");
			if (ChdLetter.Success)
				telnetConnection.SendResponse(ChdLetter.Groups[1].Value, true);

			this.Invoke((MethodInvoker)delegate
			{
				WinWSTextBox.AppendText(telnetConnection.VirtualScreen.ScreenBufferString.Replace("\r", ""));
			});
			telnetConnection.SendResponse("chdir " + LogSrv_logging_dir, true);
			telnetConnection.WaitForString(LogSrv_prompt);
			//	Create Folder
			this.Invoke((MethodInvoker)delegate { WinWSTextBox.Paste(CRLF + "mkdir " + logFolder); });
			// logFolder is created relative to the logging directory just entered, matching the
			// path built into each control line below.
			telnetConnection.SendResponse("mkdir " + logFolder, true);
			telnetConnection.WaitForString(LogSrv_prompt);
			this.Invoke((MethodInvoker)delegate { WinWSTextBox.Paste(CRLF + "UE Logging READY"); });

			// The licence session is used only when the trimmed port text is exactly "6006".
			// Whether or not "Got licence" arrives, the screen is echoed so the user sees the
			// reply.
			if (remote_licence_port.Trim() == "6006")
			{
				//	QCTIAppServer
				remLicenceConnection.Connect();
				if (remLicenceConnection.WaitForString("LK>") == null)
				{
					this.Invoke((MethodInvoker)delegate
					{
						WinWSTextBox.AppendText(remLicenceConnection.VirtualScreen.ScreenBufferString);
					});
				}
				else
				{
					this.Invoke((MethodInvoker)delegate
					{
						WinWSTextBox.Paste(CRLF + "QXDM Licence Connected.");
						WinWSTextBox.Paste(CRLF + "Trying to secure QXDM licence...");
					});

					remLicenceConnection.SendResponse("keep", true);
					if (remLicenceConnection.WaitForString("Got licence") != null)
					{
						this.Invoke((MethodInvoker)delegate
						{
							WinWSTextBox.AppendText(remLicenceConnection.VirtualScreen.ScreenBufferString);
						});
					}
					else
					{
						this.Invoke((MethodInvoker)delegate
						{
							WinWSTextBox.AppendText(remLicenceConnection.VirtualScreen.ScreenBufferString);
						});
					}
				}
			}
			//	Before just Close non needed unique open   iUETracer
			if (boolCollectQXDMLogs)
			{
				// The > redirection replaces the script file's contents, so the file always holds
				// only the latest command. Fields are separated by "*".
				controlBuffer = "echo command*close > " + LogSrv_log_script;
				telnetConnection.SendResponse(controlBuffer, true);
				if (!this.IsDisposed) this.Invoke((MethodInvoker)delegate
				{
					WinWSTextBox.Paste(CRLF + "Closing QXDM to clear all data.");
				});
			}
			try
			{
				// One pass per sweep step. It waits for iperf_ready_c, sleeps the delay, renews
				// the licence, writes the start line, and then holds until iperf_ready_c drops, so
				// each step gets exactly one start line.
				while (!atten_script_ended)
				{
					//	Wait iPerf
					while (!iperf_ready_c && !atten_script_ended)
					{
						Thread.Sleep(10);
					}
					// No control line once the run has ended: it would start a capture over the
					// last step's trace.
					if (atten_script_ended) break;
					if (!this.IsDisposed) 	this.Invoke((MethodInvoker)delegate
					{
						WinWSTextBox.Paste(CRLF + "UE Logging WAITTING......");
					});
					// The delay is given in seconds, so "2" sleeps 2000 ms before each step's
					// capture starts.
					Thread.Sleep(System.Int32.Parse(logging_delay) * 1000);
					if (remote_licence_port.Trim() == "6006")
					{
						//	QCTIAppServer
						remLicenceConnection.SendResponse("keep", true);
						// "keep" is sent again on every step, and the screen is cleared afterwards
						// so the next echo shows only the new reply.
						if (remLicenceConnection.WaitForString("Got licence") != null)
						{
							this.Invoke((MethodInvoker)delegate
							{
								WinWSTextBox.AppendText(remLicenceConnection.VirtualScreen.ScreenBufferString);
							});
						}
						else
						{
							this.Invoke((MethodInvoker)delegate
							{
								WinWSTextBox.AppendText(remLicenceConnection.VirtualScreen.ScreenBufferString);
							});
						}
						remLicenceConnection.VirtualScreen.CleanScreen();
					}
					if (boolCollectQXDMLogs)
					{
						// Example: port "5", duration "30", dir "D:\logs", logFolder "run1",
						// testCaseName "TC1", title "Thru", atten_string "20". These give "echo
						// 5*30*D:\logs\run1\TC1_Thru_20.isf > script", where atten_string is the
						// step value published by scriptControl.
						controlBuffer = "echo " + logging_port + "*" + logging_duration + "*" + LogSrv_logging_dir + "\\" + logFolder + "\\" + testCaseName + "_" + testCaseTitle + "_" + atten_string + ".isf > " + LogSrv_log_script;

						if (!this.IsDisposed) this.Invoke((MethodInvoker)delegate
						{
							WinWSTextBox.Paste(CRLF + "UE Logging START" + atten_string);
						});
						telnetConnection.SendResponse(controlBuffer, true);
						// Polls every 500 ms until the step's traffic phase clears iperf_ready_c,
						// so the next pass does not restart a capture for the same step.
						while (iperf_ready_c && !atten_script_ended)
						{
							Thread.Sleep(500);
						}
						// Cleared each step so the screen buffer does not keep the output of
						// earlier steps.
						telnetConnection.VirtualScreen.CleanScreen();
					}
					else
					{
						if (!this.IsDisposed)
							this.Invoke((MethodInvoker)delegate
							{
								WinWSTextBox.Paste(CRLF + "Skipping QXDM log collection.");
							});
					}
				}
			}

			catch (Exception)
			{
				//Terminate script properly
				atten_script_ended = true;
				// Setting atten_script_ended also ends the scriptControl loop, so one failure here
				// stops the whole sweep. Execution then continues into the shared cleanup below.
				remLicenceConnection.SendResponse("drop", true);
				remLicenceConnection.Close();
				telnetConnection.Close();
			}

			log_service_thread[service_index] = false;

			// With a licence session, a final close line is written to the script and the licence
			// is released with "drop" before both connections are closed.
			if (boolCollectQXDMLogs && remote_licence_port.Trim() == "6006")
			{
				controlBuffer = "echo command*close > " + LogSrv_log_script;
				telnetConnection.SendResponse(controlBuffer, true);
				if (!this.IsDisposed)
					this.Invoke((MethodInvoker)delegate
					{
						WinWSTextBox.Paste(CRLF + "Closing QXDM.");
					});

				remLicenceConnection.SendResponse("drop", true);
				remLicenceConnection.Close();
			}

			telnetConnection.Close();
			this.Invoke((MethodInvoker)delegate
			{
				WinWSTextBox.Paste(CRLF + "UE Logging THREAD EXIT");
			});
		}

		/// <summary>
		/// Scans Host.config for the first ue_pc_node or epc_server_node line whose name (the text
		/// before the first comma) equals hostName exactly. It then reparses that line with the
		/// pattern for its type. It writes textBox5 directly, so it must run on the form's own
		/// thread.
		/// </summary>
		private void getServerInfo(string hostName)
		{
			try
			{
				String line;

				StreamReader host_config = new StreamReader("Host.config");
				while ((line = host_config.ReadLine()) != null)
				{
					Match component = Regex.Match(line, @"(ue_pc_node|epc_server_node)=(\S+?),");
					if (component.Success && component.Groups[2].Value == hostName)
					{

						switch (component.Groups[1].Value)
						{
							case "ue_pc_node":
								// A ue_pc_node line needs nine whitespace-free fields. Field 2 is
								// the host, 3 the login, 4 the password, 5 the type, 6 the UE
								// endpoint IP pattern and 7 the timeout, and fields 8 and 9 must
								// be present but are not read.
								component = Regex.Match(line, @"ue_pc_node=(\S+),(\S+),(\S+),(\S+),(\S+),(\S+),(\S+),(\S+),(\S+)");
								// If the name matched but the full pattern fails, the fields keep
								// their previous values and the method still returns without an
								// error message.
								if (component.Success)
								{
									//  HOST IPERF SERVER
									data_server_host = component.Groups[2].Value;
									data_server_host_login = component.Groups[3].Value;
									data_server_host_password = component.Groups[4].Value;
									data_server_host_type = component.Groups[5].Value;
									data_ue_endpoint_ip_regexp = component.Groups[6].Value;
									term_server_timeout = component.Groups[7].Value;
								}
								break;

							case "epc_server_node":
								// An epc_server_node line has seven fields, where field 6 is the
								// EPC endpoint IP instead of a UE pattern.
								component = Regex.Match(line, @"epc_server_node=(\S+),(\S+),(\S+),(\S+),(\S+),(\S+),(\S+)");
								if (component.Success)
								{
									//  HOST IPERF SERVER
									data_server_host = component.Groups[2].Value;
									data_server_host_login = component.Groups[3].Value;
									data_server_host_password = component.Groups[4].Value;
									data_server_host_type = component.Groups[5].Value;
									data_epc_endpoint_ip = component.Groups[6].Value;
									term_server_timeout = component.Groups[7].Value;
								}
								break;
							default:
								//Error
								break;
						}
						host_config.Close();
						return;
					}
				}
				host_config.Close();
				// Reached only when no line names this host. A missing or unreadable file lands in
				// the catch below instead.
				textBox5.Paste(CRLF + "ERROR: getServerInfo() SERVER Host not found ");
			}
			catch
			{
				textBox5.Paste(CRLF + testCase + " :getServerInfo() Host Read Error" + CRLF);
			}
		}

		//	getPlugServerInfo
		private void getPlugServerInfo(string hostName)
		{
			try
			{
				String line;

				StreamReader host_config = new StreamReader("Host.config");
				while ((line = host_config.ReadLine()) != null)
				{
					Match component = Regex.Match(line, @"(ue_pc_node|epc_server_node)=(\S+?),");
					if (component.Success && component.Groups[2].Value == hostName)
					{

						switch (component.Groups[1].Value)
						{
							case "ue_pc_node":
								component = Regex.Match(line, @"ue_pc_node=(\S+),(\S+),(\S+),(\S+),(\S+),(\S+),(\S+),(\S+),(\S+)");
								if (component.Success)
								{
									//  HOST IPERF SERVER
									plug_session_data_server_host = component.Groups[2].Value;
									plug_session_data_server_host_login = component.Groups[3].Value;
									plug_session_data_server_host_password = component.Groups[4].Value;
									plug_session_data_server_host_type = component.Groups[5].Value;
									plug_session_data_ue_endpoint_ip_regexp = component.Groups[6].Value;
									plug_session_term_server_timeout = component.Groups[7].Value;
								}
								break;

							case "epc_server_node":
								component = Regex.Match(line, @"epc_server_node=(\S+),(\S+),(\S+),(\S+),(\S+),(\S+),(\S+)");
								if (component.Success)
								{
									//  HOST IPERF SERVER
									plug_session_data_server_host = component.Groups[2].Value;
									plug_session_data_server_host_login = component.Groups[3].Value;
									plug_session_data_server_host_password = component.Groups[4].Value;
									plug_session_data_server_host_type = component.Groups[5].Value;
									plug_session_data_epc_endpoint_ip = component.Groups[6].Value;
									plug_session_term_server_timeout = component.Groups[7].Value;
								}
								break;
							default:
								//Error
								break;
						}
						host_config.Close();
						return;
					}
				}
				host_config.Close();
				textBox5.Paste(CRLF + "ERROR: getPlugServerInfo() PLUG-SERVER Host not found ");
			}
			catch
			{
				textBox5.Paste(CRLF + testCase + " :getPlugServerInfo() Host Read Error" + CRLF);
			}
		}


		/// <summary>
		/// Same lookup for the client side. data_ue_endpoint_ip_regexp and data_epc_endpoint_ip are
		/// also written by getServerInfo, so whichever of the two runs last sets them.
		/// </summary>
		private void getClientInfo(string hostName)
		{
			try
			{
				String line;

				StreamReader host_config = new StreamReader("Host.config");
				while ((line = host_config.ReadLine()) != null)
				{
					Match component = Regex.Match(line, @"(ue_pc_node|epc_server_node)=(\S+?),");
					if (component.Success && component.Groups[2].Value == hostName)
					{

						switch (component.Groups[1].Value)
						{
							case "ue_pc_node":
								component = Regex.Match(line, @"ue_pc_node=(\S+),(\S+),(\S+),(\S+),(\S+),(\S+),(\S+),(\S+),(\S+)");
								if (component.Success)
								{
									//  HOST IPERF CLIENT
									data_client_host = component.Groups[2].Value;
									data_client_host_login = component.Groups[3].Value;
									data_client_host_password = component.Groups[4].Value;
									data_client_host_type = component.Groups[5].Value;
									data_ue_endpoint_ip_regexp = component.Groups[6].Value;
									term_client_timeout = component.Groups[7].Value;
								}
								break;

							case "epc_server_node":
								component = Regex.Match(line, @"epc_server_node=(\S+),(\S+),(\S+),(\S+),(\S+),(\S+),(\S+)");
								if (component.Success)
								{
									//  HOST IPERF client
									data_client_host = component.Groups[2].Value;
									data_client_host_login = component.Groups[3].Value;
									data_client_host_password = component.Groups[4].Value;
									data_client_host_type = component.Groups[5].Value;
									data_epc_endpoint_ip = component.Groups[6].Value;
									term_client_timeout = component.Groups[7].Value;
								}
								break;
							default:
								//Error
								break;
						}
						host_config.Close();
						return;
					}
				}
				host_config.Close();
				textBox5.Paste(CRLF + "ERROR: getClientInfo() CLIENT Host not found ");
			}
			catch
			{
				textBox5.Paste(CRLF + testCase + " :getClientInfo() Host Read Error" + CRLF);
			}
		}
		//	getPlugClientInfo
		private void getPlugClientInfo(string hostName)
		{
			try
			{
				String line;

				StreamReader host_config = new StreamReader("Host.config");
				while ((line = host_config.ReadLine()) != null)
				{
					Match component = Regex.Match(line, @"(ue_pc_node|epc_server_node)=(\S+?),");
					if (component.Success && component.Groups[2].Value == hostName)
					{

						switch (component.Groups[1].Value)
						{
							case "ue_pc_node":
								component = Regex.Match(line, @"ue_pc_node=(\S+),(\S+),(\S+),(\S+),(\S+),(\S+),(\S+),(\S+),(\S+)");
								if (component.Success)
								{
									//  HOST IPERF CLIENT
									plug_session_data_client_host = component.Groups[2].Value;
									plug_session_data_client_host_login = component.Groups[3].Value;
									plug_session_data_client_host_password = component.Groups[4].Value;
									plug_session_data_client_host_type = component.Groups[5].Value;
									plug_session_data_ue_endpoint_ip_regexp = component.Groups[6].Value;
									plug_session_term_client_timeout = component.Groups[7].Value;
								}
								break;

							case "epc_server_node":
								component = Regex.Match(line, @"epc_server_node=(\S+),(\S+),(\S+),(\S+),(\S+),(\S+),(\S+)");
								if (component.Success)
								{
									//  HOST IPERF client
									plug_session_data_client_host = component.Groups[2].Value;
									plug_session_data_client_host_login = component.Groups[3].Value;
									plug_session_data_client_host_password = component.Groups[4].Value;
									plug_session_data_client_host_type = component.Groups[5].Value;
									plug_session_data_epc_endpoint_ip = component.Groups[6].Value;
									plug_session_term_client_timeout = component.Groups[7].Value;
								}
								break;
							default:
								//Error
								break;
						}
						host_config.Close();
						return;
					}
				}
				host_config.Close();
				textBox5.Paste(CRLF + "ERROR: getPlugClientInfo() PLUG-CLIENT Host not found ");
			}
			catch
			{
				textBox5.Paste(CRLF + testCase + " :getPlugClientInfo() Host Read Error" + CRLF);
			}

		}


		/// <summary>
		/// Reads a jfw_node line of the form name,host,port,timeout into the attenuator telnet
		/// fields. Lines with fewer than four fields never match.
		/// </summary>
		private void getJFWInfo(string hostName)
		{
			try
			{
				String line;

				StreamReader host_config = new StreamReader("Host.config");
				while ((line = host_config.ReadLine()) != null)
				{
					Match component = Regex.Match(line, @"jfw_node=(\S+),(\S+),(\S+),(\S+)");
					if (component.Success && component.Groups[1].Value == hostName)
					{

						atten_telnet_host = component.Groups[2].Value;
						atten_telnet_port = component.Groups[3].Value;
						atten_telnet_timeout = component.Groups[4].Value;

						host_config.Close();
						return;
					}
				}
				host_config.Close();
				textBox5.Paste(CRLF + "ERROR: getJFWInfo() JFW Host not found ");
			}
			catch
			{
				textBox5.Paste(CRLF + testCase + " :getJFWInfo() Host Read Error" + CRLF);
			}
		}
		/// <summary>
		/// Control-thread body. Convert.ToInt16 throws on non-numeric text or values outside
		/// -32768..32767, such as "40000", before any step runs.
		/// </summary>
		public void scriptControl()
		{
			string myatten;

			int att_start = Convert.ToInt16(atten_start);
			int att_stop = Convert.ToInt16(atten_stop);
			int att_step = Convert.ToInt16(atten_step);
			ctrlThreadRunning = true;

			// Controling 
			this.Invoke((MethodInvoker)delegate { JFWTextBox.Paste("Script Control: Start=" + atten_start + " Stop=" + atten_stop + " Step=" + atten_step + CRLF); });

			// The direction follows the sign of stop minus start. Start 0, stop 30, step 10 visits
			// 0, 10, 20, 30, while start 30, stop 0, step 10 visits 30, 20, 10, 0.
			if (att_stop >= att_start)
			{
				for (int x = att_start; x <= att_stop && !atten_script_ended; )
				{
					myatten = x.ToString();
					// Invoke runs synchronously, so the delegate reads x before the loop advances
					// it.
					this.Invoke((MethodInvoker)delegate { progressCalc(att_start, att_stop, x); });
					this.Invoke((MethodInvoker)delegate { monitor.DrowString2("CTRL-JFW-->" + myatten + " Attenuation"); });
					//Pause SemaPhore
					while (pauseBox.Checked)
						Thread.Sleep(1000);
					this.Invoke((MethodInvoker)delegate { JFWTextBox.Paste(CRLF + "Control Ready"); });
					// atten_string is published before the semaphore is raised, so the logging
					// thread names its file after this step.
					atten_string = myatten;
					atten_sleep_sem = true;
					// Waits until atten_sleep_sem is cleared elsewhere or the run ends. The 1 s
					// poll means a step can overrun by up to a second.
					while (atten_sleep_sem && !atten_script_ended)
					{
						Thread.Sleep(1000);
					}
					x = x + att_step;
				}
			} // End if att_stop bigger att_satrt
			else
			{
				for (int x = att_start; x >= att_stop && !atten_script_ended; )
				{
					myatten = x.ToString();
					this.Invoke((MethodInvoker)delegate { progressCalc(att_start, att_stop, x); });
					this.Invoke((MethodInvoker)delegate { monitor.DrowString2("CTRL-JFW-->" + myatten + " Attenuation"); });
					//Pause SemaPhore
					while (pauseBox.Checked)
						Thread.Sleep(1000);

					this.Invoke((MethodInvoker)delegate { JFWTextBox.Paste(CRLF + "Control Ready"); });
					atten_string = myatten;
					atten_sleep_sem = true;
					while (atten_sleep_sem && !atten_script_ended)
					{
						Thread.Sleep(1000);
					}
					x = x - att_step;
				}
			}
			this.Invoke((MethodInvoker)delegate { JFWTextBox.Paste(CRLF + "DONE. SCRIPT STOPPED\r\nCONTROL THREAD EXIT" + CRLF); });
			// Setting this flag after the last step also releases the logging thread's wait loops.
			atten_script_ended = true;
			ctrlThreadRunning = false;
		}

		/// <summary>
		/// Called at the end of a run. It closes the iperf logs, then, if iperf logging is on,
		/// works out the sweep range of the active device and passes it to tputCalculation.
		/// </summary>
		public void WaitEnd()
		{
			button1.Enabled = false;
			button2.Enabled = false;
			if (iperfClientLog != null) iperfClientLog.Close(); //Close Instrumentation logging file (to be open again on the next run.
			if (iperfServerLog != null) iperfServerLog.Close(); //Close Instrumentation logging file (to be open again on the next run.
			if (data_iperf_log)
			{
				double start;
				double stop;
				double step;
				// Checked in order, so atten_jfw wins if several device flags are set. Only the
				// AFX values are parsed as doubles, so a fractional step such as "0.5" is kept
				// only on that path.
				if (atten_jfw)
				{
					start = Convert.ToInt16(atten_start);
					stop = Convert.ToInt16(atten_stop);
					step = Convert.ToInt16(atten_step);
				}
				else if (afx_att_afx)
				{
					start = Convert.ToDouble(afx_att_start);
					stop = Convert.ToDouble(afx_att_stop);
					step = Convert.ToDouble(afx_att_step);
				}
				else if (fader_azm)
				{
					start = Convert.ToInt16(fader_start);
					stop = Convert.ToInt16(fader_stop);
					step = Convert.ToInt16(fader_step);
				}
				else
				{
					start = Convert.ToInt16(atten_start);
					stop = Convert.ToInt16(atten_stop);
					step = Convert.ToInt16(atten_step);
				}
				// wlog is opened in append mode on tcFolder's Manifest.txt before tputCalculation
				// is called, so earlier runs' entries are kept.
				wlog = File.AppendText(tcFolder + "Manifest.txt");

				tputCalculation(start, stop, step);
			}

			if (auto_run_sem)
			{
				((frmAutoRunner)Owner).lblStatus.Text = "TputCalculated-" + testCaseName + "-" + testCaseTitle + "-" + testCaseNameTag + ".txt";
				((frmAutoRunner)Owner).run_done();
			}
		}


		/// <summary>
		/// Returns the controls to the idle state. Run is enabled only if scripts are listed, and
		/// the second button only if psPresentInIprConfig is set.
		/// </summary>
		public void restart()
		{
			button1.Text = "Run";
			button1.BackColor = Color.DarkGreen;
			if (scriptList.Items.Count > 0) button1.Enabled = true;
			if (psPresentInIprConfig) button2.Enabled = true;
			Open_SC.Enabled = true;
			Tools.Enabled = true;

			testProgress.Style = ProgressBarStyle.Blocks;
			broker.ReportProgress(0);

			// elog is closed only when it was opened, so restart can be called whether or not that
			// log was used.
			if (elog != null) elog.Close(); // Close Visa Tx ASCII log file


		}

		/// <summary>
		/// Counterpart to restart: disables the run and configuration controls while a run is
		/// active.
		/// </summary>
		public void disableControls()
		{
			button1.Enabled = false;
			button2.Enabled = false;
			Open_SC.Enabled = false;
			Tools.Enabled = false;

		}

		/// <summary>
		/// The monitor clears are wrapped so that a failure there still lets the stored text
		/// lengths reset and textBox5 clear.
		/// </summary>
		public void CleanLabels()
		{
			try
			{
				monitor.mon1.Text = "";
				monitor.mon2.Text = "";
				monitor.mon3.Text = "";
				monitor.mon4.Text = "";
				monitor.textMon1.Clear();
				monitor.textMon2.Clear();

			}
			catch
			{
			}

			textBox2TextLenght = 0;
			textBox3TextLenght = 0;
			textBox4TextLenght = 0;
			textBox5TextLenght = 0;
			textBox5.Clear();
		}
		/// <summary>
		/// Each override applies only if its checkbox is ticked and its text is valid. Invalid text
		/// is replaced by "err" and the previous value is kept.
		/// </summary>
		public void overriteTestCaseConfig()
		{
			if (cBoxDur.Checked)
			{
				Match component = Regex.Match(timeBox.Text, @"^\d+$");
				if (component.Success)
				{
					data_duration = timeBox.Text;
				}
				else timeBox.Text = "err";
			}
			labDur.Text = "Duration=" + data_duration;

			if (cBoxStep.Checked)
			{
				// Start and stop may be negative, but the step must be a positive integer. The
				// attenuator loops rely on this to move toward stop.
				Match component = Regex.Match(startBox.Text, @"^-?\d+$");
				if (component.Success)
				{
					fader_start = startBox.Text;
					// The fader, attenuator and AFX fields are all updated, so the sweep and the
					// label block below are correct whichever device is active.
					atten_start = afx_att_start = startBox.Text;
				}
				else startBox.Text = "err";

				component = Regex.Match(stopBox.Text, @"^-?\d+$");
				if (component.Success)
				{
					fader_stop = stopBox.Text;
					atten_stop = afx_att_stop = stopBox.Text;
				}
				else stopBox.Text = "err";

				// Accepts "5" or "05" but rejects "0", "00" and "-3".
				component = Regex.Match(stepBox.Text, @"^0*[1-9]\d*$");
				if (component.Success)
				{
					fader_step = stepBox.Text;
					atten_step = afx_att_step = stepBox.Text;
				}
				else stepBox.Text = "err";
			}

			if (cBoxAtput.Checked)
			{
				// Digits only. "0" turns the label to Off, and a value above 32767 makes the
				// ToInt16 below throw.
				Match component = Regex.Match(atputBox.Text, @"^\d+$");
				if (component.Success)
				{
					data_tput_adjustment = atputBox.Text;
				}
				else atputBox.Text = "err";
			}
			if (System.Convert.ToInt16(data_tput_adjustment) > 0)
				labAtput.Text = "Adaptive Tput Coef=" + data_tput_adjustment + "%";
			else
				labAtput.Text = "Adaptive Tput Coef=Off";
			// The labels show the fader values when fader_azm is set and the attenuator values
			// otherwise, which the combined assignments above keep in step.
			if (fader_azm) // AZM Agilient
			{
				labStart.Text = "Start=" + fader_start;
				labStop.Text = "Stop=" + fader_stop;
				labStep.Text = "Step=" + fader_step;
			}
			else // JFW
			{
				labStart.Text = "Start=" + atten_start;
				labStop.Text = "Stop=" + atten_stop;
				labStep.Text = "Step=" + atten_step;
			}
		}

		/// <summary>
		/// Reads an afx_node line of the form name,host,port,timeout into the AFX attenuator telnet
		/// fields.
		/// </summary>
		private void getAFXInfo(string hostName)
		{
			try
			{
				String line;

				StreamReader host_config = new StreamReader("Host.config");

				while ((line = host_config.ReadLine()) != null)
				{
					Match component = Regex.Match(line, @"afx_node=(\S+),(\S+),(\S+),(\S+)");
					if (component.Success && component.Groups[1].Value == hostName)
					{

						afx_att_telnet_host = component.Groups[2].Value;
						afx_att_telnet_port = component.Groups[3].Value;
						afx_att_telnet_timeout = component.Groups[4].Value;
						host_config.Close();
						return;
					}
				}
				host_config.Close();
				textBox5.Paste(CRLF + "ERROR: getAFXInfo() AXF Host not found ");
			}
			catch
			{
				textBox5.Paste(CRLF + testCase + " :getAFXInfo() Host Read Error" + CRLF);
			}
		}
		/// <summary>
		/// Reads an azm_fader_node line of the form name,host,login,password,timeout into the fader
		/// host fields.
		/// </summary>
		private void getAZMInfo(string hostName)
		{
			try
			{
				String line;

				StreamReader host_config = new StreamReader("Host.config");

				while ((line = host_config.ReadLine()) != null)
				{
					Match component = Regex.Match(line, @"azm_fader_node=(\S+),(\S+),(\S+),(\S+),(\S+)");
					if (component.Success && component.Groups[1].Value == hostName)
					{

						fader_win_host = component.Groups[2].Value;
						fader_win_host_login = component.Groups[3].Value;
						fader_win_host_password = component.Groups[4].Value;
						fader_win_telnet_timeout = component.Groups[5].Value;
						host_config.Close();
						return;
					}
				}
				host_config.Close();
				textBox5.Paste(CRLF + "ERROR: getAZMInfo() AZM Host not found ");
			}
			catch
			{
				textBox5.Paste(CRLF + testCase + " :getAZMInfo() Host Read Error" + CRLF);
			}
		}
		/// <summary>
		/// Fills slot index of the log_service_* arrays from a log_node line of the form
		/// name,host,login,password,type,timeout. An index outside the arrays throws and is
		/// reported as a read error. The arguments, dir and script arrays that telnetUELogging
		/// reads are not set here.
		/// </summary>
		private void getLogHostInfo(string hostName, int index)
		{
			try
			{
				String line;

				StreamReader host_config = new StreamReader("Host.config");
				while ((line = host_config.ReadLine()) != null)
				{
					Match component = Regex.Match(line, @"log_node=(\S+),(\S+),(\S+),(\S+),(\S+),(\S+)");
					if (component.Success && component.Groups[1].Value == hostName)
					{

						log_service_host[index] = component.Groups[2].Value;
						log_service_host_login[index] = component.Groups[3].Value;
						log_service_host_password[index] = component.Groups[4].Value;
						log_service_type[index] = component.Groups[5].Value;
						log_service_terminal_timeout[index] = component.Groups[6].Value;

						host_config.Close();
						return;
					}
				}
				host_config.Close();
				textBox5.Paste(CRLF + "ERROR: getLogHostInfo() LOG Host not found ");
			}
			catch
			{
				textBox5.Paste(CRLF + testCase + " :getLogHostInfo() Host Read Error" + CRLF);
			}
		}


	}
}

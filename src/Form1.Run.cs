using System;
using System.Windows.Forms;
using System.IO;
using System.Windows;
using System.Threading;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace iRunner
{
	public partial class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Runs repeated iperf client runs over the telnet Terminal, one run for each attenuation
		/// step, and hands off to the attenuator thread through shared flags. For each run it waits
		/// for iperf_ready_s and atten_sleep_sem, then sends the command and sets iperf_ready_c. It
		/// then scrapes the screen for interval lines until the reported span reaches data_duration
		/// or the watchdog fires.
		/// </summary>
		private void startWinClient(Terminal tn)
		{
			string prompt = ">";
			string csec = "sec" ;
			string response = null ;
			string iperf_string;

			Match reg;
			
			// extract iperf client ip and port before running ...

			string isEP = "" ;
			// Polls every 500 ms until Preset sets preset_Complete. Preset sets that flag on its
			// failure paths too, together with atten_script_ended, so a failed preset ends this
			// method through the loop below.
			while (!preset_Complete)
				Thread.Sleep(500);
			// In downlink the client targets the UE endpoint; any other direction value targets
			// the EPC endpoint.
			if (data_direction == "dl")
				isEP = data_ue_endpoint_ip;
			else
				isEP = data_epc_endpoint_ip;

			// One pass per attenuation step. The loop ends only when atten_script_ended is set,
			// either by the attenuator thread, by an error, or at the end of a pass when no
			// attenuator thread is running.
			while (!atten_script_ended)
			{
				tn.VirtualScreen.CleanScreen();

				// Waits for the server side to set iperf_ready_s before the client starts. It
				// returns at once if the script ends while waiting.
				while(!iperf_ready_s)
				{
					if (atten_script_ended)
						return;
					System.Threading.Thread.Sleep (500);
				}

			string adjusted_rate_str =  data_rate;
			// The adjusted rate replaces data_rate only when it is positive and a rate was
			// configured. For example, adjusted_rate 25 gives " -b25M", while adjusted_rate 0
			// keeps data_rate unchanged.
			if ((this.adjusted_rate > 0) && (data_rate != ""))
				adjusted_rate_str =  " -b"+ Convert.ToString(this.adjusted_rate) + "M";
			
			// The option fields are joined without separators, so data_protocol,
			// data_packet_length and the rate must carry their own leading spaces. With
			// data_duration "30" the command ends in "-t30" followed by the append string.
			iperf_string = data_client_string + " " + isEP + " -i1 -fm"+ data_protocol + data_packet_length + adjusted_rate_str +" -t" + data_duration +" "+data_client_string_append;
				
			this.Invoke((MethodInvoker)delegate	{
				this.button1.Text = "Stop";
				});

			this.Invoke((MethodInvoker)delegate	{
					ClientTextBox.Paste(CRLF+"JFW Ready");
					});


			// atten_sleep_sem is set true by the attenuator thread once it has applied a step. The
			// client does not start iperf until the step is in place.
			while (!atten_sleep_sem)
			{
				if (atten_script_ended)
					return;
				System.Threading.Thread.Sleep (500);
			}
			
			this.Invoke((MethodInvoker)delegate	{
				ClientTextBox.Paste(CRLF+"JFW Ready");
				});

			// iperf_ready_c is set only after the command is sent. It then keeps the scraping loop
			// below running until a stop path clears it.
			tn.SendResponse (iperf_string, true);				

			this.Invoke((MethodInvoker)delegate	{
					iClientLabel.Text ="IPERF Running";
					});
					
			iperf_ready_c = true;

            // Waits for the first "sec" report line, so scraping starts only after iperf has
            // produced output.
            tn.WaitForString	(csec);

			// previous starts empty, so every report line on the first scraped screen counts as
			// new.
			string[] previous = "".Split(new string[] {"\n"}, StringSplitOptions.RemoveEmptyEntries);


			this.Invoke((MethodInvoker)delegate	{
				// The watchdog allows the run duration plus 10 seconds; for example, data_duration
				// "30" gives 40000 ms. The flag is cleared before the timer restarts so that a
				// value left from the last run does not stop this run at once.
				timer1.Interval = (int.Parse(data_duration) + 10) * 1000; // timer in ms 
				timer1.Stop();
				client_timer_watchdog = false;
				timer1.Start();
			});


			try
			{
				while (iperf_ready_c)
				{
					String[] splitted;
					if (atten_script_ended)
						return;

				    this.Invoke((MethodInvoker)delegate	{
				       button1.Enabled = true;
				      }); 

					if (atten_script_ended)
						return;
						
					// Blocks until the telnet screen changes, so each pass handles fresh output
					// rather than spinning.
					tn.WaitForChangedScreen();

					// Watchdog stop: Ctrl-C is sent, "y" answers the follow-up question, and the
					// code waits for the prompt. Clearing both ready flags ends this loop, and the
					// next pass then waits for the server again.
					if(client_timer_watchdog)
					{
						client_timer_watchdog = false;

						this.Invoke((MethodInvoker)delegate	{
							timer1.Stop();						
							});

						tn.SendResponse (CTRLC, false);
						tn.SendResponse ("y", true);
						tn.WaitForString(prompt);

						this.Invoke((MethodInvoker)delegate	{
							ClientTextBox.Paste(CRLF+"IPERF STOP WATCHDOG");
						});
										
						this.Invoke((MethodInvoker)delegate	{
							iClientLabel.Text ="IPERF Stop WatchDog";
							iClientLabel.Update();
						});
						iperf_ready_c = false;
						this.iperf_ready_s = false;

					}


					// The whole virtual screen is copied and split into lines, with blank lines
					// dropped. Lines that stay on screen appear again on later passes, so they are
					// filtered against previous.
					response = tn.VirtualScreen.Hardcopy();
					splitted =  response.Split(new string[] {"\n"}, StringSplitOptions.RemoveEmptyEntries);

					// The delegate is built once and reads client_log_string when it runs. The
					// field must therefore be set before each Invoke, which is synchronous.
					MethodInvoker DataLog = null;

					for (int i = 0; i < splitted.Length; i++) 
					{
						// Candidate report lines start with "[" and hold an interval such as "5.0-
						// 6.0". The unescaped dot in this pattern matches any character.
						reg = Regex.Match(splitted[i],@"^\[.*?(\d+.\d+)-\s?(\d+.\d+)");						
						if (reg.Success)
						{
							bool seen = false;
							// A line counts as seen when identical text with the same start and
							// end times was on the previous screen. This check stops a line that
							// stays visible from being logged on every screen change.
							for (int ii=0; ii < previous.Length; ii++)
							{
								Match regold = Regex.Match(previous[ii],@"(\d+.\d+)-\s?(\d+.\d+)");
								if ((previous[ii] == splitted[i]) &&
									((reg.Groups[1].Value == regold.Groups[1].Value)&&
									(reg.Groups[2].Value == regold.Groups[2].Value)) )
								{
									seen = true;
									break;
								}
							}
							// Only interval lines that end in "sec" are logged, which excludes
							// partial lines still being printed.
							reg = Regex.Match(splitted[i],@"(\d+.\d+)-\s?(\d+.\d+).*sec\s*$");
							if (!seen && reg.Success)
							{
								client_log_string = splitted[i];
								if (DataLog == null) DataLog = delegate {
										ClientTextBox.Paste(client_log_string);
										if (iperfClientLog != null) iperfClientLog.WriteLine(client_log_string);
									};

								this.Invoke(DataLog);

							   // ver 0.9.2.2
								reg = Regex.Match(splitted[i],@"(\d+\.\d+)-\s?(\d+\.\d+)");

								// A stricter match with literal dots is used to parse the numbers.
								// iperf's times are read with the invariant culture.
								if (reg.Success)
								{
									float F1,F2,Fd;
									F1 = float.Parse(reg.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
									F2 = float.Parse(reg.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture);
									Fd = float.Parse(data_duration);
									// Example: with data_duration "30", the summary line "0.0-30.0
									// sec" gives 30 − 0 = 30 ≥ 30, which stops the run. Per-second
									// lines such as "5.0- 6.0" give 1 and are only logged.
									if ((F2-F1) >= Fd)
									{
										// Clearing both flags makes the check at the end of the
										// line loop break out and ends the scraping loop. The next
										// outer pass then waits for iperf_ready_s again.
										iperf_ready_c = false;
										// The next step waits for the server to restart, as after the watchdog.
										iperf_ready_s = false;
										 this.Invoke((MethodInvoker)delegate	{
											timer1.Stop();
							
										});


										// Ctrl-C stops iperf, and the wait for the prompt makes
										// sure the shell is idle before the next command is sent.
										tn.SendResponse (CTRLC, false);
										tn.WaitForString (prompt);

										this.Invoke((MethodInvoker)delegate	{
											client_log_string =  CRLF+"IPERF STOP";
											ClientTextBox.Paste(CRLF+"IPERF STOP");
										});
										


										this.Invoke((MethodInvoker)delegate	{
											iClientLabel.Text ="IPERF Stop";
											iClientLabel.Update();
										});

									}
								}		
							}
						}
                        // Stops scanning the rest of this screen once a stop path has cleared
                        // iperf_ready_c.
                        if (iperf_ready_c == false)
                        {
                            break;
                        }
					}
					// The current screen becomes the reference for duplicate checks on the next
					// change.
					previous = splitted;

				}
		    }
			catch (Exception e )
			{
				// Any exception in the scraping loop is shown and sets atten_script_ended, which
				// releases the other threads' wait loops. The method then returns without the
				// flush and handoff below.
				this.Invoke((MethodInvoker)delegate		{textBox5.Paste(CRLF+"EXCEPTION:Telnet Sync Error: startWinClient ()\r\n"+e.Message);} );
					atten_script_ended = true;
				return;
			}
			
			System.Threading.Thread.Sleep (500);

			tn.VirtualScreen.CleanScreen();

			this.Invoke((MethodInvoker)delegate	{
				if (iperfClientLog != null) iperfClientLog.Flush();
				// The server log is flushed only while the script is still running.
				if ((iperfServerLog != null) && (!atten_script_ended)) iperfServerLog.Flush();
				});


			// When an attenuator or script thread is running, clearing atten_sleep_sem releases
			// its wait so that it moves to the next step. With none of these options set, the
			// script ends after this single run.
			if (atten_jfw || afx_att_afx || fader_azm || no_rf_control)
			{
				atten_sleep_sem = false;
			}
			else
			{
				atten_script_ended = true;
			}
			
			System.Threading.Thread.Sleep (500);
		}

		}
		

		/// <summary>
		/// Starts a test case from the UI thread. It locks the controls, resets the shared flags,
		/// creates the log folder and files, and starts the Preset thread. It then starts the iperf
		/// client and server threads, exactly one attenuation thread, and the optional UE control
		/// and logging threads, which all coordinate through the shared flags.
		/// </summary>
		public void Run()
		{
			this.button1.Text = "Stop";
			this.button1.BackColor = Color.DarkRed;
			this.button1.Enabled = false;
			this.button2.Enabled = false;
			this.Open_SC.Enabled = false;
			this.Tools.Enabled = false;

			this.Update();
			this.monitor.textMon1.Update();
			this.monitor.textMon1.DeselectAll();
			this.monitor.textMon1.AppendText("");
			// This 2-second sleep runs on the UI thread, so the form does not respond during it.
			System.Threading.Thread.Sleep (2000);
			overriteTestCaseConfig();

			// Every cross-thread flag is reset here. A flag left true from a previous run would
			// let a thread skip its wait.
			atten_script_ended = false;
			srThreadRunning = false;
			ctrlThreadRunning = false;
			preset_Complete = false;
			iperf_ready_c = false;
			iperf_ready_s = false;
			no_rf_control = false;
			azm_profile_run_ended = false;
			azm_calibration_client_started = false;
			createLogDirectory(tcFolder);
			createEventLog(tcFolder);

			textBox5.Paste(tput_append_string + CRLF);
			textBox5.Update();

			createManifest();
			hashHosts();
			hashUEs();
			if (ueReboot.Checked) reboot_UE();


			// Preset runs alongside the threads started below. The client holds off on
			// preset_Complete until Preset finishes.
			Thread preset = new Thread(new System.Threading.ThreadStart(Preset));
			preset.Start();


			if (data_iperf_log)
			{
				// The writers are created before the client threads start, because DataLog writes
				// to iperfClientLog whenever it is non-null.
				iperfClientLog = new System.IO.StreamWriter(tcFolder + @"Client.txt");
				iperfServerLog= new System.IO.StreamWriter(tcFolder +@"Server.txt");
			}

			// Calibration logs are opened only for a WinAZM fader with both a calibration script
			// and a profile set; otherwise calibration is marked as already ended.
			if ((this.fader_azm) && (this.fader_calibration_script != "") && (this.fader_profile != ""))
			{
				calibrationScriptEnded = false;
				clientCalibrationLog 	= new System.IO.StreamWriter(tcFolder+@"Client_Cal.txt");
				serverCalibrationLog	= new System.IO.StreamWriter(tcFolder+@"Server_Cal.txt");
			}
			else
				{
				calibrationScriptEnded = true;
				this.monitor.textMon1.Paste(CRLF+"CALIBRATION NOT REQUIRED");
			}

			
			if (data_client_string != "")
			{ 

				//check which controls which instance of iperf. 
				if(clientUp) {
					this.ClientTextBox= monitor.textMon1;
					this.ClientLabel = monitor.mon1;
					this.iClientLabel = monitor.mon2;
					this.ServerTextBox = monitor.textMon2;
					this.ServerLabel = monitor.mon3;
					this.iServerLabel = monitor.mon4;
				} else {
					this.ClientTextBox = monitor.textMon2;
					this.ClientLabel = monitor.mon3;
					this.iClientLabel = monitor.mon4;
					this.ServerTextBox = monitor.textMon1;
					this.ServerLabel = monitor.mon1;
					this.iServerLabel = monitor.mon2;
				}
				
				clThread = new Thread(new System.Threading.ThreadStart(univClient));

				clThread.Start();
				
				srThread = new Thread(new System.Threading.ThreadStart(univServer));

				srThread.Start();

                // start session using telnet
                if (plug_session_on)
                {
                    for (int i = 0; i < plugSessionCounter; i++)
                    {
                        if (session_list[i] != null) session_list[i].session_start();
                    }
                }
			} 
			else 
			{ 
				// With no client command, the script is marked ended and button1 is relabelled and
				// clicked in code.
				atten_script_ended = true;
				this.monitor.textMon1.Paste(CRLF+"IPERF CLIENT STRING EMPTY");

				this.button1.Text = "Wait";
				this.button1.Enabled = true;
				button1.PerformClick();
			}

			
			//now start atten thread.

			if (atten_jfw)
			{
				// atten_sleep_sem starts false so that the client waits until the attenuator
				// thread applies its first step. JFW is checked first, then WinAZM, then AFX, and
				// otherwise scriptControl runs.
				atten_sleep_sem = false;
				JFWTextBox = textBox5;
				Thread atthread = new Thread(new System.Threading.ThreadStart(telnetJFW));
				atthread.Start();
			}
			else
				if (fader_azm) 
			{
				atten_sleep_sem = false;
				WinAZMTextBox = textBox5;
				Thread atthread = new Thread(new System.Threading.ThreadStart(telnetWinAZM));
				atthread.Start();
			} else if (afx_att_afx)
				{
					atten_sleep_sem = false;
					AFXTextBox = textBox5;
		 			Thread atthread = new Thread(new System.Threading.ThreadStart(telnetAFX));
					atthread.Start();
				}	else
				{
					atten_sleep_sem = false;
					// no_rf_control makes startWinClient hand each run back to scriptControl
					// instead of ending the script after one run.
					no_rf_control = true;
					JFWTextBox = textBox5;
					Thread atthread = new Thread(new System.Threading.ThreadStart(scriptControl));
					atthread.Start();
				}

			if (ue_control)
			{
				UECTextBox = textBox5;
				Thread uecthread = new Thread(new System.Threading.ThreadStart(telnetUEC));
				uecthread.Start();
			}
			if (loggingCounter > 0)
			{
				WinWSTextBox = textBox5;
				//create qxdm and epc log threads
				for (int lci=0; lci < loggingCounter; lci++)
				{
					// Each logging entry gets its own thread and receives its index lci as the
					// start argument. An unrecognised service type starts no thread.
					switch (log_service_type[lci] ) {
					case "Win_TSHARK":
						{
							Thread wsthread = new Thread(new System.Threading.ParameterizedThreadStart(telnetWinWS));
							wsthread.Start(lci);
							break;
						}
						case "Win_QXDM":
						{
							Thread wsthread = new Thread(new System.Threading.ParameterizedThreadStart(telnetUELogging));
							wsthread.Start(lci);
							break;
						}
						case "Win_TTI":
						{
							Thread wsthread = new Thread(new System.Threading.ParameterizedThreadStart(telnetTTILogging));
							wsthread.Start(lci);
							break;
						}
						case "Win_SCFC":
						{
							Thread wsthread = new Thread(new System.Threading.ParameterizedThreadStart(telnetENBLogging));
							wsthread.Start(lci);
							break;
						}
						
					}
				}

			} 

		} //</run>


		/// <summary>
		/// Checks the main and plug-in UE addresses on two parallel threads and joins both. If
		/// either is not ready, it reboots the UE and retries through get_UE_IP and
		/// get_plugin_UE_IP. A second failure ends the script, and every return path sets
		/// preset_Complete so that startWinClient stops waiting.
		/// </summary>
		public void Preset()
		{
			// Invoke ()) not directly modifiable from non creating threads - wrapper delegate needed

			this.Invoke((MethodInvoker)delegate	{
				button1.Enabled = true;
			});

			// If the script was already ended before the preset ran, the error is set and the
			// method returns without checking the UEs.
			if (!atten_script_ended)
			{
				Thread t1 = new Thread(new System.Threading.ThreadStart (check_UE_IP)); 
				t1.Start();
				Thread t2 = new Thread(new System.Threading.ThreadStart (check_plugin_UE_IP)); 
				t2.Start();
				t1.Join();
				t2.Join();

                this.Invoke((MethodInvoker)delegate {
						textBox5.Paste(CRLF+"FIRST UE_CHECK DONE");} );

				if ((!ue_Ready) || (!uepl_Ready))
				{
					reboot_UE();

					//update ip via telnet to epcserver, epc is the only link available.
					Thread tt1 = new Thread(new System.Threading.ThreadStart (get_UE_IP)); 
					tt1.Start();
					Thread tt2 = new Thread(new System.Threading.ThreadStart (get_plugin_UE_IP)); 
					tt2.Start();
					tt1.Join();
					tt2.Join();
                    this.Invoke((MethodInvoker)delegate {
                        textBox5.Paste(CRLF + "SECOND UE_CHECK DONE");} );
					if ((!ue_Ready) || (!uepl_Ready))
					{
						atten_script_ended = true;
                        this.Invoke((MethodInvoker)delegate {
                            textBox5.Paste(CRLF + "UE NOT ATTACHED !!!");} );
                        setError();
                        preset_Complete = true;
                        return;

					}
				}

			} 
			else
			{
                atten_script_ended = true;
                setError();
                preset_Complete = true;
                return;
			}

			// button2 is disabled only when both UE checks pass.
			this.Invoke((MethodInvoker)delegate		{button2.Enabled = false;} );
			preset_Complete = true;
		}

		// atten control methods
		public void telnetJFW ()
		{

			// Attenuator thread for JFW. It logs in over telnet, sets unused ports A1–A32 to
			// atten_max, and then sweeps the listed ports from start to stop. At each step it
			// hands control to the iperf client through atten_sleep_sem. Convert.ToInt16 throws if
			// a value is outside the short range.
			int att_start = Convert.ToInt16(atten_start)	;
			int	att_stop = Convert.ToInt16(atten_stop);
			int	att_step = Convert.ToInt16(atten_step)	;
			UInt16 jfw_port = Convert.ToUInt16(atten_telnet_port);
			

			ctrlThreadRunning = true;
        

			// The comma list gives the swept port names, with empty entries dropped. Below, they
			// are compared with the names "A1" to "A32".
			string[] atten_ports_arr = atten_ports_list.Split(new string[] {","}, StringSplitOptions.RemoveEmptyEntries);

			MethodInvoker iterm = null;

			for (int i = 0; i < atten_ports_arr.Length; i++) 
			{
				// Invoke runs the delegate synchronously, so each call prints the port for the
				// current i even though the delegate is built only once.
				if (iterm == null) iterm = delegate {
					this.textBox5.Paste(CRLF + "Atten" + atten_ports_arr[i] + "=LaunchPort: AMPS: 0 dB");	
				};
				this.Invoke(iterm);
			}

            this.Invoke((MethodInvoker)delegate		{JFWTextBox.Paste("JFW_Host="+atten_telnet_host+ " Port=" + atten_telnet_port);
															JFWTextBox.Paste(" Atten: Start="+atten_start+ " Stop="+atten_stop+" Step="+atten_step+CRLF);
															JFWTextBox.Paste("Connect..."+CRLF);
					} );

			Terminal jfw = null;

			try
			{
				jfw = new Terminal (atten_telnet_host, jfw_port, int.Parse(atten_telnet_timeout), 80, 40);
				jfw.Connect();

				this.Invoke((MethodInvoker)delegate		{JFWTextBox.Paste("Connected..."+CRLF);
															} );	

				jfw.SendResponse(CRLF, true);
				// A blank line is sent, and the reply must contain "error". A null result from the
				// wait counts as a failed handshake, so the thread ends the script and exits.
				if (jfw.WaitForString("error") == null)
				{
					this.Invoke((MethodInvoker)delegate {
					JFWTextBox.Paste(CRLF+"JFW TELNET LOGIN ERROR *******");
					JFWTextBox.Paste(CRLF+"JFW THREAD EXIT");} );
					jfw.Close();
					atten_script_ended = true;
					ctrlThreadRunning = false;
					return;
				}

				this.Invoke((MethodInvoker)delegate {
				JFWTextBox.Paste(CRLF+"HandShake Completed");
				});

                this.Invoke((MethodInvoker)delegate {
					this.textBox5.Paste (CRLF + "---------- Read Attenuators ----------");
				});

				jfw.VirtualScreen.CleanScreen();
			}
			catch 
			{
				this.Invoke((MethodInvoker)delegate	{
					JFWTextBox.Paste(CRLF+"JFW TELNET LOGIN ERROR *******");
					JFWTextBox.Paste(CRLF+"JFW THREAD EXIT");
				});
				if (jfw != null) jfw.Close();
				atten_script_ended = true;
				ctrlThreadRunning = false;
				return;
			}

			jfw.SendResponse(CRLF, true);
			System.Threading.Thread.Sleep(100);
			jfw.VirtualScreen.CleanScreen();

				//reset atten
				int ra;
				//ver 0.9.1.1.0
				for (ra = 1; ra<33; ra++)
				{
					// Ports that are not in the list are set to atten_max, but only when atten_max
					// parses as an unsigned 16-bit value below 1000. For example, "95" sets every
					// unused port to 95, while "1200" or "" leaves them unchanged.
					string portName = "A"+ra.ToString();
					bool used = false;
					for (int p=0; p < atten_ports_arr.Length; p++ )
					{
						if (atten_ports_arr[p] == portName) used = true;
					}
					if ((used == false) && UInt16.TryParse(atten_max, out UInt16 max) && (max < 1000))
					{
						setAttenInit(ra,atten_max, jfw);
                        // verion 0.9.2.2.0 JFW bug fix sync problem
                        System.Threading.Thread.Sleep(50);

					}

                }
				// The listed ports are read, set to the start value, and then read again before
				// the sweep begins.
				this.readAttenf(atten_ports_arr, jfw);
                this.setAtten(atten_ports_arr, att_start, jfw);
                this.readAtten(atten_ports_arr, jfw);

				this.Invoke((MethodInvoker)delegate		{JFWTextBox.Paste(CRLF+"Wait for IPERF");} );

				MethodInvoker readyFn = null;

				// The comparison picks the direction. For example, start 0, stop 30, step 10 gives
				// 0, 10, 20, 30, and start 30, stop 0 gives 30, 20, 10, 0. Both loops assume a
				// positive step.
				if (att_stop >= att_start)
					for (int i = att_start ; i <= att_stop ; i += att_step)
				{
					if(atten_script_ended)  break;
					string myatten = i.ToString();
					this.Invoke((MethodInvoker)delegate { progressCalc(att_start, att_stop, i); });
						
					this.Invoke((MethodInvoker)delegate		{JFWTextBox.Paste(CRLF+"Wait for AMPS=" + myatten);} );
					setAtten(atten_ports_arr, i, jfw);
                    readAtten(atten_ports_arr, jfw);
					
					// A checked pause box holds the sweep, polling once per second, before the
					// step is handed to the client.
					while (pauseBox.Checked)
					{
						Thread.Sleep(1000);
					}

					if (readyFn == null) readyFn = delegate {
					JFWTextBox.Paste(CRLF+"JFW Ready");
					};
					this.Invoke(readyFn);

					atten_string= myatten;

					// This is the handoff: the flag is raised here, and the thread waits until
					// startWinClient clears it after its run or the script ends.
					atten_sleep_sem = true;

					while (atten_sleep_sem && !atten_script_ended)
					{
						Thread.Sleep(1000);
					}
				}
				else
					for (int i = att_start ; i >= att_stop ; i -= att_step)
				{
					// The descending sweep mirrors the ascending loop step for step.
					if(atten_script_ended)  break;
					string myatten = i.ToString();
					this.Invoke((MethodInvoker)delegate { progressCalc(att_start, att_stop, i); });
						
					this.Invoke((MethodInvoker)delegate		{JFWTextBox.Paste(CRLF+"Wait for AMPS=" + myatten);} );
					setAtten(atten_ports_arr, i, jfw);
                    readAtten(atten_ports_arr, jfw);
					
					while (pauseBox.Checked)
					{
						Thread.Sleep(1000);
					}

					if (readyFn == null) readyFn = delegate {
					JFWTextBox.Paste(CRLF+"JFW Ready");
					};
					this.Invoke(readyFn);

					atten_string= myatten;

					atten_sleep_sem = true;

					while (atten_sleep_sem && !atten_script_ended)
					{
						Thread.Sleep(1000);
					}
				}

				// After the sweep, or after an early stop, the listed ports are returned to the
				// start value before the connection closes.
				setAtten(atten_ports_arr, att_start, jfw);
                readAtten(atten_ports_arr, jfw);
				jfw.Close();
				this.Invoke((MethodInvoker)delegate		{JFWTextBox.Paste(CRLF+"DONE. SCRIPT STOPPED\r\nJFW THREAD EXIT"+CRLF);} );

			atten_script_ended = true; // we should set this here, sine it's the last call
			ctrlThreadRunning = false; 

		}

        public void setAttenInit(int attNum, string attValue, Terminal jfw)
        {
            // Sends "sa" with the port number, for example "sa7 95", and does not wait for a
            // reply.
            jfw.SendResponse("sa"+ Convert.ToString(attNum) + " " + attValue, true);
			this.Invoke((MethodInvoker)delegate		
			{
				this.textBox5.Paste (CRLF + "Atten"+attNum + " = LaunchPort: AMPS: 0 dB");
			});
        }




        /// <summary>
        /// For each port, sends "r" plus the port name and waits until any digit appears. It then
        /// prints the screen compacted by formatOut. The screen is cleaned after each port so that
        /// the next read sees only its own reply.
        /// </summary>
        public void readAttenf(string[] atten_ports_arr, Terminal tn)
        {
            string atten_read_full_regexp = @"\d";

			for (int itr = 0; itr < atten_ports_arr.Length; itr++)
            {
                tn.SendResponse("r"+atten_ports_arr[itr], true);
                tn.WaitForRegEx(atten_read_full_regexp);
				this.Invoke((MethodInvoker)delegate		{
					this.textBox5.Paste (CRLF+"Atten"+atten_ports_arr[itr] +" = "+formatOut(tn.VirtualScreen.Hardcopy() ));
			} );
			tn.VirtualScreen.CleanScreen();
            }
        }

		/// <summary>
		/// Performs the same read exchange as readAttenf without printing the values, and keeps the
		/// screen clean between ports.
		/// </summary>
		public void readAtten(string[] atten_ports_arr, Terminal tn)
        {
            string atten_read_full_regexp = @"\d";

			for (int itr = 0; itr < atten_ports_arr.Length; itr++)
            {
                tn.SendResponse("r"+atten_ports_arr[itr], true);
                tn.WaitForRegEx(atten_read_full_regexp);
				this.Invoke((MethodInvoker)delegate		{
					} );
			tn.VirtualScreen.CleanScreen();
            }
        }

        public void setAtten(string[] atten_ports_arr, int att_set, Terminal tn)
		{
			// Sends "s" plus the port name and value, for example "sA1 20" for port A1 at 20, to
			// each port without waiting for a reply.
			for (int itr = 0; itr < atten_ports_arr.Length; itr++)
			{
				tn.SendResponse ("s"+atten_ports_arr[itr] +" "+ att_set.ToString(),true);
			}
		}

		public string formatOut(string f)
		{
			// Removes runs of spaces, line breaks, tabs and '#', then removes "error" or "Error".
			// For example, "# 45 \r\nerror" becomes "45error" and then "45".
			f =  System.Text.RegularExpressions.Regex.Replace(f,@"[ \n\r\t#]+","");
			return  System.Text.RegularExpressions.Regex.Replace(f,@"[Ee]rror","");
		}


		//ver 0.9.1
		public void get_plugin_UE_IP()
		{
			// Finds the UE address for every plug-in session. Sessions on the data host first take
			// data_ue_endpoint_ip. Each other host is logged into over telnet port 23 and queried,
			// and the result is copied to every session on that host. A failed login ends the
			// script.
			int screenHeight;
			int preLoginTelnetTimeout;
			
			// Without plug-in sessions there is nothing to check, so the plug-in side is reported
			// as ready.
			if (!plug_session_on)
            {
				uepl_Ready = true;
				return;
			}

			Terminal tn;
			bool status;

			screenHeight = 20;
			preLoginTelnetTimeout = 30;

			uepl_Ready=false;
            for (int i = 0; i < plugSessionCounter; i++)
            {
                // In downlink the UE runs on the server host, and otherwise on the client host;
                // sessions on that host reuse the known endpoint address.
                if (data_direction == "dl")
                {
                    if (plug_session_ue_host_ip_list[i] == data_server_host) plug_session_ue_ip_list[i] = data_ue_endpoint_ip;
                }
                else
                {
                    if (plug_session_ue_host_ip_list[i] == data_client_host) plug_session_ue_ip_list[i] = data_ue_endpoint_ip;
                }

            }


			for (int i = 0; i < plugSessionCounter; i++)
			{
				// Sessions already filled, either above or by update_plugin_ip_list for an earlier
				// session on the same host, are skipped, so each host is queried once.
				if (plug_session_ue_ip_list[i] == "")
				{
                this.Invoke((MethodInvoker)delegate		{
					textBox5.Paste("Begin Connecting...");} );
					tn = new Terminal(plug_session_ue_host_ip_list[i], 23, preLoginTelnetTimeout, 80, screenHeight);
					try
					{

					status = false;

					if (plug_session_ue_host_type_list[i] == "Win")
					{
						// Windows hosts limit concurrent pre-login sessions per host through the
						// counts in winHostHash, guarded by mymutex. Claiming a slot retries every
						// 50 ms. A count equal to maxTelnetPreloginSessions is still accepted; for
						// example, a maximum of 3 with a count of 3 becomes 4.
						bool waitForOpenSlot = true;
						try
						{
						  	int openHostSlot;
				            while (waitForOpenSlot)
				            {
                                mymutex.WaitOne();
                                openHostSlot = (int)winHostHash[plug_session_ue_host_ip_list[i]];
					            if (openHostSlot > maxTelnetPreloginSessions)
					            {
						            mymutex.ReleaseMutex();
						            Thread.Sleep(50);
					            }
					            else
					            {
						            // The hashtable entry is removed and added again to store the
						            // incremented count.
						            winHostHash.Remove(plug_session_ue_host_ip_list[i]);
						            winHostHash.Add(plug_session_ue_host_ip_list[i], ++openHostSlot);
						            mymutex.ReleaseMutex();
						            waitForOpenSlot = false;
					            }
				            }
						  
							tn.Connect();
							this.Invoke((MethodInvoker)delegate		{
								textBox5.Paste("Connected..."+CRLF);} );

								status = plugin_telnet_ue(tn, i);
							// The slot is given back after login, or in the catch below.
							giveBackHostSlot(plug_session_ue_host_ip_list[i]);
						}
						catch
						{
								this.Invoke((MethodInvoker)delegate		{
									textBox5.Paste(CRLF+"EXCEPTION: Telnet Sync Error: get_plugin_UE_IP()");
								} );
							// The slot is returned only if it was claimed, which the cleared
							// waitForOpenSlot flag shows.
							if (!waitForOpenSlot) giveBackHostSlot(plug_session_ue_host_ip_list[i]);
							tn.Close();
							uepl_Ready=false;
                            this.Invoke((MethodInvoker)delegate		{textBox5.Paste(CRLF+"GET_PLUGIN_UE_IP THREAD EXIT ");} );
                            atten_script_ended = true;
							return;
						}
					}
					else
					{
						tn.Connect();
						this.Invoke((MethodInvoker)delegate		{
								textBox5.Paste("Connected..."+CRLF);
							} );

						status = plugin_telnet_ue(tn, i);
					}
					}
					catch
					{
						this.Invoke((MethodInvoker)delegate		{
						textBox5.Paste(CRLF+"NO UE IP FOUND");
						} );
						tn.Close();
						uepl_Ready=false;
                            this.Invoke((MethodInvoker)delegate		{textBox5.Paste(CRLF+"GET_PLUGIN_UE_IP THREAD EXIT ");} );
                            atten_script_ended = true;
							return;
					}

					// plugin_fetch_ue_ip closes the terminal on both outcomes. On success, the
					// address is copied to every session that shares the host.
					if (plugin_fetch_ue_ip(tn, i))
					{
						update_plugin_ip_list(plug_session_ue_host_ip_list[i], plug_session_ue_ip_list[i]);
					}
					else
					{
						uepl_Ready = false;
						this.Invoke((MethodInvoker)delegate		{textBox5.Paste(CRLF+"GET_PLUGIN_UE_IP THREAD EXIT ");} );
						return;
					}
				}
			}

			print_plugin_ip_list();

			// Readiness is reported only after every session has an address.
			uepl_Ready = true;

			this.Invoke((MethodInvoker)delegate		{textBox5.Paste(CRLF+"GET_PLUGIN_UE_IP THREAD EXIT ");} );



		}

		private bool plugin_telnet_ue(Terminal tn, int i)
		{
			// Sends the login name, waits for "Password:" in either case, sends the password, and
			// waits for the shell prompt. It returns true on every path that completes; exceptions
			// thrown during the exchange reach the caller's catch blocks.
			string shellprompt = ">";
			// Linux hosts end the login at "$", others at ">". The login wait uses this prompt,
			// and so does the fetch.
			if(plug_session_ue_host_type_list[i] == "Lin") shellprompt = "$";
			this.Invoke((MethodInvoker)delegate		{textBox5.Paste(CRLF+"TELNET sending UN");} );
			tn.VirtualScreen.CleanScreen();
			tn.SendResponse(plug_session_ue_host_login_list[i], true);
			tn.WaitForRegEx("[Pp]assword:");
			this.Invoke((MethodInvoker)delegate		{textBox5.Paste(CRLF+"TELNET sending PW");} );

					tn.SendResponse(plug_session_ue_host_passw_list[i], true);
					tn.WaitForString(shellprompt);
			this.Invoke((MethodInvoker)delegate		{textBox5.Paste(CRLF+"Login OK");} );
			tn.VirtualScreen.CleanScreen();
			return true;

		}

		private bool plugin_fetch_ue_ip(Terminal tn, int i)
		{

			// A bare carriage return is sent and the code waits for the prompt, so the shell is
			// idle. The screen is then cleaned so that the copied text holds only the address
			// query's output.
			string shellprompt = ">";
			if (plug_session_ue_host_type_list[i] == "Lin") shellprompt = "$";

			string output = null;
			tn.SendResponse ("\r",true);
			tn.WaitForString (shellprompt);

			this.Invoke((MethodInvoker)delegate		{textBox5.Paste(CRLF+"FETCH_UE_IP");} );

			tn.VirtualScreen.CleanScreen();
			// A Linux host is asked as fetch_lin_ue_ip asks it, a Windows host as fetch_win_ue_ip.
			tn.SendResponse (shellprompt == "$" ? "ifconfig | grep addr:" : "ipconfig | find \"Address\"",true);
			tn.WaitForString (shellprompt);

			output = tn.VirtualScreen.Hardcopy();
			// data_ue_endpoint_ip_regexp must capture the address in group 1, or on Linux match
			// only the address.
			Match myexp = Regex.Match(output, data_ue_endpoint_ip_regexp);
			if (myexp.Success)
			{
				plug_session_ue_ip_list[i] = shellprompt == "$" ? myexp.Value : myexp.Groups[1].Value;
				this.Invoke((MethodInvoker)delegate		{textBox5.Paste(CRLF+"UE_IP= "+ plug_session_ue_ip_list[i]);} );
				tn.Close();
				return true;
			}
			else
			{
				this.Invoke((MethodInvoker)delegate		
				{
					this.textBox5.Paste(CRLF+"!!! UE_IP ERROR !!!");
				} );
				tn.Close();
				return false;
			}
		}

        private void update_plugin_ip_list(string host_ip, string ue_ip)
        {
            // Copies the address to every session on the same host, so the loop in
            // get_plugin_UE_IP skips those sessions.
            for (int i = 0; i < plugSessionCounter; i++)
            {
                if (plug_session_ue_host_ip_list[i] == host_ip) plug_session_ue_ip_list[i] = ue_ip;
            }
        }

   }

}

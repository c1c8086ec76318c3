/*
 * Drives lab equipment over telnet from worker threads: it steps attenuator ports through a range
 * of levels, power-cycles UE machines through network power switches, and logs into the data host
 * to read the UE's IP address. The telnet work blocks the calling thread, and form updates go
 * through Invoke onto the UI thread. The loops share state with the rest of Form1 through fields
 * such as atten_script_ended, atten_sleep_sem, atten_string, ps_on, ue_Ready and uepl_Ready, which
 * they set or poll. The attenuator sweep hands each level off by setting atten_sleep_sem and then
 * waiting until the flag is cleared or the script is ended. UE_SET reads Host.config to build
 * h_uePsNode before it sends on or off commands to each power switch it found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;


namespace iRunner
{
    public partial class Form1 : Form

    {
        /// <summary>
        /// Writes one line starting with "PI" to textBox5 for each of the plugSessionCounter
        /// plug-in sessions, with a separate UI-thread Invoke for each line.
        /// </summary>
        private void print_plugin_ip_list(){
		for(int i=0;i<plugSessionCounter;i++){
			this.Invoke(new MethodInvoker(
				delegate() {
					textBox5.Paste(CRLF+"PI");
				}));
		}
	}


        /// <summary>
        /// Polls once a second until the first plugSessionCounter entries of
        /// plug_session_ue_ip_list are all non-empty, then sets uepl_Ready. With plug-in sessions
        /// off it sets uepl_Ready at once and returns.
        /// </summary>
        public void check_plugin_UE_IP(){
			if(!plug_session_on){
				uepl_Ready=true;
				return;
			}else
				uepl_Ready=false;
			// The poll count covers the UE off time plus its boot wait plus 10 spare seconds,
			// using integer division. For example, 5000 ms off and 60000 ms wait gives 5 + 60 + 10
			// = 75 polls, about 75 seconds.
			int myRebootWaitTimer=ueRebootOffTimer/1000+ueRebootWaitTimer/1000+10;
			for(int i=0;i<myRebootWaitTimer;i++){
				bool myCheck=true;
				// With plugSessionCounter at 0 this loop has nothing to check, so myCheck stays
				// true and the first pass succeeds.
				for(int j=0;j<plugSessionCounter;j++)
					if(plug_session_ue_ip_list[j]=="") myCheck=false;
            				if(myCheck){
                				uepl_Ready=true;
						break;
					}
				Thread.Sleep(1000);
			}
			// The list is printed after success and after a timeout alike. On a timeout uepl_Ready
			// stays false.
			print_plugin_ip_list();
				this.Invoke(new MethodInvoker(
				delegate() {
        				textBox5.Paste(CRLF + "CHECK_PLUGIN_UE_IP THREAD EXIT ");
				}));
            }



        /// <summary>
        /// Logs into thost on port 23 through the login: and password: prompts and waits for a
        /// "&gt;" prompt. It returns null if that prompt never arrives. If any step throws, the
        /// failure is printed and the Terminal is still returned instead of null. tdir is only
        /// printed.
        /// </summary>
        public Terminal uTelnet(string tdir,string thost, string tlogin, string tpassw)
        {
        	   string prompt=">";
				Terminal tn;
			// The password is masked as "****" in the log.
			t5Print(CRLF + "Telnet WS_PC:" + thost + ":" + tlogin + ":" + "****" + ":" + tdir);
			
            // The third argument is the timeout, as in telnetAFX, and here it is fixed at 30.
            tn = new Terminal(thost, 23, 30, 80, 40);
            try
            {
                tn.Connect();
                t5Print(CRLF + "Connected...");
                // WinHost HandShake

                tn.WaitForString("login:");
                t5Print(CRLF + tn.VirtualScreen.Hardcopy().TrimEnd());
                // The screen is cleared after the login banner is copied so that later hardcopies
                // hold only the new output.
                tn.VirtualScreen.CleanScreen();
                tn.SendResponse(tlogin, true);
                tn.WaitForString("password:");
                t5Print(CRLF + tn.VirtualScreen.Hardcopy().TrimEnd());
                tn.SendResponse(tpassw, true);
                // WaitForString returns null when the text does not appear, and the code here
                // treats that as a failed login.
                if ((tn.WaitForString(prompt)) == null)
                {
                    t5Print(CRLF + "TSHARK_PC TELNET LOGIN ERROR *******"); tn.Close(); return null;
                }
                t5Print(CRLF + tn.VirtualScreen.Hardcopy().TrimEnd());
                t5Print(CRLF + "HandShake Done");
                tn.VirtualScreen.CleanScreen();
            }
            catch
            {
                this.Invoke(new MethodInvoker(
                delegate() {
                    t5Print(CRLF + "TELNET TO TSHARK_PC FAILED !!!");
                }));
            }
		  return tn;
        }


        /// <summary>
        /// Runs one attenuator sweep: it connects to the device, parks unused ports if asked, sets
        /// the listed ports to the start level, then visits every level up to the stop level. At
        /// each level it waits for another party to clear atten_sleep_sem, and at the end it puts
        /// the ports back to the start level. ctrlThreadRunning and atten_script_ended mark the
        /// thread as running and finished.
        /// </summary>
        public void telnetAFX()
        {
            double att_stop;
            int portNO;
		double att_start;	
		double att_step;
		// These conversions throw on text that is not a number, and they run before
		// ctrlThreadRunning is set.
		att_start=Convert.ToDouble(afx_att_start);
		att_stop=Convert.ToDouble(afx_att_stop);
		att_step=Convert.ToDouble(afx_att_step);
		portNO=Convert.ToInt32(afx_att_telnet_port);
            ctrlThreadRunning = true;



            // Port names are upper-cased, split on commas and trimmed, and empty entries are
            // dropped. For example, " 1, 2,,3" becomes "1", "2" and "3".
            string[] atten_ports_arr = afx_att_ports_list.ToUpper().Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < atten_ports_arr.Length; i++)
            {
                atten_ports_arr[i] = atten_ports_arr[i].Trim();
            }




            this.Invoke(new MethodInvoker(
           delegate() {
               AFXTextBox.Paste("AFX_Host=" + afx_att_telnet_host + " Port=" + afx_att_telnet_port);
               AFXTextBox.Paste(" Atten: Start=" + afx_att_start + " Stop=" + afx_att_stop + " Step=" + afx_att_step + CRLF);
               AFXTextBox.Paste("Connect..." + CRLF);
           }));

            //******************************************************
            Terminal tn = null;

            try
            {
                tn = new Terminal(afx_att_telnet_host,portNO, int.Parse(afx_att_telnet_timeout), 80, 40);
                tn.Connect();
                this.Invoke(new MethodInvoker(
                    delegate()
                    {
                        AFXTextBox.Paste("Connected..." + CRLF);
                    }));
                // The device is poked with a blank line. Any "Connection failed" reply ends the
                // thread after both flags are reset and the connection is closed.
                tn.SendResponse(CRLF, true);
                if (tn.WaitForString("Connection failed") != null)
                {
                    this.Invoke(new MethodInvoker(
                    delegate() {
                        AFXTextBox.Paste(CRLF + "AFX TELNET LOGIN ERROR *******");
                        AFXTextBox.Paste(CRLF + "AFX THREAD EXIT");
                    }));

                    atten_script_ended = true;
                    ctrlThreadRunning = false;
                    tn.Close();
                    return;
                }
                this.Invoke(new MethodInvoker(
                    delegate()
                    {
                        AFXTextBox.Paste(CRLF + "HandShake Completed");
                    }));
                // The whole readAtten_afx call, including its telnet waits, runs on the UI thread
                // here.
                this.Invoke(new MethodInvoker(
                    delegate()
                    {
                        readAtten_afx(atten_ports_arr, tn);
                    }));
                tn.VirtualScreen.CleanScreen();
            }
            catch
            {
                this.Invoke(new MethodInvoker(
                    delegate()
                    {
                        AFXTextBox.Paste(CRLF + "AFX TELNET LOGIN ERROR *******");
                        AFXTextBox.Paste(CRLF + "AFX THREAD EXIT");
                    }));

                atten_script_ended = true;
                ctrlThreadRunning = false;
                // tn is still null if the Terminal constructor itself threw.
                if (tn != null) tn.Close();
                return;
            }
            // A blank line, a short pause and a cleared screen drop leftover output before the
            // port queries start.
            tn.SendResponse(CRLF, true);
            Thread.Sleep(100);
            tn.VirtualScreen.CleanScreen();


            


            int num_ports;

            // Parks every port from 1 to afx_att_num_ports that is not in the list. For example,
            // with 4 ports and the list "1,3", ports 2 and 4 are parked. If the port count does
            // not parse, -1 is used and no port is parked. Ports are matched by exact text, so
            // "01" does not match port 1.
            if (afx_att_close_unused == "yes")
            {
                if (!int.TryParse(afx_att_num_ports, out num_ports)) num_ports = -1;
                for (int l = 1; l <= num_ports; l++)
                {
                    string ll = l.ToString();
                    bool used = false;
                    for (int m = 0; m < atten_ports_arr.Length; m++)
                        if (atten_ports_arr[m].Trim() == ll) used = true;

                    // Unused ports are parked at afx_att_max only when that value parses as a UInt16
                    // below 1000.
                    if (!used&&UInt16.TryParse(afx_att_max, out UInt16 max)&&max<1000)
                    {
                        setAttenInit_afx(l, afx_att_max, tn);
                        // Each parking command is followed by a 50 ms pause.
                        Thread.Sleep(50);
                    }
                }
            }

			// readAttenf_afx has the same body as readAtten_afx. Here it reports the levels after
			// any parking.
			readAttenf_afx(atten_ports_arr,tn);
            
            // Set attenuators to starting values
            setAtten_afx(atten_ports_arr, att_start, tn);
            // Reads the levels back so the log shows the start setting the device reports.
            readAtten_afx(atten_ports_arr, tn);


            // Wait for iperf to start
            this.Invoke(new MethodInvoker(
                    delegate() 
                    {
                        AFXTextBox.Paste(CRLF + "Wait for IPERF");
                    }));



            // Direction comes from comparing start and stop, and att_step is always used as a
            // magnitude. Start 0, stop 10, step 2 visits 0, 2, 4, 6, 8, 10. Start 30, stop 20,
            // step 5 visits 30, 25, 20. Each step is rounded, so 0.1 steps reach a stop of 0.3.
            if (att_stop >= att_start)  // increment in steps until stop
            {
                for (double x = att_start; x <= att_stop && !atten_script_ended; x = Math.Round(x + att_step, 10))
                {
                    String myatten = x.ToString();
                    // progressCalc receives truncated integers. Start 0.5, stop 3.5 and level 1.5
                    // are passed as 0, 3 and 1.
                    this.Invoke((MethodInvoker)delegate { progressCalc((int)att_start, (int)att_stop, (int)x); });
                    this.Invoke(new MethodInvoker(
                        delegate()
                        {
                            AFXTextBox.Paste(CRLF + "Attenuation Changed To: " + myatten);
                        }));
 
                    setAtten_afx(atten_ports_arr, x, tn);
                    readAtten_afx(atten_ports_arr, tn);

                    // pauseBox is polled once a second from this worker thread. While it is
                    // checked, the level stays set and the handoff below waits.
                    while (pauseBox.Checked) { Thread.Sleep(1000); } //Check to continue or pause
                    this.Invoke(new MethodInvoker(
                        delegate()
                        {
                            AFXTextBox.Paste(CRLF + "AFX Attenuator Ready");
                        }));
                    // atten_string is written before atten_sleep_sem is raised, so whoever clears
                    // the flag sees the current level. With att_step 0, x never changes, and the
                    // same level repeats until atten_script_ended is set.
                    atten_string = myatten;
                    atten_sleep_sem = true;
                    // The worker blocks here, checking once a second, until the flag is cleared or
                    // the script is ended. Ending the script also stops the for loop at its next
                    // check.
                    while (atten_sleep_sem && !atten_script_ended) { Thread.Sleep(1000); }
                }
            }
            else
            {
                // This mirrors the ascending loop, counting down while x is still at or above
                // att_stop.
                for (double x = att_start; x >= att_stop && !atten_script_ended; x = Math.Round(x - att_step, 10))
                {
                    String myatten = x.ToString();
                    this.Invoke((MethodInvoker)delegate { progressCalc((int)att_start, (int)att_stop, (int)x); });
                    this.Invoke(new MethodInvoker(
                        delegate()
                        {
                            AFXTextBox.Paste(CRLF + "Attenuation Changed To: " + myatten);
                        }));
                    setAtten_afx(atten_ports_arr, x, tn);
                    readAtten_afx(atten_ports_arr, tn);
                    while (pauseBox.Checked) { Thread.Sleep(1000); } //Check to continue or pause
                    this.Invoke(new MethodInvoker(
                        delegate()
                        {
                            AFXTextBox.Paste(CRLF + "AFX Attenuator Ready");
                        }));
                    // Same handoff as in the ascending loop: the level is published first, then
                    // the flag is raised.
                    atten_string = myatten;
                    atten_sleep_sem = true;
                    while (atten_sleep_sem && !atten_script_ended) { Thread.Sleep(1000); }
                }
            }


            // Put attenuators back to start value
            setAtten_afx(atten_ports_arr, att_start, tn);
            readAtten_afx(atten_ports_arr, tn);

            // The connection closes only after the ports have been restored and read back.
            tn.Close();

            this.Invoke(new MethodInvoker(
                delegate()
                {
                    AFXTextBox.Paste(CRLF + "DONE. SCRIPT STOPPED\r\nAFX Attenuator THREAD EXIT" + CRLF);
                }));
            // Both flags are cleared last so that code polling them sees the thread as finished.
            atten_script_ended = true;
            ctrlThreadRunning = false;
        }

        /// <summary>
        /// Sends "attn &lt;port&gt; &lt;value&gt;" with the value text passed unchanged. For
        /// example, port 2 and "95" give "attn 2 95". No reply is awaited.
        /// </summary>
        public void setAttenInit_afx(int attNum, string attValue,Terminal tn)
        {
            tn.SendResponse("attn " + Convert.ToString(attNum) + " " + attValue, true);

            this.Invoke(new MethodInvoker(
                delegate()
                {
                }));
        }
	
	 /// <summary>
	 /// For each port it sends "attn? &lt;port&gt;" and waits until a digit appears on the screen.
	 /// It then pastes the screen, squeezed by formatOut_afx, and clears the screen before the next
	 /// port.
	 /// </summary>
	 public void readAttenf_afx(string[] atten_ports_arr, Terminal tn)
        {
            string reg = @"\d";

            for (int i = 0; i < atten_ports_arr.Length; i++)
            {
                tn.SendResponse("attn? " + atten_ports_arr[i], true);
                tn.WaitForRegEx(reg);
                this.Invoke(new MethodInvoker(
                     delegate()
                     {
                         // Invoke is synchronous, so the hardcopy is taken before the CleanScreen
                         // that follows.
                         AFXTextBox.Paste(formatOut_afx(tn.VirtualScreen.Hardcopy()) + " ");
                     }));
                tn.VirtualScreen.CleanScreen();
            }
        }
	
	
	
	
	
	   /// <summary>
	   /// Queries each listed port in turn with "attn? &lt;port&gt;", waiting for a digit on the
	   /// screen. It appends the squeezed reply to AFXTextBox and clears the screen between ports.
	   /// </summary>
	   public void readAtten_afx(string[] atten_ports_arr, Terminal tn)
        {
            string reg = @"\d";

            for (int i = 0; i < atten_ports_arr.Length; i++)
            {
                tn.SendResponse("attn? " + atten_ports_arr[i], true);
                tn.WaitForRegEx(reg);
                this.Invoke(new MethodInvoker(
                     delegate()
                     {
                         AFXTextBox.Paste(formatOut_afx(tn.VirtualScreen.Hardcopy()) + " ");
                     }));
                tn.VirtualScreen.CleanScreen();
            }
        }

        /// <summary>
        /// Sends one "attn &lt;port&gt; &lt;level&gt;" per listed port without waiting for replies.
        /// double.ToString follows the current culture, so 12.5 may go out as "12.5" or "12,5".
        /// </summary>
        public void setAtten_afx(string[] atten_ports_arr, double att_set, Terminal tn)
        {
            
            for (int i = 0; i < atten_ports_arr.Length; i++)
            {
                tn.SendResponse("attn " + atten_ports_arr[i]+ " "+att_set.ToString(), true);
            }
        }


       /// <summary>
       /// Removes all spaces, tabs, CR, LF and '#', then any "error" or "Error". For example, "#
       /// attn? 1\r\n 30.5\r\n#" becomes "attn?130.5". "ERROR" in capitals is kept.
       /// </summary>
       public string formatOut_afx(string f)
        {
            f = Regex.Replace(f, "[ \n\r\t#]+", "");
            f = Regex.Replace(f, "[Ee]rror", "");
            return f;
        }



        /// <summary>
        /// Power-cycles the UE through its switches. The first UE_SET switches them off and waits
        /// ueRebootOffTimer, then the second switches them on and waits ueRebootWaitTimer. Each
        /// wait happens only if that UE_SET reported at least one switch node.
        /// </summary>
        private void reboot_UE(){
			 
			if(psPresentInIprConfig){
           		this.Invoke(new MethodInvoker(
                delegate()
                {
                    textBox5.Paste("POWER CYCLE UE" + CRLF);
                    textBox5.Update();
                }));
            	   // Forcing ps_on to true makes the first UE_SET send "/off" and the second send
            	   // "/on", whatever state came before.
            	   ps_on=true;
            		if(UE_SET())	
            		{
            			  this.Invoke(new MethodInvoker(
                         delegate() {
                         textBox5.Paste("UE OFF, WAIT..."+(ueRebootOffTimer/1000).ToString()+"s"+CRLF);
                         textBox5.Update();
                         }));
                         Thread.Sleep(ueRebootOffTimer);
     				}
     			if(UE_SET())	
     				{
     					   this.Invoke(new MethodInvoker(
                         delegate() {
                         textBox5.Paste("UE ON, WAIT..."+(ueRebootWaitTimer/1000).ToString()+"s"+CRLF);
                         textBox5.Update();
                         }));
                		Thread.Sleep(ueRebootWaitTimer);
               	}
		  	}
		  	else{
		  		   this.Invoke(new MethodInvoker(
                delegate()
                {
                    textBox5.Paste("POWER SWITCH DISABLED, UE REBOOT DISABLED" + CRLF);
                    textBox5.Update();
                }));
               	// With no power switch configured, only a one-second pause stands in for the
               	// reboot.
               	Thread.Sleep(1000);
		  	}
	 }


        /// <summary>
        /// Builds h_uePsNode, one entry per power switch that serves a UE in ueHash. It then flips
        /// ps_on and sends the matching "/off" or "/on" to every entry. It returns true when at
        /// least one entry was sent a command, even if that switch could not be reached, since
        /// sendComToPS catches its own errors.
        /// </summary>
        public bool UE_SET()
        {
            Match m;
            bool pass=false;
            

            // psThreadRunning is recreated with one cleared slot per ueHash entry.
            psThreadRunning = new bool[ueHash.Count];
            for (int i = 0; i < ueHash.Count; i++) psThreadRunning[i] = false;

            this.Invoke(new MethodInvoker(
                delegate()
                {
                    textBox5.Paste("UE PRESET START" + CRLF);
                    textBox5.Update();
                }));
            // Make UE List

            Stack NodeStack = new Stack();
            // Counts the distinct leading fields of the ueHash values. Because the first \S+ is
            // greedy, the leading field is the text before the last comma. For example, "pc1,ue A"
            // and "pc1,ue B" give the single entry "pc1", and that count sizes h_uePsNode.
            foreach (object key in ueHash.Keys)
            {
                string myValue;
                myValue = (string)ueHash[key];
                m = Regex.Match(myValue, @"(\S+),(.+)$");
                if (m.Success)
                    if (!NodeStack.Contains(m.Groups[1].Value))
                        NodeStack.Push(m.Groups[1].Value);

            }
            h_uePsNode = new Hashtable[NodeStack.Count];

            // Create Host UE-PS Table
            string text;
            // Host.config is opened relative to the working directory and scanned a second time
            // for each matching ue_pc_node line. In a ue_pc_node line, field 2 must be a ueHash
            // key, field 8 names the switch and field 9 is the outlet. A ps_node line gives the
            // name, IP, login and password.
            StreamReader file1 = new StreamReader("Host.config");
            while ((text = file1.ReadLine()) != null)
            {
                m = Regex.Match(text, @"ue_pc_node=(\S+),(\S+),(\S+),(\S+),(\S+),(\S+),(\S+),(\S+),(\S+)");
                if (m.Success)
                    if (ueHash.ContainsKey(m.Groups[2].Value))	//ue node present in iRun Start Screen
                    {
                        StreamReader file2 = new StreamReader("Host.config");
                        string text2;
                        while ((text2 = file2.ReadLine()) != null)
                        {
                            Match m1 = Regex.Match(text2, @"ps_node=(\S+),(\S+),(\S+),(\S+)");
                            if (m1.Success)
                                if (m.Groups[8].Value == m1.Groups[1].Value)
                                {
                                    // Slots fill front to back. A switch already present gets the
                                    // outlet appended after a space, so "3" then "5" give "3 5"
                                    // and one command covers both outlets. A switch that finds no
                                    // free slot and no match is not added.
                                    for (int i = 0; i < h_uePsNode.Length; i++)
                                    {
                                        if (h_uePsNode[i] == null)
                                        {
                                            h_uePsNode[i] = new Hashtable();
                                            h_uePsNode[i].Add("Name:", m1.Groups[1].Value);
                                            h_uePsNode[i].Add("IP:", m1.Groups[2].Value);
                                            h_uePsNode[i].Add("Login:", m1.Groups[3].Value);
                                            h_uePsNode[i].Add("Passw:", m1.Groups[4].Value);
                                            h_uePsNode[i].Add("Switch:", m.Groups[9].Value);
                                            break;
                                        }
                                        else
                                            if ((string)h_uePsNode[i]["Name:"] == m1.Groups[1].Value)
                                            {
                                                h_uePsNode[i]["Switch:"] += " " + m.Groups[9].Value;
                                                break;
                                            }
                                    }
                                }
                        }
                        file2.Close();
                    }
            }
            file1.Close();

            if (ps_on)
            {
                ps_on = false;
                // The loop stops at the first null slot. Since slots fill in order, nulls only
                // trail the filled ones.
                foreach (Hashtable uePsNode in h_uePsNode) { if (uePsNode != null) { sendComToPS(uePsNode, "/off "); pass=true; } else { break; } }
            }
            else
            {

                ps_on = true;
                foreach (Hashtable uePsNode in h_uePsNode) { if (uePsNode != null) { sendComToPS(uePsNode, "/on "); pass=true; } else { break; } }
            }

            this.Invoke(new MethodInvoker(
                delegate()
                {
                    textBox5.Paste("UE PRESET DONE" + CRLF);
                    // button2 comes back only when no attenuator script is running.
                    if (atten_script_ended) button2.Enabled = true;
                    textBox5.Update();
                }));
        return pass;
        }


        /// <summary>
        /// Flips every switch in h_psNode, sending "/off" when ps_on was true and "/on" otherwise.
        /// It relabels button2 to the state just entered. The button stays disabled during the work
        /// and is re-enabled only if atten_script_ended is set.
        /// </summary>
        public void PS_SET()
        {

            this.Invoke(new MethodInvoker(
                delegate()
                {
			    	 button2.Enabled=false;
                    textBox5.Clear();
                    textBox5.Paste("PS SET START" + CRLF);
                    textBox5.Update();
                }));

            if (ps_on)
            {
                this.Invoke(new MethodInvoker(
                 delegate() {
                 button2.Text = "PS_OFF";
                 }));
                    ps_on = false;
                foreach (Hashtable psNode in h_psNode) { if (psNode != null) sendComToPS(psNode, "/off "); else { break; } }
            }
            else
            {
                this.Invoke(new MethodInvoker(
                    delegate() {
                     button2.Text = "PS_ON";
                    }));
                ps_on = true;
                foreach (Hashtable psNode in h_psNode) { if (psNode != null) sendComToPS(psNode, "/on "); else { break; } }

            }

            this.Invoke(new MethodInvoker(
                delegate()
                {
                    textBox5.Paste("PS SET DONE" + CRLF);
                    if (atten_script_ended) button2.Enabled = true;
                    textBox5.Update();
                }));
        }



        /// <summary>
        /// Logs into the switch at myHash["IP:"] and sends the command followed by the outlet list,
        /// for example "/off 3 5". It answers the Y/N prompt with "Y", waits for the "NPS&gt;"
        /// prompt again, then pauses one second. Any exception closes the connection and shows a
        /// message box naming the switch.
        /// </summary>
        public void sendComToPS(Hashtable myHash, string setCom)
        {
            
		  Terminal tn2 = null;
            try
            {
                tn2 = new Terminal((string)myHash["IP:"], 23, 10, 80, 40);
                // A false return from Connect is reported as text and does not throw.
                if (tn2.Connect())
                {
                    tn2.WaitForString("login");
                    tn2.SendResponse((string)myHash["Login:"], true);
                    tn2.WaitForString("password");
                    tn2.SendResponse((string)myHash["Passw:"], true);
                    tn2.WaitForRegEx("NPS>");
                    tn2.SendResponse(setCom + myHash["Switch:"], true);

                    this.Invoke(new MethodInvoker(
                    delegate()
                    {
                        textBox5.Paste(" Port =" + myHash["Switch:"] + " ");
                    }));

                    tn2.WaitForRegEx("Y/N");
                    tn2.VirtualScreen.CleanScreen();

                    this.Invoke(new MethodInvoker(
                    delegate()
                    {
                        textBox5.Paste("*Accept");
                    }));

                    tn2.SendResponse("Y", true);
                    tn2.WaitForRegEx("NPS>");
                    tn2.VirtualScreen.CleanScreen();
                    if (tn2.IsOpenConnection()) tn2.Close();
                    Thread.Sleep(1000);
                }
                else
                {
                    this.Invoke(new MethodInvoker(
                    delegate() {
                       textBox5.Paste("no connect to host");
                    }));
                }

            }
            catch
            {
                if (tn2 != null) tn2.Close();
                MessageBox.Show(myHash["Name:"] + ">PS LOGIN FAILS");
            }
        }


        /// <summary>
        /// Logs into the data host for the current direction (the server for "dl", otherwise the
        /// client) and reads the UE IP into data_ue_endpoint_ip. Windows hosts use "&gt;" and a
        /// screen of 20 rows, Linux hosts "$" and 40.
        /// </summary>
        public void get_UE_IP()
        {
            int screenHeight = 20;
            ue_Ready = false;
		string prompt;
            string timeout;
            string host_type;	
            string host;
            if (data_direction == "dl"){host = data_server_host; timeout=term_server_timeout;host_type=data_server_host_type;}
	else{ host = data_client_host; timeout=term_client_timeout;host_type=data_client_host_type;}
            
            // Any host type other than "Win" gets the "$" prompt and 40 rows, but only "Lin" is
            // handled after login.
            if (host_type == "Win") { prompt = ">"; screenHeight = 20; } else { prompt = "$"; screenHeight = 40; }

            this.Invoke(new MethodInvoker(
                delegate()
                {
                }));
            // int.Parse throws here on a timeout that is not a number.
            Terminal tn = new Terminal(host, 23, int.Parse(timeout), 80, screenHeight);
            bool ue_pass=false;

            if (host_type == "Win")
		  {
                   // winHostHash counts the logins in progress per Windows host. This loop retries
                   // every 50 ms while the count exceeds maxTelnetPreloginSessions, then takes a
                   // slot under mymutex. Because the test is ">", a maximum of 2 still admits
                   // counts 0, 1 and 2, so three logins can run at once.
                   bool busy=true;
		  	   try
                   {
				int sess_curr;
					while(busy){
						mymutex.WaitOne();
						sess_curr=(int)winHostHash[host];
						if(sess_curr>maxTelnetPreloginSessions){
							mymutex.ReleaseMutex();
							Thread.Sleep(50);
						}else{
							winHostHash.Remove(host);
							winHostHash.Add(host,++sess_curr);
							mymutex.ReleaseMutex();
							busy=false;
						}
					}	

                	       tn.Connect();
                           this.Invoke(new MethodInvoker(
                           delegate()
                           {
                                textBox5.Paste("Connected..." + CRLF);
                           }));

		  	   		ue_pass=telnet_ue(tn,prompt);
					// The slot is given back right after the login attempt, before the IP is
					// fetched, so the limit covers only the login phase.
					giveBackHostSlot(host);
		  	   }
		  	   catch(Exception e)
                   {
                       this.Invoke(new MethodInvoker(
                       delegate ()
	        	  	  {
		 				  MessageBox.Show(e.Message);	
                            textBox5.Paste(ResourcesFile1.CRLF + "NO CONNECTION TO " + host + " UE_IP NOT FOUND");
                            	 
                   	   }));
                       // A slot taken above is given back, as after a login.
                       if(!busy) giveBackHostSlot(host);
                       tn.Close();
                       // A failed connection also ends any attenuator sweep by setting
                       // atten_script_ended.
                       atten_script_ended = true;
                       return;
                   }   
		  }else{
                       // Linux hosts take no slot and have no catch here, so a connection
                       // exception leaves this method.
                       tn.Connect();
                   	   this.Invoke(new MethodInvoker(
                       delegate()
                       {
                            textBox5.Paste("Connected..." + CRLF);
                       }));
                       ue_pass=telnet_ue(tn,prompt);
		  }
		  
        	  if(ue_pass)
        	  {
        	  	switch(host_type)
        	  	{
        	  		case "Win":
        	  			// Both fetch methods close tn themselves, whether they succeed or fail.
        	  			if(fetch_win_ue_ip(tn))
					ue_Ready=true;
        	  			else
					ue_Ready=false;
        	  			break;
        	  		case "Lin":
        	  			if(!fetch_lin_ue_ip(tn))
        	  				ue_Ready=false;
					else
					 ue_Ready=true;
        	  			break;
        	  		default:
        	  			// A host type that is neither "Win" nor "Lin" is logged in but never
        	  			// queried.
        	  			tn.Close();
        	  			ue_Ready=false;
        	  			break;
        	  	
        	  	}
        	  	
        	  }else{ tn.Close(); ue_Ready=false; }

             // With plug-in sessions active, a new IP that was found is recorded against the host
             // and the list is reprinted.
             if(plug_session_on&&plugSessionCounter>0)
             {
			   if(ue_Ready) update_plugin_ip_list(host,data_ue_endpoint_ip);
			   print_plugin_ip_list();
             }

                this.Invoke(new MethodInvoker(
                delegate()
                {
                    textBox5.Paste(CRLF + "GET_UE_IP THREAD EXIT ");
                }));
        }

        /// <summary>
        /// Gives back a login slot that a Windows host's count in winHostHash holds, under
        /// mymutex. The count is never taken below 0.
        /// </summary>
        public static void giveBackHostSlot(string host)
        {
            mymutex.WaitOne();
            int sessions = (int)winHostHash[host];
            if (sessions > 0)
            {
                winHostHash.Remove(host);
                winHostHash.Add(host, sessions - 1);
            }
            mymutex.ReleaseMutex();
        }

        //*****************************************************************************

        private bool telnet_ue(Terminal tn,string prompt)
        {
		  string UE_name,UE_passw;
        // Credentials follow data_direction the same way get_UE_IP picks the host.
        if (data_direction == "dl")
        { UE_name = data_server_host_login; UE_passw = data_server_host_password; }
	else
	{ UE_name = data_client_host_login; UE_passw = data_client_host_password; }


        try
        {
            tn.WaitForString("login:");
            this.Invoke(new MethodInvoker(
	   	       delegate()
                  {
                       textBox5.Paste(CRLF + tn.VirtualScreen.Hardcopy());
	   	       }));	
            tn.VirtualScreen.CleanScreen();
            
		  tn.SendResponse(UE_name,true);
	   // The pattern accepts both "Password:" and "password:".
	   tn.WaitForRegEx("[Pp]assword:");
	   this.Invoke(new MethodInvoker(
	   	      delegate()
               {
                 textBox5.Paste(CRLF + tn.VirtualScreen.Hardcopy());
               }));	
	   tn.SendResponse(UE_passw,true);

            // A null return means the shell prompt never arrived, and the caller closes tn.
            if ((tn.WaitForString(prompt)) == null)
            {
                this.Invoke(new MethodInvoker(
                    delegate()
                    {
                        textBox5.Paste(CRLF + "UE_PC TELNET LOGIN ERROR *******");
                    }));

                return false;
            }
            this.Invoke(new MethodInvoker(
                    delegate()
                    {
                        textBox5.Paste(CRLF + tn.VirtualScreen.Hardcopy());
                    }));


            tn.VirtualScreen.CleanScreen();
		  // timeoutReceive is lowered to 4 only after a good login, and it stays at 4 for the
		  // commands the fetch methods send next.
		  tn.timeoutReceive=4;
        }
        catch (Exception e)
        {
                    // Any exception during login is printed and reported as false, and tn is left
                    // for the caller to close.
                    this.Invoke(new MethodInvoker(
                    delegate()
                    {
                        textBox5.Paste(CRLF + e.Message);
                    }));
                    return false;
        }
        return true;
        }





	/// <summary>
	/// Runs ipconfig filtered to address lines and matches data_ue_endpoint_ip_regexp against the
	/// screen. Group 1 of the match becomes data_ue_endpoint_ip. tn is closed on both outcomes.
	/// </summary>
	private bool fetch_win_ue_ip(Terminal tn)
        {
		  string prompt=">";
		  tn.SendResponse("\r",true);
           tn.WaitForString(prompt); 
		  this.Invoke(new MethodInvoker(
		          delegate()
		          {
		          textBox5.Paste(CRLF+"FETCH_WIN_UE_IP");
		          }));
                 
            
            // Clearing here keeps the earlier prompt output out of the block that is searched.
            tn.VirtualScreen.CleanScreen();
		  tn.SendResponse("ipconfig | find \"Address\"",true);
		  tn.WaitForString(prompt);
		  string fetchBlock=tn.VirtualScreen.Hardcopy();
		  Match m=Regex.Match(fetchBlock,data_ue_endpoint_ip_regexp);
	        if(m.Success)
	        {
				 data_ue_endpoint_ip = m.Groups[1].Value;
				 
			     this.Invoke(new MethodInvoker(
		          delegate()
		          {
					  if(data_direction=="dl")
					      textBox5.Paste(CRLF+"Host:"+data_server_host+" ,UE_IP:"+ data_ue_endpoint_ip);
					  else
						  textBox5.Paste(CRLF+"Host:"+data_client_host+" ,UE_IP:"+ data_ue_endpoint_ip);
		          
					  textBox5.Paste("\r\nDisconnect");
		          }));
		  		 
                
                
                if (tn != null)  tn.Close();
                return true;
            
		  	}else{
                	this.Invoke(new MethodInvoker(
                 	delegate()
                	 {
                  	  textBox5.Paste(CRLF+"MASTER-UE NOT CONNECTED TO EPC !");
				  	  textBox5.Paste(CRLF + "Disconnect");
                 	 }));
           
                 if (tn != null) tn.Close();
                	return false;
            }
	  }
	
	/// <summary>
	/// Runs ifconfig filtered to "addr:" lines and waits for data_ue_endpoint_ip_regexp. The text
	/// WaitForRegEx returns is stored as the IP unchanged, whereas the Windows path takes group 1.
	/// tn is closed on both outcomes.
	/// </summary>
	private bool fetch_lin_ue_ip(Terminal tn)
        {
		  string prompt="$";
		  tn.SendResponse("\r",true);
           tn.WaitForString(prompt); 
		  this.Invoke(new MethodInvoker(
		          delegate()
		          {
		          textBox5.Paste(CRLF+"FETCH_LIN_UE_IP");
		          }));
                 
            
            tn.VirtualScreen.CleanScreen();
		  tn.SendResponse("ifconfig | grep addr:",true);
		  string fetchBlock=tn.WaitForRegEx(data_ue_endpoint_ip_regexp);
		  // A null result is treated as no address found, so the UE is reported as not connected.
		  if(fetchBlock!=null)
	        {
				 data_ue_endpoint_ip = fetchBlock;
			     this.Invoke(new MethodInvoker(
		          delegate()
		          {
					  if(data_direction=="dl")
					      textBox5.Paste(CRLF+"Host:"+data_server_host+" ,UE_IP:"+ data_ue_endpoint_ip);
					  else
						  textBox5.Paste(CRLF+"Host:"+data_client_host+" ,UE_IP:"+ data_ue_endpoint_ip);

					   textBox5.Paste(CRLF+"Disconnect");
		          }));
		  		 
                
                
                if (tn != null)  tn.Close();
                return true;
            
		  	}else{
                	this.Invoke(new MethodInvoker(
                 	delegate()
                	 {
                  	  textBox5.Paste(CRLF+"MASTER-UE NOT CONNECTED TO EPC !");
				  	  textBox5.Paste(CRLF + "Disconnect");
                 	 }));
           
                 if (tn != null) tn.Close();
                	return false;
            }
	  }

	  
    }
}

/*
 * Runs a network settings screen hosted in an OCBrowser page. It shows the address values held by
 * NetworkSetting for one port, or for two on ATOM platforms, along with the shared-folder login
 * and the remote identity fields from MMIConfig. Values flow from NetworkSetting and MMIConfig
 * into the page when the screen is shown. As the operator edits fields, the values are captured
 * into per-port string arrays, and they are written back when the OK action runs. EditField is set
 * by the focus and edit-request events and tells the editor-close handler which field changed,
 * while EnableIPAddressSet keeps each port's address fields enabled and filled according to that
 * port's DHCP flag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
	public class Scr_NetSet : ScreenBase
	{
		/// <summary>
		/// Source of the per-port address and DHCP values read on show, and the target NetworkSetOK
		/// writes them back into.
		/// </summary>
		private NetworkSetting m_NetValue = new NetworkSetting();
		/// <summary>
		/// Each of these arrays is indexed by port, 0 for the first and 1 for the second; they hold
		/// what the page currently shows and are what NetworkSetOK saves.
		/// </summary>
		private string[] IsEnableDHCP = new string[2];
		private string[] IPAddress = new string[2];
		private string[] SubnetMask = new string[2];
		private string[] DefGateway = new string[2];
		private string[] PriDNS = new string[2];
		private string[] PriWINS = new string[2];
        private string CncMachineID = "";
        private string CncLocation  = "";
        private string CncRemoteUrl = "";		
		/// <summary>
		/// Returned by FormatIPString for any malformed address and treated by
		/// CheckAndFormatIPString as a format error; DisplayIPString shows it as a blank.
		/// </summary>
		const string defIPString = "0.0.0.0";
		OCBrowser OCB_NetSet;
		/// <summary>
		/// Name of the last focused or edit-requested page component; OCB_NetSet_OnEditorClose uses
		/// it to route the edited value.
		/// </summary>
		string EditField = "";
		/// <summary>
		/// Number of ports NetworkSetOK processes; the constructor raises it to 2 on ATOM
		/// platforms.
		/// </summary>
		int m_PortCount = 1;


		public override void SetChildFocus()
		{
			OCB_NetSet.Focus();
		}

		public void SiblingPanelLearning(Panel LearnPanel)
		{
			this.Location = LearnPanel.Location;
			this.Size     = LearnPanel.Size;
		}

		public void ParentPanelLearning(Panel LearnPanel)
		{
			this.Location = Tools.ReLayout.Point(0, 0);
			this.Size     = LearnPanel.Size;
		}

		public override void ScreenKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{

		}

		/// <summary>
		/// Sets size and name, picks the port count, points WNet at the remote folder from
		/// m_NetValue, then registers the action handlers before PreLoad runs.
		/// </summary>
		public Scr_NetSet()
		{
			CreateScreen();

			if (Platform.isATOM) m_PortCount = 2;
			WNet.RemoteFolder = m_NetValue.RemoteName;

			InitFenuActionDic();
            PreLoad();
		}

		/// <summary>
		/// Loads the page variant for the platform; ATOM uses NetworkSet_1st, a page name
		/// EnableIPAddressSet maps to port 0. The forced resize then fits the browser to the client
		/// area.
		/// </summary>
		public override void On_Load(object sender, EventArgs e)
		{
			if(Platform.isATOM)
			{
				OCB_NetSet.LoadPage(Paths.Res.RePath("\\Common\\AppData\\NetworkSet_1st.xml"), true);
			}
			else
			{
				OCB_NetSet.LoadPage(Paths.Res.RePath("\\Common\\AppData\\NetworkSet.xml"), true);
			}

			this.OnResize(e);
		}

		/// <summary>
		/// Reloads all values from configuration on every show, so edits held in the fields but not
		/// confirmed with OK are replaced.
		/// </summary>
		public override void On_Show(object sender, ActionEventArgs e)
		{
			LoadNetworkInfo();
			OCB_NetSet.RefreshEnabled = true;
			OCB_NetSet.Focus();
			PutMainTitle(Calleno.OpenCNC.ResMap.Lookup("Fenu::Parameter::NetworkSet"));
		}

		/// <summary>
		/// Reads the remote identity and share login first and shows the current status code. It
		/// then copies slot 0 of both ports' addresses into the arrays and applies port 0's DHCP
		/// flag to its fields. Port 1's fields are filled later, when its page loads.
		/// </summary>
		public void LoadNetworkInfo()
		{
            CncMachineID = MMIConfig.ConfigInfo.MachineID;
            CncLocation  = MMIConfig.ConfigInfo.Location;
            CncRemoteUrl = MMIConfig.ConfigInfo.RemoteUrl;

            ReadRemoteDataFromMMIConfig();

			// Sets a status caption before reconnecting, so one is visible even if the steps below
			// throw.
			OCB_NetSet.ComponentProperty["Lab_NetStatusValue.Caption"] = 
				"Code：" + WNet.StatusCode.ToString();
			try
			{
				IsEnableDHCP[0] = m_NetValue.EnableDHCP1.ToString();
				IsEnableDHCP[1] = m_NetValue.EnableDHCP2.ToString();
				IPAddress[0] = m_NetValue.IPAddress1[0];
				SubnetMask[0] = m_NetValue.SubnetMask1[0];
				DefGateway[0] = m_NetValue.DefaultGateway1[0];
				PriDNS[0] = m_NetValue.DNS1[0];
				PriWINS[0] = m_NetValue.WINS1[0];
				IPAddress[1] = m_NetValue.IPAddress2[0];
				SubnetMask[1] = m_NetValue.SubnetMask2[0];
				DefGateway[1] = m_NetValue.DefaultGateway2[0];
				PriDNS[1] = m_NetValue.DNS2[0];
				PriWINS[1] = m_NetValue.WINS2[0];
				OCB_NetSet.ComponentProperty["Inp_IsEnableDHCP.Value"] = 
					m_NetValue.EnableDHCP1.ToString();
				// "0" means static addressing, so the fields are enabled and show stored values;
				// any other value shows the DHCP-obtained values read-only.
				if (IsEnableDHCP[0] == "0")
				{
					EnableIPAddressSet(true);
				}
				else
				{
					EnableIPAddressSet(false);
				}
				OCB_NetSet.ComponentProperty["Lab_SharedFolderPath.Caption"] = Tools.CE.FTP.DefaultPath;
				// Reconnects to the shared folder, then replaces the caption with the new code and
				// its interpretation.
				WNet.ConnectToNetDir();
				string tempString = "Code：" + WNet.StatusCode.ToString() + " " 
					+ WNet.Interpretation(WNet.StatusCode);
				OCB_NetSet.ComponentProperty["Lab_NetStatusValue.Caption"] = tempString;
			}
			catch(Exception NetSetError)
			{
				ShowMessageBox.Show(NetSetError.Message , "Network Setting");
				OCB_NetSet.Focus();
			}
		}

		public override void On_Hide(object sender, ActionEventArgs e)
		{
			// Stops browser refresh while hidden; On_Show turns it back on.
			OCB_NetSet.RefreshEnabled = false;
		}

		private void InitFenuActionDic()
		{
			// ExitNetworkSet shares the cancel handler, so leaving that way saves nothing.
			AddAction("DoNetworkSet",
				new DoActionHandler(DoNetworkSet));
			AddAction("DoNetInputOk",
				new DoActionHandler(DoNetInputOk));
			AddAction("DoNetInputCancel",
				new DoActionHandler(DoNetInputCancel));
			AddAction("ExitNetworkSet",
				new DoActionHandler(DoNetInputCancel));
		}

		public override void InitComponent()
		{
			// The isLoaded guard ensures the browser is created and its events wired only once;
			// On_Load is called directly so the page loads right away.
			if (!isLoaded)
			{
				OCB_NetSet = new OCBrowser();
				Text       = "Network Setting";
				AddBrowserControlIntoScreen(OCB_NetSet);
				OCB_NetSet.HStretch = Tools.ReLayout.HStretch;
				OCB_NetSet.VStretch = Tools.ReLayout.VStretch;
				OCB_NetSet.Location = Tools.ReLayout.Point(0, 0);
				OCB_NetSet.Size     = Tools.ReLayout.Size(560, 380);
				OCB_NetSet.RefreshEnabled = false;
				OCB_NetSet.Text     = "ocBrowser1";
				OCB_NetSet.OnRequestEdit += 
					new OCBrowser.RequestEditEventHandler(OCB_NetSet_OnRequestEdit);
				OCB_NetSet.OnEditorClose +=
					new OCBrowser.EditorCloseEventHandler(OCB_NetSet_OnEditorClose);
				OCB_NetSet.OnFocusChanged += 
					new OCBrowser.BrowserEventHandler(OCB_NetSet_OnFocusChanged);
				OCB_NetSet.OnPageLoad += 
					new OCBrowser.PageLoadEventHandler(OCB_NetSet_OnPageLoad);
				On_Load(this, null);
			}
		}

		private void CreateScreen()
		{
            CloseButtonVisible = false;
            ClientSize = Tools.ReLayout.Size(560, 350);
            ScreenName = "Scr_NetSet";
		}

		protected override void OnResize(EventArgs e)
		{
			Rectangle ClientRect = GetClientRect();
			// The null check covers resizes raised before InitComponent creates the browser, such
			// as the ClientSize set by CreateScreen from the constructor.
			if (OCB_NetSet != null)
			{
                OCB_NetSet.Location = new Point(ClientRect.X, ClientRect.Y);
                OCB_NetSet.Size = new Size(ClientRect.Width, ClientRect.Height);
			}
            base.OnResize(e);
		}

		/// <summary>
		/// Runs after each page load. The remote page receives the cached identity fields, and the
		/// second-port page receives port 1's DHCP flag and matching address fields, since
		/// LoadNetworkInfo fills only port 0's fields.
		/// </summary>
		private void OCB_NetSet_OnPageLoad(
			object sender, OCBrowser.PageLoadEventArgs e)
		{
			if (OCB_NetSet.PageName == "NetworkRemoteSettingScreen")
			{
                OCB_NetSet.ComponentProperty["Inp_CncLocation.Value"] 
                    = CncLocation;
                OCB_NetSet.ComponentProperty["Inp_CncName.Value"] 
                    = CncMachineID;
                OCB_NetSet.ComponentProperty["Inp_WebUrl.Value"] 
                    = CncRemoteUrl;
			}

			if(OCB_NetSet.PageName == "NetworkSet_2nd")
            {
			    IsEnableDHCP[1] = m_NetValue.EnableDHCP2.ToString();
				OCB_NetSet.ComponentProperty["Inp_IsEnableDHCP2nd.Value"] =  
					m_NetValue.EnableDHCP2.ToString();
				if (IsEnableDHCP[1] == "0")
				{
					EnableIPAddressSet(true,1);
				}
				else
				{
					EnableIPAddressSet(false,1);
				}
            }
		}

        private void OCB_NetSet_OnFocusChanged(
            object sender, OCBrowser.BrowserEventArgs e)
        {
            EditField = e.ComponentName;
        }

		/// <summary>
		/// Without the EditNetworkSet right, the request goes to RaiseReadInputLine, is marked
		/// handled and leaves EditField unchanged; with it, EditField records the field about to be
		/// edited.
		/// </summary>
		private void OCB_NetSet_OnRequestEdit(
			object sender, OCBrowser.RequestEditEventArgs e)
		{
			if(!AuthoManager.CheckActionValid("EditNetworkSet"))
			{
				RaiseReadInputLine(this, this);
				e.bHandled = true;
			}
			else
			{
				EditField = e.ComponentName;
			}
		}

		/// <summary>
		/// Dispatches on EditField: DHCP fields rerun EnableIPAddressSet for their port, address
		/// fields are validated and normalised into the per-port arrays, and identity fields are
		/// stored as typed. None of this reaches configuration until NetworkSetOK runs.
		/// </summary>
		private void OCB_NetSet_OnEditorClose(object sender, 
                OCBrowser.EditorCloseEventArgs e)
		{
			if (EditField == "Inp_IsEnableDHCP")
			{
				IsEnableDHCP[0] = OCB_NetSet.ComponentProperty["Inp_IsEnableDHCP.Value"];
				if (OCB_NetSet.ComponentProperty["Inp_IsEnableDHCP.Value"] == "0")
				{
					EnableIPAddressSet(true);
				}
				else
				{
					EnableIPAddressSet(false);
				}    
			} 
			if (EditField == "Inp_IsEnableDHCP2nd")
			{
				IsEnableDHCP[1] = OCB_NetSet.ComponentProperty["Inp_IsEnableDHCP2nd.Value"];
				if (OCB_NetSet.ComponentProperty["Inp_IsEnableDHCP2nd.Value"] == "0")
				{
					EnableIPAddressSet(true,1);
				}
				else
				{
					EnableIPAddressSet(false,1);
				}    
			}
			if (EditField == "Inp_IPAddress")
			{
				IPAddress[0] = CheckAndFormatIPString("Inp_IPAddress");
			}
			if (EditField == "Inp_SubnetMask")
			{
				SubnetMask[0] = CheckAndFormatIPString("Inp_SubnetMask");
			}
			if (EditField == "Inp_DefGateway")
			{
				DefGateway[0] = CheckAndFormatIPString("Inp_DefGateway");
			}
			if (EditField == "Inp_PriDNS")
			{
				PriDNS[0] = CheckAndFormatIPString("Inp_PriDNS");
			}
			if (EditField == "Inp_PriWINS")
			{
				PriWINS[0] = CheckAndFormatIPString("Inp_PriWINS");
			}

			if (EditField == "Inp_IPAddress2nd")
			{
				IPAddress[1] = CheckAndFormatIPString("Inp_IPAddress2nd");
			}
			if (EditField == "Inp_SubnetMask2nd")
			{
				SubnetMask[1] = CheckAndFormatIPString("Inp_SubnetMask2nd");
			}
			if (EditField == "Inp_DefGateway2nd")
			{
				DefGateway[1] = CheckAndFormatIPString("Inp_DefGateway2nd");
			}
			if (EditField == "Inp_PriDNS2nd")
			{
				PriDNS[1] = CheckAndFormatIPString("Inp_PriDNS2nd");
			}
			if (EditField == "Inp_PriWINS2nd")
			{
				PriWINS[1] = CheckAndFormatIPString("Inp_PriWINS2nd");
			}
            if (EditField == "Inp_CncLocation")
            {
                CncLocation = OCB_NetSet.ComponentProperty["Inp_CncLocation.Value"];
            }
            if (EditField == "Inp_CncName")
            {
                CncMachineID = OCB_NetSet.ComponentProperty["Inp_CncName.Value"];
            }
            if (EditField == "Inp_WebUrl")
            {
                CncRemoteUrl = OCB_NetSet.ComponentProperty["Inp_WebUrl.Value"];
            }
			OCB_NetSet.Focus();
		}

		private string FormatIPString(string inputString)
		{
			int i;
			string outputString="";
			string[] Ipnumber;

			if (inputString == null)
			{
				return outputString;
			}
			Ipnumber = inputString.Split(".".ToCharArray());
			if (Ipnumber.Length == 4)
			{
				for (i=0;i<Ipnumber.Length;i++)
				{
					try
					{
						int temp=Utility.IntParse(Ipnumber[i]);
						if (temp < 0 || temp > 255)
						{
							// Overwriting drops any parts already appended, and the loop stops at
							// the first bad part.
							outputString = defIPString;
							break;
						}                       
						else if (outputString.Length == 0)
						{
							outputString += temp.ToString();
						}
						else
						{
							outputString = outputString 
								+ "." + temp.ToString();
						}
					}
					catch
					{
						outputString = defIPString;
						break;
					}
				}
			}
			else
			{
				outputString = defIPString;
			}

			return outputString;
		}

		private string CheckAndFormatIPString(string inputFieldName)
		{
			string tempInputString, tempOutputString;

			tempInputString = OCB_NetSet.ComponentProperty[inputFieldName+ ".Value"];
			tempOutputString = FormatIPString(tempInputString);
			if (tempOutputString == defIPString)
			{
				OCB_NetSet.ComponentProperty[inputFieldName + ".Value"] = "";
				ShowMessageBox.Show(Calleno.OpenCNC.ResMap.Lookup("MMI:NETSET::IP_FormatErr"));
			}                
			else
			{
				OCB_NetSet.ComponentProperty[inputFieldName + ".Value"] 
					= tempOutputString;
			}
			return tempOutputString;
		}

		private string DisplayIPString(string inputString)
		{
			if (inputString == defIPString)
			{
				return "";
			}
			return inputString ;
		}

		private void EnableIPAddressSet(bool IsEnable)
		{
			EnableIPAddressSet(IsEnable,0);
		}

		/// <summary>
		/// PortNo 0 targets the first-port fields and any other value targets the 2nd-suffixed
		/// ones. Enabled means static addressing, so the fields become editable and show the stored
		/// static addresses; disabled shows the DHCP-obtained addresses instead.
		/// </summary>
		private void EnableIPAddressSet(bool IsEnable, int PortNo)
		{
			if (IsEnable)
			{
				if (PortNo == 0)
				{
					OCB_NetSet.ComponentProperty["Inp_IPAddress.Enabled"]
						 = "True";
					OCB_NetSet.ComponentProperty["Inp_SubnetMask.Enabled"] 
						= "True";
					OCB_NetSet.ComponentProperty["Inp_DefGateway.Enabled"] 
						= "True";
					OCB_NetSet.ComponentProperty["Inp_PriDNS.Enabled"] 
						= "True";
					OCB_NetSet.ComponentProperty["Inp_PriWINS.Enabled"] 
						= "True";
				}
				else
				{
					OCB_NetSet.ComponentProperty["Inp_IPAddress2nd.Enabled"] 
						= "True";
					OCB_NetSet.ComponentProperty["Inp_SubnetMask2nd.Enabled"] 
						= "True";
					OCB_NetSet.ComponentProperty["Inp_DefGateway2nd.Enabled"] 
						= "True";
					OCB_NetSet.ComponentProperty["Inp_PriDNS2nd.Enabled"] 
						= "True";
					OCB_NetSet.ComponentProperty["Inp_PriWINS2nd.Enabled"] 
						= "True";
				}                

				if (PortNo == 0)
				{
					OCB_NetSet.ComponentProperty["Inp_IPAddress.Value"] = 
						DisplayIPString(m_NetValue.IPAddress1[0]);
					OCB_NetSet.ComponentProperty["Inp_SubnetMask.Value"] = 
						DisplayIPString(m_NetValue.SubnetMask1[0]);
					OCB_NetSet.ComponentProperty["Inp_DefGateway.Value"]
						 = DisplayIPString(m_NetValue.DefaultGateway1[0]);
					OCB_NetSet.ComponentProperty["Inp_PriDNS.Value"] = 
						DisplayIPString(m_NetValue.DNS1[0]);
					OCB_NetSet.ComponentProperty["Inp_PriWINS.Value"] = 
						DisplayIPString(m_NetValue.WINS1[0]);
				}
				else
				{
					OCB_NetSet.ComponentProperty["Inp_IPAddress2nd.Value"] = 
						DisplayIPString(m_NetValue.IPAddress2[0]);
					OCB_NetSet.ComponentProperty["Inp_SubnetMask2nd.Value"] = 
						DisplayIPString(m_NetValue.SubnetMask2[0]);
					OCB_NetSet.ComponentProperty["Inp_DefGateway2nd.Value"] = 
						DisplayIPString(m_NetValue.DefaultGateway2[0]);
					OCB_NetSet.ComponentProperty["Inp_PriDNS2nd.Value"] = 
						DisplayIPString(m_NetValue.DNS2[0]);
					OCB_NetSet.ComponentProperty["Inp_PriWINS2nd.Value"] = 
						DisplayIPString(m_NetValue.WINS2[0]);
				}
			}
			else
			{
				if (PortNo == 0)
				{
					OCB_NetSet.ComponentProperty["Inp_IPAddress.Enabled"] 
                        = "False";
					OCB_NetSet.ComponentProperty["Inp_SubnetMask.Enabled"] 
                        = "False";
					OCB_NetSet.ComponentProperty["Inp_DefGateway.Enabled"] 
                        = "False";
					OCB_NetSet.ComponentProperty["Inp_PriDNS.Enabled"] 
                        = "False";
					OCB_NetSet.ComponentProperty["Inp_PriWINS.Enabled"] 
                        = "False";
				}
				else
				{
					OCB_NetSet.ComponentProperty["Inp_IPAddress2nd.Enabled"] 
                        = "False";
					OCB_NetSet.ComponentProperty["Inp_SubnetMask2nd.Enabled"]
                        = "False";
					OCB_NetSet.ComponentProperty["Inp_DefGateway2nd.Enabled"]
                        = "False";
					OCB_NetSet.ComponentProperty["Inp_PriDNS2nd.Enabled"]
                        = "False";
					OCB_NetSet.ComponentProperty["Inp_PriWINS2nd.Enabled"] 
                        = "False";
				}

				if (PortNo == 0)
				{
					OCB_NetSet.ComponentProperty["Inp_IPAddress.Value"] 
						= m_NetValue.DHCPIPAddress1[0];
					OCB_NetSet.ComponentProperty["Inp_SubnetMask.Value"]
                        = m_NetValue.DHCPSubnetMask1[0];
					OCB_NetSet.ComponentProperty["Inp_DefGateway.Value"]
                        = m_NetValue.DHCPDefaultGateway1[0];
					OCB_NetSet.ComponentProperty["Inp_PriDNS.Value"]
                        = m_NetValue.DHCPDNS1[0];
					OCB_NetSet.ComponentProperty["Inp_PriWINS.Value"]
                        = m_NetValue.DHCPWINS1[0];
				}
				else
				{
					OCB_NetSet.ComponentProperty["Inp_IPAddress2nd.Value"] 
						= m_NetValue.DHCPIPAddress2[0];
					OCB_NetSet.ComponentProperty["Inp_SubnetMask2nd.Value"] 
						= m_NetValue.DHCPSubnetMask2[0];
					OCB_NetSet.ComponentProperty["Inp_DefGateway2nd.Value"] 
						= m_NetValue.DHCPDefaultGateway2[0];
					OCB_NetSet.ComponentProperty["Inp_PriDNS2nd.Value"] 
						= m_NetValue.DHCPDNS2[0];
					OCB_NetSet.ComponentProperty["Inp_PriWINS2nd.Value"] 
						= m_NetValue.DHCPWINS2[0];
				}
			}

			// Copies what is now on screen back into the arrays, but only when the current page
			// holds that port's fields; on other pages the arrays keep their previous values.
			switch (OCB_NetSet.PageName)
			{
				case "NetworkSet_1st":
				case "NetworkSettingScreen":
					IPAddress[0] = 
						OCB_NetSet.ComponentProperty["Inp_IPAddress.Value"];
					SubnetMask[0] 
                        = OCB_NetSet.ComponentProperty["Inp_SubnetMask.Value"];
					DefGateway[0] 
                        = OCB_NetSet.ComponentProperty["Inp_DefGateway.Value"];
					PriDNS[0] 
                        = OCB_NetSet.ComponentProperty["Inp_PriDNS.Value"];
					PriWINS[0] 
                        = OCB_NetSet.ComponentProperty["Inp_PriWINS.Value"];
					break;
				case "NetworkSet_2nd":
					IPAddress[1] 
                        = OCB_NetSet.ComponentProperty["Inp_IPAddress2nd.Value"];
					SubnetMask[1] 
                        = OCB_NetSet.ComponentProperty["Inp_SubnetMask2nd.Value"];
					DefGateway[1] 
                        = OCB_NetSet.ComponentProperty["Inp_DefGateway2nd.Value"];
					PriDNS[1] 
                        = OCB_NetSet.ComponentProperty["Inp_PriDNS2nd.Value"];
					PriWINS[1] 
                        = OCB_NetSet.ComponentProperty["Inp_PriWINS2nd.Value"];
					break;
			}
		}
 
		private void NetworkSetOK()
		{
            WriteRemoteDataToMMIConfig();

            MMIConfig.ConfigInfo.MachineID = CncMachineID;
            MMIConfig.ConfigInfo.Location  = CncLocation;
            MMIConfig.ConfigInfo.RemoteUrl = CncRemoteUrl;

			// Each port gets a two-slot array of which only slot 0 is filled; the whole array is
			// assigned to the NetworkSetting property.
			string[][] txIPAddress  = new string[2][] { new string[2], new string[2]};
			string[][] txSubnetMask = new string[2][] { new string[2], new string[2]};
			string[][] txDefGateway = new string[2][] { new string[2], new string[2]};
			string[][] txPriDNS     = new string[2][] { new string[2], new string[2]};
			string[][] txPriWINS    = new string[2][] { new string[2], new string[2]};

			for (int i=0; i<m_PortCount; i++)
			{
				if (IsEnableDHCP[i] == "1")
				{
					if (i == 0)
					{
						m_NetValue.EnableDHCP1 = 1;
					}
					else
					{
						m_NetValue.EnableDHCP2 = 1;
					}
				}
				else
				{
					txIPAddress [i][0] = FormatIPString(IPAddress [i]);
					txSubnetMask[i][0] = FormatIPString(SubnetMask[i]);
					txDefGateway[i][0] = FormatIPString(DefGateway[i]);
					txPriDNS    [i][0] = FormatIPString(PriDNS    [i]);
					txPriWINS   [i][0] = FormatIPString(PriWINS   [i]);
					if (i == 0)
					{
						m_NetValue.EnableDHCP1 = 0;
						m_NetValue.IPAddress1 = txIPAddress[0];
						m_NetValue.SubnetMask1 = txSubnetMask[0];
						m_NetValue.DefaultGateway1 = txDefGateway[0];
						m_NetValue.DNS1 = txPriDNS[0];
						m_NetValue.WINS1 = txPriWINS[0];
					}
					else
					{
						m_NetValue.EnableDHCP2 = 0;
						m_NetValue.IPAddress2 = txIPAddress[1];
						m_NetValue.SubnetMask2 = txSubnetMask[1];
						m_NetValue.DefaultGateway2 = txDefGateway[1];
						m_NetValue.DNS2 = txPriDNS[1];
						m_NetValue.WINS2 = txPriWINS[1];
					}
				}  
			}
		}

		/// <summary>
		/// 切換Screen
		/// </summary>
		private void DoNetworkSet(object sender, EventArgs e)
		{
			RaiseSwitchScreen(this , false);
		}

		private void DoNetInputOk(object sender, EventArgs e)
		{
			// Order matters: NetworkSetOK writes network place 0 into MMIConfig, Flush persists
			// it, and the CNC connection is then dropped and rebuilt from that same place so it
			// uses the new login.
			NetworkSetOK();

            MMIConfig.ConfigInfo.Flush();
            WNet.CancelConnection("CNC");

            MMIConfig.ConfigInfo.NetPlace place 
                = MMIConfig.ConfigInfo.GetNetWorkPlace(0);
            WNet.AddConnection( place.RemoteName, "CNC", place.UserName
                , place.Password);

			OCB_NetSet.Focus();
            RaiseBackPreScreen(this , null);
		}

        
		private void DoNetInputCancel(object sender, EventArgs e)
		{
            // Leaves without saving; values kept in the fields are replaced by LoadNetworkInfo the
            // next time the screen is shown.
            RaiseBackPreScreen(this , null);
		}

        /// <summary>
        /// Splits the stored path of network place 0 into computer and folder. For \\PC\Dir,
        /// splitting on the backslash gives "", "", "PC" and "Dir", so exactly four parts are
        /// required and any other shape blanks both fields. A null or empty remote name leaves
        /// every field and WNet.RemoteFolder untouched.
        /// </summary>
        private void ReadRemoteDataFromMMIConfig()
        {
            MMIConfig.ConfigInfo.NetPlace place
                = MMIConfig.ConfigInfo.GetNetWorkPlace(0);
            if (place.RemoteName != null && place.RemoteName.Length > 0)
            {
                string[] words = place.RemoteName.Split(new char[] { '\\' });
                if (words.Length == 4)
                {
                    OCB_NetSet.ComponentProperty["Input_PCName.Value"] 
                        = words[2];
                    OCB_NetSet.ComponentProperty["Input_DirName.Value"] 
                        = words[3];
                }
                else
                {
                    OCB_NetSet.ComponentProperty["Input_PCName.Value"] = "";
                    OCB_NetSet.ComponentProperty["Input_DirName.Value"] = "";
                }
                OCB_NetSet.ComponentProperty["Input_UserName.Value"] 
                    = place.UserName;
                OCB_NetSet.ComponentProperty["Input_DirPassword.Value"] 
                    = place.Password;
                WNet.RemoteFolder = place.RemoteName;
            }
        }

        /// <summary>
        /// Does the reverse of ReadRemoteDataFromMMIConfig: trimmed PC and Dir become \\PC\Dir,
        /// stored as place 0 under local name CNC, and the folder name is stored as \Dir\. with a
        /// trailing dot. The user name and password are stored untrimmed.
        /// </summary>
        private void WriteRemoteDataToMMIConfig()
        {
            string strPCName = OCB_NetSet.ComponentProperty["Input_PCName.Value"];
            string strDirName = OCB_NetSet.ComponentProperty["Input_DirName.Value"];
            string strUserName = OCB_NetSet.ComponentProperty["Input_UserName.Value"];
            string strUserPwd = OCB_NetSet.ComponentProperty["Input_DirPassword.Value"];

            string strRemoteName = @"\\" + strPCName.Trim() + "\\" + strDirName.Trim();
            MMIConfig.ConfigInfo.NetPlace place = new MMIConfig.ConfigInfo.NetPlace();
            place.LocalName = "CNC";
            place.RemoteName = strRemoteName;
            place.UserName = strUserName;
            place.Password = strUserPwd;

            MMIConfig.ConfigInfo.RemoteComputerName = strPCName.Trim();
            MMIConfig.ConfigInfo.RemoteFolderName = @"\" + strDirName.Trim() + @"\.";
            MMIConfig.ConfigInfo.PutNetWorkPlace(0, place);
         }
	}
}

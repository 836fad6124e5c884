/*
 * Shows a connection settings dialog where the operator edits the local network adapter values and
 * a server IP, then chooses how the client reaches the CNC kernel. On load it fills the controls
 * from Scr_ClientConf.ConfigFile and a NetworkSetting object. TextChanged and CheckStateChanged
 * handlers copy each edit into two-slot arrays indexed by LocalPortIndexForRemote. Every button
 * except Test Connection, and Dock Connect when its search fails, ends the same way: it calls
 * NetworkSetOK, which copies those arrays back into the NetworkSetting for the single NIC that was
 * loaded, and then closes the form. Function keys F1 to F6 trigger the same actions from any
 * control, and arrow keys move focus in a fixed order.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.MMICommon;
using System.Text;

namespace Calleno.MMICommon.Dipole
{
    /// <summary>
    /// Callers can read DialogResult: OK after Connect, Local Kernel, a successful Dock Connect or
    /// Auto Connect, and Cancel after End.
    /// </summary>
    public class ClientErrorConf : Form
    {
        #region [delegate]

        /// <summary>
        /// Parameterless callback type; CloseMainFormProc is static, so one handler assigned to it
        /// is shared by every instance of this dialog.
        /// </summary>
        public delegate void RegisterCloseMainForm();
        public static RegisterCloseMainForm CloseMainFormProc = null;

        /// <summary>
        /// Callback that receives a retry decision; btKeepConnect_Click is the only shown caller
        /// and always passes true, and a null field makes that call a no-op.
        /// </summary>
        public delegate void RegisterGetRetryResult(bool bRet);
        public RegisterGetRetryResult GetRetryResultProc = null;

        #endregion

        #region [Variable]

        private Button btTestNetwork;
        private Button btRemoteKernel;
        private Button btLocalKernel;
        private Button btDockConnect;
        private Button btKeepConnect;
        private Button btExit;
        private TextBox tbKernelIP;
        private Label lbKernelIP;
        private Label lbRemoteSetting;
        private Label lbPrompt;

        private Label lbLocalSetting;
        /// <summary>
        /// tbLocalWINS sits on the same row as tbLocalIP, and tbLocalDNS on the same row as
        /// tbLocalNetmask; the focus order in the KeyDown handlers follows these rows.
        /// </summary>
        private TextBox tbLocalWINS;
        private TextBox tbLocalDNS;
        private Label lbLocalWINS;
        private Label lbLocalDNS;
        private TextBox tbLocalGateway;
        private TextBox tbLocalNetmask;
        private TextBox tbLocalIP;
        private Label lbLocalGateway;
        private Label lbLocalNetmask;
        private Label lbLocalIPPara;
        private Label lbLocalIP;
        private Label label1;
        /// <summary>
        /// Its checked state drives EnableIPAddressSet, which both enables the address boxes and
        /// records the DHCP flag for the loaded NIC.
        /// </summary>
        private CheckBox cbUseDHCP;

        // Port 0 is primary NIC, Port 1 is secondary NIC.

        string[] IsEnableDHCP = new string[2];

        /// <summary>
        /// These arrays, like IsEnableDHCP above, have one slot per NIC, but only the slot at
        /// LocalPortIndexForRemote is ever written. They are filled only by the TextChanged
        /// handlers, so a field whose text never changes stays null.
        /// </summary>
        string[] IPAddress = new string[2];

        string[] SubnetMask = new string[2];

        string[] DefGateway = new string[2];

        string[] PriDNS = new string[2];

        string[] PriWINS = new string[2];

        /// <summary>
        /// If ATOM, use 2nd NIC for connection.
        /// If OEM, use 1st NIC.
        /// </summary>
        int LocalPortIndexForRemote;

        /// <summary>
        /// Source of the values shown on load and target of NetworkSetOK; its per-NIC values are
        /// array-valued, and slot 0 is the only one this dialog reads or writes.
        /// </summary>
        private NetworkSetting m_NetValue = new NetworkSetting();
        #endregion

        #region [Gen Code]

        /// <summary>
        /// InitializeComponent must run first because CreateScreen writes captions into the
        /// controls it creates. InitializeComponent also reads TransferMode from
        /// Scr_ClientConf.ConfigFile, so that object has to be usable before the form is
        /// constructed.
        /// </summary>
        public ClientErrorConf()
        {   // Required for Windows Form Designer support
            InitializeComponent();
            this.CreateScreen();
        }

        /// <summary>
        /// Dynamic Linkage::Generate code here. Without this method,Form will show error in design mode.
        /// </summary>
        private void InitializeComponent()
        {
            this.btTestNetwork = new System.Windows.Forms.Button();
            this.btRemoteKernel = new System.Windows.Forms.Button();
            this.btLocalKernel = new System.Windows.Forms.Button();
            this.btDockConnect = new System.Windows.Forms.Button();
            this.btKeepConnect = new System.Windows.Forms.Button();
            this.btExit = new System.Windows.Forms.Button();
            this.tbKernelIP = new System.Windows.Forms.TextBox();
            this.lbKernelIP = new System.Windows.Forms.Label();
            this.lbRemoteSetting = new System.Windows.Forms.Label();
            this.tbLocalWINS = new System.Windows.Forms.TextBox();
            this.tbLocalDNS = new System.Windows.Forms.TextBox();
            this.lbLocalWINS = new System.Windows.Forms.Label();
            this.lbLocalDNS = new System.Windows.Forms.Label();
            this.tbLocalGateway = new System.Windows.Forms.TextBox();
            this.tbLocalNetmask = new System.Windows.Forms.TextBox();
            this.tbLocalIP = new System.Windows.Forms.TextBox();
            this.lbLocalGateway = new System.Windows.Forms.Label();
            this.lbLocalNetmask = new System.Windows.Forms.Label();
            this.lbLocalIPPara = new System.Windows.Forms.Label();
            this.lbLocalIP = new System.Windows.Forms.Label();
            this.lbLocalSetting = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.cbUseDHCP = new System.Windows.Forms.CheckBox();
            this.lbPrompt = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btTestNetwork
            // 
            this.btTestNetwork.Location = new System.Drawing.Point(10, 350);
            this.btTestNetwork.Name = "btTestNetwork";
            this.btTestNetwork.Size = new System.Drawing.Size(125, 30);
            this.btTestNetwork.TabIndex = 8;
            this.btTestNetwork.Text = "Test Connection";
            this.btTestNetwork.Click += new System.EventHandler(this.btTestNetwork_Click);
            this.btTestNetwork.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btTestNetwork_KeyDown);
            // 
            // btRemoteKernel
            // 
            this.btRemoteKernel.Location = new System.Drawing.Point(140, 350);
            this.btRemoteKernel.Name = "btRemoteKernel";
            this.btRemoteKernel.Size = new System.Drawing.Size(125, 30);
            this.btRemoteKernel.TabIndex = 9;
            this.btRemoteKernel.Text = "Connect";
            this.btRemoteKernel.Click += new System.EventHandler(this.btRemoteKernel_Click);
            this.btRemoteKernel.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btRemoteKernel_KeyDown);
            // 
            // btLocalKernel
            // 
            this.btLocalKernel.Location = new System.Drawing.Point(270, 350);
            this.btLocalKernel.Name = "btLocalKernel";
            this.btLocalKernel.Size = new System.Drawing.Size(125, 30);
            this.btLocalKernel.TabIndex = 10;
            this.btLocalKernel.Text = "Local Kernel";
            this.btLocalKernel.Click += new System.EventHandler(this.btLocalKernel_Click);
            this.btLocalKernel.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btLocalKernel_KeyDown);
            // 
            // btDockConnect
            // 
            this.btDockConnect.Location = new System.Drawing.Point(400, 350);
            this.btDockConnect.Name = "btDockConnect";
            this.btDockConnect.Size = new System.Drawing.Size(125, 30);
            this.btDockConnect.TabIndex = 11;
            this.btDockConnect.Text = "Dock Connect";
            this.btDockConnect.Click += new System.EventHandler(this.btDockConnect_Click);
            this.btDockConnect.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btDockConnect_KeyDown);
            // 
            // btKeepConnect
            // 
            this.btKeepConnect.Location = new System.Drawing.Point(530, 350);
            this.btKeepConnect.Name = "btKeepConnect";
            this.btKeepConnect.Size = new System.Drawing.Size(125, 30);
            this.btKeepConnect.TabIndex = 12;
            this.btKeepConnect.Text = "Auto Connect";
            this.btKeepConnect.Click += new System.EventHandler(this.btKeepConnect_Click);
            this.btKeepConnect.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btKeepConnect_KeyDown);
            // If the transfer mode is not 'server-client', disable the keep connect feature.
            if (Scr_ClientConf.ConfigFile.GetConfigNodeValue("TransferMode") != "2")
            {
                this.btKeepConnect.Enabled = false;
            }
            // 
            // btExit
            // 
            this.btExit.Location = new System.Drawing.Point(660, 350);
            this.btExit.Name = "btExit";
            this.btExit.Size = new System.Drawing.Size(50, 30);
            this.btExit.TabIndex = 13;
            this.btExit.Text = "End";
            this.btExit.Click += new System.EventHandler(this.btExit_Click);
            this.btExit.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btExit_KeyDown);
            // 
            // tbKernelIP
            // 
            this.tbKernelIP.Location = new System.Drawing.Point(163, 242);
            this.tbKernelIP.Name = "tbKernelIP";
            this.tbKernelIP.Size = new System.Drawing.Size(100, 23);
            this.tbKernelIP.TabIndex = 7;
            this.tbKernelIP.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbKernelIP_KeyDown);
            // 
            // lbKernelIP
            // 
            this.lbKernelIP.Location = new System.Drawing.Point(20, 245);
            this.lbKernelIP.Name = "lbKernelIP";
            this.lbKernelIP.Size = new System.Drawing.Size(137, 20);
            this.lbKernelIP.Text = "Server IP";
            // 
            // lbRemoteSetting
            // 
            this.lbRemoteSetting.Location = new System.Drawing.Point(195, 212);
            this.lbRemoteSetting.Name = "lbRemoteSetting";
            this.lbRemoteSetting.Size = new System.Drawing.Size(186, 16);
            this.lbRemoteSetting.Text = "Remote kernel setting";
            // 
            // tbLocalWINS
            // 
            this.tbLocalWINS.Location = new System.Drawing.Point(407, 88);
            this.tbLocalWINS.Name = "tbLocalWINS";
            this.tbLocalWINS.Size = new System.Drawing.Size(100, 23);
            this.tbLocalWINS.TabIndex = 6;
            this.tbLocalWINS.TextChanged += new System.EventHandler(this.tbLocalWINS_TextChanged);
            this.tbLocalWINS.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbLocalWINS_KeyDown);
            // 
            // tbLocalDNS
            // 
            this.tbLocalDNS.Location = new System.Drawing.Point(407, 116);
            this.tbLocalDNS.Name = "tbLocalDNS";
            this.tbLocalDNS.Size = new System.Drawing.Size(100, 23);
            this.tbLocalDNS.TabIndex = 5;
            this.tbLocalDNS.TextChanged += new System.EventHandler(this.tbLocalDNS_TextChanged);
            this.tbLocalDNS.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbLocalDNS_KeyDown);
            // 
            // lbLocalWINS
            // 
            this.lbLocalWINS.Location = new System.Drawing.Point(301, 119);
            this.lbLocalWINS.Name = "lbLocalWINS";
            this.lbLocalWINS.Size = new System.Drawing.Size(100, 20);
            this.lbLocalWINS.Text = "Primary DNS";
            // 
            // lbLocalDNS
            // 
            this.lbLocalDNS.Location = new System.Drawing.Point(301, 91);
            this.lbLocalDNS.Name = "lbLocalDNS";
            this.lbLocalDNS.Size = new System.Drawing.Size(100, 20);
            this.lbLocalDNS.Text = "Primary WINS";
            // 
            // tbLocalGateway
            // 
            this.tbLocalGateway.Location = new System.Drawing.Point(163, 144);
            this.tbLocalGateway.Name = "tbLocalGateway";
            this.tbLocalGateway.Size = new System.Drawing.Size(100, 23);
            this.tbLocalGateway.TabIndex = 4;
            this.tbLocalGateway.TextChanged += new System.EventHandler(this.tbLocalGateway_TextChanged);
            this.tbLocalGateway.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbLocalGateway_KeyDown);
            // 
            // tbLocalNetmask
            // 
            this.tbLocalNetmask.Location = new System.Drawing.Point(163, 116);
            this.tbLocalNetmask.Name = "tbLocalNetmask";
            this.tbLocalNetmask.Size = new System.Drawing.Size(100, 23);
            this.tbLocalNetmask.TabIndex = 3;
            this.tbLocalNetmask.TextChanged += new System.EventHandler(this.tbLocalNetmask_TextChanged);
            this.tbLocalNetmask.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbLocalNetmask_KeyDown);
            // 
            // tbLocalIP
            // 
            this.tbLocalIP.Location = new System.Drawing.Point(163, 88);
            this.tbLocalIP.Name = "tbLocalIP";
            this.tbLocalIP.Size = new System.Drawing.Size(100, 23);
            this.tbLocalIP.TabIndex = 2;
            this.tbLocalIP.TextChanged += new System.EventHandler(this.tbLocalIP_TextChanged);
            this.tbLocalIP.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbLocalIP_KeyDown);
            // 
            // lbLocalGateway
            // 
            this.lbLocalGateway.Location = new System.Drawing.Point(20, 147);
            this.lbLocalGateway.Name = "lbLocalGateway";
            this.lbLocalGateway.Size = new System.Drawing.Size(137, 20);
            this.lbLocalGateway.Text = "Default Gateway";
            // 
            // lbLocalNetmask
            // 
            this.lbLocalNetmask.Location = new System.Drawing.Point(20, 119);
            this.lbLocalNetmask.Name = "lbLocalNetmask";
            this.lbLocalNetmask.Size = new System.Drawing.Size(137, 20);
            this.lbLocalNetmask.Text = "Subnet Mask";
            // 
            // lbLocalIPPara
            // 
            this.lbLocalIPPara.Location = new System.Drawing.Point(20, 65);
            this.lbLocalIPPara.Name = "lbLocalIPPara";
            this.lbLocalIPPara.Size = new System.Drawing.Size(137, 20);
            this.lbLocalIPPara.Text = "IP Address Setting";
            // 
            // lbLocalIP
            // 
            this.lbLocalIP.Location = new System.Drawing.Point(20, 91);
            this.lbLocalIP.Name = "lbLocalIP";
            this.lbLocalIP.Size = new System.Drawing.Size(137, 20);
            this.lbLocalIP.Text = "IP Address";
            // 
            // lbLocalSetting
            // 
            this.lbLocalSetting.Location = new System.Drawing.Point(195, 27);
            this.lbLocalSetting.Name = "lbLocalSetting";
            this.lbLocalSetting.Size = new System.Drawing.Size(186, 21);
            this.lbLocalSetting.Text = "Local network settings";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(267, 65);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(155, 20);
            this.label1.Text = "(Press SPACE to select)";
            // 
            // cbUseDHCP
            // 
            this.cbUseDHCP.Location = new System.Drawing.Point(161, 65);
            this.cbUseDHCP.Name = "cbUseDHCP";
            this.cbUseDHCP.Size = new System.Drawing.Size(100, 20);
            this.cbUseDHCP.TabIndex = 19;
            this.cbUseDHCP.Text = "Use DHCP";
            this.cbUseDHCP.CheckStateChanged += new System.EventHandler(this.cbUseDHCP_CheckStateChanged);
            this.cbUseDHCP.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cbUseDHCP_KeyDown);
            // 
            // lbPrompt
            // 
            this.lbPrompt.Location = new System.Drawing.Point(20, 270);
            this.lbPrompt.Name = "lbPrompt";
            this.lbPrompt.Size = new System.Drawing.Size(480, 75);
            this.lbPrompt.Text = "";
            // 
            // ClientErrorConf
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(720, 384);
            this.ControlBox = false;
            this.Controls.Add(this.cbUseDHCP);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lbRemoteSetting);
            this.Controls.Add(this.tbKernelIP);
            this.Controls.Add(this.lbKernelIP);
            this.Controls.Add(this.btExit);
            this.Controls.Add(this.btLocalKernel);
            this.Controls.Add(this.btRemoteKernel);
            this.Controls.Add(this.btTestNetwork);
            this.Controls.Add(this.lbLocalSetting);
            this.Controls.Add(this.tbLocalWINS);
            this.Controls.Add(this.tbLocalDNS);
            this.Controls.Add(this.lbLocalWINS);
            this.Controls.Add(this.lbLocalDNS);
            this.Controls.Add(this.tbLocalGateway);
            this.Controls.Add(this.tbLocalNetmask);
            this.Controls.Add(this.tbLocalIP);
            this.Controls.Add(this.lbLocalGateway);
            this.Controls.Add(this.lbLocalNetmask);
            this.Controls.Add(this.lbLocalIPPara);
            this.Controls.Add(this.lbLocalIP);
            this.Controls.Add(this.lbPrompt);
            this.Controls.Add(this.btDockConnect);
            this.Controls.Add(this.btKeepConnect);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ClientErrorConf";
            this.Text = "Connection Setting";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.NetworkService_Load);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// 依語系載入螢幕佈局
        /// </summary>
        private void CreateScreen()
        {
            // The F-key prefixes match the keys ObjectKeyDown maps to each button, so the
            // shortcuts shown on screen line up with the ones handled. These lookups replace the
            // English designer captions.
            btTestNetwork.Text = "F1 " + ResMap.Lookup("Fenu::ConnSet::TestConn");           //检测连接"&TestConnect"
            btRemoteKernel.Text = "F2 " + ResMap.Lookup("Fenu::ConnSet::NetConn");                     //连接&Connect
            btLocalKernel.Text = "F3 " + ResMap.Lookup("Fenu::ConnSet::LocalKernel");           //本机Kernel&Local Kernel
            btDockConnect.Text = "F4 " + ResMap.Lookup("Fenu::ConnSet::DockConnect");         //自動搜尋 CNC
            btKeepConnect.Text = "F5 " + ResMap.Lookup("Fenu::ConnSet::KeepConnect");         //確認媒合連線
            btExit.Text = "F6 " + ResMap.Lookup("Fenu::Main::End");                       //結束
            lbKernelIP.Text = ResMap.Lookup("Browser::RemoteConnSet::Caption::Lab_ServerIPTitle::ServerIP");                                    //Server IP
            lbRemoteSetting.Text = ResMap.Lookup("Browser::RemoteConnSet::Caption::Lab_RemoteParamSettingTitle::RemoteConnSet");                 //上位機設置
            // lbLocalWINS is the label beside tbLocalDNS, so it gets the DNS caption. lbLocalDNS,
            // which sits beside tbLocalWINS, gets the WINS caption.
            lbLocalWINS.Text = ResMap.Lookup("NetSet::PrimaryDNS");           //Primary DNS
            lbLocalDNS.Text = ResMap.Lookup("NetSet::PrimaryWINS");           //Primary WINS
            lbLocalGateway.Text = ResMap.Lookup("NetSet::DefGateway");        //Default Gateway
            lbLocalNetmask.Text = ResMap.Lookup("NetSet::SubnetMask");        //Subnet Mask
            lbLocalIPPara.Text = ResMap.Lookup("NetSet::IPAddressSetting");   //IP Address setting
            lbLocalIP.Text = ResMap.Lookup("NetSet::IPAddress");              //IP Address
            lbLocalSetting.Text = ResMap.Lookup("MMI::NetSet::FormTitle");      //Local Network setting
        }
        #endregion

        #region[Service function]
        /// <summary>
        /// When open this screen,use this function to show network parameter
        /// </summary>
        private void NetworkService_Load(object sender, EventArgs e)
        {
            // Fills the server box from config; the Connect, Local Kernel and End handlers write
            // this box back to the ServerIP key.
            tbKernelIP.Text = Scr_ClientConf.ConfigFile.GetConfigNodeValue("ServerIP");

            // The second NIC is loaded only on ATOM when the first NIC has no stored address (null
            // or empty). Example: ATOM with an empty first address loads NIC 2 and sets the index
            // to 1. ATOM with a first address, or any other platform, falls through and loads NIC
            // 1 with the index at its default of 0.
            if (m_NetValue.IPAddress1[0] == null || m_NetValue.IPAddress1[0].Length == 0)
            {
                if (Platform.isATOM)
                {
                    // This must be set before the check box and the text boxes below are filled.
                    // Assigning them raises CheckStateChanged and TextChanged, and those handlers
                    // copy the loaded value into the arrays under this index, so NetworkSetOK writes
                    // back unchanged values for the fields the operator did not touch.
                    LocalPortIndexForRemote = 1;
                    // Setting the box first lets EnableIPAddressSet disable the text boxes for a
                    // DHCP NIC. CheckStateChanged fires only when the value differs from the
                    // initial unchecked state, so a non-DHCP NIC leaves its IsEnableDHCP slot
                    // null.
                    cbUseDHCP.Checked = (m_NetValue.EnableDHCP2 == 1);
                    tbLocalIP.Text = m_NetValue.IPAddress2[0];
                    tbLocalNetmask.Text = m_NetValue.SubnetMask2[0];
                    tbLocalGateway.Text = m_NetValue.DefaultGateway2[0];
                    tbLocalDNS.Text = m_NetValue.DNS2[0];
                    tbLocalWINS.Text = m_NetValue.WINS2[0];
                    // Returns so the NIC 1 block below does not overwrite these boxes, which would
                    // also overwrite index 1 of the arrays.
                    return;
                }
            }

            // Same fill order as the ATOM branch, here for NIC 1 at index 0.
            cbUseDHCP.Checked = (m_NetValue.EnableDHCP1 == 1);
            tbLocalIP.Text = m_NetValue.IPAddress1[0];
            tbLocalNetmask.Text = m_NetValue.SubnetMask1[0];
            tbLocalGateway.Text = m_NetValue.DefaultGateway1[0];
            tbLocalDNS.Text = m_NetValue.DNS1[0];
            tbLocalWINS.Text = m_NetValue.WINS1[0];
        }

        /// <summary>
        /// Is caused when the input fields change. Saves the new input.
        /// </summary>
        private void tbLocalIP_TextChanged(object sender, EventArgs e)
        {
            // Stores the whole current text rather than a change, so once the box has changed at
            // least once, the slot always equals what it shows.
            IPAddress[LocalPortIndexForRemote] = tbLocalIP.Text;
        }
        /// <summary>
        /// Same pattern as tbLocalIP_TextChanged, applied to the other four address boxes.
        /// </summary>
        private void tbLocalNetmask_TextChanged(object sender, EventArgs e)
        {
            SubnetMask[LocalPortIndexForRemote] = tbLocalNetmask.Text;
        }
        private void tbLocalGateway_TextChanged(object sender, EventArgs e)
        {
            DefGateway[LocalPortIndexForRemote] = tbLocalGateway.Text;
        }
        private void tbLocalDNS_TextChanged(object sender, EventArgs e)
        {
            PriDNS[LocalPortIndexForRemote] = tbLocalDNS.Text;
        }
        private void tbLocalWINS_TextChanged(object sender, EventArgs e)
        {
            PriWINS[LocalPortIndexForRemote] = tbLocalWINS.Text;
        }

        /// <summary>
        /// Test remote connectivity
        /// </summary>
        private void btTestNetwork_Click(object sender, EventArgs e)
        {
            // Probes only the address currently in the box and does not save it; 3000 is passed
            // through as TestConnect's TimeOut argument.
            TestConnect(tbKernelIP.Text, 3000);
        }

        /// <summary>
        /// Change IP set atrribute
        /// </summary>
        /// <param name="IsEnable">if true,change textbox  to enableie,else disable</param>
        private void EnableIPAddressSet(bool IsEnable)
        {
            // Disabling the boxes does not clear them, so a NIC switched to DHCP keeps its static
            // values in the arrays. NetworkSetOK ignores those values while the flag is "1".
            this.tbLocalIP.Enabled = IsEnable;
            this.tbLocalNetmask.Enabled = IsEnable;
            this.tbLocalGateway.Enabled = IsEnable;
            this.tbLocalDNS.Enabled = IsEnable;
            this.tbLocalWINS.Enabled = IsEnable;
            // Stores the inverse of IsEnable as a string flag: enabled boxes mean static ("0"),
            // disabled boxes mean DHCP ("1").
            IsEnableDHCP[LocalPortIndexForRemote] = IsEnable ? "0" : "1";
        }

        /// <summary>
        /// Save the network settings for future use.
        /// </summary>
        private void NetworkSetOK()
        {
            // Controls how many NICs are written back. It is 1 (first NIC only) everywhere except
            // ATOM, where index 0 or index 1 may be written, whichever the dialog loaded.
            int maxIndex = 1;
            // If the platform is ATOM, then connect only uses NIC 2.
            // However, NIC 1 can still be changed, as it might be useful for NIC 2.
            if (Platform.isATOM)
            {
                // Example: on ATOM the loop covers i = 0 and 1 and acts only on the one equal to
                // LocalPortIndexForRemote. Elsewhere it covers only i = 0, which always matches,
                // because the index becomes 1 only on ATOM.
                maxIndex = 2;
            }

            // Fresh two-slot arrays per NIC. Only slot 0 is filled below, so any NIC list assigned
            // from them ends up with a null second entry.
            string[][] newIPAddress = new string[2][];
            string[][] newSubnetMask = new string[2][];
            string[][] newDefGateway = new string[2][];
            string[][] newPriDNS = new string[2][];
            string[][] newPriWINS = new string[2][];
            for (int i = 0; i < 2; ++i)
            {
                newIPAddress[i] = new string[2];
                newSubnetMask[i] = new string[2];
                newDefGateway[i] = new string[2];
                newPriDNS[i] = new string[2];
                newPriWINS[i] = new string[2];
            }

            // Assign new network settings. Only the NIC loaded into the dialog is written back;
            // the other keeps its stored values.
            for (int i = 0; i < maxIndex; ++i)
            {
                // Skips the NIC that was not shown, leaving its settings in m_NetValue exactly as
                // they were.
                if (i != LocalPortIndexForRemote)
                    continue;
                // Only the exact string "1" selects DHCP. A null flag, left when the checkbox
                // never changed state, is treated as static.
                if (IsEnableDHCP[i] == "1")
                {
                    if (i == 0)
                    {
                        // The DHCP path only sets the flag; the stored addresses for this NIC are
                        // left untouched.
                        m_NetValue.EnableDHCP1 = 1;
                    }
                    else
                    {
                        m_NetValue.EnableDHCP2 = 1;
                    }
                }
                else
                {
                    // These copy whatever the arrays hold: the loaded values, or the operator's
                    // edits.
                    newIPAddress[i][0] = IPAddress[i];
                    newSubnetMask[i][0] = SubnetMask[i];
                    newDefGateway[i][0] = DefGateway[i];
                    newPriDNS[i][0] = PriDNS[i];
                    newPriWINS[i][0] = PriWINS[i];
                    // 1) record network setting
                    if (i == 0)
                    {
                        m_NetValue.EnableDHCP1 = 0;
                        // Replaces the NIC 1 arrays with the new ones built above; any field whose
                        // slot in the edit arrays is still null is saved as null.
                        m_NetValue.IPAddress1 = newIPAddress[0];
                        m_NetValue.SubnetMask1 = newSubnetMask[0];
                        m_NetValue.DefaultGateway1 = newDefGateway[0];
                        m_NetValue.DNS1 = newPriDNS[0];
                        m_NetValue.WINS1 = newPriWINS[0];
                    }
                    else
                    {
                        // Mirror of the NIC 1 branch, for the second NIC.
                        m_NetValue.EnableDHCP2 = 0;
                        m_NetValue.IPAddress2 = newIPAddress[1];
                        m_NetValue.SubnetMask2 = newSubnetMask[1];
                        m_NetValue.DefaultGateway2 = newDefGateway[1];
                        m_NetValue.DNS2 = newPriDNS[1];
                        m_NetValue.WINS2 = newPriWINS[1];
                    }
                }
            }
        }

        /// <summary>
        /// Test connection with IP
        /// </summary>
        public static void TestConnect(string IP, uint TimeOut)
        {
            // Static, so it needs no dialog instance. It asks the kernel server for its version
            // purely as a reachability probe; the returned version in uiInfo is not used.
            UInt32 uiInfo = 0;
            OcApiTCP.TErrorCode err = default(OcApiTCP.TErrorCode);
            // A return of 0 counts as success; any other return builds an error text from err.
            if (OcApiTCP.GetRemoteKernelServerVersion(IP, TimeOut, ref uiInfo, ref err) == 0)
            {
                ShowMessageBox.Show(ResMap.Lookup("Browser::RemoteConnSet::TestConnect::Success"), ResMap.Lookup("Fenu::ConnSet::TestConn"));//"Connected!"//"Test Connection"
            }
            else
            {
                string strMessage;
                // In {1,04:X}, the 04 is an alignment of 4 (padded with spaces, not zeros), and X
                // prints err in uppercase hex; for an enum, the digit count follows the size of
                // its underlying type.
                strMessage = string.Format("{0} 0x{1,04:X}", ResMap.Lookup("Browser::RemoteConnSet::TestConnect::False"), err);
                string strErrorMsg = Error.ErrorCodeMessage(err);
                // A null message means no text is known for this code, and help is then not looked
                // up at all.
                if (strErrorMsg != null)
                {
                    strMessage += " (" + strErrorMsg + ")";
                    string strErrorHelp = Error.ErrorCodeHelp(err);
                    if (strErrorHelp != null)
                    {
                        // The help text is placed after a blank line, below the code and message.
                        strMessage += "\n\n" + strErrorHelp;
                    }
                }
                ShowMessageBox.Show(strMessage, ResMap.Lookup("Fenu::ConnSet::TestConn"));
            }
        }

        /// <summary>
        /// Set up a remote connection, with a specific IP.
        /// </summary>
        private void btRemoteKernel_Click(object sender, EventArgs e)
        {
            // Writes the server address and TransferMode "1", saves the network values, then
            // closes with OK so the caller can act on the new mode.
            Scr_ClientConf.ConfigFile.SetConfigNodeValue("ServerIP", tbKernelIP.Text);
            Scr_ClientConf.ConfigFile.SetConfigNodeValue("TransferMode", "1");
            NetworkSetOK();
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Set up a local connection.
        /// </summary>
        private void btLocalKernel_Click(object sender, EventArgs e)
        {
            Scr_ClientConf.ConfigFile.SetConfigNodeValue("ServerIP", tbKernelIP.Text);
            // Same sequence as Connect but with TransferMode "0"; ServerIP is still saved from the
            // box.
            Scr_ClientConf.ConfigFile.SetConfigNodeValue("TransferMode", "0");
            NetworkSetOK();
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Auto connect with dock connection.
        /// </summary>
        private void btDockConnect_Click(object sender, EventArgs e)
        {
            // TransferMode "2" is written before the search and stays written if the search fails.
            // btKeepConnect's Enabled state, decided at construction, is not recomputed here.
            Scr_ClientConf.ConfigFile.SetConfigNodeValue("TransferMode", "2");
            // The builder's capacity, 32, is what gets passed to the search as the size limit for
            // the serial number.
            StringBuilder strSerialNoBuilder = new StringBuilder(32);

            // The form is disabled and hidden while QueryRemoteCNCatLan runs inside this click
            // handler, so the operator cannot act on it until the call returns.
            this.Enabled = false;
            this.Visible = false;
            Calleno.OpenCNC.OcApiTCP.QueryRemoteCNCatLan(strSerialNoBuilder, strSerialNoBuilder.Capacity);
            
            // An empty builder means nothing was found; any non-empty text is stored as the serial
            // number.
            if (strSerialNoBuilder.Length > 0)
            {
                // Set serial no.
                Scr_ClientConf.ConfigFile.SetConfigNodeValue("SerialNo", strSerialNoBuilder.ToString());
                // Set network param.
                NetworkSetOK();
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            else
            {
                // Restores the dialog so the operator can pick another option; the hint replaces
                // any text set through setPromptMsg.
                this.Enabled = true;
                this.Visible = true;
                lbPrompt.Text = "Hint:" + ResMap.Lookup("TCP::Hint::DockFail"); //Automatic connection failed        
            }
        }

        /// <summary>
        /// Setup keep alive connection, needed for auto-connect.
        /// </summary>
        private void btKeepConnect_Click(object sender, EventArgs e)
        {
            // Notifies the registered owner before saving. This handler writes no config key
            // itself, so the stored TransferMode stays as it was; the button is enabled at
            // construction only when that mode is "2".
            if (GetRetryResultProc != null)
            {
                GetRetryResultProc.Invoke(true);
            }

            NetworkSetOK();
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Close network setting screen,maintain old value
        /// </summary>
        private void btExit_Click(object sender, EventArgs e)
        {
            // End still stores the server IP and the network values; only the Cancel DialogResult
            // tells the caller that no connection option was chosen.
            Scr_ClientConf.ConfigFile.SetConfigNodeValue("ServerIP", tbKernelIP.Text);
            NetworkSetOK();
            this.Close();
            this.DialogResult = DialogResult.Cancel;
        }

        #endregion

        /// <summary>
        /// Common Handler.
        /// </summary>
        /// <param name="e">The e.</param>
        private void ObjectKeyDown(object sender, KeyEventArgs e)
        {
            // Calls the click handlers directly rather than through the buttons, so F5 runs
            // btKeepConnect_Click even when that button is disabled. Other keys fall through
            // unhandled.
            switch (e.KeyCode)
            {
                case Keys.F1:
                    btTestNetwork_Click(sender, e);
                    break;
                case Keys.F2:
                    btRemoteKernel_Click(sender, e);
                    break;
                case Keys.F3:
                    btLocalKernel_Click(sender, e);
                    break;
                case Keys.F4:
                    btDockConnect_Click(sender, e);
                    break;
                case Keys.F5:
                    btKeepConnect_Click(sender, e);
                    break;
                case Keys.F6:
                    btExit_Click(sender, e);
                    break;
                default:
                    break;
            }
        }

        private void cbUseDHCP_CheckStateChanged(object sender, EventArgs e)
        {
            // Checked means DHCP, so the address boxes are enabled only while it is cleared.
            EnableIPAddressSet(!cbUseDHCP.Checked);
        }

        /// <summary>
        /// Refers the key down event
        /// </summary>
        private void cbUseDHCP_KeyDown(object sender, KeyEventArgs e)
        {
            // Down skips the address boxes and goes straight to the server box; every other key
            // goes to ObjectKeyDown.
            Keys keyValue = e.KeyCode;
            switch (keyValue)
            {
                case System.Windows.Forms.Keys.Down:
                    tbKernelIP.Focus();
                    e.Handled = true;
                    break;
                default:
                    ObjectKeyDown(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Refers the key down event
        /// </summary>
        private void rbDHCP_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Refers the key down event
        /// </summary>
        private void rbIP_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case System.Windows.Forms.Keys.Up:
                    cbUseDHCP.Focus();
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Down:
                    tbLocalIP.Focus();
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Return:
                    tbLocalIP.Focus();
                    e.Handled = true;
                    break;
                default:
                    ObjectKeyDown(sender, e);
                    break;
            }
        }


        #region [textBox_KeyDown Event]
        /// <summary>
        /// Refers the key down event
        /// </summary>
        private void tbLocalIP_KeyDown(object sender, KeyEventArgs e)
        {
            // Focus follows the screen rows left to right: IP, WINS (right of IP), Netmask, DNS
            // (right of Netmask), Gateway, then the server box. Return moves the same way as Down.
            switch (e.KeyCode)
            {
                case System.Windows.Forms.Keys.Up:
                    cbUseDHCP.Focus();
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Down:
                    tbLocalWINS.Focus();
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Return:
                    tbLocalWINS.Focus();
                    e.Handled = true;
                    break;
                default:
                    ObjectKeyDown(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Refers the key down event
        /// </summary>
        private void tbLocalWINS_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case System.Windows.Forms.Keys.Up:
                    tbLocalIP.Focus();
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Down:
                    tbLocalNetmask.Focus();
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Return:
                    tbLocalNetmask.Focus();
                    e.Handled = true;
                    break;
                default:
                    ObjectKeyDown(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Refers the key down event
        /// </summary>
        private void tbLocalNetmask_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case System.Windows.Forms.Keys.Up:
                    tbLocalWINS.Focus();
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Down:
                    tbLocalDNS.Focus();
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Return:
                    tbLocalDNS.Focus();
                    e.Handled = true;
                    break;
                default:
                    ObjectKeyDown(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Refers the key down event
        /// </summary>
        private void tbLocalDNS_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case System.Windows.Forms.Keys.Up:
                    tbLocalNetmask.Focus();
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Down:
                    tbLocalGateway.Focus();
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Return:
                    tbLocalGateway.Focus();
                    e.Handled = true;
                    break;
                default:
                    ObjectKeyDown(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Refers the key down event
        /// </summary>
        private void tbLocalGateway_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case System.Windows.Forms.Keys.Up:
                    tbLocalNetmask.Focus();
                    // Up goes to Netmask, the box directly above Gateway, rather than back to DNS.
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Down:
                    tbKernelIP.Focus();
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Return:
                    tbKernelIP.Focus();
                    e.Handled = true;
                    break;
                default:
                    ObjectKeyDown(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Refers the key down event
        /// </summary>
        private void tbKernelIP_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case System.Windows.Forms.Keys.Up:
                    // With DHCP on, the address boxes are disabled and cannot take focus, so Up
                    // returns to the checkbox instead.
                    if (cbUseDHCP.Checked)
                    {
                        cbUseDHCP.Focus();
                    }
                    else
                    {
                        tbLocalGateway.Focus();
                    }
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Down:
                    // Down and Return both move to Connect, so Return after typing the server IP
                    // does not connect by itself.
                    btRemoteKernel.Focus();
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Return:
                    btRemoteKernel.Focus();
                    e.Handled = true;
                    break;
                default:
                    ObjectKeyDown(sender, e);
                    break;
            }
        }
        #endregion

        #region [button_KeyDown Event]
        private void btTestNetwork_KeyDown(object sender, KeyEventArgs e)
        {
            // Left and Right cycle through the six buttons in screen order and wrap around: Test
            // Connection's Left leads to End, and End's Right leads back to Test Connection. Up
            // always returns to the server box.
            switch (e.KeyCode)
            {
                case System.Windows.Forms.Keys.Up:
                    tbKernelIP.Focus();
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Left:
                    btExit.Focus();
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Right:
                    btRemoteKernel.Focus();
                    e.Handled = true;
                    break;
                default:
                    ObjectKeyDown(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Refers the key down event
        /// </summary>
        private void btRemoteKernel_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case System.Windows.Forms.Keys.Up:
                    tbKernelIP.Focus();
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Left:
                    btTestNetwork.Focus();
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Right:
                    btLocalKernel.Focus();
                    e.Handled = true;
                    break;
                default:
                    ObjectKeyDown(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Refers the key down event
        /// </summary>
        private void btLocalKernel_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case System.Windows.Forms.Keys.Up:
                    tbKernelIP.Focus();
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Left:
                    btRemoteKernel.Focus();
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Right:
                    btDockConnect.Focus();
                    e.Handled = true;
                    break;
                default:
                    ObjectKeyDown(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Refers the key down event
        /// </summary>
        private void btDockConnect_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case System.Windows.Forms.Keys.Up:
                    tbKernelIP.Focus();
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Left:
                    btLocalKernel.Focus();
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Right:
                    // When btKeepConnect is disabled it cannot take focus, so Right leaves focus
                    // where it is.
                    btKeepConnect.Focus();
                    e.Handled = true;
                    break;
                default:
                    ObjectKeyDown(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Refers the key down event
        /// </summary>
        private void btKeepConnect_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case System.Windows.Forms.Keys.Up:
                    tbKernelIP.Focus();
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Left:
                    btDockConnect.Focus();
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Right:
                    btExit.Focus();
                    e.Handled = true;
                    break;
                default:
                    ObjectKeyDown(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Refers the key down event
        /// </summary>
        private void btExit_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case System.Windows.Forms.Keys.Up:
                    tbKernelIP.Focus();
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Left:
                    btKeepConnect.Focus();
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Right:
                    btTestNetwork.Focus();
                    e.Handled = true;
                    break;
                default:
                    ObjectKeyDown(sender, e);
                    break;
            }
        }
        #endregion

        #region[other function]
        /// <summary>
        /// Sets the prompt MSG.
        /// </summary>
        /// <param name="strPromptMsg">The STR prompt MSG.</param>
        public void setPromptMsg(string strPromptMsg)
        {
            // Lets the owner show a message in the prompt area; a failed Dock Connect overwrites
            // it with its own hint.
            lbPrompt.Text = strPromptMsg;
        }
        #endregion
    }
}

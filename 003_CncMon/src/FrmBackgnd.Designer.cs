namespace CncMon
{
    using System;
    using Calleno.MMICommon.Dipole;
    using Calleno.MMICommon;
    using Calleno.OpenCNC;
    using Calleno.OpenCNC.Forms;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Threading;
    using System.Runtime.InteropServices;
    using System.IO;
    using System.Diagnostics;
    using System.Reflection;
    using MMICommon = Calleno.MMICommon;

    public class FrmBackgnd : System.Windows.Forms.Form
    {

        private System.Windows.Forms.Timer tmr_Time;
        private System.Windows.Forms.Timer tmr_50ms;
        private System.Windows.Forms.Timer tmr_300ms;
        private OCBrowser OCB_Backgnd;
        private System.Windows.Forms.Panel Pan_BackBone;
        private OCFenuBar Fbr_FunctionKey;
        private bool showUseTimeHint = false;

        #region Screen Declaration

        private ScreenManager m_ScreenManager;
        private ScrPopupMPG m_PopupMPG;

        //screens
        public ScrParam Screen_Parameter;
        public ScrDiagnostic Screen_Diagnostic;
        public ScrAlarm Screen_Alarm;
        public Scr_SetSysParam Screen_SysParam;
        public Scr_History Screen_History;
        Frm_PassAP m_PassBox;

        #endregion

        private ScreenBase ActivePanel = null;
        private ScreenBase ActivePanelBak = null;

        private MMIState m_MMIState = new MMIState();
        private Calleno.OpenCNC.Cnc.ECncStatus PreStatus;

        private bool RollBackFenu = false;
        private int BackBoneShiftLeft = 0;
        private int BackBoneShiftTop = 0;

        private BackgndActionList m_BackgndActionList = new BackgndActionList();
        private int m_R5998;
        private int m_R606;

        #region Dictionary of FenuButtonAction
        delegate void DoActionHandler();
        Dictionary<string, DoActionHandler> FenuDoAction = new Dictionary<string, DoActionHandler>();

        [DllImport("SUSI.dll", SetLastError = true)]
        public static extern bool SusiInit();

        [DllImport("SUSI.dll", SetLastError = true)]
        public static extern bool SusiUnInit();

        [DllImport("CEMMIAPI.dll", SetLastError = true)]
        public static extern int CEMMI_CheckDevice();
        #endregion

        #region CncMon.exe init.

        static void LoadNetworkConfig()
        {
            string returnVal;
            returnVal = Scr_ClientConf.ConfigFile.GetConfigNodeValue("RetryMax");
            if (returnVal.Length > 0)
            {
                RetryMax = MMICommon.Utility.IntParse(returnVal);
            }
            returnVal = Scr_ClientConf.ConfigFile.GetConfigNodeValue("DelayTime");
            if (returnVal.Length > 0)
            {
                RetryWait = MMICommon.Utility.IntParse(returnVal);
            }
        }

        private static int RetryNO = 0;
        private static int RetryMax = 3;
        private static int RetryWait = 5000;
        private static int RetryWaitInRestart = 1000;
        private static bool ServerIsActive = false;
        static string strShowMsg = "";
        static uint AutoRetryCount = 0;


        static void LoadKernelServerConfig()
        {
            string returnVal;
            returnVal = Scr_ServerConf.ConfigFile.GetConfigNodeValue("KernelServer");
            if (returnVal == "1")
                RunKernelServer();
        }

        static void RunKernelServer()
        {
            string ServerPath = @"\DiskC\Shared\DOTNET\OCAPIServer_WinCE.exe";
            MMICommon.Tools.Disk.File.CheckAndExecute(ServerPath, "");
        }
        static TCPErrorBox ErrorBox = null;
        static Thread ErrorMsgThread = null;
        static void ErrorMsgProcess()
        {
            ErrorBox = new TCPErrorBox();
            ErrorBox.SetTitle(ResMap.Lookup("TCP::InternetError"));
            ErrorBox.Location = new Point(Screen.PrimaryScreen.Bounds.Width / 2 - ErrorBox.Width / 2,
                Screen.PrimaryScreen.Bounds.Height / 2 - ErrorBox.Height / 2);
            ErrorBox.Activate();
            if (RetryMax > 0) Application.Run(ErrorBox);
            ErrorBox.CloseSafe();
            if (ErrorBox.DialogResult == DialogResult.Cancel)
            {
                //Cancel -> try to restart to get network setting dialog.
                ProcessStartInfo psi = new ProcessStartInfo(Assembly.GetExecutingAssembly().GetName().CodeBase, "0 1");//notify client can show dialog to setup network.
                Process.Start(psi);
                Process.GetCurrentProcess().Kill();
            }
        }


        static MMI_MessageBox RestartMsg = null;
        static Thread RestartMsgThread = null;
        static void RestartingMsg()
        {
            RestartMsg = new MMI_MessageBox();
            RestartMsg.SetLayout(ResMap.Lookup("MMI::Setup::Restarting") + ".    "
                , "", "");
            RestartMsg.Auto = true;
            RestartMsg.Activate();
            Application.Run(RestartMsg);
        }

        public static void TCPRetrying(OcApiTCP.TErrorCode uErrorNO, string lpFunctionName, ref bool bCancel)
        {
            RetryNO++;
            if (MMICommon.Frm_Install.bStopRetry)//for generate install
            {
                if (RestartMsgThread == null)
                {
                    RestartMsgThread = new Thread(RestartingMsg);
                    RestartMsgThread.Start();
                }
                if (RestartMsg != null)
                {
                    string sDot = "";
                    for (int i = 0; i < RetryNO % 6; i++)
                        sDot += ".";
                    RestartMsg.SetPrompt(ResMap.Lookup("MMI::Setup::Restarting") + sDot);
                }
                Thread.Sleep(RetryWaitInRestart);

                if (RetryNO > 200)//try to re-conn in 200 sec, if fail -> goto bootmenu.
                {
                    RestartMsg.SetPrompt(ResMap.Lookup("MMI::Setup::RestartFail"));
                    MMICommon.Frm_Install.bStopRetry = false;
                    if (RestartMsg != null) RestartMsg.CloseSafe();
                    RestartMsgThread.Join();
                    Thread.Sleep(RetryWaitInRestart * 3);//delay 3 sec, don't proceed too fast.
                    ProcessStartInfo psi = new ProcessStartInfo(Assembly.GetExecutingAssembly().GetName().CodeBase, "");
                    Process.Start(psi);
                    Process.GetCurrentProcess().Kill();
                    bCancel = true;
                }
                return;
            }

            if (ErrorMsgThread == null)
            {
                ErrorMsgThread = new Thread(ErrorMsgProcess);
                ErrorMsgThread.Start();
            }
            if (RetryNO > RetryMax)
            {
                bCancel = true;
                while (ErrorBox == null)
                    Thread.Sleep(100);
                ErrorBox.Cancel();
                ErrorMsgThread.Join();
                return;
            }
            while (ErrorBox == null)
                Thread.Sleep(100);
            string strErrorCode = Calleno.MMICommon.Dipole.Error.ErrorCodeHelp(uErrorNO);
            string strMsg = ResMap.Lookup("TCP::Retry") + ": " + RetryNO.ToString();
            if (strErrorCode != null)
                strMsg += "\n\n" + strErrorCode + "\n";
            else
                strMsg += String.Format("\n{0}: 0x{1,04:X}\n", ResMap.Lookup("TCP::ErrorCode"), uErrorNO);

            strMsg += "\n" + ResMap.Lookup("TCP::RetryDelay1") + (ResMap.Lookup("TCP::RetryDelay1").Length == 0 ? "" : " ") +
                (RetryWait / 1000) + (ResMap.Lookup("TCP::RetryDelay2").Length == 0 ? "" : " ") + ResMap.Lookup("TCP::RetryDelay2") + "...";

            ErrorBox.SetErrMsg(strMsg);
            Thread.Sleep(RetryWait);
            if (ErrorBox.DialogResult == DialogResult.Cancel)
            {
                ErrorMsgThread.Join();
                NetworkSettingProcess();
            }
            else
                ErrorBox.SetErrMsg(ResMap.Lookup("TCP::Retry") + ": " + RetryNO.ToString() + "\n" + ResMap.Lookup("TCP::Retrying") + "...");
        }

        public static void TCPRetried(string lpFunctionName)
        {
            if (ErrorBox != null)
            {
                ErrorBox.CloseSafe();
                ErrorMsgThread.Join();
                ErrorMsgThread = null;
                ErrorBox.Dispose();
                ErrorBox = null;
                RetryNO = 0;
            }
        }
        public static void TCPRetryResult(bool bSuccess)//for generate install.
        {
            if (RetryNO > 0)
                ServerIsActive = bSuccess;
            if (MMICommon.Frm_Install.bStopRetry && ServerIsActive)
            {
                MMICommon.Frm_Install.bStopRetry = false;
                RetryNO = 0;
                if (RestartMsg != null) RestartMsg.CloseSafe();
                Cnc.Restart(0, 30000, true, true);
            }
        }
        public static void NetworkSettingProcess()
        {
            Thread thdNetworkSetting = new Thread(NetworkSettingDialogShow);
            thdNetworkSetting.Start();
            thdNetworkSetting.Join();
        }

        public static void SetAutoRetry(bool bRet)
        {
            if (bRet)
            {
                AutoRetryCount++;
            }
        }

        static void NetworkSettingDialogShow()
        {
            ClientErrorConf clientConf = new ClientErrorConf();

            clientConf.setPromptMsg(strShowMsg);

            clientConf.GetRetryResultProc = new ClientErrorConf.RegisterGetRetryResult(SetAutoRetry);

            clientConf.Location = new Point(Screen.PrimaryScreen.Bounds.Width / 2 - clientConf.Width / 2,
                Screen.PrimaryScreen.Bounds.Height / 2 - clientConf.Height / 2);
            clientConf.Activate();
            Application.Run(clientConf);
            switch (clientConf.DialogResult)
            {
                case DialogResult.OK:
                    {
                        string RetryPara = AutoRetryCount.ToString();
                        ProcessStartInfo psi = new ProcessStartInfo(Assembly.GetExecutingAssembly().GetName().CodeBase, RetryPara);
                        Process.Start(psi);
                    }
                    break;

            }
            clientConf.Dispose();
            MMICommon.WinApi.CloseHandle(CncMonInstanceHandle);
            Process.GetCurrentProcess().Kill();
        }
        #endregion

        #region CE-CreateEvent
        [DllImport("coredll.dll", SetLastError = true)]
        static extern IntPtr CreateEvent(
            IntPtr lpEventAttributes,
            bool bManualReset,
            bool bInitialState,
            string lpName
        );
        static IntPtr CncMonInstanceHandle = IntPtr.Zero;
        #endregion


        public FrmBackgnd()
        {
            MMICommon.Install_Backup.SB.WriteMsg(40,
                "MMI: FrmBackgnd()");

            MMICommon.Install_Backup.SB.WriteMsg("MMI: Init.MMI_Phase1()");
            MMICommon.Init.MMI_Phase1();

            MMICommon.Install_Backup.SB.WriteMsg("MMI: Frm_PassAP()");
            m_PassBox = new MMICommon.Frm_PassAP();

            m_R5998 = Cnc.PLC.RRegister[5998];
            if (Cnc.State.CncMode == Cnc.ECncMode.ManualDataInput)
            {
                Cnc.AssignMainProgram("MDIBlock", 0, 0);
                if (MMICommon.Machine.isEnableAxesGroup && File.Exists(MMICommon.Paths.CncDir.NC + @"\MDIBlock"))
                {
                    // save cnc coordinate for MDIBlock
                    MMICommon.Machine.AxesGroup.MDIProg2Pos = MMICommon.Utility.SeperateSubFiles(MMICommon.Paths.CncDir.NC + @"\MDIBlock");
                }
            }
            else
            {
                if (Cnc.AutoProgramName.Length == 0)
                {
                    Cnc.AutoProgramName = Cnc.State.CurrentMainProgram;
                }
                else
                {
                    Cnc.AssignMainProgram(Cnc.AutoProgramName, 0, 0);
                }

                if (MMICommon.Machine.isEnableAxesGroup && File.Exists(MMICommon.Paths.CncDir.NC + @"\" + Cnc.State.CurrentMainProgram))
                {
                    // save cnc coordinate for Auto Prog
                    MMICommon.Machine.AxesGroup.AutoProg2Pos = MMICommon.Utility.SeperateSubFiles(MMICommon.Paths.CncDir.NC + @"\" + Cnc.State.CurrentMainProgram);
                }
            }

            String path = "\\DiskC\\CRC_Chk.log";
            if (System.IO.File.Exists(path))
            {
                MMICommon.Tools.Disk.File.CheckAndRemove(path);
                Cnc.PLC.SBit[97] = 0xff;//crc
            }
            InitFenuActionDic();

            MMICommon.Install_Backup.SB.WriteMsg("MMI: InitializeComponent()");
            InitializeComponent();

            MMICommon.Install_Backup.SB.WriteMsg(90,
                "MMI: CreateScreen()");
            CreateScreen();

            if (MMICommon.Machine.Param.TouchType != 9)
            {
                //Touch panel setup.
                MMICommon.WinApi.ShowCursor(false);
            }

            try
            {
                //daylight saving
                MMICommon.Tools.CE.RegKey.StatusDaylightSaving(false);

                if (MMICommon.Platform.isLX)
                {
                    MMICommon.Tools.CE.RegKey.StatusOnTop(false);
                    MMICommon.Tools.CE.RegKey.StatusAutoHide(true);
                }
                else
                {
                    if (!MMICommon.Machine.Param.isTouchEnable && MMICommon.Machine.Param.TouchType != 9)
                    {
                        MMICommon.Tools.CE.Touch.SetCE7_SIP_Auto(false);
                        //touch panel
                        if (MMICommon.Tools.CE.Touch.isExist())
                        {
                            if (MMICommon.Tools.WinOS.Ver >= 6)
                                MMICommon.Tools.CE.Touch.Remove_PMSer();
                            else
                                MMICommon.Tools.CE.Touch.Remove_Dmc9x00();

                            MMICommon.Tools.CE.Touch.Remove_TouchKit();
                        }
                    }
                    else
                    {
                        //SIP+
                        MMICommon.Tools.CE.Touch.SetCE7_SIP_Auto(true);
                        MMICommon.Tools.CE.Touch.ModifyTouchDriverSetting();
                    }
                }
            }
            catch { }

            // Reset screen saver counter: read from system rregsitry
            ScreenSaverSetting = Cnc.Param[3225] * 60;

            if (MMICommon.Platform.is6773)
            {
                string RootDir = MMICommon.Paths.Res.RootDir;
                if (File.Exists(RootDir + @"\Shared\dotnet\susi.dll"))
                {
                    SusiInit();
                }
                else
                {
                    MMICommon.ShowMessageBox.Show(RootDir + @"\Shared\dotnet\susi.dll not Exist!", "CNC Backgnd");
                }
            }

            MMICommon.Init.MMI_Phase2();

            if (MMICommon.Ver.Client() != MMICommon.Ver.Kernel())
                Fbr_FunctionKey_DoAction(this, new ActionEventArgs("POPUPXML_VerConfictWarning.xml_430_300"));
            MMICommon.Init.WriteRegInfo();
            MMICommon.CncEvent.CncParamChanged += new EventHandler(Cnc_OnParamChanged);

            MMICommon.CncEvent.CncResetHappen += new EventHandler(Cnc_OnResetHappen);
            MMICommon.CncEvent.CncModeChanged += new EventHandler(Cnc_OnCncModeChanged);
            MMICommon.CncEvent.CncStatusChanged += new EventHandler(Cnc_OnCncStatusChanged);
        }

        protected override void Dispose( bool disposing )
        {
            MMICommon.WinApi.ShowCursor(true);

            MMICommon.Install_Backup.SB.DeinitMsgQueue();
            Cnc.PLC.RRegister[606] = Cnc.PLC.RRegister[606] & 0x10001000;
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.OCB_Backgnd = new OCBrowser();
            this.tmr_Time = new System.Windows.Forms.Timer();
            this.Fbr_FunctionKey = new Calleno.OpenCNC.Forms.OCFenuBar();
            this.Pan_BackBone = new System.Windows.Forms.Panel();
            this.tmr_300ms = new System.Windows.Forms.Timer();
            this.tmr_50ms = new System.Windows.Forms.Timer();
            this.Frm_ScreenSaver = new Form();
            this.Controls.Add(this.OCB_Backgnd);
            OCB_Backgnd.HStretch = MMICommon.MMIConfig.LayoutHStretch;
            OCB_Backgnd.VStretch = MMICommon.MMIConfig.LayoutVStretch;
            
            MMICommon.CustomApi.PanelRectangle rect = MMICommon.CustomApi.GetPanelRectangle(@"\Common\AppData\Backgnd.xml", "Pan_Backgnd");
            if (rect.DataValid)
            {
                OCB_Backgnd.Location = new Point((int)(rect.Left * MMICommon.MMIConfig.LayoutHStretch), (int)(rect.Top * MMICommon.MMIConfig.LayoutVStretch));
                OCB_Backgnd.Size = new Size((int)(rect.Width * MMICommon.MMIConfig.LayoutHStretch), (int)(rect.Height * MMICommon.MMIConfig.LayoutVStretch));
                OCB_Backgnd.BorderStyle = rect.PanelBorder;
            }
            else
            {
                OCB_Backgnd.Location = new Point(0, 0);
                OCB_Backgnd.Size = new Size((int)(800 * MMICommon.MMIConfig.LayoutHStretch), (int)(550 * MMICommon.MMIConfig.LayoutVStretch));
                OCB_Backgnd.BorderStyle = BorderStyle.Fixed3D;
            }
            this.OCB_Backgnd.DoAction += new OCBrowser.DoActionEventHandler(this.OCB_Backgnd_DoAction);
            this.OCB_Backgnd.Text = "Backgnd Browser";
            MMICommon.CustomApi.OCB_Backgnd = this.OCB_Backgnd;

            rect = MMICommon.CustomApi.GetPanelRectangle(@"\Common\AppData\Backgnd.xml", "Pan_BackBone");
            if (rect.DataValid)
            {
                this.Pan_BackBone.Location = new Point((int)(rect.Left * MMICommon.MMIConfig.LayoutHStretch), (int)(rect.Top * MMICommon.MMIConfig.LayoutVStretch));
                this.Pan_BackBone.Size = new Size((int)(rect.Width * MMICommon.MMIConfig.LayoutHStretch), (int)(rect.Height * MMICommon.MMIConfig.LayoutVStretch));
            }
            else
            {
                this.Pan_BackBone.Location = new Point(1, 21);
                this.Pan_BackBone.Size = new Size(798, 478);
            }

            rect = MMICommon.CustomApi.GetPanelRectangle(@"\Common\AppData\Backgnd.xml", "Pan_FenuBar");            
            if (rect.DataValid)
            {
                this.Fbr_FunctionKey.Location = new Point((int)(rect.Left * MMICommon.MMIConfig.LayoutHStretch), (int)(rect.Top * MMICommon.MMIConfig.LayoutVStretch));
                this.Fbr_FunctionKey.Size = new Size((int)(rect.Width * MMICommon.MMIConfig.LayoutHStretch), (int)(rect.Height * MMICommon.MMIConfig.LayoutVStretch));
            }
            else
            {
                this.Fbr_FunctionKey.Location = new Point(0, 550);
                this.Fbr_FunctionKey.Size = new Size(800, 45);
            }
            this.Fbr_FunctionKey.Font = new Font(MMICommon.MMIConfig.DefAppFontType, (float)(MMICommon.MMIConfig.nFenubarFontSize * MMICommon.MMIConfig.FontStretch), System.Drawing.FontStyle.Regular);
            this.Fbr_FunctionKey.Text = "ocFenuBar1";
            this.Fbr_FunctionKey.DoAction += new OCFenuBar.DoActionEventHandler(this.Fbr_FunctionKey_DoAction);
            this.Fbr_FunctionKey.GotFocus += new EventHandler(Fbr_GotFocus);            
            this.tmr_Time.Interval = 1000;
            this.tmr_Time.Tick += new EventHandler(this.tmr_Time_Tick);
            this.tmr_300ms.Interval = 300;
            this.tmr_300ms.Tick += new EventHandler(tmr_300ms_Tick);
            this.tmr_50ms.Interval = 50;
            this.tmr_50ms.Tick += new EventHandler(tmr_50ms_Tick);

            if (MMICommon.Machine.Param.ScrResolution > 1)
                this.ClientSize = new System.Drawing.Size(1024, 768);
            else
                this.ClientSize = new System.Drawing.Size(800, 600);
            this.Frm_ScreenSaver.FormBorderStyle = FormBorderStyle.None;
            this.Frm_ScreenSaver.Location = new Point(Screen.PrimaryScreen.Bounds.X, Screen.PrimaryScreen.Bounds.Y);
            this.Frm_ScreenSaver.Size = new Size(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
            this.Frm_ScreenSaver.BackColor = Color.Black;
            this.Frm_ScreenSaver.Visible = false;
            this.KeyPreview = true;
            this.KeyDown += new KeyEventHandler(Fbr_KeyDown);
            this.KeyUp += new KeyEventHandler(Fbr_KeyUp);
            this.Controls.Add(this.Fbr_FunctionKey);            
            this.FormBorderStyle = FormBorderStyle.None;
            this.Text = "CNC Monitor";
            this.Load += new EventHandler(FrmBackgnd_Load);
        }

        void Fbr_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Escape && ((int)e.KeyCode < 112 || (int)e.KeyCode > 123))
                return;

            Fbr_FunctionKey.SendKeyDown(e.KeyCode);
        }

        void Fbr_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Escape && ((int)e.KeyCode < 112 || (int)e.KeyCode > 123))
                return;

            Fbr_FunctionKey.SendKeyUp(e.KeyCode);
        }

        void Fbr_GotFocus(object sender, EventArgs e)
        {
            if (ActivePanel != null)
            {
                ActivePanel.SetChildFocus();
            }
        }

        /// <summary>
        /// Fenu setting depend on 8 key or 5key, machine type, CE or ARM.
        /// </summary>
        void DealWithFenubar()
        {
            string fileName = "CncFenu.xml";
            if (MMICommon.Machine.is8KeyFenu)
            {
                this.Fbr_FunctionKey.NumOfButton = 8;
            }
            else
            {
                this.Fbr_FunctionKey.NumOfButton = 5;
                fileName = "CncFenu5.xml";
            }

            this.Fbr_FunctionKey.FenuXML = MMICommon.Paths.Res.RePath(@"\Common\" + fileName);

            Attach_and_Modify_Fbr(fileName);

            //config special Btn
            CheckisShowHSHP();
            CheckMachineModelConfig();
            ChangeBtnStateDependentOnModeAndStatus();
            changeToolManagBtn();
            changeSetToolLengthBtn();
            changeGaugeZTeachBtn();
            changeRestartCNCBtn();
            SetFenubarProperty();
        }

        void Attach_and_Modify_Fbr(string mainFenubar)
        {
            String root, fenuScriptsPath, fenuModifyPath, custFenuScriptsPath, custFenuModifyPath;
            for (int i = 0; i < MMICommon.Paths.Res.Prd.Roots.Count; i++)
            {
                root = MMICommon.Paths.Res.Prd.Roots[i] + @"\" + "Common";
                fenuScriptsPath = root + @"\" + @"StandardFenu\AttachFenu";
                fenuModifyPath = root + @"\" + @"StandardFenu\ModifyFenu";
                AddExtFenuDir(fenuScriptsPath, false);
                AddExtFenuDir(fenuModifyPath, true);
            }
            root = MMICommon.Paths.Res.Maker.Common;
            fenuScriptsPath = root + @"\" + @"StandardFenu\AttachFenu";
            fenuModifyPath = root + @"\" + @"StandardFenu\ModifyFenu";
            custFenuScriptsPath = root + @"\" + @"CustomFenu\AttachFenu";
            custFenuModifyPath = root + @"\" + @"CustomFenu\ModifyFenu";

            String fenuFile = "Cus" + mainFenubar;
            if (File.Exists(root + @"\" + fenuFile))
            {
                this.Fbr_FunctionKey.addExtendFenu(root + @"\" + fenuFile, false);
                this.Fbr_FunctionKey.Button["main.CusF3"].Enabled = true;
                this.Fbr_FunctionKey.Button["main.CusF3"].Visible = true;
            }

            AddExtFenuDir(fenuScriptsPath, false);
            AddExtFenuDir(fenuModifyPath, true);
            AddExtFenuDir(custFenuScriptsPath, false);
            AddExtFenuDir(custFenuModifyPath, true);
        }

        void AddExtFenuDir(String fenuDir, bool isModify)
        {
            if (Directory.Exists(fenuDir))
            {
                String[] fileList = Directory.GetFiles(fenuDir);
                for (int i = 0; i < fileList.Length; i++)
                {
                    if (MMICommon.Tools.Str.Equ(MMICommon.Tools.Disk.File.Ext(fileList[i]), ".xml", true))
                    {
                        this.Fbr_FunctionKey.addExtendFenu(fileList[i], isModify);
                    }
                }
            }
        }



        void changeToolManagBtn()
        {
            bool enableBtn = (bool)MMICommon.Machine.Param.isToolMgrEnable;
            this.Fbr_FunctionKey.Button["ToolManagement"].Enabled = enableBtn;            
        }

        void changeSetToolLengthBtn()
        {
            bool enableBtn = (bool)MMICommon.Machine.Param.isSetToolLengthEnable;
            if (MMICommon.Machine.isLathe)
            {
                this.Fbr_FunctionKey.Button["SetToolLength"].Enabled = enableBtn;
            }
        }
        void changeGaugeZTeachBtn()
        {
            bool enableBtn = (bool)MMICommon.Machine.isEnable5Axes;
            if (MMICommon.Machine.isMill)
            {
                this.Fbr_FunctionKey.Button["GaugeZTeach"].Visible = enableBtn;
            }
        }
        void changeRestartCNCBtn()
        {
            bool bRestartCNC = (!MMICommon.Platform.isARM);
            this.Fbr_FunctionKey.Button["RestartCNC"].Visible = bRestartCNC;
        }


        void CheckMachineModelConfig()
        {
            if (MMICommon.Machine.isNewMMI)
            {
                this.Fbr_FunctionKey.Button["Oscillograph"].Visible = false;
            }
        }
        void CheckisShowHSHP()
        {
            if (!MMICommon.Machine.isMill)
            {
                this.Fbr_FunctionKey.Button["ParameterNext.HSHPSetting"].Visible = false;
                this.Fbr_FunctionKey.Button["ParameterNext.HSHPSetting"].Enabled = false;
            }
        }

        void SetFenubarProperty()
        {
            if (MMICommon.MMIConfig.FenubarAlignment.Length > 0)
            {
                if (MMICommon.Utility.isPositiveInt(MMICommon.MMIConfig.FenubarAlignment))
                    Fbr_FunctionKey.Alignment = Convert.ToInt32(MMICommon.MMIConfig.FenubarAlignment);
            }

            if (MMICommon.MMIConfig.FenubarButton3D == "TRUE")
                Fbr_FunctionKey.Button3D = true;
            else if (MMICommon.MMIConfig.FenubarButton3D == "FALSE")
                Fbr_FunctionKey.Button3D = false;

            if (MMICommon.MMIConfig.FenubarLevel3D.Length > 0)
            {
                if (MMICommon.Utility.isPositiveInt(MMICommon.MMIConfig.FenubarLevel3D))
                    Fbr_FunctionKey.Level3D = Convert.ToInt32(MMICommon.MMIConfig.FenubarLevel3D);
            }

            if (MMICommon.MMIConfig.FenubarNoFunc == "TRUE")
                Fbr_FunctionKey.NoFunc = true;
            else if (MMICommon.MMIConfig.FenubarNoFunc == "FALSE")
                Fbr_FunctionKey.NoFunc = false;

            if (MMICommon.MMIConfig.FenubarNoLR == "TRUE")
                Fbr_FunctionKey.NoLR = true;
            else if (MMICommon.MMIConfig.FenubarNoLR == "FALSE")
                Fbr_FunctionKey.NoLR = false;

            if (MMICommon.MMIConfig.FenubarBigLR == "TRUE")
                Fbr_FunctionKey.BigLR = true;
            else if (MMICommon.MMIConfig.FenubarBigLR == "FALSE")
                Fbr_FunctionKey.BigLR = false;

            if (MMICommon.MMIConfig.FenubarTextOverPic == "TRUE")
                Fbr_FunctionKey.TextOverPic = true;
            else if (MMICommon.MMIConfig.FenubarTextOverPic == "FALSE")
                Fbr_FunctionKey.TextOverPic = false;
        }

        void CreateScreen()
        {
            if (Cnc.RegistryVar.RegistryVersion == 0)
            {
                Cnc.RegistryVar[4001] = 16711935;//0xFF00FF
                Cnc.RegistryVar[4002] = 16776960;//0xFFFF00
            }

            m_BackgndActionList.Load_Backgnd_File(MMICommon.Paths.Res.RePath(@"\Common\AppData\Backgnd.xml"));
            m_BackgndActionList.DoFenuAction += new BackgndActionList.DoFenuActionHandler(Fbr_FunctionKey_DoAction);
            m_MMIState.DoFenuAction += new MMIState.DoFenuActionHandler(Fbr_FunctionKey_DoAction);
            m_MMIState.DoChangeFenu += new MMIState.DoChangeFenuEventHandler(FenuLinkChange);

            DealWithFenubar();

            this.KeyDown += new KeyEventHandler(MMICommon.MMIApi.CaptureForm_KeyDown);         
            this.KeyDown += new KeyEventHandler(Fbr_FunctionKey_KeyDown);

            this.KeyUp += new KeyEventHandler(MMICommon.MMIApi.CaptureForm_KeyUp);
            this.KeyUp += new KeyEventHandler(Fbr_FunctionKey_KeyUp);            
            this.Fbr_FunctionKey.BringToFront();
            MMICommon.CustomApi.Fbr_FunctionKey = this.Fbr_FunctionKey;

            this.m_ScreenManager = new ScreenManager(Pan_BackBone);
            this.m_ScreenManager.DoPutHint += new ScreenManager.DoPutHintEventHandler(this.PutHint);
            this.m_ScreenManager.DoReadInput += new ScreenManager.DoReadInputHandler(this.ReadInputLine);
            this.m_ScreenManager.DoChangeFenu += new ScreenManager.DoChangeFenuEventHandler(this.FenuLinkChange);
            this.m_ScreenManager.DoChangeFenuButton += new ScreenManager.DoChangeFenuButtonEventHandler(this.FenuButtonChange);
            this.m_ScreenManager.DoShowHelp += new ScreenManager.DoShowHelpEventHandler(this.ShowHelp);
            this.m_ScreenManager.DoBrowserAction += new ScreenManager.DoBrowserActionEventHandler(this.Fbr_FunctionKey_DoAction);
            this.m_ScreenManager.ActiveScreenChanged += new ScreenManager.ActiveScreenChangedHandler(this.ScreenMgr_ActiveScreenChanged);

            // Popup window Monitor MPG-Shift

            this.m_PopupMPG = new ScrPopupMPG();
            this.m_PopupMPG.Location = new Point((int)(100 * MMICommon.MMIConfig.LayoutHStretch), (int)(150 * MMICommon.MMIConfig.LayoutHStretch));
            this.m_PopupMPG.Size = new Size((int)(300 * MMICommon.MMIConfig.LayoutHStretch), (int)(200 * MMICommon.MMIConfig.LayoutHStretch));
            this.m_PopupMPG.Parent = this;
            this.m_PopupMPG.DoExitScreen += new ScreenBase.DoExitScreenEventHandler(this.PopupMessageClose);
            this.m_PopupMPG.Visible = false;

            this.m_PassBox.Parent = this;
            this.m_PassBox.DoChangeFenu += new ScreenBase.DoChangeFenuEventHandler(this.FenuLinkChange);

            //screensaver
            this.KeyDown += new KeyEventHandler(Frm_ScreenSaver_KeyDown);
            this.Frm_ScreenSaver.KeyDown += new KeyEventHandler(Frm_ScreenSaver_KeyDown);
            this.Frm_ScreenSaver.MouseMove += new MouseEventHandler(Frm_ScreenSaver_MouseMove);

            this.Frm_ScreenSaver.LostFocus += new EventHandler(Frm_ScreenSaver_LostFocus);
            this.Frm_ScreenSaver.Deactivate += new EventHandler(Frm_ScreenSaver_Deactivate);

            MMI_MessageBox.MouseHandlerProc = new CustomApi.MouseHandler(ScreenSaver_MouseAndKeyHandle);
            MMI_MessageBox.KeyHandlerProc = new CustomApi.KeyHandler(ScreenSaver_MouseAndKeyHandle);
            InputBox.MouseHandlerProc = new CustomApi.MouseHandler(ScreenSaver_MouseAndKeyHandle);
            InputBox.KeyHandlerProc = new CustomApi.KeyHandler(ScreenSaver_MouseAndKeyHandle);

            this.m_ScreenManager.AddScreen(new Scr_FeatureCoordinate(), this);
            this.m_ScreenManager.AddScreen(new Scr_PosCoord(), this);
            this.m_ScreenManager.AddScreen(new Scr_WorkPiece(), this);
            this.m_ScreenManager.AddScreen(new Scr_AutoCenter(), this);
            this.m_ScreenManager.AddScreen(new Scr_AutoTool(), this);
            this.m_ScreenManager.AddScreen(new Scr_ToolManagement(), this);
            this.m_ScreenManager.AddScreen(new Scr_Monitor(), this);
            this.m_ScreenManager.AddScreen(new ScrTxtEditor(), this);
            this.m_ScreenManager.AddScreen(new Scr_FileMgr(), this);
            this.m_ScreenManager.AddScreen(new Scr_Simu(), this);
            this.m_ScreenManager.AddScreen(new ScrParam(), this);
            this.m_ScreenManager.AddScreen(new Scr_ClientConf(), this);
            this.m_ScreenManager.AddScreen(new Scr_ServerConf(), this);
            this.m_ScreenManager.AddScreen(new Scr_HSHPParameter(), this);
            this.m_ScreenManager.AddScreen(new Scr_HSHPQuickParameter(), this);

            this.m_ScreenManager.AddScreen(new ScrDiagnostic(), this);
            this.m_ScreenManager.AddScreen(new ScrAlarm(), this);
            this.m_ScreenManager.AddScreen(new Scr_SetSysParam(), this);
            this.m_ScreenManager.AddScreen(new Scr_History(), this);
            this.m_ScreenManager.AddScreen(new Scr_SystemInfo(), this);
			this.m_ScreenManager.AddScreen(new Scr_Ladder(), this);
            if (MMICommon.Machine.isSerialServo)
            {
                this.m_ScreenManager.AddScreen(new Scr_SerialTunning(), this);
                this.m_ScreenManager.AddScreen(new Scr_STAutoTune(), this);
                this.m_ScreenManager.AddScreen(new Scr_AbsoluteSetting(), this);
            }
            this.m_ScreenManager.AddScrCustomXML(new Scr_CustomXml(), this);

            if (MMICommon.MMIConfig.PopupScreenPosType == MMICommon.MMIConfig.EPopupScreenPosType.BackBone)
            {
                BackBoneShiftLeft = this.Pan_BackBone.Left;
                BackBoneShiftTop = this.Pan_BackBone.Top;
            }
            this.m_ScreenManager.AddScrPopupCustomXML(new ScrPopupCustomXML(), this);
            this.m_ScreenManager.AddPopupScreen(new Scr_MDI(), this,
                MMICommon.Tools.MMIRelay.Point(
                    this.BackBoneShiftLeft + 195,
                    this.BackBoneShiftTop + 100),
                MMICommon.Tools.MMIRelay.Size(
                    410,
                    320));
            this.m_ScreenManager.AddPopupScreen(new Scr_WorkRecord(), this,
                MMICommon.Tools.MMIRelay.Point(
                    this.BackBoneShiftLeft + 25,
                    this.BackBoneShiftTop + 20),
                MMICommon.Tools.MMIRelay.Size(
                    730,
                    400));
            this.m_ScreenManager.AddPopupScreen(new Scr_FileSel(), this,
                MMICommon.Tools.MMIRelay.Point(
                    this.BackBoneShiftLeft + 50,
                    this.BackBoneShiftTop + 5),
                MMICommon.Tools.MMIRelay.Size(
                    700,
                    455));
            this.m_ScreenManager.AddPopupScreen(new Scr_About(), this,
                MMICommon.Tools.MMIRelay.Point(
                    this.BackBoneShiftLeft + 195,
                    this.BackBoneShiftTop + 100),
                MMICommon.Tools.MMIRelay.Size(
                    450,
                    385));

            this.m_ScreenManager.AddPopupScreen(new Scr_SimuParam(), this,
                MMICommon.Tools.MMIRelay.Point(
                    (int)(Pan_BackBone.Left + (this.Pan_BackBone.Width - (int)(640 * (MMICommon.MMIConfig.ScreenStretchType == MMICommon.MMIConfig.EScreenStretchType.OCGraphic ? MMICommon.MMIConfig.ScreenHStretch : MMICommon.MMIConfig.LayoutHStretch))) / 2),
                    (int)(Pan_BackBone.Top + (Pan_BackBone.Height - (int)(420 * (MMICommon.MMIConfig.ScreenStretchType == MMICommon.MMIConfig.EScreenStretchType.OCGraphic ? MMICommon.MMIConfig.ScreenVStretch : MMICommon.MMIConfig.LayoutVStretch))) / 2)),
                MMICommon.Tools.MMIRelay.Size(640, 420));

            this.m_ScreenManager.PluginLoad(this);

            if (this.m_ScreenManager.PluginExits("CustomHomePage"))
                Fbr_FunctionKey_DoAction(this, new ActionEventArgs("CUSTOMPLUGIN_CustomHomePage"));
            else if (System.IO.File.Exists(MMICommon.Paths.Res.RePath(@"\Common\AppData\MainF3.xml")))
                Fbr_FunctionKey_DoAction(this, new ActionEventArgs("CUSTOMXML_MainF3.xml"));
            else
                Fbr_FunctionKey_DoAction(this, new ActionEventArgs("ShowMenuMachine"));

            this.m_ScreenManager.AddPopupScreen(new ScrPopupAlarm(), this,
                new Point((int)(100 * MMICommon.MMIConfig.LayoutHStretch), (int)(150 * MMICommon.MMIConfig.LayoutVStretch)),
                new Size((int)(600 * MMICommon.MMIConfig.LayoutHStretch), (int)(194 * MMICommon.MMIConfig.LayoutVStretch)));
        }

        private void ScreenMgr_ActiveScreenChanged(ScreenBase NewScreen)
        {
            if (NewScreen != null)
            {
                ActivePanelBak = ActivePanel;
                ActivePanel = NewScreen;
            }
        }

        void Frm_ScreenSaver_MouseMove(object sender, MouseEventArgs e)
        {
            ScreenSaver_MouseMove(sender, e);
        }

        void Frm_ScreenSaver_KeyDown(object sender, KeyEventArgs e)
        {
            ScreenSaver_MouseAndKeyHandle();
        }

        void Frm_ScreenSaver_LostFocus(object sender, EventArgs e)
        {
            ScreenSaver_MouseAndKeyHandle();
        }

        void Frm_ScreenSaver_Deactivate(object sender, EventArgs e)
        {
            ScreenSaver_MouseAndKeyHandle();
        }

        void Frm_SoftPanel_DoFrmDeactive(object sender, EventArgs e)
        {
            this.Focus();
        }

        static void Main(string[] args)
        {
            int ERROR_ALREADY_EXISTS = 183;
            if (args.Length < 2 || Utility.IntParse(args[1]) == 0)
            {
                int retry = 0;
                int iLastError;
                do
                {
                    retry++;
                    if (retry > 5)
                    {
                        return;
                    }
                    if (retry > 1)
                        System.Threading.Thread.Sleep(1000);//delay 1 sec, or CreateEvent will be retriggered

                    CncMonInstanceHandle = CreateEvent(IntPtr.Zero, false, false, "CncMon");
                    iLastError = Marshal.GetLastWin32Error();
                } while (iLastError == ERROR_ALREADY_EXISTS);
            }

            CncSetting.StartUp = false;
            MMICommon.Install_Backup.SB.InitMsgQueue();
            MMICommon.Install_Backup.SB.WriteMsg(
                30,
                "MMI: StartUp");

            MMICommon.Init.DelStdFilesInOCRes();

            if (Scr_ClientConf.ConfigFile.GetConfigNodeValue("TransferMode") != "0")
            {
                if (args.Length > 0)
                    OcApiTCP.RetriedTime = (uint)Utility.IntParse(args[0]);

                MMICommon.Install_Backup.SB.WriteMsg("MMI: InitDipole");
                InitDipole();
            }

            MMICommon.Install_Backup.SB.WriteMsg("MMI: LoadKernelServerConfig");
            LoadKernelServerConfig();

            if (!OcApiTCP.IsTCPMode() && File.Exists(MMICommon.Paths.Dir.UserTmp + @"\StartInstall.txt"))
                RecoverSysDataInstall();

            MMICommon.Install_Backup.SB.WriteMsg("MMI: Run()");
            // Post open log
            Cnc.OPLogPost(0x1002, 0);

            Application.Run(new FrmBackgnd());

            // Post quit log
            Cnc.OPLogPost(0x1003, 0);

            MMICommon.WinApi.CloseHandle(CncMonInstanceHandle);
        }

        static void InitDipole()
        {
            // Remove old setting !!!!!!!!!!!!!
            String LegacyPath = @"\DiskC\OCRes\Common\DipoleSettings.old";
            MMICommon.Tools.Disk.File.CheckAndRemove(LegacyPath);
            System.Diagnostics.Debug.WriteLine("MMICommon.Auto DipoleSettings removed!");

            OcApiTCP.TInitialErrorCode nResult = OcApiTCP.InitOcFormLibrary();

            if (nResult != 0)
            {
                // 2009/03/25 For loading Resource File directly after font setup.
                if (System.Globalization.CultureInfo.CurrentUICulture.LCID == 1028)
                    ResMap.Locale = 1;
                else if (System.Globalization.CultureInfo.CurrentUICulture.LCID == 2052)
                    ResMap.Locale = 119;
                else
                    ResMap.Locale = 0;
                
                if (nResult == Calleno.OpenCNC.OcApiTCP.TInitialErrorCode.FIND_FAIL)
                {
                    strShowMsg = "Hint:" + ResMap.Lookup("TCP::Hint::FindFailMsg") + Scr_ClientConf.ConfigFile.GetConfigNodeValue("SerialNo") + ResMap.Lookup("TCP::Hint::FindAnotherCnc");
                }
                else if (nResult == Calleno.OpenCNC.OcApiTCP.TInitialErrorCode.RECEIVE_TIMEOUT)
                {
                    strShowMsg = "Hint:" + ResMap.Lookup("TCP::Hint::FindFailMsg") + Scr_ClientConf.ConfigFile.GetConfigNodeValue("SerialNo");
                }
                else if (nResult == Calleno.OpenCNC.OcApiTCP.TInitialErrorCode.CANCEL)
                {
                    strShowMsg = "Hint:" + ResMap.Lookup("TCP::Hint::UserCancelAutoConnet");
                }
                else if (nResult == Calleno.OpenCNC.OcApiTCP.TInitialErrorCode.OVERTIMES)
                {
                    strShowMsg = "Hint:" + ResMap.Lookup("TCP::Hint::SearchTimeout");
                }
                else if (nResult == Calleno.OpenCNC.OcApiTCP.TInitialErrorCode.DELAYTIME_INCORRECT)
                {
                    strShowMsg = "Hint:" + ResMap.Lookup("TCP::Hint::DelayTimeFail");
                }
                else if (Scr_ClientConf.ConfigFile.GetConfigNodeValue("TransferMode") == "1")
                {
                    strShowMsg = "Hint:" + ResMap.Lookup("TCP::Hint::IPConnectFail");
                }
                else
                {
                    strShowMsg = "Hint:" + ResMap.Lookup("TCP::KernelError");
                }

                NetworkSettingDialogShow();
            }

            AutoRetryCount = 0;
            LoadNetworkConfig();
            OcApiTCP.TCPRetrying += new OcApiTCP.RetryingEventHandler(TCPRetrying);
            OcApiTCP.TCPRetried += new OcApiTCP.RetriedEventHandler(TCPRetried);
            OcApiTCP.TCPConfirmRetry += new OcApiTCP.ConfirmRetryEventHandler(TCPRetryResult);//for generate install.
        }

        // Copies the system data saved before an install back to its place.
        static void RecoverSysDataInstall()
        {
            ThreadWithMessage startMsg = new ThreadWithMessage("Install SysData", "Start Re-Install SysData...");
            Thread startMsgThread = new Thread(new ThreadStart(startMsg.ThreadProc));
            startMsgThread.Start();

            string tmpDir = MMICommon.Paths.Dir.UserTmp;
            string ncFilesDir = MMICommon.Paths.Dir.UserTmp + @"\NcFiles";
            string macroDir = MMICommon.Paths.Dir.UserTmp + @"\Macro";
            string errMsg = "";

            string copyErr = CopyBackDir(macroDir, MMICommon.Paths.Dir.Macro, "Copy File Fail in Macro");
            if (copyErr.Length > 0)
                errMsg = copyErr;

            copyErr = CopyBackDir(ncFilesDir, MMICommon.Paths.CncDir.NC, "Copy File Fail in NCFile");
            if (copyErr.Length > 0)
                errMsg = copyErr;

            if (startMsgThread != null)
                startMsgThread.Abort();

            ThreadWithMessage resultMsg;
            if (errMsg.Length == 0)
                resultMsg = new ThreadWithMessage("Re-Install Finish", "Re-Install SysData Success.");
            else
                resultMsg = new ThreadWithMessage("Re-Install Fail", errMsg);

            Thread resultMsgThread = new Thread(new ThreadStart(resultMsg.ThreadProc));
            resultMsgThread.Start();
            Thread.Sleep(3000);
            resultMsgThread.Abort();

            if (errMsg.Length == 0)
                MMICommon.Tools.Disk.Dir.CheckAndRemove(tmpDir);
        }

        static string CopyBackDir(string srcDir, string dstDir, string failMsg)
        {
            if (!Directory.Exists(srcDir))
                return "";

            List<string> fileList = new List<string>();
            DirectoryInfo srcInfo = new DirectoryInfo(srcDir);
            foreach (FileInfo fi in srcInfo.GetFiles("*"))
            {
                fileList.Add(srcDir + @"\" + fi.Name);
            }

            if (MMICommon.Tools.Disk.GetSize(srcDir) > MMICommon.Tools.Disk.GetFreeSpace(dstDir))
                return "Disk is Full";

            if (!MMICommon.FileUtilities.FileCopyBox.ListCopyTo(fileList, dstDir, true, true))
                return failMsg;

            return "";
        }

        private void OCB_Backgnd_DoAction(object sender, ActionEventArgs e)
        {
            Fbr_FunctionKey_DoAction(this, e);
        }

        #region Timer Tick Event Functions

        private void FrmBackgnd_Load(object sender, EventArgs e)
        {
            short checkpoint = 0;
            bool bShowSorryMessage = false;
            try
            {
                MMICommon.Install_Backup.SB.WriteMsg("MMI: LoadPage()");
                this.OCB_Backgnd.LoadPage(MMICommon.Paths.Res.RePath(@"\Common\AppData\Backgnd.xml"), true);
                checkpoint = 1;

                MMICommon.Install_Backup.SB.WriteMsg("MMI: InitDipoleStatus()");
                InitDipoleStatus();
                checkpoint = 2;
                MMICommon.Install_Backup.SB.WriteMsg(98,
                    "MMI: InitFenuButtonStatus()");
                InitFenuButtonStatus();//Just do it once, when open cncmon.exe
                checkpoint = 3;
                MMICommon.Install_Backup.SB.WriteMsg("MMI: Cnc_Event");
                Cnc_OnCncModeChanged(this, null);
                Cnc_OnCncStatusChanged(this, null);
                Cnc_OnParamChanged(this, null);
                Cnc_OnResetHappen(this, null);

                checkpoint = 4;
                this.tmr_Time.Enabled = true;
                this.tmr_300ms.Enabled = true;
                this.tmr_50ms.Enabled = true;

                MMICommon.Install_Backup.SB.WriteMsg("MMI: NcStartControlSystem()");
                Cnc.NcStartControlSystem();
                checkpoint = 5;

                MMICommon.Install_Backup.SB.WriteMsg("*");
                if (MMICommon.Install_Backup.Upgrade.NeedReboot())
                {
                    checkpoint = 6;
                    MMICommon.frmReboot rf = new MMICommon.frmReboot();

                    rf.Visible = true;
                    rf.TopMost = true;
                    rf.Show();
                }
                checkpoint = 7;
            }
            catch
            {
                bShowSorryMessage = true;
            }

            if (MMICommon.Platform.isARM && !ImageWatchDogExist())
            {
                bShowSorryMessage = false;
                MMICommon.Err.Show(MMICommon.Err.Status.Alert, MMICommon.Err.Code.CurrupBootPartition, "");
            }

            if (bShowSorryMessage)
            {
                MMICommon.Err.Show(
                    MMICommon.Err.Status.Alert,
                    MMICommon.Err.Code.Unknown,
                    checkpoint.ToString("D4"));
            }
        }

        bool ImageWatchDogExist()
        {
            OpenNETCF.Win32.RegistryKey key =
                OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Calleno", true);
            
            if (key.GetValue("ImageWatchDog") == null)
            {
                return false;
            }

            return true;
        }

        void InitDipoleStatus()
        {
            String srcIP = "";
            if (OcApiTCP.IsTCPMode(ref srcIP))
            {
                this.OCB_Backgnd.ComponentProperty["Tcp_Mode.Caption"] = ResMap.Lookup("TCP::ConnectTo") + "\n" + srcIP;
            }
            else
            {
                this.OCB_Backgnd.ComponentProperty["Tcp_Mode.Visible"] = "False";
            }
        }

        void InitFenuButtonStatus()
        {
            // If the machine is lathe then the autotool function is not available        
            this.Fbr_FunctionKey.Button["AutoTool"].Visible = (MMICommon.Machine.isMill || MMICommon.Machine.isGG);            
            this.Fbr_FunctionKey.Button["SystemManager"].Enabled = (bool)MMICommon.Machine.Param.isSysMgrVisible;
            this.Fbr_FunctionKey.Button["WorkPiece"].Enabled = (bool)MMICommon.Machine.Param.isSetWorkPieceCoordVisible;
            this.Fbr_FunctionKey.Button["TouchAdjust"].Enabled = (bool)MMICommon.Machine.Param.isTouchEnable;
            bool bEnable = (Cnc.OptionProtect.isOptionEnabled(13) == 1);
            this.Fbr_FunctionKey.Button["FeatureCoord"].Enabled = bEnable;
            this.Fbr_FunctionKey.Button["FiveAxes"].Visible = bEnable;

            bEnable = (MMICommon.Machine.isSerialServo);
            this.Fbr_FunctionKey.Button["SerialTunning"].Visible = bEnable;
            this.Fbr_FunctionKey.Button["SerialTunning"].Enabled = false;
            this.Fbr_FunctionKey.Button["MPGShift"].Visible = MMICommon.Machine.MPGShiftUsable;
            this.Fbr_FunctionKey.Button["KernelServSet"].Visible = File.Exists(@"\DiskC\Shared\DOTNET\OCAPIServer_WinCE.exe");
        }

        void setScreenHide(ScreenBase screen)
        {
            if (screen != null)
                screen.setScreenHide(screen);
        }

        void setScreenFront(ScreenBase screen)
        {
            if (screen != null)
                screen.setScreenFront(screen);
        }

        void DoShow(ScreenBase screen)
        {
            if (screen != null)
            {
                screen.setScreenShow(screen);
            }
        }

        private void Fbr_FunctionKey_DoAction(object sender, ActionEventArgs e)
        {
            String returnVal, subString;
			if (!String.IsNullOrEmpty(e.Action))
			{
				MMICommon.Log.PostActionLog(e.Action);
			}

            if (e.Action.StartsWith("PutMainTitle_"))
            {
                subString = e.Action.Substring("PutMainTitle_".Length);
                PutMainTitle(subString);
                return;
            }
            else if (MMICommon.MMIApi.SystemStatus > 0)
            {
                // DoUseTimeInput
                if (e.Action != "DoUseTimeInput")
                {
                    this.Fbr_FunctionKey.LinkTo("UseTimePassword");
                    return;
                }
            }
            else if (e.Action.StartsWith("DoSelectFile_"))
            {
                MMICommon.MMIApi.SelectMainProgram(e.Action.Substring("DoSelectFile_".Length));
                return;
            }
            else if (e.Action.IndexOf("AssignEditFileToMainProg_") >= 0)
            {
                MMICommon.MMIApi.SelectMainProgram(e.Action.Substring("AssignEditFileToMainProg_".Length));
                return;
            }
            else if (e.Action.StartsWith("ShowHelpWindow") && ActivePanel != null)
            {
                if (e.Action.StartsWith("ShowHelpWindow_"))
                {
                    subString = e.Action.Substring("ShowHelpWindow_".Length);
                    ActivePanel.RaiseShowHelp(ActivePanel, new ScreenBase.CncHelpEventArgs(subString, ""));
                }
                else
                {
                    KeyEventArgs kargs = new KeyEventArgs(Keys.F9);
                    ActivePanel.ScreenKeyDown(sender, kargs);
                }
            }

            returnVal = MMICommon.CustomApi.ProcessCustomAction(ActivePanel, e.Action, new object[] { this.OCB_Backgnd });

            if (returnVal == "RollBackFenu")
            {
                RollBackFenu = true;
                return;
            }
            else if (returnVal.Length == 0)
            {
                return;
            }

            String[] arrayOfCommands = returnVal.Split(";".ToCharArray());
            foreach (String cmd in arrayOfCommands)
            {
                bool bProcess = false;

                m_ScreenManager.ProcessAction(cmd, ref bProcess);
                if (bProcess)
                {
                    if (m_ScreenManager.ActiveScreen != null)
                    {
                        ActivePanel = m_ScreenManager.ActiveScreen;
                    }
                    continue;
                }

                try
                {
                    FenuDoAction[cmd]();
                }
                catch (KeyNotFoundException)
                {
                    FenuDoActionDefault(cmd);
                }

                if (ActivePanel != null)
                {
                    ActivePanel.ProcessAction(sender, new ActionEventArgs(cmd));
                }

                // Special case
                if (cmd == ("ShowMenuOffset"))
                {
                    // setting offset before break;
                    if (!MMICommon.MMIApi.IsOffsetHit)
                    {
                        if (ActivePanel.GetType().Name == "Scr_WorkPiece")
                        {
                            Fbr_FunctionKey_DoAction(this, new ActionEventArgs("ShowMenuToolSet"));
                        }
                        else if (MMICommon.Machine.isLathe)
                        {
                            Fbr_FunctionKey_DoAction(sender, new ActionEventArgs("ShowMenuToolSetWithoutFenu"));
                        }
                        else
                        {
                            Fbr_FunctionKey_DoAction(sender, new ActionEventArgs("ShowMenuWorkPieceCord"));
                            Fbr_FunctionKey_DoAction(sender, new ActionEventArgs("FenuLinkTo_MenuWorkPieceCord"));
                        }
                    }

                    PutMainTitle(ResMap.Lookup("Fenu::Main::MenuOffsetSetting"));
                }
            }
        }

        private void PopupMessageClose(object sender, EventArgs e)
        {
            this.Fbr_FunctionKey_DoAction(this, new ActionEventArgs("DoExitPopup"));
            if (m_PopupMPG.Visible)
            {
                this.Fbr_FunctionKey.LinkTo("..");
                this.m_PopupMPG.Visible = false;
                this.m_PopupMPG.SendToBack();
            }
        }

        private void Fbr_FunctionKey_KeyUp(object sender, KeyEventArgs e)
        {
            if (RollBackFenu)
            {
                this.Fbr_FunctionKey.LinkTo("..");
                RollBackFenu = false;
            }
        }

        private void Fbr_FunctionKey_KeyDown(object sender, KeyEventArgs e)
        {
            bool bIsAlarmMode = false;

            if (ActivePanel != null)
            {
                bIsAlarmMode = (ActivePanel.GetType().Name == "ScrPopupAlarm");
            }

            m_MMIState.GroupFunctionKeyAction(e, bIsAlarmMode);

            if (e.KeyValue != 238)
            {
                ActivePanel.ScreenKeyDown(sender, e);
            }
            else
            {
                KeyEventArgs kargs = new KeyEventArgs(Keys.F9);
                ActivePanel.ScreenKeyDown(sender, kargs);
            }

            m_ScreenManager.PluginHotKeyDown(e);
        }

        void ReadInputLine(Object sender, ScreenManager e)
        {
            e.SetInputLine(ReadInputLine());
        }

        void ReadInputLine(Object sender, ScreenBase e)
        {
            e.ReadInputLine(ReadInputLine());
        }
        private string ReadInputLine()
        {
            string retval = this.OCB_Backgnd.ComponentProperty["Inl_Inputbox.Value"].Trim();
            this.OCB_Backgnd.ComponentProperty["Inl_Inputbox.Value"] = "";
            return retval;
        }

        Form Frm_ScreenSaver;
        IntPtr m_TopestWnd;
        int ScreenSaverSetting;
        int ScreenSaverCounter;

        void tmr_Time_Tick(object sender, EventArgs e)
        {
            m_MMIState.backgndtmr_1000ms_Tick(OCB_Backgnd);

            if (Cnc.State.CncStatus < Cnc.ECncStatus.Running)
            {
                DeadLine_Check();
            }

            if (ScreenSaverSetting != 0)
            {
                ScreenSaverCounter++;
                if (!Frm_ScreenSaver.Visible && ScreenSaverCounter > ScreenSaverSetting)
                {
                    m_TopestWnd = MMICommon.WinApi.GetForegroundWindow();
                    Frm_ScreenSaver.Visible = true;
                    Frm_ScreenSaver.TopMost = true;

                    try
                    {
                        MMICommon.Platform.BackLightOff();
                    }
                    catch { }
                }
                if (Frm_ScreenSaver.Visible)
                {
                    Cnc.PLC.SBit[88] = 0xFF;
                }
                else
                {
                    Cnc.PLC.SBit[88] = 0x00;
                }
            }

            if (!showUseTimeHint)
            {
                showUseTimeHint = true;
                m_MMIState.UseTimeProcess();
            }
        }

        void tmr_50ms_Tick(object sender, EventArgs e)
        {
            int curreg;
            curreg = Cnc.PLC.RRegister[5998];
            try
            {
                if (m_R5998 != curreg)
                {
                    m_R5998 = curreg;
                    m_BackgndActionList.check_action();
                }
                bool bIsAlarmMode = false;  // That is AlarmState
                if (ActivePanel != null)
                {
                    bIsAlarmMode = (ActivePanel.GetType().Name == "ScrPopupAlarm");
                }

                m_MMIState.backgndtmr_50ms_Tick(bIsAlarmMode);
            }
            catch (Exception ex)
            {
                MMI_Message.Show("Error: FrmBackgnd => tmr_50ms_Tick " + ex.Message);
            }
        }

        void tmr_300ms_Tick(object sender, EventArgs e)
        {
            int curMpg = Cnc.PLC.RRegister[606];
            
            m_MMIState.backgndtmr_300ms_Tick(this.OCB_Backgnd);
            if (m_R606 != curMpg)
            {
                DoChangeMPGShiftFBtn();
            }
            m_R606 = curMpg;

            if (Frm_ScreenSaver.Visible && Cnc.PLC.CBit[88] == 0xff)
            {
                ScreenSaver_MouseAndKeyHandle();
            }
        }

        void Cnc_OnResetHappen(object sender, EventArgs e)
        {
            Cnc.PutStartSequenceNo(0, 0);

            if (MMICommon.Machine.isEnableAxesGroup)
            {
                // clear startsequeno for all axes group
                for (int i = 2; i <= MMICommon.Machine.Param.NumOfAxesGroup; i++)
                    Cnc.PutStartSequenceNoEx(i, 0, 0);
            }
		}
		
		void Cnc_OnCncModeChanged(object sender, EventArgs e)
		{
			Cnc.ECncMode CurMode = Cnc.State.CncMode;

            int local_UseTimeStatus = Cnc.UseTime.Status;
            if (local_UseTimeStatus > 1000)
            {
                local_UseTimeStatus = local_UseTimeStatus - 1000;
            }

            if ((local_UseTimeStatus < 1) || (local_UseTimeStatus > 3))
            {
                if (CurMode == Cnc.ECncMode.ManualDataInput)
                {
                    if ("MDIBlock" != Cnc.State.CurrentMainProgram)
                    {
                        Cnc.AssignMainProgram("MDIBlock", 0, 0);
                        if (MMICommon.Machine.isEnableAxesGroup && File.Exists(MMICommon.Paths.CncDir.NC + @"\MDIBlock"))
                        {
                            // save cnc coordinate for MDIBlock
                            MMICommon.Machine.AxesGroup.MDIProg2Pos = MMICommon.Utility.SeperateSubFiles(MMICommon.Paths.CncDir.NC + @"\MDIBlock");
                        }
                    }
                }
                else if (Cnc.AutoProgramName != Cnc.State.CurrentMainProgram)
                {
                    Cnc.AssignMainProgram(Cnc.AutoProgramName, 0, 0);

                    if (MMICommon.Machine.isEnableAxesGroup && File.Exists(MMICommon.Paths.CncDir.NC + @"\" + Cnc.State.CurrentMainProgram))
                    {
                        // save cnc coordinate for Auto Prog
                        MMICommon.Machine.AxesGroup.AutoProg2Pos = MMICommon.Utility.SeperateSubFiles(MMICommon.Paths.CncDir.NC + @"\" + Cnc.State.CurrentMainProgram);
                    }
                }
            }

            ChangeBtnStateDependentOnModeAndStatus();
            DoChangeMPGShiftFBtn();

            CheckAbsUsable();
        }

        void Cnc_OnCncStatusChanged(object sender, EventArgs e)
		{
            Cnc.ECncStatus Status = Cnc.State.CncStatus;
            ChangeBtnStateDependentOnModeAndStatus();
            if (PreStatus < Cnc.ECncStatus.Running && Status == Cnc.ECncStatus.Running)
            {
                PreStatus = Status;
                m_MMIState.UseTimeProcess();
            }
            else
            {
                PreStatus = Status;
            }
            CheckAbsUsable();
		}
		
        void RefreshPendingAlarm()
        {
            try
            {
                TAlarmInfo[] Info;
                Info = Cnc.Alarm.GetPending();

                if (Info == null)
                {
                    this.OCB_Backgnd.ComponentProperty["Lab_PendingAlarm.Caption"] = "";
                }
                else if (Cnc.Alarm.PendingCount > 0)
                {
                    this.OCB_Backgnd.ComponentProperty["Lab_PendingAlarm.Caption"] = MMIApi.AlarmInfo(false, Info[Info.Length - 1]);
                }
                else
                {
                    this.OCB_Backgnd.ComponentProperty["Lab_PendingAlarm.Caption"] = "";
                }
            }
            catch (Exception ex)
            {
                MMI_Message.Show("Error: PendingAlarmLabel => RefreshPendingAlarm " + ex.Message);
            }
        }

        void Cnc_OnParamChanged(object sender, EventArgs e)
        {
            Machine.Refresh();

            if ((bool)MMICommon.Machine.Param.ScrResolution_isChange())
            {
                MMIApi.ModifyCELoadResolution(Machine.Param.ScrResolution);
            }
            if ((bool)MMICommon.Machine.Param.ToolMgr_isChange())
            {
                changeToolManagBtn();
            }
            if ((bool)MMICommon.Machine.Param.SetToolLength_isChange())
            {
                changeSetToolLengthBtn();
            }
            this.Fbr_FunctionKey.Button["SystemManager"].Enabled = (bool)MMICommon.Machine.Param.isSysMgrVisible;
            this.Fbr_FunctionKey.Button["WorkPiece"].Enabled = (bool)MMICommon.Machine.Param.isSetWorkPieceCoordVisible;
            if ((bool)MMICommon.Machine.Param.Disk2_ID_isChange())
            {
                String path = Cnc.LookupDirs("NcFiles");
                Cnc.AssignMainProgram(path + @"\" + Cnc.AutoProgramName, 0, 0);
                MMICommon.Tools.CE.FTP.ConfigServer();
            }

            // Update Screen Saver Setting manually
            ScreenSaverSetting = Cnc.Param[3225] * 60;
            ScreenSaverCounter = 0;

            if ((bool)MMICommon.Machine.Param.TouchType_isChange())
            {
                try
                {
                    MMICommon.Tools.CE.Touch.ModifyTouchDriverSetting();
                }
                catch { }
            }
        }


        void ChangeBtnStateDependentOnModeAndStatus()
        {
            bool enableBtn = MMICommon.Machine.isBusy();

            if (!enableBtn)
            {
                if (Cnc.State.CncMode == Cnc.ECncMode.ManualDataInput)
                {
                    //  In MDI Mode
                    this.Fbr_FunctionKey.Button["MDI"].Enabled = true;
                    this.Fbr_FunctionKey.Button["Run_Mill.SelectMainProg"].Enabled = false;
                    this.Fbr_FunctionKey.Button["Prog_ToRun"].Enabled = false;
                    this.Fbr_FunctionKey.Button["MainProgToEdit"].Enabled = false;
                }
                else
                {
                    // In Auto Mode
                    this.Fbr_FunctionKey.Button["MDI"].Enabled = false;
                    this.Fbr_FunctionKey.Button["Run_Mill.SelectMainProg"].Enabled = true;
                    this.Fbr_FunctionKey.Button["Prog_ToRun"].Enabled = true;
                    this.Fbr_FunctionKey.Button["MainProgToEdit"].Enabled = true;
                }
            }
            else
            {
                this.Fbr_FunctionKey.Button["MDI"].Enabled = false;
                this.Fbr_FunctionKey.Button["Run_Mill.SelectMainProg"].Enabled = false;
                this.Fbr_FunctionKey.Button["Prog_ToRun"].Enabled = false;
                this.Fbr_FunctionKey.Button["MainProgToEdit"].Enabled = false;
            }
        }

        #endregion

        #region ScreenMgr event implements

        void PutMainTitle(String TitleName)
        {
            this.OCB_Backgnd.ComponentProperty["Lab_ScreenTitle.Caption"] = TitleName;
        }

        void PutHint(Object sender, ScreenBase.HintEventArgs e)
        {
            this.OCB_Backgnd.ComponentProperty["Lab_Hint.Caption"] = e.Hint;
        }

        void FenuLinkChange(Object sender, ScreenBase.HintEventArgs e)
        {
            this.Fbr_FunctionKey.LinkTo(e.Hint);
        }

        void FenuButtonChange(Object sender, ScreenBase.FenuEventArgs e)
        {
            if (e.FenuName.Length == 0)
            {
                this.Fbr_FunctionKey.Button[e.ButtonName].Enabled = Convert.ToBoolean(e.DoAction);
            }
            else
            {
                this.Fbr_FunctionKey.Button[e.FenuName + "." + e.ButtonName].Enabled = Convert.ToBoolean(e.DoAction);
            }
        }

        void ShowHelp(Object sender, ScreenBase.CncHelpEventArgs e)
        {
            this.Fbr_FunctionKey.LinkTo("HelpFenu");
            HelpBox.Show(e);
            this.Focus();	// bring up backgnd
        }
        #endregion

        #region UseTime related
        void ShowUseTimeDialog(string UseTimeStatus)
        {
            MMICommon.MMIApi.SystemStatus = 1;
            this.Fbr_FunctionKey.LinkTo("UseTimePassword");


            bool bIsAlarmMode = false;
            if (ActivePanel != null)
            {
                bIsAlarmMode = (ActivePanel.GetType().Name == "ScrPopupAlarm");
            }

            if (bIsAlarmMode)
            {
                // exit alarm message
                this.Fbr_FunctionKey.LinkTo("..");
                this.Fbr_FunctionKey_DoAction(this, new ActionEventArgs("ExitMessageBox"));
            }

            MMICommon.ShowMessageBox.Show(UseTimeStatus, ResMap.Lookup("MMI::Password::Title"));

            m_PassBox.SetLayout(((this.Size.Width - m_PassBox.Width) / 2), ((this.Size.Height - m_PassBox.Height) / 2) - 100);
            m_PassBox.Visible = true;
            m_PassBox.BringToFront();

            ActivePanelBak = ActivePanel;
            ActivePanel = m_PassBox;
            ActivePanel.SetChildFocus();
        }

        int DeadLine_Check()
        {
            if (MMICommon.MMIApi.SystemStatus > 0)
                return 0;
            int local_UseTimeStatus = Cnc.UseTime.Status;
            switch (local_UseTimeStatus)
            {
                case 1000:
                case 1001:
                case 1002:
                case 1003:
                    Cnc.AssignMainProgram("", 0, 0);
                    ShowUseTimeDialog(ResMap.Lookup("MMI::Password::HarewareNotMatch"));
                    return 1000;
                case 1:
                    Cnc.AssignMainProgram("", 0, 0);
                    ShowUseTimeDialog(ResMap.Lookup("MMI::Password::NotInitial"));
                    return 1;
                case 2:
                    Cnc.AssignMainProgram("", 0, 0);
                    ShowUseTimeDialog(ResMap.Lookup("MMI::Password::TimeModify"));
                    return 2;
                case 3:
                    Cnc.AssignMainProgram("", 0, 0);
                    ShowUseTimeDialog(ResMap.Lookup("MMI::Password::TimeOut"));
                    return 3;
                case 10:
                    Cnc.AssignMainProgram("", 0, 0);
                    ShowUseTimeDialog(ResMap.Lookup("MMI::Password::InvalidUpgrade"));
                    return 10;
                default:
                    return 0;

            }
        }
        #endregion

        void ScreenSaver_MouseAndKeyHandle()
        {
            if (Frm_ScreenSaver.Visible)
            {
                Frm_ScreenSaver.Visible = false;
                Frm_ScreenSaver.SendToBack();

                try
                {
                    MMICommon.Platform.BackLightOn();
                    if (m_TopestWnd == IntPtr.Zero)
                    {
                        // For CNS
                        ActivePanel.SetChildFocus();
                    }
                    else
                    {
                        MMICommon.WinApi.SetForegroundWindow(m_TopestWnd);
                    }
                }
                catch { }
            }

            ScreenSaverCounter = 0;
        }

        int prevX = -1;
        int prevY = -1;

        void ScreenSaver_MouseMove(object sender, MouseEventArgs e)
        {

            if (e.X != prevX || e.Y != prevY)
            {
                if (prevX != -1 && prevY != -1)
                    ScreenSaver_MouseAndKeyHandle();
            }
            prevX = e.X;
            prevY = e.Y;
        }

        void CheckAbsUsable()
        {
            if (MMICommon.Machine.isSerialServo)
            {
                if (Cnc.State.CncStatus == Cnc.ECncStatus.Ready
                    && Cnc.State.CncMode == Cnc.ECncMode.MemoryStop
                    && MMICommon.Machine.SerialServo.GetAbsUsageAxesID().Count > 0)
                {
                    this.Fbr_FunctionKey.Button["AbsoluteHomeSet"].Enabled = true;
                    this.Fbr_FunctionKey.Button["HomeSet"].Enabled = true;
                    Fbr_FunctionKey_DoAction(this, new ActionEventArgs("DoResumeAbsHomeSet")); //reset status
                }
                else
                {
                    this.Fbr_FunctionKey.Button["AbsoluteHomeSet"].Enabled = false;
                    this.Fbr_FunctionKey.Button["HomeSet"].Enabled = false;
                    Fbr_FunctionKey_DoAction(this, new ActionEventArgs("DoSuspendAbsHomeSet"));//cnc is reset
                }
            }
        }

        #region Fenu actions

        void InitFenuActionDic()
        {
            FenuDoAction.Add("DoHalfCoordiante", new DoActionHandler(DoHalfCoordiante));
            FenuDoAction.Add("DoClearCoordinate", new DoActionHandler(DoClearCoordinate));
            FenuDoAction.Add("DoClearAllCoordinate", new DoActionHandler(DoClearAllCoordinate));
            FenuDoAction.Add("DoExitManualCenter", new DoActionHandler(ExitAutoCenter));
            FenuDoAction.Add("DoExitAutoCenter", new DoActionHandler(ExitAutoCenter));
            FenuDoAction.Add("DoExit3PtsCenter", new DoActionHandler(ExitAutoCenter));
            FenuDoAction.Add("DoExitAutoTool", new DoActionHandler(ExitAutoTool));
            FenuDoAction.Add("DoCustomF3", new DoActionHandler(DoCustomF3));
            FenuDoAction.Add("DoClearCycleTime", new DoActionHandler(DoClearCycleTime));
            FenuDoAction.Add("DoSetUseTime", new DoActionHandler(DoSetUseTime));
            FenuDoAction.Add("CycleStart", new DoActionHandler(Cnc.CycleStart));
            FenuDoAction.Add("Reset", new DoActionHandler(Cnc.ResetCNC));
            FenuDoAction.Add("DoEnd", new DoActionHandler(DoEnd));
            FenuDoAction.Add("DoUseTimeInput", new DoActionHandler(m_PassBox.InputProcess));
            FenuDoAction.Add("ExitInputOk", new DoActionHandler(PassBoxHide));
            FenuDoAction.Add("DoInputOk", new DoActionHandler(PassBoxHide));
            FenuDoAction.Add("ExitUseTimeSet", new DoActionHandler(PassBoxHide));
            FenuDoAction.Add("ShowMenuOffset", new DoActionHandler(ShowMenuOffset));
            FenuDoAction.Add("DoChangeMPGShiftFBtn", new DoActionHandler(DoChangeMPGShiftFBtn));
            FenuDoAction.Add("ExitMPG", new DoActionHandler(ExitMPG));
        }

        void SwitchScreen(ScreenBase TargetScreen)
        {
            if (ActivePanel == TargetScreen)
                return;

            if (ActivePanel != null && isHidePreScreen(TargetScreen))
                setScreenHide(ActivePanel);

            setScreenFront(TargetScreen);
            ActivePanelBak = ActivePanel;
            ActivePanel = TargetScreen;
        }

        void SwitchScreenAndDoShow(ScreenBase TargetScreen)
        {
            if (ActivePanel == TargetScreen)
                return;

            if (ActivePanel != null && isHidePreScreen(TargetScreen))
                setScreenHide(ActivePanel);

            setScreenFront(TargetScreen);
            DoShow(TargetScreen);
            ActivePanelBak = ActivePanel;
            ActivePanel = TargetScreen;
        }

        bool isHidePreScreen(ScreenBase screen)
        {
            return !isPopupTypeScreen(screen);
        }

        bool isPopupTypeScreen(ScreenBase screen)
        {
            return screen.GetType().BaseType.Name == "ScrPopupBase";
        }

        void DoHalfCoordiante()
        {
            string axisName = ReadInputLine();
            if (axisName.Length < 1)
                return;

            int axisID = MMICommon.Machine.Axis.GetID(axisName);
            if (axisID < 0)
                return;

            Cnc.State.RelativePosition[axisID] /= 2;
        }

        void DoClearCoordinate()
        {
            string axisName = ReadInputLine();
            if (axisName.Length < 1)
                return;

            int axisID = MMICommon.Machine.Axis.GetID(axisName);
            if (axisID < 0)
                return;

            Cnc.State.RelativePosition[axisID] = 0;
        }

        void DoClearAllCoordinate()
        {
            for (int i = 0; i < 16; i++)
                Cnc.State.RelativePosition[i] = 0;
        }

        void ExitAutoCenter()
        {
            Fbr_FunctionKey_DoAction(this, new ActionEventArgs("ShowMenuWorkPieceCord"));
        }

        void ExitAutoTool()
        {
            Fbr_FunctionKey_DoAction(this, new ActionEventArgs("ShowMenuWorkPieceCord"));
        }

        void DoCustomF3()
        {
            if (m_ScreenManager.PluginExits("CustomF3"))
                Fbr_FunctionKey_DoAction(this, new ActionEventArgs("CUSTOMPLUGIN_CustomF3"));
            else
                Fbr_FunctionKey_DoAction(this, new ActionEventArgs("CUSTOMXML_CustomF3.xml"));

            if (ActivePanel != null)
                ActivePanel.ProcessAction(this, new ActionEventArgs(""));
        }

        void FenuDoActionDefault(string subString)
        {
            const string linkPrefix = "FENULINKTO_";
            if (subString.ToUpper().StartsWith(linkPrefix))
            {
                FenuLinkChange(this, new ScreenBase.HintEventArgs(subString.Substring(linkPrefix.Length)));
            }
        }

        void DoClearCycleTime()
        {
            DialogResult answer = MMICommon.ShowMessageBox.Show(
                ResMap.Lookup("MMI::Run::ClearCycleTime"),
                ResMap.Lookup("MMI::Run::Title"),
                MMI_MessageBox.InputButton.YesNo);
            if (answer == DialogResult.Yes)
            {
                Cnc.PLC.RRegister[1011] = 0;
                Cnc.RegistryVar[10020] = 0;
            }
        }

        void DoEnd()
        {
            if (MMICommon.Platform.is6773 && File.Exists(MMICommon.Paths.Res.RootDir + @"\Shared\dotnet\susi.dll"))
                SusiUnInit();

            MMICommon.Install_Backup.SB.DeinitMsgQueue();
            Application.Exit();
        }

        void DoSetUseTime()
        {
            if (Cnc.UseTime.Status > 1000)
                MMICommon.ShowMessageBox.Show(ResMap.Lookup("MMI::Password::HarewareNotMatch"), ResMap.Lookup("MMI::Password::Title"));
            else if (Cnc.UseTime.Status == 10)
                MMICommon.ShowMessageBox.Show(ResMap.Lookup("MMI::Password::InvalidUpgrade"), ResMap.Lookup("MMI::Password::Title"));

            m_PassBox.SetLayout(((this.Size.Width - m_PassBox.Width) / 2), ((this.Size.Height - m_PassBox.Height) / 2) - 100);
            m_PassBox.Visible = true;
            m_PassBox.BringToFront();

            ActivePanelBak = ActivePanel;
            ActivePanel = m_PassBox;
            ActivePanel.SetChildFocus();
        }

        void PassBoxHide()
        {
            m_PassBox.Visible = false;
            m_PassBox.SendToBack();
            if (ActivePanelBak != null)
            {
                ActivePanel = ActivePanelBak;
                ActivePanelBak = null;
                ActivePanel.SetChildFocus();
            }
        }

        void ShowMenuOffset()
        {
            MMICommon.MMIApi.IsOffsetHit = false;
            MMICommon.CustomApi.ChangeFenuDependOnType("Offset", 1);
        }

        void DoChangeMPGShiftFBtn()
        {
            Cnc.ECncMode curMode = Cnc.State.CncMode;
            bool mpgShiftOn = (Cnc.PLC.RRegister[606] & 1) == 1;
            if (mpgShiftOn
                && (curMode == Cnc.ECncMode.AutoMemory || curMode == Cnc.ECncMode.ManualDataInput))
            {
                ActivePanelBak = ActivePanel;
                ActivePanel = m_PopupMPG;
                setScreenFront(m_PopupMPG);
                DoShow(m_PopupMPG);
                return;
            }

            if (ActivePanel == m_PopupMPG)
                Fbr_FunctionKey_DoAction(this, new ActionEventArgs("ExitMPG"));
        }

        void ExitMPG()
        {
            setScreenHide(m_PopupMPG);
            if (ActivePanelBak != null)
            {
                ActivePanel = ActivePanelBak;
                ActivePanelBak = null;
            }

            if (Fbr_FunctionKey.ActiveFenu == "MPGMessage")
                Fbr_FunctionKey.LinkTo("..");

            if (ActivePanel != null)
                ActivePanel.SetChildFocus();
        }

        #endregion
    }
}

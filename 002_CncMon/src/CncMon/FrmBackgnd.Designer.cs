namespace CncMon
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using Calleno.OpenCNC;
    using Calleno.OpenCNC.Forms;
    using Calleno.MMICommon;
    using System.Threading;
    using System.IO;
    using System.Diagnostics;
    using System.Globalization;
    using System.Reflection;
    using Tools = Calleno.MMICommon.Tools;
    using Install_Backup = Calleno.MMICommon.Install_Backup;
    using Paths = Calleno.MMICommon.Paths;
    using Utility = MI.OpenInstaller.Utility.Utility;

    public partial class FrmBackgnd : Form
    {
        private bool       RollBackFenu       = false;
        private int        BackBoneShiftLeft  = 0;
        private int        BackBoneShiftTop   = 0;
        
        #region MMI Core
        private System.Windows.Forms.Timer tmr_Time;
        private System.Windows.Forms.Timer tmr_50ms;
        private System.Windows.Forms.Timer tmr_300ms;
        private OCBrowser  OCB_Backgnd;
        private Panel      Pan_BackBone;
        private OCFenuBar  Fbr_FunctionKey;
        // Dipole
        static int RetryNO = 0;
        static int RetryMax = 3; 
        static int RetryWait = 5000;
        static int RetryWaitInRestart = 1000;

        private int        m_R5998 = 0;
        private int        m_R606 = 0;
        private int        m_AlarmToPLCIndex = 0;
        #endregion MMI Core

        #region High Priority Action

        private delegate void DoActionHandler(object sender, ActionEventArgs e);

        private Dictionary<string, DoActionHandler> HighPriorityAction = new Dictionary<string, DoActionHandler>();
        private void Cnc_OnAlarmChanged(object sender, EventArgs e)
        {
            RefreshAlarmMarquee();
        }

        private void RefreshAlarmMarquee()
        {
            TAlarmInfo[] alarms = Cnc.Alarm.GetPending();
            
            if ((alarms == null) || (alarms.Length == 0))
            {
                OCB_Backgnd.ComponentProperty["Marq_Alarm.Visible"]    =   "false";
                OCB_Backgnd.Component["Marq_Alarm"].ClearItems();
                return;
            }

            if (Cnc.Alarm.PendingCount > 0)
            {
                OCB_Backgnd.Component["Marq_Alarm"].ClearItems();
                for (int i = 0; i < alarms.Length; i++)
                {
                    OCB_Backgnd.Component["Marq_Alarm"].AddItem(i, "Caption", MMIApi.AlarmInfo(false, alarms[i]));
                }
            }

            OCB_Backgnd.ComponentProperty["Marq_Alarm.Visible"] = "true";

        }
        private void InitHighPriorityDic()
        {
            HighPriorityAction.Add("CUSTOMDEV", new DoActionHandler(CUSTOMDEV));
        }
        #endregion High Priority Action

        #region Action And Event Process

        #region XML Button

        #region 編輯
        
        private void Generate940iProgram(object sender, EventArgs e)
        {
            string fileName = Paths.CncDir.NC + @"\O0000";
            Tools.Disk.File.CheckAndRemove(fileName);

            StreamWriter  pFile;
            pFile = new StreamWriter(fileName);
            pFile.WriteLine("% @MACRO");
            pFile.WriteLine("M98 P900" + Cnc.GlobalVar[1000] + ";");
            pFile.WriteLine("M30;");
            pFile.WriteLine("N6666 M99;");
            pFile.Close();
        }
        #endregion 編輯

        #region 座標表面

        #region 坐標清零/坐標中心

        // 俱半(幾分之一)
        private void DoHalfCoordiante(object sender, EventArgs e)
        {
            string AxisName = ReadInputLine();
            if (AxisName.Length < 1)
            {
                return;
            }
            int iAxis = Machine.Axis.GetID(AxisName);
            if (iAxis < 0)
            {
                return;
            }

            Cnc.State.RelativePosition[iAxis] = (Cnc.State.RelativePosition[iAxis] / 2);
        }


        private void DoClearCoordinate(object sender, EventArgs e)
        {
            string AxisName = ReadInputLine();
            if (AxisName.Length < 1)
            {
                return;
            }
            int iAxis = Machine.Axis.GetID(AxisName);
            if (iAxis < 0)
            {
                return;
            }
            Cnc.State.RelativePosition[iAxis]   =   (0);
        }

        private void DoClearAllCoordinate(object sender, EventArgs e)
        {
            const int AXES_NUM = 16;

            for (int iAxis = 0; iAxis < AXES_NUM; iAxis++)
            {
                Cnc.State.RelativePosition[iAxis]  =  (0);
            }
        }
        #endregion 坐標清零/坐標中心

        #endregion 座標表面

        private void DoCustomF3(object sender, EventArgs e)
        {
            string SubActions = "";
            if (m_ScreenManager.PluginExits("CustomF3"))
            {
                Fbr_FunctionKey_DoAction(this, new ActionEventArgs("CUSTOMPLUGIN_CustomF3"));
            }
            else
            {
                Fbr_FunctionKey_DoAction(this, new ActionEventArgs("CUSTOMXML_CustomF3.xml"));
            }

            if (ActivePanel != null)
            {
                ActivePanel.ProcessAction(this, new ActionEventArgs(SubActions));
            }
            
        }
        #region 8KEY和5KEY
        private void FenuDoActionDefault(string subString) { }

        private void DoClearCycleTime(object sender, EventArgs e)
        {
            DialogResult ret = ShowMessageBox.Show(ResMap.Lookup("MMI::Run::ClearCycleTime"), ResMap.Lookup("MMI::Run::Title"), MMI_MessageBox.InputButton.YesNo);

            if (ret == DialogResult.Yes)
            {
                Cnc.PLC.RRegister[1011] = 0;
                Cnc.RegistryVar[10020] = 0;
            }
        }

        private void CycleStart(object sender, EventArgs e)
        {
            Cnc.CycleStart();
        }

        private void Reset(object sender, EventArgs e)
        {
            Cnc.ResetCNC();
        }

        private void DoEnd(object sender, EventArgs e)
        {
            Install_Backup.SB.DeinitMsgQueue();
            Application.Exit();   
        }

        private void ShowMenuOffset(object sender, EventArgs e)
        {
            MMIApi.IsOffsetHit = false;
            CustomApi.ChangeFenuDependOnType("Offset", 1);
            if (!MMIApi.IsOffsetHit)
            {
                if(this.ActivePanel.GetType().Name == ("Scr_WorkPiece"))
                {
                    Fbr_FunctionKey_DoAction(this, new ActionEventArgs("ShowMenuToolSetWithoutShift"));
                }
                else if(Machine.isLathe)
                {
                    Fbr_FunctionKey_DoAction(sender, new ActionEventArgs("ShowMenuToolSetWithoutShift"));
                }
                else 
                {
                    Fbr_FunctionKey_DoAction(sender, new ActionEventArgs("ShowMenuWorkPieceCord"));
                    Fbr_FunctionKey_DoAction(sender, new ActionEventArgs("FenuLinkTo_MenuWorkPieceCord"));
                }
            }
            PutMainTitle(ResMap.Lookup("Fenu::Main::MenuOffsetSetting"));
        }


        private void DoChangeMPGShiftFBtn(object sender, EventArgs e)
        {
            Cnc.ECncMode MODE = Cnc.State.CncMode;
            if ((Cnc.PLC.RRegister[606] & 0x01) == 0x01)
            {
                if (MODE == Cnc.ECncMode.ECNC_AUTO_MODE || MODE == Cnc.ECncMode.ECNC_MDI_MODE)
                {
                    ActivePanelBak = ActivePanel;
                    ActivePanel = m_PopupMPG;
                    setScreenFront(m_PopupMPG);
                    DoShow(ActivePanel);
                    return;
                }
            }
            if (ActivePanel == m_PopupMPG)
            {
                Fbr_FunctionKey_DoAction(this, new ActionEventArgs("ExitMPG"));
            }
        }

        

        private void ExitMPG(object sender, EventArgs e)
        {
            setScreenHide(m_PopupMPG);
            if (ActivePanelBak != null)
            {
                ActivePanel = ActivePanelBak;
                ActivePanelBak = null;
            }
            if (Fbr_FunctionKey.ActiveFenu == "MPGMessage")
            {
                Fbr_FunctionKey.LinkTo("..");
            }
            if (ActivePanel != null)
            {
                ActivePanel.SetChildFocus();
            }


        }

        private void DoEsc(object sender, EventArgs e)
        {
            CustomApi.Fbr_FunctionKey.LinkTo("..");
        }

        private void ShowHelpWindow(object sender, EventArgs e)
        {
            if (ActivePanel != null)
            {
                KeyEventArgs args = new KeyEventArgs(Keys.F9);
                ActivePanel.ScreenKeyDown(this, args);
            }
        }

        private void FenuRollBack(object sender, EventArgs e)
        {
            RollBackFenu = true;
        }

        #endregion 8KEY和5KEY

        #endregion 按鈕動作

        #region XML FenuDoAction

        #region 巨集

        private void FENULINKTO(object sender, ActionEventArgs e)
        {
            String State = e.Action.Substring("FENULINKTO_".Length);
            FenuLinkChange(this, new ScreenBase.HintEventArgs(State));
        }

        private void CUSTOMFENU(object sender, ActionEventArgs e)
        {
            String State = e.Action.Substring("CUSTOMFENU_".Length);
            FenuLinkChange(this, new ScreenBase.HintEventArgs(State));
        }
        
        private void PutMainTitle(object sender, ActionEventArgs e)
        {
            string TitleName = e.Action.Substring("PutMainTitle_".Length);
            PutMainTitle(TitleName);
        }

        private void DoSelectFile(object sender, ActionEventArgs e)
        {
            string    filepath = e.Action.Substring("DoSelectFile_".Length);
            MMIApi.SelectMainProgram(filepath);
        }

        private void ShowHelpWindow(object sender, ActionEventArgs e)
        {
            string id = e.Action.Substring("ShowHelpWindow_".Length);
            if (ActivePanel != null)
            {
                ActivePanel.RaiseShowHelp(ActivePanel, new ScreenBase.CncHelpEventArgs(id, ""));
            }
        }

        #endregion 巨集

        #region 按鈕屬性動態更新
        private void CUSTOMPASS(object sender, ActionEventArgs e)
        {
            string SubActions = "";
            
            string[] r = e.Action.Split(("|").ToCharArray());
            if (!CustomApi.CustomPasswordCheck(r[0].Substring(11, r[0].Length - 11)))    // CUSTOMPASS_
            {
                if (e.Action.IndexOf("|") == -1)
                {
                    RollBackFenu = true;
                }
                else
                {
                    CustomApi.ParseActions(r, "INCOR", ref SubActions);
                }
            }
            else
            {
                if (e.Action.IndexOf("|") != -1)
                {
                    CustomApi.ParseActions(r, "COR", ref SubActions);
                }
            }
            if (SubActions.Length < 1)
            {
                return;
            }
            Fbr_FunctionKey_DoAction(sender, new ActionEventArgs(SubActions));
        }

        private void CUSTOMACT(object sender, ActionEventArgs e)
        {
            CustomApi.CustomDefineAction(e.Action.Substring(10, e.Action.Length - 10));
        }

        private void CUSTOMDEV(object sender, ActionEventArgs e)
        {
            CustomApi.CustomSetDeviceValue(e.Action.Substring(10, e.Action.Length - 10));
        }

        private void CUSTOMDEVSTR(object sender, ActionEventArgs e)
        {
            CustomApi.CustomSetDeviceStr(e.Action.Substring(13, e.Action.Length - 13));
        }

        private bool m_SIPShown = false;
        // Shows the touch keyboard at the bottom of the screen area, or hides it again.
        private void CustomSIPOnOff(object sender, EventArgs e)
        {
            m_SIPShown = !m_SIPShown;
            if (!m_SIPShown)
            {
                SIPKeyBoard.Hide();
                return;
            }
            Point pos = this.PointToScreen(new Point(Pan_BackBone.Left, Pan_BackBone.Bottom - SIPKeyBoard.GetKeyBoardSize().Height));
            SIPKeyBoard.Show(pos.X, pos.Y);
        }

        // CUSTOMSIP_<name> picks the touch keyboard of that name and shows it.
        private void CUSTOMSIP(object sender, ActionEventArgs e)
        {
            SIPKeyBoard.SetStyle(e.Action.Substring("CUSTOMSIP_".Length));
            m_SIPShown = false;
            CustomSIPOnOff(sender, e);
        }

        private void DLL(object sender, ActionEventArgs e)
        {
            ScreenBase panel;
            
            if (sender is ScreenBase)
            {
                panel = (ScreenBase)sender;
            }
            else
            {
                panel = ActivePanel;
                while (panel.ActivePanel != null)
                {
                    panel = panel.ActivePanel;
                }
            }
            
            string dllname = e.Action.Substring(4, e.Action.Length - 4);

            panel.DoDllAction(dllname);
        }

        private void FENUBTNATTR(object sender, ActionEventArgs e)
        {
            int iii = e.Action.IndexOf("=") + 1;
            int jjj = e.Action.Trim().Substring(0, iii - 2).LastIndexOf(".") + 1;
            string bn = e.Action.Trim().Substring(12, jjj - 1 - 12);
            string attr = e.Action.Substring(jjj, iii - 1 - jjj);
            string text = e.Action.Substring(iii);

            CustomApi.ChangeFenuBtnAttr(bn, attr, text);
        }

        private void BACKGNDATTR(object sender, ActionEventArgs e)
        {
            int iii = e.Action.IndexOf("=") + 1;
            string text = e.Action.Trim().Substring(12, iii - 1 - 12);
            string value = e.Action.Substring(iii);
            OCB_Backgnd.ComponentProperty[text] = value;
        }
        #endregion 按鈕屬性動態更新

        #region Macro行轉換

        private void KEYCODE_PAGEUP(object sender, ActionEventArgs e)
        {
            OPLogKeysConverter.ScriptToSendVKCode("PAGE UP");
        }

        private void KEYCODE_PAGEDOWN(object sender, ActionEventArgs e)
        {
            OPLogKeysConverter.ScriptToSendVKCode("PAGE DOWN");
        }

        private void KEYCODE(object sender, ActionEventArgs e)
        {
            string KeyCode = e.Action.Substring(8);
            OPLogKeysConverter.ScriptToSendVKCode(KeyCode);
        }
        #endregion 
        #endregion

        #region 螢幕配置
        // The screen saver: a black full-screen form with the backlight off and S88 set, shown by
        // this action or after Param 3225 minutes without a key; a key, a click, a mouse move or
        // C88 wakes the screen.
        private Form Frm_ScreenSaver = null;
        private IntPtr m_TopestWnd = IntPtr.Zero;
        private Point m_SaverMouse;
        private int ScreenSaverCounter = 0;

        private void DoScreenSaver(object sender, EventArgs e)
        {
            if (Frm_ScreenSaver == null)
            {
                Frm_ScreenSaver = new Form();
                Frm_ScreenSaver.FormBorderStyle = FormBorderStyle.None;
                Frm_ScreenSaver.StartPosition = FormStartPosition.Manual;
                Frm_ScreenSaver.Bounds = Screen.PrimaryScreen.Bounds;
                Frm_ScreenSaver.BackColor = Color.Black;
                Frm_ScreenSaver.KeyDown += delegate { ScreenSaver_MouseAndKeyHandle(); };
                Frm_ScreenSaver.MouseDown += delegate { ScreenSaver_MouseAndKeyHandle(); };
                Frm_ScreenSaver.MouseMove += delegate(object s, MouseEventArgs m)
                {
                    // The first move only records where the pointer is.
                    if (m_SaverMouse.X >= 0 && m.Location != m_SaverMouse) ScreenSaver_MouseAndKeyHandle();
                    m_SaverMouse = m.Location;
                };
            }
            m_SaverMouse = new Point(-1, -1);
            m_TopestWnd = WinApi.GetForegroundWindow();
            Frm_ScreenSaver.Visible = true;
            Frm_ScreenSaver.TopMost = true;
            try { Platform.BackLightOff(); }
            catch { }
            Cnc.PLC.SBit[88] = 0xFF;
        }

        private void ScreenSaver_MouseAndKeyHandle()
        {
            ScreenSaverCounter = 0;
            if (Frm_ScreenSaver == null || !Frm_ScreenSaver.Visible)
            {
                return;
            }
            Frm_ScreenSaver.Visible = false;
            Cnc.PLC.SBit[88] = 0x00;
            try
            {
                Platform.BackLightOn();
                if (m_TopestWnd == IntPtr.Zero) ActivePanel.SetChildFocus();
                else WinApi.SetForegroundWindow(m_TopestWnd);
            }
            catch { }
        }

        private void DoTouchAdjust(object sender, EventArgs e)
        {
            Tools.Touch.DoTouchCalibration();
        }
        #endregion

        #region 斷線排除機制

        private static void LoadNetworkConfig()
        {
            string retTemp;
            retTemp = Calleno.MMICommon.Dipole.Scr_ClientConf.ConfigFile.GetConfigNodeValue("RetryMax");
            if (retTemp.Length != 0)
            {
                RetryMax = Utility.FastIntParse(retTemp);
            }
            retTemp = Calleno.MMICommon.Dipole.Scr_ClientConf.ConfigFile.GetConfigNodeValue("DelayTime");
            if (retTemp.Length != 0)
            {
                RetryWait = Utility.FastIntParse(retTemp);
            }
        }

        private static void LoadKernelServerConfig()
        {
            // The kernel server is started at boot when its settings say KernelServer = 1.
            if (Calleno.MMICommon.Dipole.Scr_ServerConf.ConfigFile.GetConfigNodeValue("KernelServer") == "1")
            {
                RunKernelServer();
            }
        }

        private static void RunKernelServer()
        {
            string sOCAPIServerPath = "\\DiskC\\Shared\\DOTNET\\OCAPIServer_WinCE.exe";
            Tools.Disk.File.CheckAndExecute(sOCAPIServerPath, "NO_UI");
        }

        private static void InitDipole()
        {
            string oldSettingFile = "\\DiskC\\OCRes\\Common\\DipoleSettings.old";
            Tools.Disk.File.CheckAndRemove(oldSettingFile);

            OcApiTCP.TInitialErrorCode initResult = OcApiTCP.InitOcFormLibrary();
            if (initResult != OcApiTCP.TInitialErrorCode.Success)
            {
                if (CultureInfo.CurrentUICulture.LCID == 1028)
                {
                    ResMap.Locale = 1;
                }
                else if (CultureInfo.CurrentUICulture.LCID == 2052)
                {
                    ResMap.Locale = 119;
                }
                else
                {
                    ResMap.Locale = 0;
                }

                if (initResult == OcApiTCP.TInitialErrorCode.FindAnotherCnc)
                {
                    strShowMsg = "Hint:" + ResMap.Lookup("TCP::Hint::FindFailMsg") + Calleno.MMICommon.Dipole.Scr_ClientConf.ConfigFile.GetConfigNodeValue("SerialNo") + ResMap.Lookup("TCP::Hint::FindAnotherCnc");
                }
                else if (initResult == OcApiTCP.TInitialErrorCode.FindFail)
                {
                    strShowMsg = "Hint:" + ResMap.Lookup("TCP::Hint::FindFailMsg") + Calleno.MMICommon.Dipole.Scr_ClientConf.ConfigFile.GetConfigNodeValue("SerialNo");
                }
                else if (initResult == OcApiTCP.TInitialErrorCode.UserCancel)
                {
                    strShowMsg = "Hint:" + ResMap.Lookup("TCP::Hint::UserCancelAutoConnet");
                }
                else if (initResult == OcApiTCP.TInitialErrorCode.SearchTimeout)
                {
                    strShowMsg = "Hint:" + ResMap.Lookup("TCP::Hint::SearchTimeout");
                }
                else if (initResult == OcApiTCP.TInitialErrorCode.DelayTimeFail)
                {
                    strShowMsg = "Hint:" + ResMap.Lookup("TCP::Hint::DelayTimeFail");
                }
                else if (Calleno.MMICommon.Dipole.Scr_ClientConf.ConfigFile.GetConfigNodeValue("TransferMode") == "1")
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
            OcApiTCP.TCPConfirmRetry += new OcApiTCP.ConfirmRetryEventHandler(TCPRetryResult);
        }

        private static void ErrorMsgProcess()
        {
            ErrorBox = new TCPErrorBox();
            ErrorBox.SetTitle(ResMap.Lookup("TCP::InternetError"));
            ErrorBox.StartPosition = FormStartPosition.CenterScreen;
            ErrorBox.Activate();
            if (RetryMax > 0)
            {
                Application.Run(ErrorBox);   // Cannot redraw during TCP retry with Application.DoEvents();
            }
            ErrorBox.CloseSafe();

            if (ErrorBox.DialogResult == DialogResult.Cancel)
            {
                NetworkSettingDialogShow();
            }
        }

        private static uint AutoRetryCount = 0;
        private static string strShowMsg = "";
        private static TCPErrorBox ErrorBox = null;
        private static Thread ErrorMsgThread = null;
        public static void NetworkSettingProcess()
        {
            Thread NWSettingDialog;
            NWSettingDialog = new Thread(NetworkSettingDialogShow);
            NWSettingDialog.Start();
            NWSettingDialog.Join();
        }
        public static void SetAutoRetry(bool bRet)
        {
            if (bRet)
                // if new add server ip is success, next direct retry.
                AutoRetryCount++;
        }

        private static void NetworkSettingDialogShow()
        {
            Calleno.MMICommon.Dipole.ClientErrorConf clientErrorConf = new Calleno.MMICommon.Dipole.ClientErrorConf();
            clientErrorConf.setPromptMsg(strShowMsg);
            clientErrorConf.GetRetryResultProc = new Calleno.MMICommon.Dipole.ClientErrorConf.RegisterGetRetryResult(SetAutoRetry);
            clientErrorConf.StartPosition = FormStartPosition.CenterScreen;
            clientErrorConf.Activate();

            Application.Run(clientErrorConf);// avoid two network setting screen show or the left one can't operate even it's on the top

            DialogResult result = clientErrorConf.DialogResult;
            if (result == DialogResult.OK)
            {
                string AutoRetryCountStr;
                AutoRetryCountStr = AutoRetryCount.ToString();

                // The file path, not the CodeBase URI, which the process start cannot run.
                ProcessStartInfo Info = new ProcessStartInfo(Assembly.GetExecutingAssembly().Location, AutoRetryCountStr);
                Process.Start(Info);
            }
            clientErrorConf.Dispose();
            Process.GetCurrentProcess().Kill();
        }

        private static MMI_MessageBox RestartMsg = null;
        private static Thread RestartMsgThread = null;
        private static void RestartingMsg()
        {
            RestartMsg = new MMI_MessageBox();
            RestartMsg.SetLayout(ResMap.Lookup("MMI::Setup::Restarting") + ".    ", "", "");
            RestartMsg.Auto = true;
            RestartMsg.Activate();
            Application.Run(RestartMsg);   // Cannot redraw during TCP retry with Application.DoEvents();
        }

        public static void TCPRetrying(OcApiTCP.TErrorCode uErrorNO, string lpFunctionName, ref bool bCancel)
        {
            RetryNO++;

            if (Frm_Install.bStopRetry) // while reinstall, waiting for restart
            {
                if (RestartMsgThread == null)
                {
                    RestartMsgThread = new Thread(RestartingMsg);
                    RestartMsgThread.Start();
                }
                if (RestartMsg != null)
                {
                    string _Len = "";
                    for (int i = 0; i < RetryNO % 6; i++)
                    {
                        _Len += ".";
                    }
                    RestartMsg.SetPrompt(ResMap.Lookup("MMI::Setup::Restarting") + _Len);
                }
                Thread.Sleep(RetryWaitInRestart);
                if (RetryNO > 200)  // 1sec * 200 = 200sec
                {
                    RestartMsg.SetPrompt(ResMap.Lookup("MMI::Setup::RestartFail"));
                    Frm_Install.bStopRetry = false;
                    if (RestartMsg != null)
                    {
                        RestartMsg.CloseSafe();
                    }
                    RestartMsgThread.Join();
                    Thread.Sleep(RetryWaitInRestart * 3);
                    NetworkSettingDialogShow();
                    bCancel = true;
                    return;
                }
            }
            else   // without reinstall, doing normally
            {
                if (ErrorMsgThread == null)
                {
                    ErrorMsgThread = new Thread(ErrorMsgProcess);
                    ErrorMsgThread.Start();
                }
                if (RetryNO > RetryMax)
                {
                    bCancel = true;
                    while (ErrorBox == null)
                    {
                        Thread.Sleep(100);
                    }
                    ErrorBox.Cancel();
                    ErrorMsgThread.Join();
                    return;
                }

                while (ErrorBox == null)
                {
                    Thread.Sleep(100);
                }

                String ERR = Calleno.MMICommon.Dipole.Error.ErrorCodeHelp(uErrorNO);
                string sErrMsg = ResMap.Lookup("TCP::Retry") + ": " + RetryNO.ToString();
                if (ERR != null) // show internal MMI string
                {
                    sErrMsg += "\n\n" + ERR + "\n";
                }
                else
                {
                    sErrMsg += string.Format("\n{0}: 0x{1,04:X}\n", ResMap.Lookup("TCP::ErrorCode"), uErrorNO);
                }
                sErrMsg += "\n" + ResMap.Lookup("TCP::RetryDelay1") + ((ResMap.Lookup("TCP::RetryDelay1").Length == 0) ? "" : " ") + (RetryWait / 1000) + ((ResMap.Lookup("TCP::RetryDelay2").Length == 0) ? "" : " ") + ResMap.Lookup("TCP::RetryDelay2") + "...";

                ErrorBox.SetErrMsg(sErrMsg);
                ErrorBox.ShowCancel();

                Thread.Sleep(RetryWait);
                if (ErrorBox.DialogResult == DialogResult.Cancel)
                {
                    ErrorMsgThread.Join();
                    NetworkSettingProcess();
                    return;
                }
                ErrorBox.HideCancel();
                ErrorBox.SetErrMsg(ResMap.Lookup("TCP::Retry") + ": " + RetryNO.ToString() + "\n" + ResMap.Lookup("TCP::Retrying") + "...");
            }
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

        private static bool ServerIsActive = false;
        public static void TCPRetryResult(bool bSuccess)
        {
            if (RetryNO > 0)
            {
                ServerIsActive = bSuccess;
            }
            if (Frm_Install.bStopRetry && ServerIsActive)
            {
                Frm_Install.bStopRetry = false;
                RetryNO = 0;
                if (RestartMsg != null)
                {
                    RestartMsg.CloseSafe();
                }
                Process.GetCurrentProcess().Kill();
            }
        }
        #endregion /*  斷線排除機制  */

        #endregion /*  Action And Event Process  */

        #region 初始化
        private ScreenManager m_ScreenManager;
        private ScrPopupMPG m_PopupMPG;

        public ScrParam Screen_Parameter = null;
        public ScrDiagnostic Screen_Diagnostic = null;
        public ScrAlarm Screen_Alarm = null;

        public Scr_SetSysParam Screen_SysParam = null;

        public Scr_History Screen_History = null;

        private ScreenBase ActivePanel = null;
        private ScreenBase ActivePanelBak = null;
        Cnc.ECncStatus PreStatus;
        
        MMIState m_MMIState = new MMIState();        
        BackgndActionList m_BackgndActionList = new BackgndActionList();  //取得需定時檢查執行之MMItool Action List

        #endregion ~ Init

        protected override void Dispose(bool disposing)
        {
            if (DNC_Thread != null)
            {
                DNC_Thread.Abort();
                DNC_Thread = null;
            }
            Install_Backup.SB.DeinitMsgQueue();
            Cnc.PLC.RRegister[606] = Cnc.PLC.RRegister[606] - (Cnc.PLC.RRegister[606] & 0x01);
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.OCB_Backgnd = new OCBrowser();
            this.Pan_BackBone = new Panel();
            this.Fbr_FunctionKey = new OCFenuBar();
            this.tmr_Time = new System.Windows.Forms.Timer();
            this.tmr_300ms = new System.Windows.Forms.Timer();
            this.tmr_50ms = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // OCB_Backgnd
            // 
            this.Controls.Add(this.OCB_Backgnd);
            this.OCB_Backgnd.HStretch = MMIConfig.LayoutHStretch;
            this.OCB_Backgnd.VStretch = MMIConfig.LayoutVStretch;
            CustomApi.PanelRectangle rect = CustomApi.GetPanelRectangle(Paths.Res.RePath("\\Common\\AppData\\Backgnd.xml"), "Pan_Backgnd");
            if (rect.DataValid)
            {
                this.OCB_Backgnd.Location = new Point((int)(rect.Left * MMIConfig.LayoutHStretch), (int)(rect.Top * MMIConfig.LayoutVStretch));
                this.OCB_Backgnd.Size = new Size((int)(rect.Width * MMIConfig.LayoutHStretch), (int)(rect.Height * MMIConfig.LayoutVStretch));
                this.OCB_Backgnd.BorderStyle = rect.PanelBorder;
            }
            else
            {
                this.OCB_Backgnd.Location = new Point(0, 0);
                this.OCB_Backgnd.Size = new Size((int)(800d * MMIConfig.LayoutHStretch), (int)(550d * MMIConfig.LayoutVStretch));
                this.OCB_Backgnd.BorderStyle = BorderStyle.Fixed3D;
            }
            this.OCB_Backgnd.Name = "OCB_Title";
            this.OCB_Backgnd.TabIndex = 3;
            this.OCB_Backgnd.DoAction += new OCBrowser.DoActionEventHandler(this.OCB_Backgnd_DoAction);
            this.OCB_Backgnd.Text = "Backgnd Browser";
            if (Machine.isNewMMI)
            {
                this.OCB_Backgnd.Font = new Font("Monaco", 12f * MMIConfig.FontStretch, FontStyle.Regular);
            }
            CustomApi.OCB_Backgnd = this.OCB_Backgnd;
            // 
            // Pan_BackBone
            // 
            rect = CustomApi.GetPanelRectangle(Paths.Res.RePath("\\Common\\AppData\\Backgnd.xml"), "Pan_BackBone");
            if (rect.DataValid)
            {
                this.Pan_BackBone.Location = new Point((int)(rect.Left * MMIConfig.LayoutHStretch), (int)(rect.Top * MMIConfig.LayoutVStretch));
                this.Pan_BackBone.Size = new Size((int)(rect.Width * MMIConfig.LayoutHStretch), (int)(rect.Height * MMIConfig.LayoutVStretch));
            }
            else
            {
                this.Pan_BackBone.Location = new Point(1, 21);
                this.Pan_BackBone.Size = new Size(798, 478);
            }
            this.Pan_BackBone.BorderStyle = rect.PanelBorder;
            this.Pan_BackBone.Name = "Pan_BackBone";
            this.Pan_BackBone.TabIndex = 5;
            // 
            // Fbr_FunctionKey
            // 
            rect = CustomApi.GetPanelRectangle(Paths.Res.RePath("\\Common\\AppData\\Backgnd.xml"), "Pan_FenuBar");
            if (rect.DataValid)
            {
                this.Fbr_FunctionKey.Location = new Point((int)(rect.Left * MMIConfig.LayoutHStretch), (int)(rect.Top * MMIConfig.LayoutVStretch));
                this.Fbr_FunctionKey.Size = new Size((int)(rect.Width * MMIConfig.LayoutHStretch), (int)(rect.Height * MMIConfig.LayoutVStretch));
            }
            else
            {
                this.Fbr_FunctionKey.Location = new Point(0, 550);
                this.Fbr_FunctionKey.Size = new Size(800, 45);
            }
            this.Fbr_FunctionKey.Name = "Fbr_FunctionKey";
            this.Fbr_FunctionKey.TabIndex = 0;
            this.Fbr_FunctionKey.Font = new Font(MMIConfig.DefAppFontType, MMIConfig.nFenubarFontSize * MMIConfig.FontStretch, FontStyle.Regular);
            this.Fbr_FunctionKey.Text = "ocFenuBar1";
            this.Fbr_FunctionKey.DoAction += new OCFenuBar.DoActionEventHandler(this.Fbr_FunctionKey_DoAction);
            this.Fbr_FunctionKey.GotFocus += new EventHandler(this.Fbr_GotFocus);
            // 
            // timers
            // 
            this.tmr_Time.Interval = 1000;
            this.tmr_Time.Tick += new EventHandler(this.tmr_Time_Tick);
            this.tmr_300ms.Interval = 300;
            this.tmr_300ms.Tick += new EventHandler(this.tmr_300ms_Tick);
            this.tmr_50ms.Interval = 50;
            this.tmr_50ms.Tick += new EventHandler(this.tmr_50ms_Tick);
            // 
            // FrmBackgnd
            // 
            this.ClientSize = new Size(Machine.Param.ScrResolutionWidth, Machine.Param.ScrResolutionHeight);
            this.KeyPreview = true;
            this.KeyDown += new KeyEventHandler(this.Fbr_KeyDown);
            this.KeyUp += new KeyEventHandler(this.Fbr_KeyUp);
            this.Controls.Add(this.Fbr_FunctionKey);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Text = "CNC Monitor";
            this.Load += new EventHandler(this.FrmBackgnd_Load);
            this.FormBorderStyle = FormBorderStyle.Fixed3D;
            this.Name = "FrmBackgnd";
            this.StartPosition = FormStartPosition.Manual;
            this.ResumeLayout(false);
        }

        private void Fbr_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Escape && e.KeyCode < Keys.F1 && e.KeyCode > Keys.F12)
            {
                return;
            }
            Fbr_FunctionKey.SendKeyDown(e.KeyCode);
        }
        private void Fbr_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Escape && e.KeyCode < Keys.F1 && e.KeyCode > Keys.F12)
            {
                return;
            }
            Fbr_FunctionKey.SendKeyUp(e.KeyCode);
        }
        private void Fbr_GotFocus(object sender, EventArgs e)
        {
            if(ActivePanel!=null)
            {
                ActivePanel.SetChildFocus();
            }
        }
    }
}

/*
 * Builds and runs the main CNC monitor window. Main waits for any other copy of the process to
 * exit, prepares resources and the TCP link, optionally restores staged install data, then runs
 * the form. The constructor fills the action tables, builds the controls, screens and function-key
 * bar, and subscribes to kernel events. Button, browser, screen and script actions all flow
 * through Fbr_FunctionKey_DoAction, which checks authority, splits the text on ';' and tries the
 * high-priority table, the screen manager, the FenuDoAction table and then the active panel. Three
 * UI timers drive MMIState updates, background actions on R5998 changes, the MPG popup on R606
 * changes and the screen saver, while kernel mode, status, reset and parameter events keep
 * buttons, programs and the DNC stream in step.
 */
namespace CncMon
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Drawing;
    using System.Threading;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using System.Diagnostics;
    using System.Globalization;
    using Calleno.OpenCNC;
    using Calleno.OpenCNC.Forms;
    using Calleno.MMICommon;
    using static Calleno.MMICommon.FileUtilities;
    using Tools = Calleno.MMICommon.Tools;
    using Install_Backup = Calleno.MMICommon.Install_Backup;
    using Paths = Calleno.MMICommon.Paths;
    using Utility = MI.OpenInstaller.Utility.Utility;
    using SerialServoEnum = Calleno.MMICommon.SerialServoEnum;

    public partial class FrmBackgnd : Form
    {
        /// <summary>
        /// Maps action keys to handlers. Add throws on a duplicate key, so each key can appear only
        /// once across both fill methods.
        /// </summary>
        private Dictionary<string, DoActionHandler> FenuDoAction = new Dictionary<string, DoActionHandler>();
        private void InitFenuActionDic()
        {
            // Keys for actions without '_' must match the action text exactly, case included,
            // because the dispatcher upper-cases only the part cut before an underscore.
            FenuDoAction.Add("Generate940iProgram", new DoActionHandler(Generate940iProgram));

            FenuDoAction.Add("DoHalfCoordiante", new DoActionHandler(DoHalfCoordiante));
            FenuDoAction.Add("DoClearCoordinate", new DoActionHandler(DoClearCoordinate));
            FenuDoAction.Add("DoClearAllCoordinate", new DoActionHandler(DoClearAllCoordinate));

            FenuDoAction.Add("DoCustomF3", new DoActionHandler(DoCustomF3));
            FenuDoAction.Add("DoClearCycleTime", new DoActionHandler(DoClearCycleTime));
            FenuDoAction.Add("CycleStart", new DoActionHandler(CycleStart));
            FenuDoAction.Add("Reset", new DoActionHandler(Reset));
            FenuDoAction.Add("DoEnd", new DoActionHandler(DoEnd));
            FenuDoAction.Add("ShowMenuOffset", new DoActionHandler(ShowMenuOffset));
            FenuDoAction.Add("DoChangeMPGShiftFBtn", new DoActionHandler(DoChangeMPGShiftFBtn));
            FenuDoAction.Add("ExitMPG", new DoActionHandler(ExitMPG));
            FenuDoAction.Add("DoEsc", new DoActionHandler(DoEsc));
            FenuDoAction.Add("ShowDNCProgFileMang", new DoActionHandler(ShowDNCProgFileMang));
            FenuDoAction.Add("ResetDNCData", new DoActionHandler(ResetDNCData));
            FenuDoAction.Add("RollBackFenu", new DoActionHandler(FenuRollBack));

            FenuDoAction.Add("CustomSIPOnOff", new DoActionHandler(CustomSIPOnOff));

            FenuDoAction.Add("DoScreenSaver", new DoActionHandler(DoScreenSaver));

            FenuDoAction.Add("DoTouchAdjust", new DoActionHandler(DoTouchAdjust));
        }
        /// <summary>
        /// Example: "FENULINKTO_.." is looked up as FENULINKTO, and the handler receives the full
        /// text, cuts "FENULINKTO_" off and links the bar up one level.
        /// </summary>
        private void InitCustomFenuDoActionDic()
        {
            //巨集
            FenuDoAction.Add("FENULINKTO", new DoActionHandler(FENULINKTO));
            FenuDoAction.Add("CUSTOMFENU", new DoActionHandler(CUSTOMFENU));
            // These take a parameter after '_', so their keys are upper-cased like the dispatcher's.
            FenuDoAction.Add("PUTMAINTITLE", new DoActionHandler(PutMainTitle));
            FenuDoAction.Add("DOSELECTFILE", new DoActionHandler(DoSelectFile));
            FenuDoAction.Add("SHOWHELPWINDOW", new DoActionHandler(ShowHelpWindow));

            //按鈕資訊動態更新
            FenuDoAction.Add("CUSTOMPASS", new DoActionHandler(CUSTOMPASS));
            FenuDoAction.Add("CUSTOMACT", new DoActionHandler(CUSTOMACT));
            // CUSTOMDEV is absent here; HighPriorityAction handles it, so its actions never reach
            // the screen manager.
            FenuDoAction.Add("CUSTOMDEVSTR", new DoActionHandler(CUSTOMDEVSTR));
            FenuDoAction.Add("CUSTOMSIP", new DoActionHandler(CUSTOMSIP));
            FenuDoAction.Add("DLL", new DoActionHandler(DLL));

            FenuDoAction.Add("FENUBTNATTR", new DoActionHandler(FENUBTNATTR));
            FenuDoAction.Add("BACKGNDATTR", new DoActionHandler(BACKGNDATTR));

            //Macro行轉換
            FenuDoAction.Add("PAGE UP", new DoActionHandler(KEYCODE_PAGEUP));
            FenuDoAction.Add("PAGE DOWN", new DoActionHandler(KEYCODE_PAGEDOWN));
            FenuDoAction.Add("Page Up", new DoActionHandler(KEYCODE_PAGEUP));
            FenuDoAction.Add("Page Down", new DoActionHandler(KEYCODE_PAGEDOWN));
            // "KEYCODE_<name>" sends the key named by the text after "KEYCODE_".
            FenuDoAction.Add("KEYCODE", new DoActionHandler(KEYCODE));
        }

        #region Construction

        /// <summary>
        /// Order matters. The action tables are filled before InitializeComponent and CreateScreen
        /// because CreateScreen already dispatches actions, and InitializeComponent creates the bar
        /// and browser that CreateScreen uses. m_R5998 is sampled first so that the 50 ms timer
        /// reacts only to later changes of that register.
        /// </summary>
        public FrmBackgnd()
        {
            Install_Backup.SB.WriteMsg(40, "MMI: FrmBackgnd()");
            Install_Backup.SB.WriteMsg("MMI: Init.MMI_Phase1()");
            Init.MMI_Phase1();
            Install_Backup.SB.WriteMsg("MMI: Frm_PassAP()");
            m_R5998 = Cnc.PLC.RRegister[5998];
            Tools.NcFile.Initial();
            // Runs before the window exists and may reset the kernel DNC buffer when NETDNC was
            // left as the main program.
            InitialMainProg();
            InitHighPriorityDic();
            InitFenuActionDic();
            InitCustomFenuDoActionDic();
            Install_Backup.SB.WriteMsg("MMI: InitializeComponent()");
            InitializeComponent();
            Install_Backup.SB.WriteMsg(90, "MMI: CreateScreen()");
            CreateScreen();
            Init.MMI_Phase2();
            // A version mismatch between client and kernel opens a warning popup, and loading
            // continues.
            if (Ver.Client() != Ver.Kernel())
            {
                Fbr_FunctionKey_DoAction(this, new ActionEventArgs("POPUPXML_VerConfictWarning.xml_430_300"));
            }
            // Runs after CreateScreen has chosen the start page. With the form as sender, the DLL
            // handler acts on the deepest active panel.
            Fbr_FunctionKey_DoAction(this, new ActionEventArgs("DLL_InitializedActs"));
            Init.WriteRegInfo();

            // Kernel events are subscribed only after the screens exist, because their handlers
            // touch bar buttons and screens; FrmBackgnd_Load then calls each handler once by hand.
            CncEvent.CncParamChanged += new EventHandler(Cnc_OnParamChanged);
            CncEvent.CncResetHappen += new EventHandler(Cnc_OnResetHappen);
            CncEvent.CncModeChanged += new EventHandler(Cnc_OnCncModeChanged);
            CncEvent.CncStatusChanged += new EventHandler(Cnc_OnCncStatusChanged);
            // With popup alarms this marquee handler is not attached; CreateScreen adds
            // ScrPopupAlarm instead.
            if (!MMIConfig.isAlarmPopup)
            {
                CncEvent.CncAlarmChanged += new EventHandler(Cnc_OnAlarmChanged);
            }
            Machine.SerialParamChange += new Machine.SerialServoEventHandler(Machine_SerialParamChange);

            // Sets every DNC slot to "" before any DNC code reads slot lengths, and before the
            // breakpoint search handler can run.
            ResetDNCData(this, null);
            DNCVar.DoDNCBreakPointSearch += new DNCVar.DoDNCBreakPointSearchEventHandler(DNCVar_DoDNCBreakPointSearch);
        }

        [STAThread]
        private static void Main(string[] args)
        {
            // GetUpperBound(0) > 0 means at least two processes share this name: this one and
            // another. The loop waits one second per check and quits without starting after six
            // waits. Example: waitCount reaches 6 after about six seconds, 6 > 5, and Main
            // returns.
            string processName = Process.GetCurrentProcess().ProcessName;
            int waitCount = 0;
            while (Process.GetProcessesByName(processName).GetUpperBound(0) > 0)
            {
                Thread.Sleep(1000);
                waitCount++;
                if (waitCount > 5)
                {
                    return;
                }
            }

            // Fixes the culture of the UI thread to en-US, so number and date formatting there
            // does not follow the device locale.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            CncSetting.StartUp = false;
            Install_Backup.SB.InitMsgQueue();
            Install_Backup.SB.WriteMsg(30, "MMI: StartUp");
            Init.DelStdFilesInOCRes();
            Init.CreateOCResStructure();

            // Any TransferMode other than "0" sets up the TCP link. args[0], when present, is the
            // retry count that NetworkSettingDialogShow passes when it restarts this program.
            if (Calleno.MMICommon.Dipole.Scr_ClientConf.ConfigFile.GetConfigNodeValue("TransferMode") != "0")
            {
                if (args.Length > 0)
                {
                    OcApiTCP.RetriedTime = (uint)Utility.FastIntParse(args[0]);
                }
                Install_Backup.SB.WriteMsg("MMI: InitDipole");
                InitDipole();
            }

            Install_Backup.SB.WriteMsg("MMI: LoadKernelServerConfig");
            LoadKernelServerConfig();

            // Runs only in local mode and only when the StartInstall.txt marker exists.
            if (!OcApiTCP.IsTCPMode() && File.Exists(Paths.Dir.UserTmp + "\\StartInstall.txt"))
            {
                RecoverSysDataInstall();
            }

            Install_Backup.SB.WriteMsg("MMI: Run()");
            Cnc.OPLogPost(4098, 0);
            // Application.Run blocks until the form closes, so the second log post runs only at
            // exit.
            Application.Run(new FrmBackgnd());
            Cnc.OPLogPost(4099, 0);
        }

        /// <summary>
        /// Copies staged Macro and NcFiles content from the user temp folder into the live folders,
        /// showing a progress message on its own thread. If both copies fail, only the NcFiles
        /// error is shown, because it is written last. The temp folder, including the marker file,
        /// is removed only when the restore succeeded, so a failed restore keeps its files.
        /// </summary>
        private static void RecoverSysDataInstall()
        {
            ThreadWithMessage startMessage = new ThreadWithMessage("Install SysData", "Start Re-Install SysData...");
            Thread startMessageThread = new Thread(startMessage.ThreadProc);
            startMessageThread.Start();

            string tmpDir = Paths.Dir.UserTmp;
            string ncFilesDir = Paths.Dir.UserTmp + "\\NcFiles";
            string macroDir = Paths.Dir.UserTmp + "\\Macro";
            string errorMsg = "";
            ulong dirSize = 0;

            // Macro files are copied before NcFiles, each group only after its staged folder size
            // has been compared with the free space on the target.
            if (Directory.Exists(macroDir))
            {
                List<string> macroFiles = new List<string>();
                DirectoryInfo macroInfo = new DirectoryInfo(macroDir);
                // GetFiles returns only files directly in the folder, so subfolders of the staged
                // folder are not copied.
                foreach (FileInfo file in macroInfo.GetFiles("*"))
                {
                    macroFiles.Add(macroDir + "\\" + file.Name);
                }
                dirSize = Tools.Disk.GetSize(macroDir);
                // A folder larger than the free space is not copied at all and sets "Disk is
                // Full".
                if (dirSize > Tools.Disk.GetFreeSpace(Paths.Dir.Macro))
                {
                    errorMsg = "Disk is Full";
                }
                else if (!FileCopyBox.ListCopyTo(macroFiles, Paths.Dir.Macro, true, true))
                {
                    errorMsg = "Copy File Fail in Macro";
                }
            }

            if (Directory.Exists(ncFilesDir))
            {
                List<string> ncFiles = new List<string>();
                DirectoryInfo ncInfo = new DirectoryInfo(ncFilesDir);
                foreach (FileInfo file in ncInfo.GetFiles("*"))
                {
                    ncFiles.Add(ncFilesDir + "\\" + file.Name);
                }
                dirSize = Tools.Disk.GetSize(ncFilesDir);
                if (dirSize > Tools.Disk.GetFreeSpace(Paths.CncDir.NC))
                {
                    errorMsg = "Disk is Full";
                }
                else if (!FileCopyBox.ListCopyTo(ncFiles, Paths.CncDir.NC, true, true))
                {
                    errorMsg = "Copy File Fail in NCFile";
                }
            }

            if (startMessageThread != null)
            {
                // The start message thread is aborted before the result message appears.
                startMessageThread.Abort();
            }

            if (errorMsg.Length == 0)
            {
                ThreadWithMessage finishMessage = new ThreadWithMessage("Re-Install Finish", "Re-Install SysData Success.");
                Thread finishMessageThread = new Thread(finishMessage.ThreadProc);
                finishMessageThread.Start();
                // The result message stays up for three seconds, then its thread is aborted.
                Thread.Sleep(3000);
                if (finishMessageThread != null)
                {
                    finishMessageThread.Abort();
                }
            }
            else
            {
                ThreadWithMessage failMessage = new ThreadWithMessage("Re-Install Fail", errorMsg);
                Thread failMessageThread = new Thread(failMessage.ThreadProc);
                failMessageThread.Start();
                Thread.Sleep(3000);
                if (failMessageThread != null)
                {
                    failMessageThread.Abort();
                }
            }

            if (errorMsg.Length == 0)
            {
                Tools.Disk.Dir.CheckAndRemove(tmpDir);
            }
        }
        #endregion

        #region Screen

        /// <summary>
        /// Does nothing when the target is already active. A non-popup target hides the current
        /// screen, while a popup leaves it visible underneath; the previous screen goes to
        /// ActivePanelBak, which ExitMPG restores.
        /// </summary>
        private void SwitchScreen(ScreenBase TargetScreen)
        {
            if (ActivePanel != TargetScreen)
            {
                if (ActivePanel != null && isHidePreScreen(TargetScreen))
                {
                    setScreenHide(ActivePanel);
                }
                setScreenFront(TargetScreen);
                ActivePanelBak = ActivePanel;
                ActivePanel = TargetScreen;
            }
        }

        /// <summary>
        /// Works like SwitchScreen, but the target is also shown through DoShow before it becomes
        /// active.
        /// </summary>
        private void SwitchScreenAndDoShow(ScreenBase TargetScreen)
        {
            if (ActivePanel != TargetScreen)
            {
                if (ActivePanel != null && isHidePreScreen(TargetScreen))
                {
                    setScreenHide(ActivePanel);
                }
                setScreenFront(TargetScreen);
                DoShow(TargetScreen);
                ActivePanelBak = ActivePanel;
                ActivePanel = TargetScreen;
            }
        }

        /// <summary>
        /// Popups overlay the previous screen, so only non-popup targets hide it.
        /// </summary>
        private bool isHidePreScreen(ScreenBase screen)
        {
            if (screen.IsPopup)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// These three wrappers tolerate null, so callers can pass ActivePanel or ActivePanelBak
        /// before any screen is active.
        /// </summary>
        private void setScreenHide(ScreenBase screen)
        {
            if (screen != null)
            {
                screen.setScreenHide(screen);
            }
        }

        private void setScreenFront(ScreenBase screen)
        {
            if (screen != null)
            {
                screen.setScreenFront(screen);
            }
        }

        private void DoShow(ScreenBase screen)
        {
            if (screen != null)
            {
                screen.setScreenShow(screen);
            }
        }

        /// <summary>
        /// Builds the bar, registers every screen and popup with ScreenManager and shows the start
        /// page. Machine type flags decide which screens exist.
        /// </summary>
        private void CreateScreen()
        {
            // When the registry reports version 0, two registry values receive fixed start values.
            if (Cnc.RegistryVar.RegistryVersion == 0)
            {
                Cnc.RegistryVar[4001] = 0x00FF00FF;
                Cnc.RegistryVar[4002] = 0x00FFFF00;
            }

            // The background action list is loaded from Backgnd.xml, and its actions, like those
            // of MMIState, go through the central dispatcher.
            m_BackgndActionList.Load_Backgnd_File(Paths.Res.RePath("\\Common\\AppData\\Backgnd.xml"));
            m_BackgndActionList.DoFenuAction += new BackgndActionList.DoFenuActionHandler(Fbr_FunctionKey_DoAction);
            m_MMIState.DoFenuAction += new MMIState.DoFenuActionHandler(Fbr_FunctionKey_DoAction);
            m_MMIState.DoChangeFenu += new MMIState.DoChangeFenuEventHandler(FenuLinkChange);

            CustomApi.Fbr_FunctionKey = Fbr_FunctionKey;
            DealWithFenubar();

            // Key handlers run in subscription order: Fbr_KeyDown from InitializeComponent, then
            // the MMIApi capture, then the bar handler, then the screen saver reset added below.
            this.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            this.KeyDown += new KeyEventHandler(Fbr_FunctionKey_KeyDown);
            this.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
            this.KeyUp += new KeyEventHandler(Fbr_FunctionKey_KeyUp);
            Fbr_FunctionKey.BringToFront();

            // m_ScreenManager must exist before any action is dispatched, because the dispatcher
            // calls its ProcessAction; the start-page actions below come after it.
            m_ScreenManager = new ScreenManager(Pan_BackBone);
            m_ScreenManager.DoPutHint += new ScreenManager.DoPutHintEventHandler(PutHint);
            m_ScreenManager.DoReadInput += new ScreenManager.DoReadInputHandler(ReadInputLine);
            m_ScreenManager.DoChangeFenu += new ScreenManager.DoChangeFenuEventHandler(FenuLinkChange);
            m_ScreenManager.DoChangeFenuButton += new ScreenManager.DoChangeFenuButtonEventHandler(FenuButtonChange);
            m_ScreenManager.DoShowHelp += new ScreenManager.DoShowHelpEventHandler(ShowHelp);
            m_ScreenManager.DoBrowserAction += new ScreenManager.DoBrowserActionEventHandler(Fbr_FunctionKey_DoAction);
            m_ScreenManager.ActiveScreenChanged += new ScreenManager.ActiveScreenChangedHandler(ScreenMgr_ActiveScreenChanged);
            m_ScreenManager.SendKeyBoardValueToInputLine += new ScreenManager.DoSendKeyBoardValueToInputLine(ScreenMgr_SendKeyBoardValueToInputLine);
            // Keys and mouse moves on the screens and dialogs wake the screen saver and restart its count.
            m_ScreenManager.MouseHandlerProc = ScreenSaver_MouseAndKeyHandle;
            MMI_MessageBox.MouseHandlerProc = ScreenSaver_MouseAndKeyHandle;
            MMI_MessageBox.KeyHandlerProc = ScreenSaver_MouseAndKeyHandle;
            FileDialogBox.MouseHandlerProc = ScreenSaver_MouseAndKeyHandle;
            FileDialogBox.KeyHandlerProc = ScreenSaver_MouseAndKeyHandle;
            this.KeyDown += delegate { ScreenSaver_MouseAndKeyHandle(); };

            m_PopupMPG = new ScrPopupMPG();
            m_PopupMPG.Location = new Point((int)(100d * MMIConfig.LayoutHStretch), (int)(150d * MMIConfig.LayoutHStretch));
            m_PopupMPG.Size = new Size((int)(300d * MMIConfig.LayoutHStretch), (int)(200d * MMIConfig.LayoutHStretch));
            m_PopupMPG.Parent = this;
            m_PopupMPG.DoExitScreen += new ScreenBase.DoExitScreenEventHandler(PopupMessageClose);
            m_PopupMPG.Visible = false;

            m_ScreenManager.AddScreen(new Scr_FeatureCoordinate(), this);
            m_ScreenManager.AddScreen(new Scr_PosCoord(), this);
            m_ScreenManager.AddScreen(new Scr_WorkPiece(), this);
            m_ScreenManager.AddScreen(new Scr_ExportItem(), this);
            m_ScreenManager.AddScreen(new Scr_AutoCenter(), this);
            m_ScreenManager.AddScreen(new Scr_AutoTool(), this);
            m_ScreenManager.AddScreen(new Scr_ToolManagement(), this);
            m_ScreenManager.AddScreen(new Scr_Monitor(), this);
            // Lathes get the lathe tool screens; all other machines get the mill tool screens.
            if (Machine.isLathe)
            {
                m_ScreenManager.AddScreen(new Scr_ToolLathe(), this);
                m_ScreenManager.AddScreen(new Scr_LatheWorkpieceShift(), this);
            }
            else
            {
                m_ScreenManager.AddScreen(new Scr_ToolNo(), this);
                m_ScreenManager.AddScreen(new Scr_ToolMill(), this);
            }
            m_ScreenManager.AddScreen(new ScrTxtEditor(), this);
            m_ScreenManager.AddScreen(new Scr_FileMgr(), this);
            m_ScreenManager.AddScreen(new Scr_Simu(), this);
            m_ScreenManager.AddScreen(new ScrParam(), this);
            m_ScreenManager.AddScreen(new Scr_SystemSet(), this);
            m_ScreenManager.AddScreen(new Calleno.MMICommon.Dipole.Scr_ClientConf(), this);
            m_ScreenManager.AddScreen(new Calleno.MMICommon.Dipole.Scr_ServerConf(), this);
            m_ScreenManager.AddScreen(new Scr_HSHPParameter(), this);
            m_ScreenManager.AddScreen(new Scr_HSHPQuickParameter(), this);
            m_ScreenManager.AddScreen(new ScrDiagnostic(), this);
            m_ScreenManager.AddScreen(new ScrAlarm(), this);
            m_ScreenManager.AddScreen(new Scr_SetSysParam(), this);
            m_ScreenManager.AddScreen(new Scr_History(), this);
            m_ScreenManager.AddScreen(new Scr_SystemInfo(), this);
            m_ScreenManager.AddScreen(new Scr_Ladder(), this);
            m_ScreenManager.AddScreen(new Scr_DipoleLog(), this);
            m_ScreenManager.AddScreen(new Scr_WorkRecord(), this);
            if (Machine.isSerialServo)
            {
                m_ScreenManager.AddScreen(new Scr_SerialTunning(), this);
                m_ScreenManager.AddScreen(new Scr_STAutoTune(), this);
                m_ScreenManager.AddScreen(new Scr_AbsoluteSetting(), this);
                m_ScreenManager.AddScreen(new Scr_SerialParam(), this);
                m_ScreenManager.AddScreen(new Scr_SerialServoInfo(), this);
            }
            m_ScreenManager.AddScreen(new Scr_AdjustApplication(), this);
            m_ScreenManager.AddScrCustomXML(new Scr_CustomXml(), this);
            m_ScreenManager.AddScreen(new Scr_AuthoManager(), this);
            m_ScreenManager.AddScreen(new Scr_MMIConfig(), this);
            if (Machine.isNewMMI && Machine.is8KeyFenu)
            {
                m_ScreenManager.AddScreen(new Scr_MyFavorite(), this);
            }
            if (Machine.isEnableSerialPLCAxis)
            {
                m_ScreenManager.AddScreen(new Scr_SerialPLCAxisParam(), this);
                m_ScreenManager.AddScreen(new Scr_SerialPLCAxisDiag(), this);
            }

            // With RefBackBone, the popup positions below are offset by the top-left corner of
            // Pan_BackBone; otherwise the offsets stay 0. Example: with Pan_BackBone at (1, 21),
            // the password popup is placed at (231, 171) before Tools.ReLayout.Point applies.
            if (MMIConfig.PopupScreenPosType == MMIConfig.EPopupScreenPosType.RefBackBone)
            {
                BackBoneShiftLeft = Pan_BackBone.Left;
                BackBoneShiftTop = Pan_BackBone.Top;
            }

            m_ScreenManager.AddScreen(new Scr_NetSet(), this);
            m_ScreenManager.AddScreen(new Scr_About(), this);
            m_ScreenManager.AddScrPopupCustomXML(new Scr_CustomXml(true), this);
            m_ScreenManager.AddPopupScreen(new Frm_PassAP(), this, Tools.ReLayout.Point(BackBoneShiftLeft + 230, BackBoneShiftTop + 150), Tools.ReLayout.Size(340, 160));
            m_ScreenManager.AddPopupScreen(new ScrPopupAutho(), this, Tools.ReLayout.Point(BackBoneShiftLeft + 230, BackBoneShiftTop + 150), Tools.ReLayout.Size(340, 190));
            m_ScreenManager.AddPopupScreen(new Scr_MDI(), this, Tools.ReLayout.Point(BackBoneShiftLeft + 195, BackBoneShiftTop + 100), Tools.ReLayout.Size(410, 320));
            m_ScreenManager.AddPopupScreen(new Scr_FileSel(), this, Tools.ReLayout.Point(BackBoneShiftLeft + 50, BackBoneShiftTop + 5), Tools.ReLayout.Size(700, 455));
            m_ScreenManager.AddPopupScreen(new Scr_SimuParam(), this, Tools.ReLayout.Point(BackBoneShiftLeft + 80, BackBoneShiftTop + 55), Tools.ReLayout.Size(640, 450));

            Scr_KeyBoard keyBoard = new Scr_KeyBoard();
            // The keyboard popup is registered with a zero rectangle and then handed to the
            // manager as its keyboard.
            m_ScreenManager.AddPopupScreen(keyBoard, this, new Point(0, 0), new Size(0, 0));
            m_ScreenManager.SetScrKeyboard(keyBoard);
            m_ScreenManager.AddPopupScreen(new ScrPopupInput(), this, new Point(0, 0), new Size(0, 0));

            // Plugins load before the start page is chosen, because PluginExits is asked next.
            m_ScreenManager.PluginLoad(this);

            // Start page order: the CustomHomePage plugin, else MainF3.xml when it exists, else
            // the machine menu.
            if (m_ScreenManager.PluginExits("CustomHomePage"))
            {
                Fbr_FunctionKey_DoAction(this, new ActionEventArgs("CUSTOMPLUGIN_CustomHomePage"));
            }
            else if (File.Exists(Paths.Res.RePath("\\Common\\AppData\\MainF3.xml")))
            {
                Fbr_FunctionKey_DoAction(this, new ActionEventArgs("CUSTOMXML_MainF3.xml"));
            }
            else
            {
                Fbr_FunctionKey_DoAction(this, new ActionEventArgs("ShowMenuMachine"));
            }

            // Added last and only in popup alarm mode, the mode in which the constructor skips the
            // marquee handler.
            if (MMIConfig.isAlarmPopup)
            {
                m_ScreenManager.AddPopupScreen(new ScrPopupAlarm(), this,
                    new Point((int)(100d * MMIConfig.LayoutHStretch), (int)(150d * MMIConfig.LayoutVStretch)),
                    new Size((int)(600d * MMIConfig.LayoutHStretch), (int)(194d * MMIConfig.LayoutVStretch)));
            }

            AuthoManager.OnUserChanged += new AuthoManager.OnUserChangedEventHandler(AuthorityManager_OnUserChanged);
        }

        /// <summary>
        /// A null screen leaves both the active and the backup screen unchanged.
        /// </summary>
        private void ScreenMgr_ActiveScreenChanged(ScreenBase NewScreen)
        {
            if (NewScreen != null)
            {
                ActivePanelBak = ActivePanel;
                ActivePanel = NewScreen;
            }
        }

        /// <summary>
        /// Input from the keyboard popup replaces the whole value of the input box.
        /// </summary>
        private void ScreenMgr_SendKeyBoardValueToInputLine(string KeyBoardValue)
        {
            OCB_Backgnd.ComponentProperty["Inl_Inputbox.Value"] = KeyBoardValue;
        }

        /// <summary>
        /// Closing the MPG popup also links the bar back one level and sends the popup behind the
        /// other controls.
        /// </summary>
        private void PopupMessageClose(object sender, EventArgs e)
        {
            Fbr_FunctionKey_DoAction(this, new ActionEventArgs("DoExitPopup"));
            if (m_PopupMPG.Visible)
            {
                Fbr_FunctionKey.LinkTo("..");
                m_PopupMPG.Visible = false;
                m_PopupMPG.SendToBack();
            }
        }
        #endregion

        #region Fenubar

        /// <summary>
        /// The 8-key layout uses CncFenu.xml and the 5-key layout uses CncFenu5.xml. The button
        /// adjustments below run only after all extension files have been added.
        /// </summary>
        private void DealWithFenubar()
        {
            string mainFenubar = "CncFenu.xml";
            if (Machine.is8KeyFenu)
            {
                Fbr_FunctionKey.NumOfButton = 8;
            }
            else
            {
                Fbr_FunctionKey.NumOfButton = 5;
                mainFenubar = "CncFenu5.xml";
            }
            Fbr_FunctionKey.FenuXML = Paths.Res.RePath("\\Common\\" + mainFenubar);
            Attach_and_Modify_Fbr(mainFenubar);

            if (Machine.isNewMMI && Machine.is8KeyFenu)
            {
                FavorInfo.ChangeFavorBtn();
            }

            CheckisShowHSHP();
            CheckMachineModelConfig();
            ChangeBtnStateDependentOnModeAndStatus();
            changeToolManagBtn();
            changeSetToolLengthBtn();
            changeGaugeZTeachBtn();
            SetFenubarProperty();
        }

        /// <summary>
        /// Extensions are added in this order: attach then modify files for each standard root,
        /// then for each product root, then the maker folder's Cus file for the main menu, then its
        /// standard and custom attach and modify folders. Example: a 5-key bar looks for
        /// CusCncFenu5.xml and shows the CusF3 button only when that file exists.
        /// </summary>
        private void Attach_and_Modify_Fbr(string mainFenubar)
        {
            string commonDir;
            for (int i = 0; i < Paths.Res.Std.Roots.Count; i++)
            {
                commonDir = Paths.Res.Std.Roots[i] + "\\Common";
                AddExtFenuDir(commonDir + "\\StandardFenu\\AttachFenu", false);
                AddExtFenuDir(commonDir + "\\StandardFenu\\ModifyFenu", true);
            }
            for (int i = 0; i < Paths.Res.Prd.Roots.Count; i++)
            {
                commonDir = Paths.Res.Prd.Roots[i] + "\\Common";
                AddExtFenuDir(commonDir + "\\StandardFenu\\AttachFenu", false);
                AddExtFenuDir(commonDir + "\\StandardFenu\\ModifyFenu", true);
            }

            commonDir = Paths.Res.Maker.Common;
            string stdAttachDir = commonDir + "\\StandardFenu\\AttachFenu";
            string stdModifyDir = commonDir + "\\StandardFenu\\ModifyFenu";
            string cusAttachDir = commonDir + "\\CustomFenu\\AttachFenu";
            string cusModifyDir = commonDir + "\\CustomFenu\\ModifyFenu";

            if (File.Exists(commonDir + "\\Cus" + mainFenubar))
            {
                Fbr_FunctionKey.addExtendFenu(commonDir + "\\Cus" + mainFenubar, false);
                Fbr_FunctionKey.Button["main.CusF3"].Enabled = true;
                Fbr_FunctionKey.Button["main.CusF3"].Visible = true;
            }

            AddExtFenuDir(stdAttachDir, false);
            AddExtFenuDir(stdModifyDir, true);
            AddExtFenuDir(cusAttachDir, false);
            AddExtFenuDir(cusModifyDir, true);
        }

        /// <summary>
        /// A missing folder is skipped and files with other extensions are ignored. Files load in
        /// the order Directory.GetFiles returns them, which is not guaranteed to be sorted.
        /// </summary>
        private void AddExtFenuDir(string fenuDir, bool isModify)
        {
            if (Directory.Exists(fenuDir))
            {
                string[] files = Directory.GetFiles(fenuDir);
                for (int i = 0; i < files.Length; i++)
                {
                    if (Tools.Str.Equ(Tools.Disk.File.Ext(files[i]), ".xml", true))
                    {
                        Fbr_FunctionKey.addExtendFenu(files[i], isModify);
                    }
                }
            }
        }

        private void changeToolManagBtn()
        {
            bool enabled = Machine.Param.isToolMgrEnable;
            Fbr_FunctionKey.Button["ToolManagement"].Enabled = enabled;
        }

        /// <summary>
        /// Only lathes change here. SetToolLength follows the parameter, four buttons are enabled,
        /// and ShiftToolWear and ToolNo are disabled.
        /// </summary>
        private void changeSetToolLengthBtn()
        {
            bool enabled = Machine.Param.isSetToolLengthEnable;
            if (Machine.isLathe)
            {
                Fbr_FunctionKey.Button["SetToolLength"].Enabled = enabled;
                Fbr_FunctionKey.Button["SetToolWear"].Enabled = true;
                Fbr_FunctionKey.Button["SetToolNose"].Enabled = true;
                Fbr_FunctionKey.Button["WorkShift"].Enabled = true;
                Fbr_FunctionKey.Button["ShiftToolWear"].Enabled = false;
                Fbr_FunctionKey.Button["ToolNo"].Enabled = false;
            }
        }

        /// <summary>
        /// Only mills change GaugeZTeach, which is shown when five axes are enabled.
        /// </summary>
        private void changeGaugeZTeachBtn()
        {
            bool visible = Machine.isEnable5Axes;
            if (Machine.isMill)
            {
                Fbr_FunctionKey.Button["GaugeZTeach"].Visible = visible;
            }
        }

        private void CheckMachineModelConfig()
        {
            if (Machine.isNewMMI)
            {
                Fbr_FunctionKey.Button["Oscillograph"].Visible = false;
            }
            Fbr_FunctionKey.Button["InstallImage"].Enabled = false;
        }

        /// <summary>
        /// Non-mill machines hide and disable the HSHP setting button.
        /// </summary>
        private void CheckisShowHSHP()
        {
            if (!Machine.isMill)
            {
                Fbr_FunctionKey.Button["ParameterNext.HSHPSetting"].Visible = false;
                Fbr_FunctionKey.Button["ParameterNext.HSHPSetting"].Enabled = false;
            }
        }

        /// <summary>
        /// Each setting changes the bar only when it is valid: numbers must be positive integers,
        /// and flags must compare equal to "TRUE" or "FALSE" through Tools.Str.Equ. Any other value
        /// keeps the bar's current setting; for example, FenubarNoLR set to "yes" leaves NoLR as it
        /// was.
        /// </summary>
        private void SetFenubarProperty()
        {
            if (MMIConfig.FenubarAlignment.Length > 0 && Utility.isPositiveInt(MMIConfig.FenubarAlignment))
            {
                Fbr_FunctionKey.Alignment = Convert.ToInt32(MMIConfig.FenubarAlignment);
            }

            if (Tools.Str.Equ(MMIConfig.FenubarButton3D, "TRUE"))
            {
                Fbr_FunctionKey.Button3D = true;
            }
            else if (Tools.Str.Equ(MMIConfig.FenubarButton3D, "FALSE"))
            {
                Fbr_FunctionKey.Button3D = false;
            }

            if (MMIConfig.FenubarLevel3D.Length > 0 && Utility.isPositiveInt(MMIConfig.FenubarLevel3D))
            {
                Fbr_FunctionKey.Level3D = Convert.ToInt32(MMIConfig.FenubarLevel3D);
            }

            if (Tools.Str.Equ(MMIConfig.FenubarNoFunc, "TRUE"))
            {
                Fbr_FunctionKey.NoFunc = true;
            }
            else if (Tools.Str.Equ(MMIConfig.FenubarNoFunc, "FALSE"))
            {
                Fbr_FunctionKey.NoFunc = false;
            }

            if (Tools.Str.Equ(MMIConfig.FenubarNoLR, "TRUE"))
            {
                Fbr_FunctionKey.NoLR = true;
            }
            else if (Tools.Str.Equ(MMIConfig.FenubarNoLR, "FALSE"))
            {
                Fbr_FunctionKey.NoLR = false;
            }

            if (Tools.Str.Equ(MMIConfig.FenubarBigLR, "TRUE"))
            {
                Fbr_FunctionKey.BigLR = true;
            }
            else if (Tools.Str.Equ(MMIConfig.FenubarBigLR, "FALSE"))
            {
                Fbr_FunctionKey.BigLR = false;
            }

            if (Tools.Str.Equ(MMIConfig.FenubarTextOverPic, "TRUE"))
            {
                Fbr_FunctionKey.TextOverPic = true;
            }
            else if (Tools.Str.Equ(MMIConfig.FenubarTextOverPic, "FALSE"))
            {
                Fbr_FunctionKey.TextOverPic = false;
            }
        }

        /// <summary>
        /// The single entry point for bar, browser, screen, plugin, state and script actions. The
        /// whole string must pass CheckActionAuthority before any part runs, so one denied part
        /// blocks the rest and an empty string is dropped.
        /// </summary>
        private void Fbr_FunctionKey_DoAction(object sender, ActionEventArgs e)
        {
            if (!CheckActionAuthority(e.Action))
            {
                return;
            }

            // Parts split on ';' run in order; empty parts are still dispatched but are not
            // logged.
            foreach (string action in e.Action.Split(";".ToCharArray()))
            {
                ActionEventArgs actionArgs = new ActionEventArgs(action);
                if (!string.IsNullOrEmpty(action))
                {
                    Log.PostActionLog(action);
                }

                // The key is the part before the first '_' in upper case, or else the whole action
                // as written. Example: "PutMainTitle_Run" gives PUTMAINTITLE, and the handler
                // still receives the full "PutMainTitle_Run"; "CycleStart" stays CycleStart.
                int separator = action.IndexOf("_");
                string actionKey = action;
                if (separator != -1)
                {
                    actionKey = action.ToUpper().Substring(0, separator);
                }

                // High-priority handlers bypass the screen manager.
                if (HighPriorityAction.ContainsKey(actionKey))
                {
                    HighPriorityAction[actionKey](sender, actionArgs);
                }
                else
                {
                    // The screen manager gets the next chance. Keys it does not handle fall to
                    // FenuDoAction, and a key missing there passes the part to the active panel. A
                    // KeyNotFoundException raised inside a found handler takes the same path.
                    bool handled = m_ScreenManager.ProcessAction(sender, actionArgs, actionKey);
                    if (!handled)
                    {
                        try
                        {
                            FenuDoAction[actionKey](sender, actionArgs);
                        }
                        catch (KeyNotFoundException)
                        {
                            if (ActivePanel != null)
                            {
                                ActivePanel.ProcessAction(sender, actionArgs);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Browser actions are dispatched with the form as sender, so the DLL handler resolves its
        /// panel from the chain of active screens.
        /// </summary>
        private void OCB_Backgnd_DoAction(object sender, ActionEventArgs e)
        {
            Fbr_FunctionKey_DoAction(this, e);
        }

        /// <summary>
        /// Handlers such as FenuRollBack and CUSTOMPASS set RollBackFenu during a key press. The
        /// bar goes back one level when the key is released, and the flag is cleared.
        /// </summary>
        private void Fbr_FunctionKey_KeyUp(object sender, KeyEventArgs e)
        {
            if (RollBackFenu)
            {
                Fbr_FunctionKey.LinkTo("..");
                RollBackFenu = false;
            }
        }

        /// <summary>
        /// MMIState sees each key first, together with the popup alarm flag. Key value 238 reaches
        /// the active panel as F9, other keys arrive unchanged, and plugins get the key last.
        /// </summary>
        private void Fbr_FunctionKey_KeyDown(object sender, KeyEventArgs e)
        {
            bool isPopupAlarm = false;
            if (ActivePanel != null)
            {
                isPopupAlarm = ActivePanel.GetType().Name == "ScrPopupAlarm";
            }
            m_MMIState.GroupFunctionKeyAction(e, isPopupAlarm);

            if (e.KeyValue != 238)
            {
                ActivePanel.ScreenKeyDown(sender, e);
            }
            else
            {
                KeyEventArgs helpKey = new KeyEventArgs(Keys.F9);
                ActivePanel.ScreenKeyDown(sender, helpKey);
            }
            m_ScreenManager.PluginHotKeyDown(e);
        }

        private void ReadInputLine(object sender, ScreenManager e)
        {
            e.SetInputLine(ReadInputLine());
        }

        private void ReadInputLine(object sender, ScreenBase e)
        {
            e.ReadInputLine(ReadInputLine());
        }

        /// <summary>
        /// Each read returns the trimmed text and empties the box, so a second read returns "". The
        /// two overloads above hand the same value to the manager or to a screen.
        /// </summary>
        private string ReadInputLine()
        {
            string input = OCB_Backgnd.ComponentProperty["Inl_Inputbox.Value"].Trim();
            OCB_Backgnd.ComponentProperty["Inl_Inputbox.Value"] = "";
            return input;
        }
        #endregion

        #region Load and Timer

        /// <summary>
        /// step records the last finished stage. Any exception skips the remaining stages and is
        /// reported with that step in four digits; for example, a failure in InitFenuButtonStatus
        /// leaves step 2, shown as "0002".
        /// </summary>
        private void FrmBackgnd_Load(object sender, EventArgs e)
        {
            short step = 0;
            bool hasError = false;
            try
            {
                Install_Backup.SB.WriteMsg("MMI: LoadPage()");
                OCB_Backgnd.LoadPage(Paths.Res.RePath("\\Common\\AppData\\Backgnd.xml"), true);
                step = 1;

                Install_Backup.SB.WriteMsg("MMI: InitDipoleStatus()");
                InitDipoleStatus();
                step = 2;

                Install_Backup.SB.WriteMsg(98, "MMI: InitFenuButtonStatus()");
                InitFenuButtonStatus();
                step = 3;

                Install_Backup.SB.WriteMsg("MMI: Cnc_Event");
                // Calling the handlers once brings the buttons, the main program and the DNC data
                // in line with the kernel before any event fires.
                Cnc_OnCncModeChanged(this, null);
                Cnc_OnCncStatusChanged(this, null);
                Cnc_OnParamChanged(this, null);
                Cnc_OnResetHappen(this, null);
                if (!MMIConfig.isAlarmPopup)
                {
                    Cnc_OnAlarmChanged(this, null);
                }
                step = 4;

                tmr_Time.Enabled = true;
                tmr_300ms.Enabled = true;
                tmr_50ms.Enabled = true;

                Init.MMI_Phase3();
                Install_Backup.SB.WriteMsg("MMI: Init.MMI_Phase4()");
                Init.MMI_Phase4();
                Install_Backup.SB.WriteMsg("MMI: NcStartControlSystem()");
                Cnc.NcStartControlSystem();
                step = 5;

                Install_Backup.SB.WriteMsg("*");
                // A failed AuthoManager.Init disables the five login and password buttons.
                if (!AuthoManager.Init())
                {
                    Fbr_FunctionKey.Button["LogIn"].Enabled = false;
                    Fbr_FunctionKey.Button["LogOut"].Enabled = false;
                    Fbr_FunctionKey.Button["ForgetPassword"].Enabled = false;
                    Fbr_FunctionKey.Button["AuthorityManager"].Enabled = false;
                    Fbr_FunctionKey.Button["ResetPassword"].Enabled = false;
                }
            }
            catch
            {
                hasError = true;
            }

            // The watchdog is set up even after an error. If it fails, its error is shown instead
            // of the init error.
            bool watchDogReady = Tools.ImageSetting.WatchDogInitial();
            if (!watchDogReady)
            {
                Err.Show(Err.Status.InitializingCNC, Err.Code.ImageWatchDog, "");
                return;
            }
            if (hasError)
            {
                Err.Show(Err.Status.InitializingCNC, Err.Code.RDUse, step.ToString("D4"));
            }
        }

        /// <summary>
        /// In TCP mode the label shows the server name; otherwise the label is hidden.
        /// </summary>
        private void InitDipoleStatus()
        {
            string serverName = "";
            if (OcApiTCP.IsTCPMode(ref serverName))
            {
                OCB_Backgnd.ComponentProperty["Tcp_Mode.Caption"] = ResMap.Lookup("TCP::ConnectTo") + "\n" + serverName;
                return;
            }
            OCB_Backgnd.ComponentProperty["Tcp_Mode.Visible"] = "False";
        }

        /// <summary>
        /// AutoTool shows on mill or GG machines. FeatureCoord and FiveAxes follow option 13 only
        /// when it returns 1. Serial servo machines show three buttons, but SerialTunning starts
        /// disabled. KernelServSet shows only when the server program exists.
        /// </summary>
        private void InitFenuButtonStatus()
        {
            bool visible = Machine.isMill || Machine.isGG;
            Fbr_FunctionKey.Button["AutoTool"].Visible = visible;
            Fbr_FunctionKey.Button["SystemManager"].Enabled = Machine.Param.isSysMgrVisible;
            Fbr_FunctionKey.Button["WorkPiece"].Enabled = Machine.Param.isSetWorkPieceCoordVisible;
            Fbr_FunctionKey.Button["TouchAdjust"].Enabled = Machine.Param.isTouchEnable;

            visible = Cnc.OptionProtect.isOptionEnabled(13) == 1;
            Fbr_FunctionKey.Button["FeatureCoord"].Enabled = visible;
            Fbr_FunctionKey.Button["FiveAxes"].Visible = visible;

            visible = Machine.isSerialServo;
            Fbr_FunctionKey.Button["SerialTunning"].Visible = visible;
            Fbr_FunctionKey.Button["NormalAxisInfo"].Visible = visible;
            Fbr_FunctionKey.Button["SpindleInfo"].Visible = visible;
            Fbr_FunctionKey.Button["SerialTunning"].Enabled = false;

            Fbr_FunctionKey.Button["MPGShift"].Visible = Machine.MPGShiftUsable;
            Fbr_FunctionKey.Button["KernelServSet"].Visible = File.Exists("\\DiskC\\Shared\\DOTNET\\OCAPIServer_WinCE.exe");
            Fbr_FunctionKey.Button["UpdateBootPic"].Visible = false;
        }

        private void tmr_Time_Tick(object sender, EventArgs e)
        {
            // MMIState updates the background browser every second, before the screen saver check.
            m_MMIState.backgndtmr_1000ms_Tick(OCB_Backgnd);
            // ScreenSaverCounter counts one-second ticks since the last key or mouse event and
            // grows only while Param 3225 is above 0. Example: a value of 5 opens the saver on the
            // 301st quiet tick.
            if (Cnc.Param[3225] > 0 && ++ScreenSaverCounter > Cnc.Param[3225] * 60 && (Frm_ScreenSaver == null || !Frm_ScreenSaver.Visible))
            {
                DoScreenSaver(this, e);
            }
        }

        /// <summary>
        /// Background actions are checked only when R5998 differs from the last value seen, while
        /// the state tick runs every 50 ms. Exceptions from either call are shown in a message box.
        /// </summary>
        private void tmr_50ms_Tick(object sender, EventArgs e)
        {
            int r5998 = Cnc.PLC.RRegister[5998];
            try
            {
                if (m_R5998 != r5998)
                {
                    m_R5998 = r5998;
                    m_BackgndActionList.check_action();
                }
                bool isPopupAlarm = false;
                if (ActivePanel != null)
                {
                    isPopupAlarm = ActivePanel.GetType().Name == "ScrPopupAlarm";
                }
                m_MMIState.backgndtmr_50ms_Tick(isPopupAlarm);
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show("Error: FrmBackgnd => tmr_50ms_Tick " + ex.Message);
            }
        }

        private void tmr_300ms_Tick(object sender, EventArgs e)
        {
            int r606 = Cnc.PLC.RRegister[606];
            m_MMIState.backgndtmr_300ms_Tick(OCB_Backgnd);
            // The MPG button logic runs only when R606 has changed since the last tick. C88 at
            // 0xFF wakes a visible screen saver.
            if (m_R606 != r606)
            {
                DoChangeMPGShiftFBtn(sender, e);
            }
            m_R606 = r606;
            if (Frm_ScreenSaver != null && Frm_ScreenSaver.Visible && Cnc.PLC.CBit[88] == 0xFF)
            {
                ScreenSaver_MouseAndKeyHandle();
            }
        }
        #endregion

        #region Action Event

        /// <summary>
        /// Start sequence numbers go back to 0. With axis groups, each group from 2 up gets the
        /// cached MDI or auto start line; for example, three groups update groups 2 and 3 with the
        /// same line. Any DNC stream is stopped and cleared.
        /// </summary>
        private void Cnc_OnResetHappen(object sender, EventArgs e)
        {
            Cnc.PutStartSequenceNo(0, 0);
            if (Machine.isEnableAxesGroup)
            {
                for (int group = 2; group <= Machine.Param.NumOfAxesGroup; group++)
                {
                    if (Cnc.State.CncMode == Cnc.ECncMode.ECNC_MDI_MODE)
                    {
                        Cnc.PutStartSequenceNoEx(group, 0, Machine.AxesGroup.MDIProg2StartLineNo);
                    }
                    else
                    {
                        Cnc.PutStartSequenceNoEx(group, 0, Machine.AxesGroup.AutoProg2StartLineNo);
                    }
                }
            }
            ResetDNCData(this, null);
        }

        private void Cnc_OnCncModeChanged(object sender, EventArgs e)
        {
            Cnc.ECncMode mode = Cnc.State.CncMode;
            // Values above 1000 first drop by 1000, and the main program is reassigned only when
            // the result lies outside 1 to 3. Example: 1002 becomes 2 and skips the reassignment,
            // while 1005 becomes 5 and reassigns.
            int useTimeStatus = Cnc.UseTime.Status;
            if (useTimeStatus > 1000)
            {
                useTimeStatus -= 1000;
            }
            if (useTimeStatus < 1 || useTimeStatus > 3)
            {
                if (mode == Cnc.ECncMode.ECNC_MDI_MODE)
                {
                    MMIApi.AssignMainProgram("MDIBlock");
                }
                else
                {
                    MMIApi.AssignMainProgram(Cnc.AutoProgramName);
                    if (Cnc.AutoProgramName != Cnc.State.CurrentMainProgram
                        && Machine.isEnableAxesGroup
                        && File.Exists(Paths.CncDir.NC + "\\" + Cnc.State.CurrentMainProgram))
                    {
                        Machine.AxesGroup.AutoProg2StartLineNo = Tools.NcFile.GetAxisGroupStartLineNo(Paths.CncDir.NC + "\\" + Cnc.State.CurrentMainProgram, "$2");
                    }
                }
            }
            ChangeBtnStateDependentOnModeAndStatus();
            DoChangeMPGShiftFBtn(sender, e);
            CheckAbsUsable();
        }

        private void Cnc_OnCncStatusChanged(object sender, EventArgs e)
        {
            Cnc.ECncStatus status = Cnc.State.CncStatus;
            ChangeBtnStateDependentOnModeAndStatus();
            // Use-time processing and DNC streaming start only on a change from a status ordered
            // below eStart to eStart. PreStatus starts at the enum's default value.
            if (PreStatus < Cnc.ECncStatus.eStart && status == Cnc.ECncStatus.eStart)
            {
                PreStatus = status;
                m_MMIState.UseTimeProcess();
                CheckDNCMode();
            }
            else
            {
                PreStatus = status;
            }
            CheckAbsUsable();
        }

        void Cnc_OnParamChanged(object sender, EventArgs e)
        {
            // Machine.Refresh runs before the change checks below.
            Machine.Refresh();
            if (Machine.Param.ScrResolution_isChange())
            {
                MMIApi.ModifyCELoadResolution();
            }
            if (Machine.Param.ToolMgr_isChange())
            {
                changeToolManagBtn();
                Fbr_FunctionKey_DoAction(this, new ActionEventArgs("P3228Change"));
            }
            if (Machine.Param.SetToolLength_isChange())
            {
                changeSetToolLengthBtn();
            }

            //refesh sysMgr and workpiece button state
            Fbr_FunctionKey.Button["SystemManager"].Enabled = Machine.Param.isSysMgrVisible;
            Fbr_FunctionKey.Button["WorkPiece"].Enabled = Machine.Param.isSetWorkPieceCoordVisible;


            //棧板功能更動硬碟ID時   Main使用

            if (Machine.Param.Disk2_ID_isChange())
            {
                // A changed disk ID reassigns the auto program under the folder now returned for
                // NcFiles.
                string path = Cnc.LookupDirs("NcFiles");

                Cnc.AssignMainProgram(path + "\\" + Cnc.AutoProgramName, 0, 0);
            }
        }

        /// <summary>
        /// When the machine is not busy, MDI mode enables only the MDI button of the four program
        /// buttons and other modes do the reverse, and the DNC and macro delete buttons are
        /// enabled. When busy, all six are disabled.
        /// </summary>
        void ChangeBtnStateDependentOnModeAndStatus()
        {
            if(Machine.Status.isNotBusy)
            {
                if (Cnc.State.CncMode == Cnc.ECncMode.ECNC_MDI_MODE)
                {
                    Fbr_FunctionKey.Button["MDI"].Enabled = true ;
                    Fbr_FunctionKey.Button["Run_Mill.SelectMainProg"].Enabled = false;
                    Fbr_FunctionKey.Button["Prog_ToRun"].Enabled = false;
                    Fbr_FunctionKey.Button["MainProgToEdit"].Enabled = false;
                }
                else
                {
                    Fbr_FunctionKey.Button["MDI"].Enabled = false;
                    Fbr_FunctionKey.Button["Run_Mill.SelectMainProg"].Enabled = true;
                    Fbr_FunctionKey.Button["Prog_ToRun"].Enabled = true;
                    Fbr_FunctionKey.Button["MainProgToEdit"].Enabled = true;                
                }
                Fbr_FunctionKey.Button["DNC_ProgramFileManager"].Enabled = true;
                Fbr_FunctionKey.Button["MacroManager.DelMacroMenu"].Enabled = true;
            }
            else
            {
                Fbr_FunctionKey.Button["MDI"].Enabled = false;
                Fbr_FunctionKey.Button["Run_Mill.SelectMainProg"].Enabled = false;
                Fbr_FunctionKey.Button["Prog_ToRun"].Enabled = false;
                Fbr_FunctionKey.Button["MainProgToEdit"].Enabled = false;
                Fbr_FunctionKey.Button["DNC_ProgramFileManager"].Enabled = false;
                Fbr_FunctionKey.Button["MacroManager.DelMacroMenu"].Enabled = false;            
            }
        }

        void PutMainTitle(string TitleName)
        {
            OCB_Backgnd.ComponentProperty["Lab_ScreenTitle.Caption"] = TitleName;
        }
        void PutHint(object sender, ScreenBase.HintEventArgs e)
        {
            OCB_Backgnd.ComponentProperty["Lab_Hint.Caption"] = e.Hint;
        }

        void FenuLinkChange(object sender, ScreenBase.HintEventArgs e)
        {
           Fbr_FunctionKey.LinkTo(e.Hint);
        }

        /// <summary>
        /// With a menu name, the button is addressed as "menu.button"; e.DoAction is converted to
        /// the enabled state.
        /// </summary>
        void FenuButtonChange(object sender, ScreenBase.FenuEventArgs e)
        {
            if (e.FenuName.Length == 0)
            {
                Fbr_FunctionKey.Button[e.ButtonName].Enabled = Convert.ToBoolean(e.DoAction);
            }
            else
            {
                Fbr_FunctionKey.Button[e.FenuName + "." + e.ButtonName].Enabled = Convert.ToBoolean(e.DoAction);
            }
        }

        void ShowHelp(object sender, ScreenBase.CncHelpEventArgs e)
        {
            // The menu switches to the Empty menu while help is open, so function keys do not run
            // actions behind the help box, and back when it closes.
            Fbr_FunctionKey.LinkTo("Empty");
            Calleno.MMICommon.HelpBox.Show(e);
            Fbr_FunctionKey.LinkTo("..");
            // Focus returns to the form after HelpBox.Show returns.
            this.Focus();
        }

        private void Frm_SoftPanel_DoFrmDeactive(object sender, EventArgs e)
        {
            this.Focus();
        }

        /// <summary>
        /// Applies only to serial servo machines. On each mode or status change, the two home-set
        /// buttons follow EnableAbsHomeSet and the matching resume or suspend action is dispatched.
        /// </summary>
        private void CheckAbsUsable()
        {
            if (Machine.isSerialServo)
            {
                if (Machine.SerialServo.EnableAbsHomeSet())
                {
                    Fbr_FunctionKey.Button["AbsoluteHomeSet"].Enabled = true;
                    Fbr_FunctionKey.Button["HomeSet"].Enabled = true;
                    Fbr_FunctionKey_DoAction(this, new ActionEventArgs("DoResumeAbsHomeSet"));
                }
                else
                {
                    Fbr_FunctionKey.Button["AbsoluteHomeSet"].Enabled = false;
                    Fbr_FunctionKey.Button["HomeSet"].Enabled = false;
                    Fbr_FunctionKey_DoAction(this, new ActionEventArgs("DoSuspendAbsHomeSet"));
                }
            }
        }
        #endregion

        #region Serial Servo
        /// <summary>
        /// Only changes that isKpChange reports are copied to the CNC.
        /// </summary>
        private void Machine_SerialParamChange(int node_id, int index, int sub_index, int Value)
        {
            if (Machine.SerialServo.isKpChange(node_id, index, sub_index))
            {
                SynchronizeCncKpFromSerialServo(node_id, Value);
            }
        }

        /// <summary>
        /// An unknown port (-1) is ignored. Otherwise the servo value is converted from servo to
        /// CNC form and written to Param[180 + axisId] only when it differs; for example, axis 2
        /// writes Param[182].
        /// </summary>
        private void SynchronizeCncKpFromSerialServo(int node_id, int Value)
        {
            int axisId = Machine.SerialServo.GetAxisIdByPort(node_id);
            if (axisId == -1)
            {
                return;
            }
            Value = Machine.SerialServo.StanderlizeKpParamterValue(SerialServoEnum.StandlizeType.ServoToCnc, axisId, Value);
            int cncKp = Cnc.Param[180 + axisId];
            if (cncKp == Value)
            {
                return;
            }
            Cnc.Param[180 + axisId] = Value;
        }
        #endregion

        #region Authority Manager
        private void AuthorityManager_OnUserChanged(String userName)
        {
            // A user name without a translation is shown as the raw name.
            String transName   =   ResMap.Lookup("Autho::User::" + userName);
            if (transName == null)  transName = userName;
            OCB_Backgnd.ComponentProperty["Lab_CurrentUser.Caption"] = transName;
            // For the DEFAULT user, LogIn, ForgetPassword and ResetPassword are enabled and LogOut
            // is disabled; any other user gets the reverse.
            if (AuthoManager.CurrentUser == "DEFAULT")
            {
                Fbr_FunctionKey.Button["LogIn"].Enabled = true;
                Fbr_FunctionKey.Button["LogOut"].Enabled = false;
                Fbr_FunctionKey.Button["ForgetPassword"].Enabled = true;
                Fbr_FunctionKey.Button["ResetPassword"].Enabled = true;
            }
            else
            {
                Fbr_FunctionKey.Button["LogIn"].Enabled = false;
                Fbr_FunctionKey.Button["LogOut"].Enabled = true;
                Fbr_FunctionKey.Button["ForgetPassword"].Enabled = false;
                Fbr_FunctionKey.Button["ResetPassword"].Enabled = false;
            }
        }
        /// <summary>
        /// An empty string fails. Every ';' part, empty parts included, must pass
        /// AuthoManager.CheckActionValid.
        /// </summary>
        private Boolean CheckActionAuthority(String Actions)
        {
            if (Actions.Length == 0) return false;
            string[] action_st = Actions.Split(";".ToCharArray());
            foreach (string s in action_st)
            {    
                if (AuthoManager.CheckActionValid(s) == false) return false;
            }
            return true;
        }
        #endregion
    }
}

/*
 * Shows and edits serial servo drive tuning parameters per axis and spindle, and backs up and
 * restores those parameters with their layout files. On_Load reads the driver command lists and
 * builds the per-vendor title lists. A one-second timer then calls PreLoadScreen until the servo
 * link reports connected, which starts PreLoadSchema on a worker thread to build four descriptor
 * tables in a fixed order. DoShowSerialTuningSetting waits for that worker while a progress box
 * runs on a second thread, and On_Show joins that thread and binds the table chosen by the current
 * view type. Edits come from the input line or from a popup whose layout depends on the
 * parameter's sub-items. Backups write a signed binary record file plus a text listing to be
 * zipped, and restores unpack them, copy the layouts back and write each record to its matching
 * station.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Threading;

using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.SerialServoEnum;
using System.Windows.Forms;
using MI.OpenInstaller.Utility;

using Calleno.MMICommon;

namespace Calleno.MMICommon
{
    public class Scr_SerialTunning : ScreenBase
    {
        #region Private Declaretions

        /// <summary>
        /// Static, so it is shared by every instance and by the static backup and restore methods.
        /// PreAttachConfiguration replaces it on each On_Load, and the static methods see an empty
        /// list until some screen instance has loaded.
        /// </summary>
        private static List<TunningCommandList> m_CommandList = new List<TunningCommandList>();
        /// <summary>
        /// Signature that BackupTunningParam writes at the start of TunningParam.dat. RestoreParam
        /// compares it byte by byte and rejects any file whose first eight bytes differ.
        /// </summary>
        private static byte[] m_bySignHead = { 0xFF, 0x1D, 0xDB, 0x07, 0x04, 0x1D, 0x00, 0x00};   // sign = FF_ D B_07_04_1D_00_00
        /// <summary>
        /// Axes layout file. BackupTunningParam copies it out as AxesLayout.xml, and
        /// RestoreTunningParam copies that name back over it.
        /// </summary>
        private static string m_szAxesLayout_v1 = Paths.Dir.User + "\\AxesTunningDef_Cycle_Value.cyc";
        /// <summary>
        /// Template for per-spindle layout paths: "S1" is replaced by the vendor name plus the
        /// spindle number, so spindle 2 turns SpindleTunningDef_Cycle_Value_S1 into
        /// SpindleTunningDef_Cycle_Value_&lt;vendor&gt;_S2.
        /// </summary>
        private static string m_szSpindleLayout_v1 = Paths.Dir.User + "\\SpindleTunningDef_Cycle_Value_S1.cyc";

        /// <summary>
        /// Polls once a second after On_Load. Each tick calls PreLoadScreen, which turns this timer
        /// off once the servo link is connected.
        /// </summary>
        private System.Windows.Forms.Timer m_CTimeBackgnd;

        /// <summary>
        /// Descriptor tables appended by ConstructParamDescriptor. On_Show reads indices 0 to 3, so
        /// the order in which PreLoadSchema adds them must be kept.
        /// </summary>
        private List<TParamDescriptorZone> m_ParamInfo = new List<TParamDescriptorZone>();
        private AxesParamDisplay m_ServoDisplay;
        private Calleno.OpenCNC.Forms.OCBrowser OCB_ServoParam;

        /// <summary>
        /// Title lists filled by ConstructSerialParamList. They stay null when no command list
        /// carries the matching vendor ID, and PreLoadSchema then builds an empty table from an
        /// empty array instead.
        /// </summary>
        private List<string> YASKAWAParamAll = null;
        private List<string> YASKAWAParamCom = null;
        private List<string> CALLENOParamAll = null;
        private List<string> CALLENOParamCom = null;

        /// <summary>
        /// Chooses which descriptor table On_Show binds; the member order matches table indices 0
        /// to 3.
        /// </summary>
        private enum ServoParamType { YASKAWA_COM, YASKAWA_ALL, CALLENO_COM, CALLENO_ALL };

        /// <summary>
        /// Runs PreLoadSchema. DoShowSerialTuningSetting joins it so the tables exist before the
        /// screen is shown, and ReleaseWorkingThreads drops the reference.
        /// </summary>
        private Thread PreLoadThread = null;
        /// <summary>
        /// Runs ShowLoadProgress, which owns progressbar through its own message loop;
        /// PreLoadSchema updates that box from the worker thread only while the box is non-null.
        /// </summary>
        private Thread ProgressThread = null;
        private ProgressBox progressbar = null;

        /// <summary>
        /// Set by each view switch so that the next On_Show jumps to the first parameter; On_Show
        /// then clears it.
        /// </summary>
        private bool isFirstShow = true;
        /// <summary>
        /// Set only at the end of PreLoadSchema. While it is false, opening the screen starts the
        /// progress box and waits for the worker.
        /// </summary>
        private bool isTableReady = false;

        private Scr_TunningInput Scr_PopupInput;
        private ServoParamType m_CurServoParamType;

        #endregion Private Declaretions

        #region Subclass Declaretions

        public struct SyncParam
        {
            public String ParamName;
            public String CncParam;
            public String YASKAWA;
            public String CALLENO;
        };

        public struct TablePosition
        {
            public int pageNo;
            public int colNo;
            public int rowNo;
        };

        #endregion Subclass Declaretions

        #region Create/Destory Screen

        /// <summary>
        /// The screen is named first and loaded through ScreenBase, and only then are the action
        /// names registered. Those names route to DoShowSerialTuningSetting, DoSwitchYASKAWA and
        /// DoSwitchCALLENO.
        /// </summary>
        public Scr_SerialTunning()
        {
            CreateScreen();
            LoadScreen(this);
            InitFenuActionDic();
        }

        private void CreateScreen()
        {
            ScreenName = "Scr_SerialTunning";
        }

        #endregion Create/Destory Screen

        #region Init Screen

        /// <summary>
        /// Runs once per screen, because the isLoaded guard returns early on later calls. It
        /// creates the browser and the popup, routes browser events to the display wrapper, and
        /// creates the timer stopped. It finishes by calling On_Load, which needs these objects to
        /// exist.
        /// </summary>
        public override void InitComponent()
        {
            if (isLoaded)
                return;
            Scr_PopupInput = new Scr_TunningInput();
            OCB_ServoParam = new Calleno.OpenCNC.Forms.OCBrowser();

            AddBrowserControlIntoScreen(OCB_ServoParam);
            OCB_ServoParam.HStretch = ReLayout.HStretch;
            OCB_ServoParam.VStretch = ReLayout.VStretch;
            OCB_ServoParam.Size = new Size(this.Width, this.Height);
            OCB_ServoParam.Text = "OCB_ServoParam";
            // Focus, hint and edit requests from the browser go to the handlers below, which
            // forward them to m_ServoDisplay or open the input popup.
            OCB_ServoParam.OnFocusChanged +=
                new OCBrowser.BrowserEventHandler(OCB_ServoParam_OnFocusChanged);
            OCB_ServoParam.OnHintChanged +=
                new OCBrowser.HintChangedEventHandler(OCB_ServoParam_OnHintChanged);
            OCB_ServoParam.OnRequestEdit +=
                new OCBrowser.RequestEditEventHandler(OCB_ServoParam_OnRequestEdit);
            OCB_ServoParam.BringToFront();

            // The popup starts hidden. SwitchScreen shows it and makes it ActivePanel when an edit
            // is requested with an empty input line.
            Scr_PopupInput.Location = ReLayout.Point(195, 100);
            Scr_PopupInput.Size = ReLayout.Size(410, 360);
            Scr_PopupInput.Visible = false;

            // Hints raised inside the popup are raised again from this screen through
            // TunningInput_DoPutHint.
            Scr_PopupInput.DoPutHint += new Calleno.MMICommon.ScreenBase.DoPutHintEventHandler(TunningInput_DoPutHint);

            m_CTimeBackgnd = new System.Windows.Forms.Timer();
            // Left off here; On_Load enables it after the driver lists are built.
            m_CTimeBackgnd.Enabled = false;
            m_CTimeBackgnd.Interval = 1000;
            m_CTimeBackgnd.Tick +=
                new System.EventHandler(this.CTimeBackgnd_Tick);

            // The display wrapper takes its layout from SerialTunning_Layout.xml and renders into
            // OCB_ServoParam. Its ParamInfo is replaced on every On_Show.
            m_ServoDisplay = new AxesParamDisplay(Paths.Res.RePath("\\Common\\AppData\\SerialTunning_Layout.xml"), OCB_ServoParam);

            this.Controls.Add(Scr_PopupInput);

            // Called directly once the controls exist, because On_Load enables m_CTimeBackgnd,
            // which is only created above.
            On_Load(this, null);
        }

        private void InitFenuActionDic()
        {
            AddAction("DoShowSerialTuningSetting", new DoActionHandler(DoShowSerialTuningSetting));
            AddAction("DoSwitchYASKAWA", new DoActionHandler(DoSwitchYASKAWA));
            AddAction("DoSwitchCALLENO", new DoActionHandler(DoSwitchCALLENO));
        }

        #endregion Init Screen

        #region Init Parameter Table

        /// <summary>
        /// The title lists are derived from the command list, so the list must be replaced before
        /// ConstructSerialParamList runs.
        /// </summary>
        private void PreAttachConfiguration()
        {
            m_CommandList = DriverInfo.GetDriverInfo();
            ConstructSerialParamList();
        }

        /// <summary>
        /// Timer work. Nothing happens until the serial servo reports connected. It then stops the
        /// timer and sets AbsUsage true when GetAbsUsageAxesID returns any axis. Finally it starts
        /// PreLoadSchema on a worker and enables the three function keys.
        /// </summary>
        private void PreLoadScreen()
        {
            if (Machine.SerialServo.isConnect)
            {
                m_CTimeBackgnd.Enabled = false;

                Machine.SerialServo.AbsUsage = Machine.SerialServo.GetAbsUsageAxesID().Count > 0 ? true : false;

                // The thread object is created only while the field is null; ReleaseWorkingThreads
                // clears the field after the screen is shown.
                if (PreLoadThread == null)
                    PreLoadThread = new Thread(PreLoadSchema);
                PreLoadThread.Start();

                CustomApi.Fbr_FunctionKey.Button["SerialTunning"].Enabled = true;
                CustomApi.Fbr_FunctionKey.Button["NormalAxisInfo"].Enabled = true;
                CustomApi.Fbr_FunctionKey.Button["SpindleInfo"].Enabled = true;
            }
        }

        /// <summary>
        /// Runs on the worker thread. It clears ActivePanel and loads the popup, and it returns
        /// without building tables if a ready station has an unknown vendor. It then waits for
        /// servo data and builds tables for vendor 1000 common, 1000 all, 2000 common and 2000 all,
        /// in the order On_Show indexes them.
        /// </summary>
        private void PreLoadSchema()
        {
            ActivePanel = null;

            Scr_PopupInput.On_Load(this, null);

            if (!CheckServoOK())
                return;

            // Starts at 10 to match the first update in ShowLoadProgress and rises by one for each
            // 1.5-second poll while data is not ready; five polls show 15.
            int PercentComplete = 10;
            while (!Machine.SerialServo.isServoDataReady)
            {
                if (progressbar != null)
                {
                    PercentComplete++;
                    progressbar.Update(ResMap.Lookup("MMI::SerialServo::UpdateSerialData"), PercentComplete);
                }
                Thread.Sleep(1500);
            }

            // Coalescing to an empty array still adds a table when a title list is null, so the
            // four indices stay aligned with the view types.
            ConstructParamDescriptor(1000, (YASKAWAParamCom ?? new List<string>()).ToArray());

            if (progressbar != null)
            {
                progressbar.Update(string.Format("{0}: {1}", ResMap.Lookup("MMI::SerialServo::UpdateSerialTable"), "YASKAWAParamCom"), 25);
            }

            ConstructParamDescriptor(1000, (YASKAWAParamAll ?? new List<string>()).ToArray());

            if (progressbar != null)
            {
                progressbar.Update(string.Format("{0}: {1}", ResMap.Lookup("MMI::SerialServo::UpdateSerialTable"), "YASKAWAParamAll"), 50);
            }

            ConstructParamDescriptor(2000, (CALLENOParamCom ?? new List<string>()).ToArray());

            if (progressbar != null)
            {
                progressbar.Update(string.Format("{0}: {1}", ResMap.Lookup("MMI::SerialServo::UpdateSerialTable"), "CallenoCom"), 75);
            }

            ConstructParamDescriptor(2000, (CALLENOParamAll ?? new List<string>()).ToArray());

            if (progressbar != null)
            {
                progressbar.Update(ResMap.Lookup("MMI::SerialServo::FinishUpdateSerialTable"), 100);
            }
            // This is reached only after all four tables were added; an early return from
            // CheckServoOK leaves the flag false.
            isTableReady = true;
        }

        /// <summary>
        /// Runs on ProgressThread. Application.Run gives the box its own message loop on this
        /// thread and blocks until the box closes, which is what the Join in ReleaseWorkingThreads
        /// waits for.
        /// </summary>
        private void ShowLoadProgress()
        {
            progressbar = new ProgressBox();
            progressbar.ControlBox = false;
            progressbar.Update(ResMap.Lookup("MMI::SerialServo::UpdateSerialData"), 10);
            progressbar.Activate();
            System.Windows.Forms.Application.Run(progressbar);
        }
        #endregion Init Parameter Table

        #region On Screen Event Handler
        protected override void OnResize(System.EventArgs e)
        {

            // Keeps the browser filling the client area. The null check covers resize events that
            // arrive before InitComponent creates the browser.
            Rectangle ClientRect = base.GetClientRect();
            if (OCB_ServoParam != null)
            {
                OCB_ServoParam.Location = new Point(ClientRect.X, ClientRect.Y);
                OCB_ServoParam.Size = new Size(ClientRect.Width, ClientRect.Height);

            }
            base.OnResize(e);
        }
        public override void On_Load(object sender, EventArgs e)
        {
            // The SerialTunning key stays disabled until PreLoadScreen enables it after the link
            // connects; the driver lists are rebuilt and polling starts.
            CustomApi.Fbr_FunctionKey.Button["SerialTunning"].Enabled = false;
            PreAttachConfiguration();
            m_CTimeBackgnd.Enabled = true;
        }

        /// <summary>
        /// Returns without showing anything when a ready station has an unknown vendor. Otherwise
        /// it binds the table for the current view and moves to the first parameter on the first
        /// show after a switch. It then shows the display and enables or disables both home-set
        /// keys together, based on EnableAbsHomeSet.
        /// </summary>
        public override void On_Show(object sender, ActionEventArgs e)
        {
            if (!CheckServoOK())
                return;

            
            // Joins ProgressThread, so this blocks until the progress box's message loop ends if a
            // load is still being shown.
            ReleaseWorkingThreads();       

            // These indices match the order in which PreLoadSchema adds the tables.
            switch(m_CurServoParamType)
            {
                case ServoParamType.YASKAWA_COM :
                    m_ServoDisplay.ParamInfo = m_ParamInfo[0];
                    break;
                case ServoParamType.YASKAWA_ALL :
                    m_ServoDisplay.ParamInfo = m_ParamInfo[1];
                    break;
                case ServoParamType.CALLENO_COM :
                    m_ServoDisplay.ParamInfo = m_ParamInfo[2];
                    break;
                case ServoParamType.CALLENO_ALL :
                    m_ServoDisplay.ParamInfo = m_ParamInfo[3];
                    break;
            }

            if (isFirstShow == true)
            {
                //First time, move to the first Param
                m_ServoDisplay.JumpToFirstParam();
                isFirstShow = false;
            }
            m_ServoDisplay.Show();

            if (Machine.SerialServo.EnableAbsHomeSet() == true)
            {
                CustomApi.Fbr_FunctionKey.Button["AbsoluteHomeSet"].Enabled = true;
                CustomApi.Fbr_FunctionKey.Button["HomeSet"].Enabled = true;
            }
            else
            {
                CustomApi.Fbr_FunctionKey.Button["AbsoluteHomeSet"].Enabled = false;
                CustomApi.Fbr_FunctionKey.Button["HomeSet"].Enabled = false;
            }
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            // Hides the popup if it is open and clears ActivePanel, so that key and action routing
            // return to the parameter display.
            if (ActivePanel != null)
            {
                ActivePanel.On_Hide(this, e);
                ActivePanel = null;
            }
        }

        public override void SetChildFocus()
        {
            // Focus goes to the popup while it is active and to the parameter display otherwise.
            if (ActivePanel == null)
            {
                if (m_ServoDisplay != null)
                    m_ServoDisplay.Focus();
            }
            else
            {
                ActivePanel.SetChildFocus();
            }
        }

        /// <summary>
        /// Handles backup, restore, default layout and popup results. Any other action is passed to
        /// the active popup, or dropped when no popup is active.
        /// </summary>
        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            DialogResult dr = DialogResult.None;

            switch (e.Action)
            {
                case "DoBackupTunningParam":
                    // The backup files are built in the user directory, zipped at level 9 into the
                    // chosen directory, and then deleted.
                    dr = FileDialogBox.ShowSave(ResMap.Lookup("MMI::Setup::Lab_Title::ParamBackup"),
                                            MMIApi.GetParamExternalDevice(), "TunningParam.zip", false, "TunningParam.zip", false);
                    if (dr != System.Windows.Forms.DialogResult.OK)
                        break;
                    this.Update();

                    string strMsg = "";
                    
                    List<string> listFiles = BackupTunningParam(Paths.Dir.User, ref strMsg);

                    // A non-empty message means BackupTunningParam returned null. The case then
                    // returns without zipping, and no files are deleted.
                    if (strMsg != "")
                    {
                        ShowMessageBox.Show(strMsg);
                        return;
                    }
                    
                    if (listFiles != null)
                    {
                        string[] Files = listFiles.ToArray();
                        ZipFunc.Compress(Files, FileDialogBox.SelectedDirPath + "\\TunningParam.zip",
                                    9);
                        foreach (string fileName in listFiles)
                        {
                            System.IO.File.Delete(fileName);
                        }
                    }
                    break;
                case "DoRestoreTunningParam":
                    // Restore proceeds only when PLC C bit 36 reads 0xff; otherwise the
                    // CheckEmergency message is shown instead.
                    if (Calleno.OpenCNC.Cnc.PLC.CBit[36] == 0xff)
                    {
                        dr = FileDialogBox.ShowOpen(ResMap.Lookup("MMI::Setup::Lab_Title::ParamRestore"), MMIApi.GetParamExternalDevice(), "TunningParam.zip"
                            ,false, "TunningParam.zip", false);
                        if (dr != System.Windows.Forms.DialogResult.OK)
                            break;
                        this.Update();
                        // The archive is unpacked into the user directory, which is where
                        // RestoreTunningParam looks for TunningParam.dat and the layout files.
                        ZipFunc.Uncompress(FileDialogBox.SelectedDirPath + "\\" + FileDialogBox.SelectedFileName,Paths.Dir.User);
                        string strMsg1 = "";
                        // Only a non-empty message is reported; the screen is shown again
                        // afterwards in either case.
                        RestoreTunningParam(Paths.Dir.User, ref strMsg1);
                        if (strMsg1 != "")
                        {
                            ShowMessageBox.Show(strMsg1);
                        }
                        
                        On_Show(this, null);
                    }
                    else
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::SerialServo::CheckEmergency"),
                                                ResMap.Lookup("MMI::SerialServo::Title::CheckDefault"),
                                                MMI_MessageBox.InputButton.OK);
                    }
                    break;

                case "DoDefaultTunningLayout":
                    // The dialog defaults to its second button. Choosing OK here only enables the
                    // ST_DelRow key.
                    if (ShowMessageBox.Show(ResMap.Lookup("MMI::SerialServo::CheckDefault"),
                                            ResMap.Lookup("MMI::SerialServo::Title::CheckDefault"),
                                            MMI_MessageBox.InputButton.OKCancel, MMI_MessageBox.ButtonDefault.Button2) ==
                        DialogResult.OK)
                    {
                        CustomApi.Fbr_FunctionKey.Button["ST_DelRow"].Enabled = true;                                                
                    }
                    break;
                case "DoInputOK":
                    // The popup is closed first, which clears ActivePanel before its value is
                    // read.
                    SwitchScreen(this, e.Action);
                    int iValue = Scr_PopupInput.GetValue();
                    // When GetValue returns -99999999, the case leaves without writing the
                    // descriptor or calling On_Show.
                    if (iValue == -99999999)
                        break;
                    ParamDescriptor pd = m_ServoDisplay.GetCurrentParamDescriptor();
                    // Writes into the descriptor currently selected in the display; On_Show then
                    // redraws the table.
                    pd.Value = iValue;
                    On_Show(this, null);
                    break;
                case "DoInputCancel":
                    SwitchScreen(this, e.Action);
                    On_Show(this, null);
                    break;
                default:
                    if (ActivePanel != null)
                        ActivePanel.ProcessAction(sender, e);
                    break;
            }
        }

        #endregion On Screen Event Handler

        #region Screen Switching

        private void SwitchScreen(object sender, string ScreenName)
        {
            // DoShowInput hides any active panel and makes the popup active and focused. DoInputOK
            // and DoInputCancel hide it and return focus to the display. Any other name does
            // nothing.
            switch (ScreenName)
            {
                case "DoShowInput":
                    if (ActivePanel != null)
                        setScreenHide(ActivePanel);
                    setScreenShow(Scr_PopupInput);
                    ActivePanel = Scr_PopupInput;
                    ActivePanel.SetChildFocus();
                    break;
                case "DoInputOK":
                case "DoInputCancel":
                    if (ActivePanel != null)
                        setScreenHide(ActivePanel);
                    ActivePanel = null;
                    SetChildFocus();
                    break;
                default:
                    return;
            }
        }

        #endregion Screen Switching

        #region Custom API
        //
        // Change to SerialTunning Screen
        //
        private void DoShowSerialTuningSetting(object sender, EventArgs e)
        {
            // Resets the view to the vendor 1000 common list and marks a first show so the table
            // opens at its first parameter.
            if (Machine.isSerialServo == false)
                return;

            m_CurServoParamType = ServoParamType.YASKAWA_COM;
            isFirstShow = true;

            // While tables are unfinished and no progress box is running, it starts one and blocks
            // on PreLoadThread. Join returns at once if the worker has already ended, and the
            // ProgressThread check keeps a second box from opening.
            if ((isTableReady == false) && (ProgressThread == null))
            {
                ProgressThread = new Thread(ShowLoadProgress);
                ProgressThread.Start();

                // make sure PreLoadSchema complete
                if (PreLoadThread != null)
                    PreLoadThread.Join();                
            }
            
            // Switches the function-key set and the visible screen only after the tables are
            // ready.
            RaiseChangeFenu(this, new HintEventArgs("SerialTunning"));
            RaiseSwitchScreen(this, false);
        }

        private void DoSwitchYASKAWA(object sender, EventArgs e)
        {
            if (Machine.isSerialServo == false)
                return;

            // From YASKAWA_COM this goes to YASKAWA_ALL; from any other view, including both
            // CALLENO views, it goes to YASKAWA_COM.
            switch (m_CurServoParamType)
            {
                case ServoParamType.YASKAWA_COM:
                    m_CurServoParamType = ServoParamType.YASKAWA_ALL;
                    break;
                default:
                    m_CurServoParamType = ServoParamType.YASKAWA_COM;
                    break;
            }
            // Marks a first show so the new table opens at its first parameter before it is
            // redrawn.
            isFirstShow = true;            
            On_Show(this, null);
        }

        private void DoSwitchCALLENO(object sender, EventArgs e)
        {
            if (Machine.isSerialServo == false)
                return;
            
            // Pressing again switches between the common and full CALLENO lists; coming from any
            // YASKAWA view opens the common list.
            m_CurServoParamType = (m_CurServoParamType == ServoParamType.CALLENO_COM) ? ServoParamType.CALLENO_ALL : ServoParamType.CALLENO_COM;            
            isFirstShow = true;
            On_Show(this, null);            
        }

        #endregion Custom API

        #region Timer Tick Event Handler

        //
        // CTimeBackgnd_Tick event provide a time for user to complete
        // System Initialization. If the initialization is not complete,
        // the spindle/axis skip button will not appear.
        private void CTimeBackgnd_Tick(object sender, System.EventArgs e)
        {
            PreLoadScreen();
        }
        #endregion Timer Tick Event Handler

        #region Popup Input Event Handler

        private void TunningInput_DoPutHint(object sender, HintEventArgs e)
        {
            // Forwards popup hints as though they came from this screen.
            RaisePutHint(this, e);
        }

        #endregion Popup Input Event Handler

        public override void ScreenKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Keys go to the popup while it is active. Otherwise the display gets them first, and
            // the base handler runs only for keys the display leaves unhandled.
            if (ActivePanel != null)
            {
                ActivePanel.ScreenKeyDown(sender, e);
            }
            else
            {
                // control the customize layout you design
                if (m_ServoDisplay != null)
                {
                    m_ServoDisplay.OnKeyDown(e);
                    if (e.Handled == true)
                        return;
                }
                // if yout don't want to handle the key down, please call base
                base.ScreenKeyDown(sender, e);
            }
        }
        private void OCB_ServoParam_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            if (m_ServoDisplay == null)
                return;
            m_ServoDisplay.OnFocusChanged(e);
        }

        private void OCB_ServoParam_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            if (m_ServoDisplay == null)
                return;
            // The hint text comes from the display, not from the event arguments.
            this.RaisePutHint(this, new Calleno.MMICommon.ScreenBase.HintEventArgs(m_ServoDisplay.OnHintChanged()));
        }


        private void OCB_ServoParam_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            if (m_ServoDisplay == null)
                return;
            // Both branches read the input line. Without the EditSerialTuningParam right, the edit
            // is marked handled and nothing changes.
            if (!AuthoManager.CheckActionValid("EditSerialTuningParam"))
            {
                RaiseReadInputLine(this, this);
                e.bHandled = true;
                return;
            }
            RaiseReadInputLine(this, this);
            // An empty input line opens the popup editor instead of writing a value, and the event
            // is left unhandled.
            if (InputLineValue.Length == 0)
            {
                ShowInputScreen();
                return;
            }
            OCB_ServoParam.ComponentProperty[e.ComponentName + ".Value"] = InputLineValue;
            // Reads the value back from the component rather than using the typed text, so the
            // display receives whatever the component stored.
            String NewValue = OCB_ServoParam.ComponentProperty[e.ComponentName + ".Value"];
                        
            m_ServoDisplay.SetCurrentParam(NewValue);
            // After SetCurrentParam, the cell is reloaded from GetCurrentParam so it shows the
            // value as the display holds it.
            OCB_ServoParam.ComponentProperty[e.ComponentName + ".Value"] 
                     = m_ServoDisplay.GetCurrentParam();
            e.bHandled = true;            
        }

        #region Service Funcion

        private int StringToNumber(string strValue)
        {
            // Any 'h' or 'H' marks hexadecimal, so "1Ah" gives 26 and "100" gives 100. Any
            // exception, including one from null input, makes the result 0.
            try
            {
                // hex number is marked with h
                if (strValue.ToLower().IndexOf("h") > -1)
                {
                    strValue = strValue.Replace("h", "");
                    return Convert.ToInt32(strValue, 16);
                }
                else
                    return Convert.ToInt32(strValue);
            }
            catch
            {
                return 0;
            }
        }

        private static string SearchVendorName(int nPortID)
        {
            // Port 0 gives an empty name. For other ports, the vendor enum is turned into its
            // integer text, such as "2000", and the first command list with that VendorId supplies
            // the name. When no list matches, the result is also empty.
            string szVendorName = "";

            if (nPortID == 0)
            {
                return szVendorName;
            }

            for (int i = 0; i < m_CommandList.Count; i++)
            {
                string szVenderID = ((int)Machine.SerialServo.VendorIdByPortList[nPortID]).ToString();
                if (m_CommandList[i].VendorId == szVenderID)
                {
                    return m_CommandList[i].VendorName;
                }
            }

            return szVendorName;
        }

        private static int GetTotalBackupRecord()
        {
            // Counts what BackupTunningParam will write, using the same loops. Each of the 16 axis
            // slots with a station number of at most 16 counts all items in all categories of the
            // first command list with that station's vendor name. The total is used only for the
            // backup progress percentage.
            int nTotalRecord = 0;

            for (int n = 0; n < 16; n++)
            {
                if (Machine.Param.AxisCorrespond[n] <= 16)
                {
                    for (int j = 0; j < m_CommandList.Count; j++)
                    {
                        if (m_CommandList[j].VendorName == SearchVendorName(Machine.Param.AxisCorrespond[n]))
                        {
                            for (int i = 0; i < m_CommandList[j].GetCategoriesCount(); i++)
                            {
                                List<TunningCommand> lstCommand = m_CommandList[j].fetchItemList(m_CommandList[j].FetchCategories()[i]);
                                for (int k = 0; k < lstCommand.Count; k++)
                                {
                                    nTotalRecord++;
                                }
                            }

                            break;
                        }
                    }
                }
            }
            return nTotalRecord;
        }

        private bool CheckServoOK()
        {
            // Fails as soon as a station that reports ready has a vendor ID absent from
            // m_CommandList. Stations that are not ready are ignored, so the check passes when
            // none are ready.
            for(int n=0; n < 16; n++)
            {
                int nStation =  Machine.Param.AxisCorrespond[n];
                if (Machine.SerialServo.isReady(nStation))
                {
                    bool bMatch = false;
                    for (int j = 0; j < m_CommandList.Count; j++)
                    {
                        string szVenderID = ((int)Machine.SerialServo.VendorIdByPortList[nStation]).ToString();
                        if (m_CommandList[j].VendorId == szVenderID)
                        {
                            bMatch = true;
                            break;
                        }
                    }
                    if (bMatch == false)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        //
        // According to YASKAWA and CALLENO string array, construct YASKAWA and CALLENO
        // param descriptor table for two kinds of driver
        //
        private void ConstructParamDescriptor(int nVendorID, string[] szArrayList)
        {
            // Columns come first from axes, then from spindles, whose port vendor equals
            // nVendorID. The lists hold indices into AxesPortNoList and SpindlePortNoList, not
            // station numbers. Two matching axes and one spindle give three columns, with column 2
            // titled "S" plus that spindle's ID.
            int nAxisCntInThisDriver = 0;
            List<int> AxisListInThisDriver = new List<int>();
            List<int> SpindleListInThisDriver = new List<int>();

            for (int i = 0; i < Machine.SerialServo.AxesPortNoList.Count; i++)
            {
                Vendor PortVendorID = Machine.SerialServo.VendorIdByPortList[Machine.SerialServo.AxesPortNoList[i]];
                if ((int)PortVendorID == nVendorID)
                {
                    nAxisCntInThisDriver++;
                    AxisListInThisDriver.Add(i);
                }
            }

            for (int i = 0; i < Machine.SerialServo.SpindlePortNoList.Count; i++)
            {
                int nStationNo = Machine.SerialServo.SpindlePortNoList[i];
                Vendor PortVendorID = Machine.SerialServo.VendorIdByPortList[nStationNo];
                if ((int)PortVendorID == nVendorID)
                {
                    nAxisCntInThisDriver++;
                    SpindleListInThisDriver.Add(i);
                }
            }
            
            // trying to serach attached driver(command) list
            int nLocIndex = 0;
            // nLocIndex stays 0 when no command list has this vendor ID, so the cells then load
            // from the first list.
            for (int i = 0; i < m_CommandList.Count; i++)
            {
                if (Utility.FastIntParse(m_CommandList[i].VendorId) == nVendorID)
                {
                    nLocIndex = i;
                    break;
                }
            }

            // One row for each title in szArrayList; an empty array gives a table with columns but
            // no rows.
            TParamDescriptorZone pdzParamInfo 
                     = new TParamDescriptorZone(EParamType.SerialParam, nAxisCntInThisDriver, szArrayList.Length);
            
            for (int i = 0; i < nAxisCntInThisDriver; i++)
            {
                int nStationNo = 0;

                // construct AxisList in this vendor
                if (i < AxisListInThisDriver.Count)
                {
                    int index = AxisListInThisDriver[i];
                    nStationNo = Machine.SerialServo.AxesPortNoList[index];
                    // The axis ID is reduced by one before it is looked up by name.
                    pdzParamInfo.SetColumnTitle(i, Machine.Axis.GetName(Machine.SerialServo.AxesIdList[index] - 1, true));
                }
                // construct SpindleList in this vendor
                else
                {
                    // Columns past the axis count map back into the spindle list by subtracting
                    // that count; with two axes, column 2 uses spindle entry 0.
                    int index = SpindleListInThisDriver[i - AxisListInThisDriver.Count];
                    int nAxisID = Machine.SerialServo.SpindleIdList[index];
                    nStationNo = Machine.SerialServo.SpindlePortNoList[index];
                    pdzParamInfo.SetColumnTitle(i, "S" + nAxisID.ToString());
                }

                for (int j = 0; j < szArrayList.Length; j++)
                {
                    // Each cell loads the parameter named by its row title for the column's
                    // station, using the chosen vendor's command list.
                    pdzParamInfo[i, j].LoadParamInfo(szArrayList[j], m_CommandList[nLocIndex], nStationNo);
                }
            }

            // The order of the calls in PreLoadSchema decides the index used in On_Show: 0 is
            // YASKAWA common, 1 YASKAWA all, 2 CALLENO common, 3 CALLENO all. Calling it again
            // would add entries after those four.
            m_ParamInfo.Add(pdzParamInfo);
        }

        private void ConstructSerialParamList()
        {
            // For vendor 1000, the full list is every title of the driver, and the common list is
            // filtered by the YASKAWACom subject. For vendor 2000, both lists are filtered from
            // SerialParam.xml by the CALLENOAll and CALLENOCom subjects. A later command list with
            // the same ID overwrites an earlier one, and other IDs are ignored.
            for (int i = 0; i < m_CommandList.Count; i++)
            {
                switch (Utility.FastIntParse(m_CommandList[i].VendorId))
                {
                    case 1000:
                        YASKAWAParamAll = m_CommandList[i].GetAllParamTitleList();
                        YASKAWAParamCom = ConstructSerialServoParamArray("YASKAWACom", YASKAWAParamAll);
                        break;
                    case 2000:
                        {
                            List<string> AllParamList = m_CommandList[i].GetAllParamTitleList();
                            CALLENOParamAll = ConstructSerialServoParamArray("CALLENOAll", AllParamList);
                            CALLENOParamCom = ConstructSerialServoParamArray("CALLENOCom", AllParamList);
                            break;
                        }
                    default:
                        break;
                }
            }
        }

        private List<string> ConstructSerialServoParamArray(string SubjectName, List<string> ParamAllList)
        {
            // Scans SerialParam.xml for a Subject whose first attribute equals SubjectName and
            // collects titles from its Parameter and Category children. Only names present in
            // ParamAllList are kept, in the order the file gives them. A null list returns null.
            if (ParamAllList == null)
            {
                return null;
            }

            List<string> Params = new List<string>();
            string szParam = "";

            XmlTextReader reader = new XmlTextReader(Utility.StreamReader(Paths.Res.RePath("\\Common\\SerialParam.xml"), "YOUR_RESOURCE_KEY"));
            // With a null resolver, the reader does not fetch external DTDs or entities that the
            // file references.
            reader.XmlResolver = null;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "Subject")
                        {
                            bool isThis = false;
                            // The subject name is taken from the first attribute. A Subject that
                            // does not match is read up to its end tag, so the node after it is
                            // still examined by the outer loop.
                            reader.MoveToNextAttribute();
                            if (reader.Value == SubjectName)
                                isThis = true;

                            if (isThis == false)
                            {
                                reader.MoveToElement();
                                if (!reader.IsEmptyElement)
                                {
                                    int nSubjectDepth = reader.Depth;
                                    while (reader.Read() && reader.Depth > nSubjectDepth) { }
                                }
                            }
                        }

                        if (reader.Name == "Parameter")
                        {
                            // ReadString returns the element's text, and only titles that the
                            // driver actually has are added.
                            szParam = reader.ReadString();
                            if (ParamAllList.Contains(szParam))
                                Params.Add(szParam);
                        }

                        if (reader.Name == "Category")
                        {
                            // A Category adds the whole span of ParamAllList from the first to the
                            // last title containing the category plus "-". Category "A" over [A-1,
                            // B-1, A-2] covers indices 0 to 2, so B-1 is added too. When nothing
                            // matches, both indices are -1 and nothing is added.
                            string szCategory = reader.ReadString();
                            szCategory += "-";
                            int StartIndex = ParamAllList.FindIndex(s => s.IndexOf(szCategory) >= 0);
                            int EndIndex = ParamAllList.FindLastIndex(s => s.IndexOf(szCategory) >= 0);
                            for (int i = StartIndex; i >= 0 && i <= EndIndex; i++)
                                Params.Add(ParamAllList[i]);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Only the matching Subject's end tag reaches this case, because skipped
                        // subjects are read past by the inner loop. Closing the reader makes the
                        // next Read return false, which ends the scan.
                        if (reader.Name == "Subject")
                            reader.Close();
                        break;
                }
            }
            return Params;
        }

        #endregion Service Funcion

        #region MessageBox OK Button Event Handler

        private void ShowInputScreen()
        {
            // Does nothing without a display or a selected descriptor. It uses vendor 1000 for
            // both YASKAWA views and 2000 otherwise, then finds the selected command by title. The
            // command's sub-item count chooses the popup layout and its fields before the popup is
            // shown.
            if (m_ServoDisplay == null)
                return;
            ParamDescriptor pd = m_ServoDisplay.GetCurrentParamDescriptor();
            if (pd == null)
                return;
            int nVendorID = 0;
            switch (m_CurServoParamType)
            {
                case ServoParamType.YASKAWA_ALL:
                case ServoParamType.YASKAWA_COM:
                    {
                        nVendorID = 1000;
                        break;
                    }
                default:
                    nVendorID = 2000;
                    break;

            }
            TunningCommandList tl = DriverInfo.GetDriverListByVendorID(nVendorID);
            TunningCommand tc = tl.FetchCommand(pd.Title);
            int nSubItemCount = 0;
            if (tc.SubItems != null)
            {
                nSubItemCount = tc.SubItems.Count;
            }

            ProcessPopupInputXML(nSubItemCount);
            ProcessPopupInputInfo(nSubItemCount, pd, tc);
            SwitchScreen(this, "DoShowInput");
        }

        private void ProcessPopupInputXML(int nSubItemCount)
        {
            string szPopupInputXml = "";
            // Sub-item counts map to layouts as follows: none uses Input1, 1 to 4 use Input3, and
            // 5 or more use Input2.
            if (nSubItemCount == 0)
            {
                szPopupInputXml = "SerialTunning_Input1.xml";
            }
            else if (nSubItemCount > 4)
            {
                szPopupInputXml = "SerialTunning_Input2.xml";
            }
            else
            {
                szPopupInputXml = "SerialTunning_Input3.xml";
            }

            StreamReader  XmlfileStream
                                        = new StreamReader(Paths.Res.RePath(string.Format("\\Common\\AppData\\{0}", szPopupInputXml)));

            string szPopupInputXmlContext = XmlfileStream.ReadToEnd();

            XmlfileStream.Close();

            // For any count above zero, the text Repeat="4" is rewritten to the real count, so 6
            // sub-items give Repeat="6". A file without that text is passed on unchanged.
            if (nSubItemCount > 0)
            {
                string szXmlRepeatContext = "Repeat=\"" + Convert.ToString(nSubItemCount) + "\"";
                szPopupInputXmlContext
                            = szPopupInputXmlContext.Replace("Repeat=\"4\"", szXmlRepeatContext);
            }
            
            Scr_PopupInput.UpdateScreen(szPopupInputXmlContext, szPopupInputXml);
        }

        private void ProcessPopupInputInfo(int nSubItemCount, ParamDescriptor PD, TunningCommand ACommand)
        {
            // Builds one InputDetail for a plain parameter, or one for each sub-item, and hands
            // them to the popup with a caption.
            Scr_TunningInput.InputScreenType InputType = Scr_TunningInput.InputScreenType.Singal;

            // Initial Input detail
            List<InputDetail> InputList = new List<InputDetail>();
            // A range containing H in either case selects hexadecimal entry for a plain parameter;
            // sub-items are shown as hex in every case.
            bool IsHexType = PD.Range.ToUpper().IndexOf("H") >= 0 ? true : false;            
            string szCaption = "";
            string szStrTitle = "";
            if (nSubItemCount == 0)
            {
                //single
                InputDetail ID = new InputDetail();

                if (IsHexType)
                {
                    szCaption = ResMap.Lookup("MMI::SerialServo::InputPanel") + " -- "
                                 + ResMap.Lookup("MMI::SerialServo::HexadecimalType");

                    // 32-bit commands use eight hex digits and others use four, so 255 becomes
                    // 000000FF or 00FF, paired with Long:8H or Long:4H.
                    ID.strValue =  ACommand.BitSize == 32 ? PD.Value.ToString("X8") : PD.Value.ToString("X4");
                    
                    ID.strFormat = ACommand.BitSize == 32 ? "Long:8H" : "Long:4H";
                }
                else
                {
                    szCaption = ResMap.Lookup("MMI::SerialServo::InputPanel") + " -- "
                                 + ResMap.Lookup("MMI::SerialServo::DecimalType");
                    ID.strValue = PD.Value.ToString();

                    ID.strFormat = "Long";
                    
                }
                ID.strRange = PD.Range;
                ID.strPermission = ACommand.Permission;

                InputList.Add(ID);
            }
            else
            {
                InputType = Scr_TunningInput.InputScreenType.Multi;
                szCaption = ResMap.Lookup("MMI::SerialServo::InputPanel") + " -- "
                                 + ResMap.Lookup("MMI::SerialServo::HexadecimalType");
                // Sub item
                foreach (SubItem sub in ACommand.SubItems)
                {
                    // Add context hex to list
                    InputDetail ID = new InputDetail();

                    /* According to YASKAWA forum-format-rule Long:NNNNNH */
                    int iHexPos = sub.TotalBits / 4 + (sub.TotalBits % 4 > 0 ? 1 : 0);
                    // iHexPos is the hex digit count rounded up, so 6 bits give 2. The mask covers
                    // TotalBits bits shifted to BitStart: 4 bits at BitStart 8 give 0xF00, and a
                    // value of 0x1234 then yields field 2.
                    uint Flag = Convert.ToUInt32(Math.Pow(2, sub.TotalBits) - 1) << sub.BitStart;
                    ID.strValue =
                        string.Format("{0:X}",
                                    (PD.Value & Flag) >> sub.BitStart);
                    ID.strFormat = "Long:" + Convert.ToString(iHexPos) + "H";


                    // A range of "--" is replaced by the full range of the field's width, so 4
                    // bits give 0h~Fh.
                    if (sub.Range != "--")
                    {
                        ID.strRange = sub.Range;
                    }
                    else
                    {
                        ID.strRange = "0h~"
                                        + string.Format("{0:X}",
                                        Convert.ToInt32(((Math.Pow(2, sub.TotalBits)) - 1))) + "h";
                    }

                    ID.iBits = sub.TotalBits;
                    ID.iStartBits = sub.BitStart;

                    // Add information
                    ID.strCaption = sub.SubName;
                    ID.strPermission = sub.SubPermission;
                    InputList.Add(ID);
                }
            }

            Scr_PopupInput.PutTitleString(szCaption);
            Scr_PopupInput.SetInputDetail(InputList, szStrTitle, InputType);
        }
        #endregion MessageBox OK Button Event Handler

        #region Backup/Restore Service Funcion

        //
        // Release the working threads to free up the memory
        //
        private void ReleaseWorkingThreads()
        {
            // Only ProgressThread is joined. The progress box and preload thread references are
            // simply dropped, so the preload thread is not waited on here.
            if (ProgressThread != null)
            {
                ProgressThread.Join();
                ProgressThread = null;
            }

            if (progressbar != null)
            {
                progressbar = null;
            }

            if (PreLoadThread != null)
            {
                PreLoadThread = null;
            }
        }

        public static bool RestoreParam(string SourceFile,int nPortId, ref string strMsg)
        {
            // Reads the layout BackupTunningParam writes: the signature, an Int32 count, and then
            // for each record a permission byte, Int32 vendor, Int16 station, Int32 index, Int32
            // sub-index and Int64 value. A record applies only when its station matches an axis
            // slot with the same port vendor, and it is written only when the byte is 1.
            try
            {
                using (FileStream fs = new FileStream(SourceFile, FileMode.OpenOrCreate))
                {
                    BinaryReader reader = new BinaryReader(fs);

                    ProgressBox pBox = new ProgressBox();

                    int nIndex = 1;

                    /////check code/////
                    byte[] byCheck = new byte[8];
                    // A signature mismatch returns false and leaves strMsg unchanged.
                    reader.Read(byCheck, 0, 8);
                    for (int i = 0; i < byCheck.Length; i++)
                    {
                        if (byCheck[i] != m_bySignHead[i])
                            return false;
                    }
                    /////////////////
                    int nItemCount = reader.ReadInt32();

                    bool bAllMatch = true;

                    for (int j = 0; j < nItemCount; j++)
                    {
                        byte byAuth = reader.ReadByte();

                        int nVendorID = reader.ReadInt32();
                        Int16 nStationID = reader.ReadInt16();
                        // A positive nPortId replaces the station stored in every record.
                        if (nPortId > 0)
                            nStationID = (Int16)nPortId;
                        int nIndex1 = reader.ReadInt32();
                        int nSubIndex = reader.ReadInt32();
                        Int64 nValue = reader.ReadInt64();

                        bool bFind = false;

                        for (int i = 0; i < 16; i++)
                        {
                            if (Machine.Param.AxisCorrespond[i] <= 16)
                            {
                                string szVendorName = SearchVendorName(Machine.Param.AxisCorrespond[i]);
                                int nPortVendor = Convert.ToInt32(Machine.SerialServo.VendorIdByPortList[Machine.Param.AxisCorrespond[i]]);

                                if (nStationID == Machine.Param.AxisCorrespond[i] && nVendorID == nPortVendor)
                                {
                                    if (byAuth == 1)
                                    {
                                        int nWCount = 0;
                                        // Each write is tried up to 100 times with no delay. After
                                        // 100 failures the method stops with RestoreFail, and
                                        // later records are not written.
                                        do
                                        {
                                            if (Machine.SerialServo.WriteData(nStationID, nIndex1, nSubIndex, (int)nValue))
                                            {
                                                break;
                                            }
                                            nWCount++;
                                        } while (nWCount < 100);

                                        if (nWCount == 100)
                                        {
                                            strMsg = ResMap.Lookup("MMI::SerialServo::RestoreFail");
                                            return false;
                                        }
                                    }
                                    bFind = true;

                                    break;
                                }
                            }
                        }

                        // A record whose station matches no axis slot is skipped, and the result
                        // becomes a warning rather than a failure.
                        if (bFind == false)
                        {
                            bAllMatch = false;
                        }

                        // The percent is (j+1)*100/nItemCount, so record 3 of 8 shows 37.
                        pBox.Update(String.Format("{0} {1}/{2} {3}", ResMap.Lookup("MMI::SerialServo::RestoreInfo"), j + 1, nItemCount
                            , ResMap.Lookup("MMI::SerialServo::ProgressInfo")), ((j + 1) * 100) / nItemCount);
                    }

                    if (!bAllMatch)
                    {
                        strMsg = ResMap.Lookup("MMI::SerialServo::WriteCommandWarning");
                    }
                    else
                    {
                        //
                        // Special case for Parameter 030 session
                        //

                        //
                        // assume CALLENO only using 1 instance for vendor ID(2000)
                        // for TunningCommandList order
                        //
                        TunningCommandList callenoDriverList = null;
                        // The Fn-30 step runs only when every record matched a station.
                        List<TunningCommandList> DriverList = DriverInfo.GetDriverInfo();
                        for (int i = 0; i < DriverList.Count; i++)
                        {
                            if (DriverList[i].VendorId == "2000")
                            {
                                callenoDriverList = DriverList[i];
                                break;
                            }
                        }
                        
                        // Every axis slot whose vendor name is CALLENO gets the Fn-30 command
                        // written with nIndex, which stays at 1 in this method.
                        for (int i = 0; i < 16; i++)
                        {
                            if (SearchVendorName(Machine.Param.AxisCorrespond[i]) == "CALLENO" 
                                    && callenoDriverList != null)
                            {      
                                TunningCommand tc = callenoDriverList.FetchCommand("Fn-30");
                                Machine.SerialServo.WriteData(Machine.Param.AxisCorrespond[i],
                                                        tc.Index, tc.SubIndex, nIndex);                        
                            }
                        }
                    }

                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from a file that ends early, returns false with a
                // fixed message.
                strMsg = "Serial Parameter Error in  RestoreParam!";

                return false;
            }
            return true;
        }

        public static bool RestoreTunningParam(string SourcePath,ref string strMsg)
        {
            // Returns false only when TunningParam.dat is missing. The result of RestoreParam is
            // not passed on: once the data file exists, this returns true and problems show only
            // through strMsg.
            string szFileName = string.Format("{0}\\TunningParam.dat", SourcePath);
            
            if (!File.Exists(szFileName))
                return false;


            // Axis Tuning Layout Config file restore
            if (File.Exists(SourcePath + "\\AxesLayout.xml"))
            {
                // The backup's layout copy overwrites the live axes layout and is then removed
                // from the source directory.
                File.Copy(SourcePath + "\\AxesLayout.xml", m_szAxesLayout_v1,true);
                File.Delete(SourcePath + "\\AxesLayout.xml");
            }

            // Spindle Tuning Layout Config file restore            
            foreach (int i in Machine.SerialServo.SpindleIdList)            
            {
                // check if exist the spindle
                if (Machine.Param.AxisSpindle[i - 1] > 0)
                {
                    // Only spindles with a positive AxisSpindle entry are handled. That entry,
                    // less one, indexes AxisCorrespond to find the station whose vendor name goes
                    // into the path; spindle 1 with AxisSpindle[0] = 3 uses AxisCorrespond[2].
                    string szPathName = m_szSpindleLayout_v1.Replace("S1", 
                        string.Format("{0}_S{1}", 
                            SearchVendorName(Machine.Param.AxisCorrespond[Machine.Param.AxisSpindle[i - 1] - 1]),
                            i));                       
                    string szFileName1 = string.Format("{0}\\SpindleLayout_S{1}.xml", SourcePath, i);
                    
                    if (File.Exists(szFileName1))
                    {
                        File.Copy(szFileName1, szPathName,true);
                        File.Delete(szFileName1);
                    }
                }
            }
            RestoreParam(szFileName, 0 ,ref strMsg);
            File.Delete(szFileName);
            return true;
        }

        public static List<string> BackupTunningParam(string SourceDir, ref string strMsg)
        {
            // Copies the layout files into SourceDir under fixed names. It then reads every
            // command of every vendor-matched station and writes binary records along with a text
            // listing. It returns the files to zip, or null with strMsg set after a read failure
            // or an exception.
            List<string> ListFiles = new List<string>();

            if (File.Exists(m_szAxesLayout_v1))
            {
                File.Copy(m_szAxesLayout_v1, SourceDir + "\\AxesLayout.xml", true);
                ListFiles.Add(SourceDir + "\\AxesLayout.xml");
            }

            // Spindle Tuning Layout Config file backup            
            foreach (int i in Machine.SerialServo.SpindleIdList)            
            {
                // check if exist the spindle
                if (Machine.Param.AxisSpindle[i - 1] > 0)
                {
                    // Uses the same path derivation as RestoreTunningParam, so each backed-up
                    // spindle layout is restored to the path it came from.
                    string szPathName = m_szSpindleLayout_v1.Replace("S1",
                        string.Format("{0}_S{1}",
                            SearchVendorName(Machine.Param.AxisCorrespond[Machine.Param.AxisSpindle[i - 1] - 1]),
                            i));                   
                    
                    string szFileNanme = string.Format("{0}\\SpindleLayout_S{1}.xml", SourceDir, i);
                    
                    if (File.Exists(szPathName))
                    {
                        File.Copy(szPathName, szFileNanme, true);
                        ListFiles.Add(szFileNanme);
                    }
                }
            }

            int nCount = 0;
            BinaryWriter writer = null;
            StreamWriter TextWriter = null;
            try
            {

                using (FileStream fs = new FileStream(SourceDir + "\\TunningParam.dat", FileMode.OpenOrCreate))
                {
                    writer = new BinaryWriter(fs);
                    TextWriter = new StreamWriter(SourceDir + "\\TunningParam.txt");

                    ProgressBox pBox = new ProgressBox();
                    int nTotalRecord = GetTotalBackupRecord();

                    // Skip until data start
                    writer.Write(m_bySignHead);
                    // Bytes 8 to 11 are reserved for the record count, which is written at the end
                    // once known; records start at offset 12.
                    writer.Seek(12, SeekOrigin.Begin);


                    /////////////////
                    for (int n = 0; n < 16; n++)
                    {
                        // Uses the same selection as GetTotalBackupRecord, so nCount ends at the
                        // precomputed total used for progress.
                        if (Machine.Param.AxisCorrespond[n] <= 16)
                        {
                            for (int j = 0; j < m_CommandList.Count; j++)
                            {
                                if (m_CommandList[j].VendorName == SearchVendorName(Machine.Param.AxisCorrespond[n]))
                                {
                                    TextWriter.WriteLine("");
                                    TextWriter.WriteLine(string.Format("Station ID  :  {0}", Machine.Param.AxisCorrespond[n]));
                                    TextWriter.WriteLine(string.Format("Vendor  ID  :  {0}", Convert.ToInt32(Machine.SerialServo.VendorIdByPortList[Machine.Param.AxisCorrespond[n]])));
                                    // This header line prints the category count, not the number
                                    // of records listed below it.
                                    TextWriter.WriteLine(string.Format("Total Items  : {0}", m_CommandList[j].GetCategoriesCount()));
                                    TextWriter.WriteLine("");
                                    TextWriter.WriteLine("NO.                 Value             Description");
                                    TextWriter.WriteLine("");

                                    for (int i = 0; i < m_CommandList[j].GetCategoriesCount(); i++)
                                    {
                                        List<TunningCommand> lstCommand = m_CommandList[j].fetchItemList(m_CommandList[j].FetchCategories()[i]);
                                        for (int k = 0; k < lstCommand.Count; k++)
                                        {


                                            int nValue = 0;
                                            int nWCount = 0;
                                            do
                                            {
                                                // Reads are retried up to 100 times, 5 ms apart, so
                                                // a station that never answers costs at least half a
                                                // second before the backup stops.
                                                if (Machine.SerialServo.ReadData(Machine.Param.AxisCorrespond[n], lstCommand[k].Index, lstCommand[k].SubIndex, ref nValue))
                                                {
                                                    break;
                                                }
                                                Thread.Sleep(5);
                                                nWCount++;
                                            } while (nWCount < 100);

                                            if (nWCount == 100)
                                            {
                                                strMsg = ResMap.Lookup("MMI::SerialServo::BackupFail") + " " + lstCommand[k].CategoryName + "-" + lstCommand[k].ItemName;
                                                writer.Close();
                                                TextWriter.Close();
                                                // After this stop the data file has its signature
                                                // and partial records but no count, and it is not
                                                // added to any returned list.
                                                return null;
                                            }

                                            // RestoreParam checks this byte, so commands marked
                                            // READ ONLY are stored with 0 and are never written
                                            // back.
                                            if (Str.Equ(lstCommand[k].Permission, "READ ONLY"))
                                            {
                                                writer.Write((byte)0);
                                            }
                                            else
                                            {
                                                writer.Write((byte)1);
                                            }
                                            // Field order and widths must match the reads in
                                            // RestoreParam: vendor Int32, station Int16, index and
                                            // sub-index read as Int32, and value Int64.
                                            writer.Write(Convert.ToInt32(Machine.SerialServo.VendorIdByPortList[Machine.Param.AxisCorrespond[n]]));
                                            writer.Write((Int16)Machine.Param.AxisCorrespond[n]);
                                            writer.Write(lstCommand[k].Index);
                                            writer.Write(lstCommand[k].SubIndex);
                                            writer.Write((Int64)nValue);


                                            TextWriter.WriteLine(string.Format("{0}-{1,-15}    {2,-11}",
                                                                                    lstCommand[k].CategoryName, lstCommand[k].ItemName, (Int64)nValue) +
                                                                                string.Format("    {0}", lstCommand[k].Description));

                                            nCount++;

                                            // The percent is nCount*100/nTotalRecord, so 50 of 200
                                            // records shows 25.
                                            pBox.Update(String.Format("{0} {1}/{2} {3}", ResMap.Lookup("MMI::SerialServo::BackupInfo"), nCount,
                                                        nTotalRecord, ResMap.Lookup("MMI::SerialServo::ProgressInfo")), (nCount * 100) / nTotalRecord);

                                        }
                                    }

                                    break;
                                }
                            }
                        }
                    }
                    // Write back count
                    writer.Seek(8, SeekOrigin.Begin);
                    writer.Write(nCount);

                    writer.Close();
                    TextWriter.Close();
                }
            }
            catch(Exception ex)
            {
                strMsg = "Serial Parameter Error in BackupParam!";
                if (writer != null)
                    writer.Close();
                if (TextWriter != null)
                    TextWriter.Close();
                return null;
            }

            // On success the data file is listed in every case, while the text file is listed only
            // if it exists.
            ListFiles.Add(SourceDir + "\\TunningParam.dat");


            if (File.Exists(SourceDir + "\\TunningParam.txt"))
            {
                ListFiles.Add(SourceDir + "\\TunningParam.txt");
            }


            return ListFiles;
        }
        #endregion Backup/Restore Service Funcion


    }
}

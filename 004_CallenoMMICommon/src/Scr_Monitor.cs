/*
 * Runs the CNC run-monitor screen. It shows the running program in one or two text views, a
 * toolpath simulation view, and coordinate and status browser pages, and refreshes them from
 * controller state on two timers. The constructor picks the page XML files and builds the
 * sub-panels. InitComponent creates the remaining controls once and ends in On_Load, which loads
 * the pages and lays them out; OnResize then places each control from an XML panel rectangle or
 * from a fallback fraction of the client area. The 100 ms timer reloads the program views and
 * simulation and moves the cursor to the executing line, while the 300 ms timer, enabled between
 * On_Show and On_Hide, fills the status captions. Menu actions arrive by name through
 * ProcessAction and toggle the shared simulation, tool-wear and sub-data-page flags, and editing
 * the N-label field starts a breakpoint start-point search.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Microsoft.Win32;
using Calleno.OpenCNC;
using static Calleno.OpenCNC.Cnc;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.Tools;
using System.IO;

namespace Calleno.MMICommon
{
    /// <summary>
    /// The screen publishes its simulation and program views to the rest of the MMI through
    /// CustomApi and reports to the host through Raise* events. Lifecycle order matters:
    /// SetBrowserXML must run before On_Load reads MonitorCoord_XML and MonSTDData_XML, and most
    /// handlers use the controls created in InitComponent without null checks, so they assume
    /// InitComponent has already run.
    /// </summary>
    public class Scr_Monitor : ScreenBase
    {
        /// <summary>
        /// RunProgramStateFlag stores these values as plain integers in GlobalVar[1000] and
        /// compares them by number, so 1 and 2 must keep their values; an unset slot reads as
        /// SingleProgram.
        /// </summary>
        public enum programSourceType
        {
            SingleProgram = 1,
            Worklist = 2
        }

        private OCSimuView Smu_Monitor;
        private OCText OCT_MonProg;
        private OCText OCT_MonProg2;
        private OB_Extension OCB_MonCoord;
        private OB_Extension OCB_MonStatus;
        /// <summary>
        /// Both are WinForms timers, so their Tick handlers run on the UI thread. tmr_100ms is
        /// enabled in InitComponent and On_Hide leaves it running; tmr_300ms is switched on in
        /// On_Show and off in On_Hide.
        /// </summary>
        private Timer tmr_100ms;
        private Timer tmr_300ms;
        private Scr_MonSubData Scr_MonSubData;
        private Scr_SpindleInfo Scr_SpindleInfo;
        private Scr_AxisLoadingRate Scr_AxisLoadingRate;
        /// <summary>
        /// Runs the breakpoint line search that OCB_MonStatus_OnEditorClose starts, and reports its
        /// progress through LineSearch_GetPercentage.
        /// </summary>
        private O888800_BPHandler m_LineSearch;
        /// <summary>
        /// Set when a program or simulation load throws, cleared at the start of each LoadFiles
        /// call, and read by On_Show to decide whether to show m_LoadErrString.
        /// </summary>
        private bool m_FileLoadErr;

        /// <summary>
        /// Progress box for the breakpoint search. CreateScreen parents it to this screen, and it
        /// is hidden again by PopupScreenClose, ExitBreakpointSearchBox or the 100 % progress
        /// callback.
        /// </summary>
        private ScrPopupMessage m_MsgDisplay = new ScrPopupMessage();

        /// <summary>
        /// Name of the OCB_MonStatus component that last took focus. OCB_MonStatus_OnEditorClose
        /// acts only when this is Inp_NLabelValue, and it also builds the property key it reads
        /// from this name.
        /// </summary>
        private string m_FocusField = "";
        /// <summary>
        /// Field initializers run before the constructor body, so this value is already set when
        /// SetBrowserXML reads it. RefershFeedrateAndSpindle also reads it to choose the two-group
        /// feedrate and spindle captions.
        /// </summary>
        public bool m_bisLatheAxesGroup = (Machine.isLathe && Machine.isEnableAxesGroup);
        /// <summary>
        /// Uses the same condition as CreateScreen when it creates Scr_AxisLoadingRate, so code
        /// guarded by this flag can use that panel; elsewhere the panel must be null-checked.
        /// </summary>
        private bool bARMSerialServo = Platform.isARM && Machine.isSerialServo;

        /// <summary>
        /// Order matters here. The XML paths must exist before any page is loaded, and CreateScreen
        /// builds Scr_MonSubData before anything lays it out. The final CatchSimuSetting call
        /// stores the starting simulation settings that isSimuSettingChange later compares against.
        /// </summary>
        public Scr_Monitor()
        {
            SetBrowserXML();
            CreateScreen();
            PreLoad();
            InitFenuActionDic();
            CatchSimuSetting(m_SimuSettingValue);
        }

        /// <summary>
        /// Copies the position and size of a panel that sits beside this screen in the same parent.
        /// </summary>
        public void SiblingPanelLearning(Panel LearnPanel)
        {
            this.Location = LearnPanel.Location;
            this.Size = LearnPanel.Size;
        }

        /// <summary>
        /// Places the screen at its parent's origin and gives it the size of the given panel.
        /// </summary>
        public void ParentPanelLearning(Panel LearnPanel)
        {
            this.Location = ReLayout.Point(0, 0);
            this.Size = LearnPanel.Size;
        }

        /// <summary>
        /// Stores the line the host delivers; Scr_DoReadInput then forwards it to the requesting
        /// sub-panel.
        /// </summary>
        public override void ReadInputLine(string Value)
        {
            InputLineValue = Value;
        }

        /// <summary>
        /// Backed by GlobalVar[910]. The setter drops values below -1, so -1 is the lowest value it
        /// keeps. CurrentProgramName treats -1 as a request to use the record index in
        /// GlobalVar[909] instead.
        /// </summary>
        public int CurrentWorkRecord
        {
            get
            {
                return System.Convert.ToInt32(GlobalVar[910]);
            }
            set
            {
                if (value >= -1)
                {
                    GlobalVar[910] = value;
                }
            }
        }
        /// <summary>
        /// For worklist runs, program names are strings at GlobalVar slot 1001 plus ten times the
        /// record index: record 3 reads slot 1031 and record 0 reads slot 1001. In MDI mode, or
        /// when the source flag is SingleProgram, the controller's current program is used. An
        /// empty result makes LoadOCTextFile skip loading.
        /// </summary>
        public string CurrentProgramName
        {
            get
            {
                if (RunProgramStateFlag == (int)programSourceType.Worklist && State.CncMode != ECncMode.Mdi)
                {
                    if (CurrentWorkRecord == -1)
                    {
                        return GlobalVar.GetString(1001 + System.Convert.ToInt32(GlobalVar[909]) * 10);
                    }
                    else
                    {
                        return GlobalVar.GetString(1001 + CurrentWorkRecord * 10);
                    }
                }
                else
                {
                    return State.CurrentProgram;
                }
            }
        }
        /// <summary>
        /// Group passed to ComponentApi.SetSimulationInfo. tmr_100ms_Tick sets it to 2 when R21
        /// selects the second group and to 1 otherwise.
        /// </summary>
        int m_nSimuGroupID = 1;
        int m_nSimuStartLineNo = 1;

        /// <summary>
        /// Reads GlobalVar[1000] and falls back to 1 (SingleProgram) when the slot is unset. The
        /// setter ignores anything other than the two enum values, so an out-of-range write leaves
        /// the previous source in place.
        /// </summary>
        public int RunProgramStateFlag
        {
            get
            {
                if (GlobalVar[1000] == null)
                {
                    return 1;
                }
                else
                {
                    return System.Convert.ToInt32(GlobalVar[1000]);
                }
            }
            set
            {
                if (value == (int)programSourceType.SingleProgram || value == (int)programSourceType.Worklist)
                {
                    GlobalVar[1000] = value;
                }
            }
        }

        /// <summary>
        /// Resets m_FileLoadErr first, so an earlier error is forgotten once a new load is
        /// attempted. Without axes groups, the named file goes whole into OCT_MonProg. With axes
        /// groups, szFileName is not used: the two views load State.CurrentProgramEx[0] and [1],
        /// the first up to the $2 marker and the second from $2 to the end of the file.
        /// </summary>
        public void LoadFiles(string szDirectoryPath,string szFileName)
        {
            m_FileLoadErr = false;
            if (!Machine.isEnableAxesGroup)
            {
                Scr_MonSubData.SecondGroupStartLineNo = 0;
                OCT_MonProg.LoadFile(szDirectoryPath + "\\" + szFileName);
            }
            else
            {
                // The second group's start line differs between MDI and automatic programs. It is
                // kept in m_iAxesGroupStartLineNo because OCT_MonProg2 holds only the lines after
                // $2, and breakpoint requests to group 2 add it back to get a line in the whole
                // file. Scr_MonSubData receives the same offset.
                if (State.CncMode == ECncMode.Mdi)
                {
                    m_iAxesGroupStartLineNo = Machine.AxesGroup.MDIProg2StartLineNo;
                }
                else
                {
                    m_iAxesGroupStartLineNo = Machine.AxesGroup.AutoProg2StartLineNo;
                }
                Scr_MonSubData.SecondGroupStartLineNo = m_iAxesGroupStartLineNo;
                OCT_MonProg.LoadFile(szDirectoryPath + "\\" + State.CurrentProgramEx[0], "BOF", "$2");
                OCT_MonProg2.LoadFile(szDirectoryPath + "\\" + State.CurrentProgramEx[1], "$2", "EOF");
            }
        }
        /// <summary>
        /// Lays out the program view or views from the Pan_RunProgram rectangle in MonSTDData_XML.
        /// With axes groups, and not EHMC, the rectangle is split in half side by side. For
        /// example, Left 400 and Width 300 give the first view x 400 and width 150, and the second
        /// x 550 and width 150 (values before ReLayout conversion). OnResize later repositions the
        /// same controls.
        /// </summary>
        private void LayoutOCText()
        {
            Rectangle SrcRect = GetClientRect();
            MMICommon.CustomApi.PanelRectangle PanelProgram = CustomApi.GetPanelRectangle(MonSTDData_XML, "Pan_RunProgram");

            // Cleared here; LoadFiles sets the real offset when a program with axes groups is
            // loaded.
            Scr_MonSubData.SecondGroupStartLineNo = 0;

            if (Machine.isEnableAxesGroup && !Machine.isEHMC)
            {
                if (PanelProgram.DataValid)
                {
                    OCT_MonProg.Location = ReLayout.Point(PanelProgram.Left, PanelProgram.Top);
                    OCT_MonProg.Size = ReLayout.Size(PanelProgram.Width / 2, PanelProgram.Height);
                    OCT_MonProg.BorderStyle = BorderStyle.Fixed3D;
                    OCT_MonProg2.Location = ReLayout.Point(PanelProgram.Width / 2 + PanelProgram.Left,PanelProgram.Top);
                    OCT_MonProg2.Size = ReLayout.Size(PanelProgram.Width / 2,PanelProgram.Height);
                    OCT_MonProg2.BorderStyle = BorderStyle.Fixed3D;
                }
                else
                {
                    // Fallback worked example with stretch 1 and a 900 by 600 client rectangle at
                    // x 0. The program area starts at x 570, y 305 and is 330 by 295. Each half is
                    // 165 wide, so the second view starts at x 735.
                    OCT_MonProg.Location = new Point(SrcRect.X + SrcRect.Width * 2 / 3 - (int)(30 * MMIConfig.ScreenStretch), SrcRect.Height / 2 + (int)(5 * MMIConfig.ScreenStretch));
                    OCT_MonProg.Size = new Size((SrcRect.Width / 3 + (int)(30 * MMIConfig.ScreenStretch)) / 2, (SrcRect.Height / 2) - (int)(5 * MMIConfig.ScreenStretch));
                    OCT_MonProg.BorderStyle = BorderStyle.Fixed3D;
                    OCT_MonProg2.Location = new Point(SrcRect.X + SrcRect.Width * 2 / 3 - (int)(30 * MMIConfig.ScreenStretch) + (SrcRect.Width / 3 + (int)(30 * MMIConfig.ScreenStretch)) / 2 , SrcRect.Height / 2 + (int)(5 * MMIConfig.ScreenStretch));
                    OCT_MonProg2.Size = new Size((SrcRect.Width / 3 + (int)(30 * MMIConfig.ScreenStretch)) / 2, (SrcRect.Height / 2) - (int)(5 * MMIConfig.ScreenStretch));
                    OCT_MonProg2.BorderStyle = BorderStyle.Fixed3D;
                }
            }
            else
            {
                if (PanelProgram.DataValid)
                {
                    OCT_MonProg.Location = ReLayout.Point(PanelProgram.Left, PanelProgram.Top);
                    OCT_MonProg.Size = ReLayout.Size(PanelProgram.Width, PanelProgram.Height);
                    OCT_MonProg.BorderStyle = PanelProgram.PanelBorder;
                }
                else
                {
                    OCT_MonProg.Location = new Point(SrcRect.X + SrcRect.Width * 2 / 3 - (int)(30 * MMIConfig.ScreenStretch), SrcRect.Height / 2 + (int)(5 * MMIConfig.ScreenStretch));
                    OCT_MonProg.Size = new Size(SrcRect.Width / 3 + (int)(30 * MMIConfig.ScreenStretch), (SrcRect.Height / 2) - (int)(5 * MMIConfig.ScreenStretch));
                    OCT_MonProg.BorderStyle = BorderStyle.Fixed3D;
                }
            }
        }
        /// <summary>
        /// Selecting a main program elsewhere in the MMI switches the source back to SingleProgram,
        /// so CurrentProgramName stops reading worklist slots.
        /// </summary>
        private void MMIApi_DoSelectedMainProgram(object sender, MMIApi.MainProgramEventArgs e)
        {
            RunProgramStateFlag = (int)programSourceType.SingleProgram;
        }
        #region init dic for packages ...

        private Dictionary<string, DoActionHandler> FenuDoAction = new Dictionary<string, DoActionHandler>();
        /// <summary>
        /// Binds Fenu action names to handlers; ProcessAction looks each incoming action name up in
        /// FenuDoAction. EscapeRunZoom replays the simulation through Smu_Monitor_Play, and
        /// DoRunReset cancels zoom.
        /// </summary>
        private void InitFenuActionDic()
        {
            AddAction("ShowMenuRun", new DoActionHandler(ShowMenuRun));
            AddAction("ShowMenuRunNext", new DoActionHandler(ShowMenuRunNext));
            AddAction("EscapeRunZoom", new DoActionHandler(Smu_Monitor_Play));
            AddAction("DoRunZoom", new DoActionHandler(DoRunZoom));
            AddAction("DoRunReset", new DoActionHandler(DoResetZoom));
            AddAction("DoParameterSet", new DoActionHandler(DoParameterSet));
            AddAction("ExitBreakpointSearchBox", new DoActionHandler(ExitBreakpointSearchBox));
            AddAction("SimuSwitch", new DoActionHandler(SimuSwitch));
            AddAction("DoRunSimRefresh", new DoActionHandler(DoRunSimRefresh));
            AddAction("DoHideSimu", new DoActionHandler(DoHideSimu));
            AddAction("DoShowSimu", new DoActionHandler(DoShowSimu));
            AddAction("DoToolWear", new DoActionHandler(DoToolWear));
            AddAction("InvertShowToolWear", new DoActionHandler(InvertShowToolWear));
            AddAction("DoShowToolWear", new DoActionHandler(DoShowToolWear));
            AddAction("DoHideToolWear", new DoActionHandler(DoHideToolWear));
            AddAction("ShowMenuToolSet", new DoActionHandler(ShowMenuToolSet));
            AddAction("ShowMenuToolWearWithoutFenu", new DoActionHandler(ShowMenuToolWearWithoutFenu));
            AddAction("ShowMenuToolSetWithoutShift", new DoActionHandler(ShowMenuToolSetWithoutShift));
        }
        #endregion
        #region init .xml path
        /// <summary>
        /// Init XML path
        /// </summary>
        string MonitorCoord_XML = "";
        string MonSTDData_XML = "";
        string SpindleInfoXML = "";
        /// <summary>
        /// Chooses the page XML files that On_Load reads. On the new MMI with axes groups, the
        /// defaults are replaced by multi-mill or multi-lathe variants according to machine type; a
        /// new-MMI machine that is neither mill nor lathe keeps the defaults. The older MMI swaps
        /// in an alternate status file for lathes with axes groups. No branch changes
        /// SpindleInfoXML.
        /// </summary>
        private void SetBrowserXML()
        {
            MonitorCoord_XML = Paths.Res.RePath("\\Common\\AppData\\MonitorCoord.xml");
            MonSTDData_XML = Paths.Res.RePath("\\Common\\AppData\\MonSTDData.xml");
            SpindleInfoXML = Paths.Res.RePath("\\Common\\AppData\\SpindleInfo.xml");
            if (Machine.isNewMMI)
            {
                if (Machine.isEnableAxesGroup)
                {
                    if (Machine.isMill)
                    {
                        MonitorCoord_XML = Paths.Res.RePath("\\Common\\AppData\\MonitorCoord_Arm_MultiMill.xml");
                        MonSTDData_XML = Paths.Res.RePath("\\Common\\AppData\\MonSTDData_Arm_MultiMill.xml");
                    }
                    else if (Machine.isLathe)
                    {
                        MonitorCoord_XML = Paths.Res.RePath("\\Common\\AppData\\MonitorCoord_Arm_MultiLathe.xml");
                        MonSTDData_XML = Paths.Res.RePath("\\Common\\AppData\\MonSTDData_Arm_MultiLathe.xml");
                    }
                }
            }
            else if (m_bisLatheAxesGroup)
            {
                MonSTDData_XML = Paths.Res.RePath("\\Common\\AppData\\_MonSTDData.xml");
            }
        }
        #endregion
        #region init Component

        /// <summary>
        /// Creates and wires the controls once; isLoaded guards against a second build. The
        /// CustomApi assignments hand the simulation view and both program views to the rest of the
        /// MMI. The block ends by calling On_Load, so the pages are loaded and laid out as soon as
        /// the controls exist.
        /// </summary>
        public override void InitComponent()
        {
            if (!isLoaded)
            {
                Smu_Monitor = new Calleno.OpenCNC.Forms.OCSimuView();
                OCT_MonProg = new OCText();
                OCT_MonProg2 = new OCText();
                OCB_MonCoord = new OB_Extension();
                OCB_MonStatus = new OB_Extension();
                tmr_100ms = new Timer();
                tmr_300ms = new Timer();
                Scr_SpindleInfo = new Scr_SpindleInfo();
                CustomApi.OCS_Monitor = Smu_Monitor;
                CustomApi.OCT_Monitor_First = OCT_MonProg;
                CustomApi.OCT_Monitor_Second = OCT_MonProg2;


                // OCSimuView
                Smu_Monitor.RefreshEnabled = false;
                // The simulation view starts hidden with refresh off. ShowSimu, DoShowSimu and
                // On_Show decide later whether it appears.
                Smu_Monitor.Visible = false;
                Smu_Monitor.ForeColor = System.Drawing.Color.Pink;
                Smu_Monitor.BackColor = MMIConfig.SimulationBackColor;
                Smu_Monitor.FrameColor = System.Drawing.Color.Yellow;
                Smu_Monitor.GridColor = System.Drawing.Color.Gray;

                // OCMonitorStatus
                {
                    // OCB_MonStatus hosts the editable fields. Its focus, edit-request and
                    // editor-close events drive the breakpoint search and input checks below, and
                    // hint changes are passed up through RaisePutHint.
                    this.AddBrowserControlIntoScreen(OCB_MonStatus);
                    OCB_MonStatus.HStretch = ReLayout.HStretch;
                    OCB_MonStatus.VStretch = ReLayout.VStretch;
                    OCB_MonStatus.OnFocusChanged += OCB_MonStatus_OnFocusChanged;
                    OCB_MonStatus.OnEditorClose += OCB_MonStatus_OnEditorClose;
                    OCB_MonStatus.OnRequestEdit += OCB_MonStatus_OnRequestEdit;
                    OCB_MonStatus.OnHintChanged += OCB_MonStatus_OnHintChanged;
                    OCB_MonStatus.RefreshEnabled = false;
                    OCB_MonStatus.Visible = true;
                }
                // OCMonitorCoord
                {
                    this.AddBrowserControlIntoScreen(OCB_MonCoord);
                    OCB_MonCoord.HStretch = ReLayout.HStretch;
                    OCB_MonCoord.VStretch = ReLayout.VStretch;
                    OCB_MonCoord.RefreshEnabled = false;
                    OCB_MonCoord.Visible = true;
                }
                //SpindleInfo
                {
                    // Spindle info starts hidden; SwitchSubDataPage shows it on the SpindleInfo
                    // page.
                    Controls.Add(Scr_SpindleInfo);
                    Scr_SpindleInfo.Visible = false;
                    Scr_SpindleInfo.DoBrowserAction += RaiseBrowserAction;
                }
                // OCText
                {
                    OCT_MonProg.BackColor = MMIConfig.ScrMonitorBackColor;
                    OCT_MonProg.ForeColor = MMIConfig.ScrMonitorForeColor;
                    OCT_MonProg.BarColor = MMIConfig.ScrMonitorBarColor;
                    OCT_MonProg.Font = new System.Drawing.Font(MMIConfig.ProgFontType, MMIConfig.ScrParam_ProgFontSize * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);
                    OCT_MonProg.Text = "";
                    OCT_MonProg.Visible = true;
                    OCT_MonProg.OpMode = OCText.EOpMode.LAYOUT;
                    OCT_MonProg2.BackColor = MMIConfig.ScrMonitorBackColor;
                    OCT_MonProg2.ForeColor = MMIConfig.ScrMonitorForeColor;
                    OCT_MonProg2.BarColor = MMIConfig.ScrMonitorBarColor;
                    OCT_MonProg2.Font = new System.Drawing.Font(MMIConfig.ProgFontType, MMIConfig.ScrParam_ProgFontSize * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);
                    OCT_MonProg2.Text = "";
                    OCT_MonProg2.OpMode = OCText.EOpMode.LAYOUT;
                    // The second program view is shown only with axes groups, the mode in which
                    // the tick handlers fill and move it.
                    if (Machine.isEnableAxesGroup)
                    {
                        OCT_MonProg2.Visible = true;
                    }
                    else
                    {
                        OCT_MonProg2.Visible = false;
                    }
                }
                // Other Parts
                {
                    // The line-search handler reports progress through LineSearch_GetPercentage,
                    // which updates m_MsgDisplay.
                    m_LineSearch = new O888800_BPHandler();
                    m_LineSearch.GetPercentage += new O888800_BPHandler.GetPercentageHandler(LineSearch_GetPercentage);
                    // The timer is enabled before its Tick handler is attached. This works because
                    // a WinForms timer fires through the UI message loop, so no tick is delivered
                    // before this method returns. tmr_300ms stays off until On_Show.
                    tmr_100ms.Enabled = true;
                    tmr_100ms.Interval = 100;
                    tmr_100ms.Tick += new EventHandler(tmr_100ms_Tick);
                    tmr_300ms.Enabled = false;
                    tmr_300ms.Interval = 300;
                    tmr_300ms.Tick += new EventHandler(tmr_300ms_Tick);
                    Controls.Add(Smu_Monitor);
                    Controls.Add(OCT_MonProg);
                    Controls.Add(OCT_MonProg2);
                    // On the new MMI a mill starts with the simulation hidden; every other case
                    // starts with it shown. ShowSimu and DoShowSimu read this flag.
                    if (Machine.isNewMMI)
                    {
                        if (Machine.isMill)
                        {
                            m_bKeepSimulationVisible = false;
                        }
                        else
                        {
                            m_bKeepSimulationVisible = true;
                        }
                    }
                    else
                    {
                        m_bKeepSimulationVisible = true;
                    }
                    // The Inp_sharp1829 field and its labels are shown on mill or GG machines
                    // without axes groups and hidden otherwise. RefershSharp1829 updates them
                    // under the same machine condition.
                    if ((Machine.isMill || Machine.isGG) && Machine.isEnableAxesGroup == false)
                    {
                        ShowMonStatus();
                    }
                    else
                    {
                        HideMonStatus();
                    }
                    // On_Load is called directly with null event args and passes them on to
                    // OnResize.
                    On_Load(this, null);
                }
            }
        }
        /// <summary>
        /// Passes the status page's current hint line up to the host.
        /// </summary>
        void OCB_MonStatus_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            RaisePutHint(this, new HintEventArgs(OCB_MonStatus.HintLine));
        }

        /// <summary>
        /// Builds the parts that exist before InitComponent: Scr_MonSubData, Scr_AxisLoadingRate
        /// (ARM serial servo only) and the breakpoint popup. It also subscribes to the
        /// program-selection, CNC mode and CNC status events that trigger reloads.
        /// </summary>
        private void CreateScreen()
        {
            #region create Panel
            Scr_MonSubData = new Scr_MonSubData();
            #endregion
            #region Panel
            // Scr_AxisLoadingRate exists only under this condition. Other code either checks
            // bARMSerialServo or null-checks the panel.
            if (Platform.isARM && Machine.isSerialServo)
            {
                Scr_AxisLoadingRate = new Scr_AxisLoadingRate();
                Scr_AxisLoadingRate.Visible = false;
                Scr_AxisLoadingRate.DoBrowserAction += RaiseBrowserAction;
                Scr_AxisLoadingRate.Text = "Scr_AxisLoad";
                Controls.Add(Scr_AxisLoadingRate);
            }
            Scr_MonSubData.Visible = false;
            Scr_MonSubData.DoReadInput += new DoReadInputHandler(Scr_DoReadInput);
            Scr_MonSubData.DoBrowserAction += RaiseBrowserAction;

            // for shield FocusProgram
            m_MsgDisplay.Location = new System.Drawing.Point(100, 150);
            m_MsgDisplay.Size = new System.Drawing.Size(600, 194);
            m_MsgDisplay.Parent = this;
            m_MsgDisplay.DoExitScreen += PopupScreenClose;
            m_MsgDisplay.Visible = false;
            #endregion
            // Setting ClientSize can raise OnResize before InitComponent has created the
            // simulation, program and browser controls. That is why OnResize checks each of them
            // for null.
            this.ClientSize = ReLayout.Size(724, 410);
            // These subscriptions are made in the constructor, so mode and status changes reach
            // On_CncModeChanged and On_CncStatusChanged even while the screen is hidden. The load
            // methods those handlers call do nothing until isLoaded is true.
            MMIApi.DoSelectedMainProgram += new MMIApi.DoSelectedMainProgramEventHandler(MMIApi_DoSelectedMainProgram);
            CncEvent.CncModeChanged += On_CncModeChanged;
            CncEvent.CncStatusChanged += On_CncStatusChanged;
            Controls.Add(Scr_MonSubData);
            ScreenName = "Scr_Monitor";
        }
        /// <summary>
        /// Positions each child from a named panel rectangle in MonSTDData_XML when the file
        /// defines it (DataValid), and otherwise from fractions of the client rectangle. Spindle
        /// info takes the same Pan_RunStatus rectangle as the status page. The base handler runs
        /// last, after all children are placed.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            // Move monitor
            Rectangle SrcRect = GetClientRect();
            CustomApi.PanelRectangle PanelMonitor;
            // The simulation's rectangle depends on the active group, so its placement lives in
            // AdjustSimuViewSize, which tmr_100ms_Tick also calls when the group changes.
            if (Smu_Monitor != null)
            {
                AdjustSimuViewSize();
            }
            // Move program 
            {
                if (OCT_MonProg != null)
                {
                    // On the new MMI with axes groups, each program view has its own rectangle,
                    // Pan_RunProgram and Pan_RunProgram_2. Otherwise both views share
                    // Pan_RunProgram, which is split in half when axes groups are enabled.
                    if (Machine.isNewMMI && Machine.isEnableAxesGroup)
                    {
                        PanelMonitor = CustomApi.GetPanelRectangle(MonSTDData_XML, "Pan_RunProgram");
                        if (PanelMonitor.DataValid)
                        {
                            OCT_MonProg.Location = ReLayout.Point(PanelMonitor.Left, PanelMonitor.Top);
                            OCT_MonProg.Size = ReLayout.Size(PanelMonitor.Width, PanelMonitor.Height);
                            OCT_MonProg.BorderStyle = PanelMonitor.PanelBorder;
                        }
                        else
                        {
                            OCT_MonProg.Location = ReLayout.Point(PanelMonitor.Left, PanelMonitor.Top);
                            OCT_MonProg.Size = ReLayout.Size(PanelMonitor.Width / 2, PanelMonitor.Height);
                            OCT_MonProg.BorderStyle = BorderStyle.Fixed3D;
                        }
                        PanelMonitor = CustomApi.GetPanelRectangle(MonSTDData_XML, "Pan_RunProgram_2");
                        if (PanelMonitor.DataValid)
                        {
                            OCT_MonProg2.Location = ReLayout.Point(PanelMonitor.Left, PanelMonitor.Top);
                            OCT_MonProg2.Size = ReLayout.Size(PanelMonitor.Width, PanelMonitor.Height);
                            OCT_MonProg2.BorderStyle = PanelMonitor.PanelBorder;
                        }
                        else
                        {
                            OCT_MonProg2.Location = new Point(SrcRect.X + SrcRect.Width * 2 / 3 - 30, SrcRect.Height / 2 + 5);
                            OCT_MonProg2.Size = new Size((SrcRect.Width / 3) + 30, (SrcRect.Height / 2) - 5);
                            OCT_MonProg2.BorderStyle = BorderStyle.Fixed3D;
                        }
                    }
                    else
                    {
                        PanelMonitor = CustomApi.GetPanelRectangle(MonSTDData_XML, "Pan_RunProgram");
                        if (PanelMonitor.DataValid)
                        {
                            if (!Machine.isEnableAxesGroup)
                            {
                                OCT_MonProg.Location = ReLayout.Point(PanelMonitor.Left, PanelMonitor.Top);
                                OCT_MonProg.Size = ReLayout.Size(PanelMonitor.Width, PanelMonitor.Height);
                                OCT_MonProg.BorderStyle = PanelMonitor.PanelBorder;
                            }
                            else
                            {
                                OCT_MonProg.Location = ReLayout.Point(PanelMonitor.Left, PanelMonitor.Top);
                                OCT_MonProg.Size = ReLayout.Size(PanelMonitor.Width / 2, PanelMonitor.Height);
                                OCT_MonProg.BorderStyle = BorderStyle.Fixed3D;
                                OCT_MonProg2.Location = ReLayout.Point(PanelMonitor.Left + PanelMonitor.Width / 2, PanelMonitor.Top);
                                OCT_MonProg2.Size = ReLayout.Size(PanelMonitor.Width / 2, PanelMonitor.Height);
                                OCT_MonProg2.BorderStyle = BorderStyle.Fixed3D;
                            }
                        }
                        else
                        {
                            if (!Machine.isEnableAxesGroup)
                            {
                                OCT_MonProg.Location = new Point(SrcRect.X + SrcRect.Width * 2 / 3 - 30, SrcRect.Height / 2 + 5);
                                OCT_MonProg.Size = new Size((SrcRect.Width / 3) + 30, (SrcRect.Height / 2) - 5);
                                OCT_MonProg.BorderStyle = BorderStyle.Fixed3D;
                            }
                            else
                            {
                                OCT_MonProg.Location = new Point(SrcRect.X + SrcRect.Width * 2 / 3 - 30, SrcRect.Height / 2 + 5);
                                OCT_MonProg.Size = new Size(((SrcRect.Width / 3) + 30) / 2, (SrcRect.Height / 2) - 5);
                                OCT_MonProg.BorderStyle = BorderStyle.Fixed3D;
                                OCT_MonProg2.Location = new Point(SrcRect.X + SrcRect.Width * 2 / 3 - 30 + ((SrcRect.Width / 3) + 30) / 2, SrcRect.Height / 2 + 5);
                                OCT_MonProg2.Size = new Size(((SrcRect.Width / 3) + 30) / 2, (SrcRect.Height / 2) - 5);
                                OCT_MonProg2.BorderStyle = BorderStyle.Fixed3D;
                            }
                            
                        }
                    }
                }
            }
            // Move coord
            {
                // Fallback worked example with stretch 1 and a 900 by 600 client rectangle at the
                // origin: the coordinate page goes to (0, 380) with size 570 by 230, the
                // lower-left area beside the program view.
                if (OCB_MonCoord != null)
                {
                    PanelMonitor = CustomApi.GetPanelRectangle(MonSTDData_XML, "Pan_RunCoord");
                    if (PanelMonitor.DataValid)
                    {
                        OCB_MonCoord.Location = ReLayout.Point(PanelMonitor.Left, PanelMonitor.Top);
                        OCB_MonCoord.Size = ReLayout.Size(PanelMonitor.Width, PanelMonitor.Height);
                        OCB_MonCoord.BorderStyle = PanelMonitor.PanelBorder;
                    }
                    else
                    {
                        OCB_MonCoord.Location = new Point(SrcRect.X, SrcRect.Y + SrcRect.Height * 2 / 3 - (int)(20 * MMIConfig.ScreenStretch));
                        OCB_MonCoord.Size = new Size(SrcRect.Width * 2 / 3 - (int)(30 * MMIConfig.ScreenStretch), SrcRect.Height / 3 + (int)(30 * MMIConfig.ScreenStretch));
                        OCB_MonCoord.BorderStyle = BorderStyle.Fixed3D;
                    }
                }
            }
            // Move status
            {
                if (OCB_MonStatus != null)
                {
                    PanelMonitor = CustomApi.GetPanelRectangle(MonSTDData_XML, "Pan_RunStatus");
                    if (PanelMonitor.DataValid)
                    {
                        OCB_MonStatus.Location = ReLayout.Point(PanelMonitor.Left, PanelMonitor.Top);
                        OCB_MonStatus.Size = ReLayout.Size(PanelMonitor.Width, PanelMonitor.Height);
                        OCB_MonStatus.BorderStyle = PanelMonitor.PanelBorder;
                    }
                    else
                    {

                        OCB_MonStatus.Location = new Point(SrcRect.X + SrcRect.Width * 2 / 3 - (int)(30 * MMIConfig.ScreenStretch), 0);
                        OCB_MonStatus.Size = new Size((SrcRect.Width / 3) + (int)(30 * MMIConfig.ScreenStretch), (SrcRect.Height / 2) + (int)(5 * MMIConfig.ScreenStretch));
                        OCB_MonStatus.BorderStyle = BorderStyle.Fixed3D;
                    }
                }
                // Spindle info uses the same Pan_RunStatus rectangle as OCB_MonStatus, so
                // whichever is shown in front covers the other.
                if(Scr_SpindleInfo != null)
                {
                    PanelMonitor = CustomApi.GetPanelRectangle(MonSTDData_XML, "Pan_RunStatus");
                    if (PanelMonitor.DataValid)
                    {
                        Scr_SpindleInfo.Location = ReLayout.Point(PanelMonitor.Left, PanelMonitor.Top);
                        Scr_SpindleInfo.Size = ReLayout.Size(PanelMonitor.Width, PanelMonitor.Height);
                    }
                    else
                    {
                        Scr_SpindleInfo.Location = new Point(SrcRect.X + SrcRect.Width * 2 / 3 - 30, 0);
                        Scr_SpindleInfo.Size = new Size((SrcRect.Width / 3) + 30, (SrcRect.Height / 2) + 5);
                    }
                }
            }
            // This fallback divides Width and Height by ScreenStretch and passes the result
            // through ReLayout. The other fallbacks build Point and Size directly from the client
            // rectangle.
            if (Scr_MonSubData != null)
            {
                PanelMonitor = CustomApi.GetPanelRectangle(MonSTDData_XML, "Pan_RunSubStatus");
                if (PanelMonitor.DataValid)
                {
                    Scr_MonSubData.Location = ReLayout.Point(PanelMonitor.Left, PanelMonitor.Top);
                    Scr_MonSubData.Size = ReLayout.Size(PanelMonitor.Width, PanelMonitor.Height);
                }
                else
                {
                    Scr_MonSubData.Location = ReLayout.Point((int)(Width / MMIConfig.ScreenStretch) * 2 / 3 - 30, 0);
                    Scr_MonSubData.Size = ReLayout.Size((int)(Width / MMIConfig.ScreenStretch) / 3 + 30, (int)(Height / MMIConfig.ScreenStretch));
                }
            }

            base.OnResize(e);
        }

        /// <summary>
        /// On the new MMI with axes groups, when R21 is 2 the simulation takes the Pan_RunProgram
        /// rectangle; every other case uses Pan_RunSimulation. The fallback fills the upper-left
        /// two thirds of the client area, less a 30 by 20 margin.
        /// </summary>
        private void AdjustSimuViewSize()
        {
            CustomApi.PanelRectangle PanelSimu;
            Rectangle SrcRect = GetClientRect();
            if (Machine.isNewMMI && Machine.isEnableAxesGroup && PLC.RRegister[21] == 2)
            {
                PanelSimu = CustomApi.GetPanelRectangle(MonSTDData_XML, "Pan_RunProgram");
            }
            else
            {
                PanelSimu = CustomApi.GetPanelRectangle(MonSTDData_XML, "Pan_RunSimulation");
            }
            if (PanelSimu.DataValid)
            {
                Smu_Monitor.Location = ReLayout.Point(PanelSimu.Left, PanelSimu.Top);
                Smu_Monitor.Size = ReLayout.Size(PanelSimu.Width, PanelSimu.Height);
                Smu_Monitor.BorderStyle = PanelSimu.PanelBorder;
            }
            else
            {
                Smu_Monitor.Location = new Point(SrcRect.X, SrcRect.Y);
                Smu_Monitor.Size = new Size((SrcRect.Width * 2 / 3 - 30), (SrcRect.Height * 2 / 3 - 20));
                Smu_Monitor.BorderStyle = BorderStyle.Fixed3D;
            }
        }
        /// <summary>
        /// Forwards a hint from a child to the host, with this screen as the sender.
        /// </summary>
        public void PutHint(object sender, HintEventArgs e)
        {
            RaisePutHint(this, e);
        }
        /// <summary>
        /// Remembers the focused field for OnEditorClose. Focusing Inp_sharp1829 shows its allowed
        /// input range from the page property; focusing any other field clears the hint.
        /// </summary>
        private void OCB_MonStatus_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            m_FocusField = e.ComponentName;
            if (e.ComponentName == "Inp_sharp1829")
            {
				RaisePutHint(this, new HintEventArgs(OCB_MonStatus.ComponentProperty["Inp_sharp1829.InputRange"]));
            }
            else
            {
                RaisePutHint(this, new HintEventArgs(""));
            }
        }
        /// <summary>
        /// Vetoes an edit by setting bHandled. The Inp_sharp1829 field is refused while the shared
        /// input box holds only blanks, and the box is then cleared. The N-label field is refused
        /// with a message while Machine.Status.isBusy is true, so no start point can be requested
        /// then.
        /// </summary>
        private void OCB_MonStatus_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            if (e.ComponentName == "Inp_sharp1829")
            {
                if (CustomApi.OCB_Backgnd.ComponentProperty["Inl_Inputbox.Value"].Trim() == "")
                {
                    e.bHandled = true;
                    CustomApi.OCB_Backgnd.ComponentProperty["Inl_Inputbox.Value"] = "";
                }
            }
            if (e.ComponentName == "Inp_NLabelValue")
            {
                if (Machine.Status.isBusy)
                {
                    e.bHandled = true;
                    ShowMessageBox.Show(
                        ResMap.Lookup("MMI::Common::RunnungCannotInp"),
                        ResMap.Lookup("MMI::WorkPieceLathe::ConfirmTitle"));
                    CustomApi.OCB_Backgnd.ComponentProperty["Inl_Inputbox.Value"] = "";
                }
            }
        }

        /// <summary>
        /// Line in the whole file where the second group's program begins, set by LoadFiles.
        /// Breakpoint requests for group 2 add it to the line found in OCT_MonProg2.
        /// </summary>
        int m_iAxesGroupStartLineNo = 0;
        /// <summary>
        /// Turns the value typed into the N-label field into a start point for the CNC. Input
        /// starting with N is a sequence number searched with FindNCode. L plus a number, or a bare
        /// positive number, is a 1-based line number, and any other text is searched from below the
        /// cursor. Each result goes to PutStartSequenceNoEx as group, sequence number (-1 when
        /// none) and 0-based line. When parameter 3851 holds 888800, a file line search with a
        /// progress box is also started.
        /// </summary>
        private void OCB_MonStatus_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            string szI;
            string szNstring, szNumber;
            int curno = 0, lineno = 0;
            int CoordGroup = PLC.RRegister[21];
            // Stops when the screen is hidden, another field was edited, the entry is empty or
            // there is no main program. The user can still cancel at the confirmation box that
            // follows.
            if (!Visible) return;
            if (m_FocusField != "Inp_NLabelValue") return;

            szI = OCB_MonStatus.ComponentProperty[m_FocusField + ".Value"].Trim();
            if (State.CurrentMainProgram.Length == 0 || szI.Length == 0)
            {
                return;
            }
            if (ShowMessageBox.Show(
                    ResMap.Lookup("MMI::BreakPoint::SearchWait"),
                    ResMap.Lookup("MMI::Run::Title"),
                    MMI_MessageBox.InputButton.OKCancel) == DialogResult.Cancel)
            {
                return;
            }
            // szI has at least one character here, because empty input returned above.
            szNstring = szI.Substring(0, 1);
            if (Calleno.MMICommon.Tools.Str.Equ(szNstring, "N", true))
            {
                szNumber = szI.Substring(1, szI.Length - 1);
                curno = Utility.FastIntParse(szNumber);
                // Sequence numbers below 1 are rejected before any search; for N120, curno is 120.
                if (curno < 1)
                {
                    ShowMessageBox.Show(
                        ResMap.Lookup("MMI::Message::InvalidDataInput"),
                        ResMap.Lookup("MMI::BreakPoint::SearchNoFind::Title"),
                        MMI_MessageBox.InputButton.OK);
                    return;
                }
                if (Machine.isEnableAxesGroup)
                {
                    // R21 picks which groups receive the request: 0 searches both views, 1 only
                    // the first and 2 only the second, while values above 2 match neither branch.
                    // A miss shows that view's message and stops. With R21 at 0, a miss in the
                    // second view therefore comes after group 1 has already been sent its start
                    // point.
                    if (CoordGroup < 2)
                    {
                        lineno = OCT_MonProg.FindNCode(curno);
                        if (lineno < 0)
                        {
                            ShowMessageBox.Show(
                                ResMap.Lookup("MMI::BreakPoint::Prog1SearchNoFind"),
                                ResMap.Lookup("MMI::BreakPoint::SearchNoFind::Title"),
                                MMI_MessageBox.InputButton.OK);
                            return;
                        }
                        Calleno.OpenCNC.Cnc.PutStartSequenceNoEx(1, curno, lineno);
                    }
                    if (CoordGroup == 2 || CoordGroup == 0)
                    {
                        lineno = OCT_MonProg2.FindNCode(curno);
                        if (lineno < 0)
                        {
                            ShowMessageBox.Show(
                                ResMap.Lookup("MMI::BreakPoint::Prog2SearchNoFind"),
                                ResMap.Lookup("MMI::BreakPoint::SearchNoFind::Title"),
                                MMI_MessageBox.InputButton.OK);
                            return;
                        }
                        Calleno.OpenCNC.Cnc.PutStartSequenceNoEx(2, curno, lineno + m_iAxesGroupStartLineNo);
                    }
                }
                else
                {
                    lineno = OCT_MonProg.FindNCode(curno);
                    if (lineno < 0)
                    {
                        ShowMessageBox.Show(
                            ResMap.Lookup("MMI::BreakPoint::SearchNoFind"),
                            ResMap.Lookup("MMI::BreakPoint::SearchNoFind::Title"),
                            MMI_MessageBox.InputButton.OK);
                        return;
                    }
                    Calleno.OpenCNC.Cnc.PutStartSequenceNoEx(1, curno, lineno);
                }
            }
            else
            {
                if (Calleno.MMICommon.Tools.Str.Equ(szNstring, "L", true))
                {
                    szNumber = szI.Substring(1, szI.Length - 1);
                    curno = Utility.FastIntParse(szNumber);
                    lineno = curno - 1;
                }
                else if (Utility.isPositiveInt(szI))
                {
                    curno = Utility.FastIntParse(szI);
                    lineno = curno - 1;
                }
                else
                {
                    // Find takes and returns positions encoded as line index times 256, so the
                    // search starts at the line after the cursor. A hit at 1283 becomes line 5 in
                    // the division below.
                    // The second group's view is searched when R21 selects it, as the hit is sent
                    // to that group.
                    OCText octSearch = (CoordGroup < 2) ? OCT_MonProg : OCT_MonProg2;
                    int lineno_x256 = octSearch.Find(szI, (octSearch.LineNo + 1) * 256, int.MaxValue);
                    if (lineno_x256 < 0)
                    {
                        ShowMessageBox.Show(
                            ResMap.Lookup("MMI::Program::SearchNotFound"),
                            ResMap.Lookup("MMI::BreakPoint::SearchNoFind::Title"),
                            MMI_MessageBox.InputButton.OK);
                        return;
                    }
                    lineno = lineno_x256 / 256;
                }
                // Line-based requests carry -1 as the sequence number. R21 of 0 or 1 sends the
                // request to group 1; 2 or more sends it to group 2 with the second group's offset
                // added.
                if (CoordGroup < 2)
                {
                    Calleno.OpenCNC.Cnc.PutStartSequenceNoEx(1, -1, lineno);
                }
                else
                {
                    Calleno.OpenCNC.Cnc.PutStartSequenceNoEx(2, -1, lineno + m_iAxesGroupStartLineNo);
                }
            }
            // The extra file search runs only when parameter 3851 equals 888800. The popup and the
            // BreakpointSearchBox Fenu are shown first, so progress and abort are available while
            // the search runs.
            if ((int)Cnc.Param[3851] == 888800)
            {
                setScreenFront(m_MsgDisplay);
                m_MsgDisplay.PutTitleString(ResMap.Lookup("MMI::BreakPoint::Title"));
                m_MsgDisplay.UpdateMessage(State.CurrentMainProgram + " " + ResMap.Lookup("MMI::BreakPoint::InSearch") + "0%");
                RaiseChangeFenu(this, new HintEventArgs("BreakpointSearchBox"));
                // IsBusy returning 0 means no search is running; otherwise the box reports busy
                // and no new search starts. A DNC program is searched in its DNC file and others
                // in the NC directory, with the lineno from the branches above in both cases.
                if (m_LineSearch.IsBusy() == 0)
                {
                    if (State.CurrentMainProgram == "NETDNC")
                    {
                        m_LineSearch.Start(DNCVar.DNC_FileName, lineno);
                    }
                    else
                    {
                        m_LineSearch.Start(Calleno.MMICommon.Paths.CncDir.NC + "\\" + State.CurrentMainProgram, lineno);
                    }
                }
                else
                {
                    m_MsgDisplay.UpdateMessage(ResMap.Lookup("MMI::BreakPoint::InBusy"));
                }
            }
            // Returns focus to the active panel, the simulation or the status page once the
            // request is handled.
            SetChildFocus();
        }
        /// <summary>
        /// Progress callback of m_LineSearch. Invoke runs the update on the thread that owns
        /// m_MsgDisplay, so the callback may be raised from another thread.
        /// </summary>
        private void LineSearch_GetPercentage(int Percentage, int SearchFileDataPosition)
        {
            m_MsgDisplay.Invoke(new EventHandler(delegate
            {
                m_MsgDisplay.UpdateMessage(ResMap.Lookup("MMI::BreakPoint::InSearch") + Percentage.ToString() + " %");
                // At 100 % the box is closed. If it was still visible, meaning not aborted, the
                // Run Fenu is restored, and for a DNC program the found file position is handed
                // on. A DNC position of -1 returns early and leaves the box open.
                if (Percentage >= 100)
                {
                    if (m_MsgDisplay.Visible)
                    {
                        if (State.CurrentMainProgram == "NETDNC")
                        {
                            if (SearchFileDataPosition == -1) return;
                            DNCVar.RaiseDoDNCBreakPointSearch(this, SearchFileDataPosition);
                        }
                        CustomApi.ChangeFenuDependOnType("Run", 0);
                    }
                    m_MsgDisplay.Visible = false;
                    m_MsgDisplay.SendToBack();
                }
            }));
        }

        /// <summary>
        /// Turns the same four ViewPartProgram Fenu buttons on here and off in the next method; the
        /// state is passed as the string true or false.
        /// </summary>
        private void EnabledViewPartProgramButton()
        {
            RaiseChangeFenuButton(this, new FenuEventArgs("ViewPartProgram", "DoViewPartProgram1", "true"));
            RaiseChangeFenuButton(this, new FenuEventArgs("ViewPartProgram", "DoViewPartProgram2", "true"));
            RaiseChangeFenuButton(this, new FenuEventArgs("ViewPartProgram", "DoViewPartProgram3", "true"));
            RaiseChangeFenuButton(this, new FenuEventArgs("ViewPartProgram", "DoViewPartProgram4", "true"));
        }

        private void DisabledViewPartProgramButton()
        {
            RaiseChangeFenuButton(this, new FenuEventArgs("ViewPartProgram", "DoViewPartProgram1", "false"));
            RaiseChangeFenuButton(this, new FenuEventArgs("ViewPartProgram", "DoViewPartProgram2", "false"));
            RaiseChangeFenuButton(this, new FenuEventArgs("ViewPartProgram", "DoViewPartProgram3", "false"));
            RaiseChangeFenuButton(this, new FenuEventArgs("ViewPartProgram", "DoViewPartProgram4", "false"));
        }

        /// <summary>
        /// Tool numbers for both groups. Lathes show four digits with leading zeros (12 becomes
        /// 0012); other machines show the plain number. The Dis_D_2 and Dis_H_2 captions come from
        /// group 2 system variables.
        /// </summary>
        private void RefershTDHcode()
        {
            if (Machine.isLathe)
            {
                OCB_MonStatus.ComponentProperty["Dis_T.Caption"] = State[2].ToString("0000");
                OCB_MonStatus.ComponentProperty["Dis_T_2.Caption"] = PLC.RRegister[535].ToString("0000");
            }
            else
            {
                OCB_MonStatus.ComponentProperty["Dis_T.Caption"] = State[2].ToString();
                OCB_MonStatus.ComponentProperty["Dis_T_2.Caption"] = PLC.RRegister[535].ToString();
            }
            OCB_MonStatus.ComponentProperty["Dis_D_2.Caption"] = SystemVar[2, 1030].ToString();
            OCB_MonStatus.ComponentProperty["Dis_H_2.Caption"] = SystemVar[2, 1032].ToString();
        }

        /// <summary>
        /// Fills the modal G-code captions for both groups from eight system variables starting at
        /// 1833, dumped once per group. Entries 0 to 2 and 6 to 7 are formatted by Format.ToGCode.
        /// Entries 4 and 5 select feed-mode and unit text from the tables below, indexed by control
        /// type.
        /// </summary>
        private void RefershGcode()
        {
            object[] g123 = SystemVar.Dump(1, 1833, 8);
            object[] g456 = SystemVar.Dump(2, 1833, 8);
            int GMachine = Machine.Param.ControlType;
            string[] MMBGCode1 = { "G70", "G70", "G20", "G20" };
            string[] MMBGCode2 = { "G71", "G71", "G21", "G21" };
            string[] MMBGCode3 = { "G94", "G94", "G98", "G94" };
            string[] MMBGCode4 = { "G95", "G95", "G99", "G95" };
            OCB_MonStatus.ComponentProperty["Val_Interpolation.Caption"] = Format.ToGCode(g123[0].ToString());
            OCB_MonStatus.ComponentProperty["Val_Interpolation_2.Caption"] = Format.ToGCode(g456[0].ToString());
            OCB_MonStatus.ComponentProperty["Val_WorkPlane.Caption"] = Format.ToGCode(g123[1].ToString());
            OCB_MonStatus.ComponentProperty["Val_WorkPlane_2.Caption"] = Format.ToGCode(g456[1].ToString());
            OCB_MonStatus.ComponentProperty["Val_AbsRelMode.Caption"] = Format.ToGCode(g123[2].ToString());
            OCB_MonStatus.ComponentProperty["Val_AbsRelMode_2.Caption"] = Format.ToGCode(g456[2].ToString());
            // Control types 4 and above fall back to column 0, so the lookups stay within the four
            // table entries.
            if (GMachine >= 4)
            {
                GMachine = 0;
            }

            // Worked example: control type 2 with entry 4 equal to 94 shows G98, and any other
            // entry 4 shows G99. For the other types, feed shows G94 or G95. Units show G70 or G71
            // for types 0 and 1, and G20 or G21 for types 2 and 3, depending on whether entry 5
            // equals 70.
            if (System.Convert.ToInt32(g123[4]) == 94)
            {
                OCB_MonStatus.ComponentProperty["Val_FeedRate.Caption"] = MMBGCode3[GMachine];
            }
            else
            {
                OCB_MonStatus.ComponentProperty["Val_FeedRate.Caption"] = MMBGCode4[GMachine];
            }
            if (System.Convert.ToInt32(g123[5]) == 70)
            {
                OCB_MonStatus.ComponentProperty["Val_Unit.Caption"] = MMBGCode1[GMachine];
            }
            else
            {
                OCB_MonStatus.ComponentProperty["Val_Unit.Caption"] = MMBGCode2[GMachine];
            }
            if (System.Convert.ToInt32(g456[4]) == 94)
            {
                OCB_MonStatus.ComponentProperty["Val_FeedRate_2.Caption"] = MMBGCode3[GMachine];
            }
            else
            {
                OCB_MonStatus.ComponentProperty["Val_FeedRate_2.Caption"] = MMBGCode4[GMachine];
            }
            if (System.Convert.ToInt32(g456[5]) == 70)
            {
                OCB_MonStatus.ComponentProperty["Val_Unit_2.Caption"] = MMBGCode1[GMachine];
            }
            else
            {
                OCB_MonStatus.ComponentProperty["Val_Unit_2.Caption"] = MMBGCode2[GMachine];
            }
            OCB_MonStatus.ComponentProperty["Val_ToolDiaComp.Caption"] = Format.ToGCode(g123[6].ToString());
            OCB_MonStatus.ComponentProperty["Val_ToolDiaComp_2.Caption"] = Format.ToGCode(g456[6].ToString());
            OCB_MonStatus.ComponentProperty["Val_TooLenComp.Caption"] = Format.ToGCode(g123[7].ToString());
            OCB_MonStatus.ComponentProperty["Val_TooLenComp_2.Caption"] = Format.ToGCode(g456[7].ToString());
        }

        /// <summary>
        /// Splits two counters into hours, minutes and seconds, dividing by 60 twice as for
        /// seconds. R1011 feeds the Lab_Acc captions and R1010 the other three. For 3725, minutes
        /// are 62 and seconds 5, then hours 1 and minutes 2, giving 1, 2 and 5.
        /// </summary>
        private void RefershWorkTime()
        {

            int WorkTimeCount = PLC.RRegister[1011];
            
            int WorkSec, WorkMin, WorkHour;
            int CountSec;
            CountSec = WorkTimeCount;
            WorkSec = CountSec;
            WorkMin = WorkSec / 60;
            WorkSec = WorkSec - WorkMin * 60;
            WorkHour = WorkMin / 60;
            WorkMin = WorkMin - WorkHour * 60;

            OCB_MonStatus.ComponentProperty["Lab_AccHourValue.Caption"] = WorkHour.ToString();
            OCB_MonStatus.ComponentProperty["Lab_AccMinValue.Caption"] = WorkMin.ToString();
            OCB_MonStatus.ComponentProperty["Lab_AccSecValue.Caption"] = WorkSec.ToString();

            int TotalWorkTimeCount = PLC.RRegister[1010];
            WorkSec = TotalWorkTimeCount;
            WorkMin = WorkSec / 60;
            WorkSec = WorkSec - WorkMin * 60;
            WorkHour = WorkMin / 60;
            WorkMin = WorkMin - WorkHour * 60;

            OCB_MonStatus.ComponentProperty["Lab_HourValue.Caption"] = WorkHour.ToString();
            OCB_MonStatus.ComponentProperty["Lab_MinValue.Caption"] = WorkMin.ToString();
            OCB_MonStatus.ComponentProperty["Lab_SecValue.Caption"] = WorkSec.ToString();
        }

        /// <summary>
        /// Rapid override caption from R18. With CS_Ver 2 the register is a step from 1 to 4, shown
        /// as F0, 25, 50 or 100, and any other value leaves 0. Otherwise the value is shown as it
        /// is, clamped to the range -100 to 100.
        /// </summary>
        private void RefershG00Override()
        {
            long G00 = PLC.RRegister[18];
            string G00rate = "0";
            if (Machine.Param.CS_Ver == 2)
            {
                if (G00 == 1)
                    G00rate = " F0";
                if (G00 == 2)
                    G00rate = " 25";
                if (G00 == 3)
                    G00rate = " 50";
                if (G00 == 4)
                    G00rate = "100";
            }
            else
            {
                if (G00 > 100) { G00rate = "100"; }
                else if (G00 < -100) { G00rate = "-100"; }
                else { G00rate = G00.ToString(); }
            }
            OCB_MonStatus.ComponentProperty["Lab_G00_OverrideValue.Caption"] = G00rate;
        }

        /// <summary>
        /// The lbl_HPCC label is visible whenever system variable 1826 of group 1 is non-zero.
        /// </summary>
        private void RefershHPCC()
        {
            if (System.Convert.ToInt32(Cnc.SystemVar[1, 1826]) == 0)
            {
                OCB_MonStatus.ComponentProperty["lbl_HPCC.Visible"] = "false";
            }
            else
            {
                OCB_MonStatus.ComponentProperty["lbl_HPCC.Visible"] = "true";
            }
        }

        /// <summary>
        /// Uses the same machine condition as ShowMonStatus. A value equal to
        /// CustomApi.CallenoVacant does not overwrite the input field, but the caption lookup still
        /// appends the value to the resource key.
        /// </summary>
        private void RefershSharp1829()
        {
            if (Machine.isMill || Machine.isGG)
            {
                if (Machine.isEnableAxesGroup == false)
                {
                    string Sharp1829 = Cnc.SystemVar[1, 1829].ToString();
                    {
                        if (Sharp1829 != CustomApi.CallenoVacant)
                        {
                            OCB_MonStatus.ComponentProperty["Inp_sharp1829.Value"] = Sharp1829;
                        }
                        OCB_MonStatus.ComponentProperty["Lab_ParamNo.Caption"] = ResMap.Lookup("Browser::MonitorSTDData::Caption::Lab_ParamNo::HSHHPNo" + Sharp1829);
                    }
                }
            }
        }

        /// <summary>
        /// The new MMI shows feedrate and spindle on the coordinate page, and the older MMI on the
        /// status page. Lathes with axes groups fill separate captions for groups 1 and 2; all
        /// other machines show group 1 only.
        /// </summary>
        private void RefershFeedrateAndSpindle()
        {
            OB_Extension currentOb = OCB_MonStatus;
            if (Machine.isNewMMI)
            {
                currentOb = OCB_MonCoord;
            }
            if (!m_bisLatheAxesGroup)
            {
                currentOb.ComponentProperty["Dis_Feedrate.Caption"] = Machine.AxesGroup.Feedrate(1);
                currentOb.ComponentProperty["Dis_Spindle.Caption"] = Machine.AxesGroup.SpindleSpeed(1);
            }
            else
            {
                currentOb.ComponentProperty["Dis_Feedrate_1.Caption"] = Machine.AxesGroup.Feedrate(1);
                currentOb.ComponentProperty["Dis_Spindle_1.Caption"] = Machine.AxesGroup.SpindleSpeed(1);
                currentOb.ComponentProperty["Dis_Feedrate_2.Caption"] = Machine.AxesGroup.Feedrate(2);
                currentOb.ComponentProperty["Dis_Spindle_2.Caption"] = Machine.AxesGroup.SpindleSpeed(2);
            }
        }

        /// <summary>
        /// Last tool numbers written to RegistryVar 10420 to 10423. On_Load seeds them, so the
        /// registry is written only when a number changes.
        /// </summary>
        private int[] KeepToolNo = new int[4];

        /// <summary>
        /// With axes groups, R525 and R535 are shown zero-padded to four digits (7 becomes 0007;
        /// four or more digits get no padding). When tool data saving is on, R525, R535, R545 and
        /// R555 are written to registry slots 10420 to 10423 when they change, and On_Load reads
        /// them back at startup. Lathes without axes groups show system variable 1036 instead.
        /// </summary>
        private void RefershMultiTool()
        {
            if (Machine.isEnableAxesGroup)
            {
                string sNo = "";
                int iValue = PLC.RRegister[525];

                int iValue2 = PLC.RRegister[535];

                string sValue = iValue.ToString();
                for (int i = 0; i < 4 - sValue.Length; i++)
                {
                    sNo += "0";
                }
                OCB_MonStatus.ComponentProperty["Dis_T1.Caption"] = sNo + sValue;

                sNo = "";
                string sValue2 = iValue2.ToString();
                for (int i = 0; i < 4 - sValue2.Length; i++)
                {
                    sNo += "0";
                }
                OCB_MonStatus.ComponentProperty["Dis_T2.Caption"] = sNo + sValue2;

                //Data save
                if (Machine.Param.isSaveToolData)
                {
                    int iValue3 = PLC.RRegister[545];
                    int iValue4 = PLC.RRegister[555];
                    if (KeepToolNo[0] != iValue)
                    {
                        RegistryVar[10420] = iValue;
                        KeepToolNo[0] = iValue;
                    }
                    if (KeepToolNo[1] != iValue2)
                    {
                        RegistryVar[10421] = iValue2;
                        KeepToolNo[1] = iValue2;
                    }
                    if (KeepToolNo[2] != iValue3)
                    {
                        RegistryVar[10422] = iValue3;
                        KeepToolNo[2] = iValue3;
                    }
                    if (KeepToolNo[3] != iValue4)
                    {
                        RegistryVar[10423] = iValue4;
                        KeepToolNo[3] = iValue4;
                    }
                }
            }
            else if (Machine.isLathe)
            {
                OCB_MonStatus.ComponentProperty["Dis_T.Caption"] = Cnc.SystemVar[1, 1036].ToString();
            }
        }
        /// <summary>
        /// Refreshes the status captions every 300 ms while the screen is shown. The new MMI fills
        /// the T, D, H and modal G-code captions, and the older MMI fills Inp_sharp1829, counters,
        /// feed and spindle values and tool numbers. Both then update HPCC, work time, rapid
        /// override and the executing line of the group selected by R21. ARM serial-servo machines
        /// also update the spindle loading rate.
        /// </summary>
        private void tmr_300ms_Tick(object sender, EventArgs e)
        {
            // update data at MonitorStatus
            if (OCB_MonStatus == null)
            {
                return;
            }
            RefershFeedrateAndSpindle();
            if (Machine.isNewMMI)
            {
                RefershTDHcode();
                RefershGcode();
            }
            else
            {
                RefershSharp1829();
                OCB_MonStatus.ComponentProperty["Inp_numble.Value"] = PLC.RRegister[1002].ToString();                             
                string sFeedrate = SystemVar[1, 1822].ToString();
                string sFeedrateToShow = "0";
                // Feed values that are not numbers, or that do not exceed 0.00001, are shown as 0.
                if (Utility.isNumber(sFeedrate) && System.Convert.ToDouble(sFeedrate) > 0.00001)
                {
                    sFeedrateToShow = sFeedrate;
                }
                OCB_MonStatus.ComponentProperty["Inp_FeedrateValue.Value"] = sFeedrateToShow;
                OCB_MonStatus.ComponentProperty["Inp_SpindleValue.Value"] = SystemVar[1, 1823].ToString();
                OCB_MonStatus.ComponentProperty["Lab_BreakToolN.Caption"] = SystemVar[1, 1616].ToString();
                OCB_MonStatus.ComponentProperty["Lab_BreakToolL.Caption"] = SystemVar[1, 1618].ToString();
                RefershMultiTool();
            }
            RefershHPCC();
            RefershWorkTime();
            RefershG00Override();
            // R21 of 2 or more shows group 2's executing line; 0 and 1 show group 1's.
            int iCurGroup = PLC.RRegister[21];
            int iLineNo = 0;
            if (iCurGroup >= 2)
            {
                iLineNo = System.Convert.ToInt32(Cnc.SystemVar[2, 1622]);
            }
            else
            {
                iLineNo = System.Convert.ToInt32(Cnc.SystemVar[1, 1622]);
            }
		    OCB_MonStatus.ComponentProperty["Inp_NLabelValue.Value"] = iLineNo.ToString();

		    int iAxisNo, iSpindleNo;
		    bool bValid;
            
            // The axis-to-spindle check is recomputed on each tick, so the meter follows changes
            // of R791.
            if(bARMSerialServo)
            {
                iAxisNo = PLC.RRegister[791];
		        // R791 is used as a 1-based number; below 1 (not set yet) it counts as invalid.
		        // Spindle numbers 0..16 count as valid and show the loading-rate display.
		        iSpindleNo = (iAxisNo >= 1) ? Machine.Param.AxisSpindle[iAxisNo - 1] : -1;
                bValid = (iSpindleNo >= 0 && iSpindleNo <= 16);
                DisplayLoadingRate(bValid);
                if(bValid)
                {
                    UpdateSpindleLoadingRate();
                }
            }
        }
        /// <summary>
        /// Reads the loading rate of active spindle index 0 and writes the same integer to the text
        /// caption and to the meter.
        /// </summary>
        private void UpdateSpindleLoadingRate()
        {
            int iSpindleNo;
		    iSpindleNo = 0;
		    int loadingRate = Machine.AxesGroup.ActiveSpindle(iSpindleNo).LoadingRate();
		    OCB_MonCoord.ComponentProperty["Dis_LoadingRate.Caption"] = loadingRate.ToString();
		    OCB_MonCoord.ComponentProperty["Met_LoadingRate.MeterValue"] = loadingRate.ToString();
        }
        /// <summary>
        /// Sets grid units from State[13] (0 is metric, any other value inch) before replaying. The
        /// overload below also passes the stored view margins.
        /// </summary>
        private void PlaySimuWithUnitMode()
        {
            if (State[13] == 0)
            {
                Smu_Monitor.GridUnitMode = OCSimuView.EGridUnitMode.UNIT_METRIC;
            }
            else
            {
                Smu_Monitor.GridUnitMode = OCSimuView.EGridUnitMode.UNIT_INCH;
            }
            Smu_Monitor.Play();
        }

        private void PlaySimuWithUnitMode(OCSimuView.TObjectMargin margin)
        {
            if (State[13] == 0)
            {
                Smu_Monitor.GridUnitMode = OCSimuView.EGridUnitMode.UNIT_METRIC;
            }
            else
            {
                Smu_Monitor.GridUnitMode = OCSimuView.EGridUnitMode.UNIT_INCH;
            }
            Smu_Monitor.Play(margin);
        }

        /// <summary>
        /// Keeps the program views and simulation in step with the controller every 100 ms. With
        /// axes groups, a change of R21 restarts the simulation for the newly selected group.
        /// Otherwise the simulation and text are reloaded only when the checks inside
        /// LoadOCSimuFile and LoadOCTextFile ask for it. Any exception is swallowed so the timer
        /// keeps running.
        /// </summary>
        private void tmr_100ms_Tick(object sender, System.EventArgs e)
        {

            try
            {
                if (Machine.isEnableAxesGroup)
                {
                    int iCurGroup = PLC.RRegister[21];
                    // PreR21 starts at 0, so the first tick restarts the simulation only when R21
                    // is already non-zero. The group's start line is read from the main program
                    // file at its $1 or $2 marker.
                    if (PreR21 != iCurGroup)
                    {
                        if (iCurGroup == 2)
                        {
                            m_nSimuGroupID = 2;
                            m_nSimuStartLineNo = Calleno.MMICommon.Tools.NcFile.GetAxisGroupStartLineNo(Calleno.MMICommon.Paths.CncDir.NC + "\\" + State.CurrentMainProgram, "$2");
                        }
                        else
                        {
                            m_nSimuGroupID = 1;
                            m_nSimuStartLineNo = Calleno.MMICommon.Tools.NcFile.GetAxisGroupStartLineNo(Calleno.MMICommon.Paths.CncDir.NC + "\\" + State.CurrentMainProgram, "$1");
                        }
                        
                        // The simulation is aborted before resizing and replaying, so the drawing
                        // stops before the view moves to the other group's rectangle.
                        Smu_Monitor.Abort();
                        AdjustSimuViewSize();
                        PlaySimuWithUnitMode();
                        PreR21 = iCurGroup;
                    }
                    else
                    {
                        // LoadOCSimuFile runs before LoadOCTextFile here and below because only
                        // LoadOCTextFile updates KeepLastWriteTime. In the reverse order, the
                        // simulation would no longer see a changed file as modified.
                        LoadOCSimuFile(false);
                    }
                    LoadOCTextFile(false);
                    // Cursor tracking by line is skipped for worklist runs outside MDI.
                    if (RunProgramStateFlag != (int)programSourceType.Worklist || State.CncMode == ECncMode.Mdi)
                    {
                        UpdateAxesGroupProgramCursor(1, OCT_MonProg);
                        UpdateAxesGroupProgramCursor(2, OCT_MonProg2);
                    }
                    
                }
                else
                {

                    // System variable 1622 holds a 1-based executing line, while the view takes a
                    // 0-based index: 12 becomes 11, and anything below 1 becomes 0.
                    int iLineNo = System.Convert.ToInt32(SystemVar[1, 1622]);
                    LoadOCSimuFile(false);
                    LoadOCTextFile(false);
                    if (iLineNo >= 1)
                    {
                        OCT_MonProg.LineNo = iLineNo - 1;
                    }
                    else
                    {
                        OCT_MonProg.LineNo = 0;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Moves one group's view to its executing line using the same 1-based to 0-based rule.
        /// LineNo is written only when it differs, so the view is not reset on every tick.
        /// </summary>
        private void UpdateAxesGroupProgramCursor(int CoordID,OCText OCT_Program)
        {
            string szCurrentProgramShort = State.CurrentProgramEx[CoordID - 1];
            string szCurrentProgramLong = Calleno.MMICommon.Paths.CncDir.NC + "\\" + szCurrentProgramShort;
            string iCoord = CoordID.ToString();
            int iLineNo = System.Convert.ToInt32(SystemVar[CoordID, 1622]);
            if (iLineNo >= 1)
            {
                if (OCT_Program.LineNo != iLineNo - 1)
                {
                    OCT_Program.LineNo = iLineNo - 1;
                }
            }
            else
            {
                OCT_Program.LineNo = 0;
            }
        }

        /// <summary>
        /// Maps registry setting 4030 to the view's mode. Simulation and WorkListSimu both give
        /// SIMULATION, and any value not listed also gives SIMULATION.
        /// </summary>
        private OCSimuView.EOpMode GetMonitorSimuBoxMode()
        {
            OCSimuView.EOpMode tmp = OCSimuView.EOpMode.SIMULATION;
            switch (RegistryVar[4030])
            {
                case (int)SimuMode.Simulation:
                case (int)SimuMode.WorkListSimu:
                    tmp = OCSimuView.EOpMode.SIMULATION;
                    break;
                case (int)SimuMode.Drawing:
                    tmp = OCSimuView.EOpMode.DRAWING;
                    break;
                case (int)SimuMode.Machinig:
                    tmp = OCSimuView.EOpMode.MACHINING;
                    break;
            }
            return tmp;
        }

        /// <summary>
        /// Closes the breakpoint popup: clears ActivePanel, stops the line search if the box was
        /// showing, and returns to the parent Fenu. Exceptions are swallowed.
        /// </summary>
        private void PopupScreenClose(object sender, EventArgs e)
        {
            try
            {
                ActivePanel = null;
                if (m_MsgDisplay.Visible)
                {
                    setScreenHide(m_MsgDisplay);
                    m_LineSearch.ExitBreakPointSearch();
                }
                RaiseChangeFenu(this, new HintEventArgs(".."));
            }
            catch { }

        }
        /// <summary>
        /// Relays an input request from Scr_MonSubData. The host is asked first, and the value held
        /// in InputLineValue is then passed to the requesting screen.
        /// </summary>
        private void Scr_DoReadInput(object sender, ScreenBase e)
        {
            RaiseReadInputLine(this, this);
            e.ReadInputLine(InputLineValue);
        }

        private void ShowHelp(object sender, ScreenBase.CncHelpEventArgs e)
        {
            RaiseShowHelp(sender, e);
        }
        #endregion

        #region Event handle
        /// <summary>
        /// Last R21 value seen by tmr_100ms_Tick, used to detect a group switch.
        /// </summary>
        private int PreR21;
        /// <summary>
        /// Size of the simulation settings snapshot: 13 registry values plus State[13]. See
        /// CatchSimuSetting.
        /// </summary>
        private const int MAX_SIMUSETTINGITEM = 14;
        /// <summary>
        /// Rebuilds the simulation when IsNeedRedrawOCSimu reports a change or bMustReload is set.
        /// The view is aborted, given its mode and program, and replayed with the stored margins,
        /// unless snapshot entry 4 (registry 4030) is Disable. Errors are kept for On_Show instead
        /// of being thrown.
        /// </summary>
        private void LoadOCSimuFile(bool bMustReload)
        {
            try
            {
                if (isLoaded == true)
                {
                    if (IsNeedRedrawOCSimu() || bMustReload)
                    {
                        {
                            Smu_Monitor.Abort();
                            Smu_Monitor.OpMode = GetMonitorSimuBoxMode();
                            ComponentApi.SetSimulationInfo(Smu_Monitor, Smu_Monitor.OpMode, GetProgramnameForOCSimu(), m_nSimuGroupID);

                            Calleno.OpenCNC.Forms.OCSimuView.TObjectMargin keepmargin;
                            // Snapshot entries 7 to 12 come from registry 4033 to 4038 (see
                            // CatchSimuSetting) and give the X, Y and Z minimum and maximum
                            // margins.
                            keepmargin.Xmin = System.Convert.ToDouble(m_SimuSettingValue[7]);
                            keepmargin.Ymin = System.Convert.ToDouble(m_SimuSettingValue[8]);
                            keepmargin.Zmin = System.Convert.ToDouble(m_SimuSettingValue[9]);
                            keepmargin.Xmax = System.Convert.ToDouble(m_SimuSettingValue[10]);
                            keepmargin.Ymax = System.Convert.ToDouble(m_SimuSettingValue[11]);
                            keepmargin.Zmax = System.Convert.ToDouble(m_SimuSettingValue[12]);

                            if (m_SimuSettingValue[4] != (int)SimuMode.Disable) // Disable
                            {
                                PlaySimuWithUnitMode(keepmargin);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_FileLoadErr = true;
                m_LoadErrString = ex.Message;
            }
        }
        private string m_LoadErrString = "";

        /// <summary>
        /// Reloads the program text when the main program's write time changed, the view shows a
        /// different file, or a reload is forced. The write time is recorded before LoadFiles, so
        /// IsMainProgramFileModified returns false afterwards until the file changes again. An
        /// empty program name skips loading.
        /// </summary>
        private void LoadOCTextFile(bool bMustReload)
        {
            try
            {
                if (isLoaded == true)
                {
                    if (IsMainProgramFileModified() || !IsOCTextFile_EqualTo_CurrentProgram() || bMustReload)
                    {
                        if (CurrentProgramName.Length != 0)
                        {
                            // DNC programs are loaded from their own file path instead of from the
                            // NC directory.
                            if (State.CurrentMainProgram == "NETDNC")
                            {
                                KeepLastWriteTime = GetProgramModifiedTime(DNCVar.DNC_FileName);
                                LoadFiles(System.IO.Path.GetDirectoryName(DNCVar.DNC_FileName), System.IO.Path.GetFileName(DNCVar.DNC_FileName));
                            }
                            else
                            {
                                KeepLastWriteTime = GetProgramModifiedTime(Paths.CncDir.NC + "\\" + State.CurrentMainProgram);
                                LoadFiles(Paths.CncDir.NC, CurrentProgramName);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_FileLoadErr = true;
                m_LoadErrString = ex.Message;
            }
        }

        /// <summary>
        /// Write time of the main program as of the last text load; it stays at the default value
        /// until then. IsMainProgramFileModified compares against it.
        /// </summary>
        DateTime KeepLastWriteTime;
        /// <summary>
        /// Worklist runs outside MDI simulate the worklist entry; other runs simulate the main
        /// program. IsNeedRedrawOCSimu compares this name with the one the view holds.
        /// </summary>
        private string GetProgramnameForOCSimu()
        {
            if (RunProgramStateFlag == (int)programSourceType.Worklist && State.CncMode != ECncMode.Mdi)
            {
                return CurrentProgramName;
            }
            else
            {
                return State.CurrentMainProgram;
            }
        }
        /// <summary>
        /// Writes a blank NC file, overwriting any existing one. With axes groups it holds one $n
        /// marker per group, each followed by a blank line, so two groups give $1, blank, $2,
        /// blank. LoadFiles and the group start-line lookup rely on these markers.
        /// </summary>
        private void CreateEmptyNcFile(string filename)
        {
            StreamWriter sw = new StreamWriter(Paths.CncDir.NC + "\\" + filename, false);
            if (Machine.isEnableAxesGroup)
            {
                for (int i = 0; i < Cnc.OptionProtect.getModeGroupCoordNumber(); i++)
                {
                    sw.WriteLine("$" + (i + 1).ToString());
                    sw.WriteLine();
                }
            }
            else
            {
                sw.WriteLine();
            }
            sw.Close();
        }

        /// <summary>
        /// Entering MDI makes sure an MDIBlock file exists whose markers match the group count, and
        /// then reloads. Both loads are forced when the simulation setting is WorkListSimu.
        /// </summary>
        private void On_CncModeChanged(object sender, EventArgs e)
        {
            if (State.CncMode == ECncMode.Mdi)
            {
                if (!File.Exists(Paths.CncDir.NC + "\\" + "MDIBlock") || !Calleno.MMICommon.Tools.NcFile.isFitAxesGpNumber(Calleno.MMICommon.Paths.CncDir.NC + "\\" + "MDIBlock"))
                    CreateEmptyNcFile("MDIBlock");
            }
            LoadOCSimuFile(RegistryVar[4030] == (int)SimuMode.WorkListSimu);
            LoadOCTextFile(RegistryVar[4030] == (int)SimuMode.WorkListSimu);
        }

        private void On_CncStatusChanged(object sender, EventArgs e)
        {
            LoadOCSimuFile(RegistryVar[4030] == (int)SimuMode.WorkListSimu);
            LoadOCTextFile(RegistryVar[4030] == (int)SimuMode.WorkListSimu);
        }

        /// <summary>
        /// DNC programs never trigger a redraw here. For other programs, a new program name, a
        /// changed write time or changed simulation settings do. The checks short-circuit, so
        /// isSimuSettingChange, which also refreshes the stored snapshot, runs only when the first
        /// two find nothing.
        /// </summary>
        private bool IsNeedRedrawOCSimu()
        {
            if (State.CurrentMainProgram == "NETDNC")
            {
                return false;
            }
            if (Smu_Monitor.MainProgram != GetProgramnameForOCSimu())
            {
                return true;
            }

            if (IsMainProgramFileModified())
                return true;
            if (isSimuSettingChange())
            {
                return true;
            }
            return false;
        }

        int[] m_SimuSettingValue = new int[MAX_SIMUSETTINGITEM];
        /// <summary>
        /// True when the first program view shows either the NC-directory file for
        /// CurrentProgramName or the DNC file.
        /// </summary>
        private bool IsOCTextFile_EqualTo_CurrentProgram()
        {
            if (OCT_MonProg.FileName == Paths.CncDir.NC + "\\" + CurrentProgramName ||
                OCT_MonProg.FileName == DNCVar.DNC_FileName)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A missing file reads as the default DateTime, the same value KeepLastWriteTime holds
        /// before any load. A missing program therefore does not count as modified until something
        /// has been loaded.
        /// </summary>
        private bool IsMainProgramFileModified()
        {
            DateTime RecordedWriteTime;
            if (State.CurrentMainProgram == "NETDNC")
            {
                RecordedWriteTime = GetProgramModifiedTime(DNCVar.DNC_FileName);
            }
            else
            {
                RecordedWriteTime = GetProgramModifiedTime(Paths.CncDir.NC + "\\" + State.CurrentMainProgram);
            }
            if (KeepLastWriteTime != RecordedWriteTime){
                return true;
            }
            else{
                return false;
            }
        }

        /// <summary>
        /// Compares a fresh snapshot with m_SimuSettingValue. On the first difference it copies the
        /// whole fresh snapshot over the stored one and returns true, so each change is reported
        /// once; a second call without further change returns false.
        /// </summary>
        private bool isSimuSettingChange()
        {
            int[] CurSimuSettingValue = new int[MAX_SIMUSETTINGITEM];
            CatchSimuSetting(CurSimuSettingValue);
            for (int i = 0; i < MAX_SIMUSETTINGITEM; i++)
            {
                if (m_SimuSettingValue[i] != CurSimuSettingValue[i])
                {
                    for (int j = 0; j < MAX_SIMUSETTINGITEM; j++)
                    {
                        m_SimuSettingValue[j] = CurSimuSettingValue[j];
                    }
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Returns default(DateTime) for a missing file instead of asking NcFile.
        /// </summary>
        private DateTime GetProgramModifiedTime(string szNcFile)
        {
            if (!System.IO.File.Exists(szNcFile))
            {
                return new DateTime();
            }
            return Calleno.MMICommon.Tools.NcFile.LastWriteTime(szNcFile);
        }

        /// <summary>
        /// Shows the screen. It sets simulation visibility from the flag, enables browser refresh,
        /// arranges z-order from the XML flags, reloads the simulation and text, and starts the 300
        /// ms timer. If a load failed, it shows the stored error message when
        /// NcFile.CheckNCFileValid returns 0 for the current program.
        /// </summary>
        public override void On_Show(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            ShowSimu();
            if (Machine.isNewMMI)
            {
                Smu_Monitor.BringToFront();
            }
            OCB_MonStatus.RefreshEnabled = true;
            OCB_MonCoord.UpdateCoordData(true);
            OCB_MonCoord.RefreshEnabled = true;
            OCB_MonStatus.Focus();
            if (Machine.isNewMMI)
            {
                ShowParameterSet();
            }
            {
                if (CustomApi.GetXmlObjectStatus(MonSTDData_XML, "Pan_RunStatus", "Show_Prog"))
                {
                    OCT_MonProg.BringToFront();
                    if (Machine.isEnableAxesGroup)
                    {
                        OCT_MonProg2.BringToFront();
                    }
                }

                if (CustomApi.GetXmlObjectStatus(MonSTDData_XML, "Pan_RunStatus", "Show_Coord"))
                {
                   OCB_MonCoord.BringToFront();
                }
            }
            PutMainTitle(ResMap.Lookup("Fenu::Main::MenuRun"));

			LoadOCSimuFile(RegistryVar[4030] == (int)SimuMode.WorkListSimu);
            LoadOCTextFile(RegistryVar[4030] == (int)SimuMode.WorkListSimu);

            tmr_300ms.Enabled = true;
            if (m_FileLoadErr == true) //feature #5661
            {
                if (Calleno.MMICommon.Tools.NcFile.CheckNCFileValid(State.CurrentProgram) == 0)
                {
                    ShowMessageBox.Show(m_LoadErrString, ResMap.Lookup("MMI::Run::Title"));
                }
                OCB_MonStatus.Focus();
            }
        }

        /// <summary>
        /// Hides any active sub-panel and stops the 300 ms timer and all browser and simulation
        /// refresh; the 100 ms timer keeps running. bSimuWork is cleared, so focus goes to the
        /// status page the next time the screen is shown.
        /// </summary>
        public override void On_Hide(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            if (ActivePanel != null)
            {
                setScreenHide(ActivePanel);
                ActivePanel = null;
            }
            tmr_300ms.Enabled = false;
            bSimuWork = false;
            OCB_MonCoord.UpdateCoordData(false);
            OCB_MonCoord.RefreshEnabled = false;
            OCB_MonStatus.UpdateCoordData(false);
            OCB_MonStatus.RefreshEnabled = false;
            Smu_Monitor.RefreshEnabled = false;
        }
#endregion

        /// <summary>
        /// When tool data saving is on, restores tool numbers from the registry into R525, R535,
        /// R545 and R555 and seeds KeepToolNo with them, so RefershMultiTool does not write them
        /// straight back. It then loads both pages, sets up the loading-rate labels on serial-servo
        /// machines, and lays out the controls.
        /// </summary>
        public override void On_Load(object sender, System.EventArgs e)
        {
            if (Machine.Param.isSaveToolData)
            {
                int iValue = RegistryVar[10420];
                PLC.RRegister[525] = iValue;
                KeepToolNo[0] = iValue;

                iValue = RegistryVar[10421];
                PLC.RRegister[535] = RegistryVar[10421];
                KeepToolNo[1] = iValue;

                iValue = RegistryVar[10422];
                PLC.RRegister[545] = RegistryVar[10422];
                KeepToolNo[2] = iValue;

                iValue = RegistryVar[10423];
                PLC.RRegister[555] = RegistryVar[10423];
                KeepToolNo[3] = iValue;
            }

            OCB_MonCoord.LoadPage_OB_Extension(MonitorCoord_XML, true);
            OCB_MonStatus.LoadPage_OB_Extension(MonSTDData_XML, true);
            if (Machine.isSerialServo)
            {
                DisplayTunningLabel();
                if (Platform.isARM)
                {
                    int iAxisNo, iSpindleNo;
		            bool bValid;

                    iAxisNo = PLC.RRegister[791];
		            // Same axis-to-spindle lookup as tmr_300ms_Tick: an R791 of 3 reads
		            // AxisSpindle[2]. An invalid result leaves the meter as the page defines it.
		            iSpindleNo = (iAxisNo >= 1) ? Machine.Param.AxisSpindle[iAxisNo - 1] : -1;
                    bValid = (iSpindleNo >= 0 && iSpindleNo <= 16);
                    if(bValid)
                    {   
                        DisplayLoadingRate(true);
                    }
                }
            }
            LayoutOCText();
            OnResize(e);
        }

        /// <summary>
        /// Shows the Inp_sharp1829 field and its labels, and fills the value and caption the same
        /// way RefershSharp1829 does.
        /// </summary>
        private void ShowMonStatus()
        {
            OCB_MonStatus.ComponentProperty["Inp_sharp1829.Visible"] = "true";
            if (Cnc.SystemVar[1, 1829].ToString() != CustomApi.CallenoVacant)
            {
                OCB_MonStatus.ComponentProperty["Inp_sharp1829.Value"] = Cnc.SystemVar[1, 1829].ToString();
            }
            OCB_MonStatus.ComponentProperty["Lab_HSHHPTitle.Visible"] = "true";
            OCB_MonStatus.ComponentProperty["Lab_ParamNo.Visible"] = "true";
            OCB_MonStatus.ComponentProperty["Lab_ParamNo.Caption"] = Calleno.OpenCNC.ResMap.Lookup("Browser::MonitorSTDData::Caption::Lab_ParamNo::HSHHPNo" + Cnc.SystemVar[1, 1829].ToString());
        }

        private void HideMonStatus()
        {
            OCB_MonStatus.ComponentProperty["Lab_HSHHPTitle.Visible"] = "false";
            OCB_MonStatus.ComponentProperty["Lab_ParamNo.Visible"] = "false";
            OCB_MonStatus.ComponentProperty["Inp_sharp1829.Visible"] = "false";
        }

        /// <summary>
        /// Turns on the loading-rate labels on the status page for serial-servo machines; nothing
        /// here turns them off.
        /// </summary>
        private void DisplayTunningLabel()
        {
            OCB_MonStatus.ComponentProperty["Lab_LoadingRate.Visible"] = "True";
            OCB_MonStatus.ComponentProperty["Dis_LoadingRate.Visible"] = "True";
            OCB_MonStatus.ComponentProperty["Lab_Percent2.Visible"] = "True";
        }

        /// <summary>
        /// Sets visibility of the loading-rate meter, value and percent labels on the coordinate
        /// page, passed as True or False.
        /// </summary>
        private void DisplayLoadingRate(bool bVisible)
        {
		    OCB_MonCoord.ComponentProperty["Met_LoadingRate.Visible"] = bVisible.ToString();
		    OCB_MonCoord.ComponentProperty["Dis_LoadingRate.Visible"] = bVisible.ToString();
		    OCB_MonCoord.ComponentProperty["Lab_Percent.Visible"] = bVisible.ToString();
        }

        #region Control Panel

        /// <summary>
        /// Focus goes to the active sub-panel first. Without one, it goes to the simulation while
        /// zoom work is in progress (bSimuWork), and otherwise to the status page.
        /// </summary>
        public override void SetChildFocus()
        {
            if (ActivePanel != null)
            {
                ActivePanel.SetChildFocus();
            }
            else
            {
                if (bSimuWork == true)
                {
                    Smu_Monitor.Focus();
                }
                else
                {
                    OCB_MonStatus.Focus();
                }
            }
        }
        /// <summary>
        /// Whether the tool-wear view is open over this screen. Several actions toggle it, and it
        /// is closed through RaiseBackPreScreen.
        /// </summary>
        bool m_bKeepToolWearVisible = false;
        /// <summary>
        /// Whether the simulation should be visible. ShowSimu, DoShowSimu and DoHideSimu read it,
        /// and SimuSwitch flips it.
        /// </summary>
        bool m_bKeepSimulationVisible = true;
        /// <summary>
        /// Brings the run screen forward with the given Fenu. On the new MMI the simulation is
        /// hidden first and shown again by DoShowSimu unless the tool-wear view is kept. The older
        /// MMI resets the flags, returns to the G-code page, and closes tool wear through a browser
        /// action.
        /// </summary>
        private void ShowMenuRun(string Fenuname)
        {
            if (Machine.isNewMMI)
            {
                if (m_bKeepSimulationVisible == true)
                {
                    Smu_Monitor.Visible = false;
                    Smu_Monitor.RefreshEnabled = false;
                    CustomApi.Fbr_FunctionKey.Button["GraphAdjust"].Enabled = false;
                }
            }
            else
            {
                m_bKeepSimulationVisible = true;
                m_nMonDataCurPage = (int)MonDataPageNum.GcodeState;
                RaiseBrowserAction(this, new ActionEventArgs("DoHideToolWear"));
            }

            // Any sub-panel is hidden before DoShow, so the base screen comes up without it.
            if (ActivePanel != null)
            {
                setScreenHide(ActivePanel);
                ActivePanel = null;
            }
            DoShow(this);
            if (Fenuname != null && Fenuname.Length > 0)
            {
                CustomApi.ChangeFenuDependOnType(Fenuname, 0);
            }
            SetChildFocus();

            // The remaining steps restore the new MMI's tool-wear or simulation state; DoShowSimu
            // also re-applies the current sub-data page.
            if (!Machine.isNewMMI)
            {
                return;
            }
            if (m_bKeepToolWearVisible == true)
            {
                if (Machine.isLathe)
                {
                    RaiseBrowserAction(this, new ActionEventArgs("ShowMenuToolSetWithoutFenuLathe"));
                }
                else
                {
                    RaiseBrowserAction(this, new ActionEventArgs("ShowMenuToolSetWithoutFenuMill"));
                    RaiseBrowserAction(this, new ActionEventArgs("ShiftToolWearMill"));
                }
                DoHideSimu(this, new ActionEventArgs("DoHideSimu"));
            }
            else
            {
                DoShowSimu(this, new ActionEventArgs("DoShowSimu"));
            }
        }

        /// <summary>
        /// Applies m_bKeepSimulationVisible to the view, its refresh and the GraphAdjust function
        /// key together.
        /// </summary>
        private void ShowSimu()
        {
            if (m_bKeepSimulationVisible == false)
            {
                Smu_Monitor.Visible = false;
                Smu_Monitor.RefreshEnabled = false;
                CustomApi.Fbr_FunctionKey.Button["GraphAdjust"].Enabled = false;
            }
            else
            {
                Smu_Monitor.Visible = true;
                Smu_Monitor.RefreshEnabled = true;
                CustomApi.Fbr_FunctionKey.Button["GraphAdjust"].Enabled = true;
            }
        }

        /// <summary>
        /// The new MMI switches to the page in m_nMonDataCurPage. The older MMI shows
        /// Scr_MonSubData as the active panel, hiding any other panel first. Z-order is then set
        /// from the XML flags, and the G-code display switch key is enabled when axes groups are
        /// on.
        /// </summary>
        private void ShowParameterSet()
        {
            if (Machine.isNewMMI)
            {
                SwitchSubDataPage();
            }
            else
            {
                if (ActivePanel != Scr_MonSubData)
                {
                    if (ActivePanel != null)
                    {
                        setScreenHide(ActivePanel);
                    }
                    ActivePanel = Scr_MonSubData;
                    setScreenShow(Scr_MonSubData);
                }
            }
            {
                if (CustomApi.GetXmlObjectStatus(MonSTDData_XML, "Pan_RunSubStatus", "Show_Simu"))
                {
                   Smu_Monitor.BringToFront();
                }

                if (CustomApi.GetXmlObjectStatus(MonSTDData_XML, "Pan_RunStatus", "Show_Prog"))
                {
                    OCT_MonProg.BringToFront();
                    if (Machine.isEnableAxesGroup)
                    {
                        OCT_MonProg2.BringToFront();
                    }
                }

                if (CustomApi.GetXmlObjectStatus(MonSTDData_XML, "Pan_RunStatus", "Show_Coord"))
                {
                  OCB_MonCoord.BringToFront();
                }
            }

            if (Machine.isEnableAxesGroup)
            {
                CustomApi.Fbr_FunctionKey.Button["GCodeDisplaySwitch"].Enabled = true;
                CustomApi.Fbr_FunctionKey.Button["GCodeDisplaySwitch"].Visible = true;
            }
        }

        /// <summary>
        /// Run menu entry: switches screens, shows the Run Fenu, then sets the coordinate page to
        /// absolute display.
        /// </summary>
        private void ShowMenuRun(object sender, System.EventArgs e)
        {
            RaiseSwitchScreen(this, false);
            ShowMenuRun("Run");
            OCB_MonCoord.CoordTypeChange("Coord_Absolute", 2);
        }

        private void ShowMenuRunNext(object sender, System.EventArgs e)
        {
            ShowMenuRun("RunNext");
        }
        /// <summary>
        /// Replays the simulation without margins; registered as EscapeRunZoom.
        /// </summary>
        private void Smu_Monitor_Play(object sender, System.EventArgs e)
        {
            if (Smu_Monitor != null)
            {
                PlaySimuWithUnitMode();
            }
            return;
        }
        /// <summary>
        /// True while the user works in the simulation view through zoom; SetChildFocus then
        /// focuses the simulation.
        /// </summary>
        bool bSimuWork = false;
        private void DoRunZoom(object sender, System.EventArgs e)
        {
            Smu_Monitor.ToggleZoomFrame();
            bSimuWork = true;
        }
        private void DoResetZoom(object sender, System.EventArgs e)
        {
            Smu_Monitor.CancelZoom();
            bSimuWork = false;
            SetChildFocus();
        }

        /// <summary>
        /// Closes tool wear if open, shows the G-code switch key when axes groups are on, and on
        /// the new MMI moves to the next sub-data page. With 3 pages (ARM) the order is 0, 1, 2, 0;
        /// with 2 pages it is 0, 1, 0, so the SpindleInfo page is reached only on ARM.
        /// </summary>
        private void DoParameterSet(object sender, System.EventArgs e)
        {
            if (m_bKeepToolWearVisible == true)
            {
                RaiseBackPreScreen(this, e);
                m_bKeepToolWearVisible = !m_bKeepToolWearVisible;
            }
            if (Machine.isEnableAxesGroup)
            {
                RaiseBrowserAction(this, new ActionEventArgs("FENUBTNATTR_GCodeDisplaySwitch.Enable=true"));
                RaiseBrowserAction(this, new ActionEventArgs("FENUBTNATTR_GCodeDisplaySwitch.Visible=true"));
            }
            if (Machine.isNewMMI) {
                m_nMonDataCurPage = (++m_nMonDataCurPage) % m_nMaxMonDataPageNum;
            }
            ShowParameterSet();
        }
        /// <summary>
        /// Page numbers used by m_nMonDataCurPage and SwitchSubDataPage.
        /// </summary>
        enum MonDataPageNum
        {
            GcodeState = 0,
            MonData,
            SpindleInfo
        }
        int m_nMonDataCurPage;
        int m_nMaxMonDataPageNum = (Platform.isARM) ? 3 : 2;
        private void Smu_Monitor_SendToBack(object sender, System.EventArgs e)
        {
            if (Smu_Monitor != null)
            {
                Smu_Monitor.SendToBack();
            }
        }

        /// <summary>
        /// Closes tool wear if it is open, then flips simulation visibility and applies it.
        /// </summary>
        private void SimuSwitch(object sender, System.EventArgs e)
        {
            if (m_bKeepToolWearVisible == true)
            {
                RaiseBackPreScreen(this, e);
                m_bKeepToolWearVisible = !m_bKeepToolWearVisible;
            }
            m_bKeepSimulationVisible = !m_bKeepSimulationVisible;
            ShowSimu();
        }

        private void InvertShowToolWear(object sender, System.EventArgs e)
        {
            m_bKeepToolWearVisible = !m_bKeepToolWearVisible;
        }

        private void DoShowToolWear(object sender, EventArgs e)
        {
            m_bKeepToolWearVisible = true;
        }

        private void DoHideToolWear(object sender, EventArgs e)
        {
            if (m_bKeepToolWearVisible == true)
            {
                RaiseBackPreScreen(this, e);
                m_bKeepToolWearVisible = false;
            }
        }

        /// <summary>
        /// On the new MMI the simulation is toggled through the DoHideSimu or DoShowSimu action.
        /// The tool-set page is then shown when the tool-wear flag is set, with mills also shifting
        /// to tool wear; otherwise the previous screen is restored.
        /// </summary>
        private void ShowMenuToolWearWithoutFenu(object sender, EventArgs e)
        {
            if (Machine.isNewMMI)
            {
                if (m_bKeepSimulationVisible)
                {
                    RaiseBrowserAction(this, new ActionEventArgs("DoHideSimu"));
                }
                else 
                {
                    RaiseBrowserAction(this, new ActionEventArgs("DoShowSimu"));
                }
            }
            if (m_bKeepToolWearVisible)
            {
                if (Machine.isLathe)
                {
                    RaiseBrowserAction(this, new ActionEventArgs("ShowMenuToolSetWithoutFenuLathe"));
                }
                else
                {
                    RaiseBrowserAction(this, new ActionEventArgs("ShowMenuToolSetWithoutFenuMill"));
                    RaiseBrowserAction(this, new ActionEventArgs("ShiftToolWearMill"));
                }
            }
            else
            {
                RaiseBackPreScreen(this, e);
            }

        }

        /// <summary>
        /// Shows the tool-set page for lathe or mill; the mill version also switches the coordinate
        /// page to absolute. ShowMenuToolSet adds the shift to tool wear for mills.
        /// </summary>
        private void ShowMenuToolSetWithoutShift(object sender, EventArgs e)
        {
            if (Machine.isNewMMI)
            {
                if (m_bKeepSimulationVisible)
                {
                    RaiseBrowserAction(this, new ActionEventArgs("DoHideSimu"));
                }
                else
                {
                    RaiseBrowserAction(this, new ActionEventArgs("DoShowSimu"));
                }
            }
            {
                if (Machine.isLathe)
                {
                    RaiseBrowserAction(this, new ActionEventArgs("ShowMenuToolSetLathe"));
                }
                else //Mill
                {
                    RaiseBrowserAction(this, new ActionEventArgs("ShowMenuToolSetMill"));
                    #region Change Display for Absoute
                    OCB_MonCoord.CoordTypeChange("Coord_Absolute", 1);
                    
                    #endregion
                    
                }
            }
        }
        private void ShowMenuToolSet(object sender, EventArgs e)
        {
            ShowMenuToolSetWithoutShift(sender, e);
            if (Machine.isMill)
            {
                RaiseBrowserAction(this, new ActionEventArgs("ShiftToolWearMill"));
            }
        }

        /// <summary>
        ///  Feature #6061
        /// </summary>
        private void DoToolWear(object sender, EventArgs e)
        {
            // Sends the machine-specific tool-wear action while tool wear is kept visible, and
            // otherwise returns to the previous screen.
            if (m_bKeepToolWearVisible)
            {
                if (Machine.isLathe)
                {
                    RaiseBrowserAction(this, new ActionEventArgs("DoToolWearLathe"));
                }
                else
                {
                    RaiseBrowserAction(this, new ActionEventArgs("DoToolWearMill"));
                }
            }
            else
            {
                RaiseBackPreScreen(this, e);
            }
        }
        /// <summary>
        /// User abort of the breakpoint search: stops the search, hides the popup and reports the
        /// abort.
        /// </summary>
        private void ExitBreakpointSearchBox(object sender, System.EventArgs e)
        {
            m_LineSearch.ExitBreakPointSearch();
            setScreenHide(m_MsgDisplay);
            ShowMessageBox.Show(
                ResMap.Lookup("MMI::BreakPoint::Abort"),
                ResMap.Lookup("MMI::Run::Title"));
        }
        /// <summary>
        /// Fills a snapshot. Indices 0 to 3 come from registry 4000 to 4003 and indices 4 to 12
        /// from registry 4030 to 4038, so index 4 holds the simulation mode. Index 13 is State[13],
        /// the grid unit mode, which is why the loop stops one short.
        /// </summary>
        private void CatchSimuSetting(int[] SimuSettingValue)
        {
            for (int i = 0; i < MAX_SIMUSETTINGITEM - 1; i++)
            {
                if (i < 4)
                {
                    SimuSettingValue[i] =  Calleno.OpenCNC.Cnc.RegistryVar[4000 + i];
                }
                else
                {
                    SimuSettingValue[i] = Calleno.OpenCNC.Cnc.RegistryVar[4030 + i - 4];
                }
            }
            SimuSettingValue[13] = Calleno.OpenCNC.Cnc.State[13];
        }

        /// <summary>
        /// Restarts the simulation from the beginning, without margins.
        /// </summary>
        private void DoRunSimRefresh(object sender, EventArgs e)
        {
            if (Smu_Monitor != null)
            {
                Smu_Monitor.Abort();
                PlaySimuWithUnitMode();
            }
        }

        /// <summary>
        /// Shows the simulation only when the flag allows it, then re-applies the current sub-data
        /// page in either case.
        /// </summary>
        private void DoShowSimu(object sender, EventArgs e)
        {
            if (m_bKeepSimulationVisible)
            {
                Smu_Monitor.Visible = true;
                Smu_Monitor.RefreshEnabled = true;
                CustomApi.Fbr_FunctionKey.Button["GraphAdjust"].Enabled = true;
            }
            SwitchSubDataPage();
        }

        /// <summary>
        /// Hides the simulation but leaves m_bKeepSimulationVisible unchanged, so a later
        /// DoShowSimu can bring it back.
        /// </summary>
        private void DoHideSimu(object sender, EventArgs e)
        {
            if (m_bKeepSimulationVisible)
            {
                Smu_Monitor.Visible = false;
                Smu_Monitor.RefreshEnabled = false;
                CustomApi.Fbr_FunctionKey.Button["GraphAdjust"].Enabled = false;
            }
        }
        #endregion
        #region init dic for packages ...

        /// <summary>
        /// Hides the current panel, then shows the panel for m_nMonDataCurPage. GcodeState clears
        /// ActivePanel and hides axis loading, and MonData shows Scr_MonSubData. SpindleInfo shows
        /// axis loading on ARM serial servo and then Scr_SpindleInfo, which ends up as ActivePanel.
        /// </summary>
        private void SwitchSubDataPage()
        {
            if (ActivePanel != null)
            {
                setScreenHide(ActivePanel);
            }
            switch (m_nMonDataCurPage)
            {
                case (int)MonDataPageNum.GcodeState:
                    ActivePanel = null;
                    if(Scr_AxisLoadingRate != null) setScreenHide(Scr_AxisLoadingRate);
                    SetChildFocus();
                    break;
                case (int)MonDataPageNum.MonData:
                    ActivePanel = Scr_MonSubData;
                    if (Scr_AxisLoadingRate != null)
                    {
                        setScreenHide(Scr_AxisLoadingRate);
                    }
                    setScreenShow(ActivePanel);
                    break;
                case (int)MonDataPageNum.SpindleInfo:
                    ShowAxisLoadingRate();
                    ActivePanel = Scr_SpindleInfo;
                    setScreenShow(ActivePanel);
                    break;
            }
        }

        /// <summary>
        /// Does nothing unless Scr_AxisLoadingRate exists (bARMSerialServo); otherwise it refreshes
        /// the panel's rows before showing it.
        /// </summary>
        private void ShowAxisLoadingRate()
        {
            if (bARMSerialServo == false) return;
            ActivePanel = Scr_AxisLoadingRate;
            UpdateAxisLoadingRateBoxInfo();
            setScreenShow(ActivePanel);
        }

        /// <summary>
        /// Copies the axis IDs shown on the coordinate page into the loading-rate rows and pads
        /// with 0. With 4 rows and axes 1, 2, 3 the result is 1, 2, 3, 0, and axes beyond the row
        /// count are left out. nAxisID must hold at least MaxLoadBoxRow entries.
        /// </summary>
        private void GetDisplayAxisInfo(int[] nAxisID)
        {
            int nMaxRows = Scr_AxisLoadingRate.MaxLoadBoxRow;
            int[] xx = OCB_MonCoord.GetDisplayAxisID(0);
            int nMaxDisplayRows = xx.Length;
            for (int i = 0; i < nMaxRows; i++)
            {
                if (i < nMaxDisplayRows)
                {
                    nAxisID[i] = xx[i];
                }
                else
                {
                    nAxisID[i] = 0;
                }
            }
        }

        private void UpdateAxisLoadingRateBoxInfo()
        {
            int[] nAxisID = new int[Scr_AxisLoadingRate.MaxLoadBoxRow];
            GetDisplayAxisInfo(nAxisID);
            Scr_AxisLoadingRate.UpdateAxisLoadingRateBoxRows(nAxisID);
        }

        /// <summary>
        /// Dispatches a named action to its handler; names not in FenuDoAction are ignored here.
        /// The active sub-panel receives every action as well, whether or not it matched.
        /// </summary>
        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            try
            {
                FenuDoAction[e.Action].Invoke(sender, e);
            }
            catch (KeyNotFoundException) { }

            if (ActivePanel != null)
            {
                ActivePanel.ProcessAction(sender, e);
            }
        }

        /// <summary>
        /// Return while the simulation has focus and no panel is open ends zoom work and moves
        /// focus back. F9 opens the parameter help when the sub-data panel is visible, and the run
        /// help otherwise. Page Down and Page Up scroll the coordinate page and, on ARM serial
        /// servo, refresh the loading-rate rows to match the newly shown axes.
        /// </summary>
        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {
            if ((ActivePanel == null) && (e.KeyCode == Keys.Return) && Smu_Monitor.Focused)
            {
                bSimuWork = false;
                SetChildFocus();
                return;
            }
            if (e.KeyData == (Keys.F9))
            {

                if (this.Scr_MonSubData.Visible == true) {
                  RaiseShowHelp(this, new ScreenBase.CncHelpEventArgs("HelpRunParam.htm",""));
                } else {
                  RaiseShowHelp(this, new ScreenBase.CncHelpEventArgs("HelpRun.htm", ""));
                }
            }
            if (e.KeyCode == Keys.Next)
            {
                OCB_MonCoord.CoordBoxPageDown();
                if (bARMSerialServo)
                {
                    UpdateAxisLoadingRateBoxInfo();
                }
            }
            if (e.KeyCode == Keys.Prior)
            {
                OCB_MonCoord.CoordBoxPageUp();
                if (bARMSerialServo)
                {
                    UpdateAxisLoadingRateBoxInfo();
                }
            }
        }
        #endregion

    }
}

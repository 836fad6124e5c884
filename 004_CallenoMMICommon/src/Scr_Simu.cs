/*
 * Shows a graphic simulation of the NC program currently being edited. The screen holds a
 * simulation view, a coordinate browser panel, a read-only program text box that follows the
 * simulated line, a margin label, a line-info label and an alarm list. InitComponent creates and
 * wires the controls once. On_Show loads the program, sets the start line, line offset, object
 * margin, draw range and unit mode, then plays; On_Hide aborts and stops refreshing. While the
 * screen is shown, a 100 ms timer copies the view's line number and positions into the text box,
 * coordinate panel and label, and menu actions call step, continue, zoom, reset and abort on the
 * view.
 */
using System;
using System.Text;
using System.Drawing;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System.Windows.Forms;
using Calleno.MMICommon;

using Calleno.MMICommon.Tools;
using Calleno.MMICommon.OBControl;

namespace Calleno.MMICommon
{
    public class Scr_Simu : ScreenBase
    {
        OCLabel OCL_Margin;
        OCLabel OCL_SimuLineData;
        OCLabel OCL_AlarmTitle;

        OCSimuView Smu_Simulation;
        OB_Extension OCB_SimuCoord;
        OCText OCT_SimuProg;
        ListBox Lst_SimuAlarm;

        Timer tmr_100ms;
        /// <summary>
        /// Program line where the simulated section starts. It is set only in the axis-group branch
        /// of SetSimuParamAndPlay and is 0 until then; the timer subtracts it from the view's line
        /// number.
        /// </summary>
        int m_SimuStartLineNo = new int() ;

        public override void SetChildFocus()
        {
            Smu_Simulation.Focus();
        }

        /// <summary>
        /// Copies both location and size from the panel, so the screen covers the panel within
        /// their shared parent.
        /// </summary>
        public void SiblingPanelLearning(Panel LearnPanel)
        {
            this.Location = LearnPanel.Location;
            this.Size = LearnPanel.Size;
        }

        /// <summary>
        /// Copies only the panel's size and places the screen at the origin of its parent instead
        /// of at the panel's location.
        /// </summary>
        public void ParentPanelLearning(Panel LearnPanel)
        {
            this.Location = ReLayout.Point(0, 0);
            this.Size = LearnPanel.Size;
        }

        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {
            // Only F9 is handled, and it requests the simulation help page; every other key is
            // ignored here.
            switch (e.KeyData)
            {
                case Keys.F9:
                    this.RaiseShowHelp(this, new CncHelpEventArgs("HelpSimulation.htm", ""));
                    break;
                default:
                    break;
            }
        }

        public override void On_Load(object sender, EventArgs e)
        {
            // Load coordinate value part
            OCB_SimuCoord.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\SimuCoord.xml"), true);

            // The layout pass runs here, after the coordinate page has loaded, because
            // InitComponent leaves most controls without a size or position.
            OnResize(e);
        }

        public override void On_Show(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            // The timer and both refresh flags are on only between On_Show and On_Hide, so line
            // and coordinate updates stop while the screen is hidden. The program is reloaded and
            // the run restarted on every show, not only the first.
            tmr_100ms.Enabled = true;
            this.OCL_AlarmTitle.Text = ResMap.Lookup(@"MMI::Simu::AlarmList");
            OCB_SimuCoord.UpdateCoordData(true);

            OCB_SimuCoord.RefreshEnabled = true;
            Smu_Simulation.RefreshEnabled = true;

            SetSimuParamAndPlay();
        }

        public override void On_Hide(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            tmr_100ms.Enabled = false;
            Smu_Simulation.Abort();
            OCB_SimuCoord.UpdateCoordData(false);

            OCB_SimuCoord.RefreshEnabled = false;
            Smu_Simulation.RefreshEnabled = false;
        }

        public Scr_Simu()
        {
            CreateScreen();
            PreLoad();
        }

        public override void InitComponent()
        {
            // Returns early when isLoaded is already true, so controls, event handlers and the
            // timer handler are not created or attached twice.
            if (isLoaded)
                return;

            OCL_Margin = new OCLabel();
            OCL_SimuLineData = new OCLabel();
            OCL_AlarmTitle = new OCLabel();
            
            Smu_Simulation = new OCSimuView();
            OCB_SimuCoord = new OB_Extension();
            OCT_SimuProg = new OCText();
            Lst_SimuAlarm = new ListBox();
            tmr_100ms = new Timer();

            OCL_Margin.BorderStyle = BorderStyle.Fixed3D;
            OCL_Margin.Font = new Font(MMIConfig.DefAppFontType, 10 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            OCL_SimuLineData.BorderStyle = BorderStyle.Fixed3D;
            OCL_SimuLineData.Font = new Font(MMIConfig.DefAppFontType, 12 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            // This later font assignment replaces the 12-point one, so the label ends up at 10
            // points times ScreenStretch.
            OCL_SimuLineData.Font = new Font(MMIConfig.DefAppFontType, 10 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);

            Smu_Simulation.BorderStyle = BorderStyle.Fixed3D;
            // OnComplete fills the margin label, and OnAlarm refills the alarm list from the
            // view's alarm dump.
            Smu_Simulation.OnComplete += new EventHandler(Smu_Simulation_OnComplete);
            Smu_Simulation.OnAlarm += new EventHandler(Smu_Simulation_OnAlarm);
            Smu_Simulation.RefreshEnabled = false;
            Smu_Simulation.BackColor = MMIConfig.SimulationBackColor;

            // Note: Init OCB_SimuCoord
            AddBrowserControlIntoScreen(OCB_SimuCoord);
            OCB_SimuCoord.HStretch = ReLayout.HStretch;
            OCB_SimuCoord.VStretch = ReLayout.VStretch;
            OCB_SimuCoord.BorderStyle = BorderStyle.Fixed3D;
            OCB_SimuCoord.RefreshEnabled = false;

            OCT_SimuProg.Font = new Font(MMIConfig.ProgFontType, MMIConfig.ScrParam_ProgFontSize * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            OCT_SimuProg.BorderStyle = BorderStyle.Fixed3D;
            OCT_SimuProg.BackColor = MMIConfig.Simu_SimuProgBackColor;
            OCT_SimuProg.ForeColor = MMIConfig.Simu_SimuProgForeColor;

            // This placement is provisional, because OnResize recomputes the alarm list's location
            // and size from the client rectangle.
            Lst_SimuAlarm.Location = new Point(0, (Height - 80));
            Lst_SimuAlarm.Size = new Size(Width * 2 / 3 - 30, 80);
            Lst_SimuAlarm.Font = new Font(MMIConfig.DefAppFontType, 12 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            Lst_SimuAlarm.BackColor = MMIConfig.Simu_SimuAlarmBackColor;
            Lst_SimuAlarm.ForeColor = MMIConfig.Simu_SimuAlarmForeColor;

            tmr_100ms.Enabled = false;
            tmr_100ms.Interval = 100;
            tmr_100ms.Tick +=new EventHandler(tmr_100ms_Tick);

            this.Controls.Add(Smu_Simulation);
            this.Controls.Add(OCT_SimuProg);
            this.Controls.Add(Lst_SimuAlarm);

            this.Controls.Add(OCL_Margin);
            this.Controls.Add(OCL_SimuLineData);
            this.Controls.Add(OCL_AlarmTitle);

            // On_Load needs OCB_SimuCoord to exist, so it runs only after every control has been
            // created.
            On_Load(this, null);
        }

        void CreateScreen()
        {
            this.ClientSize = ReLayout.Size(724, 410);

            ScreenName = "Scr_Simu";

            // Binds action names to handlers. Every handler except SwitchSimuScr does nothing
            // while the view is still null.
            AddAction("ShowMenuSimulation", SwitchSimuScr);
            AddAction("DoStep", DoStep);
            AddAction("DoContinue", DoContinue);
            AddAction("DoZoom", DoZoom);
            AddAction("DoReset", DoReset);
            AddAction("DoAbort", DoAbort);
        }

        void SwitchSimuScr(object sender, EventArgs e)
        {
            this.RaiseSwitchScreen(this, false);
        }

        void DoStep(object sender, EventArgs e)
        {
            if (this.Smu_Simulation != null)
            {
                this.Smu_Simulation.Step();
            }
        }

        void DoContinue(object sender, EventArgs e)
        {
            if (this.Smu_Simulation != null)
            {
                // The grid unit is read again before Play. A zero in Cnc.State[13] selects
                // millimetres and any other value selects inches, the same rule
                // SetSimuParamAndPlay uses.
                int state = Cnc.State[13];
                if (state == 0)
                {
                    Smu_Simulation.GridUnitMode = OCSimuView.EGridUnitMode.MM;
                }
                else
                {
                    Smu_Simulation.GridUnitMode = OCSimuView.EGridUnitMode.Inch;
                }
                this.Smu_Simulation.Play();
            }
        }

        void DoZoom(object sender, EventArgs e)
        {
            if (this.Smu_Simulation != null)
            {
                this.Smu_Simulation.ToggleZoomFrame();
            }
        }

        void DoReset(object sender, EventArgs e)
        {
            if (this.Smu_Simulation != null)
            {
                this.Smu_Simulation.CancelZoom();
            }
        }

        void DoAbort(object sender, EventArgs e)
        {
            if (this.Smu_Simulation != null)
            {
                this.Smu_Simulation.Abort();
            }
        }

        protected override void OnResize(EventArgs e)
        {
            // Every control is null-checked, because setting ClientSize in CreateScreen can
            // trigger a resize before InitComponent creates them. Example with a 724 by 410
            // rectangle at the origin and ScreenStretch 1: the view is 452 wide (724*2/3 = 482,
            // minus 30) and 280 high, at y 20. The coordinate panel starts at x 452 and is 271 by
            // 193 ((410-24)/2). The alarm list sits at y 320 and is 452 by 90.
            Rectangle rect = base.GetClientRect();

            if (OCL_Margin != null)
            {
                // The line-data label takes the rightmost 200 scaled pixels of the top row, and
                // the margin label fills the rest of the row to its left.
                OCL_Margin.Location = new Point(rect.X, rect.Y);
                OCL_Margin.Size = new Size(rect.Width - (int)(200 * MMIConfig.ScreenStretch), (int)(20 * MMIConfig.ScreenStretch));
            }

            if (OCL_SimuLineData != null)
            {
                OCL_SimuLineData.Location = new Point(rect.Width - (int)(200 * MMIConfig.ScreenStretch), rect.Y);
                OCL_SimuLineData.Size = ReLayout.Size(200, 20);
            }

            if (OCL_AlarmTitle != null)
            {
                OCL_AlarmTitle.Location = new Point(rect.X, 
                                                      rect.Height - (int) (107 * MMIConfig.ScreenStretch));

                OCL_AlarmTitle.Size = ReLayout.Size(200,20);
            }

            if (Smu_Simulation != null)
            {
                Smu_Simulation.Location = new Point(rect.X, rect.Y + (int)(20 * MMIConfig.ScreenStretch));
                Smu_Simulation.Size     = new Size(rect.Width * 2 / 3 - (int)(30 * MMIConfig.ScreenStretch)
                                                , rect.Height-(int)(130 * MMIConfig.ScreenStretch));
            }

            if (OCB_SimuCoord != null)
            {
                OCB_SimuCoord.Location = new Point(rect.Width * 2 / 3 - (int)(30 * MMIConfig.ScreenStretch)
                                                    , rect.Y + (int)(20 * MMIConfig.ScreenStretch));

                OCB_SimuCoord.Size     = new Size(rect.Width / 3 + (int)(30 * MMIConfig.ScreenStretch)
                                                    , (rect.Height - (int)(24 * MMIConfig.ScreenStretch)) / 2);

            }

            if (OCT_SimuProg != null)
            {
                // The program box's vertical position is measured from an absolute 20 rather than
                // rect.Y. It also starts one scaled pixel to the right of the coordinate panel's
                // left edge (29 against 30), giving 453, 215 and a size of 270 by 195 in the
                // example above.
                OCT_SimuProg.Location = new Point(rect.Width * 2 / 3 - (int)(29 * MMIConfig.ScreenStretch)
                                                        , (int)(20 * MMIConfig.ScreenStretch)+((rect.Height - (int)(20 * MMIConfig.ScreenStretch)) / 2));

                OCT_SimuProg.Size     = new Size(rect.Width / 3 + (int)(29 * MMIConfig.ScreenStretch)
                                                        , (rect.Height - (int)(20 * MMIConfig.ScreenStretch)) / 2);
            }

            if (Lst_SimuAlarm != null)
            {
                Lst_SimuAlarm.Location = new Point(rect.X, 
                                                    rect.Height - (int)(90 * MMIConfig.ScreenStretch));
                Lst_SimuAlarm.Size = new Size(rect.Width * 2 / 3 - (int)(30 * MMIConfig.ScreenStretch)
                                                , (int)(90 * MMIConfig.ScreenStretch));
            }

            base.OnResize(e);
        }

        void ShowHelp(object sender, CncHelpEventArgs e)
        {
            this.RaiseShowHelp(this, e);
        }

        void tmr_100ms_Tick(object sender, EventArgs e)
        {
            if (Smu_Simulation.LineNo > m_SimuStartLineNo)
            {
                this.OCT_SimuProg.LineNo = Smu_Simulation.LineNo - m_SimuStartLineNo - 1;
                // Sixteen position values are copied out of the view into a new array, which is
                // passed to the coordinate panel under the key "11".
                int[] SimuPosition = new int[16];

                for (int index = 0; index < 16; index++)
                {
                    SimuPosition[index] = Smu_Simulation.Position[index];
                }

                OCB_SimuCoord.UpdateDefineCoordValue(
                    "11",
                    SimuPosition);

                if (Machine.isEnableAxesGroup)
                {
                    // In group mode the label shows the main program, the group ID and the line
                    // relative to the start line. Otherwise it shows the view's raw line number.
                    OCL_SimuLineData.Text = " :" + Smu_Simulation.MainProgram + ",$" + Smu_Simulation.GroupID + " L" +(Smu_Simulation.LineNo - m_SimuStartLineNo);
                }
                else
                {
                    OCL_SimuLineData.Text = " :" + Smu_Simulation.MainProgram + " L" + Smu_Simulation.LineNo;
                }
            }
            else
            {
                this.OCT_SimuProg.LineNo = 0;
            }
        }

        public void PutHint(object sender, HintEventArgs e)
        {
            this.RaisePutHint(this, e);
        }

        void Smu_Simulation_OnAlarm(object sender, EventArgs e)
        {
            RefreshSimulationAlarm();
        }

        void Smu_Simulation_OnComplete(object sender, EventArgs e)
        {
            // Each axis is shown as (max, min), read from the view's ObjectMargin once the run
            // completes.
            OCL_Margin.Text = "X=(" + Smu_Simulation.ObjectMargin.Xmax +
                                ", " + Smu_Simulation.ObjectMargin.Xmin +
                                ") Y=(" + Smu_Simulation.ObjectMargin.Ymax +
                                ", " + Smu_Simulation.ObjectMargin.Ymin +
                                ") Z=(" + Smu_Simulation.ObjectMargin.Zmax +
                                ", " + Smu_Simulation.ObjectMargin.Zmin +
                                ")";
        }

        void SetSimuParamAndPlay()
        {
            // Note: Set Line offset, Update Simu Program TextBox
            int iLineOffset = 1;
            int iStartLineNumber = 0;
            string strPath = Paths.CncDir.NC + "\\" + Cnc.EditProgramName;

            // Alarms from the previous run are cleared before the new run starts.
            Lst_SimuAlarm.Items.Clear();
            OCT_SimuProg.OpMode = OCText.EOpMode.ReadOnly;

            try
            {
                if (Machine.isEnableAxesGroup)
                {
                    if (ScreenVar.ScrTxEditorFocus == 1) 
                    {
                        OCT_SimuProg.LoadFile(strPath, "BOF", "$2");
                    }
                    else
                    {
                        OCT_SimuProg.LoadFile(strPath, "$2", "EOF");
                        iStartLineNumber = NcFile.GetAxisGroupStartLineNo(strPath, "$2");
                        iLineOffset = 2;
                    }
                    m_SimuStartLineNo = iStartLineNumber;
                    iStartLineNumber++;
                }
                else
                {
                    OCT_SimuProg.LoadFile(strPath);
                }
            }
            catch (Exception exIO)
            {
                // A load failure is reported but does not end the method. The simulation is still
                // configured and played with the values set so far.
                ShowMessageBox.Show(exIO.Message + strPath, ResMap.Lookup("MMI::Simu::SimuGraph"));
            }

            Smu_Simulation.StartLineNumber = iStartLineNumber;

            ComponentApi.SetSimulationInfo(this.Smu_Simulation,
                                            OCSimuView.EOpMode.Normal,
                                            Cnc.EditProgramName,
                                            iLineOffset);        

            OCSimuView.TObjectMargin tObjectMargin;
            tObjectMargin.Xmin = Convert.ToDouble(Cnc.RegistryVar[4033]);
            tObjectMargin.Ymin = Convert.ToDouble(Cnc.RegistryVar[4034]);
            tObjectMargin.Zmin = Convert.ToDouble(Cnc.RegistryVar[4035]);
            tObjectMargin.Xmax = Convert.ToDouble(Cnc.RegistryVar[4036]);
            tObjectMargin.Ymax = Convert.ToDouble(Cnc.RegistryVar[4037]);
            tObjectMargin.Zmax = Convert.ToDouble(Cnc.RegistryVar[4038]);

            SetSimuDrawRange();

            int nUnitMode = Cnc.State[13];
            if (nUnitMode == 0)
            {
                Smu_Simulation.GridUnitMode = OCSimuView.EGridUnitMode.MM;
            }
            else
            {
                Smu_Simulation.GridUnitMode = OCSimuView.EGridUnitMode.Inch;
            }

            this.Smu_Simulation.Play(tObjectMargin);
        }

        void SetSimuDrawRange()
        {
            // Each string either starts with N and a number, which fills the X (or Y) slot, or is
            // a plain number, which fills the Z (or A) slot. For example, "N3" sets nAxisX to 3,
            // while "5" sets nAxisZ to 5. An empty string, or one that fails to parse, leaves its
            // slot at -1.
            string strXMark = Cnc.RegistryVar.GetString(4004);
            string strYMark = Cnc.RegistryVar.GetString(4006);

            int nAxisX = -1;
            int nAxisY = -1;
            int nAxisZ = -1;
            int nAxisA = -1;

            if (strXMark.Length > 0)
            {
                char ch = strXMark[0];
                if (ch == 'N')
                {
                    try
                    {
                        nAxisX = System.Convert.ToInt32(strXMark.Substring(1));
                    }
                    catch{}
                }
                else
                {
                    try
                    {
                        nAxisZ = System.Convert.ToInt32(strXMark);
                    }
                    catch { }
                }
            }

            if (strYMark.Length > 0)
            {
                char ch = strYMark[0];
                if (ch == 'N')
                {
                    try
                    {
                        nAxisY = System.Convert.ToInt32(strYMark.Substring(1));
                    }
                    catch{}
                }
                else
                {
                    try
                    {
                        nAxisA = System.Convert.ToInt32(strYMark);
                    }
                    catch{}
                }
            }

            Smu_Simulation.SetDrawRange(nAxisX, nAxisY, nAxisZ, nAxisA);
        }

        void RefreshSimulationAlarm()
        {
            // Display Historical Alarm
            try
            {
                // The list is cleared before the null check, so a null dump leaves it empty.
                // Inserting each entry at index 0 reverses the order, which puts the last dumped
                // alarm at the top.
                Calleno.OpenCNC.TAlarmInfo[] tHisAlarm = Smu_Simulation.Alarm.Dump();
                Lst_SimuAlarm.Items.Clear();
                if (null == tHisAlarm)
                {
                    return;
                }

                for (int i = 0; i < tHisAlarm.Length; ++i)
                {
                    Lst_SimuAlarm.Items.Insert(0, MMIApi.AlarmInfo(false, tHisAlarm[i]));
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show("Error: ScrAlarm => RefreshHistoryAlarm" + ex.Message);
            }
        }
    }
}

/*
 * Exercises the serial servo screens of the CNC front end from end to end. A shared fixture
 * derived from the monitor fixture sets up the drive parameters and undoes them on dispose. Each
 * test triggers the background form's soft-key handler with action strings and pumps the message
 * loop. It then checks page properties, drive registers read through ReadData, CNC parameters and
 * PLC registers. Private members are reached by reflection. The tests share machine state, so the
 * constructor clears recorded message boxes, resets the dialog answer to OK and returns to the
 * machine menu before every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Dialog;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using CncMon;
using Xunit;

// Jobs 46-51 (serial servo): FrmBackgnd built as Main builds it on a machine with Calleno drives on ports 1 and 3
// (X, Z) and a Yaskawa drive on port 2 (Y), driven by the action strings of its soft keys.
public class SerialServoTests : IClassFixture<SerialServoTests.Mon>
{
    public class Mon : CncMonTests.Mon
    {
        /// <summary>
        /// Drives(1) is hooked into BeforeStart, and Drives(0) runs only after base.Dispose, so the
        /// parameters are put back once the monitor has shut down.
        /// </summary>
        public Mon() : base(Cnc.Param[3], 40) { }
        protected override void BeforeStart() { Drives(1); }
        public override void Dispose() { base.Dispose(); Drives(0); }
    }

    // Drives on ports 1..3 (Pr3241.. vendor) of the axes X, Y, Z (Pr21..), X with an absolute encoder (Pr261),
    // a Calleno spindle drive on port 4 (axis A, spindle 1: Pr124), one serial PLC axis (Pr3250).
    static readonly int[] others = new int[13];
    /// <summary>
    /// Pass 1 to install the drives and 0 to undo them. With 1, each of Param[24..36] is saved into
    /// others and then zeroed. The vendor codes, the spindle flag (124), the absolute-encoder flag
    /// (261) and the PLC-axis flag (3250) are then set. With 0, the saved values are written back
    /// and every flag and code becomes 0.
    /// </summary>
    static void Drives(int on)
    {
        for (int i = 0; i < 13; i++)
        {
            if (on == 1) others[i] = Cnc.Param[24 + i];
            Cnc.Param[24 + i] = on == 1 ? 0 : others[i];
        }
        Cnc.Param[3241] = 2000 * on;
        Cnc.Param[3242] = 1000 * on;
        Cnc.Param[3243] = 2000 * on;
        Cnc.Param[3244] = 2000 * on;
        Cnc.Param[124] = on;
        // The loop has just zeroed Param[24], so it is set afterwards; the spindle adjustment keys
        // depend on it being 4 (see the last test).
        if (on == 1) Cnc.Param[24] = 4;
        Cnc.Param[261] = on;
        Cnc.Param[3250] = on;
        // Re-initialises the serial servo layer so it picks up the new parameters; the tests that
        // toggle Param[261] or Param[24] do the same after each change.
        Machine.SerialServo.Initialize();
    }

    /// <summary>
    /// Lets reflection reach the private handlers and fields of FrmBackgnd, OCBrowser and the
    /// screens as well as public ones.
    /// </summary>
    const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
    readonly Mon mon;
    public SerialServoTests(Mon m) { mon = m; mon.Boxes.Clear(); mon.Answer = DialogResult.OK; Do("FENULINKTO_main;ShowMenuMachine"); }

    /// <summary>
    /// Runs the WinForms message loop every 50 ms until done is true or max rounds pass (about 5 s
    /// at the default of 100). It never fails on a timeout; the assertions that follow decide.
    /// </summary>
    static void Pump(Func<bool> done, int max = 100)
    {
        for (int i = 0; i < max && !done(); i++) { Application.DoEvents(); Thread.Sleep(50); }
    }
    void Do(string action)
    {
        // The whole string, semicolon-separated actions included, goes to the handler as one
        // ActionEventArgs, with the form as the sender.
        typeof(FrmBackgnd).GetMethod("Fbr_FunctionKey_DoAction", Any).Invoke(mon.F, new object[] { mon.F, new ActionEventArgs(action) });
        // A fixed four rounds (about 200 ms) so the screen can react before the next check.
        Pump(() => false, 4);
    }
    static ScreenBase Shown { get { return ScreenManager.ActiveScreen; } }
    static OCBrowser Page
    {
        // Returns the first field of the active screen whose type is an OCBrowser, in the order
        // GetFields lists them.
        get { return (OCBrowser)Shown.GetType().GetFields(Any).First(f => typeof(OCBrowser).IsAssignableFrom(f.FieldType)).GetValue(Shown); }
    }
    /// <summary>
    /// Acts as the operator would: puts the text in the background input box, focuses the cell and
    /// requests the edit. Pass a popup's browser as p to edit outside the active page.
    /// </summary>
    void Enter(string field, string text, OCBrowser p = null)
    {
        var bg = (OCBrowser)typeof(FrmBackgnd).GetField("OCB_Backgnd", Any).GetValue(mon.F);
        bg.ComponentProperty["Inl_Inputbox.Value"] = text;
        p = p ?? Page;
        p.SetFocusTo(field);
        typeof(OCBrowser).GetMethod("RequestEdit", Any).Invoke(p, new object[] { p.Component[field] });
        Pump(() => false, 4);
    }
    OCFenuBar Bar { get { return (OCFenuBar)typeof(FrmBackgnd).GetField("Fbr_FunctionKey", Any).GetValue(mon.F); } }
    string Fenu { get { return Bar.ActiveFenu; } }
    // The text of a cell of the page as the operator reads it: none when it has its background's colour.
    static string Seen(string cell)
    {
        Control c = Field(Page.Component[cell], "Ctl");
        // Compares ARGB values, so a cell painted in its background colour reads as "" even though
        // its Text is set.
        return c.ForeColor.ToArgb() == c.BackColor.ToArgb() ? "" : c.Text;
    }
    static void Key(int n) { ProgramRunTests.Key(n); }
    // Param. > Next > Next > Servo > Auto tune, the axis picked (the first one is shown first), Next.
    void Wizard(int axis)
    {
        Key(7); Key(8); Key(8);
        // The tuning key can stay disabled for a while after the menu opens, so the wizard waits
        // up to 100 rounds for it before pressing on.
        Pump(() => Bar.Button["ParameterNext2.SerialTunning"].Enabled);
        Key(1); Key(3);
        Assert.Equal("ST_AutoTuning_Home", Fenu);
        // Zero leaves the picker on its first entry. Wizard(1) leads to ST_AutoTuning_Limit,
        // whereas Wizard(0) goes straight to the mode page.
        if (axis > 0) Page.ComponentValue["Param1"] = axis;
        Key(1);
    }
    /// <summary>
    /// Reads a private instance field by name. The result is dynamic, so callers can chain or
    /// assign it without casts.
    /// </summary>
    static dynamic Field(object o, string name) { return o.GetType().GetField(name, Any).GetValue(o); }
    /// <summary>
    /// v starts at 0, so the result is 0 unless ReadData writes it; sub picks the sub-index (48 is
    /// used for register 0x4000).
    /// </summary>
    static int Drive(int port, int index, int sub = 0)
    {
        int v = 0;
        Machine.SerialServo.ReadData(port, index, sub, ref v);
        return v;
    }

    [Fact]
    public void J46_GainWrittenOnTheTuningPageReachesTheDriveAndTheCncKp()
    {
        // Opens the tuning screen and switches it to the port-1 drive family in one action string.
        Do("DoShowSerialTuningSetting;DoSwitchCALLENO");
        Assert.IsType<Scr_SerialTunning>(Shown);
        Assert.Equal("P2-01", Page.ComponentProperty["ParamGrid.Lab_ParamNo[1].Caption"]);
        // Entering 120 in the first row's cell must reach drive register 0x2201, stay shown on the
        // page and land in CNC parameter 181.
        Enter("ParamGrid.Inp_AxisParam_1[1]", "120");
        Assert.Equal(120, Drive(1, 0x2201));
        Assert.Equal("120", Page.ComponentProperty["ParamGrid.Inp_AxisParam_1[1].Value"]);
        Assert.Equal(120, Cnc.Param[181]);
    }

    [Fact]
    public void Rules_TuningPageAndPopupRefuseAGainOutsideTheDriveRange()
    {
        // The drive is preset to 90, so a refused value can be seen: the register stays at 90.
        Machine.SerialServo.WriteData(1, 0x2201, 0, 90);
        Do("DoShowSerialTuningSetting;DoSwitchCALLENO");
        Enter("ParamGrid.Inp_AxisParam_1[1]", "5000");
        Assert.Equal(90, Drive(1, 0x2201));
        // The popup has its own browser nested inside the screen's Scr_PopupInput field, so Enter
        // is given that browser instead of Page.
        OCBrowser input = Field(Field(Shown, "Scr_PopupInput"), "OCB_Input");
        foreach (string v in new[] { "5000", "150" })
        {
            Enter("ParamGrid.Inp_AxisParam_1[1]", "");
            Enter("Inp_Value", v, input);
            Key(1);
            // Comparing two booleans covers both rounds: 5000 must leave the register different
            // from 150, and 150 must set it to 150.
            Assert.Equal(v == "150", Drive(1, 0x2201) == 150);
        }
        Assert.Equal("SerialTunning", Fenu);
        // After the popup closes, the cell must read 150 as the operator sees it, and the key bar
        // must be back on SerialTunning.
        Assert.Equal("150", Seen("ParamGrid.Inp_AxisParam_1[1]"));
    }

    [Fact]
    public void J50_PlcAxisMonitorFollowsTheAxisToItsTarget()
    {
        // R7000 = 5000 must show in the monitor as "5.000". The second axis column stays empty
        // because only one PLC axis is configured.
        Cnc.PLC.RRegister[7000] = 5000;
        Cnc.PLC.RRegister[7001] = 100000;
        Do("DoShowSPLCADiagnostic");
        Assert.IsType<Scr_SerialPLCAxisDiag>(Shown);
        // The caption is refreshed over time, so the test waits up to 60 rounds (about 3 s) for
        // it.
        Pump(() => Page.ComponentProperty["MonitorGrid.Lab_SPLCAMonitor_1[11].Caption"] == "5.000", 60);
        Assert.Equal("5.000", Page.ComponentProperty["MonitorGrid.Lab_SPLCAMonitor_1[11].Caption"]);
        Assert.Equal("", Page.ComponentProperty["MonitorGrid.Lab_SPLCAMonitor_2[11].Caption"]);
    }

    [Fact]
    public void J50_PlcAxisParameterEnteredIsKeptInSerialParamDat()
    {
        Do("DoShowSPLCADiagnostic;DoShowSPLCAParam");
        Assert.IsType<Scr_SerialPLCAxisParam>(Shown);
        Enter("Grid.Inp_Value[3]", "250");
        Assert.Equal(250, SerialPLCAxis.Param[3]);
        // SerialParam.dat keeps index n at byte 28 + n*4, read as an Int32 with BitConverter: 28 +
        // 3*4 = 40 for index 3.
        Assert.Equal(250, BitConverter.ToInt32(File.ReadAllBytes("/DiskC/OpenCNC/Data/SerialParam.dat"), 28 + 3 * 4));
    }

    [Fact]
    public void SerialParamTableShowsAndWritesTheParametersOfEachDriveWithinTheirRange()
    {
        // Row 4 of the first device (X) is P2-01 and shows the drive's 90. Entering 5000 is
        // refused; 130 reaches register 0x2201 and parameter 181.
        Machine.SerialServo.WriteData(1, 0x2201, 0, 90);
        Do("DoShowSerialParam");
        Assert.Equal("X", Page.ComponentProperty["Lab_Device.Caption"]);
        Assert.Equal("P2-01", Page.ComponentProperty["Grid.Lab_No[4].Caption"]);
        Assert.Equal("90", Page.ComponentProperty["Grid.Inp_Value[4].Value"]);
        Enter("Grid.Inp_Value[4]", "5000");
        Assert.Equal(90, Drive(1, 0x2201));
        Enter("Grid.Inp_Value[4]", "130");
        Assert.Equal(130, Drive(1, 0x2201));
        Assert.Equal(130, Cnc.Param[181]);
        // The right arrow moves the table to the next device, whose first row is Pn0-00.
        Shown.ScreenKeyDown(null, new KeyEventArgs(Keys.Right));
        Assert.Equal("Pn0-00", Page.ComponentProperty["Grid.Lab_No[1].Caption"]);
    }

    /// <summary>
    /// Key opens a file dialog and its loop keeps running while Key waits. A 150 ms timer ticking
    /// in that loop finds the visible Frm_FileDialog, stops itself and hands it to set. The timer
    /// is disposed once Key returns.
    /// </summary>
    void With(Action<Frm_FileDialog> set, int key)
    {
        var t = new System.Windows.Forms.Timer { Interval = 150 };
        t.Tick += delegate { foreach (Frm_FileDialog d in Application.OpenForms.OfType<Frm_FileDialog>().Where(f => f.Visible).ToArray()) { t.Stop(); set(d); } };
        t.Start();
        Key(key);
        t.Dispose();
    }
    static void Ok(Frm_FileDialog d)
    {
        d.SelectedDirPath = @"\USBDisk";
        d.TxtFileName.Text = "TunningParam.zip";
        // Confirms the dialog with the path and name just set, as the operator's confirm would.
        typeof(Frm_FileDialog).GetMethod("ProcessInput", Any).Invoke(d, null);
    }

    [Fact]
    public void J46_DriveParametersAreBackedUpToUsbAndRestored()
    {
        // Removes any earlier backup, so File.Exists afterwards proves this run wrote it.
        File.Delete("/USBDisk/TunningParam.zip");
        Do("DoShowSerialTuningSetting;DoSwitchCALLENO");
        Machine.SerialServo.WriteData(1, 0x2202, 0, 77);
        With(Ok, 6);
        Assert.True(File.Exists("/USBDisk/TunningParam.zip"));
        // The register is changed to 5 after the backup, so reading 77 afterwards proves the
        // restore. CBit[36] is set because a restore is refused without it (see the next test).
        Machine.SerialServo.WriteData(1, 0x2202, 0, 5);
        Cnc.PLC.CBit[36] = 0xff;
        With(Ok, 7);
        Assert.Equal(77, Drive(1, 0x2202));
        Assert.Equal("77", Seen("ParamGrid.Inp_AxisParam_1[2]"));
        // A backup that can't be unpacked says so.
        File.WriteAllText("/USBDisk/TunningParam.zip", "not a zip");
        With(Ok, 7);
        Assert.Contains(mon.Boxes, b => b.Contains("UnZipFileFail"));
    }

    [Fact]
    public void Rules_RestoreIsRefusedUnlessEmergencyStopIsPressed()
    {
        Do("DoShowSerialTuningSetting");
        Cnc.PLC.CBit[36] = 0;
        Do("DoRestoreTunningParam");
        Assert.Contains(mon.Boxes, b => b.Contains("CheckEmergency"));
    }

    [Fact]
    public void J48_AbsoluteHomeIsSetForTheChosenAxis()
    {
        // The set-home confirmation is answered Yes. Axis 1 is first moved to 5000, so a 0 in
        // State[101] afterwards shows the home was taken.
        mon.Answer = DialogResult.Yes;
        Cnc.NcSetMachinePosition(1, 5000);
        Do("DoShowSerialTuningSetting;DoShowAbsHomeSet");
        Assert.IsType<Scr_AbsoluteSetting>(Shown);
        Assert.Equal("X", Page.ComponentProperty["Lab_Axis_1.Caption"]);
        Page.SetFocusTo("Btn_Status_1");
        Do("DoSetMachineHome");
        Assert.Equal(0, Cnc.State[101]);
        Assert.Contains("WaitSet", Page.ComponentProperty["Btn_Status_1.Caption"]);
    }

    [Fact]
    public void Rules_AbsHomeKeysAreOffWhenNoAxisHasAnAbsoluteEncoder()
    {
        Do("DoShowSerialTuningSetting;DoShowAbsHomeSet");
        // Turns the absolute encoder off and reinitialises. Then, while a short move runs, waits
        // up to 60 rounds for HomeSet to go off.
        Cnc.Param[261] = 0;
        Machine.SerialServo.Initialize();
        Cnc.ResetCNC();
        Cnc.ExecuteBlocks("G91 G01 X0.1 F600");
        Pump(() => !Bar.Button["HomeSet"].Enabled, 60);
        // The result is kept in a variable and asserted only after the encoder flag is restored,
        // so a failure still leaves the machine set up for the other tests.
        bool off = !Bar.Button["HomeSet"].Enabled && !Bar.Button["AbsoluteHomeSet"].Enabled;
        Cnc.Param[261] = 1;
        Machine.SerialServo.Initialize();
        // Waits for Idle and an enabled HomeSet, so the next test starts from a resting machine.
        Pump(() => Cnc.State.CncStatus == Cnc.ECncStatus.Idle && Bar.Button["HomeSet"].Enabled);
        Assert.True(off);
        Assert.True(Bar.Button["AbsoluteHomeSet"].Enabled);
    }

    [Fact]
    public void J49_DriveInformationListsEachConnectedDrive()
    {
        // Checks the info page's first column (axis X) and second column (axis Y) against the
        // identity values the drives on ports 1 and 2 report.
        Do("DoShowNormalAxisInfo");
        Assert.IsType<Scr_SerialServoInfo>(Shown);
        Assert.Equal("X", Page.ComponentProperty["Lab_AxisName_1.Caption"]);
        Assert.Equal("Y", Page.ComponentProperty["Lab_AxisName_2.Caption"]);
        Assert.Equal("2.05", Page.ComponentProperty["ParamGrid.Lab_AxisInfo_1[2].Caption"]);
        Assert.Equal("C1804001", Page.ComponentProperty["ParamGrid.Lab_AxisInfo_1[3].Caption"]);
        Assert.Equal("SGD7S-2R8A00A", Page.ComponentProperty["ParamGrid.Lab_AxisInfo_2[1].Caption"]);
        Assert.Equal("10000", Page.ComponentProperty["ParamGrid.Lab_AxisInfo_2[7].Caption"]);
    }

    [Fact]
    public void J47_AutoTuningStepsThroughTuningToTheResultAndStoresIt()
    {
        // Key 2 starts the tuning. Register 0x2217 must hold the chosen mode 1 and 0x4000 must be
        // non-zero while it runs.
        Wizard(0);
        Assert.Equal("ST_AutoTuning_Calleno_Mode", Fenu);
        Page.ComponentValue["Param2"] = 1;
        Key(2);
        Assert.Equal(1, Drive(1, 0x2217));
        Assert.NotEqual(0, Drive(1, 0x4000));
        Pump(() => Fenu == "ST_AutoTuning_Calleno_Result", 100);
        Assert.Equal("ST_AutoTuning_Calleno_Result", Fenu);
        // The result page shows 75 as the first word of P2-01. The same 75 must reach parameter
        // 181, and sub-index 48 of 0x4000 must read 1.
        Assert.StartsWith("75 ", Page.ComponentProperty["P2-01.Value"]);
        Assert.Equal(1, Drive(1, 0x4000, 48));
        Assert.Equal(75, Cnc.Param[181]);
        Key(3);
        Assert.Equal("SerialTunning", Fenu);
        Assert.IsType<Scr_SerialTunning>(Shown);
    }

    [Fact]
    public void J47_AdvancedModeProposesGainsFromTheBandwidthAndWritesThem()
    {
        Wizard(0);
        Do("DoSwitchAdvance");
        // A bandwidth of 50 must propose a gain of 500. DoSetParam then writes it to register
        // 0x2201 and parameter 181 alike.
        Page.ComponentValue["Param3"] = 50;
        Do("DoCalculateGain");
        Assert.Equal("500", Page.ComponentProperty["Param4.Value"]);
        Do("DoSetParam");
        Assert.Equal(500, Drive(1, 0x2201));
        Assert.Equal(500, Cnc.Param[181]);
    }

    [Fact]
    public void Rules_AutoTuningAbortSwitchesTheDriveFunctionOff()
    {
        Wizard(0);
        Do("DoNextStep");
        // While tuning runs 0x4000 is non-zero; aborting must bring it back to 0 and still show
        // the result page.
        Assert.NotEqual(0, Drive(1, 0x4000));
        Do("DoAbortAutoTuning");
        Assert.Equal(0, Drive(1, 0x4000));
        Assert.Equal("ST_AutoTuning_Calleno_Result", Fenu);
    }

    [Fact]
    public void Rules_AutoTuningStaysOnTheLimitStepUntilTheStrokeIsSet()
    {
        Wizard(1);
        Assert.Equal("ST_AutoTuning_Limit", Fenu);
        // Both limits are taken at the same position, so the stroke is zero and DoNextStep stays
        // on the limit page.
        Do("DoSetLimit1;DoSetLimit2;DoNextStep");
        Assert.Equal("ST_AutoTuning_Limit", Fenu);
        // Moves axis 2 by 50000 from its current position and pumps so the page sees it. The
        // second limit then gives a stroke and the wizard moves on. Two DoPrevStep calls lead back
        // to the home page.
        Cnc.NcSetMachinePosition(2, Cnc.State[102] + 50000);
        Pump(() => false, 10);
        Do("DoSetLimit2;DoNextStep");
        Assert.Equal("ST_AutoTuning_Mode", Fenu);
        Do("DoPrevStep;DoPrevStep");
        Assert.Equal("ST_AutoTuning_Home", Fenu);
    }

    [Fact]
    public void J51_BallBarAdjustmentRunsItsProgramAndDrawsTheCircle()
    {
        Cnc.ResetCNC();
        Do("DoShowAdjust;DoShowBallBarAdjust;DoGenerateAdjustCode");
        // The generated program lives in the first visible ListBox of the page.
        ListBox code = Page.Controls.OfType<ListBox>().First(l => l.Visible);
        Assert.Contains("G2 X0 Y0 I-10 J0 F3000", code.Items.Cast<string>());
        // X is recorded before the run; the circle program must bring it back to the same position
        // once the CNC is Idle.
        int x0 = Cnc.State[101];
        Do("DoExecuteAdjustment");
        object bb = Field(Shown, "m_BallBarAdjustDisplay");
        // The graph may take a while to appear, so the test waits up to 200 rounds, then expects
        // exactly one curve with more than 10 points.
        Pump(() => Field(bb, "m_OCGraph").Visible, 200);
        var curve = ((List<OCCurve>)Field(Field(bb, "m_OCGraph"), "m_Curves")).Single();
        Assert.True(curve.DataPoints.Count > 10);
        Pump(() => Cnc.State.CncStatus == Cnc.ECncStatus.Idle);
        Assert.Equal(x0, Cnc.State[101]);
        Assert.DoesNotContain(mon.Boxes, b => b.Contains("UnExpectedFail"));
    }

    [Fact]
    public void Rules_AdjustmentAbortStopsTheProgram()
    {
        Cnc.ResetCNC();
        Do("DoShowAdjust;DoShowBallBarAdjust;DoGenerateAdjustCode;DoExecuteAdjustment");
        // The program must still be running when DoAbortExecution arrives; otherwise the abort
        // would test nothing.
        Assert.NotEqual(Cnc.ECncStatus.Idle, Cnc.State.CncStatus);
        Do("DoAbortExecution");
        Pump(() => mon.Boxes.Any(b => b.Contains("UserAbort")), 40);
        Assert.Equal(Cnc.ECncStatus.Idle, Cnc.State.CncStatus);
        Assert.Contains(mon.Boxes, b => b.Contains("UserAbort"));
    }

    // Shows the spindle adjustment, sets its inputs, generates and runs the program; the result labels once shown.
    string[] Adjust(string show, params string[] inputs)
    {
        Cnc.ResetCNC();
        Do("DoShowAdjust;" + show);
        for (int i = 0; i < inputs.Length; i += 2) Page.ComponentProperty["Inp_Section3_" + inputs[i] + ".Value"] = inputs[i + 1];
        Do("DoGenerateAdjustCode;DoExecuteAdjustment");
        Pump(() => Page.ComponentProperty["Lab_Debug_1.Visible"] == "True" || mon.Boxes.Any(b => b.Contains("Fail")), 200);
        Assert.DoesNotContain(mon.Boxes, b => b.Contains("Fail"));
        return Enumerable.Range(1, 3).Select(i => Page.ComponentProperty["Lab_Debug_" + i + ".Caption"]).ToArray();
    }

    [Fact]
    public void J51_SpindleAccDecAdjustmentMeasuresTheRampOfTheSpindleAccTime()
    {
        Cnc.Param[1621] = 200;
        string[] r = Adjust("DoShowAccDecAdjust", "2", "0.5");
        // The first label must read 3000 * 6000 = 18000000, and both measured times must fall
        // within 0.58..0.66.
        Assert.Equal((3000 * 6000).ToString(), r[0]);
        Assert.InRange(double.Parse(r[1]), 0.58, 0.66);
        Assert.InRange(double.Parse(r[2]), 0.58, 0.66);
    }

    [Fact]
    public void J51_SpindlePositioningAdjustmentOrientsTheSpindleAndShowsTheBusyTime()
    {
        Cnc.Param[1621] = 100;
        string[] r = Adjust("DoShowPositionAdjust", "2", "0.3", "3", "90");
        Assert.InRange(double.Parse(r[0]), 0.02, 1);
        // An input of 90 must leave State[104] at 90000 modulo 360000. The display must hold two
        // curves.
        Assert.Equal(90000, Cnc.State[104] % 360000);
        Assert.Equal(2, ((List<OCCurve>)Field(Field(Field(Shown, "m_SpindlePositioningAdjustDisplay"), "m_OCGraph"), "m_Curves")).Count);
    }

    [Fact]
    public void J51_SpindleTappingAdjustmentShowsTheSyncErrorOfTheTappingGains()
    {
        Cnc.Param[1601] = 20;
        Cnc.Param[1611] = 40;
        Cnc.ResetCNC();
        Do("DoShowAdjust;DoShowTappingAdjust");
        // The axis picker is the first ComboBox with more than two items; index 2 selects the
        // third entry.
        ComboBox axis = Page.Controls.OfType<ComboBox>().First(c => c.Items.Count > 2);
        axis.SelectedIndex = 2;
        string[] r = Adjust("DoShowTappingAdjust");
        Assert.Equal("417", r[0]);
        // Setting the first section input to 18 must make the generated code work in the G18
        // plane.
        Page.ComponentProperty["Inp_Section3_1.Value"] = "18";
        Do("DoGenerateAdjustCode");
        Assert.Contains(Page.Controls.OfType<ListBox>().First(l => l.Visible).Items.Cast<string>(), l => l.Contains("G18 G90 G00 Z0. X0."));
    }

    [Fact]
    public void Rules_SpindleAdjustmentsNeedASpindleDrive()
    {
        Cnc.Param[24] = 0;
        Machine.SerialServo.Initialize();
        Do("DoShowAdjust");
        // The result is kept and asserted only after Param[24] is set back to 4, so the spindle
        // drive returns even if the check fails.
        bool off = !Bar.Button["Tapping"].Enabled && !Bar.Button["Positioning"].Enabled;
        Cnc.Param[24] = 4;
        Machine.SerialServo.Initialize();
        Assert.True(off);
    }
}

/*
 * Drives the monitor's main form through reflection. Soft-key action strings go to its private
 * handler. Typed values go into the background page's input line and are committed by the active
 * page's private edit request. The message loop is pumped so screens and kernel state settle
 * before the asserts read them. One fixture builds the form for the whole class, and each test's
 * constructor first links the bar back to the main menu and the machine screen. Tests write shared
 * controller state and reset some of it in finally blocks or in the fixture's Dispose. The nested
 * Lathe class reuses the same helpers on a fixture started with control type 2.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using CncMon;
using Xunit;

// Jobs 1 and 3-11 (positions, work offsets, tools): FrmBackgnd built as Main builds it, driven by the action
// strings of its soft keys, values typed into the input line and confirmed with Enter on the page's field.
public class PositionToolTests : IClassFixture<PositionToolTests.Mon>
{
    /// <summary>
    /// Fixture shared by all tests of the class: control type 0 by default, while LatheMon passes 2
    /// through the protected constructor.
    /// </summary>
    public class Mon : CncMonTests.Mon
    {
        public Mon() : this(0) { }
        protected Mon(int controlType) : base(controlType, 20) { }
        /// <summary>
        /// Sets the base fixture's Answer before the form starts; LatheMon calls this first and
        /// then adds its own parameter.
        /// </summary>
        protected override void BeforeStart() { Answer = DialogResult.Yes; }

        public override void Dispose()
        {
            base.Dispose();
            // Work frame 1 is written by the work-offset tests, so it is replaced with a fresh
            // frame once the base fixture is gone.
            Cnc.WorkpieceFrame[1] = new TWorkpieceFrame();
        }
    }

    /// <summary>
    /// Instance flags that also reach private members such as Fbr_FunctionKey_DoAction,
    /// OCB_Backgnd, txt_First and RequestEdit.
    /// </summary>
    const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
    readonly Mon mon;
    /// <summary>
    /// xUnit builds a new instance per test, so every test, and the Lathe class through its own
    /// constructor, starts on the main menu's machine screen.
    /// </summary>
    public PositionToolTests(Mon m) { mon = m; Do("FENULINKTO_main;ShowMenuMachine"); }

    static void Pump(Func<bool> done, int max = 100)
    {
        // Stops as soon as done returns true or after max rounds of 50 ms (100 rounds is about 5
        // s); it never fails by itself, and the following assert reports a timeout. With done
        // always false it simply waits, e.g. 4 rounds is about 200 ms.
        for (int i = 0; i < max && !done(); i++) { Application.DoEvents(); Thread.Sleep(50); }
    }

    void Do(string action)
    {
        // Calls the bar's action handler as if the bar raised it; tests pass several actions
        // joined by semicolons in one string.
        typeof(FrmBackgnd).GetMethod("Fbr_FunctionKey_DoAction", Any).Invoke(mon.F, new object[] { mon.F, new ActionEventArgs(action) });
        Pump(() => false, 4);
    }
    /// <summary>
    /// Read afresh on each use from the form's private field.
    /// </summary>
    OCFenuBar Bar { get { return (OCFenuBar)typeof(FrmBackgnd).GetField("Fbr_FunctionKey", Any).GetValue(mon.F); } }
    static string Shown { get { return ScreenManager.ActiveScreen.GetType().Name; } }
    // The page (OCBrowser) of the screen shown.
    static OCBrowser Page
    {
        // Takes the first field of the active screen whose type is an OCBrowser; a screen without
        // one makes First throw.
        get { return (OCBrowser)ScreenManager.ActiveScreen.GetType().GetFields(Any).First(f => typeof(OCBrowser).IsAssignableFrom(f.FieldType)).GetValue(ScreenManager.ActiveScreen); }
    }
    // Types the text into the MMI input line and presses Enter on the page's field.
    void Enter(string field, string text)
    {
        var bg = (OCBrowser)typeof(FrmBackgnd).GetField("OCB_Backgnd", Any).GetValue(mon.F);
        // The text goes into the background page's input box, not into the active page, so it must
        // be set before RequestEdit commits it into the focused field.
        bg.ComponentProperty["Inl_Inputbox.Value"] = text;
        OCBrowser p = Page;
        p.SetFocusTo(field);
        // RequestEdit gets the component of the named field, the same one that was just focused.
        typeof(OCBrowser).GetMethod("RequestEdit", Any).Invoke(p, new object[] { p.Component[field] });
        Pump(() => false, 4);
    }
    // Moves the axes with a block run by the kernel and waits until it is idle there.
    static void MoveTo(string xyz, int x1000)
    {
        // G53 moves in machine coordinates, and a false return from ExecuteBlocks fails the test
        // at once.
        Assert.True(Cnc.ExecuteBlocks("G53 G01 " + xyz + " F60000"));
        // x1000 is the expected value of State[101], the X target in thousandths, e.g. "X20."
        // waits for 20000.
        Pump(() => Machine.Status.isNotBusy && Cnc.State[101] == x1000);
    }

    [Fact]
    public void J1_PositionPageShowsTheCoordinateSetsAndTakesARelativeValue()
    {
        Assert.Equal("Scr_PosCoord", Shown);
        Assert.Equal("K101", Page.ComponentProperty["Dsp_1Axis_Cord1.DisplaySource"]);
        // One switch shows K141; three more bring back K101, so the display cycles through four
        // sets.
        Do("DoCoordinateSwitch");
        Assert.Equal("K141", Page.ComponentProperty["Dsp_1Axis_Cord1.DisplaySource"]);
        Do("DoCoordinateSwitch;DoCoordinateSwitch;DoCoordinateSwitch");
        Assert.Equal("K101", Page.ComponentProperty["Dsp_1Axis_Cord1.DisplaySource"]);
        // A value with a decimal point is stored times 1000 (X1.5 gives 1500); one without is
        // stored as typed (Y2 gives 2).
        Enter("Inp_Temp", "X1.5Y2");
        Assert.Equal(1500, Cnc.State.RelativePosition[0]);
        Assert.Equal(2, Cnc.State.RelativePosition[1]);
    }

    [Fact]
    public void J3_WorkOffsetIsTypedLatchedAndSetByThePopup()
    {
        Do("ShowMenuOffset");
        Assert.Equal("Scr_WorkPiece", Shown);
        Enter("TableTop.Inp_Axis_1[1]", "12.5");
        Assert.Equal(12.5, Cnc.WorkpieceFrame[1].Origin[0]);
        // An out-of-range entry is refused, and the origin keeps 12.5.
        Enter("TableTop.Inp_Axis_1[1]", "1e12");
        Assert.Equal(12.5, Cnc.WorkpieceFrame[1].Origin[0]);
        MoveTo("X20.", 20000);
        // The latch copies the machine X position of 20 into the origin.
        Do("LatchMachCordCheck");
        Assert.Equal(20.0, Cnc.WorkpieceFrame[1].Origin[0]);
        Do("DoAbsoltueModifyValue");
        var popup = (ScrPopupInput)ScreenManager.ActiveScreen;
        ((TextBox)typeof(ScrPopupInput).GetField("txt_First", Any).GetValue(popup)).Text = "7";
        // The popup's key handler is invoked directly with Return, which commits the value and
        // closes the popup. Here 7 replaces the latched 20, unlike the incremental popup in the
        // menu test.
        typeof(ScrPopupInput).GetMethod("txt_KeyDown", Any).Invoke(popup, new object[] { null, new KeyEventArgs(Keys.Return) });
        Pump(() => false, 4);
        Assert.Equal("Scr_WorkPiece", Shown);
        Assert.Equal(7.0, Cnc.WorkpieceFrame[1].Origin[0]);
    }

    // Clearing the work-offset table is an edit of it: a user without that right leaves it as it is.
    [Fact]
    public void Rules_ClearingTheWorkOffsetTableNeedsTheEditRight()
    {
        Do("ShowMenuOffset");
        Enter("TableTop.Inp_Axis_1[1]", "12.5");
        // OP1 is a user whose EditWorkPiece right is 0; Init rereads the user file before the
        // login.
        System.IO.File.WriteAllText("/DiskC/OpenCNC/Data/Users.txt", "U\t\t\nOP1\tpw\tEditWorkPiece=0\n");
        AuthoManager.Init();
        string msg = "";
        AuthoManager.LogIn("OP1", "pw", ref msg);
        try
        {
            Do("ClearCurrentWorkPieceTable");
            Assert.Equal(12.5, Cnc.WorkpieceFrame[1].Origin[0]);
        }
        finally
        {
            // Logs out, removes the file and reinitialises, so later tests run without OP1's
            // restricted session.
            AuthoManager.LogOut();
            System.IO.File.Delete("/DiskC/OpenCNC/Data/Users.txt");
            AuthoManager.Init();
        }
        // Back without the restricted user, the same action clears the origin to 0.
        Do("ClearCurrentWorkPieceTable");
        Assert.Equal(0.0, Cnc.WorkpieceFrame[1].Origin[0]);
    }

    // The menus these screens link to by name are in both fenus; the Modify keys of the mill's work-offset menu open
    // the popup, which adds an incremental value, and its Close key shuts it.
    [Fact]
    public void J3_WorkOffsetMenusExistAndTheirKeysDriveThePopup()
    {
        // The menu names depend on the machine model the controller reports.
        string model = Cnc.OptionProtect.Machine;
        var b5 = new OCFenuBar { FenuXML = Paths.Res.RePath("\\Common\\CncFenu5.xml") };
        foreach (OCFenuBar b in new[] { Bar, b5 })
            foreach (string n in new[] { "Offset_" + model, "MenuToolSet_" + model, "MenuWorkPieceCord_Lathe", "MenuWorkPieceCord_Mill", "MenuWorkPieceCord_Mill_Next" })
            {
                // Each name is linked on the live bar and on a second bar loaded from
                // CncFenu5.xml; ActiveFenu must then equal the name just linked.
                b.LinkTo(n);
                Assert.Equal(n, b.ActiveFenu);
            }
        Do("ShowMenuOffset");
        Enter("TableTop.Inp_Axis_1[1]", "3");
        // F8 leads from the offset menu to the mill's work-offset menu.
        Bar.SendKeyDown(Keys.F8);
        Assert.Equal("MenuWorkPieceCord_Mill", Bar.ActiveFenu);
        Bar.SendKeyDown(Keys.F2);
        var popup = (ScrPopupInput)ScreenManager.ActiveScreen;
        ((TextBox)typeof(ScrPopupInput).GetField("txt_First", Any).GetValue(popup)).Text = "2";
        typeof(ScrPopupInput).GetMethod("txt_KeyDown", Any).Invoke(popup, new object[] { null, new KeyEventArgs(Keys.Return) });
        Pump(() => false, 4);
        // The popup adds its value to the typed one: 3 + 2 = 5.
        Assert.Equal(5.0, Cnc.WorkpieceFrame[1].Origin[0]);
        // F1 opens the popup again, and F4 then shuts it and returns to the work-offset screen.
        Bar.SendKeyDown(Keys.F1);
        Assert.Equal("ScrPopupInput", Shown);
        Bar.SendKeyDown(Keys.F4);
        Assert.Equal("Scr_WorkPiece", Shown);
    }

    [Fact]
    public void J5_FeatureCoordinatesStayBehindTheirOption()
    {
        Bar.LinkTo("MachineNext");
        // Without its option the FeatureCoord key is disabled, so pressing F3 leaves the position
        // screen in place.
        Assert.False(Bar.Button["FeatureCoord"].Enabled);
        Bar.SendKeyDown(Keys.F3);
        Pump(() => false, 4);
        Assert.Equal("Scr_PosCoord", Shown);
    }

    [Fact]
    public void J6_CentreOfTwoTaughtEdgesAndOfThreePoints()
    {
        // Both registry values are cleared so the test starts from the same state each time.
        Cnc.RegistryVar[4022] = 0;
        Cnc.RegistryVar[4023] = 0;
        Do("DoAutoCenter");
        Assert.Equal("Scr_AutoCenter", Shown);
        Assert.Equal("ManualCenter", Bar.ActiveFenu);
        MoveTo("X10. Y0.", 10000);
        Do("DoTeachPx1");
        MoveTo("X30. Y-10.", 30000);
        Do("DoTeachPx2;DoTeachPy1");
        // The two X edges taught at X10 and X30 give a centre of 20, stored as 20000; the Y edge
        // taught at Y-10 gives -10000.
        Assert.Equal(20000, Cnc.PLC.RRegister[1026]);
        Assert.Equal(-10000, Cnc.PLC.RRegister[1027]);
        // Entering 1 in the mode field switches the bar to the three-point menu.
        Enter("Inp_OUTINMode", "1");
        Assert.Equal(1, Cnc.RegistryVar[4023]);
        Assert.Equal("ThreePtsCenter", Bar.ActiveFenu);
        MoveTo("X10. Y20.", 10000);
        Do("DoTeach3PtsP1");
        MoveTo("X20. Y10.", 20000);
        Do("DoTeach3PtsP2");
        MoveTo("X10. Y0.", 10000);
        Do("DoTeach3PtsP3;Do3PtsCenterResult");
        // The points (10,20), (20,10) and (10,0) all lie 10 from (10,10), so each asserted value
        // is 10000.
        Assert.Equal(new[] { 10000, 10000, 10000 }, new[] { Cnc.PLC.RRegister[1026], Cnc.PLC.RRegister[1029], Cnc.PLC.RRegister[5916] });
        // Put back so later tests find the value this test started from.
        Cnc.RegistryVar[4023] = 0;
    }

    [Fact]
    public void J7_AutoToolTeachesTheXYReferenceAndZOnlyOnItsField()
    {
        Do("DoAutoTool");
        Assert.Equal("Scr_AutoTool", Shown);
        MoveTo("X10. Y20. Z-5.", 10000);
        Do("DoXYRefTeach");
        // The XY reference taught at X10 Y20 lands in the two parameters as 10000 and 20000.
        Assert.Equal(new[] { 10000, 20000 }, new[] { Cnc.Param[4053], Cnc.Param[4054] });
        Cnc.RegistryVar[4028] = 0;
        Page.SetFocusTo("Inp_Feedrate");
        // With the feedrate field focused, the Z teach leaves the registry value at 0; only the
        // Inp_RefZ field takes Z (-5 becomes -5000).
        Do("DoZMachTeach");
        Assert.Equal(0, Cnc.RegistryVar[4028]);
        Page.SetFocusTo("Inp_RefZ");
        Do("DoZMachTeach");
        Assert.Equal(-5000, Cnc.RegistryVar[4028]);
    }

    // Offset > Next > Next > Tools > Tools; the lathe's Length, Nose, Wear and Shift keys stay off on the mill.
    [Fact]
    public void J8_MillToolGeometryTakesAnyLengthWearOnlyWithinItsLimit()
    {
        // Each key press is pumped before the next, because every press changes the menu the
        // following key acts on.
        foreach (Keys k in new[] { Keys.F4, Keys.F8, Keys.F7, Keys.F2, Keys.F1 }) { Bar.SendKeyDown(k); Pump(() => false, 4); }
        Assert.Equal("Scr_ToolMill", Shown);
        Assert.Equal("MenuToolSet_" + Cnc.OptionProtect.Machine, Bar.ActiveFenu);
        Assert.False(Bar.Button["SetToolLength"].Enabled || Bar.Button["SetToolNose"].Enabled);
        Assert.False(Bar.Button["SetToolWear"].Enabled || Bar.Button["WorkShift"].Enabled);
        Enter("TableMill.Inp_LengthGeometry[3]", "25.5");
        Enter("TableMill.Inp_LengthWear[3]", "0.25");
        // 5 is over the wear limit and is refused, so the wear stays at 0.25.
        Enter("TableMill.Inp_LengthWear[3]", "5");
        Assert.Equal(25.5, Cnc.ToolTable.Mill[3].LengthGeometry);
        Assert.Equal(0.25, Cnc.ToolTable.Mill[3].LengthWear);
        // Paging down makes the first row show tool 13; Prior pages back so later tests see the
        // first page again.
        ScreenManager.ActiveScreen.ScreenKeyDown(mon.F, new KeyEventArgs(Keys.Next));
        Assert.Equal("13", Page.ComponentProperty["TableMill.lbl_ToolNo[1].Caption"]);
        ScreenManager.ActiveScreen.ScreenKeyDown(mon.F, new KeyEventArgs(Keys.Prior));
    }

    [Fact]
    public void J10_PocketToolNumberGoesToItsRRegister()
    {
        // The pocket value set in RRegister[103] shows up as the text of the focused field.
        Cnc.PLC.RRegister[103] = 6;
        Do("DoShowToolNo");
        Assert.Equal("Scr_ToolNo", Shown);
        Assert.Equal("6", CncMonTests.FocusedText(mon.F));
        Enter("ToolNoTable.Inp_Col1[2]", "7");
        Assert.Equal(7, Cnc.PLC.RRegister[104]);
    }

    [Fact]
    public void J11_ToolLifeEntriesReachTheRegistryWithinTheirRange()
    {
        // Tool management is switched on only for this test; P3228Change makes the new value take
        // effect, and finally turns it off again.
        Cnc.Param[3228] = 1;
        try
        {
            Do("P3228Change;ShowMenuTooManager");
            Assert.Equal("Scr_ToolManagement", Shown);
            Enter("inp_Turr[0]", "5");
            Enter("inp_Gp[0]", "97");
            // Waits until the turret entry of 5 reaches the registry.
            Pump(() => Cnc.RegistryVar[2110] == 5);
            Assert.Equal(5, Cnc.RegistryVar[2110]);
            // 97 is out of the group range and does not reach the register.
            Assert.NotEqual(97, Cnc.PLC.RRegister[2111]);
            // Tool 96, the last of the table, at its maximum life is over and raises the alarm.
            Cnc.PLC.RRegister[3063] = Cnc.PLC.RRegister[3064] = 100;
            Cnc.PLC.RRegister[3066] = 2;
            // Waits for the state register to move from 2 to 4 before the alarm register is
            // checked.
            Pump(() => Cnc.PLC.RRegister[3066] == 4);
            Assert.Equal(4, Cnc.PLC.RRegister[3066]);
            Assert.Equal(1, Cnc.PLC.RRegister[3100]);
        }
        finally { Cnc.Param[3228] = 0; Cnc.PLC.RRegister[3063] = Cnc.PLC.RRegister[3064] = Cnc.PLC.RRegister[3066] = 0; }
    }

    // The same shell on a lathe (control type Pr3 = 2): lathe screens instead of the mill ones.
    public class Lathe : IClassFixture<Lathe.LatheMon>
    {
        // With Pr3229 (set tool length) on, as the lathe's Length key needs.
        public class LatheMon : Mon
        {
            /// <summary>
            /// Control type 2 starts the form as a lathe.
            /// </summary>
            public LatheMon() : base(2) { }
            /// <summary>
            /// Base first, so Answer is set; the parameter is then on before the form starts.
            /// </summary>
            protected override void BeforeStart() { base.BeforeStart(); Cnc.Param[3229] = 1; }
            /// <summary>
            /// The parameter is cleared after the base fixture's own cleanup.
            /// </summary>
            public override void Dispose() { base.Dispose(); Cnc.Param[3229] = 0; }
        }
        readonly PositionToolTests t;
        /// <summary>
        /// An outer-class instance built on the lathe fixture runs the same main-menu setup, so Do,
        /// Enter and Bar act on the lathe form.
        /// </summary>
        public Lathe(LatheMon m) { t = new PositionToolTests(m); }

        [Fact]
        public void J4_LatheShiftTakesXAndZOnly()
        {
            t.Do("DoSetWorkShift");
            Assert.Equal("Scr_LatheWorkpieceShift", Shown);
            Cnc.SystemVar[1, 1901] = 0.0;
            Cnc.SystemVar[1, 1903] = 0.0;
            t.Enter("Input_X", "X10.");
            // The shift is the current State[181] in millimetres minus the typed 10; e.g. 30000
            // gives 30 - 10 = 20, checked to six decimals.
            Assert.Equal(Cnc.State[181] / 1000.0 - 10, Convert.ToDouble(Cnc.SystemVar[1, 1901]), 6);
            t.Enter("Input_Z", "Y5");
            // A Y address typed into the Z field leaves the Z shift at 0.
            Assert.Equal(0.0, Convert.ToDouble(Cnc.SystemVar[1, 1903]));
        }

        // Offset, then the tool menu's Length, Wear and Offset > Nose keys; the mill's Shift and Pockets keys are off.
        [Fact]
        public void J9_LatheWearLengthAndNoseTablesAndTheOffsetKey()
        {
            // The mill's AutoTool key is hidden on the lathe.
            Assert.False(t.Bar.Button["AutoTool"].Visible);
            t.Bar.SendKeyDown(Keys.F4);
            Pump(() => false, 4);
            Assert.Equal("Scr_ToolLathe", Shown);
            Assert.Equal("MenuToolSet_" + Cnc.OptionProtect.Machine, t.Bar.ActiveFenu);
            Assert.False(t.Bar.Button["ShiftToolWear"].Enabled || t.Bar.Button["ToolNo"].Enabled);
            t.Enter("TableLathe.Inp_Field1[2]", "0.3");
            // 5 is refused as a wear value, so 0.3 stays.
            t.Enter("TableLathe.Inp_Field1[2]", "5");
            Assert.Equal(0.3, Cnc.ToolTable.Lathe[2].LengthWear[0]);
            // F4 switches the table to length geometry, which takes the 40.
            t.Bar.SendKeyDown(Keys.F4);
            t.Enter("TableLathe.Inp_Field1[2]", "40.");
            Assert.Equal(40.0, Cnc.ToolTable.Lathe[2].LengthGeometry[0]);
            t.Bar.SendKeyDown(Keys.F1);
            Pump(() => false, 4);
            // After F1 the table caption is the lathe's tool-wear title from the resource map.
            Assert.Equal(ResMap.Lookup("MMI::Tool4T::ToolWear"), Page.ComponentProperty["Lab_ToolComp.Caption"]);
            t.Bar.SendKeyDown(Keys.F7);
            // F7 and then F3 lead to the nose table, whose third field takes the nose value.
            t.Bar.SendKeyDown(Keys.F3);
            t.Enter("TableLathe.Inp_Field3[2]", "3");
            Assert.Equal(3, Cnc.ToolTable.Lathe[2].ToolNose);
        }
    }
}

/*
 * Drives the CncMon program, run, simulation and work-record screens end to end: soft-key actions
 * go straight to the background form's private action handler, bar keys are pressed on the
 * function-key bar, and NC programs are written directly into the NcFiles folder. One class
 * fixture builds CncMon for all facts. Each fact's constructor resets the CNC, waits for the
 * machine to go idle and returns to the machine menu, while a Windows Forms timer answers any open
 * input box with the text that Do queued. Screens and their parts are reached by private field
 * name, and each wait pumps the message loop until a condition holds or its count of 50 ms rounds
 * runs out. The nested classes repeat this pattern on a lathe and on an ARM panel with serial
 * drives, each with its own fixture.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC.Forms.MMITool.Input;
using CncMon;
using Xunit;

// Jobs 12-18, 21, 24-26: the program, run, simulation and work-record screens of CncMon, driven by their soft-key
// action strings; values are typed where the operator types them (input boxes, the input line, the text panes).
public class ProgramRunTests : IClassFixture<ProgramRunTests.Fresh>, IDisposable
{
    // CncMon as Main builds it; the component registry is process-wide, so an earlier CncMon's panes are dropped first.
    public class Fresh : IDisposable
    {
        /// <summary>
        /// Shared by every fact of the class, because xUnit builds the fixture once per class.
        /// </summary>
        public readonly CncMonTests.Mon Mon;
        /// <summary>
        /// The registry is cleared before construction, so the new CncMon registers its panes into
        /// an empty registry rather than beside those of a previous class.
        /// </summary>
        public Fresh() { ExtCompManager.extComps.Clear(); Mon = new CncMonTests.Mon(); }
        public void Dispose() { Mon.Dispose(); }
    }

    /// <summary>
    /// Lets the reflection helpers reach private as well as public instance members.
    /// </summary>
    const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
    /// <summary>
    /// The trailing backslash lets Nc and the assertions join it with a bare program name to form a
    /// path.
    /// </summary>
    const string NC = @"\DiskC\OpenCNC\NcFiles\";
    readonly CncMonTests.Mon mon;
    /// <summary>
    /// Being a Windows Forms timer, it ticks on the UI thread, including while a dialog's message
    /// loop runs. That lets it fill an input box that an action leaves open.
    /// </summary>
    readonly System.Windows.Forms.Timer typer = new System.Windows.Forms.Timer { Interval = 100 };
    /// <summary>
    /// Text for the next input box. Null means no box is answered. Do sets it before each action,
    /// and the tick clears it once used, so one text answers at most one box.
    /// </summary>
    string typed;

    public ProgramRunTests(Fresh f)
    {
        // The fixture's CncMon is reused. Its Answer is set to Yes for this class and put back to
        // OK in Dispose.
        mon = f.Mon;
        mon.Answer = DialogResult.Yes;
        // Input boxes get the text queued in "typed", as the operator types it, and OK.
        typer.Tick += delegate
        {
            // ToArray takes a snapshot of OpenForms, because setting DialogResult closes the form
            // and changes that collection. Only the first open box in a tick gets the text, since
            // typed is nulled right after.
            foreach (InputBoxForm b in Application.OpenForms.OfType<InputBoxForm>().ToArray())
                if (typed != null) { b.Controls.OfType<TextBox>().First().Text = typed; typed = null; b.DialogResult = DialogResult.OK; }
        };
        typer.Start();
        // Only this fact's message boxes are left for its assertions to inspect.
        mon.Boxes.Clear();
        // ResetCNC and zeroing R13 and R1002 stop the MDI mode and J26's register value from
        // carrying over into the next fact.
        Cnc.ResetCNC();
        Cnc.PLC.RRegister[13] = Cnc.PLC.RRegister[1002] = 0;
        // Waits up to 200 rounds of 50 ms, about ten seconds, for the machine to go idle.
        Pump(() => Machine.Status.isNotBusy);
        // Every fact starts from the machine menu.
        Do("ShowMenuMachine");
    }

    // MDI mode (R13 3, set by the MDI tests) is left, so that a later class's cycle start runs its program.
    public void Dispose() { typer.Dispose(); mon.Answer = DialogResult.OK; Cnc.PLC.RRegister[13] = 0; }

    /// <summary>
    /// Runs DoEvents and sleeps 50 ms per round until done is true or max rounds have passed. A
    /// timeout returns silently, so the fact's next assertion reports it. With () =&gt; false, the
    /// call only lets the UI settle for max rounds.
    /// </summary>
    static void Pump(Func<bool> done, int max = 200)
    {
        for (int i = 0; i < max && !done(); i++) { Application.DoEvents(); Thread.Sleep(50); }
    }
    void Do(string action, string input = null)
    {
        // Queued before the action is sent, because the action may open its input box before Send
        // returns.
        typed = input;
        Send(mon.F, action);
    }
    static void Send(FrmBackgnd f, string action)
    {
        // Calls the handler as if the bar had raised DoAction. The four following rounds (about
        // 200 ms) let the screens change.
        typeof(FrmBackgnd).GetMethod("Fbr_FunctionKey_DoAction", Any).Invoke(f, new object[] { f, new ActionEventArgs(action) });
        Pump(() => false, 4);
    }
    // Presses soft key n (F1..F8) of the bar (the other CncMon test classes press theirs through it).
    internal static void Key(int n) { CustomApi.Fbr_FunctionKey.SendKeyDown(Keys.F1 + n - 1); Pump(() => false, 4); }
    /// <summary>
    /// GetField with Instance finds fields declared on the runtime type, but not private fields of
    /// a base class.
    /// </summary>
    static T F<T>(object o, string field) { return (T)o.GetType().GetField(field, Any).GetValue(o); }
    /// <summary>
    /// Screens are direct children of the background form; this takes the first one of type T.
    /// </summary>
    T Screen<T>() { return mon.F.Controls.OfType<T>().First(); }
    /// <summary>
    /// Returns the name so the call can sit inside an assignment, as in Cnc.EditProgramName =
    /// Nc(...).
    /// </summary>
    static string Nc(string name, string text) { File.WriteAllText(NC + name, text); return name; }
    // The colours that the screen shows in an area of a control, with the windows over it.
    static int[] Shown(Control c, Rectangle r)
    {
        // Lets pending paints finish before the pixels are copied.
        Pump(() => false, 4);
        using (var b = new Bitmap(r.Width, r.Height))
        {
            // CopyFromScreen reads the real screen at the control's screen position, so a window
            // on top is captured too, unlike DrawToBitmap.
            using (Graphics g = Graphics.FromImage(b)) g.CopyFromScreen(c.PointToScreen(r.Location), Point.Empty, r.Size);
            // Pixels are listed column by column. Callers only test which colours occur.
            return (from x in Enumerable.Range(0, r.Width) from y in Enumerable.Range(0, r.Height) select b.GetPixel(x, y).ToArgb()).ToArray();
        }
    }

    /// <summary>
    /// Read again on every use, so it follows the editor's current pane.
    /// </summary>
    OCText Pane { get { return F<OCText>(Screen<ScrTxtEditor>(), "OCT_ProgEditor"); } }
    OBFileList Files { get { return F<OBFileList>(Screen<Scr_FileMgr>(), "OB_FileList"); } }
    /// <summary>
    /// Writes the file, names it as the edit program and opens the program menu.
    /// </summary>
    OCText Edit(string name, string text)
    {
        Cnc.EditProgramName = Nc(name, text);
        Do("ShowMenuProgram");
        // The pane holds LF line ends, so the file's CRLF text is turned into LF before comparing,
        // e.g. "G0 X1\r\nM30" becomes "G0 X1\nM30".
        Pump(() => Pane.Text == text.Replace("\r\n", "\n"));
        return Pane;
    }
    /// <summary>
    /// Waits up to 40 rounds (about 2 s) for the machine to turn busy, then up to 200 rounds for it
    /// to go idle. If the program ends before busy is seen, the second wait returns at once.
    /// </summary>
    void RunToEnd()
    {
        Do("CycleStart");
        Pump(() => Machine.Status.isBusy, 40);
        Pump(() => Machine.Status.isNotBusy);
    }

    [Fact]
    public void J12_EditorReplacesTextAndSavesTheProgram()
    {
        Edit("O1201", "G0 X1 Y1\r\nG1 X2 F100\r\nM30");
        Do("ShowMenuReplace");
        MMI_Replace box = F<MMI_Replace>(Screen<ScrTxtEditor>(), "ReplaceBox");
        // The find and replace texts are set as the operator would type them into the replace box.
        box.FindInput = "F100"; box.ReplaceInput = "F250";
        Do("DoReplaceAll");
        Do("DoSaveFile");
        // Reads the raw bytes to check that the save wrote CRLF line ends.
        Assert.Equal("G0 X1 Y1\r\nG1 X2 F250\r\nM30", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(NC + "O1201")));
        // Assigning the edited file makes it the main program and switches to the run screen, as
        // the next two assertions check.
        Do("AssignEditFileToMainProg");
        Assert.Equal("O1201", Cnc.State.CurrentMainProgram);
        Assert.IsType<Scr_Monitor>(ScreenManager.ActiveScreen);
    }

    [Fact]
    public void J12_GotoLineAndBlockCopyPaste()
    {
        OCText t = Edit("O1202", "N1 G0 X0\r\nN2 G1 X5\r\nN3 M30");
        Do("DoGotoLine", "2");
        Assert.Equal(1, t.LineNo);
        Do("ShowMenuEdit"); Do("DoBlockStart");
        t.SelectionStart = 512; Do("DoBlockEnd");
        Do("DoBlockCopy");
        // Pasting at index 0 puts the copied lines N2 and N3 ahead of N1, as the saved file shows.
        t.SelectionStart = 0; Do("DoBlockPaste");
        Do("DoSaveFile");
        Assert.StartsWith("N2 G1 X5\r\nN1 G0 X0", File.ReadAllText(NC + "O1202"));
    }

    // The editor's Ctrl-key and line-copy keys, the file manager's "Open sel.", the run graph's zoom menu and, with
    // axis groups, the $1/$2 and split/full keys of MDI and the editor, pressed on the bar as CncMon loads it.
    [Fact]
    public void SoftKeys_EditorFileManagerRunAndMdiKeysSendTheirActions()
    {
        var sent = new System.Collections.Generic.List<string>();
        // Records every action the bar raises. It is removed in finally so it does not stay
        // attached to the shared bar.
        OCFenuBar.DoActionEventHandler rec = (s, e) => sent.Add(e.Action);
        OCFenuBar bar = CustomApi.Fbr_FunctionKey;
        bar.DoAction += rec;
        try
        {
            OCText t = Edit("O1205", "N1 G0 X0\r\nM30");
            // These three keys leave the first line doubled, as the next assertion shows. Their
            // three actions are skipped below.
            Key(4); Key(7); Key(6);
            Assert.StartsWith("N1 G0 X0\nN1 G0 X0\n", t.Text);
            Key(4); Key(2); Key(1); Key(3); Key(5); Key(8); Key(8);
            // Skip(3) drops those three actions, and Take(5) checks the next five actions
            // recorded.
            Assert.Equal(new[] { "DoKSelAll", "DoKCopy", "DoKCut", "DoKPaste", "DoKUndo" }, sent.Skip(3).Take(5));
            Nc("O1206", "G0 X1");
            // Key 1 opens the file manager, O1206 is focused, and keys 8 and 2 reach "Open sel."
            // so the file becomes the edit program.
            Key(1); Files.SetFocus("O1206"); Key(8); Key(2);
            Assert.Equal("O1206", Cnc.EditProgramName);
            Do("ShowMenuRun");
            Key(4); Key(1); Key(3);
            // The last three recorded actions come from the run graph's zoom menu.
            Assert.Equal(new[] { "DoRunZoom", "DoRunSimRefresh", "EscapeRunZoom" }, sent.Skip(sent.Count - 3));
            Assert.Equal("Run_Mill", bar.ActiveFenu);
            // Axis groups are switched on and R13 is set to 3 for MDI mode. The wait allows up to
            // 20 rounds for the mode to change.
            Cnc.Param[250] = 1;
            Cnc.PLC.RRegister[13] = 3;
            Pump(() => Cnc.State.CncMode == Cnc.ECncMode.Mdi, 20);
            Do("FENULINKTO_Machine");
            Key(6); Key(6);
            // Two presses of key 6 leave the second MDI pane in edit mode.
            Assert.Equal(OCText.EOpMode.Edit, F<OCText>(Screen<Scr_MDI>(), "OCT_MDI2").OpMode);
            Key(5);
            Edit("O1207", "G0 X1\r\nM30");
            Key(8); Key(7); Key(8);
            Assert.Equal(new[] { "ChangeMenuProgram", "ChangeProgramScreen" }, sent.Skip(sent.Count - 2));
            // The caption is still its string-table key, which is compared here.
            Assert.Equal("STR::Fenu::MultiProgram::MultiScreen", bar.Button["ScreenController"].Caption);
        }
        finally { bar.DoAction -= rec; Cnc.Param[250] = 0; }
    }

    // Taught at two positions: the pane shows the program, its last line too, and the page the position.
    [Fact]
    public void J13_TeachLineInsertsTheCurrentPosition()
    {
        OCText t = Edit("O1301", "M30");
        foreach (int x in new[] { 12, 30 })
        {
            Cnc.ExecuteBlocks("G90 G0 X" + x + " Y5 Z0");
            // The wait uses State[181] against the commanded X times 1000, e.g. X12 gives 12000.
            Pump(() => Machine.Status.isNotBusy && Cnc.State[181] == x * 1000);
            Do("ShowMenuTeach");
            // Each teach inserts a line before M30. The second one writes only X30.000 because Y
            // and Z did not change, as the expected text shows.
            Do("DoLineCutTeach");
            Do("ExitProgramTeach");
        }
        Do("ShowMenuTeach");
        Assert.Equal("G01 X12.000 Y5.000 Z0.000 \nG01 X30.000 \nM30", t.Text);
        // The coordinate field showing the last taught X.
        Control pos = F<OB_Extension>(Screen<ScrTxtEditor>(), "OCB_TeachCoord").Controls.Cast<Control>().First(c => c.Text == "30.000");
        // Character index of the "M30" that starts the last line.
        Point m30 = t.GetPositionFromCharIndex(t.Text.Length - 3);
        int[] line = Shown(t, new Rectangle(m30, new Size(30, 10))), box = Shown(pos, pos.ClientRectangle);
        // Both the background and some other colour must appear, so the text is drawn and not
        // covered.
        Assert.True(line.Contains(t.BackColor.ToArgb()) && line.Any(c => c != t.BackColor.ToArgb()), "the last line is drawn in the pane");
        Assert.True(box.Any(c => c != pos.BackColor.ToArgb()), "the position is drawn");
        Do("ExitProgramTeach");
    }

    // A half circle has its centre on the chord: the middle point gives the direction.
    [Fact]
    public void Rules_TaughtHalfCircleBelowItsChordIsCounterClockwise()
    {
        // The points (0,0), (10,-10) and (20,0) give a centre of (10,0) and a radius of 10. Going
        // from 180° through 270° to 360° means the angle increases, i.e. a counterclockwise arc,
        // G03.
        OCText t = Edit("O1302", "M30");
        Do("ShowMenuTeach");
        foreach (int[] p in new[] { new[] { 0, 0 }, new[] { 10, -10 }, new[] { 20, 0 } })
        {
            Cnc.ExecuteBlocks("G90 G0 X" + p[0] + " Y" + p[1] + " Z0");
            // Both X (181) and Y (182) must match before the point is taught.
            Pump(() => Machine.Status.isNotBusy && Cnc.State[181] == p[0] * 1000 && Cnc.State[182] == p[1] * 1000);
            // The first point is taught as a line, the next two as the arc's middle and end
            // points.
            Do(p[0] == 0 ? "DoLineCutTeach" : "DoArcCutTeach");
        }
        Assert.Contains("G03 ", t.Text);
        Do("ExitProgramTeach");
    }

    [Fact]
    public void J14_CannedCycleFromItsPageIsInserted()
    {
        OCText t = Edit("O1401", "G90\r\nM30");
        // Keys 8 and 2 open the cycle menu inside the editor.
        Key(8); Key(2);
        Scr_CycleMenu box = F<Scr_CycleMenu>(Screen<ScrTxtEditor>(), "Scr_Menu");
        // The menu is drawn in the editor, where the editor puts it.
        Assert.Equal(box.Parent.PointToScreen(box.Location), box.PointToScreen(System.Drawing.Point.Empty));
        FenuList menu = F<FenuList>(box, "m_CycleMenu");
        // The menu's select handler is called directly, with no sender, for two selections of item
        // 0, which open the cycle page.
        menu.m_FenuView_DoItemSelect(null, new OBListView.SelectEventArgs(0));
        menu.m_FenuView_DoItemSelect(null, new OBListView.SelectEventArgs(0));
        OCBrowser page = F<OCBrowser>(F<Scr_CycleInput>(Screen<ScrTxtEditor>(), "Scr_CycleInput"), "OCB_CycleInput");
        // X is typed into the input line and taken by the page's first field, which has the focus.
        F<OCBrowser>(mon.F, "OCB_Backgnd").ComponentProperty["Inl_Inputbox.Value"] = "10";
        // Commits the input-line value to the focused field, as Enter would.
        page.ProcessKeyInFinish();
        page.ComponentProperty["Inp_Abs_Z.Value"] = "-5"; page.ComponentProperty["Inp_F.Value"] = "100";
        // Key 1 inserts the cycle. The expected block has two spaces after G81.
        Key(1);
        Assert.Contains("G81  X10 Z-5 F100;", t.Text);
    }

    [Fact]
    public void J15_FileManagerNewCopyRenameAndDeleteChecked()
    {
        Nc("O1501", "G0 X1");
        // The target names are removed first so that leftovers from an earlier run cannot satisfy
        // the assertions.
        foreach (string f in new[] { "O1502", "O1503", "O1504" }) File.Delete(NC + f);
        Do("ShowProgramFileMang");
        // The new name is typed into the input box. The new file also becomes the edit program.
        Do("DoNewFile", "O1502");
        Assert.True(File.Exists(NC + "O1502"));
        Assert.Equal("O1502", Cnc.EditProgramName);
        Do("ShowProgramFileMang");
        // The copy source is chosen by focusing its row, and the target name is typed.
        Files.SetFocus("O1501"); Do("DoCopyFile", "O1503");
        Assert.Equal("G0 X1", File.ReadAllText(NC + "O1503"));
        Files.SetFocus("O1503"); Do("DoRenameFile", "O1504");
        Assert.True(File.Exists(NC + "O1504") && !File.Exists(NC + "O1503"));
        // Two files are marked in the delete menu, then the checked files are deleted together.
        Do("DoDelFenu");
        Files.SetFocus("O1502"); Do("DoDelSelect");
        Files.SetFocus("O1504"); Do("DoDelSelect");
        Do("DoDelCheckedFile");
        Do("ExitDelFenu");
        Assert.False(File.Exists(NC + "O1502") || File.Exists(NC + "O1504"));
        Assert.True(File.Exists(NC + "O1501"));
        // The file of the last row, deleted, leaves the list too.
        Nc("Z1505", "M30");
        // Going through the machine menu reopens the file manager, so the list is read again with
        // Z1505 in it.
        Do("ShowMenuMachine");
        Do("ShowProgramFileMang");
        Files.SetFocus("Z1505"); Do("DoDelFile");
        Assert.False(File.Exists(NC + "Z1505"));
        Assert.DoesNotContain(F<ListView>(Files, "m_FileListView").Items.Cast<ListViewItem>(), i => i.Text == "Z1505");
    }

    [Fact]
    public void J15_NewFileNamesAreChecked()
    {
        Do("ShowProgramFileMang");
        Do("DoNewFile", "O1 5");
        Do("DoNewFile", new string('A', 32));
        Assert.False(File.Exists(NC + "O1 5") || File.Exists(NC + new string('A', 32)));
        // Each rejected name, one with a space and one of 32 characters, must have raised one box.
        Assert.Equal(2, mon.Boxes.Count(b => b.Contains("InvalidNameInput") || b.Contains("NCNameLimit")));
    }

    [Fact]
    public void J16_ImportCopiesTheSelectedUsbFilesIntoNcFiles()
    {
        // Param 3214 is set to 1 before the external-device folder is used, as in J26.
        Cnc.Param[3214] = 1;
        File.WriteAllText(MMIApi.ExternalDevice() + @"\O1601", "G0 Z1");
        File.Delete(NC + "O1601");
        Do("ShowProgramFileMang");
        Do("DoInputFrmDisk");
        Do("DOI_E_SELECTALL");
        Do("DOI_E_COPYFILE");
        Do("DoI_E_Exit");
        // On failure, the message lists the boxes shown.
        Assert.True(File.Exists(NC + "O1601"), string.Join("|", mon.Boxes));
        Assert.Equal("G0 Z1", File.ReadAllText(NC + "O1601"));
    }

    // Run > Main prog: a pick by the list's OK, like its Exit, brings back the run page with the Run keys.
    [Fact]
    public void J17_PickedFileBecomesTheMainProgramAndTheRunPageComesBack()
    {
        Nc("O1701", "G0 X1\r\nM30");
        // Keys 3 and 1 of the main bar open the file selection screen.
        CustomApi.Fbr_FunctionKey.LinkTo("main");
        Key(3); Key(1);
        Assert.IsType<Scr_FileSel>(ScreenManager.ActiveScreen);
        OBFileList l = F<OBFileList>(Screen<Scr_FileSel>(), "OB_FileList");
        l.SetFocus("O1701");
        // Key 1 is the list's OK and picks the focused file.
        Key(1);
        Pump(() => Cnc.State.CurrentMainProgram == "O1701");
        Assert.Equal("O1701", Cnc.State.CurrentMainProgram);
        Assert.IsType<Scr_Monitor>(ScreenManager.ActiveScreen);
        Assert.Equal("Run_Mill", CustomApi.Fbr_FunctionKey.ActiveFenu);
        // The selection is opened again and left by Exit, which must also bring back the run page
        // and its keys.
        Key(1); Key(2);
        Assert.IsType<Scr_Monitor>(ScreenManager.ActiveScreen);
        Assert.False(Screen<Scr_FileSel>().Visible);
        Assert.Equal("Run_Mill", CustomApi.Fbr_FunctionKey.ActiveFenu);
    }

    [Fact]
    public void J18_MdiBlockRunsOnCycleStart()
    {
        // R13 set to 3 selects MDI mode. The wait allows up to 20 rounds for it.
        Cnc.PLC.RRegister[13] = 3;
        Pump(() => Cnc.State.CncMode == Cnc.ECncMode.Mdi, 20);
        Do("DoMDI");
        Do("DoClearMDI");
        OCText t = F<OCText>(Screen<Scr_MDI>(), "OCT_MDI");
        // Writes the block into the MDI pane at the caret.
        t.SelectionText = "G90 G0 X7";
        Do("DoMDIOk");
        RunToEnd();
        // X7 ends at 7000 in State[181].
        Assert.Equal(7000, Cnc.State[181]);
    }

    [Fact]
    public void J21_RunPageFollowsTheProgramAndRestartsAtTheBreakpoint()
    {
        // Y is moved to 1 first, so a skipped "G1 Y3" shows up as Y staying at 1000.
        Cnc.ExecuteBlocks("G90 G0 Y1");
        Pump(() => Machine.Status.isNotBusy && Cnc.State[182] == 1000);
        MMIApi.SelectMainProgram(Nc("O2101", "G90 G0 X0\r\nG1 Y3 F6000\r\nG1 X4 F6000\r\nM30"));
        Do("ShowMenuRun");
        var run = Screen<Scr_Monitor>();
        OB_Extension status = F<OB_Extension>(run, "OCB_MonStatus");
        status.SetFocusTo("Inp_NLabelValue");
        CustomApi.OCB_Backgnd.ComponentProperty["Inl_Inputbox.Value"] = "L3";
        // "L3" entered in the N-label field starts the run at the third line, G1 X4, as X 4000 and
        // Y 1000 show.
        status.ProcessKeyInFinish();
        RunToEnd();
        Assert.Equal(4000, Cnc.State[181]);
        Assert.Equal(1000, Cnc.State[182]);
        // The label then reads 4 and the pane's 0-based LineNo reads 3, both pointing at M30.
        Pump(() => status.ComponentProperty["Inp_NLabelValue.Value"] == "4", 20);
        Assert.Equal("4", status.ComponentProperty["Inp_NLabelValue.Value"]);
        Assert.Equal(3, F<OCText>(run, "OCT_MonProg").LineNo);
        Do("DoParameterSet");
        Assert.True(F<Scr_MonSubData>(run, "Scr_MonSubData").Visible);
        // Its data page shows the feed and the modal codes of the blocks run.
        OB_Extension data = F<OB_Extension>(F<Scr_MonSubData>(run, "Scr_MonSubData"), "OCB_MonData");
        // The wait ends once the data page shows G1, the last interpolation run.
        Pump(() => data.ComponentProperty["Val_Interpolation.Caption"] == "G1", 20);
        Assert.Equal(new[] { "6000", "G1", "G90" }, new[] { "Inp_FeedrateValue.Value", "Val_Interpolation.Caption", "Val_AbsRelMode.Caption" }.Select(p => data.ComponentProperty[p]));
        // The same action string toggles the tool-wear page. The second send returns to the very
        // same run screen object.
        Do("InvertShowToolWear;ShowMenuToolWearWithoutFenu");
        Assert.IsType<Scr_ToolMill>(ScreenManager.ActiveScreen);
        Do("InvertShowToolWear;ShowMenuToolWearWithoutFenu");
        Assert.Same(run, ScreenManager.ActiveScreen);
    }

    // Job 24 with the factory simulation settings (margins 0): the run draws the square block by block and fits
    // the view to it, and Step runs one block, whose end the position boxes show.
    [Fact]
    public void J24_SimulationDrawsTheEditProgramInARunAndStepByStep()
    {
        // These six registry values are zeroed before the simulation opens.
        for (int i = 4033; i <= 4038; i++) Cnc.RegistryVar[i] = 0;
        // A 20 by 20 square around the origin, seven lines ending in M30.
        Cnc.EditProgramName = Nc("O5678", "O5678\r\nG90 G0 X0 Y0 Z0\r\nG1 X20 F500\r\nY20\r\nX0\r\nY0\r\nM30");
        Do("ShowMenuSimulation");
        var simu = Screen<Scr_Simu>();
        OCSimuView v = F<OCSimuView>(simu, "Smu_Simulation");
        Assert.InRange(v.LineNo, 0, 5);
        Pump(() => v.LineNo == 7, 100);
        // The margin label gives each axis's extent, (20, 0) for X and Y and (0, 0) for Z.
        Assert.Equal("X=(20, 0) Y=(20, 0) Z=(0, 0)", F<OCLabel>(simu, "OCL_Margin").Text);
        using (var b = new System.Drawing.Bitmap(v.Width, v.Height))
        {
            // DrawToBitmap draws the control itself. Pixels in ForeColor are taken as the drawn
            // path.
            v.DrawToBitmap(b, new System.Drawing.Rectangle(0, 0, v.Width, v.Height));
            var path = (from x in Enumerable.Range(0, v.Width) from y in Enumerable.Range(0, v.Height)
                        where b.GetPixel(x, y).ToArgb() == v.ForeColor.ToArgb() select new { x, y }).ToList();
            Assert.True(path.Max(p => p.x) - path.Min(p => p.x) > v.Width / 2, "the square spans the view");
        }
        Do("DoAbort");
        // After the abort, three steps run O5678, the G90 line and G1 X20, leaving X at 20000. The
        // view reports 3 and the pane's 0-based LineNo reports 2.
        Do("DoStep"); Do("DoStep"); Do("DoStep");
        Pump(() => v.LineNo == 3, 20);
        Assert.Equal(3, v.LineNo);
        Assert.Equal(20000, (int)v.Position[0]);
        Assert.Equal(2, F<OCText>(simu, "OCT_SimuProg").LineNo);
        Control px = F<OB_Extension>(simu, "OCB_SimuCoord").Controls.Cast<Control>().First(c => c.Text == "20.000");
        // The X field showing 20.000 must be drawn on screen.
        Assert.True(Shown(px, px.ClientRectangle).Any(c => c != px.BackColor.ToArgb()), "the simulated X is drawn");
        Do("DoContinue");
        Pump(() => v.LineNo == 7, 100);
        Assert.Equal(7, v.LineNo);
    }

    // Program > Next > Simul. > Setting, then OK: stored, and back on the simulation with its keys.
    [Fact]
    public void J25_SimulationSettingsGoToTheRegistryAndOkReturnsToTheSimulation()
    {
        Edit("O2501", "G0 X1\r\nM30");
        // Keys 8, 4 and 6 open the simulation settings from the editor.
        Key(8); Key(4); Key(6);
        OCBrowser b = F<OCBrowser>(Screen<Scr_SimuParam>(), "OCB_SimuParam");
        Assert.Same(Screen<Scr_SimuParam>(), ScreenManager.ActiveScreen);
        b.ComponentProperty["Inp_XMax.Value"] = "150";
        b.ComponentProperty["Inp_Start.Value"] = "N10";
        // Key 1 is OK. It stores X max in RegistryVar 4036 and the start label as text in 4004.
        Key(1);
        Assert.Equal(150, Cnc.RegistryVar[4036]);
        Assert.Equal("N10", Cnc.RegistryVar.GetString(4004));
        Assert.IsType<Scr_Simu>(ScreenManager.ActiveScreen);
        Assert.False(Screen<Scr_SimuParam>().Visible);
        Assert.Equal("Simulation", CustomApi.Fbr_FunctionKey.ActiveFenu);
    }

    [Fact]
    public void J26_FinishedProgramAddsAWorkRecordRowAndSaveWritesIt()
    {
        Cnc.Param[3214] = 1;
        // The save target sits in the external-device folder, and an old copy is deleted first.
        string usb = MMIApi.GetParamExternalDevice() + @"\WorkRec.txt";
        File.Delete(usb);
        Do("DoShowWorkRecord");
        OCCycleEdit rec = F<OCCycleEdit>(Screen<Scr_WorkRecord>(), "OCY_WorkRecord");
        MMIApi.SelectMainProgram(Nc("O2601", "(PART A)\r\nG90 G0 X1\r\nM30"));
        // The row count is taken before the run so a new row can be detected.
        int rows = rec.Length;
        // R1002 is set to 1 for this run. The constructor zeroes it again for the next fact.
        Cnc.PLC.RRegister[1002] = 1;
        RunToEnd();
        Pump(() => rec.Length > rows, 40);
        Assert.Equal(rows + 1, rec.Length);
        // The newest row is at index 0 and names the program.
        Assert.Contains("O2601", rec.LineXml[0]);
        // The save dialog is answered by calling its ProcessInput from a timer, since Do returns
        // only after the dialog closes.
        var save = new System.Windows.Forms.Timer { Interval = 200 };
        save.Tick += delegate
        {
            foreach (var d in Application.OpenForms.OfType<Calleno.MMICommon.Dialog.Frm_SaveFileDialog>().ToArray())
                typeof(Calleno.MMICommon.Dialog.Frm_SaveFileDialog).GetMethod("ProcessInput", Any).Invoke(d, null);
        };
        save.Start();
        Do("DoSaveWorkRecord");
        // The timer is stopped once the save is done.
        save.Dispose();
        Assert.Contains("O2601", File.ReadAllText(usb));
    }

    [Fact]
    public void Rules_ReplaceAllWithTheFindTextInsideTheReplacementAndNotFound()
    {
        OCText t = Edit("O1203", "X1 X2");
        Do("ShowMenuReplace");
        MMI_Replace box = F<MMI_Replace>(Screen<ScrTxtEditor>(), "ReplaceBox");
        box.FindInput = "X"; box.ReplaceInput = "XX";
        Do("DoReplaceAll");
        // Each X is replaced once. The inserted XX is not searched again, so "X1 X2" becomes "XX1
        // XX2".
        Assert.Equal("XX1 XX2", t.Text);
        mon.Boxes.Clear();
        box.FindInput = "Q";
        // A find text that is absent leaves the text unchanged and shows SearchNotFound.
        Do("DoReplaceAll");
        Assert.Equal("XX1 XX2", t.Text);
        Assert.Contains(mon.Boxes, b => b.Contains("SearchNotFound"));
    }

    [Fact]
    public void Rules_TheRunningProgramCanBeNeitherEditedNorDeleted()
    {
        MMIApi.SelectMainProgram(Nc("O1204", "G90 G1 X50 F600\r\nM30"));
        Cnc.EditProgramName = "O1204";
        // Only the busy state is awaited. The G1 X50 move keeps the program running during the
        // edit and delete attempts.
        Do("CycleStart");
        Pump(() => Machine.Status.isBusy, 40);
        Do("ShowMenuProgram");
        mon.Boxes.Clear();
        // An edit key on the running program is refused with EditProhibit.
        Do("DoInsertLine");
        Assert.Contains(mon.Boxes, b => b.Contains("EditProhibit"));
        Do("ShowProgramFileMang");
        // Deleting the running program is refused, and its file stays.
        Files.SetFocus("O1204"); Do("DoDelFile");
        Assert.True(File.Exists(NC + "O1204"));
        Assert.Contains(mon.Boxes, b => b.Contains("DelFileInhibit"));
    }

    // Job 14 on a lathe (control type Pr3 = 2): the turning cycles and their two-block form.
    public class Lathe : IClassFixture<Lathe.LatheFresh>
    {
        public class LatheFresh : IDisposable
        {
            public readonly PositionToolTests.Mon Mon;
            /// <summary>
            /// The registry is cleared before the lathe CncMon is built, as in Fresh.
            /// </summary>
            public LatheFresh() { ExtCompManager.extComps.Clear(); Mon = new PositionToolTests.Lathe.LatheMon(); }
            public void Dispose() { Mon.Dispose(); }
        }

        readonly FrmBackgnd f;
        /// <summary>
        /// Links the bar to main and shows the machine menu before each fact.
        /// </summary>
        public Lathe(LatheFresh m) { f = m.Mon.F; Send(f, "FENULINKTO_main;ShowMenuMachine"); }

        [Fact]
        public void J14_ThreadingCycleIsInsertedAsItsTwoBlocks()
        {
            Cnc.EditProgramName = Nc("O1402", "G0 X50 Z5\r\nM30");
            Send(f, "ShowMenuProgram");
            ScrTxtEditor ed = f.Controls.OfType<ScrTxtEditor>().First();
            OCText t = F<OCText>(ed, "OCT_ProgEditor");
            // The pane holds the file with LF line ends.
            Pump(() => t.Text == "G0 X50 Z5\nM30");
            Send(f, "DoInsertCycle");
            FenuList menu = F<FenuList>(F<Scr_CycleMenu>(ed, "Scr_Menu"), "m_CycleMenu");
            menu.m_FenuView_DoItemSelect(null, new OBListView.SelectEventArgs(0));
            // Item 0, then item 6 of the list it opens, reach the threading cycle page.
            menu.m_FenuView_DoItemSelect(null, new OBListView.SelectEventArgs(6));
            OCBrowser page = F<OCBrowser>(F<Scr_CycleInput>(ed, "Scr_CycleInput"), "OCB_CycleInput");
            // Each "name=value" sets the field Inp_name, e.g. "Abs_X=20" sets Inp_Abs_X to 20.
            foreach (string v in new[] { "K=2", "A=60", "D=100", "B=0.02", "Abs_X=20", "Abs_Z=-30", "P=1200", "Q=300", "F=2" })
                page.ComponentProperty["Inp_" + v.Split('=')[0] + ".Value"] = v.Split('=')[1];
            Send(f, "ScrCanCycleDoInputOk");
            // The first block takes K, A, D and B as "P2 60 Q100 R0.02"; the second takes X, Z, P,
            // Q and F.
            Assert.Contains("G76  P2 60 Q100 R0.02;\nG76  X20 Z-30 P1200 Q300 F2;", t.Text);
        }
    }

    // Job 21 on an ARM panel with serial drives (HKLM\Hardware Platform "ARM", read again as at power-on): the
    // run page's axis loading-rate rows follow the axes of its coordinate box and show their loads, the bar the spindle's.
    public class ArmSerialServo : IClassFixture<ArmSerialServo.ArmFresh>
    {
        public class ArmFresh : IDisposable
        {
            public readonly SerialServoTests.Mon Mon;
            public ArmFresh()
            {
                // The platform is set before CncMon is built, so it starts as on ARM.
                Platform("ARM");
                ExtCompManager.extComps.Clear();
                // A failed start puts X86 back before rethrowing, so later classes do not run as
                // ARM.
                try { Mon = new SerialServoTests.Mon(); } catch { Platform("X86"); throw; }
            }
            /// <summary>
            /// X86 is restored after the class.
            /// </summary>
            public void Dispose() { Mon.Dispose(); Platform("X86"); }
            // On ARM the network settings read the adapter EMAC1 (NetworkSetting), which the factory registry holds.
            static void Platform(string p)
            {
                // Writing under HKLM needs write access to that key.
                Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Hardware", true).SetValue("Platform", p);
                // Builds the Platform class again through its non-public constructor, so it reads
                // the registry value again.
                Activator.CreateInstance(typeof(Calleno.MMICommon.Platform), true);
            }
        }

        readonly SerialServoTests.Mon mon;
        public ArmSerialServo(ArmFresh m) { mon = m.Mon; }

        [Fact]
        public void J21_LoadingRateRowsShowTheCoordinateAxes()
        {
            // CncMon starts on ARM as on x86: the image's watchdog value is there (no error box 9901).
            Assert.DoesNotContain(mon.Boxes, b => b.Contains("9901"));
            // The Next and Prior keys go through the run screen's own key handler.
            FrmBackgnd f = mon.F;
            Send(f, "ShowMenuRun");
            Scr_Monitor run = f.Controls.OfType<Scr_Monitor>().First();
            run.ScreenKeyDown(f, new KeyEventArgs(Keys.Next));
            run.ScreenKeyDown(f, new KeyEventArgs(Keys.Prior));
            OCBrowser rows = F<OCBrowser>(F<Scr_AxisLoadingRate>(run, "Scr_AxisLoadingRate"), "OCB_AxisLoad");
            // Rows 1 to 4 carry the coordinate box's axes, and row 5 is hidden.
            Assert.Equal("X Y Z A", string.Join(" ", Enumerable.Range(1, 4).Select(i => rows.ComponentProperty["Lab_Axis_" + i + ".Caption"])));
            Assert.Equal("False", rows.ComponentProperty["Met_Load_5.Visible"]);
            // The bar stays hidden while the PLC's R791 is 0, and shows spindle 1 (on axis 9) once it is 1.
            OCBrowser coord = F<OCBrowser>(run, "OCB_MonCoord");
            // Waits up to 20 rounds for the bar to be hidden.
            Pump(() => coord.ComponentProperty["Met_LoadingRate.Visible"] == "False", 20);
            Assert.Equal("False", coord.ComponentProperty["Met_LoadingRate.Visible"]);
            // Param 129 and R791 are set to 1, and both are zeroed again in finally.
            Cnc.Param[129] = 1;
            Cnc.PLC.RRegister[791] = 1;
            try
            {
                // Only Y moves, with the spindle at speed (S1500: 15 %, its load from turning).
                Assert.True(Cnc.ExecuteBlocks("S1500 M3\nG53 G01 Y50. F3000"));
                // Waits until State[342] is above 0 and the bar shows 15.
                Pump(() => Cnc.State[342] > 0 && coord.ComponentProperty["Dis_LoadingRate.Caption"] == "15");
                // X did not move, so it reads 0, and Y reads 50.
                Assert.Equal(new[] { "0", "50" }, new[] { rows.ComponentProperty["Met_Load_1.Value"], rows.ComponentProperty["Met_Load_2.Value"] });
                Assert.Equal("15", coord.ComponentProperty["Dis_LoadingRate.Caption"]);
            }
            finally { Cnc.ResetCNC(); Cnc.Param[129] = 0; Cnc.PLC.RRegister[791] = 0; }
        }
    }
}

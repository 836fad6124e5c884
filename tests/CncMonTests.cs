/*
 * Drives CncMon end to end in two ways. Some tests start the built CncMon.exe and the kernel
 * server under mono as separate processes, then watch the "SB" message queue, /proc command lines
 * and top-level windows. Most tests use the one FrmBackgnd that the Mon fixture builds per class,
 * feeding it action strings through its non-public Fbr_FunctionKey_DoAction, which is reached by
 * reflection. The closer timer answers message boxes with Mon.Answer and records their texts. Pump
 * interleaves DoEvents with 50 ms sleeps, so timers and PLC polling run while a condition is
 * awaited. Files and processes a test creates are removed or killed in its finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.MessagingCE;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using CncMon;
using Xunit;

// CncMon's shell jobs M1-M14: the program started as a user starts it, or FrmBackgnd built as Main builds it,
// driven by the action strings its soft keys send.
public class CncMonTests : IClassFixture<CncMonTests.Mon>
{
    // The window of every CncMon test class: built as Main builds it, from / as the README starts it, for the given
    // control type (Pr3), after BeforeStart has laid out what the class needs; the control type is put back when it goes.
    public class Mon : IDisposable
    {
        /// <summary>
        /// The window under test; the test classes and the nested TouchOn reach its non-public
        /// members through this field and reflection.
        /// </summary>
        public readonly FrmBackgnd F;
        /// <summary>
        /// The result the closer gives each message box at its tick; a test that sets another
        /// value, as M6 does with Yes, puts OK back right after the action.
        /// </summary>
        public DialogResult Answer = DialogResult.OK;
        /// <summary>
        /// Boxes gets the joined texts of each closed message box's controls, Helps the title of
        /// each closed help window, in closing order; tests clear them before looking.
        /// </summary>
        public readonly List<string> Boxes = new List<string>(), Helps = new List<string>();
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, so it only runs while Pump calls DoEvents;
        /// then every 100 ms it deals with what is open.
        /// </summary>
        readonly System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 100 };
        /// <summary>
        /// The control type and the working directory as they were before the fixture; Dispose puts
        /// both back.
        /// </summary>
        readonly int type = Cnc.Param[3];
        readonly string cwd = Environment.CurrentDirectory;

        // The tests pump with DoEvents, which leaves out the key pre-processing of Application.Run's loop (where Mono's
        // ListView opens the picked item on Return); this filter does it.
        static Mon() { Application.AddMessageFilter(new KeyLoop()); }
        class KeyLoop : IMessageFilter
        {
            public bool PreFilterMessage(ref System.Windows.Forms.Message m)
            {
                // Only the Win32 keyboard message range starting at WM_KEYDOWN is looked at; for
                // every other message c stays null and the filter passes it on.
                Control c = m.Msg >= 0x100 && m.Msg <= 0x108 ? Control.FromHandle(m.HWnd) : null;
                // Returning true swallows the message only when the control consumed it in
                // pre-processing; otherwise DoEvents dispatches it as usual.
                return c != null && c.PreProcessControlMessage(ref m) == PreProcessControlState.MessageProcessed;
            }
        }

        /// <summary>
        /// The plain fixture: control type 0 and 20 pump rounds, about a second, for the window to
        /// settle.
        /// </summary>
        public Mon() : this(0, 20) { }
        /// <summary>
        /// The order matters: the closer runs before anything can show a box, and the directory,
        /// Pr3 and BeforeStart's changes are in place before the SB queue, the copy box and
        /// FrmBackgnd are set up.
        /// </summary>
        protected Mon(int controlType, int settle)
        {
            // Message boxes are answered and help windows closed, as the operator would, while the tests wait.
            closer.Tick += delegate
            {
                // ToArray takes a snapshot first, since setting DialogResult ends a modal form and
                // can change OpenForms during the loop.
                foreach (Form b in Application.OpenForms.Cast<Form>().Where(f => f is MMI_MessageBox || f is Frm_Help).ToArray())
                {
                    (b is Frm_Help ? Helps : Boxes).Add(b is Frm_Help ? b.Text : string.Join(" ", b.Controls.Cast<Control>().Select(c => c.Text)));
                    // Help windows always get OK; message boxes get whatever Answer holds at that
                    // tick.
                    b.DialogResult = b is Frm_Help ? DialogResult.OK : Answer;
                }
            };
            closer.Start();
            Environment.CurrentDirectory = "/";
            Cnc.Param[3] = controlType;
            BeforeStart();
            CncSetting.StartUp = false;
            Calleno.MMICommon.Install_Backup.SB.InitMsgQueue();
            // The copy box lives as long as the program; the window of an earlier test class may have taken it along.
            if (FileUtilities.FileCopyBox.IsDisposed) FileUtilities.FileCopyBox = new CopyBox();
            F = new FrmBackgnd();
            F.Show();
            // settle rounds of about 50 ms each let the window's first timers and screen changes
            // run before any test begins.
            Pump(() => false, settle);
        }

        /// <summary>
        /// The hook where derived fixtures change parameters, settings or files before the window
        /// exists.
        /// </summary>
        protected virtual void BeforeStart() { }

        /// <summary>
        /// Derived fixtures call this first and undo their own changes after it, so the window is
        /// gone before their settings are restored.
        /// </summary>
        public virtual void Dispose()
        {
            closer.Stop();
            F.Dispose();
            Cnc.Param[3] = type;
            Environment.CurrentDirectory = cwd;
        }
    }

    /// <summary>
    /// FrmBackgnd's handlers and fields used here are not public, so lookups include non-public,
    /// instance and static members.
    /// </summary>
    static readonly BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
    /// <summary>
    /// Two levels above the test binary's directory; bin/, res/ and examples/ are read from here.
    /// </summary>
    static readonly string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", ".."));
    readonly Mon mon;
    /// <summary>
    /// xUnit builds a new instance per test on the shared fixture, so each test starts from a reset
    /// kernel, the main soft-key menu and the screen ShowMenuMachine opens, which the Dispatch
    /// tests expect to be Scr_PosCoord.
    /// </summary>
    public CncMonTests(Mon m) { mon = m; Cnc.ResetCNC(); Bar.LinkTo("main"); Do("ShowMenuMachine"); }

    /// <summary>
    /// Runs the message loop until done is true or max rounds pass, each round costing about 50 ms,
    /// so the default 200 is about ten seconds. Pump(() =&gt; false, n) just waits n rounds.
    /// Nothing is returned, so callers assert afterwards.
    /// </summary>
    static void Pump(Func<bool> done, int max = 200)
    {
        for (int i = 0; i < max && !done(); i++)
        {
            Application.DoEvents();
            Thread.Sleep(50);
        }
    }

    /// <summary>
    /// A wrong member name makes GetField or GetMethod return null, and the call that follows then
    /// throws.
    /// </summary>
    T Get<T>(string field) { return (T)typeof(FrmBackgnd).GetField(field, Any).GetValue(mon.F); }
    object Call(string method, params object[] args) { return typeof(FrmBackgnd).GetMethod(method, Any).Invoke(mon.F, args); }
    /// <summary>
    /// The action string, several actions joined by ';', goes to the bar's handler with the window
    /// as sender; four rounds, about 200 ms, follow for what it starts.
    /// </summary>
    void Do(string action) { Call("Fbr_FunctionKey_DoAction", mon.F, new ActionEventArgs(action)); Pump(() => false, 4); }
    OCBrowser Bg { get { return Get<OCBrowser>("OCB_Backgnd"); } }
    OCFenuBar Bar { get { return Get<OCFenuBar>("Fbr_FunctionKey"); } }
    static string Shown { get { return ScreenManager.ActiveScreen.GetType().Name; } }
    // The text that the control with the keyboard focus shows.
    internal static string FocusedText(Control c) { return c.Focused ? c.Text : c.Controls.Cast<Control>().Select(FocusedText).FirstOrDefault(t => t != null); }

    /// <summary>
    /// Starts a program from Repo/bin under mono without a shell, so the returned Process is mono
    /// itself and Kill ends it; args, such as M2's retry count, go on the command line.
    /// </summary>
    static Process Mono(string exe, string args = "")
    {
        return Process.Start(new ProcessStartInfo("mono", Path.Combine(Repo, "bin", exe) + " " + args) { UseShellExecute = false });
    }

    // "pid command line" of the running processes whose command line contains part.
    static List<string> Procs(string part)
    {
        var l = new List<string>();
        foreach (string d in Directory.GetDirectories("/proc"))
            try
            {
                // /proc/<pid>/cmdline separates arguments with NUL bytes; they become spaces so
                // part can match across them, as "CncMon.exe 0" does. A process that ends between
                // the listing and the read makes the read throw, and it is skipped.
                string c = File.ReadAllText(d + "/cmdline").Replace('\0', ' ').Trim();
                if (c.Contains(part)) l.Add(Path.GetFileName(d) + " " + c);
            }
            catch (IOException) { }
        return l;
    }

    // Ends the processes of that command line that are not in before.
    static void Kill(string part, List<string> before)
    {
        // The set difference with before leaves processes that ran before the test alone; the pid
        // is the first word. GetProcessById throws ArgumentException for a process already gone,
        // and that process is passed over.
        foreach (string c in Procs(part).Except(before)) try { Process.GetProcessById(int.Parse(c.Split(' ')[0])).Kill(); } catch (ArgumentException) { }
    }

    // Reads the "SB" queue until "*" (start finished) or the time is up.
    static List<string> ReadSB(P2PMessageQueue q, int seconds)
    {
        var l = new List<string>();
        var end = DateTime.Now.AddSeconds(seconds);
        // Each Receive waits at most 500 ms, so the deadline is checked at least twice a second.
        // The loop stops once "*" has come, so on a finished start "*" is the last element.
        while (DateTime.Now < end && !l.Contains("*"))
        {
            var m = new System.MessagingCE.Message();
            if (q.Receive(m, 500) == ReadWriteResult.Success) l.Add(Encoding.ASCII.GetString(m.MsgContent));
        }
        return l;
    }

    static P2PMessageQueue DrainedSB()
    {
        var q = new P2PMessageQueue(true, "SB");
        // Every message already there goes, also those after an earlier "*".
        while (q.Receive(new System.MessagingCE.Message(), 500) == ReadWriteResult.Success) { }
        return q;
    }

    [Fact]
    public void M1_StartsInLocalModeWithItsProgressOnTheSBQueue()
    {
        // Draining first means ReadSB sees only the messages of this start.
        var q = DrainedSB();
        Process p = Mono("CncMon.exe");
        try
        {
            // Up to 60 s for the start; the process must still be alive after it has reported "*".
            List<string> sb = ReadSB(q, 60);
            Assert.Contains("MMI: StartUp", sb);
            Assert.Contains("MMI: CreateScreen()", sb);
            Assert.Equal("*", sb.Last());
            Assert.False(p.HasExited);
        }
        finally
        {
            p.Kill();
            q.Close();
        }
    }

    [Fact]
    public void M2_TcpModeWithoutServerOffersTheSettingsAndConnectRestartsWithTheRetryCount()
    {
        // The maker's copy of the settings from res/ switches to TCP transfer with a 1 s delay; no
        // server runs yet, so the connect fails.
        Directory.CreateDirectory("/DiskC/OCRes/Common");
        File.WriteAllText("/DiskC/OCRes/Common/DipoleSettings.xml",
            File.ReadAllText(Path.Combine(Repo, "res", "Common", "DipoleSettings.xml")).Replace("<TransferMode>0<", "<TransferMode>1<").Replace("<DelayTime>5000<", "<DelayTime>1000<"));
        var q = DrainedSB();
        // Taken before the start, so the finally kills only the CncMon processes this test began,
        // the restarted one included.
        List<string> before = Procs("CncMon.exe");
        Process p = Mono("CncMon.exe"), server = null;
        try
        {
            IntPtr w = IntPtr.Zero;
            // FindWindow looks by title; up to 600 rounds, about 30 s, for the settings window.
            Pump(() => (w = WinApi.FindWindow(null, "Connection Setting")) != IntPtr.Zero, 600);
            Assert.NotEqual(IntPtr.Zero, w);
            // The server is started only once the window is up, and gets 2 s before the key press.
            server = Mono("OCAPIServer_WinCE.exe");
            Thread.Sleep(2000);
            // The key the test name calls Connect is pressed and released in the foreground
            // settings window; keybd_event flag 2 is the key-up.
            WinApi.SetForegroundWindow(w);
            WinApi.keybd_event(0x71, 0, 0, 0);
            WinApi.keybd_event(0x71, 0, 2, 0);
            // The first CncMon must exit within 20 s, and the restarted one must then report a
            // finished start on SB.
            Assert.True(p.WaitForExit(20000));
            Assert.Equal("*", ReadSB(q, 60).Last());
            // The restart carries its retry count as its argument, 0 here, at the end of its
            // command line.
            Assert.Contains(Procs("CncMon.exe"), c => c.EndsWith("CncMon.exe 0"));
        }
        finally
        {
            Kill("CncMon.exe", before);
            if (server != null) server.Kill();
            File.Delete("/DiskC/OCRes/Common/DipoleSettings.xml");
            q.Close();
        }
    }

    // M2: a failed connect is tried again, DelayTime apart, until the tries, with those of the restart's count, are over
    // RetryMax: a first start connects to a server started meanwhile, a restart with three tries behind it does not.
    [Fact]
    public void M2_TheRetryCountOfTheRestartCountsTowardRetryMax()
    {
        Directory.CreateDirectory("/DiskC/OCRes/Common");
        File.WriteAllText("/DiskC/OCRes/Common/DipoleSettings.xml", File.ReadAllText(Path.Combine(Repo, "res", "Common", "DipoleSettings.xml"))
            .Replace("<TransferMode>0<", "<TransferMode>1<").Replace("<DelayTime>5000<", "<DelayTime>3000<"));
        var q = DrainedSB();
        List<string> before = Procs("CncMon.exe"), servers = Procs("OCAPIServer_WinCE.exe");
        try
        {
            // The retry count given on the command line: 0 as for a first start, 3 as for a
            // restart with three tries behind it.
            foreach (string count in new[] { "0", "3" })
            {
                Mono("CncMon.exe", count);
                var m = new System.MessagingCE.Message();
                // Waits up to 120 receives of 500 ms for "MMI: InitDipole", so the server starts
                // only after CncMon has begun connecting; other messages are dropped.
                for (int i = 0; i < 120 && !(q.Receive(m, 500) == ReadWriteResult.Success && Encoding.ASCII.GetString(m.MsgContent) == "MMI: InitDipole"); i++) { }
                Mono("OCAPIServer_WinCE.exe");
                // With 0 the start must finish; with 3 the settings window must come instead, and
                // the next assertion checks each case.
                if (count == "0") Assert.Equal("*", ReadSB(q, 60).LastOrDefault());
                else Pump(() => WinApi.FindWindow(null, "Connection Setting") != IntPtr.Zero, 600);
                Assert.Equal(count == "3", WinApi.FindWindow(null, "Connection Setting") != IntPtr.Zero);
                // Both sides are killed between rounds, and a second passes so the next round does
                // not meet them.
                Kill("CncMon.exe", before);
                Kill("OCAPIServer_WinCE.exe", servers);
                Thread.Sleep(1000);
            }
        }
        finally
        {
            Kill("CncMon.exe", before);
            Kill("OCAPIServer_WinCE.exe", servers);
            File.Delete("/DiskC/OCRes/Common/DipoleSettings.xml");
            q.Close();
        }
    }

    // M2: a server lost while CncMon runs and back within RetryMax x DelayTime is connected to again, as at start: the
    // TCP error box closes once the link is back, and the network settings do not come.
    [Fact]
    public void M2_AServerLostAndBackWithinTheTriesIsConnectedToAgain()
    {
        Directory.CreateDirectory("/DiskC/OCRes/Common");
        File.WriteAllText("/DiskC/OCRes/Common/DipoleSettings.xml",
            File.ReadAllText(Path.Combine(Repo, "res", "Common", "DipoleSettings.xml")).Replace("<TransferMode>0<", "<TransferMode>1<"));
        var q = DrainedSB();
        List<string> before = Procs("CncMon.exe"), servers = Procs("OCAPIServer_WinCE.exe");
        Process server = Mono("OCAPIServer_WinCE.exe");
        // ServLOG.txt may hold several server runs; only the text after the last "server started"
        // belongs to the server now running.
        Func<string> log = () => File.ReadAllText("/DiskC/ServLOG.txt").Split(new[] { "server started" }, StringSplitOptions.None).Last();
        try
        {
            Mono("CncMon.exe");
            // CncMon must connect and finish its start before the server is killed.
            Assert.Equal("*", ReadSB(q, 60).LastOrDefault());
            server.Kill();
            // Up to 100 rounds, about 5 s, for the TCP error box after the link is lost.
            Pump(() => WinApi.FindWindow(null, "TCP::InternetError") != IntPtr.Zero, 100);
            Assert.NotEqual(IntPtr.Zero, WinApi.FindWindow(null, "TCP::InternetError"));
            // The server stays away 3 s before a new one starts, which is meant to fall within the
            // tries.
            Thread.Sleep(3000);
            Mono("OCAPIServer_WinCE.exe");
            // Waits up to about 30 s for the reconnect and the box to close, then 40 more rounds,
            // so a settings window coming late would still be caught.
            Pump(() => log().Contains("connected") && WinApi.FindWindow(null, "TCP::InternetError") == IntPtr.Zero, 600);
            Pump(() => false, 40);
            Assert.Contains("connected", log());
            Assert.Equal(IntPtr.Zero, WinApi.FindWindow(null, "TCP::InternetError"));
            Assert.Equal(IntPtr.Zero, WinApi.FindWindow(null, "Connection Setting"));
        }
        finally
        {
            Kill("CncMon.exe", before);
            Kill("OCAPIServer_WinCE.exe", servers);
            File.Delete("/DiskC/OCRes/Common/DipoleSettings.xml");
            q.Close();
        }
    }

    [Fact]
    public void M3_SoftKeysSwitchScreenAndMenuAndSetTheTitle()
    {
        // F5 on the bar opens the alarm screen and its menu; the action string then goes up to the
        // main menu and sets the title.
        Bar.SendKeyDown(Keys.F5);
        Pump(() => Shown == "ScrAlarm");
        Assert.Equal("ScrAlarm", Shown);
        Assert.Equal("Alarm", Bar.ActiveFenu);
        Do("FENULINKTO_..;PutMainTitle_Alarms");
        Assert.Equal("main", Bar.ActiveFenu);
        Assert.Equal("Alarms", Bg.ComponentProperty["Lab_ScreenTitle.Caption"]);
        // A held key is its S bit for the PLC: F1 is 459 (458 is Caps Lock), F10 is 468.
        foreach (var k in new[] { new { Key = Keys.F1, Bit = 459 }, new { Key = Keys.F10, Bit = 468 } })
        {
            // The form's own key handlers are called directly, not through the bar. Bit 458 must
            // stay 0 while a key is held.
            Call("OnKeyDown", new KeyEventArgs(k.Key));
            Assert.Equal(255, Cnc.PLC.SBit[k.Bit]);
            Assert.Equal(0, Cnc.PLC.SBit[458]);
            Call("OnKeyUp", new KeyEventArgs(k.Key));
            Assert.Equal(0, Cnc.PLC.SBit[k.Bit]);
        }
    }

    [Fact]
    public void M4_PlcValueOfR5998RunsItsActionListAndACBitEdgeSwitchesTheScreen()
    {
        // R5998 = 2 must bring the alarm screen and menu; it is put back to 0 before C bit 93 is
        // raised.
        Cnc.PLC.RRegister[5998] = 2;
        Pump(() => Shown == "ScrAlarm");
        Assert.Equal("ScrAlarm", Shown);
        Assert.Equal("Alarm", Bar.ActiveFenu);
        Cnc.PLC.RRegister[5998] = 0;
        // Raising C bit 93 from 0 is the edge; it is dropped once the screen has switched, or
        // after the default wait.
        Cnc.PLC.CBit[93] = 1;
        Pump(() => Shown == "Scr_PosCoord");
        Cnc.PLC.CBit[93] = 0;
        Assert.Equal("Scr_PosCoord", Shown);
        Assert.Equal("Machine", Bar.ActiveFenu);
    }

    [Fact]
    public void M5_RelativeCoordinateOfTheAxisInTheInputLineIsHalvedOrCleared()
    {
        // With "Y" in the input line only index 1 changes: 8000 halves to 4000, then clears to 0,
        // while index 2 keeps 3000 until DoClearAllCoordinate clears it too.
        Cnc.State.RelativePosition[1] = 8000;
        Cnc.State.RelativePosition[2] = 3000;
        Bg.ComponentProperty["Inl_Inputbox.Value"] = "Y";
        Do("DoHalfCoordiante");
        Assert.Equal(4000, Cnc.State.RelativePosition[1]);
        Bg.ComponentProperty["Inl_Inputbox.Value"] = "Y";
        Do("DoClearCoordinate");
        Assert.Equal(0, Cnc.State.RelativePosition[1]);
        Assert.Equal(3000, Cnc.State.RelativePosition[2]);
        Do("DoClearAllCoordinate");
        Assert.Equal(0, Cnc.State.RelativePosition[2]);
    }

    [Fact]
    public void M6_OffsetKeyEscCycleTimeClearAndCycleStart()
    {
        // ShowMenuOffset opens the work piece screen; DoEsc leaves its menu for the offset menu
        // whose name ends in the machine option.
        Do("ShowMenuOffset");
        Assert.Equal("Scr_WorkPiece", Shown);
        Assert.Equal("MenuWorkPieceCord", Bar.ActiveFenu);
        Do("DoEsc");
        Assert.Equal("Offset_" + Cnc.OptionProtect.Machine, Bar.ActiveFenu);
        Cnc.PLC.RRegister[1011] = 75;
        // Yes answers the clear-time question; Answer goes back to OK at once so later boxes get
        // the usual answer.
        mon.Answer = DialogResult.Yes;
        Do("DoClearCycleTime");
        mon.Answer = DialogResult.OK;
        Assert.Equal(0, Cnc.PLC.RRegister[1011]);
        // The one-block program moves to X12., which State[101] must show as 12000; Reset stops
        // the run before the next test.
        File.WriteAllText("/DiskC/OpenCNC/NcFiles/O6006", "G90 G01 X12. F6000\nM30\n");
        Cnc.AssignMainProgram("O6006", 0, 0);
        Do("CycleStart");
        Pump(() => Cnc.State[101] == 12000);
        Assert.Equal(12000, Cnc.State[101]);
        Do("Reset");
    }

    [Fact]
    public void M7_MpgShiftInAutoModeOpensItsPopupAndExitMpgClosesIt()
    {
        // R606 = 1 is the MPG shift in auto mode; the popup must become the visible active panel
        // with the MPGMessage menu.
        Cnc.PLC.RRegister[606] = 1;
        Pump(() => Bar.ActiveFenu == "MPGMessage");
        Assert.Same(Get<ScrPopupMPG>("m_PopupMPG"), Get<ScreenBase>("ActivePanel"));
        Assert.True(Get<ScrPopupMPG>("m_PopupMPG").Visible);
        // R606 is back at 0 before ExitMPG, after which the position screen is the active panel
        // again.
        Cnc.PLC.RRegister[606] = 0;
        Do("ExitMPG");
        Assert.NotEqual("MPGMessage", Bar.ActiveFenu);
        Assert.Equal("Scr_PosCoord", Get<ScreenBase>("ActivePanel").GetType().Name);
    }

    [Fact]
    public void M8_AnAlarmRunsInTheMarqueeUntilReset()
    {
        // Assigning O9998 is what brings the alarm here; ComponentProperty gives Visible as the
        // strings "True" and "False".
        Cnc.AssignMainProgram("O9998", 0, 0);
        Pump(() => Bg.ComponentProperty["Marq_Alarm.Visible"] == "True");
        Assert.Equal("True", Bg.ComponentProperty["Marq_Alarm.Visible"]);
        Do("Reset");
        Pump(() => Bg.ComponentProperty["Marq_Alarm.Visible"] == "False");
        Assert.Equal("False", Bg.ComponentProperty["Marq_Alarm.Visible"]);
    }

    [Fact]
    public void M9_DncFileStreamsThroughTheKernelWhenStartedInAuto()
    {
        // 400 blocks X1. to X400. at F60000; the last one must show as 400000 in State[101], with
        // up to 600 rounds, about 30 s, for the stream.
        var prog = new StringBuilder("G90 G01 F60000\n");
        for (int i = 1; i <= 400; i++) prog.Append("X" + i + ".\n");
        File.WriteAllText("/USBDisk/DNC1.NC", prog + "M30\n");
        // The DNC file name is set before NETDNC becomes the main program that CycleStart runs.
        DNCVar.DNC_FileName = "/USBDisk/DNC1.NC";
        Cnc.AssignMainProgram("NETDNC", 0, 0);
        Do("CycleStart");
        Pump(() => Cnc.State[101] == 400000, 600);
        Assert.Equal(400000, Cnc.State[101]);
        // Reset and ResetDNCData in one list end the stream before the next test.
        Do("Reset;ResetDNCData");
    }

    [Fact]
    public void M10_Generate940iWritesTheLauncherProgram()
    {
        // The value 12 must turn up in O0000 as the call M98 P90012.
        Cnc.GlobalVar[1000] = 12;
        Do("Generate940iProgram");
        Assert.Contains("M98 P90012;", File.ReadAllText(Paths.CncDir.NC + "/O0000"));
    }

    [Fact]
    public void M11_CustomDeviceAndActionStringsWriteTheKernel()
    {
        File.WriteAllText("/DiskC/OpenCNC/NcFiles/O1111", "M30\n");
        // Three actions in one list: CUSTOMDEV writes R100 and P3002, and CUSTOMACT_ASSIGN_MAIN
        // makes O1111, written just before, the main program.
        Do("CUSTOMDEV_R100=5;CUSTOMDEV_P3002=7;CUSTOMACT_ASSIGN_MAIN=O1111");
        Assert.Equal(5, Cnc.PLC.RRegister[100]);
        Assert.Equal(7, Cnc.Param[3002]);
        Assert.Equal("O1111", Cnc.State.CurrentMainProgram);
    }

    [Fact]
    public void M12_ScreenSaverAndKernelServerStart()
    {
        // DoScreenSaver shows the saver and sets S bit 88 to 0xFF; the PLC raising C bit 88 must
        // hide it and clear the S bit.
        Do("DoScreenSaver");
        Form saver = Get<Form>("Frm_ScreenSaver");
        Assert.True(saver.Visible);
        Assert.Equal(0xFF, Cnc.PLC.SBit[88]);
        Cnc.PLC.CBit[88] = 0xFF;
        Pump(() => !saver.Visible);
        Cnc.PLC.CBit[88] = 0;
        Assert.False(saver.Visible);
        Assert.Equal(0, Cnc.PLC.SBit[88]);

        // The server is copied into DOTNET, and KernelServer = 1 with LoadKernelServerConfig must
        // start it; the process looked for carries NO_UI.
        File.Copy(Path.Combine(Repo, "bin", "OCAPIServer_WinCE.exe"), "/DiskC/Shared/DOTNET/OCAPIServer_WinCE.exe", true);
        List<string> before = Procs("OCAPIServer_WinCE.exe NO_UI");
        Calleno.MMICommon.Dipole.Scr_ServerConf.ConfigFile.SetConfigNodeValue("KernelServer", "1");
        try
        {
            Call("LoadKernelServerConfig");
            Pump(() => OcApiTCP.GetRemoteKernelServerVersion("127.0.0.1", 500, ref info, ref err) == 0);
            Assert.Equal(0, OcApiTCP.GetRemoteKernelServerVersion("127.0.0.1", 500, ref info, ref err));
        }
        finally
        {
            // KernelServer goes back to 0, and only NO_UI servers started during the test are
            // killed.
            Calleno.MMICommon.Dipole.Scr_ServerConf.ConfigFile.SetConfigNodeValue("KernelServer", "0");
            Kill("OCAPIServer_WinCE.exe NO_UI", before);
        }
    }
    /// <summary>
    /// By-ref outputs of GetRemoteKernelServerVersion; only its return code is checked.
    /// </summary>
    uint info;
    OcApiTCP.TErrorCode err;

    [Fact]
    public void M13_MacroAndNcFilesStagedByAReinstallAreRestoredAtStart()
    {
        string tmp = Paths.Dir.UserTmp;
        Process p = null;
        try
        {
            // Mono's libgdiplus (fontconfig through pango) may abort or hang when the restore message and the main
            // window measure text at once: try again.
            for (int i = 0; i < 8 && (p == null || p.HasExited && Directory.Exists(tmp)); i++)
            {
                // Each try stages afresh: O1313 goes into NcFiles and O9013 into Macro, and O1313
                // is deleted from the NC directory, so only the restore can bring it back.
                if (Directory.Exists(tmp)) Directory.Delete(tmp, true);
                Directory.CreateDirectory(tmp + "/NcFiles");
                Directory.CreateDirectory(tmp + "/Macro");
                File.WriteAllText(tmp + "/StartInstall.txt", "");
                File.WriteAllText(tmp + "/NcFiles/O1313", "M30\n");
                File.WriteAllText(tmp + "/Macro/O9013", "M99\n");
                File.Delete(Paths.CncDir.NC + "/O1313");
                p = Mono("CncMon.exe");
                // Done when the staging directory is gone, meaning the restore ran, or when CncMon
                // died. A try that hangs with the directory still there is killed, and the loop
                // goes on.
                Pump(() => !Directory.Exists(tmp) || p.HasExited, 400);
                if (Directory.Exists(tmp) && !p.HasExited) { p.Kill(); p.WaitForExit(); }
            }
            // After the loop, both files must be in place with their text, and the staging
            // directory must be gone.
            Assert.Equal("M30\n", File.ReadAllText(Paths.CncDir.NC + "/O1313"));
            Assert.Equal("M99\n", File.ReadAllText(Paths.Dir.Macro + "/O9013"));
            Assert.False(Directory.Exists(tmp));
        }
        finally
        {
            if (!p.HasExited) p.Kill();
        }
    }

    [Fact]
    public void M14_UserChangeRefreshesTheUserAndTheLoginKeys()
    {
        // Tab-separated users: a first line U with empty fields and OP1 with password pw and the
        // right ShowMenuAlarm=0.
        File.WriteAllText("/DiskC/OpenCNC/Data/Users.txt", "U\t\t\nOP1\tpw\tShowMenuAlarm=0\n");
        AuthoManager.Init();
        string msg = "";
        Assert.True(AuthoManager.LogIn("OP1", "pw", ref msg));
        try
        {
            // The login must reach the window: the user label ends in OP1, and only LogOut is
            // enabled.
            Assert.EndsWith("OP1", Bg.ComponentProperty["Lab_CurrentUser.Caption"]);
            Assert.False(Bar.Button["LogIn"].Enabled);
            Assert.True(Bar.Button["LogOut"].Enabled);
        }
        finally
        {
            // Logging out, deleting Users.txt and calling Init again leave no user for the next
            // test.
            AuthoManager.LogOut();
            File.Delete("/DiskC/OpenCNC/Data/Users.txt");
            AuthoManager.Init();
        }
    }

    [Fact]
    public void Dispatch_ARefusedActionStopsItsWholeList()
    {
        File.WriteAllText("/DiskC/OpenCNC/Data/Users.txt", "U\t\t\nOP1\tpw\tShowMenuAlarm=0\n");
        AuthoManager.Init();
        string msg = "";
        AuthoManager.LogIn("OP1", "pw", ref msg);
        try
        {
            // R101 stays 0 although CUSTOMDEV comes before the refused ShowMenuAlarm, so the list
            // is refused as a whole before any action runs.
            Cnc.PLC.RRegister[101] = 0;
            Do("CUSTOMDEV_R101=1;ShowMenuAlarm");
            Assert.Equal(0, Cnc.PLC.RRegister[101]);
            Assert.Equal("Scr_PosCoord", Shown);
        }
        finally
        {
            AuthoManager.LogOut();
            File.Delete("/DiskC/OpenCNC/Data/Users.txt");
            AuthoManager.Init();
        }
    }

    [Fact]
    public void Dispatch_ALockedScreenGetsTheActionsButHighPriorityOnesStillRun()
    {
        // The active screen is locked with itself as both arguments; CUSTOMDEV must still write
        // R102 while ShowMenuAlarm does not switch the screen.
        ScreenBase pos = ScreenManager.ActiveScreen;
        pos.RaiseLockScreen(pos, pos);
        try
        {
            Do("CUSTOMDEV_R102=3;ShowMenuAlarm");
            Assert.Equal(3, Cnc.PLC.RRegister[102]);
            Assert.Equal("Scr_PosCoord", Shown);
        }
        finally
        {
            // Unlocked in finally so later tests meet an unlocked screen.
            pos.RaiseUnLockScreen(pos, pos);
        }
    }

    [Fact]
    public void Dispatch_AnUnregisteredActionGoesToTheActiveScreen()
    {
        // POPUPXML names the file and then a width and height, 430 and 300; the active screen must
        // become Scr_CustomXml, and DoExitPopup returns to the position screen.
        Do("POPUPXML_VerConfictWarning.xml_430_300");
        Assert.True(ScreenManager.ActiveScreen is Scr_CustomXml);
        Do("DoExitPopup");
        Assert.Equal("Scr_PosCoord", Shown);
    }

    // CncMon started with touch on (P3212 = 1): the start sets up the touch drivers of the factory registry, and
    // the touch keys (Machine > Next: Touch, Keyboard) work from there.
    public class TouchOn : IClassFixture<TouchOn.Mon>
    {
        public class Mon : CncMonTests.Mon
        {
            /// <summary>
            /// P3212 is set before the window is built and cleared only after it is disposed.
            /// </summary>
            protected override void BeforeStart() { Cnc.Param[3212] = 1; }
            public override void Dispose() { base.Dispose(); Cnc.Param[3212] = 0; }
        }

        readonly FrmBackgnd f;
        public TouchOn(Mon m) { f = m.F; }
        /// <summary>
        /// The nested class keeps its own Do and Pump calls on the fixture's window, since the
        /// outer instance helpers need a CncMonTests object.
        /// </summary>
        void Do(string action) { typeof(FrmBackgnd).GetMethod("Fbr_FunctionKey_DoAction", Any).Invoke(f, new object[] { f, new ActionEventArgs(action) }); Pump(() => false, 4); }
        /// <summary>
        /// The touch keyboard is found by type name among visible open forms; null while it is
        /// hidden.
        /// </summary>
        static Form Sip { get { return Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.GetType().Name == "SipForm" && x.Visible); } }

        [Fact]
        public void M12_TouchAdjustStartsTheCalibrationAndTheKeyboardKeysShowAndHideIt()
        {
            // The device log is read before and after; only the added text, lower-cased, is
            // searched for "calib".
            string log = SplashTests.DeviceLog;
            Do("DoTouchAdjust");
            Func<string> added = () => SplashTests.DeviceLog.Substring(log.Length).ToLower();
            Pump(() => added().Contains("calib"));
            Assert.Contains("calib", added());
            // CUSTOMSIP_LargeKB must show the keyboard, and CustomSIPOnOff must hide it again.
            Do("CUSTOMSIP_LargeKB");
            Assert.NotNull(Sip);
            Do("CustomSIPOnOff");
            Assert.Null(Sip);
        }

        [Fact]
        public void J45_TouchKeyboardTypesIntoTheFocusedInputLine()
        {
            OCBrowser bg = (OCBrowser)typeof(FrmBackgnd).GetField("OCB_Backgnd", Any).GetValue(f);
            // The input line is emptied and focused so the keys type into it; CustomSIPOnOff shows
            // the keyboard, and the finally hides it.
            bg.ComponentProperty["Inl_Inputbox.Value"] = "";
            bg.SetFocusTo("Inl_Inputbox");
            Do("CustomSIPOnOff");
            Pump(() => false, 10);
            try
            {
                // Touched as on the panel: the pointer goes to the key and presses it.
                string typed = "";
                foreach (string k in new[] { "5", "6" })
                {
                    // Single finds the key whose caption is the digit and throws when there is
                    // none or more than one.
                    Control key = Sip.Controls.Cast<Control>().Single(c => c.Text == k);
                    // The pointer goes to the key's centre in screen coordinates, and one
                    // mouse_event gives both down and up.
                    System.Drawing.Point p = key.PointToScreen(new System.Drawing.Point(key.Width / 2, key.Height / 2));
                    WinApi.SetCursorPos(p.X, p.Y);
                    WinApi.mouse_event(WinApi.MEF_LEFTDOWN | WinApi.MEF_LEFTUP, 0, 0, 0, IntPtr.Zero);
                    typed += k;
                    // typed holds what the line should show so far, "5" then "56"; up to 100
                    // rounds are given for each digit.
                    Pump(() => typed.Equals(bg.ComponentProperty["Inl_Inputbox.Value"]), 100);
                }
                Assert.Equal("56", bg.ComponentProperty["Inl_Inputbox.Value"]);
            }
            finally { Do("CustomSIPOnOff"); }
        }
    }
}

/*
 * These tests drive the Oscillograph main form through reflection. They call its private fenu-bar
 * handler with action strings, fill its OCBrowser settings pages and read private fields such as
 * timers and channel Hashtables. The constructor resets the shared kernel and parameters and
 * starts a 50 ms WinForms timer. While an action blocks, that timer answers message boxes and file
 * dialogs and collects the box texts in msgs. Capture, Circle and RoundCircle start a measurement
 * and wait until its timer stops. Dispose and Stop disable every timer and abort acquisitions
 * before the form goes away.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Oscillograph;
using Xunit;
using Timer = System.Windows.Forms.Timer;

// Oscillograph.exe (006) jobs O1-O10: frmMain driven by the action strings its fenu bar sends, on the simulated kernel.
public class OscillographTests : IDisposable
{
    /// <summary>
    /// Binding flags for the private instance fields and methods read everywhere below.
    /// </summary>
    const BindingFlags NP = BindingFlags.NonPublic | BindingFlags.Instance;
    /// <summary>
    /// Program.Main is not public, so it is fetched by reflection. Invoking it blocks until its
    /// form closes, which is why tests schedule their checks on a timer before calling it.
    /// </summary>
    static readonly MethodInfo Main = typeof(frmMain).Assembly.GetType("Oscillograph.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
    /// <summary>
    /// A WinForms timer runs on the UI thread, so it only fires while messages are pumped: inside a
    /// modal dialog, Main's loop or Until.
    /// </summary>
    readonly Timer closer = new Timer { Interval = 50 };
    /// <summary>
    /// Holds the text of each message box the closer dismissed, in order. Tests compare the whole
    /// list, so an unexpected box fails them.
    /// </summary>
    readonly List<string> msgs = new List<string>();
    /// <summary>
    /// The path the closer types into the next file dialog; set it before an action that opens one.
    /// </summary>
    string nextFile;
    frmMain f;

    public OscillographTests()
    {
        // The runner shadow-copies Oscillograph.exe; Program's coredll imports are looked up beside the copy.
        string from = Path.GetDirectoryName(new Uri(Main.Module.Assembly.CodeBase).LocalPath), to = Path.GetDirectoryName(Main.Module.Assembly.Location);
        // Copied only on the first run, when it is not yet beside the shadow copy.
        if (!File.Exists(Path.Combine(to, "libcoredll.so"))) File.Copy(Path.Combine(from, "libcoredll.so"), Path.Combine(to, "libcoredll.so"));
        // Parameters 21..36 get 1, 2, 3 and then 0, and 321..336 get 100, 200, 300 and then 0; for
        // example, i = 2 sets Param[22] = 2 and Param[322] = 200.
        for (int i = 1; i <= 16; i++) { Cnc.Param[20 + i] = i <= 3 ? i : 0; Cnc.Param[320 + i] = i <= 3 ? i * 100 : 0; }
        Cnc.Param[408] = 3000;
        OcApiTCP.DisconnectEx();
        Cnc.ResetCNC();
        Cnc.PLC.RRegister[900] = 0;
        // Message boxes are read and closed; file dialogs get nextFile and are confirmed.
        closer.Tick += delegate
        {
            // Copied to an array, because closing a form changes Application.OpenForms during the
            // loop.
            foreach (Form m in Application.OpenForms.Cast<Form>().ToArray())
                if (m.GetType().Name == "MessageBoxForm") { msgs.Add((string)m.GetType().GetField("msgbox_text", NP).GetValue(m)); m.Close(); }
                else if (m.GetType().Name == "DialogForm")
                {
                    // The dialog form's private owner field holds the FileDialog. Its file-name
                    // box is filled and its open/save handler is invoked, as a click would do.
                    object d = m.GetType().GetField("owner", NP).GetValue(m);
                    ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", NP).GetValue(d)).Text = nextFile;
                    typeof(FileDialog).GetMethod("OnClickOpenSaveButton", NP).Invoke(d, new object[] { null, EventArgs.Empty });
                }
        };
        closer.Start();
    }

    public void Dispose()
    {
        // The closer is disposed first so it stops ticking before the form is torn down.
        closer.Dispose();
        Stop();
        Cnc.ResetCNC();
        Cnc.PLC.RRegister[900] = 0;
    }

    void Stop()
    {
        if (f == null) return;
        // Each private field of frmMain is checked. Timers are disabled and acquisitions aborted
        // so nothing keeps running against a disposed form.
        foreach (var x in typeof(frmMain).GetFields(NP))
        {
            if (x.GetValue(f) is Timer t) t.Enabled = false;
            if (x.GetValue(f) is OCAcquisition a) a.Abort();
        }
        f.Dispose();
        f = null;
    }

    /// <summary>
    /// Any earlier form is stopped first; DoEvents lets the messages queued by Show run before the
    /// test acts.
    /// </summary>
    void Open() { Stop(); f = new frmMain(); f.Show(); Application.DoEvents(); }
    T Get<T>(string n) { return (T)typeof(frmMain).GetField(n, NP).GetValue(f); }
    OCBrowser B(string n) { return Get<OCBrowser>(n); }
    string P(string b, string p) { return B(b).ComponentProperty[p]; }
    void Set(string b, params string[] kv) { for (int i = 0; i < kv.Length; i += 2) B(b).ComponentProperty[kv[i] + ".Value"] = kv[i + 1]; }
    /// <summary>
    /// Each string is passed in turn to the private fenu-bar handler with a null sender, as if a
    /// soft key had sent it.
    /// </summary>
    void Act(params string[] a) { foreach (string s in a) typeof(frmMain).GetMethod("ocFenuBar1_DoAction", NP).Invoke(f, new object[] { null, new ActionEventArgs(s) }); }
    void Call(string m, params object[] a) { typeof(frmMain).GetMethod(m, NP).Invoke(f, a); }
    /// <summary>
    /// Checks c every 20 ms and pumps messages in between so form timers keep running. Returns
    /// false once s seconds pass, so s = 40 allows at most about 2000 checks.
    /// </summary>
    static bool Until(Func<bool> c, int s = 20)
    {
        for (var end = DateTime.Now.AddSeconds(s); !c(); Thread.Sleep(20)) { if (DateTime.Now > end) return false; Application.DoEvents(); }
        return true;
    }
    /// <summary>
    /// Moves X by 100. at F3000, toward minus when State[101] is positive and toward plus
    /// otherwise, so repeated moves swing X back and forth rather than drifting one way.
    /// </summary>
    static void Move() { Cnc.ExecuteBlocks("G91 G01 X" + (Cnc.State[101] > 0 ? "-" : "") + "100. F3000."); }
    static string Host(string p) { return p.Replace('\\', Path.DirectorySeparatorChar); }
    string User { get { return Host(Get<string>("FileUser")); } }
    static double D(string s) { return double.Parse(s); }
    byte[] Graph() { var m = new MemoryStream(); Get<System.Drawing.Bitmap>("curBitmap").Save(m, System.Drawing.Imaging.ImageFormat.Png); return m.ToArray(); }
    /// <summary>
    /// Takes absolute values, sorts them and picks index Count / 2; for 1000 samples that is index
    /// 500, the upper of the two middle values.
    /// </summary>
    double Median(string ch) { var v = Get<Hashtable>(ch).Values.Cast<string>().Select(x => Math.Abs(D(x))).OrderBy(x => x).ToList(); return v[v.Count / 2]; }

    // X command velocity on channel 1 and X following error on channel 2, 1 s, while X moves at F3000.
    void Capture(string mode)
    {
        Act(mode + "_analysis");
        Set("Ocb_Setting", "Inp_DataLength", "1", "Channel1AxisName", "1", "Channel1DataType", "0", "Channel2AxisName", "1", "Channel2DataType", "3",
            "Channel3AxisName", "0", "Channel4AxisName", "0");
        // The move is started before the capture action so the one-second window samples motion.
        Move();
        Act(mode + "capture");
        Assert.True(Until(() => !Get<Timer>("time1_TP").Enabled));
        // R900 must be back at 0 once the capture has ended.
        Assert.Equal(0, Cnc.PLC.RRegister[900]);
    }

    void Circle(string mode, string ySource = "2")
    {
        // Ballbar uses its own page and waits on Circletime. Any other mode uses the
        // AbsoluterCounter page, with X from source 1 and Y from ySource, and waits on OLS_Time.
        // Both waits allow 40 s.
        if (mode == "ballbar")
        {
            Act("true_roundness_measuring");
            Set("Ocb_BallBar", "Inp_Radius", "5", "Inp_Feedrate", "3000", "Inp_x_coordinate", "0", "Inp_y_coordinate", "0", "Inp_Work_Plane", "0", "Inp_Data_Source", "0");
            Act("true_roundness_measuringcapture");
            Assert.True(Until(() => !Get<Timer>("Circletime").Enabled, 40));
        }
        else
        {
            Act("AbsoluterCounter");
            Set("AbsoluterCounter_Setting", "Inp_Radius", "5", "Inp_Feedrate", "3000", "Inp_x_coordinate", "0", "Inp_y_coordinate", "0", "Inp_Work_Plane", "0",
                "Inp_X_coordinateSource", "1", "Inp_Y_coordinateSource", ySource);
            Act("nextAbsoluterCountercapture");
            Assert.True(Until(() => !Get<Timer>("OLS_Time").Enabled, 40));
        }
    }

    // A sample that lies exactly on the axis is counted twice and the screen refuses the capture, as its code says
    // (the simulated axes step 51 um a sample, so it happens): then the circle is run again.
    void RoundCircle(string mode)
    {
        Circle(mode);
        // Retries at most twice, and only when exactly two boxes came and the first is the
        // Array_point count. Waiting for Idle lets the previous circle's motion end first.
        for (int i = 0; i < 2 && msgs.Count == 2 && msgs[0].StartsWith("Array_point.Count = "); i++)
        {
            msgs.Clear();
            Assert.True(Until(() => Cnc.State.CncStatus == Cnc.ECncStatus.Idle));
            Circle(mode);
        }
    }

    // One lap each way (~630 samples at R5 F3000); out-of-roundness = max - min, below 1 mm; mean radius within 1 mm of R.
    void AssertRound(string b)
    {
        // Any message box here means the capture was refused or failed.
        Assert.Empty(msgs);
        // Channels 5 and 6 hold the circle samples, and 500..800 brackets the ~630 expected.
        Assert.InRange(Get<Hashtable>("channel5").Count, 500, 800);
        Assert.InRange(Get<Hashtable>("channel6").Count, 500, 800);
        foreach (string d in new[] { "CW", "CCW" })
        {
            double r = D(P(b, "Lab_" + d + "NonRoundnessText.Caption"));
            // The shown non-roundness must equal max - min to within 0.01; for example, 5020 -
            // 4990 = 30.
            Assert.InRange(D(P(b, "Lab_" + d + "MaximumText.Caption")) - D(P(b, "Lab_" + d + "MinimumText.Caption")) - r, -0.01, 0.01);
            Assert.InRange(r, 0, 1000);
        }
        Assert.InRange(D(P(b, "Lab_ClockText.Caption")), -1000, 1000);
    }

    [Fact]
    public void O1_StartReadsAxesLocaleAndTimeBaseAndRunsOneCopyOnly()
    {
        string axes = null, timebase = null, title = null;
        int copies = 0;
        // Param 3209 is set before the start; the locale captured afterwards is expected to follow
        // it.
        Cnc.Param[3209] = 1;
        using (var t = new Timer { Interval = 300 })
        {
            // Fires inside Main's message loop. It takes the form, reads the pages and calls Main
            // again to check that a second start opens no second frmMain. Closing the form then
            // lets the outer Main return.
            t.Tick += delegate
            {
                t.Stop();
                f = Application.OpenForms.OfType<frmMain>().Single();
                axes = P("Ocb_Setting", "Channel1AxisName.ListItems");
                timebase = P("Ocb_Setting", "Lab_TimeBase.Caption");
                title = P("Ocb_FormUp", "Lab_ScreenTitle.Caption");
                Main.Invoke(null, null);
                copies = Application.OpenForms.OfType<frmMain>().Count();
                f.Close();
            };
            t.Start();
            Main.Invoke(null, null);
        }
        // Locale and Param 3209 are put back to 0 before the asserts, so a failure does not carry
        // them into other tests.
        int locale = ResMap.Locale;
        Cnc.Param[3209] = ResMap.Locale = 0;
        Assert.Equal(1, copies);
        Assert.Contains("<ItemCaption>X</ItemCaption><ItemValue>1</ItemValue>", axes);
        Assert.Contains("<ItemCaption>Z</ItemCaption><ItemValue>3</ItemValue>", axes);
        Assert.Equal("1000", timebase);
        Assert.Equal("Oscillograph", title);
        Assert.Equal(1, locale);
    }

    [Fact]
    public void O1_Model3AIsRefused()
    {
        // OcSettings.All is non-public and static, so it is reached by reflection. Model is
        // swapped to 3A and restored in finally even if Main throws.
        var all = (Dictionary<string, string>)typeof(Cnc).Assembly.GetType("Calleno.OpenCNC.OcSettings").GetProperty("All", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        string model = all["Model"];
        all["Model"] = "3A";
        try { Main.Invoke(null, null); }
        finally { all["Model"] = model; }
        // Main must show only its refusal and open no form.
        Assert.Equal(new[] { "3A not support Oscillograph Function" }, msgs);
        Assert.Empty(Application.OpenForms.OfType<frmMain>());
    }

    [Fact]
    public void O2_TimeAnalysisCapturesVelocityAndFollowingError()
    {
        Open();
        Capture("time");
        // Median |command velocity| 3000 mm/min and |following error| F/60/Kp = 1667 um (the stand-in's Kp is 30).
        Assert.InRange(Median("channel1"), 2800, 3200);
        Assert.InRange(Median("channel2"), 1550, 1780);
        Assert.Equal("mm/min", P("Ocb_Resolution", "Lab_Y1mm.Caption"));
        Assert.Equal("um", P("Ocb_Resolution", "Lab_Y2mm.Caption"));
        // With two channels set, the channel-2 key is enabled and the channel-3 key is not.
        Assert.True(Get<OCFenuBar>("ocFenuBar1").Button["timechannel2"].Enabled);
        Assert.False(Get<OCFenuBar>("ocFenuBar1").Button["timechannel3"].Enabled);
    }

    [Fact]
    public void O2_CaptureNeedsAChannelTheSameAxisForPositionAndALengthWithinTheBuffer()
    {
        Open();
        // Three refused captures in a row: no channel set, position mode with different axes on
        // channels 1 and 2, and a length of 100 with three channels, over the limit the screen
        // names.
        Act("time_analysis");
        Set("Ocb_Setting", "Channel1AxisName", "0", "Channel2AxisName", "0", "Channel3AxisName", "0", "Channel4AxisName", "0");
        Act("timecapture", "position_analysis");
        Set("Ocb_Setting", "Channel1AxisName", "1", "Channel2AxisName", "2");
        Act("positioncapture", "time_analysis");
        Set("Ocb_Setting", "Inp_DataLength", "100", "Channel1AxisName", "1", "Channel2AxisName", "2", "Channel3AxisName", "3", "Channel4AxisName", "0");
        Act("timecapture");
        Assert.Equal(new[] { "Please set it first!", "Please set it first!", "DataLenth must<=87381" }, msgs);
        // None of them started: the timer is off and R900 is still 0.
        Assert.False(Get<Timer>("time1_TP").Enabled);
        Assert.Equal(0, Cnc.PLC.RRegister[900]);
    }

    [Fact]
    public void O3_PositionAnalysisPlotsAgainstMachinePosition()
    {
        Open();
        Capture("position");
        // At F3000 X travels 3000 / 60 = 50 a second, so the span of one second of samples is
        // expected between 44 and 51.
        Assert.InRange(Get<int>("XMax") - Get<int>("XMin"), 44, 51);
        // channel0 holds the position samples: 1000 for one second at the time base of 1000.
        Assert.Equal(1000, Get<Hashtable>("channel0").Count);
        Assert.Equal("mm", P("Ocb_Resolution", "Lab_Xmm.Caption"));
    }

    [Fact]
    public void O4_BallbarRunsTheCircleAndGivesRoundness()
    {
        Open();
        RoundCircle("ballbar");
        AssertRound("Ocb_BallBarAdjust");
    }

    [Fact]
    public void O4_CaptureNeedsIdleAndAFeedWithinTheBound()
    {
        Open();
        // The feed of 3001 is one above the bound. The second try keeps that feed while the move
        // runs and gets only the busy message, so the idle check comes before the feed check.
        Set("Ocb_BallBar", "Inp_Radius", "5", "Inp_Feedrate", "3001", "Inp_x_coordinate", "0", "Inp_y_coordinate", "0");
        Act("true_roundness_measuringcapture");
        Move();
        Act("true_roundness_measuringcapture");
        Assert.Equal(new[] { "The right FeedRate must <= 3000", "Please turn off the machining first!" }, msgs);
        Assert.False(Get<Timer>("Circletime").Enabled);
    }

    [Fact]
    public void O5_OpticalScaleRunsTheCircleOnTheGivenChannels()
    {
        Open();
        RoundCircle("ols");
        AssertRound("Ocb_AbsoluterCounterAdjust");
    }

    [Fact]
    public void O5_OnlyFourCrossingsMakeALap()
    {
        Open();
        // With Y read from source 3, the screen is expected to report the crossing count, refuse,
        // and write no result.
        Circle("ols", "3");
        Assert.StartsWith("Array_point.Count = ", msgs[0]);
        Assert.Equal("Operation isn't right!", msgs[1]);
        Assert.Equal("", P("Ocb_AbsoluterCounterAdjust", "Lab_CWMaximumText.Caption"));
    }

    [Fact]
    public void O6_CompensationRunsG0300OnlyWithItsMacroAndKeepsItsSettings()
    {
        Open();
        Act("Compensation");
        Set("Ocb_Compensation", "Inp_Positivelimit", "0.01", "Inp_Negativelimit", "0.02", "Inp_MeasureFeedrate", "500", "Inp_AxisName", "1", "Inp_Length", "100", "Inp_OLS", "1");
        // The macro lives under the form's user folder; deleting it makes the first Ensure refuse.
        string mac = User + "Macro/G0300";
        File.Delete(mac);
        Act("Ensure");
        Assert.Equal(new[] { "G0300 isn't exit" }, msgs);
        File.WriteAllText(mac, "M99\n");
        // With the macro present, Ensure adds no box, and the saved settings record axis 1 as Y.
        Act("Ensure");
        Assert.Single(msgs);
        Assert.Contains("<AxisName>Y</AxisName>", File.ReadAllText(User + "User/Oscillograph/CompensationSaveSetting.txt"));
        // A fresh form reads the saved compensation settings back into its page.
        Open();
        Assert.Equal("1", P("Ocb_Compensation", "Inp_AxisName.Value"));
        Assert.Equal("0.02", P("Ocb_Compensation", "Inp_Negativelimit.Value"));
    }

    [Fact]
    public void O7_ServoLoggingUsesTheRegistrySettingsAndWritesFiles()
    {
        // Nine registry values from 4821 on. The popup must show 2500, and the written file must
        // have 300 lines of three columns.
        int[] reg = { 2500, 300, 1, 2, 3, 3, 0, 0, 0 };
        for (int i = 0; i < reg.Length; i++) Cnc.RegistryVar[4821 + i] = reg[i];
        Open();
        // Files already present are noted first so the new one can be picked out afterwards.
        string nc = Host(Cnc.LookupDirs("NcFiles")), before = string.Join(",", Directory.GetFiles(nc, "MachPosition*"));
        Act("DoDataAcqSet");
        var popup = Get<Scr_DataAcq>("Scr_DataAcq");
        Assert.True(popup.Visible);
        Assert.Equal("2500", ((OCBrowser)typeof(Scr_DataAcq).GetField("OCB_DataAcqSet", NP).GetValue(popup)).ComponentProperty["Inp_SampleTime.Value"]);
        Act("DoDataAcqSetOk");
        // OK leaves the form's sample time at 2000, not the 2500 the popup shows.
        Assert.Equal(2000, Get<int>("AcqSampleTime"));
        Move();
        Act("DoDataAcqStart");
        // The logging is over when both the sampling timer and the saving timer are off.
        Assert.True(Until(() => !Get<Timer>("timeacq").Enabled && !Get<Timer>("SaveData").Enabled));
        string file = Directory.GetFiles(nc, "MachPosition*").Single(x => !before.Contains(x));
        string[] lines = File.ReadAllLines(file);
        Assert.Equal(300, lines.Length);
        Assert.Equal(3, lines[0].Split(' ').Length);
        // The first and last lines differ in their first column, so the samples cover the move.
        Assert.NotEqual(lines[0].Split(' ')[0], lines[299].Split(' ')[0]);
        Assert.Equal(0, Cnc.PLC.RRegister[900]);
    }

    [Fact]
    public void O8_RecordIsSavedAndLoadedBack()
    {
        Open();
        Capture("time");
        object v = Get<Hashtable>("channel1")[100];
        // Ticks make the name unique per run. The dialog may add an extension, so the file is then
        // found by prefix.
        nextFile = User + "User/Oscillograph/TimeTXT/rec" + DateTime.Now.Ticks;
        Act("timestorage");
        string file = Directory.GetFiles(Path.GetDirectoryName(nextFile), Path.GetFileName(nextFile) + "*").Single();
        Assert.StartsWith("//SampleTime=1000,Length=1000,TotalTime=1,", File.ReadAllLines(file)[1]);
        // The channel setting and the data are both cleared, so the load has to restore both.
        Set("Ocb_Setting", "Channel1AxisName", "0");
        Get<Hashtable>("channel1").Clear();
        nextFile = file;
        Act("timeload");
        Assert.Equal("1", P("Ocb_Setting", "Channel1AxisName.Value"));
        Assert.Equal(v, Get<Hashtable>("channel1")[100]);
    }

    [Fact]
    public void O8_SettingsComeBackOnTheNextStart()
    {
        Open();
        Act("time_analysis");
        Set("Ocb_Setting", "Inp_DataLength", "2", "Channel1AxisName", "0", "Channel2AxisName", "0", "Channel3AxisName", "2", "Channel3DataType", "3", "Channel4AxisName", "0");
        // Starting and then aborting each capture is enough to store its settings; a new form must
        // show them again.
        Act("timecapture", "timeabort");
        Set("Ocb_BallBar", "Inp_Radius", "7", "Inp_Feedrate", "800", "Inp_x_coordinate", "1", "Inp_y_coordinate", "2", "Inp_Work_Plane", "0", "Inp_Data_Source", "1");
        Act("true_roundness_measuringcapture", "true_roundness_measuringabort");
        Open();
        Act("time_analysis");
        Assert.Equal(new[] { "2", "2", "3", "0" }, new[] { "Inp_DataLength", "Channel3AxisName", "Channel3DataType", "Channel1AxisName" }.Select(n => P("Ocb_Setting", n + ".Value")));
        Assert.Equal(new[] { "7", "800", "1" }, new[] { "Inp_Radius", "Inp_Feedrate", "Inp_Data_Source" }.Select(n => P("Ocb_BallBar", n + ".Value")));
    }

    [Fact]
    public void O9_ZoomPanAndFullView()
    {
        Open();
        Capture("time");
        byte[] captured = Graph();
        // Setting XResolution to 5 and raising the change event gives XResolutionValue 50.
        B("Ocb_Resolution").ComponentProperty["XResolution.Value"] = "5";
        Call("Ocb_Resolution_OnValueChanged", null, new OCBrowser.BrowserEventArgs("XResolution", ""));
        Assert.Equal(50f, Get<float>("XResolutionValue"));
        Act("timeadjust", "timechannel1");
        // Holding F7 pans. Until waits up to 2 s for the Y1 deflection to grow, then key up ends
        // the pan.
        Call("ocFenuBar1_KeyDown", null, new KeyEventArgs(Keys.F7));
        Assert.True(Until(() => Get<float>("XDeflectionY1") > 0, 2));
        Call("ocFenuBar1_KeyUp", null, new KeyEventArgs(Keys.F7));
        // Leaving both adjust menus and choosing full view resets the deflection and resolution
        // and stops Changetimer.
        Act("nexttimechannel1Escape", "nexttimeadjustEscape", "timefull");
        Assert.Equal(0f, Get<float>("XDeflectionY1"));
        Assert.Equal(Get<float>("XResolutionValueBest"), Get<float>("XResolutionValue"));
        Assert.False(Get<Timer>("Changetimer").Enabled);
        // Each redraw starts from the blank grid: the full view again shows the captured traces alone.
        Assert.Equal(captured, Graph());
    }

    [Fact]
    public void O10_ExitEndsTheProgram()
    {
        using (var t = new Timer { Interval = 300 })
        {
            // Fires inside Main's loop, takes the form and sends the exit action; Main must then
            // return with no frmMain left.
            t.Tick += delegate { t.Stop(); f = Application.OpenForms.OfType<frmMain>().Single(); Act("OscillographExit"); };
            t.Start();
            Main.Invoke(null, null);
        }
        Assert.NotNull(f);
        Assert.Empty(Application.OpenForms.OfType<frmMain>());
    }
}

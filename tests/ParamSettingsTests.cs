/*
 * These tests drive FrmBackgnd, shared through the CncMonTests.Mon fixture. They invoke its
 * private soft-key handler with action strings, type into the background input line and request an
 * edit on a focused field. They then check kernel parameters, Param.dat, the registry, config
 * files and the login state. The constructor clears the fixture's boxes, logs out and goes back to
 * the main menu, so each test starts on the same screen. Answer runs an action while a timer
 * answers input boxes and file dialogs. Several tests put shared kernel, user or file state back
 * in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC.Forms.MMITool.Input;
using CncMon;
using Xunit;

// Jobs 35-37 and 39-45 (parameters, settings, network, users, input): FrmBackgnd built as Main builds it, driven
// by the action strings of its soft keys, values typed into the input line and confirmed with Enter on a field.
public class ParamSettingsTests : IClassFixture<CncMonTests.Mon>
{
    /// <summary>
    /// Covers both private and public instance members, since the handlers and fields reached are
    /// not all public.
    /// </summary>
    const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
    readonly CncMonTests.Mon mon;
    public ParamSettingsTests(CncMonTests.Mon m)
    {
        mon = m;
        mon.Boxes.Clear();
        AuthoManager.LogOut();   // nobody logged in, as after a start
        Directory.CreateDirectory(Paths.Res.Maker.Common);   // the device's maker folder (SystemAgent SA7 removes it)
        Do("FENULINKTO_main;ShowMenuMachine");
    }

    static void Pump(Func<bool> done, int max = 100)
    {
        // Pumps messages every 50 ms until done holds or max rounds pass; 100 rounds is about 5 s.
        for (int i = 0; i < max && !done(); i++) { Application.DoEvents(); Thread.Sleep(50); }
    }

    void Do(string action)
    {
        // The form itself is the sender. The four pump rounds, about 200 ms, let the screen
        // switch.
        typeof(FrmBackgnd).GetMethod("Fbr_FunctionKey_DoAction", Any).Invoke(mon.F, new object[] { mon.F, new ActionEventArgs(action) });
        Pump(() => false, 4);
    }
    static string Shown { get { return ScreenManager.ActiveScreen.GetType().Name; } }
    static OCBrowser Page
    {
        // Takes the first OCBrowser-typed field that reflection returns on the active screen as
        // its page.
        get { return (OCBrowser)ScreenManager.ActiveScreen.GetType().GetFields(Any).First(f => typeof(OCBrowser).IsAssignableFrom(f.FieldType)).GetValue(ScreenManager.ActiveScreen); }
    }
    void Enter(string field, string text)
    {
        // The text goes into the background input line and the field is focused. Invoking
        // RequestEdit on it, as Enter would, makes the page take the input line's value.
        var bg = (OCBrowser)typeof(FrmBackgnd).GetField("OCB_Backgnd", Any).GetValue(mon.F);
        bg.ComponentProperty["Inl_Inputbox.Value"] = text;
        OCBrowser p = Page;
        p.SetFocusTo(field);
        typeof(OCBrowser).GetMethod("RequestEdit", Any).Invoke(p, new object[] { p.Component[field] });
        Pump(() => false, 4);
    }

    static int Row(string no)
    {
        // Searches the 12 grid rows for the parameter number caption; returns 0 when it is not on
        // the page.
        for (int i = 1; i <= 12; i++) if (Page.ComponentProperty["ParamGrid.Lab_ParamNo[" + i + "].Caption"] == no) return i;
        return 0;
    }
    static int ParamDat(int n)
    {
        var b = File.ReadAllBytes("/DiskC/OpenCNC/Data/Param.dat");
        // Reads the 32-bit value at 28 + n * 4, so parameter 181 is at byte 752.
        return BitConverter.ToInt32(b, 28 + n * 4);
    }
    // Message boxes and dialogs are answered while the action runs: input boxes get "typed", file dialogs "file".
    void Answer(string action, string typed = null, string file = null)
    {
        // Fires only while Do pumps messages, so the answers land during the action; disposed once
        // the action has run.
        var t = new System.Windows.Forms.Timer { Interval = 150 };
        t.Tick += delegate
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (f is InputBoxForm && typed != null) { f.Controls.OfType<TextBox>().First().Text = typed; f.DialogResult = DialogResult.OK; }
                var d = f as Calleno.MMICommon.Dialog.Frm_FileDialog;
                // Fills in the file name and invokes ProcessInput, as confirming the dialog would.
                if (d != null && file != null) { d.TxtFileName.Text = file; typeof(Calleno.MMICommon.Dialog.Frm_FileDialog).GetMethod("ProcessInput", Any).Invoke(d, null); }
            }
        };
        t.Start();
        Do(action);
        t.Dispose();
    }

    [Fact]
    public void J35_ParameterEditedOnTheEndUserPageReachesTheKernelAndParamDat()
    {
        Do("ShowMenuParameter");
        Do("DoShowEndUser");
        Assert.Equal("SysParam", Page.PageName);
        // Picks a value unlike the current one, 1234 or else 4321, so the check cannot pass on an
        // unchanged parameter.
        int row = Row("181"), v = Cnc.Param[181] == 1234 ? 4321 : 1234;
        Enter("ParamGrid.Inp_Param[" + row + "]", v.ToString());
        Assert.Equal(v, Cnc.Param[181]);
        Assert.Equal(v, ParamDat(181));
        Answer("DoGotoParameter", "21");
        Assert.Equal("1", CncMonTests.FocusedText(mon.F));
        Do("DoShowErrorCompensation");
        Assert.Equal("Y", Page.ComponentProperty["Lab_AxisHead_2.Caption"]);
        Enter("ParamGrid.Inp_AxisParam_2[1]", v.ToString());
        // Row 1 of the second axis column on the error compensation page is stored as parameter
        // 1222.
        Assert.Equal(v, Cnc.Param[1222]);
        Do("DoShowPLCRbit");
        Assert.Equal("3401", Page.ComponentProperty["ParamGrid.Lab_ParamNo[1].Caption"]);
        int bits = Cnc.Param[3401];
        // Cell [16] of row 1 holds bit 0 of parameter 3401. Typing its inverse flips only that
        // bit, so 6 becomes 7.
        Enter("ParamGrid.Inp_Param[1][16]", (1 - (bits & 1)).ToString());
        Assert.Equal(bits ^ 1, Cnc.Param[3401]);
    }

    [Fact]
    public void J35_RtlFileFromTheExternalDiskFillsThePitchTableOfItsAxis()
    {
        // An RTL file for axis X, with three targets and two runs, is written to the external
        // parameter device first.
        File.WriteAllText(MMIApi.GetParamExternalDevice() + "/PITCH.RTL", "FILE TYPE RTL\nTARGET-COUNT 3\nTARGETS\n0 10\n10 20\n20 30\nAXIS X\nRUN-COUNT 2\nRUN TARGET DATA\n1 1 2\n1 2 3\n1 3 4\n2 1 -1\n2 2 -2\n2 3 -3\nEND\n");
        Do("ShowMenuParameter");
        Do("DoShowPitchTable");
        Assert.Equal("SysParam_PitchError", Page.PageName);
        Answer("DoLoadPitchTableFile", file: "PITCH.RTL");
        // The expected table holds run 1 (2, 3, 4) negated from 8050 and run 2 (-1, -2, -3)
        // negated from 8150.
        Assert.Equal(new[] { 10000, 50, -2, -3, -4, -4, 1, 2, 3 }, new[] { 1321, 1341, 8050, 8051, 8052, 8053, 8150, 8151, 8152 }.Select(n => Cnc.Param[n]));
        Do("DoGoToHome");
        Assert.Equal("P8041", Page.ComponentProperty["InpParamGrid_Axis1.Inp[1][1].InputStorage"]);
    }

    [Fact]
    public void Rules_GoToNumberAndOutOfRangeOrClosedParameterEdits()
    {
        Do("ShowMenuParameter");
        Answer("DoGotoParameter", "202");
        int row = Row("202"), old = Cnc.Param[202];
        Assert.True(row > 0);
        Enter("ParamGrid.Inp_Param[" + row + "]", "5");   // option 1 is locked: 201..219 take 0~2 only
        Assert.Equal(old, Cnc.Param[202]);
        // The refused value leaves the parameter unchanged and raises a message box.
        Assert.NotEmpty(mon.Boxes);
        string msg = "";
        // The user is added with EditServiceParam at 0 and logged in, and is logged out in
        // finally; the edit on the service page must be refused.
        AuthoManager.AddUser("PT35");
        AuthoManager.SetItemValue("PT35", "EditServiceParam", 0, ref msg);
        AuthoManager.LogIn("PT35", "", ref msg);
        try
        {
            Do("DoShowService");
            int no = int.Parse(Page.ComponentProperty["ParamGrid.Lab_ParamNo[1].Caption"]);
            old = Cnc.Param[no];
            Enter("ParamGrid.Inp_Param[1]", (old + 1).ToString());
            Assert.Equal(old, Cnc.Param[no]);
        }
        finally { AuthoManager.LogOut(); }
    }

    [Fact]
    public void J36_HshpLevelEditIsStoredInThePrecisionRecordAndTheLockedColumnStaysHidden()
    {
        Do("DoLoadHSHPData");
        Assert.Equal("Scr_HSHPParameter", Shown);
        // Switches between 1500 and 1600 so the stored value changes.
        int v = Cnc.PrecisionRecord[1].CornerFeedrate == 1500 ? 1600 : 1500;
        Enter("ParamGrid.Inp_Param1[4]", v.ToString());
        Assert.Equal(v, Cnc.PrecisionRecord[1].CornerFeedrate);
        Assert.Equal("False", Page.ComponentProperty["ParamGrid.Inp_Param1[6].Visible"]);
        Do("RestoreHSHPDefault");
        Assert.Equal(Cnc.PrecisionRecord[1].CornerFeedrate.ToString(), Page.ComponentProperty["ParamGrid.Inp_Param1[4].Value"]);
        Assert.NotEqual(v, Cnc.PrecisionRecord[1].CornerFeedrate);
    }

    [Fact]
    public void J37_HourEditedOnTheSystemPageSetsTheDeviceClock()
    {
        Do("DoSystemSet");
        Assert.Equal("ParamSet", Page.PageName);
        // The hour is five ahead, wrapped at 24, so 21 gives 2. The clock is read and set back
        // before the assert, so a failure leaves the device time as it was.
        int h = (DateTime.Now.Hour + 5) % 24;
        Enter("Inp_TimeSetHour", h.ToString());
        var t = new WinApi.SystemTime();
        WinApi.GetLocalTime(ref t);
        Enter("Inp_TimeSetHour", DateTime.Now.Hour.ToString());
        Assert.Equal(h, t.wHour);
    }

    [Fact]
    public void J39_MmiConfigValueIsWrittenToTheCustomerFileAndTakenBack()
    {
        Do("DoSetMMIConfig");
        Assert.Equal("SetMMIConfig", Page.PageName);
        // The row is found by caption suffix among ten rows; First throws if none matches.
        string row = Enumerable.Range(1, 10).First(i => Page.ComponentProperty["MMIGrid.Lab_Item[" + i + "].Caption"].EndsWith("FenubarFontSize")).ToString();
        Enter("MMIGrid.Inp_Value[" + row + "]", "11");
        Assert.Contains("<FenubarFontSize>11<", File.ReadAllText(MMIConfig.m_CustomCfgFile));
        Assert.Equal("11", Page.ComponentProperty["MMIGrid.Inp_Value[" + row + "].Value"]);
        Do("DoSetMakerDefault");
        // The maker default puts 10 back into the customer file.
        Assert.Contains("<FenubarFontSize>10<", File.ReadAllText(MMIConfig.m_CustomCfgFile));
    }

    [Fact]
    public void J40_FixedIpAndSharedFolderReachTheRegistryAndConfigInfo()
    {
        Do("DoNetworkSet");
        Enter("Inp_IsEnableDHCP", "0");
        Enter("Inp_IPAddress", "127.000.000.002");
        // The zero-padded entry is expected back as 127.0.0.2.
        Assert.Equal("127.0.0.2", Page.ComponentProperty["Inp_IPAddress.Value"]);
        Enter("Input_PCName", "PT40");
        Enter("Input_DirName", "NC");
        Do("DoNetInputOk");
        // A new NetworkSetting reads the stored address; the share is expected in ConfigInfo.xml
        // as \\PT40\NC.
        Assert.Equal("127.0.0.2", new NetworkSetting().IPAddress1[0]);
        Assert.Contains(@"\\PT40\NC", File.ReadAllText(Paths.Res.Maker.Root + "/Common/ConfigInfo.xml"));
    }

    [Fact]
    public void Rules_MalformedIpIsRefused()
    {
        Do("DoNetworkSet");
        Enter("Inp_IsEnableDHCP", "0");
        // 256 does not fit an address byte, so the field must stay empty and a box appear.
        Enter("Inp_IPAddress", "127.0.0.256");
        Assert.Equal("", Page.ComponentProperty["Inp_IPAddress.Value"]);
        Assert.NotEmpty(mon.Boxes);
    }

    [Fact]
    public void J41_NewServerAddressIsSavedInDipoleSettings()
    {
        // The file text is kept and written back in finally, so the edited address does not stay.
        string file = Paths.Res.RePath(@"Common\DipoleSettings.xml"), text = File.ReadAllText(file);
        try
        {
            Do("DoConnectRemoteServer");
            Assert.Equal("RemoteConnSet", Page.PageName);
            Enter("Inp_ServerIP", "127.0.0.2");
            Do("DoRemoteConnect");
            var x = System.Xml.Linq.XElement.Load(file);
            Assert.Equal("127.0.0.2", (string)x.Element("ServerIP"));
            Assert.Equal("1", (string)x.Element("TransferMode"));
            // Undo takes the edit back: a connect after it writes the address as it was.
            Do("DoUndo");
            Do("DoRemoteConnect");
            Assert.Equal((string)System.Xml.Linq.XElement.Parse(text).Element("ServerIP"), (string)System.Xml.Linq.XElement.Load(file).Element("ServerIP"));
            Do("DoUndo");
        }
        finally { File.WriteAllText(file, text); }
    }

    [Fact]
    public void J42_KernelServerSettingsAreSavedAndTheServerStarts()
    {
        const string file = "/DiskC/Shared/DOTNET/DipoleSettings.xml";
        Assert.True(CustomApi.Fbr_FunctionKey.Button["KernelServSet"].Visible);   // Param > Next: "Server", where the server is
        Do("DoConnectKernelServer");
        Assert.Equal("KernelParamSet", Page.PageName);
        Enter("Inp_TimeOut", "4000");
        Do("DoSetKernelServ");
        Assert.Equal("4000", (string)System.Xml.Linq.XElement.Load(file).Element("TimeOut"));
        // Server processes are listed before and after the start, so only the new ones are killed
        // at the end.
        var before = Servers();
        Do("DoStartKernelServer");
        uint info = 0;
        OcApiTCP.TErrorCode err = 0;
        // Waits up to 60 rounds, about 3 s, for the version query to succeed.
        Pump(() => OcApiTCP.GetRemoteKernelServerVersion("127.0.0.1", 500, ref info, ref err) == 0, 60);
        var started = Servers().Except(before).ToList();
        bool serves = OcApiTCP.GetRemoteKernelServerVersion("127.0.0.1", 500, ref info, ref err) == 0;
        // A process that has already ended throws ArgumentException and is skipped. The asserts
        // come after the kill, so a failure leaves no server running.
        foreach (int pid in started) try { System.Diagnostics.Process.GetProcessById(pid).Kill(); } catch (ArgumentException) { }
        Assert.NotEmpty(started);
        Assert.True(serves);
    }
    static int[] Servers()
    {
        // Scans the numeric /proc entries for a command line holding the server exe and then
        // NO_UI, separated by the NUL that cmdline uses. Entries that vanish mid-scan throw
        // IOException and are skipped.
        return Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(d => d.All(char.IsDigit)).Where(d =>
        {
            try { return File.ReadAllText("/proc/" + d + "/cmdline").Contains("OCAPIServer_WinCE.exe\0NO_UI"); } catch (IOException) { return false; }
        }).Select(int.Parse).ToArray();
    }

    static OCFenuBar Bar { get { return CustomApi.Fbr_FunctionKey; } }
    static void Key(int n) { ProgramRunTests.Key(n); }

    // Diagnos. > Log in, the name and a password typed (pwd, unless typed is given), OK.
    string LogInAs(string user, string pwd, string typed = null)
    {
        string msg = "";
        AuthoManager.AddUser(user);
        AuthoManager.SetUserPassword(user, pwd, ref msg);
        Key(6); Key(7);
        Enter("Inp_UserName", user);
        Enter("Inp_UserPassword", typed ?? pwd);
        Key(1);
        // The user after OK is returned, so a refused login gives back the user who was there
        // before.
        return AuthoManager.CurrentUser;
    }

    [Fact]
    public void J43_LogInChangesTheUserAndAnActionClosedToHimIsRefused()
    {
        string msg = "";
        AuthoManager.AddUser("PT43");
        AuthoManager.SetItemValue("PT43", "DoSystemSet", 0, ref msg);
        try
        {
            // A wrong password leaves the popup and its OK/Exit keys for another try; the right one closes it.
            Assert.Equal("DEFAULT", LogInAs("PT43", "43", "44"));
            Assert.Equal("ScrPopupAutho", Shown);
            Assert.Equal("LogIn", Bar.ActiveFenu);
            Enter("Inp_UserPassword", "43");
            Key(1);
            Assert.Equal("PT43", AuthoManager.CurrentUser);
            Assert.Equal("Diagnostic", Bar.ActiveFenu);
            Assert.Equal("ScrDiagnostic", Shown);
            Assert.Contains("PT43", CustomApi.OCB_Backgnd.ComponentProperty["Lab_CurrentUser.Caption"]);
            Assert.True(CustomApi.Fbr_FunctionKey.Button["LogOut"].Enabled);
            // PT43's right for DoSystemSet is 0, so its screen must not open.
            Do("DoSystemSet");
            Assert.NotEqual("Scr_SystemSet", Shown);
        }
        finally { Do("DoLogOut"); }
        Assert.Equal("DEFAULT", AuthoManager.CurrentUser);
        Key(8); Key(2);   // Next > Forget: only its message, the keys stay
        Assert.Equal("DiagnosticNext", Bar.ActiveFenu);
        Do("DoSystemSet");
        Assert.Equal("Scr_SystemSet", Shown);
    }

    // Next > Change pw: a mismatched new password is refused and the popup stays; a matched one closes it.
    [Fact]
    public void Rules_MismatchedNewPasswordIsRefusedAndAMatchedOneIsTaken()
    {
        try
        {
            Assert.Equal("PT43b", LogInAs("PT43b", "X1"));
            Key(8); Key(4);
            Enter("Inp_NowPassword", "X1");
            Enter("Inp_NewPassword", "Y1");
            Enter("Inp_ConfirmPassword", "Y2");
            // New and confirm differ, so the password stays X1 and the popup stays open.
            Key(1);
            Assert.Equal("X1", AuthoManager.GetUserPassword("PT43b"));
            Assert.Equal("ChangePassword", Bar.ActiveFenu);
            Enter("Inp_ConfirmPassword", "Y1");
            Key(1);
            Assert.Equal("Y1", AuthoManager.GetUserPassword("PT43b"));
            Assert.Equal("DiagnosticNext", Bar.ActiveFenu);
            Assert.Equal("ScrDiagnostic", Shown);
        }
        finally { Do("DoLogOut"); }
    }

    [Fact]
    public void J44_RightClosedInTheAuthorityManagerIsRefusedByTheDispatcher()
    {
        string msg = "";
        // 2 is the value under which DoSystemSet opens, as the closing asserts show; it is set
        // first and put back in finally.
        AuthoManager.SetItemValue("U", "DoSystemSet", 2, ref msg);
        Assert.True(AuthoManager.LogIn("U", "", ref msg));   // the end user's rights count while he is logged in
        Do("ShowAuthorityManager");
        Do("ShowEndUserRights");
        Assert.Equal("Scr_AuthoManager", Shown);
        var set = (OCBrowser)typeof(Scr_AuthoManager).GetField("OCB_AuthoSetting", Any).GetValue(ScreenManager.ActiveScreen);
        // The grid row of DoSystemSet is its index in the screen's action list plus one; DoClose
        // then closes that right for U.
        int row = ((System.Collections.Generic.List<string>)typeof(Scr_AuthoManager).GetField("m_ActionList", Any).GetValue(ScreenManager.ActiveScreen)).IndexOf("DoSystemSet") + 1;
        set.SetFocusTo("AuthoGrid.Inp_ItemValue[" + row + "]");
        Do("DoClose");
        try
        {
            // Leaving the manager applies the change, so DoSystemSet is refused while U is logged
            // in.
            Do("DoExitAuthoritySetting");
            Do("DoSystemSet");
            Assert.NotEqual("Scr_SystemSet", Shown);
        }
        finally { AuthoManager.SetItemValue("U", "DoSystemSet", 2, ref msg); }
        Do("DoSystemSet");
        Assert.Equal("Scr_SystemSet", Shown);
        AuthoManager.LogOut();
    }

    [Fact]
    public void J45_TouchKeyboardTypesIntoTheTouchedParameter()
    {
        int touch = Cnc.Param[3212];
        Cnc.Param[3212] = 1;
        try
        {
            Do("ShowMenuParameter");
            Do("DoShowEndUser");
            Page.SetFocusTo("ParamGrid.Inp_Param[" + Row("182") + "]");
            // Raises the action the touched field would send, which opens Scr_KeyBoard.
            ScreenManager.ActiveScreen.RaiseBrowserAction(Page, new ActionEventArgs("CustomKeyBoard"));
            Pump(() => false, 4);
            Assert.Equal("Scr_KeyBoard", Shown);
            int v = Cnc.Param[182] == 75 ? 57 : 75;
            // The two digits and then ENT, so 75 presses 7, 5, ENT.
            foreach (string k in new[] { v / 10 + "", v % 10 + "", "ENT" })
            {
                ((Button)Page.Component["Btn_" + k].GetType().GetField("Ctl", Any).GetValue(Page.Component["Btn_" + k])).PerformClick();
                Pump(() => false, 2);
            }
            Assert.Equal(v, Cnc.Param[182]);
        }
        finally { Cnc.Param[3212] = touch; }
    }
}

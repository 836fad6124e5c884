/*
 * Checks CncMon's maker extensions. The Mon fixture copies the example custom pages, the schema
 * and the plugin into the maker directory before FrmBackgnd is built, and deletes them after the
 * window is disposed. Each test drives the window with action strings, as CncMonTests does, or
 * presses page buttons found by caption, and starts on the Machine screen with Boxes emptied.
 * Refused actions are checked by signing in from a one-user Users.txt. FavouriteTests reuses the
 * fixture base with NewMMI set to 1 in the settings dictionary, reached by reflection, and picks a
 * favourite through keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using CncMon;
using Xunit;
using ReLayout = Calleno.MMICommon.Tools.ReLayout;

// Extension jobs 56-63 of CncMon: the maker's custom pages and plugin of examples/ put in place as the README says,
// then FrmBackgnd built as Main builds it and driven by action strings.
public class ExtensionTests : IClassFixture<ExtensionTests.Mon>
{
    static readonly string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", ".."));
    /// <summary>
    /// Placed paths are relative both to Maker and to examples/custom/Common; the same list drives
    /// copying and deleting.
    /// </summary>
    const string Maker = "/DiskC/OCRes/Common";
    static readonly string[] Placed = { "AppData/Demo.xml", "AppData/DemoPopup.xml", "AppData/Project.beproj", "Schema/CustomXMLDBData.xml" };

    public class Mon : CncMonTests.Mon
    {
        protected override void BeforeStart()
        {
            foreach (string f in Placed)
            {
                // Directories are created before copying, and true overwrites files left by an
                // earlier run.
                Directory.CreateDirectory(Path.GetDirectoryName(Maker + "/" + f));
                File.Copy(Path.Combine(Repo, "examples/custom/Common", f), Maker + "/" + f, true);
            }
            // The plugin config and the built ExamplePlugin.dll go under Plugin/Config and
            // Plugin/Dll.
            Directory.CreateDirectory(Maker + "/Plugin/Config");
            Directory.CreateDirectory(Maker + "/Plugin/Dll");
            File.Copy(Path.Combine(Repo, "examples/plugin/Plugin.config"), Maker + "/Plugin/Config/Plugin.config", true);
            File.Copy(Path.Combine(Repo, "bin/ExamplePlugin.dll"), Maker + "/Plugin/Dll/ExamplePlugin.dll", true);
        }

        public override void Dispose()
        {
            base.Dispose();
            // Only the copied files are deleted; the AppData and Schema directories stay, while
            // the Plugin tree is removed whole.
            foreach (string f in Placed) File.Delete(Maker + "/" + f);
            if (Directory.Exists(Maker + "/Plugin")) Directory.Delete(Maker + "/Plugin", true);
        }
    }

    /// <summary>
    /// Without the Static flag, only instance members of FrmBackgnd are reached here.
    /// </summary>
    static readonly BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
    readonly Mon mon;
    /// <summary>
    /// Boxes is cleared per test so assertions see only this test's boxes.
    /// </summary>
    public ExtensionTests(Mon m) { mon = m; mon.Boxes.Clear(); Do("ShowMenuMachine"); }

    /// <summary>
    /// The default 100 rounds is about five seconds.
    /// </summary>
    static void Pump(Func<bool> done, int max = 100)
    {
        for (int i = 0; i < max && !done(); i++)
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(50);
        }
    }

    object Call(string method, params object[] args) { return typeof(FrmBackgnd).GetMethod(method, Any).Invoke(mon.F, args); }
    void Do(string action) { Call("Fbr_FunctionKey_DoAction", mon.F, new ActionEventArgs(action)); Pump(() => false, 4); }
    ScreenManager Sm { get { return (ScreenManager)typeof(FrmBackgnd).GetField("m_ScreenManager", Any).GetValue(mon.F); } }
    static string Shown { get { return ScreenManager.ActiveScreen.GetType().Name; } }

    // Presses the button of that caption on the active screen's page, as the operator would.
    static void Press(string caption)
    {
        // all is declared first so the lambda can call itself; it yields each descendant before
        // that descendant's own children, and First throws when no button has that caption.
        Func<Control, IEnumerable<Control>> all = null;
        all = c => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(all(x)));
        ((Button)all(ScreenManager.ActiveScreen).First(c => c is Button && c.Text == caption)).PerformClick();
        Pump(() => false, 4);
    }

    /// <summary>
    /// Writes a Users.txt whose one user OP1 has the given rights, reloads the users and logs in;
    /// SignOut undoes all three.
    /// </summary>
    static void SignIn(string rights)
    {
        File.WriteAllText("/DiskC/OpenCNC/Data/Users.txt", "U\t\t\nOP1\tpw\t" + rights + "\n");
        AuthoManager.Init();
        string msg = "";
        AuthoManager.LogIn("OP1", "pw", ref msg);
    }

    static void SignOut()
    {
        AuthoManager.LogOut();
        File.Delete("/DiskC/OpenCNC/Data/Users.txt");
        AuthoManager.Init();
    }

    [Fact]
    public void J56_CustomXmlPageOpensAndItsCustomDevButtonWritesTheKernel()
    {
        // R100 starts at 0, and Demo.xml's On button must set it to 1.
        Cnc.PLC.RRegister[100] = 0;
        Do("CUSTOMXML_Demo.xml");
        Assert.Same(ScreenManager.Screen_CustomXML, ScreenManager.ActiveScreen);
        Press("On");
        Assert.Equal(1, Cnc.PLC.RRegister[100]);
        // R101 = 120 before the popup opens, so its focused field must show 120.
        Cnc.PLC.RRegister[101] = 120;
        Press("Feed...");
        Assert.Same(ScreenManager.Screen_PopupCustomXML, ScreenManager.ActiveScreen);
        Assert.Equal("120", CncMonTests.FocusedText(mon.F));
        Press("Close");
        Assert.Same(ScreenManager.Screen_CustomXML, ScreenManager.ActiveScreen);
        // The popup panel is a child of the custom page; POPUPPAN must show it, and DOCLOSEPOPUP
        // hide it.
        var pan = ScreenManager.Screen_CustomXML.Controls.OfType<ScrPopupCustomPanel>().Single();
        Do("POPUPPAN_DemoPopup.xml");
        Assert.True(pan.Visible);
        Do("DOCLOSEPOPUP");
        Assert.False(pan.Visible);
    }

    // M11 in TCP mode: a main program assigned from the maker's page by CUSTOMACT (no file manager choice before it: the
    // Run page's program source, GlobalVar[1000], is still vacant) is shown by the Run key without an error box.
    [Fact]
    public void M11_InTcpModeAProgramAssignedFromAMakerPageOpensOnTheRunPage()
    {
        File.WriteAllText("/DiskC/OpenCNC/NcFiles/O5555", "G0 X1.\nM30\n");
        // The server runs with NO_UI; the connect is tried every 50 ms, up to 200 times.
        var server = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", Path.Combine(Repo, "bin/OCAPIServer_WinCE.exe NO_UI")) { UseShellExecute = false });
        try
        {
            for (int i = 0; i < 200 && !OcApiTCP.Connect("127.0.0.1", 1000); i++) System.Threading.Thread.Sleep(50);
            Assert.True(OcApiTCP.IsTCPMode());
            // Opening the page, assigning O5555 and returning to the main menu come in one list;
            // F3 on the bar is then the Run key.
            Do("CUSTOMXML_Demo.xml;CUSTOMACT_ASSIGN_MAIN=O5555;FENULINKTO_main");
            CustomApi.Fbr_FunctionKey.SendKeyDown(Keys.F3);
            Pump(() => false, 20);
            Assert.Equal("Scr_Monitor", Shown);
            Assert.Equal("O5555", Cnc.State.CurrentMainProgram);
            // Boxes must be empty: any error box would have been recorded by the closer.
            Assert.Empty(mon.Boxes);
        }
        finally
        {
            // The link is dropped before the server is killed.
            OcApiTCP.DisconnectEx();
            server.Kill();
        }
    }

    [Fact]
    public void J60_AComponentActionReachesTheComponentOfItsName()
    {
        Do("COMP_OCTFOCUS_ScrProgramEditor_Txt1");
        // focusedExtObj must be the very object the component manager holds under that name.
        Assert.Same(ExtCompManager.FindCompInfo("ScrProgramEditor_Txt1").obj, ExtCompManager.focusedExtObj);
    }

    [Fact]
    public void J59_TheExamplePluginScreenIsSwitchedTo()
    {
        Do("CUSTOMPLUGIN_Example");
        Assert.Equal("ExampleScreen", Shown);
        Assert.True(ScreenManager.ActiveScreen.Visible);
    }

    [Fact]
    public void J61_AnActionWritesItsOperationLogEntry()
    {
        string log = "/DiskC/OpenCNC/Log/OPLog.dat";
        // Bytes appended after the old length are read as 4-byte entries of two UInt16s, so 8 new
        // bytes give two entries and a partial last entry is dropped.
        long n = new FileInfo(log).Length;
        Do("ShowMenuAlarm");
        byte[] b = File.ReadAllBytes(log).Skip((int)n).ToArray();
        var added = Enumerable.Range(0, b.Length / 4).Select(i => new Cnc.TOPLog(BitConverter.ToUInt16(b, 4 * i), BitConverter.ToUInt16(b, 4 * i + 2)));
        Assert.Contains(added, e => e.ID == 0x1005 && Log.GetLogDisplay(e) == "Alarm page");
    }

    [Fact]
    public void J62_TheShippedSettingOffersNoFavouriteKey()
    {
        // NewMMI=0: FrmBackgnd creates no Scr_MyFavorite, so Param > Next > Next has no "Favorite" key.
        Assert.False(CustomApi.Fbr_FunctionKey.Button["ParameterNext2.MyFavorite"].Visible);
    }

    [Fact]
    public void J63_F9OpensTheHelpOfTheActiveScreen()
    {
        mon.Helps.Clear();
        // The menu is saved so the test can check that F9 leaves it unchanged.
        string menu = CustomApi.Fbr_FunctionKey.ActiveFenu;
        // The bar's KeyDown is called directly with F9; exactly one help window must be recorded,
        // its title naming HelpPosition.htm.
        Call("Fbr_FunctionKey_KeyDown", mon.F, new KeyEventArgs(Keys.F9));
        Pump(() => mon.Helps.Count > 0);
        Assert.Contains("HelpPosition.htm", Assert.Single(mon.Helps));
        Assert.Equal(menu, CustomApi.Fbr_FunctionKey.ActiveFenu);
    }

    [Fact]
    public void Popup_SizeComesFromTheActionOrItsOptions()
    {
        Do("POPUPXML_DemoPopup.xml_300_150");
        // ReLayout.Size scales the design size, so both forms must give the scaled size: 300 and
        // 150 by position, or the W= and H= options with T=0.
        Assert.Equal(ReLayout.Size(300, 150), ScreenManager.Screen_PopupCustomXML.Size);
        Do("DoExitPopup");
        Do("POPUPXML_DemoPopup.xml_W=320_H=160_T=0");
        Assert.Equal(ReLayout.Size(320, 160), ScreenManager.Screen_PopupCustomXML.Size);
        Do("DoExitPopup");
    }

    [Fact]
    public void Dispatch_ADuplicatedKeyIsReportedAndTheFirstOneKept()
    {
        // The new screen registers a key that the alarm screen already has; AddScreen must report
        // it in a box, and ShowMenuAlarm must still reach ScrAlarm.
        var dup = new ScreenBase { Name = "Dup" };
        dup.AddAction("ShowMenuAlarm", delegate { });
        Sm.AddScreen(dup, mon.F);
        Pump(() => mon.Boxes.Count > 0);
        Assert.Contains(mon.Boxes, b => b.Contains("Dup has duplicated key 'ShowMenuAlarm'"));
        Do("ShowMenuAlarm");
        Assert.Equal("ScrAlarm", Shown);
    }

    [Fact]
    public void Plugin_AConfigNamingAMissingDllIsReported()
    {
        // A config naming Missing.dll goes into the parameter directory; a separate ScreenManager
        // on a new panel loads plugins, with Example still found and Missing not.
        string cfg = Paths.Dir.Param.Replace('\\', '/') + "/Plugin.Config";
        File.WriteAllText(cfg, "<Configuration><Plugins><Plugin Name=\"Missing\" Type=\"Missing.Plugin\" File=\"Missing.dll\"/></Plugins></Configuration>");
        try
        {
            var sm = new ScreenManager(new Panel());
            sm.PluginLoad(new Form());
            Pump(() => mon.Boxes.Count > 0);
            Assert.NotEmpty(mon.Boxes);
            Assert.True(sm.PluginExits("Example"));
            Assert.False(sm.PluginExits("Missing"));
            mon.Boxes.Clear();
            // The missing plugin's action must raise a box naming plugin.config.
            sm.ProcessAction(this, new ActionEventArgs("CUSTOMPLUGIN_Missing"), "CUSTOMPLUGIN");
            Pump(() => mon.Boxes.Count > 0);
            Assert.Contains(mon.Boxes, b => b.Contains("plugin.config"));
        }
        finally
        {
            File.Delete(cfg);
        }
    }

    [Fact]
    public void Authority_ARefusedCustomPageIsNotShown()
    {
        // The right CUSTOMXML_Demo.xml=0 refuses the page, so the screen must stay Scr_PosCoord.
        SignIn("CUSTOMXML_Demo.xml=0");
        try
        {
            Do("CUSTOMXML_Demo.xml");
            Assert.Equal("Scr_PosCoord", Shown);
        }
        finally
        {
            SignOut();
        }
    }
}

// Job 62 on the setting under which FrmBackgnd creates Scr_MyFavorite: the new MMI (NewMMI=1 in OpenCNC.ini) with the
// 8-key bar.
public class FavouriteTests : IClassFixture<FavouriteTests.Mon>
{
    public class Mon : CncMonTests.Mon
    {
        /// <summary>
        /// OcSettings.All is non-public and static, so it is read once by reflection; BeforeStart
        /// saves and changes NewMMI before the window exists, and Dispose restores it after the
        /// window goes.
        /// </summary>
        static readonly Dictionary<string, string> Ini = (Dictionary<string, string>)typeof(Cnc).Assembly.GetType("Calleno.OpenCNC.OcSettings").GetProperty("All", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        string shipped;

        protected override void BeforeStart() { shipped = Ini["NewMMI"]; Ini["NewMMI"] = "1"; }

        public override void Dispose()
        {
            base.Dispose();
            Ini["NewMMI"] = shipped;
        }
    }

    /// <summary>
    /// Each test starts from the main menu.
    /// </summary>
    public FavouriteTests(Mon m) { CustomApi.Fbr_FunctionKey.LinkTo("main"); }

    [Fact]
    public void J62_AFavouriteKeyIsPickedSavedAndUsed()
    {
        // The customer config is saved, or noted as absent, and is restored together with
        // MMIConfig.Init in finally.
        string customer = MMIConfig.m_CustomCfgFile.Replace('\\', '/');
        string saved = File.Exists(customer) ? File.ReadAllText(customer) : null;
        try
        {
            // Key 7 and then key 8 three times must lead to Scr_MyFavorite.
            ProgramRunTests.Key(7);
            ProgramRunTests.Key(8);
            ProgramRunTests.Key(8);
            ProgramRunTests.Key(8);
            Assert.Equal("Scr_MyFavorite", ScreenManager.ActiveScreen.GetType().Name);
            var page = ScreenManager.ActiveScreen.Controls.OfType<OCBrowser>().First();
            // Slot MyFavorite-2 gets main.Alarm; key 1 with the list focused must save it into the
            // customer file under the slot name.
            page.ComponentProperty["Lst_Slot.Value"] = "MyFavorite-2";
            page.ComponentProperty["Lst_Favor.Value"] = "main.Alarm";
            var list = page.Controls.OfType<ComboBox>().First();
            list.Focus();
            ProgramRunTests.Key(1);
            Assert.Contains("<MyFavorite-2>main.Alarm</MyFavorite-2>", File.ReadAllText(customer));
            // The list keeps the focus, so the soft keys still reach the bar.
            Assert.True(list.Focused);
            // Key 2 must then open the alarm screen picked for that slot.
            ProgramRunTests.Key(2);
            Assert.Equal("ScrAlarm", ScreenManager.ActiveScreen.GetType().Name);
        }
        finally
        {
            if (saved == null) File.Delete(customer); else File.WriteAllText(customer, saved);
            MMIConfig.Init();
        }
    }
}

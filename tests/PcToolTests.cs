// The PC tool (001): one test per job P1-P11 through Form1's own handlers, with the kernel server and the
// FTP service running, then the rules they rest on (range check, lost link, sort order).
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Xunit;

/// <summary>
/// xUnit builds this fixture once for PcToolTests and disposes it after that class's last test. Its
/// constructor prepares the device drives, starts the FTP service and starts the kernel server, so
/// every test finds the drives, the FTP service and the kernel server already running. StopKernel
/// and StartKernel let a test take the kernel down and bring it back.
/// </summary>
public class PcToolServers : IDisposable
{
    /// <summary>
    /// The repository root, used to find the stubs scripts and bin/OCAPIServer_WinCE.exe; it comes
    /// from where this source file was compiled, not from the working directory.
    /// </summary>
    public static readonly string Repo = RepoOf();
    Process kernel;
    /// <summary>
    /// The trimmed standard output of stubs/ftp/start.sh. Dispose parses it as a process id to
    /// kill, and does nothing with it when it is empty.
    /// </summary>
    string ftp;

    /// <summary>
    /// With no argument, CallerFilePath fills f at compile time with this file's path. For example,
    /// /r/tests/PcToolTests.cs gives /r/tests, and "/r/tests/.." becomes /r.
    /// </summary>
    static string RepoOf([CallerFilePath] string f = "") { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(f), "..")); }

    public PcToolServers()
    {
        // Sh asserts exit code 0, so a failing script stops the fixture from being built and fails
        // every test in the class.
        Sh("stubs/drives.sh");
        ftp = Sh("stubs/ftp/start.sh").Trim();
        StartKernel();
    }

    /// <summary>
    /// Runs a repository script with bash and returns its standard output.
    /// </summary>
    static string Sh(string script)
    {
        var p = Process.Start(new ProcessStartInfo("bash", Path.Combine(Repo, script)) { UseShellExecute = false, RedirectStandardOutput = true });
        // The whole output is read before WaitForExit, so the child cannot block on a full output
        // pipe while this thread waits for it to exit.
        string o = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
        return o;
    }

    /// <summary>
    /// Starts the kernel server under mono and waits for its listener. It tries port 6011 up to 100
    /// times, about 10 s in all, and returns at the first connection that succeeds. If none
    /// succeeds it returns without failing, and the tests then fail at Connect.
    /// </summary>
    public void StartKernel()
    {
        kernel = Process.Start(new ProcessStartInfo("mono", Path.Combine(Repo, "bin", "OCAPIServer_WinCE.exe")) { UseShellExecute = false, RedirectStandardOutput = true });
        // The Thread.Sleep sits in the loop's iterator, so it runs only after a failed attempt; a
        // successful connect returns before any pause.
        for (int i = 0; i < 100; i++, Thread.Sleep(100))
            try { new TcpClient("127.0.0.1", 6011).Close(); return; } catch (SocketException) { }
    }

    /// <summary>
    /// WaitForExit makes sure the old process has ended before the caller goes on, for example
    /// before StartKernel launches a new one.
    /// </summary>
    public void StopKernel() { kernel.Kill(); kernel.WaitForExit(); }

    public void Dispose()
    {
        StopKernel();
        // int.Parse throws when the script printed anything other than a number.
        if (ftp != "") Process.GetProcessById(int.Parse(ftp)).Kill();
    }
}

/// <summary>
/// xUnit makes a new instance for each test, so reply, dialogs and form start fresh each time. The
/// PcToolServers fixture is shared by all of them. Each test reaches Form1's private fields and
/// handlers by name through reflection.
/// </summary>
public class PcToolTests : IClassFixture<PcToolServers>
{
    static readonly Assembly App = Assembly.Load("WindowsFormsApplication1");
    /// <summary>
    /// Lets GetField and GetMethod find private members as well as public ones.
    /// </summary>
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
    /// <summary>
    /// Nc is the controller's NC program folder as this host sees it, and the tests write programs
    /// there directly. Tmp holds the files the tests export.
    /// </summary>
    static readonly string Nc = "/DiskC/OpenCNC/NcFiles/", Tmp = Path.Combine(Path.GetTempPath(), "pctool");
    readonly PcToolServers servers;
    Form form;
    /// <summary>
    /// The text Answer types into an InputBox or a file dialog; a test sets it before the click
    /// that opens that dialog.
    /// </summary>
    string reply;
    /// <summary>
    /// The title of each dialog Answer handled, in order. Tests count the entries or look for a
    /// title.
    /// </summary>
    readonly List<string> dialogs = new List<string>();

    public PcToolTests(PcToolServers s) { servers = s; Directory.CreateDirectory(Tmp); }

    // Runs a test on a UI thread with a shown Form1; every dialog it opens is answered (OK, with `reply` as the file or name).
    void Ui(Action body)
    {
        // Set on the UI thread and rethrown on the test thread, because an assertion failing
        // inside body throws on the UI thread, where xUnit would not see it.
        Exception err = null;
        var t = new Thread(() =>
        {
            form = (Form)Activator.CreateInstance(App.GetType("WindowsFormsApplication1.Form1"));
            // The WinForms timer ticks on this thread's message loop. That loop runs inside a
            // modal dialog's own loop or in WaitFor's DoEvents, so Answer can close dialogs that
            // body is blocked on.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += delegate { Answer(); };
            try { form.Show(); timer.Start(); body(); }
            catch (Exception e) { err = e; }
            finally
            {
                timer.Stop();
                form.Close();
                // Removes this form's TCPRetrying and TCPRetried methods from OcApiTCP's static
                // events. A delegate with the same target and method compares equal, so -= finds
                // the one that was added. Without this, the disposed form would stay subscribed
                // into later tests.
                OcApiTCP.TCPRetrying -= (OcApiTCP.RetryingEventHandler)Delegate.CreateDelegate(typeof(OcApiTCP.RetryingEventHandler), form, "TCPRetrying");
                OcApiTCP.TCPRetried -= (OcApiTCP.RetriedEventHandler)Delegate.CreateDelegate(typeof(OcApiTCP.RetriedEventHandler), form, "TCPRetried");
                form.Dispose();
            }
        });
        // WinForms and its common dialogs need a single-threaded apartment.
        t.SetApartmentState(ApartmentState.STA);
        t.Start();
        t.Join();
        if (err != null) throw new Exception("UI thread", err);
    }

    /// <summary>
    /// Handles each visible form other than Form1, except a ProgressDialog, which it leaves open.
    /// An InputBox gets reply and is then closed with OK. A common file dialog gets reply in its
    /// file-name box and is confirmed with Open or Save. Any other form is closed with OK.
    /// </summary>
    void Answer()
    {
        // The list is copied because setting DialogResult closes forms, which changes OpenForms
        // during the loop.
        foreach (Form d in Application.OpenForms.Cast<Form>().ToList())
        {
            if (d == form || !d.Visible || d.GetType().Name == "ProgressDialog") continue;
            dialogs.Add(d.Text);
            // From the 21st dialog on, each one is still recorded but cancelled, so a handler that
            // keeps opening dialogs cannot loop forever.
            if (dialogs.Count > 20) { d.DialogResult = DialogResult.Cancel; continue; }
            if (d.GetType().Name == "InputBox") Call(d, "setTextBox", reply);
            if (d.GetType().FullName.Contains("CommonDialog"))
            {
                // The exact type ComboBox with DropDown style picks the editable file-name box and
                // passes over other combo boxes and subclasses.
                d.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = reply;
                d.Controls.OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
            }
            else d.DialogResult = DialogResult.OK;
        }
    }

    static T Get<T>(object o, string name) { return (T)o.GetType().GetField(name, Any).GetValue(o); }
    static object Call(object o, string name, params object[] args) { return o.GetType().GetMethod(name, Any).Invoke(o, args); }
    /// <summary>
    /// Calls a handler directly with the form as sender, so it runs at once on the UI thread
    /// without a real button click.
    /// </summary>
    void Click(string handler) { Call(form, handler, form, EventArgs.Empty); }
    string Text(string control) { return Get<Control>(form, control).Text; }
    bool Online { get { return Get<bool>(form, "online"); } }

    /// <summary>
    /// Polls done, pumping messages between checks so the form's timers and callbacks can move on.
    /// It fails with "timed out" after ms milliseconds, 8000 by default.
    /// </summary>
    static void WaitFor(Func<bool> done, int ms = 8000)
    {
        var sw = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(sw.ElapsedMilliseconds < ms, "timed out");
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    void Connect()
    {
        Click("connect_btn_Click");
        Assert.True(Online);
    }

    /// <summary>
    /// Calls a drop handler directly with text data; the target control is the sender. The
    /// "fromtree" and "fromftp" prefixes in the data mark which side the drag came from.
    /// </summary>
    void Drop(string handler, string target, string data)
    {
        Call(form, handler, Get<Control>(form, target), new DragEventArgs(new DataObject(DataFormats.StringFormat, data), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
    }

    /// <summary>
    /// Names are in the list's current display order, which the sort test depends on.
    /// </summary>
    string[] FtpNames() { return Get<ListView>(form, "FTP_listView").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray(); }

    /// <summary>
    /// Selects exactly the named item and clears every other selection.
    /// </summary>
    void Select(string name)
    {
        foreach (ListViewItem i in Get<ListView>(form, "FTP_listView").Items) i.Selected = i.Text == name;
    }

    /// <summary>
    /// Edits column 1, the value column, through the grid's editing control and then commits it, so
    /// the grid handles the value as it would a typed one.
    /// </summary>
    void EditCell(string grid, int row, string value)
    {
        var g = Get<DataGridView>(form, grid);
        g.CurrentCell = g.Rows[row].Cells[1];
        g.BeginEdit(true);
        g.EditingControl.Text = value;
        g.EndEdit();
    }

    [Fact]
    public void P1_ConnectAndDisconnect()
    {
        Ui(() =>
        {
            Connect();
            Assert.Equal("Disconnect", Text("connect_btn"));
            // The kernel address is shown as a dotted IPv4 address.
            Assert.Matches(@"^\d+\.\d+\.\d+\.\d+$", Text("Ker_textbox"));
            Assert.True(Get<Control>(form, "Mon_btn").Enabled);
            Click("connect_btn_Click");
            Assert.False(Online);
            Assert.False(OcApiTCP.isConnected());
            Assert.Equal("Connect", Text("connect_btn"));
        });
    }

    [Fact]
    public void P2_ParameterEditIsWrittenBack()
    {
        Ui(() =>
        {
            Connect();
            // Picks a value that differs from the current one, 3 when Pr17 is 2 and 2 otherwise,
            // so the write can be seen. Row 1 of ParaGridView1 is expected to be Pr17.
            int v = Cnc.Param[17] == 2 ? 3 : 2;
            EditCell("ParaGridView1", 1, v.ToString());
            Click("ParaUpdateBtn_Click");
            Assert.Equal(v, Cnc.Param[17]);
            Assert.Equal(v, Get<DataTable>(form, "ParaValTable").Rows[1][1]);
            Cnc.Param[8105] = 77;
            Get<TabControl>(form, "tabControl1").SelectedIndex = 1;
            Click("ParaRefreshBtn_Click");
            // The refresh must read Pr8105 back from the kernel into row 104 of ParaValTable1.
            Assert.Equal(77, Get<DataTable>(form, "ParaValTable1").Rows[104][1]);
        });
    }

    [Fact]
    public void P3_DebugValues()
    {
        Ui(() =>
        {
            Connect();
            Cnc.DebugVar[307] = 4242;
            Click("DbgValBtn_Click");
            Assert.True(Get<Control>(form, "DbgValPan").Visible);
            Assert.Equal(4242, Get<DataTable>(form, "DbgValTable").Rows[7][7]);
        });
    }

    [Fact]
    public void P4_MonitorShowsTheRunningProgram()
    {
        File.WriteAllText(Nc + "O0123", "O0123\nG90 G0 X0 Y0 Z0\nG1 X5 F300\nG1 Y5\nM30\n");
        Ui(() =>
        {
            Connect();
            Click("stop_btn_Click");
            Cnc.PLC.RRegister[522] = 123;
            // Disconnects and connects again so the tool takes program 123 from R522 on its next
            // connect.
            Click("connect_btn_Click");
            Connect(); // on connecting, the tool takes the program assigned on the controller
            Click("Mon_btn_Click");
            Assert.Equal("O0123", Text("pro_label"));
            Assert.StartsWith("O0123\nG90 G0", Text("Mon_file_context_box"));
            Click("run_btn_Click");
            WaitFor(() => Text("running_program_line") == "3" && Text("FeedrateX") != "0" && double.Parse(Text("machine_X_axis")) > 0);
            Assert.Equal(Color.Blue, Get<RichTextBox>(form, "Mon_file_context_box").SelectionColor);
            Assert.Equal("G1 X5 F300", Get<RichTextBox>(form, "Mon_file_context_box").SelectedText);
            Click("stop_btn_Click");
        });
    }

    [Fact]
    public void P5_AlarmAndStatus()
    {
        // Removes O9876 from the controller so that running it raises the compiler alarm.
        File.Delete(Nc + "O9876");
        Ui(() =>
        {
            Connect();
            Cnc.PLC.RRegister[522] = 9876;
            Click("run_btn_Click");
            WaitFor(() => Text("MarqMsg") == "Compiler Alarm: No.1");
            Assert.Equal(Color.Red, Get<Control>(form, "MarqMsg").ForeColor);
            Click("stop_btn_Click");
            WaitFor(() => Text("MarqMsg") == "ON LINE");
        });
    }

    [Fact]
    public void P6_CycleStartFeedHoldReset()
    {
        // A single 50 mm move at F600, long enough that feed hold can stop it halfway.
        File.WriteAllText(Nc + "O0124", "O0124\nG90 G0 X0 Y0 Z0\nG1 X50 F600\nM30\n");
        Ui(() =>
        {
            Connect();
            Click("stop_btn_Click");
            Cnc.PLC.RRegister[522] = 124;
            Click("run_btn_Click");
            WaitFor(() => Cnc.State.CncStatus == Cnc.ECncStatus.Run && Cnc.State[101] > 0);
            Click("FeedHoldBtn_Click");
            Assert.Equal(Cnc.ECncStatus.FeedHold, Cnc.State.CncStatus);
            // The X position sampled 200 ms apart must not change while the feed is held.
            int x = Cnc.State[101];
            Thread.Sleep(200);
            Assert.Equal(x, Cnc.State[101]);
            Click("stop_btn_Click");
            Assert.Equal(Cnc.ECncStatus.Idle, Cnc.State.CncStatus);
        });
    }

    [Fact]
    public void P7_OfflineSimulation()
    {
        Ui(() =>
        {
            // Saves Pr5 to Pr29 (Range(5, 25) gives 5..29), with keep[n - 5] holding Pr n.
            int[] keep = Enumerable.Range(5, 25).Select(n => Cnc.Param[n]).ToArray();
            try
            {
                string dir = Get<FileDialog>(form, "openFileDialog").InitialDirectory;
                Directory.CreateDirectory(dir);
                File.WriteAllText(dir + "/O0001", "O0001\nG90 G0 X10 Y20 Z0\nG1 X30 F1000\nM30\n");
                reply = dir + "/O0001";
                Click("LoadFileBtn_Click");
                Assert.Equal("O0001", Text("NCFileNameLbl"));
                Assert.StartsWith("O0001\nG90", Text("File_box"));
                // Load plays the program, one block a tick; Step then starts it again and runs one block at a time.
                var view = Get<Calleno.OpenCNC.Forms.OCSimuView>(form, "ocSimView");
                WaitFor(() => view.LineNo == 4);
                Click("Step_btn_Click");
                Click("Step_btn_Click");
                Assert.Equal("10", Text("sim_x_label"));
                Assert.Equal("20", Text("sim_Y_label"));
                Assert.Equal("3", Text("sim_lineNo"));
                Assert.Equal("G1 X30 F1000", Get<RichTextBox>(form, "File_box").SelectedText);
                Click("Play_btn_Click");
                Assert.Equal("2", Text("sim_lineNo"));
                WaitFor(() => view.LineNo == 4);
                // X30 reads back as 30000 in Position[0].
                Assert.Equal(30000, (int)view.Position[0]);
            }
            // Load sets the axes of its simulation (Pr5..Pr29) in the kernel, and with them its Param.dat: they go back.
            finally { for (int n = 5; n < 30; n++) Cnc.Param[n] = keep[n - 5]; }
        });
    }

    [Fact]
    public void P8_Editor()
    {
        // The same reply answers both the Save and the Open dialog. The file is deleted first, so
        // only the save can have created it.
        reply = Path.Combine(Tmp, "edit.nc");
        File.Delete(reply);
        Ui(() =>
        {
            Click("newToolStripMenuItem_Click");
            Assert.Equal("New file", Get<ToolStripStatusLabel>(form, "Editor_filename_label").Text);
            Get<TextBox>(form, "editor_box").Text = "G0 X1";
            Click("saveToolStripMenuItem_Click");
            Assert.Equal("G0 X1", File.ReadAllText(reply));
            Click("newToolStripMenuItem_Click");
            Click("OpenToolStripMenuItem_Click");
            Assert.Equal("G0 X1", Text("editor_box"));
            Assert.Equal(reply, Get<ToolStripStatusLabel>(form, "Editor_filename_label").Text);
        });
    }

    // A drag from the local tree as Mono's TreeView gets it: the button goes down on the node, the pointer crosses
    // the tree (over the node, then below the nodes, over none), the drop is on the controller list, and the pointer
    // comes back over the tree (the button-up went to the list).
    void DragToController(TreeNode n)
    {
        var tree = Get<TreeView>(form, "Local_treeView");
        // A point just inside the node's bounds, so the mouse-down lands on the node.
        var at = new Point(n.Bounds.X + 2, n.Bounds.Y + 2);
        Call(tree, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0));
        foreach (var p in new[] { at, new Point(at.X, tree.Height - 5) })
        {
            Point s = tree.PointToScreen(p);
            // DragEventArgs carry screen coordinates, so each tree point is converted first.
            Call(form, "Local_treeView_DragOver", tree, new DragEventArgs(null, 0, s.X, s.Y, DragDropEffects.Copy, DragDropEffects.Copy));
        }
        // The tree node's Tag holds its FileSystemInfo, and the drop data carries that full path
        // after the "fromtree" prefix.
        Drop("FTP_listView_DragDrop", "FTP_listView", "fromtree" + ((FileSystemInfo)n.Tag).FullName);
        Call(tree, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, at.X + 40, at.Y + 40, 0));
    }

    [Fact]
    public void P9_FtpFileManager()
    {
        string cwd = Environment.CurrentDirectory, local = "/c:/RALMERIO/30GM/Motion_Programs";
        Environment.CurrentDirectory = "/"; // the README's start
        File.WriteAllText(local + "/O0777", "G0 X7");
        File.WriteAllText(local + "/O0779", "G0 X9");
        // Clears the controller copies so any file found there later must come from this test's
        // upload or rename.
        foreach (var n in new[] { "O0777", "O0778", "O0779" }) File.Delete(Nc + n);
        try
        {
            Ui(() =>
            {
                Click("FileMang_btn_Click");
                var files = Get<TreeView>(form, "Local_treeView").Nodes[0].Nodes.Cast<TreeNode>().ToList();
                DragToController(files.Single(n => n.Text == "O0777"));
                DragToController(files.Single(n => n.Text == "O0779"));
                Assert.Equal("G0 X7", File.ReadAllText(Nc + "O0777"));
                Assert.Equal("G0 X9", File.ReadAllText(Nc + "O0779"));
                Assert.Contains("O0777", FtpNames());
                Select("O0777");
                reply = "O0778";
                Click("renameToolStripMenuItem_Click");
                Assert.Contains("O0778", FtpNames());
                Assert.False(File.Exists(Nc + "O0777"));
                File.Delete(local + "/O0778");
                Select("O0778");
                Drop("Local_treeView_DragDrop", "Local_treeView", "fromftpO0778");
                Assert.Equal("G0 X7", File.ReadAllText(local + "/O0778"));
                Select("O0778");
                Click("deleteToolStripMenuItem_Click");
                Assert.DoesNotContain("O0778", FtpNames());
                Assert.False(File.Exists(Nc + "O0778"));
                // A rename to a taken name, a file gone from the controller and a file dropped from the shell each
                // end in a message.
                int shown = dialogs.Count;
                Select("O0779");
                reply = "O0779";
                Click("renameToolStripMenuItem_Click");
                // Renaming a file to its own name must leave it in place.
                Assert.True(File.Exists(Nc + "O0779"));
                File.Delete(Nc + "O0779");
                Drop("Local_treeView_DragDrop", "Local_treeView", "fromftpO0779");
                Call(form, "Local_treeView_DragDrop", Get<Control>(form, "Local_treeView"), new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { local + "/O0779" }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
                // The count is a lower bound, so extra dialogs from any of the three cases do not
                // fail the test.
                Assert.True(dialogs.Count >= shown + 4);
            });
        }
        finally { Environment.CurrentDirectory = cwd; }
    }

    [Fact]
    public void P10_ParamDatAndLadderRoundTrip()
    {
        string dat = Path.Combine(Tmp, "sys.dat"), plu = Path.Combine(Tmp, "io.plu"), lad = "/DiskC/OpenCNC/Ladder/cnc.lad";
        File.Delete(dat);
        File.Delete(plu);
        // 37 bytes from 0 to 252 in steps of 7; none wraps past 255.
        byte[] ladder = Enumerable.Range(0, 37).Select(i => (byte)(i * 7)).ToArray();
        File.WriteAllBytes(lad, ladder);
        Ui(() =>
        {
            Connect();
            reply = dat;
            Click("ParaExportBtn_Click");
            byte[] saved = File.ReadAllBytes(dat);
            Assert.Equal(File.ReadAllBytes("/DiskC/OpenCNC/Data/Param.dat"), saved);
            // Changes Pr15 in the kernel, toggling between 1 and 2, before the import.
            Cnc.Param[15] = Cnc.Param[15] == 1 ? 2 : 1;
            Click("ParaImportBtn_Click");
            Assert.Equal(saved, File.ReadAllBytes("/DiskC/OpenCNC/Data/Param.dat"));
            // After the import the tool is expected to be off line.
            Assert.False(Online);
            reply = plu;
            Click("KerExportBtn_Click");
            // The exported .plu must not begin with the raw ladder bytes.
            Assert.NotEqual(ladder, File.ReadAllBytes(plu).Take(ladder.Length));
            // Overwrites the ladder with one byte, so only the import can bring back the 37 bytes.
            File.WriteAllBytes(lad, new byte[] { 1 });
            Click("KerImportBtn_Click");
            Assert.Equal(ladder, File.ReadAllBytes(lad));
        });
    }

    [Fact]
    public void P11_LanguageSwitch()
    {
        Ui(() =>
        {
            var language = Get<ComboBox>(form, "LanguageCbb");
            // Index 1 is expected to switch to Traditional Chinese, 2 to Simplified Chinese and 0
            // back to English.
            language.SelectedIndex = 1;
            Assert.Equal("zh-Hant", Thread.CurrentThread.CurrentUICulture.Name);
            Assert.Equal("系統", Text("Sys_btn"));
            Assert.Equal("離線", Text("OnlineStatus_Label"));
            Assert.Equal("連線", Text("connect_btn"));
            Assert.Equal("控制精度", Get<DataTable>(form, "ParaValTable").Rows[1][2]);
            Assert.Equal("X 軸齒節誤差絕對補償負向表編號 2", Get<DataTable>(form, "ParaValTable1").Rows[101][2]);
            language.SelectedIndex = 2;
            Assert.Equal("系统", Text("Sys_btn"));
            Assert.Equal("连接", Text("connect_btn"));
            Assert.Equal("X 轴运动方向", Get<DataTable>(form, "ParaValTable").Rows[2][2]);
            language.SelectedIndex = 0;
            Assert.Equal("System", Text("Sys_btn"));
            Assert.Equal("OFF LINE", Text("OnlineStatus_Label"));
            Assert.Equal("Connect", Text("connect_btn"));
            Assert.Equal("Control precision", Get<DataTable>(form, "ParaValTable").Rows[1][2]);
        });
    }

    [Fact]
    public void OutOfRangeValueIsRedAndNotWritten()
    {
        Ui(() =>
        {
            Connect();
            int before = Cnc.Param[17];
            // 9 is out of range for Pr17: the cell turns red and the update leaves the kernel
            // value as it was. 3 is in range and turns blue.
            EditCell("ParaGridView1", 1, "9");
            Assert.Equal(Color.Red, Get<DataGridView>(form, "ParaGridView1").Rows[1].Cells[1].Style.ForeColor);
            Click("ParaUpdateBtn_Click");
            Assert.Equal(before, Cnc.Param[17]);
            EditCell("ParaGridView1", 1, "3");
            Assert.Equal(Color.Blue, Get<DataGridView>(form, "ParaGridView1").Rows[1].Cells[1].Style.ForeColor);
        });
    }

    [Fact]
    public void LostLinkDisconnectsAndReconnectFails()
    {
        Ui(() =>
        {
            Connect();
            // Kills the kernel while the tool is connected. The finally restarts it because the
            // fixture's kernel is shared with the tests that follow.
            servers.StopKernel();
            try
            {
                WaitFor(() => !Online);
                Assert.Equal("Lost connection with the controller", Text("MarqMsg"));
                Assert.Equal("Connect", Text("connect_btn"));
                Click("connect_btn_Click");
                Assert.False(Online);
                Assert.Contains("Error", dialogs);
            }
            finally { servers.StartKernel(); }
        });
    }

    [Fact]
    public void FtpListSortsByEachColumn()
    {
        // Each file is name, size in bytes, year. By size the order is 0802 (10), 0803 (20), 0801
        // (30); by year it is 0803 (2019), 0801 (2021), 0802 (2023).
        var files = new[] { Tuple.Create("O0801", 30, 2021), Tuple.Create("O0802", 10, 2023), Tuple.Create("O0803", 20, 2019) };
        foreach (var f in files)
        {
            File.WriteAllText(Nc + f.Item1, new string('G', f.Item2));
            File.SetLastWriteTime(Nc + f.Item1, new DateTime(f.Item3, 5, 6, 7, 8, 0));
        }
        Ui(() =>
        {
            Click("FileMang_btn_Click");
            Click("FileManaConnBtn_Click");
            // Keeps the last digit of each O080x name in display order, so O0802, O0803, O0801
            // gives "231".
            Func<string> order = () => string.Concat(FtpNames().Where(n => n.StartsWith("O080")).Select(n => n[4]));
            Call(form, "FTP_list_sorting", 1);
            Assert.Equal("231", order());
            Call(form, "FTP_list_sorting", 2);
            Assert.Equal("312", order());
            Call(form, "FTP_list_sorting", 0);
            Assert.Equal("123", order());
            // Sorting the name column a second time reverses it.
            Call(form, "FTP_list_sorting", 0);
            Assert.Equal("321", order());
        });
        foreach (var f in files) File.Delete(Nc + f.Item1);
    }
}

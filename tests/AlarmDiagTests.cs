/*
 * Calls the window's private soft-key handler through reflection with the same action strings its
 * keys send. The tests then check the active screens, the files under /DiskC and /USBDisk, and the
 * message texts collected in mon.Boxes. Modal dialogs are answered from a Windows Forms timer that
 * fires inside their message loop while the action is still running. Tests that change shared
 * files, key locks or boot files undo this in finally blocks. The nested Popup class uses its own
 * fixture, which writes a customer configuration before the window is built.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Dialog;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC.Forms.MMITool.Input;
using CncMon;
using Xunit;

// Jobs 27-34 and 52-55 (alarms, diagnostics, system files): FrmBackgnd built as Main builds it, driven by the
// action strings of its soft keys; dialogs are answered as the operator would.
public class AlarmDiagTests : IClassFixture<CncMonTests.Mon>
{
    /// <summary>
    /// Reaches private and public instance members alike, for the handlers and fields read below.
    /// </summary>
    const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
    /// <summary>
    /// The USB disk as the tests' file system sees it; the dialogs take the same folder as
    /// \USBDisk.
    /// </summary>
    const string Usb = "/USBDisk/";
    readonly CncMonTests.Mon mon;

    /// <summary>
    /// xUnit builds a new instance for every test while the fixture and its window are shared. So
    /// before each test the fixture's answer is set to Yes, recorded texts are cleared, parameter
    /// 3214 is set to 1, and the kernel is reset before the machine menu is shown.
    /// </summary>
    public AlarmDiagTests(CncMonTests.Mon m)
    {
        mon = m;
        mon.Answer = DialogResult.Yes;
        mon.Boxes.Clear();
        Cnc.Param[3214] = 1;
        Cnc.ResetCNC();
        Do("FENULINKTO_main;ShowMenuMachine");
    }

    /// <summary>
    /// Each round handles the queued window messages and waits 50 ms, so the default four rounds
    /// give timers and posted work about 200 ms.
    /// </summary>
    static void Pump(int n = 4) { for (int i = 0; i < n; i++) { Application.DoEvents(); Thread.Sleep(50); } }
    /// <summary>
    /// Passes the window as sender and the action text as the event argument. It then pumps
    /// messages so that screens opened by the action settle.
    /// </summary>
    void Do(string action)
    {
        typeof(FrmBackgnd).GetMethod("Fbr_FunctionKey_DoAction", Any).Invoke(mon.F, new object[] { mon.F, new ActionEventArgs(action) });
        Pump();
    }
    /// <summary>
    /// GetField returns null for an unknown name, so the call then throws. A wrong T throws
    /// InvalidCastException.
    /// </summary>
    static T F<T>(object o, string name) { return (T)o.GetType().GetField(name, Any).GetValue(o); }
    static ScreenBase Shown { get { return ScreenManager.ActiveScreen; } }

    // Runs the action while a dialog of type T is answered: set(dialog), then OK the way its OK key does.
    void With<T>(Action<T> set, string action) where T : Form
    {
        // The timer ticks on the UI thread, so it also fires inside the modal loop of a dialog
        // that the action opens. Each set below ends the dialog, which lets the action return. If
        // no T ever opens, set is never called.
        var t = new System.Windows.Forms.Timer { Interval = 150 };
        t.Tick += delegate
        {
            foreach (T d in Application.OpenForms.OfType<T>().ToArray())
            {
                // Stopping first keeps later ticks from handling the same dialog again while set
                // runs.
                t.Stop();
                set(d);
            }
        };
        t.Start();
        Do(action);
        t.Dispose();
    }
    static void Ok(Frm_FileDialog d, string dir, string name)
    {
        d.SelectedDirPath = dir;
        d.TxtFileName.Text = name;
        // The private input step is what the dialog's OK key runs; dir is given in the device's
        // backslash form.
        typeof(Frm_FileDialog).GetMethod("ProcessInput", Any).Invoke(d, null);
    }

    [Fact]
    public void J27_AlarmRaisedInTheKernelIsListedAndSavedToActalm()
    {
        File.Delete(Usb + "Actalm.txt");
        // Assigning O2799 as the main program must raise an alarm whose first row reads Compiler
        // and 1.
        Cnc.AssignMainProgram("O2799", 0, 0);
        Do("ShowMenuAlarm");
        ListView list = F<ListView>(Shown, "Lst_AlarmList");
        Assert.Equal("Compiler", list.Items[0].SubItems[1].Text);
        Assert.Equal("1", list.Items[0].SubItems[2].Text);
        // The save dialog gets the USB folder without its trailing slash, and the saved text must
        // name the program.
        With<Frm_SaveFileDialog>(d => Ok(d, Usb.TrimEnd('/'), "Actalm.txt"), "DoSaveAlarm");
        Assert.Contains("O2799", File.ReadAllText(Usb + "Actalm.txt"));
        // After the reset, the pending view, refilled into the same ListView, is empty, while the
        // history view still holds the O2799 alarm.
        Cnc.ResetCNC();
        Do("DoShowPendingAlarm");
        Assert.Empty(list.Items);
        Do("DoShowHistoryAlarm");
        Assert.Contains(list.Items.Cast<ListViewItem>(), i => i.SubItems[4].Text.Contains("O2799"));
    }

    [Fact]
    public void J29_LadderOfTheControllerIsShownAndSearched()
    {
        // The ladder from the test tree is copied first, so the search does not depend on what
        // earlier tests left behind.
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../stubs/DiskC/OpenCNC/Ladder/cnc.lad"), "/DiskC/OpenCNC/Ladder/cnc.lad", true);
        Do("ShowMenuDiagnostic;DoShowLadder");
        OCLadder lad = F<OCLadder>(Shown, "OCL_CncLadder");
        lad.PutLadderXml("/DiskC/MMIRes/Common/Ladder.xml");
        // The find box is answered with R100, which must become the selected item. R999 must
        // instead produce a message that names it.
        With<InputBoxForm>(b => { b.Controls.OfType<TextBox>().First().Text = "R100"; b.DialogResult = DialogResult.OK; }, "DoLadderFind");
        Assert.Contains("R100", (string)lad.SelectedItem);
        With<InputBoxForm>(b => { b.Controls.OfType<TextBox>().First().Text = "R999"; b.DialogResult = DialogResult.OK; }, "DoLadderFind");
        Assert.Contains(mon.Boxes, b => b.Contains("R999"));
    }

    [Fact]
    public void J31_SystemInfoShowsTheControllerAndRefusesAWrongOptionPassword()
    {
        Do("ShowMenuDiagnostic;DoViewSystemInfo");
        OCBrowser page = F<OCBrowser>(Shown, "OCB_SystemInfo");
        Assert.Equal(Cnc.OptionProtect.SerialNo, page.ComponentProperty["Val_CNCSerial.Caption"]);
        // The first option label must be gray and must stay gray after the wrong password is
        // refused.
        Assert.Equal("128,128,128", page.ComponentProperty["OptionSet.lbl_Col1[1].ForeColor"]);
        With<Frm_PassOption>(d => { F<TextBox>(d, "txt_Pass1").Text = "123456"; F<TextBox>(d, "txt_Pass2").Focus(); typeof(Frm_PassOption).GetMethod("InputProcess", Any).Invoke(d, null); }, "DoSetOption");
        Assert.Contains(mon.Boxes, b => b.Contains("InputError"));
        Assert.Equal("128,128,128", page.ComponentProperty["OptionSet.lbl_Col1[1].ForeColor"]);
    }

    [Fact]
    public void J32_UseTimePasswordIsRefused()
    {
        Do("ShowMenuDiagnostic;DoSetUseTime");
        Frm_PassAP ap = Assert.IsType<Frm_PassAP>(Shown);
        F<TextBox>(ap, "txt_Pass1").Text = "ABCD";
        // ABCD must be refused with InputError. ExitUseTimeSet then leaves the screen for the next
        // test.
        Do("DoUseTimeInput");
        Assert.Contains(mon.Boxes, b => b.Contains("InputError"));
        Do("ExitUseTimeSet");
    }

    [Fact]
    public void J33_AboutShowsTheVersions()
    {
        Do("ShowMenuDiagnostic;DoAbout");
        OCBrowser page = F<OCBrowser>(Shown, "OCB_About");
        Assert.Equal(Ver.Client(), page.ComponentProperty["Lab_MMIVerValue.Caption"]);
        Assert.Equal(Ver.Kernel(), page.ComponentProperty["Lab_KernelVerValue.Caption"]);
        Do("DoExitAbout");
    }

    [Fact]
    public void J34_TheKernelServersLogIsShownOnlyWhenItExists()
    {
        File.Delete("/DiskC/ServLOG.txt");
        // With no log file, the action must leave the diagnostic screen in place.
        Do("ShowMenuDiagnostic;DoDipoleLog");
        Assert.IsType<ScrDiagnostic>(Shown);
        var server = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../bin/OCAPIServer_WinCE.exe NO_UI")) { UseShellExecute = false, RedirectStandardOutput = true });
        try
        {
            // Retries every 50 ms, up to 200 times (about 10 s), while the server process starts.
            for (int i = 0; i < 200 && !OcApiTCP.Connect("127.0.0.1", 1000); i++) Thread.Sleep(50);
            Assert.True(OcApiTCP.IsTCPMode());
            Do("DoDipoleLog");
            Assert.IsType<Scr_DipoleLog>(Shown);
            Assert.Contains("server started", F<OCText>(Shown, "OCT_DipoleLog").Text);
            // Job 29 in TCP mode: the ladder is fetched from the kernel server before it is shown.
            File.Delete("/DiskC/OpenCNC/Ladder/cnc_server.lad");
            Do("DoShowLadder");
            // The fetch takes time, so up to 40 pumps of about 200 ms each (about 8 s) wait for
            // the ladder screen.
            for (int i = 0; i < 40 && !(Shown is Scr_Ladder); i++) Pump();
            Assert.IsType<Scr_Ladder>(Shown);
            Assert.Equal(File.ReadAllBytes("/DiskC/OpenCNC/Ladder/cnc.lad"), File.ReadAllBytes("/DiskC/OpenCNC/Ladder/cnc_server.lad"));
            // Job 54 in TCP mode: the macros picked on the external device go to the kernel server, which puts them in place.
            string ext = MMIApi.ExternalDevice().Replace('\\', '/') + "/Macro/";
            Directory.CreateDirectory(ext);
            // Two macros are written to the external device's Macro folder. Pick opens that folder
            // and ticks both.
            File.WriteAllText(ext + "O9034", "M99\n");
            File.WriteAllText(ext + "O9035", "M98\n");
            Do("ShowMenuDiagnostic;ShowImportMacro");
            Pick("Macro");
            Pick("O9034");
            Pick("O9035");
            Do("DoImportMacro");
            Assert.Equal("M99\n", File.ReadAllText("/DiskC/OpenCNC/Macro/O9034"));
            Assert.Equal("M98\n", File.ReadAllText("/DiskC/OpenCNC/Macro/O9035"));
        }
        finally
        {
            // Runs even when an assertion fails, so the server does not outlive the test.
            OcApiTCP.DisconnectEx();
            server.Kill();
        }
    }

    [Fact]
    public void J52_ExportCopiesOnlyTheTickedFiles()
    {
        string dir = Usb + "Exp52";
        // The folder is emptied first, so the comparison below sees only what this export wrote.
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
        Directory.CreateDirectory(dir);
        Do("ShowMenuDiagnostic;DoSysFileExportSelect");
        var boxes = F<System.Collections.Generic.List<CheckBox>>(Shown, "m_checkBoxList");
        // Only the boxes at the PLC and PARAMETER indexes are ticked; every other box is cleared.
        for (int i = 0; i < boxes.Count; i++) boxes[i].Checked = i == (int)Scr_ExportItem.ExportItem.PLC || i == (int)Scr_ExportItem.ExportItem.PARAMETER;
        With<Frm_FileDialog>(d => Ok(d, @"\USBDisk\Exp52", ""), "DoSelectESysFileLoc");
        Do("DoExportSysFile");
        // Names are lower-cased and sorted, so the check does not depend on the case or order in
        // which the export writes them.
        Assert.Equal(new[] { "cnc.lad", "param.dat" }, Directory.GetFiles(dir).Select(f => Path.GetFileName(f).ToLower()).OrderBy(f => f));
        Assert.Equal(File.ReadAllBytes("/DiskC/OpenCNC/Data/Param.dat"), File.ReadAllBytes(dir + "/param.dat"));
    }

    [Fact]
    public void Rules_BackupWithNoItemTickedIsRefused()
    {
        Do("ShowMenuDiagnostic;DoShowBackupTips;DoShowSelectItem");
        Assert.IsType<Scr_SelectItem>(Shown.ActivePanel);
        bool[] items = Scr_SelectItem.GetSelectItemList();
        for (int i = 0; i < items.Length; i++) items[i] = false;
        Do("DoSelectBackupLoc");
        Assert.Contains(mon.Boxes, b => b.Contains("Backup::EmptyItem"));
        // A refusal means the location dialog never opens.
        Assert.Empty(Application.OpenForms.OfType<Frm_BackupFileDialog>());
    }

    [Fact]
    public void J53_BackupOfTheTickedItemsIsZippedAndRestored()
    {
        // Old backups are removed so that Single finds exactly the zip made here.
        foreach (string f in Directory.GetFiles(Usb, "*_MB_*.zip")) File.Delete(f);
        string macro = "M99\n";
        File.WriteAllText("/DiskC/OpenCNC/Macro/O9013", macro);
        Do("ShowMenuDiagnostic;DoShowBackupTips;DoShowSelectItem");
        var boxes = F<System.Collections.Generic.List<CheckBox>>(Shown.ActivePanel, "m_checkBoxList");
        for (int i = 0; i < boxes.Count; i++) boxes[i].Checked = i == (int)Scr_SelectItem.SelectItem.PLC || i == (int)Scr_SelectItem.SelectItem.MACRO;
        Shown.ScreenKeyDown(mon.F, new KeyEventArgs(Keys.F1));
        With<Frm_BackupFileDialog>(d => Ok(d, @"\USBDisk", "bk53"), "DoSelectBackupLoc");
        Do("DoEditFileCommit;DoQueryTips;DoBackSys");
        string zip = Directory.GetFiles(Usb, "*_MB_*.zip").Single();
        mon.Boxes.Clear();
        // The macro is changed after the backup, so only the restore can bring back M99.
        File.WriteAllText("/DiskC/OpenCNC/Macro/O9013", "changed");
        With<Frm_FileDialog>(d => Ok(d, @"\USBDisk", Path.GetFileName(zip)), "DoRestoreFileLoc");
        Do("DoQueryTips;DoInstallSys");
        Assert.Contains(mon.Boxes, b => b.Contains("InstallSuccess"));
        Assert.Equal(macro, File.ReadAllText("/DiskC/OpenCNC/Macro/O9013"));
    }

    // A backup holds the parameters and the authority data (the users file stays); a package whose name lacks its
    // CRC is refused before anything is unpacked, and a software package made for another model is refused.
    [Fact]
    public void Rules_PackagesWithAWrongCrcOrForAnotherModelAreRefused()
    {
        foreach (string f in Directory.GetFiles(Usb, "*_MB_*.zip")) File.Delete(f);
        Do("ShowMenuDiagnostic;DoShowBackupTips;DoShowSelectItem");
        var boxes = F<System.Collections.Generic.List<CheckBox>>(Shown.ActivePanel, "m_checkBoxList");
        for (int i = 0; i < boxes.Count; i++)
            boxes[i].Checked = i == (int)Scr_SelectItem.SelectItem.PARAMETER || i == (int)Scr_SelectItem.SelectItem.AUTHODATA;
        Shown.ScreenKeyDown(mon.F, new KeyEventArgs(Keys.F1));
        With<Frm_BackupFileDialog>(d => Ok(d, @"\USBDisk", "crc"), "DoSelectBackupLoc");
        Do("DoEditFileCommit;DoQueryTips;DoBackSys");
        string zip = Directory.GetFiles(Usb, "*_MB_*.zip").Single();
        using (var z = new ICSharpCode.SharpZipLib.Zip.ZipFile(zip))
        {
            Assert.NotNull(z.GetEntry("Parameter/param.dat"));
            Assert.NotNull(z.GetEntry("AuthoData/Autho.xml"));
        }
        Assert.True(File.Exists("/DiskC/OpenCNC/Data/Users.txt"));
        File.Move(zip, Usb + "crc_MB_00000000.zip");
        mon.Boxes.Clear();
        With<Frm_FileDialog>(d => Ok(d, @"\USBDisk", "crc_MB_00000000.zip"), "DoRestoreFileLoc");
        Do("DoQueryTips;DoInstallSys");
        Assert.Contains(mon.Boxes, b => b.Contains("CRCFail"));
        Assert.DoesNotContain(mon.Boxes, b => b.Contains("InstallSuccess"));

        // The first package name has no CRC and must be refused as a package. Its copy, named with
        // the file's CRC-32 as eight hex digits (for example package_other_1A2B3C4D.zip), passes
        // that check and must be refused for its model, OTHER-M.
        string pkg = Usb + "package_other.zip";
        using (var z = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(pkg)))
        {
            z.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry("OpenInstallerConfigurationFile.xml"));
            byte[] xml = System.Text.Encoding.UTF8.GetBytes("<OpenInstaller><Install name=\"Calleno CNC\" model=\"OTHER-M\"/></OpenInstaller>");
            z.Write(xml, 0, xml.Length);
        }
        string signed = Usb + string.Format("package_other_{0:X8}.zip", MI.OpenInstaller.FileCrc32.GetFileCrc32(pkg));
        File.Copy(pkg, signed, true);
        mon.Boxes.Clear();
        With<Frm_FileDialog>(d => Ok(d, @"\USBDisk", Path.GetFileName(pkg)), "ShowMenuDiagnostic;DoInstallSoftware");
        Assert.Contains(mon.Boxes, b => b.Contains("Software::Failed::Package"));
        With<Frm_FileDialog>(d => Ok(d, @"\USBDisk", Path.GetFileName(signed)), "DoInstallSoftware");
        Assert.Contains(mon.Boxes, b => b.Contains("IncorrectMachineModel"));
        // Nothing of the refused package may reach /DiskC.
        Assert.False(File.Exists("/DiskC/" + Path.GetFileName(signed)));
    }

    // Job 53, install image: only an NK_<platform>_<version>.bin is taken; it becomes the boot image, the registry is
    // packed for the first boot, and the restart notice is shown (the warning is OK'd, the query answered Yes).
    [Fact]
    public void J53_ImageBecomesTheBootImageOnlyWhenNamedAsAnImage()
    {
        File.WriteAllText(Usb + "NK_SIM_100.bin", "image 100");
        File.WriteAllText(Usb + "image.bin", "other");
        File.Delete("/DiskC/nk.bin");
        // The fixture's closer timer is stopped so that only this timer handles message boxes. It
        // records each box's text, answers the Serious warning with OK and answers every other box
        // with Yes.
        var closer = F<System.Windows.Forms.Timer>(mon, "closer");
        var answer = new System.Windows.Forms.Timer { Interval = 50 };
        answer.Tick += delegate
        {
            foreach (MMI_MessageBox b in Application.OpenForms.OfType<MMI_MessageBox>().ToArray())
            {
                string text = string.Join(" ", b.Controls.Cast<Control>().Select(c => c.Text));
                mon.Boxes.Add(text);
                b.DialogResult = text.Contains("ImgUpgrade::Serious") ? DialogResult.OK : DialogResult.Yes;
            }
        };
        closer.Stop();
        answer.Start();
        try
        {
            With<Frm_FileDialog>(d => Ok(d, @"\USBDisk", "image.bin"), "ShowMenuDiagnostic;DoInstallImage");
            Assert.Contains(mon.Boxes, b => b.Contains("MMI::Setup::FileError"));
            Assert.False(File.Exists("/DiskC/nk.bin"));
            With<Frm_FileDialog>(d => Ok(d, @"\USBDisk", "NK_SIM_100.bin"), "DoInstallImage");
            Assert.Equal("image 100", File.ReadAllText("/DiskC/nk.bin"));
            Assert.True(File.Exists("/DiskC/Reboot.img"));
            Assert.Contains("package_", File.ReadAllText("/DiskC/CEInit.xml"));
            // Until the reboot, the install and restore keys are locked.
            Assert.False(CustomApi.Fbr_FunctionKey.Button["InstallSoftware"].Enabled);
            Assert.False(CustomApi.Fbr_FunctionKey.Button["RestoreSys"].Enabled);
            Assert.False(CustomApi.Fbr_FunctionKey.Button["importSysFile"].Enabled);
            // The reboot notice is closed so that the window stays usable for later tests.
            foreach (frmReboot r in Application.OpenForms.OfType<frmReboot>().ToArray()) r.Close();
        }
        finally
        {
            answer.Dispose();
            // Hands message boxes back to the fixture's closer.
            closer.Start();
            // The next start would reboot and install the queued package.
            foreach (string f in new[] { "/DiskC/Reboot.img", "/DiskC/CEInit.xml", "/DiskC/nk.bin" }) File.Delete(f);
            // Unlocks the keys that the image install locked, so later tests can use them.
            foreach (string k in new[] { "InstallSoftware", "InstallImage", "RestoreSys", "importSysFile" })
                CustomApi.Fbr_FunctionKey.Button[k].Enabled = true;
        }
    }

    // Job 54: a macro goes to the USB disk (the external device the code picks: \Hard Disk where it exists) and back;
    // a system file from there is packed for the installer, which puts it in its folder at the next boot; the list
    // offers only the system files the filter names.
    [Fact]
    public void J54_MacrosGoToUsbAndBackAndASystemFileIsImported()
    {
        string ext = MMIApi.ExternalDevice().Replace('\\', '/') + "/";
        // The Macro folder is removed so the export has to create it.
        if (Directory.Exists(ext + "Macro")) Directory.Delete(ext + "Macro", true);
        File.WriteAllText("/DiskC/OpenCNC/Macro/O9054", "M99\n");
        Do("ShowMenuDiagnostic;ShowExportMacro");
        Pick("O9054");
        Do("DoExportMacro");
        Assert.Equal("M99\n", File.ReadAllText(ext + "Macro/O9054"));
        File.WriteAllText("/DiskC/OpenCNC/Macro/O9054", "changed");
        Do("ShowImportMacro");
        Pick("Macro");
        Pick("O9054");
        Do("DoImportMacro");
        Assert.Equal("M99\n", File.ReadAllText("/DiskC/OpenCNC/Macro/O9054"));

        File.WriteAllText(ext + "cnc.lad", "ladder 54");
        File.WriteAllText(ext + "notes.dat", "other");
        // Old packages are removed so that Single below finds the one this import queues.
        foreach (string f in Directory.GetFiles("/DiskC", "package_*.zip")) File.Delete(f);
        Do("DoShowSysFileTips;DoSysFileImport;DoI_E_SelectAll");
        var src = F<OBFileList>(Shown.ActivePanel, "m_FileSrc");
        Assert.Contains("cnc.lad", src.GetSelectedFiles());
        Assert.DoesNotContain("notes.dat", src.GetSelectedFiles());
        try
        {
            Do("DoI_SysFileQueryTips;DoImportSysFile");
            // The import locks its key until reboot, and CEInit.xml must name the queued package.
            Assert.False(CustomApi.Fbr_FunctionKey.Button["importSysFile"].Enabled);
            string pkg = Directory.GetFiles("/DiskC", "package_*.zip").Single();
            Assert.Contains(Path.GetFileName(pkg), File.ReadAllText("/DiskC/CEInit.xml"));
            // Runs the installer on the package as the next boot would, waits up to 30 s, and then
            // expects the ladder in place.
            System.Diagnostics.Process.Start("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../bin/OpenInstaller.exe") + " " + pkg).WaitForExit(30000);
            Assert.Equal("ladder 54", File.ReadAllText("/DiskC/OpenCNC/Ladder/cnc.lad"));
        }
        finally
        {
            foreach (string f in Directory.GetFiles("/DiskC", "package_*.zip").Concat(new[] { "/DiskC/CEInit.xml" })) File.Delete(f);
            // Puts the test tree's ladder back and unlocks the keys for the following tests.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../stubs/DiskC/OpenCNC/Ladder/cnc.lad"), "/DiskC/OpenCNC/Ladder/cnc.lad", true);
            foreach (string k in new[] { "InstallSoftware", "InstallImage", "RestoreSys", "importSysFile" })
                CustomApi.Fbr_FunctionKey.Button[k].Enabled = true;
        }
    }

    // Puts the cursor of the import/export source list on the named row and ticks it (Select key) unless it is a folder.
    void Pick(string name)
    {
        var list = F<OBFileList>(Shown.ActivePanel, "m_FileSrc");
        // First throws when no row carries the name, so a missing entry fails the test here.
        ListViewItem row = F<ListView>(list, "m_FileListView").Items.Cast<ListViewItem>().First(r => list.GetFileName(r.Index) == name);
        row.Focused = row.Selected = true;
        // Files are ticked with the select action. Folders are opened by calling the list view's
        // activation handler with a null sender.
        if (list.GetItemType(row.Index) == "File") Do("DoI_E_SelectFile");
        else typeof(OBFileList).GetMethod("m_FileListView_ItemActivate").Invoke(list, new object[] { null, EventArgs.Empty });
    }

    [Fact]
    public void J55_BootPictureIsPreviewed()
    {
        // A 40 x 30 bitmap is written so that the preview can be checked by its width.
        using (var bmp = new System.Drawing.Bitmap(40, 30)) bmp.Save(Usb + "boot55.bmp", System.Drawing.Imaging.ImageFormat.Bmp);
        With<Frm_FileDialog>(d => Ok(d, @"\USBDisk", "boot55.bmp"), "ShowMenuDiagnostic;DoSelectBootPicture");
        Scr_PreviewPic pre = Assert.IsType<Scr_PreviewPic>(Shown.ActivePanel);
        Assert.Equal(40, F<PictureBox>(pre, "PreviewPic").Image.Width);
    }

    // Job 28: with AlarmShownMode Popup in the customer layer of MMIConfig, a raised alarm brings up ScrPopupAlarm.
    public class Popup : IClassFixture<Popup.PopMon>
    {
        /// <summary>
        /// Written by the fixture before the window is built and removed in its Dispose.
        /// </summary>
        const string Customer = "/DiskC/OCRes/Common/MMIConfig_Customer.xml";
        public class PopMon : CncMonTests.Mon
        {
            // Before the window is built, as it reads MMIConfig.
            protected override void BeforeStart()
            {
                File.WriteAllText(Customer, "<MMIConfig><Common><AlarmShownMode>Popup</AlarmShownMode></Common></MMIConfig>");
                MMIConfig.Init();
            }
            public override void Dispose()
            {
                // The popup of this window leaves the kernel's alarm event, as the window goes.
                var ev = typeof(CncEvent).GetField("CncAlarmChanged", BindingFlags.NonPublic | BindingFlags.Static);
                // Reads the event's backing field and removes every handler whose target is a
                // ScrPopupAlarm. An event with no handlers gives an empty list.
                var list = (EventHandler)ev.GetValue(null);
                foreach (Delegate d in list == null ? new Delegate[0] : list.GetInvocationList())
                    if (d.Target is ScrPopupAlarm) CncEvent.CncAlarmChanged -= (EventHandler)d;
                base.Dispose();
                // Removing the file and reloading the configuration brings the default mode back
                // for the other fixtures.
                File.Delete(Customer);
                MMIConfig.Init();
            }
        }
        readonly PopMon mon;
        public Popup(PopMon m) { mon = m; Cnc.ResetCNC(); }

        [Fact]
        public void J28_AlarmRaisedInTheKernelPopsUp()
        {
            Assert.True(MMIConfig.isAlarmPopup);
            // The popup clears the MPG shift, bit 0 of R606, and leaves the register's other bits.
            Cnc.PLC.RRegister[606] = 2;
            Cnc.AssignMainProgram("O2899", 0, 0);
            // Waits up to 40 pumps, about 8 s, for the alarm raised by O2899 to bring up the
            // popup.
            for (int i = 0; i < 40 && !(ScreenManager.ActiveScreen is ScrPopupAlarm); i++) Pump();
            ScreenBase pop = Assert.IsType<ScrPopupAlarm>(ScreenManager.ActiveScreen);
            Assert.Equal(2, Cnc.PLC.RRegister[606]);
            Cnc.PLC.RRegister[606] = 0;
            Assert.Contains("O2899", F<ListBox>(pop, "LstAlarm").Items[0].ToString());
            // While the popup is shown, the soft keys are the MessageBox set. F1 closes the popup,
            // and then the set must change.
            Assert.Equal("MessageBox", CustomApi.Fbr_FunctionKey.ActiveFenu);
            CustomApi.Fbr_FunctionKey.SendKeyDown(Keys.F1);
            Pump();
            Assert.IsNotType<ScrPopupAlarm>(ScreenManager.ActiveScreen);
            Assert.NotEqual("MessageBox", CustomApi.Fbr_FunctionKey.ActiveFenu);
            Cnc.ResetCNC();
        }
    }
}

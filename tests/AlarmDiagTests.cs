using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Dialog;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC.Forms.MMITool.Input;
using CncMon;
using Xunit;

// Jobs 27-34 and 52-55 (alarms, diagnostics, system files): FrmBackgnd built as Main builds it, driven by the
// action strings of its soft keys; dialogs are answered as the operator would.
public class AlarmDiagTests : IClassFixture<CncMonTests.Mon>
{
    const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
    const string Usb = "/USBDisk/";
    readonly CncMonTests.Mon mon;

    public AlarmDiagTests(CncMonTests.Mon m)
    {
        mon = m;
        mon.Answer = DialogResult.Yes;
        mon.Boxes.Clear();
        Cnc.Param[3214] = 1;
        Cnc.ResetCNC();
        Do("FENULINKTO_main;ShowMenuMachine");
    }

    static void Pump(int n = 4) { for (int i = 0; i < n; i++) { Application.DoEvents(); Thread.Sleep(50); } }
    void Do(string action)
    {
        typeof(FrmBackgnd).GetMethod("Fbr_FunctionKey_DoAction", Any).Invoke(mon.F, new object[] { mon.F, new ActionEventArgs(action) });
        Pump();
    }
    static T F<T>(object o, string name) { return (T)o.GetType().GetField(name, Any).GetValue(o); }
    static ScreenBase Shown { get { return ScreenManager.ActiveScreen; } }

    // Runs the action while a dialog of type T is answered: set(dialog), then OK the way its OK key does.
    void With<T>(Action<T> set, string action) where T : Form
    {
        var t = new System.Windows.Forms.Timer { Interval = 150 };
        t.Tick += delegate
        {
            foreach (T d in Application.OpenForms.OfType<T>().ToArray())
            {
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
        typeof(Frm_FileDialog).GetMethod("ProcessInput", Any).Invoke(d, null);
    }

    [Fact]
    public void J27_AlarmRaisedInTheKernelIsListedAndSavedToActalm()
    {
        File.Delete(Usb + "Actalm.txt");
        Cnc.AssignMainProgram("O2799", 0, 0);
        Do("ShowMenuAlarm");
        ListView list = F<ListView>(Shown, "Lst_AlarmList");
        Assert.Equal("Compiler", list.Items[0].SubItems[1].Text);
        Assert.Equal("1", list.Items[0].SubItems[2].Text);
        With<Frm_SaveFileDialog>(d => Ok(d, Usb.TrimEnd('/'), "Actalm.txt"), "DoSaveAlarm");
        Assert.Contains("O2799", File.ReadAllText(Usb + "Actalm.txt"));
        Cnc.ResetCNC();
        Do("DoShowPendingAlarm");
        Assert.Empty(list.Items);
        Do("DoShowHistoryAlarm");
        Assert.Contains(list.Items.Cast<ListViewItem>(), i => i.SubItems[4].Text.Contains("O2799"));
    }

    [Fact]
    public void J29_LadderOfTheControllerIsShownAndSearched()
    {
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../stubs/DiskC/OpenCNC/Ladder/cnc.lad"), "/DiskC/OpenCNC/Ladder/cnc.lad", true);
        Do("ShowMenuDiagnostic;DoShowLadder");
        OCLadder lad = F<OCLadder>(Shown, "OCL_CncLadder");
        lad.PutLadderXml("/DiskC/MMIRes/Common/Ladder.xml");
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
    public void J34_ServerLogIsShownOnlyWhenItExists()
    {
        File.Delete("/DiskC/ServLOG.txt");
        Do("ShowMenuDiagnostic;DoDipoleLog");
        Assert.IsType<ScrDiagnostic>(Shown);
        File.WriteAllText("/DiskC/ServLOG.txt", "server started\n");
        Do("DoDipoleLog");
        Assert.IsType<Scr_DipoleLog>(Shown);
    }

    [Fact]
    public void J52_ExportCopiesOnlyTheTickedFiles()
    {
        string dir = Usb + "Exp52";
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
        Directory.CreateDirectory(dir);
        Do("ShowMenuDiagnostic;DoSysFileExportSelect");
        var boxes = F<System.Collections.Generic.List<CheckBox>>(Shown, "m_checkBoxList");
        for (int i = 0; i < boxes.Count; i++) boxes[i].Checked = i == (int)Scr_ExportItem.ExportItem.PLC;
        With<Frm_FileDialog>(d => Ok(d, @"\USBDisk\Exp52", ""), "DoSelectESysFileLoc");
        Do("DoExportSysFile");
        Assert.Equal(new[] { "cnc.lad" }, Directory.GetFiles(dir).Select(f => Path.GetFileName(f).ToLower()));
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
        Assert.Empty(Application.OpenForms.OfType<Frm_BackupFileDialog>());
    }

    [Fact]
    public void J53_BackupOfTheTickedItemsIsZippedAndRestored()
    {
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
        File.WriteAllText("/DiskC/OpenCNC/Macro/O9013", "changed");
        With<Frm_FileDialog>(d => Ok(d, @"\USBDisk", Path.GetFileName(zip)), "DoRestoreFileLoc");
        Do("DoQueryTips;DoInstallSys");
        Assert.Contains(mon.Boxes, b => b.Contains("InstallSuccess"));
        Assert.Equal(macro, File.ReadAllText("/DiskC/OpenCNC/Macro/O9013"));
    }
}

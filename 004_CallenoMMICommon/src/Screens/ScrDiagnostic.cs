/*
 * Hosts the diagnostic browser page and four hidden child pages (item selection, tips, file
 * import/export, picture preview), and switches between them on named actions. InitComponent
 * builds the browser and the children, and Child re-raises five of each child's events from this
 * screen. ProcessAction does one of two things. For install, backup, import, export, restore and
 * boot-picture actions, it works through the shared Frm_Install instance and FileDialogBox. For
 * the other names, it picks a child page from the action name and passes the action on to that
 * page. ActivePanel is the shared state: null means the browser page is in front, and ShowPanel,
 * focus and key handling all follow it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// The diagnostic page of the system group (Diagnostic.xml): software version and the
    /// system-manager pages it hosts (item selection, tips, file import/export, boot picture),
    /// whose work is done by Frm_Install.
    /// </summary>
    public class ScrDiagnostic : ScreenBase
    {
        private OCBrowser OCB_Diagnostic;
        /// <summary>
        /// One installer instance, created with the screen, is shared by every install, backup,
        /// import and export action that ProcessAction handles.
        /// </summary>
        private Frm_Install m_Install = new Frm_Install();
        private Scr_SelectItem Scr_Select;
        private Scr_SimpleTips Scr_Tips;
        private Scr_FileI_E Scr_FileIE;
        private Scr_PreviewPic Scr_Preview;

        public ScrDiagnostic()
        {
            ScreenName = "ScrDiagnostic";
            Text = "ScrDiagnostic";
            // Only the menu entry leads back to the browser page itself; every name registered
            // below goes to ProcessAction, which has a case or a name pattern for each of them.
            AddAction("ShowMenuDiagnostic", new DoActionHandler(DoShowDiagnostic));
            // DoViewSystemInfo and DoSelectESysFileLoc are Scr_SystemInfo's and Scr_ExportItem's keys; keys with '_' reach ProcessAction.
            foreach (string a in new string[] { "DoShowSysFileTips", "DoShowBackupTips", "DoShowSelectItem", "DoShowBackSelectItem",
                "DoShowUserBackupTips", "DoInstallSoftware", "DoBackSys", "DoUserBackSys", "DoInstallSys", "DoInstallImage",
                "DoImportSysFile", "DoImportMacro", "DoExportMacro", "ShowImportMacro", "ShowExportMacro", "DoSysFileImport",
                "DoSelectBackupLoc", "DoRestoreFileLoc", "DoEditFileName", "DoEditFileCommit", "DoBackEditFileCommit",
                "DoExitEditFileName", "DoQueryTips", "DoBackSysAndSelectAll", "DoBackRestoreSelect", "DoSelectBootPicture" })
                AddAction(a, new DoActionHandler(ProcessAction));
        }

        /// <summary>
        /// Places the screen at the panel's top-left corner and takes the panel's size as it is at
        /// this call.
        /// </summary>
        public void ParentPanelLearning(Panel LearnPanel)
        {
            Location = ReLayout.Point(0, 0);
            Size = LearnPanel.Size;
            LoadScreen(this);
        }

        public override void SetChildFocus()
        {
            // Focus goes to the child page in front; the browser gets it only when no child is
            // active and InitComponent has created it.
            if (ActivePanel != null)
                ActivePanel.SetChildFocus();
            else if (OCB_Diagnostic != null)
                OCB_Diagnostic.Focus();
        }

        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {
            // Keys reach only an active child page; while the browser page is in front, this
            // override handles none.
            if (ActivePanel != null)
                ActivePanel.ScreenKeyDown(sender, e);
        }

        public override void InitComponent()
        {
            // Guard so a second call does not build a second browser and a second set of child
            // pages.
            if (isLoaded)
                return;
            OCB_Diagnostic = new OCBrowser();
            AddBrowserControlIntoScreen(OCB_Diagnostic);
            OCB_Diagnostic.HStretch = ReLayout.HStretch;
            OCB_Diagnostic.VStretch = ReLayout.VStretch;
            OCB_Diagnostic.Location = new Point(0, 0);
            OCB_Diagnostic.Size = new Size(Width, Height);
            OCB_Diagnostic.Text = "OCB_Diagnostic";
            // Each child starts hidden (see Child) and is fitted to this screen before On_Load
            // loads the browser page; later, ShowPanel makes one of them visible.
            Scr_Select = Child(new Scr_SelectItem());
            Scr_Select.ParentPanelLearning(this);
            Scr_Tips = Child(new Scr_SimpleTips());
            Scr_Tips.ParentPanelLearning(this);
            Scr_FileIE = Child(new Scr_FileI_E());
            Scr_FileIE.ParentPanelLearning(this);
            Scr_Preview = Child(new Scr_PreviewPic());
            Scr_Preview.ParentPanelLearning(this);
            On_Load(this, null);
        }

        private T Child<T>(T screen) where T : ScreenBase
        {
            screen.Visible = false;
            // Fenu and browser-action events keep the child as sender, while help and hint events
            // name this screen as sender.
            screen.DoChangeFenu += delegate(object s, HintEventArgs e) { RaiseChangeFenu(s, e); };
            screen.DoChangeFenuButton += delegate(object s, FenuEventArgs e) { RaiseChangeFenuButton(s, e); };
            screen.DoShowHelp += delegate(object s, CncHelpEventArgs e) { RaiseShowHelp(this, e); };
            screen.DoPutHint += delegate(object s, HintEventArgs e) { RaisePutHint(this, e); };
            screen.DoBrowserAction += delegate(object s, ActionEventArgs e) { RaiseBrowserAction(s, e); };
            Controls.Add(screen);
            return screen;
        }

        public override void On_Load(object sender, EventArgs e)
        {
            OCB_Diagnostic.LoadPage(Paths.Res.RePath(@"\Common\AppData\Diagnostic.xml"), true);
            OCB_Diagnostic.ComponentProperty["Lab_Version.Caption"] = Ver.Client();
        }

        private void DoShowDiagnostic(object sender, EventArgs e)
        {
            // A null panel means the browser page: ShowPanel hides any child page and focuses the
            // browser, and the fenu switches to its Diagnostic set.
            ShowPanel(null);
            RaiseChangeFenu(this, new HintEventArgs("Diagnostic"));
        }

        private void ShowPanel(ScreenBase panel)
        {
            // The switch request and the lazy load happen on every call, even when the requested
            // panel is already active and the method returns early.
            RaiseSwitchScreen(this, false);
            if (!isLoaded)
                LoadScreen(this);
            if (ActivePanel == panel)
                return;
            // Hiding the old child before showing the new one keeps at most one child visible, and
            // ActivePanel always names it.
            if (ActivePanel != null)
                setScreenHide(ActivePanel);
            ActivePanel = panel;
            if (panel != null)
                setScreenShow(panel);
            else
                OCB_Diagnostic.Focus();
        }

        /// <summary>
        /// Routes a system-manager action to the page that handles it; the file actions run through Frm_Install.
        /// </summary>
        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            string s = e.Action;
            switch (s)
            {
                case "DoInstallSoftware":
                case "DoInstallImage":
                case "DoBackSys":
                case "DoInstallSys":
                case "DoUserBackSys":
                    // For the backup actions started from the item selection page, the name typed
                    // there and its comment go into FileDialogBox before the installer call. Name
                    // and extension are joined as they stand, e.g. FileName Backup1 and
                    // FileNameExt .zip give Backup1.zip.
                    if (ActivePanel == Scr_Select && s.Contains("BackSys"))
                    {
                        FileDialogBox.SelectedFileName = Scr_Select.FileName + Scr_Select.FileNameExt;
                        FileDialogBox.FileComment = Scr_Select.FileComment;
                    }
                    // In this method DoUserBackSys behaves exactly as DoBackSys, to which it is
                    // renamed for the installer.
                    m_Install.ProcessSysManagerAction(s == "DoUserBackSys" ? "DoBackSys" : s);
                    return;
                case "DoImportSysFile":
                case "DoImportMacro":
                case "DoExportMacro":
                    // Without a loaded import/export page the action is dropped with no message.
                    if (Scr_FileIE == null || !Scr_FileIE.isLoaded)
                        return;
                    // Saving the checked items first makes CheckedList match what is ticked right
                    // now; the page's DirPath goes to whichever installer call the action picks.
                    Scr_FileIE.SaveCheckedItem(this, e);
                    string[] files = Scr_FileIE.CheckedList.ToArray();
                    // An empty selection only shows the empty-item message and calls no installer
                    // method.
                    if (files.Length == 0)
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Backup::EmptyItem"));
                    else if (s == "DoImportSysFile")
                        m_Install.PackageFilesToInstall(files, Scr_FileIE.DirPath);
                    else if (s == "DoImportMacro")
                        m_Install.InstallMacroFromPath(files, Scr_FileIE.DirPath);
                    else
                        m_Install.ExportMacroTo(files, Scr_FileIE.DirPath);
                    return;
                case "DoRestoreFileLoc":
                    // A cancelled restore dialog leaves panels and fenu unchanged. On OK, the item
                    // selection page is shown and given the same action, then the fenu switches to
                    // its restore set.
                    if (FileDialogBox.ShowRestore(ResMap.Lookup("MMI::Restore::MsgTitle"), MMIApi.GetParamExternalDevice(), "*.zip", "") != DialogResult.OK)
                        return;
                    ShowPanel(Scr_Select);
                    Scr_Select.ProcessAction(sender, e);
                    RaiseChangeFenu(this, new HintEventArgs("SelectItem_Restore"));
                    return;
                case "DoSelectBootPicture":
                    if (FileDialogBox.ShowOpen(ResMap.Lookup("MMI::UpdateBootPic::QueryUpdateBootPic"), MMIApi.GetParamExternalDevice(), "*.bmp;*.jpg") != DialogResult.OK)
                        return;
                    ShowPanel(Scr_Preview);
                    // The chosen folder and file are joined, and every backslash becomes the
                    // platform separator, before the preview page gets the path.
                    Scr_Preview.SetPicturePath(Path.Combine(FileDialogBox.SelectedDirPath, FileDialogBox.SelectedFileName).Replace('\\', Path.DirectorySeparatorChar));
                    return;
            }
            // Names not handled above choose a child page by pattern, tested in this order.
            // Because && binds tighter than ||, DoShowBackupTips goes to the tips page, while
            // DoQueryTips, which does not start with DoShow, falls to the selection page. A name
            // matching no pattern is dropped.
            if (s.StartsWith("DoI_E_") || s == "Do_I_E_SwitchFocus" || s == "ShowImportMacro" || s == "ShowExportMacro" || s == "DoSysFileImport")
                ShowPanel(Scr_FileIE);
            else if (s.StartsWith("DoShow") && s.EndsWith("Tips") || s == "DoI_SysFileQueryTips" || s == "DoBackSysAndSelectAll")
                ShowPanel(Scr_Tips);
            else if (s == "DoQueryTips" || s.StartsWith("DoShow") && s.EndsWith("SelectItem") || s.Contains("Edit") || s == "DoSelectBackupLoc" || s == "DoBackRestoreSelect")
                ShowPanel(Scr_Select);
            else
                return;
            // ShowPanel has just made the chosen page active, so the action goes to that page.
            ActivePanel.ProcessAction(sender, e);
        }
    }
}

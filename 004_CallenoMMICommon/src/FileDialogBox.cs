/*
 * Shows the MMI's modal file dialogs for opening, saving, backup, restore, package install and
 * directory choice. Open dialogs reuse one Frm_FileDialog built in the static constructor, while
 * every other dialog creates a fresh form per call and closes and disposes it once ShowDialog
 * returns. Each form gets the same wiring: mouse and key delegates that forward activity to the
 * screensaver hooks, key preview with MMIApi's capture handlers, and, for the per-call forms, a
 * key-up link to the shared dialog's handler, so the shared instance must exist before any other
 * dialog is shown. Forms are centred on the primary screen and raised 30 pixels unless the caller
 * passes coordinates.
 */
using System;
using System.Windows.Forms;
using Calleno.MMICommon.Dialog;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using Calleno.MMICommon.Install_Backup;

namespace Calleno.MMICommon
{
    /// <summary>
    /// All members are static; callers never create an instance.
    /// </summary>
    public class FileDialogBox
    {
        //FileDialogBox 為singleton，因為FileDialogBox不稱作MessageBox 
        static Calleno.MMICommon.Dialog.Frm_FileDialog m_FileDialogBox;

        //Screensaver要有作用的話就要把哪一個函式丟給它
        public static CustomApi.MouseHandler MouseHandlerProc;
        /// <summary>
        /// Both hooks are called by ScreenSaver_MouseAndKeyHandle; leaving either null means that
        /// hook gets no activity notices.
        /// </summary>
        public static CustomApi.KeyHandler KeyHandlerProc;
        /// <summary>
        /// Combined into the backup, restore and directory forms only. Its value is read when the
        /// form is shown, so a later assignment does not reach a form that is already open.
        /// </summary>
        public static ScreenBase.DoBrowserActionEventHandler RaiseEvent;

        //記錄Dialog的狀態
        public static string SelectedFileName;
        /// <summary>
        /// This class only initialises these fields to empty strings and never reads them, so their
        /// values come from other code.
        /// </summary>
        public static string SelectedDirPath;

        //記錄檔案註解
        public static string FileComment;
        //EIP套件管理
        public static Package SelectPkg;

        /// <summary>
        /// Builds the shared open dialog once; the null check makes a repeated call harmless.
        /// KeyDown gets MMIApi's capture handler first and then the local reset handler, and they
        /// run in that order.
        /// </summary>
        private static void InitFileDialog()
        {
            if (m_FileDialogBox == null)
            {
                m_FileDialogBox = new Calleno.MMICommon.Dialog.Frm_FileDialog();
                m_FileDialogBox.MouseHandlerProc = new CustomApi.MouseHandler(ScreenSaver_MouseAndKeyHandle);
                m_FileDialogBox.KeyHandlerProc = new CustomApi.KeyHandler(ScreenSaver_MouseAndKeyHandle);
                // KeyPreview lets the form see keys before the focused child control, so the
                // handlers fire wherever focus is inside the dialog.
                m_FileDialogBox.KeyPreview = true;
                m_FileDialogBox.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
                m_FileDialogBox.KeyDown += new KeyEventHandler(m_FileDialogBox_KeyDown);
                m_FileDialogBox.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
            }
        }

        /// <summary>
        /// Runs before the first use of any static member, which guarantees m_FileDialogBox exists
        /// before any ShowOpen call or any wiring that references it.
        /// </summary>
        static FileDialogBox()
        {
            m_FileDialogBox = null;
            MouseHandlerProc = null;
            KeyHandlerProc = null;
            RaiseEvent = null;
            SelectedFileName = "";
            SelectedDirPath = "";
            FileComment = "";
            SelectPkg = null;
            // Called last so the handler fields above are already set when the dialog is built.
            InitFileDialog();
        }

        /// <summary>
        /// Serves as both the mouse and the key delegate of every form here, so any input forwards
        /// to both hooks whichever kind it was.
        /// </summary>
        public static void ScreenSaver_MouseAndKeyHandle()
        {

            // 底下將使用者操作的資訊傳到ScreenBase，
            // 碰到這兩個func的話，就代表螢幕上任一動作都有click過（利用函式指標delegate）

            // 如果這為Null代表N多層都沒有把MouseHandleProc丟進去，Mouse arriving command funciton，也就是說直接用singleton，就不會有螢幕保護
            // 或是程式設計人員有加螢幕保護，但沒suspend
            if (MouseHandlerProc != null)
                MouseHandlerProc();

            // 同上
            if (KeyHandlerProc != null)
                KeyHandlerProc();
        }

        /// <summary>
        /// Only the shared open dialog routes key-down events here; the per-call forms do not. The
        /// case label is the bitwise OR of two Keys values, so only a KeyCode exactly equal to that
        /// combination resets the CNC and every other key passes through.
        /// </summary>
        private static void GroupFunctionKeyAction(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.NumPad9 | Keys.F17://F8
                    Cnc.ResetCNC();
                    break;
            }
        }

        private static void m_FileDialogBox_KeyDown(object sender, KeyEventArgs e)
        {
            GroupFunctionKeyAction(e);
        }

        /// <summary>
        /// The short overloads fill in defaults step by step: a title from the resource map, the NC
        /// directory, the "*.*" filter and an empty default name, all ending in the four-argument
        /// version.
        /// </summary>
        public static DialogResult ShowOpen()
        {
            return ShowOpen(ResMap.Lookup("MMI::FileMgr::Title"), Paths.CncDir.NC);
        }

        public static DialogResult ShowOpen(string Title, string FilePath)
        {
            return ShowOpen(Title, FilePath, "*.*");
        }

        public static DialogResult ShowOpen(string Title, string FilePath, string Filter)
        {
            return ShowOpen(Title, FilePath, Filter, "");
        }

        public static DialogResult ShowOpen(string Title, string FilePath, string Filter, string DefaultName)
        {
            // Centring uses integer division: on a 1024x768 screen a 600x400 form gets x = (1024 -
            // 600) / 2 = 212 and y = (768 - 400) / 2 - 30 = 154. Every SetLayout call in this
            // class passes false as the fifth argument.
            m_FileDialogBox.SetLayout(Title, FilePath, Filter, DefaultName, false, (Screen.PrimaryScreen.Bounds.Width - m_FileDialogBox.Width) / 2, (Screen.PrimaryScreen.Bounds.Height - m_FileDialogBox.Height) / 2 - 30);
            return m_FileDialogBox.ShowDialog();
        }

        public static DialogResult ShowOpen(string Title, string FilePath, string Filter, bool FilterEditable, string DefaultName, bool DefaultNameEditable)
        {
            m_FileDialogBox.SetLayout(Title, FilePath, Filter, DefaultName, false, (Screen.PrimaryScreen.Bounds.Width - m_FileDialogBox.Width) / 2, (Screen.PrimaryScreen.Bounds.Height - m_FileDialogBox.Height) / 2 - 30);
            // Applied after SetLayout, on the same shared instance the other open overloads reuse.
            m_FileDialogBox.SetLayoutproperty(FilterEditable, DefaultNameEditable);
            return m_FileDialogBox.ShowDialog();
        }

        public static DialogResult ShowOpen(string Title, string FilePath, string Filter, int x)
        {
            // The caller fixes only the horizontal position; vertical centring still applies.
            m_FileDialogBox.SetLayout(Title, FilePath, Filter, "", false, x, (Screen.PrimaryScreen.Bounds.Height - m_FileDialogBox.Height) / 2 - 30);
            return m_FileDialogBox.ShowDialog();
        }
        /// <summary>
        /// Both coordinates come from the caller with no centring or offset.
        /// </summary>
        public static DialogResult ShowOpen(string Title, string FilePath, string Filter, int x, int y)
        {
            m_FileDialogBox.SetLayout(Title, FilePath, Filter, "", false, x, y);
            return m_FileDialogBox.ShowDialog();
        }

        public static DialogResult ShowBackup(string Title, string FilePath, string Filter, string DefaultName)
        {
            DialogResult res = DialogResult.OK;
            Calleno.MMICommon.Dialog.Frm_BackupFileDialog f = new Calleno.MMICommon.Dialog.Frm_BackupFileDialog();
            f.MouseHandlerProc = new CustomApi.MouseHandler(ScreenSaver_MouseAndKeyHandle);
            f.KeyHandlerProc = new CustomApi.KeyHandler(ScreenSaver_MouseAndKeyHandle);


            int Sel_Inx = 0; // HardDrive
            // Only the first entry of the selection list is checked; when it is false SB.Type
            // keeps whatever value it had before.
            if (Scr_SelectItem.GetSelectItemList()[Sel_Inx])
                SB.Type = SB.SBType.SB_Backup;

            f.KeyPreview = true;
            f.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            f.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
            // Routes this form's key-up events to the shared dialog's Frm_FileDialog_KeyDown,
            // which relies on the static constructor having created m_FileDialogBox.
            f.KeyUp += new KeyEventHandler(m_FileDialogBox.Frm_FileDialog_KeyDown);
            // Adds the current RaiseEvent delegate; a null value adds nothing.
            f.RaiseEvent += RaiseEvent;
            f.SetLayout(Title, FilePath, Filter, DefaultName, false, (Screen.PrimaryScreen.Bounds.Width - f.Width) / 2, (Screen.PrimaryScreen.Bounds.Height - f.Height) / 2 - 30);
            res = f.ShowDialog();

            // A form shown with ShowDialog is hidden, not disposed, when it closes, so Dispose
            // here releases the per-call form.
            f.Close();
            f.Dispose();
            return res;
        }

        public static DialogResult ShowRestore(string Title, string FilePath, string Filter, string DefaultName)
        {
            DialogResult res = DialogResult.OK;
            Calleno.MMICommon.Dialog.Frm_RestoreFileDialog f = new Calleno.MMICommon.Dialog.Frm_RestoreFileDialog();
            f.MouseHandlerProc = new CustomApi.MouseHandler(ScreenSaver_MouseAndKeyHandle);
            f.KeyHandlerProc = new CustomApi.KeyHandler(ScreenSaver_MouseAndKeyHandle);

            // Unlike ShowBackup, the restore dialog sets the install type unconditionally.
            SB.Type = SB.SBType.Install;

            f.KeyPreview = true;
            f.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            f.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
            f.KeyUp += new KeyEventHandler(m_FileDialogBox.Frm_FileDialog_KeyDown);
            f.RaiseEvent += RaiseEvent;
            f.SetLayout(Title, FilePath, Filter, DefaultName, false, (Screen.PrimaryScreen.Bounds.Width - f.Width) / 2, (Screen.PrimaryScreen.Bounds.Height - f.Height) / 2 - 30);
            res = f.ShowDialog();

            f.Close();
            f.Dispose();
            return res;
        }

        /// <summary>
        /// Save dialogs get no RaiseEvent hook, unlike backup, restore and directory.
        /// </summary>
        public static DialogResult ShowSave(string Title, string FilePath, string Filter, string DefaultName)
        {
            DialogResult res = DialogResult.OK;
            Calleno.MMICommon.Dialog.Frm_SaveFileDialog f = new Calleno.MMICommon.Dialog.Frm_SaveFileDialog();
            f.MouseHandlerProc = new CustomApi.MouseHandler(ScreenSaver_MouseAndKeyHandle);
            f.KeyHandlerProc = new CustomApi.KeyHandler(ScreenSaver_MouseAndKeyHandle);
            f.KeyPreview = true;
            f.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            f.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
            f.KeyUp += new KeyEventHandler(m_FileDialogBox.Frm_FileDialog_KeyDown);
            f.SetLayout(Title, FilePath, Filter, DefaultName, false, (Screen.PrimaryScreen.Bounds.Width - f.Width) / 2, (Screen.PrimaryScreen.Bounds.Height - f.Height) / 2 - 30);
            res = f.ShowDialog();

            f.Close();
            f.Dispose();
            return res;
        }
        public static DialogResult ShowSave(string Title, string FilePath, string Filter, bool FilterEditable, string DefaultName, bool DefaultNameEditable)
        {
            DialogResult res = DialogResult.OK;
            Calleno.MMICommon.Dialog.Frm_SaveFileDialog f = new Calleno.MMICommon.Dialog.Frm_SaveFileDialog();
            f.MouseHandlerProc = new CustomApi.MouseHandler(ScreenSaver_MouseAndKeyHandle);
            f.KeyHandlerProc = new CustomApi.KeyHandler(ScreenSaver_MouseAndKeyHandle);
            f.KeyPreview = true;
            f.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            f.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
            f.KeyUp += new KeyEventHandler(m_FileDialogBox.Frm_FileDialog_KeyDown);
            f.SetLayout(Title, FilePath, Filter, DefaultName, false, (Screen.PrimaryScreen.Bounds.Width - f.Width) / 2, (Screen.PrimaryScreen.Bounds.Height - f.Height) / 2 - 30);
            // The only save overload that sets field editability, applied after the layout call.
            f.SetLayoutproperty(FilterEditable, DefaultNameEditable);
            res = f.ShowDialog();

            f.Close();
            f.Dispose();
            return res;
        }

        public static DialogResult ShowSave(string Title, string FilePath, string Filter, string DefaultName, int x)
        {
            DialogResult res = DialogResult.OK;
            Calleno.MMICommon.Dialog.Frm_SaveFileDialog f = new Calleno.MMICommon.Dialog.Frm_SaveFileDialog();
            f.MouseHandlerProc = new CustomApi.MouseHandler(ScreenSaver_MouseAndKeyHandle);
            f.KeyHandlerProc = new CustomApi.KeyHandler(ScreenSaver_MouseAndKeyHandle);
            f.KeyPreview = true;
            f.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            f.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
            f.KeyUp += new KeyEventHandler(m_FileDialogBox.Frm_FileDialog_KeyDown);
            // The caller fixes x; y is still centred and raised by 30.
            f.SetLayout(Title, FilePath, Filter, DefaultName, false, x, (Screen.PrimaryScreen.Bounds.Height - f.Height) / 2 - 30);
            res = f.ShowDialog();

            f.Close();
            f.Dispose();
            return res;
        }

        public static DialogResult ShowSave(string Title, string FilePath, string Filter, string DefaultName, int x, int y)
        {
            DialogResult res = DialogResult.OK;
            Calleno.MMICommon.Dialog.Frm_SaveFileDialog f = new Calleno.MMICommon.Dialog.Frm_SaveFileDialog();
            f.MouseHandlerProc = new CustomApi.MouseHandler(ScreenSaver_MouseAndKeyHandle);
            f.KeyHandlerProc = new CustomApi.KeyHandler(ScreenSaver_MouseAndKeyHandle);
            f.KeyPreview = true;
            f.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            f.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
            f.KeyUp += new KeyEventHandler(m_FileDialogBox.Frm_FileDialog_KeyDown);
            // Both coordinates come from the caller unchanged.
            f.SetLayout(Title, FilePath, Filter, DefaultName, false, x, y);
            res = f.ShowDialog();

            f.Close();
            f.Dispose();
            return res;
        }

        public static DialogResult ShowInstall(string Title, string FilePath)
        {
            // The default filter limits the list to package_*.zip archives.
            return ShowInstall(Title, FilePath, "package_*.zip");
        }

        public static DialogResult ShowInstall(string Title, string FilePath, string Filter)
        {
            DialogResult res = DialogResult.OK;
            Calleno.MMICommon.Dialog.Frm_InstallFileDialog f = new Calleno.MMICommon.Dialog.Frm_InstallFileDialog();
            f.MouseHandlerProc = new CustomApi.MouseHandler(ScreenSaver_MouseAndKeyHandle);
            f.KeyHandlerProc = new CustomApi.KeyHandler(ScreenSaver_MouseAndKeyHandle);
            f.KeyPreview = true;
            f.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            f.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
            f.KeyUp += new KeyEventHandler(m_FileDialogBox.Frm_FileDialog_KeyDown);
            // The install dialog always starts with an empty default name.
            f.SetLayout(Title, FilePath, Filter, "", false, (Screen.PrimaryScreen.Bounds.Width - f.Width) / 2, (Screen.PrimaryScreen.Bounds.Height - f.Height) / 2 - 30);
            res = f.ShowDialog();

            f.Close();
            f.Dispose();
            return res;
        }

        public static DialogResult ShowDirectory(string Title, string FilePath, string Filter, string DefaultName)
        {
            DialogResult res = DialogResult.OK;
            Calleno.MMICommon.Dialog.Frm_DirectoryDialog f = new Calleno.MMICommon.Dialog.Frm_DirectoryDialog();
            f.MouseHandlerProc = new CustomApi.MouseHandler(ScreenSaver_MouseAndKeyHandle);
            f.KeyHandlerProc = new CustomApi.KeyHandler(ScreenSaver_MouseAndKeyHandle);
            f.KeyPreview = true;
            f.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            f.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
            f.KeyUp += new KeyEventHandler(m_FileDialogBox.Frm_FileDialog_KeyDown);
            // Directory selection also forwards RaiseEvent, like backup and restore.
            f.RaiseEvent += RaiseEvent;
            f.SetLayout(Title, FilePath, Filter, DefaultName, false, (Screen.PrimaryScreen.Bounds.Width - f.Width) / 2, (Screen.PrimaryScreen.Bounds.Height - f.Height) / 2 - 30);
            res = f.ShowDialog();

            f.Close();
            f.Dispose();
            return res;
        }
    }
}

/*
 * Configures the shared file dialog for choosing where a backup is written and under what name,
 * then checks that choice before the dialog closes. MyLayout prepares the name box and the drive
 * list. ProcessInput validates the typed name and asks before an existing file is replaced.
 * Setting DialogResult to None keeps the dialog open after a rejected name or a declined
 * overwrite.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.Install_Backup;

namespace Calleno.MMICommon.Dialog
{
    /// <summary>
    /// Backup variant of the file dialog: the user picks the target folder (the internal disk too
    /// for a system backup) and may change the suggested archive name; an existing archive is
    /// replaced only after confirmation.
    /// </summary>
    public class Frm_BackupFileDialog : Frm_FileDialog
    {
        public Frm_BackupFileDialog()
        {
            DeviceListBox.DiskAVisible = true;
        }

        protected override void MyLayout(string SaveDefualtName)
        {
            // For example, a 640×480 client area gives a 537×370 file list.
            FileListBox.Size = new Size(ClientSize.Width - 103, ClientSize.Height - 110);
            TxtFileName.Text = SaveDefualtName;
            TxtFileName.Visible = true;
            TxtFileName.Enabled = true;
            TxtFileName.TabStop = true;
            LabFileNameTitle.Visible = true;
            TxtFilter.Enabled = false;
            // AddInternalDiskItem rebuilds the drive list, and a rebuild clears the selection, so
            // this must run before StartIndex picks the starting drive.
            if (SB.Type == SB.SBType.SB_Backup)
                DeviceListBox.AddInternalDiskItem();
            // StartIndex selects by drive id, not by list position, and falls back to the first
            // drive when no drive has that id.
            DeviceListBox.StartIndex = Machine.Param.ExtDisk_ID;
            DeviceListBox.SetFocus();
            CurrentControl = 1;
        }

        protected override void FileListBox_CursorChange(object sender, OBFileList.SelectEventArgs e)
        {
            FileStatus.Text = GetStatusText(e.m_SelectItem);
        }

        protected override void ProcessInput()
        {
            SelectedFileName = TxtFileName.Text.Trim();
            // An empty or invalid name shows the error and leaves the dialog open.
            if (SelectedFileName.Length == 0 || !Disk.File.IsValidFilename(SelectedFileName))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::FileError"));
                DialogResult = DialogResult.None;
                return;
            }
            // These values are stored before the overwrite question, so they stay set even when
            // the user then declines.
            FileDialogBox.SelectedFileName = SelectedFileName;
            FileDialogBox.SelectedDirPath = SelectedDirPath;
            // For example, \USBDisk and backup.tar give \USBDisk\backup.tar. The question is asked
            // only when that file already exists, with No as the default button, and any answer
            // but Yes keeps the dialog open.
            if (File.Exists(SelectedDirPath + "\\" + SelectedFileName)
                && ShowMessageBox.Show(SelectedFileName + " " + ResMap.Lookup("MMI::Program::OverWrite"), ResMap.Lookup("MMI::FileMgr::Title"),
                       MMI_MessageBox.InputButton.YesNo, MMI_MessageBox.ButtonDefault.Button2) != DialogResult.Yes)
            {
                DialogResult = DialogResult.None;
                return;
            }
            // This is reached only with a valid name whose file is new or whose overwrite was
            // confirmed.
            Deinit();
        }
    }
}

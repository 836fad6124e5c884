/*
 * File dialog for picking a backup to restore. MyLayout shows the file name box prefilled and
 * read-only. Cursor moves copy the highlighted file into that box; on the internal disk they copy
 * the first file matching SBUtility.FileFilter instead. Selecting a file or confirming runs
 * ProcessInput, which splits the path, publishes it to FileDialogBox, and checks that the file
 * exists and that Scr_SelectItem accepts it. ProcessInput then calls Deinit, which verifies "SB_"
 * packages against the machine before closing with OK. Cancel and Esc both end with
 * DialogResult.No.
 */
using System;
using System.Drawing;
using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.Install_Backup;
using Calleno.OpenCNC;
using System.IO;
using System.Windows.Forms;

namespace Calleno.MMICommon.Dialog
{
    class Frm_RestoreFileDialog : Frm_FileDialog
    {
        /// <summary>
        /// SaveDefualtName is cut at its last underscore, so "Backup_02" shows as "Backup". A name
        /// without an underscore appears whole, and an empty name leaves the box unchanged.
        /// </summary>
        protected override void MyLayout(string SaveDefualtName)
        {
            FileListBox.Size = new Size(ClientSize.Width - 103, ClientSize.Height - 110);
            int underscoreIndex = SaveDefualtName.LastIndexOf("_");
            if (SaveDefualtName.Length != 0)
                TxtFileName.Text = underscoreIndex >= 0 ? SaveDefualtName.Substring(0, underscoreIndex) : SaveDefualtName;
            TxtFileName.Visible = true;
            TxtFileName.ReadOnly = true;
            TxtFileName.TabStop = false;
            TxtFileName.ForeColor = Color.Black;
            TxtFilter.Enabled = false;
            LabFileNameTitle.Visible = true;

            FileListBox.NameLength = 320;
            FileListBox.SizeLength = 90;
            FileListBox.DateLength = 150;

            DeviceListBox.AddInternalDiskItem();
            DeviceListBox.StartIndex = Machine.Param.ExtDisk_ID;
            DeviceListBox.SetFocus();
            // CurrentControl 1 is the device list in ControlFocusForward's numbering, so the next
            // forward step goes to the location box.
            CurrentControl = 1;
        }
        public Frm_RestoreFileDialog()
        {
            DeviceListBox.DiskAVisible = true;
            ClientSize = new Size(740, 400);
        }

        /// <summary>
        /// Cycles focus through five stops: file list (0), device list (1), location box (2), OK
        /// (3) and Cancel (4). The modulo wraps from Cancel back to the file list.
        /// </summary>
        public override void ControlFocusForward()
        {
            CurrentControl++;
            CurrentControl %= 5;
            switch (CurrentControl)
            {
                default:
                    break;
                case 0:
                    FileListBox.SetFocus();
                    break;
                case 1:
                    DeviceListBox.SetFocus();
                    break;
                case 2:
                    TxtLocation.Focus();
                    break;
                case 3:
                    Btn_Ok.Focus();
                    break;
                case 4:
                    Btn_Cancel.Focus();
                    break;
            }
        }
        
        protected override void Frm_FileDialog_Shown(object sender, EventArgs e)
        {
            if (DeviceListBox != null)
                DeviceListBox.SetFocus();
        }

        protected override void FileListBox_CursorChange(object sender, OBControl.OBFileList.SelectEventArgs e)
        { 
            if (e.m_SelectItem >= 0 && FileListBox.GetItemType(e.m_SelectItem) == "File")
                TxtFileName.Text = FileListBox.GetFileName(e.m_SelectItem);
            FileStatus.Text = GetStatusText(e.m_SelectItem);

            // On the internal disk, e.bRestoreDiskC selects SBUtility.Dir_DiskA and
            // e.bRestoreDiskA selects Dir_DiskC. The first match's full path goes into the name
            // box, for ProcessInput to split later. When neither flag is set or nothing matches,
            // the box is cleared.
            if (SB.isInternalDisk)
            {
                string[] file = null;
                string sDir = "";

                if (e.bRestoreDiskC) sDir = SBUtility.Dir_DiskA;
                else if (e.bRestoreDiskA) sDir = SBUtility.Dir_DiskC;
              
                if (sDir.Length != 0)
                    file = System.IO.Directory.GetFiles(sDir, SBUtility.FileFilter);

                if (file == null || file.Length == 0)
                { TxtFileName.Text = ""; return; }

                TxtFileName.Text = file[0];
            }
        }

        protected override void ProcessInput()
        {
            SelectedFileName = TxtFileName.Text;

            // Internal-disk entries hold full paths, so the directory part is split off at the
            // last backslash: "dir\SB_a.zip" becomes SelectedDirPath "dir" and SelectedFileName
            // "SB_a.zip".
            if (SB.isInternalDisk)
            {
                int nIndex = SelectedFileName.LastIndexOf("\\");
                if (nIndex >= 0)
                {
                    SelectedDirPath = SelectedFileName.Substring(0, nIndex);
                    SelectedFileName = SelectedFileName.Substring(nIndex + 1);
                }
            }

            // An Install operation becomes SB_Install when the name contains "SB_". This is the
            // same marker Deinit uses to decide whether to run the package checks.
            if (SB.Type == SB.SBType.Install && SelectedFileName.IndexOf("SB_") > -1)
                SB.Type = SB.SBType.SB_Install;           
            // FileDialogBox is filled before the checks because Deinit reads its values. After a
            // failed check the dialog stays open and another file can be picked.
            FileDialogBox.SelectedFileName = SelectedFileName;
            FileDialogBox.SelectedDirPath = SelectedDirPath;
            if (!File.Exists(SelectedDirPath + @"\" + SelectedFileName))
            {
                SelectedFileName = "";
                MMICommon.ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Msg_FileNotFound"));
                return;
            }
            // A false result from SelectAllItemByZip shows the empty-item message and keeps the
            // dialog open.
            if (!Scr_SelectItem.SelectAllItemByZip(SelectedDirPath + @"\" + SelectedFileName))
            {
                MMICommon.ShowMessageBox.Show(ResMap.Lookup("MMI::Restore::EmptyItem"));
                return;
            }
            Deinit();
        }

        /// <summary>
        /// On the internal disk any selection goes straight to ProcessInput. Otherwise a file item
        /// is processed, and an index below SubDirsCount makes InnerDirPath the selected path and
        /// shows it in the location box.
        /// </summary>
        protected override void FileListBox_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            if (SB.isInternalDisk)
            {
                ProcessInput();
                return;
            }

            if (FileListBox.GetItemType(e.m_SelectItem) == "File")
                ProcessInput();
            if (FileListBox.FileIndex < FileListBox.SubDirsCount)
            {
                FileListBox.Focus();
                SelectedDirPath = FileListBox.InnerDirPath;
                TxtLocation.Text = SelectedDirPath;
            }
            FileStatus.Text = GetStatusText(e.m_SelectItem);
        }

        /// <summary>
        /// Only names containing "SB_" are opened as a Package and checked. On any result other
        /// than Success, the localized message for that error is shown under the restore title and
        /// the dialog stays open. All other names close straight away with OK.
        /// </summary>
        protected override void Deinit()
        {            
            if(FileDialogBox.SelectedFileName.IndexOf("SB_")>-1)
            {
                string path = FileDialogBox.SelectedDirPath + "\\" + FileDialogBox.SelectedFileName;
                Package package = new Package(path);
                Package.Err errCode = package.ReadAndCheckInfo();
                if (errCode!=Package.Err.Success)
                {
                    string errString = "";
                    string title = ResMap.Lookup("MMI::Restore::MsgTitle");
                    switch (errCode)
                    {
                        case Package.Err.IncorrectCPU:
                            errString = Calleno.OpenCNC.ResMap.Lookup("MMI::Setup::Software::IncorrectCPU");
                            break;
                        case Package.Err.IncorrectWindowsVER:
                            errString = Calleno.OpenCNC.ResMap.Lookup("MMI::Setup::Software::IncorrectWindowsVER");
                            break;
                        case Package.Err.IncorrectProduct:
                            errString = Calleno.OpenCNC.ResMap.Lookup("MMI::Setup::Software::IncorrectProduct");
                            break;
                        case Package.Err.IncorrectMachineModel:
                            errString = Calleno.OpenCNC.ResMap.Lookup("MMI::Setup::Software::IncorrectMachineModel");
                            break;
                    }
                    ShowMessageBox.Show(errString, title);
                    return;
                }                
            }
            DialogResult = DialogResult.OK;
            Close();
        }
        /// <summary>
        /// Assigning DialogResult ends a modally shown form; SelectCancel runs first.
        /// </summary>
        protected override void Btn_Cancel_Click(object sender, EventArgs e)
        {
            SelectCancel();
            DialogResult = DialogResult.No;
        }
        protected override void Btn_Esc()
        {
            SelectCancel();
            DialogResult = DialogResult.No;
        }
    }
}

/*
 * The save variant of the file picker keeps the name box editable and in the focus cycle. Cursor
 * moves and file activation no longer overwrite or confirm the typed name. Confirming a name that
 * already exists asks whether to overwrite. On Yes it deletes the existing file, then closes with
 * OK.
 */
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.MMICommon.OBControl;
using System.IO;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.Install_Backup;

namespace Calleno.MMICommon.Dialog
{
    public class Frm_SaveFileDialog : Frm_FileDialog
    {
        public Frm_SaveFileDialog()
        {            
        }
        /// <summary>
        /// The name box is enabled and a tab stop so a new name can be typed. Focus starts on the
        /// device list.
        /// </summary>
        protected override void MyLayout(string SaveDefualtName)
        {
            FileListBox.Size = new System.Drawing.Size(this.ClientSize.Width - 103, this.ClientSize.Height - 110);
            TxtFileName.Enabled = true;
            TxtFileName.TabStop = true;
            DeviceListBox.StartIndex = Machine.Param.ExtDisk_ID;
            DeviceListBox.SetFocus();
            CurrentControl = 1;           
        }
        public override void ControlFocusForward()
        {
            CurrentControl++;
            // Seven stops: 6 is the file name box, and the next step wraps to 0.
            CurrentControl = CurrentControl % 7;
            switch (CurrentControl)
            {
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
                    TxtFilter.Focus();
                    break;
                case 4:
                    Btn_Ok.Focus();
                    break;
                case 5:
                    Btn_Cancel.Focus();
                    break;
                case 6:
                    TxtFileName.Focus();
                    break;
                default:
                    break;
            }        
        }
        protected override void FileListBox_CursorChange(object sender, OBFileList.SelectEventArgs e)
        {            
            // Only the status changes, so a typed name is not replaced by the highlighted file.
            FileStatus.Text = GetStatusText(e.m_SelectItem);
        }
        protected override void FileListBox_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            // Activating a file does nothing here; only directory entries navigate.
            if (FileListBox.FileIndex < FileListBox.SubDirsCount)
            {
                FileListBox.Focus();
                this.SelectedDirPath = FileListBox.InnerDirPath;
                TxtLocation.Text = SelectedDirPath;
            }
            FileStatus.Text = GetStatusText(e.m_SelectItem);
        }
        protected override void ProcessInput()
        {
            MMI_MessageBox.InputButton store_button = MMI_MessageBox.InputButton.YesNo;
            SelectedFileName = TxtFileName.Text;    
            // FileDialogBox gets the typed name before the checks, so it keeps it even when the
            // instance field is cleared below.
            FileDialogBox.SelectedFileName = SelectedFileName;
            FileDialogBox.SelectedDirPath = SelectedDirPath;

            // Directory "D:\NC" with name "a.nc" gives "D:\NC\a.nc".
            string FilePath = SelectedDirPath + "\\" + SelectedFileName;
            if (!File.Exists(FilePath))
            {
                SelectedFileName = "";
                Deinit();
                return;
            }
            // 是否覆蓋
            string StrMessage = SelectedFileName + " " + ResMap.Lookup("MMI::Program::OverWrite");
            DialogResult result = ShowMessageBox.Show(StrMessage, ResMap.Lookup("MMI::FileMgr::Title"), 
                                                      store_button
                                                      ,MMI_MessageBox.ButtonDefault.Button2);
            if (result != DialogResult.Yes)
            {
                // With None the modal dialog stays open for another name.
                DialogResult = DialogResult.None;
                return;
            }            
            // The existing file is gone before the dialog closes, so the caller writes to a free
            // path.
            File.Delete(SelectedDirPath + "\\" + SelectedFileName);
            Deinit();
        }
    }
}

/*
 * A modal file picker. A device list selects a drive, network share or internal disk, and a file
 * list shows that directory through a filter. Text boxes show the location, filter and file name,
 * and a status bar sums up counts, free space and the highlighted item. Callers call SetLayout
 * (CommonLayout, then the overridable MyLayout) and then ShowDialog. Confirming copies the name
 * and directory into the static FileDialogBox fields, and cancelling clears them. Keys act on
 * KeyUp: F1 confirms, F2/Tab move focus, and Escape, F5 or F8 (by machine type) cancel. Mouse and
 * key activity is also forwarded to the handler callbacks.
 */
using System;

using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.MMICommon.OBControl;
using System.IO;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.Install_Backup;

namespace Calleno.MMICommon.Dialog
{
    public class Frm_FileDialog : Form
    {
        #region Member

        /// <summary>
        /// Position in the focus cycle: 0 file list, 1 device list, 2 location, 3 filter, 4 OK, 5
        /// Cancel.
        /// </summary>
        public int CurrentControl;
        public ulong m_DiskFreeSpace;
        public string SelectedFileName = "";
        public string SelectedDirPath = "";

        public CustomApi.MouseHandler MouseHandlerProc;
        public CustomApi.KeyHandler KeyHandlerProc;
        public ScreenBase.DoBrowserActionEventHandler RaiseEvent;
       
        /// <summary>
        /// Tick count taken in MyLayout; KeyUp ignores keys released too soon after it.
        /// </summary>
        private long StartTime = 0;
        /// <summary>
        /// KeyUp acts only after the form has seen a KeyDown, so a release whose press happened
        /// elsewhere is dropped.
        /// </summary>
        public bool bKeyDown = false;

        public Label LabLocationTitle = new Label();
        public TextBox TxtLocation = new TextBox();
        public Label LabFilterTitle = new Label();
        public TextBox TxtFilter = new TextBox();
        public OBFileList FileListBox = new OBFileList();
        public OBDriverList DeviceListBox = new OBDriverList();
        public Label LabFileNameTitle = new Label();
        public TextBox TxtFileName = new TextBox();

        public StatusBar FileStatus = new StatusBar();

        public Button Btn_Ok = new Button();
        public Button Btn_Cancel = new Button();

        public int prevX = -1;
        public int prevY = -1;

        #endregion
        public Frm_FileDialog()
        {

            InitializeComponent();
            SB.Init();
        }
        private void InitializeComponent()
        {
            this.SuspendLayout();

            // Form
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            AutoScroll = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.ClientSize = new System.Drawing.Size(660, 383);
            this.Name = "Frm_FileDialog";
            this.Text = "File Dialog";
            this.KeyPreview = true;
            this.Load += new System.EventHandler(Frm_FileDialog_Load);
            this.KeyDown += new KeyEventHandler(Frm_FileDialog_KeyDown);
            this.KeyUp += new KeyEventHandler(Frm_FileDialog_KeyUp);

            this.MouseMove += new MouseEventHandler(ScreenSaver_MouseMove);
            this.KeyDown += new KeyEventHandler(ScreenSaver_KeyDown);

            // Directory Location Title
            this.LabLocationTitle.Location = new Point(5, 2);
            this.LabLocationTitle.Size = new Size(95, 25);
            if (ResMap.Lookup("MMI::FileMgr::DirPath").Length == 0)
            {
                this.LabLocationTitle.Text = "Look in: ";
            }
            else
            {
                this.LabLocationTitle.Text = ResMap.Lookup("MMI::FileMgr::DirPath");
            }
            this.LabLocationTitle.Font = new Font(MMIConfig.DefAppFontType, 12, FontStyle.Regular);
            this.Controls.Add(this.LabLocationTitle);

            // Directory Location
            this.TxtLocation.Location = new Point(100, 0);
            this.TxtLocation.Size = new Size(358, 25);
            this.TxtLocation.Text = "";
            this.TxtLocation.KeyUp += new KeyEventHandler(TxtLocation_KeyDown);
            this.TxtLocation.KeyUp += new KeyEventHandler(ScreenSaver_KeyDown);
            this.TxtLocation.Font = new Font(MMIConfig.DefAppFontType, 12, FontStyle.Regular);
            this.TxtLocation.TabIndex = 4;
            this.Controls.Add(this.TxtLocation);

            // Filter Title
            this.LabFilterTitle.Location = new Point(463, 2);
            this.LabFilterTitle.Size = new Size(95, 25);
            if (ResMap.Lookup("MMI::FileMgr::Filter").Length == 0)
            {
                this.LabFilterTitle.Text = "Filter: ";
            }
            else
            {
                this.LabFilterTitle.Text = ResMap.Lookup("MMI::FileMgr::Filter");
            }
            this.LabFilterTitle.Text = ResMap.Lookup("MMI::FileMgr::Filter");
            this.LabFilterTitle.Font = new Font(MMIConfig.DefAppFontType, 12, FontStyle.Regular);
            this.Controls.Add(this.LabFilterTitle);

            // Filter
            this.TxtFilter.Location = new Point(558, 0);
            this.TxtFilter.Size = new Size(100, 25);
            this.TxtFilter.TabIndex = 5;
            this.TxtFilter.Text = "*.*";
            this.TxtFilter.KeyDown += new KeyEventHandler(TxtFilter_KeyDown);
            this.TxtFilter.KeyDown += new KeyEventHandler(ScreenSaver_KeyDown);
            this.TxtFilter.Font = new Font(MMIConfig.DefAppFontType, 12, FontStyle.Regular);
            this.Controls.Add(this.TxtFilter);


            // Device Information
            this.DeviceListBox.ForeColor = Color.Black;
            this.DeviceListBox.BackColor = Color.White;
            this.DeviceListBox.TabIndex = 2;
            this.DeviceListBox.Location = new Point(0, 27);
            this.DeviceListBox.Size = new Size(100, this.ClientSize.Height - 50);
            DeviceListBox.OnDriverSelected += new OBDriverList.OnDriverSelectedEventHandler(OBDriverList_OnDriverSelected);
            this.Controls.Add(DeviceListBox);

            // Files Information
            this.FileListBox.ForeColor = Color.Black;
            this.FileListBox.BackColor = Color.White;
            this.FileListBox.ShowItemImage = true;
            this.FileListBox.ShowExtName = true;
            this.FileListBox.TabIndex = 1;
            this.FileListBox.Location = new Point(100, 27);
            this.FileListBox.Size = new Size(ClientSize.Width - 103, ClientSize.Height - 80);
            this.FileListBox.OnFileSelected += new OBFileList.OnFileSelectedEventHandler(FileListBox_OnFileSelected);
            this.FileListBox.CursorChange += new OBFileList.CursorChangeEventHandler(FileListBox_CursorChange);
            this.FileListBox.CursorChange += new OBFileList.CursorChangeEventHandler(ScreenSaver_KeyDown);
            this.FileListBox.ChangeToExternalControl += new OBFileList.DoChangeToExternalControl(ControlFocusToDevice);
            this.FileListBox.ShowSubDir = true;
            this.Controls.Add(this.FileListBox);

            // File Name Title
            this.LabFileNameTitle.Location = new Point(110, this.ClientSize.Height - 85);
            this.LabFileNameTitle.Size = new Size(100, 25);
            if (ResMap.Lookup("MMI::FileMgr::Name").Length == 0)
            {
                this.LabFileNameTitle.Text = "File Name: ";
            }
            else
            {
                this.LabFileNameTitle.Text = ResMap.Lookup("MMI::FileMgr::Name");
            }
            this.LabFileNameTitle.Font = new Font(MMIConfig.DefAppFontType, 12, FontStyle.Regular);
            this.Controls.Add(LabFileNameTitle);

            // File Name
            this.TxtFileName.Location = new Point(110, this.ClientSize.Height - 58);
            this.TxtFileName.Size = new Size(400, 25);
            this.TxtFileName.TabIndex = 0;
            this.TxtFileName.Text = "";
            this.TxtFileName.KeyDown += new KeyEventHandler(TxtFileName_KeyDown);
            this.TxtFileName.Font = new Font(MMIConfig.DefAppFontType, 12, FontStyle.Regular);
            this.Controls.Add(TxtFileName);

            // Ok Button
            this.Btn_Ok.Location = new Point(570, this.ClientSize.Height - 85);
            this.Btn_Ok.Size = new Size(70, 25);
            if (ResMap.Lookup("MMI::Common::BtnOK").Length == 0)
            {
                this.Btn_Ok.Text = "Ok";
            }
            else
            {
                this.Btn_Ok.Text = ResMap.Lookup("MMI::Common::BtnOK");
            }
            this.Btn_Ok.TabIndex = 6;
            this.Btn_Ok.Click += new EventHandler(Btn_Ok_Click);
            this.Controls.Add(this.Btn_Ok);

            // Cancel button
            this.Btn_Cancel.Location = new Point(570, this.ClientSize.Height - 58);
            this.Btn_Cancel.Size = new Size(70, 25);
            this.Btn_Cancel.TabIndex = 7;
            if (ResMap.Lookup("MMI::Common::BtnCancel").Length == 0)
            {
                this.Btn_Cancel.Text = "Cancel";
            }
            else
            {
                this.Btn_Cancel.Text = ResMap.Lookup("MMI::Common::BtnCancel");
            }
            this.Btn_Cancel.Click += new EventHandler(Btn_Cancel_Click);
            this.Controls.Add(this.Btn_Cancel);

            // Status Bar
            this.FileStatus.Location = new Point(100, this.ClientSize.Height - 50);
            this.FileStatus.Size = new Size(this.ClientSize.Width - 103, 25);
            this.FileStatus.TabStop = false;
            this.FileStatus.BackColor = Color.White;
            this.Controls.Add(FileStatus);

            this.ResumeLayout(false);
        }
        /// <summary>
        /// Sets the title hint by machine type, positions the dialog and trims one trailing
        /// backslash from paths longer than one character, e.g. "D:\NC\" becomes "D:\NC" while "\"
        /// stays as is.
        /// </summary>
        private void CommonLayout(string BoxTitle, string FilePath, string Filter, string SaveDefualtName, bool MultiSelected, int x, int y)
        {
            if (Machine.is8KeyFenu)
            {
                this.Text = BoxTitle + " " + ResMap.Lookup("MMI::Common::DialogHint");
            }
            else
            {
                this.Text = BoxTitle + " " + ResMap.Lookup("MMI::Common::DialogHintKey5");
            }
            this.Location = new System.Drawing.Point(x,y);            
            FileListBox.MultiSelected = MultiSelected;

            //if the filepath is not the root directory and the last character is "\"
            if (FilePath.Length > 1 && FilePath.Substring(FilePath.Length - 1, 1) == "\\")
            {
                FilePath = FilePath.Substring(0, FilePath.Length-1);
            }
            // The file list, location box and SelectedDirPath all get the same trimmed path.
            FileListBox.SetPathFilter(FilePath, Filter);
            TxtLocation.Text = FilePath;
            SelectedDirPath = FilePath;
            TxtFilter.Text = Filter;

            LabFileNameTitle.Location = new System.Drawing.Point(108, this.ClientSize.Height - 80);
            TxtFileName.Location = new System.Drawing.Point(108, this.ClientSize.Height - 50);
            TxtFileName.Size = new System.Drawing.Size(400, 25);
            LabFileNameTitle.Visible = true;
            TxtFileName.Visible = true;
            // The file name row is hidden when the title matches the OPLog export resource string.
            if (BoxTitle == ResMap.Lookup("MMI::OPLog::Export"))
            {
                LabFileNameTitle.Visible = false;
                TxtFileName.Visible = false;
            }          

            Btn_Ok.Location = new System.Drawing.Point(570, this.ClientSize.Height - 80);
            Btn_Cancel.Location = new System.Drawing.Point(570, this.ClientSize.Height - 53);
            // An empty default leaves whatever text the box already holds.
            if (SaveDefualtName.Length != 0)
            {
                TxtFileName.Text = SaveDefualtName;
            }
            DeviceListBox.RefreshDeviceStatus();
        }
        /// <summary>
        /// Open-mode layout: the name box is read-only because the name comes from the list. Focus
        /// starts on the device list (CurrentControl 1), and StartTime starts the KeyUp delay
        /// window.
        /// </summary>
        protected virtual void MyLayout(string SaveDefualtName)
        {    
            FileListBox.Size = new System.Drawing.Size(this.ClientSize.Width - 103, this.ClientSize.Height - 110);
            TxtFileName.ReadOnly = true;
            TxtFileName.TabStop = false;
            TxtFileName.ForeColor = System.Drawing.Color.Black;
            DeviceListBox.StartIndex = Machine.Param.ExtDisk_ID;
            DeviceListBox.SetFocus();
            CurrentControl = 1;

            StartTime = Environment.TickCount;
        }
        public void SetLayoutproperty(bool FilterEditable, bool FilenameEditable)
        {
            this.TxtFilter.Enabled = FilterEditable;
            this.TxtFileName.Enabled = FilenameEditable;
        }
        public void SetLayout(string BoxTitle, string FilePath, string Filter, string SaveDefualtName, bool MultiSelected, int x, int y)
        {
            // CommonLayout runs first so MyLayout can resize the list and set focus after the
            // common positions are in place.
            CommonLayout(BoxTitle, FilePath, Filter, SaveDefualtName, MultiSelected, x, y);
            MyLayout(SaveDefualtName);
        }

        /// <summary>
        /// Publishes the starting directory, so a dialog closed by other means than OK or Cancel
        /// still leaves it in FileDialogBox.
        /// </summary>
        protected virtual void Frm_FileDialog_Load(object sender, EventArgs e)
        {
            FileDialogBox.SelectedFileName = SelectedFileName;
            FileDialogBox.SelectedDirPath = SelectedDirPath;
        }
        protected virtual void Frm_FileDialog_Shown(object sender, EventArgs e)
        {
            FocusToControl();
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        /// <summary>
        /// Hides Form.ShowDialog, so device detection runs only when the call goes through a
        /// Frm_FileDialog reference. It is on while the dialog is modal and off after it returns.
        /// </summary>
        new public DialogResult ShowDialog()
        {
            DeviceListBox.detectDeviceStates(true);
            DialogResult re = base.ShowDialog();
            DeviceListBox.detectDeviceStates(false);
            return re;
        }
        public virtual void ControlFocusForward()
        {
            // Wraps around: from 5 (Cancel) the next step is 0 (file list).
            CurrentControl++;
            CurrentControl = CurrentControl % 6;
            FocusToControl();
        }
        private void FocusToControl()
        {
            // Values outside 0–5 leave focus where it is.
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
                default:
                    break;
            }            
        }
        public virtual void ControlFocusToDevice()
        {
            DeviceListBox.SetFocus();
        }

        public virtual void ScreenSaver_MouseMove(object sender, object e)
        {
            if (MouseHandlerProc != null)
                MouseHandlerProc();
        }

        public virtual void ScreenSaver_KeyDown(object sender, object e)
        {
            if (KeyHandlerProc != null)
                KeyHandlerProc();
        }

        public virtual void Frm_FileDialog_KeyDown(object sender, KeyEventArgs e)
        {
            bKeyDown = true;
        }


        public virtual void Frm_FileDialog_KeyUp(object sender, KeyEventArgs e)
        {
            //sometime KeyUp is sent while program started, just ingore it
            if (bKeyDown)
            {
                // Keys released within 1000 ms (new MMI) or 300 ms (otherwise) of StartTime are
                // ignored.
                if (Machine.isNewMMI)
                {
                    if (Environment.TickCount - StartTime < 1000)
                    {
                        return;
                    }
                }
                else
                {
                    if (Environment.TickCount - StartTime < 300)
                        return;
                }
                // Escape cancels on every machine type, ahead of the per-key switch.
                if (e.KeyCode == Keys.Escape)
                {
                    Btn_Esc();
                    return;
                }
                switch (e.KeyCode)
                {
                    // F3 and F4 are consumed with no action.
                    case Keys.F3:
                    case Keys.F4:
                        
                        break;
                    case Keys.F1:
                        // F1 takes the same path as clicking OK, with null event args.
                        Btn_Ok_Click(this, null);
                        break;
               
                    case Keys.F2:
                    case Keys.Tab:
                        ControlFocusForward();
                        break;
                    case Keys.F5:
                        if (Machine.is5KeyFenu || Machine.isNewMMI)
                            Btn_Esc();
                        break;
                    case Keys.F8:
                        if (Machine.is8KeyFenu)
                            Btn_Esc();
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Builds the status line from directory, counts, free space and the selected item. With 2
        /// subdirs, 5 files and 123,456,000 bytes free, it gives "&lt;dir&gt; 2 SubDirs 5 Files
        /// &lt;RestSpace&gt;: 123456KB  ". Free space always comes from Paths.CncDir.NC, divided by
        /// 1000 with integer division. A SelectItem below 0 adds no item details.
        /// </summary>
        public virtual string GetStatusText(int SelectItem)
        {
            string StrText = FileListBox.InnerDirPath + " ";
            if (FileListBox.SubDirsCount > 0)
            {
                if (ResMap.Lookup("MMI::FileMgr::SubDirs").Length == 0)
                {
                    StrText = StrText + FileListBox.SubDirsCount + " SubDirs";
                }
                else
                {
                    StrText = StrText + FileListBox.SubDirsCount + " " + ResMap.Lookup("MMI::FileMgr::SubDirs");
                }
            }
            if (ResMap.Lookup("MMI::FileMgr::Files").Length == 0)
            {
                StrText = StrText + " " + FileListBox.FilesCount + " Files";
            }
            else
            {
                StrText = StrText + " " + FileListBox.FilesCount + " " + ResMap.Lookup("MMI::FileMgr::Files");
            }
            StrText = StrText + " " + ResMap.Lookup("MMI::Program::RestSpace") + ": " + Disk.GetFreeSpace(Paths.CncDir.NC) / 1000 + "KB  ";
            if (SelectItem >= 0)
            {
                if (FileListBox.GetItemType(SelectItem) == "File")
                {
                    StrText += "   " + ResMap.Lookup("MMI::FileMgr::Name") + ": " +
                      FileListBox.GetFileName(SelectItem) + " " +
                      ResMap.Lookup("MMI::FileMgr::Date") + ": " +
                      FileListBox.GetFileDate(SelectItem) + " " +
                      ResMap.Lookup("MMI::FileMgr::Size") + ": " +
                      FileListBox.GetFileSize(SelectItem);
                }
                else
                {
                    StrText = StrText + "Name: " + FileListBox.GetFileName(SelectItem);
                }
            }

            return StrText;
        }
        protected virtual void FileListBox_CursorChange(object sender, OBFileList.SelectEventArgs e)
        {                    
            // Moving the cursor onto a file copies its name into the name box, so OK confirms the
            // highlighted file.
            if (e.m_SelectItem >= 0 && FileListBox.GetItemType(e.m_SelectItem) == "File")
            {
                TxtFileName.Text = FileListBox.GetFileName(e.m_SelectItem);
            }  
            FileStatus.Text = GetStatusText(e.m_SelectItem);
        }
        protected virtual void FileListBox_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            // Activating a file confirms at once. An index below SubDirsCount is treated as a
            // subdirectory, and the location follows the list's inner path.
            if (FileListBox.GetItemType(e.m_SelectItem) == "File")
            {
                ProcessInput();
            }
            if (FileListBox.FileIndex < FileListBox.SubDirsCount)
            {
                FileListBox.Focus();
                this.SelectedDirPath = FileListBox.InnerDirPath;
                TxtLocation.Text = SelectedDirPath;
            }
            FileStatus.Text = GetStatusText(e.m_SelectItem);
        }
        /// <summary>
        /// Takes the name from the text box, not the list selection, publishes it with the
        /// directory and closes with OK.
        /// </summary>
        protected virtual void ProcessInput()
        {
            SelectedFileName = TxtFileName.Text;
            FileDialogBox.SelectedFileName = SelectedFileName;
            FileDialogBox.SelectedDirPath = SelectedDirPath;
            Deinit();            
        }
        /// <summary>
        /// "\NETWORK" must connect first and is mapped to "\NETWORK\CNC". "Internal Disk" is not
        /// checked on disk and switches the list to restore mode, and any other path must exist. On
        /// failure a message is shown and the current directory stays. Any exception is discarded,
        /// and steps already done stay in effect.
        /// </summary>
        public virtual void OBDriverList_OnDriverSelected(object sender, OBDriverList.SelectEventArgs e)
        {
            try
            {
                string NewPath = DeviceListBox.SelectedPath;
                if (Str.Equ(NewPath, "\\NETWORK"))
                {
                    if (!WNet.ConnectToNetDir())
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::FileMgr::DirNotExist"), ResMap.Lookup("MMI::FileMgr::Title"));
                        return;
                    }
                    else
                        NewPath = "\\NETWORK\\CNC";
                }
                else if(NewPath != "Internal Disk" && !System.IO.Directory.Exists(NewPath))
                {                
                    ShowMessageBox.Show(ResMap.Lookup("MMI::FileMgr::DirNotExist"), ResMap.Lookup("MMI::FileMgr::Title"));
                    return;
                }

                if (NewPath == "Internal Disk")
                {
                    SB.isInternalDisk = true;
                }
                else
                {
                    SB.isInternalDisk = false;
                }

                // Matches the focus that ends on the file list below.
                CurrentControl = 0;
                FileListBox.DirPath = NewPath;
                if(NewPath == "Internal Disk")
                    FileListBox.SetToRestoreInternalDisk();
                FileStatus.Text = GetStatusText(-1);
                TxtLocation.Text = NewPath;
                this.SelectedDirPath = NewPath;
                m_DiskFreeSpace = Disk.GetFreeSpace(NewPath);
                FileListBox.SetFocus();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Wired to KeyUp. The list's DirPath is read back so SelectedDirPath holds what the list
        /// took.
        /// </summary>
        public virtual void TxtLocation_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                FileListBox.DirPath = TxtLocation.Text;
                this.SelectedDirPath = FileListBox.DirPath;
                FileStatus.Text = GetStatusText(-1);
            }
        }
        public virtual void TxtFilter_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // The filter is applied only on Enter; typing alone does not refresh the list.
                FileListBox.Filter = TxtFilter.Text;
                FileStatus.Text = GetStatusText(-1);
            }
        }
        protected virtual void Deinit()
        {
            DialogResult = DialogResult.OK;
            Close();
        }
        /// <summary>
        /// Clears the shared fields so callers see empty strings after a cancel.
        /// </summary>
        protected virtual void SelectCancel()
        {
            FileDialogBox.SelectedFileName = "";
            FileDialogBox.SelectedDirPath = "";
            DialogResult = DialogResult.Cancel;
            Close();
        }
        protected virtual void TxtFileName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                ProcessInput();
            }
        }
        protected virtual void Btn_Ok_Click(object sender, EventArgs e)
        {
            // The click counts as user activity before it confirms.
            if (this.MouseHandlerProc != null)
            {
                MouseHandlerProc();
            }
            ProcessInput();
        }
        protected virtual void Btn_Cancel_Click(object sender, EventArgs e)
        {
            if (this.MouseHandlerProc != null)
            {
                MouseHandlerProc();
            }
            SelectCancel();
        }
        protected virtual void Btn_Esc()
        {
            SelectCancel();
        }
    }
}

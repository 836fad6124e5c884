/*
 * Copies files from a source file list into a destination file list, with a drive list that
 * retargets one of the two lists. Set_I_E_Path sets the starting folders and whether a drive pick
 * changes the destination (export) or the source (import). ProcessAction then runs the copy,
 * selection and focus actions by name. InitComponent builds the three controls, and On_Load loads
 * the backdrop page, whose ComponentProperty values position the controls on each resize and hold
 * the path and status labels. A copy into the NC folder first passes a check that refuses, or asks
 * before overwriting, files named like the current auto and edit programs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;


using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

using Calleno.MMICommon.Tools;
using Calleno.MMICommon.OBControl;


using static Calleno.MMICommon.FileUtilities;

namespace Calleno.MMICommon
{
    public class ScrFilI_O : ScreenBase
    {
        // 此處為傳出之數據給主程式／For Caller
        public string SelectedFileName = "";

        private OBFileList m_FileSrc; // 來源來檔案清單集控件
        private OBFileList m_FileDes; // 目的來檔案清單集控件
        /// <summary>
        /// The drive selector; which list a picked drive goes to depends on m_FileDes.Selected.
        /// </summary>
        private OBDriverList m_FileDevice;
        /// <summary>
        /// Free space of the drive last picked in the drive list.
        /// </summary>
        private ulong m_DiskFreeSpace;
        private OCBrowser m_Backgnd;                            //Display-layer
        private String m_SrcPath;
        /// <summary>
        /// Each copy overwrites this with the destination list's current folder, so it can differ
        /// from the path given to Set_I_E_Path.
        /// </summary>
        private String m_DesPath;
		/// <summary>
		/// Names the control that SetChildFocus gives focus back to.
		/// </summary>
		private enum ScrFileFocusLoc
        {
            FileSrc = 0,
            FileDes,
            FileDevice
        }
        private ScrFileFocusLoc m_preFocusLoc = ScrFileFocusLoc.FileSrc;

        /// <summary>
        /// Remembers the control that last took focus through an action, so SetChildFocus can
        /// return to it.
        /// </summary>
        void RecordFocusLoc(ScrFileFocusLoc newFocusLoc)
        {
            if (newFocusLoc != m_preFocusLoc)
            {
                m_preFocusLoc = newFocusLoc; 
            }
        }
        /// <summary>
        /// Filters the selected files in place before a copy into the NC folder. While the machine
        /// is busy, a file named like the auto program is always removed with a notice, and one
        /// named like the edit program is kept only on Yes. When idle, either name is kept only on
        /// Yes. Only the file-name part is compared, so bare names and full paths behave alike.
        /// Removals wait until after the loop so the indexes it walks do not shift.
        /// </summary>
        void RemoveInhibitFilesFromList(List<string> szSelectFiles)
        {
            List<string> szInhibit = new List<string>();
            for ( int i = 0 ; i < szSelectFiles.Count ; ++i )
            {
                string szFileName = Path.GetFileName(szSelectFiles[i]);
                if (Machine.Status.isBusy)
                {
                    if (Str.Equ(szFileName, Cnc.AutoProgramName))
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Program::BusyOverWriteInhibit"));
                        szInhibit.Add(szSelectFiles[i]);
                    }
                    if (Str.Equ(szFileName, Cnc.EditProgramName))
                    {
                        string str1 = szFileName + ResMap.Lookup("MMI::Program::OverWriteRequirement");
                        string str2 = ResMap.Lookup("MMI::FileCopy");
                        DialogResult res = ShowMessageBox.Show(str1, str2, MMI_MessageBox.InputButton.YesNo);
                        if (res != DialogResult.Yes)
                        {
                            szInhibit.Add(szSelectFiles[i]);
                        }
                    }
                }
                else if( Str.Equ(szFileName, Cnc.AutoProgramName) ||
                         Str.Equ(szFileName, Cnc.EditProgramName) )
                {
                    string str1 = szFileName + ResMap.Lookup("MMI::Program::OverWriteRequirement");
                    string str2 = ResMap.Lookup("MMI::FileCopy");
                    DialogResult res = ShowMessageBox.Show(str1, str2, MMI_MessageBox.InputButton.YesNo);
                    if (res != DialogResult.Yes)
                    {
                        szInhibit.Add(szSelectFiles[i]);
                    }
                }
            }
            for (int i = 0; i < szInhibit.Count; ++i)
            {
                szSelectFiles.Remove(szInhibit[i]);
            }
        }

        /// <summary>
        /// CreateScreen sets the screen name before the base PreLoad runs; the child controls are
        /// not built until InitComponent.
        /// </summary>
        public ScrFilI_O()
        {
            CreateScreen();
            PreLoad();
        }

        /// <summary>
        /// Takes the panel's own location and size, for placing this screen beside the panel in the
        /// same parent.
        /// </summary>
        public void SiblingPanelLearning(Panel LearnPanel)
        {
            this.Location = LearnPanel.Location;
            this.Size = LearnPanel.Size;
        }

        /// <summary>
        /// Fills the panel from its origin, for placing this screen inside the panel.
        /// </summary>
        public void ParentPanelLearning(Panel LearnPanel)
        {
            this.Location = ReLayout.Point(0, 0);
            this.Size = LearnPanel.Size;
        }

        /// <summary>
        /// Builds the backdrop first and the lists after it, then loads the page. The sizes set
        /// here are only starting values, which the page layout replaces through On_Load and
        /// OnResize. Both file lists use BackAction DoI_E_DeviceChange, whose upper-cased form is
        /// the DOI_E_DEVICECHANGE case in ProcessAction.
        /// </summary>
        public override void InitComponent ()
        {
            if( isLoaded==false )
            {
                // 首頁的背面。 這用來畫對話框，圖片等/////////////////////////////////////////////
                m_Backgnd = new OCBrowser();
                m_Backgnd.Parent = this;
                m_Backgnd.HStretch = ReLayout.HStretch;
                m_Backgnd.VStretch = ReLayout.VStretch;
                m_Backgnd.Location = new Point(0, 0);
                m_Backgnd.Size = new Size(this.Width, this.Height);
                m_Backgnd.BorderStyle = global::System.Windows.Forms.BorderStyle.Fixed3D;
                m_Backgnd.Text = "m_Backgnd";
                m_Backgnd.TabStop=false;

                // 磁碟驅動機清單////////////////////////////////////////
                m_FileDevice = new OBDriverList();
                m_FileDevice.ForeColor = Color.Black;
                m_FileDevice.BackColor = Color.White;
                m_FileDevice.TabIndex = 2;
                m_FileDevice.Location = new Point(10, 25);
                m_FileDevice.Size = new Size(700, 75);
                m_FileDevice.OnDriverSelected += new Calleno.MMICommon.OBControl.OBDriverList.OnDriverSelectedEventHandler(m_FileDevice_OnDriverSelected);
                this.Controls.Add(m_FileDevice);

                // 來源的檔案清單集///////////////////////////////////////
                m_FileSrc = new OBFileList();
                m_FileSrc.MultiSelected = true;
                m_FileSrc.ForeColor = Color.Black;
                m_FileSrc.BackColor = Color.White;
                m_FileSrc.ShowItemImage = true;
                m_FileSrc.ShowExtName = true;
                m_FileSrc.ShowSubDir = true;
                m_FileSrc.TabIndex = 1;
                m_FileSrc.Location = new Point(10, 125);
                m_FileSrc.Size = new Size(340, 305);
                m_FileSrc.BackAction = "DoI_E_DeviceChange";
                m_FileSrc.OnFileSelected += new Calleno.MMICommon.OBControl.OBFileList.OnFileSelectedEventHandler(m_FileSrc_OnFileSelected);
                m_FileSrc.CursorChange += new OBFileList.CursorChangeEventHandler(m_FileSrc_CursorChange);
                m_FileSrc.RaiseEvent += new ScreenBase.DoBrowserActionEventHandler(RaiseBrowserAction);
                m_FileSrc.Filter = MMIConfig.ScrFilemgr_FileType;
                this.Controls.Add(m_FileSrc);

                // 目的的檔案清單集//////////////////////////////////////
                m_FileDes = new OBFileList();
                // The screen starts in import mode, so drive picks change the source list until
                // Set_I_E_Path sets Selected.
                m_FileDes.Selected = false;
                m_FileDes.ForeColor = Color.Black;
                m_FileDes.BackColor = Color.White;
                m_FileDes.ShowItemImage = true;
                m_FileDes.ShowExtName = true;
                m_FileDes.ShowSubDir = true;
                m_FileDes.TabIndex = 1;
                m_FileDes.Location = new Point(370, 125);
                m_FileDes.Size = new Size(340, 305);
                m_FileDes.BackAction = "DoI_E_DeviceChange";
                m_FileDes.OnFileSelected += new Calleno.MMICommon.OBControl.OBFileList.OnFileSelectedEventHandler(m_FileDes_OnFileSelected);
                m_FileDes.RaiseEvent += new ScreenBase.DoBrowserActionEventHandler(RaiseBrowserAction);
                m_FileDes.Filter = MMIConfig.ScrFilemgr_FileType;
                this.Controls.Add(m_FileDes);
                //  結束首頁的背面。///////////////////////////////////////////////////

                //Load這個畫面
                On_Load(this, null);
            }
        }
        private void CreateScreen() //--- Created by Screen Wizard ---
        {
            this.ScreenName = "ScrFilI_O";
            this.CloseButtonVisible=false;
        }

        /// <summary>
        /// This can run before InitComponent, for example when a Learning method sets Size, so the
        /// backdrop is null-checked here and ComponentLayoutAdjust checks the lists. SendToBack
        /// keeps the backdrop under the three controls.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            Rectangle initRect = GetClientRect();
            if (m_Backgnd != null)
            {
                m_Backgnd.Location = new Point(initRect.X, initRect.Y);
                m_Backgnd.Size = new Size(initRect.Width, initRect.Height);
                m_Backgnd.SendToBack();
            }

            //calculate component size and location
            ComponentLayoutAdjust();
            base.OnResize(e);
        }

        public override void SetChildFocus()
        {
            switch (m_preFocusLoc)
            {
                case ScrFileFocusLoc.FileSrc:            
                    m_FileSrc.SetFocus(); break;
                case ScrFileFocusLoc.FileDes:
                    m_FileDes.SetFocus(); break;
                case ScrFileFocusLoc.FileDevice:
                    m_FileDevice.SetFocus(); break;
                // Reached only for a value outside the enum, and it resets the record to the
                // source list.
                default :
                    m_FileSrc.SetFocus();
                    RecordFocusLoc(ScrFileFocusLoc.FileSrc);
                    break;
            }
        }

        /// <summary>
        /// Places each control from the page's PanelSrc, PanelDes and PanelDevice Top, Left, Width
        /// and Height values, offset by the client rectangle plus 2 pixels to the right. With the
        /// client rectangle at (0,0), PanelSrc.Left 10 and Top 120, the source list lands at
        /// (12,120). m_Backgnd is created before the lists, so a non-null list means the backdrop
        /// exists.
        /// </summary>
        void ComponentLayoutAdjust()
        {
            int intTop, intLeft, intWidth, intHeight;
            Rectangle initRect = GetClientRect();
            if (m_FileSrc != null)
            {
                intTop = Utility.FastIntParse(m_Backgnd.ComponentProperty["PanelSrc.Top"]);
                intLeft = Utility.FastIntParse(m_Backgnd.ComponentProperty["PanelSrc.Left"]);
                intWidth = Utility.FastIntParse(m_Backgnd.ComponentProperty["PanelSrc.Width"]);
                intHeight = Utility.FastIntParse(m_Backgnd.ComponentProperty["PanelSrc.Height"]);
                m_FileSrc.Location = new Point(initRect.X + intLeft + 2, initRect.Y + intTop);
                m_FileSrc.Size = new Size(intWidth, intHeight);
            }
            if (m_FileDes != null)
            {
                intTop = Utility.FastIntParse(m_Backgnd.ComponentProperty["PanelDes.Top"]);
                intLeft = Utility.FastIntParse(m_Backgnd.ComponentProperty["PanelDes.Left"]);
                intWidth = Utility.FastIntParse(m_Backgnd.ComponentProperty["PanelDes.Width"]);
                intHeight = Utility.FastIntParse(m_Backgnd.ComponentProperty["PanelDes.Height"]);
                m_FileDes.Location = new Point(initRect.X + intLeft + 2, initRect.Y + intTop);
                m_FileDes.Size = new Size(intWidth, intHeight);
            }
            if (m_FileDes != null)
            {
                intTop = Utility.FastIntParse(m_Backgnd.ComponentProperty["PanelDevice.Top"]);
                intLeft = Utility.FastIntParse(m_Backgnd.ComponentProperty["PanelDevice.Left"]);
                intWidth = Utility.FastIntParse(m_Backgnd.ComponentProperty["PanelDevice.Width"]);
                intHeight = Utility.FastIntParse(m_Backgnd.ComponentProperty["PanelDevice.Height"]);
                m_FileDevice.Location = new Point(initRect.X + intLeft + 2, initRect.Y + intTop);
                m_FileDevice.Size = new Size(intWidth, intHeight);
            }
        }


        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            try
            {
                string szFileName;
                List<string> szSelectFiles;
                // Actions are upper-cased first, so matching ignores case. An unknown action does
                // nothing, and any exception in a case ends in one generic message.
                switch (e.Action.ToUpper())
                {
                    case "DOI_E_COPYFILE":
                        m_DesPath = m_FileDes.InnerDirPath;
                        szSelectFiles = m_FileSrc.GetSelectedFiles();
                        // The inhibit check runs on the bare names before they are joined to the
                        // source folder, and only when the destination is exactly Paths.CncDir.NC.
                        if (m_DesPath == Paths.CncDir.NC) RemoveInhibitFilesFromList(szSelectFiles);
                        for (int i = 0; i < szSelectFiles.Count; i++)
                        {
                            szFileName = m_FileSrc.InnerDirPath + "\\" + szSelectFiles[i];
                            szSelectFiles[i] = szFileName;
                        }
                        if (szSelectFiles.Count > 0)
                        {
                            // If the summed size of the files exceeds the destination's free
                            // space, nothing is copied and the method returns before refocusing
                            // the source list.
                            if (Disk.GetSize(szSelectFiles) > Disk.GetFreeSpace(m_DesPath))
                            {
                                ShowMessageBox.Show(ResMap.Lookup("MMI::Common::LeakMemory"));
                                return;
                            }
                            FileCopyBox.MergeHugeNcs(szSelectFiles, m_DesPath, false);
                            m_FileDes.DirPath = m_DesPath;
                        }
                        m_FileSrc.Focus();
                        break;
                    case "DOI_E_SELECTFILE":
                        m_FileSrc.SelectedFile();
                        break;
                    case "DOI_E_SELECTALL":
                        m_FileSrc.SelectedAllFile();
                        break;
                    case "DOI_E_SELECTCANCEL":
                        m_FileSrc.CancelSelectedAllFile();
                        break;
                    case "DOI_E_DEVICECHANGE":
                        // Points the drive list at the configured external disk entry before it
                        // takes focus.
                        m_FileDevice.StartIndex = Machine.Param.ExtDisk_ID;
                        m_FileDevice.SetFocus();
                        RecordFocusLoc(ScrFileFocusLoc.FileDevice);
                        break;
                    case "DO_I_E_SWITCHFOCUS":
                        // Focus moves to the destination only when the source has focus and the
                        // destination is Selected (export mode). Any other state, including the
                        // destination already having focus, sends focus back to the source, so in
                        // import mode focus always lands on the source.
                        if (!(m_FileSrc.Focused && m_FileDes.Selected))
                        {
                            m_FileSrc.SetFocus();
                            RecordFocusLoc(ScrFileFocusLoc.FileSrc);
                        }
                        else
                        {
                            m_FileDes.SetFocus();
                            RecordFocusLoc(ScrFileFocusLoc.FileDes);
                        }
                        break;
                }
            }
            catch
            {
                ShowMessageBox.Show("Error: File Import/Export => ProcessAction");
            }        
        }

        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {
        }

        public override void On_Load(object sender, EventArgs e)
        {
            m_Backgnd.LoadPage(Paths.Res.RePath("\\Common\\AppData\\FileI_E.xml"), true);
            OnResize(e);
        }
        /// <summary>
        /// Starts the device detection that On_Hide stops, keeping the two calls paired over each
        /// show and hide.
        /// </summary>
        public override void On_Show(object sender, ActionEventArgs e)
        {
            PutTitleString(ResMap.Lookup("MMI::FileMgr::Title"));
            m_FileDevice.StartIndex = Machine.Param.ExtDisk_ID;
            m_FileDevice.RefreshDeviceStatus();
            m_FileSrc.SetFocus();
            m_FileDevice.detectDeviceStates(true);
        }
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            m_FileDevice.detectDeviceStates(false);
        }
        /// <summary>
        /// Shows the status text for the item under the source list's cursor.
        /// </summary>
        void m_FileSrc_CursorChange(object sender, OBFileList.SelectEventArgs e)
        {
            m_Backgnd.ComponentProperty["Lab_Status.Caption"] = m_FileSrc.GetStatusText(e.m_SelectItem);
        }

        void m_FileSrc_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            m_Backgnd.ComponentProperty["Lab_SrcPath.Caption"] = m_FileSrc.InnerDirPath;
        }
        void m_FileDes_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
             m_Backgnd.ComponentProperty["Lab_DesPath.Caption"] = m_FileDes.InnerDirPath;
        }

        /// <summary>
        /// Checks the picked drive before using it. \\NETWORK must connect through
        /// WNet.ConnectToNetDir and is then replaced by \\NETWORK\\CNC; any other path must exist
        /// as a directory. On failure a message is shown and neither list changes. Otherwise the
        /// path goes to the destination list in export mode or to the source list in import mode,
        /// and the matching label is updated.
        /// </summary>
        void m_FileDevice_OnDriverSelected(object sender, OBDriverList.SelectEventArgs e)
        {
            string szSelectedPath = m_FileDevice.SelectedPath;
            if (Str.Equ(szSelectedPath, "\\NETWORK"))
            {
                if (!WNet.ConnectToNetDir())
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::FileMgr::DirNotExist"), ResMap.Lookup("MMI::FileMgr::Title"));
                    return;
                }
                szSelectedPath = "\\NETWORK\\CNC";
            }
            else
            {
                if (!Directory.Exists(szSelectedPath))
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::FileMgr::DirNotExist"), ResMap.Lookup("MMI::FileMgr::Title"));
                    return;
                }
            }
            if (m_FileDes.Selected)
            {
                m_FileDes.DirPath = szSelectedPath;
                m_Backgnd.ComponentProperty["Lab_DesPath.Caption"] = m_FileDes.DirPath;
            }
            else
            {
                m_FileSrc.DirPath = szSelectedPath;
                m_Backgnd.ComponentProperty["Lab_SrcPath.Caption"] = m_FileSrc.DirPath;
            }
            // Records the free space of the drive just picked; focus then returns to the source
            // list in either mode.
            m_DiskFreeSpace = Disk.GetFreeSpace(szSelectedPath);
            m_FileSrc.SetFocus();
            
        }

        /// <summary>
        /// m_FileDes is used before InitComponent, so the controls must already exist when this is
        /// called, and InitComponent builds them only while isLoaded is false. Selected is set
        /// first because it decides which list later drive picks change.
        /// </summary>
        public void Set_I_E_Path(string SrcPath, string DesPath, bool isExport)
        {
            m_FileDes.Selected = isExport;
            InitComponent();

            // A failure while applying the paths stops at that step with no message, and the later
            // steps are skipped.
            try
            {
                m_SrcPath = SrcPath;
                m_DesPath = DesPath;

                m_Backgnd.ComponentProperty["Lab_SrcPath.Caption"] = SrcPath;
                m_Backgnd.ComponentProperty["Lab_DesPath.Caption"] = DesPath;

                m_FileSrc.DirPath = SrcPath;
                m_FileDes.DirPath = DesPath;
                m_FileSrc.SetFocus();
            }
            catch
            {
            }
        }

    }
}

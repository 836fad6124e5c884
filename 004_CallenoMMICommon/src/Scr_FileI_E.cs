/*
 * Provides an import and export file screen: a device list picks a drive, a source file list shows
 * files to pick, and a destination list is shown only when exporting. Layout positions and path
 * captions live in an OCBrowser background whose XML page is loaded per mode. DoSysFileImport,
 * ShowImportMacro and ShowExportMacro set a title and file filter, then call Set_Import_Path,
 * which loads the page, records the mode in IsExport, sets the lists' directories and lays the
 * controls out again. IsExport then decides which list a newly chosen drive feeds and which path
 * DirPath returns.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Collections.Generic;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.OBControl;

namespace Calleno.MMICommon
{
    public class Scr_FileI_E : ScreenBase
    {

        private Calleno.OpenCNC.Forms.OCLabel OCL_FileI_E_Title;			//Title

        private Calleno.MMICommon.OBControl.OBFileList m_FileSrc;		//Source
        private Calleno.MMICommon.OBControl.OBFileList m_FileDes;		//Destination
        public string SelectedFileName = "";
        /// <summary>
        /// Snapshot of the source list's selection, replaced only in SaveCheckedItem and exposed
        /// through CheckedList.
        /// </summary>
        private List<string> m_CheckedList = new List<string>();

        private Calleno.MMICommon.OBControl.OBDriverList m_FileDevice;		//Device
        private ulong m_DiskFreeSpace;
        /// <summary>
        /// Holds the loaded page; ComponentLayoutAdjust reads its layout values and the path labels
        /// are written through its ComponentProperty entries.
        /// </summary>
        private Calleno.OpenCNC.Forms.OCBrowser m_Backgnd;
        private int IsExport;//0 Import, 1 Export
        /// <summary>
        /// Set by each of the three action methods before Set_Import_Path, which copies it to the
        /// title label only when non-empty.
        /// </summary>
        private String m_FileI_E_Title;

        #region Constructor Section

        public Scr_FileI_E()
        {
            CreateScreen();
            PreLoad();
        }

        private void CreateScreen()
        {
            ScreenName = "Scr_File_E";
        }
        #endregion Constructor Section

        #region InitComponent Section

        public override void InitComponent()
        {
            // The isLoaded guard builds the controls once; On_Load at the end loads the import
            // page into m_Backgnd, so m_Backgnd has to be created before that call.
            if (!this.isLoaded)
            {
                OCL_FileI_E_Title = new Calleno.OpenCNC.Forms.OCLabel();
                OCL_FileI_E_Title.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12.0F * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);
                OCL_FileI_E_Title.Location = ReLayout.Point(0, 0);
                OCL_FileI_E_Title.Size = ReLayout.Size(800, 25);
                OCL_FileI_E_Title.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
                OCL_FileI_E_Title.Text = "OCL_FileImportitle";
                OCL_FileI_E_Title.BackColor = System.Drawing.Color.Blue;
                OCL_FileI_E_Title.ForeColor = System.Drawing.Color.White;
                OCL_FileI_E_Title.TextAlign = System.Drawing.ContentAlignment.TopCenter;
                this.Controls.Add(OCL_FileI_E_Title);
                m_FileDevice = new Calleno.MMICommon.OBControl.OBDriverList();
                m_FileDevice.ForeColor = Color.Black;
                m_FileDevice.BackColor = Color.White;
                m_FileDevice.TabIndex = 2;
                m_FileDevice.Location = ReLayout.Point(10, 25);
                m_FileDevice.Size = ReLayout.Size(790, 75);
                this.Controls.Add(m_FileDevice);
                m_FileDevice.OnDriverSelected += new OBDriverList.OnDriverSelectedEventHandler(m_FileDevice_OnDriverSelected);

                m_FileSrc = new Calleno.MMICommon.OBControl.OBFileList();
                m_FileSrc.MultiSelected = true;
                m_FileSrc.ForeColor = Color.Black;
                m_FileSrc.BackColor = Color.White;
                m_FileSrc.ShowItemImage = true;
                m_FileSrc.ShowExtName = true;
                m_FileSrc.ShowSubDir = true;
                m_FileSrc.TabIndex = 1;
                m_FileSrc.Location = ReLayout.Point(10, 125);
                // The 10 by 10 size is a placeholder; ComponentLayoutAdjust sets the real bounds
                // from the loaded page.
                m_FileSrc.Size = ReLayout.Size(10, 10);
                m_FileSrc.NameLength = 200;
                // Names the DoI_E_DeviceChange action, which ProcessAction handles by pointing the
                // device list at the external disk and focusing it.
                m_FileSrc.BackAction = "DoI_E_DeviceChange";
                m_FileSrc.Font = new Font(MMIConfig.DefAppFontType, 14.0F * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);
                m_FileSrc.OnFileSelected += new OBFileList.OnFileSelectedEventHandler(m_FileSrc_OnFileSelected);
                m_FileSrc.RaiseEvent += new DoBrowserActionEventHandler(this.RaiseBrowserAction);
                this.Controls.Add(m_FileSrc);

                m_FileDes = new Calleno.MMICommon.OBControl.OBFileList();
                // Do_I_E_SwitchFocus only moves focus between the lists while this is true.
                m_FileDes.Selected = true;
                m_FileDes.ForeColor = Color.Black;
                m_FileDes.BackColor = Color.White;
                m_FileDes.ShowItemImage = true;
                m_FileDes.ShowExtName = true;
                m_FileDes.ShowSubDir = true;
                m_FileDes.TabIndex = 1;
                m_FileDes.Location = ReLayout.Point(370, 125);
                m_FileDes.Size = ReLayout.Size(10, 10);
                m_FileDes.NameLength = 200;
                m_FileDes.BackAction = "DoI_E_DeviceChange";
                m_FileDes.OnFileSelected += new OBFileList.OnFileSelectedEventHandler(m_FileDes_OnFileSelected);
                m_FileDes.RaiseEvent += new DoBrowserActionEventHandler(this.RaiseBrowserAction);
                this.Controls.Add(m_FileDes);

                m_Backgnd = new OCBrowser();
                m_Backgnd.Parent = this;
                m_Backgnd.HStretch = ReLayout.HStretch;
                m_Backgnd.VStretch = ReLayout.VStretch;
                // Sized to the whole screen here; OnResize later matches it to the client
                // rectangle.
                m_Backgnd.Location = new Point(0, 0);
                m_Backgnd.Size = new Size(this.Width,this.Height);
                m_Backgnd.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
                m_Backgnd.Text = "m_Backgnd";
                m_Backgnd.TabStop = false;
                On_Load(this, null);
            }
        }
        #endregion InitComponent Section

        /// <summary>
        /// Place this screen at the origin with the size of the given panel
        /// </summary>
        /// <param name="LearnPanel"></param>
        public void ParentPanelLearning(Panel LearnPanel)
        {
            this.Location = ReLayout.Point(0, 0);
            this.Size = LearnPanel.Size;
        }

        #region Event Region

        /// <summary>
        /// To resize this screen size
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            // m_Backgnd is null until InitComponent runs, hence the check; SendToBack keeps it
            // behind the file and device lists.
            Rectangle panelClientRect = this.GetClientRect();

            if (m_Backgnd != null)
            {
                m_Backgnd.Location = new System.Drawing.Point(panelClientRect.X, panelClientRect.Y);
                m_Backgnd.Size = new System.Drawing.Size(panelClientRect.Width, panelClientRect.Height);
                m_Backgnd.SendToBack();
                
            }

           
            base.OnResize(e);
        }

        /// <summary>
        /// Adjust the Mainmenu setting
        /// </summary>
        private void ComponentLayoutAdjust()
        {
            int TopPos;
            int LeftPos;
            int WidthPos;
            int HeightPos;

            // Needs a page already loaded in m_Backgnd, which Set_Import_Path does first. Each
            // control takes Top, Left, Width and Height from ComponentProperty under its own
            // prefix, offset by the client rectangle plus 2 pixels on X. Example: client origin
            // (4, 10) with PanelSrc.Left 20 and PanelSrc.Top 40 puts the source list at (26, 50).
            Rectangle panelClientRect = this.GetClientRect();

            if (OCL_FileI_E_Title != null)
            {
                TopPos = Utility.FastIntParse(m_Backgnd.ComponentProperty["Lab_Title.Top"]);
                LeftPos = Utility.FastIntParse(m_Backgnd.ComponentProperty["Lab_Title.Left"]);
                WidthPos = Utility.FastIntParse(m_Backgnd.ComponentProperty["Lab_Title.Width"]);
                HeightPos = Utility.FastIntParse(m_Backgnd.ComponentProperty["Lab_Title.Height"]);
                OCL_FileI_E_Title.Location = new System.Drawing.Point(panelClientRect.X + LeftPos + 2, panelClientRect.Y + TopPos);
                OCL_FileI_E_Title.Size = new System.Drawing.Size(WidthPos, HeightPos);
            }

            if (m_FileSrc != null)
            {
                TopPos = Utility.FastIntParse(m_Backgnd.ComponentProperty["PanelSrc.Top"]);
                LeftPos = Utility.FastIntParse(m_Backgnd.ComponentProperty["PanelSrc.Left"]);
                WidthPos = Utility.FastIntParse(m_Backgnd.ComponentProperty["PanelSrc.Width"]);
                HeightPos = Utility.FastIntParse(m_Backgnd.ComponentProperty["PanelSrc.Height"]);
                m_FileSrc.Location = new System.Drawing.Point(panelClientRect.X + LeftPos + 2, panelClientRect.Y + TopPos);
                m_FileSrc.Size = new System.Drawing.Size(WidthPos, HeightPos);
            }

            // The destination list is laid out only while visible, so in import mode it keeps its
            // earlier bounds; Set_Import_Path sets visibility before calling here.
            if (m_FileDes != null && m_FileDes.Visible==true)
            {
                TopPos = Utility.FastIntParse(m_Backgnd.ComponentProperty["PanelDes.Top"]);
                LeftPos = Utility.FastIntParse(m_Backgnd.ComponentProperty["PanelDes.Left"]);
                WidthPos = Utility.FastIntParse(m_Backgnd.ComponentProperty["PanelDes.Width"]);
                HeightPos = Utility.FastIntParse(m_Backgnd.ComponentProperty["PanelDes.Height"]);
                m_FileDes.Location = new System.Drawing.Point(panelClientRect.X + LeftPos + 2, panelClientRect.Y + TopPos);
                m_FileDes.Size = new System.Drawing.Size(WidthPos, HeightPos);
            }

            if (m_FileDevice != null)
            {
                TopPos = Utility.FastIntParse(m_Backgnd.ComponentProperty["PanelDevice.Top"]);
                LeftPos = Utility.FastIntParse(m_Backgnd.ComponentProperty["PanelDevice.Left"]);
                WidthPos = Utility.FastIntParse(m_Backgnd.ComponentProperty["PanelDevice.Width"]);
                HeightPos = Utility.FastIntParse(m_Backgnd.ComponentProperty["PanelDevice.Height"]);
                m_FileDevice.Location = new System.Drawing.Point(panelClientRect.X + LeftPos + 2, panelClientRect.Y + TopPos);
                m_FileDevice.Size = new System.Drawing.Size(WidthPos, HeightPos);
            }
        }
        #endregion Event Region
        public override void ProcessAction(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            // Any exception from an action is caught and shown as one generic message; unknown
            // action names do nothing.
            try
            {
                switch (e.Action)
                {
                    case "DoI_E_SelectFile":
                        m_FileSrc.SelectedFile();
                        break;
                    case "DoI_E_SelectAll":
                        m_FileSrc.SelectedAllFile();
                        break;
                    case "DoI_E_SelectCancel":
                        m_FileSrc.CancelSelectedAllFile();
                        break;
                    case "DoI_E_DeviceChange":
                        // Points the device list at the external disk entry before focusing it.
                        m_FileDevice.StartIndex = Machine.Param.ExtDisk_ID;
                        m_FileDevice.SetFocus();
                        break;
                    case "Do_I_E_SwitchFocus":
                        // Nothing changes while m_FileDes.Selected is false; otherwise focus flips
                        // between the two lists.
                        if (m_FileDes.Selected == false)
                        {
                            break;
                        }
                        if (m_FileSrc.Focused == true)
                        {
                            m_FileDes.SetFocus();
                        }
                        else
                        {
                            m_FileSrc.SetFocus();
                        }
                        break;
                    case "ShowExportMacro": this.ShowExportMacro(); break;
                    case "ShowImportMacro": this.ShowImportMacro(); break;
                    case "DoSysFileImport":
                        DoSysFileImport();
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
        #region Main Section

       
        /// <summary>
        /// Loads the import page as the first layout; Set_Import_Path replaces it for each mode.
        /// </summary>
        public override void On_Load(object sender, EventArgs e)
        {
            m_Backgnd.LoadPage(Paths.Res.RePath("\\Common\\AppData\\SysFile_I.xml"), true);
        }

        /// <summary>To Show RefreshFileList</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void On_Show(object sender, ActionEventArgs e)
        {
            // Device detection started here is stopped in On_Hide, so the two run as a pair around
            // each showing.
            m_FileDevice.StartIndex = Machine.Param.ExtDisk_ID;
            m_FileDevice.RefreshDeviceStatus();
            m_FileSrc.RefreshFileList();
            m_FileSrc.Focus();
            m_FileDevice.detectDeviceStates(true);
        }

        /// <summary>To Hide update item</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void On_Hide(object sender, ActionEventArgs e)
        {

            m_FileDevice.detectDeviceStates(false);
        }

        private void DoSysFileImport()
        {
            RaiseSwitchScreen(this, true);
            m_FileI_E_Title = ResMap.Lookup("MMI::SysFile::Import::SysFileTitle");
            // The fixed list of system files is extended below with SerialParam.dat and ECam.xml
            // only when the machine enables those features.
            m_FileSrc.Filter = "cnc.lad;AlarmPLC_???.xml;Registry.dat;Param.dat;CParam?.dat;Paramext.pxt;Paramext_???.xml;Paramext_RBit_???.xml;AlarmMacro_???.xml";
            //Add SerialParam.dat
            if (Machine.isEnableSerialPLCAxis == true)
            {
                m_FileSrc.Filter = m_FileSrc.Filter + ";SerialParam.dat";
            }
            //Add ECam.xml
            if (Machine.isEnableECam == true)
            {
                m_FileSrc.Filter = m_FileSrc.Filter + ";ECam.xml";
            }
            // Import: the external device is the source, and the destination path is empty and its
            // list hidden.
            Set_Import_Path(MMIApi.ExternalDevice(), "", Paths.Res.RePath("\\Common\\AppData\\SysFile_I.xml"), false);
         
        }

     

        private void ShowImportMacro()
        {
            RaiseSwitchScreen(this, true);
            m_FileI_E_Title = ResMap.Lookup("MMI::SysFile::Import::MacroTitle");
            // Macro import uses the configured file-manager filter instead of the system-file
            // list.
            m_FileSrc.Filter = MMIConfig.ScrFilemgr_FileType;
            Set_Import_Path(MMIApi.ExternalDevice(), "", Paths.Res.RePath("\\Common\\AppData\\SysFile_I.xml"), false);
          
        }


        /// <summary>
        /// Export all selected macros to the external device
        /// </summary>
        private void ShowExportMacro()
        {
            RaiseSwitchScreen(this, true);
            m_FileI_E_Title = ResMap.Lookup("MMI::SysFile::Expoert::MacroTitle");
            if (m_FileSrc.Filter != MMIConfig.ScrFilemgr_FileType)
            {
                m_FileSrc.Filter = MMIConfig.ScrFilemgr_FileType;
            }
            // Export reads from the macro directory and writes to the external device, using the
            // export page instead of the import one.
            Set_Import_Path(Paths.Dir.Macro, MMIApi.ExternalDevice(), Paths.Res.RePath("\\Common\\AppData\\SysFile_E.xml"), true);
        }

        
      
        private void m_FileSrc_OnFileSelected(Object sender, OBFileList.SelectEventArgs e)
        {
            // Keeps the source path caption in step with the list's current directory after each
            // selection.
            m_Backgnd.ComponentProperty["Lab_SrcPath.Caption"] = m_FileSrc.InnerDirPath;
        }

        /// <summary>
        /// Event of FileDes selects a file
        /// Set the caption in browser to display the destination directory
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_FileDes_OnFileSelected(Object sender, OBFileList.SelectEventArgs e)
        {
            m_Backgnd.ComponentProperty["Lab_DesPath.Caption"] = m_FileDes.InnerDirPath;
        }
        /// <summary>
        /// Event of FileDevice selects an item
        /// Set the path in FileDes or FileSrc screen to display the directory from the driver
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_FileDevice_OnDriverSelected(Object sender, OBDriverList.SelectEventArgs e)
        {
            // Choosing \NETWORK first connects to the network directory and then browses its CNC
            // subfolder; any other drive must exist as a directory. On either failure a message is
            // shown and both lists stay unchanged.
            String driver_path = m_FileDevice.SelectedPath;
            //---User choose network or usb---
            if (Tools.Str.Equ(driver_path, "\\NETWORK"))
            {
                if (WNet.ConnectToNetDir() == false)
                {
                    ShowMessageBox.Show(ResMap.Lookup(@"MMI::FileMgr::DirNotExist"), ResMap.Lookup(@"MMI::FileMgr::Title"));
                    return;
                }
                driver_path = "\\NETWORK\\CNC";
            }
            else
            {
                if (!System.IO.Directory.Exists(driver_path))
                {
                    ShowMessageBox.Show(ResMap.Lookup(@"MMI::FileMgr::DirNotExist"), ResMap.Lookup(@"MMI::FileMgr::Title"));
                    return;
                }
            }
           
            // In export mode the drive becomes the destination, otherwise the source; caption and
            // focus follow the same list.
            if (IsExport == 1)
            {
                m_FileDes.DirPath = driver_path;
                m_Backgnd.ComponentProperty["Lab_DesPath.Caption"] = m_FileDes.DirPath;
                m_FileDes.SetFocus();
            }
            else
            {
                m_FileSrc.DirPath = driver_path;
                m_Backgnd.ComponentProperty["Lab_SrcPath.Caption"] = m_FileSrc.DirPath;
                m_FileSrc.SetFocus();
            }
            // Free space is taken for the final path, so for the network case it is that of
            // \NETWORK\CNC.
            m_DiskFreeSpace = Tools.Disk.GetFreeSpace(driver_path);
        }

        /// <param name="SrcPath"></param>
        /// <param name="DesPath"></param>
        /// <param name="strOCBFile"></param>
        /// <param name="bExport">true: export, false: import</param>
        public void Set_Import_Path(String SrcPath, String DesPath, String strOCBFile, bool bExport)
        {
            // The page is loaded first because ComponentLayoutAdjust reads its layout values, and
            // the destination's visibility is set before the layout pass that skips hidden lists.
            // Any exception is swallowed with no message, leaving whatever was set before it.
            try
            {
                m_Backgnd.LoadPage(strOCBFile, true);

                if (bExport == true)
                {
                    IsExport = 1;
                    m_FileDes.Visible = true;
                    // Directories are reassigned only when they differ from the list's current
                    // inner path.
                    if (m_FileDes.InnerDirPath != DesPath)
                    {
                        m_FileDes.DirPath = DesPath;
                    }
                }
                else
                {
                    IsExport = 0;
                    m_FileDes.Visible = false;
                    // The source list gets the wider 270 name length in import mode; the export
                    // branch leaves it as it was.
                    m_FileSrc.NameLength = 270;
                }
                if (m_FileSrc.InnerDirPath != SrcPath)
                {
                    m_FileSrc.DirPath = SrcPath;
                }
                // Each call clears the source selection, so checks from a previous mode do not
                // carry over.
                m_FileSrc.CancelSelectedAllFile();
                m_Backgnd.ComponentProperty["Lab_SrcPath.Caption"] = SrcPath;
                m_Backgnd.ComponentProperty["Lab_DesPath.Caption"] = DesPath;

                ComponentLayoutAdjust();
                // An empty title leaves the label's previous text in place.
                if (m_FileI_E_Title.Length != 0)
                {
                    OCL_FileI_E_Title.Text = m_FileI_E_Title;
                }
                // If the source directory does not exist, focus goes to the device list so a drive
                // can be picked instead.
                if (Directory.Exists(SrcPath))
                {
                    m_FileSrc.SetFocus();
                }
                else
                {
                    m_FileDevice.SetFocus();
                }                    

            }
            catch
            { }
        }



        /// <summary>
        /// This method is for MMISys command <SetFocus target="FileMgr" />
        /// </summary>
        public void SetFocus()
        {
            m_FileSrc.SetFocus();
        }

        /// <summary>
        /// Save the Check box item before changeing focus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SaveCheckedItem(Object sender, EventArgs e)
        {
            // Replaces the snapshot with the source list's current selection; CheckedList returns
            // this snapshot, not a live view.
            m_CheckedList = m_FileSrc.GetSelectedFiles();
        }
        public List<string> CheckedList
        {
            get { return m_CheckedList; }
        }
        #endregion Main Section
        public string DirPath
        {
            get
            {
                // Export mode reports the destination list's directory, import mode the source
                // list's.
                if (IsExport == 1)
                {
                    return m_FileDes.InnerDirPath;
                }
                else
                {
                    return m_FileSrc.InnerDirPath;
                }
            }
        }
    }
}

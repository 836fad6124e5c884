/*
 * File picker page shared by the backup, restore, software install and image upgrade modes. Layout
 * sets the hint and the file filter for the current mode, clears the selection and hides the
 * information labels. Picking a drive in DriverList moves focus into FileList and, on the first
 * pick after Layout, shows the labels that mode uses. Each cursor move in FileList records the
 * selected name and fills those labels from the package, zip comment or image name. The operation
 * classes then read FilePath and FileName.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Calleno.MMICommon.Tools;
using Calleno.MMICommon.Install_Backup;

namespace SystemAgent.Page
{
    /// <summary>
    /// 儲存系統資料：安裝、備份...流程中，檔案存取的對話框
    /// </summary>
    public class PageFileDialog : PageBase
    {
        //----Operation Mode
        EOperation m_OpMode;
        //----Controls
        FileListView FileList;
        /// <summary>
        /// lblExplain and lblFileContent sit at the same position; visibility is switched so only
        /// one of them shows at a time.
        /// </summary>
        Label lblExplain;
        Label lblFileContent, lblFileContentText, lblFileComment, lblFileCommentText;

        /// <summary>
        /// Drive list on the left; its selection event drives what FileList shows, and FileList's
        /// DriverBack event returns focus here.
        /// </summary>
        DriverListView DriverList;
        Button btnFileDriver;

        //----Variables
        /// <summary>
        /// 被選取的檔案目錄(Path of file which is selected)
        /// </summary>
        public string FilePath
        {
            // The directory FileList is currently in; backup uses it as the save location with no
            // file name attached.
            get { return FileList.m_strCurrentDir; }
        }
        //----
        string m_FileName = "";
        /// <summary>
        /// 被選取的檔案名稱(File name which is selected)
        /// </summary>
        public string FileName
        {
            get
            {
                // m_FileName is whatever FileList last reported; it is returned through
                // Disk.File.NameAndExt.
                return Calleno.MMICommon.Tools.Disk.File.NameAndExt(m_FileName);
            }
        }
        //----Methods
        
        /// <summary>
        /// 建構
        /// </summary>
        /// <param name="pgIndex"></param>
        public PageFileDialog(EPageId pgIndex)
            : base(pgIndex)
        {
        }
        /// <summary>
        /// 初始化控制項(Initializes controls)
        /// </summary>
        public override void InitializeComponent()
        {
            base.InitializeComponent();
            
            #region Label, Label, Label, Label, Label, Button
            //--- Label
            lblExplain = new System.Windows.Forms.Label();
            {
                lblExplain.Location = new System.Drawing.Point(40, 400);
                lblExplain.Size = new System.Drawing.Size(650, 25);
                lblExplain.Text = "使用'↑''↓'移動,確定請按'Enter'(Use '↑''↓' to move and 'Enter' to choose.)";
                lblExplain.Font = UIUtility._Font.Arial_12;
                this.Controls.Add(lblExplain);
            }
            //--- FileList
            FileList = new FileListView();
            {
                FileList.Location = new System.Drawing.Point(180, 80);
                FileList.Size = new System.Drawing.Size(560, 300);
                FileList.Font = UIUtility._Font.Arial_11;
                FileList.CursorChange += new FileListView.CursorChangeEventHandler(FileList_CursorChange);
                FileList.DriverBack += new FileListView.DriverBackEventHandler(FileList_DriverBack);
                this.Controls.Add(FileList);
            }
            //----Button
            btnFileDriver = new Button();
            {
                btnFileDriver.BackColor = Color.LightGray;
                btnFileDriver.Font = UIUtility._Font.Arial_12;
                btnFileDriver.Location = new System.Drawing.Point(40, 80);
                btnFileDriver.Size = new System.Drawing.Size(110, 24);
                btnFileDriver.Text = "Driver";
                this.Controls.Add(btnFileDriver);
            }
            //----DriverListView
            DriverList = new DriverListView();
            {
                DriverList.Location = new System.Drawing.Point(40, 103);
                DriverList.Size = new System.Drawing.Size(110, 277);
                DriverList.Font = UIUtility._Font.Arial_11;
                DriverList.OnDriverSelected += new DriverListView.OnDriverSelectedEventHandler(DriverList_OnDriverSelected);
                this.Controls.Add(DriverList);
            }
            //--設定安裝檔語檔案列註解
            lblFileContent = new Label();
            {
                lblFileContent.Location = new System.Drawing.Point(40, 400);
                lblFileContent.Size = new System.Drawing.Size(250, 25);
                lblFileContent.Text = "安裝檔資料(Package information):";
                lblFileContent.Font = UIUtility._Font.Arial_12;
                this.Controls.Add(lblFileContent);
            }
            //------
            lblFileContentText = new Label();
            {
                lblFileContentText.Location = new System.Drawing.Point(320, 400);
                lblFileContentText.Size = new System.Drawing.Size(440, 25);
                lblFileContentText.Text = "";
                lblFileContentText.ForeColor = Color.Blue;
                lblFileContentText.Font = UIUtility._Font.Arial_12B;
                this.Controls.Add(lblFileContentText);
            }
            //--設定檔案註解
            lblFileComment = new Label();
            {
                lblFileComment.Location = new System.Drawing.Point(40, 430);
                lblFileComment.Size = new System.Drawing.Size(250, 25);
                lblFileComment.Text = "檔案註解(File Comment):";
                lblFileComment.Font = UIUtility._Font.Arial_12;
                this.Controls.Add(lblFileComment);
            }
            //------
            lblFileCommentText = new Label();
            {
                lblFileCommentText.Location = new System.Drawing.Point(320, 430);
                lblFileCommentText.Size = new System.Drawing.Size(440, 25);
                lblFileCommentText.Text = "";
                lblFileCommentText.ForeColor = Color.Blue;
                lblFileCommentText.Font = UIUtility._Font.Arial_12B;
                this.Controls.Add(lblFileCommentText);
            }
            //---標題
            lblPageHint = new Label();
            {
                lblPageHint.Location = new System.Drawing.Point(30, 30);
                lblPageHint.Size = new System.Drawing.Size(650, 25);
                lblPageHint.Text = "請選擇欲儲存之位置(Please select the location to save in):";
                lblPageHint.Font = UIUtility._Font.Arial_14;
                this.Controls.Add(lblPageHint);
            }
            #endregion
        }
        /// <summary>
        /// 重新規劃子版型（物件位置、大小、顯示內容）(To layout the sub field again)
        /// </summary>
        /// <param name="OpMode"></param>
        /// <param name="data"></param>
        public override void Layout(EOperation OpMode, Object[] data)
        {
            // Layout runs on each visit, and m_FileName is cleared so a name chosen on an earlier
            // visit does not carry over.
            m_OpMode = OpMode;
            m_FileName = "";

            // Until a drive is picked only the usage hint is shown; DriverList_OnDriverSelected
            // later swaps it for the information labels.
            lblExplain.Visible = true;
            //----
            lblFileContent.Visible = false;
            lblFileContentText.Visible = false;
            lblFileComment.Visible = false;
            lblFileCommentText.Visible = false;
            switch (m_OpMode)
            {
                case EOperation.SYSTEM_BACKUP:
                    lblPageHint.Text = "請選擇系統資料備份之儲存位置(Please select the location to save in):";
                    DriverList.On_Show();
                    // The backup filter is empty; restore, install and image upgrade filter by
                    // SB.ExFilePattern, package_*.zip and NK.Filter. Other modes leave the hint
                    // and both lists unchanged.
                    FileList.On_Show(DriverList.strCurrentDriver, "");
                    break;
                case EOperation.SYSTEM_RESTORE:
                    lblPageHint.Text = "請選擇系統資料還原之來源檔案(Please select the file to restore):";
                    DriverList.On_Show();
                    FileList.On_Show(DriverList.strCurrentDriver, SB.ExFilePattern);
                    break;
                case EOperation.SOFTWARE_INSTALL:
                    lblPageHint.Text = "請選擇軟體安裝檔案(Please select the file to install):";
                    DriverList.On_Show();
                    FileList.On_Show(DriverList.strCurrentDriver, "package_*.zip");
                    break;
                case EOperation.IMAGE_UPGRADE:
                    lblPageHint.Text = "請選擇映像檔安裝檔案(Please select the file to install):";
                    DriverList.On_Show();
                    FileList.On_Show(DriverList.strCurrentDriver, Calleno.MMICommon.Tools.NK.Filter);
                    break;
                default:
                    break;
            }
        }
        #region FileList Events
        /// <summary>
        /// 檔案目錄移動事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void FileList_CursorChange(object sender, FileListView.SelectEventArgs e)
        {
            // Both labels are cleared first, so a move onto an empty entry or an unusable file
            // leaves no stale information.
            m_FileName = e.m_SelectFileName;
            
            lblFileContentText.Text = "";
            lblFileCommentText.Text = "";
            switch (m_OpMode)
            {
                case EOperation.SYSTEM_RESTORE:
                case EOperation.SOFTWARE_INSTALL:
                    // Restore and install files are read as packages: system name and version on
                    // one label, the zip comment on the other.
                    if (m_FileName.Length > 0)
                    {
                        //--顯示安裝檔資料
                        Package m_backfile = new Package(m_FileName);
                        lblFileContentText.Text = m_backfile.SysName + "\t" + m_backfile.Version;
                        //--顯示檔案註解
                        lblFileCommentText.Text = ZipFunc.GetComment(m_FileName);
                    }
                    break;
                case EOperation.IMAGE_UPGRADE:
                    // Only names with a .BIN extension, in any letter case, are examined; other
                    // files leave the labels blank.
                    if (m_FileName.Length > 0
                         && Calleno.MMICommon.Tools.Disk.File.Ext(m_FileName).ToUpper() == ".BIN")
                    {
                        //--檢查是不是可處理的Image
                        if (!NK.IsSupportImage(Calleno.MMICommon.Tools.Disk.File.NameAndExt(m_FileName)))
                        {
                            lblFileContentText.Text = "File Error";
                            return;
                        }
                        //--顯示影像檔資料
                        string szName = Calleno.MMICommon.Tools.Disk.File.Name(m_FileName);
                        // Worked case: parts "NK", "Patch", "V2" give "Patch image update for CE6"
                        // and "V2". A first part of RD gives the RD text whatever the part count,
                        // and any other count gives "File Error".
                        string[] Names = szName.Split('_');
                        if (Names[0].ToUpper() == "RD")//--是RD的Image
                        {
                            lblFileContentText.Text = "RD image update" + "\t"
                                                    + "RD Test";
                            return;
                        }
                        if (Names.Length == 3)
                        {
                            // This NK match is case-sensitive, unlike the RD check above, which
                            // upper-cases.
                            string strSysName = (Names[0] == "NK") ? "CE6": Names[0];
                            string strUpdata  = Names[1] + " image update for " + strSysName;
                            lblFileContentText.Text = strUpdata +"\t"+Names[2];
                            return;
                        }
                        else
                        {
                            lblFileContentText.Text = "File Error";
                        }
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 切換磁碟機事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="currentDriver"></param>
        void FileList_DriverBack(object sender, string currentDriver)
        {
            // Raised by FileList to hand focus back to the drive list.
            DriverList.On_Focus();
        }
        /// <summary>
        /// 磁碟機被選取時事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void DriverList_OnDriverSelected(object sender, DriverListView.SelectEventArgs e)
        {
            // A drive whose root is not an existing directory is ignored, and focus stays on the
            // drive list.
            if (!System.IO.Directory.Exists(DriverList.strCurrentDriver))
            {
                return;
            }
            FileList.On_Focus(DriverList.strCurrentDriver);
            // lblExplain.Visible works as a once-per-Layout flag: only the first valid drive pick
            // swaps the labels, and later picks skip this block.
            if (lblExplain.Visible)
            {
                lblExplain.Visible = false;
                // Install and image upgrade show only the package line; restore adds the comment
                // line.
                if (m_OpMode == EOperation.SOFTWARE_INSTALL
                    || m_OpMode == EOperation.IMAGE_UPGRADE)
                {
                    lblFileContent.Visible = true;
                    lblFileContentText.Visible = true;
                }
                else if (m_OpMode == EOperation.SYSTEM_RESTORE)
                {
                    lblFileContent.Visible = true;
                    lblFileContentText.Visible = true;
                    lblFileComment.Visible = true;
                    lblFileCommentText.Visible = true;
                }
                else
                {
                    // Backup and any other mode keep all information labels hidden.
                    lblFileContent.Visible = false;
                    lblFileContentText.Visible = false;
                    lblFileComment.Visible = false;
                    lblFileCommentText.Visible = false;
                }
            }
        }
        #endregion
    }
}

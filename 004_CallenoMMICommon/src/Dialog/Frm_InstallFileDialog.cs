/*
 * Shows a file picker for install files: as the cursor moves onto a file, a browser panel fills
 * with a system name, version, file name and status read from that file. A cursor move onto a file
 * stores the name in the hidden text box and starts a 1000 ms timer. The timer tick reads whatever
 * name the box then holds, treating it either as a "BIN" image name or as a setup package.
 * m_bReadingFile is set for the length of that read, and Dispose polls it. ProcessInput hands the
 * chosen name and folder to FileDialogBox and clears the local name when the file is missing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using static Calleno.MMICommon.Tools.Disk;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.Dialog
{
	/// <summary>
	/// Summary description for Frm_InstallFileDialog.
	/// </summary>
	public class Frm_InstallFileDialog : Frm_FileDialog
	{
        /// <summary>
        /// Panel for the four install captions; InitializeComponent hides it and MyLayout shows it.
        /// </summary>
        OCBrowser OCB_Install = new OCBrowser();
        /// <summary>
        /// Its tick reads TxtFileName at tick time, not at the moment the cursor moved.
        /// </summary>
        System.Windows.Forms.Timer tmr_InsallerFileView = new System.Windows.Forms.Timer();
        /// <summary>
        /// Set only while the tick handler runs ReadInstallInfo; Dispose polls it.
        /// </summary>
        bool m_bReadingFile = false;
		public Frm_InstallFileDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}



        protected override void MyLayout(string SaveDefualtName)
        {
            // The 220 pixels left below the list hold the install panel, placed 200 pixels above
            // the bottom and 170 high.
            FileListBox.Size = new Size(this.ClientSize.Width - 103, this.ClientSize.Height - 220);
            OCB_Install.Visible = true;
            //File Name not Visuable 
            LabFileNameTitle.Visible = false;
            // The box stays hidden but still carries the selected name for the timer tick and
            // ProcessInput.
            TxtFileName.Visible = false;

            OCB_Install.LoadPage(Paths.Res.RePath(@"\Common\AppData\InstallScreen.xml"), true);
            // The captions stay blank until a file is selected.
            OCB_Install.ComponentProperty["Lab_SystemNameValue.Caption"] = "";
            OCB_Install.ComponentProperty["Lab_SystemVerValue.Caption"] = "";
            OCB_Install.ComponentProperty["Lab_InstallNameValue.Caption"] = "";
            OCB_Install.ComponentProperty["Lab_InstallMsgValue.Caption"] = "";

            TxtFileName.ReadOnly = true;
            TxtFileName.TabStop = false;
            TxtFileName.ForeColor = Color.Black;

            // The device list starts on the external disk id from the machine parameters and takes
            // focus.
            DeviceListBox.StartIndex = Machine.Param.ExtDisk_ID;
            DeviceListBox.SetFocus();
            CurrentControl = 1;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            //OCB_Install
            this.OCB_Install.Location = new System.Drawing.Point(100, this.ClientSize.Height - 200);
            this.OCB_Install.Size = new System.Drawing.Size(450, 170);
            this.OCB_Install.TabIndex = 3;
            this.OCB_Install.TabStop = false;
            this.OCB_Install.Text = "OCB_Install";
            this.OCB_Install.Visible = false;
            this.Controls.Add(this.OCB_Install);

            this.tmr_InsallerFileView.Interval = 1000;
            this.tmr_InsallerFileView.Enabled = false;
            this.tmr_InsallerFileView.Tick +=new EventHandler(tmr_InsallerFileView_Tick);
            this.ResumeLayout(false);
        }
        protected override void Dispose(bool disposing)
        {
            tmr_InsallerFileView.Enabled = false;
            // Stops the timer first so no new read starts, then checks the flag every 100 ms
            // before the base dispose runs.
            while (m_bReadingFile == true)
            { System.Threading.Thread.Sleep(100);      }
            base.Dispose(disposing);
        }

        private void tmr_InsallerFileView_Tick(object sender, EventArgs e)
        {
            // Disabling the timer first makes each start produce a single read.
            tmr_InsallerFileView.Enabled = false;
            m_bReadingFile = true;
            ReadInstallInfo(TxtFileName.Text);
            m_bReadingFile = false;
        }

        void ReadInstallInfo(string FileName)
        {
            // Any extension containing "BIN", in any case, takes the image path; everything else
            // is read as a setup package.
            if (Disk.File.Ext(FileName).ToUpper().IndexOf("BIN") >= 0)
            {
                try
                {
                    // An image that NK.IsSupportImage rejects stops here with only the error
                    // caption set.
                    if (Calleno.MMICommon.Tools.NK.IsSupportImage(Calleno.MMICommon.Tools.Disk.File.NameAndExt(FileName)) == false)
                    {
                        OCB_Install.ComponentProperty["Lab_InstallMsgValue.Caption"] = ResMap.Lookup("MMI::Setup::FileError");
                        return;
                    }
                    // The name parts decide the captions: for example "NK", "ABC", "V1" gives "ABC
                    // image update for CE6" and version "V1".
                    string[] strItem = Disk.File.Name(FileName).Split('_');
                    // A first part of "RD" matches whatever the part count is; otherwise exactly
                    // three parts are needed.
                    if (Str.Equ(strItem[0], "RD"))
                    {
                        OCB_Install.ComponentProperty["Lab_SystemNameValue.Caption"] = "RD image update";
                        OCB_Install.ComponentProperty["Lab_SystemVerValue.Caption"] = "RD Test";
                        OCB_Install.ComponentProperty["Lab_InstallNameValue.Caption"] = Disk.File.NameAndExt(FileName);
                        OCB_Install.ComponentProperty["Lab_InstallMsgValue.Caption"] = ResMap.Lookup("MMI::Setup::InstallFileFound");
                    }
                    else if (strItem.Length == 3)
                    {
                        string bs = strItem[0]=="NK"?"CE6":strItem[0];
                        OCB_Install.ComponentProperty["Lab_SystemNameValue.Caption"] = strItem[1] + " image update for " + bs;
                        OCB_Install.ComponentProperty["Lab_SystemVerValue.Caption"] =  strItem[2];
                        OCB_Install.ComponentProperty["Lab_InstallNameValue.Caption"] = Disk.File.NameAndExt(FileName);
                        OCB_Install.ComponentProperty["Lab_InstallMsgValue.Caption"] = ResMap.Lookup("MMI::Setup::InstallFileFound");
                    }
                    else
                        OCB_Install.ComponentProperty["Lab_InstallMsgValue.Caption"] = ResMap.Lookup("MMI::Setup::FileError");
                }
                catch (Exception ex)
                {
                    // Any exception, such as a short split or a failed support check, puts its
                    // message before the error text.
                    OCB_Install.ComponentProperty["Lab_InstallMsgValue.Caption"] = ex.Message + " " + ResMap.Lookup("MMI::Setup::FileError") ;
                }
            }
            else // Setup file
            {
                try
                {

                    // The package is built from the current folder plus the name; on failure
                    // SelectPkg is reset to null so an earlier package is not kept.
                    string strFile = SelectedDirPath + "\\" + FileName;
                    FileDialogBox.SelectPkg = new Install_Backup.Package(strFile);
                    OCB_Install.ComponentProperty["Lab_SystemNameValue.Caption"] = FileDialogBox.SelectPkg.SysName;
                    OCB_Install.ComponentProperty["Lab_SystemVerValue.Caption"] = FileDialogBox.SelectPkg.Version;
                    OCB_Install.ComponentProperty["Lab_InstallNameValue.Caption"] = strFile;
                    OCB_Install.ComponentProperty["Lab_InstallMsgValue.Caption"] = ResMap.Lookup("MMI::Setup::InstallFileFound");
                }
                catch (Exception ex)
                {
                    FileDialogBox.SelectPkg = null;
                    OCB_Install.ComponentProperty["Lab_InstallMsgValue.Caption"] = ex.Message + " " + ResMap.Lookup("MMI::Setup::FileError");
                }
            }
        }
        protected override void  FileListBox_CursorChange(object sender, OBControl.OBFileList.SelectEventArgs e)
        {
            // A negative index means no item, so only the status line updates.
            if (e.m_SelectItem >= 0)
            {
                if (FileListBox.GetItemType(e.m_SelectItem) == "File")
                {
                    // Update repaints the "reading" message at once, before the delayed read
                    // replaces it.
                    OCB_Install.ComponentProperty["Lab_InstallMsgValue.Caption"] = ResMap.Lookup("MMI::Setup::ReadInstallInfo");
                    OCB_Install.Update();
                    tmr_InsallerFileView.Enabled = true;
                    TxtFileName.Text = FileListBox.GetFileName(e.m_SelectItem);
                }
                else
                {
                    // Non-file items such as folders clear all four captions.
                    OCB_Install.ComponentProperty["Lab_SystemNameValue.Caption"] = "";
                    OCB_Install.ComponentProperty["Lab_SystemVerValue.Caption"] = "";
                    OCB_Install.ComponentProperty["Lab_InstallNameValue.Caption"] = "";
                    OCB_Install.ComponentProperty["Lab_InstallMsgValue.Caption"] = "";
                }
            }
            FileStatus.Text = GetStatusText(e.m_SelectItem);
        }
        protected override void ProcessInput()
        {
            // An empty name returns without calling Deinit, so the dialog stays open.
            SelectedFileName = TxtFileName.Text;
            if (String.IsNullOrEmpty(SelectedFileName))
            {
                return;
            }
            FileDialogBox.SelectedFileName = SelectedFileName;
            FileDialogBox.SelectedDirPath = SelectedDirPath;
            // FileDialogBox keeps the name even when the file is missing; only the local
            // SelectedFileName is cleared.
            if (!System.IO.File.Exists(SelectedDirPath + "\\" + SelectedFileName))
            {
                SelectedFileName = "";						// clear selecrt file name 
            }
            Deinit();
        }
    }
}

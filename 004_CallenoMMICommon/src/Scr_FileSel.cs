/*
 * Full-screen picker for choosing the CNC main program from the NC directory. A title label on a
 * band at the top shows the directory and its free space, and a file list fills the rest; OnResize
 * keeps that split. Showing the screen re-applies the path and extension filter to the list, and
 * hiding it stops the list refreshing. Picking a file asks MMIApi to make it the main program.
 * Only if that succeeds does the screen close, through the same path as the ExitSelectMainProg
 * action.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using static Calleno.OpenCNC.Cnc;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.OBControl;
namespace Calleno.MMICommon
{
    public class Scr_FileSel : ScreenBase
    {
        /// <summary>
        /// CreateScreen runs before PreLoad so the client size, screen name and both named actions
        /// are in place first.
        /// </summary>
        public Scr_FileSel()
            :base()
        {
            CreateScreen();
            PreLoad();
        }

        #region Event

        #endregion

        public string Filter
        {
            get
            {
                return Str_Filter;
            }
            set
            {
                // An empty value is ignored, so the default pattern list survives an empty
                // configuration entry; a null value throws on Length.
                if (value.Length > 0)
                    Str_Filter = value;
            }
        }
        /// <summary>
        /// Semicolon-separated wildcard patterns, handed to the file list in On_Show.
        /// </summary>
        private string Str_Filter = "*.edit;*.demo;*.bj;*.anc;*.pim;*.tap;*.prt;*.mpf;*.ptp;*.cnc;*.nc;*.";

        #region Method and Function

        public void SiblingPanelLearning(Panel LearnPanel)
        {
            // Overlays this screen on the given panel by taking its position and size in the
            // shared parent.
            Location = LearnPanel.Location;
            Size = LearnPanel.Size;
        }

        public void ParentPanelLearning(Panel LearnPanel)
        {
            // Used when this screen becomes the panel's child: it starts at the scaled origin and
            // takes the panel's size.
            Location = ReLayout.Point(0, 0);
            Size = LearnPanel.Size;
        }
        #endregion

        OCLabel OCL_FileMgrTitle;
        OBFileList OB_FileList;
        
        #region OverideMethod
        public override void SetChildFocus()
        {
            OB_FileList.SetFocus();
        }
        //PGUP,PGDN,HELP
        public override void ScreenKeyDown(Object sender, KeyEventArgs e)
        {
            // KeyData includes modifier keys, so only a bare F9 opens the help page; Shift+F9 does
            // not.
            if (e.KeyData == Keys.F9)
            {
                RaiseShowHelp(this, new CncHelpEventArgs("HelpSelectFile.htm", ""));
            }
        }

        public override void On_Load(Object sender, EventArgs e)
        {
            Filter = MMIConfig.ScrMonitor_FileType;
            // Lays out the controls; OnResize skips any control that is still null.
            OnResize(e);
            return;
        }

        public override void On_Show(Object sender, ActionEventArgs e)
        {
            PutTitleString(ResMap.Lookup("MMI::AssignMain::FormTitle"));
            // The path and filter are applied before DirPath is read, so the title shows the
            // directory just set.
            OB_FileList.SetPathFilter(Paths.CncDir.NC, Str_Filter);
            // Free space is an unsigned byte count divided by 1000 with integer division, e.g.
            // 2,500,700 bytes shows as 2500KB.
            OCL_FileMgrTitle.Text=OB_FileList.DirPath+"    "+
                ResMap.Lookup("MMI::Program::RestSpace")+": "+
                Calleno.MMICommon.Tools.Disk.GetFreeSpace(Paths.CncDir.NC) / 1000 + "KB";
            OB_FileList.SetFocus();
            return;
        }

        public override void On_Hide(Object sender, ActionEventArgs e)
        {
            OB_FileList.DisableRefresh();
        }
        #endregion
        public override void InitComponent()
        {
            // Controls are built once; later calls do nothing while isLoaded is set.
            if (!isLoaded)
            {
                this.OCL_FileMgrTitle = new OCLabel();
                this.OB_FileList = new OBControl.OBFileList();
                // 
                // OCL_FileMgrTitle
                // 
                this.OCL_FileMgrTitle.Font = new System.Drawing.Font(MMIConfig.DefAppFontType,
                   12f * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
                this.OCL_FileMgrTitle.Location = ReLayout.Point(0, 0);
                this.OCL_FileMgrTitle.Size = ReLayout.Size(800, 25);
                this.OCL_FileMgrTitle.BorderStyle = BorderStyle.Fixed3D;
                this.OCL_FileMgrTitle.Text = "";
                this.OCL_FileMgrTitle.BackColor = System.Drawing.Color.White;
                this.OCL_FileMgrTitle.ForeColor = System.Drawing.Color.Black;
                // 
                // OB_FileList
                //
                this.OB_FileList.BackColor = System.Drawing.Color.White;
                this.OB_FileList.Location = new System.Drawing.Point(0, 0);
                // Placeholder geometry; On_Load below calls OnResize, which places the title band
                // and the list beneath it.
                this.OB_FileList.Size = new Size(this.Width, this.Height);
                this.OB_FileList.OnFileSelected += new OBFileList.OnFileSelectedEventHandler(this.OB_FileList_OnFileSelected);

                OB_FileList.isSortByMultiMark = true;

                // With axis groups enabled the list gets an extra column.
                if (Machine.isEnableAxesGroup)
                {
                    OB_FileList.AddMultiCol();
                }

                this.Controls.Add(OCL_FileMgrTitle);
                this.Controls.Add(OB_FileList);
                // Runs On_Load last so the filter and layout apply to the controls just added.
                On_Load(this, null);
            }
        }
        #region ScreenLearning
        private void CreateScreen()
        {
            // ***
            // ****************
            // * View Window Size
            // ****************
            // ***
            this.ClientSize = ReLayout.Size(724, 410);
            // ***
            // ****************
            // * View ID in PlugIn HashTable for OperationFocus basis
            // ****************
            // ***
            this.ScreenName = "Scr_FileSel";
            this.CloseButtonVisible = false;
            // Actions are registered by name, and these strings are the keys other screens invoke.
            this.AddAction("DoSelectMainProg", new DoActionHandler(SelectMainProg));
            this.AddAction("ExitSelectMainProg", new DoActionHandler(DoExitSelectMainProgram));
        }
        private void SelectMainProg(object sender, EventArgs e)
        {
            RaiseChangeFenu(this, new HintEventArgs("SelectMainProg"));
            RaiseSwitchScreen(this, true);
            
            // Trigger control event in update screen
            PLC.RRegister[1005] = 1;
        }
        private void DoExitSelectMainProgram(object sender, EventArgs e)
        {
            // Any main program other than NETDNC triggers a ResetDNCData browser action before
            // returning to the previous screen.
            if (Cnc.State.CurrentMainProgram != "NETDNC")
            {
                RaiseBrowserAction(this, new ActionEventArgs("ResetDNCData"));
            }
            RaiseBackPreScreen(this, e);
        }
        #endregion ScreenLearning
        protected override void OnResize(EventArgs e)
        {
            Rectangle CliRect = this.GetClientRect();
            if(OCL_FileMgrTitle!=null)
            {
                OCL_FileMgrTitle.Location = new Point(CliRect.X, CliRect.Y);
                // Title height is 25 pixels scaled by ScreenStretch and truncated; with a stretch
                // of 1.5 it is 37, so the list starts 37 pixels down and is 37 pixels shorter than
                // the client area.
                OCL_FileMgrTitle.Size = new Size(CliRect.Width,
                   (int)(25 * MMIConfig.ScreenStretch));
            }

            if (OB_FileList != null)
            {
                OB_FileList.Location = new Point(CliRect.X, CliRect.Y + (int)(25 * MMIConfig.ScreenStretch));
                OB_FileList.Size = new Size(CliRect.Width,
                    CliRect.Height - (int)(25 * MMIConfig.ScreenStretch));
            }
            base.OnResize(e);
        }

        private void OB_FileList_OnFileSelected(object sender, Calleno.MMICommon.OBControl.OBFileList.SelectEventArgs e)
        {
            // A false result from SelectMainProgram leaves the screen open with nothing else
            // changed.
            if(!MMIApi.SelectMainProgram(OB_FileList.GetFileName(e.m_SelectItem)))
            {
                return;
            }
            // The menu hint is reset to '..' before leaving through the same exit as the
            // ExitSelectMainProg action, including its DNC reset check.
            RaiseChangeFenu(this, new HintEventArgs(".."));
            DoExitSelectMainProgram(this, e);
            return;
        }

    }
}

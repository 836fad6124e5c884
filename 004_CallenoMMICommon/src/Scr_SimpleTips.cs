/*
 * Shows static tip pages in one browser control. ProcessAction maps action names to pages: two
 * actions load an XML page and blank its eight row captions through a default LayoutInfo, and
 * three others only bring the screen forward. The backup action opens a backup dialog, then raises
 * a follow-up browser action and moves the function keys depending on the dialog result.
 * SwitchScreen hides any active panel before showing this screen, so the tip page stays on top.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using Calleno.MMICommon.OBControl;

namespace Calleno.MMICommon
{
    public class Scr_SimpleTips : ScreenBase
    {
        /// <summary>
        /// Created as an OB_Extension but used only through OCBrowser members: LoadPage and
        /// ComponentProperty.
        /// </summary>
        private OCBrowser OCB_SmpleTips;

        public Scr_SimpleTips()
        {
            CreateScreen();
            PreLoad();
        }

        private void CreateScreen()
        {
            ScreenName = "Scr_SimpleTips";
        }

        /// <summary>
        /// Runs once, guarded by isLoaded. Setting ClientSize after the browser is added raises
        /// OnResize, which refits the browser to the client rectangle.
        /// </summary>
        public override void InitComponent()
        {
            if (!isLoaded)
            {
                OCB_SmpleTips = new OB_Extension();
                this.Controls.Add(OCB_SmpleTips);

                OCB_SmpleTips.HStretch = ReLayout.HStretch;
                OCB_SmpleTips.VStretch = ReLayout.VStretch;
                OCB_SmpleTips.Location = ReLayout.Point(0, 0);
                OCB_SmpleTips.Size = new System.Drawing.Size(this.Width, this.Height);
                ClientSize = ReLayout.Size(w:800, h:470);

                On_Load(this, null);
            }
        }

        /// <summary>
        /// Keeps the browser filling the client area. The null check covers resizes that arrive
        /// before InitComponent.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            Rectangle screenRect = this.GetClientRect();

            if (OCB_SmpleTips != null)
            {
                OCB_SmpleTips.Location = ReLayout.Point(screenRect.X, screenRect.Y);
                OCB_SmpleTips.Size = ReLayout.Size(screenRect.Width, screenRect.Height);
            }

            base.OnResize(e);
        }

        /// <summary>
        /// A null argument is ignored. Unknown action names fall through the switch with no effect.
        /// </summary>
        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            // A default LayoutInfo sets all eight row captions to empty, so loading a page with it
            // clears the rows.
            LayoutInfo _layoutDefault = new LayoutInfo();
            switch (e.Action)
            {
                case "DoShowBackupTips":
                    SwitchScreen(this, e.Action);
                    SetLayout(Paths.Res.RePath("\\Common\\AppData\\BackupTips.xml"), _layoutDefault);
                    break;
                case "DoShowSysFileTips":
                    SwitchScreen(this, e.Action);
                    SetLayout(Paths.Res.RePath("\\Common\\AppData\\SysFileTips.xml"), _layoutDefault);
                    break;
                // These actions only bring the screen forward and do not load a page, so the last
                // loaded page stays shown.
                case "DoShowUserBackupTips":
                case "DoI_SysFileQueryTips":
                case "DoSelectBootPicture":
                    SwitchScreen(this, e.Action);
                    break;
                case "DoBackSysAndSelectAll":

                    // A handler is added on every run of this action, before the dialog opens. OK
                    // raises DoShowUserBackupTips and links the function keys to the
                    // backup-complete set. Any other result links to "..".
                    FileDialogBox.RaiseEvent += new ScreenBase.DoBrowserActionEventHandler(RaiseBrowserAction);
                    if (FileDialogBox.ShowBackup(ResMap.Lookup("MMI::Backup::MsgTitle"), MMIApi.GetParamExternalDevice(), "", "") == DialogResult.OK)
                    {
                        RaiseBrowserAction(this, new Calleno.OpenCNC.Forms.ActionEventArgs("DoShowUserBackupTips"));
                        CustomApi.Fbr_FunctionKey.LinkTo("SelectItem_UserBackupCompelete");
                    }
                    else
                    {
                        CustomApi.Fbr_FunctionKey.LinkTo("..");
                    }
                    break;
            }
        }

        /// <summary>
        /// Hides the current active panel, brings this screen to the front and clears ActivePanel
        /// before DoShow. The parameters are not read.
        /// </summary>
        private void SwitchScreen(object sender, string ScreenName)
        {
            if (this.ActivePanel != null)
            {
                this.setScreenHide(ActivePanel);
                this.setScreenFront( this);
                ActivePanel = null;
            }
            DoShow(this);
        }

        public void ParentPanelLearning(Panel LearnPanel)
        {
            this.Location = ReLayout.Point(0, 0);
            this.Size = LearnPanel.Size;
        }

        /// <summary>
        /// Loads the page first, then writes the eight captions, so the property keys refer to
        /// components of the page just loaded.
        /// </summary>
        public void SetLayout(string strFileName, LayoutInfo nLayoutArrange)
        {
            OCB_SmpleTips.LoadPage( strFileName, true);
            OCB_SmpleTips.ComponentProperty[nLayoutArrange.strFirstName] = nLayoutArrange.strFirst;
            OCB_SmpleTips.ComponentProperty[nLayoutArrange.strSecondName] = nLayoutArrange.strSecond;
            OCB_SmpleTips.ComponentProperty[nLayoutArrange.strThirdName] = nLayoutArrange.strThird;
            OCB_SmpleTips.ComponentProperty[nLayoutArrange.strFourthName] = nLayoutArrange.strFourth;
            OCB_SmpleTips.ComponentProperty[nLayoutArrange.strFifthName] = nLayoutArrange.strFifth;
            OCB_SmpleTips.ComponentProperty[nLayoutArrange.strSixthName] = nLayoutArrange.strSixth;
            OCB_SmpleTips.ComponentProperty[nLayoutArrange.strSeventhName] = nLayoutArrange.strSeventh;

            OCB_SmpleTips.ComponentProperty[nLayoutArrange.strEighthName] = nLayoutArrange.strEighth;
        }

        /// <summary>
        /// Eight pairs of a ComponentProperty key and the value written to it by SetLayout.
        /// </summary>
        public class LayoutInfo
        {
            public string strFirstName;
            public string strSecondName;
            public string strThirdName;
            public string strFourthName;
            public string strFifthName;
            public string strSixthName;
            public string strSeventhName;
            public string strEighthName; 
            public string strFirst;
            public string strSecond;
            public string strThird;
            public string strFourth;
            public string strFifth;
            public string strSixth;
            public string strSeventh;
            public string strEighth;

            /// <summary>
            /// Defaults point at the Caption of Lab_FirstRow through Lab_EighthRow with empty
            /// values.
            /// </summary>
            public LayoutInfo()
	        {
                strFirstName = "Lab_FirstRow.Caption";
                strSecondName = "Lab_SecondRow.Caption";
                strThirdName = "Lab_ThirdRow.Caption";
                strFourthName = "Lab_FourthRow.Caption";
                strFifthName = "Lab_FifthRow.Caption";
                strSixthName = "Lab_SixthRow.Caption";
                strSeventhName = "Lab_SeventhRow.Caption";
                strEighthName = "Lab_EighthRow.Caption";

                strFirst = "";
                strSecond = "";
                strThird = "";
                strFourth = "";
                strFifth = "";
                strSixth = "";
                strSeventh = "";
                strEighth = "";
            }
        }
    }
}

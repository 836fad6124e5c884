/*
 * Shows controller system information and a paged list of licensed options, and lets the operator
 * enter option, serial or restore pass keys. The constructor sets the layout and registers the
 * soft-key actions. InitComponent builds the browser control once and loads its XML page. On_Show
 * fills the values and enables refresh, and On_Hide disables it. Page Up and Page Down cycle
 * through pages of 20 option slots and refill the labels. Pass-key input goes from a modal dialog
 * to OptionProtect.putPassKey, and the result code is reported in a message box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.OBControl;
using static Calleno.OpenCNC.Cnc;

namespace Calleno.MMICommon
{
    public class Scr_SystemInfo : ScreenBase
    {
        /// <summary>
        /// Option IDs above this count get an empty caption; with 4 pages of 20 slots, IDs 77 to 80
        /// on the last page are blank.
        /// </summary>
        const int OPTION_Number = 76;
        OB_Extension OCB_SystemInfo;
        /// <summary>
        /// One-based index of the option page on display; it wraps at both ends.
        /// </summary>
        private int OptionInfoPage = 1;
        private int PagesNumber;

        public override void SetChildFocus()
        {
            OCB_SystemInfo.Focus();
        }

        public void SiblingPanelLearning(System.Windows.Forms.Panel LearnPanel)
        {
            Location = LearnPanel.Location;
            Size = LearnPanel.Size;
        }

        public void ParentPanelLearning(System.Windows.Forms.Panel LearnPanel)
        {
            Location = ReLayout.Point(0, 0);
            Size = LearnPanel.Size;
        }

        public override void ScreenKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Page Up wraps from page 1 to the last page, and Page Down (Next) wraps from the last
            // page back to 1; each change refills all labels.
            if (e.KeyCode == System.Windows.Forms.Keys.Prior)
            {
                OptionInfoPage--;
                if (OptionInfoPage < 1)
                {
                    OptionInfoPage = PagesNumber;
                }
                FillSystemInfor();
            }

            if (e.KeyCode == System.Windows.Forms.Keys.Next)
            {
                OptionInfoPage++;

                if (OptionInfoPage > PagesNumber)
                {
                    OptionInfoPage = 1;
                }
                FillSystemInfor();
            }

            // The key is still forwarded to an active panel after paging; F9 help opens only when
            // no panel is active.
            if (ActivePanel != null)
            {
                ActivePanel.ScreenKeyDown(sender, e);
            }
            else
            {
                if (e.KeyData == Keys.F9)
                {
                    RaiseShowHelp(this, new CncHelpEventArgs("SystemInfo.htm", ""));
                }
            }

        }

        #region Event Handler
        public override void On_Load(object sender, EventArgs e)
        {
            // The ComponentProperty keys used by FillSystemInfor and UpdateOptionItem must exist
            // in this layout page.
            OCB_SystemInfo.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\SystemInfo.xml"), true);
        }

        public override void On_Show(object sender, ActionEventArgs e)
        {
            // Labels are filled before refresh is enabled, so the first refreshed frame already
            // shows current values.
            FillSystemInfor();
            OCB_SystemInfo.Focus();
            OCB_SystemInfo.UpdateCoordData(true);
            OCB_SystemInfo.RefreshEnabled = true;
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            if (ActivePanel != null)
            {
                // Any open child panel is hidden and cleared, so the next show starts with key
                // handling on this screen.
                DoHide(ActivePanel);
                ActivePanel = null;
            }
            OCB_SystemInfo.UpdateCoordData(false);
            OCB_SystemInfo.RefreshEnabled = false;
        }

        public Scr_SystemInfo()
        {

            // This must match the page count needed for OPTION_Number at 20 options per page: 4
            // pages give 80 slots.
            PagesNumber = 4;

            CreateScreen();
            PreLoad();
            InitFenuActionDic();
        }

        void InitFenuActionDic()
        {
            // Each string name maps a soft-key action to its handler; the three pass-key actions
            // differ only in the dialog title they look up.
            AddAction("DoSetOption", new DoActionHandler(DoSetOption));
            AddAction("DoSetSerial", new DoActionHandler(DoSetSerial));
            AddAction("DoSetRestore", new DoActionHandler(DoSetRestore));
            AddAction("DoViewSystemInfo", new DoActionHandler(DoViewSystemInfo));
        }

        void DoSetOption(object sender, EventArgs e)
        {
            ProcessInputAction(ResMap.Lookup("MMI::SysInfo::SetOption"));
        }

        void DoSetSerial(object sender, EventArgs e)
        {
            ProcessInputAction(ResMap.Lookup("MMI::SysInfo::SetSerial"));
        }

        void DoSetRestore(object sender, EventArgs e)
        {
            ProcessInputAction(ResMap.Lookup("MMI::SysInfo::SetRestore"));
        }

        void DoViewSystemInfo(object sender, EventArgs e)
        {
            RaiseSwitchScreen(this, false);
        }
        #endregion
        #region Handle process

        public override void InitComponent()
        {
            // The guard keeps the browser control from being created and added a second time.
            if (isLoaded == false)
            {
                OCB_SystemInfo = new OB_Extension();
                AddBrowserControlIntoScreen(OCB_SystemInfo);
                OCB_SystemInfo.HStretch = ReLayout.HStretch;
                OCB_SystemInfo.VStretch = ReLayout.VStretch;

                OCB_SystemInfo.Location = new Point(0, 0);
                OCB_SystemInfo.Size = new Size(this.Width, this.Height);
                OCB_SystemInfo.RefreshEnabled = false;

                // On_Load is called with null event arguments; it does not read them.
                On_Load(this, null);
            }
        }

        private void CreateScreen()
        {

            this.ClientSize = ReLayout.Size(800,470);
            this.ScreenName = "Scr_SystemInfo";

        }       
        
        protected override void OnResize(EventArgs e)
        {
            Rectangle r = this.GetClientRect();
            // OnResize can run from CreateScreen before InitComponent has created the control,
            // hence the null check.
            if (OCB_SystemInfo != null)
            {
                OCB_SystemInfo.Location = new Point(r.X, r.Y);
                OCB_SystemInfo.Size = new Size(r.Width, r.Height);
            }
            base.OnResize(e);
        }

        void UpdateOptionItem(int OptionID)
        {
            string sItemLabel;
            // Each block of 20 IDs is split into column 1 for the first ten and column 2 for the
            // rest. ID 35: (34 % 20) / 10 = 1 gives column 2, and 35 % 20 % 10 = 5 gives row 5. ID
            // 40: row 0 becomes 10, so column 2, row 10.
            int OptionCol = ((OptionID - 1) % 20 / 10 == 0) ? 1 : 2;
            int OptionRow = (OptionID % 20 % 10 == 0) ? 10 : OptionID % 20 % 10;

            // An ID past the option count still gets its colour set from isOptionEnabled; only its
            // caption is blank.
            if (OptionID > OPTION_Number)
            {
                sItemLabel = "";
            }
            else
            {
                sItemLabel = OptionID.ToString("00") + ". " + ResMap.Lookup("MMI::SysInfo::Option" + OptionID.ToString());
            }

            // Enabled options are drawn white and disabled ones gray, as "R,G,B" strings.
            if (OptionProtect.isOptionEnabled(OptionID) > 0)
            {
                OCB_SystemInfo.ComponentProperty["OptionSet.lbl_Col" + OptionCol.ToString() + "[" + OptionRow.ToString() + "].ForeColor"] = "255,255,255";
                OCB_SystemInfo.ComponentProperty["OptionSet.lbl_Col" + OptionCol.ToString() + "[" + OptionRow.ToString() + "].Caption"] = sItemLabel;
            }
            else
            {
                OCB_SystemInfo.ComponentProperty["OptionSet.lbl_Col" + OptionCol.ToString() + "[" + OptionRow.ToString() + "].ForeColor"] = "128,128,128";
                OCB_SystemInfo.ComponentProperty["OptionSet.lbl_Col" + OptionCol.ToString() + "[" + OptionRow.ToString() + "].Caption"] = sItemLabel;
            }
        }

        void FillSystemInfor()
        {
            if (OCB_SystemInfo != null)
            {
                OCB_SystemInfo.ComponentProperty["Val_CPUBoradName.Caption"] = Calleno.OpenCNC.Cnc.Hardware.MainBoardPlatformName;
                OCB_SystemInfo.ComponentProperty["Val_CNCSerial.Caption"] = OptionProtect.SerialNo;
                // The model alias and axes text are separated by six spaces; the axes text may be
                // empty.
                OCB_SystemInfo.ComponentProperty["Val_CNCModel.Caption"] = Calleno.OpenCNC.Machine.GetModelAliasName() + "      " + GetEnabledAxesNumString();
                OCB_SystemInfo.ComponentProperty["Val_MachineType.Caption"] = OptionProtect.Machine;

                // A nonzero status shows the hours remaining, or the timeout text once no time is
                // left; status zero shows the OK text.
                if (OptionProtect.Status != 0)
                {
                    if (OptionProtect.TimeRemain > 0)
                    {
                        OCB_SystemInfo.ComponentProperty["Val_OptionStatus.Caption"] = ResMap.Lookup("MMI::SysInfo::OptionLeftTime") + " " + OptionProtect.TimeRemain.ToString() + " hours";
                    }
                    else
                    {
                        OCB_SystemInfo.ComponentProperty["Val_OptionStatus.Caption"] = ResMap.Lookup("MMI::SysInfo::OptionTimeOut");
                    }
                }
                else
                {
                    OCB_SystemInfo.ComponentProperty["Val_OptionStatus.Caption"] = ResMap.Lookup("MMI::SysInfo::OptionStatusOk");
                }

                // Fills the 20 slots of the current page; page 2 covers IDs 21 to 40.
                for (int LoopCounter = 1; LoopCounter <= 20; LoopCounter++)
                {
                    int CurrentID = (OptionInfoPage - 1) * 20 + LoopCounter;
                    UpdateOptionItem(CurrentID);
                }

            }
        }

        void ProcessInputAction(string PasswordInputTitle)
        {
            DialogResult re;
            Frm_PassOption InputForm = new Frm_PassOption();
            InputForm.KeyPreview = true;
            InputForm.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            InputForm.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
            // Centers the dialog horizontally on the primary screen and places it 50 pixels above
            // vertical center.
            InputForm.SetLayout((Screen.PrimaryScreen.Bounds.Width - InputForm.Width) / 2, (Screen.PrimaryScreen.Bounds.Height - InputForm.Height) / 2 - 50, PasswordInputTitle);
            re = InputForm.ShowDialogAndChangeFenu();
            if (re == DialogResult.OK)
            {
                // Result codes 0 to 3 each show a message; any other code shows nothing and leaves
                // the display unchanged.
                switch (OptionProtect.putPassKey(InputForm.InputValue))
                {
                    case 0:
                        // Labels are refreshed first so the new option state is visible behind the
                        // message box.
                        FillSystemInfor();

                        // With an empty serial number the plain success message is shown;
                        // otherwise the message that asks for a reboot.
                        if (OptionProtect.SerialNo.Length == 0)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Password::InputOk"));
                        }
                        else
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Password::InputOkReboot"));
                        }
                        break;
                    case 1:
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Password::InputError"));
                        break;
                    case 2:
                        ShowMessageBox.Show(ResMap.Lookup("MMI::SysInfo::PassFormatErr"));
                        break;
                    case 3:
                        ShowMessageBox.Show(ResMap.Lookup("MMI::SysInfo::SerialErr"));
                        break;
                }
            }
            // The dialog is disposed on every path, whatever result it returned.
            InputForm.Dispose();
        }

        /// <summary>
        /// Get the enabled axes count for models that show it
        /// </summary>
        /// <returns>enabled axes string</returns>
        string GetEnabledAxesNumString()
        {
            // The model is uppercased so the case labels match regardless of the case of the
            // stored value.
            string CNC_MODEL = Machine.CncModel.ToUpper();
            string sMachineType = Calleno.OpenCNC.Cnc.OptionProtect.Machine;
            string sOutput = "";
            switch (CNC_MODEL)
            {
                case "20A":
                case "20B":
                case "200A":
                case "200B":
                case "200A-5":
                case "30A":
                case "30B":
                case "6D":
                case "21A":
                case "21B":
                case "21A-H":
                case "21B-H":
                case "8B":
                    // For these models the model caption gets the count from getEnabledAxes
                    // followed by " Axes".
                    sOutput = OptionProtect.getEnabledAxes() + " Axes";
                    break;
                case "10B":
                    // Model 10B shows the axes count only when the machine type is exactly "eHMC";
                    // otherwise, and for unlisted models, an empty string is returned.
                    if (sMachineType.Equals("eHMC"))
                    {
                        sOutput = OptionProtect.getEnabledAxes() + " Axes";
                    }
                    break;
                default:
                    break;
            }
            return sOutput;
        }

        #endregion
    }
}

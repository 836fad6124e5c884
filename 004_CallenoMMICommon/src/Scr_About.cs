/*
 * Shows a read-only About screen built from an XML browser page and fills its labels with version,
 * hardware, serial, model and platform details. InitComponent creates the browser once and then
 * calls On_Load to load the page and set every caption. On_Show recolours the DoAbout function key
 * and updates the hint labels, and On_Show and On_Hide switch browser refreshing on and off.
 * UpdateButtonStatus must run before UpdateHintStatus, because it sets the flag that the hint
 * update reads.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Calleno;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using static Calleno.OpenCNC.Cnc;

namespace Calleno.MMICommon
{
    public class Scr_About:ScreenBase
    {
        private string m_MainBrowserXML = Calleno.MMICommon.Paths.Res.RePath(@"\Common\AppData\CncAbout.xml");
        private OCBrowser OCB_About;
        bool m_bShowHint;

        public Scr_About()
        {
            // Registers the two XML action names that the page and the function-key bar call into
            // this screen.
            CreateScreen();
        }
        public override void InitByParent()
        {
            this.PreLoad();
        }
        public override void InitComponent()
        {
            // The isLoaded guard keeps repeated initialisation from adding a second browser
            // control.
            if (isLoaded)
                return;

            OCB_About = new OCBrowser();

            OCB_About.HStretch = Calleno.MMICommon.Tools.ReLayout.HStretch;
            OCB_About.VStretch = Calleno.MMICommon.Tools.ReLayout.VStretch;
            OCB_About.Location = new Point(0, 0);
            OCB_About.Size = new Size(Width, Height);
            OCB_About.BorderStyle = BorderStyle.Fixed3D;
            OCB_About.BackColor = Color.White;
            // Refreshing stays off until On_Show, so the hidden page does no refresh work.
            OCB_About.RefreshEnabled = false;
            // The 12-point base size is scaled by the screen stretch factor.
            OCB_About.Font = new Font(MMIConfig.DefAppFontType, 12F * (float)MMIConfig.ScreenStretch, FontStyle.Regular);

            Controls.Add(OCB_About);
            this.On_Load( this, null );
        }

        private void CreateScreen()
        {
            this.AddAction("DoAbout", new DoActionHandler(this.DoAbout));
            this.AddAction("DoExitAbout", new DoActionHandler(this.DoExitAbout));
        }

        #region XML Action
        private void DoAbout(object sender, EventArgs e)
        {
            // Asks the host to switch to this screen; DoExitAbout returns to the previous screen.
            this.RaiseSwitchScreen(this, false);
        }
        private void DoExitAbout(object sender, EventArgs e)
        {
            this.RaiseBackPreScreen(this, e);
        }
        #endregion

        public override void On_Load(System.Object sender, EventArgs e)
        {
            // Any exception in this block is swallowed, and captions after the failing step stay
            // unset.
            try
            {
                OCB_About.LoadPage(m_MainBrowserXML,true);
                OCB_About.ComponentProperty["Lab_SystemNameValue.Caption"] = ResMap.Lookup("ABOUT::ProductType") + "_" + Ver.Kernel();
                OCB_About.ComponentProperty["Lab_MMIVerValue.Caption"] = Ver.Client();
                OCB_About.ComponentProperty["Lab_KernelVerValue.Caption"] = Ver.Kernel();
                OCB_About.ComponentProperty["Lab_CPUBoradInfo.Caption"] = Cnc.Hardware.MainBoardPlatformName;
                OCB_About.ComponentProperty["Lab_CNCSerialNoInfo.Caption"] = OptionProtect.SerialNo;
                // Model alias, a dot, then the axis text; for models that yield no axis text the
                // caption ends in a bare dot.
                OCB_About.ComponentProperty["Lab_CNCModelInfo.Caption"] = String.Format("{0}.{1}", Machine.GetModelAliasName(), GetEnabledAxesNumString());
                OCB_About.ComponentProperty["Lab_MachinTypeInfo.Caption"] = OptionProtect.Machine;
                UpdateButtonStatus();
                // PlatformID values 0 to 2 are Win32S, Win32Windows and Win32NT, so all desktop
                // Windows shows as "Win32".
                if ((int)Environment.OSVersion.Platform <= 2)
                { OCB_About.ComponentProperty["Lab_PlatFormVer.Caption"] = "Win32"; }
                else
                {
                    if (Environment.OSVersion.Platform == PlatformID.WinCE)
                    {
                        if (WinOS.Ver >= 6)
                            OCB_About.ComponentProperty["Lab_PlatFormVer.Caption"] = "Windows CE";
                        else
                            OCB_About.ComponentProperty["Lab_PlatFormVer.Caption"] = "CE" + WinOS.Ver.ToString();
                    }
                    else
                        OCB_About.ComponentProperty["Lab_PlatFormVer.Caption"] = Environment.OSVersion.Platform.ToString();
                }
                OCB_About.ComponentProperty["Lab_ImageVerValue.Caption"] = SystemInfo.ImageVersion;
                int BLVerValue = 0;
                // Models that do not support the call show "Not Define" instead of a version.
                if (PlatformAPI.GetBLVersion(ref BLVerValue) == EAPI_STATUS.S_NOSUPPORT)
                {
                    OCB_About.ComponentProperty["Lab_BLVerValue.Caption"] = "Not Define";
                }
                else
                {
                    // The version is packed one byte per part in bits 16 to 23, 8 to 15 and 0 to
                    // 7; for example 0x010203 shows "1.2.3".
                    int Major = (BLVerValue & 0xFF0000) >> 16;
                    int Minor = (BLVerValue & 0xFF00) >> 8;
                    int Sub = BLVerValue & 0xFF;
                    OCB_About.ComponentProperty["Lab_BLVerValue.Caption"] = string.Format("{0}.{1}.{2}", Major, Minor, Sub);
                }
            }
            catch { };

        }

        public override void On_Show(object sender, ActionEventArgs e)
        {
            UpdateButtonStatus();
            UpdateHintStatus();
            OCB_About.RefreshEnabled = true;
            OCB_About.Focus();
        }
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            OCB_About.RefreshEnabled = false;
        }
        private void SetAboutOrange(bool bShow)
        {
            if (bShow)
            {
                // Orange marks the function key when there is something to warn about; otherwise
                // it takes the bar's background colour.
                CustomApi.Fbr_FunctionKey.Button["DoAbout"].BackColor = Color.Orange;
            }
            else
            {
                CustomApi.Fbr_FunctionKey.Button["DoAbout"].BackColor = CustomApi.Fbr_FunctionKey.BackColor;
            }
            OCB_About.ComponentProperty["Lab_Hint1.Visible"] = bShow.ToString();
            OCB_About.ComponentProperty["Lab_Hint2.Visible"] = bShow.ToString();
            // Remembers whether the hint labels are visible so UpdateHintStatus can skip work when
            // they are hidden.
            m_bShowHint = bShow;
        }

        private void UpdateButtonStatus()
        {
            // Warns when internal-disk restore is unavailable or the client and kernel version
            // strings differ.
            if (!Calleno.MMICommon.Install_Backup.SB.bCanRestoreInternalDisk || Ver.Client() != Ver.Kernel())
            { SetAboutOrange(true); }
            else
            { SetAboutOrange(false); }
        }

        private void UpdateHintStatus()
        {
            if (!m_bShowHint)
                return;
            // The missing-backup message takes priority; the general hints show only when the
            // warning comes from a version mismatch.
            if (!Calleno.MMICommon.Install_Backup.SB.bCanRestoreInternalDisk)
            {
                OCB_About.ComponentProperty["Lab_Hint1.Caption"] = ResMap.Lookup("MMI::Setup::SB::NoInternalBackup");
                OCB_About.ComponentProperty["Lab_Hint2.Caption"] = ResMap.Lookup("MMI::Setup::SB::DoInternalBackup");
            }
            else
            {
                OCB_About.ComponentProperty["Lab_Hint1.Caption"] = ResMap.Lookup("ABOUT::Hint1");
                OCB_About.ComponentProperty["Lab_Hint2.Caption"] = ResMap.Lookup("ABOUT::Hint2");
            }
        }

        private string GetEnabledAxesNumString()
        {
            String cncModel = Machine.CncModel.ToUpper();
            String machineString = OptionProtect.Machine;
            String enabledAxesNumString = "";

            // Listed models always show "<n> Axes"; "10B" shows it only for the "eHMC" machine,
            // and any other model returns an empty string.
            switch (cncModel) 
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
            {
                enabledAxesNumString = OptionProtect.getEnabledAxes() + " Axes";
                break;
            }
            case "10B":
            {
                if (machineString.Equals("eHMC"))
                {
                    enabledAxesNumString = OptionProtect.getEnabledAxes() + " Axes";
                }
                
                break;
            }
            }

            return enabledAxesNumString;
        }
                  
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// The diagnostic page of the system group (Diagnostic.xml): software version and the
    /// backup / install entries, whose actions go up as browser actions.
    /// </summary>
    public class ScrDiagnostic : ScreenBase
    {
        private OCBrowser OCB_Diagnostic;

        public ScrDiagnostic()
        {
            ScreenName = "ScrDiagnostic";
            Text = "ScrDiagnostic";
            AddAction("ShowMenuDiagnostic", new DoActionHandler(DoShowDiagnostic));
        }

        public void ParentPanelLearning(Panel LearnPanel)
        {
            Location = ReLayout.Point(0, 0);
            Size = LearnPanel.Size;
            LoadScreen(this);
        }

        public override void SetChildFocus()
        {
            if (OCB_Diagnostic != null)
                OCB_Diagnostic.Focus();
        }

        public override void InitComponent()
        {
            if (isLoaded)
                return;
            OCB_Diagnostic = new OCBrowser();
            AddBrowserControlIntoScreen(OCB_Diagnostic);
            OCB_Diagnostic.HStretch = ReLayout.HStretch;
            OCB_Diagnostic.VStretch = ReLayout.VStretch;
            OCB_Diagnostic.Location = new Point(0, 0);
            OCB_Diagnostic.Size = new Size(Width, Height);
            OCB_Diagnostic.Text = "OCB_Diagnostic";
            On_Load(this, null);
        }

        public override void On_Load(object sender, EventArgs e)
        {
            OCB_Diagnostic.LoadPage(Paths.Res.RePath(@"\Common\AppData\Diagnostic.xml"), true);
            OCB_Diagnostic.ComponentProperty["Lab_Version.Caption"] = Ver.Client();
        }

        private void DoShowDiagnostic(object sender, EventArgs e)
        {
            RaiseSwitchScreen(this, false);
            RaiseChangeFenu(this, new HintEventArgs("Diagnostic"));
        }
    }
}

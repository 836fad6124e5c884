/*
 * A popup screen hosts one browser control that loads a data-acquisition settings page from an XML
 * resource. InitComponent creates that browser once, guarded by isLoaded. When the screen is
 * opened it takes a snapshot of twelve consecutive registry variables, and exit or cancel writes
 * that snapshot back. Showing the screen turns browser refresh on and hiding it turns refresh off.
 * Resizing keeps the browser filling the client rectangle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon;

namespace Oscillograph
{
    public class Scr_DataAcq : ScrPopupBase
    {
        public override void SetChildFocus()
        {
            if (OCB_DataAcqSet != null)
            {
                OCB_DataAcqSet.Focus();
            }
        }

        /// <summary>
        /// Holds the registry values captured on open; element i mirrors Cnc.RegistryVar[4821 + i],
        /// so the twelve slots cover indices 4821 through 4832.
        /// </summary>
        int[] OldRegistryValue = new int[12];
        OCBrowser OCB_DataAcqSet;

        public Scr_DataAcq()
        {
            InitializeComponent();
            CreateScreen();
            this.PreLoad();
        }

        public override void InitComponent()
        {
            if (!isLoaded)
            {
                OCB_DataAcqSet = new OCBrowser();
                this.Controls.Add(OCB_DataAcqSet);
                OCB_DataAcqSet.HStretch = MMIConfig.LayoutHStretch;
                OCB_DataAcqSet.VStretch= MMIConfig.LayoutVStretch;
                OCB_DataAcqSet.Location = new Point(0, 0);
                OCB_DataAcqSet.Size = new Size(560, 320);
                OCB_DataAcqSet.RefreshEnabled = false;
                OCB_DataAcqSet.Text = "OCB_DataAcqSet";
                // The page can only load once the browser exists, which is why this call comes
                // last; On_Load also calls OnResize, which refits the browser to the client
                // rectangle.
                On_Load(this, null);
                isLoaded = true;
            }
        }

        void CreateScreen()
        {
            this.ClientSize = new Size(560, 320);
            this.ScreenName = "Scr_DataAcq";
        }

        protected override void Dispose(bool disposing) 
        {
            base.Dispose(disposing); 
        }

        private void InitializeComponent() 
        {

        }

        public void SiblingPanelLearning(Panel LearnPanel)
        {
            this.Location = LearnPanel.Location;
            this.Size = LearnPanel.Size;
        }
        /// <summary>
        /// Unlike SiblingPanelLearning, only the panel's size is copied, and the location is fixed
        /// at (0, 0).
        /// </summary>
        public void ParentPanelLearning(Panel LearnPanel)
        {
            this.Location = new Point(0, 0);
            this.Size = LearnPanel.Size;
        }
        #region ActionProcess
        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            switch (e.Action)
            {
                case "DoDataAcqSet":
                    this.DoShow(this);
                    {
                        // Takes the snapshot each time the screen opens, so a later cancel returns
                        // to the values present at this opening.
                        for (int i = 0; i < 12; i++)
                            OldRegistryValue[i] = Cnc.RegistryVar[4821 + i];
                    }
                    this.BringToFront();
                    OCB_DataAcqSet.Focus();
                    break;
                // OK restores nothing, so any edits made through the page stay in the registry.
                case "DoDataAcqSetOk":
                    break;
                case "ExitDataAcqSet":
                case "DoDataAcqSetCancel":
                    {
                        // Writes the snapshot back, for example RegistryVar[4825] receives
                        // OldRegistryValue[4].
                        for (int i = 0; i < 12; i++)
                            Cnc.RegistryVar[4821 + i] = OldRegistryValue[i];
                    }
                    break;
            }
        }
        #endregion
        #region Show, Hide, Load
        public override void On_Load(object sender, EventArgs e)
        {
            OCB_DataAcqSet.LoadPage(Calleno.MMICommon.Paths.Res.RePath("Common\\AppData\\DataAcqSetting.xml"), true);
            OnResize(e);
        }

        public override void On_Show(object sender, ActionEventArgs e)
        {
            // Title
            PutTitleString(ResMap.Lookup("Fenu::Diagnostic::DataAcquistion"));
            //User Set
            OCB_DataAcqSet.RefreshEnabled = true;
            OCB_DataAcqSet.Focus();

        }
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            // Browser refresh runs only while the screen is visible.
            OCB_DataAcqSet.RefreshEnabled = false;
        }// On_Hide //

        #endregion
        #region OnResize
        protected override void OnResize(EventArgs e)
        {
            Rectangle rect = GetClientRect();
            // OnResize can run before InitComponent has created the browser, so the null check
            // skips the layout step in that case.
            if (OCB_DataAcqSet != null)
            {
                OCB_DataAcqSet.Location = new Point(rect.X, rect.Y);
                OCB_DataAcqSet.Size = new System.Drawing.Size(rect.Width, rect.Height);

            }
            base.OnResize(e);
        }
        #endregion
    }
}

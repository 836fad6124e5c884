/*
 * Hosts a data-acquisition settings page in an OCBrowser that fills the screen's client area.
 * InitComponent creates the browser once and loads the settings XML page, and OnResize keeps it
 * sized to the client rectangle. Refreshing of the browser runs only while the screen is shown.
 * The "DoDataAcqSet" action snapshots registry variable 4821 before editing, and the cancel and
 * exit actions write that snapshot back.
 */
namespace Oscillograph
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Calleno.MMICommon;
    using Calleno.MMICommon.LayoutUtil;
    using Calleno.MMICommon.Paths;
    using Calleno.OpenCNC;
    using Calleno.OpenCNC.Forms;

    public class Scr_DataAcq : ScreenBase
    {
        private OCBrowser OCB_DataAcqSet;
        /// <summary>
        /// Holds the snapshot taken when the screen opens; every slot receives the same registry
        /// value.
        /// </summary>
        private int[] OldRegistryValue = new int[12];

        public Scr_DataAcq()
        {
            this.SetPopupbase(true);
            InitializeComponent();
            // Setting ClientSize here raises a resize before the browser exists, which is why
            // OnResize checks for null.
            CreateScreen();
            PreLoad();
        }

        public override void SetChildFocus()
        {
            if (this.OCB_DataAcqSet != null)
            {
                this.OCB_DataAcqSet.Focus();
            }
        }

        public void SiblingPanelLearning(Panel LearnPanel)
        {
            this.Location = LearnPanel.Location;
            this.Size = LearnPanel.Size;
        }
        public void ParentPanelLearning(Panel LearnPanel)
        {
            this.Location = new Point(0, 0);
            this.Size= LearnPanel.Size;
        }

        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            switch(e.Action)
            {
                case "DoDataAcqSet":
                    this.DoShow(this);
                    // Each of the 12 slots is filled from the same variable, so all slots hold
                    // equal values.
                    for (int i = 0; i < this.OldRegistryValue.Length; i++)
                    {
                        this.OldRegistryValue[i] = Cnc.RegistryVar[4821];
                    }
                    this.BringToFront();
                    this.OCB_DataAcqSet.Focus();
                    break;

                case "DoDataAcqSetCancel":
                case "ExitDataAcqSet":
                    // Writes the same variable once per slot, so its final value is the one in the
                    // last slot.
                    for (int i = 0; i < this.OldRegistryValue.Length; i++)
                    {
                        Cnc.RegistryVar[4821] = this.OldRegistryValue[i];
                    }
                    break;

                // Does nothing, so whatever value was edited stays in the registry variable.
                case "DoDataAcqSetOk":
					break;
			}
		}

        public override void  On_Load(object sender, EventArgs e)
        {
            OCB_DataAcqSet.LoadPage(Res.RePath(@"Common\AppData\DataAcqSetting.xml"), true);
            // Fits the newly loaded page to the current client rectangle.
            OnResize(e);
        }

        public override void On_Show(object sender, ActionEventArgs e)
        {
            PutTitleString(Calleno.OpenCNC.ResMap.Lookup("Fenu::Diagnostic::DataAcquistion"));

            // Refreshing is switched on only while visible and is switched off again in On_Hide.
            this.OCB_DataAcqSet.RefreshEnabled = true;
            this.OCB_DataAcqSet.Focus();
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            this.OCB_DataAcqSet.RefreshEnabled = false;
        }

        #region Windows Form Designer Funtion
        public override void InitComponent()
        {
            // The isLoaded guard keeps the browser from being created and added to Controls a
            // second time.
            if (!isLoaded)
            {
		        // 	OCBrowser
                this.OCB_DataAcqSet = new OCBrowser();this.Controls.Add(this.OCB_DataAcqSet);
                this.OCB_DataAcqSet.HStretch = MMIConfig.LayoutHStretch;
                this.OCB_DataAcqSet.VStretch = MMIConfig.LayoutVStretch;
                this.OCB_DataAcqSet.Location = new Point(0, 0);
                this.OCB_DataAcqSet.Size = new Size(560, 320);
                this.OCB_DataAcqSet.RefreshEnabled = false;
                this.OCB_DataAcqSet.Text = "OCB_DataAcqSet";
                // On_Load is called with null arguments, so it must not rely on sender or e.
                this.On_Load(this, null);
                isLoaded = true;
            }
        }

        private void CreateScreen()
        {
            this.ClientSize = new Size(560, 320);
            this.ScreenName = "Scr_DataAcq";
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle ClientRect = GetClientRect();
            // The browser is null until InitComponent runs, and resize events can arrive before
            // then.
            if (OCB_DataAcqSet != null)
            {
                this.OCB_DataAcqSet.Location = new Point(ClientRect.X, ClientRect.Y);
                this.OCB_DataAcqSet.Size = new Size(ClientRect.Width, ClientRect.Height);
            }
            base.OnResize(e);
        }//OnReSize
        #endregion
    }
}

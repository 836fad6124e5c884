/*
 * Shows the canned-cycle selection menu and reports the action of the chosen entry through
 * DoCycleSelected. InitComponent builds the menu list once and sets its outline style from the
 * configured text. It then loads every CanCycleEntry.xml found under the resource paths. OnResize
 * keeps the menu sized to the client area.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;
using MI.OpenInstaller.Utility;
using System.IO;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class Scr_CycleMenu : ScreenBase
    {  
        public delegate void DoCycleSelectEventHandler(object sender, string ActionValue);
        public event DoCycleSelectEventHandler DoCycleSelected;
        /// <summary>
        /// Created in InitComponent; SetChildFocus, On_Show, SetRootFenu and FenuStep use it
        /// without a null check.
        /// </summary>
        private OBControl.FenuList m_CycleMenu; 

        public override void SetChildFocus()
        {
            m_CycleMenu.SetChildFocus();
        }

        public void SiblingPanelLearning(Panel LearnPanel)
        {
            Rectangle rc;
            rc = new Rectangle(
                LearnPanel.Location.X, LearnPanel.Location.Y, LearnPanel.Size.Width, LearnPanel.Size.Height);
            this.RectangleToClient(rc);
        }

        public void ParentPanelLearning(Panel LearnPanel)
        {
            Rectangle rc;
            rc = new Rectangle(
                0, 0, LearnPanel.Size.Width, LearnPanel.Size.Height);
            this.RectangleToClient(rc);
        }

        public override void ProcessAction(object sender, ActionEventArgs e)
        {
        }

        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {
        }

        public override void On_Load(object sender, EventArgs e)
        {
            // Sizes the menu to the current client rectangle once it has been added.
            OnResize(e);
        }

        public override void On_Show(object sender, ActionEventArgs e)
        {
            PutTitleString(ResMap.Lookup("MMI::CannedCycle::MenuTitle"));
            m_CycleMenu.SetMenuButtonFocus();
        }

        public Scr_CycleMenu()
        {
            CreateScreen();
            PreLoad();
        }

        private void CreateScreen()
        {
            ScreenName = "Scr_CycleMenu";
            CloseButtonVisible = false;
        }

        public override void InitComponent()
        {
            if (!this.isLoaded)
            {
                m_CycleMenu = new OBControl.FenuList();
                // Outline comes from the configured text: empty text gives 1, text that fails to
                // parse gives 0, and otherwise the parsed number is used.
                if (Init.m_CanCycle.m_outline.Length != 0)
                {
                    try
                    {
                        m_CycleMenu.Outline = MI.OpenInstaller.Utility.Utility.IntParse(Init.m_CanCycle.m_outline);
                    }
                    catch
                    {
                        m_CycleMenu.Outline = 0;
                    }
                }
                else
                {
                    m_CycleMenu.Outline = 1;
                }

                m_CycleMenu.Location = new Point(0, 0);
                m_CycleMenu.Size = new Size(this.Width, this.Height);
                m_CycleMenu.DoItemSelected += new OBControl.FenuList.DoItemSelectedEventHandler(m_CycleMenu_DoItemSelected);
                m_CycleMenu.BorderStyle = BorderStyle.Fixed3D;
                // CanCycleMain is the starting root; SetRootFenu can switch it later.
                m_CycleMenu.RootName = "CanCycleMain";
                m_CycleMenu.ForeColor = Color.Blue;
                m_CycleMenu.BackColor = Color.White;
                m_CycleMenu.Font = new Font(MMIConfig.DefAppFontType, 16 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
                // Walks the resource paths from last to first and loads every entry file that
                // exists, so the menus of later paths are loaded before those of earlier ones.
                for (int i = (Paths.Res.ListRes).Count - 1; i >= 0; i--)
                {
                    string strCycleFenu = Paths.Res.ListRes[i] + @"\Common\CanCycle\CanCycleEntry.xml";
                    if (File.Exists(strCycleFenu))
                    {
                        m_CycleMenu.LoadCycleMenu(strCycleFenu);
                    }
                }
                this.Controls.Add(m_CycleMenu);
                On_Load(this, null);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle rec = GetClientRect();
            // The null check covers resizes that happen before InitComponent creates the menu.
            if (m_CycleMenu != null)
            {
                m_CycleMenu.Location = new Point(rec.X, rec.Y);
                m_CycleMenu.Size = new Size(rec.Width, rec.Height);
            }
            base.OnResize(e);
        }

        void m_CycleMenu_DoItemSelected(object sender, OBControl.FenuList.SelectFenuArgs e)
        {
            // Forwards only the selected entry's action string; nothing happens if no handler is
            // subscribed.
            if (DoCycleSelected != null)
            {
                DoCycleSelected(this, e.szFenuAction);
            }
        }

        public void SetRootFenu(string FenuName)
        {
            m_CycleMenu.RootName = FenuName;
        }

        /// <summary>
        /// Returns the step count reported by the menu control.
        /// </summary>
        public int FenuStep
        {
            get
            {
                return m_CycleMenu.FenuStepCount;
            }
        }
    }
}

/*
 * Base popup screen that draws a one-pixel black frame and puts a blue title label and an "X"
 * close button across the top. GetClientRect reports the area left for content. Subclasses place
 * their content in that rectangle from their own OnResize, then call base so the title bar follows
 * the new width. Hiding the title bar changes the rectangle, so callers resize afterwards. The
 * close button raises the exit-screen event instead of closing a form directly.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class ScrPopupBase : ScreenBase
    {
        /// <summary>
        /// Black pen for the one-pixel frame drawn in OnPaint.
        /// </summary>
        Pen m_SelPen = new Pen(Color.Black);

        Button Btn_Close;
        Label Lab_Title;
        /// <summary>
        /// Chooses which rectangle GetClientRect returns; SetTitleBarVisible keeps it in step with
        /// the title and close-button visibility.
        /// </summary>
        bool m_bShowTitle = true;

        public ScrPopupBase()
        {
            CreateScreen();
        }

        private void CreateScreen()
        {
            Btn_Close = new System.Windows.Forms.Button();
            Lab_Title = new System.Windows.Forms.Label();

            // 
            // Btn_Close
            // 
            this.Btn_Close.TabIndex = 100;
            // Design coordinates are scaled through MMIRelay; OnResize later moves the button to
            // Width - 23, 2 in unscaled pixels.
            this.Btn_Close.Location = MMIRelay.Point(710, 0);
            this.Btn_Close.Size = MMIRelay.Size(20, 20);
            this.Btn_Close.Text = "X";
            this.Btn_Close.Click += new System.EventHandler(this.Btn_Close_Click);
            // 
            // Lab_Title
            // 
            this.Lab_Title.Location = MMIRelay.Point(2, 2);
            this.Lab_Title.Size = MMIRelay.Size(730, 20);
            this.Lab_Title.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.Lab_Title.BackColor = System.Drawing.Color.FromArgb(0, 128, 255);
            this.Lab_Title.ForeColor = System.Drawing.Color.Black;
            this.Lab_Title.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12 * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);

            // Scaled design client area of 724 by 410.
            this.ClientSize = MMIRelay.Size(728 - 4, 412 - 2); // 410+2        

            this.Controls.Add(Btn_Close);
            this.Controls.Add(Lab_Title);

        }

        public override Rectangle GetClientRect()
        {
            // Leaves a 2-pixel margin and, when the title is shown, the 20-pixel title band: a 730
            // by 412 popup gives 2, 23, 725, 385.
            if (m_bShowTitle)
                return new Rectangle(2, 23, this.Width - 5, this.Height - 27);
            else
                return new Rectangle(2, 3, this.Width - 5, this.Height - 7);
        }

        public void PutTitleString(string Title)
        {
            if (Lab_Title != null)
                Lab_Title.Text = Title;

            Lab_Title.TabStop = true;
      
        }

        public Color TitleForeColor
        {
            set
            {
                if (Lab_Title != null)
                    Lab_Title.ForeColor = value;
            }
        }

        public Color TitleBackColor
        {
            set
            {
                if (Lab_Title != null)
                    Lab_Title.BackColor = value;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            // The close button tracks the right edge: at Width 730 it sits at x 707.
            if (Btn_Close != null)
                Btn_Close.Location = new Point(this.Width - 23, 2);

            // The title band spans the full current width on every resize.
            if (Lab_Title != null)
                Lab_Title.Size = new Size(this.Width, 20);

            base.OnResize(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawRectangle(m_SelPen, 0, 0, this.Width - 2, this.Height - 2);
            base.OnPaint(e);
        }

        private void Btn_Close_Click(object sender, EventArgs e)
        {
            RaiseExitScreenEvent(sender);
        }

        public void SetTitleBarVisible(bool isShow)
        {
            // Only visibility and the flag change here; children keep their size until OnResize
            // runs again, as ScrPopupCustomXML does after calling this.
            this.Lab_Title.Visible = isShow;
            this.Btn_Close.Visible = isShow;
            m_bShowTitle = isShow;
        }



        public bool CloseButtonVisible
        {
            set { this.Btn_Close.Visible = value; }
        }

        #region ScreenBase 成員

        /// <summary>
        /// Key presses are ignored at this level; Scr_NewRow overrides this to react to Escape.
        /// </summary>
        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {

        }

        #endregion
    }


}

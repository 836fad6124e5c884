/*
 * Shows a service log text file read from a fixed path, together with a browser page loaded from
 * an XML layout. InitComponent creates the browser, the text view and a 300 ms timer once, guarded
 * by isLoaded, and then runs On_Load. On_Show starts the timer and browser refresh, and loads the
 * file at once when PLC SBit 98 reads 255; On_Hide stops both. On each tick the file is reloaded
 * if its last write time differs from the one recorded at the last load. The menu action
 * DoDipoleLog checks that the file exists before switching to this screen.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

using Calleno.OpenCNC;

using Calleno.MMICommon.Tools;
namespace Calleno.MMICommon
{
    public partial class Scr_DipoleLog : ScreenBase
    {
        /// <summary>
        /// Number of lines moved by one PageUp or PageDown press.
        /// </summary>
        const int m_LinesPerPage = 22;
        const string m_strServLogPath = "\\DiskC\\ServLOG.txt";

        #region  Components
        private OpenCNC.Forms.OCBrowser OCB_DipoleLog;
        private OpenCNC.Forms.OCText OCT_DipoleLog;

        #endregion
        private Timer tmr_300ms;
        DateTime m_szLastFileWriteTime;

        /// <summary>
        /// Takes the position and size of the given panel so the screen overlays it.
        /// </summary>
        public void SiblingPanelLearning(Panel LearnPanel)
        {
            Location = LearnPanel.Location;
            Size = LearnPanel.Size;
        }

        /// <summary>
        /// The screen is placed at the origin of the parent panel's client area, so only the size
        /// is copied.
        /// </summary>
        public void ParentPanelLearning(Panel LearnPanel)
        {
            Location = Tools.ReLayout.Point(0, 0);
            Size = LearnPanel.Size;
        }

        #region Methods
        public Scr_DipoleLog()
        {
            CreateScreen();
        }

        private void CreateScreen()
        {
            ClientSize = Tools.ReLayout.Size(724, 410);
            ScreenName = "Scr_DipoleLog";

            AddAction("DoDipoleLog", new DoActionHandler(DoDipoleLog));
        }
        #region Interface between Screen and PopUps

        public override void ScreenKeyDown(Object sender, KeyEventArgs e)
        {
            // Keys.Next is PageDown and Keys.Prior is PageUp, so PageDown passes false to
            // ChangePage.
            bool m_bPageUp = true;
            if (e.KeyCode == Keys.Next)
            {
                ChangePage(!m_bPageUp);
            }
            if (e.KeyCode == Keys.Prior)
            {
                ChangePage(m_bPageUp);
            }
        }

        #endregion

        #region Events
        public override void On_Load(object sender, EventArgs e)
        {
            // Any failure while loading the layout page is swallowed, leaving the screen without
            // its browser content.
            try
            {
                OCB_DipoleLog.LoadPage(Paths.Res.RePath("\\Common\\AppData\\DipoleLog.xml"), true);
                // Lays out the controls again now that the page is loaded, so the text view can
                // pick up its panel rectangle.
                OnResize(e);
            }
            catch
            {
            }
        }

        public override void On_Show(object sender, OpenCNC.Forms.ActionEventArgs e)
        {
            OCB_DipoleLog.RefreshEnabled = true;
            OCB_DipoleLog.Focus();
            tmr_300ms.Enabled = true;
            if (OpenCNC.Cnc.PLC.SBit[98] == 255)
            {
                OCT_DipoleLog.BringToFront();
                LoadOCTextFile();
            }
        }

        public override void On_Hide(object sender, OpenCNC.Forms.ActionEventArgs e)
        {
            tmr_300ms.Enabled = false;
            OCB_DipoleLog.RefreshEnabled = false;
        }

        public override void InitComponent()
        {
            if (!isLoaded)
            {
                OCB_DipoleLog = new Calleno.OpenCNC.Forms.OCBrowser();
                OCB_DipoleLog.HStretch = ReLayout.HStretch;
                OCB_DipoleLog.VStretch = ReLayout.VStretch;
                OCB_DipoleLog.Location = new Point(0, 0);
                OCB_DipoleLog.Size = new Size(this.Width, this.Height);
                OCB_DipoleLog.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
                OCB_DipoleLog.BackColor = Color.White;
                OCB_DipoleLog.RefreshEnabled = false;
                OCB_DipoleLog.Font = new Font(
                     MMIConfig.DefAppFontType,
                     12* (float)MMIConfig.ScreenStretch,
                     FontStyle.Regular);
                this.Controls.Add(OCB_DipoleLog);

                OCT_DipoleLog = new Calleno.OpenCNC.Forms.OCText();
                OCT_DipoleLog.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
                OCT_DipoleLog.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
                OCT_DipoleLog.Font = new System.Drawing.Font(
                    MMIConfig.DefAppFontType,
                    12F,
                    FontStyle.Regular);
                OCT_DipoleLog.Visible = true;
                OCT_DipoleLog.OpMode = OpenCNC.Forms.OCText.EOpMode.Browser;
                this.Controls.Add(OCT_DipoleLog);

                tmr_300ms = new Timer();
                tmr_300ms.Enabled = false;
                tmr_300ms.Interval = 300;
                tmr_300ms.Tick += new EventHandler(tmr_300ms_Tick);
                // Runs before isLoaded is set, so nothing in On_Load can rely on the screen
                // counting as loaded.
                On_Load(this, null);
                isLoaded = true;
            }
        }
        void tmr_300ms_Tick(object sender, EventArgs e)
        {
            // The timer can only tick once InitComponent has created the controls.
            if (OCB_DipoleLog == null) return;
            // The log is reloaded on any change in write time, whether or not the SBit 98
            // condition in On_Show held.
            if (IsLogChanged())
            {
                LoadOCTextFile();
            }
        }

        private void DoDipoleLog(object sender, EventArgs e)
        {
            const string NodeName = "DipoleLog";
            // The screen switch is blocked when the log file is missing, and a message is shown
            // instead.
            if (!File.Exists(m_strServLogPath))
            {
                ShowMessageBox.Show(ResMap.Lookup("DipoleLog::FileNotFound"));
                return;
            }
            RaiseChangeFenu(this, new HintEventArgs(NodeName));
            RaiseSwitchScreen(this, true);
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle Rect = GetClientRect();
            if (OCB_DipoleLog != null)
            {
                OCB_DipoleLog.Location = new Point(Rect.X, Rect.Y);
                OCB_DipoleLog.Size = new Size(Rect.Width, Rect.Height);
            }
            if (OCT_DipoleLog != null)
            {
                // The text view's rectangle comes from the "Pan_DipoleLog" panel in the layout XML
                // and is scaled by ReLayout.
                CustomApi.PanelRectangle rect = CustomApi.GetPanelRectangle(Paths.Res.RePath("\\Common\\AppData\\DipoleLog.xml"), "Pan_DipoleLog");
                if (rect.DataValid)
                {
                    OCT_DipoleLog.Location = ReLayout.Point(rect.Left, rect.Top);
                    OCT_DipoleLog.Size = ReLayout.Size(rect.Width, rect.Height);
                    OCT_DipoleLog.BorderStyle = rect.PanelBorder;
                }
                else
                {
                    // Fallback when the panel is missing or invalid. Example: with a 724x410
                    // client rect at the origin and ScreenStretch 1, the view goes to x = 482 - 30
                    // = 452 and y = 205 + 5 = 210. It keeps the full rect size.
                    OCT_DipoleLog.Location = new Point(Rect.X + Rect.Width * 2 / 3 - (int)(30*MMIConfig.ScreenStretch), Rect.Height / 2 + (int)(5 * MMIConfig.ScreenStretch));
                    OCT_DipoleLog.Size = new Size(Rect.Width, Rect.Height);
                    OCT_DipoleLog.BorderStyle = BorderStyle.Fixed3D; //default
                }
            }
            base.OnResize(e);
        }
        #endregion
        #region Helper
        /// <summary>
        /// Does nothing before InitComponent has finished. The text is cleared before loading and
        /// the view jumps to the last line, which shows the newest entries. The write time is
        /// recorded so the timer does not reload until the file changes again.
        /// </summary>
        private void LoadOCTextFile()
        {
            if (isLoaded)
            {
                OCT_DipoleLog.Text = "";
                OCT_DipoleLog.LoadFile(m_strServLogPath);
                OCT_DipoleLog.LineNo = OCT_DipoleLog.LineCount - 1;
                m_szLastFileWriteTime = GetLastFileWriteTime();
            }
        }

        private void ChangePage(bool bIsPageUp)
        {
            if (bIsPageUp)
            {
                if (OCT_DipoleLog.LineNo > m_LinesPerPage)
                {
                    OCT_DipoleLog.LineNo = OCT_DipoleLog.LineNo - m_LinesPerPage;
                }
                else
                {
                    OCT_DipoleLog.LineNo = 0;
                }
            }
            else
            {
                if (OCT_DipoleLog.LineCount-1 > OCT_DipoleLog.LineNo + m_LinesPerPage)
                {
                    OCT_DipoleLog.LineNo = OCT_DipoleLog.LineNo + m_LinesPerPage;
                }
                else
                {
                    OCT_DipoleLog.LineNo = OCT_DipoleLog.LineCount - 1;
                }
            }
        }
        /// <summary>
        /// Any difference counts as a change, including a write time earlier than the one recorded.
        /// </summary>
        bool IsLogChanged()
        {
            DateTime LastWriteTime = GetLastFileWriteTime();
            if (LastWriteTime == m_szLastFileWriteTime)
            {
                return false;
            }
            return true;
        }
        DateTime GetLastFileWriteTime()
        {
            FileInfo Info = new FileInfo(m_strServLogPath);
            return Info.LastWriteTime;
        }
        #endregion
        #endregion
    }
}

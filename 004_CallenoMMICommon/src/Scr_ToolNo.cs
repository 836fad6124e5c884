/*
 * Screen for editing a table of tool numbers kept in PLC R registers, drawn by an OCBrowser from
 * TableToolNo.xml. The table holds 30 entries per page over three pages. The page keys and the
 * DoShowToolNo action rebind each cell's caption and R register through UpdateToolNoData.
 * ReadInputLine stores input-line text in m_InputLineValue, clearing it for blocked fields while a
 * cycle runs or feed is held. The edit-request handler then checks that text is numeric before
 * writing it to the focused cell's Value.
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
    public class Scr_ToolNo : ScreenBase
    {
        /// <summary>
        /// Browser hosting the XML table; its refresh is on only while the screen is shown.
        /// </summary>
        private OCBrowser OCB_ToolNo;
        /// <summary>
        /// Enabled in On_Show and disabled in On_Hide.
        /// </summary>
        private System.Windows.Forms.Timer tmr_300ms;
        /// <summary>
        /// Current page, kept in the range 0 to 2 by the page keys.
        /// </summary>
        private int PageNo;
        /// <summary>
        /// Name of the browser component that last took focus; the edit handler builds the property
        /// key '&lt;name&gt;.Value' from it.
        /// </summary>
        string m_ToolNoFiledName = "";
        string m_ToolFieldName = "";
        /// <summary>
        /// Text handed over by ReadInputLine and consumed by the edit handler; empty means nothing
        /// to write.
        /// </summary>
        private string m_InputLineValue = "";

        public Scr_ToolNo()
            : base()
        {
            CreateScreen();

            this.PreLoad();
            // DoShowToolNo switches to this screen and rebinds the table for the current page.
            this.AddAction("DoShowToolNo", new DoActionHandler(this.DoShowMenuToolSet));
        }
        public override void SetChildFocus()
        {
            OCB_ToolNo.Focus();
        }
        #region ToolMill Component
        public override void ReadInputLine(String Value)
        {
            // 1.確認加工狀況 Feed holed? Cycle start?
            if (Machine.Status.isCycleStartOrFeedHold == true)
            {
                // During a running cycle or feed hold only the ToolWear and LengthWear names
                // accept input; any other name clears the stored value and shows the inhibit
                // message, so the edit handler writes nothing.
                switch (m_ToolFieldName)
                {
                    case "ToolWear":
                    case "LengthWear":
                        m_InputLineValue = Value;
                        break;
                    default:
                        m_InputLineValue = "";
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Tool4M::SetToolLengthInthibit"), ResMap.Lookup("MMI::Tool4M::Title"));
                        break;
                }
            }
            else
            {
                // With the machine idle, any field takes the text as given.
                m_InputLineValue = Value;
            }
        }
        // ***
        // ************
        // * Function: To local component do custom event handle.
        // * PGUP,PGDN,HELP
        // ************
        // ***
        public override void ScreenKeyDown(Object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // KeyCode ignores modifiers, so Shift+PageDown pages the same as PageDown.
            switch(e.KeyCode)
            {
                case System.Windows.Forms.Keys.Next:
                    PageNo++;
                    // Pages wrap: PageDown from page 2 returns to page 0, and PageUp from page 0
                    // goes to page 2.
                    if (PageNo >= 3)
                        PageNo = 0;
                    UpdateToolNoData(PageNo);
                    break;
                case System.Windows.Forms.Keys.Prior:
                    PageNo--;
                    if (PageNo < 0)
                        PageNo = 2;
                    UpdateToolNoData(PageNo);
                    break;
                case System.Windows.Forms.Keys.F9:
                    RaiseShowHelp(this, new CncHelpEventArgs("HelpMillTool.htm", ""));
                    break;
            }
        }
        #region Tool No
        // ***
        // ************
        // * To change a specific data to an input text, after user change value and
        // * press enter will render it as system state.
        // ************
        // ***
        private void OCB_ToolNo_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            // Marks the request handled here, whatever the checks below decide.
            e.bHandled = true;
            // The value used below is whatever m_InputLineValue holds after this read request.
            RaiseReadInputLine(this, this);

            m_InputLineValue = m_InputLineValue.Trim();
            // Check Data's format for this input field.
            try
            {
                // Used only as a numeric check: '12.5' passes and is stored as the trimmed string,
                // while '12a' throws and is cleared, so nothing is written.
                Convert.ToDouble(m_InputLineValue);
            }
            catch
            {
                m_InputLineValue = "";
            }
            // An empty value, from blank input, a failed check or a blocked field, leaves the cell
            // untouched.
            if (m_InputLineValue.Length != 0)
                OCB_ToolNo.ComponentProperty[m_ToolNoFiledName + ".Value"] = m_InputLineValue;
        }
        #endregion
        #region Base For ScreenLearning
        // ***
        // ************
        // * Function:  Basic screen infomation sentence, probably no more words
        // * must learning it, exept you will like to change something.
        // ************
        // ***
        private void CreateScreen()
        {
            this.ClientSize = ReLayout.Size(724, 410);

            // ***
            // ****************
            // * View ID in PlugIn HashTable for OperationFocus basis
            // ****************
            // ***
            this.ScreenName = "Scr_ToolMill";
        }
        #endregion Base For ScreenLearning
        protected override void OnResize(EventArgs e)
        {
            Rectangle CliRect = this.GetClientRect();
            // The browser fills the whole client area; it is null until InitComponent has run.
            if (OCB_ToolNo != null)
            {
                OCB_ToolNo.Location = new Point(CliRect.X, CliRect.Y);
                OCB_ToolNo.Size = new Size(CliRect.Width, CliRect.Height);
            }
            base.OnResize(e);
        }
        private void DoShowMenuToolSet(object sender, EventArgs e)
        {
            RaiseSwitchScreen(this, false);
            // Rebinding after the switch points the cells at the current page's registers.
            UpdateToolNoData(PageNo);
        }

        private void OCB_ToolNo_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            // Remembered for the next edit request.
            m_ToolNoFiledName = e.ComponentName;
        }

        /// <summary>
        /// Function : OCBrowse internal control event respond
        /// Once OCBrowser control check error will send an event to above layout.
        /// So if there is error message pop out for any reason don't want to display 
        /// it out, you can process as below.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OCB_ToolNo_OnErrorMessage(object sender, OCBrowser.ErrorMessageEventArgs e)
        {
            e.bHandled = true;
        }

        private void UpdateToolNoData(int PageNo)
        {
            try
            {
                int i, j;
                i = 1;
                while (i <= 10)
                {
                    // Each pass fills one row of all three columns, so a page holds 30 entries.
                    // The caption is the entry number and the cell is bound to register R(number +
                    // 102). On page 0, row 1 shows 1, 11 and 21, bound to R103, R113 and R123. On
                    // page 2, row 10 of column 3 shows 90, bound to R192.
                    j = PageNo * 30 + i;
                    OCB_ToolNo.ComponentProperty["ToolNoTable.lbl_FlowCol1[" + i.ToString() + "].Caption"] = j.ToString();
                    j = PageNo * 30 + 102 + i;
                    OCB_ToolNo.ComponentProperty["ToolNoTable.Inp_Col1[" + i.ToString() + "].InputStorage"] = "R" + j.ToString();        // 刀具號碼

                    j = PageNo * 30 + 10 + i;
                    OCB_ToolNo.ComponentProperty["ToolNoTable.lbl_FlowCol2[" + i.ToString() + "].Caption"] = j.ToString();
                    j = PageNo * 30 + 112 + i;
                    OCB_ToolNo.ComponentProperty["ToolNoTable.Inp_Col2[" + i.ToString() + "].InputStorage"] = "R" + j.ToString();

                    j = PageNo * 30 + 20 + i;
                    OCB_ToolNo.ComponentProperty["ToolNoTable.lbl_FlowCol3[" + i.ToString() + "].Caption"] = j.ToString();
                    j = PageNo * 30 + 122 + i;
                    OCB_ToolNo.ComponentProperty["ToolNoTable.Inp_Col3[" + i.ToString() + "].InputStorage"] = "R" + j.ToString();
                    i++;
                }
            }
            catch (Exception ex)
            {
                // Any failure setting a property is shown as a message and stops filling the
                // remaining cells.
                ShowMessageBox.Show(ex.Message);
            }
        }
        private enum InpFormat
        {
            prefix_mode = 0,
            prefix_axis = 1,
            nonPrefix = 2
        }
        #endregion ToolMill Component

        #region stretch

        public override void InitComponent()
        {
            // Components are built once; later calls do nothing while isLoaded is set.
            if (!isLoaded)
            {
                #region Create Screen
                this.OCB_ToolNo = new OCBrowser();
                this.tmr_300ms = new System.Windows.Forms.Timer();
                #endregion

                #region Initialize Components
                this.Controls.Add(this.OCB_ToolNo);
                // ***
                // ************
                // * OCB_ToolNo
                // * Handling Visual browse compoment event "OnFocusChanged"
                // ************
                // ***
                this.OCB_ToolNo.HStretch = ReLayout.HStretch;
                this.OCB_ToolNo.VStretch = ReLayout.VStretch;
                this.OCB_ToolNo.Location = new System.Drawing.Point(0, 0);
                this.OCB_ToolNo.Size = new System.Drawing.Size(this.Width, this.Height);
                this.OCB_ToolNo.BackColor = System.Drawing.Color.FromArgb(208, 208, 208);
                this.OCB_ToolNo.Visible = true;
                this.OCB_ToolNo.OnFocusChanged += new OCBrowser.BrowserEventHandler(this.OCB_ToolNo_OnFocusChanged);
                this.OCB_ToolNo.OnErrorMessage += new OCBrowser.ErrorMessageEventHandler(this.OCB_ToolNo_OnErrorMessage);
                this.OCB_ToolNo.OnRequestEdit += new OCBrowser.RequestEditEventHandler(this.OCB_ToolNo_OnRequestEdit);
                // Refresh stays off until On_Show turns it on.
                this.OCB_ToolNo.RefreshEnabled = false;

                // On_Load uses OCB_ToolNo, so it runs only after the browser exists.
                On_Load(this, null);
                #endregion
            }
        }
        #endregion stretch

    

        public override void On_Load(object sender, EventArgs e)
        {
            // The XML page defines the table layout; loading it resets the view to page 0 before
            // layout.
            string strXmlFilePath = Paths.Res.RePath("\\Common\\AppData\\TableToolNo.xml");
            OCB_ToolNo.LoadPage(strXmlFilePath, true);
            PageNo = 0;
            PageNo = 0;
            OnResize(e);
        }
        public override void On_Show(object sender, ActionEventArgs e)
        {
            tmr_300ms.Enabled = true;
            OCB_ToolNo.RefreshEnabled = true;
        }
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            tmr_300ms.Enabled = false;
            // Clears the hint line when leaving the screen.
            RaisePutHint(this, new HintEventArgs(""));
            OCB_ToolNo.RefreshEnabled = false;
        }   
    }
}

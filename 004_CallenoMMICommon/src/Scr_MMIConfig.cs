/*
 * Shows the in-memory configuration node list (MMIConfig.m_NodeInfo) in a browser page of ten
 * rows, and lets the operator edit a value or return it to its default. Browser focus events give
 * the 1-based row on the current page. Page number plus row give the list index that every edit,
 * default reset and redraw uses. Edits go through MMIConfig.ModifyNodeInfo, and defaults come back
 * by deleting nodes from the custom config file and reloading. UpdatePage has to run after any
 * list change or page switch so the grid, page label and focused-value label match the list.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    public class Scr_MMIConfig : ScreenBase
    {
        /// <summary>
        /// Grid rows per page; UpdatePage writes Lab_Item and Inp_Value rows numbered 1 to this
        /// value.
        /// </summary>
        private const int ROWS_InThisScreen = 10;
        /// <summary>
        /// 1-based row within the current page, set from the focused component name. Together with
        /// m_CurrentPage it gives list index (page - 1) * 10 + row - 1, e.g. page 2, row 3 gives
        /// 12.
        /// </summary>
        private int m_FocusRow = 1;
        /// <summary>
        /// 1-based page number, wrapped between 1 and m_TotalPage by the page keys.
        /// </summary>
        private int m_CurrentPage = 1;

        private string m_FocusedComponent;
        /// <summary>
        /// Row that was focused before the latest focus change, kept so its highlight can be
        /// cleared.
        /// </summary>
        private int m_OldRow;
        /// <summary>
        /// Page count, recomputed on each UpdatePage; Page Up and Page Down wrap against it.
        /// </summary>
        private int m_TotalPage;

        public OCBrowser OCB_MMIConfig;

        public Scr_MMIConfig()
        {
            CreateScreen();
        }
        public override void InitComponent()
        {
            // Runs only while isLoaded is false, so the browser is not created and its handlers
            // are not hooked a second time.
            if (!isLoaded)
            {
                OCB_MMIConfig = new OCBrowser();
                AddBrowserControlIntoScreen(OCB_MMIConfig);
                OCB_MMIConfig.HStretch = Tools.ReLayout.HStretch;
                OCB_MMIConfig.VStretch = Tools.ReLayout.VStretch;
                OCB_MMIConfig.Location = new Point(0, 0); 
                OCB_MMIConfig.Size = new Size(this.Width, this.Height); 
                OCB_MMIConfig.BorderStyle = BorderStyle.None;
                OCB_MMIConfig.RefreshEnabled = true;
                OCB_MMIConfig.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_MMIConfig_OnFocusChanged);
                OCB_MMIConfig.OnEditorClose += new OCBrowser.EditorCloseEventHandler(OCB_MMIConfig_OnEditorClose);
                // Loads the page and fills the grid once the browser exists.
                On_Load(this, null);
            }
        }
        private void CreateScreen()
        {
            ScreenName = "Scr_MMIConfig";
            // Actions are bound by name, so callers must use exactly these strings to reach the
            // handlers.
            AddAction("DoModifyValue", new DoActionHandler(DoModifyValue));
            AddAction("DoSetMakerDefault", new DoActionHandler(DoSetMakerDefault));
            AddAction("DoSetMakerDefaultAll", new DoActionHandler(DoSetMakerDefaultAll));
            AddAction("DoSetMMIConfig", new DoActionHandler(DoSetMMIConfig));
            AddAction("ExitSetMMIConfig", new DoActionHandler(ExitSetMMIConfig));
        }
        public override void On_Load(object sender, EventArgs e)
        {
            // Loading the XML replaces the page, so UpdatePage follows to refill the rows from the
            // node list.
            OCB_MMIConfig.LoadPage(Calleno.MMICommon.Paths.Res.RePath("\\Common\\AppData\\SetMMIConfig.xml"), true);
            UpdatePage();
        }
        public override void On_Show(object sender, ActionEventArgs e)
        {
            // Refresh is off while hidden and back on here; UpdatePage then picks up list changes
            // made while the screen was away.
            OCB_MMIConfig.RefreshEnabled = true;
            UpdatePage();
        }
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            OCB_MMIConfig.RefreshEnabled = false;
        }
        public override void SetChildFocus()
        {
            OCB_MMIConfig.Focus();
        }
        private void DoSetMMIConfig(object sender, EventArgs e)
        {
            RaiseSwitchScreen(this, false);
        }
        private void ExitSetMMIConfig(object sender, EventArgs e)
        {
            setScreenHide(this);
        }
        private void DoModifyValue(object sender, EventArgs e)
        {
            // An index at or past Count means the focused row is one of the hidden rows after the
            // last node, so nothing is edited.
            int Index = (m_CurrentPage - 1) * ROWS_InThisScreen + m_FocusRow - 1;
            if (Index >= MMIConfig.m_NodeInfo.Count)
            {
                return;
            }
            // The current value is offered in upper case as the starting text, and only OK passes
            // the typed value on.
            if (InputBox.Show(ResMap.Lookup("MMI::Parameter::InputNewValue"), 
                ResMap.Lookup("MMI::Parameter::MMITitle"), 
                MMIConfig.m_NodeInfo[Index].value.ToUpper()) == DialogResult.OK)
            {
                ModifyNodeValue(InputBox.InputValue);
            }
        }

        private void DoSetMakerDefault(object sender, EventArgs e)
        {
            int Index = (m_CurrentPage - 1) * ROWS_InThisScreen + m_FocusRow - 1;
            if (Index >= MMIConfig.m_NodeInfo.Count)
            {
                return;
            }
            string Path = "";
            // Nothing changes unless the operator confirms and a custom config file exists to
            // remove the override from.
            if (ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::SureToSetDefault"), 
                ResMap.Lookup("MMI::Parameter::MMITitle"), 
                MMI_MessageBox.InputButton.OKCancel) != DialogResult.OK)
            {
                return;
            }
            if (!File.Exists(MMIConfig.m_CustomCfgFile))
            {
                return;
            }
            Path = MMIConfig.m_NodeInfo[Index].path;
            // With the node removed from the custom file, GetSingleNodeInfoFromFiles reads the
            // value from the remaining files, and that value goes back into the in-memory list
            // before the redraw.
            MMIConfig.DeleteNode(MMIConfig.m_CustomCfgFile, Path);
            MMIConfig.ModifyNodeInfo(Path, MMIConfig.GetSingleNodeInfoFromFiles(Path).value);
            UpdatePage();
        }
        private void DoSetMakerDefaultAll(object sender, EventArgs e)
        {
            if (ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::SureToSetDefaultAll"),
                ResMap.Lookup("MMI::Parameter::MMITitle"),
                MMI_MessageBox.InputButton.OKCancel) != DialogResult.OK)
            {
                return;
            }

            if (!File.Exists(MMIConfig.m_CustomCfgFile))
            {
                return;
            }

            // Deletes the whole MMIConfig node from the custom file, then Init rebuilds the node
            // list from the files, so every entry loses its custom value at once.
            MMIConfig.DeleteNode(MMIConfig.m_CustomCfgFile, "MMIConfig");
            MMIConfig.Init();

            UpdatePage();
        }

        void OCB_MMIConfig_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            m_FocusedComponent = e.ComponentName;
            m_OldRow = m_FocusRow;
            try
            {
                int FirstIndex, LastIndex;
                // The row number is read between the first '[' and the last ']' of the component
                // name, e.g. MMIGrid.Inp_Value[4] gives row 4.
                FirstIndex = m_FocusedComponent.IndexOf("[") + 1;
                LastIndex = m_FocusedComponent.LastIndexOf("]");
                m_FocusRow = (Convert.ToInt32(m_FocusedComponent.Substring(FirstIndex, LastIndex - FirstIndex)));
            }
            catch
            {
                // A null name, or a name without a bracketed number, ends up here and falls back
                // to row 1.
                m_FocusRow = 1;
            }
            // The highlight moves before the label is rewritten, so both follow the new row.
            ChangedFocusColor(m_FocusRow, m_OldRow);
            
            // The label shows the focused row's text as the grid currently displays it, including
            // the system-default caption.
            OCB_MMIConfig.ComponentProperty["lbl_FocusedItemValue.Caption"] = 
                ResMap.Lookup("Browser::SetMMIConfig::Caption::lbl_value::value") +
                " : " + OCB_MMIConfig.ComponentValue["MMIGrid.Inp_Value[" + m_FocusRow + "]"].ToString();
        }
        void OCB_MMIConfig_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            string NewValue = OCB_MMIConfig.ComponentValue["MMIGrid.Inp_Value[" + m_FocusRow + "]"].ToString().Trim();
            // If the editor still holds the system-default caption, the value becomes empty.
            // ModifyNodeValue then stores nothing and only redraws the row.
            if (NewValue == ResMap.Lookup("Browser::SetMMIConfig::Caption::SystemDefault").Trim())
            {
                NewValue = "";
            }
            ModifyNodeValue(NewValue);
        }

        private void UpdatePage()
        {
            // Integer division gives ceil(Count / 10) pages, e.g. 25 nodes give 24 / 10 + 1 = 3.
            // An empty list still counts as 1 page because -1 / 10 truncates to 0.
            m_TotalPage = (MMIConfig.m_NodeInfo.Count - 1) / ROWS_InThisScreen + 1;
            OCB_MMIConfig.ComponentProperty["lbl_PageNo.Caption"] = m_CurrentPage.ToString() + " / " + m_TotalPage.ToString();
            for (int i = 0; i < ROWS_InThisScreen; ++i)
            {
                // 1-based list position shown in grid row i + 1 on the current page.
                int Index = i + 1 + (m_CurrentPage - 1) * ROWS_InThisScreen;
                try
                {
                    OCB_MMIConfig.ComponentProperty["MMIGrid.Lab_Item[" + (i + 1) + "].Visible"] = "true";
                    OCB_MMIConfig.ComponentProperty["MMIGrid.Inp_Value[" + (i + 1) + "].Visible"] = "true";

                    OCB_MMIConfig.ComponentProperty["MMIGrid.Lab_Item[" + (i + 1) + "].Caption"] = "STR::" + MMIConfig.m_NodeInfo[Index - 1].path;
                    // An empty stored value is shown as the system-default caption rather than as
                    // a blank cell.
                    if (MMIConfig.m_NodeInfo[Index - 1].value == "")
                    {
                        OCB_MMIConfig.ComponentValue["MMIGrid.Inp_Value[" + (i + 1) + "]"] = ResMap.Lookup("Browser::SetMMIConfig::Caption::SystemDefault");
                    }
                    else
                    {
                        OCB_MMIConfig.ComponentValue["MMIGrid.Inp_Value[" + (i + 1) + "]"] = MMIConfig.m_NodeInfo[Index - 1].value.ToUpper();
                    }
                }
                catch
                {
                    // Indexing past the last node lands here, so trailing rows on the last page
                    // are hidden instead of showing stale entries.
                    OCB_MMIConfig.ComponentProperty["MMIGrid.Lab_Item[" + (i + 1) + "].Visible"] = "false";
                    OCB_MMIConfig.ComponentProperty["MMIGrid.Inp_Value[" + (i + 1) + "].Visible"] = "false";
                }
            }

            OCB_MMIConfig.ComponentProperty["lbl_FocusedItemValue.Caption"] = 
                ResMap.Lookup("Browser::SetMMIConfig::Caption::lbl_value::value") +
                " : " + OCB_MMIConfig.ComponentValue["MMIGrid.Inp_Value[" + m_FocusRow + "]"].ToString();
        }
        private void ModifyNodeValue(string NewValue)
        {
            // Uses the page and row current at call time, so the edit goes to whichever row is
            // focused.
            int Index = (m_CurrentPage - 1) * ROWS_InThisScreen + m_FocusRow - 1;
            string[] TripPath = MMIConfig.m_NodeInfo[Index].path.Split('/');

            // An empty value leaves the node unchanged; the row and the focused-value label are
            // still rewritten from the stored value.
            if (NewValue.Length > 0)
            {
                MMIConfig.ModifyNodeInfo(MMIConfig.m_NodeInfo[Index].path, NewValue);
            }
            OCB_MMIConfig.ComponentValue["MMIGrid.Inp_Value[" + m_FocusRow + "]"] = MMIConfig.m_NodeInfo[Index].value.ToUpper();

            OCB_MMIConfig.ComponentProperty["lbl_FocusedItemValue.Caption"] =
                ResMap.Lookup("Browser::SetMMIConfig::Caption::lbl_value::value") +
                " : " + OCB_MMIConfig.ComponentValue["MMIGrid.Inp_Value[" + m_FocusRow + "]"].ToString();
        }

        private void ChangedFocusColor(int NewRow, int OldRow)
        {
            // The old row is reset before the new row is highlighted, so when both are the same
            // row the highlight wins.
            OCB_MMIConfig.ComponentProperty["MMIGrid.Lab_Item[" + OldRow + "].ForeColor"] = "255,255,0";
            OCB_MMIConfig.ComponentProperty["MMIGrid.Lab_Item[" + OldRow + "].BackColor"] = "50,50,50";

            OCB_MMIConfig.ComponentProperty["MMIGrid.Lab_Item[" + NewRow + "].ForeColor"] = "50,50,50";
            OCB_MMIConfig.ComponentProperty["MMIGrid.Lab_Item[" + NewRow + "].BackColor"] = "255,255,0";
        }
        public override void ScreenKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // The active panel sees the key first; the paging below still happens whatever that
            // panel does.
            if (ActivePanel != null)
            {
                ActivePanel.ScreenKeyDown(sender, e);
            }

            switch (e.KeyCode)
            {
                case Keys.Prior:
                    // Page Up from the first page wraps to the last, and Page Down from the last
                    // wraps to the first; the focused row number stays the same.
                    if (m_CurrentPage == 1)
                    {
                        m_CurrentPage = m_TotalPage;
                    }
                    else
                    {
                        --m_CurrentPage;
                    }
                    UpdatePage();
                    break;
                case Keys.Next:
                    if (m_CurrentPage == m_TotalPage)
                    {
                        m_CurrentPage = 1;
                    }
                    else
                    {
                        ++m_CurrentPage;
                    }
                    UpdatePage();
                    break;
            }
        }
    }
}

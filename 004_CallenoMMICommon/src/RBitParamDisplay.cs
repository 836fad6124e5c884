/*
 * Shows a group of 16-bit parameters one page of 16 rows at a time. Each row has a number, a
 * title, a hex value and 16 editable bit cells, and edited bits are written back to Cnc.Param.
 * Show sets the row count and lets the base class display. FillData paints the page starting at
 * m_nTopRow, then calls FillPageNo. JumpToParamNo and the page-number input move m_nTopRow and
 * repaint. Focus changes store the component name in m_FocusComponent, which UpdateBitCmt and
 * OnEditorClose parse for the row and bit.
 */
using System;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class RBitParamDisplay : ParamDisplayBase
    {
        public RBitParamDisplay(
            string xmlFile,
            OCBrowser OCB
        )
            : base(xmlFile, OCB)
        {
            // Sixteen columns, one per bit of a 16-bit value: FillData pads or trims to 16 digits
            // and OnEditorClose rebuilds the value from 16 cells.
            m_nRowsPerPage = 16;
            m_nColsPerPage = 16;
        }

        public override void Show()
        {
            // Set before base.Show so that paging and FillData use the group's current size.
            m_nTotalRows = ParamGroup.Paramsize;
            base.Show();

            this.m_OCB.Focus();
        }

        public override void FillData()
        {
            // Without a group or a spec nothing is painted and the page number is left as it was.
            if (ParamGroup == null || ParamSpec == null)
                return;

            try
            {
                for (int i = 1; i <= m_nRowsPerPage; i++)
                {
                    string row = i.ToString();
                    string component_No = string.Format("ParamGrid.Lab_ParamNo[{0}]", row);
                    string component_Title = string.Format("ParamGrid.Lab_ParamTitle[{0}]", row);
                    string component_Val = string.Format("ParamGrid.Lab_ParamVal[{0}]", row);
                    String component_Input;


                    //===== fill param # & title & value =====//

                    if (m_nTopRow + i <= m_nTotalRows)
                    {
                        // Screen row i maps to zero-based position m_nTopRow + i - 1 in the group,
                        // so top row 16 and i 1 give position 16. IndexArray turns that position
                        // into an index into ParamSpec.
                        int j = ParamGroup.IndexArray[m_nTopRow + i - 1];

                        int paramNo = ParamSpec[j].No;
                        int paramVal = Cnc.Param[paramNo];

                        m_OCB.ComponentProperty[component_No + ".Caption"] = ParamSpec[j].No.ToString();
                        m_OCB.ComponentProperty[component_Title + ".Caption"] = ParamGroup.GetParamTitle(ParamSpec[j]);
                        m_OCB.ComponentProperty[component_Val + ".Caption"] = "0x" + paramVal.ToString("X4");

                        //===== fill param val =====//
                        string tempString = Convert.ToString(paramVal, 2).PadLeft(16, '0');

                        // A negative value converts to 32 binary digits, and only the low 16 are
                        // kept. Character 0 is bit 15, so cell 1 shows the most significant bit;
                        // 0x0005 puts 1 in cells 14 and 16.
                        if (tempString.Length > m_nColsPerPage)
                        {
                            tempString = tempString.Substring(tempString.Length - 16, 16);
                        }

                        for (int k = 1; k <= m_nColsPerPage; k++)
                        {
                            component_Input = string.Format("ParamGrid.Inp_Param[{0}][{1}]", row, k.ToString());

                            m_OCB.ComponentProperty[component_Input + ".Value"] = tempString[k - 1].ToString();
                            m_OCB.ComponentProperty[component_Input + ".Enabled"] = "True";
                        }
                    }
                    else
                    {
                        // Rows past the end of the group are blanked and their bit cells disabled.
                        m_OCB.ComponentProperty[component_No + ".Caption"] = "";
                        m_OCB.ComponentProperty[component_Title + ".Caption"] = "";
                        m_OCB.ComponentProperty[component_Val + ".Caption"] = "";

                        for (int k = 1; k <= m_nColsPerPage; k++)
                        {
                            component_Input = string.Format("ParamGrid.Inp_Param[{0}][{1}]", row, k.ToString());

                            m_OCB.ComponentProperty[component_Input + ".Value"] = "";
                            m_OCB.ComponentProperty[component_Input + ".Enabled"] = "False";
                        }
                    }
                }

                // The comment is refreshed because the focused cell may now belong to a different
                // parameter.
                UpdateBitCmt();
            }
            catch
            {
                // Any failure while painting shows this message and skips FillPageNo.
                ShowMessageBox.Show("Error: SysParam => FillParamData");
                return;
            }

            FillPageNo();
        }

        public override void FillPageNo()
        {
            // Ceiling division: 40 rows at 16 per page gives 2 remainder 8, so 3 pages.
            int nPage = m_nTotalRows / m_nRowsPerPage;
            if (m_nTotalRows % m_nRowsPerPage != 0)
            { nPage++; }

            // Each page label is written only when its Visible property compares equal to TRUE.
            if (Tools.Str.Equ(m_OCB.ComponentProperty["lbl_TotalPageNumber.Visible"], "TRUE"))
            { m_OCB.ComponentProperty["lbl_TotalPageNumber.Caption"] = nPage.ToString(); }

            if (Tools.Str.Equ(m_OCB.ComponentProperty["Inp_ParamPageNo.Visible"], "TRUE"))
            {
                // The 1-based current page comes from the top row, so top row 32 gives page 3. The
                // input's range is set to 1 through the page count.
                m_OCB.ComponentValue["Inp_ParamPageNo"] = m_nTopRow / m_nRowsPerPage + 1;
                m_OCB.ComponentProperty["Inp_ParamPageNo.InputRange"] = "1~" + nPage.ToString();
            }
        }

        public override void JumpToParamNo(int paramNo) 
        {
            int k = -1, l = -1;

            // A parameter number not in the group leaves the page unchanged.
            if (ParamGroup.isParamExist(paramNo, ref k, ref l) == false)
            {
                return;
            }
            // k is used as a zero-based position: k 37 gives top row 32 and focus row 6. l is not
            // used.
            m_nTopRow = k / m_nRowsPerPage * m_nRowsPerPage;
            m_nFocusRow = k % m_nRowsPerPage + 1;

            SetGridFocusTo(m_nFocusRow, 1);

            FillData();
        }
        
        public override void OnFocusChanged(OCBrowser.BrowserEventArgs e)
        {
            m_FocusComponent = e.ComponentName;

            // Grid cell names carry bracketed indexes; a name without a bracket, such as the page
            // input, clears the bit comment.
            int index1 = m_FocusComponent.IndexOf("[");

            if (index1 < 0)
            {
                m_OCB.ComponentProperty["lbl_BitCmt.Caption"] = "";
            }
            else
            {
                UpdateBitCmt();
            }
        }

        public override bool OnRequestEdit()
        {
            // The page input is always editable; grid cells must pass base.OnRequestEdit.
            if (m_FocusComponent == "Inp_ParamPageNo")
            {
                return true;
            }
            if (base.OnRequestEdit() == false)
            {
                return false;
            }

            return true;
        }

        public override void OnEditorClose()
        {
            // An empty entry counts as cancelled, and the value saved before editing is put back.
            if (m_OCB.ComponentProperty[m_FocusComponent + ".Value"] == "")
            {
                m_OCB.ComponentProperty[m_FocusComponent + ".Value"] = m_OldValueBackup;
                return;
            }

            string str;
            int index1;
            int index2;
            int paramVal = 0;
            int paramNo;

            // The page number input has no row index; a closed edit there jumps to that page.
            if (m_FocusComponent == "Inp_ParamPageNo")
            {
                int page = Utility.IntParse(m_OCB.ComponentProperty["Inp_ParamPageNo.Value"]);
                // Page 3 gives top row 32, and FillData then repaints from there.
                m_nTopRow = (page - 1) * m_nRowsPerPage;
                FillData();
                return;
            }

            index1 = m_FocusComponent.IndexOf("[");
            index2 = m_FocusComponent.IndexOf("]");
            // The first bracket holds the 1-based row, so ParamGrid.Inp_Param[4][7] gives 4.
            str = m_FocusComponent.Substring((index1 + 1), (index2 - index1 - 1));

            try
            {
                // The parameter number is read back from the row's label, so it follows the page
                // FillData last painted.
                paramNo = Utility.IntParse(m_OCB.ComponentProperty[@"ParamGrid.Lab_ParamNo[" + str + "].Caption"]);

                for (int i = 1; i <= 16; i++)
                {
                    int bitVal = Utility.IntParse(m_OCB.ComponentProperty[@"ParamGrid.Inp_Param[" + str + "][" + i.ToString() + "].Value"]);

                    // Cell i supplies bit 16 - i: cell 1 adds 0x8000 and cell 16 adds 1, matching
                    // the order FillData paints.
                    paramVal += (bitVal << (16 - i));
                }

                // The hex label is then refreshed from Cnc.Param as read back, not from paramVal.
                Cnc.Param[paramNo] = paramVal;
                m_OCB.ComponentProperty[@"ParamGrid.Lab_ParamVal[" + str + "].Caption"] = "0x" + Cnc.Param[paramNo].ToString("X4");

            }
            catch
            {
                // A failed parse before the write leaves Cnc.Param unchanged and restores the
                // edited cell's old value.
                m_OCB.ComponentProperty[m_FocusComponent + ".Value"] = m_OldValueBackup;
            }
        }

        protected override void SetGridFocusTo(int row, int col)
        {
            // Only the row goes into the component name; col is not used.
            m_OCB.SetFocusTo(string.Format("ParamGrid.Inp_Param[{0}]", row.ToString()));
            return;
        }

        private void UpdateBitCmt()
        {
            // A cell name has two bracket pairs: the 1-based row in the first and the 1-based
            // column in the last.
            if (m_FocusComponent.Length > 0 && m_FocusComponent.IndexOf("[") >= 0)
            {
                int index1 = m_FocusComponent.IndexOf("[");
                int index2 = m_FocusComponent.IndexOf("]");
                int index3 = m_FocusComponent.LastIndexOf("[");
                int index4 = m_FocusComponent.LastIndexOf("]");

                int row = Utility.FastIntParse(m_FocusComponent.Substring((index1 + 1), (index2 - index1 - 1)));
                // Made zero-based so that 15 - col is the bit number: column 1 maps to bit 15 and
                // column 16 to bit 0.
                int col = Utility.FastIntParse(m_FocusComponent.Substring((index3 + 1), (index4 - index3 - 1))) - 1;

                int paramNum = Utility.FastIntParse(m_OCB.ComponentProperty["ParamGrid.Lab_ParamNo[" + row.ToString() + "].Caption"]);

                string key = "R";                                   // Resource Cmt Control Key

                // Parameters 3401 to 3420 are offset by 3320 and all others by 2620. So 3405 gives
                // key R85, and with column 1 focused the lookup is MLCRBitCmt::R85.15.
                if (paramNum <= 3420 && paramNum >= 3401)
                    key += (paramNum - 3320).ToString();
                else
                    key += (paramNum - 2620).ToString();

                m_OCB.ComponentProperty["lbl_BitCmt.Caption"] = ResMap.Lookup("MLCRBitCmt::" + key + "." + (15 - col).ToString());
            }
        }
    }
}

/*
 * Shows one parameter group as a paged grid in which rows are parameters and columns are axes.
 * Every cell, title and header is written through named OCBrowser components. Show takes the row
 * count from ParamInfo, and FillData refreshes the visible page starting at m_nTopRow and
 * m_nTopCol. Arrow keys, JumpToParamNo and OnFocusChanged move a one-based focus within the page,
 * and only column moves page the grid and refill it. FillData, JumpToParamNo and OnKeyDown return
 * early once m_bDataValid is false.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using CustomApi = Calleno.MMICommon.CustomApi;

namespace Calleno.MMICommon
{
    public class AxesParamDisplay : ParamDisplayBase
    {
        /// <summary>
        /// Axis names indexed by column position. JumpToParamNo searches this list to find which
        /// column page holds an axis, and UpdateAxisLabel uses it as the header when a column has
        /// no title.
        /// </summary>
        private List<string> m_supportAxesName = Machine.Axis.SupportAxesName;

        public AxesParamDisplay(string xmlFile, OCBrowser OCB)
            : base(xmlFile, OCB)
        {
            //Grid Attribute --> m_nRowsPerPage
            string sValue = CustomApi.GetXmlAttributeValue(xmlFile, "Grid", "Repeat");
            // With no Repeat attribute, m_nRowsPerPage keeps the value it already had.
            if (sValue.Length > 0) m_nRowsPerPage = Utility.IntParse(sValue);

            //*****axis*****
            m_nColsPerPage = 3;
            // This is only a starting count; FillData replaces it with ParamInfo.ColSize.
            m_nTotalCols = Machine.Axis.CountOfVisible;
        }

        public override void Show()
        {
            //ParamInfo --> m_nTotalRows
            if (ParamInfo == null)
            {
                // Marks the grid unusable, so FillData, JumpToParamNo and OnKeyDown return without
                // touching ParamInfo.
                m_bDataValid = false;
            }
            else
            {
                m_nTotalRows = ParamInfo.RowSize;
            }
            base.Show();
        }

        public override void FillData()
        {
            if (!m_bDataValid)
            {
                ShowMessageBox.Show(ParamGroup.GroupName + " " +
                    ResMap.Lookup("MMI::Parameter::ParamGroupLoadFail"));
                return;
            }
            // The column count is read from the loaded table on every fill, so header and cell
            // bounds follow ParamInfo rather than the visible axis count.
            m_nTotalCols = ParamInfo.ColSize;

            UpdateAxisLabel();
            try
            {
                // Every on-page row is rewritten, including rows past m_nTotalRows, which
                // UpdateTitleOfRow and UpdateColComponentOfRow blank out.
                for (int i = 1; i <= m_nRowsPerPage; i++)
                {
                    UpdateTitleOfRow(i);
                    UpdateColComponentOfRow(i);
                }
            }
            catch
            {
                // An exception while filling leaves the page partly written and only reports this
                // message.
                ShowMessageBox.Show("Error: SysParam => FillParamData");
            }
        }

        public override void JumpToParamNo(int paramNo)
        {
            if (!m_bDataValid) return;

            int row = -1, col = -1;
            // If the parameter is not found, focus and page stay unchanged.
            if (!ParamGroup.isParamExist(paramNo, ref row, ref col)) return;
            if ((!Machine.Axis.isEnable(col)) || (!Machine.Axis.isVisible(col)))
            {
                // At Axes 4, 4th axis doesn't exist.
                ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::AxisNotOpen"));
                return;
            }
            // Rows are paged by integer division. With row 13 and 10 rows per page, the top row
            // becomes 10 and the focus row 4, and the cell later read is ParamInfo row 10 + 4 - 1
            // = 13.
            m_nTopRow = row / m_nRowsPerPage * m_nRowsPerPage;
            m_nFocusRow = row % m_nRowsPerPage + 1;

            // Column paging uses the axis's position in the supported-name list, not col itself.
            // Position 4 with 3 columns per page gives top column 3 and focus column 2. If no name
            // matches, the column focus stays as it was.
            for (int i = 0; i < m_supportAxesName.Count; i++)
            {
                if (Machine.Axis.GetName(col) == m_supportAxesName[i])
                {
                    m_nTopCol = i / m_nColsPerPage * m_nColsPerPage;
                    m_nFocusCol = i % m_nColsPerPage + 1;
                    break;
                }
            }
            SetGridFocusTo(m_nFocusRow, m_nFocusCol);
            FillData();
            // Switches the function-key bar to ErrorCompensation unless it is already showing.
            if (!CustomApi.Fbr_FunctionKey.ActiveFenu.Equals("ErrorCompensation"))
                CustomApi.Fbr_FunctionKey.LinkTo("ErrorCompensation");
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            if (!m_bDataValid) return;
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down
             || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
            {
                // Arrow keys are marked handled here, and base.OnKeyDown still runs for every key.
                e.Handled = true;
                switch (e.KeyCode)
                {
                    case Keys.Up:
                        // Up wraps inside the current page and never changes m_nTopRow. With 23
                        // rows, 10 per page and top row 20, moving up from row 1 lands on 10; that
                        // is past the end, so it becomes 23 % 10 = 3.
                        if (m_nFocusRow > 0)
                        {
                            m_nFocusRow--;
                            if (m_nFocusRow == 0)
                            {
                                m_nFocusRow = m_nRowsPerPage;
                                if (m_nTopRow + m_nFocusRow > m_nTotalRows)
                                {
                                    m_nFocusRow = m_nTotalRows % m_nRowsPerPage;
                                }
                            }
                        }
                        break;

                    case Keys.Down:
                        // Down wraps to row 1 past the page end or the last row. With top row 20
                        // and 23 rows, moving down from 3 gives 4, and 20 + 4 > 23 sends it back
                        // to 1.
                        m_nFocusRow++;
                        if ((m_nFocusRow > m_nRowsPerPage)
                         || (m_nTopRow + m_nFocusRow > m_nTotalRows))
                        {
                            m_nFocusRow = 1;
                        }
                        break;

                    case Keys.Left:
                        if (m_nFocusCol > 0)
                        {
                            m_nFocusCol--;
                            if (m_nFocusCol == 0)
                            {
                                // At the first column of the first page the focus stays on column
                                // 1; otherwise the previous page opens with focus on its last
                                // column.
                                if (m_nTopCol == 0)
                                {
                                    m_nFocusCol = 1;
                                }
                                else
                                {
                                    m_nTopCol -= m_nColsPerPage;
                                    m_nFocusCol = m_nColsPerPage;
                                    SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                                    FillData();
                                }
                            }
                        }
                        break;

                    case Keys.Right:
                        // Focus moves only while a column remains to the right. With 5 columns, 3
                        // per page, top 0 and focus 3, the test 3 < 5 passes and focus becomes 4.
                        // Since 0 + 3 < 5, the page then shifts to top column 3 with focus 1.
                        if (m_nTopCol + m_nFocusCol < m_nTotalCols)
                        {
                            m_nFocusCol++;
                            if (m_nFocusCol > m_nColsPerPage)
                            {
                                if (m_nTopCol + m_nColsPerPage >= m_nTotalCols)
                                {
                                    m_nFocusCol = m_nColsPerPage;
                                }
                                else
                                {
                                    m_nTopCol += m_nColsPerPage;
                                    m_nFocusCol = 1;
                                    SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                                    FillData();
                                }
                            }
                        }
                        break;
                }
                // Applied after every arrow key, so the browser focus matches the updated counters
                // even when no page change occurred.
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
            }
            base.OnKeyDown(e);
        }

        public override void OnFocusChanged(OCBrowser.BrowserEventArgs e)
        {
            m_FocusComponent = e.ComponentName;
            // Names look like ParamGrid.Inp_AxisParam_2[5]: the text inside the brackets gives row
            // 5, and the single character before "[" gives column 2. Only one-digit columns parse,
            // which covers the three columns built here. A name without "[" only updates
            // m_FocusComponent.
            int nindex = m_FocusComponent.IndexOf("[");
            if (nindex < 0) return;
            int focusRow = Utility.FastIntParse(m_FocusComponent.Substring(nindex + 1, 
                        m_FocusComponent.Length - nindex - 2));
            int focusCol = Utility.FastIntParse(m_FocusComponent.Substring(nindex - 1, 1));
            // A focused cell past the last row or column is not adopted, so the counters keep
            // pointing at real data.
            if (m_nTopRow + focusRow <= m_nTotalRows
             && m_nFocusRow != focusRow)
            {
                m_nFocusRow = focusRow;
            }
            if (m_nTopCol + focusCol <= m_nTotalCols
             && m_nFocusCol != focusCol)
            {
                m_nFocusCol = focusCol;
            }
        }

        protected override void SetGridFocusTo(int row, int col)
        {
            // Builds the same name format that OnFocusChanged parses.
            m_OCB.SetFocusTo("ParamGrid.Inp_AxisParam_" + col.ToString()
                                         + "[" + row.ToString() + "]");
        }
        private void UpdateTitleOfRow(int nRowIndex)
        {
            int rowPosition = m_nTopRow + nRowIndex;
            string compTittle = "ParamGrid.Lab_ParamTitle[" + nRowIndex + "]";
            string compNo = "ParamGrid.Lab_ParamNo[" + nRowIndex + "]";
            string no = "";
            string title = "";
            // Rows beyond m_nTotalRows get empty captions. Titles and descriptions come from
            // column 0 of ParamInfo, and null strings become empty.
            if (rowPosition <= m_nTotalRows)
            {
                if (ParamInfo[0, rowPosition - 1].Title != null)
                    title = ParamInfo[0, rowPosition - 1].Title;
                if (ParamInfo[0, rowPosition - 1].Description != null)
                    no = ParamInfo[0, rowPosition - 1].Description;
            }
            m_OCB.ComponentProperty[compNo + ".Caption"] = title;
            m_OCB.ComponentProperty[compTittle + ".Caption"] = no;
        }
        private void UpdateColComponentOfRow(int nRowIndex)
        {
            int rowPosition = m_nTopRow + nRowIndex;
            for (int i = 1; i <= m_nColsPerPage; i++)
            {
                int colPosition = m_nTopCol + i;
                string compName = "ParamGrid.Inp_AxisParam_" + i + "[" + nRowIndex + "]";
                string range = "";
                string data = "";
                string format = "Long";
                string enable = "False";
                string inputable = "True";
                string foreColor = "255,255,255";
                // Cells outside the data keep these defaults: empty, disabled, white text and Long
                // format.
                if ((rowPosition <= m_nTotalRows) && (colPosition <= m_nTotalCols))
                {
                    enable = "True";
                    // A null Range is shown as read-only "---" text in String format.
                    if (ParamInfo[colPosition - 1, rowPosition - 1].Range != null)
                    {
                        range = ParamInfo[colPosition - 1, rowPosition - 1].Range;
                        data = ParamInfo[colPosition - 1, rowPosition - 1].Value.ToString();

                        // Set to Hex Decimal if Range contains 'H'
                        bool bHexDecimal = range.ToUpper().IndexOf("H") >= 0;
                        if (bHexDecimal)
                        {
                            format = "Long:4H";
                            data = ParamInfo[colPosition - 1, rowPosition - 1].Value.ToString("X4");
                        }

                        // Read-only parameters stay enabled but cannot be edited, and are drawn in
                        // yellow.
                        if (ParamInfo[colPosition - 1, rowPosition - 1].Property == EParamProperty.ReadOnly)
                        {
                            inputable = "False";
                            foreColor = "255,255,0";
                        }
                    }
                    else
                    {
                        inputable = "False";
                        format = "String";
                        data = "---"; // For Axis disable
                    }
                }

                // All six properties are written for every cell, so values left from the previous
                // page are overwritten.
                m_OCB.ComponentProperty[compName + ".InputRange"] = range;
                m_OCB.ComponentProperty[compName + ".InputFormat"] = format;
                m_OCB.ComponentProperty[compName + ".Value"] = data;
                m_OCB.ComponentProperty[compName + ".Enabled"] = enable;
                m_OCB.ComponentProperty[compName + ".Inputable"] = inputable;
                m_OCB.ComponentProperty[compName + ".ForeColor"] = foreColor;
            }
        }
        private void UpdateAxisLabel()
        {
            // The previous marker shows whenever columns exist to the left. The next marker shows
            // while columns remain past this page: top 0 with 3 per page and 5 columns shows it,
            // and top 3 hides it.
            if (m_nTopCol == 0)
            {
                m_OCB.ComponentProperty["Lab_AxisPrev.Visible"] = "False";
            }
            else
            {
                m_OCB.ComponentProperty["Lab_AxisPrev.Visible"] = "True";
            }

            if ((m_nTopCol + m_nColsPerPage) >= m_nTotalCols)
            {
                m_OCB.ComponentProperty["Lab_AxisNext.Visible"] = "False";
            }
            else
            {
                m_OCB.ComponentProperty["Lab_AxisNext.Visible"] = "True";
            }
            for (int i = 1; i <= m_nColsPerPage; i++)
            {
                string axisTitle = "Lab_AxisHead_" + i + ".Caption";
                int colPosition = m_nTopCol + i;
                // Headers past the last column are cleared, and a column with a null title falls
                // back to the supported axis name at the same index.
                if (colPosition <= m_nTotalCols)
                {
                    string title = ParamInfo.GetColumnTitle(colPosition - 1);
                    if (title == null)
                    {
                        title = m_supportAxesName[colPosition - 1];
                    }
                    m_OCB.ComponentProperty[axisTitle] = title;
                }
                else
                {
                    m_OCB.ComponentProperty[axisTitle] = "";
                }
            }
        }
    }
}

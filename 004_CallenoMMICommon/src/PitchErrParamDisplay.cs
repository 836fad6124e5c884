/*
 * Shows pitch-error compensation parameters in a paged browser grid. Each page holds three axis
 * blocks, and each block has two rows (positive, then negative) of ten compensation points. Each
 * axis scrolls its points on its own through m_nAxisTopCol. Key handling, browser focus events,
 * jumps and paging all share the page state: m_nTopRow, 1-based m_nFocusRow and m_nFocusCol, and
 * the 0-based m_nFocusAxisIndex. After changing that state they call SetGridFocusTo to move
 * browser focus, then UpdateAxisData or FillData to rebind captions and input storages. Show
 * clears m_bDataValid when the parameter group has no index lists, and most handlers then return
 * early.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using OCBrowser = Calleno.OpenCNC.Forms.OCBrowser;
using TableParamData = Calleno.OpenCNC.Cnc.TableParamData;
using ParamSpecList = Calleno.OpenCNC.ParamSpecList;
using Cnc = Calleno.OpenCNC.Cnc;
using ResMap = Calleno.OpenCNC.ResMap;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Axis pitch error comp parameter display.
    /// </summary>
    public class PitchErrParamDisplay : ParamDisplayBase
    {
        #region Variable Declaration

        /// <summary>
        /// Zero-based position in m_supportAxesName of the focused axis, derived as ((m_nTopRow +
        /// m_nFocusRow + 1) / m_nRowsPerAxis) - 1; for example top row 6 and focus row 3 give (10 /
        /// 2) - 1 = 4.
        /// </summary>
        private int m_nFocusAxisIndex;
        /// <summary>
        /// Each axis takes one positive row and one negative row; the odd/even arithmetic in
        /// SetGridFocusTo and OnFocusChanged assumes this value is 2.
        /// </summary>
        private int m_nRowsPerAxis;
        private int m_nAxesPerPage;
        /// <summary>
        /// Per axis, the zero-based number of the first compensation point shown; it only moves in
        /// steps of m_nColsPerPage, so it stays 0, 10, 20 and so on.
        /// </summary>
        private int[] m_nAxisTopCol;
        /// <summary>
        /// Per axis, the number of compensation points, which bounds right-arrow movement, paging
        /// forward and cell binding; the constructor sets every entry to 100.
        /// </summary>
        private int[] m_nAxisTotalCols;
        /// <summary>
        /// Axis names this display lays out; its count sizes both per-axis arrays and m_nTotalRows,
        /// and positions in it are the axis indexes used throughout.
        /// </summary>
        private List<string> m_supportAxesName = Machine.Axis.SupportAxesName;

        #endregion Variable Declaration

        #region Constructor/Destructor

        /// <summary>
        /// Constructor for PitchErrParamDisplay
        /// </summary>
        public PitchErrParamDisplay(string xmlFile, OCBrowser OCB) : base(xmlFile, OCB)
        {
            m_nFocusAxisIndex = 0;
            m_nRowsPerAxis = 2;
            m_nAxesPerPage = 3;
            // Six grid rows per page, so a page change always moves m_nTopRow by six.
            m_nRowsPerPage = m_nRowsPerAxis * m_nAxesPerPage;
            m_nColsPerPage = 10;
            // For example, five axes give 10 rows: page one shows three axis blocks, and page two
            // shows two blocks plus one blanked block.
            m_nTotalRows = m_supportAxesName.Count * m_nRowsPerAxis;
            m_nAxisTopCol = new int[m_supportAxesName.Count];
            m_nAxisTotalCols = new int[m_supportAxesName.Count];
            for (int i = 0; i < m_supportAxesName.Count; ++i)
            {
                m_nAxisTopCol[i] = 0;
                m_nAxisTotalCols[i] = 100;
            }
        }

        #endregion Constructor/Destructor

        #region Public Function

        /// <summary>
        /// An empty IndexArray2D marks the data invalid before the base shows the screen, so
        /// FillData reports a load failure and the handlers below do nothing.
        /// </summary>
        public override void Show()
        {
            // No data to display
            if (ParamGroup.IndexArray2D.Count == 0)
            {
                m_bDataValid = false;
            }

            base.Show();
        }

        public override void FillData()
        {
            if (!m_bDataValid)
            {
                ShowMessageBox.Show(ParamGroup.GroupName + " " + ResMap.Lookup("MMI::Parameter::ParamGroupLoadFail"));
                return;
            }

            // Gets the first axis on the current page from the top row; for example top row 6 is
            // page 1, giving axis 3. The loop then passes the 1-based indexes 4, 5 and 6 to
            // UpdateAxisData, which maps them to blocks 1 to 3 and blanks any index past the axis
            // count.
            int topAxisIndex = (m_nTopRow / m_nRowsPerPage) * m_nAxesPerPage;
            for (int i = 1; i <= m_nAxesPerPage; ++i)
            {
                UpdateAxisData(topAxisIndex + i);
            }
        }

        /// <summary>
        /// Jump focus to first param.
        /// </summary>
        public override void JumpToFirstParam()
        {
            if (!m_bDataValid)
                return;

            // Resets the focused axis and every axis's point scroll, so all axes show points 1 to
            // 10 again before the base moves focus.
            m_nFocusAxisIndex = 0;
            for (int i = 0; i < m_supportAxesName.Count; ++i)
            {
                m_nAxisTopCol[i] = 0;
            }
            base.JumpToFirstParam();
        }

        public override void JumpToParamNo(int paramNo)
        {
            if (!m_bDataValid)
                return;

            // isParamExist reports where the parameter sits in the group's layout. Its row divided
            // by two gives the axis, row parity gives the positive or negative row, and col gives
            // the zero-based point.
            int row = -1, col = -1;
            if (!ParamGroup.isParamExist(paramNo, ref row, ref col))
                return;

            // Refuses the jump with a message when that axis is disabled or hidden.
            int axisIndex = row / m_nRowsPerAxis;
            if (!Machine.Axis.isEnable(axisIndex) || !Machine.Axis.isVisible(axisIndex))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::AxisNotOpen"));
                return;
            }

            // Finds the axis's position i in m_supportAxesName by name, then derives the page and
            // the focus. For example, i = 4 and row 5 give top row (4 / 3) * 6 = 6, focus row (1 *
            // 2) + 1 + 1 = 4, and focus axis ((6 + 4 + 1) / 2) - 1 = 4. If no name matches, the
            // previous focus is kept.
            for (int i = 0; i < m_supportAxesName.Count; ++i)
            {
                if (Machine.Axis.GetName(axisIndex) == m_supportAxesName[i])
                {
                    m_nTopRow = (i / m_nAxesPerPage) * m_nRowsPerPage;
                    m_nFocusRow = ((i % m_nAxesPerPage) * m_nRowsPerAxis) + (row % 2) + 1;
                    m_nFocusAxisIndex = ((m_nTopRow + m_nFocusRow + 1) / m_nRowsPerAxis) - 1;
                    break;
                }
            }

            // Scrolls the axis to the group of ten that holds the point; for example col 37 gives
            // top column 30 and focus column 8.
            m_nAxisTopCol[m_nFocusAxisIndex] = (col / m_nColsPerPage) * m_nColsPerPage;
            m_nFocusCol = (col % m_nColsPerPage) + 1;
            // Focus is set first, then the whole page is rebound, and then the function-key menu
            // is switched to "PitchTable" when it is not already active.
            SetGridFocusTo(m_nFocusRow, m_nFocusCol);
            FillData();
            if (!CustomApi.Fbr_FunctionKey.ActiveFenu.Equals("PitchTable"))
                CustomApi.Fbr_FunctionKey.LinkTo("PitchTable");
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            if (!m_bDataValid)
                return;

            // Only arrow keys are handled here and marked handled; every key, arrows included, is
            // still passed on to the base afterwards.
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down ||
                e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
            {
                e.Handled = true;

                switch (e.KeyCode)
                {
                    case Keys.Up:
                        // Moving up from row 1 wraps to the last row of the page. On a partial
                        // last page it wraps to m_nTotalRows % m_nRowsPerPage; with 10 rows and
                        // top row 6 that is row 4.
                        if (m_nFocusRow > 0)
                        {
                            --m_nFocusRow;
                            if (m_nFocusRow == 0)
                            {
                                m_nFocusRow = m_nRowsPerPage;
                                if ((m_nTopRow + m_nFocusRow) > m_nTotalRows)
                                    m_nFocusRow = m_nTotalRows % m_nRowsPerPage;
                            }
                            m_nFocusAxisIndex = ((m_nTopRow + m_nFocusRow + 1) / m_nRowsPerAxis) - 1;
                        }
                        break;
                    case Keys.Down:
                        // Moving down wraps to row 1 when it passes the page end or the last
                        // existing row.
                        ++m_nFocusRow;
                        if (m_nFocusRow > m_nRowsPerPage || ((m_nTopRow + m_nFocusRow) > m_nTotalRows))
                            m_nFocusRow = 1;
                        m_nFocusAxisIndex = ((m_nTopRow + m_nFocusRow + 1) / m_nRowsPerAxis) - 1;
                        break;
                    case Keys.Left:
                        // Left at column 1 stays put on the first group of ten. Otherwise it
                        // scrolls only the focused axis back ten points, lands on column 10, and
                        // rebinds just that axis block.
                        if (m_nFocusCol > 0)
                        {
                            --m_nFocusCol;
                            if (m_nFocusCol == 0)
                            {
                                if (m_nAxisTopCol[m_nFocusAxisIndex] == 0)
                                    m_nFocusCol = 1;
                                else
                                {
                                    m_nAxisTopCol[m_nFocusAxisIndex] -= m_nColsPerPage;
                                    m_nFocusCol = m_nColsPerPage;
                                    SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                                    UpdateAxisData(m_nFocusAxisIndex + 1);
                                }
                            }
                        }
                        break;
                    case Keys.Right:
                        // Right only moves while the point under focus is before the last; with
                        // top 90 and column 10, 100 is not below 100, so nothing happens. Stepping
                        // past column 10 scrolls that axis forward ten points and lands on column
                        // 1, unless no further group exists, in which case focus stays on column
                        // 10.
                        if ((m_nAxisTopCol[m_nFocusAxisIndex] + m_nFocusCol) < m_nAxisTotalCols[m_nFocusAxisIndex])
                        {
                            ++m_nFocusCol;
                            if (m_nFocusCol > m_nColsPerPage)
                            {
                                if ((m_nAxisTopCol[m_nFocusAxisIndex] + m_nColsPerPage) >= m_nAxisTotalCols[m_nFocusAxisIndex])
                                    m_nFocusCol = m_nColsPerPage;
                                else
                                {
                                    m_nAxisTopCol[m_nFocusAxisIndex] += m_nColsPerPage;
                                    m_nFocusCol = 1;
                                    SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                                    UpdateAxisData(m_nFocusAxisIndex + 1);
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }

                // Focus is reapplied after every arrow key, even when no position changed.
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
            }

            base.OnKeyDown(e);
        }

        public override void OnFocusChanged(OCBrowser.BrowserEventArgs e)
        {
            // Parses names shaped like "InpParamGrid_Axis2.Inp[4][1]": one digit after "Axis" is
            // the block, the first bracket is the column, and the last bracket is the row. Names
            // without a bracket are stored and then ignored.
            m_FocusComponent = e.ComponentName;

            // format: "InpParamGrid_Axis1.Inp[col][row]"
            int bracketIndex = m_FocusComponent.IndexOf("[");
            if (bracketIndex < 0)
            {
                return ;
            }

            string indexPart = m_FocusComponent.Substring(m_FocusComponent.IndexOf("[")).Replace(" ", "");
            int nAxis = Utility.FastIntParse(m_FocusComponent.Substring(m_FocusComponent.IndexOf("Axis") + 4, 1));
            int col = Utility.FastIntParse(indexPart.Substring(1, indexPart.IndexOf("]") - 1));
            int row = Utility.FastIntParse(indexPart.Substring(indexPart.LastIndexOf("[") + 1, indexPart.LastIndexOf("]") - indexPart.LastIndexOf("[") - 1));

            // Converts the block-local row into a page row; block 2 row 1 becomes page row 3, and
            // block 2 row 2 becomes page row 4, which matches the inverse formula in
            // SetGridFocusTo.
            row += (nAxis - 1) * m_nRowsPerAxis;

            // A row is accepted only if it exists and differs from the current one; the focused
            // axis is then recomputed from it.
            if (((m_nTopRow + row) <= m_nTotalRows)&& (m_nFocusRow != row))
            {
                m_nFocusRow = row;
                m_nFocusAxisIndex = ((m_nTopRow + m_nFocusRow + 1) / m_nRowsPerAxis) - 1;
            }

            // A column is accepted only when it lies within that axis's point count.
            if (((m_nAxisTopCol[m_nFocusAxisIndex] + col) <= m_nAxisTotalCols[m_nFocusAxisIndex])&&(m_nFocusCol != col))
            {
                m_nFocusCol = col;
            }
        }

        public void GoToAxisHome()
        {
            if (!m_bDataValid)
                return;

            // Looks up the focused axis's ID and jumps to parameter 8000 + ID * 200 +
            // Cnc.Param[1341 + ID]; for example ID 1 with that parameter at 50 gives 8250.
            int axisID = Machine.Axis.GetID(m_supportAxesName[m_nFocusAxisIndex]);
            JumpToParamNo( 8000 + axisID * 200 + 
                           Cnc.Param[1341 + axisID] );
        }

        public void ShowPrev10Point()
        {
            if (!m_bDataValid)
                return;

            // Scrolls the focused axis back ten points and puts focus on column 1; does nothing
            // when already at the first group.
            if (m_nAxisTopCol[m_nFocusAxisIndex] > 0)
            {
                m_nAxisTopCol[m_nFocusAxisIndex] -= m_nColsPerPage;
                m_nFocusCol = 1;
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                UpdateAxisData(m_nFocusAxisIndex + 1);
            }
        }

        public void ShowNext10Point()
        {
            if (!m_bDataValid)
                return;

            // Scrolls forward only when another group starts before the point count; with top 90
            // and 100 points, 100 is not below 100, so it stops.
            if ((m_nAxisTopCol[m_nFocusAxisIndex] + m_nColsPerPage) < m_nAxisTotalCols[m_nFocusAxisIndex])
            {
                m_nAxisTopCol[m_nFocusAxisIndex] += m_nColsPerPage;
                m_nFocusCol = 1;
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                UpdateAxisData(m_nFocusAxisIndex + 1);
            }
        }

        #endregion Public Function

        #region Protected Function

        protected override void PageUp()
        {
            // Paging resets focus to row 1, column 1 and recomputes the axis; for example top row
            // 0 gives ((0 + 1 + 1) / 2) - 1 = 0, then the whole page is rebound.
            if ((m_nTopRow - m_nRowsPerPage) >= 0)
            {
                m_nTopRow -= m_nRowsPerPage;
                m_nFocusRow = 1;
                m_nFocusCol = 1;
                m_nFocusAxisIndex = ((m_nTopRow + m_nFocusRow + 1) / m_nRowsPerAxis) - 1;
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                FillData();
            }
        }

        protected override void PageDown()
        {
            // Pages forward only when the next page starts within the total rows; with 10 rows,
            // top row 0 may move to 6, but 6 may not move to 12.
            if ((m_nTopRow + m_nRowsPerPage) < m_nTotalRows)
            {
                m_nTopRow += m_nRowsPerPage;
                m_nFocusRow = 1;
                m_nFocusCol = 1;
                m_nFocusAxisIndex = ((m_nTopRow + m_nFocusRow + 1) / m_nRowsPerAxis) - 1;
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                FillData();
            }
        }

        protected override void SetGridFocusTo(int row, int col)
        {
            string sAxis, sCol, sRow;
            // The block comes from m_nFocusAxisIndex rather than from row, so callers must update
            // the focused axis before calling. Grid row 2 - (row % 2) maps odd page rows to cell
            // row 1 (positive) and even page rows to cell row 2 (negative).
            int axisInPage = m_nFocusAxisIndex % m_nAxesPerPage + 1;
            sAxis = axisInPage.ToString();
            sCol = col.ToString();
            sRow = (m_nRowsPerAxis - (row % m_nRowsPerAxis)).ToString();
            // format: "InpParamGrid_Axis1.Inp[2][2]"
            m_OCB.SetFocusTo(string.Format("InpParamGrid_Axis{0}.Inp[{1}][{2}]", sAxis, sCol, sRow));
        }

        #endregion Protected Function

        #region Private Function

        private void UpdateAxisData(int axisIndex)
        {
            int axisID;
            string strIndex = "";
            string sAxis;

            // page axis index
            int pageAxisInd = (axisIndex - 1) % m_nAxesPerPage + 1;
            sAxis = pageAxisInd.ToString();
            
            // format: "Lab_Axis1.Caption"
            
            string sLab_Axis = string.Format("Lab_Axis{0}", sAxis);            
            string sLab_ParamPrev = string.Format("Lab_ParamPrev_Axis{0}", sAxis);
            string sLab_ParamNext = string.Format("Lab_ParamNext_Axis{0}", sAxis);
            string sLabGrid_AxisID = string.Format("LabDisGrid_Axis{0}.Lab[0][1]", sAxis);
            string sLabGrid_Positive = string.Format("InpParamGrid_Axis{0}.Lab[0][1]", sAxis);
            string sLabGrid_Negative = string.Format("InpParamGrid_Axis{0}.Lab[0][2]", sAxis);
            string sLabGrid_NoOfComp = "";
            string sLabGrid_Distance = "";
            string sInpGrid = "";

            //the last page , show as blank.
            if (axisIndex <= m_supportAxesName.Count)
            {
                // IndexArray2D holds two index lists per axis ID: positive at ID * 2 and negative
                // at ID * 2 + 1. Entry topColumn + i - 1 is the parameter for the zero-based
                // point.
                axisID = Machine.Axis.GetID(m_supportAxesName[axisIndex - 1]);
                // Init ParamGroup
                List<int> Positive_indices = ParamGroup.IndexArray2D[axisID * 2];
                List<int> Negative_indices = ParamGroup.IndexArray2D[axisID * 2 + 1];                              

                m_OCB.ComponentProperty[sLab_Axis + ".Caption"] = m_supportAxesName[axisIndex - 1];
                m_OCB.ComponentProperty[sLabGrid_AxisID + ".Visible"] = "True";
                m_OCB.ComponentProperty[sLabGrid_Positive + ".Caption"] = ResMap.Lookup("Browser::SysParam_PitchError::Caption::Positive");
                m_OCB.ComponentProperty[sLabGrid_Positive + ".Visible"] = "True";
                m_OCB.ComponentProperty[sLabGrid_Negative + ".Caption"] = ResMap.Lookup("Browser::SysParam_PitchError::Caption::Negative");
                m_OCB.ComponentProperty[sLabGrid_Negative + ".Visible"] = "True";

                int topColumn = m_nAxisTopCol[axisIndex - 1];
                int totalColumns = m_nAxisTotalCols[axisIndex - 1];

                // The previous marker shows only when the axis is scrolled. The next marker shows
                // only when points remain past this group; with top 90 and 100 points it is
                // hidden.
                if (topColumn == 0)
                    m_OCB.ComponentProperty[sLab_ParamPrev + ".Visible"] = "False";
                else
                    m_OCB.ComponentProperty[sLab_ParamPrev + ".Visible"] = "True";

                if ((topColumn + m_nColsPerPage) >= totalColumns)
                    m_OCB.ComponentProperty[sLab_ParamNext + ".Visible"] = "False";
                else
                    m_OCB.ComponentProperty[sLab_ParamNext + ".Visible"] = "True";

                for (int i = 1; i <= m_nColsPerPage; ++i)
                {
                    // Column index in page
                    strIndex = i.ToString();

                    // Widget's relative position in browser
                    sLabGrid_NoOfComp = string.Format("LabNoGrid_Axis{0}.Lab[{1}][1]", sAxis, strIndex);
                    sLabGrid_Distance = string.Format("LabDisGrid_Axis{0}.Lab[{1}][1]", sAxis, strIndex);
                    sInpGrid = string.Format("InpParamGrid_Axis{0}.Inp[{1}][1]", sAxis, strIndex); ;

                    // Points that exist get their number, their distance, and input cells bound to
                    // storage "P" plus the parameter number, with the range from the group. Cells
                    // past the point count stay visible but have captions cleared and storage
                    // unbound.
                    if ((topColumn + i) <= totalColumns)//Availabel item will show
                    {
                        // Component No
                        m_OCB.ComponentProperty[sLabGrid_NoOfComp + ".Caption"] = (topColumn + i).ToString();
                        m_OCB.ComponentProperty[sLabGrid_NoOfComp + ".Visible"] = "True";

                        // Distance In mm
                        m_OCB.ComponentProperty[sLabGrid_Distance + ".Caption"] = GetDistanceFromHome(axisID, topColumn + i);
                        m_OCB.ComponentProperty[sLabGrid_Distance + ".Visible"] = "True";

                        // Textbox Storage
                        sInpGrid = string.Format("InpParamGrid_Axis{0}.Inp[{1}][1]", sAxis, strIndex);
                        m_OCB.ComponentProperty[sInpGrid + ".InputStorage"] =
                            "P" + ParamSpec[Positive_indices[topColumn + i - 1]].No;
                        m_OCB.ComponentProperty[sInpGrid + ".InputRange"] =
                            ParamGroup.GetParamRange(ParamSpec[Positive_indices[topColumn + i - 1]]);
                        m_OCB.ComponentProperty[sInpGrid + ".Enabled"] = "True";
                        m_OCB.ComponentProperty[sInpGrid + ".Visible"] = "True";

                        // TextBox Storage
                        sInpGrid = string.Format("InpParamGrid_Axis{0}.Inp[{1}][2]", sAxis, strIndex);
                        m_OCB.ComponentProperty[sInpGrid + ".InputStorage"] =
                            "P" + ParamSpec[Negative_indices[topColumn + i - 1]].No;
                        m_OCB.ComponentProperty[sInpGrid + ".InputRange"] =
                            ParamGroup.GetParamRange(ParamSpec[Negative_indices[topColumn + i - 1]]);
                        m_OCB.ComponentProperty[sInpGrid + ".Enabled"] = "True";
                        m_OCB.ComponentProperty[sInpGrid + ".Visible"] = "True";
                    }
                    else
                    {
                        // Component No
                        m_OCB.ComponentProperty[sLabGrid_NoOfComp + ".Caption"] = "";
                        m_OCB.ComponentProperty[sLabGrid_NoOfComp + ".Visible"] = "True";

                        // Distance In mm
                        m_OCB.ComponentProperty[sLabGrid_Distance + ".Caption"] = "";
                        m_OCB.ComponentProperty[sLabGrid_Distance + ".Visible"] = "True";

                        // Textbox Storage
                        sInpGrid = string.Format("InpParamGrid_Axis{0}.Inp[{1}][1]", sAxis, strIndex);
                        m_OCB.ComponentProperty[sInpGrid + ".InputStorage"] = "";
                        m_OCB.ComponentProperty[sInpGrid + ".Visible"] = "False";
                        m_OCB.ComponentProperty[sInpGrid + ".Visible"] = "True";

                        // TextBox Storage
                        sInpGrid = string.Format("InpParamGrid_Axis{0}.Inp[{1}][2]", sAxis, strIndex);
                        m_OCB.ComponentProperty[sInpGrid + ".InputStorage"] = "";
                        m_OCB.ComponentProperty[sInpGrid + ".Visible"] = "False";
                        m_OCB.ComponentProperty[sInpGrid + ".Visible"] = "True";
                    }
                }
            }
            else
            {
                m_OCB.ComponentProperty[sLab_Axis + ".Caption"] = "";
                m_OCB.ComponentProperty[sLab_ParamPrev + ".Visible"] = "False";
                m_OCB.ComponentProperty[sLab_ParamNext + ".Visible"] = "False";
                m_OCB.ComponentProperty[sLabGrid_AxisID + ".Visible"] = "False";
                m_OCB.ComponentProperty[sLabGrid_Positive + ".Visible"] = "False";
                m_OCB.ComponentProperty[sLabGrid_Negative + ".Visible"] = "False";

                for (int i = 1; i <= m_nColsPerPage; ++i)
                {
                    strIndex = i.ToString();

                    sLabGrid_NoOfComp = string.Format("LabNoGrid_Axis{0}.Lab[{1}][1]", sAxis, strIndex);
                    sLabGrid_Distance = string.Format("LabDisGrid_Axis{0}.Lab[{1}][1]", sAxis, strIndex);
                    sInpGrid = string.Format("InpParamGrid_Axis{0}.Inp[{1}][1]", sAxis, strIndex);


                    m_OCB.ComponentProperty[sLabGrid_NoOfComp + ".Visible"] = "False";

                    m_OCB.ComponentProperty[sLabGrid_Distance + ".Visible"] = "False";

                    m_OCB.ComponentProperty[sInpGrid + ".InputStorage"] = "";
                    m_OCB.ComponentProperty[sInpGrid + ".Visible"] = "False";

                    sInpGrid = string.Format("InpParamGrid_Axis{0}.Inp[{1}][2]", sAxis, strIndex);
                    m_OCB.ComponentProperty[sInpGrid + ".InputStorage"] = "";
                    m_OCB.ComponentProperty[sInpGrid + ".Visible"] = "False";
                }
            }
        }

        private string GetDistanceFromHome(int axisID, int paramNo)
        {
            string sDist = "";
            double dDist;
            int iV0;
            iV0 = Cnc.Param[1341 + axisID]; //V0
            // The distance is (point number − Cnc.Param[1341 + axisID]) × Cnc.Param[1321 +
            // axisID]; the second argument is the 1-based point number, not a parameter number.
            dDist = (paramNo - iV0) * Cnc.Param[1321 + axisID];

            // Precision settings 1, 2 and 3 divide by 100, 1000 and 10000; any other value leaves
            // the number unchanged.
            switch (Machine.Param.CtrlPrecision)
            {
                case 1: dDist /= 100; break;
                case 2: dDist /= 1000; break;
                case 3: dDist /= 10000; break;
                default: break;
            }

            // Without SI units the value is divided by 25.4. For example 100 becomes 3.937…, and
            // the "0.#" format shows it as "3.9".
            if (!Machine.State.isSI_Unit)
                dDist /= 25.4;

            sDist = String.Format( "{0:0.#}" , dDist );
            // Positive distances get an explicit "+"; negative values carry "-" from formatting,
            // and zero shows as "0".
            if (dDist > 0)
                sDist = "+" + sDist;

            return sDist;
        }

        #endregion Private Function
    }
}

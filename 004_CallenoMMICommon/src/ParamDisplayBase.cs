/*
 * Base class for paged parameter pages shown in an OCBrowser. It keeps a window over a
 * ParamDescriptor zone: the first visible row and column (0-based) and the focused row and column
 * (1-based within the page). It maps the browser's focused component name to a descriptor, so
 * values can be read and written as decimal or hex text. Show loads the XML page and then calls
 * FillData. PageUp and PageDown move the window one page, then call the overridable SetGridFocusTo
 * and FillData. JumpToFirstParam, JumpToParamNo and OnKeyDown do nothing once FillData has found
 * data missing.
 */
using System;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;
using System.Windows.Forms;

namespace Calleno.MMICommon
{
    public class ParamDisplayBase
    {
        public ParamFilter ParamGroup;
        public TParamSpec[] ParamSpec;
        public TParamDescriptorZone ParamInfo;

        /// <summary>
        /// Starts true and is only ever cleared here, by FillData; no code in this class sets it
        /// back to true.
        /// </summary>
        protected bool m_bDataValid;
        protected OCBrowser m_OCB;
        protected string m_XmlFile;
        /// <summary>
        /// Set by OnFocusChanged from the browser event and parsed by GetCurrentParamDescriptor to
        /// find the focused grid cell.
        /// </summary>
        protected string m_FocusComponent;
        protected string m_OldValueBackup;

        protected int m_nTopRow;
        protected int m_nFocusRow;
        protected int m_nRowsPerPage;
        protected int m_nTotalRows;

        public ParamDisplayBase(string xmlFile,OCBrowser OCB)
        {
            ParamGroup = null;
            ParamSpec = null;
            m_XmlFile = xmlFile;
            m_OCB = OCB;
            m_bDataValid = true;
            m_FocusComponent = "";
            m_OldValueBackup = "";
            
            m_nTopRow = 0;
            m_nFocusRow = 1;
            
            m_nRowsPerPage = 16;
            m_nTotalRows = 0;
            m_nTopCol = 0;
            m_nFocusCol = 1;
            m_nColsPerPage = 1;
            m_nTotalCols = 0;
        }
        /// <summary>
        /// Declared after the constructor but set there together with the row fields, so column
        /// paging starts at top 0 and focus 1.
        /// </summary>
        protected int m_nTopCol;
        protected int m_nFocusCol;
        protected int m_nColsPerPage;
        protected int m_nTotalCols;

        #region Virutal function

        public virtual void Show()
        {
            if (m_OCB == null)
                return;
            m_OCB.LoadPage(m_XmlFile, true);
            FillData();
            m_OCB.Visible = true;
            m_OCB.RefreshEnabled = true;
            m_OCB.BringToFront();
        }

        public virtual void Hide()
        {
            if (m_OCB == null)
                return;
            m_OCB.SendToBack();
            m_OCB.Visible = false;
            m_OCB.RefreshEnabled = false;
        }

        public virtual void FillData()
        {
            // If any of the three public fields is unset, the data is marked invalid. This branch
            // never marks it valid again.
            if (ParamInfo == null || ParamGroup == null || ParamSpec == null)
                m_bDataValid = false;
        }

        public virtual void FillPageNo()
        {
        }

        public virtual void SetCurrentParam(string val)
        {
            ParamDescriptor pd = GetCurrentParamDescriptor();
            if (pd == null)
                return;
            
            // Hex is chosen when the descriptor's Range text contains an H in either case. In that
            // case "1A" parses to 26; otherwise the text is parsed as decimal. Text that doesn't
            // parse throws, and the exception is not caught here.
            bool bHex = pd.Range.ToUpper().IndexOf("H") >= 0;

            if (bHex)
            {
                pd.Value = Convert.ToInt32(val,16);
            }
            else
            {
                pd.Value = Convert.ToInt32(val);
            }
        }

        public virtual string GetCurrentParam()
        {
            string ret="";
            ParamDescriptor pd = GetCurrentParamDescriptor();
            if (pd == null)
                return ret;

            bool bHex = pd.Range.ToUpper().IndexOf("H") >= 0;
            if (bHex)
            {
                // Hex values are padded to at least four uppercase digits, so 26 becomes "001A".
                // Larger values keep all their digits.
                ret = pd.Value.ToString("X4");
            }
            else
            {
                ret = pd.Value.ToString();
            }

            return ret;
        }

        public virtual void Focus()
        {
            if (m_OCB == null)
                return;
            SetGridFocusTo(m_nFocusRow, m_nFocusCol);
        }

        public virtual void JumpToFirstParam()
        {
            if (!m_bDataValid)
                return;

            m_nTopRow = 0;
            m_nFocusRow = 1;
            m_nTopCol = 0;
            m_nFocusCol = 1;
            SetGridFocusTo(m_nFocusRow, m_nFocusCol);
            FillData();
        }

        public virtual void JumpToParamNo(int paramNo)
        {
            if (!m_bDataValid)
                return;
            if (!ParamGroup.isParamExist(paramNo))
            {
                return;
            }

        }

        public virtual ParamDescriptor GetCurrentParamDescriptor()
        {
            if (ParamInfo == null)
                return null;

            if (m_FocusComponent == null)
                return null;

            // The row is the text between '[' and the last character, and the column is the single
            // character just before '['. For "V2[3]" with m_nTopRow 16 and m_nTopCol 0, row 3 and
            // column 2 select ParamInfo[1, 18].
            int i = m_FocusComponent.IndexOf("[");
            if (i < 0)
                return null;

            int row = Utility.FastIntParse(m_FocusComponent.Substring(i + 1, m_FocusComponent.Length - i - 2));
            int col = Utility.FastIntParse(m_FocusComponent.Substring(i - 1, 1));

            return ParamInfo[m_nTopCol + col - 1, m_nTopRow + row - 1];
        }

        public virtual void OnKeyDown(KeyEventArgs e)
        {
            if (!m_bDataValid)
                return;
            if (e.Handled)
                return;
            // Keys.Prior and Keys.Next are Page Up and Page Down. Setting Handled stops later
            // handlers from acting on the same key.
            if (e.KeyCode == Keys.Prior)
            {
                PageUp();
                e.Handled = true;
                return;
            }
            if (e.KeyCode == Keys.Next)
            {
                PageDown();
                e.Handled = true;
                return;
            }
        }

        public virtual void OnFocusChanged(OCBrowser.BrowserEventArgs e)
        {
            m_FocusComponent = e.ComponentName;
        }

        public virtual bool OnRequestEdit()
        {
            // The focused component's current value is saved before the edit opens. Permission is
            // then checked under the action name "Edit" + group name + "Param".
            m_OldValueBackup = m_OCB.ComponentProperty[m_FocusComponent + ".Value"];
            return AuthoManager.CheckActionValid("Edit" + ParamGroup.GroupName + "Param");
        }

        public virtual void OnEditorClose()
        {
        }

        public virtual string OnHintChanged()
        {
            return m_OCB.HintLine;
        }

        #endregion

        #region Segment change function

        protected virtual void PageUp()
        {
            // The window only moves when a full page exists above it. The focused row within the
            // page is kept as it is.
            if (m_nTopRow - m_nRowsPerPage >= 0)
            {
                m_nTopRow -= m_nRowsPerPage;
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                FillData();
            }
        }

        protected virtual void PageDown()
        {
            if (m_nTopRow + m_nRowsPerPage < m_nTotalRows)
            {
                m_nTopRow += m_nRowsPerPage;
                // On the last, partial page the focus is clamped to the last real row. With 40
                // rows and 16 per page, moving from top 16 to top 32 gives 32/16 == 40/16 and 8
                // rows left, so a focus of 12 becomes 8. When the total is an exact multiple, the
                // guard above never reaches this case.
                if ((m_nTopRow / m_nRowsPerPage == m_nTotalRows / m_nRowsPerPage) && (m_nFocusRow > m_nTotalRows % m_nRowsPerPage))
                    m_nFocusRow = m_nTotalRows % m_nRowsPerPage;
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                FillData();
            }
        }

        protected virtual void SetGridFocusTo(int row, int col)
        {
        }

        public int TotalPage
        {
            get
            {
                // With 40 rows this gives 39/16+1 = 3. With 0 rows, -1/16 truncates to 0, so it
                // still reports 1 page.
                return (m_nTotalRows-1) / m_nRowsPerPage + 1;
            }
        }

        public int CurrentPage
        {
            get
            {
                // With a top row of 32 and 16 rows per page, this is page 3.
                return (m_nTopRow) / m_nRowsPerPage + 1;
            }
        }

        #endregion
    }
}

using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
	/// <summary>
	/// Base for adjustment screens: fills the listing from a template, runs it on the CNC, follows
	/// the running line and hands the result to ShowAdjustResult.
	/// </summary>
	public abstract class AdjustDisplayBase
    {
		#region Public Event
        public delegate void FinishAdjustEventHandler(AdjustEnum.EAdjustState AD_STATE);
        private FinishAdjustEventHandler m_FinishAdjustHandler = null;
		/// <summary>
		/// Subscribers are only told the final state; the result data goes to ShowAdjustResult
		/// alone.
		/// </summary>
		public event FinishAdjustEventHandler OnFinishAdjustment { add { m_FinishAdjustHandler += value; } remove { m_FinishAdjustHandler -= value; } }
		#endregion

		#region Members
		protected OCBrowser m_ocbBrowser;
        protected string m_szPageName;
        protected AdjustEnum.EAdjustType m_CurAdjustType;
        protected bool m_bExcutingAdjust;
        protected int m_nParamInputNum;
        protected int m_nProgInputNum;
        protected string m_szNcCode;
        protected ListBox m_ListBox;
        protected int m_nAdjustResultNum;
        /// <summary>
        /// Runs on the UI thread, so its Tick may set ListBox selection directly.
        /// </summary>
        private System.Windows.Forms.Timer m_tmr_UPdateListBox;
        #endregion

        abstract public List<object> GetAdjustParamList();
        abstract public bool GenerateAdjustCode();
        abstract protected void ShowAdjustResult(AdjustEnum.ResultData result);

        public AdjustDisplayBase(OCBrowser OCB)
        {
            m_ocbBrowser = OCB;
            // Init runs before any derived constructor body, so derived classes overwrite these
            // defaults rather than the reverse.
            this.Init();
        }

        public bool isExecutingAdjustment
        {
            get { return m_bExcutingAdjust; }
        }

        public AdjustEnum.EAdjustType CurrentAdjustType
        {
            get { return m_CurAdjustType; }
        }

        #region Virtual Function
        /// <summary>
        /// When the value of an input of OCB changed, this event method will be invoked.
        /// </summary>
        /// <param name="szComponentName">Component name.</param>
        virtual public void OCB_OnValueChanged(string szComponentName)
        {
        }

        /// <summary>
        /// When the hint of an input of OCB changed, this event method will be invoked.
        /// </summary>
        virtual public string OCB_OnHintChanged()
        {
            return m_ocbBrowser.HintLine;
        }

        /// <summary>
        /// Execute the adjustment.
        /// This function must be called by the derived class to ensure that all settings can work well.
        /// </summary>
        virtual public bool ExecuteAdjustment()
        {
            // The timer is started before the blocks are sent so highlighting can begin as soon as
            // the CNC reports Run.
            m_tmr_UPdateListBox.Enabled = true;
            m_bExcutingAdjust = true;
            Cnc.ExecuteBlocks(m_szNcCode);
            return true;
        }

        /// <summary>
        /// When the adjustment is completed or aborted, this event method will be invoked.
        /// This function must be called by the derived class to ensure that all settings can work well.
        /// </summary>
        virtual public void FinishAdjustment(AdjustEnum.EAdjustState state, AdjustEnum.ResultData result)
        {
            //Stop updating the listbox
            m_tmr_UPdateListBox.Enabled = false;

            // The flag is cleared before handlers run, so a handler that checks
            // isExecutingAdjustment sees the adjustment as finished.
            m_bExcutingAdjust = false;
            if (m_FinishAdjustHandler != null)
            {
                m_FinishAdjustHandler(state);	//Give a notice
            }

            //Display result
            if (result.tChannelList.Count == 0)
            {
                // With no channels nothing is drawn and the parameter labels are not written
                // either, even if szParamList has entries.
                return;
            }
            this.ShowAdjustResult(result);
        }

        /// <summary>
        /// Load the adjustment page.
        /// </summary>
        virtual public bool Show()
        {
            m_ocbBrowser.LoadPage(m_szPageName, true);
            return true;
        }

        /// <summary>
        /// Exit the adjustment.
        /// </summary>
        virtual public void ExitAdjust()
        {
        }
        #endregion

        /// <summary>
        /// Generate the whole G-code for putting into ListBox.
        /// </summary>
        protected string RetrieveCodeFromInputLists(List<string> szInputList1, List<string> szInputList2, string szTagName)
        {
            // Returned empty if the template cannot be opened; the ListBox has still been cleared
            // by then.
            string szWholeCode = "";
            string szStartTag = "<" + szTagName + ">";
            string szEndTag = "</" + szTagName + ">";
            // m_ListBox must be set by a derived class before this is called; Init leaves it null.
            m_ListBox.Items.Clear();

            using (StreamReader source_file = Utility.StreamReader(Paths.Res.RePath(@"\Common\Schema\AdjustTemplate.xml"), "ADJUST_TEMPLATE_KEY"))
            {
                if (source_file == null)
                {
                    return szWholeCode;
                }

                string tp;
                bool flag = false;
                string szCodeLine;
                while ((tp = source_file.ReadLine()) != null)
                {
                    // Reading stops at the first end tag for this name, so only the first matching
                    // section is used.
                    if (tp.StartsWith(szEndTag))
                    {
                        break;
                    }

                    //Comparision
                    if (tp.StartsWith(szStartTag))
                    {
                        // The start-tag line itself is never emitted; only the lines after it are.
                        flag = true;
                    }
                    else if (flag)
                    {
                        // Square-bracket tokens index into szInputList1 and curly-brace tokens
                        // into szInputList2.
                        szCodeLine = this.ParseLineCode(tp, szInputList1, "[", "]");
                        szCodeLine = this.ParseLineCode(szCodeLine, szInputList2, "{", "}");
                        // Lines that end up empty after substitution are dropped, so ListBox index
                        // n-1 matches NC line n only if the template has no such lines.
                        if (szCodeLine.Length > 0)
                        {
                            szWholeCode += szCodeLine + "\r\n";
                            m_ListBox.Items.Add(szCodeLine);
                        }
                    }
                }
            }
            m_ListBox.Visible = true;
            m_ListBox.BringToFront();

            return szWholeCode;
        }

        /// <summary>
        /// Construct string for OCB list item caption/value.
        /// If the list dismatches, return null.
        /// </summary>
        protected string ConstructListItemString(List<string> szCaptionList, List<string> szValueList)
        {
            // Null or lists of unequal length give null, not an empty item string.
            if (szCaptionList == null || szValueList == null)
            {
                return null;
            }

            if (szCaptionList.Count != szValueList.Count)
            {
                return null;
            }

            // Example: captions {"S1"} and values {"2"} give
            // <ListItems><Item><ItemCaption>S1</ItemCaption><ItemValue>2</ItemValue></Item></ListItems>.
            string szItemString = "<ListItems>";
            for (int i = 0; i < szCaptionList.Count; ++i)
            {
                szItemString += "<Item>";
                szItemString += string.Format("<ItemCaption>{0}</ItemCaption>", szCaptionList[i]);
                szItemString += string.Format("<ItemValue>{0}</ItemValue>", szValueList[i]);
                szItemString += "</Item>";
            }
            szItemString += "</ListItems>";
            return szItemString;
        }

		private void Init()
        {
            m_tmr_UPdateListBox = new System.Windows.Forms.Timer();
            // Polls the running line ten times a second.
            m_tmr_UPdateListBox.Interval = 100;
            m_tmr_UPdateListBox.Enabled = false;
            m_tmr_UPdateListBox.Tick += new System.EventHandler(this.m_tmr_UPdateListBox_Tick);

            m_ListBox = null;
            m_CurAdjustType = AdjustEnum.EAdjustType.NotSupport;
            m_szPageName = "";
            m_bExcutingAdjust = false;
            m_nParamInputNum = 0;
            m_nProgInputNum = 0;
            m_nAdjustResultNum = 0;
            m_szNcCode = "";
		}

        private void m_tmr_UPdateListBox_Tick(object sender, System.EventArgs e)
        {
            if (m_ListBox == null)
            {
                return;
            }

            // When not running, the last highlighted line is left selected.
            if (Cnc.State.CncStatus != Cnc.ECncStatus.Run)
            {
                return;
            }

            int nLineNum = Cnc.State.CurrentLineno;
            if (nLineNum >= 1)
            {
                // CNC line numbers are 1-based and ListBox indices 0-based: line 3 selects index
                // 2.
                m_ListBox.SelectedIndex = nLineNum - 1;
            }
            else
            {
                m_ListBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Parse the a LineCode, if the code is empty, return string.Empty.
        /// </summary>
        private string ParseLineCode(string szLineCode, List<string> szInputList, string szStartToken, string szEndToken)
        {
            string szCodeLine = szLineCode;

            //Check the tokens for input fields
            int start_pos = szCodeLine.IndexOf(szStartToken);
            int end_pos = szCodeLine.IndexOf(szEndToken);
            // Each pass consumes one token and searches again from the start, since Replace and
            // Remove shift positions.
            while (start_pos >= 0 && end_pos >= 0)
            {
                // The text between the tokens must be an integer index into szInputList; "[2]"
                // uses szInputList[2].
                int n = Utility.FastIntParse(szCodeLine.Substring(start_pos + 1, end_pos - (start_pos + 1)));
                string szSubstring = string.Format("{0}{1}{2}", szStartToken, n, szEndToken);

                //Reconstructure code line
                if (szInputList[n].Length > 0)
                {
                    // Replace swaps every copy of the same token in the line, not just this one.
                    szCodeLine = szCodeLine.Replace(szSubstring, szInputList[n]);	//Replace the token with Input string
                }
                else
                {
                    // An empty input deletes the token plus the one character before it, e.g. the
                    // address letter: "X[0] Y5" with an empty input 0 becomes " Y5".
                    szCodeLine = szCodeLine.Remove(start_pos - 1, end_pos - (start_pos - 1) + 1); //Delete the whole word
                }

                start_pos = szCodeLine.IndexOf(szStartToken);
                end_pos = szCodeLine.IndexOf(szEndToken);
            }

            szCodeLine = szCodeLine.Trim();
            return szCodeLine;
        }
    }
}

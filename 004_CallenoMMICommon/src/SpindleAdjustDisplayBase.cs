/*
 * Adds the spindle layer of the adjustment screens. The constructor places a G-code ListBox and a
 * result graph on the browser. Show loads the page, fills the Spindle_Select list, and fills the
 * parameter inputs and the Enabled state of the axis-group and valid-spindle inputs. Choosing
 * another spindle re-reads the port and refreshes those inputs. Results are drawn as graph curves
 * plus Lab_Debug captions. Subclasses must supply m_PDZone, the input counts and the input names
 * that these steps read.
 */
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
	/// <summary>
	/// Summary description for SpindleAdjustDisplayBase.
	/// </summary>
	public abstract class SpindleAdjustDisplayBase : AdjustDisplayBase
	{
        #region Members
        /// <summary>
        /// One-based spindle ID found from the selected port in ShowParamDescriptor; ID minus one
        /// is the m_PDZone row, so ID 2 reads row 1.
        /// </summary>
        protected int m_nCurSpindleID;
        /// <summary>
        /// Port number as text, mirrored from Spindle_Select.Value; ConstructSpindleListItems
        /// presets it to the first listed port.
        /// </summary>
        protected string m_szCurSpindlePort;
        /// <summary>
        /// ListItems XML for Spindle_Select, or "" when there are no spindles; Show pushes it to
        /// the page.
        /// </summary>
        protected string m_szSpindleListItems;
        /// <summary>
        /// Parameter grid with one row per spindle and one column per Inp_Section2 input; left null
        /// here for a subclass to build.
        /// </summary>
        protected TParamDescriptorZone m_PDZone;
        /// <summary>
        /// Names of the inputs whose Enabled property ProcessAxisGroup and ProcessValidSpindle set;
        /// they stay "" until a subclass assigns them.
        /// </summary>
        protected string m_szAxisGroupInputName;
        protected string m_szValidSpindeInputName;
        protected OCGraph m_OCGraph;
        protected string m_szXLabel;
        protected string m_szYLabel;
        /// <summary>
        /// Picked by channel index in ShowAdjustResult: channel 0 is drawn red, channel 1 blue.
        /// </summary>
        protected Color[] m_LineColor = new Color[] {System.Drawing.Color.Red, System.Drawing.Color.Blue};
        #endregion

		/// <summary>
		/// Runs after the base Init has set m_ListBox to null, so the ListBox built in
		/// InitAdjustVariables is the one the timer and listing code use.
		/// </summary>
		public SpindleAdjustDisplayBase(OCBrowser OCB) : base(OCB)
		{
			InitAdjustVariables();
		}

        #region Attribution
        public int CurSpindleID
        {
            get { return m_nCurSpindleID; }
        }
        #endregion

        abstract public override List<object> GetAdjustParamList();
        abstract public override bool GenerateAdjustCode();

        #region Virtual Function
        /// <summary>
        /// The page must be loaded first, because the property writes below target its components.
        /// The spindle Value is set before ShowParamDescriptor so the inputs show the selected
        /// spindle.
        /// </summary>
        public override bool Show()
        {
            base.Show();

            //Initialize
            m_ocbBrowser.ComponentProperty["Spindle_Select.ListItems"] = m_szSpindleListItems;
            m_ocbBrowser.ComponentProperty["Spindle_Select.Value"] = m_szCurSpindlePort;
            this.ShowParamDescriptor();
            this.ProcessAxisGroup();
            this.ProcessValidSpindle();

            // Raises the listing and graph above the freshly loaded page controls.
            m_ListBox.BringToFront();	//ListBox Will in Foreground

            m_OCGraph.BringToFront();

            return true;
        }

        public override void OCB_OnValueChanged(string szComponentName)
        {
            // Only the spindle selector is handled here; subclasses handle other components after
            // calling this.
            if (!szComponentName.StartsWith("Spindle_Select"))
            {
                return;
            }

            // Read the new port before refreshing, since ShowParamDescriptor maps this port to the
            // row it shows.
            m_szCurSpindlePort = m_ocbBrowser.ComponentProperty["Spindle_Select.Value"];
            this.ShowParamDescriptor();
        }

        /// <summary>
        /// Old curves and debug captions are cleared first so they don't mix with the new run's
        /// results.
        /// </summary>
        public override bool ExecuteAdjustment()
        {
            //Clear result
            this.ClearAdjustResult();

            return base.ExecuteAdjustment();
        }

        public override void ExitAdjust()
        {
            //Clear result
            this.ClearAdjustResult();

            //Hide listbox
            m_ListBox.Visible = false;
            m_ListBox.SendToBack();

            //Hide OCGraph
            m_OCGraph.Visible = false;
            m_OCGraph.SendToBack();

            // Returns to the adjustment menu page after the listing and graph are hidden behind
            // it.
            m_ocbBrowser.LoadPage(Paths.Res.RePath(@"\Common\AppData\AdjustMenu.xml"), true);
        }
        #endregion

        /// <summary>
        /// Show the adjustment result on OCB.
        /// </summary>
        protected override void ShowAdjustResult(AdjustEnum.ResultData result)
        {
            //Draw graph
            m_OCGraph.Visible = true;
            m_OCGraph.BringToFront();
            // One curve per result channel, each titled from the channel and filled with its point
            // list.
            for (int i = 0; i < result.tChannelList.Count; ++i)
            {
                OCCurve ocCurve = new OCCurve(m_LineColor[i], result.tChannelList[i].szTitle, 1f);
                ocCurve.DataPoints = result.tChannelList[i].tPointList;
                m_OCGraph.AddCurve(ocCurve);
            }
            m_OCGraph.XLabel = m_szXLabel;
            m_OCGraph.YLabel = m_szYLabel;
            m_OCGraph.Draw();

            //Output adjustment result
            for (int i = 0; i < result.szParamList.Count; ++i)
            {
                string szContent = result.szParamList[i];
                // Labels are numbered from 1, so parameter entry 0 goes to Lab_Debug_1 and is made
                // visible.
                m_ocbBrowser.ComponentProperty[string.Format("Lab_Debug_{0}.Caption", i + 1)] = szContent;
                m_ocbBrowser.ComponentProperty[string.Format("Lab_Debug_{0}.Visible", i + 1)] = "True";
            }
        }

        /// <summary>
        /// Construct spindle list items for OCB.
        /// </summary>
        protected virtual string ConstructSpindleListItems()
        {
            // The two lists are read in parallel by index: spindle ID 2 on port 5 gives caption
            // "S2" followed by the looked-up spindle text, and value "5".
            List<int> tSpindleIdList = Machine.SerialServo.SpindleIdList;
            List<int> tSpindlePortNoList = Machine.SerialServo.SpindlePortNoList;

            List<string> szCaptionList = new List<string>();
            List<string> szValueList = new List<string>();
            for (int i = 0; i < tSpindleIdList.Count; ++i)
            {
                szCaptionList.Add(string.Format("S{0}{1}", tSpindleIdList[i], ResMap.Lookup("MMI::SerialServo::Spindle")));
                szValueList.Add(tSpindlePortNoList[i].ToString());
            }

            // With no spindles the list stays empty and the current port is left unchanged.
            if (szValueList.Count < 1)
            {
                return "";
            }
            // The first spindle becomes the default selection before the XML is built.
            m_szCurSpindlePort = szValueList[0];
            return this.ConstructListItemString(szCaptionList, szValueList);
        }

        /// <summary>
        /// Show the ParamDescriptor information on OCB.
        /// </summary>
        protected virtual void ShowParamDescriptor()
        {
            // Port text → spindle ID → zone row ID−1.
            int nCurPortNo = Utility.FastIntParse(m_szCurSpindlePort);
            m_nCurSpindleID = Machine.SerialServo.GetSpindleIdByPort(nCurPortNo);
            for (int i = 0; i < m_nParamInputNum; ++i)
            {
                string szValueName = string.Format("Inp_Section2_{0}.Value", i + 1);
                string szRangeName = string.Format("Inp_Section2_{0}.InputRange", i + 1);
                string szFormatName = string.Format("Inp_Section2_{0}.InputFormat", i + 1);
                string szEnableName = string.Format("Inp_Section2_{0}.Enabled", i + 1);

                // Each input Inp_Section2_n is enabled as a Long field and gets its range and
                // value from zone column n−1.
                m_ocbBrowser.ComponentProperty[szEnableName] = "True";
                m_ocbBrowser.ComponentProperty[szFormatName] = "Long";
                m_ocbBrowser.ComponentProperty[szRangeName] = m_PDZone[m_nCurSpindleID - 1, i].Range;
                m_ocbBrowser.ComponentProperty[szValueName] = m_PDZone[m_nCurSpindleID - 1, i].Value.ToString();
            }
        }

        /// <summary>
        /// Show or hide axis group.
        /// </summary>
        protected virtual void ProcessAxisGroup()
        {
            // The axis-group input is usable only when axis groups are enabled in the machine
            // parameters.
            if (Machine.Param.isEnableAxesGroup())
            {
                m_ocbBrowser.ComponentProperty[m_szAxisGroupInputName + ".Enabled"] = "True";
            }
            else
            {
                m_ocbBrowser.ComponentProperty[m_szAxisGroupInputName + ".Enabled"] = "False";
            }
        }

        /// <summary>
        /// Show or hide ValidSpindle ListBox.
        /// </summary>
        protected virtual void ProcessValidSpindle()
        {
            // A spindle choice is only offered when more than one spindle port exists.
            if (Machine.SerialServo.SpindlePortNoList.Count > 1)
            {
                m_ocbBrowser.ComponentProperty[m_szValidSpindeInputName + ".Enabled"] = "True";
            }
            else
            {
                m_ocbBrowser.ComponentProperty[m_szValidSpindeInputName + ".Enabled"] = "False";
            }
        }

        #region Init Funcitons
        /// <summary>
        /// Called from the constructor, so the ConstructSpindleListItems call below runs a subclass
        /// override before that subclass's own constructor body.
        /// </summary>
        private void InitAdjustVariables()
        {
            m_nCurSpindleID = 1;
            m_szCurSpindlePort = "";
            m_szAxisGroupInputName = "";
            m_szValidSpindeInputName = "";
            m_szXLabel = "X";
            m_szYLabel = "Y";

            m_szSpindleListItems = this.ConstructSpindleListItems();
            m_PDZone = null;

            //Construct ListBox
            m_ListBox = new ListBox();
            // Sizes and positions go through ReLayout; the font size is scaled by ScreenStretch.
            m_ListBox.Size = ReLayout.Size(260, 250);
            m_ListBox.Location = ReLayout.Point(540, 0);
            m_ListBox.ForeColor = Color.FromArgb(51, 204, 102);
            m_ListBox.BackColor = Color.Black;
            m_ListBox.Font = new Font(MMIConfig.ProgFontType, MMIConfig.ScrParam_ProgFontSize * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_ocbBrowser.Controls.Add(m_ListBox);

            // The graph sits below the listing area at the left.
            m_OCGraph = new OCGraph(540, 220);
            m_OCGraph.Size = ReLayout.Size(540, 220);
            m_OCGraph.Location = ReLayout.Point(0, 250);
            m_OCGraph.GraphBackColor = Color.Black;
            m_OCGraph.GridLineColor = Color.White;
            m_ocbBrowser.Controls.Add(m_OCGraph);
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Clear the adjustment result on the graph and the debug labels.
        /// </summary>
        private void ClearAdjustResult()
        {
            //Clear OCGraph
            m_OCGraph.Clear();

            //Clear Debug message
            for (int i = 0; i < m_nAdjustResultNum; ++i)
            {
                // Only the first m_nAdjustResultNum captions are blanked; their Visible state is
                // left as it is.
                string szComponentName = string.Format("Lab_Debug_{0}.Caption", i + 1);
                m_ocbBrowser.ComponentProperty[szComponentName] = "";
            }
        }
        #endregion
    }
}

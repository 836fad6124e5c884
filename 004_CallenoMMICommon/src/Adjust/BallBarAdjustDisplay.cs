/*
 * At construction a hidden list box and a hidden 460x460 graph are added to the browser.
 * GenerateAdjustCode fills the "BallBarAdjust" template from the five Section 3 inputs and the
 * names of the two chosen axes. ExecuteAdjustment clears the graph and the stored result before
 * the base class runs. When a result arrives, ShowAdjustResult keeps it, resets the zoom and
 * redraws. ZoomIn and ZoomOut rescale that stored result without a new run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Ball-bar (circular test) page: builds the circle program from the page inputs, runs it and
    /// draws the captured path of the two axes, with zoom around the circle's centre.
    /// </summary>
    public class BallBarAdjustDisplay : AdjustDisplayBase
    {
        private OCGraph m_OCGraph;
        private AdjustEnum.ResultData m_LastResult;
        /// <summary>
        /// The scale applied around each curve's mean point. 1 is the captured size, and each zoom
        /// step doubles or halves it.
        /// </summary>
        private float m_fZoom = 1f;

        public BallBarAdjustDisplay(OCBrowser OCB)
            : base(OCB)
        {
            m_szPageName = Paths.Res.RePath(@"\Common\AppData\BallBarAdjust.xml");
            m_CurAdjustType = AdjustEnum.EAdjustType.BallBar;
            // The program inputs are read from Inp_Section3_1 to Inp_Section3_5; the first two are
            // axis ids.
            m_nProgInputNum = 5;
            m_nAdjustResultNum = 1;
            m_ListBox = new ListBox();
            // Placed right of the graph at x 540 and starts hidden.
            m_ListBox.Size = ReLayout.Size(260, 250);
            m_ListBox.Location = ReLayout.Point(540, 0);
            m_ListBox.ForeColor = Color.FromArgb(51, 204, 102);
            m_ListBox.BackColor = Color.Black;
            m_ListBox.Visible = false;
            m_ocbBrowser.Controls.Add(m_ListBox);
            m_OCGraph = new OCGraph(460, 460);
            m_OCGraph.Size = ReLayout.Size(460, 460);
            m_OCGraph.Location = ReLayout.Point(0, 0);
            m_OCGraph.GraphBackColor = Color.Black;
            m_OCGraph.GridLineColor = Color.White;
            // Hidden until Redraw draws a result.
            m_OCGraph.Visible = false;
            m_ocbBrowser.Controls.Add(m_OCGraph);
        }

        /// <summary>The axis ids of the two circle axes (Inp_Section3_1 and _2).</summary>
        public override List<object> GetAdjustParamList()
        {
            // The axis ids exactly as typed on the page; GenerateAdjustCode subtracts 1 from the
            // same inputs for the name lookup.
            return new List<object>() {
                Utility.FastIntParse(m_ocbBrowser.ComponentProperty["Inp_Section3_1.Value"]),
                Utility.FastIntParse(m_ocbBrowser.ComponentProperty["Inp_Section3_2.Value"]) };
        }

        public override bool GenerateAdjustCode()
        {
            List<string> szInputList = new List<string>();
            for (int i = 1; i <= m_nProgInputNum; ++i)
                szInputList.Add(m_ocbBrowser.ComponentProperty[string.Format("Inp_Section3_{0}.Value", i)]);
            List<string> szAxisNames = new List<string>();
            // The page's axis ids start at 1 while GetName takes a 0-based index, so axis 1 is
            // looked up as 0.
            for (int i = 0; i < 2; ++i)
                szAxisNames.Add(Machine.Axis.GetName(Utility.FastIntParse(szInputList[i]) - 1, true));
            m_szNcCode = this.RetrieveCodeFromInputLists(szInputList, szAxisNames, "BallBarAdjust");
            return true;
        }

        public override bool ExecuteAdjustment()
        {
            m_OCGraph.Clear();
            // An empty result makes Redraw return at once, so a zoom click during the new run
            // cannot redraw the previous curves.
            m_LastResult = new AdjustEnum.ResultData();
            return base.ExecuteAdjustment();
        }

        public override void ExitAdjust()
        {
            // The graph and list box sit on the browser rather than on the page, so they are
            // cleared and hidden before the menu page is loaded.
            m_OCGraph.Clear();
            m_OCGraph.Visible = false;
            m_ListBox.Visible = false;
            m_ocbBrowser.LoadPage(Paths.Res.RePath(@"\Common\AppData\AdjustMenu.xml"), true);
        }

        public void ZoomIn()
        {
            // Doubles each point's distance from the centre: a point 10 units away is drawn 20
            // away.
            m_fZoom *= 2f;
            Redraw();
        }

        public void ZoomOut()
        {
            m_fZoom /= 2f;
            Redraw();
        }

        protected override void ShowAdjustResult(AdjustEnum.ResultData result)
        {
            m_LastResult = result;
            // Every new result starts unzoomed.
            m_fZoom = 1f;
            Redraw();
        }

        private void Redraw()
        {
            // With no result yet, or a run without channels, there is nothing to draw and the
            // graph is left as it is.
            if (m_LastResult.tChannelList == null || m_LastResult.tChannelList.Count == 0)
                return;
            m_OCGraph.Clear();
            m_OCGraph.Visible = true;
            m_OCGraph.BringToFront();
            foreach (AdjustEnum.Channel cha in m_LastResult.tChannelList)
            {
                // The sums are long so that many large coordinates do not overflow int.
                long nSumX = 0, nSumY = 0;
                foreach (Point p in cha.tPointList) { nSumX += p.X; nSumY += p.Y; }
                // The centre is the mean point: (0,10), (10,0), (0,-10) and (-10,0) give (0,0).
                int nCx = (int)(nSumX / cha.tPointList.Count), nCy = (int)(nSumY / cha.tPointList.Count);
                List<Point> tZoomed = new List<Point>();
                foreach (Point p in cha.tPointList)
                    tZoomed.Add(new Point(nCx + (int)((p.X - nCx) * m_fZoom), nCy + (int)((p.Y - nCy) * m_fZoom)));
                // Every channel is drawn red with a line width of 1.
                OCCurve ocCurve = new OCCurve(Color.Red, cha.szTitle, 1f);
                ocCurve.DataPoints = tZoomed;
                m_OCGraph.AddCurve(ocCurve);
            }
            m_OCGraph.Draw();
        }
    }
}

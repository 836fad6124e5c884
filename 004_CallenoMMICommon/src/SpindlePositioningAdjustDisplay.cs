/*
 * Runs the spindle positioning adjustment, limited to spindles whose port vendor is CALLENO_M2. A
 * one-second timer started in the constructor waits for a serial servo connection, then builds
 * parallel Calleno spindle ID and port lists and the selector items. Once servo data is ready, the
 * timer stops and loads four serial parameters per spindle into m_PDZone, then sets m_bPDFinished.
 * Until that flag is set, the parameter inputs show "-" and are disabled, and edits are ignored.
 * After it is set, an edit to Inp_Section2_n is stored into the zone row of the selected port.
 * GenerateAdjustCode fills the PositioningAdjust template block from the program inputs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Summary description for PositioningAdjustDisplay.
    /// </summary> 
    public class SpindlePositioningAdjustDisplay : SpindleAdjustDisplayBase
    {
        /// <summary>
        /// Polls every 1000 ms until servo data is ready, then disables itself.
        /// </summary>
        private System.Windows.Forms.Timer m_tmr_LoadSerialParameters;
        /// <summary>
        /// Parallel lists: entry i of each describes the same Calleno spindle; both are null until
        /// the servo first reports connected.
        /// </summary>
        private List<int> m_CallenoSpindleIDList;
        private List<int> m_CallenoSpindlePortNoList;
        /// <summary>
        /// Makes the spindle lists build only once, even though the timer keeps ticking until data
        /// is ready.
        /// </summary>
        private bool m_bCallenoSpindleListCompleted;
        /// <summary>
        /// Set only after m_PDZone is filled; it guards every zone access in this class.
        /// </summary>
        private bool m_bPDFinished;

        public SpindlePositioningAdjustDisplay(OCBrowser OCB)
            : base(OCB)
        {
            // The page path is set before InitAdjustVariables, and base Show loads it.
            m_szPageName = Paths.Res.RePath(@"\Common\AppData\SpindleAdjust_Positioning.xml");
            // This is this class's own InitAdjustVariables. It runs after the base's, so its names
            // and counts replace the base defaults.
            InitAdjustVariables();
        }

        #region Attribution
        public int CallenoSpindleCount
        {
            get
            {
                // Before the timer has built the lists there are no Calleno spindles to count.
                if (m_CallenoSpindlePortNoList == null)
                {
                    return 0;
                }
                return m_CallenoSpindlePortNoList.Count;
            }
        }
        #endregion

        #region Virtual Function
        public override void OCB_OnValueChanged(string szComponentName)
        {
            base.OCB_OnValueChanged(szComponentName);

            //ParamDescriptor value changed
            if (!m_bPDFinished)
            {
                return;
            }

            // The text after the 13-character prefix is parsed as the one-based input number, so
            // Inp_Section2_3 writes column 2.
            if (szComponentName.StartsWith("Inp_Section2_"))
            {
                int nCurPortNo = Utility.FastIntParse(m_szCurSpindlePort);
                int nCurSpindleNo = 0;
                // Finds the row of the selected port. If several entries match, the last one wins;
                // with no match, row 0 is used.
                for (int i = 0; i < m_CallenoSpindlePortNoList.Count; ++i)
                {
                    if (nCurPortNo == m_CallenoSpindlePortNoList[i])
                    {
                        nCurSpindleNo = i;
                    }
                }

                int nValueNo = Utility.FastIntParse(szComponentName.Substring(13)) - 1;
                m_PDZone[nCurSpindleNo, nValueNo].Value = Utility.FastIntParse(m_ocbBrowser.ComponentProperty[szComponentName + ".Value"]);
            }
        }

        public override List<object> GetAdjustParamList()
        {
            // The only parameter passed on is the current spindle ID.
            return new List<object>() { m_nCurSpindleID };
        }

        public override bool GenerateAdjustCode()
        {
            //Generate input item values for code generation
            List<string> szInputList1 = new List<string>();
            List<string> szInputList2 = new List<string>();
            // Inputs Inp_Section3_1..5 become list entries 0..4, so template token [0] takes
            // Inp_Section3_1. The second list stays empty.
            for (int i = 1; i <= m_nProgInputNum; ++i)
            {
                string szInputNum = string.Format("Inp_Section3_{0}.Value", i);
                szInputList1.Add(m_ocbBrowser.ComponentProperty[szInputNum]);
            }

            //Construct NCCode
            m_szNcCode = this.RetrieveCodeFromInputLists(szInputList1, szInputList2, "PositioningAdjust");
            return true;
        }

        public bool SetSpindlePosition()
        {
            // Spindle ID minus one selects the spindle's axis from AxisSpindle, which
            // AxisCorrespond then maps to the drive axis number used for serial access.
            int nAxisNo = Machine.Param.AxisCorrespond[Machine.Param.AxisSpindle[m_nCurSpindleID - 1]];
            int nPosition = 0;
            // Reads the drive value at 9330, writes it to 8812, then writes 1 to 10222. The first
            // failed call returns false, and later writes are skipped.
            if (!Machine.SerialServo.ReadData(nAxisNo, 9330, 4, ref nPosition))
            {
                return false;
            }

            if (!Machine.SerialServo.WriteData(nAxisNo, 8812, 4, nPosition))
            {
                return false;
            }

            if (!Machine.SerialServo.WriteData(nAxisNo, 10222, 4, 1))
            {
                return false;
            }
            return true;
        }
        
        public override void ExitAdjust()
        {
            base.ExitAdjust();

            int nAxisNo = Machine.Param.AxisCorrespond[Machine.Param.AxisSpindle[m_nCurSpindleID - 1]];
            // Writes 1 to 10222 on the current spindle's drive when leaving; the result of the
            // write is ignored.
            Machine.SerialServo.WriteData(nAxisNo, 10222, 4, 1);
        }

        protected override void ProcessValidSpindle()
        {
            // Null means the spindle lists are not built yet, so the input's Enabled state is left
            // untouched.
            if (m_CallenoSpindlePortNoList == null)
            {
                return;
            }

            if (m_CallenoSpindlePortNoList.Count > 1)
            {
                m_ocbBrowser.ComponentProperty[m_szValidSpindeInputName + ".Enabled"] = "True";
            }
            else
            {
                m_ocbBrowser.ComponentProperty[m_szValidSpindeInputName + ".Enabled"] = "False";
            }
        }

        protected override string ConstructSpindleListItems()
        {
            // During base construction this override runs before the lists exist, so it returns
            // "". The timer rebuilds the items once connected, and they reach the page on the next
            // Show.
            if (m_CallenoSpindleIDList == null || m_CallenoSpindlePortNoList == null)
            {
                return "";
            }

            List<string> szCaptionList = new List<string>();
            List<string> szValueList = new List<string>();
            for (int i = 0; i < m_CallenoSpindleIDList.Count; ++i)
            {
                // Same caption and value scheme as the base, but only for Calleno spindles.
                szCaptionList.Add(string.Format("S{0}{1}", m_CallenoSpindleIDList[i], Calleno.OpenCNC.ResMap.Lookup("MMI::SerialServo::Spindle")));
                szValueList.Add(m_CallenoSpindlePortNoList[i].ToString());
            }

            if (szValueList.Count < 1)
            {
                return "";
            }
            m_szCurSpindlePort = szValueList[0];
            return this.ConstructListItemString(szCaptionList, szValueList);
        }

        protected override void ShowParamDescriptor()
        {
            // Until the parameters are loaded, each input shows "-" as a String field and cannot
            // be edited.
            if (!m_bPDFinished)
            {
                //Disable ParamDescriptor inputs until they are loaded.
                for (int i = 0; i < m_nParamInputNum; ++i)
                {
                    string szValueName = string.Format("Inp_Section2_{0}.Value", i + 1);
                    string szFormatName = string.Format("Inp_Section2_{0}.InputFormat", i + 1);
                    string szEnableName = string.Format("Inp_Section2_{0}.Enabled", i + 1);

                    m_ocbBrowser.ComponentProperty[szFormatName] = "String";
                    m_ocbBrowser.ComponentProperty[szValueName] = "-";
                    m_ocbBrowser.ComponentProperty[szEnableName] = "False";
                }
                return;
            }

            int nCurPortNo = Utility.FastIntParse(m_szCurSpindlePort);
            int nCurSpindleNo = 0;
            // Row lookup matches the one in OCB_OnValueChanged, so display and write-back use the
            // same row.
            for (int i = 0; i < m_CallenoSpindlePortNoList.Count; ++i)
            {
                if (nCurPortNo == m_CallenoSpindlePortNoList[i])
                {
                    nCurSpindleNo = i;
                }
            }

            for (int i = 0; i < m_nParamInputNum; ++i)
            {
                string szValueName = string.Format("Inp_Section2_{0}.Value", i + 1);
                string szRangeName = string.Format("Inp_Section2_{0}.InputRange", i + 1);
                string szFormatName = string.Format("Inp_Section2_{0}.InputFormat", i + 1);
                string szEnableName = string.Format("Inp_Section2_{0}.Enabled", i + 1);

                m_ocbBrowser.ComponentProperty[szEnableName] = "True";
                m_ocbBrowser.ComponentProperty[szFormatName] = "Long";
                // Column i of the row maps to input Inp_Section2_(i+1).
                m_ocbBrowser.ComponentProperty[szRangeName] = m_PDZone[nCurSpindleNo, i].Range;
                m_ocbBrowser.ComponentProperty[szValueName] = m_PDZone[nCurSpindleNo, i].Value.ToString();
            }
        }
        #endregion

        #region Init Funcitons
        private void InitAdjustVariables()
        {
            m_CurAdjustType = AdjustEnum.EAdjustType.SpindlePositioning;
            // Counts read by the base: one debug label, four parameter inputs, five program
            // inputs. The axis-group and valid-spindle inputs are the last two program inputs.
            m_nAdjustResultNum = 1;
            m_nParamInputNum = 4;
            m_nProgInputNum = 5;
            m_szAxisGroupInputName = "Inp_Section3_4";
            m_szValidSpindeInputName = "Inp_Section3_5";

            m_szXLabel = Calleno.OpenCNC.ResMap.Lookup("MMI::AdjustApplication::X_TIME");
            m_szYLabel = Calleno.OpenCNC.ResMap.Lookup("MMI::AdjustApplication::Y_VELOCITY");
            m_bCallenoSpindleListCompleted = false;
            m_bPDFinished = false;

            //Load Serial Parameters
            m_tmr_LoadSerialParameters = new System.Windows.Forms.Timer();
            m_tmr_LoadSerialParameters.Interval = 1000;
            m_tmr_LoadSerialParameters.Tick += new System.EventHandler(this.m_tmr_LoadSerialParameters_Tick);
            m_tmr_LoadSerialParameters.Enabled = true;
        }
        #endregion

        #region Event Functions
        private void m_tmr_LoadSerialParameters_Tick(object sender, EventArgs e)
        {
            // Spindle lists are built on the first tick that sees a connection, and the selector
            // items are rebuilt from them.
            if (Machine.SerialServo.isConnect && !m_bCallenoSpindleListCompleted)
            {
                ConstructCallenoSpindleInfo();
                m_bCallenoSpindleListCompleted = true;
                m_szSpindleListItems = ConstructSpindleListItems();
            }

            // The timer keeps running until servo data is ready, and only then stops.
            if (!Machine.SerialServo.isServoDataReady)
            {
                return;
            }
            m_tmr_LoadSerialParameters.Enabled = false;

            // With no Calleno spindles the zone is never built, so m_bPDFinished stays false and
            // the inputs stay disabled.
            if (m_CallenoSpindleIDList.Count == 0)
            {
                return;
            }

            //Construct ParameterDescriptor info.
            ConstructParamDescriptor();
        }
        #endregion

        #region Private Functions
        private void ConstructCallenoSpindleInfo()
        {
            //Record Calleno SpindleID/PortNo info.
            m_CallenoSpindleIDList = new List<int>();
            m_CallenoSpindlePortNoList = new List<int>();
            for (int i = 0; i < Machine.SerialServo.SpindlePortNoList.Count; ++i)
            {
                int nPortNo = Machine.SerialServo.SpindlePortNoList[i];
                // The vendor list is indexed by port number, not by list position.
                SerialServoEnum.Vendor tVendorID = Machine.SerialServo.VendorIdByPortList[nPortNo];
                if (tVendorID == SerialServoEnum.Vendor.CALLENO_M2)
                {
                    m_CallenoSpindleIDList.Add(Machine.SerialServo.SpindleIdList[i]);
                    m_CallenoSpindlePortNoList.Add(Machine.SerialServo.SpindlePortNoList[i]);
                }
            }
        }

        private void ConstructParamDescriptor()
        {
            // Zone size is one row per Calleno spindle by m_nParamInputNum columns. The four loads
            // below fill those columns in input order.
            m_PDZone = new TParamDescriptorZone(EParamType.SerialParam, m_CallenoSpindleIDList.Count, m_nParamInputNum);
            TunningCommandList tDriver = DriverInfo.GetDriverListByVendorID(2000);
            for (int i = 0; i < m_CallenoSpindleIDList.Count; ++i)
            {
                int nPortNo = m_CallenoSpindlePortNoList[i];
                m_PDZone[i, 0].LoadParamInfo("P6-10", tDriver, nPortNo);
                m_PDZone[i, 1].LoadParamInfo("P6-11", tDriver, nPortNo);
                m_PDZone[i, 2].LoadParamInfo("P6-12", tDriver, nPortNo);
                m_PDZone[i, 3].LoadParamInfo("P6-21", tDriver, nPortNo);
            }
            // Set last, so the guarded code never sees a partly loaded zone.
            m_bPDFinished = true;
        }
        #endregion
    }
}

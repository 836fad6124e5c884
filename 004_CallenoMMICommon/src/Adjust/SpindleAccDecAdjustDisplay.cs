/*
 * The constructor loads a parameter zone of system parameters, sized 6 by m_nParamInputNum, from
 * the "AccDec Adjust" filter. Edits to Section 2 inputs are written into the current spindle's
 * cell of that zone. GenerateAdjustCode fills the "AccDecAdjust" template from the five Section 3
 * inputs for the current spindle, with an axis-group line first when axis groups are enabled. The
 * run's only parameter is the current spindle id.
 */
using System;
using System.Collections.Generic;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Spindle acceleration/deceleration tuning page: the spindle's acc/dec parameters in
    /// Section 2 and the test program inputs in Section 3.
    /// </summary>
    public class SpindleAccDecAdjustDisplay : SpindleAdjustDisplayBase
    {
        public SpindleAccDecAdjustDisplay(OCBrowser OCB)
            : base(OCB)
        {
            m_szPageName = Paths.Res.RePath(@"\Common\AppData\SpindleAdjust_AccDec.xml");
            m_CurAdjustType = AdjustEnum.EAdjustType.SpindleAccDec;
            m_nAdjustResultNum = 3;
            m_nParamInputNum = 2;
            m_nProgInputNum = 5;
            m_szAxisGroupInputName = "Inp_Section3_4";
            m_szValidSpindeInputName = "Inp_Section3_5";
            m_szXLabel = ResMap.Lookup("MMI::AdjustApplication::X_TIME");
            m_szYLabel = ResMap.Lookup("MMI::AdjustApplication::Y_VELOCITY");

            m_PDZone = new TParamDescriptorZone(EParamType.SysParam, 6, m_nParamInputNum);
            TParamSpec[] ParamSchemaArray = Cnc.Param.GetSchema();
            ParamFilter MyFilter = new ParamFilter(ParamSchemaArray, Paths.Res.RePath(@"\Common\AdjustParam.Xml"), "AccDec Adjust", false);
            // Both sets of bounds are checked: a filter with fewer rows or columns leaves the
            // remaining cells unloaded, and a larger one is cut to the zone.
            for (int y = 0; y < m_PDZone.RowSize && y < MyFilter.IndexArray2D.Count; ++y)
                for (int x = 0; x < m_PDZone.ColSize && x < MyFilter.IndexArray2D[y].Count; ++x)
                    m_PDZone[x, y].LoadParamInfo(ParamSchemaArray[MyFilter.IndexArray2D[y][x]].No.ToString(), ParamSchemaArray[MyFilter.IndexArray2D[y][x]]);
        }

        public override void OCB_OnValueChanged(string szComponentName)
        {
            base.OCB_OnValueChanged(szComponentName);
            if (szComponentName.StartsWith("Inp_Section2_"))
            {
                // Substring(13) skips the 13-character prefix "Inp_Section2_", so "Inp_Section2_2"
                // gives column 1.
                int nParamCol = Utility.FastIntParse(szComponentName.Substring(13)) - 1;
                // The first index is the spindle and the second the parameter, so spindle 1's
                // second parameter is cell [0, 1].
                m_PDZone[m_nCurSpindleID - 1, nParamCol].Value = Utility.FastIntParse(m_ocbBrowser.ComponentProperty[szComponentName + ".Value"]);
            }
        }

        public override List<object> GetAdjustParamList()
        {
            return new List<object>() { m_nCurSpindleID };
        }

        public override bool GenerateAdjustCode()
        {
            List<string> szInputList1 = new List<string>();
            for (int i = 1; i <= m_nProgInputNum; ++i)
                szInputList1.Add(m_ocbBrowser.ComponentProperty[string.Format("Inp_Section3_{0}.Value", i)]);
            m_szNcCode = "";
            // With axis groups on, the program begins with "$" and the group from Inp_Section3_4,
            // for example "$2" and a line break, before the generated code.
            if (Machine.Param.isEnableAxesGroup())
                m_szNcCode = "$" + m_ocbBrowser.ComponentProperty[m_szAxisGroupInputName + ".Value"] + "\r\n";
            // The current spindle id alone is passed as the name list.
            m_szNcCode += this.RetrieveCodeFromInputLists(szInputList1, new List<string>() { m_nCurSpindleID.ToString() }, "AccDecAdjust");
            return true;
        }
    }
}

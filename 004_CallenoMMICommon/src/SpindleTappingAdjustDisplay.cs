/*
 * Drives the spindle tapping adjust page: it keeps the chosen axis group, linear axis and plane,
 * and builds the NC program for the tapping test. The constructor sets up the page path, the input
 * counts and the parameter grid. OCB_OnValueChanged keeps these fields in step with user edits,
 * rebuilding the linear-axis list whenever the axis group changes. GenerateAdjustCode reads all
 * eleven program inputs and adds the plane and axis-move lines to the generated code, wrapped in
 * axis-group markers when axis groups are enabled.
 */
using static Calleno.OpenCNC.Cnc;
using Calleno.OpenCNC.Forms;
using System;
using System.Collections.Generic;
using Calleno.MMICommon.Tools;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.AdjustEnum;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class SpindleTappingAdjustDisplay : SpindleAdjustDisplayBase
    {
        private int m_nCurAxisGroup;
        private int m_nCurLinearAxisID;
        private string m_szFeedRateListItems;
        private string m_szCurPlane;

        public SpindleTappingAdjustDisplay(OCBrowser OCB)
            : base(OCB)
        {
            m_szPageName = Paths.Res.RePath(@"\Common\AppData\SpindleAdjust_Tapping.xml");
            InitAdjustVariables();
            ConstructParamDescriptor();
        }

        public override void OCB_OnValueChanged(string szComponentName)
        {
            base.OCB_OnValueChanged(szComponentName);
            if (szComponentName.StartsWith("Inp_Section3_9"))
            {
                // Changing the axis group rebuilds the linear-axis choices, which also resets the
                // selected axis to the first valid one in the new group.
                m_nCurAxisGroup = Utility.FastIntParse(m_ocbBrowser.ComponentProperty["Inp_Section3_9.Value"]);
                m_szFeedRateListItems = UpdateFeedRateList();
                m_ocbBrowser.ComponentProperty["Inp_Section3_11.ListItems"] = m_szFeedRateListItems;
            }
            else if (szComponentName.StartsWith("Inp_Section3_11"))
            {
                m_nCurLinearAxisID = Utility.FastIntParse(m_ocbBrowser.ComponentProperty["Inp_Section3_11.Value"]);
            }
            else if(szComponentName.StartsWith("Inp_Section2_"))
            {
                int nParamRow = m_nCurSpindleID - 1;
                // The column comes from the number after the 13-character prefix "Inp_Section2_":
                // for example, "Inp_Section2_2" writes column 1 of the current spindle's row.
                int nParamCol = Utility.FastIntParse(szComponentName.Substring(13))-1;
                m_PDZone[nParamRow, nParamCol].Value = Utility.FastIntParse(m_ocbBrowser.ComponentProperty[szComponentName + ".Value"]);
            }
        }
        public override bool Show()
        {
            base.Show();
            // After the base page is shown, the cached axis list and selection are pushed back so
            // the page matches the current axis group.
            m_ocbBrowser.ComponentProperty["Inp_Section3_11.ListItems"] = m_szFeedRateListItems;
            m_ocbBrowser.ComponentProperty["Inp_Section3_11.Value"] = m_nCurLinearAxisID.ToString();
            return true;
        }

        public override List<object> GetAdjustParamList()
        {
            List<object> alAdjustParamList = new List<object>();
            // Only the axis group is passed on as an adjust parameter.
            alAdjustParamList.Add(m_nCurAxisGroup);
            return alAdjustParamList;
        }

        public override bool GenerateAdjustCode()
        {
            // This has to run first so the plane label reflects the page's current plane choice.
            UpdatePlaneText();
            List<string> alProgParamList = new List<string>();
            List<string> alLabelList = new List<string>();

            // Program inputs are read in order from Inp_Section3_1 to Inp_Section3_11, one for
            // each of m_nProgInputNum.
            for (int i = 1; i <= m_nProgInputNum; i++)
            {
                string szCompName = string.Format("Inp_Section3_{0}.Value", i);
                alProgParamList.Add(m_ocbBrowser.ComponentProperty[szCompName]);
            }

            alLabelList.Add(m_szCurPlane);
            alLabelList.Add(GetLinearAxisLineCode());

            string szAxisGroupString = "";
            bool bAxisGroup2 = false;
            bool bAxisGroup1 = false;

            if (Machine.Param.isEnableAxesGroup())
            {
                // The marker is "$" followed by the group number, for example "$2".
                szAxisGroupString = "$" + m_ocbBrowser.ComponentProperty[m_szAxisGroupInputName + ".Value"];

                if (Utility.FastIntParse(m_ocbBrowser.ComponentProperty[m_szAxisGroupInputName + ".Value"]) == 2)
                {
                    bAxisGroup2 = true;
                }
                else
                {
                    bAxisGroup1 = true;
                }
            }

            // Group 2 gives "$1\r\n$2<code>"; group 1 gives "$1<code>$2"; with axis groups
            // disabled only the code is appended.
            if (bAxisGroup2)
            {
                m_szNcCode += "$1\r\n";
            }

            m_szNcCode += szAxisGroupString;
            m_szNcCode += RetrieveCodeFromInputLists(alProgParamList, alLabelList, "TappingAdjust");

            if (bAxisGroup1)
            {
                m_szNcCode += "$2";
            }

            return true;
        }

        private void InitAdjustVariables()
        {
            m_CurAdjustType = EAdjustType.SpindleTapping;
            m_nAdjustResultNum = 1;
            m_nParamInputNum = 2;
            m_nProgInputNum = 11;
            //Inp_Section3_1 : plane
            //Inp_Section3_4 : tapping distance
            //Inp_Section3_8 : valid spindle
            //Inp_Section3_9 : axis group
            //Inp_Section3_11 : linear axis
            m_szAxisGroupInputName = "Inp_Section3_9";
            m_szValidSpindeInputName = "Inp_Section3_8";

            m_szXLabel = ResMap.Lookup("MMI::AdjustApplication::X_TIME");
            m_szYLabel = ResMap.Lookup("MMI::AdjustApplication::Y_SYNCERR");

            m_nCurAxisGroup = 1;
            // Default selections are plane 17, axis group 1 and linear axis 3. UpdateFeedRateList
            // then replaces the axis with the first linear axis it finds in group 1, or 0 if there
            // is none.
            m_nCurLinearAxisID = 3;
            m_szCurPlane = "17";
            m_szFeedRateListItems = UpdateFeedRateList();
        }

        private void ConstructParamDescriptor()
        {
            // The grid has 6 rows by m_nParamInputNum (2) columns. Each cell is loaded from the
            // schema entry that the "Tapping Adjust" filter picks for that position.
            m_PDZone = new TParamDescriptorZone(EParamType.SysParam, 6, m_nParamInputNum);
            TParamSpec[] ParamSchemaArray = Cnc.Param.GetSchema();
            ParamFilter MyFilter = new ParamFilter(ParamSchemaArray, Paths.Res.RePath(@"\Common\AdjustParam.Xml"), "Tapping Adjust", false);

            for (int y = 0; y < m_PDZone.RowSize; ++y)
            {
                for (int x = 0; x < m_PDZone.ColSize; ++x)
                {
                    m_PDZone[x, y].LoadParamInfo(ParamSchemaArray[MyFilter.IndexArray2D[y][x]].No.ToString(),
                        ParamSchemaArray[MyFilter.IndexArray2D[y][x]]);
                }
            }
        }

        private string UpdateFeedRateList()
        {
            List<string> stringList = new List<string>();
            List<string> valueList = new List<string>();
            // Supported axis IDs are 1-based, while the Machine.Axis queries take 0-based indexes,
            // hence the subtraction.
            for (int i = 0; i < Machine.Axis.SupportAxesID.Count; ++i)
            {
                int nIndex = Machine.Axis.SupportAxesID[i];
                if (Machine.Axis.isBelongToAxisGroup(nIndex - 1, m_nCurAxisGroup) && Machine.Axis.isEnable(nIndex - 1) && Machine.Axis.isLinear(nIndex - 1))
                {
                    stringList.Add(Machine.Axis.GetName(nIndex - 1, true));
                    valueList.Add(nIndex.ToString());
                }
            }

            // With no matching axis the selection becomes 0, and GetLinearAxisLineCode then
            // produces no move line.
            if (stringList.Count == 0)
            {
                m_nCurLinearAxisID = 0;
                return "";
            }
            else
            {
                //Select Default Axis
                m_nCurLinearAxisID = Utility.FastIntParse(valueList[0]);
                return ConstructListItemString(stringList, valueList);
            }
        }
        
        private void UpdatePlaneText()
        {
            string szPlaneID = m_ocbBrowser.ComponentProperty["Inp_Section3_1.Value"];
            // Any value other than 17, 18 or 19 keeps the previous plane text.
            switch(szPlaneID)
            {
                case "17":
                    m_szCurPlane = "X0. Y0.";
                    break;
                case "18":
                    m_szCurPlane = "Z0. X0.";
                    break;
                case "19":
                    m_szCurPlane = "Y0. Z0.";
                    break;
            }
        }

        private string GetLinearAxisLineCode()
        {
            string szRetCode = "";
            if (m_nCurLinearAxisID > 0)
            {
                string szAxisName = Machine.Axis.GetName(m_nCurLinearAxisID - 1, true);
                // Axis names longer than one character get "=" before the distance: with a
                // distance of "10.", axis "Z" gives "Z10." and axis "Z2" gives "Z2=10.".
                if (szAxisName.Length > 1)
                {
                    szAxisName += "=";
                }
                string szMove = m_ocbBrowser.ComponentProperty["Inp_Section3_4.Value"];
                szRetCode = string.Format("{0}{1}", szAxisName, szMove);
            }

            return szRetCode;
        }
    }
}

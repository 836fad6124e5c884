/*
 * Builds OCSimuView controls from OCSimu nodes in an XML page description. GetInfos takes each
 * OCSimu child of the given node, builds an Info with GetInfo, appends it to the caller's list and
 * registers it in ExtCompManager.extComps under its Name. GetInfo copies layout, view, colour,
 * angle and margin values onto the new control. A simulation mode or angle that cannot be
 * converted to a number is parsed with ComApi.AnalysisStorage and kept in the Info instead.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Generic;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
	public class SimuView 
    {
        /// <summary>
        /// Holds the control together with the settings that were not plain numbers. It also holds
        /// margin, the Xmin–Zmax bounds read from the node.
        /// </summary>
        public class Info : ComApi.ComInfo
        {
            public ComApi.Storage fileStorage;
            public DateTime currentFileModifyTime;
            public ComApi.Storage mode;
            public ComApi.Storage verticalAngle;
            public ComApi.Storage horzontalAngle;
            public OCSimuView.TObjectMargin margin;
        }

        public static void GetInfos(XmlNode rootNode, string filename, List<Info> infos)
        {
            XmlNodeList ocsimuNodes;
            int nodeCnt;
            Info info;
            
            //搜尋根節點下的所有ocsimu節點
            ocsimuNodes = rootNode.SelectNodes("OCSimu");
            nodeCnt = ocsimuNodes.Count;

            //分析每個ocsimu節點，取出其中各項屬性及相關節點屬性值
            for (int i = 0; i < nodeCnt; ++i)
            {
                info = GetInfo(ocsimuNodes[i]);
                infos.Add(info);
                // Registered under the Name value read at the end of GetInfo.
                ExtCompManager.extComps.Add(info.name, info);
            }
        }

        private static Info GetInfo(XmlNode simuNode)
        {
            Info info;
            OCSimuView ocsimu;
            string topString;
            string leftString;
            string widthString;
            string heightString;
            bool locationValid;
            bool sizeValid;
            string quadrantString;
            string viewModeString;
            string xmin;
            string ymin;
            string zmin;
            string xmax;
            string ymax;
            string zmax;

            info = new Info();
            info.obj = new OCSimuView();
            ocsimu = (OCSimuView)info.obj;

            topString = ComApi.GetNodeVal(simuNode, "Top");
            leftString = ComApi.GetNodeVal(simuNode, "Left");
            widthString = ComApi.GetNodeVal(simuNode, "Width");
            heightString = ComApi.GetNodeVal(simuNode, "Height");
            // Each pair is applied only if both values are numbers. For example, Top="10" with
            // Left="abc" leaves the location at the control's default while the size may still be
            // set.
            locationValid = (Utility.isNumber(topString) && Utility.isNumber(leftString));
            sizeValid = (Utility.isNumber(widthString) && Utility.isNumber(heightString));

            //屬性值合法(都是數值)的話,就可以設定SimuView的屬性
            if (locationValid)
            {
                // ReLayout.Point gets Left first and Top second, matching x then y.
                info.obj.Location = MMICommon.Tools.ReLayout.Point(Utility.FastIntParse(leftString),
                                                   Utility.FastIntParse(topString));
            }

            if (sizeValid)
            {
                info.obj.Size = MMICommon.Tools.ReLayout.Size(Utility.FastIntParse(widthString),
                                                   Utility.FastIntParse(heightString));
            }

            quadrantString = ComApi.GetNodeVal(simuNode, "Quadrant");
            viewModeString = ComApi.GetNodeVal(simuNode, "ViewMode");

            if (Utility.isNumber(quadrantString))
            {
                // Any number is cast to the enum without a range check, so a value with no
                // matching member is still stored.
                ocsimu.Quadrant = (OCSimuView.EQuadrant)Convert.ToInt32(quadrantString);
            }

            if (Utility.isNumber(viewModeString))
            {
                ocsimu.ViewpointMode = (OCSimuView.EViewpointMode)Convert.ToInt32(viewModeString);
            }

            ocsimu.FrameColor = Format.StringToColor(ComApi.GetNodeVal(simuNode, "FramColor"));
            ocsimu.ForeColor = Format.StringToColor(ComApi.GetNodeVal(simuNode, "PathColor"));

            try
            {
                //簡易視窗模式
                ocsimu.OpMode = (OCSimuView.EOpMode)Convert.ToInt32(ComApi.GetNodeVal(simuNode, "SimuMode"));
                // FALLOW_SYSTEM turns AutoMargin off so the margins from the node are used; every
                // other mode turns it on. If the conversion throws, AutoMargin keeps the control's
                // default.
                if (ocsimu.OpMode == OCSimuView.EOpMode.FALLOW_SYSTEM)
                {
                    ocsimu.AutoMargin = false;
                }
                else
                {
                    ocsimu.AutoMargin = true;
                }
            }
            catch
            {
                // Reached when SimuMode is not an integer; the raw text is parsed as a storage
                // reference and kept in info.mode.
                info.mode = ComApi.AnalysisStorage(ComApi.GetNodeVal(simuNode, "SimuMode"));
            }

            try
            {
                // A numeric angle goes straight onto the control; otherwise it is stored as a
                // storage reference in the Info. The horizontal angle below works the same way.
                ocsimu.VerticalAngle = Convert.ToDouble(ComApi.GetNodeVal(simuNode, "VerticalAngle"));
            }
            catch
            {
                info.verticalAngle = ComApi.AnalysisStorage(ComApi.GetNodeVal(simuNode, "VerticalAngle"));
            }

            try
            {
                ocsimu.HorzontalAngle = Convert.ToDouble(ComApi.GetNodeVal(simuNode, "HorizontalAngle"));
            }
            catch
            {
                info.horzontalAngle = ComApi.AnalysisStorage(ComApi.GetNodeVal(simuNode, "HorizontalAngle"));
            }

            //自定輔助線範圍
            xmin = ComApi.GetNodeVal(simuNode, "Xmin");
            ymin = ComApi.GetNodeVal(simuNode, "Ymin");
            zmin = ComApi.GetNodeVal(simuNode, "Zmin");
            xmax = ComApi.GetNodeVal(simuNode, "Xmax");
            ymax = ComApi.GetNodeVal(simuNode, "Ymax");
            zmax = ComApi.GetNodeVal(simuNode, "Zmax");

            // Each bound is set on its own, so a missing or non-numeric bound keeps the value it
            // already had in info.margin.
            if (Utility.isNumber(xmin))
            {
                info.margin.Xmin = Convert.ToDouble(xmin);
            }

            if (Utility.isNumber(ymin))
            {
                info.margin.Ymin = Convert.ToDouble(ymin);
            }

            if (Utility.isNumber(zmin))
            {
                info.margin.Zmin = Convert.ToDouble(zmin);
            }

            if (Utility.isNumber(xmax))
            {
                info.margin.Xmax = Convert.ToDouble(xmax);
            }

            if (Utility.isNumber(ymax))
            {
                info.margin.Ymax = Convert.ToDouble(ymax);
            }

            if (Utility.isNumber(zmax))
            {
                info.margin.Zmax = Convert.ToDouble(zmax);
            }

            // The margins reach the control only when AutoMargin is off, that is when SimuMode was
            // FALLOW_SYSTEM or when the control's default was left unchanged.
            if (!ocsimu.AutoMargin)
            {
                //Automargin是OCSimu自行判斷範圍用的參數, SimuView自己去判斷的時候就用info來進行,因此info設定ECSimu的AutoMargin
                ocsimu.ObjectMargin = info.margin;
            }

            // The file source and the invisible device are kept as storage references.
            info.fileStorage = ComApi.AnalysisStorage(ComApi.GetNodeVal(simuNode, "FileSource"));
            info.invisiStorage = ComApi.AnalysisStorage(ComApi.GetNodeVal(simuNode, "InvisibleDevice"));
            info.name = ComApi.GetNodeVal(simuNode, "Name");

            return info;
        }
    }	
}

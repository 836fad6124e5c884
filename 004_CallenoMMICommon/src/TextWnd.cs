/*
 * Builds OCText controls from the OCText child nodes of an XML layout node. GetInfos wraps each
 * node in an Info through GetInfo, appends it to the caller's list and registers it in
 * ExtCompManager.extComps under its Name value. GetInfo reads position, size, axes group, colours,
 * mode and storage sources from the node, keeping defaults where a value is empty or not numeric.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// ProgramWnd 顯示檔案內容的Control
    /// </summary>
    public class TextWnd
    {
        /// <summary>
        /// Holds one OCText in obj together with the storage values parsed from FileSource and Mode
        /// and the axes group number read from AxesGp.
        /// </summary>
        public class Info : ComApi.ComInfo
        {
            public ComApi.Storage fileStorage;//檔案位置 HD or DSP
            public ComApi.Storage mode;//Edit or View

            public DateTime currentFileModifyTime;

            public int nAxesGp;
        }

        public static void GetInfos(System.Xml.XmlNode rootNode, string filename, List<Info> infos)
        {
            System.Xml.XmlNodeList textNodeLst = rootNode.SelectNodes("OCText");
            int count = textNodeLst.Count;
            for (int i = 0; i < count; i++)
            { 
                // Each Info goes both into the caller's list and into the shared registry under
                // its name.
                Info cInfo = GetInfo(textNodeLst[i]);
                infos.Add(cInfo);
                ExtCompManager.extComps.Add(cInfo.name, cInfo);
            }
        }

        private static Info GetInfo(System.Xml.XmlNode textNode)
        {
            Info info = new Info();
            info.obj = new OCText();
            OCText texObj = (OCText)info.obj;
            // Starts as black text on white; the ForeColor and BackColor nodes replace these only
            // when non-empty.
            texObj.ForeColor = Color.Black;
            texObj.BackColor = Color.White;

            //讀取範圍及大小值
            string top = ComApi.GetNodeVal(textNode, "Top");
            string left = ComApi.GetNodeVal(textNode, "Left");
            string width = ComApi.GetNodeVal(textNode, "Width");
            string height = ComApi.GetNodeVal(textNode, "Height");
            string axesGpNode = ComApi.GetNodeVal(textNode, "AxesGp");

            // Location is set only when both Top and Left are numbers, and size only when both
            // Width and Height are, each passed through ReLayout; otherwise the control keeps its
            // default.
            bool topLeftExist = Utility.isNumber(top) &&
                Utility.isNumber(left);
            bool widthHeightExist = Utility.isNumber(width) &&
                Utility.isNumber(height);

            {
                if (topLeftExist)
                {
                    info.obj.Location = ReLayout.Point(Utility.FastIntParse(left), Utility.FastIntParse(top));
                }
                if (widthHeightExist)
                {
                    info.obj.Size = ReLayout.Size(Utility.FastIntParse(width),
                        Utility.FastIntParse(height));
                }
            }
            // nAxesGp stays at its default of 0 unless AxesGp is numeric.
            if (Utility.isNumber(axesGpNode))
            {
                info.nAxesGp = Convert.ToInt32(axesGpNode);
            }
            string foreColor;
            foreColor = ComApi.GetNodeVal(textNode, "ForeColor");
            if (foreColor != "")
            {
                texObj.ForeColor = Format.StringToColor(foreColor);
            }
            string backColor;
            backColor = ComApi.GetNodeVal(textNode, "BackColor");
            if (backColor != "")
            {
                texObj.BackColor = Format.StringToColor(backColor);
            }
            // A Mode value that converts to an integer becomes the OpMode; if the conversion
            // throws, the same text is parsed as a storage value into mode instead.
            try
            {
                texObj.OpMode = (OCText.EOpMode)Convert.ToInt32
                    (ComApi.GetNodeVal(textNode, "Mode"));
            }
            catch
            {
                info.mode = ComApi.AnalysisStorage(
                ComApi.GetNodeVal(textNode, "Mode"));
            }
            //分析檔案來源
            info.fileStorage = ComApi.AnalysisStorage(
                ComApi.GetNodeVal(textNode, "FileSource"));

            //分析非可視來源
            info.invisiStorage = ComApi.AnalysisStorage(
                ComApi.GetNodeVal(textNode, "InvisibleDevice"));

            info.name = ComApi.GetNodeVal(textNode, "Name");

            // Every text control built here is made editable.
            texObj.isEditable = true;
            return info;
        }
    }
}

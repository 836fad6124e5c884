/*
 * Builds file-list controls from XML. GetInfos turns every FileList child of rootNode into an Info
 * that holds a configured OBFileList. It adds each Info to the caller's list and registers it by
 * name in ExtCompManager.extComps. GetInfo reads each setting through ComApi.GetNodeVal, so tag
 * names match regardless of case and absent tags read as "".
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;
using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
	/// <summary>
	/// Summary description for LT_View.
	/// </summary>
	public class LtView
    {    	
        /// <summary>
        /// Adds two settings to the common control data: the register address parsed from
        /// SelectedStorage and the raw SelectedActions text.
        /// </summary>
        public class Info : ComApi.ComInfo
        {
            public ComApi.Storage selStorage;
            public string selActions;
        }

        public static void GetInfos(XmlNode rootNode, string filename, List<Info> infos)
        {
            XmlNodeList ctlNodeList = rootNode.SelectNodes("FileList");
            int ctlsCnt = ctlNodeList.Count;
            for (int n = 0; n < ctlsCnt; n++)
            {
                Info i = GetInfo(ctlNodeList[n]);
                infos.Add(i);
                ExtCompManager.extComps.Add(i.name, i);
            }
        }

        /// <summary>
        /// Position is applied only when Top and Left both pass Utility.isNumber, and size only
        /// when Width and Height both do. Both go through ReLayout. Absent colors fall back to
        /// black text on white.
        /// </summary>
        private static Info GetInfo(XmlNode ltviewNode)
        {                       
            Info info = new Info();
            info.obj = new OBFileList();
            OBFileList obj = (OBFileList)info.obj;
            string tmpTop = ComApi.GetNodeVal(ltviewNode, "Top");
            string tmpLeft = ComApi.GetNodeVal(ltviewNode, "Left");
            string tmpWidth = ComApi.GetNodeVal(ltviewNode, "Width");
            string tmpHeight = ComApi.GetNodeVal(ltviewNode, "Height");
            bool bPos = Utility.isNumber(tmpTop) && Utility.isNumber(tmpLeft);
            bool bSize = Utility.isNumber(tmpWidth) && Utility.isNumber(tmpHeight);
            if (bPos)
                info.obj.Location = ReLayout.Point(Utility.FastIntParse(tmpLeft), Utility.FastIntParse(tmpTop));
            if (bSize)
                info.obj.Size = ReLayout.Size(Utility.FastIntParse(tmpWidth), Utility.FastIntParse(tmpHeight));  //need parameter 物件必須先依照大小縮放
            string tmpForeColor = ComApi.GetNodeVal(ltviewNode, "ForeColor");
            if (tmpForeColor == "")
                obj.ForeColor = System.Drawing.Color.Black;
            else
                obj.ForeColor = Format.StringToColor(tmpForeColor);
            string tmpBackColor = ComApi.GetNodeVal(ltviewNode, "BackColor");
            if (tmpBackColor == "")
                obj.BackColor = System.Drawing.Color.White;
            else
                obj.BackColor = Format.StringToColor(tmpBackColor); 
            // A missing or malformed storage setting yields a Storage with a null type.
            info.invisiStorage = ComApi.AnalysisStorage(ComApi.GetNodeVal(ltviewNode, "InvisibleDevice"));
            info.selStorage = ComApi.AnalysisStorage(ComApi.GetNodeVal(ltviewNode, "SelectedStorage"));
            info.selActions = ComApi.GetNodeVal(ltviewNode, "SelectedActions");
            obj.DirPath = ComApi.GetNodeVal(ltviewNode, "Directory");
            info.name = ComApi.GetNodeVal(ltviewNode, "Name");
            obj.Filter = ComApi.GetNodeVal(ltviewNode, "Filter");
            // Column widths are nested tags, for example <NameCol><Length>320</Length></NameCol>.
            // Each is set only when numeric, and unlike position and size it is used without
            // ReLayout.
            string tmpNameLength = ComApi.GetNodeVal(ltviewNode, "NameCol/Length");
            string tmpSizeLength = ComApi.GetNodeVal(ltviewNode, "SizeCol/Length");
            string tmpDateLength = ComApi.GetNodeVal(ltviewNode, "TimeCol/Length");
            string tmpCommentLength = ComApi.GetNodeVal(ltviewNode, "CommentCol/Length");
            if (Utility.isNumber(tmpNameLength))
                obj.NameLength = Convert.ToInt32(tmpNameLength);
            if (Utility.isNumber(tmpSizeLength))
                obj.SizeLength = Convert.ToInt32(tmpSizeLength);
            if (Utility.isNumber(tmpDateLength))
                obj.DateLength = Convert.ToInt32(tmpDateLength);
            if (Utility.isNumber(tmpCommentLength))
                obj.CommentLength = Convert.ToInt32(tmpCommentLength);
            return info;
        }
    }
}

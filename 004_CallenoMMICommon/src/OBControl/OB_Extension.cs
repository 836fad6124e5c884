/*
 * Extends the OCBrowser screen control so that screen XML files whose SCREEN element carries the
 * DotNetExtension attribute value are rewritten before display, while other files go to the base
 * loader. LoadPage_OB_Extension parses such a file in three ways: ordinary top-level elements are
 * kept as text, INPUT elements are also handed to InputNode together with MappingArray, and
 * CoordBox elements become CoordBoxNode objects. ShowScreen then joins all of them into one Screen
 * document for base.LoadXML and builds the AxisChangeInfo table. After a load, UpdateCoordData
 * starts the UI timers: the 300 ms one colours axis labels from PLC C and S bits, and the 50 ms
 * one, when some CoordBox asks for it, writes axis positions read from Cnc.State. Value-changed
 * notifications from the browser copy a PLC R register into a registry variable for names found in
 * MappingArray.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;

using System.Xml;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime.InteropServices;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

using Calleno.MMICommon.Tools;
using Calleno.MMICommon.OBControl;


namespace Calleno.MMICommon.OBControl
{
    public class OB_Extension : OCBrowser
    {
        const uint OCBRNM_REQUESTEDIT = 0xfffff7cc;
        const uint OCBRNM_VALUECHANGED = 0xfffff7c7;
        const uint OCBRNM_DOACTION = 0xfffff7c2;
        const uint OCBRNM_LBUTTONDOWN = 0xfffff7c1;
        const uint OCBRNM_LBUTTONUP = 0xfffff7c0;
        const uint OCBRNM_LBUTTONDRAG = 0xfffff7bf;
        /// <summary>
        /// Passed with the file name to Utility.StreamReader for both the line scan and the XML
        /// parse, so both reads open the screen file the same way.
        /// </summary>
        const string SCREEN_FILE_KEY = "<SCREEN_FILE_KEY>";
        #region [===Varies for CoordBoxNode===]
        System.Windows.Forms.Timer tmr_300ms;
        System.Windows.Forms.Timer tmr_50ms;
        List<CoordBoxNode> CoordBoxNodeArray = new List<CoordBoxNode>();
        /// <summary>
        /// Shared scratch reference that most methods point at the CoordBoxNode they are working
        /// on; tmr_50ms_Tick uses its own local of the same name instead.
        /// </summary>
        CoordBoxNode ReadCoordBoxNodeArray ;
        string NodeDataForShow;
        /// <summary>
        /// Number of CoordBoxNode entries parsed from the current screen, and the count every loop
        /// over CoordBoxNodeArray runs to; zero means the paging and visibility methods do nothing.
        /// </summary>
        int NodeCounter;
        private string m_FileName = "";
        private string NormalNodeData = "";
        /// <summary>
        /// Sum of PageSize over all CoordBox nodes, set in ShowScreen; it is the row count of
        /// AxisChangeInfo and the loop bound of the 300 ms colour update.
        /// </summary>
        int T_ShowDispNum;
        bool IsDotNetExtension;
        /// <summary>
        /// One row per displayed axis slot with five columns taken from CurrentDisplayAxis: column
        /// 0 is the axis id, column 1 the component whose ForeColor is set, and columns 2 to 4 the
        /// colours chosen in tmr_300ms_Tick.
        /// </summary>
        string[,] AxisChangeInfo;
        bool bOn_tmr_50ms;
        /// <summary>
        /// Last file parsed as an extension screen; loading it again skips the XML parse and shows
        /// the nodes kept from before.
        /// </summary>
        string Pre_filenmae = "";
        /// <summary>
        /// Indexed by axis id 1 to 16 in tmr_300ms_Tick; entry 0 is never read because ids below 1
        /// end that loop, and m_Sbit below has the same 17-entry layout.
        /// </summary>
        int[] m_Cbit = new int[]{0,16,17,18,215,216,19,217,218,219,220,221,222,223,224,225,226};
        int[] m_Sbit = new int[] { 0, 16, 17, 18, 140, 141, 19, 142, 143, 144, 145, 146, 147, 148, 149, 150, 151};
        int m_bCount_axisNum;
        #endregion [===Varies for CoordBoxNode===]
        #region [===Define For Mapping===]
        MappingList MappingArray = new MappingList();
        #endregion [===Define For Mapping===]
        object m_Parent;
        /// <summary>
        /// Caches, per upper-cased file name, whether the file's SCREEN element marks it as a
        /// DotNetExtension screen, so later loads skip the line scan; non-extension files go
        /// straight to base.LoadPage.
        /// </summary>
        Hashtable m_isFileExtension = new Hashtable();

        public OB_Extension()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both constructors create the two timers disabled; this one also stores the given parent
        /// object.
        /// </summary>
        public OB_Extension(object Scr_Parent)
        {
            InitializeComponent();
            this.m_Parent = Scr_Parent;
        }

        /// <summary>
        /// Returns true only when the file is an extension screen. Non-extension files go to
        /// base.LoadPage; extension files, cached or not, are parsed into normal nodes and CoordBox
        /// nodes and then shown through ShowScreen.
        /// </summary>
        public bool LoadPage_OB_Extension(string Filename, bool bShow)
        {
            // A missing file returns false before any state changes, so the previous screen's
            // nodes stay in place.
            if (!File.Exists(Filename))
            {
                return false;
            }
            m_FileName = Filename;
            int i, k;
            string SingleNodeData = "";
            string TempFileName,SubFileName;
            int lastSlash = 0;
            // Finds the last backslash so that relative picture paths can later be prefixed with
            // the screen's folder; for "C:\Scr\a.xml" lastSlash is 6 and TempFileName is
            // "C:\Scr\".
            for (i = 0; i < Filename.Length; i++)
            {
                if (Filename.Substring(i, 1) == @"\")
                {
                    lastSlash = i;
                }
            }
            TempFileName = Filename.Substring(0, lastSlash + 1);

            // A cached file reuses the stored flag; a cached non-extension file goes straight to
            // base.LoadPage, and a cached extension file is parsed below.
            if (m_isFileExtension.ContainsKey(Filename.ToUpper()))
            {
                IsDotNetExtension = (Boolean)m_isFileExtension[Filename.ToUpper()];
                if (!IsDotNetExtension)
                {
                    base.LoadPage(Filename, bShow);
                    return false;
                }
            }
            StreamReader sr = Utility.StreamReader(Filename, SCREEN_FILE_KEY);
            string Data;
            // Quick line scan for the first line containing "SCREEN", skipped for a cached file,
            // so Hashtable.Add sees each file once. If no such line exists, the flag stays unset
            // and parsing continues below.
            while (!m_isFileExtension.ContainsKey(Filename.ToUpper()) && !sr.EndOfStream)
            {
                Data = sr.ReadLine();
                if (Data.ToUpper().IndexOf("SCREEN") >= 0)
                {
                    if (Data.ToUpper().IndexOf("DOTNETEXTENSION") >= 0)
                    {
                        m_isFileExtension.Add(Filename.ToUpper(), true);
                        IsDotNetExtension = true;
                        break;
                    }
                    else
                    {
                        m_isFileExtension.Add(Filename.ToUpper(), false);
                        IsDotNetExtension = false;
                        base.LoadPage(Filename, bShow);
                        return false;
                    }
                }
            }

            // A second, fresh reader parses the whole file as XML, independent of how far the line
            // scan read.
            XmlTextReader TempReader = new XmlTextReader(Utility.StreamReader(Filename, SCREEN_FILE_KEY));
            // Depth starts at -1 so that the SCREEN element raises it to 0; its children then open
            // at depth 1 and count as top-level screen nodes.
            int Depth = -1;
            int tFlag = 0;
            while (TempReader.Read())
            {
                if (TempReader.NodeType == XmlNodeType.Element && Str.Equ(TempReader.Name, "SCREEN"))
                {
                    TempReader.MoveToNextAttribute();

                    // Any SCREEN value other than DotNetExtension hands the file to the base
                    // loader, which is then shown with bShow passed as true.
                    if (Str.NotEqu(TempReader.Value, "DotNetExtension"))
                    {
                        IsDotNetExtension = false;
                        base.LoadPage(Filename, true);
                        return false;
                    }
                    else
                    {
                        // Reloading the same file leaves the loop at once, keeping the CoordBox
                        // list and normal node text from the previous parse, and ShowScreen
                        // redisplays them.
                        if (Pre_filenmae == Filename)
                        {
                            break;
                        }
                        Pre_filenmae = Filename;
                        // Clears everything a previous parse built, because NormalNodeData and
                        // CoordBoxNodeArray are appended to as top-level elements close.
                        CoordBoxNodeArray.Clear();
                        NodeCounter = 0;
                        NormalNodeData = "";
                        IsDotNetExtension = true;
                        // MoveToNextAttribute left the reader on the attribute, so the switch
                        // below lands on case Attribute: SCREEN is neither counted again nor
                        // written out, and Depth stays 0.
                        Depth++;
                    }
                }
                switch (TempReader.NodeType)
                {
                    case XmlNodeType.Element:
                        Depth++;
                        if (Depth > 0)
                        {
                            // Read before the attribute loop, because MoveToNextAttribute moves
                            // the reader off the element node.
                            bool isEmptyElement = TempReader.IsEmptyElement;
                            SubFileName = TempReader.Name;
                            // Text inside Picture and HintPicture is treated as a file path
                            // instead of as escaped text.
                            if (Str.Equ(SubFileName, "Picture") || Str.Equ(SubFileName, "HintPicture"))
                            {
                                tFlag = 1;
                            }
                            else
                            {
                                tFlag = 0;
                            }
                            for (k = 0; k < TempReader.AttributeCount; k++)
                            {
                                TempReader.MoveToNextAttribute();
                                // Rebuilds the start tag as text; an element Label with Name="A"
                                // becomes <Label Name="A">.
                                SubFileName += " " + TempReader.Name + @"=""" + TempReader.Value + @"""";
                            }
                            SubFileName = "<" + SubFileName + ">";
                            SingleNodeData += SubFileName;
                            if (isEmptyElement)
                            {
                                TempReader.MoveToElement();
                                // An empty element produces no EndElement node, so this jumps
                                // there to write the closing tag and undo the Depth increment;
                                // MoveToElement puts the reader back on the element so that Name
                                // is the element name again.
                                goto case XmlNodeType.EndElement;
                            }
                        }
                        break;
                    case XmlNodeType.Text:
                        if (tFlag == 0)
                        {
                            // The reader returns text unescaped, so it is escaped again before
                            // being rebuilt as XML; & is replaced first, otherwise the & inside
                            // the new &lt; and &gt; would be escaped a second time.
                            String subXmlText = TempReader.Value;
                            subXmlText = subXmlText.Replace("&", "&amp;");
                            subXmlText = subXmlText.Replace("<", "&lt;");
                            subXmlText = subXmlText.Replace(">", "&gt;");
                            SingleNodeData += subXmlText;
                        }
                        else if (TempReader.Value[0] == '\\')
                        {
                            SingleNodeData += TempReader.Value;
                        }
                        else
                        {
                            SingleNodeData = SingleNodeData + TempFileName + TempReader.Value;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        SingleNodeData = SingleNodeData + "</" + TempReader.Name + ">\r\n";
                        // At depth 1 SingleNodeData holds one complete top-level element, which is
                        // filed and then cleared for the next one.
                        if (Depth == 1)
                        {
                            if (Str.Equ(TempReader.Name, "INPUT"))
                            {
                                // The new InputNode is not kept here; it receives the element text
                                // without line breaks and MappingArray, which OnWindowEvent later
                                // searches by name. INPUT elements still also go to NormalNodeData
                                // below.
                                new InputNode(SingleNodeData.Replace("\r\n", ""),MappingArray);
                            }
                            if (TempReader.Name == "CoordBox")
                            {
                                // The index argument is evaluated before the constructor, so the
                                // first CoordBox is inserted at index 0 and numbered 1, the second
                                // at index 1 and numbered 2.
                                CoordBoxNodeArray.Insert(NodeCounter++, new CoordBoxNode(SingleNodeData,NodeCounter));
                            }
                            else
                            {
                                NormalNodeData += SingleNodeData + "\r\n";
                            }
                            SingleNodeData = "";
                        }

                        Depth--;
                        break;
                    case XmlNodeType.Attribute:
                        break;
                }
            }
            TempReader.Close();
            // The screen is built and loaded even when the parse was skipped for a repeated file.
            ShowScreen();
            return true;
        }
       
        #region [===Generated Code===]
        /// <summary>
        /// Both timers start disabled; UpdateCoordData turns them on. Windows Forms timers raise
        /// Tick on the UI thread, so the tick handlers never run alongside other UI code.
        /// </summary>
        private void InitializeComponent()
        {
            this.tmr_300ms = new System.Windows.Forms.Timer();
            // 
            // tmr_300ms

            // 
            this.tmr_300ms.Enabled = false;
            this.tmr_300ms.Interval = 300;
            this.tmr_300ms.Tick += new System.EventHandler(this.tmr_300ms_Tick);
            this.tmr_50ms = new System.Windows.Forms.Timer();
            // 
            // tmr_50ms
            // 
            this.tmr_50ms.Enabled = false;
            this.tmr_50ms.Interval = 50;
            this.tmr_50ms.Tick += new System.EventHandler(this.tmr_50ms_Tick);
        }
        #endregion [===Generated Code===]
        #region [===DotNetExtensions Code===]
        /// <summary>
        /// Pages every CoordBox at once, then rebuilds AxisChangeInfo for the new pages and swaps
        /// component visibility from each box's previous page to its current page.
        /// </summary>
        public void CoordBoxPageChanged(Boolean IsPageup)
        {            
            if (IsDotNetExtension) 
            {
                if (NodeCounter > 0)
                {
                    for (int i = 0; i < NodeCounter; i++)
                    {
                        ReadCoordBoxNodeArray = (CoordBoxNode)CoordBoxNodeArray[i];
                        if (IsPageup)
                        {
                            ReadCoordBoxNodeArray.PageUp();
                        }
                        else
                        {
                            ReadCoordBoxNodeArray.PageDown();
                        }
                    }
                    #region [===Change the axis===]
                    string[] ObjectList;
                    int total = 0;
                    // Reallocated with the T_ShowDispNum rows computed in ShowScreen, so
                    // ShowScreen has to have run for this screen first.
                    AxisChangeInfo = new string[T_ShowDispNum, 5];
                    for (int i = 0; i < NodeCounter; i++)
                    {
                        ReadCoordBoxNodeArray = (CoordBoxNode)CoordBoxNodeArray[i];
                        ObjectList = ReadCoordBoxNodeArray.CurrentDisplayAxis().Split((";").ToCharArray());
                        // Integer division drops a trailing incomplete group; a list ending in ';'
                        // splits into 11 items for two axes, and 11 / 5 gives 2.
                        for (int j = 0; j < ObjectList.Length / 5; j++)
                        {
                            AxisChangeInfo[total, 0] = ObjectList[j * 5];
                            AxisChangeInfo[total, 1] = ObjectList[j * 5 + 1];
                            AxisChangeInfo[total, 2] = ObjectList[j * 5 + 2];
                            AxisChangeInfo[total, 3] = ObjectList[j * 5 + 3];
                            AxisChangeInfo[total, 4] = ObjectList[j * 5 + 4];
                            total++;
                        }
                    }
                    #endregion [===Change the axis===]
                    #region [===Change the submap===]
                    for (int i = 0; i < NodeCounter; i++)
                    {
                        ReadCoordBoxNodeArray = (CoordBoxNode)CoordBoxNodeArray[i];
                        //hide the last page
                        int start = (ReadCoordBoxNodeArray.Pre_Page - 1) * ReadCoordBoxNodeArray.CoordBoxInfo_10 + 1;
                        // Page p covers axis rows (p-1)*CoordBoxInfo_10+1 up to CoordBoxInfo_10
                        // rows, clipped at TotalShowAxis; with 4 per page and 6 axes, page 2 gives
                        // start 5 and end min(9, 7) = 7, that is, rows 5 and 6.
                        int end = Math.Min(start+ ReadCoordBoxNodeArray.CoordBoxInfo_10, ReadCoordBoxNodeArray.TotalShowAxis+1);
                        for (int j = start; j < end; j++)
                        {
                            // Component names combine the axis id from AxisInfo column 0 with the
                            // box's 1-based position in the list, which matches the names used in
                            // the XML that ShowScreen loaded.
                            base.ComponentProperty["Lab_" + ReadCoordBoxNodeArray.AxisInfo[j - 1, 0] + "Axis_Cord" + (i + 1).ToString() + ".visible"] = "false";
                            base.ComponentProperty["Dsp_" + ReadCoordBoxNodeArray.AxisInfo[j - 1, 0] + "Axis_Cord" + (i + 1).ToString() + ".visible"] ="false";
                        }

                        //show the current page
                        start = (ReadCoordBoxNodeArray.Current_Page - 1) * ReadCoordBoxNodeArray.CoordBoxInfo_10 + 1;
                        end = Math.Min(start + ReadCoordBoxNodeArray.CoordBoxInfo_10, ReadCoordBoxNodeArray.TotalShowAxis + 1);
                        for (int j = start; j < end; j++)
                        {
                            base.ComponentProperty["Lab_" + ReadCoordBoxNodeArray.AxisInfo[j - 1, 0] + "Axis_Cord" + (i + 1).ToString() + ".visible"] = "true";
                            base.ComponentProperty["Dsp_" + ReadCoordBoxNodeArray.AxisInfo[j - 1, 0] + "Axis_Cord" + (i + 1).ToString() + ".visible"] = "true";
                        }
                    }
                    #endregion [===Change the submap===]
                }
            }
        }
        /// <summary>
        /// Shortcuts for CoordBoxPageChanged with true and with false.
        /// </summary>
        public void CoordBoxPageUp()
        {
            CoordBoxPageChanged(true);
        }

        public void CoordBoxPageDown()
        {
            CoordBoxPageChanged(false);
        }
        /// <summary>
        /// Changes the coordinate type of the first CoordBox whose name matches, then applies the
        /// ':'-separated result: item 0 names a component, item 1 gives its new caption, and the
        /// following name and value pairs set DisplaySource.
        /// </summary>
        public void CoordTypeChange(String CoordBoxName, int CoordType)
        {
            if (IsDotNetExtension)
            {
                if (NodeCounter > 0)
                {
                    string[] ChangeInfo;
                    String Getit = "";
                    int i;
                    for (i = 0; i < NodeCounter; i++)
                    {
                        ReadCoordBoxNodeArray = (CoordBoxNode)CoordBoxNodeArray[i];
                        if (ReadCoordBoxNodeArray.ThisCordBoxName() == CoordBoxName)
                        {
                            Getit = ReadCoordBoxNodeArray.CoordTypeChange(CoordType.ToString());
                            break;
                        }
                    }
                    // i reaching NodeCounter means no box matched, so nothing is changed.
                    if (i < NodeCounter)
                    {
                        ChangeInfo = Getit.Split((":").ToCharArray());
                        // With "T:Cap:A:s1:B:s2:" the split gives 7 items, ObjectIndex is 3, and
                        // the loop sets DisplaySource on A and on B.
                        int ObjectIndex = (ChangeInfo.Length - 1) / 2;
                        // An empty caption leaves the existing caption unchanged.
                        if (ChangeInfo[1].Length != 0)
                        {
                            base.ComponentProperty[ChangeInfo[0] + ".Caption"] = ChangeInfo[1];
                        }
                        for (i = 1; i < ObjectIndex; i++)
                        {
                            base.ComponentProperty[ChangeInfo[i * 2] + ".DisplaySource"] = ChangeInfo[i * 2 + 1];
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sets Visible on the components in AxisInfo columns 2 and 3 for every axis of the box,
        /// not only the current page, and on the box's title component.
        /// </summary>
        void CoordVisibleChange(CoordBoxNode CoordBox,Boolean Visible)
        {
            for (int j = 0; j < CoordBox.TotalShowAxis; j++)
            {
                base.ComponentProperty[CoordBox.AxisInfo[j, 2] + ".Visible"] = Visible.ToString();
                base.ComponentProperty[CoordBox.AxisInfo[j, 3] + ".Visible"] = Visible.ToString();
            }
            base.ComponentProperty[CoordBox.titleComponentName + ".Visible"] = Visible.ToString();
        }
        /// <summary>
        /// Acts only on the first box whose name matches.
        /// </summary>
        public void CoordVisibleChange(String CoordBoxName, Boolean Visible)
        {
            if (IsDotNetExtension)
            {
                if (NodeCounter > 0)
                {
                    for (int i = 0; i < NodeCounter; i++)
                    {
                        ReadCoordBoxNodeArray = (CoordBoxNode)CoordBoxNodeArray[i];
                        if (ReadCoordBoxNodeArray.ThisCordBoxName() == CoordBoxName)
                        {
                            CoordVisibleChange(ReadCoordBoxNodeArray, Visible);                            
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Writes DefineCoord values into the captions of the current page of the first CoordBox
        /// whose type equals DefineType; any exception ends the update silently, leaving captions
        /// that were already written.
        /// </summary>
        public void UpdateDefineCoordValue(string DefineType, int[] DefineCoord)
        {
            try
            {
                int i, j;
                string[,] DisplayInfo = null;
                for (i = 0; i < NodeCounter; i++)
                {
                    ReadCoordBoxNodeArray = (CoordBoxNode)CoordBoxNodeArray[i];
                    if (ReadCoordBoxNodeArray.ThisCordBoxType() == DefineType)
                    {
                        DisplayInfo = ReadCoordBoxNodeArray.GetCurrentPageDisplayInfo();
                        break;
                    }
                }
                if (DisplayInfo != null)
                {
                    double value1 = 0;
                    Machine.Spindle.Off_StatusUpdate();
                    // Row 0 of DisplayInfo holds axis ids and row 1 the caption components; the
                    // number of decimals comes from Cnc.State at 260 plus the axis id.
                    for (i = 0; i < DisplayInfo.Length; i++)
                    {
                        int temp1 = Utility.FastIntParse(DisplayInfo[0, i]);
                        int decimal1 = Cnc.State[260 + temp1];
                        // A spindle axis shows 0 when Off_StatusInAxisID is false for it and
                        // spindle position display is off.
                        if (Machine.Axis.isSpindleAxis(temp1) && !Machine.Spindle.Off_StatusInAxisID[temp1] && !Machine.Param.isSpindlePosDisplay)
                        {
                            value1 = 0;
                        }
                        else
                        {
                            // DefineCoord is indexed from axis 1; a raw 12345 with 3 decimals
                            // becomes 12.345 and is shown as "12.345".
                            value1 = (DefineCoord[temp1 - 1] / (Math.Pow(10.0, decimal1)));
                        }
                        // Only 2 to 5 decimals produce a caption; other decimal counts leave the
                        // caption as it was.
                        if (decimal1 == 2)
                        {
                            base.ComponentProperty[DisplayInfo[1, i] + ".Caption"] = value1.ToString("0.00"); ;
                        }
                        if (decimal1 == 3)
                        {
                            base.ComponentProperty[DisplayInfo[1, i] + ".Caption"] = value1.ToString("0.000"); ;
                        }
                        if (decimal1 == 4)
                        {
                            base.ComponentProperty[DisplayInfo[1, i] + ".Caption"] = value1.ToString("0.0000"); ;
                        }
                        if (decimal1 == 5)
                        {
                            base.ComponentProperty[DisplayInfo[1, i] + ".Caption"] = value1.ToString("0.00000"); ;
                        }
                    }
                }

            }
            catch { }

        }
        /// <summary>
        /// Wraps the normal node text and each CoordBox's generated XML in one Screen element and
        /// loads it; bOn_tmr_50ms becomes true if any box asks for timer updates.
        /// </summary>
        private void ShowScreen()
        {
            bOn_tmr_50ms = false;           
            NodeDataForShow = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n";
            NodeDataForShow += "<Screen>\r\n";
            NodeDataForShow += NormalNodeData+"\r\n";
            
            for (int i = 0; i < NodeCounter; i++)
            {
                ReadCoordBoxNodeArray = (CoordBoxNode)CoordBoxNodeArray[i];
                m_bCount_axisNum = ReadCoordBoxNodeArray.TotalShowAxis;
                NodeDataForShow += ReadCoordBoxNodeArray.RetXmlData();
                if (ReadCoordBoxNodeArray.bUpdateAxisValueOnTimer)
                {
                    bOn_tmr_50ms = true;
                }
            }
            NodeDataForShow += "</Screen>";
            // Passes the file name along with the XML when the file still exists, otherwise loads
            // the XML alone.
            if (File.Exists(m_FileName))
            {
                base.LoadXML(m_FileName, NodeDataForShow);
            }
            else
            {
                base.LoadXML(NodeDataForShow);
            }
            // Runs after LoadXML so that the components named in AxisChangeInfo and hidden below
            // already exist.
            if (NodeCounter > 0)
            {
                T_ShowDispNum = 0;
                for (int i = 0; i < NodeCounter; i++)
                {
                    ReadCoordBoxNodeArray = (CoordBoxNode)CoordBoxNodeArray[i];
                    T_ShowDispNum += ReadCoordBoxNodeArray.PageSize();
                }
                AxisChangeInfo = new string[T_ShowDispNum, 5];
                int total = 0;
                string[] ObjectList;
                for (int i = 0; i < NodeCounter; i++)
                {
                    ReadCoordBoxNodeArray = (CoordBoxNode)CoordBoxNodeArray[i];
                    ObjectList = ReadCoordBoxNodeArray.CurrentDisplayAxis().Split((";").ToCharArray());
                    for (int j = 0; j < ObjectList.Length / 5; j++)
                    {
                        AxisChangeInfo[total, 0] = ObjectList[j * 5];
                        AxisChangeInfo[total, 1] = ObjectList[j * 5 + 1];
                        AxisChangeInfo[total, 2] = ObjectList[j * 5 + 2];
                        AxisChangeInfo[total, 3] = ObjectList[j * 5 + 3];
                        AxisChangeInfo[total, 4] = ObjectList[j * 5 + 4];
                        total++;
                    }
                    // Boxes marked not visible are hidden right after loading, through the same
                    // routine as CoordVisibleChange.
                    if (ReadCoordBoxNodeArray.Visible == false)
                    {
                        CoordVisibleChange(ReadCoordBoxNodeArray, false);
                    }
                }
            }
        }
        /// <summary>
        /// Starts or stops the colour timer; the 50 ms position timer runs only when updating is
        /// requested and a loaded CoordBox asked for timer updates.
        /// </summary>
        public void UpdateCoordData(bool bupdate)
        {
            tmr_300ms.Enabled = bupdate;
            if (bupdate && bOn_tmr_50ms )
            {
                tmr_50ms.Enabled = true;
            }
            else
            {
                tmr_50ms.Enabled = false;
            }
        }

        private void tmr_50ms_Tick(object sender, EventArgs e)
        {
            // Sometimes AxisChangeInfo is null.
            if (AxisChangeInfo == null)
            {
                return;
            }
            Machine.Spindle.Off_StatusUpdate();
            for (int CurrentBox = 0; CurrentBox < NodeCounter; CurrentBox++)
            {
                CoordBoxNode ReadCoordBoxNodeArray = this.CoordBoxNodeArray[CurrentBox];

                {
                    // Only the rows between Start_Show_Index and End_Show_Index, the current page,
                    // are written.
                    for (int j = ReadCoordBoxNodeArray.Start_Show_Index; j < ReadCoordBoxNodeArray.End_Show_Index; j++)
                    {
                        string Format = "0.";
                        int temp1 = Utility.FastIntParse(ReadCoordBoxNodeArray.AxisInfo[j, 0]);
                        // Builds a format with one '0' per decimal place, so 3 decimals give
                        // "0.000".
                        for (int j2 = 0; j2 < Cnc.State[260 + temp1]; j2++)
                        {
                            Format = (Format + "0");
                        }
                        // With spindle position display off and Off_StatusInAxisID false for the
                        // axis, the caption shows 0 in the axis format.
                        if (Machine.Param.isSpindlePosDisplay == false && Machine.Spindle.Off_StatusInAxisID[temp1] == false)
                        {
                            base.ComponentProperty[ReadCoordBoxNodeArray.AxisInfo[j, 3] + ".Caption"] = ((int)(0)).ToString(Format);

                        }
                        else
                        {
                            int AxisDecimal = Cnc.State[260 + temp1];

                            #region [===Update the axis position change, new architecture===]
                            string AxisInfo = ReadCoordBoxNodeArray.AxisInfo[j, 4];
                            int AxisIndex;
                            int AxisPos;
                            try
                            {
                                // Skips the first character of AxisInfo column 4 and reads the
                                // rest as an index into Cnc.State; when parsing or the lookup
                                // fails, the position shows as 0.
                                AxisIndex = System.Convert.ToInt32(AxisInfo.Substring(1));
                                AxisPos = Cnc.State[AxisIndex];
                            }
                            catch
                            {
                                AxisPos = 0;
                            }
                            #endregion [===Update the axis position change, new architecture===]

                            // A raw 123456 with 3 decimals becomes 123.456.
                            double AxisPosition = ((double)AxisPos / Math.Pow(10.0, AxisDecimal));
                            base.ComponentProperty[ReadCoordBoxNodeArray.AxisInfo[j, 3] + ".Caption"] = AxisPosition.ToString(Format);
                        }
                    }
                }
            }
        }
        private void tmr_300ms_Tick(object sender, EventArgs e)
        {
            // Takes one snapshot of the C bits and one of the S bits, so every row in this pass is
            // coloured from the same state.
            Byte[] CBitStatus = Cnc.PLC.CBit.Dump(0, 227);
            Byte[] SBitStatus = Cnc.PLC.SBit.Dump(0, 152);
            for (int i = 0; i < T_ShowDispNum; i++)
            {
                // An axis id below 1 ends the whole pass, so the rows after it keep their colour;
                // ids must stay at most 16 to fit the 17-entry bit tables.
                if (Utility.FastIntParse(AxisChangeInfo[i, 0]) < 1)
                {
                    return;
                }
                // The C bit takes priority: C set gives column 4, otherwise S set gives column 2,
                // and neither gives column 3.
                if (CBitStatus[m_Cbit[Utility.FastIntParse(AxisChangeInfo[i, 0])]] == 0xFF)
                {
                    base.ComponentProperty[AxisChangeInfo[i, 1] + ".ForeColor"] = AxisChangeInfo[i, 4];
                }
                else if (SBitStatus[m_Sbit[Utility.FastIntParse(AxisChangeInfo[i, 0])]] == 0xFF)
                {
                    base.ComponentProperty[AxisChangeInfo[i, 1] + ".ForeColor"] = AxisChangeInfo[i, 2];
                }
                else
                {
                    base.ComponentProperty[AxisChangeInfo[i, 1] + ".ForeColor"] = AxisChangeInfo[i, 3];
                }
            }
        }

        /// <summary>
        /// Returns the axis ids shown on the current page of the box at nNodeIndex; the array has
        /// one slot per shown row, and slots with no parsed group stay 0.
        /// </summary>
        public int[] GetDisplayAxisID(int nNodeIndex)
        {
            ReadCoordBoxNodeArray = CoordBoxNodeArray[nNodeIndex];
            int size = ReadCoordBoxNodeArray.End_Show_Index - ReadCoordBoxNodeArray.Start_Show_Index;
            string[] ObjectList;
            int[] IDList = new int[size];
            int num = 5;
            ObjectList = ReadCoordBoxNodeArray.CurrentDisplayAxis().Split((";").ToCharArray());
            // (Length - 1) / 5 counts groups in a list that ends with ';'; "1;a;b;c;d;2;a;b;c;d;"
            // splits into 11 items and yields ids 1 and 2.
            for (int j = 0; j < (ObjectList.Length - 1) / num; j++)
            {
                IDList[j] = int.Parse(ObjectList[j * num]);
            }
            return IDList;
        }
        #endregion [===DotNetExtensions Code===]
        protected override void OnWindowEvent(uint Id, IntPtr Param)
        {
            string Name;
            int i;

            switch (Id)
            {
                // Param points to the Unicode name of the component whose value changed.
                case OCBRNM_VALUECHANGED:
                    Name = Marshal.PtrToStringUni(Param);
                    i = MappingArray.SearchName(Name);
                    if (i >= 0)
                    {
                        try
                        {
                            // Copies the mapped PLC R register into the mapped registry variable;
                            // a failure is ignored, so a bad mapping does not interrupt event
                            // handling.
                            Cnc.RegistryVar[MappingArray[i].LRegisry] = Cnc.PLC.RRegister[MappingArray[i].RRegister];
                        }
                        catch (Exception) { }
                    }
                    break;
            }
            // Every notification, handled here or not, is also passed to the base browser.
            base.OnWindowEvent(Id, Param);
        }
    }
}

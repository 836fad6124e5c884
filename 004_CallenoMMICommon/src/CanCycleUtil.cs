/*
 * Builds and queries a sorted list of canned-cycle entries read from a menu XML file, and gathers
 * the macro-address inputs each SHOW cycle needs. BuildCanCycleList parses the menu file once: it
 * stores root layout attributes and adds one CycleInfo for each SHOW:: or INSERT:: button action,
 * then sorts the list by G-code string. GetCycleInfo and UpdateCycleArguAddr then binary-search
 * that sorted list with the same comparer. UpdateCycleArguAddr fills in a SHOW entry's inputs on
 * first use by walking its page file and every page linked from it. The two LatheTypeTransform
 * methods swap G-code names between mill and lathe numbering by table position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Holds the parsed cycle list and menu geometry; the list must stay sorted by myGCodeCompare
    /// for the binary searches in GetCycleInfo and UpdateCycleArguAddr to find entries.
    /// </summary>
    public class CanCycleUtil
    {
        // Struct have to be defined in this class

        /// <summary>
        /// The CycleInfo of Can Cycle
        /// DataReady -> True: the info were completed
        /// CodeType -> 1 : Insert, 2 : SHOW
        /// FenuName -> the xml file name which the code belong to
        /// CycleCodeValue -> the Can Cycle Gcode number
        /// CycleFileName ->  the path of code file for inserting.
        /// </summary>
        public struct CycleInfo
        {
            public bool DataReady;
            public int CodeType;
            public string FenuName;
            public string CycleFileName;
            public string CycleCodeValue;
            /// <summary>
            /// Stays null until UpdateCycleArguAddr fills it; INSERT entries are created with
            /// DataReady true, so it is never filled for them.
            /// </summary>
            public List<InputInfo> ArguAddr;
        }

        /// <summary>
        /// The File Info of Can Cycle
        /// FileName -> which xml the info belongs to
        /// InputName -> the parameter to input
        /// MacroAddr -> the parameter's address in Macro
        /// </summary>
        public struct InputInfo
        {
            public string FileName;
            public string InputName;
            public string MacroAddr;
        }

        /// <summary>
        /// Shared with BuildMacroAddress as the count of m_FileList entries already read; the
        /// page-walk loop stops when it reaches the list length.
        /// </summary>
        private int FileIndex = 0;
        
        //宣告Menu的Info
        public string m_MenuX = "";
        /// <summary>
        /// These are set from the x, y, w, h and outline attributes of the menu file's root element
        /// and are kept as the raw trimmed strings.
        /// </summary>
        public string m_MenuY = "";
        public string m_MenuW = "";
        public string m_MenuH = "";
        public string m_outline = "";

        //宣告一個存取Cycle的List
        public List<CycleInfo> CycleList = new List<CycleInfo>();
        //Cycle Data整合，放進List裡
        public bool BuildCanCycleList(string XmlFilePath)
        {
            // Repeated calls append to the same CycleList and re-sort it, so entries from several
            // menu files can share one list.
            return AddCanCycleList(XmlFilePath);
        }



        //一開始Program要插入Cycle等到確認GCode Type之後呼叫更新Cycle Data
        public void UpdateCycleArguAddr(string GCode, string XmlPath)
        {
            //在CycleInfo的CycleCodeValue裡面找到符合GCode的資料
            int Index;
            CycleInfo FindItem = new CycleInfo();
            myGCodeCompare myCompare = new myGCodeCompare();

            FindItem.CycleCodeValue = GCode;
            // A probe item carrying only the G-code is enough, because the comparer looks at
            // CycleCodeValue alone.
            Index = CycleList.BinarySearch(0, CycleList.Count, FindItem, myCompare);

            if (Index >= 0)
            {
                //return List[indexOf]
                FindItem = CycleList[Index];

                // Inputs are built only once per entry; INSERT entries and entries already filled
                // return here.
                if (FindItem.DataReady)
                    return;

                FindItem.ArguAddr = this.BuildMacroAddress(XmlPath);

                FindItem.DataReady = true;

                // CycleInfo is a struct, so FindItem is a copy; without this write-back the list
                // entry would keep DataReady false and no inputs.
                CycleList[Index] = FindItem;
            }
        }

        #region All kinds of Function that used in build CycleList

        /// <summary>
        /// Appends one InputInfo for each input or listinput element in the file, and queues every
        /// pageurl found after a link element into m_FileList so BuildMacroAddress reads that page
        /// later. On a parse error it closes the reader and returns whatever was collected so far.
        /// </summary>
        public List<InputInfo> ReadMacroAddress(List<InputInfo> MacroArgu, string FileName)
        {
            InputInfo NewInfo;
            bool Inputflag = false;
            bool Linkflag = false;
            bool NextFileflag;
            string InputName = "";
            string MacroAddr = "";
            string PageUrl;

            // The folder part including the trailing backslash, e.g. "D:\Pages\A.xml" gives
            // "D:\Pages\".
            string BasePath = FileName.Substring(0, FileName.LastIndexOf(@"\") + 1);

            XmlTextReader Reader = new XmlTextReader(FileName);
            Reader.XmlResolver = null;
            try
            {
                while (Reader.Read())
                {
                    switch (Reader.NodeType)
                    {
                        case XmlNodeType.Element:

                            //如果遇到的Tag是input，會將Inputflag設置為True
                            if (Str.Equ(Reader.Name.Trim(), "input") || Str.Equ(Reader.Name.Trim(),"listinput"))
                                Inputflag = true;

                            if (Inputflag)
                            {
                                //如果 Input Tag裡面遇到的Tag是name ， 抓到裡面的text string
                                if (Str.Equ(Reader.Name.Trim(), "name"))
                                    InputName = Reader.ReadString().Trim();

                                //如果 Input Tag裡面遇到的Tag是macroaddr， 抓到裡面的text string
                                if (Str.Equ(Reader.Name.Trim(), "macroaddr"))
                                    MacroAddr = Reader.ReadString().Trim();
                            }

                            if (Str.Equ(Reader.Name.Trim(), "link"))
                                Linkflag = true;

                            if (Linkflag && Str.Equ(Reader.Name.Trim(), "pageurl"))
                            {
                                PageUrl = Reader.ReadString().Trim();
                                // A relative page URL is resolved against the folder of the
                                // current file.
                                if (PageUrl.IndexOf(BasePath) < 0)
                                    PageUrl = BasePath + PageUrl;

                                NextFileflag = false;

                                for (int i = 0; i < m_FileList.Count; i++)
                                {
                                    string str = m_FileList[i];
                                    // Exact, case-sensitive string match; a page already queued is
                                    // not added again, which keeps linked pages that point back at
                                    // each other from being read forever.
                                    if (object.Equals(str, PageUrl))
                                        NextFileflag = true;
                                }

                                if (!NextFileflag)
                                    m_FileList.Add(PageUrl);
                            }
                            break;

                        case XmlNodeType.EndElement:
                            if (Str.Equ(Reader.Name.Trim(), "input") || Str.Equ(Reader.Name.Trim(), "listinput"))
                            {
                                Inputflag = false;

                                // One record is emitted at the closing tag, using the name and
                                // address seen since the input opened, tagged with the file it
                                // came from.
                                NewInfo = new InputInfo();
                                NewInfo.FileName = FileName;
                                NewInfo.InputName = InputName;
                                NewInfo.MacroAddr = MacroAddr;

                                MacroArgu.Add(NewInfo);
                                BasePath = FileName.Substring(0,FileName.LastIndexOf(@"\")+1);
                            }
                            break;
                    }
                }

                Reader.Close();
                return MacroArgu;

            }
            catch
            {
                if (Reader != null)
                    Reader.Close();

                return MacroArgu;
            }
        }

        List<string> m_FileList = new List<string>();
        /// <summary>
        /// Reads the start page and then each page queued by ReadMacroAddress in order, so links
        /// discovered while reading a page are read as well. For example, a start page linking A
        /// and B gives m_FileList [start, A, B], and the loop reads A then B plus anything A or B
        /// adds.
        /// </summary>
        public List<InputInfo> BuildMacroAddress(string XmlPath)
        {
            List<InputInfo> MacroArgu = new List<InputInfo>();
            // The list is new and empty, so these two calls change nothing.
            MacroArgu.Clear();
            MacroArgu.TrimExcess();

            m_FileList.Clear();
            m_FileList.TrimExcess();

            m_FileList.Add(XmlPath);

            // FileIndex counts pages read; after the start page it is 1, and each loop pass reads
            // m_FileList[FileIndex - 1] after incrementing.
            FileIndex = 1;
            MacroArgu = this.ReadMacroAddress(MacroArgu, XmlPath);

            while (FileIndex < m_FileList.Count)
            {
                FileIndex++;
                MacroArgu = this.ReadMacroAddress(MacroArgu, m_FileList[FileIndex - 1]);
            }

            return MacroArgu;
        }

        /// <summary>
        /// Returns the matching entry, or a default CycleInfo whose CycleCodeValue is set to ""
        /// when the code is not in the sorted list.
        /// </summary>
        public CycleInfo GetCycleInfo(string GCode)
        {
            int Index;
            CycleInfo FindItem = new CycleInfo();
            myGCodeCompare myCompare = new myGCodeCompare();

            FindItem.CycleCodeValue = GCode;
            Index = CycleList.BinarySearch(0, CycleList.Count, FindItem, myCompare);

            if (Index >= 0)
                return CycleList[Index];
            else
            {
                FindItem.CycleCodeValue = "";
                return FindItem;
            }
        }

        public class myGCodeCompare : IComparer<CycleInfo>
        {
            public int Compare(CycleInfo x, CycleInfo y)
            {
                // string.Compare is culture-sensitive; Sort and BinarySearch use this same
                // comparer, so their ordering agrees.
                return string.Compare(x.CycleCodeValue, y.CycleCodeValue);
            }
        }

        public string LatheTypeTransform(string GcodeString)
        {
            // The three tables are aligned by position: Mill[i] corresponds to Lathe18[i] and
            // Lathe21[i].
            string[] Lathe18 = { "G90", "G92", "G94", "G32", "G20", "G21", "G70", "G71", "G72", "G73", "G74", "G75", "G76", "G50", "G98", "G99" };
            string[] Lathe21 = { "G77", "G78", "G79", "G33", "G20", "G21", "G70", "G71", "G72", "G73", "G74", "G75", "G76", "G92", "G94", "G95" };
            string[] Mill = {"G20", "G21","G24" ,"G33", "G70", "G71", "G72", "G73", "G74", "G75", "G76", "G77", "G78", "G92", "G94", "G95" };

            int index = 0;
            // Control types other than 2 and 3 return the code unchanged, as do codes not found in
            // the Mill table. For example, with type 2, "G24" sits at Mill index 2 and becomes
            // Lathe18[2] "G94".
            switch (Machine.Param.ControlType)
            {
                case 2:
                    index = Array.IndexOf(Mill, GcodeString);
                    if (index >= 0)
                        GcodeString = Lathe18[index];
                    break;

                case 3:
                    index = Array.IndexOf(Mill, GcodeString);
                    if (index >= 0)
                        GcodeString = Lathe21[index];
                    break;
            }

            return GcodeString;
        }

        /// <summary>
        /// Reverses LatheTypeTransform: with type 2, "G94" is found at Lathe18 index 2 and becomes
        /// Mill[2] "G24"; codes not in the table come back unchanged.
        /// </summary>
        public string InvLatheTypeTransform(string GcodeString)
        {
            string[] Lathe18 = { "G90", "G92", "G94", "G32", "G20", "G21", "G70", "G71", "G72", "G73", "G74", "G75", "G76", "G50", "G98", "G99" };
            string[] Lathe21 = { "G77", "G78", "G79", "G33", "G20", "G21", "G70", "G71", "G72", "G73", "G74", "G75", "G76", "G92", "G94", "G95" };
            string[] Mill = { "G20", "G21", "G24", "G33", "G70", "G71", "G72", "G73", "G74", "G75", "G76", "G77", "G78", "G92", "G94", "G95" };

            int index = 0;
            switch (Machine.Param.ControlType)
            {
                case 2:
                    index = Array.IndexOf(Lathe18, GcodeString);
                    if (index >= 0)
                        GcodeString = Mill[index];

                    break;

                case 3:
                    index = Array.IndexOf(Lathe21, GcodeString);
                    if (index >= 0)
                        GcodeString = Mill[index];

                    break;
            }

            return GcodeString;
        }

        /// <summary>
        /// Returns false when the file is missing or parsing throws, and true after the list has
        /// been sorted.
        /// </summary>
        public bool AddCanCycleList(string XmlFilePath)
        {
            if (!File.Exists(XmlFilePath))
            { return false; }

            CycleInfo NewInfo;
            bool entry = false;
            bool buttonflag = false;
            string fenuName = "";
            string Action;
            string strshow;
            // The menu path must contain "\Common" (matched case-insensitively); otherwise IndexOf
            // gives -1 and Substring throws before the try block.
            string BasePath = XmlFilePath.Substring(0, XmlFilePath.ToUpper().IndexOf(@"\COMMON"));
            string CanCyclePath = BasePath + @"\Common\CanCycle";
            // The file is opened through Utility.StreamReader with a key argument rather than read
            // directly from disk.
            XmlTextReader Reader = new XmlTextReader(Utility.StreamReader(XmlFilePath, "<FILE_KEY>"));
            Reader.XmlResolver = null;
            try
            {
                while (Reader.Read())
                {
                    switch (Reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (Str.Equ(Reader.Name.Trim(), "root"))
                            {
                                while (Reader.MoveToNextAttribute())
                                {

                                    if (Str.Equ(Reader.Name, "outline"))
                                    {
                                        m_outline = Reader.Value.Trim();
                                    }
                                    else if (Str.Equ(Reader.Name, "x"))
                                    {
                                        m_MenuX = Reader.Value.Trim();
                                    }
                                    else if (Str.Equ(Reader.Name, "y"))
                                    {
                                        m_MenuY = Reader.Value.Trim();
                                    }
                                    else if (Str.Equ(Reader.Name, "w"))
                                    {
                                        m_MenuW = Reader.Value.Trim();
                                    }
                                    else if (Str.Equ(Reader.Name, "h"))
                                    {
                                        m_MenuH = Reader.Value.Trim();
                                    }
                                }
                            }
                            else if (Str.Equ(Reader.Name.Trim(), "fenu"))
                            {
                                // Buttons are collected only between a fenu start tag and its end
                                // tag, and each cycle records the name of the fenu it came from.
                                entry = true;

                                while (Reader.MoveToNextAttribute())
                                {
                                    if (Str.Equ(Reader.Name, "name"))   //fonename
                                    {
                                        fenuName = Reader.Value;
                                    }
                                }
                            }

                            if (entry)
                            {
                                if (Str.Equ(Reader.Name.Trim(), "button"))
                                    buttonflag = true;

                                if (buttonflag && Str.Equ(Reader.Name.Trim(), "action"))
                                {
                                    // The action text is upper-cased, so the SHOW:: and INSERT::
                                    // tests and the extracted codes are all upper case.
                                    Action = Reader.ReadString().ToUpper().Trim();
                                    strshow = "";
                                    if (Action.IndexOf("SHOW::") >= 0)
                                    {
                                        // Everything after the six-character prefix: "SHOW::G81"
                                        // gives "G81", and "SHOW::DIR::G81" gives "DIR::G81".
                                        strshow = Action.Substring(6, Action.Length - 6);
                                        NewInfo = new CycleInfo();
                                        NewInfo.CodeType = 2;
                                        if (strshow.IndexOf("::") > -1)
                                        {
                                            // The code is the part after the last "::", and the
                                            // page path turns each "::" into a folder separator.
                                            // For example, "DIR::G81" gives code "G81" and file
                                            // "...\Common\CanCycle\DIR\G81.xml".
                                            NewInfo.CycleCodeValue = strshow.Substring(strshow.LastIndexOf("::") + 2);
                                            NewInfo.CycleFileName = CanCyclePath + @"\" + strshow.Replace("::", @"\") + @".xml";
                                        }
                                        else
                                        {
                                            NewInfo.CycleCodeValue = strshow;
                                            // A bare code names a system cycle page. The file name
                                            // uses the inverse-transformed code, so on a control
                                            // type 2 lathe a "G94" button loads G24.xml from the
                                            // lathe folder.
                                            if (Machine.isLathe)
                                                NewInfo.CycleFileName = Paths.Res.RePath(@"\Common\CanCycle\SysCycleLatheXml\" + Init.m_CanCycle.InvLatheTypeTransform(strshow) + @".xml");
                                            else
                                                NewInfo.CycleFileName = Paths.Res.RePath(@"\Common\CanCycle\SysCycleXml\" + Init.m_CanCycle.InvLatheTypeTransform(strshow) + @".xml");
                                        }
                                        // SHOW entries start without inputs; UpdateCycleArguAddr
                                        // builds them from CycleFileName when the cycle is first
                                        // used.
                                        NewInfo.DataReady = false;

                                        NewInfo.FenuName = fenuName;

                                        //加入list之前先binary search看看有沒有重複add的(不加)，
                                        CycleInfo FindItem = new CycleInfo();
                                        FindItem.CycleCodeValue = NewInfo.CycleCodeValue;

                                        // A SHOW entry whose code is already found in the list is
                                        // not added again.
                                        int Index = CycleList.BinarySearch(0, CycleList.Count, FindItem, new myGCodeCompare());
                                        if (Index < 0)
                                            //Cycle list新增cycle物件
                                            CycleList.Add(NewInfo);
                                    }
                                    if (Action.IndexOf("INSERT::") >= 0)
                                    {
                                        strshow = Action.Substring(8, Action.Length - 8);
                                        NewInfo = new CycleInfo();
                                        NewInfo.CodeType = 1;
                                        if (strshow.IndexOf("::") > -1)
                                        {
                                            // Unlike SHOW, the code is taken after the first "::",
                                            // and the file path gets no ".xml" suffix. For
                                            // example, "A::B::C" gives code "B::C".
                                            NewInfo.CycleCodeValue = strshow.Substring(strshow.IndexOf("::") + 2, strshow.Length - strshow.IndexOf("::") - 2);
                                            NewInfo.CycleFileName = CanCyclePath + @"\" + strshow.Replace("::", @"\");
                                        }
                                        else
                                        {
                                            NewInfo.CycleCodeValue = strshow;
                                            // Without "::" the file name is just the CanCycle
                                            // folder.
                                            NewInfo.CycleFileName = CanCyclePath;
                                        }
                                        // INSERT entries are added without the duplicate check
                                        // that SHOW entries get.
                                        NewInfo.DataReady = true;

                                        NewInfo.FenuName = fenuName;
                                        //Cycle list新增cycle物件
                                        CycleList.Add(NewInfo);
                                    }
                                }
                            }
                            break;

                        case XmlNodeType.EndElement:
                            // Leaving a fenu clears its name and both flags, so buttons outside
                            // any fenu are ignored.
                            if (Str.Equ(Reader.Name.Trim(), "fenu"))
                            {
                                fenuName = "";
                                entry = false;
                                buttonflag = false;
                            }
                            if (entry && Str.Equ(Reader.Name.Trim(), "button"))
                                buttonflag = false;
                            break;
                    }
                }

                myGCodeCompare myCompare = new myGCodeCompare();
                // Sorting happens only after the whole file has been read successfully; the lookup
                // methods depend on this order.
                CycleList.Sort(myCompare);

                Reader.Close();
                return true;
            }
            catch
            {
                if (Reader != null)
                    Reader.Close();

                return false;
            }
        }
        #endregion

    }
}

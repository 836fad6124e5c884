/*
 * Gives an MMI layer static helpers for two jobs: reading panel settings from resource XML files
 * and running short text actions against CNC devices. Every XML reader opens its file through
 * Utility.StreamReader with ResourceKey and scans forward once with flags, returning a default on
 * a missing file or any error. The Custom* entry points trim and uppercase an action, split it at
 * "=" or by a keyword, and pass a one-letter device kind and an index to ChangeDevValue,
 * ChangeDevStr, AddDevValue, MinusDevValue or BLUDevValue. The static control fields are shared
 * state, and Fbr_FunctionKey must be assigned before the fenu-button helpers or FavorInfo use it.
 */
using System;


using System.Text;  
using System.Windows.Forms;
using System.Drawing;
using System.Windows.Forms.Design;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using MI.OpenInstaller.Utility;
using Calleno.MMICommon;

namespace Calleno.MMICommon
{
    public class CustomApi
    {
        public static readonly string CallenoVacant = "Calleno.OpenCNC.Vacant";

        /// <summary>
        /// Key handed to Utility.StreamReader for every XML file opened by the four readers below.
        /// </summary>
        private const string ResourceKey = "RESOURCE_KEY_PLACEHOLDER";

        /// <summary>
        /// Public and mutable, initialised from Paths.Dir.GNC when the type is first used.
        /// </summary>
        public static string m_XMLDB_DataBaseDir = Paths.Dir.GNC;
        
        /// <summary>
        /// Shared control references assigned outside this class. ChangeFenuDependOnType,
        /// ChangeFenuBtnAttr and FavorInfo dereference Fbr_FunctionKey directly, so it must be set
        /// before they run.
        /// </summary>
        public static OCBrowser OCB_Backgnd;
        public static OCFenuBar Fbr_FunctionKey;
        public static OCCycleEdit OCC_Custom;
        
        public static OCText OCT_TxtEditor_First;
        public static OCText OCT_TxtEditor_Second;
        public static OCText OCT_Monitor_First;
        public static OCText OCT_Monitor_Second;
        public static OCSimuView OCS_Monitor;

        public delegate void KeyHandler();
        public delegate void MouseHandler();     

        /// <summary>
        /// Result of GetPanelRectangle. DataValid is set to true only at the closing Panel tag of
        /// the panel whose Name matched.
        /// </summary>
        public struct PanelRectangle
        {
            public Boolean DataValid;
            public int Left;
            public int Top;
            public int Width;
            public int Height;
            public BorderStyle PanelBorder;
        }

        /// <summary>
        /// Scans panel sections in document order. A Panel element opens a section and a Name child
        /// equal to PanelName marks it as the match. Left, Top, Width, Height and BorderStyle
        /// children are written into the result as they are read. At the closing Panel tag, a match
        /// returns at once. Otherwise both flags are cleared and the scan goes on to the next
        /// panel.
        /// </summary>
        public static PanelRectangle GetPanelRectangle(string XmlFile, string PanelName)
        {
            PanelRectangle ReturnRectangle;
            Boolean PanelFlag, NameFlag;

            // Defaults are 640x480 at 0,0 with no border and DataValid false. A missing file
            // returns them unchanged.
            ReturnRectangle = new PanelRectangle();
            ReturnRectangle.Width = 640;
            ReturnRectangle.Height = 480;

            if (!File.Exists(XmlFile)) 
            {
                return ReturnRectangle;
            }
            ReturnRectangle.DataValid = false;
            PanelFlag = false;
            NameFlag = false;
            XmlTextReader textReader = new XmlTextReader(Utility.StreamReader(XmlFile, ResourceKey));
            try
            {
                while (textReader.Read())
                {
                    switch (textReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (textReader.Name == "Panel")
                            {
                                PanelFlag = true;
                            }
                            if ((PanelFlag) && (textReader.Name == "Name"))
                            {
                                // The name comparison is exact and case-sensitive, and the text is
                                // not trimmed, unlike the numeric fields below.
                                if (textReader.ReadString() == PanelName)
                                {
                                    NameFlag = true;
                                }
                            }
                            if (PanelFlag)
                            {
                                if (textReader.Name == "Left")
                                {
                                    // ReadString leaves the reader on this element's end tag, so
                                    // the later name checks in this block don't match the same
                                    // node again.
                                    ReturnRectangle.Left = Utility.IntParseWithTrim(textReader.ReadString());
                                }
                                if (textReader.Name == "Top")
                                {
                                    ReturnRectangle.Top = Utility.IntParseWithTrim(textReader.ReadString());
                                }
                                if (textReader.Name == "Width")
                                {
                                    ReturnRectangle.Width = Utility.IntParseWithTrim(textReader.ReadString());
                                }
                                if (textReader.Name == "Height")
                                {
                                    ReturnRectangle.Height = Utility.IntParseWithTrim(textReader.ReadString());
                                }
                                if (textReader.Name == "BorderStyle")
                                {
                                    // Only the trimmed text "0" gives no border. Any other text,
                                    // including empty, gives Fixed3D.
                                    if (textReader.ReadString().Trim() == "0")
                                    {
                                        ReturnRectangle.PanelBorder = BorderStyle.None; 
                                    }
                                    else
                                    {
                                        ReturnRectangle.PanelBorder = BorderStyle.Fixed3D;
                                    }
                                }  
                            }
                            break;

                        case XmlNodeType.EndElement:
                            if (textReader.Name == "Panel")
                            {
                                // Returning here, before the reader reaches the following panels,
                                // is what stops later panels from overwriting the matched values.
                                if (NameFlag)
                                {
                                    ReturnRectangle.DataValid = true;
                                    textReader.Close();
                                    return ReturnRectangle;
                                }
                                else
                                {
                                    PanelFlag = false;
                                    NameFlag = false;
                                }
                            }
                            break;
                    }
                }
                // End of document without a match. DataValid is still false.
                return ReturnRectangle;
            }
            catch
            {
                // Any XML or integer parse error lands here. DataValid has not been set, so
                // callers see an invalid result.
                if (textReader != null)
                {
                    textReader.Close();
                }
                return ReturnRectangle;
            }

        }

        /// <summary>
        /// Returns true only when the trimmed text of the first ObjName element after the matching
        /// panel Name equals "TRUE" by Tools.Str.Equ. NameFlag is never cleared, so the search runs
        /// on past the end of the matched panel. A missing file, no match, any other text or an
        /// exception all give false.
        /// </summary>
        public static Boolean GetXmlObjectStatus(string XmlFile, string PanelName, string ObjName)
        {
            // 替換目前絕對路徑
            XmlFile = Paths.Res.RePath(XmlFile);


            bool PanelFlag, NameFlag;
            String Temp;

            if (!File.Exists(XmlFile))
            {
                return false;
            }
 
            NameFlag = false;
            PanelFlag = false;
            Temp = "";
            XmlTextReader textReader = new XmlTextReader(Utility.StreamReader(XmlFile, ResourceKey));
            try
            {
                while (textReader.Read())
                {
                    switch (textReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (textReader.Name == "Panel")
                            {
                                PanelFlag = true;
                            }
                            if ((PanelFlag) && (textReader.Name == "Name"))
                            {
                                if (textReader.ReadString() == PanelName)
                                {
                                    NameFlag = true;
                                }

                            }
                            // The reader is closed before the comparison so that both return paths
                            // release the file.
                            if ((NameFlag) && (textReader.Name == ObjName))
                            {
                                Temp = textReader.ReadString().Trim();
                                textReader.Close();

                                if (Calleno.MMICommon.Tools.Str.Equ(Temp, "TRUE"))
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            break;
                    }
                }
                textReader.Close();
                return false;
            }
            catch
            {
                if (textReader != null)
                {
                    textReader.Close();
                }
                return false;
            }
            
        }

        /// <summary>
        /// Looks for a Name element whose text equals NodeName or contains ".NodeName[" after its
        /// first character. For example, with NodeName "Axis", the text "Main.Axis[2]" matches
        /// because IndexOf returns 4. It then returns the raw, untrimmed text of the first SubName
        /// element that follows. The flag is never cleared once set. A missing file, no match or an
        /// error gives "".
        /// </summary>
        public static string GetXmlNodeSubValue(string XmlFile, string NodeName, string SubName)
        {
            // 替換目前絕對路徑
            XmlFile = Paths.Res.RePath(XmlFile);

            Boolean NodeFlag = false;
            String Temp, Temp1, ReturnValue;

            ReturnValue = "";
            if (!File.Exists(XmlFile))
            {
                return ReturnValue;
            }

            XmlTextReader textReader = new XmlTextReader(Utility.StreamReader(XmlFile, ResourceKey));
            try
            {
                while (textReader.Read())
                {
                    switch (textReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            Temp = textReader.Name;
                            if (Temp == "Name")
                            {
                                Temp1 = textReader.ReadString();
                                // IndexOf must be greater than 0, so a text that starts with
                                // ".Axis[" does not match through this test.
                                if ((Temp1.IndexOf("." + NodeName + "[") > 0) || (Temp1 == NodeName))
                                {
                                    NodeFlag = true;
                                 
                                }
                            }
                            if ((NodeFlag) && (Temp == SubName))
                            {
                                ReturnValue = textReader.ReadString();
                                textReader.Close();
                                return ReturnValue;
                            }

                            break;
                    }
                }
                textReader.Close();
                return ReturnValue;
            }
            catch
            {
                if (textReader != null)
                {
                    textReader.Close();
                }
                return ReturnValue;
            }
        }

        /// <summary>
        /// Reads the whole document. Every element named NodeName is checked, so when several carry
        /// the attribute, the value from the last one is returned. A missing file, no match or an
        /// error gives "".
        /// </summary>
        public static string GetXmlAttributeValue(string XmlFile, string NodeName, string AttributeName)
        {
            // 替換目前絕對路徑
            XmlFile = Paths.Res.RePath(XmlFile);

            string ReturnValue = "";

            if (!File.Exists(XmlFile))
            {
                return ReturnValue;
            }
            XmlTextReader textReader = new XmlTextReader(Utility.StreamReader(XmlFile, ResourceKey));
            try
            {
                while (textReader.Read())
                {
                    switch (textReader.NodeType)
                    {
                        case XmlNodeType.Element: // The node is an element. 
                            if (textReader.Name == NodeName)
                            {
                                while (textReader.MoveToNextAttribute()) // Read the attributes.
                                {
                                    if (textReader.Name == AttributeName)
                                    {
                                        ReturnValue = textReader.Value;
                                    }
                                }
                            }
                            break;
                    }
                }
                textReader.Close();
                return ReturnValue;
            }
            catch
            {
                if (textReader != null)
                {
                    textReader.Close();
                }
                return ReturnValue;
            }
        }


        /// <summary>
        /// Resolves an operand to an integer. Trimmed empty text gives 0. A leading digit, '+' or
        /// '-' means a literal parsed by FastIntParse. Any other first character is a device kind
        /// and the rest is its index, so "R100" becomes GetDevValue("R", "100"). Any exception,
        /// including one from the two-argument overload, gives 0.
        /// </summary>
        internal static int GetDevValue(string DevValue)
        {
            try
            {
                DevValue = DevValue.Trim();
                if (DevValue.Length == 0)
                {
                    return 0;
                }
                string szStorageType = DevValue.Substring(0, 1);

                char StoCheck = Convert.ToChar(szStorageType);
                if (((StoCheck >= '0') && (StoCheck <= '9')) || (StoCheck == '+') || (StoCheck == '-'))
                {
                    return Utility.FastIntParse(DevValue);
                }
                else
                {
                    string vv = DevValue.Substring(1, DevValue.Length - 1);
                    return GetDevValue(szStorageType,vv);
                }
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// The kind is matched case-insensitively, and an unknown kind gives 0. Exceptions are not
        /// caught here and reach the caller. For "@" and "#", Convert.ToInt32 rounds a fractional
        /// value to the nearest integer, with halves going to even: 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        internal static int GetDevValue(string szStorageType, string szIndex)
        {
            // Parsed from the whole index text before the dotted R form is checked. It is used
            // only by the non-dotted paths.
            int index = Utility.FastIntParse(szIndex);
            switch (szStorageType.ToUpper())
            {
                case "R":
                    string[] rTemp = szIndex.Split('.');
                    // "12.3" tests bit 3 of RRegister[12]: the mask is 1<<3 = 8, and a set bit
                    // returns 1. A clear bit falls through to the break and the final return 0.
                    if (rTemp.Length > 1)
                    {
                        int targetR = Utility.FastIntParse(rTemp[0]);
                        int targetBit = Utility.FastIntParse(rTemp[1]);
                        int mask = 1 << targetBit;
                        if ((Cnc.PLC.RRegister[targetR] & mask) == mask)
                            return 1;
                    }
                    else
                        return Cnc.PLC.RRegister[index];
                    break;
                case "P":
                    return Cnc.Param[index];
                case "@":
                    return Convert.ToInt32(Cnc.GlobalVar[index]);
                case "#":
                    return Convert.ToInt32(Cnc.SystemVar[1, index]);
                case "L":
                    return Cnc.RegistryVar[index];
                default:
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Reads a string from R, @ or L storage using the index after the first character. The
        /// operand is always a device reference and never literal text. Any other kind, empty input
        /// or an exception gives "".
        /// </summary>
        internal static string GetDevStr(string DevValue)
        {
            string szStorageType, szIndex;
            int index = 0;
            try
            {
                DevValue = DevValue.Trim();
                if (DevValue.Length == 0)
                {
                    return "";
                }
                szStorageType = DevValue.Substring(0, 1);
                szIndex = DevValue.Substring(1, DevValue.Length - 1);

                index = Utility.FastIntParse(szIndex);
                switch (szStorageType.ToUpper())
                {
                    case "R":
                        return Cnc.PLC.RRegister.GetString(index);
                    case "@":
                        return Cnc.GlobalVar.GetString(index);
                    case "L":
                        return Cnc.RegistryVar.GetString(index);
                    default:
                        break;
                }
                return "";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Writes a whole register, or one bit when DevName is "reg.bit". DevKind is compared
        /// case-sensitively, and the Custom* callers pass it already uppercased. DevValue goes
        /// through GetDevValue, so it may be a literal or another device. In the bit form, a
        /// positive value sets the bit, 0 clears it and a negative value toggles it. Every
        /// exception is swallowed, so a failed write leaves no trace.
        /// </summary>
        internal static void ChangeDevValue(string DevKind, string DevName, string DevValue)
        {
            int PointIndex, ReValue;
            int RegIndex;
            int NowValue = 0;
            int _Index = 0;

            try
            {
                PointIndex = DevName.IndexOf(".");
                // A value that cannot be resolved becomes 0. In the bit form that clears the bit.
                ReValue = GetDevValue(DevValue);
                if (PointIndex == -1)
                {
                    switch (DevKind)
                    {
                        case "R":
                            {
                                Cnc.PLC.RRegister[Utility.FastIntParse(DevName)] = ReValue;
                                break;
                            }
                        case "P":
                            {
                                Cnc.Param[Utility.FastIntParse(DevName)] = ReValue;
                                break;
                            }
                        case "@":
                            {
                                Cnc.GlobalVar[Utility.FastIntParse(DevName)] = ReValue;
                                break;
                            }
                        case "#":
                            {
                                Cnc.SystemVar[1, Utility.FastIntParse(DevName)] = ReValue;
                                break;
                            }
                        case "L":
                            {
                                Cnc.RegistryVar[Utility.FastIntParse(DevName)] = ReValue;
                                break;
                            }
                    }
                }
                else
                {
                    RegIndex = Utility.FastIntParse(DevName.Substring(0, PointIndex));
                    _Index = Utility.FastIntParse(DevName.Substring(PointIndex + 1, DevName.Length - PointIndex - 1));

                    // The bit form reads the current value, changes one bit and writes the whole
                    // register back. An unknown kind leaves NowValue at 0 and the write switch
                    // below does nothing.
                    switch (DevKind)
                    {
                        case "R":
                            NowValue = Calleno.OpenCNC.Cnc.PLC.RRegister[RegIndex];
                            break;
                        case "P":
                            NowValue = Calleno.OpenCNC.Cnc.Param[RegIndex];
                            break;
                        case "@":
                            NowValue = Utility.FastIntParse(Calleno.OpenCNC.Cnc.GlobalVar[RegIndex].ToString());
                            break;
                        case "#":
                            NowValue = Utility.FastIntParse(Calleno.OpenCNC.Cnc.SystemVar[1, RegIndex].ToString());
                            break;
                        case "L":
                            NowValue = Calleno.OpenCNC.Cnc.RegistryVar[RegIndex];
                            break;
                        default:
                            break;
                    }

                    // _Index is reused to hold the bit mask. For example, ".1" gives mask 2.
                    _Index = 1 << _Index;

                    if (ReValue > 0)
                    {
                        NowValue = NowValue | _Index;
                    }
                    else if (ReValue == 0)
                    {
                        NowValue = NowValue & (~_Index);
                    }
                    else
                    {
                        // Toggle example: NowValue 5 (binary 101) with mask 2 has the bit clear,
                        // so it becomes 7.
                        if ((NowValue & _Index) == _Index)
                        {
                            NowValue = NowValue & (~_Index);
                        }
                        else
                        {
                            NowValue = NowValue | _Index;
                        }
                    }

                    switch (DevKind)
                    {
                        case "R":
                            Calleno.OpenCNC.Cnc.PLC.RRegister[RegIndex] = NowValue;
                            break;
                        case "P":
                            Calleno.OpenCNC.Cnc.Param[RegIndex] = NowValue;
                            break;
                        case "@":
                            Calleno.OpenCNC.Cnc.GlobalVar[RegIndex] = NowValue;
                            break;
                        case "#":
                            Calleno.OpenCNC.Cnc.SystemVar[1, RegIndex] = NowValue;
                            break;
                        case "L":
                            Calleno.OpenCNC.Cnc.RegistryVar[RegIndex] = NowValue;
                            break;
                        default:
                            break;
                    }


                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies a string from the device named by DevValue (R, @ or L only, through GetDevStr)
        /// into the R, @ or L device DevName. Other target kinds do nothing, and any exception is
        /// swallowed.
        /// </summary>
        internal static void ChangeDevStr(string DevKind, string DevName, string DevValue)
        {
            try
            {
                string AppendStr = GetDevStr(DevValue);

                // An empty source is replaced by a single space, so PutString is never given an
                // empty string.
                if (AppendStr.Length == 0)
                {
                    AppendStr = " ";
                }
                switch (DevKind)
                {
                    case "R":
                        Cnc.PLC.RRegister.PutString(Utility.FastIntParse(DevName), AppendStr);
                        break;
                    case "@":
                        Cnc.GlobalVar.PutString(Utility.FastIntParse(DevName), AppendStr);
                        break;
                    case "L":
                        Cnc.RegistryVar.PutString(Utility.FastIntParse(DevName), AppendStr);
                        break;
                    default:
                        break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds 1 to a whole register; there is no bit form. "@" and "#" values are converted to
        /// int first. There is no try block, so a bad index or parse error reaches the caller.
        /// Unknown kinds do nothing.
        /// </summary>
        internal static void AddDevValue(string DevKind, string DevName)
        {
            switch (DevKind)
            {
                case "R":
                    Cnc.PLC.RRegister[Utility.FastIntParse(DevName)] = Cnc.PLC.RRegister[Utility.FastIntParse(DevName)] + 1;
                    break;
                case "P":
                    Cnc.Param[Utility.FastIntParse(DevName)] = Cnc.Param[Utility.FastIntParse(DevName)] + 1;
                    break;
                case "@":
                    Cnc.GlobalVar[Utility.FastIntParse(DevName)] = Convert.ToInt32(Cnc.GlobalVar[Utility.FastIntParse(DevName)]) + 1;
                    break;
                case "#":
                    Cnc.SystemVar[1, Utility.FastIntParse(DevName)] = Convert.ToInt32(Cnc.SystemVar[1, Utility.FastIntParse(DevName)]) + 1;
                    break;
                case "L":
                    Cnc.RegistryVar[Utility.FastIntParse(DevName)] = Cnc.RegistryVar[Utility.FastIntParse(DevName)] + 1;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Subtracts 1, with the same kinds, int conversion and uncaught exceptions as AddDevValue.
        /// </summary>
        internal static void MinusDevValue(string DevKind, string DevName)
        {
            switch (DevKind)
            {
                case "R":
                    Cnc.PLC.RRegister[Utility.FastIntParse(DevName)] = Cnc.PLC.RRegister[Utility.FastIntParse(DevName)] - 1;
                    break;
                case "P":
                    Cnc.Param[Utility.FastIntParse(DevName)] = Cnc.Param[Utility.FastIntParse(DevName)] - 1;
                    break;
                case "@":
                    Cnc.GlobalVar[Utility.FastIntParse(DevName)] = Convert.ToInt32(Cnc.GlobalVar[Utility.FastIntParse(DevName)]) - 1;
                    break;
                case "#":
                    Cnc.SystemVar[1, Utility.FastIntParse(DevName)] = Convert.ToInt32(Cnc.SystemVar[1, Utility.FastIntParse(DevName)]) - 1;
                    break;
                case "L":
                    Cnc.RegistryVar[Utility.FastIntParse(DevName)] = Cnc.RegistryVar[Utility.FastIntParse(DevName)] - 1;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only "@" is handled. The global variable is scaled by 0.1^(Param[17]+1): with Param[17]
        /// = 2 and a value of 12345, it becomes 12345 × 0.001 = 12.345. Conversion errors are
        /// swallowed and the variable is left unchanged.
        /// </summary>
        internal static void BLUDevValue(string DevKind, string DevName)
        {
            int Point;
            double DoubleValue;
            switch (DevKind)
            {
                case "@":
                    Point = Calleno.OpenCNC.Cnc.Param[17];
                    try
                    {
                        DoubleValue = Convert.ToDouble(Cnc.GlobalVar[Utility.FastIntParse(DevName)]);
                        DoubleValue = DoubleValue * Math.Pow(0.1, (Point + 1));
                        Cnc.GlobalVar[Utility.FastIntParse(DevName)] = DoubleValue;
                    }
                    catch
                    {
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The whole action is uppercased, so program names and blocks are passed on in uppercase.
        /// The "KEY=VALUE" forms are ASSIGN_MAIN, ASSIGN_MAIN_STORAGE and EXECUTEBLOCK, and unknown
        /// keys are ignored. The EXEC_ check is a separate if, not an else, so it is tested for
        /// every action.
        /// </summary>
        public static void CustomDefineAction(string Action)
        {
            string lowPart = Action;
            lowPart = lowPart.Trim();
            lowPart = lowPart.ToUpper();
            string tempAction, tempDev;
            int AssignIndex = lowPart.IndexOf("=");
            if (AssignIndex >= 0)
            {
                tempAction = lowPart.Substring(0, AssignIndex);
                tempAction = tempAction.Trim();
                tempDev = lowPart.Substring(AssignIndex + 1, lowPart.Length - AssignIndex - 1);
                tempDev = tempDev.Trim();
                switch (tempAction.ToUpper())
                {
                    case "ASSIGN_MAIN":
                        Cnc.AssignMainProgram(tempDev, 0, 0);
                        break;
                    case "ASSIGN_MAIN_STORAGE":
                        // The value names a storage that holds the program name, read through
                        // ComApi.AnalysisStorage. Only R and L storages are read; any other type
                        // returns without assigning.
                        ComApi.Storage tempStorage = ComApi.AnalysisStorage(tempDev);
                        string MainStorage;
                        switch (tempStorage.type)
                        {
                            case "R":
                                MainStorage = Cnc.PLC.RRegister.GetString(tempStorage.index);
                                break;
                            case "L":
                                MainStorage = Cnc.RegistryVar.GetString(tempStorage.index);
                                break;
                            default:
                                return;
                        }
                        Cnc.AssignMainProgram(MainStorage, 0, 0);
                        break;
                    case "EXECUTEBLOCK":
                        Cnc.ExecuteBlocks(tempDev);
                        break;
                }
            }
            if (lowPart.StartsWith("EXEC_"))
            {
                // "EXEC_TOOL" gives "TOOL", which is launched as TOOL.exe from the fixed shared
                // folder. A zero return from CreateProcess shows a load-failure message.
                tempDev = lowPart.Substring(5, lowPart.Length - 5);
                tempDev = tempDev.Trim();
                int LoadSuccess = WinApi.CreateProcess("\\DiskC\\Shared\\dotnet\\" + tempDev + ".exe", "", IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, null);
                if (LoadSuccess == 0)
                {
                    ShowMessageBox.Show(tempDev + ".EXE Load Fail", Calleno.OpenCNC.ResMap.Lookup("MMI::Diagnostic::Title"));
                }
            }
        }
        public static void CustomSetDeviceStr(string Action)
        {
            string lowPart = Action;
            lowPart = lowPart.Trim();
            lowPart = lowPart.ToUpper();
            string Device, szValue, szDevKind;

            int AssignIndex = lowPart.IndexOf("=");
            if (AssignIndex >= 0)
            {
                Device = lowPart.Substring(0, AssignIndex);
                Device = Device.Trim();
                szValue = lowPart.Substring(AssignIndex + 1, lowPart.Length - AssignIndex - 1);
                szValue = szValue.Trim();
                //assign device
                szDevKind = Device.Substring(0, 1);
                Device = Device.Substring(1, Device.Length - 1);
                ChangeDevStr(szDevKind, Device, szValue);
            }
        }

        /// <summary>
        /// Accepts "Dn=v", "Dn++", "Dn--", "BLU Dn", "ON Dn", "OFF Dn" and "INV Dn". Every check is
        /// a separate if, so each form that matches runs, in this order. In all forms the first
        /// character after the keyword is the device kind and the rest is its name.
        /// </summary>
        public static void CustomSetDeviceValue(string Action)
        {
            string lowPart = Action;
            lowPart = lowPart.Trim();
            lowPart = lowPart.ToUpper();
            string Device, szValue, szDevKind;

            int AssignIndex = lowPart.IndexOf("=");
            if (AssignIndex >= 0)
            {
                Device = lowPart.Substring(0, AssignIndex);
                Device = Device.Trim();
                szValue = lowPart.Substring(AssignIndex + 1, lowPart.Length - AssignIndex - 1);
                szValue = szValue.Trim();
                //assign device
                szDevKind = Device.Substring(0, 1);
                Device = Device.Substring(1, Device.Length - 1);
                ChangeDevValue(szDevKind, Device, szValue); 
            }

            //plus plus value
            if (lowPart.EndsWith("++"))
            {
                Device = lowPart.Substring(0, lowPart.Length - 2);
                Device = Device.Trim();
                szDevKind = Device.Substring(0, 1);
                Device = Device.Substring(1, Device.Length - 1);
                AddDevValue(szDevKind, Device);  
            }

            //minus minus value
            if (lowPart.EndsWith("--"))
            {
                Device = lowPart.Substring(0, lowPart.Length - 2);
                Device = Device.Trim();
                szDevKind = Device.Substring(0, 1);
                Device = Device.Substring(1, Device.Length - 1);
                MinusDevValue(szDevKind, Device);
            }

            //BLU value
            if (lowPart.StartsWith("BLU "))
            {
                szValue = lowPart.Substring(4, lowPart.Length - 4);
                szValue = szValue.Trim(); 
                szDevKind = szValue.Substring(0, 1);
                szValue = szValue.Substring(1, szValue.Length - 1);
                BLUDevValue(szDevKind, szValue);
            }

            // ON, OFF and INV pass "1", "0" and "-1" to ChangeDevValue. "ON R10.2" sets bit 2 of
            // R10, while "INV R10" without a dot writes -1 to the whole register.
            if (lowPart.StartsWith("ON "))
            {
                szValue = lowPart.Substring(3, lowPart.Length - 3);
                szValue = szValue.Trim(); 
                szDevKind = szValue.Substring(0, 1);
                szValue = szValue.Substring(1, szValue.Length - 1); 
                ChangeDevValue(szDevKind, szValue, "1");
            }

            //set device off
            if (lowPart.StartsWith("OFF "))
            {
                szValue = lowPart.Substring(4, lowPart.Length - 4);
                szValue = szValue.Trim(); 
                szDevKind = szValue.Substring(0, 1);
                szValue = szValue.Substring(1, szValue.Length - 1);
                ChangeDevValue(szDevKind, szValue, "0");
            }

            //set device inverse
            if (lowPart.StartsWith("INV "))
            {
                szValue = lowPart.Substring(4, lowPart.Length - 4);
                szValue = szValue.Trim(); 
                szDevKind = szValue.Substring(0, 1);
                szValue = szValue.Substring(1, szValue.Length - 1);
                ChangeDevValue(szDevKind, szValue, "-1");
            }
            
        }

        /// <summary>
        /// With "Rxx=v", the value is first written to that R register. The expected password then
        /// comes from the original Action, not the uppercased copy. "R100" means the decimal text
        /// of RRegister[100], and anything else, or a failed register read, makes the raw Action
        /// text itself the expected password. The password character '*' is reset to '\0' on every
        /// return.
        /// </summary>
        public static Boolean CustomPasswordCheck(string Action)
        {
            string lowPart = Action;
            lowPart = lowPart.Trim();
            lowPart = lowPart.ToUpper();
            string Device, szValue;
            string CompareValue = "";
            int AssignIndex = lowPart.IndexOf("=");
            if (AssignIndex >= 0)
            {
                Device = lowPart.Substring(0, AssignIndex);
                Device = Device.Trim();
                szValue = lowPart.Substring(AssignIndex + 1, lowPart.Length - AssignIndex - 1);
                szValue = szValue.Trim();
                // For "Rxx=v", the value is written to R register xx.
                if (Device.Substring(0, 1) == "R")
                {
                    Device = Device.Substring(1, Device.Length - 1);
                    ChangeDevValue("R", Device, szValue);
                }
            }
            if (Calleno.MMICommon.Tools.Str.Equ(Action.Substring(0, 1), "R"))
            {
                szValue = Action.Substring(1, Action.Length - 1);
                try
                {
                    CompareValue = Cnc.PLC.RRegister[Utility.FastIntParse(szValue)].ToString();
                }
                catch
                {
                    CompareValue = Action;
                }
            }
            else
            {
                CompareValue = Action;
            }
            
            InputBox.SetPasswordChar('*');
            
            // Cancelling the dialog returns false with no message. A mismatch shows an error and
            // then also returns false.
            if (InputBox.Show(Calleno.OpenCNC.ResMap.Lookup("MMI::Parameter::PassInputHint"), Calleno.OpenCNC.ResMap.Lookup("MMI::Custom::Title"), "") == DialogResult.OK)
            {
                if (InputBox.InputValue == CompareValue)
                {
                    InputBox.SetPasswordChar('\0');
                    return true;
                }
                else
                {
                    ShowMessageBox.Show(Calleno.OpenCNC.ResMap.Lookup("MMI::Parameter::PasswordError"), Calleno.OpenCNC.ResMap.Lookup("MMI::Custom::Title"));
                }
            }
            InputBox.SetPasswordChar('\0');
            return false;
        }

        /// <summary>
        /// Replaces an "Rn" name with the text of RRegister[n]. If the text after the first
        /// character is not an integer (including empty input), the result is "". An index of 0 or
        /// less, or a first character other than an uppercase 'R', returns the trimmed input
        /// unchanged: "X5" and "R0" come back as they are.
        /// </summary>
        public static string ProcessCycFileName(string Storage)
        {
            string tempStorage = Storage.Trim();
            int tempAccessIndex = -1;
            //check is character started?
            try
            {
                tempAccessIndex = Convert.ToInt32(tempStorage.Substring(1));
            }
            catch
            {
                tempStorage = "";
            }

            if(tempAccessIndex>0)
            {
                char FirstChar = tempStorage[0];
                switch(FirstChar)
                {
                    case 'R':
                        tempStorage=Calleno.OpenCNC.Cnc.PLC.RRegister[tempAccessIndex].ToString();
                        break;
                }
            }

            return tempStorage;
        }

        /// <summary>
        /// Links the function-key bar to a variant of a fenu. With type 0, "Main" becomes
        /// "Main_Mill" when MMIConfig.OpenFileType is 0 and "Main_Lathe" otherwise. With type 1,
        /// Cnc.OptionProtect.Machine is appended after an underscore. Other types do nothing.
        /// </summary>
        public static void ChangeFenuDependOnType(string fenuname, int machineType)
        {

            switch (machineType)
            {
                case 0:
                    if (MMIConfig.OpenFileType == 0)
                    {
                        Fbr_FunctionKey.LinkTo(fenuname + "_Mill");
                    }
                    else
                    {
                        Fbr_FunctionKey.LinkTo(fenuname + "_Lathe");
                    }
                    break;

                case 1:
                    Fbr_FunctionKey.LinkTo(fenuname + "_" + Cnc.OptionProtect.Machine);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Sets one attribute of a named function-key button. The attribute name is
        /// case-insensitive, and unknown names are ignored. Colours are "r,g,b", for example
        /// "255,0,0". Booleans go through Convert.ToBoolean, which accepts "true" or "false" in any
        /// case. Parse and index errors are not caught and reach the caller.
        /// </summary>
        public static void ChangeFenuBtnAttr(string btnName, string btnAttr, string btnAttrValue)
        {
            switch (btnAttr.ToLower())
            {
                case "backcolor":
                    string[] Rgb = btnAttrValue.Split(",".ToCharArray());
                    Fbr_FunctionKey.Button[btnName].BackColor = Color.FromArgb(Utility.FastIntParse(Rgb[0]), Utility.FastIntParse(Rgb[1]), Utility.FastIntParse(Rgb[2]));
                    break;

                case "caption":
                    // A caption that starts with "STR::" in any case is looked up in ResMap by the
                    // rest of the text.
                    if (btnAttrValue.ToUpper().StartsWith("STR::"))
                    {
                        Fbr_FunctionKey.Button[btnName].Caption = Calleno.OpenCNC.ResMap.Lookup(btnAttrValue.Substring(5));
                    }
                    else
                    {
                        Fbr_FunctionKey.Button[btnName].Caption = btnAttrValue;
                    }
                    break;

                case "enabled":
                    Fbr_FunctionKey.Button[btnName].Enabled = Convert.ToBoolean(btnAttrValue);
                    break;

                case "forecolor":
                    string[] Rgb1 = btnAttrValue.Split(",".ToCharArray());
                    Fbr_FunctionKey.Button[btnName].ForeColor = Color.FromArgb(Utility.FastIntParse(Rgb1[0]), Utility.FastIntParse(Rgb1[1]), Utility.FastIntParse(Rgb1[2]));
                    break;

                case "holddown":
                    Fbr_FunctionKey.Button[btnName].HoldDown = Convert.ToBoolean(btnAttrValue);
                    break;

                case "lighton":
                    Fbr_FunctionKey.Button[btnName].LightOn = Convert.ToBoolean(btnAttrValue);
                    break;

                case "picture":
                    Fbr_FunctionKey.Button[btnName].Picture = btnAttrValue;
                    break;

                case "userlevel":
                    Fbr_FunctionKey.Button[btnName].UserLevel = Utility.FastIntParse(btnAttrValue);
                    break;

                case "visible":
                    Fbr_FunctionKey.Button[btnName].Visible = Convert.ToBoolean(btnAttrValue);
                    break;
                case "actions":
                    Fbr_FunctionKey.Button[btnName].Actions = btnAttrValue;
                    break;
                case "action":
                    Fbr_FunctionKey.Button[btnName].Action = btnAttrValue;
                    break;
                case "link":
                    Fbr_FunctionKey.Button[btnName].Link = btnAttrValue;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Appends to strCommands the commands from each candidate that starts with
        /// strOption+"ACN:" or strOption+"LNK:", separating entries with ";". An ACN payload is
        /// split on commas into separate commands, and an LNK payload becomes "LNK_" plus the
        /// payload. Example: strOption "", candidates {"ACN:A,B", "LNK:Main"} and an empty
        /// strCommands give "A;B;LNK_Main". Candidates that match neither prefix are skipped.
        /// </summary>
        public static void ParseActions(string[] strCandidator, string strOption, ref string strCommands)
        {
            int nCommandIndex = -1;

            for (int nIndex = 0; nIndex < strCandidator.Length; nIndex++)
            {
                string strCandidate = strCandidator[nIndex];

                // The search is limited to the first 4+strOption.Length characters, so the prefix
                // is only found at the start. A shorter candidate does not match.
                if ((nCommandIndex = strCandidate.IndexOf(strOption + "ACN:", 0, Math.Min(4 + strOption.Length, strCandidate.Length))) != -1)
                {
                    // The payload starts right after the prefix. Its length assumes the prefix is
                    // at index 0, which the bounded IndexOf above guarantees.
                    string[] strCandidate2 = strCandidate.Substring(nCommandIndex + 4 + strOption.Length, strCandidate.Length - 4 - strOption.Length).Split(",".ToCharArray());
                    byte bNumValidCommand = 0;

                    if (strCommands.Length != 0) strCommands += ";";

                    for (int nIndex2 = 0; nIndex2 < strCandidate2.Length; nIndex2++)
                    {
                        string strCommand = strCandidate2[nIndex2];

                        strCommands += strCommand;
                        bNumValidCommand++;

                        // The separator is added between commands but not after the last one. The
                        // next candidate adds its own leading separator.
                        if (strCandidate2.Length != bNumValidCommand) strCommands += ";";
                    }
                }
                else if ((nCommandIndex = strCandidate.IndexOf(strOption + "LNK:", 0, Math.Min(4 + strOption.Length, strCandidate.Length))) != -1)
                {
                    string strLinkCommand = strCandidate.Substring(nCommandIndex + 4 + strOption.Length, strCandidate.Length - 4 - strOption.Length);

                    if (strCommands.Length != 0)
                        strCommands += ";";
                    strCommands += "LNK_" + strLinkCommand;
                }
            }
        }
    }
}

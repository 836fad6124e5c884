/*
 * Merges layered XML configuration files into one in-memory table of slash-joined key paths and
 * their text values, then answers typed questions about fonts, colours, file filters, list layout
 * and screen behaviour from that table. Init fills the product file list and calls
 * LoadItemAndValue. That method lists every leaf of the standard file, then lets each product
 * file, the maker file and the customer file replace matching entries in that order, so the
 * customer file has the last word. Until Init runs the table is empty and table-backed getters
 * return their fallback values. ModifyNodeInfo changes one entry and writes it to the customer
 * file through PutKeyValue, which creates any missing elements. The nested ConfigInfo class keeps
 * computer and network-place settings from a separate XML file, read by Import and rewritten whole
 * by Flush.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Drawing;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    /// <summary>
    /// All members are static; the merged table, the file paths and the shared XmlDocument live in
    /// static fields, so every caller in the process sees one configuration.
    /// </summary>
    public class MMIConfig
    {
        /// <summary>
        /// The product list is appended to and not cleared here, whereas m_NodeInfo is cleared, so
        /// the table is rebuilt from the files on every call.
        /// </summary>
        public static void Init()
        {
            // Each product root adds one Common\MMIConfig.xml, and the roots' order becomes the
            // override order: a later root replaces values set by an earlier one.
            for (int i = 0; i < Paths.Res.Prd.Roots.Count; i++)
            {
                m_PrdCfgFiles.Add(Paths.Res.Prd.Roots[i] + @"\Common\MMIConfig.xml");
            }
            m_NodeInfo.Clear();
            // Must follow the list fill above, because LoadItemAndValue reads m_PrdCfgFiles.
            LoadItemAndValue();
        }

        /// <summary>
        /// Applies the files from lowest to highest priority. Only the standard file adds keys; the
        /// other files can only replace entries it already listed. A key that appears solely in a
        /// product, maker or customer file therefore never enters the table, and if the standard
        /// file is missing the table stays empty whatever the other files hold. Each missing file
        /// is skipped without error.
        /// </summary>
        static void LoadItemAndValue()
        {
            if (File.Exists(m_StdCfgFile) == true)
            {
                // The shared document is reloaded for each file, which discards the previous
                // file's tree; m_config_root then points into the newly loaded file.
                m_config_document.Load(m_StdCfgFile);
                // The document element must be named MMIConfig; otherwise GetChildNodes returns
                // null and the walk that follows throws.
                m_config_root = GetChildNodes(m_config_document, "MMIConfig");
                ListAllNodesPathAndValue(m_config_root);
            }
            if (m_PrdCfgFiles.Count != 0)
            {
                for (int i = 0; i < m_PrdCfgFiles.Count; i++)
                {
                    if (File.Exists(m_PrdCfgFiles[i]) == true)
                    {
                        m_config_document.Load(m_PrdCfgFiles[i]);
                        m_config_root = GetChildNodes(m_config_document, "MMIConfig");
                        // Entries are replaced in place, so the table keeps the standard file's
                        // order.
                        ModifyListedNodesValueByFile(m_config_root);
                    }
                }
            }
            if (File.Exists(m_MakerCfgFile) == true)
            {
                m_config_document.Load(m_MakerCfgFile);
                m_config_root = GetChildNodes(m_config_document, "MMIConfig");
                ModifyListedNodesValueByFile(m_config_root);
            }
            if (File.Exists(m_CustomCfgFile) == true)
            {
                m_config_document.Load(m_CustomCfgFile);
                m_config_root = GetChildNodes(m_config_document, "MMIConfig");
                ModifyListedNodesValueByFile(m_config_root);
            }
        }

        /// <summary>
        /// Recursive depth-first walk that appends one entry per leaf in document order. A node
        /// counts as a leaf when it has at most one child and its markup equals its text, that is,
        /// it holds plain text or nothing. Example: MMIConfig &gt; Common &gt; Fenubar &gt;
        /// FontSize holding "10" recurses through Common and Fenubar and adds path
        /// "Common/Fenubar/FontSize" with value "10". An empty FontSize element adds the same path
        /// with value "". Attributes are never read.
        /// </summary>
        static void ListAllNodesPathAndValue(XmlNode xNode)
        {
            for (int i = 0; i < xNode.ChildNodes.Count; i++)
            {
                XmlNode TmpNode = GetChildNodes(xNode, i);
                if ((TmpNode.InnerXml == TmpNode.InnerText) && (TmpNode.ChildNodes.Count <= 1))
                {
                    m_NodeInfo.Add(GetNodeInfo(TmpNode));
                }
                else
                {
                    ListAllNodesPathAndValue(TmpNode);
                }
            }
        }

        /// <summary>
        /// Walks an override file with the same leaf test as ListAllNodesPathAndValue and, for each
        /// leaf, scans the whole table. It never adds entries, only overwrites them, and one leaf
        /// may overwrite more than one entry.
        /// </summary>
        static void ModifyListedNodesValueByFile(XmlNode xNode)
        {
            for (int i = 0; i < xNode.ChildNodes.Count; i++)
            {
                XmlNode TmpNode = GetChildNodes(xNode, i);
                if ((TmpNode.InnerXml == TmpNode.InnerText) && (TmpNode.ChildNodes.Count <= 1))
                {
                    for (int j = 0; j < m_NodeInfo.Count; j++)
                    {
                        //Modify value by same path
                        if (Str.Equ(GetNodeInfo(TmpNode).path.Replace("/", ""), m_NodeInfo[j].path.Replace("/", "")) == true)
                        {
                            // The entry is replaced whole, path included, so it takes the path
                            // spelling found in the override file.
                            m_NodeInfo[j] = GetNodeInfo(TmpNode);
                        }
                        //Modify RelFont by RelFontFile & RelFontName
                        if ((Str.Equ(GetNodeInfo(TmpNode).path.Remove(0, 4), "FontName") == true) || (Str.Equ(GetNodeInfo(TmpNode).path.Remove(0, 4), "FontFile") == true))
                        {
                            // Reached only when the leaf's path, minus its first four characters,
                            // is FontName or FontFile. Then any listed entry whose path also
                            // matches after dropping four characters is overwritten, path and
                            // value. Example: an override leaf "ABC/FontName" replaces a listed
                            // "XYZ/FontName", and the entry's path becomes "ABC/FontName". Remove
                            // throws for any path shorter than four characters that reaches it.
                            if (GetNodeInfo(TmpNode).path.Remove(0, 4) == m_NodeInfo[j].path.Remove(0, 4))
                            {
                                m_NodeInfo[j] = GetNodeInfo(TmpNode);
                            }
                        }
                    }
                }
                else
                {
                    ModifyListedNodesValueByFile(TmpNode);
                }
            }
        }

        /// <summary>
        /// Reads a string value from a subkey of the local-machine registry through OpenNETCF,
        /// opening the key with write access. Returns "" when the key or the value is missing; a
        /// value of a non-string type makes the cast throw.
        /// </summary>
        static string getCE_HKLM_RegString(String KeyName, String SubKeyName)
        {
            OpenNETCF.Win32.RegistryKey OpenKey = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(KeyName, true);
            if (OpenKey != null)
            {
                object OpenKeyValue = OpenKey.GetValue(SubKeyName);
                if (OpenKeyValue != null)
                {
                    return (String)OpenKeyValue;
                }
            }
            return "";
        }

        /// <summary>
        /// Defaults to true. Only an existing "&lt;screen&gt;/isPreLoad" entry equal to FALSE under
        /// Str.Equ turns preloading off, so a missing key, an empty value or any other text keeps
        /// it on.
        /// </summary>
        public static bool isPreLoad(string screen)
        {
            string strPath = screen + "/isPreLoad";
            if (GetValue(strPath).bExist == true && Str.Equ(GetValue(strPath).value, "FALSE") == true)
                return false;
            return true;
        }

        /// <summary>
        /// A non-empty registry path replaces the default folder, but on ARM both are ignored and
        /// the fixed font folder is returned; the registry is still queried on every call.
        /// </summary>
        public static string SysFontPath
        {
            get
            {
                String sDef = "\\Windows";
                String sArm = "\\DiskC\\Fonts";
                String sReg = getCE_HKLM_RegString("Software\\Microsoft\\FontPath", "FontPath");
                if (sReg.Length > 0) { if (sDef != sReg) { sDef = sReg; } }
                return Platform.isARM ? sArm : sDef;
            }
        }
        /// <summary>
        /// Both keys are read in turn, and the nested Fenubar/FontSize is read last, so it wins
        /// when both parse. Unparsable text is ignored and leaves the earlier value: flat "11" with
        /// nested "abc" gives 11, and neither key gives 9. Convert.ToSingle follows the current
        /// culture's decimal separator.
        /// </summary>
        public static float nFenubarFontSize
        {
            get
            {
                float fValue = 9.0f;
                if (GetValue("Common/FenubarFontSize").bExist == true)
                {
                    try { fValue = Convert.ToSingle(GetValue("Common/FenubarFontSize").value); }
                    catch { }
                }
                //this setting is preferred
                if (GetValue("Common/Fenubar/FontSize").bExist == true)
                {
                    try { fValue = Convert.ToSingle(GetValue("Common/Fenubar/FontSize").value); }
                    catch { }
                }
                return fValue;
            }
        }
        /// <summary>
        /// The Fenubar string getters from here on return the stored text unchanged, or "" when the
        /// key is missing, so "" cannot be told apart from a key present with empty text;
        /// interpreting the text is left to callers.
        /// </summary>
        public static string FenubarAlignment
        {
            get
            {
                if (GetValue("Common/Fenubar/Alignment").bExist == true)
                    try { return GetValue("Common/Fenubar/Alignment").value; }
                    catch { }
                return "";
            }
        }
        public static string FenubarButton3D
        {
            get
            {
                if (GetValue("Common/Fenubar/Button3D").bExist == true)
                    try { return GetValue("Common/Fenubar/Button3D").value; }
                    catch { }
                return "";
            }
        }
        public static string FenubarLevel3D
        {
            get
            {
                if (GetValue("Common/Fenubar/Level3D").bExist == true)
                    try { return GetValue("Common/Fenubar/Level3D").value; }
                    catch { }
                return "";
            }
        }
        public static string FenubarNoFunc
        {
            get
            {
                if (GetValue("Common/Fenubar/NoFunc").bExist == true)
                    try { return GetValue("Common/Fenubar/NoFunc").value; }
                    catch { }
                return "";
            }
        }

        public static string FenubarNoLR
        {
            get
            {
                if (GetValue("Common/Fenubar/NoLR").bExist == true)
                    try { return GetValue("Common/Fenubar/NoLR").value; }
                    catch { }
                return "";
            }
        }

        public static string FenubarBigLR
        {
            get
            {
                if (GetValue("Common/Fenubar/BigLR").bExist == true)
                    try { return GetValue("Common/Fenubar/BigLR").value; }
                    catch { }
                return "";
            }
        }

        public static string FenubarTextOverPic
        {
            get
            {
                if (GetValue("Common/Fenubar/TextOverPic").bExist == true)
                    try { return GetValue("Common/Fenubar/TextOverPic").value; }
                    catch { }
                return "";
            }
        }

        /// <summary>
        /// Same folder that SysFontPath returns on ARM; LocalFontType and LocalFontFile look for
        /// locale fonts in a subfolder of it.
        /// </summary>
        public static string ExtFontFolder { get { return "\\DiskC\\Fonts"; } }
        public static string FontFilesFilter { get { return "*.ttf;*.ac3;*.ttc"; } }

        public static string DefAppFontType { get { return "Times New Roman"; } }
        /// <summary>
        /// Whether the FontName key exists decides the branch, but the disk check uses the FontFile
        /// key under SysFontPath. With FontName present and the file found, the configured name is
        /// returned. If the file is absent, or FontFile is missing so the checked path is just the
        /// folder plus a backslash, the result is DefAppFontType. Without a FontName key the result
        /// is MONACO whatever FontFile says.
        /// </summary>
        public static string ProgFontType
        {
            get
            {
                if (GetValue("Common/ExtTxtFont/FontName").bExist == true)
                {
                    if (File.Exists(SysFontPath + "\\" + GetValue("Common/ExtTxtFont/FontFile").value))
                        return GetValue("Common/ExtTxtFont/FontName").value;
                    return DefAppFontType;
                }
                return "MONACO";
            }
        }
        /// <summary>
        /// Unlike ProgFontType this does not check the disk. With FontName set and the file
        /// missing, the type falls back to DefAppFontType while the configured file name is still
        /// returned here.
        /// </summary>
        public static string ProgFontFile
        {
            get
            {
                if (GetValue("Common/ExtTxtFont/FontFile").bExist == true)
                    try { return GetValue("Common/ExtTxtFont/FontFile").value; }
                    catch { }
                return "MONACO.ttf";
            }
        }

        /// <summary>
        /// Keys are prefixed with the last segment of ResMap.LocaleDirectory. Example: if that
        /// segment is XYZ, the name comes from "XYZ/FontName" and is used only when
        /// ExtFontFolder\XYZ\&lt;value of XYZ/FontFile&gt; exists; otherwise PMingLiU is returned.
        /// </summary>
        public static string LocalFontType
        {
            get
            {
                if (GetValue(LocalDirPath[LocalDirPath.Length - 1] + "/FontName").bExist == true)
                {
                    if (File.Exists(ExtFontFolder + '\\' +
                                          LocalDirPath[LocalDirPath.Length - 1] + '\\' + GetValue(LocalDirPath[LocalDirPath.Length - 1] + "/FontFile").value) == true)
                        return GetValue(LocalDirPath[LocalDirPath.Length - 1] + "/FontName").value;
                }
                return "PMingLiU";
            }
        }

        /// <summary>
        /// Applies the same existence test as LocalFontType, so both fall back together when the
        /// file is missing; the fallback file name depends on the platform.
        /// </summary>
        public static string LocalFontFile
        {
            get
            {
                if (GetValue(LocalDirPath[LocalDirPath.Length - 1] + "/FontFile").bExist == true)
                {
                    if (File.Exists(ExtFontFolder + '\\' +
                                          LocalDirPath[LocalDirPath.Length - 1] + '\\' + GetValue(LocalDirPath[LocalDirPath.Length - 1] + "/FontFile").value) == true)
                        return GetValue(LocalDirPath[LocalDirPath.Length - 1] + "/FontFile").value;
                }
                return Platform.isARM ? "mingliu.ttc" : "mingliu.ac3";
            }
        }

        /// <summary>
        /// The configured filter text replaces the whole default list rather than adding to it.
        /// </summary>
        public static string ScrMonitor_FileType
        {
            get
            {
                if (GetValue("Scr_Monitor/Scr_FileSel/Filter").bExist == true)
                    try { return GetValue("Scr_Monitor/Scr_FileSel/Filter").value; }
                    catch { }
                return "*.edit;*.demo;*.bj;*.anc;*.txt;*.pim;*.tap;*.prt;*.mpf;*.ptp;*.cnc;*.nc;*.mcd;*.mas;*.";
            }
        }

        public static string ScrFilemgr_FileType
        {
            get
            {
                if (GetValue("Scr_FileMgr/OB_FileList/Filter").bExist == true)
                    try { return GetValue("Scr_FileMgr/OB_FileList/Filter").value; }
                    catch { }
                return "*.edit;*.demo;*.bj;*.anc;*.txt;*.pim;*.tap;*.prt;*.mpf;*.ptp;*.cnc;*.nc;*.mcd;*.mas;*.";
            }
        }

        public enum EOpenFileType { MillType, LatheType }
        /// <summary>
        /// Only the exact text "1", compared with ordinal ==, selects LatheType; "2", " 1" or a
        /// missing key give MillType.
        /// </summary>
        public static EOpenFileType OpenFileType
        {
            get
            {
                if (GetValue("Common/OpenFileType").bExist == true)
                {
                    try
                    {
                        if ("1" == (GetValue("Common/OpenFileType").value))
                            return EOpenFileType.LatheType;
                    }
                    catch { }
                }
                return EOpenFileType.MillType;
            }
        }

        public enum EScreenStretchType { AutoFit, Normal, Init };
        /// <summary>
        /// Init acts as a not-yet-read marker; once the getter has run, the field holds AutoFit or
        /// Normal for the rest of the process.
        /// </summary>
        static EScreenStretchType m_ScreenStretchType = EScreenStretchType.Init;
        /// <summary>
        /// Reads the table once and caches the answer, so a later Init or ModifyNodeInfo does not
        /// change it. The cache is set to Normal before the lookup, so only a value matching
        /// AutoFit under Str.Equ yields AutoFit, and a missing key caches Normal.
        /// </summary>
        public static EScreenStretchType ScreenStretchType
        {
            get
            {
                if (m_ScreenStretchType != EScreenStretchType.Init) return m_ScreenStretchType;
                m_ScreenStretchType = EScreenStretchType.Normal;
                if (GetValue("Common/ScreenStretchType").bExist == true)
                {
                    try
                    {
                        if (Str.Equ("AutoFit", GetValue("Common/ScreenStretchType").value))
                        {
                            m_ScreenStretchType = EScreenStretchType.AutoFit;
                        }
                    }
                    catch
                    {
                    }
                }
                return m_ScreenStretchType;
            }
        }
        public enum EPopupScreenPosType { Default, RefBackBone };
        /// <summary>
        /// Not cached, unlike ScreenStretchType: the table is read on each call, and only a value
        /// matching RefBackBone under Str.Equ selects it.
        /// </summary>
        public static EPopupScreenPosType PopupScreenPosType
        {
            get
            {
                if (GetValue("Common/PopupScreenPosType").bExist == true)
                {
                    try
                    {
                        if (Str.Equ("RefBackBone", GetValue("Common/PopupScreenPosType").value))
                        {
                            return EPopupScreenPosType.RefBackBone;
                        }
                    }
                    catch
                    {
                    }
                }
                return EPopupScreenPosType.Default;
            }
        }

        /// <summary>
        /// Falls back to 12 when the key is missing or its text is not a number in the current
        /// culture, such as "12pt".
        /// </summary>
        public static float ScrParam_ProgFontSize
        {
            get
            {
                if (GetValue("ScrParam/OCB_ParamSet/ProgFontSize").bExist == true)
                    try { return Convert.ToSingle(GetValue("ScrParam/OCB_ParamSet/ProgFontSize").value); }
                    catch { }
                return 12;
            }
        }

        /// <summary>
        /// AutoSave stays on unless the entry reads FALSE under Str.Equ; other text such as "0" or
        /// "no" keeps it on.
        /// </summary>
        public static bool ScrTxtEditor_AutoSave
        {
            get
            {
                if (GetValue("ScrTxtEditor/AutoSave").bExist == true)
                    try
                    {
                        if (Str.Equ(GetValue("ScrTxtEditor/AutoSave").value, "FALSE"))
                            return false;
                    }
                    catch { }
                return true;
            }
        }

        /// <summary>
        /// The colour getters from here on share one pattern. The text goes to
        /// ComponentApi.StringColorToRGB, and when the key is missing or that call throws, the
        /// fixed RGB fallback after the try is returned.
        /// </summary>
        public static Color LadderForeColor
        {
            get
            {
                if (GetValue("CncLadder/ForeColor").bExist == true)
                    try { return ComponentApi.StringColorToRGB(GetValue("CncLadder/ForeColor").value); }
                    catch { }
                return Color.FromArgb(0, 0, 0);
            }
        }

        public static Color LadderBackColor
        {
            get
            {
                if (GetValue("CncLadder/BackColor").bExist == true)
                    try { return ComponentApi.StringColorToRGB(GetValue("CncLadder/BackColor").value); }
                    catch { }
                return Color.FromArgb(255, 255, 255);
            }
        }

        /// <summary>
        /// Alarms pop up unless AlarmShownMode matches Marquee; a missing key or any other value
        /// keeps popups.
        /// </summary>
        public static bool isAlarmPopup
        {
            get
            {
                string strPath = "Common/AlarmShownMode";
                if (GetValue(strPath).bExist == true && Str.Equ(GetValue(strPath).value, "Marquee") == true)
                    return false;
                return true;
            }
        }

        public static Color ScrAlarmPendForeColor
        {
            get
            {
                if (GetValue("ScrAlarm/PendingForeColor").bExist == true)
                    try { return ComponentApi.StringColorToRGB(GetValue("ScrAlarm/PendingForeColor").value); }
                    catch { }
                return Color.FromArgb(255, 0, 0);
            }
        }

        public static Color ScrAlarmForeColor
        {
            get
            {
                if (GetValue("ScrAlarm/ForeColor").bExist == true)
                    try { return ComponentApi.StringColorToRGB(GetValue("ScrAlarm/ForeColor").value); }
                    catch { }
                return Color.FromArgb(255, 255, 255);
            }
        }

        public static Color ScrAlarmBackColor
        {
            get
            {
                if (GetValue("ScrAlarm/BackColor").bExist == true)
                    try { return ComponentApi.StringColorToRGB(GetValue("ScrAlarm/BackColor").value); }
                    catch { }
                return Color.FromArgb(0, 0, 0);
            }
        }

        public static Color ScrMonitorForeColor
        {
            get
            {
                if (GetValue("Scr_Monitor/ForeColor").bExist == true)
                    try { return ComponentApi.StringColorToRGB(GetValue("Scr_Monitor/ForeColor").value); }
                    catch { }
                return Color.FromArgb(51, 204, 102);
            }
        }

        public static Color ScrMonitorBackColor
        {
            get
            {
                if (GetValue("Scr_Monitor/BackColor").bExist == true)
                    try { return ComponentApi.StringColorToRGB(GetValue("Scr_Monitor/BackColor").value); }
                    catch { }
                return Color.FromArgb(0, 0, 0);
            }
        }

        public static Color ScrMonitorBarColor
        {
            get
            {
                if (GetValue("Scr_Monitor/BarColor").bExist == true)
                    try { return ComponentApi.StringColorToRGB(GetValue("Scr_Monitor/BarColor").value); }
                    catch { }
                return Color.FromArgb(255, 255, 0);
            }
        }

        public static Color ScrMDIForeColor
        {
            get
            {
                if (GetValue("Scr_MDI/ForeColor").bExist == true)
                    try { return ComponentApi.StringColorToRGB(GetValue("Scr_MDI/ForeColor").value); }
                    catch { }
                return Color.FromArgb(51, 204, 102);
            }
        }

        public static Color ScrMDIBackColor
        {
            get
            {
                if (GetValue("Scr_MDI/BackColor").bExist == true)
                    try { return ComponentApi.StringColorToRGB(GetValue("Scr_MDI/BackColor").value); }
                    catch { }
                return Color.FromArgb(0, 0, 0);
            }
        }

        public static Color ScrTxtEditorForeColor
        {
            get
            {
                if (GetValue("ScrTxtEditor/ForeColor").bExist == true)
                    try { return ComponentApi.StringColorToRGB(GetValue("ScrTxtEditor/ForeColor").value); }
                    catch { }
                return Color.FromArgb(51, 204, 102);
            }
        }

        public static Color ScrTxtEditorBackColor
        {
            get
            {
                if (GetValue("ScrTxtEditor/BackColor").bExist == true)
                    try { return ComponentApi.StringColorToRGB(GetValue("ScrTxtEditor/BackColor").value); }
                    catch { }
                return Color.FromArgb(0, 0, 0);
            }
        }

        public static Color ScrTxtTitleForeColor
        {
            get
            {
                if (GetValue("ScrTxtEditor/TitleForeColor").bExist == true)
                    try { return ComponentApi.StringColorToRGB(GetValue("ScrTxtEditor/TitleForeColor").value); }
                    catch { }
                return Color.FromArgb(255, 255, 255);
            }
        }

        public static Color ScrTxtTitleBackColor
        {
            get
            {
                if (GetValue("ScrTxtEditor/TitleBackColor").bExist == true)
                    try { return ComponentApi.StringColorToRGB(GetValue("ScrTxtEditor/TitleBackColor").value); }
                    catch { }
                return Color.FromArgb(0, 0, 0);
            }
        }

        public static Color ScrFileMgrForeColor
        {
            get
            {
                if (GetValue("Scr_FileMgr/ForeColor").bExist == true)
                    try { return ComponentApi.StringColorToRGB(GetValue("Scr_FileMgr/ForeColor").value); }
                    catch { }
                return Color.FromArgb(51, 204, 102);
            }
        }

        public static Color ScrFileMgrBackColor
        {
            get
            {
                if (GetValue("Scr_FileMgr/BackColor").bExist == true)
                    try { return ComponentApi.StringColorToRGB(GetValue("Scr_FileMgr/BackColor").value); }
                    catch { }
                return Color.FromArgb(0, 0, 0);
            }
        }

        public static Color ScrFileMgrSelForeColor
        {
            get
            {
                if (GetValue("Scr_FileMgr/SelForeColor").bExist == true)
                    try { return ComponentApi.StringColorToRGB(GetValue("Scr_FileMgr/SelForeColor").value); }
                    catch { }
                return Color.FromArgb(0, 0, 255);
            }
        }

        public static Color ScrFileMgrSelBackColor
        {
            get
            {
                if (GetValue("Scr_FileMgr/SelBackColor").bExist == true)
                    try { return ComponentApi.StringColorToRGB(GetValue("Scr_FileMgr/SelBackColor").value); }
                    catch { }
                return Color.FromArgb(255, 255, 0);
            }
        }

        public static Color ScrFileMgrTitleForeColor
        {
            get
            {
                if (GetValue("Scr_FileMgr/TitleForeColor").bExist == true)
                    try { return ComponentApi.StringColorToRGB(GetValue("Scr_FileMgr/TitleForeColor").value); }
                    catch { }
                return Color.FromArgb(255, 255, 255);
            }
        }

        public static Color ScrFileMgrTitleBackColor
        {
            get
            {
                if (GetValue("Scr_FileMgr/TitleBackColor").bExist == true)
                    try { return ComponentApi.StringColorToRGB(GetValue("Scr_FileMgr/TitleBackColor").value); }
                    catch { }
                return Color.FromArgb(0, 0, 0);
            }
        }

        public static Color SimulationBackColor
        {
            get
            {
                if (GetValue("Common/Simulation/BackColor").bExist == true)
                    try { return ComponentApi.StringColorToRGB(GetValue("Common/Simulation/BackColor").value); }
                    catch { }
                return Color.FromArgb(0, 0, 0);
            }
        }

        public static Color Simu_SimuProgBackColor
        {
            get
            {
                if (GetValue("Scr_Simu/SimuProg/BackColor").bExist == true)
                    try { return ComponentApi.StringColorToRGB(GetValue("Scr_Simu/SimuProg/BackColor").value); }
                    catch { }
                return Color.FromArgb(255, 255, 255);
            }
        }

        public static Color Simu_SimuProgForeColor
        {
            get
            {
                if (GetValue("Scr_Simu/SimuProg/ForeColor").bExist == true)
                    try { return ComponentApi.StringColorToRGB(GetValue("Scr_Simu/SimuProg/ForeColor").value); }
                    catch { }
                return Color.FromArgb(0, 0, 0);
            }
        }

        public static Color Simu_SimuAlarmBackColor
        {
            get
            {
                if (GetValue("Scr_Simu/SimuAlarm/BackColor").bExist == true)
                    try { return ComponentApi.StringColorToRGB(GetValue("Scr_Simu/SimuAlarm/BackColor").value); }
                    catch { }
                return Color.FromArgb(255, 255, 255);
            }
        }

        public static Color Simu_SimuAlarmForeColor
        {
            get
            {
                if (GetValue("Scr_Simu/SimuAlarm/ForeColor").bExist == true)
                    try { return ComponentApi.StringColorToRGB(GetValue("Scr_Simu/SimuAlarm/ForeColor").value); }
                    catch { }
                return Color.FromArgb(0, 0, 0);
            }
        }

        /// <summary>
        /// Column widths are parsed with Convert.ToInt32, so text such as "150px" or "1.5" throws
        /// inside the try and the default width is returned. Each getter re-reads the table.
        /// </summary>
        public static int FileListLength_Name
        {
            get
            {
                if (GetValue("FileList/NameColLength").bExist == true)
                    try { return Convert.ToInt32(GetValue("FileList/NameColLength").value); }
                    catch { }
                return 150;
            }
        }

        public static int FileListLength_Multi
        {
            get
            {
                if (GetValue("FileList/MultiColLength").bExist == true)
                    try { return Convert.ToInt32(GetValue("FileList/MultiColLength").value); }
                    catch { }
                return 80;
            }
        }

        public static int FileListLength_Size
        {
            get
            {
                if (GetValue("FileList/SizeColLength").bExist == true)
                    try { return Convert.ToInt32(GetValue("FileList/SizeColLength").value); }
                    catch { }
                return 120;
            }
        }

        public static int FileListLength_Time
        {
            get
            {
                if (GetValue("FileList/TimeColLength").bExist == true)
                    try { return Convert.ToInt32(GetValue("FileList/TimeColLength").value); }
                    catch { }
                return 150;
            }
        }

        public static int FileListLength_Comment
        {
            get
            {
                if (GetValue("FileList/CommentColLength").bExist == true)
                    try { return Convert.ToInt32(GetValue("FileList/CommentColLength").value); }
                    catch { }
                return 380;
            }
        }

        public enum EFileListSortingType
        {
            ByName_AtoZ,
            ByName_ZtoA,
            ByDate_LateToEarly,
            ByDate_EarlyToLate,
            BySize_SmallToBig,
            BySize_BigToSmall
        }

        /// <summary>
        /// Stored numbers 0 to 5 map to the members in declaration order. A number outside that
        /// range, such as 7 or -1, matches no case and falls through to ByName_AtoZ, as do
        /// non-numeric text and a missing key.
        /// </summary>
        public static EFileListSortingType FileListSortingType
        {
            get
            {
                if (GetValue("FileList/Sorting/Type").bExist == true)
                {
                    try
                    {
                        switch (Convert.ToInt32(GetValue("FileList/Sorting/Type").value))
                        {
                            case 0:
                                return EFileListSortingType.ByName_AtoZ;
                            case 1:
                                return EFileListSortingType.ByName_ZtoA;
                            case 2:
                                return EFileListSortingType.ByDate_LateToEarly;
                            case 3:
                                return EFileListSortingType.ByDate_EarlyToLate;
                            case 4:
                                return EFileListSortingType.BySize_SmallToBig;
                            case 5:
                                return EFileListSortingType.BySize_BigToSmall;
                        }
                    }
                    catch { }
                }
                return EFileListSortingType.ByName_AtoZ;
            }
        }

        /// <summary>
        /// Rebuilt from the table on every access, so each caller receives a new list.
        /// </summary>
        public static List<FavorInfo.BtnInfo> FavorSetting
        {
            get
            {
                return GetFavoriteInfoList();
            }
        }
                
        /// <summary>
        /// Public and mutable. Entries keep the standard file's document order and are found by
        /// linear scan, so GetValue returns the first entry with a given path.
        /// </summary>
        public static List<NodeInfo> m_NodeInfo = new List<NodeInfo>();
        /// <summary>
        /// bExist separates a missing key from a key whose value is empty; the getters test it
        /// before using value.
        /// </summary>
        public struct AttriInfo
        {
            public bool bExist;
            public string value;
        }

        //BA030_SoftKey keyboard size setting
        public static string SIPStyle
        {
            get
            {
                // No try here: the raw text is returned as stored, and LargeKB only when the key
                // is absent.
                if (GetValue("SIPStyle").bExist == true)
                    return GetValue("SIPStyle").value;
                return "LargeKB";
            }
        }

        /// <summary>
        /// Reads a single key straight from the files, bypassing m_NodeInfo, and returns the first
        /// hit in the order customer, maker, product, standard. The standard file is consulted
        /// only when none of the other files has the key. Each probe
        /// reloads its file from disk.
        /// </summary>
        public static AttriInfo GetSingleNodeInfoFromFiles(string xPath)
        {
            AttriInfo info;
            info.bExist = false;
            info.value = "";
            if (GetKeyValue(m_CustomCfgFile, xPath).bExist == true)
            {
                info = GetKeyValue(m_CustomCfgFile, xPath);
            }
            else if (GetKeyValue(m_MakerCfgFile, xPath).bExist == true)
            {
                info = GetKeyValue(m_MakerCfgFile, xPath);
            }
            else if (m_PrdCfgFiles.Count != 0)
            {
                // Product files are probed in list order and the first hit wins, whereas in the
                // merged table the last product file applied wins. Keys absent from the standard
                // file can still be found here.
                for (int i = 0; i < m_PrdCfgFiles.Count; i++)
                {
                    if (GetKeyValue(m_PrdCfgFiles[i], xPath).bExist == true)
                    {
                        info = GetKeyValue(m_PrdCfgFiles[i], xPath);
                        break;
                    }
                }
            }
            // Skipped when an earlier file had the key; the table built by Init is never
            // consulted.
            if (info.bExist == false && GetKeyValue(m_StdCfgFile, xPath).bExist == true)
            {
                info = GetKeyValue(m_StdCfgFile, xPath);
            }

            return info;
        }

        /// <summary>
        /// Loads the named file and evaluates xPath relative to its MMIConfig element, e.g.
        /// "Common/Fenubar/FontSize". The value is the node's InnerText, so a path naming a parent
        /// element returns the joined text of all its descendants. A missing file yields not-found,
        /// and a file without an MMIConfig element makes the selection throw.
        /// </summary>
        static AttriInfo GetKeyValue(string filename, string xPath)
        {
            AttriInfo info;
            info.bExist = false;
            info.value = "";
            if (File.Exists(filename) == false)
            {
                return info;
            }
            XmlDocument myDocument = new XmlDocument();
            // With a null resolver the loader does not fetch external resources such as external
            // DTDs.
            myDocument.XmlResolver = null;
            myDocument.Load(filename);
            XmlNode rootNode = open_config_xmlfile(myDocument, filename);
            XmlNode node = rootNode.SelectSingleNode(xPath);
            if (node != null)
            {
                info.bExist = true;
                info.value = node.InnerText;
            }
            return info;
        }

        /// <summary>
        /// Uses exact ordinal == comparison, unlike the Str.Equ matching used when entries are
        /// stored or modified. The first matching entry wins, and a miss returns bExist false with
        /// value "".
        /// </summary>
        static AttriInfo GetValue(string xPath)
        {
            AttriInfo info;
            info.bExist = false;
            info.value = "";
            for (int i = 0; i < m_NodeInfo.Count; i++)
            {
                if (m_NodeInfo[i].path == xPath)
                {
                    info.bExist = true;
                    info.value = m_NodeInfo[i].value;
                    return info;
                }
            }
            return info;
        }

        /// <summary>
        /// Each entry under Favorite/ must be named "&lt;fenu&gt;-&lt;pos&gt;". Example:
        /// "Favorite/Main-3" gives fenu "Main" and nPos 3, and "Favorite/A-B-2" gives "A-B" and 2
        /// because the last dash splits. A name without a dash, or with a non-numeric position,
        /// throws; nothing here catches it, so FavorSetting throws to its caller.
        /// </summary>
        static List<FavorInfo.BtnInfo> GetFavoriteInfoList()
        {
            List<FavorInfo.BtnInfo> favorList = new List<FavorInfo.BtnInfo>();
            for (int i = 0; i < m_NodeInfo.Count; i++)
            {
                if (m_NodeInfo[i].path.StartsWith("Favorite/"))
                {
                    FavorInfo.BtnInfo newItem = new FavorInfo.BtnInfo();
                    string s = m_NodeInfo[i].path.Substring("Favorite/".Length);
                    newItem.fenu = s.Substring(0, s.LastIndexOf('-'));
                    newItem.nPos = Convert.ToInt32(s.Substring(s.LastIndexOf('-') + 1));
                    newItem.val = GetValue(m_NodeInfo[i].path).value;
                    favorList.Add(newItem);
                }
            }
            return favorList;
        }

        /// <summary>
        /// Builds the slash-joined path by prefixing each ancestor's name until the parent is the
        /// MMIConfig element, and takes the value from the first child node. Example: FontSize
        /// under Fenubar under Common gives "Common/Fenubar/FontSize". An empty element has no
        /// first child; the resulting exception is caught and the value stays "". The node must sit
        /// below an MMIConfig element, or the climb reaches the document, whose null parent makes
        /// the loop throw.
        /// </summary>
        static NodeInfo GetNodeInfo(XmlNode NodeName)
        {
            NodeInfo info;
            info.path = "";
            info.value = "";

            string nodepath = NodeName.Name;
            string nodevalue = "";
            try
            {
                nodevalue = NodeName.FirstChild.Value.ToString();
            }
            catch { }
            while (Str.NotEqu(NodeName.ParentNode.Name, "MMIConfig"))
            {
                nodepath = NodeName.ParentNode.Name + "/" + nodepath;
                NodeName = NodeName.ParentNode;
            }

            info.path = nodepath;
            info.value = nodevalue;

            return info;
        }

        /// <summary>
        /// Only keys already in the table can be changed; an unknown KeyPath changes nothing and
        /// writes nothing. On a match the first matching entry takes KeyPath as given and the value
        /// is saved to the customer file. LoadItemAndValue applies that file last, so the change
        /// survives the next Init.
        /// </summary>
        public static void ModifyNodeInfo(string KeyPath, string KeyValue)
        {
            NodeInfo newNodeInfo;
            newNodeInfo = new NodeInfo();
            for (int i = 0; i < m_NodeInfo.Count; i++)
            {
                if (Str.Equ(m_NodeInfo[i].path, KeyPath))
                {
                    newNodeInfo.path = KeyPath;
                    newNodeInfo.value = KeyValue;
                    m_NodeInfo[i] = newNodeInfo;
                    // The path is split on '/' into element names for PutKeyValue, which creates
                    // any of them the customer file lacks.
                    PutKeyValue(m_CustomCfgFile, m_NodeInfo[i].path.Split('/'), KeyValue);
                    break;
                }
            }
        }

        /// <summary>
        /// Uses the shared m_config_document and m_config_root, so it replaces whatever
        /// LoadItemAndValue left there. It does not touch m_NodeInfo, so the table keeps the
        /// deleted values until Init runs again. The file must exist, since Load throws otherwise.
        /// </summary>
        public static void DeleteNode(string filepath, string xPath)
        {
            m_config_document.Load(filepath);
            m_config_root = GetChildNodes(m_config_document, "MMIConfig");
            if (Str.Equ(xPath, "MMIConfig") == true)
            {
                // The special xPath MMIConfig empties the root element, removing all its children
                // and attributes while keeping the element itself.
                m_config_root.RemoveAll();
            }
            else
            {
                m_config_root = m_config_root.SelectSingleNode(xPath);
                // A path that selects nothing leaves the tree unchanged, and the file is still
                // saved.
                if (m_config_root != null)
                {
                    m_config_root.ParentNode.RemoveChild(m_config_root);
                }
            }
            m_config_document.Save(filepath);
        }

        /// <summary>
        /// Searches direct children only and returns the first whose name matches under Str.Equ, or
        /// null when none does; given an XmlDocument it finds the document element.
        /// </summary>
        public static XmlNode GetChildNodes(XmlNode xNode, string tag)
        {
            for (int i = 0; i < xNode.ChildNodes.Count; i++)
            {
                XmlNode cNode = xNode.ChildNodes[i];
                if (Str.Equ(cNode.Name, tag) == true)
                {
                    return cNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the child at position NodeNo; the walks above pass indexes from 0 up to
        /// ChildNodes.Count - 1.
        /// </summary>
        public static XmlNode GetChildNodes(XmlNode xNode, int NodeNo)
        {
            if (NodeNo <= xNode.ChildNodes.Count)
            {
                XmlNode[] node = new XmlNode[xNode.ChildNodes.Count];
                node[NodeNo] = xNode.ChildNodes[NodeNo];
                return node[NodeNo];
            }
            return null;
        }

        /// <summary>
        /// Loads the file into myDocument and returns its MMIConfig element, or null if it has
        /// none. For a missing file it creates a new MMIConfig element that is not yet attached to
        /// the document; PutKeyValue attaches it before saving.
        /// </summary>
        public static XmlNode open_config_xmlfile(XmlDocument myDocument, string xml_filePath)
        {
            if (File.Exists(xml_filePath) == false)
            {
                return myDocument.CreateElement("MMIConfig");
            }
            myDocument.Load(xml_filePath);
            return GetChildNodes(myDocument, "MMIConfig");
        }

        /// <summary>
        /// Writes keyValue at MMIConfig/key_path[0]/.../key_path[n-1], creating the file and any
        /// missing elements. Each prefix is looked up as an absolute path: fNode tracks the deepest
        /// existing element, temp_path its path, and temp_element collects the names that were not
        /// found.
        /// </summary>
        public static void PutKeyValue(string filename, string[] key_path, string keyValue)
        {
            XmlDocument myDocument = new XmlDocument();
            myDocument.XmlResolver = null;
            XmlNode rootNode;
            XmlNode KeyNode = null;
            XmlNode fNode = null;
            string lookup_path = "/MMIConfig";
            string temp_path = lookup_path;
            string temp_element = "";
            if (myDocument == null) return;
            rootNode = open_config_xmlfile(myDocument, filename);
            XmlNode[] cNode = null;
            fNode = rootNode;
            if (rootNode != null)
            {
                //@ find ndoe
                for (int i = 0; i < key_path.Length; i++)
                {
                    string key = key_path[i];
                    lookup_path += "/" + key;
                    // Example: key_path Common, Fenubar, FontSize with only Common present. Common
                    // is found, so fNode is Common and temp_path is "/MMIConfig/Common"; Fenubar
                    // and FontSize are not, so temp_element becomes "/Fenubar/FontSize".
                    KeyNode = rootNode.SelectSingleNode(lookup_path);
                    if (KeyNode != null)
                    {
                        fNode = KeyNode;
                        temp_path = lookup_path;
                    }
                    else
                    {
                        temp_element += "/" + key;
                    }
                }
                //@ if find KeyNode, modify value
                if (temp_path == lookup_path)
                {
                    // Reached when the last prefix was found, meaning the full path already
                    // exists; only its text is replaced.
                    KeyNode.InnerText = keyValue;
                    myDocument.Save(filename);
                    return;
                }
                //@ create ndoe
                string[] ss = temp_element.Substring(1).Split('/');
                // The missing names form a chain with each new element nested in the one before;
                // in the example Fenubar receives FontSize and the chain hangs under Common.
                cNode = new XmlNode[ss.Length];
                for (int i = 0; i < ss.Length; i++)
                {
                    cNode[i] = myDocument.CreateElement(ss[i]);
                    if (i > 0)
                        cNode[i - 1].AppendChild(cNode[i]);
                }
                // Only the deepest new element gets the text.
                cNode[cNode.Length - 1].InnerText = keyValue;
                fNode.AppendChild(cNode[0]);
                // For a new file the root from open_config_xmlfile is still detached, so it
                // becomes the document element here before saving.
                if (File.Exists(filename) == false)
                {
                    myDocument.AppendChild(rootNode);
                }
                myDocument.Save(filename);
            }
        }

        /// <summary>
        /// path is the slash-joined element names below MMIConfig; value is the text of the leaf's
        /// first child, or "".
        /// </summary>
        public struct NodeInfo
        {
            public string path;
            public string value;
        }

        /// <summary>
        /// Shared by LoadItemAndValue and DeleteNode, each of which reloads it; the null resolver
        /// stops external resources from being fetched during Load.
        /// </summary>
        static XmlDocument m_config_document = new XmlDocument() { XmlResolver = null };
        static XmlNode m_config_root = null;
        /// <summary>
        /// The standard, product, maker and customer files rise in priority in that order. The
        /// customer file sits under the maker root with its own name, and the product list is
        /// filled only by Init.
        /// </summary>
        public static string m_StdCfgFile = Paths.Res.Std.RePath(@"Common\MMIConfig.xml");
        public static List<string> m_PrdCfgFiles = new List<string>();
        public static string m_MakerCfgFile = Paths.Res.Maker.RePath(@"Common\MMIConfig.xml");
        public static string m_CustomCfgFile = Path.Combine(Paths.Res.Maker.Root, @"Common\MMIConfig_Customer.xml");
        public static double LayoutHStretch = 1.0;
        public static double LayoutVStretch = 1.0;
        public static double ScreenHStretch = 1.0;
        public static double ScreenVStretch = 1.0;
        public static double ScreenStretch = 1.0;
        public static float FontStretch = 1f;

        //for get Fonts
        static string[] LocalDirPath = ResMap.LocaleDirectory.Split('\\');

        /// <summary>
        /// Independent of the merged table: holds machine identity, a remote location and a list of
        /// network places from its own XML file, all in static fields. Init must be called first so
        /// Flush knows which file to rewrite.
        /// </summary>
        public class ConfigInfo
        {
            /// <summary>
            /// Defaults that stay in effect when Import does not find the matching elements.
            /// </summary>
            public static string MachineID = "";
            public static string Location = "";
            public static string RemoteUrl = "http://www.cncclub.example";
            public static string RemoteComputerName = "CallenoCNC";
            public static string RemoteFolderName = @"\Public\.";

            //@ immplement
            static string m_FilePath = "";
            /// <summary>
            /// Import and AddNetWorkPlace only append to this list, and Flush writes it out whole.
            /// </summary>
            static List<NetPlace> m_PlaceList = new List<NetPlace>();
            public class NetPlace
            {
                public string LocalName = "";
                public string RemoteName = "";
                public string UserName = "";
                public string Password = "";

            }
            /// <summary>
            /// Remembers the path for Flush and parses the file; calling it again appends the
            /// file's places a second time, because the list is not cleared.
            /// </summary>
            public static void Init(string FilePath)
            {
                m_FilePath = FilePath;
                Import(FilePath);
            }

            /// <summary>
            /// Streams the file with a forward-only reader. Three flags record whether the reader
            /// is inside computerinfo, networkplacelist and networkplace, and elements outside
            /// computerinfo are ignored. ReadString consumes an element's text, so each value
            /// element is read in one step. When an exception is raised while reading, such as for
            /// malformed XML, the reader is closed and the fields keep whatever was read before the
            /// failure.
            /// </summary>
            static void Import(string ConfigFilePath)
            {
                bool b_parse_ComputerInfo = false;
                bool b_parse_Network = false;
                bool b_parse_NetworkPlace = false;
                NetPlace xNetPlace = null;
                XmlTextReader myDoc = new XmlTextReader(ConfigFilePath);
                myDoc.XmlResolver = null;
                try
                {
                    while (myDoc.Read())
                    {
                        switch (myDoc.NodeType)
                        {
                            case XmlNodeType.Element:
                                {
                                    //@ look for: computerinfo
                                    if (Str.Equ(myDoc.Name, "computerinfo"))
                                        b_parse_ComputerInfo = true;
                                    if (b_parse_ComputerInfo == true)
                                    {
                                        if (Str.Equ(myDoc.Name, "machineid"))
                                            MachineID = myDoc.ReadString();
                                        else if (Str.Equ(myDoc.Name, "location"))
                                            Location = myDoc.ReadString();
                                        else if (Str.Equ(myDoc.Name, "remoteurl"))
                                            RemoteUrl = myDoc.ReadString();
                                        else if (Str.Equ(myDoc.Name, "networkplacelist"))
                                            b_parse_Network = true;

                                        //@ look for: networklist
                                        if (b_parse_Network)
                                        {
                                            // Each networkplace start creates a fresh NetPlace;
                                            // the field elements that follow fill it until its end
                                            // tag adds it to m_PlaceList.
                                            if (Str.Equ(myDoc.Name, "networkplace"))
                                            {
                                                b_parse_NetworkPlace = true;
                                                xNetPlace = new NetPlace();
                                            }
                                            if (b_parse_NetworkPlace && xNetPlace != null)
                                            {
                                                if (Str.Equ(myDoc.Name, "localname"))
                                                    xNetPlace.LocalName = myDoc.ReadString();
                                                else if (Str.Equ(myDoc.Name, "remotename"))
                                                    xNetPlace.RemoteName = myDoc.ReadString();
                                                else if (Str.Equ(myDoc.Name, "username"))
                                                    xNetPlace.UserName = myDoc.ReadString();
                                                else if (Str.Equ(myDoc.Name, "password"))
                                                    xNetPlace.Password = myDoc.ReadString();

                                            }
                                        }
                                    }
                                    break;
                                }
                            case XmlNodeType.EndElement:
                                {
                                    if (Str.Equ(myDoc.Name, "networkplacelist"))
                                        b_parse_Network = false;
                                    if (Str.Equ(myDoc.Name, "networkplace"))
                                    {
                                        b_parse_NetworkPlace = false;
                                        // Places are added on the closing tag only, so a place
                                        // whose end tag is never reached is not kept.
                                        m_PlaceList.Add(xNetPlace);
                                    }
                                    if (Str.Equ(myDoc.Name, "computerinfo"))
                                    {
                                        b_parse_ComputerInfo = false;
                                        // Closing the reader makes the next Read return false, so
                                        // parsing stops after the first computerinfo block.
                                        myDoc.Close();
                                    }
                                    break;
                                }
                        }
                    }
                }
                catch
                {
                    if (myDoc != null)
                        myDoc.Close();
                }
            }

            /// <summary>
            /// Rebuilds the file from the static fields. An unreadable or missing file leaves an
            /// empty document, the XMLRegistry, ComputerInfo and value elements are created when
            /// absent, and the network-place list is replaced. Every exception is swallowed, so a
            /// failed save, or a call before Init with an empty path, leaves the file untouched and
            /// raises no error.
            /// </summary>
            public static void Flush()
            {
                XmlDocument myDoc = new XmlDocument();
                myDoc.XmlResolver = null;
                try
                {
                    myDoc.Load(m_FilePath);
                }
                catch { }

                //Check XMLRegistry
                try
                {
                    //@ XMLRegistry node
                    XmlElement RootNode = (XmlElement)myDoc.SelectSingleNode("XMLRegistry");
                    // If the loaded document has a different root element, appending a second one
                    // throws and the catch below skips the save.
                    if (RootNode == null)
                    {
                        RootNode = myDoc.CreateElement("XMLRegistry");
                        myDoc.AppendChild(RootNode);
                    }

                    //@ ComputerInfo node
                    XmlElement ElementNode = (XmlElement)RootNode.SelectSingleNode("ComputerInfo");
                    if (ElementNode == null)
                    {
                        ElementNode = myDoc.CreateElement("ComputerInfo");
                        RootNode.AppendChild(ElementNode);
                    }

                    //@ MachineID node
                    XmlElement MachineIDNode = (XmlElement)ElementNode.SelectSingleNode("MachineID");
                    if (MachineIDNode == null)
                    {
                        MachineIDNode = myDoc.CreateElement("MachineID");
                        ElementNode.AppendChild(MachineIDNode);
                    }
                    MachineIDNode.InnerText = MachineID;

                    //@ Location node
                    XmlElement LocationNode = (XmlElement)ElementNode.SelectSingleNode("Location");
                    if (LocationNode == null)
                    {
                        LocationNode = myDoc.CreateElement("Location");
                        ElementNode.AppendChild(LocationNode);
                    }
                    LocationNode.InnerText = Location;

                    //@ RemoteUrl node
                    XmlElement RemoteUrlNode = (XmlElement)ElementNode.SelectSingleNode("RemoteUrl");
                    if (RemoteUrlNode == null)
                    {
                        RemoteUrlNode = myDoc.CreateElement("RemoteUrl");
                        ElementNode.AppendChild(RemoteUrlNode);
                    }
                    RemoteUrlNode.InnerText = RemoteUrl;

                    //@ NetWorkPlaceList node
                    XmlElement NetWorkPlaceListNode = (XmlElement)ElementNode.SelectSingleNode("NetWorkPlaceList");
                    if (NetWorkPlaceListNode == null)
                    {
                        NetWorkPlaceListNode = myDoc.CreateElement("NetWorkPlaceList");
                        ElementNode.AppendChild(NetWorkPlaceListNode);
                    }
                    // Existing entries are removed first so the written list mirrors m_PlaceList
                    // exactly, in its order.
                    NetWorkPlaceListNode.RemoveAll();
                    for (int i = 0; i < m_PlaceList.Count; i++)
                    {
                        // i stays below the list count here, so the stored object itself is
                        // written.
                        NetPlace item = GetNetWorkPlace(i);
                        XmlElement PlaceNode = myDoc.CreateElement("NetWorkPlace");
                        NetWorkPlaceListNode.AppendChild(PlaceNode);

                        XmlElement ItemNode = myDoc.CreateElement("LocalName");
                        ItemNode.InnerText = item.LocalName;
                        PlaceNode.AppendChild(ItemNode);
                        ItemNode = myDoc.CreateElement("RemoteName");
                        ItemNode.InnerText = item.RemoteName;
                        PlaceNode.AppendChild(ItemNode);
                        ItemNode = myDoc.CreateElement("UserName");
                        ItemNode.InnerText = item.UserName;
                        PlaceNode.AppendChild(ItemNode);
                        ItemNode = myDoc.CreateElement("Password");
                        ItemNode.InnerText = item.Password;
                        PlaceNode.AppendChild(ItemNode);
                    }
                    //@ end
                    myDoc.Save(m_FilePath);
                }
                catch
                {
                }
            }

            /// <summary>
            /// Every addition rewrites the whole file through Flush.
            /// </summary>
            public static void AddNetWorkPlace(NetPlace newVal)
            {
                m_PlaceList.Add(newVal);
                Flush();
            }

            /// <summary>
            /// An index at or past the end returns a new blank NetPlace that is not stored; a
            /// negative index passes the test and the list indexer throws.
            /// </summary>
            public static NetPlace GetNetWorkPlace(int No)
            {
                NetPlace xPlace;
                if (No < m_PlaceList.Count)
                {
                    xPlace = m_PlaceList[No];
                }
                else
                {
                    xPlace = new NetPlace();
                }
                return xPlace;
            }

            /// <summary>
            /// Replaces an existing entry and saves. On an empty list the value is added as the
            /// first entry whatever No is. On a non-empty list an index at or past the end does
            /// nothing, e.g. Count 2 and No 5.
            /// </summary>
            public static void PutNetWorkPlace(int No, NetPlace newVal)
            {
                if (No < m_PlaceList.Count)
                {
                    m_PlaceList[No] = newVal;
                    Flush();
                }

                //@ if commdat not exist
                if (m_PlaceList.Count == 0)
                {
                    m_PlaceList.Add(newVal);
                    Flush();
                }
            }
        }
    }
}

/*
 * Shared helpers that turn XML configuration into register addresses and read or write those
 * registers. AnalysisStorage parses a text address such as "R12.3" into a Storage. GetNodeVal
 * pulls text out of nested XML elements by a slash-separated path. The Get/Put methods dispatch on
 * Storage.type to either the PLC R registers or Cnc.RegistryVar. As LtView shows, GetNodeVal feeds
 * AnalysisStorage, and the resulting Storage is the value the accessors take.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class ComApi
    {
        /// <summary>
        /// Common data for a configured control: its name, the WinForms control built for it, and
        /// the register address that LtView fills from the InvisibleDevice setting.
        /// </summary>
        public class ComInfo
        {
            public string name;
            public Control obj;
            public Storage invisiStorage;
            public ComInfo()
            {
            }
        }
        /// <summary>
        /// Parsed register address. type is "R" or "L" when parsing succeeded and stays null in the
        /// default value, which every accessor here treats as no storage. bit is 0 when the address
        /// has no ".bit" part.
        /// </summary>
        public struct Storage
        {
            public string type;
            public int index;
            public int bit;
        };
        /// <summary>
        /// hr is 1 when storage.type was "R" or "L" and -1 otherwise, in which case nVal stays 0.
        /// </summary>
        public struct StorageVal
        {
            public int hr;
            public int nVal;
        }
        /// <summary>
        /// hr is 1 when storage.type was "R" or "L" and -1 otherwise, in which case strVal stays
        /// null.
        /// </summary>
        public struct StorageString
        {
            public int hr;
            public string strVal;
        }
        /// <summary>
        /// Parses "&lt;type&gt;&lt;index&gt;[.&lt;bit&gt;]". "R12.3" gives type R, index 12, bit 3,
        /// and "L5" gives type L, index 5, bit 0. The default Storage with a null type comes back
        /// for any of these: empty input, a first letter other than uppercase R or L, or a number
        /// that Convert.ToInt32 rejects, including overflow.
        /// </summary>
        public static Storage AnalysisStorage(string str)
        {
            Storage reStorage = new Storage();
            if (str.Length == 0)
            {
                return reStorage;
            }
            string tmpType = str.Substring(0, 1);
            string tmpStr = str.Substring(1);
            int tmpIndex, tmpBit = 0;
            if ((tmpType != "R") && (tmpType != "L"))
            {
                return reStorage;
            }
            int dotAt = tmpStr.IndexOf(".");
            // The dot only counts after at least one character. ".5" falls to the else branch,
            // where Convert.ToInt32(".5") throws, so the default is returned.
            if (tmpStr.IndexOf(".") > 0)
            {
                try
                {
                    tmpIndex = Convert.ToInt32(tmpStr.Substring(0, dotAt));
                    tmpBit = Convert.ToInt32(tmpStr.Substring(dotAt + 1, tmpStr.Length - 1 - dotAt));
                }
                catch
                {
                    return reStorage;
                }
            }
            else
            {
                try
                {
                    tmpIndex = Convert.ToInt32(tmpStr);
                }
                catch
                {
                    return reStorage;
                }
            }
            reStorage.type = tmpType;
            reStorage.index = tmpIndex;
            reStorage.bit = tmpBit;
            return reStorage;
        }
        /// <summary>
        /// Walks childPath one segment at a time; for example, "NameCol/Length" finds the NameCol
        /// child and then its Length child. Both the path and, through XPath translate, the element
        /// names are lowercased, so "namecol" matches "NameCol". Only ASCII letters are folded.
        /// Returns the InnerText of the last element, or "" as soon as any level is missing.
        /// </summary>
        public static string GetNodeVal(XmlNode node, string childPath)
        {
            string[] childList = childPath.ToLower().Split('/');
            for (int i = 0; i < childList.Length; i++ )
            {
                XmlNode findNode = node.SelectSingleNode("*[translate(name(),'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz') = '" + childList[i] + "' ] ");
                if (findNode == null)
                {
                    return "";
                }
                if (i == childList.Length-1)
                {
                    return findNode.InnerText;
                }
                node = findNode;
            }
            return "";
        }
        /// <summary>
        /// Writes to the R register or L variable at storage.index. Any other type, including the
        /// null type of a failed parse, is ignored without error.
        /// </summary>
        public static void PutStringToStorage(ComApi.Storage storage, string val)
        {
            if (storage.type == "R")
            {
                Cnc.PLC.RRegister.PutString(storage.index, val);
            }
            else if (storage.type == "L")
            {
                Cnc.RegistryVar.PutString(storage.index, val);
            }
        }
        public static ComApi.StorageString GetStringFromStorage(ComApi.Storage storage)
        {
            ComApi.StorageString ss = new ComApi.StorageString();
            switch (storage.type)
            {
                case "R":
                    {
                        ss.strVal = Cnc.PLC.RRegister.GetString(storage.index);
                        ss.hr = 1;
                        break;
                    }
                case "L":
                    {
                        ss.strVal = Cnc.RegistryVar.GetString(storage.index);
                        ss.hr = 1;
                        break;
                    }
                default:
                    {
                        ss.hr = -1;
                        break;
                    }
            }            
            return ss;
        }
        public static ComApi.StorageVal GetValFromStorage(ComApi.Storage storage)
        {
            ComApi.StorageVal sv = new ComApi.StorageVal();
            switch (storage.type)
            {
                case "R":
                    {
                        sv.nVal = Cnc.PLC.RRegister[storage.index];
                        sv.hr = 1;
                        break;
                    }
                case "L":
                    {
                        sv.nVal = Cnc.RegistryVar[storage.index];
                        sv.hr = 1;
                        break;
                    }
                default:
                    {
                        sv.hr = -1;
                        break;
                    }
            }
            return sv;
        }
    }
}

/*
 * Loads menu ("fenu") definitions from an XML file and turns a named menu into a list of button
 * records. AddFenuListData streams the file and stores each fenu element's outer XML with the name
 * taken from its name attribute. Later CanCycleMain menus are merged into the first one, and the
 * list is sorted by name when the closing root element is read. ReadFenu finds a menu by binary
 * search on that sorted list, then parses its button elements through BuildButtonArray and
 * SetMenuFile into m_ActiveFenu, the list it returns. AddFenuListData is public, so more files can
 * be added to the same instance.
 */
using System;
using System.Collections.Generic;
using Calleno.OpenCNC;
using System.Xml;
using System.Windows.Forms;
using System.IO;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.OBControl
{
    public class OBFenuListData
    {
        #region FenuType
        /// <summary>
        /// Holds one menu: its name and the outer XML of its fenu element, which is parsed again
        /// each time the menu is read or merged.
        /// </summary>
        public class FenuType
        {
            public string szFenuName;
            public string szXmlData;
        }
        /// <summary>
        /// One button parsed from a button element; each field stays null when its child element or
        /// attribute is missing, and BuildButtonArray and SetMenuFile do not set szVisible.
        /// </summary>
        public class ButtonType
        {
            public string szBtnName;
            public string szPosition;
            public string szAction;
            public string szTitle;
            public string szPicture;
            public string szLink;
            public string szHint;
            public string szState;
            public string szMenuFile;
            public string szVisible;
        }
        #endregion

        #region Compare

        /// <summary>
        /// Orders menus by name with string.Compare; AddFenuListData sorts with it and ReadFenu
        /// binary-searches with it, so both must use the same comparer or lookups will miss.
        /// </summary>
        public class myNameCompare : IComparer<FenuType>
        {
            public int Compare(FenuType x, FenuType y)
            {
                return string.Compare(x.szFenuName, y.szFenuName);
            }
            /// <summary>
            /// Matches buttons by name; BuildButtonArray uses it only for equality, to find an
            /// earlier button with the same name.
            /// </summary>
            public class btnCompare : IComparer<ButtonType>
            {
                public int Compare(ButtonType x, ButtonType y)
                {
                    return string.Compare(x.szBtnName, y.szBtnName);
                }
            }
        }

        #endregion

        #region member

        private const string FenuFileKey = "<FENU_FILE_KEY>";
        /// <summary>
        /// Menus in file order until a closing root element is read, then sorted by name.
        /// </summary>
        private List<FenuType> m_FenuArray = new List<FenuType>();
        private int[] m_StepArray = new int[100];
        /// <summary>
        /// Filled by BuildButtonArray; ReadFenu returns this same list object, so callers share it
        /// with later reads.
        /// </summary>
        private List<ButtonType> m_ActiveFenu = new List<ButtonType>();
        private string m_fileName = "";

        #endregion
        public OBFenuListData()
        {

        }
        /// <summary>
        /// Appends the buttons of fenuAppend to the menu with the same name. The whole list is
        /// searched, so the lookup does not depend on the sort done at &lt;/root&gt;.
        /// </summary>
        private bool MergeFenu(string szFenuname, FenuType fenuAppend)
        {
            int fenuAddrAppend;
            myNameCompare myNC = new myNameCompare();
            fenuAddrAppend = m_FenuArray.FindIndex(delegate(FenuType f) { return myNC.Compare(f, fenuAppend) == 0; });

            if (fenuAddrAppend < 0)
                return false;
            XmlDocument docXmlAppend = new XmlDocument();
            // The appended menu's XML is parsed only to take its button elements; other children
            // and attributes of its fenu element are dropped.
            docXmlAppend.LoadXml(fenuAppend.szXmlData);
            XmlElement xmlElementAppend = docXmlAppend.DocumentElement;

            XmlNodeList xmlNodeListAppend = xmlElementAppend.SelectNodes("button");

            XmlDocument xml = new XmlDocument();
            xml.LoadXml(m_FenuArray[fenuAddrAppend].szXmlData);
            // szXmlData comes from ReadOuterXml, which carries no XML declaration, so FirstChild
            // is the stored fenu element itself.
            XmlNode xmlNode = xml.FirstChild;

            for (int i = 0; i < xmlNodeListAppend.Count; i++)
            {
                // Each button is rebuilt in the target document, copying only its name attribute
                // and inner XML; BuildButtonArray later lets these appended buttons replace
                // earlier ones of the same name.
                XmlElement xe = xml.CreateElement("button");
                XmlAttribute xmlAttribute = xmlNodeListAppend[i].Attributes["name"];
                if (xmlAttribute != null)
                    xe.SetAttribute("name", xmlAttribute.Value);
                xe.InnerXml = xmlNodeListAppend[i].InnerXml;
                xmlNode.AppendChild(xe);
            }
            // The merged XML is written back, so each further CanCycleMain menu appends to this
            // same entry.
            m_FenuArray[fenuAddrAppend].szXmlData = xml.OuterXml;
            return true;
        }
        /// <summary>
        /// Scans a fenu fragment with a forward reader and returns the name attribute of the fenu
        /// element; if several fenu elements are present, the last one read wins. On malformed XML
        /// the name found so far, or null, is returned.
        /// </summary>
        private string ReadFenuName(string XmlData)
        {
            string szFenuname = null;
            StringReader srReadFenuName = new StringReader(XmlData);
            XmlReader xmlFenuPage = new XmlTextReader(srReadFenuName);
            try
            {
                while (xmlFenuPage.Read())
                {
                    XmlNodeType nType = xmlFenuPage.NodeType;
                    if (nType == XmlNodeType.Element)
                    {
                        if (xmlFenuPage.Name == "fenu")
                        {
                            while (xmlFenuPage.MoveToNextAttribute())
                            {

                                if (xmlFenuPage.Name == "name")
                                    szFenuname = xmlFenuPage.Value;
                            }
                        }
                    }
                }
                xmlFenuPage.Close();
                return szFenuname;
            }
            catch
            {
                if (xmlFenuPage != null)
                    xmlFenuPage.Close();
                return szFenuname;
            }
        }
        public OBFenuListData(string XmlPath)
        {
            m_fileName = XmlPath;
            AddFenuListData(XmlPath);
        }

        /// <summary>
        /// Index follows the list order at call time, which is name order only after the closing
        /// root element has been read; an out-of-range index throws from the list indexer.
        /// </summary>
        public string GetFenuName(int Index)
        {
            FenuType ftData = m_FenuArray[Index];
            return ftData.szFenuName;
        }

        public int Length()
        {
            return m_FenuArray.Count;
        }
        public void Clear()
        {
            m_FenuArray.Clear();
        }
        /// <summary>
        /// Returns null when no menu has this name. The lookup is a binary search, so it relies on
        /// the sort done when the closing root element is read.
        /// </summary>
        public List<ButtonType> ReadFenu(string fenuname)
        {
            int addr;
            FenuType addrS = new FenuType();
            myNameCompare myNC = new myNameCompare();
            addrS.szFenuName = fenuname;
            addr = m_FenuArray.BinarySearch(0, m_FenuArray.Count, addrS, myNC);
            if (addr >= 0)
            {
                FenuType ftData = m_FenuArray[addr];
                BuildButtonArray(ftData.szXmlData);
                return m_ActiveFenu;
            }
            return null;
        }
        /// <summary>
        /// Parses the direct button children of the menu's root element in document order; a
        /// missing child element leaves the matching field null.
        /// </summary>
        private void BuildButtonArray(string XmlData)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(XmlData);
            XmlNode rootElement = doc.DocumentElement;

            XmlNodeList xmlNodeList = rootElement.SelectNodes("button");

            for (int j = 0; j < xmlNodeList.Count; j++)
            {
                ButtonType btdata = new ButtonType();
                XmlNode x;
                XmlAttribute xmlAttribute = xmlNodeList[j].Attributes["name"];
                if (xmlAttribute != null)
                    btdata.szBtnName = xmlNodeList[j].Attributes["name"].Value;
                x = xmlNodeList[j].SelectSingleNode("action");
                if (x != null)
                    btdata.szAction = x.InnerText;
                x = xmlNodeList[j].SelectSingleNode("position");
                if (x != null)
                    btdata.szPosition = x.InnerText;
                x = xmlNodeList[j].SelectSingleNode("title");
                if (x != null)
                    btdata.szTitle = x.InnerText;
                x = xmlNodeList[j].SelectSingleNode("state");
                if (x != null)
                    btdata.szState = x.InnerText;
                x = xmlNodeList[j].SelectSingleNode("link");
                if (x != null)
                    btdata.szLink = x.InnerText;
                x = xmlNodeList[j].SelectSingleNode("picture");
                if (x != null)
                    btdata.szPicture = x.InnerText;
                x = xmlNodeList[j].SelectSingleNode("hint");
                if (x != null)
                    btdata.szHint = x.InnerText;
                SetMenuFile(btdata, xmlNodeList[j]);

                // A button replaces an earlier button with the same name. Buttons are appended in
                // file order, so the whole list is searched for the match.
                if (btdata.szBtnName != null)
                {
                    int addr;
                    myNameCompare.btnCompare myBC = new myNameCompare.btnCompare();
                    addr = m_ActiveFenu.FindIndex(delegate(ButtonType b) { return myBC.Compare(b, btdata) == 0; });
                    if (addr >= 0)
                    {
                        m_ActiveFenu.RemoveAt(addr);
                    }

                }
                m_ActiveFenu.Add(btdata);
            }
        }

        /// <summary>
        /// A plain menufile child is taken first. When storage/type and storage/index both exist,
        /// CustomApi.GetDevValue reads a value, and the first filelist/menufile whose value
        /// attribute parses to it replaces the plain one. For example, a value of 2 with entries
        /// value="1" and value="2" picks the second entry's text. With no match the plain menufile,
        /// or null, stays.
        /// </summary>
        private void SetMenuFile(ButtonType btn, XmlNode nodeBtn)
        {
            XmlNode nodeMenuFile = nodeBtn.SelectSingleNode("menufile");
            if (nodeMenuFile != null)
            {
                btn.szMenuFile = nodeMenuFile.InnerText;
            }
            nodeMenuFile = nodeBtn.SelectSingleNode("storage/type");
            if (nodeMenuFile == null)
                return;
            string storageType = nodeMenuFile.InnerText;

            nodeMenuFile = nodeBtn.SelectSingleNode("storage/index");
            if (nodeMenuFile == null)
                return;
            string storageIndex = nodeMenuFile.InnerText;

            int storageValue = CustomApi.GetDevValue(storageType, storageIndex);

            XmlNodeList xmlNodeList = nodeBtn.SelectNodes("filelist/menufile");
            for (int i = 0; i < xmlNodeList.Count; i++)
            {
                XmlAttribute attribute = xmlNodeList[i].Attributes["value"];
                if (attribute != null && storageValue == Utility.FastIntParse(attribute.Value))
                {
                    btn.szMenuFile = xmlNodeList[i].InnerText;
                    break;
                }
            }
        }

        /// <summary>
        /// A missing file is ignored without a message. Any exception closes the reader and shows
        /// its message, keeping the menus read before the failure.
        /// </summary>
        public void AddFenuListData(string XmlPath)
        {
            if (System.IO.File.Exists(XmlPath) == false)
                return;
            FenuType ftData;
            string xmlFenu;
            bool nextNodeRead = false;
            // The file is opened through Utility.StreamReader with FenuFileKey rather than read as
            // plain XML text.
            XmlReader xmlFenuPage = new XmlTextReader(Utility.StreamReader(XmlPath, FenuFileKey));
            try
            {
                while (nextNodeRead || xmlFenuPage.Read())
                {
                    nextNodeRead = false;
                    switch (xmlFenuPage.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (xmlFenuPage.Name == "fenu")
                            {
                                ftData = new FenuType();
                                // ReadOuterXml leaves the reader on the next node, so the loop
                                // handles that node before calling Read() again.
                                xmlFenu = xmlFenuPage.ReadOuterXml();
                                nextNodeRead = true;
                                ftData.szFenuName = ReadFenuName(xmlFenu);
                                ftData.szXmlData = xmlFenu;
                                // Only menus named CanCycleMain are merged: the first one is added
                                // normally, and each later one is appended to it and not added as
                                // its own entry.
                                if (ftData.szFenuName == "CanCycleMain")
                                {
                                    bool merge = MergeFenu("CanCycleMain", ftData);
                                    if (merge == true)
                                        continue;
                                }
                                m_FenuArray.Add(ftData);
                            }
                            break;
                        // The sort happens only here, so menus from a file whose root end tag is
                        // never reached stay in file order.
                        case XmlNodeType.EndElement:
                            if (xmlFenuPage.Name == "root")
                            {
                                myNameCompare myNC = new myNameCompare();
                                m_FenuArray.Sort(myNC);
                                xmlFenuPage.Close();
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                if (xmlFenuPage != null)
                    xmlFenuPage.Close();
                ShowMessageBox.Show(e.Message);
            }
        }
    }
}

/*
 * Reads every Configuration_*.xml file in the Common folder of each resource root into one static
 * list of vendor parameter tables. The private static m_DriverInfo field constructs an instance
 * whose constructor does the loading, so the list is filled before the static accessors read it.
 * Each file becomes one TunningCommandList keyed by the vendor ID in its file name, and each
 * visible Item in the file becomes one TunningCommand, with optional bit-field SubItems. Callers
 * then take the whole list or look up one entry by numeric vendor ID.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Xml;

using Calleno.OpenCNC;

using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Holds no per-instance state; every result lives in the static members.
    /// </summary>
    public class DriverInfo
    {
        #region constructor

        /// <summary>
        /// Each construction runs the full load again and appends to the shared static list without
        /// clearing it.
        /// </summary>
        public DriverInfo()
        {
            PreLoadConfiguration();
        }

        #endregion constructor

        #region Public Method

        /// <summary>
        /// Returns the shared list itself, not a copy, so a change made by one caller is seen by
        /// every later caller.
        /// </summary>
        public static List<TunningCommandList> GetDriverInfo()
        {
            return m_DriverInfoList;
        }

        /// <summary>
        /// Scans in load order and returns the first entry whose VendorId, parsed with
        /// Utility.FastIntParse, equals nVendorID, or null when none does. Configuration_12.xml
        /// matches 12, and when two roots hold a file for the same vendor, the one from the earlier
        /// root wins.
        /// </summary>
        public static TunningCommandList GetDriverListByVendorID(int nVendorID)
        {
            for (int i = 0; i < m_DriverInfoList.Count; i++)
            {
                if (Utility.FastIntParse(m_DriverInfoList[i].VendorId) == nVendorID) return m_DriverInfoList[i];
            }

            return null;
        }

        #endregion Public Method

        #region Private Member

        /// <summary>
        /// Walks Paths.Res.Std.Roots in order and each matching file in its Common folder. The try
        /// covers one file at a time, so a bad file is reported and skipped while the others still
        /// load; GetFiles itself sits outside the try.
        /// </summary>
        private void PreLoadConfiguration()
        {
            for (int k = 0; k < Paths.Res.Std.Roots.Count; k++)
            {
                DirectoryInfo folder = new DirectoryInfo(Paths.Res.Std.Roots[k] + "\\Common");
                foreach (FileInfo File in folder.GetFiles("Configuration_*.xml"))
                {
                    try
                    {
                        TunningCommandList tunningCommandList = new TunningCommandList();
                        // Takes the text between the first underscore and ".xml". For
                        // Configuration_12.xml, IndexOf("_") is 13 and IndexOf(".xml") is 16,
                        // giving Substring(14, 2) = "12"; Configuration_A_B.xml gives "A_B".
                        tunningCommandList.VendorId = File.Name.Substring(File.Name.IndexOf("_") + 1, File.Name.IndexOf(".xml") - File.Name.IndexOf("_") - 1);
                        // The path that is loaded is rebuilt from the bare file name through
                        // Paths.Res.Std.RePath, not taken from the FileInfo found under root k.
                        String filePath = Paths.Res.Std.RePath("Common\\" + File.Name);
                        XmlDocument xdoc = new XmlDocument();
                        // With no resolver, external DTDs and entities referenced by the file are
                        // not fetched during Load.
                        xdoc.XmlResolver = null;
                        xdoc.Load(filePath);
                        // The document element is taken as the root, so an XML declaration or
                        // comment placed first is passed over.
                        XmlNode root = xdoc.DocumentElement;
                        XmlAttributeCollection attributes = root.Attributes;
                        // VendorName is required: if the root lacks it, att is null, the next line
                        // throws, and the whole file is dropped with the error message.
                        XmlAttribute att = (XmlAttribute)attributes.GetNamedItem("VendorName");
                        tunningCommandList.VendorName = att.Value.ToUpper();
                        // Profile is optional, but when it is present it must carry a Version
                        // attribute or the file is dropped.
                        if (root.SelectSingleNode("Profile") != null)
                        {
                            tunningCommandList.ProfileVersion = root.SelectSingleNode("Profile").Attributes.GetNamedItem("Version").Value;
                        }
                        // Only Items under Profile/Parameter/Category relative to the root are
                        // read, and each one carries its own category's name and description.
                        foreach (XmlNode category in root.SelectNodes("Profile/Parameter/Category"))
                        {
                            foreach (XmlNode item in category.SelectNodes("Item"))
                            {
                                //隱藏的要略過
                                if (item.Attributes.GetNamedItem("Permission") != null && item.Attributes.GetNamedItem("Permission").Value == "None Visible") continue;

                                // Every field below is optional; a missing element or attribute
                                // leaves that property unset here. Description texts go through
                                // ResMap.Lookup, while names, types, units and ranges are stored
                                // as written.
                                TunningCommand tunningCommand = new TunningCommand();
                                if (category.Attributes.GetNamedItem("Name") != null)
                                {
                                    tunningCommand.CategoryName = category.Attributes.GetNamedItem("Name").Value;
                                }
                                if (category.Attributes.GetNamedItem("Description") != null)
                                {
                                    tunningCommand.CategoryDesc = ResMap.Lookup(category.Attributes.GetNamedItem("Description").Value);
                                }
                                if (item.Attributes.GetNamedItem("Name") != null)
                                {
                                    tunningCommand.ItemName = item.Attributes.GetNamedItem("Name").Value;
                                }
                                if (item.Attributes.GetNamedItem("Permission") != null)
                                {
                                    tunningCommand.Permission = item.Attributes.GetNamedItem("Permission").Value;
                                }
                                if (item.SelectSingleNode("ItemDescription") != null)
                                {
                                    tunningCommand.Description = ResMap.Lookup(item.SelectSingleNode("ItemDescription").InnerText);
                                }
                                if (item.SelectSingleNode("Index") != null)
                                {
                                    // Index, Subindex, BitSize and the Bits values must be plain
                                    // integers. Text that Convert.ToInt32 cannot parse throws and
                                    // drops the whole file, not only this item.
                                    tunningCommand.Index = Convert.ToInt32(item.SelectSingleNode("Index").InnerText);
                                }
                                if (item.SelectSingleNode("Subindex") != null)
                                {
                                    tunningCommand.SubIndex = Convert.ToInt32(item.SelectSingleNode("Subindex").InnerText);
                                }
                                if (item.SelectSingleNode("Type") != null)
                                {
                                    tunningCommand.Type = item.SelectSingleNode("Type").InnerText;
                                }
                                if (item.SelectSingleNode("BitSize") != null)
                                {
                                    tunningCommand.BitSize = Convert.ToInt32(item.SelectSingleNode("BitSize").InnerText);
                                }
                                if (item.SelectSingleNode("Unit") != null)
                                {
                                    tunningCommand.Unit = item.SelectSingleNode("Unit").InnerText;
                                }
                                if (item.SelectSingleNode("Range") != null)
                                {
                                    tunningCommand.Range = item.SelectSingleNode("Range").InnerText;
                                }
                                if (item.SelectSingleNode("DisplayFormat") != null)
                                {
                                    tunningCommand.Format = item.SelectSingleNode("DisplayFormat").InnerText;
                                }
                                // A SubItems element always yields a list, even an empty one when
                                // it has no SubItem children.
                                if (item.SelectSingleNode("SubItems") != null)
                                {
                                    tunningCommand.SubItems = new List<SubItem>();
                                    foreach (XmlNode subItems in item.SelectSingleNode("SubItems").SelectNodes("SubItem"))
                                    {
                                        SubItem subItem = new SubItem();
                                        if (subItems.Attributes.GetNamedItem("Description") != null)
                                        {
                                            subItem.SubName = ResMap.Lookup(subItems.Attributes.GetNamedItem("Description").Value);
                                        }
                                        if (subItems.Attributes.GetNamedItem("Permission") != null)
                                        {
                                            subItem.SubPermission = subItems.Attributes.GetNamedItem("Permission").Value;
                                        }
                                        if (subItems.SelectSingleNode("Bits") != null)
                                        {
                                            if (subItems.SelectSingleNode("Bits").Attributes.GetNamedItem("Start") != null)
                                            {
                                                subItem.BitStart = Convert.ToInt32(subItems.SelectSingleNode("Bits").Attributes.GetNamedItem("Start").Value);
                                            }
                                            if (subItems.SelectSingleNode("Bits").Attributes.GetNamedItem("End") != null)
                                            {
                                                subItem.BitEnd = Convert.ToInt32(subItems.SelectSingleNode("Bits").Attributes.GetNamedItem("End").Value);
                                            }
                                            // TotalBits is the inner text of Bits, while Start and
                                            // End are its optional attributes, so <Bits Start="0"
                                            // End="3">4</Bits> gives 0, 3 and 4.
                                            subItem.TotalBits = Convert.ToInt32(subItems.SelectSingleNode("Bits").InnerText);
                                        }
                                        if (subItems.SelectSingleNode("Range") != null)
                                        {
                                            subItem.Range = subItems.SelectSingleNode("Range").InnerText;
                                        }
                                        if (subItems.SelectSingleNode("DisplayFormat") != null)
                                        {
                                            subItem.Format = subItems.SelectSingleNode("DisplayFormat").InnerText;
                                        }
                                        tunningCommand.SubItems.Add(subItem);
                                    }
                                }

                                tunningCommandList.AddItem(tunningCommand);
                            }

                        }
                        // The table is added only after every Item has parsed, so a failure
                        // anywhere in the file leaves no partial entry.
                        m_DriverInfoList.Add(tunningCommandList);
                    }
                    catch (Exception)
                    {
                        ShowMessageBox.Show("Serial Parameter Error in PreLoad!");
                    }
                }
            }
        }
        #endregion Private Member

        #region Private Variable
        private static readonly List<TunningCommandList> m_DriverInfoList = new List<TunningCommandList>();
        /// <summary>
        /// This is declared after m_DriverInfoList because static initializers run in text order,
        /// and the constructor fills that list, which must already exist.
        /// </summary>
        private static readonly DriverInfo m_DriverInfo = new DriverInfo();
        #endregion
    }
}

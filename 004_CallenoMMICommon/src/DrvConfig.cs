/*
 * Reads tuning-parameter descriptions out of an XML configuration document and serves them as
 * three dictionaries keyed by entry name. Each Get method parses its own XPath section on its
 * first call and caches the result in a field, so later calls return the same dictionary.
 * ParseNode walks the child nodes of that section and resolves each one against the matching
 * Category and Item description under Configuration/Profile/Parameter. It builds one
 * TunningCommand for each entry it resolves.
 */
using System.Collections.Generic;
using System;
using Calleno.OpenCNC;
using System.Xml;

namespace Calleno.MMICommon
{
    class DrvConfig
    {
        public int VenderID;
        public XmlDocument Config;

        Dictionary<string, TunningCommand> ATFuncTable;
        Dictionary<string, TunningCommand> ATParaTable;
        Dictionary<string, TunningCommand> ATSpeciaParalTable;

        public DrvConfig(int id, XmlDocument file)
        {
            VenderID = id;
            Config = file;
        }

        /// <summary>
        /// A new dictionary is stored in the caller's field before any parsing. If parsing fails
        /// part-way, the field is therefore non-null, the Get caller will not retry, and entries
        /// added before the failure remain.
        /// </summary>
        void ParseNode(string FuncPath, ref Dictionary<string, TunningCommand> array)
        {
            try
            {
                array = new Dictionary<string, TunningCommand>();

                string CatName  = string.Empty;
                string SubName  = string.Empty;

                XmlNode ATPara = null;

                XmlNode CategoryNode    = Config.SelectSingleNode(FuncPath);
                XmlNode DescriptNode    = null;
                TunningCommand para;

                // Each child must carry Category, Item and Name attributes. The category
                // description is looked up again only when Category differs from the previous
                // child's, so consecutive children of one category share a single lookup.
                foreach (XmlNode category in CategoryNode.ChildNodes)
                {
                    if (CatName != category.Attributes["Category"].Value)
                    {
                        CatName  = category.Attributes["Category"].Value;
                        ATPara      = Config.SelectSingleNode("Configuration/Profile/Parameter/Category[@Name='" + CatName + "']");
                    }

                    SubName = category.Attributes["Item"].Value;

                    DescriptNode	= ATPara.SelectSingleNode("Item[@Name='" + SubName + "']");
                    // Entries with no matching Item description are skipped without notice. A
                    // missing Permission attribute or child element throws, which ends the whole
                    // parse through the outer catch.
                    if (DescriptNode != null)
                    {
                        para = new TunningCommand();
                        para.CategoryName = CatName;
                        para.ItemName = SubName;
                        para.Permission = DescriptNode.Attributes["Permission"].Value;
                        para.Description = ResMap.Lookup(DescriptNode.SelectSingleNode("ItemDescription").InnerText);
                        para.Index = Convert.ToInt32(DescriptNode.SelectSingleNode("Index").InnerText);
                        para.SubIndex = Convert.ToInt32(DescriptNode.SelectSingleNode("Subindex").InnerText);
                        para.Type = DescriptNode.SelectSingleNode("Type").InnerText;
                        para.BitSize = Convert.ToInt32(DescriptNode.SelectSingleNode("BitSize").InnerText);
                        para.Unit = DescriptNode.SelectSingleNode("Unit").InnerText;
                        para.Range = DescriptNode.SelectSingleNode("Range").InnerText;
                        
                        try
                        {
                            // On a duplicate Name, the entry is stored under the key
                            // Category-Item, for example A-B. If that key also exists, the second
                            // Add throws to the outer catch and parsing stops.
                            array.Add(category.Attributes["Name"].Value, para);        // Allow same name of sub-item in Description.xml file
                        }
                        catch
                        {
                            array.Add(String.Format("{0}-{1}", CatName, SubName), para);                                        
                        }
                    }

                }
            }
            catch (Exception)
            {
                ShowMessageBox.Show("Serial Parameter Error in PreLoad!\r\nPath:" + FuncPath);
            }
        }

        public Dictionary<string, TunningCommand> GetFunTable()
        {
            if (this.ATFuncTable == null)
            {
                ParseNode("Configuration/Profile/Tuning/FunctionItems", ref this.ATFuncTable);
            }
            return this.ATFuncTable;
        }

        public Dictionary<string, TunningCommand> GetParaTable()
        {
            if (this.ATParaTable == null)
            {
                ParseNode("Configuration/Profile/Tuning/TunedParameters", ref this.ATParaTable);
            }
            return this.ATParaTable;
        }

        public Dictionary<string, TunningCommand> GetSpecialParaTable()
        {
            if (this.ATSpeciaParalTable == null)
            {
                ParseNode("Configuration/Profile/SpecialParameters", ref this.ATSpeciaParalTable);

            }
            return this.ATSpeciaParalTable;
        }
    }
}

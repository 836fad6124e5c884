/*
 * Holds tuning command definitions grouped by category and translates between a command's
 * Category-Item text and its position. TunningCommandList keeps one inner list per category in
 * first-seen order; AddItem builds each with at least one command, and the first command's
 * CategoryName names it. Positions are one-based in TransferNoStrToValue and TransferValueToNoStr
 * but zero-based in FetchCommand(int, int). TunningCommand describes one item, SubItem holds
 * per-part fields such as bit positions and options, and SelectRecord bundles a chosen item's
 * text, positions and command.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;


namespace Calleno.MMICommon
{
    public class TunningCommandList
    {
        public string VendorName { get { return strVendorName; } set { strVendorName = value; } }
        public string VendorId { get { return strVendorId; } set { strVendorId = value; } }
        public string ProfileVersion { get { return strProfileVersion; } set { strProfileVersion = value; } }

        private string strVendorId = "";
        private string strVendorName = "";
        private string strProfileVersion = "";

        /// <summary>
        /// Each inner list is non-empty and all its commands share one CategoryName, since AddItem
        /// only appends to a matching list or starts a new one; the [0] lookups in this class rely
        /// on that.
        /// </summary>
        private List<List<TunningCommand>> candidates = new List<List<TunningCommand>>();

        /// <summary>
        /// Returns the stored list for the category, the same object later AddItem calls extend, or
        /// null when no category has that name.
        /// </summary>
        public List<TunningCommand> fetchItemList(string CategoryName)
        {
            for (int ii = 0; ii < candidates.Count; ii++)
            {
                if (candidates[ii][0].CategoryName == CategoryName)
                {
                    // return all Item vector in this CategoryName
                    return candidates[ii];
                }
            }
            return null;
        }

        /// <summary>
        /// Splits strNo at its first hyphen into category and item names and writes their one-based
        /// positions; for example Axis-Gain, with Axis the second category and Gain its third item,
        /// sets nCategory to 2 and nItem to 3. No hyphen, an unknown category or an unknown item
        /// leaves the matching ref values unchanged.
        /// </summary>
        public void TransferNoStrToValue(string strNo, ref int nCategory, ref int nItem)
        {
            try
            {
                if (strNo.IndexOf("-") < 0) return;
                string CategoryName = strNo.Substring(0, strNo.IndexOf("-"));

                List<TunningCommand> commandList = new List<TunningCommand>();
                for (int ii = 0; ii < candidates.Count; ii++)
                {
                    if (candidates[ii][0].CategoryName == CategoryName)
                    {
                        nCategory = ii + 1;
                        commandList = candidates[ii];
                    }
                }

                for (int ii = 0; ii < commandList.Count; ii++)
                {
                    // Only the first hyphen separates the names, so an item name may itself
                    // contain hyphens.
                    if (commandList[ii].ItemName == strNo.Substring(strNo.IndexOf("-") + 1))
                    {
                        nItem = ii + 1;
                        break;
                    }
                }
            }
            catch (Exception) { }
        }

        
        /// <summary>
        /// Inverse of TransferNoStrToValue, from one-based positions to Category-Item text;
        /// positions below 1 or past the end give an empty string.
        /// </summary>
        public string TransferValueToNoStr(int nCategory, int nItem)
        {
            try
            {
                if (nCategory < 1 || nItem < 1) return "";
                return string.Format("{0}-{1}", candidates[nCategory - 1][nItem - 1].CategoryName, candidates[nCategory - 1][nItem - 1].ItemName);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// An unknown category makes fetchItemList return null, and the exception from reading its
        /// Count is caught, so the result is null just as for an unknown item.
        /// </summary>
        public TunningCommand FetchCommand(string strNo)
        {
            try
            {
                if (strNo.IndexOf("-") < 0) return null;
                List<TunningCommand> vtCurItemCommandList = fetchItemList(strNo.Substring(0, strNo.IndexOf("-")));
                for (int ii = 0; ii < vtCurItemCommandList.Count; ii++)
                {
                    if (vtCurItemCommandList[ii].ItemName == strNo.Substring(strNo.IndexOf("-") + 1))
                    {
                        return vtCurItemCommandList[ii];
                    }
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Indexes here are zero-based, so position n from TransferNoStrToValue is n - 1 here;
        /// out-of-range indexes give null.
        /// </summary>
        public TunningCommand FetchCommand(int CategoryNum, int ItemNum)
        {
            try
            {
                return candidates[CategoryNum][ItemNum];
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Names come in category order, so a list index plus one equals the nCategory that
        /// TransferNoStrToValue gives.
        /// </summary>
        public List<string> FetchCategories()
        {
            List<string> strTMP = new List<string>();
            for (int ii = 0; ii < candidates.Count; ii++)
            {
                strTMP.Add(candidates[ii][0].CategoryName);
            }
            return strTMP;
        }
        public List<string> FetchCategoriesDesc()
        {
            List<string> strTMP = new List<string>();
            for (int ii = 0; ii < candidates.Count; ii++)
            {
                strTMP.Add(candidates[ii][0].CategoryDesc);
            }
            return strTMP;
        }
        /// <summary>
        /// Builds Category-Item texts for every item, skipping categories whose names start with
        /// Tunning; each text has the form FetchCommand and TransferNoStrToValue parse.
        /// </summary>
        public List<string> GetAllParamTitleList() 
        {
            List<string> CategoriesList = FetchCategories();
            List<string> ParamTitleList = new List<string>();
            foreach (string strCategory in CategoriesList)
            {
                if (!strCategory.StartsWith("Tunning"))
                {
                    List<TunningCommand> vtCurItemCommandList = fetchItemList(strCategory);
                    foreach (TunningCommand cmd in vtCurItemCommandList)
                    {
                        ParamTitleList.Add(strCategory + "-" + cmd.ItemName);
                    }
                }
            }
            return ParamTitleList;
        }
        public int GetCategoriesCount()
        {
            return candidates.Count;
        }
        /// <summary>
        /// A command joins the list already holding its CategoryName or starts a new list at the
        /// end, which keeps categories in first-seen order.
        /// </summary>
        public void AddItem(TunningCommand command) // if category not exist, create one.
        {
            if (candidates.Count == 0)
            {
                List<TunningCommand> TMP = new List<TunningCommand>();
                TMP.Add(command);
                candidates.Add(TMP);
                return;
            }

            for (int ii = 0; ii < candidates.Count; ii++)
            {
                if (candidates[ii][0].CategoryName == command.CategoryName)
                {
                    candidates[ii].Add(command);
                    return;
                }
            }
            List<TunningCommand> TMP2 = new List<TunningCommand>();
            TMP2.Add(command);
            candidates.Add(TMP2);
        }
    }

    public class TunningCommand //Item Command
    {
        public int Index;
        public int SubIndex;
        public int BitSize;
        public string CategoryName;
        public string CategoryDesc;
        public string ItemName;
        public string Permission;
        public string Description;
        public string Format;

        public string Type;
        public string Range;
        public string Unit;
        /// <summary>
        /// Left null by the constructor.
        /// </summary>
        public List<SubItem> SubItems;
      
        public TunningCommand()
        {
            this.Index = 0;
            this.SubIndex = 0;
            this.BitSize = 0;
            this.CategoryName = "";
            this.ItemName = "";
            this.Permission = "";
            this.Description = "";
            this.Format = "";
            this.Type = "";
            this.Range = "";
            this.Unit = "";
            this.SubItems = null;
        }
    }
    public class SubItem
    {
        public int TotalBits;
        public int BitStart;
        public int BitEnd;
        public string SubName;
        public string SubPermission;
        public string Range;
        public string Format;
        public List<string> Options;
        public SubItem()
        {
            this.TotalBits = 0;
            this.BitStart = 0;
            this.BitEnd = 0;
            this.SubName = "";
            this.SubPermission = "";
            this.Range = "";
            this.Format = "";
            this.Options = null;
        }
    }
    /// <summary>
    /// categoryNum and itemNum start at 0, below the one-based range TransferValueToNoStr accepts,
    /// so a new record maps to an empty string.
    /// </summary>
    public class SelectRecord
    {
        public string noItem;
        public string itemDesc;

        public int categoryNum;
        public int itemNum;
        public TunningCommand tCommand;

        public SelectRecord()
        {
            noItem = "";
            itemDesc = "";
            categoryNum = 0;
            itemNum = 0;
            tCommand = null;
        }
    }
}

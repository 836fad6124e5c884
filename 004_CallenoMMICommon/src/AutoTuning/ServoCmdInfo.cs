using System.Collections.Generic;
using Calleno.MMICommon.SerialServoEnum;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Looks up drive commands in the vendor's driver description (DriverInfo): by "Category-Item"
    /// number, by description, or the whole parameter table.
    /// </summary>
    public static class ServoCmdInfo
    {
        public static TunningCommand FindFuncCmd(Vendor VendorID, string strNo)
        {
            TunningCommandList tList = DriverInfo.GetDriverListByVendorID((int)VendorID);
            return tList == null ? null : tList.FetchCommand(strNo);
        }

        public static bool FindSpecialCmd(Vendor VendorID, string strDescription, out TunningCommand tCmd)
        {
            tCmd = null;
            TunningCommandList tList = DriverInfo.GetDriverListByVendorID((int)VendorID);
            if (tList == null)
                return false;
            foreach (string strCategory in tList.FetchCategories())
                foreach (TunningCommand cmd in tList.fetchItemList(strCategory))
                    if (cmd.Description == strDescription)
                    {
                        tCmd = cmd;
                        return true;
                    }
            return false;
        }

        /// <summary>Every command of the parameter categories (all but the "Tunning..." ones).</summary>
        public static List<TunningCommand> GetParaTable(Vendor VendorID)
        {
            List<TunningCommand> list = new List<TunningCommand>();
            TunningCommandList tList = DriverInfo.GetDriverListByVendorID((int)VendorID);
            if (tList != null)
                foreach (string strNo in tList.GetAllParamTitleList())
                    list.Add(tList.FetchCommand(strNo));
            return list;
        }
    }
}

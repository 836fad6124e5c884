/*
 * Builds a cached list of favourite buttons from Favorite.xml and applies the favourite settings
 * in MMIConfig.FavorSetting to the shared function-key bar CustomApi.Fbr_FunctionKey. Titles come
 * from the captions of existing buttons, so the bar must be assigned and populated before
 * GetFavorItemList first fills its static cache.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using Calleno.OpenCNC;
using Calleno.MMICommon;

namespace Calleno.MMICommon
{
    public class FavorInfo
    {
        /// <summary>
        /// Static cache shared by all callers. The same list instance is returned each time, so any
        /// change a caller makes to it persists.
        /// </summary>
        private static List<ItemInfo> m_itemList = new List<ItemInfo>();
        /// <summary>
        /// Resolved once, when the type is first used.
        /// </summary>
        private static readonly string m_itemsFileName = Paths.Res.Std.RePath(@"Common\Favor\Favorite.xml");

        public class ItemInfo
        {
            public string btnName;
            public string title;
            public ItemInfo(string szBtnName, string szTitle)
            {
                this.btnName = szBtnName;
                this.title = szTitle;
            }
        }

        /// <summary>
        /// In ChangeFavorBtn, val is the source button path, optionally "link.fenu", fenu is the
        /// parent it is copied under, and nPos is the target position.
        /// </summary>
        public class BtnInfo
        {
            public string val;
            public string fenu;
            public string title;
            public int nPos;
        }

        #region Favor Common
        /// <summary>
        /// Filled only while the cache is empty and the file exists. Root children named btnentry
        /// in any case are read through the XPath translate test. Entries whose title comes back
        /// empty are dropped, so if every entry fails the file is read again on the next call.
        /// Errors loading the XML are not caught.
        /// </summary>
        public static List<ItemInfo> GetFavorItemList()
        {
            if (!File.Exists(m_itemsFileName)) return m_itemList;
            if (m_itemList.Count == 0)
            {
                XmlDocument Document = new XmlDocument();
                Document.Load(m_itemsFileName);
                XmlNode xNodesRoot = Document.DocumentElement;
                XmlNodeList btnNodes = xNodesRoot.SelectNodes("*[translate(name(),'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz') = 'btnentry' ] ");
                for (int i = 0; i < btnNodes.Count; i++)
                {
                    ItemInfo temp = new ItemInfo(btnNodes[i].InnerText, GetTitle(btnNodes[i].InnerText));
                    if (!Calleno.MMICommon.Tools.Str.Equ(temp.title, "")) m_itemList.Add(temp);
                }


                


            }
            return m_itemList;
        }

        /// <summary>
        /// For each setting with a non-empty val, the source button is copied under fenu at nPos.
        /// If the copied button has no Link, one is filled in. For "A.B" the link is "A" and the
        /// button is fenu.B; for a plain "B" the link is "". AutoCenter is special: a nonzero
        /// RegistryVar[4022] gives "AutoCenter", otherwise RegistryVar[4023] of 0 gives
        /// "ManualCenter" and any other value gives "ThreePtsCenter".
        /// </summary>
        public static void ChangeFavorBtn()
        {

            List<BtnInfo> btnNodes = MMIConfig.FavorSetting;


            for (int i = 0; i < btnNodes.Count; i++)
            {
                if (btnNodes[i].val != "")
                {
                    string tempSourceFather = btnNodes[i].fenu;
                    int tempTargetPos = btnNodes[i].nPos;
                    string tempSouceChild = btnNodes[i].val;
                    string tempLink = "";
                    string tempLinkFenu = "";
                    if (tempSouceChild.IndexOf(".") > 0)
                    {
                        tempLink = btnNodes[i].val.Split('.')[0];
                        tempLinkFenu = btnNodes[i].val.Split('.')[1];
                    }
                    else
                    {
                        tempLinkFenu = btnNodes[i].val;
                    }
                    CustomApi.Fbr_FunctionKey.CopyBtn(tempSouceChild, tempSourceFather, tempTargetPos);
                    if (CustomApi.Fbr_FunctionKey.Button[tempSourceFather + "." + tempLinkFenu].Link == null)
                    {
                        if (Calleno.MMICommon.Tools.Str.Equ(tempLinkFenu, "AutoCenter"))
                        {
                            if (Calleno.OpenCNC.Cnc.RegistryVar[4022] == 0)
                            {
                                if (Calleno.OpenCNC.Cnc.RegistryVar[4023] == 0)
                                {
                                    CustomApi.Fbr_FunctionKey.Button[tempSourceFather + "." + tempLinkFenu].Link = "ManualCenter";
                                }
                                else
                                {
                                    CustomApi.Fbr_FunctionKey.Button[tempSourceFather + "." + tempLinkFenu].Link = "ThreePtsCenter";
                                }
                            }
                            else
                            {
                                CustomApi.Fbr_FunctionKey.Button[tempSourceFather + "." + tempLinkFenu].Link = "AutoCenter";
                            }
                        }
                        else
                        {
                            CustomApi.Fbr_FunctionKey.Button[tempSourceFather + "." + tempLinkFenu].Link = tempLink;
                        }
                    }
                }
            }
        }


       
        #endregion

        #region Favor Common Method

        /// <summary>
        /// An empty value gets the resource text for an empty favourite. Otherwise the button's
        /// caption is returned, with an "STR::" prefix resolved through ResMap. Any exception, such
        /// as a missing button, gives "", which GetFavorItemList treats as an entry to skip.
        /// </summary>
        private static string GetTitle(string szValue)
        {
            if (szValue == "")
                return Calleno.OpenCNC.ResMap.Lookup("Browser::FavoriteItem::null");

            try
            {
                string FenuCapTemp = CustomApi.Fbr_FunctionKey.Button[szValue].Caption;
                if (FenuCapTemp.StartsWith("STR::", StringComparison.OrdinalIgnoreCase))
                    return Calleno.OpenCNC.ResMap.Lookup(FenuCapTemp.Substring(5));
                else
                    return CustomApi.Fbr_FunctionKey.Button[szValue].Caption;
            }
            catch { return ""; }
        }

        #endregion
    }
}

/*
 * Keeps a lazily built, case-insensitive table from action id to DllActionUtil. The first lookup
 * reads every XML file in each resource root's DllAction config folder. Both DoAction overloads
 * look the id up and hand the call to the matching DllActionUtil, returning false when the id is
 * unknown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Calleno.MMICommon.OBControl;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Plug-in actions ("DLL_&lt;ID&gt;" routes): read once from the XML files in
    /// \Common\DllAction\Config of every resource root (Maker first, so it wins) and run through
    /// DllActionUtil.
    /// </summary>
    public static class DllAction
    {
        /// <summary>
        /// Stays null until the first lookup and is never rebuilt, so files added after that are
        /// not read.
        /// </summary>
        private static Dictionary<string, DllActionUtil> m_Actions;

        private static DllActionUtil Find(string dllID)
        {
            if (m_Actions == null)
            {
                // Keys compare ignoring case, so "dll_1" and "DLL_1" name the same action.
                m_Actions = new Dictionary<string, DllActionUtil>(StringComparer.OrdinalIgnoreCase);
                // Roots are scanned in ListRes order, and the first action stored for an id is
                // kept.
                foreach (string root in Paths.Res.ListRes)
                {
                    string dir = root + @"\Common\DllAction\Config";
                    if (!Directory.Exists(dir))
                        continue;
                    foreach (string file in Directory.GetFiles(dir, "*.xml"))
                    {
                        XmlDocument doc = new XmlDocument();
                        // A file that is not well-formed XML is skipped.
                        try { doc.Load(file); }
                        catch (XmlException) { continue; }
                        XmlNodeList nodes = doc.DocumentElement.SelectSingleNode("ID") != null ? doc.SelectNodes("/*") : doc.DocumentElement.ChildNodes;
                        foreach (XmlNode node in nodes)
                        {
                            if (node.NodeType != XmlNodeType.Element)
                                continue;
                            DllActionUtil util = new DllActionUtil(node.OuterXml, file);
                            // Actions with an empty id are dropped, and later duplicates are
                            // ignored.
                            if (util.DllActionID.Length > 0 && !m_Actions.ContainsKey(util.DllActionID))
                                m_Actions.Add(util.DllActionID, util);
                        }
                    }
                }
            }
            DllActionUtil found;
            return m_Actions.TryGetValue(dllID, out found) ? found : null;
        }

        public static bool DoAction(string dllID, ScreenBase screen)
        {
            DllActionUtil util = Find(dllID);
            if (util == null)
                return false;
            util.DoAction(screen);
            // True only means an action was found and run.
            return true;
        }

        public static bool DoAction(string dllID, ScreenBase screen, OB_Extension browser, string focusName, string inputString, string oldInputString)
        {
            DllActionUtil util = Find(dllID);
            if (util == null)
                return false;
            util.DoAction(screen, browser, focusName, inputString, oldInputString);
            return true;
        }
    }
}

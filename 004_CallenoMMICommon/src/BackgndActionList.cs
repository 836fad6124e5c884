/*
 * Maps a PLC register value to named actions. Load_Backgnd_File reads ACTIONLIST entries from an
 * XML file; each entry has a VALUE and one or more ACTION names, and all entries go into one
 * static list. check_action reads R register R_ActionList and finds the first entry whose VALUE
 * text equals that number. It then raises DoFenuAction once per action, in file order. The list is
 * static, so every instance shares it, and each constructor call replaces it for all instances.
 * Nothing can match until a file has been loaded after the last construction.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class BackgndActionList
    {
        /// <summary>
        /// Index of the PLC R register whose value selects which action list check_action runs.
        /// </summary>
        private const int R_ActionList = 5998;

        public delegate void DoFenuActionHandler(object sender, ActionEventArgs e);

        public event DoFenuActionHandler DoFenuAction;

        /// <summary>
        /// Shared by all instances; only the constructor and add_action_list touch it.
        /// </summary>
        private static List<ActionList> m_backgnd_action_list;

        // 建構函式
        public BackgndActionList()
        {
            m_backgnd_action_list = new List<ActionList>();
        }

        // 處理程序
        public void Load_Backgnd_File(string Filename)
        {
            // 檔案不存在就中止
           
            if (!System.IO.File.Exists(Filename))
            {
                return;
            }

            try
            {
                XmlDocument doc = new XmlDocument();
                // The file is read through Utility.StreamReader with a key argument instead of by
                // path, so the parser sees that reader's output.
                doc.Load(Utility.StreamReader(Filename, "FILE_KEY_PLACEHOLDER"));

                XmlNode root = doc.DocumentElement;
                // Only direct children of the root named ACTIONLIST are used; other elements are
                // ignored.
                for (int i = 0; i < root.ChildNodes.Count; i++)
                {
                    XmlNode tmpNode = root.ChildNodes[i];
                    if (Str.Equ(tmpNode.Name, "ACTIONLIST"))
                    {
                        add_action_list(tmpNode);
                    }
                }

            }
            catch(Exception e)
            {
                // Entries added before the failure stay in the list, because nothing here clears
                // it.
                throw new Exception("Load Backgnd ActionList Failure:" + e.ToString());
            }
        }

        /// <summary>
        /// Builds one entry from an ACTIONLIST node. ACTION elements may sit directly under the
        /// node or inside an ACTIONS wrapper, and both are appended in document order. When VALUE
        /// appears more than once, the last one wins.
        /// </summary>
        private void add_action_list(XmlNode xmlNode)
        {
            string value = "";
            List<string> actions = new List<string>();

            for (int i=0; i < xmlNode.ChildNodes.Count; ++i)
            {
                XmlNode tmpNode = xmlNode.ChildNodes[i];
                if (Str.Equ(tmpNode.Name, "VALUE"))
                {
                    value = tmpNode.InnerText;
                }
                else if (Str.Equ(tmpNode.Name, "ACTION"))
                {
                    actions.Add(tmpNode.InnerText);

                }
                else if (Str.Equ(tmpNode.Name, "ACTIONS"))
                {
                    for (int j = 0; j < tmpNode.ChildNodes.Count; ++j)
                    {
                        XmlNode tmpNodeAction = tmpNode.ChildNodes[j];
                        if (Str.Equ(tmpNodeAction.Name, "ACTION"))
                        {
                            actions.Add(tmpNodeAction.InnerText);
                        }
                    }
                }
            }

            // Example: <ACTIONLIST><VALUE>3</VALUE></ACTIONLIST> has no actions and adds nothing.
            if (value.Length == 0 || actions.Count == 0)
            
            {
                return;// Error Skip
            }
            ActionList action_list = new ActionList(value,actions);
            

            m_backgnd_action_list.Add(action_list);
        }

        // 輪詢要執行的功能
        public void check_action()
        {
            // The number is compared as its decimal string with the VALUE text. So VALUE 12
            // matches register value 12, but 012 does not.
            int nActionNumber = Cnc.PLC.RRegister[BackgndActionList.R_ActionList];

            // Entries are scanned in load order. When two share a VALUE, only the first runs
            // because of the break below.
            for (int i = 0; i < m_backgnd_action_list.Count; i++)
            {
                ActionList action_list = m_backgnd_action_list[i];
                try
                {
                    // 與緩存器記住的狀態相同
                    if (nActionNumber.ToString().Equals(action_list.Value))
                    {
                        for (int j = 0; j < action_list.Actions.Count; j++)
                        {
                            string action_value = action_list.Actions[j];

                            // 執行該階段(Action)
                            DoFenuAction(this, new ActionEventArgs(action_value));

                        }

                        // 只要比對到就不繼續往下了，加速效能
                        break;
                    }
                }
                catch (Exception e)
                {
                    // An exception thrown by a DoFenuAction subscriber is rewrapped here and ends
                    // the scan.
                    throw new Exception("Check Backgnd ActionList Failure:" + e.ToString());
                }
            }
        }
    }

    /// <summary>
    /// One loaded entry: the register value text that triggers it and its ordered action names.
    /// </summary>
    class ActionList
    {
        // constructor
        public ActionList(string str, List<string> al)
        {
            _value = str;
            _actions = new List<string>();
            // The caller's list is copied, so later changes to it do not alter this entry; the
            // Actions property still returns this internal list itself.
            _actions.AddRange(al.ToArray());
        }

        private string _value;
        public string Value
        {
            get { return _value; }
        }

        private List<string> _actions;
        public List<string> Actions
        {
            get { return _actions; }

        }
    }
}

/*
 * Runs a method loaded from a DLL as a screen action, with the DLL file, namespace, class and
 * method taken from an XML description. The DllActionUtil constructor fills five text slots from
 * that XML. DoAction then checks that every slot has text. It wraps its arguments in a
 * DllActionParameter and hands the file, namespace, class and method names, with that single
 * parameter, to FENVIRIA.Invoke.
 */
using System;
using System.Xml;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC;
using Calleno.MMICommon;
using System.IO;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Carries the screen context to the invoked method as its only argument; the properties are
    /// read-only, so the method sees the values fixed at construction.
    /// </summary>
    public class DllActionParameter
    {
        private Calleno.MMICommon.ScreenBase _Screen;
        private Calleno.MMICommon.OBControl.OB_Extension _Scr_Browser;
        private string _FocusName;
        private string _InputString;
        private string _OldInputString;

        public Calleno.MMICommon.ScreenBase Screen
        {
            get { return _Screen; }
        }

        public Calleno.MMICommon.OBControl.OB_Extension Scr_Browser
        {
            get { return _Scr_Browser; }
        }

        public string FocusName
        {
            get { return _FocusName; }
        }

        public string InputString
        {
            get { return _InputString; }
        }

        public string OldInputString
        {
            get { return _OldInputString; }
        }

        public DllActionParameter(Calleno.MMICommon.ScreenBase _screen, Calleno.MMICommon.OBControl.OB_Extension _scr_browser, string _focusname, string _inputstring, string _oldinputstring)
        {
            this._Screen = _screen;
            this._Scr_Browser = _scr_browser;
            this._FocusName = _focusname;
            this._InputString = _inputstring;
            this._OldInputString = _oldinputstring;
        }

        /// <summary>
        /// Screen-only form used by DoAction(ScreenBase); the browser, focus name and both input
        /// strings stay null.
        /// </summary>
        public DllActionParameter(Calleno.MMICommon.ScreenBase _screen)
        {
            this._Screen = _screen;
        }
    }

    public class DllActionUtil
    {
        /// <summary>
        /// Element names that are accepted; the position of a name here is the slot in ArrayUtil
        /// that receives its text.
        /// </summary>
        private string[] ArrayIndex = { "ID", "FileName", "NameSpace", "ClassName", "ProcName" };
        /// <summary>
        /// Slots start empty, and DoAction does nothing while any of them is still empty.
        /// </summary>
        private string[] ArrayUtil = { "", "", "", "", "" };

        /// <summary>
        /// Empty string until the XML gives an ID element with text.
        /// </summary>
        public string DllActionID
        {
            get
            {
                return ArrayUtil[0];
            }
        }

        public DllActionUtil(string DataIn, string configDir)
        {
            XmlDocument XMLDoc = new XmlDocument();
            XMLDoc.LoadXml(DataIn);
            XmlNodeReader XMLReader = new XmlNodeReader(XMLDoc);
            // Index of the last element name seen; text nodes are stored against it, and an
            // unknown element sets it to -1 so its text is dropped.
            int index = -1;
            while (XMLReader.Read())
            {
                switch (XMLReader.NodeType)
                {
                    case XmlNodeType.Element:
                        index = Array.IndexOf(ArrayIndex, XMLReader.Name);
                        break;
                    case XmlNodeType.Text:
                        if (index < 5 && index > -1)
                        {
                            // For a config path containing \COMMON\DLLACTION (checked
                            // case-insensitively), the stored file name gets a prefix: the config
                            // file's directory with "Config" replaced by "Dll\", a replacement
                            // that is case-sensitive; other config paths keep the text as written.
                            if (index == 1 && configDir.ToUpper().IndexOf(@"\COMMON\DLLACTION") > 0)
                                ArrayUtil[index] = Path.GetDirectoryName(configDir).Replace("Config", @"Dll\") + XMLReader.Value;
                            else
                                ArrayUtil[index] = XMLReader.Value;
                        }
                        break;
                }
            }
        }

        public void DoAction(ScreenBase screen, OB_Extension _scr_browser, string _focusname, string _inputstring, string _oldinputstring)
        {
            // Any empty slot ends the call silently, without invoking anything.
            for (int i = 0; i < ArrayUtil.Length; i++)
            {
                string Temp = ArrayUtil[i];
                if (Temp.Length <= 0)
                    return;
            }

            FENVIRIA.FENVIRIA FENVIRIA_Ctrl = new FENVIRIA.FENVIRIA();
            DllActionParameter Parameter = new DllActionParameter(screen, _scr_browser, _focusname, _inputstring, _oldinputstring);

            try
            {

                FENVIRIA_Ctrl.Invoke(ArrayUtil[1], ArrayUtil[2], ArrayUtil[3], ArrayUtil[4], new object[] { Parameter });
            }
            catch (Exception ex)
            {
                // The rethrown exception keeps the original's full text, stack trace included, as
                // its message, but not its type.
                throw new Exception(ex.ToString());
            }
        }

        /// <summary>
        /// Same steps as the other overload, but the parameter holds only the screen.
        /// </summary>
        public void DoAction(ScreenBase screen)
        {
            for (int i = 0; i < ArrayUtil.Length; i++)
            {
                string Temp = ArrayUtil[i];
                if (Temp.Length <= 0)
                    return;
            }

            FENVIRIA.FENVIRIA FENVIRIA_Ctrl = new FENVIRIA.FENVIRIA();
            DllActionParameter Parameter = new DllActionParameter(screen);

            try
            {

                FENVIRIA_Ctrl.Invoke(ArrayUtil[1], ArrayUtil[2], ArrayUtil[3], ArrayUtil[4], new object[] { Parameter });
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
        }
    }
}

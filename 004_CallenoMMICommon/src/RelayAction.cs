/*
 * Maps action keywords to handlers and routes each one to one of two custom-XML screens held by
 * ScreenManager. Most handlers send the call to Screen_PopupCustomXML when it is the active
 * screen, and otherwise to Screen_CustomXML. CUSTOMXML and CUSTOMTABLE always go to
 * Screen_CustomXML, and POPUPXML always goes to the popup screen. The table is filled once in the
 * constructor and handed out through ActionsDictionary for lookup by keyword.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    public class RelayAction
    {
        /// <summary>
        /// Keys are the exact action names, compared with the default case-sensitive string
        /// comparer. Adding a key that already exists makes Add throw an ArgumentException.
        /// </summary>
        private Dictionary<string, ScreenBase.DoActionHandler> m_RelayDoAction = new Dictionary<string, ScreenBase.DoActionHandler>();

        public RelayAction()
        {
            // initialize the action function dictionary
            InitFenuActionDic();
        }

        /// <summary>
        /// Returns the dictionary itself, not a copy, so changes made by callers alter this relay's
        /// table.
        /// </summary>
        public Dictionary<string, ScreenBase.DoActionHandler> ActionsDictionary { get { return m_RelayDoAction; } }

        private void InitFenuActionDic()
        {
            // Each key matches the name of the method it routes to, and every handler has the
            // signature of ScreenBase.DoActionHandler.
            m_RelayDoAction.Add("CUSTOMFILE",           new ScreenBase.DoActionHandler(CUSTOMFILE));
            m_RelayDoAction.Add("LOADCYCFILE",          new ScreenBase.DoActionHandler(LOADCYCFILE));
            m_RelayDoAction.Add("SAVECYCFILE",          new ScreenBase.DoActionHandler(SAVECYCFILE));
            m_RelayDoAction.Add("CUSTOMXML",            new ScreenBase.DoActionHandler(CUSTOMXML));
            m_RelayDoAction.Add("CUSTOMTABLE",          new ScreenBase.DoActionHandler(CUSTOMTABLE));
            m_RelayDoAction.Add("CUSTOMATTR",           new ScreenBase.DoActionHandler(CUSTOMATTR));
            m_RelayDoAction.Add("CUSTOMDEFAULT",        new ScreenBase.DoActionHandler(CUSTOMDEFAULT));
            m_RelayDoAction.Add("POPUPXML",             new ScreenBase.DoActionHandler(POPUPXML));
            m_RelayDoAction.Add("POPUPPAN",             new ScreenBase.DoActionHandler(POPUPPAN));
            m_RelayDoAction.Add("DOCLOSEPOPUP",         new ScreenBase.DoActionHandler(DOCLOSEPOPUP));
        }

        // CUSTOM FILE#[OPERATION][FILE NAME]
        private void CUSTOMFILE(object sender, ActionEventArgs e)
        {
            // The early return keeps the main screen from also handling the action. When the popup
            // is active, only the popup's CUSTOMFILE runs.
            if (ScreenManager.ActiveScreen == ScreenManager.Screen_PopupCustomXML)
            {
                ScreenManager.Screen_PopupCustomXML.CUSTOMFILE(sender, e);
                return;
            }
            ScreenManager.Screen_CustomXML.CUSTOMFILE(sender, e);
        }

        // LOAD CYC FILE#[DESIGN NAME FROM]
        private void LOADCYCFILE(object sender, ActionEventArgs e)
        {
            if (ScreenManager.ActiveScreen == ScreenManager.Screen_PopupCustomXML)
            {
                ScreenManager.Screen_PopupCustomXML.LOADCYCFILE(sender, e);
                return;
            }
            ScreenManager.Screen_CustomXML.LOADCYCFILE(sender, e);
        }

        // SAVE CYC FILE#[DESIGN NAME TO][DESIGN NAME FROM][TITLE]
        private void SAVECYCFILE(object sender, ActionEventArgs e)
        {
            if (ScreenManager.ActiveScreen == ScreenManager.Screen_PopupCustomXML)
            {
                ScreenManager.Screen_PopupCustomXML.SAVECYCFILE(sender, e);
                return;
            }
            ScreenManager.Screen_CustomXML.SAVECYCFILE(sender, e);
        }


        // CUSTOM XML#TAG
        private void CUSTOMXML(object sender, ActionEventArgs e)
        {
            // This has no active-screen check, so the main screen handles the action even while
            // the popup is active.
            ScreenManager.Screen_CustomXML.CUSTOMXML(sender, e);
        }

        // CUSTOM TABLE#[TABEL NAME][XML NODE][DISPLAY COULMN LIST]
        private void CUSTOMTABLE(object sender, ActionEventArgs e)
        {
            // Like CUSTOMXML, this always targets the main screen.
            ScreenManager.Screen_CustomXML.CUSTOMTABLE(sender, e);
        }

        // CUSTOM ATTR#[DOCUMENT][VALUE][CURRENT]
        private void CUSTOMATTR(object sender, ActionEventArgs e)
        {
            if (ScreenManager.ActiveScreen == ScreenManager.Screen_PopupCustomXML)
            {
                ScreenManager.Screen_PopupCustomXML.CUSTOMATTR(sender, e);
                return;
            }
            ScreenManager.Screen_CustomXML.CUSTOMATTR(sender, e);
        }

        private void CUSTOMDEFAULT(object sender, ActionEventArgs e)
        {
            if (ScreenManager.ActiveScreen == ScreenManager.Screen_PopupCustomXML)
            {
                ScreenManager.Screen_PopupCustomXML.CUSTOMDEFAULT(sender, e);
                return;
            }
            ScreenManager.Screen_CustomXML.CUSTOMDEFAULT(sender, e);
        }

        // POPUP XML#[TAG]
        private void POPUPXML(object sender, ActionEventArgs e)
        {
            // This always targets the popup screen, whichever screen is active.
            ScreenManager.Screen_PopupCustomXML.POPUPXML(sender, e);
        }

        // POPUP PAN#[DESIGN NAME FROM]
        private void POPUPPAN(object sender, ActionEventArgs e)
        {
            if (ScreenManager.ActiveScreen == ScreenManager.Screen_PopupCustomXML)
            {
                ScreenManager.Screen_PopupCustomXML.POPUPPAN(sender, e);
                return;
            }
            ScreenManager.Screen_CustomXML.POPUPPAN(sender, e);
        }

        // DOCLOSEPOPUP
        private void DOCLOSEPOPUP(object sender, ActionEventArgs e)
        {
            // Closing is routed like the other actions, to the popup when it is active and to the
            // main screen otherwise.
            if (ScreenManager.ActiveScreen == ScreenManager.Screen_PopupCustomXML)
            {
                ScreenManager.Screen_PopupCustomXML.DOCLOSEPOPUP(sender, e);
                return;
            }
            ScreenManager.Screen_CustomXML.DOCLOSEPOPUP(sender, e);
        }
    }
}

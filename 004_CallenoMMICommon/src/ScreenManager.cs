/*
 * Hosts all screens in an area the size of the backbone panel and routes actions and events
 * between them and the form. AddScreen wires the manager's handlers to a screen's events, sizes
 * the screen to the panel and merges the screen's named actions into FenuDoAction, which
 * ProcessAction looks up by key. DoSwitchScreen pushes each newly shown screen onto a history
 * stack, and DoBackPreScreen pops it. While a lock screen is set, switches to lower-priority
 * screens are refused, and ProcessAction sends every action to the active screen instead. The
 * active screen and both custom XML screens are static. PluginLoad creates plugin screens and
 * registers them by name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.IPlugins;

namespace Calleno.MMICommon
{
    public class ScreenManager
    {
        #region Constants

        private const int MAX_SCREENNUMBER = 10;

        #endregion

        #region private value

        private Panel Pan_BackBone;
        private static Scr_CustomXml m_Scr_PopupCustomXML;
        private static Scr_CustomXml m_Scr_CustomXML;
        
        /// <summary>
        /// History of shown screens. After a switch the top is the active screen. Going back needs
        /// at least two entries.
        /// </summary>
        private Stack<ScreenBase> m_ActiveScreenStack = new Stack<ScreenBase>();
        private ScreenBase HotKeyModule;

        /// <summary>
        /// Maps action keys to handlers from three sources: the defaults, RelayAction and each
        /// added screen. The first registration of a key wins, and later duplicates only raise a
        /// message box.
        /// </summary>
        private Dictionary<string, ScreenBase.DoActionHandler> FenuDoAction = new Dictionary<string,ScreenBase.DoActionHandler>();

        /// <summary>
        /// Keyed by the PluginCollection name given to each plugin screen in PluginLoad.
        /// SwitchPlugin and PluginExits read it.
        /// </summary>
        private Dictionary<string, ScreenBase> PluginScreen = new Dictionary<string, ScreenBase>();  // It's for plugin exists or not.

        /// <summary>
        /// Null means no lock. Otherwise it holds the screen whose priority gates switching and
        /// which receives all actions.
        /// </summary>
        private ScreenBase m_LockScreen = null;
        public Scr_KeyBoard m_Scr_KeyBoard;
        private string m_InputLineValue = "";

        private RelayAction m_RelAction;
        #endregion

        #region Public  value

        private static ScreenBase m_ActiveScreen;

        #endregion

        #region Initial function
        /// <summary>
        /// Initial action dictionary
        /// </summary>
        private void InitFenuActionDic(ScreenBase screen)
        {
            foreach (string action in screen.ActionsDictionary.Keys)
            {
                if (!FenuDoAction.ContainsKey(action))
                    FenuDoAction.Add(action, screen.ActionsDictionary[action]);
                else
                    ShowMessageBox.Show(screen.Name + " has duplicated key '" + action + "' in dictionary");
            }
        }
        private void InitDefaultFenuActionDic()
        {
            // These are added first, from the constructor, into an empty dictionary. Relay or
            // screen actions with the same keys are reported as duplicates and do not replace
            // them.
            FenuDoAction.Add("ShowProgramOrFile", new ScreenBase.DoActionHandler(ShowProgramOrFile));
            FenuDoAction.Add("DoBackPreScreen", new ScreenBase.DoActionHandler(DoBackPreScreen));
            FenuDoAction.Add("CUSTOMPLUGIN", new ScreenBase.DoActionHandler(SwitchPlugin));
            FenuDoAction.Add("COMP", new ScreenBase.DoActionHandler(COMPAction));
        }
        private void InitialRelayActionDic()
        {
            m_RelAction = new RelayAction();
            foreach (string action in m_RelAction.ActionsDictionary.Keys)
            {
                if (!FenuDoAction.ContainsKey(action))
                    FenuDoAction.Add(action, m_RelAction.ActionsDictionary[action]);
                else
                    ShowMessageBox.Show("RelAction has duplicated key '" + action + "' in dictionary");
            }
        }
        private void SetScreenCommon(ScreenBase screen)
        {
            screen.DoBrowserAction += new ScreenBase.DoBrowserActionEventHandler(RaiseBrowserAction);
            screen.DoPutHint += new ScreenBase.DoPutHintEventHandler(RaisePutHint);
            screen.DoReadInput += new ScreenBase.DoReadInputHandler(RaiseReadInput);
            screen.DoShowHelp += new ScreenBase.DoShowHelpEventHandler(RaiseShowHelp);
            screen.DoChangeFenu += new ScreenBase.DoChangeFenuEventHandler(RaiseChangeFenu);
            screen.DoChangeFenuButton += new ScreenBase.DoChangeFenuButtonEventHandler(RaiseChangeFenuButton);
            screen.DoSwitchScreen += new ScreenBase.DoSwitchScreenHandler(DoSwitchScreen);
            screen.DoBackPreScreen += new ScreenBase.DoBackPreScreenHandler(DoBackPreScreen);
            screen.DoLockScreen += new ScreenBase.DoLockScreenHandler(DoLockScreen);
            screen.DoUnLockScreen += new ScreenBase.DoUnLockScreenHandler(DoUnLockScreen);
            screen.MouseHandlerProc += ScreenSaver_MouseAndKeyHandle;
            screen.SendValueToInputLine += new ScreenBase.DoSendValueToInputLine(DoSendValueToInputLine);
            // Screens start hidden and become visible through setScreenShow when they are switched
            // to.
            screen.Visible = false;
        }
        #endregion

        #region  Add Screen

        public void AddScreen(ScreenBase screen, Form parent)
        {
            if (screen == null)
                return;
            SetScreenCommon(screen);
            // Location and size are copied from the backbone panel, but the parent is the form
            // passed in, not the panel.
            screen.Location = Pan_BackBone.Location;
            screen.Size = Pan_BackBone.Size;
            screen.Parent = parent;
            InitFenuActionDic(screen);
            // Runs after the parent is set and the screen's actions are registered.
            screen.InitByParent();
        }

        public void AddScrCustomXML(Scr_CustomXml screen, Form parent)
        {
            if (screen == null)
                return;
            AddScreen(screen, parent);
            m_Scr_CustomXML = screen;
        }

        public void AddScrPopupCustomXML(Scr_CustomXml screen, Form parent)
        {
            if (screen == null)
                return;
            AddPopupScreen(screen, parent, new Point(0, 0), new Size(0, 0));
            m_Scr_PopupCustomXML = screen;
            screen.DoExitScreen += new ScreenBase.DoExitScreenEventHandler(DoExitScreen);
            screen.DoExitScreenWithoutFenu += new ScreenBase.DoExitScreenEventHandler(DoExitScreenWithoutFenu);
        }

        public void AddPopupScreen(ScreenBase screen, Form parent, Point location, Size size)
        {
            if (screen == null)
                return;

            // Popup mode is set before AddScreen. The location and size passed in then replace the
            // panel-based values that AddScreen applied.
            screen.SetPopupbase(true);
            AddScreen(screen, parent);
            screen.Location = location;
            screen.Size = size;
            screen.DoExitScreen += new ScreenBase.DoExitScreenEventHandler(DoExitScreen);
            screen.DoExitScreenWithoutFenu += new ScreenBase.DoExitScreenEventHandler(DoExitScreenWithoutFenu);
        }
        #endregion

        #region Event Handle

        public event DoPutHintEventHandler DoPutHint;
        public event DoBrowserActionEventHandler DoBrowserAction;
        public event DoReadInputHandler DoReadInput;
        public event DoChangeFenuEventHandler DoChangeFenu;
        public event DoChangeFenuButtonEventHandler DoChangeFenuButton;
        public event DoShowHelpEventHandler DoShowHelp;
        public event ActiveScreenChangedHandler ActiveScreenChanged;
        public event DoSendKeyBoardValueToInputLine SendKeyBoardValueToInputLine;
        
        #region Define delegate

        public delegate void DoPutHintEventHandler(object sender, ScreenBase.HintEventArgs e);
        public delegate void DoBrowserActionEventHandler(object sender, ActionEventArgs e);
        public delegate void DoReadInputHandler(object sender, ScreenManager e);
        public delegate void DoChangeFenuEventHandler(object sender, ScreenBase.HintEventArgs e);
        public delegate void DoChangeFenuButtonEventHandler(object sender, ScreenBase.FenuEventArgs e);
        public delegate void DoShowHelpEventHandler(object sender, ScreenBase.CncHelpEventArgs e);
        public delegate void ActiveScreenChangedHandler(ScreenBase NewScreen);
        public delegate void DoSendKeyBoardValueToInputLine(string KeyBoardValue);
        #endregion

        #region Raise Event

        private void RaiseShowHelp(object sender, ScreenBase.CncHelpEventArgs e)
        {
            if (DoShowHelp != null)
                DoShowHelp(sender, e);
        }

        /// <summary>
        /// Subscribers receive the manager, so they can call SetInputLine first. The screen then
        /// receives whatever m_InputLineValue holds after they return.
        /// </summary>
        private void RaiseReadInput(object sender, ScreenBase e)
        {
            if (DoReadInput != null)
                DoReadInput(sender, this);

            e.ReadInputLine(m_InputLineValue);
        }

        private void RaiseBrowserAction(object sender, ActionEventArgs e)
        {
            if (DoBrowserAction != null)
                DoBrowserAction(sender, e);
        }

        private void RaisePutHint(object sender, ScreenBase.HintEventArgs e)
        {
            if (DoPutHint != null)
                DoPutHint(sender, e);
        }

        private void RaiseChangeFenuButton(object sender, ScreenBase.FenuEventArgs e)
        {
            if (DoChangeFenuButton != null)
                DoChangeFenuButton(sender, e);
        }

        private void RaiseChangeFenu(object sender, ScreenBase.HintEventArgs e)
        {
            if (DoChangeFenu != null)
                DoChangeFenu(sender, e);
        }
        private void RaiseActiveScreenChanged()
        {
            if (ActiveScreenChanged != null)
                ActiveScreenChanged(m_ActiveScreen);
        }

        #endregion

        #region EventHandle procedure

        /// <summary>
        /// The sender is the screen to show. Showing the already active screen does nothing.
        /// </summary>
        private void DoSwitchScreen(object sender, bool isPreScreenRefresh)
        {
            ScreenBase screen = (ScreenBase)sender;
            if (screen == m_ActiveScreen)
                return;
            bool isScreenSwitchable = isNewScreenGetLockControl(screen); //Check the new screen is getting the Lockcontrol or not.
            if (!isScreenSwitchable)
            {
                return;
            }
            // A permitted switch releases any current lock, including the lock screen's own.
            UnLockPreScreen();
            
            // When isPreScreenRefresh is true, the previous screen is not hidden, so both stay
            // visible.
            if (m_ActiveScreen != null && isPreScreenRefresh == false)
                m_ActiveScreen.setScreenHide(m_ActiveScreen);

            screen.setScreenShow(screen);
            
            m_ActiveScreen = screen;
            // The screen is pushed even if it is already deeper in the stack, so repeated switches
            // keep growing the history.
            m_ActiveScreenStack.Push(m_ActiveScreen);
            RaiseActiveScreenChanged();
        }

        private void DoBackPreScreen(object sender, EventArgs e)
        {
            // The lock is released even when there is no earlier screen to return to.
            UnLockPreScreen();
            if (m_ActiveScreenStack.Count <= 1)
                return;

            // With a stack of A, B, C, this pops C, hides it and shows B, which becomes the active
            // screen.
            ScreenBase currentScreen = m_ActiveScreenStack.Pop();
            ScreenBase preScreen = m_ActiveScreenStack.Peek();
            currentScreen.setScreenHide(currentScreen);
            preScreen.setScreenShow(preScreen);
            m_ActiveScreen = preScreen;
            RaiseActiveScreenChanged();
        }

        /// <summary>
        /// The lock is cleared only if the sender passes the lock check, meaning it is the lock
        /// screen or has no lower priority. UnLockScreen is not called on the old lock screen here.
        /// </summary>
        private void DoUnLockScreen(object sender, ScreenBase e)
        {
            if (m_LockScreen == null)
                return;
            ScreenBase NewScreen = (ScreenBase)sender;
            bool canChangeScreen = isNewScreenGetLockControl(NewScreen);
            if (canChangeScreen == true)
            {
                m_LockScreen = null;
            }            
        }

        /// <summary>
        /// The sender takes the lock only if it passes the lock check. The previous lock screen is
        /// released through UnLockScreen first, even when it is the sender itself.
        /// </summary>
        private void DoLockScreen(object sender, ScreenBase e)
        {
            ScreenBase NewScreen = (ScreenBase)sender;
            bool isCanChangeScreen = isNewScreenGetLockControl(NewScreen);
            if (isCanChangeScreen == false)
                return;

            UnLockPreScreen();
            m_LockScreen = NewScreen;
        }

        private void DoExitScreen(object sender, EventArgs e)
        {
            // The handler is chosen by the runtime type name. The custom XML popup only goes back
            // when it is on top of the history stack, and it then sends a ".." menu change.
            switch (sender.GetType().Name)
            {
                case "Scr_CustomXml":
                    {
                        if (m_ActiveScreenStack.Peek() != m_Scr_PopupCustomXML)
                            return;                        
                        DoBackPreScreen(sender, e);
                        RaiseChangeFenu(sender, new ScreenBase.HintEventArgs(".."));
                        break;
                    }
                default:
                    {
                        DoBackPreScreen(sender, e);
                        break;
                    }
            }
        }

        private void DoExitScreenWithoutFenu(object sender, EventArgs e)
        {
            switch (sender.GetType().Name)
            {
                // Only the custom XML popup goes back here, and without any menu change. Exits
                // from other screen types are ignored.
                case "Scr_CustomXml":
                    {
                        if (m_ActiveScreenStack.Peek() != m_Scr_PopupCustomXML)
                            return;
                        DoBackPreScreen(sender, e);
                        break;
                    }                
                default:
                    break;
            }
        }

        /// <summary>
        /// Raises DoReadInput with the manager as both sender and argument, then returns the value
        /// subscribers stored through SetInputLine.
        /// </summary>
        private string ReadInputLine()
        {
            if (DoReadInput != null)
                DoReadInput(this, this);
            return m_InputLineValue;
        }
        #endregion

        private void ShowProgramOrFile(object sender, EventArgs e)
        {
            // The check compares the runtime type name. From the text editor, the menu switches to
            // program file management; from any other screen, the program menu is shown.
            if (ActiveScreen.GetType().Name == "ScrTxtEditor")
            {
                RaiseBrowserAction(this, new ActionEventArgs("ShowProgramFileMang"));
                CustomApi.ChangeFenuDependOnType("ProgramFileMang", 0);
            }
            else
            {
                RaiseBrowserAction(this, new ActionEventArgs("ShowMenuProgram"));
            }
        }

        private void FenuDoActionDefault(string action)
        {
        }

        private void SwitchPlugin(object sender, ActionEventArgs e)
        {
            // The text after the 13-character prefix is the plugin name, so "CUSTOMPLUGIN_Gauge"
            // gives "Gauge". A name that is not registered is reported by the catch below.
            string PluginName = e.Action.Substring(13); //Remove "CUSTOMPLUGIN_"
            ScreenBase screen = null;
            try{
                screen = PluginScreen[PluginName]; //The Plugin Screen Dictionary is adding in 'PluginLoad'.
                screen.RaiseSwitchScreen(screen, false);
            }
            catch (KeyNotFoundException)
            {
                
                ShowMessageBox.Show("Please check the custom xml exist or your plugin.config path is correct!");
            }
        }

        /// <summary>
        /// Every screen's mouse and key activity is forwarded to the single MouseHandlerProc
        /// delegate set by the host.
        /// </summary>
        private void ScreenSaver_MouseAndKeyHandle()
        {
            if (MouseHandlerProc != null)
                MouseHandlerProc();
        }
        
        private void COMPAction(object sender, ActionEventArgs e)
        {
            ExtCompManager.ProcessAction(sender, e);
        }
        
        #region Handle the all screen getting control or not.

        /// <summary>
        /// Switching is allowed with no lock, for the lock screen itself, and otherwise only if the
        /// new screen's priority is not lower.
        /// </summary>
        private bool isNewScreenGetLockControl(ScreenBase newScreen)
        {
            bool isScreenSwitchable = true;
            if (m_LockScreen == null)
                return true;
            if (newScreen == m_LockScreen)
                return true;
            isScreenSwitchable = isNewScreenHaveHigherPriority(newScreen, m_LockScreen);
            return isScreenSwitchable;
        }

        private bool isNewScreenHaveHigherPriority(ScreenBase newScreen, ScreenBase oldScreen)
        {
            ScreenBase.ScreenPriority newScreenPriority = newScreen.LockScreenPriority;
            ScreenBase.ScreenPriority oldScreenPriority = oldScreen.LockScreenPriority;

            // Equal priority is allowed. Only a strictly lower priority than the lock screen is
            // refused.
            if (newScreenPriority < oldScreenPriority)
                return false;
            return true;
        }

        private void UnLockPreScreen()
        {
            if (m_LockScreen != null)
            {
                m_LockScreen.UnLockScreen();
                m_LockScreen = null;
            } 
        }
        #endregion
        #endregion

        #region Other function
        public static ScreenBase ActiveScreen
        {
            get { return m_ActiveScreen; }
        }
        #endregion

        #region Publish function
        /// <summary>
        /// The defaults are registered before the relay actions, so they keep precedence for shared
        /// keys.
        /// </summary>
        public ScreenManager(Panel LearnPanel)
        {
            Pan_BackBone = LearnPanel;
            InitDefaultFenuActionDic();
            InitialRelayActionDic();
        }

        public bool ProcessAction(object sender, ActionEventArgs e,string ActionKey)
        {
            // While any lock is set, the key is ignored and the action goes to the active screen,
            // which is not necessarily the lock screen. The action is reported as handled.
            if (m_LockScreen != null)
            {
                ActiveScreen.ProcessAction(this, e);
                return true;
            }
            try
            {
                // An unknown key returns false, so the caller can handle the action elsewhere.
                FenuDoAction[ActionKey].Invoke(sender, e);
                return true;
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
        }

        public void SetInputLine(string InputLineValue)
        {
            m_InputLineValue = InputLineValue;
        }

        public void PluginLoad(Form parent)
        {
            try
            {
                Scr_Plugin LoadPlugin = new Scr_Plugin(); //Constructor function of this object will read the path that defined in plugin.config into its instance field.
                Dictionary<PluginCollection, IPlugin> Plugin_Dictionary = LoadPlugin.GetAllPlugin();
                ScreenBase Plugin_Screen;
                foreach (PluginCollection PluCol in Plugin_Dictionary.Keys)
                {
                    // Plugins that expose no screen are skipped entirely and are not registered.
                    if (Plugin_Dictionary[PluCol].PluginScreen != null)
                    {
                        Plugin_Screen = Plugin_Dictionary[PluCol].PluginScreen;
                        // This name becomes the PluginScreen key and is the value compared against
                        // "HotKeyModule".
                        Plugin_Screen.Name = PluCol.Name;
                        // Preloading happens only when the configuration asks for it and the
                        // screen has not loaded yet.
                        if (MMIConfig.isPreLoad(Plugin_Screen.ScreenName) && !Plugin_Screen.isLoaded)
                            Plugin_Screen.PreLoad();
                        if (Plugin_Screen.Name == "HotKeyModule")
                            HotKeyModule = Plugin_Screen;
                        
                            AddScreen(Plugin_Screen, parent);
                            // Dictionary.Add throws on a repeated name. The outer catch then shows
                            // the error and stops, so the remaining plugins are not loaded.
                            PluginScreen.Add(Plugin_Screen.Name, Plugin_Screen); //For judging plugin exists or not.
                        
                        // Called after the screen is wired and registered, with the manager as
                        // sender.
                        Plugin_Screen.On_Load(this, null);
                    }                    
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(ex.Message, "Plugin_Load",
                         MMI_MessageBox.InputButton.OK,
                         MMI_MessageBox.ButtonDefault.Button1);
            }
        }

        /// <summary>
        /// Hot keys go only to the plugin screen named "HotKeyModule". If no such plugin was
        /// loaded, they are dropped.
        /// </summary>
        public void PluginHotKeyDown(KeyEventArgs e)
        {
            if (HotKeyModule == null)
                return;
            HotKeyModule.ScreenKeyDown(this, e);
        }

        public bool PluginExits(String ScreenName)
        {
            try
            {
                ScreenBase Screen = PluginScreen[ScreenName];
                // Entries are never added as null in PluginLoad, so this is true exactly when the
                // name is registered.
                return (Screen == null) ? false : true;
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// Relays text from screens, such as the on-screen keyboard, to whoever fills the input
        /// line.
        /// </summary>
        public void DoSendValueToInputLine(String KeyBoardValue)
        {
            if (SendKeyBoardValueToInputLine != null)
                SendKeyBoardValueToInputLine(KeyBoardValue);
        }
        public void SetScrKeyboard(Scr_KeyBoard Screen)
        {
            if (Screen == null)
                return;

            m_Scr_KeyBoard = Screen;
        }



        #endregion

        #region Custom actions

        /// <summary>
        /// Custom XML Screen
        /// </summary>
        public static Scr_CustomXml Screen_CustomXML
        {
            get { return m_Scr_CustomXML; }
        }

        /// <summary>
        /// Custom XmlPopup Screen
        /// </summary>
        public static Scr_CustomXml Screen_PopupCustomXML 
        {
            get { return m_Scr_PopupCustomXML; }
        }

        #endregion
        #region Mouse control
        /// <summary>
        /// Set by the host and called from ScreenSaver_MouseAndKeyHandle. A null value means screen
        /// activity is not reported.
        /// </summary>
        public CustomApi.MouseHandler MouseHandlerProc = null; //For screen saver mouse control.
        #endregion
    }
}

/*
 * Hosts five child screens (parameter, diagnostic, alarm, system parameter and history) stacked in
 * one container and routes action strings to choose which one is ActivePanel before handing the
 * action on to it. The children exist only after one of the learning methods has run, because
 * those are what call CreateScreen. Key presses go to the active child while the container is
 * visible. Events raised by the children (input reads, hints, menu-link and button changes, help,
 * browser actions) are passed up through the base class's Raise methods. Hiding the container
 * hides the active child and clears ActivePanel.
 */
using System;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class Scr_Groups : ScreenBase
    {
        /// <summary>
        /// These stay null until CreateScreen runs; each one is added to Controls and is shown or
        /// hidden by ProcessAction through ActivePanel.
        /// </summary>
        public ScrParam Screen_Parameter;
        public ScrDiagnostic Screen_Diagnostic;
        public ScrAlarm Screen_Alarm;
        public Scr_SetSysParam Screen_SysParam;
        public Scr_History Screen_History;
     
        /// <summary>
        /// Focus goes to whichever child is active, so ActivePanel must already be set.
        /// </summary>
        public override void SetChildFocus()
        {
            ActivePanel.SetChildFocus();
        }

        #region --- Panel Learning ---

        /// <summary>
        /// Takes the peer panel's position and size so this container covers the same area, then
        /// builds the children. CreateScreen makes and adds a new set of children on every call.
        /// </summary>
        public void SiblingPanelLearning(Panel LearnPanel)
        {
            Location = LearnPanel.Location;
            Size = LearnPanel.Size;
           
            CreateScreen();
        }


        /// <summary>
        /// Takes only the host's size and sits at the point ReLayout.Point gives for (0, 0), for
        /// use when this container is placed inside LearnPanel. The children use the same call with
        /// this container as their host.
        /// </summary>
        public void ParentPanelLearning(Panel LearnPanel)
        {
            Location = ReLayout.Point(0, 0);
            Size = LearnPanel.Size;
            CreateScreen();
        }

        #endregion

        #region --- Action Process ---

        /// <summary>
        /// Picks the target child from the action text, switches to it if needed, and always ends
        /// by forwarding the same action to ActivePanel. An action that matches no group goes to
        /// whichever child is already active.
        /// </summary>
        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            string s = e.Action;
            // Only the search uses ToUpper, so the prefix matches in any case and at any position.
            // 6 is the length of "GROUP_". For example, "Group_SysParam" gives hit 0 and the
            // suffix "SysParam".
            int hit = s.ToUpper().IndexOf("GROUP_");
            if (hit >= 0)
            {
                if (Str.Equ(e.Action.Substring(hit + 6), "SYSPARAM"))
                {
                    #region SYSTEM FILE
                    // The switch steps are: hide the current child, bring the target to the front,
                    // show it, then record it. The check makes a repeat of the same action leave
                    // the screen as it is.
                    if (ActivePanel != Screen_SysParam)
                    {
                        if (ActivePanel != null)
                        {
                            setScreenHide(ActivePanel);
                        }

                        setScreenFront(Screen_SysParam);
                        DoShow(Screen_SysParam);
                        ActivePanel = Screen_SysParam;
                    }
                    #endregion
                }
                else if (e.Action.Substring(hit + 6) == "ShowModification")
                {
                    #region HISTORY FILE

                    if (ActivePanel != Screen_History)
                    {
                        if (ActivePanel != null)
                        {
                            setScreenHide(ActivePanel);
                        }

                        setScreenFront(Screen_History);
                        DoShow(Screen_History);
                        // The history screen is given a black background each time it is switched
                        // to, on top of what CreateScreen set.
                        Screen_History.BackColor = System.Drawing.Color.Black;
                        ActivePanel = Screen_History;
                    }
                    #endregion
                }
            }
            else if (s == "ShowMenuDiagnostic" || s == "DoViewSystemInfo" || s == "DoShowSysFileTips" ||
                    s == "DoShowBackupTips" || s == "DoShowSelectItem" || s == "DoShowBackSelectItem")
            {
                #region DIAGNOSTIC

                // The diagnostic screen is only brought to the front, not passed to DoShow.
                if (ActivePanel != Screen_Diagnostic)
                {
                    if (ActivePanel != null)
                    {
                        setScreenHide(ActivePanel);
                    }

                    setScreenFront(Screen_Diagnostic);
                   
                    ActivePanel = Screen_Diagnostic;
                }
                else
                {
                    // Unlike the other groups, the diagnostic screen is brought to the front again
                    // even when it is already active.
                    setScreenFront(Screen_Diagnostic);
                }
                #endregion
            }
            else if (s == "DoInstallSoftware" || s == "DoBackSys" || s == "DoUserBackSys" ||
                    s == "DoInstallSys" || s == "DoInstallImage" || s == "DoImportSysFile" ||
                    s == "DoImportMacro" || s == "DoExportMacro" || s == "DoImportOCRes" ||
                    s == "DoSelectBackupLoc" || s == "DoRestoreFileLoc" || s == "DoEditFileName" ||
                    s == "DoEditFileCommit" || s == "DoExitEditFileName" || s == "DoQueryTips" ||
                    s == "DoBackSysAndSelectAll" || s == "DoBackRestoreSelect" ||
                    s == "DoSelectESysFileLoc" || s == "DoI_SysFileQueryTips" || s == "DoSelectBootPicture")
            {
                #region KEEP SCREEN WHEN CLICK

                // These actions only point ActivePanel at the diagnostic screen, so the action
                // reaches it. The previous child is not hidden and nothing is reordered, so
                // whatever is on screen stays visible.
                if (ActivePanel != Screen_Diagnostic)
                {
                    ActivePanel = Screen_Diagnostic;
                }
                #endregion
            }
            else if (s == "ShowMenuParameter" || s == "DoNetworkSet" ||
                     s == "DoConnectRemoteServer" || s == "DoConnectKernelServer") 
            {
                #region PARAMETER

                // Network and server connection actions also select the parameter screen, which is
                // brought forward without DoShow.
                if (ActivePanel != Screen_Parameter)
                {
                    if (ActivePanel != null)
                    {
                        setScreenHide(ActivePanel);
                    }

                    setScreenFront(Screen_Parameter);                    
                    ActivePanel = Screen_Parameter;
                }
                #endregion
            }
            else if (s == "ShowMenuAlarm" || s == "DoShowPendingAlarm" ||
                     s == "DoShowHistoryAlarm" || s == "DoSaveAlarm") 
            {
                #region ALARM

                if (ActivePanel != Screen_Alarm)
                {
                    if (ActivePanel != null)
                    {
                        setScreenHide(ActivePanel);
                    }

                    setScreenFront(Screen_Alarm);
                   
                    ActivePanel = Screen_Alarm;
                }
                #endregion
            }
            else if (s == "ShowMenuSysParam")
            {
                #region SYSTEM FILE
                // This menu action takes the same path as the "GROUP_" plus "SYSPARAM" action,
                // including DoShow.
                if (ActivePanel != Screen_SysParam)
                {
                    if (ActivePanel != null)
                    {
                        setScreenHide(ActivePanel);
                    }

                    setScreenFront(Screen_SysParam);
                    DoShow(Screen_SysParam);
                    ActivePanel = Screen_SysParam;
                }
                #endregion      
            }        

            // ActivePanel must be non-null here. After On_Hide it stays null until an action above
            // selects a group.
            ActivePanel.ProcessAction(sender, e);
        }

        #endregion

        #region --- Key Down Process ---

        /// <summary>
        /// Keys reach the active child only while this container is visible.
        /// </summary>
        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {
            if (Visible)
            {
                ActivePanel.ScreenKeyDown(sender, e);
            }
        }

        /// <summary>
        /// This is the same forwarding as ScreenKeyDown, exposed for callers outside the override
        /// chain.
        /// </summary>
        public void ProcessKeyDown(object sender, KeyEventArgs e)
        {
            if (Visible)
            {
                ActivePanel.ScreenKeyDown(sender, e);
            }
        }

        #endregion

        #region --- SHOW / HIDE / LOAD ---

        public override void On_Load(object sender, EventArgs e)
        {

        }

        public override void On_Show(object sender, ActionEventArgs e)
        {
        }

        /// <summary>
        /// Clearing ActivePanel means the next group action fails its != check even for the same
        /// child, so that child is hidden, fronted and shown again in full.
        /// </summary>
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            if (ActivePanel != null)
            {
                DoHide(ActivePanel);
                ActivePanel = null;
            }
        }

        #endregion

        #region --- Constructor/Destructor ---

        public Scr_Groups()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Text = "Scr_Groups";
        }

        #endregion


        #region -- Screen panel/window create --

        /// <summary>
        /// Each child sizes itself from this container and is added in this order. Only the
        /// parameter screen forwards input reads and hints. The diagnostic and system-parameter
        /// screens also forward button changes. The history screen has no handlers attached.
        /// </summary>
        private void CreateScreen()
        {
            Screen_Parameter = new ScrParam();
            Screen_Parameter.ParentPanelLearning(this);
            Screen_Parameter.DoReadInput += new DoReadInputHandler(ReadInput);
            Screen_Parameter.DoPutHint += new DoPutHintEventHandler(PutHint);
            Screen_Parameter.DoChangeFenu += new DoChangeFenuEventHandler(FenuLinkChange);
            Screen_Parameter.DoShowHelp += new DoShowHelpEventHandler(ShowHelp);
            Screen_Parameter.BackColor = System.Drawing.SystemColors.ControlDark;
            Screen_Parameter.DoBrowserAction += new DoBrowserActionEventHandler(RaiseBrowserAction);
            Controls.Add(Screen_Parameter);

            Screen_Diagnostic = new ScrDiagnostic();
            Screen_Diagnostic.ParentPanelLearning(this);
            Screen_Diagnostic.BackColor = System.Drawing.SystemColors.ControlDark;            
            Screen_Diagnostic.DoChangeFenu += new DoChangeFenuEventHandler(FenuLinkChange);
            Screen_Diagnostic.DoChangeFenuButton += new DoChangeFenuButtonEventHandler(FenuButtonChange);
            Screen_Diagnostic.DoShowHelp += new DoShowHelpEventHandler(ShowHelp);
            Screen_Diagnostic.DoBrowserAction += new DoBrowserActionEventHandler(RaiseBrowserAction);
            Controls.Add(Screen_Diagnostic);

            Screen_Alarm = new ScrAlarm();
            Screen_Alarm.ParentPanelLearning(this);
            Screen_Alarm.BackColor = System.Drawing.SystemColors.ControlDark;
            Screen_Alarm.DoChangeFenu += new DoChangeFenuEventHandler(FenuLinkChange);
            Screen_Alarm.DoShowHelp += new DoShowHelpEventHandler(ShowHelp);
            Controls.Add(Screen_Alarm);

            Screen_SysParam = new Scr_SetSysParam();
            Screen_SysParam.ParentPanelLearning(this);
            Screen_SysParam.BackColor = System.Drawing.SystemColors.ControlDark;
            Screen_SysParam.DoChangeFenu += new DoChangeFenuEventHandler(FenuLinkChange);
            Screen_SysParam.DoChangeFenuButton += new DoChangeFenuButtonEventHandler(FenuButtonChange);
            Screen_SysParam.DoShowHelp += new DoShowHelpEventHandler(ShowHelp);
            Screen_SysParam.DoBrowserAction += new DoBrowserActionEventHandler(RaiseBrowserAction);
            Controls.Add(Screen_SysParam);

            Screen_History = new Scr_History();
            Screen_History.ParentPanelLearning(this);
            Controls.Add(Screen_History);
        }

        #endregion
        #region --- DoReadInput / PutHint / DoChangeFenu / DoChangeFenuButton ---

        /// <summary>
        /// The child's sender and argument are dropped; this container is raised as both, so
        /// listeners see the group rather than the child.
        /// </summary>
        private void ReadInput(object sender, ScreenBase e)
        {
            RaiseReadInputLine(this, this);
        }

        /// <summary>
        /// Hints from a child are passed on only while this container is visible.
        /// </summary>
        public void PutHint(object sender, HintEventArgs e)
        {
            if (Visible)
            {
                RaisePutHint(this, e);
            }
        }

        /// <summary>
        /// This keeps the original child as sender, unlike ReadInput and ShowHelp, which substitute
        /// this container.
        /// </summary>
        private void FenuLinkChange(object sender, HintEventArgs e)
        {
            RaiseChangeFenu(sender, e);
        }

        private void FenuButtonChange(object sender, FenuEventArgs e)
        {
            RaiseChangeFenuButton(sender, e);
        }

        /// <summary>
        /// The help request is re-raised with this container as sender and the child's arguments
        /// unchanged.
        /// </summary>
        private void ShowHelp(object sender, CncHelpEventArgs e)
        {
            RaiseShowHelp(this, e);
        }

        #endregion        
    }
}

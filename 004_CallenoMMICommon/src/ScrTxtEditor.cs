/*
 * Provides a program-text editing screen built on one or two OCText editors. The second editor is
 * used only when the edited NC file is a valid multi-axis-group file, and it works on the "$2"
 * section. Function-key actions arrive through ProcessAction and are dispatched via the dictionary
 * filled in InitFenuActionDic. That dictionary drives line editing, block cut/copy/paste, find and
 * replace, canned-cycle input and teach mode, and all of these act on whichever editor
 * OCT_CurrentFocus holds. A 100 ms timer polls R register 21 to switch between split and single
 * layouts, updates the title labels and tracks block selection. A 50 ms timer watches PLC C bit 89
 * to enable or disable function buttons. Modified text is saved when the screen hides, after
 * asking unless auto-save is configured.
 */
#region

using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using IO = System.IO;
using Calleno.MMICommon;
using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.Tools;
#endregion

namespace Calleno.MMICommon
{
    /// <summary>
    /// Keeps its editing state in private fields shared across the action handlers.
    /// OCT_CurrentFocus must be set, normally by FocusToOCText, before most handlers do anything,
    /// because each of them returns early when it is null.
    /// </summary>
    public class ScrTxtEditor : ScreenBase_Ex
    {
        #region Const Variables

        /// <summary>
        /// Both names serve as keys for ExtCompManager lookups and also appear in the COMP_OCTSAVE_
        /// browser actions sent from ExitBlockEdit.
        /// </summary>
        private const string OCT1_NAME = "ScrProgramEditor_Txt1";
        private const string OCT2_NAME = "ScrProgramEditor_Txt2";

        #endregion

        #region Variables Instantiate

        /// <summary>
        /// Created at declaration rather than in the constructor, so the constructor can call
        /// SetUseRegister on it and InitFenuActionDic can bind its PutRapid, PutLine, PutArc and
        /// PutPoint methods as handlers.
        /// </summary>
        private TeachFunc m_TeachUtil = new TeachFunc();
        private OB_Extension OCB_TeachCoord;
        /// <summary>
        /// This is the editor that line, block, find and teach operations write to. FocusToOCText
        /// and SwitchOCTextFocus choose it, and they keep it in Edit mode while the other editor is
        /// put in Online mode.
        /// </summary>
        private OCText           OCT_CurrentFocus;
        private OCText OCT_ProgEditor;
        private OCText OCT_ProgEditor2;
        /// <summary>
        /// Set to true when InitialOCText has to create the editor itself instead of finding it
        /// registered. A flagged editor stays hidden in every layout method, and
        /// ChangeProgramScreen refuses to toggle while either flag is set.
        /// </summary>
        private bool m_bNeverShown_OCT1 = false;
        private bool m_bNeverShown_OCT2 = false;
        private OCBrowser OCB_Program;
        private MMI_Replace    ReplaceBox;
        
        private Timer    tmr_50ms;
        private Timer    tmr_100ms;
        /// <summary>
        /// Refreshed from the file system after each save performed by ExitBlockEdit or
        /// OCTextSaveFile.
        /// </summary>
        private DateTime m_LastWriteTime;
        private string m_LoadErrString = "";
        /// <summary>
        /// Loaded in On_Load from the Pan_SingleText, Pan_Text1 and Pan_Text2 entries of
        /// ProgramEditor.xml. These rectangles position both the editors and their caption labels.
        /// </summary>
        private CustomApi.PanelRectangle m_rect_single_OCT;
        private CustomApi.PanelRectangle m_rect_seprate_OCT1;
        private CustomApi.PanelRectangle m_rect_seprate_OCT2;
        private Scr_CycleMenu    Scr_Menu;

        private Scr_CycleInput Scr_CycleInput;

        private int            InsertMode    = 0;    // 0-replace,1-insert,3-edit
        /// <summary>
        /// Both values are zero-based editor line numbers. The block selection is built from them
        /// as line × 256 character positions.
        /// </summary>
        private int            BlockStartPos = 0;
        private int            BlockEndPos   = 0;
        private int            InBlockEdit    = 0; // 0-not in ,1-block start,2-block selected 
        private int            InEditSubMenu = 0; // 0-not in ,1-edit sub menu
        private int            PasteMode     = 0; // 0-none ,1-cut,2-copy
        /// <summary>
        /// Holds the caret line from the previous 100 ms tick, so the tick runs block-selection
        /// tracking only when the caret has moved to another line.
        /// </summary>
        private int PreLineNo;
        /// <summary>
        /// Text held by a block cut or copy. It starts empty, and ExitBlockEdit uses its emptiness
        /// to decide whether the Paste button stays enabled.
        /// </summary>
        private string         ClipText;
        private string         FindString;
        private string         ReplaceString;
        /// <summary>
        /// True only for a file that passes the axis-group check on a machine with axis groups
        /// enabled that is not EHMC. It gates the split layout, the second editor's save and
        /// reload, and the choice between Program and MultiProgram menus.
        /// </summary>
        private bool m_isValidMultiFile = false;
        private bool m_isValidFile = false;
        /// <summary>
        /// Shows whether both editors are on screen at once. ChangeProgramScreen toggles it,
        /// ChangeSeperatedStateByR21 sets it from R21, and CheckAxesGpNum clears it.
        /// </summary>
        private bool m_bSeperated = false;
        /// <summary>
        /// Starts at 1, so the first tick that reads R21 as 0 or 2 counts as a change and triggers
        /// a relayout.
        /// </summary>
        private int PreR21 = 1;
        /// <summary>
        /// Set by AssignMainProgToEditFile when assigning the edit program throws. ShowMenuProgram
        /// then shows m_LoadErrString when the current program checks as valid.
        /// </summary>
        private bool m_FileLoadErr = false;
        /// <summary>
        /// Defaults to 0. If C bit 89 already reads 255 on the first 50 ms tick, that tick counts
        /// as a change and disables the function buttons.
        /// </summary>
        private byte Pre_C89;

        /// <summary>
        /// The Yes/No button set used by the delete-line confirmation.
        /// </summary>
        MMI_MessageBox.InputButton buttons = 
            MMI_MessageBox.InputButton.YesNo;
        #endregion

        // Layout Setting and auto size.
        #region Layout Manager

        // Call it in FMainProgram parent panel to change the parent size but not the data.
        public void SiblingPanelLearning(Panel LearnPanel)
        {
            Location = LearnPanel.Location;
            Size = LearnPanel.Size;
        }
        // Call it in self panel to change child size or location but not the data. 
        public void ParentPanelLearning(Panel LearnPanel)
        {
            // Moves the screen to the origin of its parent and copies only the size of the given
            // panel.
            Location = ReLayout.Point(0, 0);
            Size = LearnPanel.Size;
        }

        #endregion

        #region Constructor

        public ScrTxtEditor()
        {
            // CreateScreen builds the popups and subscribes to the reset event before PreLoad
            // runs. The action dictionary is filled afterwards, so ProcessAction finds no handlers
            // until the constructor has finished.
            CreateScreen();
            PreLoad();

            InitFenuActionDic();// Initialize page action dictionary.
            ClipText = "";

            m_TeachUtil.SetUseRegister(604);
        }

        #endregion

        #region Implement abstract method in ScreenBase

        /// <summary>
        /// An open popup such as the replace box or cycle input keeps focus. Otherwise focus
        /// returns to an editor.
        /// </summary>
        public override void SetChildFocus()
        {
            if (ActivePanel != null)
                ActivePanel.SetChildFocus();
            else FocusToOCText();
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// After a CNC reset, refocuses an editor and moves its caret to the start of the text.
        /// Both editor fields must exist first, because FocusToOCText dereferences them.
        /// </summary>
        private void OnResetHappen()
        {
            if (OCT_ProgEditor == null || OCT_ProgEditor2 == null) 
                return;

            FocusToOCText();
            if (OCT_CurrentFocus != null) 
                OCT_CurrentFocus.SelectionStart = 0;
        }
        public override void ProcessAction(Object sender, ActionEventArgs e)
        {
            // The copy is trimmed and upper-cased only for the DLL_ prefix test. For example, "
            // dll_abc" still matches and is routed as "ABC".
            string Cnommand = e.Action.Trim().ToUpper();

            // Actions starting with "DLL_" are passed on with the prefix removed; "DLL_ABC"
            // becomes "ABC". Other actions run the handler registered for them, if any.
            if(Cnommand.StartsWith("DLL_"))
            {
                string actionRoute = Cnommand.Substring(4, Cnommand.Length - 4);
                DllAction.DoAction(actionRoute, this);
                return;
            }
            DoActionHandler handler;
            // The dictionary lookup uses e.Action as received, not the trimmed upper-case copy, so
            // the action string must match the key registered in InitFenuActionDic exactly.
            if (ActionsDictionary.TryGetValue(e.Action, out handler))
                handler(sender, e);
        }

        /// <summary>
        /// Keys go to the open popup first, if there is one. Otherwise the method decides whether
        /// the editors may be edited, and it shows a message and stops for editing keys that are
        /// not allowed.
        /// </summary>
        public override void ScreenKeyDown(Object sender, KeyEventArgs e)
        {
            if (ActivePanel != null)
            {
                ActivePanel.ScreenKeyDown(this, e);
                return;
            }
            if (OCT_CurrentFocus == null) return;

            // Process <F9> for Help Display topic. 
            if (e.KeyData == Keys.F9)
            {
                // Showing help does not return, so F9 (key code 120) still passes through the
                // checks below. It is outside every editing-key range, so it is never blocked.
                RaiseShowHelp(this, new CncHelpEventArgs("HelpProgram.htm", ""));
            }

            //-------------------------------------------------------------------
            if (Cnc.PLC.CBit[89] == 255)
            {
                // While C bit 89 reads 255, both editors are made read-only on every key. Any key
                // treated as an edit then shows the prohibit message.
                OCT_ProgEditor.isEditable = false;
                OCT_ProgEditor2.isEditable = false;
                // Codes 46 to 111 cover Delete, digits, letters, the Windows keys and the numeric
                // keypad. Codes 124 to 255 cover F13 and above and the OEM punctuation keys.
                // Together with Space, Backspace, Enter and Shift these count as edits, while
                // arrows (37–40) and F1–F12 (112–123) pass through.
                if ((e.KeyValue >= 46 && e.KeyValue <= 111) ||
                    (e.KeyValue >= 124 && e.KeyValue <= 255) ||
                    e.KeyValue == (int)Keys.Space ||
                    e.KeyValue == (int)Keys.Back ||
                    e.KeyValue == (int)Keys.Enter ||
                    e.KeyValue == (int)Keys.ShiftKey)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Program::C89EditProhibit"));
                    return;
                }
            }
            else
            {
                // When the machine is busy and the file being edited is the one currently running,
                // both editors become read-only. KeyBoard.CheckKeyEditProg decides which keys
                // trigger the prohibit message.
                if (Machine.Status.isBusy && Cnc.EditProgramName == Cnc.State.CurrentProgram)
                {
                    OCT_ProgEditor.isEditable = false;
                    OCT_ProgEditor2.isEditable = false;
                    if (KeyBoard.CheckKeyEditProg(e.KeyValue))
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Program::EditProhibit"), ResMap.Lookup("MMI::Program::Title"));
                        return;
                    }
                }
                else if ((e.KeyValue >= 46 && e.KeyValue <= 111) ||
                        (e.KeyValue >= 124 && e.KeyValue <= 255) ||
                        e.KeyValue == (int)Keys.Space ||
                        e.KeyValue == (int)Keys.Back ||
                        e.KeyValue == (int)Keys.Enter ||
                        e.KeyValue == (int)Keys.ShiftKey)
                {
                    // In every other case the EditProgram permission is checked again on each
                    // editing key, and both editors are set editable or read-only to match.
                    // Non-editing keys leave isEditable as it was.
                    if (!AuthoManager.CheckActionValid("EditProgram"))
                    {
                        OCT_ProgEditor.isEditable = false;
                        OCT_ProgEditor2.isEditable = false;
                        return;
                    }
                    else
                    {
                        OCT_ProgEditor.isEditable = true;
                        OCT_ProgEditor2.isEditable = true;
                    }
                }
            }
        }
        
        public override void On_Load(Object sender, EventArgs e)
        {
            // Each of the three rectangles is read first from ProgramEditor.xml under Paths.Res.
            // When that entry is not DataValid, it is read from the copy under Paths.Res.Std.
            m_rect_single_OCT = CustomApi.GetPanelRectangle(Paths.Res.RePath("Common\\AppData\\ProgramEditor.xml"), "Pan_SingleText");
            if (!m_rect_single_OCT.DataValid)
            {
                m_rect_single_OCT = CustomApi.GetPanelRectangle(Paths.Res.Std.RePath("Common\\AppData\\ProgramEditor.xml"), "Pan_SingleText");
            }
            m_rect_seprate_OCT1 = CustomApi.GetPanelRectangle(Paths.Res.RePath("Common\\AppData\\ProgramEditor.xml"), "Pan_Text1");
            if (!m_rect_seprate_OCT1.DataValid)
            {
                m_rect_seprate_OCT1 = CustomApi.GetPanelRectangle(Paths.Res.Std.RePath("Common\\AppData\\ProgramEditor.xml"), "Pan_Text1");
            }
            m_rect_seprate_OCT2 = CustomApi.GetPanelRectangle(Paths.Res.RePath("Common\\AppData\\ProgramEditor.xml"), "Pan_Text2");
            if (!m_rect_seprate_OCT2.DataValid)
            {
                m_rect_seprate_OCT2 = CustomApi.GetPanelRectangle(Paths.Res.Std.RePath("Common\\AppData\\ProgramEditor.xml"), "Pan_Text2");
            }

            // InitialOCText runs after the page has loaded. It reuses any editor already
            // registered under OCT1_NAME or OCT2_NAME and creates one only when none is found.
            LoadPage_ExtComp(OCB_Program, Paths.Res.RePath("Common\\AppData\\ProgramEditor.xml"), true);
            InitialOCText();
        }

        public override void On_Show(Object sender, ActionEventArgs e)
        {
            // The axis-group check runs on every show and before base.On_Show, so
            // m_isValidMultiFile and the editors' axis-group numbers match the file currently
            // chosen for editing.
            CheckAxesGpNum(Paths.CncDir.NC + "\\" + Cnc.EditProgramName);
            PutMainTitle(ResMap.Lookup("Fenu::Main::MenuProgram"));

            // The 100 ms timer runs only while the screen is shown. Cnc_OnResetHappen relies on
            // its Enabled state to ignore resets that happen while the screen is hidden.
            tmr_100ms.Enabled = true;

            base.On_Show(sender, e);
        }

        /// <summary>
        /// Runs in this order: close any popup, stop title and block polling, stop teach-coordinate
        /// refresh, hide through the base class, then save. The save may show a Yes/No dialog after
        /// the screen is already hidden.
        /// </summary>
        public override void On_Hide(Object sender, ActionEventArgs e)
        {
            setActivePanelHide();

            tmr_100ms.Enabled = false;

			OCB_TeachCoord.UpdateCoordData(false);
			OCB_TeachCoord.RefreshEnabled = false;
            base.On_Hide(sender, e);
            // Save the file when leaving the screen.
            SaveFileResult();
        }

        #endregion

        #region Initial Screen

        /// <summary>
        /// The body runs only while isLoaded is false. The 50 ms timer starts at once and keeps
        /// polling even when the screen is hidden, while the 100 ms timer stays off until On_Show.
        /// </summary>
        public override void InitComponent()
        {
            if (!isLoaded)
            {
                OCB_TeachCoord = new OB_Extension();
                OCB_Program = new OCBrowser();
                tmr_100ms = new System.Windows.Forms.Timer();
                tmr_50ms = new System.Windows.Forms.Timer();

                //
                // Display Initial       
                //
                this.AddBrowserControlIntoScreen(OCB_TeachCoord);

                OCB_TeachCoord.HStretch = MMIConfig.LayoutHStretch;
                OCB_TeachCoord.VStretch = MMIConfig.LayoutVStretch;
                OCB_TeachCoord.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
                OCB_TeachCoord.BackColor = Color.Black;
                OCB_TeachCoord.RefreshEnabled = false;

                // The teach coordinate panel starts hidden with refresh off. ShowTeachInfoPanel
                // turns both on when the teach menu opens.
                OCB_TeachCoord.Visible = false;

                //Program Display Panel
                AddBrowserControlIntoScreen(OCB_Program);
                OCB_Program.HStretch = MMIConfig.LayoutHStretch;
                OCB_Program.VStretch = MMIConfig.LayoutVStretch;
                OCB_Program.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
                OCB_Program.BackColor = Color.Black;
                OCB_Program.RefreshEnabled = true;
                OCB_Program.Visible = true;

                Controls.Add(OCB_Program);

                //
                // Binding Timers
                //
                tmr_100ms.Enabled = false;
                tmr_100ms.Interval = 100;
                tmr_100ms.Tick    += new System.EventHandler(tmr_100ms_Tick);

                tmr_50ms.Enabled  = true;
                tmr_50ms.Interval = 50;
                tmr_50ms.Tick     += new System.EventHandler(tmr_50ms_Tick);

                // On_Load is called directly with a null EventArgs, which it never reads.
                On_Load(this, null);
            }
        }

        /// <summary>
        /// Binds both editor fields, publishes them through CustomApi, applies the font, colours
        /// and event handlers, and then loads keyword colouring. An editor not found in
        /// ExtCompManager is created, registered and flagged as never shown.
        /// </summary>
        private void InitialOCText()
        {
            if (ExtCompManager.FindCompInfo(OCT1_NAME) != null)
            {
                OCT_ProgEditor = (OCText)ExtCompManager.FindCompInfo(OCT1_NAME).obj;
            }
            else
            {
                OCT_ProgEditor   = new OCText();
                AddExtComponent(OCT_ProgEditor, OCT1_NAME);
                m_bNeverShown_OCT1 = true;
            }

            if (ExtCompManager.FindCompInfo(OCT2_NAME) != null)
            {
                OCT_ProgEditor2 = (OCText)ExtCompManager.FindCompInfo(OCT2_NAME).obj;
            }
            else
            {
                OCT_ProgEditor2 = new OCText();
                AddExtComponent(OCT_ProgEditor2, OCT2_NAME);
                m_bNeverShown_OCT2 = true;
            }

            CustomApi.OCT_TxtEditor_First = OCT_ProgEditor;
            CustomApi.OCT_TxtEditor_Second = OCT_ProgEditor2;

            // The point size is scaled by ScreenStretch. For example, a configured size of 12 with
            // a stretch of 1.25 gives a 15 pt font.
            OCT_ProgEditor.Font = new Font(MMIConfig.ProgFontType, MMIConfig.ScrParam_ProgFontSize * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            OCT_ProgEditor.Text = "";
            OCT_ProgEditor.OnSelChanged += new EventHandler(OCT_ProgEditor_OnSelChanged);
            OCT_ProgEditor.TextChanged += new EventHandler(OCT_ProgEditor_TextChanged);
            // The configured back colour is applied only when it differs from black, and the fore
            // colour only when it differs from RGB(51, 204, 102). When the configuration holds
            // those values, the editor keeps its own colours.
            if (MMIConfig.ScrTxtEditorBackColor != Color.FromArgb(0, 0, 0))
            {
                OCT_ProgEditor.BackColor = MMIConfig.ScrTxtEditorBackColor;
            }
            if (MMIConfig.ScrTxtEditorForeColor != Color.FromArgb(51, 204, 102))
            {
                OCT_ProgEditor.ForeColor = MMIConfig.ScrTxtEditorForeColor;
            }
            OCT_ProgEditor.BarColor    = Color.Empty;


            OCT_ProgEditor2.Font = new Font(MMIConfig.ProgFontType, MMIConfig.ScrParam_ProgFontSize * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            OCT_ProgEditor2.Text = "";
            OCT_ProgEditor2.OnSelChanged += new EventHandler(OCT_ProgEditor_OnSelChanged);
            OCT_ProgEditor2.TextChanged += new EventHandler(OCT_ProgEditor_TextChanged);
            if (MMIConfig.ScrTxtEditorBackColor != Color.FromArgb(0, 0, 0))
            {
                OCT_ProgEditor2.BackColor = MMIConfig.ScrTxtEditorBackColor;
            }
            if (MMIConfig.ScrTxtEditorForeColor != Color.FromArgb(51, 204, 102))
            {
                OCT_ProgEditor2.ForeColor = MMIConfig.ScrTxtEditorForeColor;
            }
            // The second editor starts in Online mode. FocusToOCText later puts whichever editor
            // receives focus into Edit mode.
            OCT_ProgEditor2.OpMode     = OCText.EOpMode.Online;

            Controls.Add(OCT_ProgEditor);
            Controls.Add(OCT_ProgEditor2);

            // Runs last, after both editors exist, because it writes colours and keywords into
            // both of them.
            SetKeywordErrModifyColor();
        }

        /// <summary>
        /// Reads KeywordSetting.xml and gives both editors the same error colour, modified-line
        /// colour and keyword colours. When the file is absent, the editors keep their defaults.
        /// </summary>
        private void SetKeywordErrModifyColor()
        {
            string filePath = Paths.Res.RePath("\\Common\\KeywordSetting.xml");
            if (!IO.File.Exists(filePath)) return;

            XmlDocument XmlDoc = new XmlDocument();
            // With the resolver set to null, loading does not fetch external resources that the
            // document refers to.
            XmlDoc.XmlResolver = null;
            XmlDoc.Load(filePath);
            XmlElement XmlRoot = XmlDoc.DocumentElement;
            XmlNode KeyNode;
            KeyNode = XmlRoot.SelectSingleNode("Error/ForeColor");
            if (KeyNode != null)
            {
                OCT_ProgEditor.ErrCodeColor = Format.StringToColor(KeyNode.InnerText);
                OCT_ProgEditor2.ErrCodeColor = Format.StringToColor(KeyNode.InnerText);
            }
            KeyNode = XmlRoot.SelectSingleNode("Modify/BackColor");
            if (KeyNode != null)
            {
                OCT_ProgEditor.ModifyColor = Format.StringToColor(KeyNode.InnerText);
                OCT_ProgEditor2.ModifyColor = Format.StringToColor(KeyNode.InnerText);
            }

            // Each Keyword node needs a ForeColor child, or the node is skipped. Every ID/Item
            // text under it is then added to both editors with that colour and the node's prefix
            // flag.
            XmlNodeList GNodes = XmlRoot.SelectNodes("Keyword");
            for (int i = 0; i < GNodes.Count; i++)
            {
                bool isPrefix = false;
                KeyNode = GNodes[i].SelectSingleNode("ForeColor");
                if (KeyNode != null)
                {
                    Color TextColor = Format.StringToColor(KeyNode.InnerText);

                    KeyNode = GNodes[i].SelectSingleNode("isPrefix");
                    // The comparison ignores case, so "TRUE" and "True" both set the prefix flag.
                    // A missing node or any other text leaves it false.
                    if (KeyNode != null && string.Compare(KeyNode.InnerText, "true", true) == 0)
                        isPrefix = true;

                    XmlNodeList IDNode = GNodes[i].SelectNodes("ID/Item");
                    for (int j = 0; j < IDNode.Count; j++)
                    {
                        OCT_ProgEditor.AddKeyword(IDNode[j].InnerText, isPrefix, TextColor);
                        OCT_ProgEditor2.AddKeyword(IDNode[j].InnerText, isPrefix, TextColor);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the three popups (replace box, canned-cycle menu and cycle input), wires their
        /// events back into this screen, and subscribes to CNC reset. It runs from the constructor,
        /// before InitComponent creates the timers and browsers.
        /// </summary>
        private void CreateScreen()
        {
            //
            // Screen
            //
            ReplaceBox     = new MMI_Replace();
            Scr_Menu       = new Scr_CycleMenu();
            Scr_Menu.SetPopupbase(true);
            Scr_CycleInput = new Scr_CycleInput();
            Scr_CycleInput.SetPopupbase(true);

            ReplaceBox.Visible = false;
            ReplaceBox.SetLayout(ResMap.Lookup("MMI::Program::ReplaceSearch"), ResMap.Lookup("MMI::Program::ReplaceStr"), ResMap.Lookup("MMI::Program::Title"), "", "");
            SIPKeyBoard.Hide();

            Scr_Menu.Location = ReLayout.Point(200, 50);
            Scr_Menu.Size     = ReLayout.Size(400, 300);
            Scr_Menu.DoCycleSelected += new Scr_CycleMenu.DoCycleSelectEventHandler(Scr_Menu_DoCycleSelected);
            Scr_Menu.Visible  = false;

            Scr_CycleInput.Location = ReLayout.Point(30, 20);
            Scr_CycleInput.Size     = ReLayout.Size(740, 420);
            Scr_CycleInput.DoInputOk             += new Scr_CycleInput.DoInputOkEventHandler(Scr_CycleInput_DoInputOk);
            Scr_CycleInput.DoPutHint             += new DoPutHintEventHandler(PutHint);
            Scr_CycleInput.DoBrowserAction       += new DoBrowserActionEventHandler(RaiseBrowserAction);
            Scr_CycleInput.Visible               = false;

            this.ClientSize = ReLayout.Size(794, 415);

            // This subscription exists before tmr_100ms is created, so Cnc_OnResetHappen has to
            // tolerate a null timer.
            CncEvent.CncResetHappen += new System.EventHandler(Cnc_OnResetHappen);

            Controls.Add(ReplaceBox);
            Controls.Add(Scr_Menu);
            Controls.Add(Scr_CycleInput);

            this.Text = "ScrTxtEdit";
            ScreenName = "ScrTxtEditor";
            m_bSeperated = false;
        }
        #endregion

        #region Relayout

        /// <summary>
        /// Shows one editor across the single-text rectangle and hides the other, moving the
        /// matching caption label to the same left and width. Passing 2 selects the second editor,
        /// and any other number selects the first.
        /// </summary>
        private void SetSingleOCTextFull(int nOCTexNo)
        {
            if(nOCTexNo == 2)
            {
                OCT_ProgEditor.Visible = false;
                // A never-shown editor stays hidden even when it is the one selected, although its
                // caption label is still made visible.
                OCT_ProgEditor2.Visible = !m_bNeverShown_OCT2;

                OCB_Program.ComponentProperty["lbl_Text1.Visible"] = "false";
                OCB_Program.ComponentProperty["lbl_Text2.Visible"] = "true";
                OCB_Program.ComponentProperty["lbl_Text2.Left"]    = m_rect_single_OCT.Left.ToString();
                OCB_Program.ComponentProperty["lbl_Text2.Width"]   = m_rect_single_OCT.Width.ToString();

                OCT_ProgEditor2.Location = ReLayout.Point(m_rect_single_OCT.Left, 
                                                          m_rect_single_OCT.Top);

                OCT_ProgEditor2.Size = ReLayout.Size(m_rect_single_OCT.Width,
                                

                                                     m_rect_single_OCT.Height);
            }
            else
            {
                OCT_ProgEditor.Visible = !m_bNeverShown_OCT1;
                OCT_ProgEditor2.Visible = false;

                OCB_Program.ComponentProperty["lbl_Text1.Visible"] = "true";
                OCB_Program.ComponentProperty["lbl_Text2.Visible"] = "false";
                OCB_Program.ComponentProperty["lbl_Text1.Left"] = m_rect_single_OCT.Left.ToString();
                OCB_Program.ComponentProperty["lbl_Text1.Width"] = m_rect_single_OCT.Width.ToString();

                OCT_ProgEditor.Location = ReLayout.Point(m_rect_single_OCT.Left, 
                                                         m_rect_single_OCT.Top);

                OCT_ProgEditor.Size = ReLayout.Size(m_rect_single_OCT.Width,
                    

                                                    m_rect_single_OCT.Height);
            }
        }

        /// <summary>
        /// Places each editor in its own rectangle from ProgramEditor.xml and shows both caption
        /// labels. Either editor still stays hidden if it is flagged as never shown.
        /// </summary>
        private void SetSplitOCText()
        {
            OCT_ProgEditor.Visible = !m_bNeverShown_OCT1;
            OCT_ProgEditor2.Visible = !m_bNeverShown_OCT2;
            OCB_Program.ComponentProperty["lbl_Text1.Visible"] = "true";
            OCB_Program.ComponentProperty["lbl_Text2.Visible"] = "true";

            OCT_ProgEditor.Location = ReLayout.Point(m_rect_seprate_OCT1.Left, 
                                                     m_rect_seprate_OCT1.Top);

            OCT_ProgEditor.Size = ReLayout.Size(m_rect_seprate_OCT1.Width,
                                                
                                                m_rect_seprate_OCT1.Height);

            OCT_ProgEditor2.Location = ReLayout.Point(m_rect_seprate_OCT2.Left, 
                                                      m_rect_seprate_OCT2.Top);

            OCT_ProgEditor2.Size = ReLayout.Size(m_rect_seprate_OCT2.Width,
                                                 
                                                 m_rect_seprate_OCT2.Height);

            OCB_Program.ComponentProperty["lbl_Text1.Left"]     = m_rect_seprate_OCT1.Left.ToString();
            OCB_Program.ComponentProperty["lbl_Text1.Width"]    = m_rect_seprate_OCT1.Width.ToString();
            OCB_Program.ComponentProperty["lbl_Text2.Left"]     = m_rect_seprate_OCT2.Left.ToString();
            OCB_Program.ComponentProperty["lbl_Text2.Width"]    = m_rect_seprate_OCT2.Width.ToString();
        }

        /// <summary>
        /// R register 21 chooses the layout only for a valid multi-group file: 0 splits the view
        /// and 2 shows the second editor alone. Any other value, or a single-group file, shows the
        /// first editor alone.
        /// </summary>
        private void RelayoutText()
        {
            if (m_isValidMultiFile && Cnc.PLC.RRegister[21] == 0)
            {
                SetSplitOCText();
            }
            else if (m_isValidMultiFile && Cnc.PLC.RRegister[21] == 2)
            {
                SetSingleOCTextFull(2);
            }
            else
            {
                SetSingleOCTextFull(1);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            // Any exception in this block, including one from base.OnResize, is caught and
            // discarded, so resizing does not raise an error from here.
            try
            {
                Rectangle ClientRect = GetClientRect();
                if (Scr_Menu != null)
                {
                    // The configured canned-cycle menu rectangle is used when either its width or
                    // its height string is non-empty. X and Y are offsets from the client origin,
                    // so a client at (0, 30) with X "100" and Y "20" gives (100, 50).
                    if (Init.m_CanCycle.m_MenuW.Length != 0 || Init.m_CanCycle.m_MenuH.Length != 0)
                    {
                        Rectangle rect = new Rectangle(ClientRect.X + Utility.FastIntParse(Init.m_CanCycle.m_MenuX),
                                                    ClientRect.Y + Utility.FastIntParse(Init.m_CanCycle.m_MenuY),
                                                    Utility.FastIntParse(Init.m_CanCycle.m_MenuW),
                                                    Utility.FastIntParse(Init.m_CanCycle.m_MenuH));
                        Scr_Menu.RectangleToClient(rect);
                    }
                    else
                    {
                        // The fallback is a 300 × 360 box on the right edge, 40 below the client
                        // top. With a client width of 800 it starts at x = 500.
                        Rectangle rect = new Rectangle(ClientRect.Width - 300, ClientRect.Y + 40, 300, 360);
                        Scr_Menu.RectangleToClient(rect);
                    }
                }

                // The program browser is always sized to the 800 × 470 design size passed through
                // ReLayout, whatever the new window size is.
                if (OCB_Program != null)
                {
                    OCB_Program.Location = ReLayout.Point(0, 0);
                    OCB_Program.Size = ReLayout.Size(800, 470);
                }
                base.OnResize(e);
            }
            catch { }
        }
        #endregion

        #region Other functions
        private void Cnc_OnResetHappen(object sender, EventArgs e)
        {
            if (tmr_100ms == null) return; //Fixe NullReferenceException
            // A reset is acted on only while the screen is shown, which is when the 100 ms timer
            // is on, and when the machine is not busy.
            if (tmr_100ms.Enabled && Machine.Status.isNotBusy)
                OnResetHappen();
        }

        /// <summary>
        /// Recomputes m_isValidFile and m_isValidMultiFile for the given file and stores the
        /// matching axis-group numbers in the two editors' component info. When the file does not
        /// exist, it returns before changing any flag, so the previous values stay in effect.
        /// </summary>
        private void CheckAxesGpNum(string filename)
        {
            if (!IO.File.Exists(filename)) return;
            // The split state is cleared before validation, so a newly shown file starts out in
            // the single-editor state.
            m_bSeperated = false;
            m_isValidFile = NcFile.isFitAxesGpNumber(filename);
            if (!m_isValidFile)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::InvalidFile"));
            }

            // EHMC machines never use the two-editor mode. Other machines use it only with axis
            // groups enabled and a file that fits the axis-group count.
            if (Machine.isEHMC)
                m_isValidMultiFile = false;
            else
                m_isValidMultiFile = Machine.isEnableAxesGroup && m_isValidFile;

            // For a multi-group file the editors get groups 1 and 2. Otherwise both get -1.
            if (m_isValidMultiFile)
            {
                ComApi.ComInfo Info1 = ExtCompManager.FindCompInfo(OCT1_NAME);
                TextWnd.Info qInfo1 = (TextWnd.Info)Info1;
                qInfo1.nAxesGp = 1;

                ComApi.ComInfo Inf2 = ExtCompManager.FindCompInfo(OCT2_NAME);
                TextWnd.Info qInfo2 = (TextWnd.Info)Inf2;
                qInfo2.nAxesGp = 2;
            }
            else
            {
                ComApi.ComInfo Info1 = ExtCompManager.FindCompInfo(OCT1_NAME);
                TextWnd.Info qInfo1 = (TextWnd.Info)Info1;
                qInfo1.nAxesGp = -1;
                ComApi.ComInfo Info2 = ExtCompManager.FindCompInfo(OCT2_NAME);
                TextWnd.Info qInfo2 = (TextWnd.Info)Info2;
                qInfo2.nAxesGp = -1;
            }
        }

        /// <summary>
        /// Polls R21 for multi-group files, refreshes the title labels, extends a pending block
        /// selection to the caret line, runs the teach helper's action check, and publishes which
        /// editor has focus.
        /// </summary>
        private void tmr_100ms_Tick(object sender, EventArgs e)
        {

            if (m_isValidMultiFile)
                ChangeSeperatedStateByR21();

            UpdateProgramTitle();
            if (OCT_CurrentFocus == null) return;

            if (InBlockEdit == 1 && OCT_CurrentFocus.LineNo != PreLineNo)
            {
                BlockEndPos = OCT_CurrentFocus.LineNo;
                // After a swap, BlockStartPos holds the lower line, so later moves are measured
                // from that line rather than from the line where the block began.
                if (BlockEndPos < BlockStartPos)
                {
                    int TempPos = BlockStartPos;
                    BlockStartPos = BlockEndPos;
                    BlockEndPos = TempPos;
                }
                OCT_CurrentFocus.SelectionStart = BlockStartPos * 256;
                OCT_CurrentFocus.SelectionLength = (BlockEndPos - BlockStartPos) * 256;
            }

            // Stored on every tick, so the block check above compares against where the caret was
            // 100 ms earlier.
            PreLineNo = OCT_CurrentFocus.LineNo;
            m_TeachUtil.GetTeachAction();

            // ScreenVar.ScrTxEditorFocus is 2 when the second editor holds focus and 1 in every
            // other case.
            if (OCT_CurrentFocus == OCT_ProgEditor2)
            {
                ScreenVar.ScrTxEditorFocus = 2;
            }
            else
            {
                ScreenVar.ScrTxEditorFocus = 1;
            }
        }
        #region MMI 規格書( HMI-Tx-T- ) Ver <01>
        /// <summary>
        /// Reacts only when C bit 89 changes between ticks. A change to 255 disables the editing
        /// buttons, and any other change re-enables them.
        /// </summary>
        private void tmr_50ms_Tick(object sender, EventArgs e)
        {
            byte C89 = Cnc.PLC.CBit[89];

            try
            {
                if (Pre_C89 != C89)
                {
                    if (C89 == 255)
                    {
                        DisableFunctionButton();
                    }
                    else
                    {
                        EnabledFunctionButton();
                    }
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show("Error: ScrTxtEditor => tmr_50ms_Tick " + ex.Message);
            }
            // The previous value is updated even after an exception, so a transition whose button
            // update failed is not retried on the next tick.
            Pre_C89 = C89;
        }
        #endregion
        /// <summary>
        /// Once a block has been marked (state 2), any later selection change drops the block state
        /// and greys out Cut, Copy and Delete, so they cannot act on a stale selection.
        /// </summary>
        private void OCT_ProgEditor_OnSelChanged(object sender, EventArgs e)
        {
            if (InBlockEdit == 2)
            {
                InBlockEdit = 0;
                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockCut", "false"));
                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockCopy", "false"));
                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockDelete", "false"));
            }
        }

        private void OCT_ProgEditor_TextChanged(object sender, EventArgs e)
        {
            if (!ProgEditable())
            {
            }
        }

        /// <summary>
        /// Reads the code on the current line, looks up its canned-cycle definition, and opens
        /// either the cycle menu (type 1) or the cycle input form (type 2). An empty line just
        /// restores the program function-key menu.
        /// </summary>
        private void EditCycle()
        {

            #region VariableInit

            string retLine = "";
            string GCode = "";
            int Places   = 0;
            int Place    = 0;
            int ii;
            #endregion

            if (OCT_CurrentFocus == null) return;

            // The current line is trimmed before parsing, so leading spaces do not change the
            // positions found below.
            retLine = OCT_CurrentFocus.LineText[OCT_CurrentFocus.LineNo].Trim();
            if (retLine.Length == 0 || retLine == null)
            {
                if (!m_isValidMultiFile)
                    CustomApi.ChangeFenuDependOnType("Program", 0);
                else CustomApi.ChangeFenuDependOnType("MultiProgram", 0);
                return;
            }
            //
            Places   = retLine.IndexOf("G");
            // A G takes precedence over an M anywhere on the line. For "N10 G81 X1.;" the G is at
            // index 4, GCode starts as "G", and retLine becomes "G81 X1.;".
            Place    = retLine.IndexOf("M");

            if (Places >= 0)
            {
                GCode  = retLine.Substring(Places, 1);
                retLine = retLine.Substring(Places);    //new
            }
            else if (Place >= 0)
            {
                GCode  = retLine.Substring(Place, 1);
                retLine = retLine.Substring(Place);
            }
            // If neither letter occurs, GCode starts empty and retLine is left unchanged, so the
            // loop collects the digits after the line's first character instead.
            char[] backward = retLine.ToCharArray();

            // Collects digits, '-' and '.' after the letter and stops at the first other
            // character. In "G81 X1.;" the loop adds '8' and '1', stops at the space, and yields
            // "G81".
            for (ii = 1; ii < retLine.Length; ii++)
            {
                if ((backward[ii] < 48 || backward[ii] > 57) &&
                    (backward[ii] != 45 && backward[ii] != 46)) // 是-和.
                    break;
                else
                    GCode += backward[ii];
            }

            // An empty CycleCodeValue means the code has no canned-cycle definition. The user is
            // told so and nothing else happens.
            CanCycleUtil.CycleInfo CycInfo = Init.m_CanCycle.GetCycleInfo(GCode);
            if (CycInfo.CycleCodeValue.Length == 0)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::CannedCycle::GCodeNotDefine"), ResMap.Lookup("MMI::CannedCycle::InputTitle"));
                return;
            }
            // Type 1 opens the cycle menu rooted at the definition's FenuName, with the FenuSpace
            // function keys shown.
            if (CycInfo.CodeType == 1)
            {
                Scr_Menu.SetRootFenu(CycInfo.FenuName);
                RaiseChangeFenu(this, new HintEventArgs("FenuSpace"));
                SwitchScreen(Scr_Menu, false);
            }

            // Type 2 requires the cycle definition file to exist. The current raw line is passed
            // to the input form so that it can prefill the cycle's values.
            if (CycInfo.CodeType == 2)
            {
                if (!IO.File.Exists(CycInfo.CycleFileName))
                {
                    ShowMessageBox.Show(CycInfo.CycleFileName + ResMap.Lookup("MMI::CannedCycle::FileNotExist"), ResMap.Lookup("MMI::CannedCycle::InputTitle"));
                    if (!m_isValidMultiFile)
                        CustomApi.ChangeFenuDependOnType("Program", 0);
                    else CustomApi.ChangeFenuDependOnType("MultiProgram", 0);
                    return;
                }
                Scr_CycleInput.ShowCycleInput(CycInfo.CycleCodeValue, OCT_CurrentFocus.LineText[OCT_CurrentFocus.LineNo]);
                if (!m_isValidMultiFile)
                    RaiseChangeFenu(this, new HintEventArgs("CycleInputOk"));
                else RaiseChangeFenu(this, new HintEventArgs("CycleInputOk2"));
                SwitchScreen(Scr_CycleInput, false);
            }
        }

        /// <summary>
        /// Receives the finished block from the cycle input form. In InsertMode 1 the block becomes
        /// a new line after the current one; in every other mode it overwrites the current line.
        /// </summary>
        private void Scr_CycleInput_DoInputOk(object sender, string BlockString)
        {
            if (InsertMode == 1)
            {// insert block
                InsertLine("\r" + BlockString);
            }
            else
            {
                ReplaceLine(BlockString);
            }
            FocusToOCText();
        }

        /// <summary>
        /// Handles a selection from the cycle menu. The value is upper-cased, and then SHOW:: and
        /// INSERT:: are tested independently, so a value containing both markers runs both
        /// branches.
        /// </summary>
        public void Scr_Menu_DoCycleSelected(object sender, string ActionValue)
        {
            if (ActionValue == null) return;
            ActionValue = ActionValue.ToUpper();
            if (OCT_CurrentFocus == null) return;

            //Process <Show> attribute.
            if (ActionValue.IndexOf("SHOW::") != -1)
            {
                if (!m_isValidMultiFile)
                    RaiseChangeFenu(this, new HintEventArgs("CycleInputOk"));
                else RaiseChangeFenu(this, new HintEventArgs("CycleInputOk2"));
                // Everything after the last "::" is kept. For example, "SHOW::ABC" opens the input
                // form with "ABC".
                string showAttrValue = ActionValue.Substring(ActionValue.LastIndexOf("::") + 2);
                SwitchScreen(Scr_CycleInput, true);
                Scr_CycleInput.ShowCycleInput(showAttrValue,"");
            }

            //Process <Insert> attribute.
            if (ActionValue.IndexOf("INSERT::") != -1)
            {
                // The text after the last "::" gets a trailing ';'. For example, "insert::g00 x0"
                // arrives upper-cased and is written as "G00 X0;", either as a new line or over
                // the current one depending on InsertMode.
                string insertAttrValue = ActionValue.Substring(ActionValue.LastIndexOf("::") + 2);
                if (InsertMode == 1)
                {// insert block
                    InsertLine("\r" + insertAttrValue + ";");
                }
                else
                {
                    ReplaceLine(insertAttrValue + ";");
                }

                // After inserting, the menu is closed and ActivePanel cleared before focus
                // returns, so keys go to the editor again.
                setScreenHide(Scr_Menu);
                ActivePanel = null;
                FocusToOCText();
                if (!m_isValidMultiFile)
                    CustomApi.ChangeFenuDependOnType("Program", 0);
                else CustomApi.ChangeFenuDependOnType("MultiProgram", 0);
            }
        }

        #endregion

        #region Functions-Programmer

        private void PutHint(object sender, HintEventArgs e)
        {
            RaisePutHint(this, e);
        }

        private void ShowHelp(object sender, CncHelpEventArgs e)
        {
            RaiseShowHelp(this, e);
        }

        /// <summary>
        /// Takes a one-based line number. Entering 10 sets LineNo to 9.
        /// </summary>
        private void GotoLine(int LineNo)
        {
            if (OCT_CurrentFocus == null) return;
            // The line is set while the editor is in Online mode, and Edit mode is restored
            // afterwards.
            OCT_CurrentFocus.OpMode     = OCText.EOpMode.Online;
            OCT_CurrentFocus.LineNo     = LineNo - 1;
            OCT_CurrentFocus.OpMode     = OCText.EOpMode.Edit;
        }

        /// <summary>
        /// Overwrites the whole current line without touching its line break. The caret first moves
        /// back by Col to the line start, then the selection spans the line's text length.
        /// </summary>
        private void ReplaceLine(string LineData)
        {
            if (OCT_CurrentFocus == null) return;
            // For example, with the caret at position 260 and Col 4, the selection starts at 256.
            OCT_CurrentFocus.SelectionStart  = OCT_CurrentFocus.SelectionStart - OCT_CurrentFocus.Col;
            OCT_CurrentFocus.SelectionLength = OCT_CurrentFocus.LineText[OCT_CurrentFocus.LineNo].Length;
            OCT_CurrentFocus.SelectionText   = LineData;
            // After the replacement, the caret is moved back by Col again, which leaves it at the
            // start of the edited line.
            OCT_CurrentFocus.SelectionStart  = OCT_CurrentFocus.SelectionStart - OCT_CurrentFocus.Col;
            OCT_CurrentFocus.Focus();
        }

        /// <summary>
        /// Inserts LineData at the end of the current line. Callers pass text beginning with "\r",
        /// so the result appears as a new line below the caret line.
        /// </summary>
        private void InsertLine(string LineData)
        {
            try
            {
                if (OCT_CurrentFocus == null) return;
                // For example, with position 260, Col 4 and a current line of 10 characters, the
                // insertion point is 256 + 10 = 266.
                OCT_CurrentFocus.SelectionStart = OCT_CurrentFocus.SelectionStart - OCT_CurrentFocus.Col +
                                                  OCT_CurrentFocus.LineText[OCT_CurrentFocus.LineNo].Length;
                OCT_CurrentFocus.SelectionText  = LineData;
                OCT_CurrentFocus.SelectionStart = OCT_CurrentFocus.SelectionStart - OCT_CurrentFocus.Col;
                OCT_CurrentFocus.Focus();
            }
            catch (System.Exception ecep)
            {
                ShowMessageBox.Show(ecep.Message);
            }
        }

        /// <summary>
        /// Removes the caret line by selecting from its start and replacing the selection with
        /// nothing.
        /// </summary>
        private void DeleteLine()
        {
            int PrevLines;
            if (OCT_CurrentFocus == null) return;
            PrevLines = OCT_CurrentFocus.LineCount;

            // The selection starts at the line start, which is found by subtracting Col from the
            // caret position.
            OCT_CurrentFocus.SelectionStart = OCT_CurrentFocus.SelectionStart - OCT_CurrentFocus.Col;

                OCT_CurrentFocus.SelectionLength = 256;
            // A selection of 256 positions covers the line and its break. The last line, where
            // LineNo + 1 equals LineCount (for example LineNo 4 of 5), uses 255.
            if (OCT_CurrentFocus.LineCount == OCT_CurrentFocus.LineNo + 1)
                OCT_CurrentFocus.SelectionLength = 255;
            else
                OCT_CurrentFocus.SelectionLength = 256;

            OCT_CurrentFocus.SelectionText = "";

            // If the line count did not change, the line was only emptied. A synthetic Backspace
            // then removes the remaining empty line.
            if (PrevLines == OCT_CurrentFocus.LineCount)
            {
                // 0x08 is the Backspace virtual-key code. The flags 0x01 and 0x03 send the press
                // and then the release.
                WinApi.keybd_event(0x08, 69, 0x01, 0x00);
                WinApi.keybd_event(0x08, 69, 0x03, 0x00);  
            }
            OCT_CurrentFocus.Focus();
        }

        /// <summary>
        /// Searches the focused editor from the caret to the end of the text and returns the
        /// editor's Find result. It returns -1 when nothing matches or no editor is focused.
        /// </summary>
        private int TextSearch(string SearchData)
        {
            if (OCT_CurrentFocus == null) return -1;
            int RetVal = OCT_CurrentFocus.Find(SearchData, OCT_CurrentFocus.SelectionStart, Int32.MaxValue);
            return RetVal;
        }

        /// <summary>
        /// Replaces only a non-empty selection, which normally means the match left by the last
        /// successful find. With nothing selected it does nothing.
        /// </summary>
        private void TextReplace(string ReplaceData)
        {
            if (OCT_CurrentFocus == null) return;
            OCT_CurrentFocus.Focus();
            if (OCT_CurrentFocus.SelectionText.Length != 0)
            {
                OCT_CurrentFocus.SelectionText = ReplaceData;
            }
        }

        #endregion

        #region Teach functions

        /// <summary>
        /// Forwards teach data to the teach helper, which writes into the editor given to it in
        /// ShowTeachInfoPanel.
        /// </summary>
        public void PutDataInTeachMode(string data)
        {
            m_TeachUtil.PutData(data);
        }

        /// <summary>
        /// Shows the teach coordinate panel over the right third of the screen, loads
        /// TeachCoord.xml into it, labels the arc axes from the active plane, and hands the panel
        /// and first editor to the teach helper.
        /// </summary>
        public void ShowTeachInfoPanel()
        {

			if (OCB_TeachCoord != null)
			{
				OCB_TeachCoord.Visible = true;
				OCB_TeachCoord.BringToFront();

				OCB_TeachCoord.UpdateCoordData(true);
				OCB_TeachCoord.RefreshEnabled = true;

				Rectangle ClientRect = GetClientRect();
				// For example, with a client width of 800 and a stretch of 1, the panel starts at
				// 533 − 50 = 483 and is 266 + 50 = 316 wide.
				OCB_TeachCoord.Location = new Point(ClientRect.Width * 2 / 3 - (int)(50 * MMIConfig.ScreenStretch), ClientRect.Y);
				OCB_TeachCoord.Size = new Size(ClientRect.Width / 3 + (int)(50 * MMIConfig.ScreenStretch), ClientRect.Height);

				OCB_TeachCoord.LoadPage_OB_Extension(Paths.Res.RePath("\\Common\\AppData\\TeachCoord.xml"), true);

				// A state value of 18 labels the arc axes X and Z, and 19 labels them Y and Z.
				// Every other value, 17 included, labels them X and Y and stores 17 as the arc
				// plane.
				switch (Cnc.State[72])
				{
					case 18:

						OCB_TeachCoord.ComponentProperty["Lab_ArcFirstAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::XAxis");
						OCB_TeachCoord.ComponentProperty["Lab_ArcSecondAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::ZAxis");
						m_TeachUtil.m_ArcPlane = 18;
						break;

					case 19:

						OCB_TeachCoord.ComponentProperty["Lab_ArcFirstAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::YAxis");
						OCB_TeachCoord.ComponentProperty["Lab_ArcSecondAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::ZAxis");
						m_TeachUtil.m_ArcPlane = 19;
						break;

					case 17:
					default:

						OCB_TeachCoord.ComponentProperty["Lab_ArcFirstAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::XAxis");
						OCB_TeachCoord.ComponentProperty["Lab_ArcSecondAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::YAxis");
						m_TeachUtil.m_ArcPlane = 17;
						break;
				}

				OCB_TeachCoord.Update();

				// The teach helper always receives the first editor, whichever editor currently
				// has focus.
				m_TeachUtil.SetScreenComponent(this.OCT_ProgEditor, OCB_TeachCoord);
			}

		}
		#endregion

        #region Seperate

        /// <summary>
        /// Exposes m_bSeperated to other screens. It is true while both editors are shown side by
        /// side.
        /// </summary>
        public bool Seperated
        {
            get
            {
                return m_bSeperated;
            }
        }

        #endregion Seperate

        #region Fenu Actions

        /// <summary>
        /// Maps action names to handlers. Several names share one handler, for example
        /// ShowMenuEdit, ShowBlockMenu and ShowCopyPasteMenu. The teach actions call the teach
        /// helper directly.
        /// </summary>
        private void InitFenuActionDic()
        {
            AddAction("ShowMenuProgram", new DoActionHandler(DoShowMenuProgram));
            AddAction("BackMenuProgram", new DoActionHandler(DoShowMenuProgram));
            AddAction("DoInsertCycle", new DoActionHandler(DoInsertCycle));
            AddAction("DoDeleteLine", new DoActionHandler(DoDeleteLine));
            AddAction("DoEditCycle", new DoActionHandler(DoEditCycle));
            AddAction("ShowMenuEdit", new DoActionHandler(ShowBlockMenu));
            AddAction("ExitBlockEdit", new DoActionHandler(ExitBlockEdit));
            AddAction("ShowMenuFind", new DoActionHandler(ShowMenuFind));
            AddAction("ExitProgramFind", new DoActionHandler(DoCancelFind));
            AddAction("DoFindNext", new DoActionHandler(DoFindNext));
            AddAction("DoCancelFind", new DoActionHandler(DoCancelFind));
            AddAction("ShowMenuReplace", new DoActionHandler(ShowMenuReplace));
            AddAction("DoReplaceFindNext", new DoActionHandler(DoReplaceFindNext));
            AddAction("DoReplace", new DoActionHandler(DoReplace));
            AddAction("DoReplaceAll", new DoActionHandler(DoReplaceAll));
            AddAction("DoCancelReplace", new DoActionHandler(DoCancelReplace));
            AddAction("DoGotoLine", new DoActionHandler(DoGotoLine));
            AddAction("DoCopy", new DoActionHandler(DoCopy));
            AddAction("DoInsertLine", new DoActionHandler(DoInsertLine));
            AddAction("ShowBlockMenu", new DoActionHandler(ShowBlockMenu));
            AddAction("DoBlockStart", new DoActionHandler(DoBlockStart));
            AddAction("DoBlockEnd", new DoActionHandler(DoBlockEnd));
            AddAction("DoBlockCut", new DoActionHandler(DoBlockCut));
            AddAction("DoBlockCopy", new DoActionHandler(DoBlockCopy));
            AddAction("DoBlockPaste", new DoActionHandler(DoBlockPaste));
            AddAction("ShowCopyPasteMenu", new DoActionHandler(ShowBlockMenu));
            AddAction("DoKCut", new DoActionHandler(DoKCut));
            AddAction("DoKCopy", new DoActionHandler(DoKCopy));
            AddAction("DoKPaste", new DoActionHandler(DoKPaste));
            AddAction("DoKUndo", new DoActionHandler(DoKUndo));
            AddAction("DoKSelAll", new DoActionHandler(DoKSelAll));
            AddAction("ShowMenuTeach", new DoActionHandler(ShowMenuTeach));
            AddAction("ExitProgramTeach", new DoActionHandler(ExitProgramTeach));
            AddAction("DoRapidTeach", new DoActionHandler(m_TeachUtil.PutRapid));
            AddAction("DoLineCutTeach", new DoActionHandler(m_TeachUtil.PutLine));
            AddAction("DoArcCutTeach", new DoActionHandler(m_TeachUtil.PutArc));
            AddAction("DoArcCancel", new DoActionHandler(DoArcCancel));
            AddAction("DoCoordSwitch", new DoActionHandler(OCB_TeachCoord_CoordBoxPageDown));
            AddAction("DoPointTeach", new DoActionHandler(m_TeachUtil.PutPoint));
            AddAction("DoTeachDeleteLine", new DoActionHandler(DoDeleteLine));
            AddAction("ChangeMenuProgram", new DoActionHandler(ChangeMenuProgram));
            AddAction("ChangeProgramScreen", new DoActionHandler(ChangeProgramScreen));
            AddAction("ScrCanCycleDoInputOk", new DoActionHandler(DoInputOk));
            AddAction("ExitCycleInput", new DoActionHandler(ExitCycleInput));
            AddAction("ExitFenuSpace", new DoActionHandler(ExitFenuSpace));
            AddAction("AssignEditFileToMainProg", new DoActionHandler(AssignEditFileToMainProg));
            AddAction("AssignMainProgToEditFile", new DoActionHandler(AssignMainProgToEditFile));
            AddAction("BackMenuProgramNext", new DoActionHandler(BackMenuProgramNext));
            AddAction("DoSaveFile", new DoActionHandler(DoSaveFile));
        }

        /// <summary>
        /// Returns to the program view and restores the Program or MultiProgram function keys,
        /// depending on whether the file is multi-group.
        /// </summary>
        private void DoShowMenuProgram(object sender, EventArgs e)
        {
            ShowMenuProgram(sender, e);
            if (!m_isValidMultiFile)
                CustomApi.ChangeFenuDependOnType("Program", 0);
            else CustomApi.ChangeFenuDependOnType("MultiProgram", 0);
        }

        /// <summary>
        /// Does the same but selects the next page of the program function keys.
        /// </summary>
        private void BackMenuProgramNext(object sender, EventArgs e)
        {
            ShowMenuProgram(sender, e);
            if (!m_isValidMultiFile)
                CustomApi.ChangeFenuDependOnType("ProgramNext", 0);
            else CustomApi.ChangeFenuDependOnType("MultiProgramNext", 0);
        }

        /// <summary>
        /// Closes any popup, sets the editor modes, lays out the editors from R21, and reports a
        /// pending load error. Exceptions become a message box, and focus goes back to an editor in
        /// either case.
        /// </summary>
        private void ShowMenuProgram(object sender, EventArgs e)
        {
            RaiseSwitchScreen(this, false);
            try
            {
                setActivePanelHide();
                if (IO.File.Exists(Paths.CncDir.NC + "\\" + Cnc.EditProgramName))
                {
                    // The first editor is put into Edit mode but read-only, and ScreenKeyDown
                    // makes it editable again on the next editing key that passes the permission
                    // checks.
                    OCT_ProgEditor.OpMode = OCText.EOpMode.Edit;
                    OCT_ProgEditor.isEditable = false;
                    OCT_ProgEditor2.OpMode = OCText.EOpMode.Online;
                    // In split view with R21 at 2, the second editor is also made read-only.
                    if (m_bSeperated && Cnc.PLC.RRegister[21] == 2)
                        OCT_ProgEditor2.isEditable = false;
                }
                RelayoutText();
                // The stored load error appears only when CheckNCFileValid returns 0 for the
                // current program. The flag is not cleared here, so the message can appear again
                // on later visits.
                if (m_FileLoadErr && NcFile.CheckNCFileValid(Cnc.State.CurrentProgram) == 0)
                {
                    ShowMessageBox.Show(m_LoadErrString, ResMap.Lookup("MMI::Program::Title"));
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(ex.Message, ResMap.Lookup("MMI::Program::Title"));
            }
            FocusToOCText();
        }

        /// <summary>
        /// Opens the canned-cycle menu at its root with InsertMode 1, so the chosen cycle is added
        /// as a new line instead of overwriting the current one.
        /// </summary>
        private void DoInsertCycle(object sender, EventArgs e)
        {
            if (!ProgEditable()) return;
            CustomApi.Fbr_FunctionKey.LinkTo("FenuSpace");
            InsertMode = 1;
            Scr_Menu.InitComponent();
            Scr_Menu.SetRootFenu("CanCycleMain");
            SwitchScreen(Scr_Menu, false);
        }

        /// <summary>
        /// Deletes the current line only after a Yes in the confirmation dialog. Focus returns to
        /// the editor whatever the answer.
        /// </summary>
        private void DoDeleteLine(object sender, EventArgs e)
        {
            if (!ProgEditable()) return;
            if (ShowMessageBox.Show(ResMap.Lookup("MMI::Program::DelLine"), ResMap.Lookup("MMI::Program::Title"), buttons) == DialogResult.Yes)
            {
                DeleteLine();
            }
            FocusToOCText();
        }

        /// <summary>
        /// InsertMode 3 makes the completed cycle input replace the line it was read from.
        /// </summary>
        private void DoEditCycle(object sender, EventArgs e)
        {
            if (!ProgEditable()) return;
            InsertMode = 3;
            EditCycle();
        }

        private void ShowBlockMenu(object sender, EventArgs e)
        {
            InEditSubMenu = 1;
            FocusToOCText();
        }

        /// <summary>
        /// Leaves block editing, sets the Paste button from whether ClipText holds text, saves the
        /// file through browser actions, and records its write time. The selection is then
        /// collapsed.
        /// </summary>
        private void ExitBlockEdit(object sender, EventArgs e)
        {
            if (!ProgEditable()) return;
            if (OCT_CurrentFocus == null) return;

            InEditSubMenu = 0;
            InBlockEdit = 0;
            // With no clipboard text, every block button is greyed out and PasteMode resets. With
            // text, only Paste is re-enabled, so the clipboard survives leaving the menu.
            if (ClipText.Length == 0)
            {
                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockEnd", "false"));
                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockCut", "false"));
                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockCopy", "false"));
                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockPaste", "false"));
                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockDelete", "false"));
                PasteMode = 0;
            }
            else
            {
                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockPaste", "true"));
            }

            try
            {
                // The save runs only when an edit program name is set and its file exists in the
                // NC directory.
                if (Cnc.EditProgramName.Length != 0 && IO.File.Exists(Paths.CncDir.NC + "\\" + Cnc.EditProgramName))
                {
                    if (m_isValidMultiFile)
                    {
                        RaiseBrowserAction(this, new ActionEventArgs("COMP_OCTSAVE_ScrProgramEditor_Txt1"));
                        RaiseBrowserAction(this, new ActionEventArgs("COMP_OCTSAVE_ScrProgramEditor_Txt2"));
                        // After both sections are saved, the start line of the "$2" group is read
                        // again from the file so that it matches the saved text.
                        Machine.AxesGroup.AutoProg2StartLineNo = NcFile.GetAxisGroupStartLineNo(Paths.CncDir.NC + "\\" + Cnc.EditProgramName, "$2");
                    }
                    else
                    {
                        RaiseBrowserAction(this, new ActionEventArgs("COMP_OCTSAVE_OCText"));
                    }
                    m_LastWriteTime = IO.File.GetLastWriteTime(Paths.CncDir.NC + "\\" + Cnc.EditProgramName);
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(ex.Message, ResMap.Lookup("MMI::Program::Title"));
                OCT_CurrentFocus.Focus();
            }
            // Runs after the try block, so the selection is cleared even when saving failed.
            OCT_CurrentFocus.SelectionLength = 0;
        }

        /// <summary>
        /// Opens the find box next to whichever editor has focus and makes it the active popup, so
        /// keys go to the box.
        /// </summary>
        private void ShowMenuFind(object sender, EventArgs e)
        {
            SetReplaceBoxPosition();
            ReplaceBox.ShowFindBox();
            ActivePanel = ReplaceBox;
        }

        /// <summary>
        /// Closes the find or replace box and collapses any match to a caret placed right after it.
        /// </summary>
        private void DoCancelFind(object sender, EventArgs e)
        {
            ReplaceBox.Visible = false;
            ReplaceBox.SendToBack();
            ActivePanel = null;
            SIPKeyBoard.Hide();
            if (OCT_CurrentFocus == null) return;
            // For example, a match at 100 of length 3 leaves the caret at 103.
            OCT_CurrentFocus.SelectionStart += OCT_CurrentFocus.SelectionLength;
            OCT_CurrentFocus.SelectionLength = 0;
            OCT_CurrentFocus.Focus();
        }

        /// <summary>
        /// Finds the next occurrence of the trimmed find text from the caret. When it reaches the
        /// end, it offers to restart from the top.
        /// </summary>
        private void DoFindNext(object sender, EventArgs e)
        {
            if (OCT_CurrentFocus == null) return;
            FindString = ReplaceBox.FindInput.Trim();
            OCT_CurrentFocus.Focus();
            // When a match is already selected, the caret first skips past it by the find text's
            // length, so the same match is not found again.
            if (OCT_CurrentFocus.SelectionText.Length != 0)
            {
                OCT_CurrentFocus.SelectionStart = OCT_CurrentFocus.SelectionStart + FindString.Length;
            }
            if (FindString.Length != 0)
            {
                // A -1 result means no match between the caret and the end of the text.
                if (TextSearch(FindString) == -1)
                {
                    if (ShowMessageBox.Show(ResMap.Lookup("MMI::Program::Research"), ResMap.Lookup("MMI::Program::SearchTitle1"), MMI_MessageBox.InputButton.YesNo) == DialogResult.Yes)
                    {
                        // On Yes, the search restarts from position 0 by calling itself. If the
                        // text is still not found, the same question is asked again.
                        OCT_CurrentFocus.SelectionStart = 0;
                        OCT_CurrentFocus.SelectionLength = 0;
                        DoFindNext(this, e);
                    }
                    else
                    {
                        RaiseChangeFenu(this, new HintEventArgs(".."));
                        // On No, the caret moves to the end of the text and the method returns
                        // without reselecting the find box.
                        OCT_CurrentFocus.SelectionStart = Int32.MaxValue;
                        OCT_CurrentFocus.SelectionLength = 0;
                        return;
                    }
                }
            }
            else
            {
                // An empty find text reports not found without searching.
                ShowMessageBox.Show(ResMap.Lookup("MMI::Program::SearchNotFound"), ResMap.Lookup("MMI::Program::Title"));
            }
            ReplaceBox.SetFindBoxSelected();
        }

        private void ShowMenuReplace(object sender, EventArgs e)
        {
            SetReplaceBoxPosition();
            ReplaceBox.ShowReplaceBox();
            ActivePanel = ReplaceBox;
        }

        private void DoReplaceFindNext(object sender, EventArgs e)
        {
            DoFindNext(sender, e);
        }

        /// <summary>
        /// Replaces the current match, if one is selected, and moves on to the next one. This uses
        /// the same wrap-around prompt as DoFindNext.
        /// </summary>
        private void DoReplace(object sender, EventArgs e)
        {
            if (!ProgEditable()) return;
            ReplaceString = ReplaceBox.ReplaceInput.Trim();
            TextReplace(ReplaceString);
            DoFindNext(sender, e);
        }

        /// <summary>
        /// Replaces every occurrence from the top of the text. It reports whether at least one
        /// replacement happened, and an empty find text reports not found.
        /// </summary>
        private void DoReplaceAll(object sender, EventArgs e)
        {
            if (!ProgEditable()) return;
            if (OCT_CurrentFocus == null) return;

            FindString = ReplaceBox.FindInput.Trim();
            ReplaceString = ReplaceBox.ReplaceInput.Trim();
            OCT_CurrentFocus.Focus();
            // The search always starts at position 0, whatever the caret position.
            OCT_CurrentFocus.SelectionStart = 0;
            if (FindString.Length != 0)
            {
                bool isReplaced = false;
                // Each pass finds the next match from the caret and replaces it.
                while (TextSearch(FindString) != -1)
                {
                    isReplaced = true;
                    TextReplace(ReplaceString);
                    // If a selection remains after the replacement, the caret skips ahead by the
                    // find text's length before the next search.
                    if (OCT_CurrentFocus.SelectionText.Length != 0)
                    {
                        OCT_CurrentFocus.SelectionStart = OCT_CurrentFocus.SelectionStart + FindString.Length;
                    }
                }
                if (isReplaced)
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Program::ReplaceOk"), ResMap.Lookup("MMI::Program::SearchTitle1"));
                else
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Program::SearchNotFound"), ResMap.Lookup("MMI::Program::SearchTitle1"));
            }
            else
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Program::SearchNotFound"), ResMap.Lookup("MMI::Program::SearchTitle1"));
            }
            ReplaceBox.SetFindBoxSelected();
        }

        private void DoCancelReplace(object sender, EventArgs e)
        {
            DoCancelFind(sender, e);
            SIPKeyBoard.Hide();
        }

        /// <summary>
        /// Asks for a line number and jumps there. Cancel leaves the caret where it was.
        /// </summary>
        private void DoGotoLine(object sender, EventArgs e)
        {
            int LineNo = 0;
            if (OCT_CurrentFocus == null) return;

            if (InputBox.Show(ResMap.Lookup("MMI::Program::SearchLine"), ResMap.Lookup("MMI::Program::Title"), "") == DialogResult.OK)
            {
                if (Utility.isPositiveInt(InputBox.InputValue))
                {
                    LineNo = Utility.IntParse(InputBox.InputValue);
                    GotoLine(LineNo);
                }
                else
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Program::LineIncorrect"), ResMap.Lookup("MMI::Program::Title"));
                    // Invalid input shows an error and asks again by calling this method, so the
                    // prompt repeats until valid input or Cancel.
                    DoGotoLine(this, e);
                    return;
                }
            }
            OCT_CurrentFocus.Focus();
        }

        /// <summary>
        /// Duplicates the current line as a new line directly below it.
        /// </summary>
        private void DoCopy(object sender, EventArgs e)
        {
            if (!ProgEditable()) return;
            if (OCT_CurrentFocus == null) return;
            InsertLine("\r" + OCT_CurrentFocus.LineText[OCT_CurrentFocus.LineNo]);
        }

        /// <summary>
        /// Adds an empty line below the caret line.
        /// </summary>
        private void DoInsertLine(object sender, EventArgs e)
        {
            if (!ProgEditable()) return;
            InsertLine("\r");
        }

        /// <summary>
        /// Records the caret line as the block start and enables Block End. The 100 ms tick then
        /// stretches the selection as the caret moves.
        /// </summary>
        private void DoBlockStart(object sender, EventArgs e)
        {
            if (!ProgEditable()) return;
            if (OCT_CurrentFocus == null) return;

            InBlockEdit = 1;
            BlockStartPos = OCT_CurrentFocus.LineNo;
            RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockEnd", "true"));
            OCT_CurrentFocus.Focus();
        }

        /// <summary>
        /// Fixes the block at the caret line, selects it, and enables Cut, Copy and Delete while
        /// disabling Paste. It does nothing unless a block was started.
        /// </summary>
        private void DoBlockEnd(object sender, EventArgs e)
        {
            if (OCT_CurrentFocus == null) return;

            if (InBlockEdit == 1)
            {
                BlockEndPos = OCT_CurrentFocus.LineNo;
                OCT_CurrentFocus.SelectionStart = BlockStartPos * 256;
                OCT_CurrentFocus.SelectionLength = (BlockEndPos - BlockStartPos) * 256;
                // The selection is set before the state becomes 2, so any selection-change event
                // raised by these assignments still sees state 1 and does not cancel the block.
                InBlockEdit = 2;
                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockEnd", "false"));
                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockCut", "true"));
                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockCopy", "true"));
                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockPaste", "false"));
                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockDelete", "true"));
            }
            OCT_CurrentFocus.Focus();
        }

        /// <summary>
        /// Moves the selected text to ClipText and removes it from the editor, provided the
        /// selection has between 1 and 32767 characters.
        /// </summary>
        private void DoBlockCut(object sender, EventArgs e)
        {
            if (OCT_CurrentFocus == null) return;

            if (OCT_CurrentFocus.SelectionLength > 0)
            {
                // Selections longer than 32767 characters are refused with a size error and left
                // untouched.
                if (OCT_CurrentFocus.SelectionLength > 32767)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Program::BlockCutSizeError"), ResMap.Lookup("MMI::Program::SearchTitle1"));
                }
                else
                {
                    ClipText = OCT_CurrentFocus.SelectionText;
                    OCT_CurrentFocus.SelectionText = "";
                    InBlockEdit = 0;
                    // PasteMode 1 marks a cut, so the text can be pasted only once.
                    PasteMode = 1;
                    RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockPaste", "true"));
                    RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockCopy", "false"));
                    RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockDelete", "false"));
                }
            }
            OCT_CurrentFocus.Focus();
        }

        /// <summary>
        /// Copies the selection into ClipText under the same 32767-character limit and leaves the
        /// text in place.
        /// </summary>
        private void DoBlockCopy(object sender, EventArgs e)
        {
            if (OCT_CurrentFocus == null) return;

            if (OCT_CurrentFocus.SelectionLength > 0)
            {
                if (OCT_CurrentFocus.SelectionLength > 32767)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Program::BlockCopySizeError"), ResMap.Lookup("MMI::Program::SearchTitle1"));
                }
                else
                {
                    ClipText = OCT_CurrentFocus.SelectionText;
                    // PasteMode 2 marks a copy, so the same text can be pasted repeatedly.
                    PasteMode = 2;
                    RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockPaste", "true"));
                    RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockCut", "false"));
                    RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockCopy", "false"));
                }
            }
            OCT_CurrentFocus.Focus();
        }

        /// <summary>
        /// Replaces the current selection, or inserts at the caret, with ClipText. It does nothing
        /// until a cut or copy has set PasteMode.
        /// </summary>
        private void DoBlockPaste(object sender, EventArgs e)
        {
            if (OCT_CurrentFocus == null) return;

            if (PasteMode > 0)
            {
                // The size check applies to the selection being replaced, not to the clipboard
                // text.
                if (OCT_CurrentFocus.SelectionLength > 32767)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Program::BlockPasteSizeError"), ResMap.Lookup("MMI::Program::SearchTitle1"));
                }
                else
                {
                    OCT_CurrentFocus.SelectionText = ClipText;
                    // After a cut is pasted once, the clipboard is cleared and Paste is disabled.
                    // A copy keeps both.
                    if (PasteMode == 1)
                    {
                        ClipText = "";
                        RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockPaste", "false"));
                    }
                }
            }
            OCT_CurrentFocus.Focus();
        }

        private void DoKCut(object sender, EventArgs e)
        {
            SendEditorHotKey(Keys.X);
        }

        private void DoKCopy(object sender, EventArgs e)
        {
            SendEditorHotKey(Keys.C);
        }

        private void DoKPaste(object sender, EventArgs e)
        {
            SendEditorHotKey(Keys.V);
        }

        private void DoKUndo(object sender, EventArgs e)
        {
            SendEditorHotKey(Keys.Z);
        }

        private void DoKSelAll(object sender, EventArgs e)
        {
            SendEditorHotKey(Keys.A);
        }

        // Simulate Ctrl + key on the editor.
        private void SendEditorHotKey(Keys key)
        {
            // Sends Ctrl (virtual key 17) down, then the key down and up, then Ctrl up. This order
            // makes the focused editor see a Ctrl+key combination, and flag 1 marks a press while
            // flag 3 marks a release.
            WinApi.keybd_event(17, 69, 1, 0);
            WinApi.keybd_event((int)key, 69, 1, 0);
            WinApi.keybd_event((int)key, 69, 3, 0);
            WinApi.keybd_event(17, 69, 3, 0);
            FocusToOCText();
        }

        /// <summary>
        /// Opens the teach panel. Arc Cancel is enabled only while the teach helper is in arc input
        /// mode, and Coordinate Switch only when more than five axes are supported.
        /// </summary>
        private void ShowMenuTeach(object sender, EventArgs e)
        {
            ShowTeachInfoPanel();
            CustomApi.Fbr_FunctionKey.Button["TeachArcCancel"].Enabled = m_TeachUtil.ArcInputMode;
            CustomApi.Fbr_FunctionKey.Button["TeachCoordSwitch"].Enabled = Machine.Axis.SupportAxesID.Count > 5;
        }

        /// <summary>
        /// Hides the teach panel. Its coordinate refresh stays on until On_Hide turns it off.
        /// </summary>
        private void ExitProgramTeach(object sender, EventArgs e)
        {
            OCB_TeachCoord.Visible = false;
            OCB_TeachCoord.SendToBack();
        }

        private void DoArcCancel(object sender, EventArgs e)
        {
            m_TeachUtil.CancelArcMiddle();
        }

        private void OCB_TeachCoord_CoordBoxPageDown(object sender, EventArgs e)
        {
            if (OCB_TeachCoord != null)
                OCB_TeachCoord.CoordBoxPageDown();
        }

        private void ChangeMenuProgram(object sender, EventArgs e)
        {
            SwitchOCTextFocus();
        }

        /// <summary>
        /// Toggles between split and full-screen layouts and updates the ScreenController caption
        /// both through a browser action and directly on the button. It does nothing while either
        /// editor is flagged as never shown.
        /// </summary>
        private void ChangeProgramScreen(object sender, EventArgs e)
        {
            if (m_bNeverShown_OCT1 || m_bNeverShown_OCT2) return;

            if (Seperated)
            {
                RaiseBrowserAction(this, new ActionEventArgs("FENUBTNATTR_ScreenController.Caption=" + ResMap.Lookup("STR::Fenu::MultiProgram::FullScreen")));
                // Going to full screen keeps the focused editor. If neither editor has focus, the
                // layout stays as it was, yet the flag below still flips.
                if (OCT_ProgEditor2.Focused)
                    SetSingleOCTextFull(2);
                else if (OCT_ProgEditor.Focused)
                    SetSingleOCTextFull(1);
            }
            else
            {
                RaiseBrowserAction(this, new ActionEventArgs("FENUBTNATTR_ScreenController.Caption=" + ResMap.Lookup("STR::Fenu::MultiProgram::MultiScreen")));
                SetSplitOCText();
            }
            // The flag flips after the layout change, so Seperated reports the new state to the
            // caption code below.
            m_bSeperated = !m_bSeperated;
            FocusToOCText();

            if (Seperated)
                CustomApi.Fbr_FunctionKey.Button["ScreenController"].Caption = "STR::Fenu::MultiProgram::FullScreen";
            else
                CustomApi.Fbr_FunctionKey.Button["ScreenController"].Caption = "STR::Fenu::MultiProgram::MultiScreen";
        }

        /// <summary>
        /// Restores the program function keys, passes the confirmation to the open popup, and then
        /// closes it.
        /// </summary>
        private void DoInputOk(object sender, EventArgs e)
        {
            if (!m_isValidMultiFile)
                CustomApi.ChangeFenuDependOnType("Program", 0);
            else CustomApi.ChangeFenuDependOnType("MultiProgram", 0);

            if (ActivePanel != null)
                ActivePanel.ProcessAction(this, new ActionEventArgs("ScrCanCycleDoInputOk"));
            setActivePanelHide();
        }

        /// <summary>
        /// Saves without asking, and only when at least one editor holds unsaved changes.
        /// </summary>
        private void DoSaveFile(object sender, EventArgs e)
        {
            if (!OCT_ProgEditor.Modified && !OCT_ProgEditor2.Modified) return;
            OCTextSaveFile();
        }

        /// <summary>
        /// Enables the editing and navigation buttons. The 50 ms tick calls it when C bit 89 stops
        /// reading 255.
        /// </summary>
        private void EnabledFunctionButton()
        {
            RaiseChangeFenuButton(this, new FenuEventArgs("", "InsertCycle", "true"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "DeleteLine", "true"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "EditCycle", "true"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "MenuEdit", "true"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "MenuTeach", "true"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "MenuSimulation", "true"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "ProgramFileManager", "true"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "SelectProgram", "true"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "ScreenController", "true"));
        }

        /// <summary>
        /// Disables the same buttons while C bit 89 reads 255.
        /// </summary>
        private void DisableFunctionButton()
        {
            RaiseChangeFenuButton(this, new FenuEventArgs("", "InsertCycle", "false"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "DeleteLine", "false"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "EditCycle", "false"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "MenuEdit", "false"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "MenuTeach", "false"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "MenuSimulation", "false"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "ProgramFileManager", "false"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "SelectProgram", "false"));
            RaiseChangeFenuButton(this, new FenuEventArgs("", "ScreenController", "false"));

            // Any open popup or block-edit menu is also left through BackMenuProgram, so no
            // editing menu stays reachable while the buttons are disabled.
            if (ActivePanel != null || InEditSubMenu == 1)
            {
                ProcessAction(this, new ActionEventArgs("BackMenuProgram"));
                if (!m_isValidMultiFile)
                    CustomApi.ChangeFenuDependOnType("Program", 0);
                else CustomApi.ChangeFenuDependOnType("MultiProgram", 0);
            }
        }

        /// <summary>
        /// Returns from the cycle input form to the cycle menu, hiding the input form and restoring
        /// the FenuSpace keys.
        /// </summary>
        private void ExitCycleInput(object sender, EventArgs e)
        {
            CustomApi.Fbr_FunctionKey.LinkTo("FenuSpace");
            SwitchScreen(Scr_Menu, true);
        }

        private void ExitFenuSpace(object sender, EventArgs e)
        {
            // FenuStep 0 means the cycle menu is at its root. Leaving it closes the menu and
            // returns to the editors; at any deeper step, only the FenuSpace keys are relinked.
            if (Scr_Menu.FenuStep == 0)
            {
                // On new-style MMI, the program function-key menu is not restored here.
                if (!Machine.isNewMMI)
                {
                    if (!m_isValidMultiFile)
                        CustomApi.ChangeFenuDependOnType("Program", 0);
                    else CustomApi.ChangeFenuDependOnType("MultiProgram", 0);
                }
                OCT_ProgEditor.BringToFront();
                if (m_bSeperated)
                    OCT_ProgEditor2.BringToFront();
                setActivePanelHide();
                FocusToOCText();
                return;
            }
            CustomApi.Fbr_FunctionKey.LinkTo("FenuSpace");
        }

        /// <summary>
        /// Saves pending edits, checks the file against the axis-group count, and makes the edited
        /// program the main program before switching to the run menu.
        /// </summary>
        private void AssignEditFileToMainProg(object sender, EventArgs e)
        {
            // Validity is rechecked only when a save happened. Otherwise the value from the last
            // CheckAxesGpNum call decides whether the assignment proceeds.
            if (SaveFileResult())
            {
                m_isValidFile = NcFile.isFitAxesGpNumber(Paths.CncDir.NC + "\\" + Cnc.EditProgramName);
            }
            if (!m_isValidFile)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AssignMain::IsNotFirAxesGroup"));
                return;
            }
            MMIApi.SelectMainProgram(Cnc.EditProgramName);
            // DNC data is reset unless the edited program is NETDNC itself.
            if (Cnc.EditProgramName != "NETDNC")
            {
                RaiseBrowserAction(this, new ActionEventArgs("ResetDNCData"));
            }
            RaiseBrowserAction(this, new ActionEventArgs("ShowMenuRun"));
        }

        /// <summary>
        /// Makes the current main program the edit program, except when it is NETDNC.
        /// </summary>
        private void AssignMainProgToEditFile(object sender, EventArgs e)
        {
            try
            {
                if (Cnc.State.CurrentMainProgram == "NETDNC") return;
                Cnc.EditProgramName = Cnc.State.CurrentMainProgram;
            }
            catch (Exception ex)
            {
                // A failure is stored rather than shown, and ShowMenuProgram reports it later.
                m_FileLoadErr = true;
                m_LoadErrString = ex.Message;
            }
        }

        #endregion

        #region Focus and Screen

        /// <summary>
        /// Moves focus and Edit mode to the other editor. This happens only when both editors are
        /// visible, so it has no effect in single-editor layouts.
        /// </summary>
        private void SwitchOCTextFocus()
        {
            if (!OCT_ProgEditor.Visible || !OCT_ProgEditor2.Visible) return;

            if (OCT_CurrentFocus == OCT_ProgEditor)
            {
                OCT_ProgEditor2.Focus();
                OCT_CurrentFocus = OCT_ProgEditor2;
                OCT_ProgEditor.OpMode = OCText.EOpMode.Online;
                OCT_ProgEditor2.OpMode = OCText.EOpMode.Edit;
            }
            else if (OCT_CurrentFocus == OCT_ProgEditor2)
            {
                OCT_ProgEditor.Focus();
                OCT_CurrentFocus = OCT_ProgEditor;
                OCT_ProgEditor.OpMode = OCText.EOpMode.Edit;
                OCT_ProgEditor2.OpMode = OCText.EOpMode.Online;
            }
        }

        /// <summary>
        /// Chooses the editor to act on and gives it focus. When exactly one editor is visible,
        /// that one is chosen. Otherwise the current choice is kept, defaulting to the first
        /// editor. The chosen editor goes into Edit mode and the other into Online mode.
        /// </summary>
        private void FocusToOCText()
        {
            // With both editors flagged as never shown, no editor is chosen, and handlers that
            // check OCT_CurrentFocus for null do nothing.
            if (m_bNeverShown_OCT1 && m_bNeverShown_OCT2)
            {
                OCT_CurrentFocus = null;
                return;
            }

            // Visibility takes precedence over the previous choice, so after a switch to single
            // view the visible editor receives the edits.
            if (OCT_ProgEditor2.Visible && !OCT_ProgEditor.Visible)
                OCT_CurrentFocus = OCT_ProgEditor2;
            else if (OCT_ProgEditor.Visible && !OCT_ProgEditor2.Visible)
                OCT_CurrentFocus = OCT_ProgEditor;

            if (OCT_CurrentFocus == null)
                OCT_CurrentFocus = OCT_ProgEditor;

            if (OCT_CurrentFocus == OCT_ProgEditor)
            {
                OCT_ProgEditor.OpMode = OCText.EOpMode.Edit;
                OCT_ProgEditor2.OpMode = OCText.EOpMode.Online;
            }
            else
            {
                OCT_ProgEditor.OpMode = OCText.EOpMode.Online;
                OCT_ProgEditor2.OpMode = OCText.EOpMode.Edit;
            }
            OCT_CurrentFocus.Focus();
        }

        /// <summary>
        /// Places the find/replace box according to which editor has focus. If neither has focus,
        /// its position is unchanged.
        /// </summary>
        private void SetReplaceBoxPosition()
        {
            if (OCT_ProgEditor2.Focused)
            {
                // For example, with a 300 × 200 box, focus in the second editor gives (500 × 3 / 4
                // − 300, 400 / 4 − 100), which is (75, 0). Focus in the first editor gives (475,
                // 0).
                ReplaceBox.Location = new Point((800 - ReplaceBox.Width) * 3 / 4 - 300, (600 - ReplaceBox.Height) / 4 - 100);
            }
            else if (OCT_ProgEditor.Focused)
            {
                ReplaceBox.Location = new Point((800 - ReplaceBox.Width) * 3 / 4 + 100, (600 - ReplaceBox.Height) / 4 - 100);
            }
        }

        /// <summary>
        /// Hides the open popup, if any, and clears ActivePanel so that keys and focus go back to
        /// the editors.
        /// </summary>
        private void setActivePanelHide()
        {
            if (ActivePanel != null)
            {
                setScreenHide(ActivePanel);
                ActivePanel = null;
            }
        }

        /// <summary>
        /// Brings TargetScreen to the front and makes it the active popup. Nothing happens when it
        /// is already active.
        /// </summary>
        private void SwitchScreen(ScreenBase TargetScreen, bool currentScreenHide)
        {
            if (ActivePanel != TargetScreen)
            {
                // With currentScreenHide set, the open popup is hidden, or this screen itself is
                // hidden when no popup is open, before the target is shown.
                if (currentScreenHide)
                {
                    if (ActivePanel != null)
                        setScreenHide(ActivePanel);
                    else
                        DoHide(this);
                }
                setScreenFront(TargetScreen);
                DoShow(TargetScreen);
                ActivePanel = TargetScreen;
            }
        }

        #endregion

        #region File and Edit State

        /// <summary>
        /// Decides whether an editing action may run. While the machine is busy, only the running
        /// program is protected, and other files may be edited without the permission check.
        /// </summary>
        private bool ProgEditable()
        {
            // Editing the running program while busy shows the prohibit message and returns focus
            // to the editor.
            if (Machine.Status.isBusy)
            {
                if (Cnc.EditProgramName == Cnc.State.CurrentProgram)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Program::EditProhibit"), ResMap.Lookup("MMI::Program::Title"));
                    FocusToOCText();
                    return false;
                }
                return true;
            }
            // When the machine is idle, the EditProgram permission alone decides.
            if (!AuthoManager.CheckActionValid("EditProgram"))
                return false;
            return true;
        }

        /// <summary>
        /// Returns true only when changes were saved. It returns false when nothing was modified or
        /// the user declined.
        /// </summary>
        private bool SaveFileResult()
        {
            if (!OCT_ProgEditor.Modified && !OCT_ProgEditor2.Modified) return false;

            // Without auto-save, the user is asked first. Declining discards the changes by
            // reloading the editors from the file.
            if (!MMIConfig.ScrTxtEditor_AutoSave)
            {
                string Message = ResMap.Lookup("MMI::Program::SaveFileInquiry");
                string Title = ResMap.Lookup("MMI::Program::Title");
                DialogResult Result = ShowMessageBox.Show(Message, Title, MMI_MessageBox.InputButton.YesNo, true);
                if (Result != DialogResult.Yes)
                {
                    // The second editor reloads only the section between the "$2" and "EOF"
                    // markers, and only for a multi-group file.
                    OCT_ProgEditor.ReloadFile();
                    if (m_isValidMultiFile)
                        OCT_ProgEditor2.LoadFile(Paths.CncDir.NC + "\\" + Cnc.EditProgramName, "$2", "EOF");
                    return false;
                }
            }
            OCTextSaveFile();
            return true;
        }

        /// <summary>
        /// Writes the editors' text to the edited file in the NC directory and records its write
        /// time. Nothing is written when the file does not exist, and errors are shown in a message
        /// box.
        /// </summary>
        private void OCTextSaveFile()
        {
            try
            {
                string FilePath = Paths.CncDir.NC + "\\" + Cnc.EditProgramName;
                if (IO.File.Exists(FilePath))
                {
                    // For a multi-group file both editors save to the same path, first the first
                    // editor and then the second.
                    if (m_isValidMultiFile)
                    {
                        OCT_ProgEditor.SaveFile(FilePath);
                        OCT_ProgEditor2.SaveFile(FilePath);
                        // When the edited file is the automatic program or MDIBLOCK, its "$2"
                        // start line is read again from the saved file.
                        if (Cnc.EditProgramName == Cnc.AutoProgramName)
                            Machine.AxesGroup.AutoProg2StartLineNo = NcFile.GetAxisGroupStartLineNo(FilePath, "$2");
                        if (Cnc.EditProgramName == "MDIBLOCK")
                            Machine.AxesGroup.MDIProg2StartLineNo = NcFile.GetAxisGroupStartLineNo(FilePath, "$2");
                    }
                    else
                    {
                        OCT_ProgEditor.SaveFile(FilePath);
                    }
                    m_LastWriteTime = IO.File.GetLastWriteTime(FilePath);
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(ex.Message, ResMap.Lookup("MMI::Program::Title"));
            }
        }

        /// <summary>
        /// Applies a change of R register 21 to the split state and layout. R21 0 splits the view,
        /// while 1 and 2 leave the first or second editor alone in full view.
        /// </summary>
        private void ChangeSeperatedStateByR21()
        {
            int R21 = Cnc.PLC.RRegister[21];
            if (R21 != PreR21)
            {
                // Values other than 0, 1 and 2 change neither the flag nor the layout, but they
                // are still recorded and still refocus an editor.
                switch (R21)
                {
                    case 0:
                        m_bSeperated = true;
                        CustomApi.Fbr_FunctionKey.Button["ScreenController"].Caption = "STR::Fenu::MultiProgram::MultiScreen";
                        RelayoutText();
                        break;
                    case 1:
                    case 2:
                        m_bSeperated = false;
                        CustomApi.Fbr_FunctionKey.Button["ScreenController"].Caption = "STR::Fenu::MultiProgram::FullScreen";
                        RelayoutText();
                        break;
                }
                // Refocusing after the layout change moves the focused editor to the one that is
                // still visible.
                FocusToOCText();
                PreR21 = R21;
            }
        }

        /// <summary>
        /// Rebuilds the caption labels from the editors' file names, one-based lines and columns.
        /// An asterisk marks unsaved changes in either editor.
        /// </summary>
        private void UpdateProgramTitle()
        {
            // LineNo is zero-based. For example, LineNo 0 with Col 5 shows as "Line： 1" and
            // "Column： 5".
            int LineNo1 = OCT_ProgEditor.LineNo + 1;
            int LineNo2 = OCT_ProgEditor2.LineNo + 1;
            string FileName1 = Disk.File.NameAndExt(OCT_ProgEditor.FileName);
            string FileName2 = Disk.File.NameAndExt(OCT_ProgEditor2.FileName);
            string Title = ResMap.Lookup("MMI::Program::EditName");
            if (OCT_ProgEditor.Modified || OCT_ProgEditor2.Modified)
                Title += "*";

            // A multi-group file gets one caption per editor, tagged ",$1" and ",$2". Otherwise
            // only the first caption is updated.
            if (m_isValidMultiFile)
            {
                OCB_Program.ComponentProperty["lbl_Text1.Caption"] = Title + FileName1 + ",$1      Line： " + LineNo1.ToString() + "      Column： " + OCT_ProgEditor.Col.ToString();
                OCB_Program.ComponentProperty["lbl_Text2.Caption"] = Title + FileName2 + ",$2      Line： " + LineNo2.ToString() + "      Column： " + OCT_ProgEditor2.Col.ToString();
                return;
            }
            OCB_Program.ComponentProperty["lbl_Text1.Caption"] = Title + FileName1 + "      Line： " + LineNo1.ToString() + "      Column： " + OCT_ProgEditor.Col.ToString();
        }

        #endregion
    }
}
